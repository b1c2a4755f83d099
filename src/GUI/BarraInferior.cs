/*
 * Drives a bottom bar of back, name, pictogram and action buttons. At start it places the back
 * button and name label from the GUI manager's pivots, and Mostrar switches individual elements on
 * or off. It loads a pictogram image from a stored URL and forwards button presses to the GUI
 * manager or to the current view's controller. Mostrar(Pictograma) and RefrescarVista clear the
 * pictogram texture and URL, so a URL must be set and LoadPictograma called again to show an
 * image.
 */
using UnityEngine;

namespace TallaRen.GUI
{
    public class BarraInferior : MonoBehaviour
    {
        [SerializeField]
        private UISprite _volver;
        [SerializeField]
        private UILabel _nombre;
        [SerializeField]
        private GameObject _pictograma;
        [SerializeField]
        private UISprite _cancelar, _confirmar,_favorito, _compartido,_asignarUsuario,_crearGrupo;
        [SerializeField]
        private GameObject _fav, _compartir;
        [SerializeField]
        private GameObject _refresco;
        GUIManager _guiManager;

        public string Nombre
        {
            get
            {
                return _nombre.text;
            }
            set
            {
                _nombre.text = value;
                Debug.Log("======================== Nombre = " + _nombre.text);
            }
        }

        private string _urlPictograma;
        public string _UrlPictograma
        {
            get
            {
                return _urlPictograma;
            }
            set
            {
                _urlPictograma = value;
            }
        }

        /// <summary>
        /// Favourite and shared state live only in the enabled flag of their sprites, so Mostrar
        /// also changes what these properties report when it switches those sprites.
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

        public bool IsCompartido
        {
            get
            {
                return _compartido.enabled;
            }
            set
            {
                _compartido.enabled = value;
            }
        }

        public float PosVolver
        {
            get
            {
                return _volver.transform.localPosition.x;
            }
            set
            {
                Vector3 pos = _volver.transform.localPosition;
                _volver.transform.localPosition = new Vector3(value,pos.y,pos.z);
            }
        }

        /// <summary>
        /// Returns null whenever the child texture is disabled, as it is after Mostrar(Pictograma)
        /// or RefrescarVista until LoadPictograma enables it again.
        /// </summary>
        public Texture Pictograma
        {
            get
            {
                if (!_pictograma.GetComponentInChildren<UITexture>().enabled)
                    return null;

                return _pictograma.GetComponentInChildren<UITexture>().mainTexture;
            }
        }

        public UITexture GetPictograma()
        {
            return _pictograma.GetComponentInChildren<UITexture>();
        }

        /// <summary>
        /// Does nothing unless the bar is active in the hierarchy, an ImageDecoder child exists and
        /// the stored URL is non-empty; otherwise the texture is left as it was. The decoder
        /// renders into the same child UITexture, which is then enabled.
        /// </summary>
        public void LoadPictograma()
        {
            if (gameObject.activeInHierarchy && _pictograma.GetComponentInChildren<ImageDecoder>() != null && _UrlPictograma != null && _UrlPictograma.Length > 0) 
            {
                _pictograma.gameObject.SetActive(true);
                _pictograma.GetComponentInChildren<ImageDecoder>().RenderImage(_UrlPictograma, GetPictograma());
                _pictograma.GetComponentInChildren<UITexture>().enabled = true;
            }
        }

        public GameObject AsignarUsuarioButton {
            get
            {
                return _asignarUsuario.gameObject;
            }
        }

        /// <summary>
        /// Activa o no el elemento en concreto.
        /// </summary>
        public void Mostrar(BarraIndex index, bool enabled = true, bool inputHabilitado = true)
        {
            // inputHabilitado only affects the pictogram colliders and the name input and
            // collider; the other cases ignore it.
            switch (index)
            {
                case BarraIndex.Volver:
                    this._volver.enabled = enabled;
                    break;
                // Showing or hiding the pictogram wipes its texture and stored URL, so a caller
                // must set _UrlPictograma and call LoadPictograma afterwards.
                case BarraIndex.Pictograma:
                    _pictograma.gameObject.GetComponentInChildren<UITexture>(true).enabled = false;
                    _pictograma.gameObject.GetComponentInChildren<UITexture>(true).mainTexture = null;
                    _urlPictograma = "";

                    this._pictograma.GetComponent<UISprite>().enabled = enabled;
                    this._pictograma.SetActive(enabled);
                    foreach (Collider c in _pictograma.GetComponentsInChildren<Collider>())
                    {
                        c.enabled = inputHabilitado;
                    }
                    break;
                // The name input value is cleared on every call, whether the name is being shown
                // or hidden.
                case BarraIndex.Nombre:
                    this._nombre.enabled = enabled;
                    this._nombre.gameObject.GetComponent<UIInput>().enabled = inputHabilitado;
                    this._nombre.gameObject.GetComponent<BoxCollider>().enabled = inputHabilitado;
                    this._nombre.gameObject.GetComponent<UIInput>().value = "";
                    break;
                case BarraIndex.Cancelar:
                    this._cancelar.enabled = enabled;
                    break;
                case BarraIndex.Confirmar:
                    this._confirmar.enabled = enabled;
                    break;
                case BarraIndex.Favorito:
                    this._favorito.enabled = enabled;
                    this._fav.SetActive(enabled);
                    break;
                case BarraIndex.AsignarUsuario:
                    this._asignarUsuario.enabled = enabled;
                    break;
                case BarraIndex.CrearGrupo:
                    this._crearGrupo.enabled = enabled;
                    break;
                // The shared marker sprite is switched off in both directions; enabled only
                // controls the share button object.
                case BarraIndex.Compartido:
                    this._compartido.enabled = false;
                    this._compartir.SetActive(enabled);
                    break;
                case BarraIndex.Refresco:
                    this._refresco.SetActive(enabled);
                    break;
            }
        }

