using UnityEngine;

namespace TallaRen.GUI
{
    public class AddParentesco : MonoBehaviour
    {
        [SerializeField]
        private UIPopupList _parentesco;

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
        /// The dialog closes and the assigned message shows immediately, without waiting for the
        /// server reply.
        /// </summary>
        public void SubmitParentesco()
        {
            NGUIForm _form = GetComponent<NGUIForm>();
            _form.AddField(Manager<TallaRen.SesionManager>.Instance._Usuario._Email);
            _form.AddField(Manager<TallaRen.SesionManager>.Instance._Sesion);
            _form.AddField(_email);
            _form.AddField(_parentesco.value);

            _form.SubmitN(1, true, false, false, false);
            _form.ClearFields();
            Manager<GUIManager>.Instance.HideAddParentesco();
            Manager<GUIManager>.Instance.ShowFamiliarAsignado();
        }

        public void Cancel()
        {
            Manager<GUIManager>.Instance.HideAddParentesco();
        }
    }
}
