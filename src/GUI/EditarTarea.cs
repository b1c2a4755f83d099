/*
 * Dialog that edits a task or a subtask, chosen by the serialized _tipoVentana. Show copies a
 * task's name, start and end times and pictogram, or a subtask's name and pictogram, into the
 * labels. The arrow buttons step the two-digit hour and minute labels with wrap-around, and
 * LateUpdate clamps typed values. Confirmar writes the labels back to the tile it was shown for,
 * then either confirms locally through GUIManager or posts the record through an NGUIForm,
 * depending on the current view. Cancelar only hides the dialog, and both end with ResetValues so
 * the next opening starts from the placeholders.
 */
using UnityEngine;

namespace TallaRen.GUI{
	public class EditarTarea : MonoBehaviour, IPictogramaSelector {
		/// <summary>
		/// Tile given to Show for a task. Confirmar writes back through it, so a task-window
		/// confirm expects Show to have run first.
		/// </summary>
		private IPictogramaSelector _tareaEditar;
		/// <summary>
		/// Subtile given to Show for a subtask; CrearSubtarea does not set it.
		/// </summary>
		private GUISubtarea _subtareaEditar;

		[SerializeField]
		private TipoVentana _tipoVentana;

		[SerializeField]
		private UILabel _nombre;
		[SerializeField]
		private UILabel _horaInicio;
		[SerializeField]
		private UILabel _horaFin;
		[SerializeField]
		private UILabel _minutoInicio;
		[SerializeField]
		private UILabel _minutoFin;
		[SerializeField]
		private GameObject _pictograma;

		private GUIManager _guiManager;

		// Atributos del IPictogramaSelector
		private string _urlPictograma;
		/// <summary>
		/// The setter hands the URL straight to the tile being edited, so a picture choice reaches
		/// the tile before, and even without, Confirmar.
		/// </summary>
		public string _UrlPictograma{
			get{
				return this._urlPictograma;
			}
			set{
				_urlPictograma = value;
				switch(_tipoVentana){
				case TipoVentana.EditarTarea:
					// Si es una tarea, actualizamos en la tarea
					_tareaEditar._UrlPictograma = value;
					break;
				case TipoVentana.EditarSubtarea:
					// Si es una subtarea actualizamos en la subtarea.
					// Antes preguntamos si subtareaEditar existe, ya que puede ser que se este agregando una subtarea nueva
					// y en ese caso existe pictograma pero no subtareaEditar;
					if(_subtareaEditar != null){
						_subtareaEditar.UrlPictograma = value;
					}
					break;
				}
			}
		}

		[SerializeField]
		private NGUIForm _formUpdateTarea;

		[SerializeField]
		private NGUIForm _formUpdateSubtarea;

		/// <summary>
		/// The getter also searches inactive children, while the setter searches active ones only.
		/// The setter copies just the mainTexture of the given texture onto the child, not the
		/// object itself.
		/// </summary>
		public UITexture Pictograma{
			get{
				return this._pictograma.GetComponentInChildren<UITexture>(true);
			}
			set{
				this._pictograma.GetComponentInChildren<UITexture>().mainTexture = value.mainTexture;
			}
		}

		public UILabel _Nombre{
			get{
				return this._nombre;
			}
			set{
				this._nombre = value;
			}
		}

		/// <summary>
		/// Maps the placeholder to an empty name and back: setting "" shows "Sin nombre", and
		/// reading "Sin nombre" gives "". A task literally named Sin nombre therefore reads as
		/// unnamed.
		/// </summary>
		public string Nombre{
			get{
				if(_nombre.text == "Sin nombre"){
					return "";
				}
				else{
					return _nombre.text;
				}
			}
			set{
				_nombre.text = value == "" ? "Sin nombre" : value;
			}
		}

		public UILabel _HoraInicio{
			get{
				return _horaInicio;
			}
			set{
				_horaInicio = value;
			}
		}

