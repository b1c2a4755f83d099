/*
 * Routes the choice made in the assign-calendar popup. Picking a user flags the user list as
 * opened from here, then asks the main screen to assign a user. Picking a group asks the main
 * screen to assign a group. Every choice, including cancel, hides the popup.
 */
using UnityEngine;

namespace TallaRen.GUI
{
    public class AsignarCalendario : MonoBehaviour
    {
        GUIManager _guiManager;
        void Start()
        {
            _guiManager = Manager<GUIManager>.Instance;
        }

        public void SelectUsuario()
        {
            (_guiManager.GetVistaController(Vista.ListaUsuarios) as VistaListaUsuarios)._fromAsignarCalendario = true;
            (_guiManager.GetPantallaController(Pantalla.Principal) as PrincipalController).AsignarUser();
            _guiManager.HideAsignarCalendario();
        }

        public void SelectGrupo()
        {
            Manager<GUIManager>.Log("SelectGrupo");
            (_guiManager.GetPantallaController(Pantalla.Principal) as PrincipalController).AsignarGrupo();
            _guiManager.HideAsignarCalendario();
        }

        public void Cancel()
        {
            _guiManager.HideAsignarCalendario();
        }
    }
}
