/*
 * Handles the user's choice for a selected day: create an agenda, or open the history, favourite
 * or shared agenda lists. Each action first marks the calendar view's data as changed, then hands
 * the stored Dia object to the matching view, and finally closes the selection dialog. Cancel only
 * closes the dialog. Dia must be set before an action is chosen.
 */
using UnityEngine;

namespace TallaRen.GUI
{
    public class SelectAgenda : MonoBehaviour
    {
        /// <summary>
        /// The day object that is handed to whichever view the user picks.
        /// </summary>
        private GameObject _dia = null;
        public GameObject Dia{ get { return this._dia; } set{ this._dia = value; } }

        /// <summary>
        /// Cached in Start and used by every action.
        /// </summary>
        private GUIManager _guiManager = null;

        void Start()
        {
            this._guiManager = Manager<GUIManager>.Instance;
        }

        public void CrearAgenda()
        {
            (this._guiManager.GetVistaController(Vista.CrearCalendario) as VistaCalendario).DataChanged = true;

            (this._guiManager.GetVistaController(Vista.CrearAgenda) as VistaAgenda).AsignarCalendario(this._dia);

            this._guiManager.HideSelectAgenda();
        }

        /// <summary>
        /// History is the only action that also calls Init on its view, right after assigning the
        /// day.
        /// </summary>
        public void HistorialAgenda()
        {
            (this._guiManager.GetVistaController(Vista.CrearCalendario) as VistaCalendario).DataChanged = true;

            (this._guiManager.GetVistaController(Vista.HistorialAgenda) as VistaListaAgenda).AsignarCalendario(this._dia);
            (this._guiManager.GetVistaController(Vista.HistorialAgenda) as VistaListaAgenda).Init();

            this._guiManager.HideSelectAgenda();
        }

        public void FavoritosAgenda()
        {
            (this._guiManager.GetVistaController(Vista.CrearCalendario) as VistaCalendario).DataChanged = true;

            (this._guiManager.GetVistaController(Vista.FavoritosAgenda) as VistaListaAgenda).AsignarCalendario(this._dia);

            this._guiManager.HideSelectAgenda();
        }

        public void CompartidosAgenda()
        {
            (this._guiManager.GetVistaController(Vista.CrearCalendario) as VistaCalendario).DataChanged = true;

            (this._guiManager.GetVistaController(Vista.CompartidosAgenda) as VistaListaAgenda).AsignarCalendario(this._dia);

            this._guiManager.HideSelectAgenda();
        }

        public void Cancel()
        {
            this._guiManager.HideSelectAgenda();
        }
    }
}
