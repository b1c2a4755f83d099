/*
 * Sets the local scale of each listed transform when the screen size changes: _smallSize on
 * tablets and _bigSize on other devices. Null entries are skipped, but both size arrays are
 * indexed in step with the element array and must be at least as long.
 */
using UnityEngine;

namespace TallaRen.GUI
{
    public class ResizableElement : DynamicElement
    {
        [SerializeField]
        private Transform[] _resizableElements = null;
        [SerializeField]
        private Vector3[] _smallSize = null;
        [SerializeField]
        private Vector3[] _bigSize = null;

        protected override void OnScreenSizeChanged()
        {
            if (Manager<GUIManager>.Instance.IsTablet)
            {
                for (int i = 0; i < this._resizableElements.Length; i++)
                {
                    // A null slot is skipped, but its size entry is still counted by index, so the
                    // arrays stay aligned.
                    if (this._resizableElements[i] != null)
                    {
                        this._resizableElements[i].transform.localScale = this._smallSize[i];
                    }
                }
            }
            else
            {
                for (int i = 0; i < this._resizableElements.Length; i++)
                {
                    if (this._resizableElements[i] != null)
                    {
                        this._resizableElements[i].transform.localScale = this._bigSize[i];
                    }
                }
            }
        }
    }
}
