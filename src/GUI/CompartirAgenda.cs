/*
 * Runs the share-agenda popup. Enabling it clears the email input, and Confirm sends a share
 * request for the agenda open in the CrearAgenda view. The response handler shows a success
 * message when the response checks out. The popup is hidden right after submitting and again in
 * the callback, and Cancel only hides it.
 */
using UnityEngine;

namespace TallaRen.GUI
{
    public class CompartirAgenda : MonoBehaviour
    {
        [SerializeField]
        private UILabel _email;
        [SerializeField]
        private NGUIForm _formCompartirAgenda;

        void OnEnable()
        {
            _email.GetComponent<UIInput>().value = "";
        }

        public void Confirm()
        {
            if (_formCompartirAgenda != null)
            {
                Manager<GUIManager>.Log("AAAAAAAAAA");
                VistaAgenda vista = (Manager<GUIManager>.Instance.GetVistaController(Vista.CrearAgenda) as VistaAgenda);
                // Without a CrearAgenda view controller nothing is sent, but the popup still
                // closes.
                if (vista != null)
                {
                    // Five fields are added: the session user's email, the session, the agenda id,
                    // the user's email again, and the typed recipient. They are then submitted
                    // with ShowConfirmMessage as the handler, and the form fields are cleared.
                    _formCompartirAgenda.AddField(Manager<SesionManager>.Instance._Usuario._Email);
                    _formCompartirAgenda.AddField(Manager<SesionManager>.Instance._Sesion);
                    _formCompartirAgenda.AddField(vista._Agenda._Id.ToString());
                    _formCompartirAgenda.AddField(Manager<SesionManager>.Instance._Usuario._Email);
                    _formCompartirAgenda.AddField(_email.text);
                    _formCompartirAgenda.SubmitN(1, true, false, false, false, null, new ResponseHandler(this.ShowConfirmMessage));
                    _formCompartirAgenda.ClearFields();
                    Manager<GUIManager>.Log("BBBBBBBBBBBB");
                }
                Manager<GUIManager>.Log("CCCCCCCCCCCCCC");
                Manager<GUIManager>.Instance.HideCompartir();
            }
        }

        public void ShowConfirmMessage(Response response, object obj = null)
        {
            if (NetworkManager.CheckResponse(response))
            {
                string title = "Compartir agenda";
                string message = "Se ha enviado la solicitud con éxito.";
                Manager<GUIManager>.Instance.ShowMensajeConfirmacion(title, message);
            }
            Manager<GUIManager>.Log("DDDDDDDDDDDDDDD");
            Manager<GUIManager>.Instance.HideCompartir();
        }

        public void Cancel()
        {
            Manager<GUIManager>.Instance.HideCompartir();
        }
    } 
}
