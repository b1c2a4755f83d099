/*
 * Enables the confirm button only while the checkbox is ticked, and unticks it every time the
 * screen is shown, so the warning has to be accepted on each visit.
 */
using UnityEngine;

namespace TallaRen.GUI
{
    public class PantallaWarning : PantallaController
    {
        [SerializeField] UIToggle _checkBox;
        [SerializeField] UIButton _confirm;
        
        protected override void OnCambioPantalla()
        {
            base.OnCambioPantalla();
            
            if(_panel.enabled)
                _checkBox.value = false;
                
        }

        private void Update() 
        {
            // Checked every frame, so the button follows the toggle at once.
            _confirm.isEnabled = _checkBox.value;
        }
    }
}
