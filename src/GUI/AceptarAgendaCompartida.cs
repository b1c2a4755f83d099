/*
 * Shows one pending shared-agenda invitation and sends the user's answer to it. ShowWithAgendas
 * looks up the invitation by id in the main screen's ListaAgendasCompartidas and keeps it in
 * _agenda. Aceptar and Rechazar each post the session email, the session value, the agenda id and
 * both emails through their own form, then remove the entry from that shared list. Every answer
 * path ends in Callback, which hides the dialog and passes the current shared list to
 * HideAceptarAgendaCompartida; Cancel passes null instead.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TallaRen.GUI
{
    public class AceptarAgendaCompartida : MonoBehaviour
    {
        [SerializeField]
        private NGUIForm _aceptarForm;
        [SerializeField]
        private NGUIForm _rechazarForm;
        [SerializeField]
        private UILabel _label;
        /// <summary>
        /// Null when no pending invitation matched; Aceptar and Rechazar then send nothing and only
        /// close the dialog.
        /// </summary>
        private AgendaCompartida _agenda;


        /// <summary>
        /// If no entry matches idAgenda (already answered, or gone from the list fetched again),
        /// the loop leaves i equal to Count: the dialog then only says so, and answering it closes it.
        /// </summary>
        public void ShowWithAgendas(int idAgenda)
        {
            List<AgendaCompartida> lista = (Manager<GUIManager>.Instance.GetPantallaController(Pantalla.Principal) as PrincipalController).ListaAgendasCompartidas;
            int i = 0;
            // Linear search where the first match wins. Example: ids [4, 7, 9] and idAgenda 7 stop
            // the loop with i = 1; idAgenda 5 leaves i = 3, equal to Count.
            for (; i < lista.Count; i++)
            {
                Debug.Log(lista[i]._IdAgenda + ", " + idAgenda);
                if (lista[i]._IdAgenda == idAgenda)
                {
                    break;
                }
            }
            if (i == lista.Count)
            {
                _label.text = "Esta invitación ya no está pendiente.";
                _agenda = null;
                return;
            }

            _label.text = "El usuario " + lista[i]._EmailCreador + " ha compartido esta agenda contigo. ¿Deseas aceptar la invitación?";
            _agenda = lista[i];
        }

        public void Aceptar()
        {
            // Callback ignores its response argument, so passing null just closes the dialog.
            if (_agenda == null)
            {
                Callback(null);
                return;
            }
            // Fields are cleared before and after filling, so only these five values, in this
            // order, go out with this submission.
            _aceptarForm.ClearFields();
            _aceptarForm.AddField(Manager<TallaRen.SesionManager>.Instance._Usuario._Email);
            _aceptarForm.AddField(Manager<TallaRen.SesionManager>.Instance._Sesion);
            _aceptarForm.AddField(_agenda._IdAgenda.ToString());
            _aceptarForm.AddField(_agenda._EmailCreador);
            _aceptarForm.AddField(_agenda._EmailInvitado);
            // The removal below does not depend on Callback or on the reply, so the entry leaves
            // the pending list whatever the server answers.
            _aceptarForm.SubmitN(1, true, false, false, false, null, new ResponseHandler(Callback));
            _aceptarForm.ClearFields();

            (Manager<GUIManager>.Instance.GetPantallaController(Pantalla.Principal) as PrincipalController).ListaAgendasCompartidas.Remove(_agenda);
        }

        public void Rechazar()
        {
            if (_agenda == null)
            {
                Callback(null);
                return;
            }
            _rechazarForm.ClearFields();
            _rechazarForm.AddField(Manager<TallaRen.SesionManager>.Instance._Usuario._Email);
            _rechazarForm.AddField(Manager<TallaRen.SesionManager>.Instance._Sesion);
            _rechazarForm.AddField(_agenda._IdAgenda.ToString());
            _rechazarForm.AddField(_agenda._EmailCreador);
            _rechazarForm.AddField(_agenda._EmailInvitado);
            // Same five fields in the same order as Aceptar, sent through the reject form instead.
            _rechazarForm.SubmitN(1, true, false, false, false, null, new ResponseHandler(Callback));
            _rechazarForm.ClearFields();

            (Manager<GUIManager>.Instance.GetPantallaController(Pantalla.Principal) as PrincipalController).ListaAgendasCompartidas.Remove(_agenda);
        }

        public void Cancel()
        {
            // Passes null where Callback passes the shared list, so closing without answering
            // hands over no list.
            Manager<GUIManager>.Instance.HideAceptarAgendaCompartida(null);
        }

        private void Callback(Response response, object obj = null)
        {
            // Hands over the shared list after Aceptar or Rechazar has already removed the
            // answered entry.
            Manager<GUIManager>.Instance.HideAceptarAgendaCompartida((Manager<GUIManager>.Instance.GetPantallaController(Pantalla.Principal) as PrincipalController).ListaAgendasCompartidas);
        }
    }
}
