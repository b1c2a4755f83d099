/*
 * Sets the font size of each listed NGUI label when the screen size changes: _smallSize on tablets
 * and _bigSize on other devices, one entry per label. Unlike ResizableElement, slots are not
 * checked for null, so every slot must hold a label.
 */
using UnityEngine;

namespace TallaRen.GUI
{
    public class ResizableLabel : DynamicElement
    {
        [SerializeField]
        private UILabel[] _resizableElements = null;
        [SerializeField]
        private int[] _smallSize = null;
        [SerializeField]
        private int[] _bigSize = null;

        protected override void OnScreenSizeChanged()
        {            
            if (Manager<GUIManager>.Instance.IsTablet)
            {
                for (int i = 0; i < this._resizableElements.Length; i++)
                {
                    this._resizableElements[i].fontSize = this._smallSize[i];
                }
            }
            else
            {
                for (int i = 0; i < this._resizableElements.Length; i++)
                {
                    this._resizableElements[i].fontSize = this._bigSize[i];
                }
            }
        }
    }
}
