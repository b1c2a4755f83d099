/*
 * Validates one field against a regular expression and tints its background: red for a non-empty
 * value that fails, white otherwise. A connected CheckFormat that passes makes this field pass
 * too. A ConnectedInput partner receives the same background colour. CheckFields reads
 * IsRightFormat every frame, so these checks and colour changes repeat constantly.
 */
using UnityEngine;
using System.Text.RegularExpressions;

namespace TallaRen.GUI
{
    public class CheckFormat : MonoBehaviour
    {
        /// <summary>
        /// Variables para el color.
        /// </summary>
        Color red = new Color(1.0f, 0.7f, 0.7f), white = Color.white;

        [SerializeField]
        private string _regularExpresion = ".+";

        private UIInput _input;
        private UIPopupList _popup;
        private UIButtonColor Button
        {
            get
            {
                return GetComponent<UIButtonColor>();
            }
        }

        public Color BGColor
        {
            get
            {
                if (_background != null)
                    return _background.color;   
                return Color.white;
            }
            set
            {
                // Without a background sprite nothing is set, not even the button colour.
                if (_background != null)
                {
                    Button.defaultColor = value;
                    _background.color = value;
                    Button.UpdateColor(true);

                    ConnectedInput connectedInput = GetComponent<ConnectedInput>();
                    UIInput connectedInputInput = connectedInput == null || connectedInput._ConnectedInput == null ? null : connectedInput._ConnectedInput;

                    if (connectedInputInput != null && connectedInputInput.GetComponent<CheckFormat>() != null)
                    {
                        // The colour is copied only when it differs; otherwise two linked fields
                        // would keep setting each other without end.
                        if (connectedInputInput.GetComponent<CheckFormat>().BGColor != this.BGColor)
                            connectedInputInput.GetComponent<CheckFormat>().BGColor = this.BGColor;
                    }
                }
            }
        }
       
        public bool Check()
        {
            // Lookups repeat while either component is missing, so a field with only an input
            // searches again on every call.
            if ((_input == null) || (_popup == null)) {
                _input = GetComponent<UIInput>();
                _popup = GetComponent<UIPopupList>();
            }                

            // A popup value longer than two characters counts as valid, with no regex check or
            // colour change.
            if ((_popup != null) && (_popup.value != null) && (_popup.value.Length > 2)) {
                return true;
            }

            if (_input != null)
            {
                // Comproba el patron del texto, y lo marca en caso de no ser permitido.
                bool checkRightInput = Regex.IsMatch(_input.value, _regularExpresion);
                // Regex.IsMatch finds the pattern anywhere in the text unless the pattern is
                // anchored. With the default ".+", any non-empty value passes, and an empty one
                // returns false but stays white.
                BGColor = checkRightInput || _input.value.Length == 0 ? white : red; // Si el campo es correcto mantenemos blanco en vez de cambiar a rojo.

                return checkRightInput;
            } else if (_label != null) {
                // Without an input, the label text is checked the same way.
                bool checkRightLabel = Regex.IsMatch(_label.text, _regularExpresion);
                BGColor = checkRightLabel || _label.text.Length == 0 ? white : red; // Si el campo es correcto mantenemos blanco en vez de cambiar a rojo.

                return checkRightLabel;
            }

            if ((_input != null) && (_input.value.Length > 1))
                BGColor = red;

            return false;
        }

        public bool IsRightFormat
        {
            get
            {
                // A passing connected field makes this one pass and turn white without checking
                // its own text.
                if (_connectedFormat != null && _connectedFormat.Check())
                {
                    BGColor = white;
                    return true;
                }
                else
                    return Check();
            }
        }

        [SerializeField]
        private CheckFormat _connectedFormat;
        [SerializeField]
        private UISprite _background;
        [SerializeField]
        private UILabel _label;
    }
}
