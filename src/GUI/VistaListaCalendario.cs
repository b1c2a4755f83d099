/*
 * Supplies the calendar-specific parts of a VistaListaRegistros list: the title and sibling views
 * for the list type, reading id, name and creation date from a Calendario record, and filling and
 * toggling a GUICalendario row. Each row also carries a FavChanged mark, which is reset when the
 * row is filled and flipped with each favourite toggle made here.
 */
using System;
using UnityEngine;

namespace TallaRen.GUI
{
    /// <summary>
    /// Calendar lists (history, favourites). Rows are GUICalendario; the list machinery is
    /// VistaListaRegistros.
    /// </summary>
    public class VistaListaCalendario : VistaListaRegistros
    {
        #region Propiedades
        /// <summary>
        /// Any list type other than Favoritos gets the history title.
        /// </summary>
        protected override string Titulo => _tipoVentanaLista == TipoLista.Favoritos ? "Calendarios Favoritos" : "Historial Calendario";

        protected override Vista[] ListasRelacionadas => new Vista[] { Vista.HistorialCalendario, Vista.FavoritosCalendario };
        #endregion

        #region Filas
        protected override int IdRegistro(TallaRen.Tabla registro) => ((Calendario)registro)._Id;

        protected override string NombreRegistro(TallaRen.Tabla registro) => ((Calendario)registro)._Nombre;

        protected override DateTime FechaRegistro(TallaRen.Tabla registro) => ((Calendario)registro)._FechaCreacion;

        protected override void RellenarFila(GameObject fila, TallaRen.Tabla registro)
        {
            Calendario calendario = (Calendario)registro;
            GUICalendario guiCalendario = fila.GetComponent<GUICalendario>();
            guiCalendario._Calendario = calendario;
            guiCalendario._Nombre.text = calendario._Nombre;
            // Without zero padding, day 5 of month 3 shows as 5/3 before the year.
            guiCalendario._Fecha.text = string.Format("{0}/{1}/{2}", calendario._FechaCreacion.Day, calendario._FechaCreacion.Month, calendario._FechaCreacion.Year);
            guiCalendario.IsFavorito = calendario._Favorito;
            guiCalendario.IsHistorial = _tipoVentanaLista == TipoLista.Historial;
            // A newly filled row starts with no pending favourite change.
            guiCalendario.FavChanged = false;
        }

        /// <summary>
        /// Undoing a toggle also clears the row's changed mark.
        /// </summary>
        protected override void InvertirFavorito(GameObject fila)
        {
            GUICalendario guiCalendario = fila.GetComponent<GUICalendario>();
            guiCalendario.IsFavorito = !guiCalendario.IsFavorito;
            // Flipping the mark instead of clearing it keeps it paired with the favourite, so
            // after two toggles both return to their starting values.
            guiCalendario.FavChanged = !guiCalendario.FavChanged;
        }
        #endregion

        #region Eventos
        /// <summary>
        /// The row's FavChanged follows whether its favourite is waiting to be sent.
        /// </summary>
        public override void Favorite(GameObject fila)
        {
            // The mark flips after the base handling, so a second tap on the same row clears it.
            base.Favorite(fila);
            GUICalendario guiCalendario = fila.GetComponent<GUICalendario>();
            guiCalendario.FavChanged = !guiCalendario.FavChanged;
        }

        public void Archivar(GUICalendario fila)
        {
            ArchivarFila(fila.gameObject);
        }
        #endregion
    }
}