		public UILabel _HoraFin{
			get{
				return _horaFin;
			}
			set{
				_horaFin = value;
			}
		}
	
		public Tarea _Tarea {
			get {
				return null;
			}
			set {
			}
		}

		void Start () {
			_guiManager = Manager<GUIManager>.Instance;
		}

		/// <summary>
		/// Steps the start hour up with wrap-around and two-digit padding, so "09" becomes "10" and
		/// "23" becomes "00". The label must hold digits, because int.Parse throws on empty or
		/// other text.
		/// </summary>
		public void AumentarHoraInicio(){
			int hora = int.Parse(_horaInicio.text);
			hora++;
			if(hora > 23){
				_horaInicio.text = "00";
			}
			else{
				if(hora < 10){
					_horaInicio.text = "0" + hora.ToString();
				}
				else{
					_horaInicio.text = hora.ToString();
				}
			}
		}

		/// <summary>
		/// Mirror of AumentarHoraInicio going down: "10" becomes "09" and "00" becomes "23".
		/// </summary>
		public void DisminuirHoraInicio(){
			int hora = int.Parse(_horaInicio.text);
			hora--;
			if(hora < 0){
				_horaInicio.text = "23";
			}
			else{
				if(hora < 10){
					_horaInicio.text = "0" + hora.ToString();
				}
				else{
					_horaInicio.text = hora.ToString();
				}
			}
		}
		
		/// <summary>
		/// Same stepping as AumentarHoraInicio, applied to the end hour.
		/// </summary>
		public void AumentarHoraFin(){
			int hora = int.Parse(_horaFin.text);
			hora++;
			if(hora > 23){
				_horaFin.text = "00";
			}
			else{
				if(hora < 10){
					_horaFin.text = "0" + hora.ToString();
				}
				else{
					_horaFin.text = hora.ToString();
				}
			}
		}
		
		/// <summary>
		/// Same stepping as DisminuirHoraInicio, applied to the end hour.
		/// </summary>
		public void DisminuirHoraFin(){
			int hora = int.Parse(_horaFin.text);
			hora--;
			if(hora < 0){
				_horaFin.text = "23";
			}
			else{
				if(hora < 10){
					_horaFin.text = "0" + hora.ToString();
				}
				else{
					_horaFin.text = hora.ToString();
				}
			}
		}

		/// <summary>
		/// Minutes wrap at 60 instead of 24: "59" becomes "00" and "04" becomes "05".
		/// </summary>
		public void AumentarMinutoInicio(){
			int minuto = int.Parse(_minutoInicio.text);
			minuto++;
			if(minuto > 59){
				_minutoInicio.text = "00";
			}
			else{
				if(minuto < 10){
					_minutoInicio.text = "0" + minuto.ToString();
				}
				else{
					_minutoInicio.text = minuto.ToString();
				}
			}
		}
		
		/// <summary>
		/// "00" wraps to "59", and results under 10 get a leading zero, as with the hours.
		/// </summary>
		public void DisminuirMinutoInicio(){
			int minuto = int.Parse(_minutoInicio.text);
			minuto--;
			if(minuto < 0){
				_minutoInicio.text = "59";
			}
			else{
				if(minuto < 10){
					_minutoInicio.text = "0" + minuto.ToString();
				}
				else{
					_minutoInicio.text = minuto.ToString();
				}
			}
		}
		
		/// <summary>
		/// Same stepping as AumentarMinutoInicio, applied to the end minute.
		/// </summary>
		public void AumentarMinutoFin(){
			int minuto = int.Parse(_minutoFin.text);
			minuto++;
			if(minuto > 59){
				_minutoFin.text = "00";
			}
			else{
				if(minuto < 10){
					_minutoFin.text = "0" + minuto.ToString();
				}
				else{
					_minutoFin.text = minuto.ToString();
				}
			}
		}
		
