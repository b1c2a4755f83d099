/*
 * Handles a community button press. If its entity panel is not already enabled, it asks the GUI
 * manager to show that panel under the button's label, paints the button the selected grey, and
 * selects the community by that label.
 */
using UnityEngine;

namespace TallaRen.GUI
{
    public class ButtonComunity : MonoBehaviour
    {
        [SerializeField]
        private UIPanel _panelToShow;
        private Color _colorSelected = new Color(229/255.0F,227/255.0F,227/255.0F,255/255.0F);

        public void ShowEntidades()
        {
            if (!_panelToShow.enabled)
            {
                Manager<GUIManager>.Instance.ShowEntidades(_panelToShow, GetComponentInChildren<UILabel>().text);
                GetComponent<UIButton>().defaultColor = _colorSelected;
                GetComponent<UISprite>().color = _colorSelected;
                Manager<GUIManager>.Instance.SelectComunidad(GetComponentInChildren<UILabel>().text);
            }
        }
    } 
}
