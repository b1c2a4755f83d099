/*
 * Button handlers for the app's yes/no dialogs: discarding changes, going back, the side menu,
 * logging out, confirming an agenda and confirming a calendario without a user. Each confirm or
 * cancel forwards to the GUIManager singleton, which shows and hides these dialogs. The only state
 * the component reads is the public _fromBack flag, which picks the discard path that Confirm
 * takes.
 */
using UnityEngine;

namespace TallaRen.GUI{
	public class DescartarCambios : MonoBehaviour {
		/// <summary>
		/// PlayerPrefs key of the saved email; the password key is written inline in
		/// CerrarSesionConfirm.
		/// </summary>
		private const string USER_KEY = "email";

		private MenuElement _menuElement;
		public MenuElement _MenuElement{
			get{
				return this._menuElement;
			}
			set{
				this._menuElement = value;
			}
		}

		public bool _fromBack;

		/// <summary>
		/// With _fromBack true the discard goes through GUIManager.Cancel, otherwise through
		/// CancelNoBack; Cancel below only closes the dialog.
		/// </summary>
		public void Confirm(){
			if(this._fromBack){
				Manager<GUIManager>.Instance.Cancel();
			}
			else{
				Manager<GUIManager>.Instance.CancelNoBack();
			}
		}

		public void Cancel(){
			Manager<GUIManager>.Instance.HideCancel();
		}

		//************************* Volver *************************
		public void VolverConfirm(){
			Manager<GUIManager>.Instance.VolverConfirm();
		}

		public void VolverCancel(){
			Manager<GUIManager>.Instance.HideBack();
		}

		//************************* Lateral *************************
		public void LateralConfirm(){
			Manager<GUIManager>.Instance.LateralConfirm();
		}

		public void LateralCancel(){
			Manager<GUIManager>.Instance.HideLateral();
		}

		//************************* Cerrar sesion *************************
		public void CerrarSesionConfirm(){
			// The stored email and password are removed before logout so the next start does not
			// find a saved user, and the password does not stay on the device.
			PlayerPrefs.DeleteKey (USER_KEY);
			PlayerPrefs.DeleteKey ("password");
			(Manager<GUIManager>.Instance.GetPantallaController(PantallaID.Principal) as PrincipalController).Logout();
		}

		public void CerrarSesionCancel(){
			Manager<GUIManager>.Instance.HideCerrarSesion();
		}

		//#################### Confirmar agenda #####################
		public void ConfirmarAgenda(){
			(Manager<GUIManager>.Instance.GetVistaController(Vista.CrearAgenda) as VistaAgenda).ConfirmarCreacion();
			// The agenda is created before the dialog is hidden. The controller is looked up by
			// Vista.CrearAgenda, not by the current view.
			Manager<GUIManager> .Instance.HideConfirmarAgenda ();
		}

		public void CancelarAgenda(){
			Manager<GUIManager>.Instance.HideConfirmarAgenda();
		}


		//#################### Confirmar calendario sin usuario #####################
		public void ConfirmarCalendarioSinUsuario(){
			(Manager<GUIManager>.Instance.GetVistaController(Vista.CrearCalendario) as VistaCalendario).Confirmar();
			// Same order as ConfirmarAgenda: the calendario view confirms first, then the dialog
			// is hidden.
			Manager<GUIManager> .Instance.HideConfirmarCalendarioSinUsuario ();
		}

		public void CancelarCalendarioSinUsuario(){
			Manager<GUIManager> .Instance.HideConfirmarCalendarioSinUsuario ();
		}
	}
}
