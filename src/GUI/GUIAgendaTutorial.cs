/*
 * A row for an agenda in a tutorial list, which holds the Agenda object it represents. Removing or
 * adding the agenda sends that agenda's _Id, as a string, to a GUI manager confirmation dialog.
 * ShowAgenda opens the agenda in the today view unless that view is already current, and then
 * switches views through the eye button.
 */
using UnityEngine;

namespace TallaRen.GUI
{
    public class GUIAgendaTutorial : MonoBehaviour{
        [SerializeField]
        private UITexture _imagen;
        [SerializeField]
        private UILabel _nombre;
        [SerializeField]
        private UILabel _fecha;
        [SerializeField]
        private UISprite _ojo;
        [SerializeField]
        private UISprite _eliminiar;
        [SerializeField]
        private UISprite _linea;

        private Agenda _agenda;
        private string _imagenString;


        public UITexture Imagen {
            get { return _imagen; }
        }

        public string ImagenString {
            get { return _imagenString; }
            set { _imagenString = value; }
        }

        public UILabel Nombre {
            get { return _nombre; }
        }

        public UILabel Fecha {
            get { return _fecha; }
        }

        public UISprite Linea {
            get { return _linea; }
        }

        public UISprite Ojo {
            get { return _ojo; }
        }

        public UISprite Eliminiar {
            get { return _eliminiar; }
        }

        public Agenda Agenda {
            get { return _agenda; }
            set { _agenda = value; }
        }

        public void RemoveAgendaTutorial()
        {
            // Agenda must be assigned before this runs, because its _Id is read and converted to a
            // string for the delete confirmation.
            Manager<GUIManager>.Instance.ShowDeleteAgendaTutorial(this.Agenda._Id.ToString());
        }

        public void ShowAgenda()
        {
            // When the today view is already current, nothing happens.
            if (Manager<GUIManager>.Instance.VistaActual != Vista.Hoy)
            {
                bool vieneDeCalendario = false;
                bool isEditing = false;

                // The two flags are computed only outside the Historias view and when the top of
                // the back stack is not null; otherwise both stay false.
                if (Manager<GUIManager>.Instance.VistaActual != Vista.Historias && Manager<GUIManager>.Instance.PreviousView.Peek() != null)
                {
                    // The flag is true when the view on top of the back stack is CrearCalendario.
                    // MostrarAgenda receives true only when that holds and the calendar controller
                    // is also in edit mode.
                    vieneDeCalendario = (Vista)Manager<GUIManager>.Instance.PreviousView.Peek() == Vista.CrearCalendario;
                    isEditing = Manager<GUIManager>.Instance.GetVistaController(Vista.CrearCalendario).IsModoEdicionActivated;
                }

                (Manager<GUIManager>.Instance.GetVistaController(Vista.Hoy) as VistaHoy).MostrarAgenda(_agenda, vieneDeCalendario && isEditing);
                // The view switch happens only after the today view has received the agenda.
                _ojo.GetComponent<MenuElement>().CambioVista();
            }
        }

        public void AddAgendaToTutorial()
        {
            Manager<GUIManager>.Instance.ShowAceptarAgendaTutorial(this.Agenda._Id.ToString());
        }
    }
}
