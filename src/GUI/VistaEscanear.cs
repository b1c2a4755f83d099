/*
 * Scanning view whose StopCamera forwards to the WebCamToTexture component on the assigned object;
 * view changes use the base behaviour unchanged.
 */
using UnityEngine;
using TallaRen.Common;


namespace TallaRen.GUI
{
    public class VistaEscanear : VistaController
    {
        [SerializeField]
        public GameObject WebCamToTextureObjec;

        public override void OnCambioVista()
        {
            base.OnCambioVista();
        }

        public void StopCamera()
        {
            WebCamToTextureObjec.GetComponent<WebCamToTexture>().StopCamera();
        }
    }
}
