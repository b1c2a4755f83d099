/*
 * Paints an entity button the selected grey and passes its label text, together with itself, to
 * the GUI manager as the chosen entity.
 */
using UnityEngine;

namespace TallaRen.GUI
{
    public class ButtonEntidades : MonoBehaviour
    {
        private Color _colorSelected = new Color(229/255.0F,227/255.0F,227/255.0F,255/255.0F);

        public void Select()
        {
            GetComponent<UIButton>().defaultColor = _colorSelected;
            GetComponent<UISprite>().color = _colorSelected;
            Manager<GUIManager>.Instance.SelectEntidad(this.GetComponentInChildren<UILabel>().text, this);
        }
    }
}
