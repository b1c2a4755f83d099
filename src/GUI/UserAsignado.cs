/*
 * Info popup whose title and text write straight through to its two labels. Its buttons ask
 * GUIManager to hide it, the family-assignment popup or the password-request popup.
 */
using UnityEngine;
using TallaRen.GUI;
using TallaRen.Network.Controllers;
using TallaRen.Network;
using TallaRen.MasterData;

namespace TallaRen.GUI
{
    public class UserAsignado : MonoBehaviour
    {
        #region  INSPECTOR
        [SerializeField]
        UILabel _title;
        [SerializeField]
        UILabel _text;
        #endregion


        #region PROPERTIES
        /// <summary>
        /// Both accessors touch the labels directly, so the two labels must be assigned in the
        /// Inspector.
        /// </summary>
        public string Title
        {
            get
            {
                return _title.text;
            }
            set
            {
                _title.text = value;
            }
        }

        public string Text
        {
            get
            {
                return _text.text;
            }
            set
            {
                _text.text = value;
            }
        }
        #endregion


        #region NAVIGATION
        /// <summary>
        /// Closing from the calendar-creation view also marks that view's data as changed;
        /// elsewhere it only hides the popup.
        /// </summary>
        public void Cancel()
        {
            Manager<GUIManager>.Instance.HideUserAsignado();

            if (Manager<GUIManager>.Instance.VistaActual == Vista.CrearCalendario)
            {
                VistaCalendario vista = Manager<GUIManager>.Instance.GetVistaController(Vista.CrearCalendario) as VistaCalendario;
                vista.DataChanged = true;
            }
        }

        public void HideFamiliarAsignado()
        {
            Manager<GUIManager>.Instance.HideFamiliarAsignado();
        }

        public void HideSolicitudPass()
        {
            Manager<GUIManager>.Instance.HideSolicitudPass();
        }
        #endregion

    }
}
