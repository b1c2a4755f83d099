/*
 * Fills the login inputs with the serialized email and password, then runs the login screen's
 * usual Login, as if the user had typed them.
 */
using UnityEngine;

namespace TallaRen.GUI{
	public class FastLogin : MonoBehaviour {
		[SerializeField]
		private string email;
		[SerializeField]
		private string password;
		[SerializeField]
		private UIInput emailInput;
		[SerializeField]
		private UIInput passInput;
		[SerializeField]
		private PantallaLogin _loginController;
		
		public void Login(){
			this.emailInput.value = email;
			this.passInput.value = password;
			_loginController.Login();
		}
	}
}
