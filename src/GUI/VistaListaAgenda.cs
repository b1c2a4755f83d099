using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TallaRen.GUI
{
    /// <summary>
    /// Agenda lists (history, favourites, shared). Rows are GUIAgenda; besides favourites and
    /// archive, agendas can be shared, and a calendar day waiting for an agenda (DiaAsignar) makes
    /// the rows pick an agenda for it.
    /// </summary>
    public class VistaListaAgenda : VistaListaRegistros
    {
        #region Campos
        /// <summary>
        /// Un registro por agenda: email, sesion, id_agenda. Invierte su compartido.
        /// </summary>
        [SerializeField] private NGUIForm _formCompartidos = null;

        private List<GameObject> _compartidas = new List<GameObject>();
        private GameObject _diaAsignar;
        #endregion

        #region Propiedades
        /// <summary>
        /// Calendar day (GUIDiaCalendar) waiting for an agenda, or null.
        /// </summary>
        public GameObject DiaAsignar => _diaAsignar;

        protected override bool FilasSeleccionables => _diaAsignar != null;

        protected override bool HayCambios => base.HayCambios || _compartidas.Count > 0;

        protected override string Titulo
        {
            get
            {
                switch (_tipoVentanaLista)
                {
                    case TipoLista.Favoritos:
                        return "Agendas Favoritas";
                    case TipoLista.Compartidos:
                        return "Agendas Compartidas";
                    default:
                        return "Historial Agenda";
                }
            }
        }

        protected override Vista[] ListasRelacionadas => new Vista[] { Vista.HistorialAgenda, Vista.FavoritosAgenda, Vista.CompartidosAgenda };
        #endregion

        #region Filas
        protected override int IdRegistro(TallaRen.Tabla registro) => ((Agenda)registro)._Id;

        protected override string NombreRegistro(TallaRen.Tabla registro) => ((Agenda)registro)._Nombre;

        protected override DateTime FechaRegistro(TallaRen.Tabla registro) => ((Agenda)registro)._FechaCreacion;

        protected override string ImagenRegistro(TallaRen.Tabla registro) => ((Agenda)registro)._Imagen;

        /// <summary>
        /// In the shared list, agendas created by someone else cannot be shared or marked.
        /// </summary>
        protected override void RellenarFila(GameObject fila, TallaRen.Tabla registro)
        {
            Agenda agenda = (Agenda)registro;
            GUIAgenda guiAgenda = fila.GetComponent<GUIAgenda>();
            guiAgenda._Agenda = agenda;
            guiAgenda._Nombre.text = agenda._Nombre;
            guiAgenda._Fecha.text = string.Format("{0}/{1}/{2}", agenda._FechaCreacion.Day, agenda._FechaCreacion.Month, agenda._FechaCreacion.Year);
            guiAgenda.IsFavorito = agenda._Favorito;
            guiAgenda.IsCompartido = agenda._Compartido;
            guiAgenda.IsHistorial = _tipoVentanaLista == TipoLista.Historial;
            if (_tipoVentanaLista == TipoLista.Compartidos && agenda._Creador != _sesionManager._Usuario._Email)
            {
                guiAgenda.Compartir.SetActive(false);
                guiAgenda.Fav.SetActive(false);
            }
        }

        protected override void InvertirFavorito(GameObject fila)
        {
            GUIAgenda guiAgenda = fila.GetComponent<GUIAgenda>();
            guiAgenda.IsFavorito = !guiAgenda.IsFavorito;
        }
        #endregion

        #region Eventos
        /// <summary>
        /// Rows become pickers for the calendar day. The view change comes from the dialog's menu
        /// element.
        /// </summary>
        public void AsignarCalendario(GameObject dia)
        {
            _diaAsignar = dia;
            ActivarFilas();
        }

        public void Shared(GameObject fila)
        {
            Alternar(_compartidas, fila);
        }

        public void Archivar(GUIAgenda fila)
        {
            ArchivarFila(fila.gameObject);
        }

        /// <summary>
        /// The day is kept while the user comes from the calendar or back from viewing an agenda.
        /// </summary>
        public override void OnCambioVista()
        {
            if (_guiManager.VistaActual == _Vista && _guiManager.PreviousView.Count > 0)
            {
                Vista anterior = (Vista)_guiManager.PreviousView.Peek();
                if (anterior != Vista.CrearCalendario && anterior != Vista.Hoy)
                {
                    _diaAsignar = null;
                }
            }
            base.OnCambioVista();
        }

        protected override void AñadirEnvios(List<KeyValuePair<NGUIForm, List<GameObject>>> envios)
        {
            base.AñadirEnvios(envios);
            envios.Add(new KeyValuePair<NGUIForm, List<GameObject>>(_formCompartidos, new List<GameObject>(_compartidas)));
        }

        protected override void RevertirCambios()
        {
            base.RevertirCambios();
            foreach (GameObject fila in _compartidas)
            {
                GUIAgenda guiAgenda = fila.GetComponent<GUIAgenda>();
                guiAgenda.IsCompartido = !guiAgenda.IsCompartido;
            }
            _compartidas.Clear();
        }

        public override void Volver()
        {
            base.Volver();
            _diaAsignar = null;
        }
        #endregion
    }
}
