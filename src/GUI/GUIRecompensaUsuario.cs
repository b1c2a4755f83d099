/*
 * A row showing a reward that is available to one user. It holds the reward id, the date, the
 * order and the user's email, all set by the code that fills the list. ConcederRecompensa hides
 * the panel of available rewards and passes those four values to the users list controller, which
 * shows the grant dialog.
 */
using UnityEngine;

namespace TallaRen.GUI
{
    public class GUIRecompensaUsuario : MonoBehaviour {

        [SerializeField]
        private UITexture _imagen;

        [SerializeField]
        private UILabel _nombre;

        [SerializeField]
        private UISprite _linea;

        [SerializeField]
        private int _orden_recompensa;

        [SerializeField]
        private int _;

        private Recompensa _recompensa;
        private int _idRecompensa;
        /// <summary>
        /// Orden starts at 0, and Fecha and EmailUser start as empty strings. These defaults are
        /// what ConcederRecompensa passes if the list never assigns them.
        /// </summary>
        private int _ordenRecompensa = 0;
        private GUIManager _guiManager;
        private string _imagenString = "";
        private string _fechaRecompensa = "";
        private string _userEmail = "";

        // Use this for initialization
        void Start() {
            _guiManager = Manager<GUIManager>.Instance;
        }

        public string EmailUser
        {
            get { return _userEmail; }
            set { _userEmail = value; }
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

        public int IdRecompensa {
            get { return _idRecompensa; }
            set { _idRecompensa = value; }
        }

        public string Fecha {
            get { return _fechaRecompensa; }
            set { _fechaRecompensa = value; }
        }

        public int Orden {
            get { return _ordenRecompensa; }
            set { _ordenRecompensa = value; }
        }

        /// <summary>
        /// Activates the row, resets its label and picture to the placeholder state, and clears the
        /// bound reward.
        /// </summary>
        public void Show()
        {
            gameObject.SetActive(true);
            _nombre.text = "Sin nombre";
            _imagen.enabled = false;
            _imagen.parent.GetComponent<UISprite>().enabled = true;
            _recompensa = null;
        }

        public void ConcederRecompensa()
        {
            // The available-rewards panel is hidden before the grant dialog is asked to open.
            Manager<GUIManager>.Instance.HideRecompensasDisponibles();
            (Manager<GUIManager>.Instance.GetVistaController(Vista.ListaUsuarios) as VistaListaUsuarios).ShowConcederRecompensa(_userEmail, _idRecompensa, _fechaRecompensa, _ordenRecompensa);
        }

        
    }
}