		/// <summary>
		/// Same stepping as DisminuirMinutoInicio, applied to the end minute.
		/// </summary>
		public void DisminuirMinutoFin(){
			int minuto = int.Parse(_minutoFin.text);
			minuto--;
			if(minuto < 0){
				_minutoFin.text = "59";
			}
			else{
				if(minuto < 10){
					_minutoFin.text = "0" + minuto.ToString();
				}
				else{
					_minutoFin.text = minuto.ToString();
				}
			}
		}

		void LateUpdate () {
			// Clamps values typed into the inputs, such as 27 → "23" or 75 → "59"; only the task
			// window has time fields. An emptied input is left as it is.
			if(_tipoVentana == TipoVentana.EditarTarea){
				int valor;
				if(int.TryParse(_horaInicio.text, out valor) && valor > 23){
					_horaInicio.text = "23";
				}
				if(int.TryParse(_horaFin.text, out valor) && valor > 23){
					_horaFin.text = "23";
				}
				if(int.TryParse(_minutoInicio.text, out valor) && valor > 59){
					_minutoInicio.text = "59";
				}
				if(int.TryParse(_minutoFin.text, out valor) && valor > 59){
					_minutoFin.text = "59";
				}
			}
		}

		/// <summary>
		/// Expects a tile whose _Tarea is not null. The fields are filled from the Tarea it returns
		/// after ModifyTarea, not directly from the tile's labels.
		/// </summary>
		public void Show(IPictogramaSelector tareaEditar){
			_tareaEditar = tareaEditar;
			// The tile's labels may hold a time set with the time picker.
			_tareaEditar.ModifyTarea(true);
			Tarea tarea = _tareaEditar._Tarea;
			// Each part is padded to two digits: a start of 7:05 gives "07" and "05".
			_horaInicio.text = tarea._HoraInicio.Hour < 10 ? "0" + tarea._HoraInicio.Hour.ToString() : tarea._HoraInicio.Hour.ToString();
			_minutoInicio.text = tarea._HoraInicio.Minute < 10 ? "0" + tarea._HoraInicio.Minute.ToString() : tarea._HoraInicio.Minute.ToString();
			_horaFin.text = tarea._HoraFin.Hour < 10 ? "0" + tarea._HoraFin.Hour.ToString() : tarea._HoraFin.Hour.ToString();
			_minutoFin.text = tarea._HoraFin.Minute < 10 ? "0" + tarea._HoraFin.Minute.ToString() : tarea._HoraFin.Minute.ToString();

			Debug.Log(_nombre);
			if(_nombre != null)
				Debug.Log(_nombre.text);
			else
				Debug.Log("Null");
			
			Debug.Log(tarea);
			if(tarea != null)
				Debug.Log(tarea._Nombre);
			else
				Debug.Log("Null");
			// Goes through Nombre, so an empty name shows the placeholder.
			Nombre = tarea._Nombre;

			// With a pictogram, the picture is decoded into the texture and the placeholder sprite
			// is hidden. With none, the sprite and texture are left as they are.
			if(!string.IsNullOrEmpty(tarea._Pictograma)){
				this._pictograma.GetComponent<ImageDecoder>().RenderImage(tarea._Pictograma, null);
				this._pictograma.GetComponent<UISprite>().enabled = false;
				this._pictograma.GetComponentInChildren<UITexture>().enabled = true;
			}
		}

		/// <summary>
		/// Subtask version: only the name and pictogram are filled, since the subtask window has no
		/// time fields.
		/// </summary>
		public void Show(GUISubtarea subtareaEditar){
			_subtareaEditar = subtareaEditar;
			Subtarea subtarea = _subtareaEditar._Subtarea;

			Debug.Log(_nombre);
			Debug.Log(_subtareaEditar);
			Debug.Log(_subtareaEditar._Subtarea);
			Debug.Log(subtarea);
			Debug.Log(subtarea._Nombre);
			Nombre = subtarea._Nombre;
			
			if(!string.IsNullOrEmpty(subtarea._Pictograma)){
				this._pictograma.GetComponent<ImageDecoder>().RenderImage(subtarea._Pictograma, null);
				this._pictograma.GetComponent<UISprite>().enabled = false;
				this._pictograma.GetComponentInChildren<UITexture>().enabled = true;
			}
		}

