/*
 * Sets up the information screen on each view change: when the panel ends up enabled, the text
 * labels for the current orientation are placed and only the bottom bar's back button is shown. A
 * separate back button is then toggled by the user's type.
 */
using UnityEngine;
using TallaRen;

namespace TallaRen.GUI {
    public class VistaInformacion : VistaController {
        [SerializeField]
        UILabel _textoLandscape;
        [SerializeField]
        UILabel _textoLandscape1;
        [SerializeField]
        UILabel _textoPortrait;
        [SerializeField]
        private GameObject _botonAtras;

        public override void OnCambioVista() {
            base.OnCambioVista();

            if (Panel.enabled) {
                if (_pantallaLandscape) {
                    Colocar(_textoLandscape.gameObject, 1.0f, 2.0f);
                    Colocar(_textoLandscape1.gameObject, 1.0f, 2.0f);  
                 }
                else {
                    Colocar(_textoPortrait.gameObject, 1.0f, 2.0f);
                }

                // Every other bottom-bar button is hidden.
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Volver, true);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Pictograma, false);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Nombre, false);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Cancelar, false);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Confirmar, false);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Favorito, false);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.AsignarUsuario, false);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.CrearGrupo, false);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Compartido, false);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Refresco, false);
            }

            // The separate back button shows only for a logged-in user of type 3 or 4, and stays
            // hidden when no user is logged in.
            if (Manager<SesionManager>.Instance._Usuario != null &&
                (Manager<SesionManager>.Instance._Usuario._TipoUsuario == 3 || Manager<SesionManager>.Instance._Usuario._TipoUsuario == 4))
                _botonAtras.SetActive(true);
            else
                _botonAtras.SetActive(false);
        }
    }
}
