/*
 * Binds a confirmation dialog's title and text to two NGUI labels. When its button fires, it
 * closes the dialog through the GUIManager singleton.
 */
using UnityEngine;

namespace TallaRen.GUI
{
 	public class MensajeConfirmacion : MonoBehaviour
 	{
 		#region Variables
 		[SerializeField]
 		private UILabel _title;

 		[SerializeField]
 		private UILabel _text;
 		#endregion

 		#region Propiedades
 		public string Title
 		{
 			get
 			{
 				return _title.text;
 			}

 			set
 			{
 				_title.text = value;
 			}
 		}

 		public string Text
 		{
 			get
 			{
 				return _text.text;
 			}

 			set
 			{
 				_text.text = value;
 			}
 		}
 		#endregion

 		#region Eventos
     public void HideMensajeConfirmacion()
     {
         Manager<GUIManager>.Instance.HideMensajeConfirmacion();
     }
 		#endregion
 	}
}