		/// <summary>
		/// Prepares the window for a new subtask. The name shows the placeholder and the default
		/// sprite replaces any earlier picture; _subtareaEditar is left untouched.
		/// </summary>
		public void CrearSubtarea(){
			Subtarea subtarea = new Subtarea();
			subtarea._Nombre = "Sin nombre";
			
			Nombre = subtarea._Nombre;
			this._pictograma.GetComponent<UISprite>().enabled = true;
			this._pictograma.GetComponentInChildren<UITexture>().enabled = false;
		}

		public void Confirmar(){
			Manager<GUIManager>.Log("Confirmar edición Tarea (1)", null);
			switch(_tipoVentana){
			case TipoVentana.EditarTarea:
				Manager<GUIManager>.Log("Confirmar edición Tarea (2)", null);
				// The tile's start label is written before its end label. So when HoraFinPosterior
				// is false the end copies the new start: a start of 10:30 with an end of 09:00
				// saves 10:30 to 10:30.
				_tareaEditar._Nombre.text = Nombre;
				_tareaEditar._HoraInicio.text = string.Format("{0}:{1}", _horaInicio.text, _minutoInicio.text);
				_tareaEditar._HoraFin.text = HoraFinPosterior() ? string.Format("{0}:{1}", _horaFin.text, _minutoFin.text) : _tareaEditar._HoraInicio.text;
				// Runs once the tile's labels hold the new text and before the picture is copied
				// to the tile.
				_tareaEditar.ModifyTarea(true);
				// Copies the picture onto the tile, then hides the window's own texture.
				_tareaEditar.Pictograma = this._pictograma.GetComponentInChildren<UITexture>();
				this._pictograma.GetComponentInChildren<UITexture>().enabled = false;
				Manager<GUIManager>.Log("Confirmar edición Tarea (3)", null);
				
				VistaController vistaActual = _guiManager.GetVistaController(_guiManager.VistaActual);
				// In the agenda editor and the Hoy view the change stays local through GUIManager,
				// and in the task list it is sent to the server.
				if (vistaActual is VistaAgenda) {
					Manager<GUIManager>.Log("Confirmar edición Tarea (4 A)", null);
					Manager<GUIManager>.Instance.ConfirmEditTarea ();
				}
				else if (vistaActual is VistaListaTarea) {
					Manager<GUIManager>.Log("Confirmar edición Tarea (4 B)", null);
					// The posted values come from the tile's Tarea object rather than from this
					// window's labels.
					Tarea tarea = _tareaEditar._Tarea;
					this._formUpdateTarea.AddField(tarea._Nombre);
					this._formUpdateTarea.AddField(Manager<SesionManager>.Instance._Usuario._Email);
					this._formUpdateTarea.AddField(Manager<SesionManager>.Instance._Sesion);
					Debug.Log("######################" + tarea._Pictograma);
					this._formUpdateTarea.AddField(tarea._Pictograma);
					this._formUpdateTarea.AddField(tarea._HoraInicio.ToString());
					this._formUpdateTarea.AddField(tarea._HoraFin.ToString());
					this._formUpdateTarea.AddField(tarea._NumeroSubtareas.ToString());
					this._formUpdateTarea.AddField(tarea._Favorito.ToString());
					this._formUpdateTarea.AddField(tarea._Compartido.ToString());
					this._formUpdateTarea.AddField(tarea._Id.ToString());
					// The answer is handled in TareaActualizadaCallback. ClearFields then empties
					// the form so the next confirm does not add to these fields, and the window
					// hides itself instead of going through GUIManager.
					this._formUpdateTarea.SubmitN(1, false, false, false, false, null, new ResponseHandler(TareaActualizadaCallback));
					this._formUpdateTarea.ClearFields();
					gameObject.SetActive(false);
				}
				// With any other current view, the tile keeps the new labels but no confirm or
				// post is made.
				break;
			case TipoVentana.EditarSubtarea:
				_subtareaEditar._Nombre.text = Nombre;
				_subtareaEditar.ModifyTarea(true);
				this._pictograma.GetComponentInChildren<UITexture>().enabled = false;
				// Subtask edits are saved only when the current view is VistaSubtareasHoy. Its
				// previous view decides the path: coming from the task list, the subtask is posted
				// to the server; otherwise the edit is recorded locally.
				VistaSubtareasHoy vistaSubtareaHoy = Manager<GUIManager>.Instance.GetVistaController(Manager<GUIManager>.Instance.VistaActual) as VistaSubtareasHoy;
				if(vistaSubtareaHoy != null){
					if(Manager<GUIManager>.Instance.GetVistaController(vistaSubtareaHoy.VistaAnterior) is VistaListaTarea){
						Subtarea subtarea = _subtareaEditar._Subtarea;
						this._formUpdateSubtarea.AddField(subtarea._Nombre);
						this._formUpdateSubtarea.AddField(Manager<SesionManager>.Instance._Usuario._Email);
						this._formUpdateSubtarea.AddField(Manager<SesionManager>.Instance._Sesion);
						this._formUpdateSubtarea.AddField(subtarea._Pictograma);
						this._formUpdateSubtarea.AddField(subtarea._Id.ToString());
						// Unlike the task post, no response handler is passed here.
						this._formUpdateSubtarea.SubmitN(1, false, false, false, false, null);
						this._formUpdateSubtarea.ClearFields();
						gameObject.SetActive(false);
					}
					else{
						(_guiManager.GetVistaController(_guiManager.VistaActual) as VistaSubtareasHoy).AddTareasEditadas(_subtareaEditar._Subtarea);
						// The edited subtask is recorded in the view before GUIManager confirms
						// the edit.
						Manager<GUIManager>.Instance.ConfirmEditSubtarea();
					}
				}
				break;
			}
			// Runs for both window types, whichever branch was taken.
			this.ResetValues();
		}

