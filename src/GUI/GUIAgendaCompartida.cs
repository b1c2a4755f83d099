/*
 * A row for an agenda that another user has shared with this user. The code that fills the list
 * sets the agenda id and the emails of the user and the inviter. Show returns the row to a
 * placeholder look, and accepting it passes only the id to the GUI manager's confirmation for
 * shared agendas.
 */
using UnityEngine;

namespace TallaRen.GUI
{
    /// <summary>
    /// Esta clase se encarga de controlar una agenda compartida en la vista agendas compartidas
    /// </summary>
    public class GUIAgendaCompartida : MonoBehaviour {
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

        private string _userEmail ="";
        private string _inviterEmail = "";

        // Use this for initialization
        void Start() {
            // The GUI manager singleton is cached when Start runs. AceparAgenda reads
            // Manager<GUIManager>.Instance directly instead, so it does not depend on Start having
            // run first.
            _guiManager = Manager<GUIManager>.Instance;
        }

        public string EmailUser
        {
            get { return _userEmail; }
            set { _userEmail = value; }
        }

        public string EmailInviter
        {
            get { return _inviterEmail; }
            set { _inviterEmail = value; }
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
        /// Activates the row and resets its visuals: the label reads "Sin nombre" and the picture
        /// is hidden, with its parent sprite shown instead. Nothing from earlier content stays
        /// visible until the caller sets Nombre and Imagen again.
        /// </summary>
        public void Show()
        {
            gameObject.SetActive(true);
            _nombre.text = "Sin nombre";
            _imagen.enabled = false;
            _imagen.parent.GetComponent<UISprite>().enabled = true;
            _agenda = null;
        }

        public void AceparAgenda()
        {
            // Only the id goes to the confirmation. The two emails stay on the row for callers
            // that read EmailUser and EmailInviter.
            Manager<GUIManager>.Instance.ShowAceptarAgendaCompartida(_idAgenda);
        }

    }
}
