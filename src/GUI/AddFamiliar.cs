/*
 * Backs the add-family and add-student dialogs. CheckEmail posts the session email, the session
 * value and the typed email through the form on this object, with no callback. AddAlumno posts the
 * same three values plus the user's _Entidad through _formAsignarAlumno. Its reply shows a
 * sent-invitation message only when NetworkManager.CheckResponse accepts it, and the add-student
 * dialog closes either way.
 */
using UnityEngine;

namespace TallaRen.GUI
{
    public class AddFamiliar : MonoBehaviour
    {
        [SerializeField]
        private UILabel _email;
        [SerializeField]
        private NGUIForm _formAsignarAlumno;

        void OnEnable()
        {
            // The reset goes through the UIInput on the label's object; the label's text is what
            // CheckEmail and AddAlumno send.
            _email.GetComponent<UIInput>().value = "";
        }

        public void CheckEmail()
        {
            NGUIForm form = GetComponent<NGUIForm>();
            form.AddField(Manager<TallaRen.SesionManager>.Instance._Usuario._Email);
            form.AddField(Manager<TallaRen.SesionManager>.Instance._Sesion);
            form.AddField(_email.text);

            form.SubmitN(1, true, false, false, true);
            form.ClearFields();
        }

        public void AddAlumno()
        {
            // With no form assigned in the inspector, AddAlumno does nothing.
            if (_formAsignarAlumno != null)
            {
                _formAsignarAlumno.AddField(Manager<TallaRen.SesionManager>.Instance._Usuario._Email);
                _formAsignarAlumno.AddField(Manager<TallaRen.SesionManager>.Instance._Sesion);
                _formAsignarAlumno.AddField(_email.text);
                _formAsignarAlumno.AddField(Manager<TallaRen.SesionManager>.Instance._Usuario._Entidad);
                _formAsignarAlumno.SubmitN(1, true, false, false, false, null, new ResponseHandler(ShowConfirmMessage));
                _formAsignarAlumno.ClearFields();
            }
        }

        private void ShowConfirmMessage(Response response, object obj = null)
        {
            if (NetworkManager.CheckResponse(response))
            {
                string titulo = "Invitacion enviada";
                string mensaje = "Se ha enviado la invitación con éxito. En cuanto el usuario conteste recibirás un email con la respuesta.";
                Manager<GUIManager>.Instance.ShowMensajeConfirmacion(titulo, mensaje);
            }
            // Runs after both outcomes, so the dialog closes whether or not the invitation went
            // out.
            CancelAlumno();
        }

        public void Cancel()
        {
            Manager<GUIManager>.Instance.HideAddFamiliar();
        }

        public void CancelAlumno()
        {
            Manager<GUIManager>.Instance.HideAddAlumno();
        }
    }
}
