using UnityEngine;

namespace TallaRen.GUI
{
    public abstract class Controller : MonoBehaviour
    {
        /// <summary>
        /// Panel principal de la vista.
        /// </summary>
        protected UIPanel _panel;

        /// <summary>
        /// Manager del gui.
        /// </summary>
        protected GUIManager _guiManager;

        /// <summary>
        /// Manager de conexion de sesión.
        /// </summary>
        protected SesionManager _sesionManager;

        /// <summary>
        /// Manager de las peticiones de red.
        /// </summary>
        protected NetworkManager _networkManager;

        /// <summary>
        /// Manager de los parsers.
        /// </summary>
        protected ParserManager _parserManager;

        /// <summary>
        /// Elementos del menú a desactivar.
        /// </summary>
        [SerializeField]
        protected MenuElement[] _menuElements;

        /// <summary>
        /// Pivotes de los laterales de la vista.
        /// </summary>
        [SerializeField]
        protected UISprite _leftLandPivot, _leftPortPivot, _rightPivot;

        /// <summary>
        /// Obtiene el panel de la vista.
        /// </summary>
        public UIPanel Panel
        {
            get
            {
                return _panel;
            }

            set
            {
                _panel = value;
            }
        }

        /// <summary>
        /// Obtiene el pivote izquierdo de la vista.
        /// </summary>
        public UISprite LeftLandPivot
        {
            get
            {
                return _leftLandPivot;
            }
        }

        public UISprite LeftPortPivot
        {
            get
            {
                return _leftPortPivot;
            }
        }

        /// <summary>
        /// Obtiene el pivote derecho de la vista.
        /// </summary>
        public UISprite RightPivot
        {
            get
            {
                return _rightPivot;
            }
        }

        /// <summary>
        /// Always true, so Colocar only ever uses the landscape left pivot.
        /// </summary>
        protected bool _pantallaLandscape
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Activa la vista.
        /// </summary>
        protected virtual void OnEnable()
        {
            _panel = GetComponent<UIPanel>();
            _guiManager = Manager<GUIManager>.Instance;
            _sesionManager = Manager<SesionManager>.Instance;
            _networkManager = Manager<NetworkManager>.Instance;
            _parserManager = Manager<ParserManager>.Instance;
        }

        /// <summary>
        /// (De)Activa los elementos del menú.
        /// </summary>
        protected virtual void SetMenuElementsEnabled(bool enabled = true)
        {
            if (_menuElements != null)
            {
                foreach (MenuElement element in _menuElements)
                {
                    if (element)
                    {
                        element.gameObject.SetActive(enabled);
                    }
                }
            }

            // The search includes this object's own UIPanel, so disabling also hides the view
            // itself.
            UIPanel[] panels = transform.GetComponentsInChildren<UIPanel>();

            for (int i = 0; i < panels.Length; i++)
            {
                panels[i].enabled = enabled;
            }
        }

        public virtual void OrientationChanged()
        {
            
        }

        /// <summary>
        /// Places obj at the fraction posicion/divisiones of the span between the pivots. With left
        /// -400, right 400 and 1/4, it goes to -400 + 800·0.25 = -200. Using absolute values
        /// assumes the left pivot is negative and the right is positive.
        /// </summary>
        protected void Colocar(GameObject obj, float posicion, float divisiones)
        {
            float pos;
            float leftLand = _leftLandPivot.transform.localPosition.x;
            float right = _rightPivot.transform.localPosition.x;
            float leftPort = _leftPortPivot.transform.localPosition.x;

            pos = ((_pantallaLandscape ? System.Math.Abs(right) + System.Math.Abs(leftLand) : System.Math.Abs(right) + System.Math.Abs(leftPort)) * (posicion / divisiones));            
            pos = _pantallaLandscape ? leftLand + pos : leftPort + pos;
            
            obj.transform.localPosition = new Vector3(pos, obj.transform.localPosition.y, obj.transform.localPosition.z);
        }
    }
}
