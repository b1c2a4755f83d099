/*
 * A screen controller that, whenever its menu elements are enabled or disabled, also resets the
 * CheckOrientation component that RequireComponent keeps on the same object.
 */
using UnityEngine;

namespace TallaRen.GUI
{
    [RequireComponent(typeof(CheckOrientation))]
    public class ResponsiveController : PantallaController
    {
        protected override void SetMenuElementsEnabled(bool enabled = true)
        {
            base.SetMenuElementsEnabled(enabled);

            base.GetComponent<CheckOrientation>().Reset();
        }    
    }
}
