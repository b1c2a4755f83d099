/*
 * Handlers for a task's reward dialog. Change reopens the reward picker for the stored task, and
 * delete clears the reward texture on the Hoy view's task being assigned and marks that view as
 * changed. Cancel only hides the dialog.
 */
using UnityEngine;

namespace TallaRen.GUI{
	public class EditRecompensa : MonoBehaviour {
		private GameObject _tarea;
		private GUIManager _guiManager;

		public GameObject Tarea{
			get{
				return _tarea;
			}
			set{
				_tarea = value;
			}
		}
		
		/// <summary>
		/// _guiManager is set only here, so every handler below expects Start to have run.
		/// </summary>
		void Start () {
			_guiManager = Manager<GUIManager>.Instance;
		}
	
		public void CambiarRecompensa(){
			_guiManager.HideEditRecompensa();
			_guiManager.ShowSelectRecompensa(_tarea);
		}

		public void Cancel(){
			_guiManager.HideEditRecompensa();
		}

		public void EliminarRecompensa(){
			(_guiManager.GetVistaController(Vista.Hoy) as VistaHoy).TareaAsignar.GetComponent<GUITarea>().RecompensaTexture = null;
			(_guiManager.GetVistaController(Vista.Hoy) as VistaHoy).DataChanged = true;
			_tarea = null;
			_guiManager.HideEditRecompensa();
		}
	}
}
