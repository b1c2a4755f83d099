/*
 * Turns an agenda into a tutorial once the user confirms. IdAgenda must be set before
 * CreateTutorial, which posts the session email, the session value and that id. When the reply
 * comes back, this dialog and the add-agenda list close and the tutorials view reloads through
 * Init. Cancel closes only this dialog.
 */
using UnityEngine;

namespace TallaRen.GUI
{
    public class AceptarAgendaTutorial : MonoBehaviour
    {
        [SerializeField]
        private NGUIForm _agendaToTutorialForm;

        /// <summary>
        /// Empty until a caller sets IdAgenda; CreateTutorial sends whatever it holds.
        /// </summary>
        private string _idAgenda = "";

        public string IdAgenda { get { return _idAgenda; } set { _idAgenda = value; } }

        public void CreateTutorial()
        {
            _agendaToTutorialForm.AddField(Manager<TallaRen.SesionManager>.Instance._Usuario._Email);
            _agendaToTutorialForm.AddField(Manager<TallaRen.SesionManager>.Instance._Sesion);
            _agendaToTutorialForm.AddField(_idAgenda);
            // The callback never reads the response, so the dialogs close and the tutorial list
            // reloads on any reply.
            _agendaToTutorialForm.SubmitN(1, true, true, false, false, null, new ResponseHandler(CreateTutorialCallback));
            _agendaToTutorialForm.ClearFields();
        }

        public void Cancel()
        {
            Manager<GUIManager>.Instance.HideAceptarAgendaTutorial();
        }

        private void CreateTutorialCallback(Response response, object obj = null)
        {
            Manager<GUIManager>.Instance.HideAceptarAgendaTutorial();
            Manager<GUIManager>.Instance.HideAgendasToAdd();
            (Manager<GUIManager>.Instance.GetVistaController(Vista.Tutoriales) as VistaListaTutoriales).Init();
        }
    }

}
