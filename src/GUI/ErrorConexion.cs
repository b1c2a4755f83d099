/*
 * Buttons of the connection error dialog, forwarded to NetworkManager: cancel with true, or retry.
 */
using UnityEngine;

namespace TallaRen.GUI{
	public class ErrorConexion : MonoBehaviour {
		public void Cancel(){
			Manager<NetworkManager>.Instance.Cancel(true);
		}

		public void Retry(){
			Manager<NetworkManager>.Instance.Retry();
		}
	}
}
