/*
 * Asks the server to restart today's agenda and then reruns the today view. Reset posts the user's
 * email, the session, the device's local date and the today view's agenda id through the NGUIForm
 * on this object. The callback then refreshes that view and calls Simular(true).
 */
using UnityEngine;
using System;

namespace TallaRen.GUI
{
    public class Restart : MonoBehaviour
    {
        public void Reset()
        {
            Debug.Log("MANUAL RESET!");

            NGUIForm form = this.GetComponent<NGUIForm>();
            // The form is cleared first, so fields left from an earlier submit are not sent again.
            form.ClearFields();
            form.AddField(Manager<SesionManager>.Instance._Usuario._Email);
            form.AddField(Manager<SesionManager>.Instance._Sesion);
            // Uses the device's local clock, formatted as four-digit year, month and day joined by
            // dashes.
            form.AddField(DateTime.Now.ToString("yyyy-MM-dd"));
            VistaHoy controller = (Manager<GUIManager>.Instance.GetVistaController(Vista.Hoy) as VistaHoy);
            form.AddField(controller._Agenda._Id.ToString());
            form.SubmitN(1, true, false, false, false, null, new ResponseHandler(EsperarRefrescoCallback));
        }

        void EsperarRefrescoCallback(Response response, System.Object obj = null)
        {
            // The today view is reloaded and run again only once the server has answered.
            VistaHoy controller = Manager<GUIManager>.Instance.GetVistaController(Vista.Hoy) as VistaHoy;

            controller.RefrescarVista();
            controller.Simular(true);
        }
    }
}
