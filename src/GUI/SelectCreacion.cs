/*
 * Popup with the ways to create something new: Nueva closes it and lets the assigned MenuElement
 * change the side-menu view, Plantilla closes it and switches the current view to Historias, and
 * Hide only closes it.
 */
using UnityEngine;
using TallaRen.Network.Controllers;
using TallaRen.Network;
using TallaRen.GUI;
using TallaRen.MasterData;

namespace TallaRen.GUI
{
    public class SelectCreacion : MonoBehaviour
    {
        #region ATRIBUTES
        private const string USER_KEY = "email";
        #endregion

        #region INSPECTOR
        /// <summary>
        /// Must be assigned in the Inspector or through _MenuElement before Nueva is used.
        /// </summary>
        [SerializeField]
        private MenuElement _menuElement;
        #endregion

        #region PROPERTIES
        public MenuElement _MenuElement
        {
            get
            {
                return _menuElement;
            }
            set
            {
                _menuElement = value;
            }
        }
        #endregion


        #region CONTROL DE VISTAS / BOTONES
        public void Nueva()
        {
            Manager<GUIManager>.Instance.HideSelectCreation();
            _MenuElement.CambioVistaMenuLateral();
        }

        public void Plantilla()
        {
            Manager<GUIManager>.Instance.HideSelectCreation();
            Manager<GUIManager>.Instance.VistaActual = Vista.Historias;
        }

        public void Hide()
        {
            Manager<GUIManager>.Instance.HideSelectCreation();
        }
        #endregion
    }
}
