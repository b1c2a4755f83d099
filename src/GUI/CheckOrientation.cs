/*
 * Holds lists of portrait and landscape objects and of controllers to notify, and runs in edit
 * mode as well. Start caches the owning Controller's panel and leaves the stored orientation at
 * Landscape, overwriting the None that Reset sets. OrientationChanged calls OrientationChanged on
 * each listed controller.
 */
using UnityEngine;

namespace TallaRen.GUI {
    [ExecuteInEditMode]
    public class CheckOrientation : MonoBehaviour {
        private Orientation _orientation;
        [SerializeField]
        private GameObject[] _portraitObjects, _landscapeObjects;
        [SerializeField]
        private Controller[] _controllersAvisados;
        private UIPanel _panel;

        public GameObject[] Portrait
        {
            get
            {
                return _portraitObjects;
            }
        }

        public GameObject[] Landscape {
            get
            {
                return _landscapeObjects;
            }
        }

        public void Start() {
            Reset();
            // Needs a Controller on the same object; without one, GetComponent returns null and
            // reading Panel throws.
            _panel = GetComponent<Controller>().Panel;
            _orientation = Orientation.Landscape;
        }

        /// <summary>
        /// Forzar el proximo cambio.
        /// </summary>
        public void Reset() {
            _orientation = Orientation.None;
        }

        public Controller _Controller
        {
            get
            {
                return GetComponent<Controller>();
            }
        }

        private void OrientationChanged() {
            if (_controllersAvisados != null) {
                foreach (Controller contr in _controllersAvisados) {
                    contr.OrientationChanged();
                }
            }
        }
    } 
}
