/*
 * Closes the no-results pictogram message through GUIManager, then calls GUIManager.Back.
 */
using UnityEngine;

namespace TallaRen.GUI
{
 	public class MensajeNoResultPictograma : MonoBehaviour
 	{
		#region Eventos
    public void HideMensajeNoResultPictograma()
    {
      Manager<GUIManager>.Instance.HideMensajeNoResultPictograma();
			Manager<GUIManager>.Instance.Back();
    }
		#endregion
 	}
}
