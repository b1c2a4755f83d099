/*
 * Generic error dialog that shows a title and a text in two labels. Closing it picks the
 * NetworkManager follow-up from words in the title.
 */
using UnityEngine;

namespace TallaRen.GUI{
	public class ErrorGenerico : MonoBehaviour {
		[SerializeField]
		private UILabel _title;

		[SerializeField]
		private UILabel _text;

		public string Title{
			get{
				return _title.text;
			}
			set{
				_title.text = value;
			}
		}

		public string Text{
			get{
				return _text.text;
			}
			set{
				_text.text = value;
			}
		}

		public void Cancel(){
			// Matching ignores case, and "sesión" is tested first. So "Error de sesión" opens the
			// connection error, a title with calendario cancels with false, and any other title
			// cancels with true.
			if(Title.IndexOf("sesión", System.StringComparison.OrdinalIgnoreCase) >= 0){
				Manager<NetworkManager>.Instance.ErrorConexion();
			}
			else if(Title.IndexOf("calendario", System.StringComparison.OrdinalIgnoreCase) >= 0){
				Manager<NetworkManager>.Instance.Cancel(false);
			}
			else{
				Manager<NetworkManager>.Instance.Cancel(true);
			}
		}
	}
}
