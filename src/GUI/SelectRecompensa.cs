/*
 * Reward-choice popup: each option fetches its target view from GUIManager, gives it the task
 * object held in Tarea, and closes the popup; Cancel only closes it.
 */
using UnityEngine;
using TallaRen.GUI;
using TallaRen.Network.Controllers;
using TallaRen.Network;
using TallaRen.MasterData;

namespace TallaRen.GUI
{
    public class SelectRecompensa : MonoBehaviour
    {
        #region ATRIBUTES
        /// <summary>
        /// Must be set through Tarea before an option is chosen; it is passed on exactly as stored,
        /// null included.
        /// </summary>
        GameObject _tarea;
        GUIManager _guiManager;
        #endregion

        #region PROPERTIES
        public GameObject Tarea
        {
            get
            {
                return _tarea;
            }
            set
            {
                _tarea = value;
            }
        }
        #endregion


        #region UNITY METHODS
        /// <summary>
        /// The manager is cached here, so the options depend on Start having run before the first
        /// click.
        /// </summary>
        void Start()
        {
            _guiManager = Manager<GUIManager>.Instance;
        }
        #endregion

        #region CONTROL DE VISTAS / BOTONES
        public void CrearRecompensa()
        {
            // The as cast yields null if the controller registered for that view is of another
            // type; the list options below follow the same pattern.
            VistaRecompensa vista = _guiManager.GetVistaController(Vista.CrearRecompensa) as VistaRecompensa;
            vista.AsignarTarea(_tarea);

            _guiManager.HideSelectRecompensa();
        }

        public void HistorialRecompensa()
        {
            VistaListaRecompensa vista = _guiManager.GetVistaController(Vista.HistorialRecompensas) as VistaListaRecompensa;
            vista.AsignarTarea(_tarea);

            _guiManager.HideSelectRecompensa();
        }

        public void FavoritosRecompensa()
        {
            VistaListaRecompensa vista = _guiManager.GetVistaController(Vista.FavoritosRecompensa) as VistaListaRecompensa;
            vista.AsignarTarea(_tarea);

            _guiManager.HideSelectRecompensa();
        }

        public void Cancel()
        {
            _guiManager.HideSelectRecompensa();
        }
        #endregion
    }
}
