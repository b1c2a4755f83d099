using System;
using UnityEngine;

namespace TallaRen.GUI
{
    /// <summary>
    /// Reward lists (history, favourites). Rows are GUIRecompensa; after AsignarTarea a tapped row
    /// gives its reward to the task tile in TareaAsignar. The list machinery is
    /// VistaListaRegistros.
    /// </summary>
    public class VistaListaRecompensa : VistaListaRegistros
    {
        #region Campos
        private GameObject _tareaAsignar;
        #endregion

        #region Propiedades
        /// <summary>
        /// Task tile (GUITarea) that receives the reward picked in the list.
        /// </summary>
        public GameObject TareaAsignar => _tareaAsignar;

        protected override bool FilasSeleccionables => SelectRecompensa && _tareaAsignar != null;

        protected override string Titulo => _tipoVentanaLista == TipoLista.Favoritos ? "Recompensas Favoritas" : "Historial Recompensas";

        protected override Vista[] ListasRelacionadas => new Vista[] { Vista.HistorialRecompensas, Vista.FavoritosRecompensa };
        #endregion

        #region Filas
        protected override int IdRegistro(TallaRen.Tabla registro) => ((Recompensa)registro)._Id;

        protected override string NombreRegistro(TallaRen.Tabla registro) => ((Recompensa)registro)._Nombre;

        protected override DateTime FechaRegistro(TallaRen.Tabla registro) => ((Recompensa)registro)._FechaCreacion;

        protected override string ImagenRegistro(TallaRen.Tabla registro) => ((Recompensa)registro)._Imagen;

        protected override void RellenarFila(GameObject fila, TallaRen.Tabla registro)
        {
            Recompensa recompensa = (Recompensa)registro;
            GUIRecompensa guiRecompensa = fila.GetComponent<GUIRecompensa>();
            guiRecompensa._Recompensa = recompensa;
            guiRecompensa.Nombre.text = recompensa._Nombre;
            guiRecompensa.Imagen.enabled = true;
            guiRecompensa.IsFavorito = recompensa._Favorito;
            guiRecompensa.IsHistorial = _tipoVentanaLista == TipoLista.Historial;
        }

        protected override void InvertirFavorito(GameObject fila)
        {
            GUIRecompensa guiRecompensa = fila.GetComponent<GUIRecompensa>();
            guiRecompensa.IsFavorito = !guiRecompensa.IsFavorito;
        }
        #endregion

        #region Eventos
        /// <summary>
        /// Rows become pickers of a reward for this task tile. The view change comes from the
        /// dialog's menu element.
        /// </summary>
        public void AsignarTarea(GameObject tarea)
        {
            _tareaAsignar = tarea;
            SelectRecompensa = true;
            ActivarFilas();
        }

        public void Archivar(GUIRecompensa fila)
        {
            ArchivarFila(fila.gameObject);
        }
        #endregion
    }
}