        void Start()
        {
            IsFavorito = false;
            IsCompartido = false;
            _guiManager = Manager<GUIManager>.Instance;
            float centerX;
            float leftPivotX;

            // Landscape means width greater than height, so a square screen uses the portrait
            // pivot.
            if (Screen.width > Screen.height)
            {
                // The centre is the midpoint of the left and right pivots; for example, pivots at
                // -500 and 500 give 0.
                centerX = (_guiManager.LeftLandPivot.transform.localPosition.x + _guiManager.RightPivot.transform.localPosition.x) / 2;
                leftPivotX = _guiManager.LeftLandPivot.transform.localPosition.x;
            }
            else {
                centerX = (_guiManager.LeftPortPivot.transform.localPosition.x + _guiManager.RightPivot.transform.localPosition.x) / 2;
                leftPivotX = _guiManager.LeftPortPivot.transform.localPosition.x;
            }

            _volver.transform.localPosition = new Vector3(leftPivotX, _volver.transform.localPosition.y, _volver.transform.localPosition.z);
            _nombre.transform.localPosition = new Vector3(centerX, _nombre.transform.localPosition.y, _nombre.transform.localPosition.z);
            // The pictogram sits left of the centred name by half of the label width plus 10, with
            // integer division. For example, centre 0 and width 200 give -105, and width 201 also
            // gives -105.
            _pictograma.transform.localPosition = new Vector3(centerX-((_nombre.width+10)/2), _pictograma.transform.localPosition.y, _pictograma.transform.localPosition.z);
        }


        public void SelectPictogram()
        {
            ///Show a list with Pictograms to choose.
            Manager<GUIManager>.Instance.ShowSelectImagenBarra(this);
        }

        /// <summary>
        /// After the GUI manager refreshes the view, the pictogram is cleared as in Mostrar. Its
        /// visibility then follows this component's own MonoBehaviour enabled flag, and the name is
        /// reset to placeholder text.
        /// </summary>
        public void RefrescarVista()
        {
            Manager<GUIManager>.Instance.RefrescarVista();
            

            _pictograma.gameObject.GetComponentInChildren<UITexture>(true).enabled = false;
            _pictograma.gameObject.GetComponentInChildren<UITexture>(true).mainTexture = null;
            _urlPictograma = "";

            this._pictograma.GetComponent<UISprite>().enabled = enabled;
            this._pictograma.SetActive(enabled);
            this._nombre.text = "Sin nombre";
        }

        /// <summary>
        /// The new favourite value reaches a view controller only while the current view is
        /// CrearAgenda; in any other view the change stays on the bar.
        /// </summary>
        public void Favorite() {
            IsFavorito = !IsFavorito;
            if (_guiManager.VistaActual == Vista.CrearAgenda) {
                (_guiManager.GetVistaController(Vista.CrearAgenda) as VistaAgenda).IsFavorite = IsFavorito;
            }
        }

        /// <summary>
        /// Outside CrearAgenda nothing is shared; the current view is only logged.
        /// </summary>
        public void Compartir()
        {
            if (_guiManager.VistaActual == Vista.CrearAgenda)
            {
                (_guiManager.GetVistaController(Vista.CrearAgenda) as VistaAgenda).Compartir();
                return;
            }

            Manager<GUIManager>.Log(_guiManager.VistaActual);
        }

        public void ShowCancel()
        {
            _guiManager.ShowCancel();
        }

        public void Confirm()
        {
            _guiManager.Confirm();
        }

        public void Volver()
        {
            _guiManager.Volver();
        }

        public void ShowCreateGroup()
        {
            _guiManager.ShowCreateGroup();
        }

        /// <summary>
        /// A user with IsTEAAF set skips the popup: the calendar view is marked changed, cleared of
        /// any group and assigned to that user's own email.
        /// </summary>
        public void ShowAsignarCalendario()
        {            
            if (Manager<SesionManager>.Instance._Usuario.IsTEAAF)
            {
                (_guiManager.GetVistaController(Vista.CrearCalendario) as VistaCalendario).DataChanged = true;
                (_guiManager.GetVistaController(Vista.CrearCalendario) as VistaCalendario).GrupoSelected = null;
                (_guiManager.GetVistaController(Vista.CrearCalendario) as VistaCalendario).UserSelected = Manager<SesionManager>.Instance._Usuario._Email;
                _guiManager.ShowUserAsignado(1);
                return;
            }

            _guiManager.ShowAsignarCalendario();
        }

        /// <summary>
        /// Only a non-empty input marks the name as changed; clearing the name never resets the
        /// flag.
        /// </summary>
        public void NombreCambiado()
        {
            if(!string.IsNullOrEmpty(_nombre.GetComponent<UIInput>().value))
                _guiManager.GetVistaController(_guiManager.VistaActual).NombreCambiado = true;
        }

        /// <summary>
        /// Works only in CrearAgenda. The pictogram's parent is recorded on that view's controller
        /// as the object to change, then the texture's ImageDecoder opens image selection for it.
        /// </summary>
        public void SelectImage()
        {
            if (Manager<GUIManager>.Instance.VistaActual == Vista.CrearAgenda)
            {
                Manager<GUIManager>.Instance.GetVistaController(Vista.CrearAgenda)._PictogramaCambiar = GetPictograma().transform.parent.gameObject;
                GetPictograma().GetComponent<ImageDecoder>().SelectImage(GetPictograma().transform.parent.gameObject, Manager<GUIManager>.Instance.GetVistaController(Vista.CrearAgenda));
            }
        }
    }
}