		/// <summary>
		/// NetworkManager.CheckResponse decides between the success message and the generic error,
		/// both titled Actualizar tarea.
		/// </summary>
		public void TareaActualizadaCallback(Response response, object obj = null){
			if(NetworkManager.CheckResponse(response)){
				Manager<GUIManager>.Instance.ShowMensajeConfirmacion("Actualizar tarea", "La tarea fue actualizada correctamente");
			}
			else{
				Manager<GUIManager>.Instance.ShowErrorGenerico("Actualizar tarea", "La tarea no pudo ser actualizada");
			}
		}

		/// <summary>
		/// Setting Nombre to "" already puts the placeholder on the label, and the UIInput value is
		/// set as well so the input shows it. The time inputs are reached through each label's
		/// parent, where the UIInput sits, and are reset only in the task window.
		/// </summary>
		private void ResetValues(){
			this.Nombre = "";
			this._nombre.GetComponent<UIInput>().value = "Sin nombre";
			if(_tipoVentana == TipoVentana.EditarTarea){
				this._horaInicio.transform.parent.GetComponent<UIInput>().value = "00";
				this._horaFin.transform.parent.GetComponent<UIInput>().value = "00";
				this._minutoInicio.transform.parent.GetComponent<UIInput>().value = "00";
				this._minutoFin.transform.parent.GetComponent<UIInput>().value = "00";
			}
		}

