/*
 * Shows or hides a screen when the GUI manager announces a screen change, by comparing the
 * manager's current screen with the one set on this component. OnEnable subscribes to that event
 * and gives every menu element a reference back to this controller; OnDisable unsubscribes.
 * Subclasses extend OnCambioPantalla and use CheckAbort in async callbacks to drop results after
 * the user has moved to another screen.
 */
using UnityEngine;

namespace TallaRen.GUI
{
    public class PantallaController : Controller
    {
        [SerializeField] GameObject _container;
        [SerializeField] Pantalla _pantalla;
        public Pantalla _Pantalla { get => _pantalla; }
        
        protected override void OnEnable()
        {
            base.OnEnable();
            GUIManager.OnCambioPantalla += OnCambioPantalla;
            // Null entries in the list are skipped, so empty inspector slots do no harm.
            foreach (MenuElement menuElement in _menuElements)
            {
                if(menuElement) menuElement._PantallaController = this;
            }
        }

        /// <summary>
        /// Stops listening while the screen is disabled or destroyed; OnEnable subscribes again.
        /// </summary>
        protected virtual void OnDisable()
        {
            GUIManager.OnCambioPantalla -= OnCambioPantalla;
        }

        protected virtual void OnCambioPantalla()
        {
            // The panel is on only while the current screen equals this controller's screen; the
            // container and menu elements follow that same flag.
            _panel.enabled = _guiManager.PantallaActual == _pantalla;

            if(_container != null) _container.SetActive(_panel.enabled);

            SetMenuElementsEnabled(_panel.enabled);
        }

        public virtual void Refresh() { }

        public virtual bool CheckAbort()
        {
            Pantalla pantalla = Manager<GUIManager>.Instance.PantallaActual;
            // Carga counts as still valid, so a response arriving while the loading screen is
            // shown is not aborted; any other screen but this one aborts.
            bool abort = (pantalla != Pantalla.Carga && pantalla != this._Pantalla);
            if(abort) Manager<GUIManager>.Log("ABORT!!!", this);
            return abort;
        }

    }
    
}
