/*
 * A day cell in the calendar editor. It stores the agenda assigned to one day and month, along
 * with the task ids and the tasks linked to it, and -1 marks a cell with no agenda. Tapping the
 * cell opens the agenda picker, or it shows that day's agenda for the calendar's user in the today
 * view when a calendar is not being created and an agenda is set. Delete asks the calendar
 * controller to remove the cell's agenda, then hides the picture and the delete icon and resets
 * the id.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TallaRen.GUI
{
    public class GUIDiaCalendar : MonoBehaviour
    {

        [SerializeField]
        private UITexture _pictograma;
        [SerializeField]
        private UISprite _deleteSprite;
        
        private List<int> _listaIdsTareas;
        private List<Tarea> _listaTareas;
        private int _idAgenda;
        private int _dia;
        private int _mes;
        private bool _tieneSubtareas;
        private bool _subtareasCargadas;
        private GUIManager _guiManager;
       


        /// <summary>
        /// This property can only be set. It shows or hides the whole game object of the delete
        /// sprite, not only the sprite.
        /// </summary>
        public bool IsModoEdicionEnabled
        {
            set { _deleteSprite.gameObject.SetActive(value); }
        }

        public bool TieneSubtareas
        {
            get { return _tieneSubtareas; }
            set { _tieneSubtareas = value; }
        }

        public bool SubtareasCargadas
        {
            get { return _subtareasCargadas; }
            set { _subtareasCargadas = value; }
        }

        // Use this for initialization
        void Start()
        {
            _guiManager = Manager<GUIManager>.Instance;
            _listaIdsTareas = new List<int>();
            _listaTareas = new List<Tarea>();
            // -1 is the "no agenda" marker that ButtonDia checks before showing the day's agenda.
            IDAgenda = -1;
        }
       

        public Texture Pictograma
        {
            get { return _pictograma.mainTexture; }
            set { _pictograma.mainTexture = value;  }
        }

        public int IDAgenda
        {
            get { return _idAgenda; }
            set
            {
                if(value != _idAgenda)
                {
                    _idAgenda = value;
                }
            }
        }

        public List<int> IDTareas
        {
            get { return _listaIdsTareas; }
            set { _listaIdsTareas = value; }
        }

        public List<Tarea> Tareas
        {
            get { return _listaTareas; }
            set { _listaTareas = value; }
        }

        public int Dia
        {
            get { return _dia; }
            set { _dia = value; }
        }

        public int Mes
        {
            get { return _mes; }
            set { _mes = value; }
        }

        /// <summary>
        /// Each read builds a new CalendarioUsuario from the current id, day and month, so later
        /// changes to the cell do not reach objects that were read earlier.
        /// </summary>
        public CalendarioUsuario _CalendarioUsuario
        {
            get
            {
                return new CalendarioUsuario { _IdAgenda = IDAgenda, _Dia = Dia, _Mes = Mes };
            }

        }

        public void ShowSelectAgenda()
        {
            _guiManager.ShowSelectAgenda(gameObject);
        }

        public void AsignarRecompensa(Usuario usuario)
        {
            (_guiManager.GetVistaController(Vista.Hoy) as VistaHoy).MostrarAgendaUsuario(_dia,_mes, usuario);
            GetComponent<MenuElement>().CambioVista();
        }

        public void ButtonDia()
        {
            // For example, with IsCreateCalendar false and IDAgenda 12, the day is shown for
            // UsuarioMostrar. With IsCreateCalendar true, or with IDAgenda -1, the agenda picker
            // opens instead.
            if (!(_guiManager.GetVistaController(Vista.CrearCalendario) as VistaCalendario).IsCreateCalendar && _idAgenda != -1)
            {
                AsignarRecompensa((_guiManager.GetVistaController(Vista.CrearCalendario) as VistaCalendario).UsuarioMostrar);
            }
            else ShowSelectAgenda();
        }

        public void Volver()
        {
            // The picture is enabled again only if it has a texture, before going back to the
            // previous view.
            if (Pictograma != null) _pictograma.enabled = true;
            _guiManager.Back();
        }

        public void Delete() {
            (_guiManager.GetVistaController(Vista.CrearCalendario) as VistaCalendario).DeleteAgenda(gameObject);
            // Looks for a direct child named "+" and turns its label back on. A cell without that
            // child skips this step.
            Transform contador = transform.Find("+");
            if(contador != null)
            {
                contador.GetComponent<UILabel>().enabled = true;
            }

            _deleteSprite.enabled = false;
            _pictograma.enabled = false;
            // Only positive ids are logged and reset to -1. An id of 0 or -1 is left as it is.
            if(IDAgenda>0)
            {
                Manager<GUIManager>.Log("Agenda " + IDAgenda + " Deleted!");
                IDAgenda = -1;
            }
        }


    }
}