		/// <summary>
		/// True when the end is at or after the start; equal times count as valid, so 08:15 to
		/// 08:15 is true. An emptied input counts as 00.
		/// </summary>
		private bool HoraFinPosterior(){
			int horaInicio, horaFin;
			int.TryParse(_horaInicio.text, out horaInicio);
			int.TryParse(_horaFin.text, out horaFin);
			if(horaInicio < horaFin){
				return true;
			}
			if(horaInicio == horaFin){
				// The hour variables are reused for the minutes once the hours tie: 08:15 to 08:10
				// compares 15 with 10 and gives false.
				int.TryParse(_minutoInicio.text, out horaInicio);
				int.TryParse(_minutoFin.text, out horaFin);
				if(horaInicio <= horaFin)
					return true;
				else
					return false;
			}
			return false;
		}

		/// <summary>
		/// Hides the dialog matching the window type and clears the fields, without writing the
		/// name or times back. A picture URL set through _UrlPictograma has already reached the
		/// tile, though.
		/// </summary>
		public void Cancelar(){
			switch(_tipoVentana){
			case TipoVentana.EditarTarea:
				Manager<GUIManager>.Instance.HideEditTarea();
				break;
			case TipoVentana.EditarSubtarea:
				Manager<GUIManager>.Instance.HideEditSubtarea();
				break;
			}
			this.ResetValues();
		}

		/// <summary>
		/// SelectImage runs before the window hides itself. GUIManager then shows the image picker
		/// with this window passed as the IPictogramaSelector.
		/// </summary>
		public void SelectPictogram(){
			this.SelectImage();
			gameObject.SetActive(false);
			Manager<GUIManager>.Instance.ShowSelectImagen(this);
		}

		/// <summary>
		/// Every branch does the same two steps. It marks the pictogram's parent object as the one
		/// to change in a view controller, then asks the ImageDecoder to select an image for it
		/// with that controller. The Hoy branch looks the controller up by Vista.Hoy, which is the
		/// current view in that branch anyway.
		/// </summary>
		public void SelectImage(){
			switch(_tipoVentana){
			case TipoVentana.EditarTarea:
				if(_guiManager.VistaActual == Vista.Hoy){
					Debug.Log("&&&&&&&&&&& 1");
					_guiManager.GetVistaController(_guiManager.VistaActual)._PictogramaCambiar = this.Pictograma.gameObject.transform.parent.gameObject;
					this.Pictograma.GetComponent<ImageDecoder>().SelectImage(this.Pictograma.transform.parent.gameObject, Manager<GUIManager>.Instance.GetVistaController(Vista.Hoy));
					break;
				}
				if(_guiManager.VistaActual == Vista.SubtareasHoy){
					Debug.Log("&&&&&&&&&&& 2");
					_guiManager.GetVistaController(_guiManager.VistaActual)._PictogramaCambiar = this.Pictograma.gameObject.transform.parent.gameObject;
					this.Pictograma.GetComponent<ImageDecoder>().SelectImage(this.Pictograma.transform.parent.gameObject, _guiManager.GetVistaController(_guiManager.VistaActual));
					break;
				}
				Debug.Log("&&&&&&&&&&& 3");
				_guiManager.GetVistaController(_guiManager.VistaActual)._PictogramaCambiar = this.Pictograma.gameObject.transform.parent.gameObject;
				this.Pictograma.GetComponent<ImageDecoder>().SelectImage(this.Pictograma.transform.parent.gameObject, _guiManager.GetVistaController(_guiManager.VistaActual));
				break;
			default:
				_guiManager.GetVistaController(_guiManager.VistaActual)._PictogramaCambiar = this.Pictograma.gameObject.transform.parent.gameObject;
				this.Pictograma.GetComponent<ImageDecoder>().SelectImage(this.Pictograma.transform.parent.gameObject, _guiManager.GetVistaController(_guiManager.VistaActual));
				break;
			}
		}

		public void ModifyTarea (bool editada = false) {
		
		}

		public void ShowSubtareas () {
			
		}
	}
}
