/*
 * A pictogram tile whose selected state is the enabled flag of its highlight sprite. Tapping the
 * tile passes the pictogram name to the pictogram selection screen.
 */
using UnityEngine;

namespace TallaRen.GUI
{
    public class GUIPictograma : MonoBehaviour
    {
        [SerializeField]
        private UISprite _selected;

        /// <summary>
        /// There is no field for this: reading or writing IsSelected reads or toggles the highlight
        /// sprite directly.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _selected.enabled;
            }
            set
            {
                _selected.enabled = value;
            }
        }

        /// <summary>
        /// Forwards the pictogram to the pictogram selection screen.
        /// </summary>
        public void selectPictograma(string nPic)
        {
            (Manager<GUIManager>.Instance.GetPantallaController(Pantalla.SeleccionPictograma) as PantallaSeleccionPic).SelectPictograma(nPic);
        }
    }
}
