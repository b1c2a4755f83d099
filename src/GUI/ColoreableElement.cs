/*
 * On a screen size change, colours each listed widget from the small palette on tablets and the
 * big palette otherwise, matching widgets and colours by index. Null widgets are skipped, but each
 * palette needs at least as many entries as there are widgets.
 */
using UnityEngine;

namespace TallaRen.GUI
{
    public class ColoreableElement : DynamicElement {

        [SerializeField]
        UIWidget[] _coloreableElements;

        [SerializeField]
        Color[] _smallColors, _bigColors;

        protected override void OnScreenSizeChanged()
        {        
            if (Manager<GUIManager>.Instance.IsTablet)
            {
                for (int i = 0; i < _coloreableElements.Length; i++)
                {
                    if (_coloreableElements[i] != null)
                        _coloreableElements[i].color = _smallColors[i];
                }
            }
            else
            {
                for (int i = 0; i < _coloreableElements.Length; i++)
                {
                    if (_coloreableElements[i] != null)
                        _coloreableElements[i].color = _bigColors[i];
                }
            }            
        }
    }
}
