/*
 * Sends the kinship chosen for a family member. Email must be set first; SubmitParentesco then
 * posts the session email, the session value, that email and the popup's selected value through
 * the NGUIForm on the same object.
 */
using UnityEngine;

namespace TallaRen.GUI
{
    public class AddParentesco : MonoBehaviour
    {
        [SerializeField]
        private UIPopupList _parentesco;

        /// <summary>
        /// Null until a caller sets Email, and it is sent as it stands.
        /// </summary>
        private string _email;

        public string Email
        {
            get
            {
                return _email;
            }
            set
            {
                _email = value;
            }
        }

        /// <summary>
        /// The dialog closes immediately; the assigned message shows once the server has accepted
        /// the request.
        /// </summary>
        public void SubmitParentesco()
        {
            NGUIForm form = GetComponent<NGUIForm>();
            form.AddField(Manager<TallaRen.SesionManager>.Instance._Usuario._Email);
            form.AddField(Manager<TallaRen.SesionManager>.Instance._Sesion);
            form.AddField(_email);
            form.AddField(_parentesco.value);

            // The lambda reads neither of its arguments.
            form.SubmitN(1, true, false, false, false, null, (response, obj) => Manager<GUIManager>.Instance.ShowFamiliarAsignado());
            form.ClearFields();
            // Runs right after the submission call, without waiting for the reply.
            Manager<GUIManager>.Instance.HideAddParentesco();
        }

        public void Cancel()
        {
            Manager<GUIManager>.Instance.HideAddParentesco();
        }
    }
}
