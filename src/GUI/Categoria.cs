/*
 * Manages one collapsible category row. Folding hides its child sprites at once, while unfolding
 * only sets a flag. While the row is unfolded, Update shows the sprites and stacks them below the
 * row every frame. YSize reports the height the row currently takes.
 */
using UnityEngine;

namespace TallaRen.GUI
{
    public class Categoria : MonoBehaviour
    {
        [SerializeField]
        private TablaCategorias _tabla;
        [SerializeField]
        private UILabel _label;
        [SerializeField]
        private UISprite[] _sprites;
        private bool _isDesplegada;
        public bool IsDeplegada
        {
            get
            {
                return _isDesplegada;
            }
        }

        public void Toggle()
        {
            if (_isDesplegada)
                Plegar();
            else
                Desplegar();
        }

        public void Plegar()
        {
            _label.text = "> "+this.name;
            _isDesplegada = false;
            foreach (UISprite sprite in _sprites)
            {
                sprite.gameObject.SetActive(false);
            }
        }

        public void Desplegar()
        {
            _label.text = "< "+this.name;
            _isDesplegada = true;
        }

        /// <summary>
        /// When folded, the height is the table offset plus the row sprite height. When unfolded,
        /// offset plus height is added for each child, plus 5.5. For example, offset 5, row 40 and
        /// two children of 30 give 45 + 70 + 5.5 = 120.5.
        /// </summary>
        public float YSize
        {
            get
            {
                if (!this.IsDeplegada)
                    return _tabla.YOffset + GetComponent<UISprite>().height;
                float res = 0;
                foreach (UISprite sprite in _sprites)
                {
                    res += _tabla.YOffset + sprite.height;
                }
                res += _tabla.YOffset + GetComponent<UISprite>().height;
                return res+5.5f;
            }
        }

        void Update()
        {
            if (_isDesplegada)
            {
                float i = 1.25f;
                foreach(UISprite sprite in _sprites)
                {
                    sprite.gameObject.SetActive(true);
                    // The n-th child, counting from 0, is indented 20 and placed (offset + its
                    // height) × (1.25 + n) below the row. For example, offset 5 and height 30 put
                    // the first child 43.75 down and the second 78.75 down.
                    sprite.transform.localPosition = new Vector3(transform.localPosition.x + 20, transform.localPosition.y - (_tabla.YOffset + sprite.height) * i, transform.localPosition.z);
                    i++;
                }
            }
        }
    }
}
