/*
 * An agenda row in the picker of the today view. Show resets it to a placeholder, and choosing it
 * passes the agenda id to the today view controller and then closes the picker.
 */
using UnityEngine;

namespace TallaRen.GUI
{
    public class GUIAgendaHoy : MonoBehaviour {
        [SerializeField]
        private UITexture _imagen;
        [SerializeField]
        private UILabel _nombre;
        [SerializeField]
        private UISprite _linea;

        private Agenda _agenda;
        private int _idAgenda;
        private GUIManager _guiManager;
        private string _imagenString = "";

        // Use this for initialization
        void Start() {
            _guiManager = Manager<GUIManager>.Instance;
        }
        
        public UILabel Nombre {
            get { return _nombre; }
        }

        public UITexture Imagen {
            get { return _imagen; }
        }

        public string ImagenString {
            get { return _imagenString; }
            set { _imagenString = value; }
        }

        public UISprite Linea {
            get { return _linea; }
        }

        public int IdAgenda {
            get { return _idAgenda; }
            set { _idAgenda = value; }
        }

        /// <summary>
        /// Shows the row with placeholder text and the parent sprite in place of the picture. The
        /// owner of the list then fills in Nombre, Imagen and IdAgenda.
        /// </summary>
        public void Show()
        {
            gameObject.SetActive(true);
            _nombre.text = "Sin nombre";
            _imagen.enabled = false;
            _imagen.parent.GetComponent<UISprite>().enabled = true;
            _agenda = null;
        }

        /// <summary>
        /// Order matters here: VistaHoy gets the selected id through AgendaSelected first, and only
        /// after that does HideAgendasHoy close the list of agendas.
        /// </summary>
        public void AceparAgenda()
        {
            (Manager<GUIManager>.Instance.GetVistaController(Vista.Hoy) as VistaHoy).AgendaSelected(_idAgenda);
            Manager<GUIManager>.Instance.HideAgendasHoy();
        }
    }
}
