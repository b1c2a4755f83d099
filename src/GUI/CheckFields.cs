/*
 * Each frame, while the screen's panel is enabled, checks every CheckFormat field and, if one is
 * set, the terms checkbox for the current orientation. The confirm button is enabled only when all
 * of them pass. Elements whose name contains "Login" are shown or hidden in the right and wrong
 * lists by the same result.
 */
using UnityEngine;

namespace TallaRen.GUI {
    [RequireComponent(typeof(PantallaController))]
    public class CheckFields : MonoBehaviour {
        [SerializeField]
        private CheckFormat[] _fields;
        [SerializeField]
        private GameObject[] _rightElements, _wrongElements;
        [SerializeField]
        private UIToggle _checkBoxLand, _checkBoxPort;
        [SerializeField]
        private UIButton _confirm;
        private UIPanel _panel;

        private void Show(bool visible) {
            if (_confirm != null) {
                _confirm.isEnabled = visible;
            }
        }

        void Update() {
            // The panel is taken from the PantallaController and checking starts the frame after;
            // a null panel is retried every frame.
            if (_panel == null) {
                _panel = GetComponent<PantallaController>().Panel;
                return;
            }
            if (!_panel.enabled || _fields == null)
                return;

            bool correct = true;
            foreach (CheckFormat check in _fields) {
                if (!check.IsRightFormat) /// Marca los campos incorrectos.
                    correct = false;
            }

            // Landscape means width greater than height.
            UIToggle chkBox = Screen.width > Screen.height ? _checkBoxLand : _checkBoxPort;
            if (chkBox != null) {
                correct = chkBox.value && correct;
            }

            Show(correct);

            for (int i = 0; i < _rightElements.Length; i++) {
                if (_rightElements[i].name.Contains("Login")) {
                    _rightElements[i].SetActive(correct);
                }
            }

            for (int i = 0; i < _wrongElements.Length; i++) {
                if (_wrongElements[i].name.Contains("Login")) {
                    _wrongElements[i].SetActive(!correct);
                }
            }
        }
    }
}
