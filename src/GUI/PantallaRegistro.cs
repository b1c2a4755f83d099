/*
 * Drives the registration form: Confirm submits it and then clears every field, while Cancel
 * clears the fields without submitting. Each listed element is reset according to the first
 * matching component it carries. Entity and community are picked in a separate window and written
 * back through SetComunidad into either the landscape or the portrait labels.
 */
using System.Collections.Generic;
using UnityEngine;


namespace TallaRen.GUI
{
    public class PantallaRegistro : MonoBehaviour
    {
        [SerializeField] List<MenuElement> _elementos;
        [SerializeField] UILabel _entidad, _comunidad, _entidadPortrait, _comunidadPortrait;

        [SerializeField] UIToggle _checkBoxLand, _checkBoxPort;

        public void Confirm()
        {
            // Only this one entity gets its community appended, e.g. "Centros Educativos" with
            // "Madrid" becomes "Centros Educativos (Madrid)". Only the landscape label is checked
            // here.
            if(_entidad.text == "Centros Educativos")
            {
                _entidad.text += " (" + _comunidad.text + ")";
            }
            // The submit comes before the reset below, so the form is sent with the appended
            // entity text and the filled fields.
            GetComponent<NGUIForm>().Submit(false);
            foreach (MenuElement elem in _elementos)
            {
                // UIInput wins over UIPopupList and UILabel when an element has several; inputs
                // become empty, popups go back to "--" and labels become empty.
                if(elem.GetComponent<UIInput>())
                {
                    elem.GetComponent<UIInput>().value = "";
                }
                else if(elem.GetComponent<UIPopupList>())
                {
                    elem.GetComponent<UIPopupList>().value = "--";
                }
                else if(elem.GetComponent<UILabel>())
                {
                    elem.GetComponent<UILabel>().text = "";
                }
            }
            // Both orientations get the "Entidad" placeholder back, whichever one was used.
            _entidad.text = "Entidad";
            _entidadPortrait.text = "Entidad";
            _comunidad.text = "";
            _comunidadPortrait.text = "";

            _checkBoxLand.value = false;
            _checkBoxPort.value = false;
        }

        public void Cancel()
        {
            foreach (MenuElement elem in _elementos)
            {
                if(elem.GetComponent<UIInput>())
                {
                    elem.GetComponent<UIInput>().value = "";
                }
                else if(elem.GetComponent<UIPopupList>())
                {
                    elem.GetComponent<UIPopupList>().value = "--";
                }
                else if(elem.GetComponent<UILabel>())
                {
                    elem.GetComponent<UILabel>().text = "";
                }
            }
            _entidad.text = "Entidad";
            _entidadPortrait.text = "Entidad";
            _comunidad.text = "";
            _comunidadPortrait.text = "";

            _checkBoxLand.value = false;
            _checkBoxPort.value = false;
        }

        public void ShowComunidades()
        {
            // Passes itself to the window so the chosen values can come back to SetComunidad.
            Manager<GUIManager>.Instance.ShowVentanaComunidades(true, this);
        }

        public void SetComunidad(string entidad, string comunidad)
        {
            // Width greater than height counts as landscape; a square screen goes to the portrait
            // labels.
            if(Screen.width > Screen.height)
            {
                _entidad.text = entidad;
                _comunidad.text = comunidad;
            }
            else
            {
                _entidadPortrait.text = entidad;
                _comunidadPortrait.text = comunidad;   
            }
            
        }
    }
}
