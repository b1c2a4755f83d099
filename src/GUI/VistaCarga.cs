/*
 * Loading view that, each time a view change leaves it as the visible view, places its texture and
 * label through the inherited Colocar.
 */
using UnityEngine;

namespace TallaRen.GUI
{
    public class VistaCarga : VistaController
    {
        [SerializeField] GameObject _texture;
        [SerializeField] GameObject _label;
        public override void OnCambioVista()
        {
            base.OnCambioVista();
            if (Panel.enabled)
            {
                Colocar(_texture, 1f, 2f);
                Colocar(_label, 1f, 2f);
            }
        }
    }
}
