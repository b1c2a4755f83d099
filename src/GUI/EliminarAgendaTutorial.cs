/*
 * Confirmation dialog for deleting a tutorial agenda. IdAgenda must be set before
 * EliminiarTutorial posts the user's email, session and that id through an NGUIForm. When the
 * response arrives, the dialog hides and the tutorials list is rebuilt with Init, whatever the
 * response says.
 */
using UnityEngine;

namespace TallaRen.GUI{
	public class EliminarAgendaTutorial : MonoBehaviour {
		[SerializeField]
		private NGUIForm _eliminarTutorialForm;

		private string _idAgenda = "";
		public string IdAgenda{
			get{
				return _idAgenda;
			}
			set{
				_idAgenda = value;
			}
		}

		public void EliminiarTutorial(){
			this._eliminarTutorialForm.AddField(Manager<SesionManager>.Instance._Usuario._Email);
			this._eliminarTutorialForm.AddField(Manager<SesionManager>.Instance._Sesion);
			this._eliminarTutorialForm.AddField(_idAgenda);
			this._eliminarTutorialForm.SubmitN(1, true, true, false, false, null, new ResponseHandler(DeleteTutorialCallback));
			// The form is emptied after each submit, so a repeated delete does not add to the
			// previous fields.
			this._eliminarTutorialForm.ClearFields();
		}

		public void Cancel(){
			Manager<GUIManager>.Instance.HideDeleteAgendaTutorial();
		}

		void DeleteTutorialCallback(Response response, object obj = null){
			Manager<GUIManager>.Instance.HideDeleteAgendaTutorial();
			Debug.Log(Manager<GUIManager>.Instance.GetVistaController(Manager<GUIManager>.Instance.VistaActual));
			(Manager<GUIManager>.Instance.GetVistaController(Vista.Tutoriales) as VistaListaTutoriales).Init();
		}
	}
}
