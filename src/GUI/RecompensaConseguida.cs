/*
 * Shows a granted reward with its name, tutor and image, and lets the user confirm it. Init fills
 * the labels, decodes the image and keeps the reward. Init must run before Confirm, because
 * Confirm reads the reward's fields. Confirm hides the dialog and posts the user's email, the
 * session and the reward's tutor email, agenda id, calendar id and date through the form. When the
 * reply arrives, the callback asks the main screen to check validated rewards again.
 */
using UnityEngine;


namespace TallaRen.GUI
{
    public class RecompensaConseguida : MonoBehaviour
    {
        [SerializeField]
        private UILabel _nombreRecompensa = null;

        [SerializeField]
        private UILabel _nombreTutor = null;

        [SerializeField]
        private NGUIForm _confirmarRecompensa = null;

        /// <summary>
        /// Set by Init and read by Confirm to fill the form fields.
        /// </summary>
        private RecompensaUsuario _recompensa = null;

        // ---------------------------------------------------------------------------------------------
        public void Init(RecompensaUsuario recompensa)
        {
            _nombreRecompensa.text = recompensa.NombreRecompensa;
            _nombreTutor.text = "Tutor: " + recompensa.Tutor;

            _recompensa = recompensa;

            // The image string is decoded by the ImageDecoder on this same object, with null as
            // the second argument.
            GetComponent<ImageDecoder>().RenderImage(recompensa.ImagenRecompensa, null);
        }

        // ---------------------------------------------------------------------------------------------
        public void Confirm()
        {
            Manager<GUIManager>.Instance.HideRecompensaConcedida();

            // Fields go in a fixed order: user email, session, tutor email, agenda id, calendar
            // id, date. Keep this order when adding or removing one.
            _confirmarRecompensa.AddField(Manager<SesionManager>.Instance._Usuario._Email);
            _confirmarRecompensa.AddField(Manager<SesionManager>.Instance._Sesion);
            _confirmarRecompensa.AddField(_recompensa.EmailTutor);
            _confirmarRecompensa.AddField(_recompensa.IdAgenda);
            _confirmarRecompensa.AddField(_recompensa.IdCalendario);
            _confirmarRecompensa.AddField(_recompensa.Fecha);
            _confirmarRecompensa.SubmitN(1, true, false, false, false, null, new ResponseHandler(ConfirmarRecompensaCallback));
            // The field list is cleared after the submit call, so the next Confirm starts from an
            // empty form.
            _confirmarRecompensa.ClearFields();
        }

        // ---------------------------------------------------------------------------------------------
        public void ConfirmarRecompensaCallback(Response response, System.Object obj = null)
        {
            // After the server answers, the main screen checks again for validated rewards; the
            // check runs there because this dialog is already hidden.
            PrincipalController principal = Manager<GUIManager>.Instance.GetPantallaController(Pantalla.Principal) as PrincipalController;
            principal.StartCoroutine(principal.CheckRecompensasValidadas());
        }
    }
}
