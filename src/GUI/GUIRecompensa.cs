/*
 * A reward row used in the history and favourites lists, and as the way in to choosing a reward
 * for a task. _historial decides which list controller Favorite and SelectRecompensa use, while
 * Archivar uses whatever view is current. Choosing a reward copies its id, texture and shown name
 * onto the GUITarea of the task that list is assigning. It then flags the today view's data as
 * changed and goes back.
 */
using UnityEngine;

namespace TallaRen.GUI
{
    public class GUIRecompensa : MonoBehaviour {

        [SerializeField]
        private UITexture _imagen;
        [SerializeField]
        private UISprite _añadir;
        [SerializeField]
        private UILabel _nombre;
        [SerializeField]
        private UISprite _linea;
        [SerializeField]
        private GameObject _fav;
        [SerializeField]
        private UISprite _favorito;
        [SerializeField]
        private UISprite _archivarIcon;
        
        private Recompensa _recompensa;
        private int _index;
        private GUIManager _guiManager;
        /// <summary>
        /// Defaults to true, so a row sends its calls to the history list unless IsHistorial is set
        /// to false for favourites.
        /// </summary>
        private bool _historial = true;

        // Use this for initialization
        void Start() {
            _guiManager = Manager<GUIManager>.Instance;
        }

        public GameObject Fav { get { return _fav; } }

        /// <summary>
        /// The favourite state is held only in the enabled flag of the favourite sprite.
        /// </summary>
        public bool IsFavorito
        {
            get
            {
                return _favorito.enabled;
            }
            set
            {
                _favorito.enabled = value;
            }
        }

        public bool IsHistorial
        {
            get
            {
                return _historial;
            }
            set
            {
                _historial = value;
            }
        }

        public UILabel Nombre {
            get { return _nombre; }
        }

        public UITexture Imagen {
            get { return _imagen; }
        }

        public UISprite Añadir {
            get { return _añadir; }
        }

        public UISprite ArchivarIcon
        {
            get { return _archivarIcon; }
        }

        public UISprite Linea {
            get { return _linea; }
        }

        public int Index {
            get { return _index; }
            set { _index = value; }
        }

        public Recompensa _Recompensa {
            get { return _recompensa; }
            set { _recompensa = value; }
        }

        public void Favorite()
        {
            // The star is toggled before the list is notified. IsHistorial then selects the
            // HistorialRecompensas or the FavoritosRecompensa controller.
            IsFavorito = !IsFavorito;
            if(IsHistorial)
            {
                (Manager<GUIManager>.Instance.GetVistaController(Vista.HistorialRecompensas) as VistaListaRecompensa).Favorite(gameObject);
            }
            else
            {
                (Manager<GUIManager>.Instance.GetVistaController(Vista.FavoritosRecompensa) as VistaListaRecompensa).Favorite(gameObject);
            }
            
        }

        /// <summary>
        /// Activates the row with placeholder text and the parent sprite in place of the picture,
        /// and clears the bound reward.
        /// </summary>
        public void Show()
        {
            gameObject.SetActive(true);
            _nombre.text = "Sin nombre";
            _imagen.enabled = false;
            _imagen.parent.GetComponent<UISprite>().enabled = true;
            _recompensa = null;
        }

        public void ShowSelectRecompensa()
        {
            // The task waiting for a reward comes from the today view's TareaAsignar and is given
            // to the reward picker.
            GameObject tarea = (Manager<GUIManager>.Instance.GetVistaController(Vista.Hoy) as VistaHoy).TareaAsignar;
            _guiManager.ShowSelectRecompensa(tarea);
        }

        public void SelectRecompensa()
        {
            // Uses the same IsHistorial flag as Favorite to decide which list's pending task
            // receives the reward.
            if(IsHistorial)SelectRecompensaHistorial();
            else SelectRecompensaFavoritos();
        }

        public void SelectRecompensaHistorial()
        {
            GameObject tarea = (Manager<GUIManager>.Instance.GetVistaController(Vista.HistorialRecompensas) as VistaListaRecompensa).TareaAsignar;
            // _Recompensa must be set, since its _Id is read. The texture and the name are copied
            // from this row's widgets, so the task gets exactly what the row shows.
            tarea.GetComponent<GUITarea>()._IDRecompensa = _recompensa._Id;
            tarea.GetComponent<GUITarea>().RecompensaTexture = _imagen.mainTexture;
            tarea.GetComponent<GUITarea>().RecompensaName = _nombre.text;
            (_guiManager.GetVistaController(Vista.Hoy) as VistaHoy).DataChanged = true;
            // After the today view is flagged as changed, the picker closes by going back to the
            // previous view.
            _guiManager.Back();
        }

        public void SelectRecompensaFavoritos()
        {
            // The same steps as SelectRecompensaHistorial, except that the pending task is read
            // from the favourites list controller.
            GameObject tarea = (Manager<GUIManager>.Instance.GetVistaController(Vista.FavoritosRecompensa) as VistaListaRecompensa).TareaAsignar;
            tarea.GetComponent<GUITarea>()._IDRecompensa = _recompensa._Id;
            tarea.GetComponent<GUITarea>().RecompensaTexture = _imagen.mainTexture;
            tarea.GetComponent<GUITarea>().RecompensaName = _nombre.text;
            (_guiManager.GetVistaController(Vista.Hoy) as VistaHoy).DataChanged = true;
            _guiManager.Back();
        }

        /// <summary>
        /// Archives through the controller of the current view, which must be a
        /// VistaListaRecompensa.
        /// </summary>
        public void Archivar()
        {
            (Manager<GUIManager>.Instance.GetVistaController(Manager<GUIManager>.Instance.VistaActual) as VistaListaRecompensa).Archivar(this);
        }
    }
}
