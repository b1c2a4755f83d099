/*
 * Switches between augmented reality and a static backdrop whenever the view changes: while the
 * panel is shown, Vuforia runs and every background object is hidden, otherwise Vuforia stops and
 * they are shown.
 */
using Vuforia;
using UnityEngine;

namespace TallaRen.GUI{

    public class VistaAR : VistaController
    {

        [SerializeField]
        private GameObject[]    _background;

        [SerializeField]
        private VuforiaBehaviour _vuforiaBehaviour;

        public override void OnCambioVista()
        {
            base.OnCambioVista();
            
            // The inherited panel's enabled state alone decides which mode applies.
            if( _panel.enabled )
            {
                _vuforiaBehaviour.enabled = true;
                
                for( int i=0; i < _background.Length; i++ )
                {
                    _background[i].SetActive(false);
                }
            }
            else
            {
                _vuforiaBehaviour.enabled = false;
                for( int i=0; i < _background.Length; i++ )
                {
                    _background[i].SetActive(true);
                }
            }

                        
        }

    }

}
