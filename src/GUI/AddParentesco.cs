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
        /// The dialog closes immediately; the assigned message shows once the server has accepted
        /// the request.
        /// </summary>
        public void SubmitParentesco()
        {
            NGUIForm _form = GetComponent<NGUIForm>();
            _form.AddField(Manager<TallaRen.SesionManager>.Instance._Usuario._Email);
            _form.AddField(Manager<TallaRen.SesionManager>.Instance._Sesion);
            _form.AddField(_email);
            _form.AddField(_parentesco.value);

            _form.SubmitN(1, true, false, false, false, null, (response, obj) => Manager<GUIManager>.Instance.ShowFamiliarAsignado());
            _form.ClearFields();
            Manager<GUIManager>.Instance.HideAddParentesco();
        }

        public void Cancel()
        {
            Manager<GUIManager>.Instance.HideAddParentesco();
        }
    }
}
