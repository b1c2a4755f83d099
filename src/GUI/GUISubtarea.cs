/*
 * Drives one subtask row in an NGUI list. It shows a Subtarea's name, pictogram, order and
 * completed or cancelled state through sprites and labels, and reacts to taps according to the
 * GUIManager's current view. In the "today" views a tap goes to Completar, which shows the tick on
 * the first tap and submits the completion on the second. In editing contexts a tap opens the
 * subtask editor instead. EditMode swaps tweens, colours and the cancel button, and ModifyTarea
 * writes the edited label, pictogram and order back into the Subtarea.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TallaRen.GUI
{
	public class GUISubtarea : MonoBehaviour
	{
		private Subtarea _subtarea;
		private int _orden;

		[SerializeField]
		private Color _colorGris;
		[SerializeField]
		private Color _colorBlanco;

		[SerializeField]
		private UILabel _nombre = default;
		[SerializeField]
		private UISprite _background = default;
		[SerializeField]
		private GameObject _pictograma = default;
		[SerializeField]
		private UISprite _completada = default;
		[SerializeField]
		private UISprite _cancelada = default;
		[SerializeField]
		private UISprite _cancelar = default;
		[SerializeField]
		private UIButtonColor _button = default;

		/// <summary>
		/// Taps counted by Completar: a count of 1 only shows the tick sprite, and 2 or more
		/// disables the button, marks the row done and submits the form.
		/// </summary>
		private int _nToques;

		/// <summary>
		/// Starts empty rather than null, so the setter's Length check on the old value works, and
		/// the first real URL does not count as a change.
		/// </summary>
		private string _urlPictograma = "";

		[SerializeField]
		private NGUIForm formCompletar = default;

		[SerializeField]
		private List<UIDragScrollView> _objetosConDrag = new List<UIDragScrollView>();

		[SerializeField]
		private List<TweenScale> _scales = default;

		private bool _editMode;
		[SerializeField]
		private Color _colorFondoEdit;

		/// <summary>
		/// Saved by EnterEditMode and restored by ExitEditMode, so entering must come before
		/// exiting.
		/// </summary>
		private Color _previousColorFondo;

		//Auxiliar for undo changes before saving them
		private Subtarea _oldTarea;

		[SerializeField]
		private UISprite _bordeTareaActual = default;

		#region EditData
		//Colors for border
		private Color _blanco = new Color(1, 1, 1);

		[SerializeField]
		private List<Texture> _spritesValidacion = default;
		[SerializeField]
		private List<Color> _coloresValidacion = default;

		/// <summary>
		/// Indexed by the user's ColorValidacion cast to int in IsCompletada, so that value must
		/// fall in 0 to 3.
		/// </summary>
		private List<Color> _coloresValidados = new List<Color>()
		{
			Color.gray,
			Color.green,
			Color.blue,
			Color.yellow,
		};
		#endregion
		#region Properties
		public bool TareaActual
		{
			get
			{
				return _bordeTareaActual.enabled;
			}
			set
			{
				// When the value is true, the border, the collider and a white default colour are
				// turned on. When it is false, they are turned off and the edit colour is used.
				// Without the collider the row gets no NGUI touches.
				if (_bordeTareaActual != null)
				{
					_bordeTareaActual.enabled = value;
					GetComponent<BoxCollider>().enabled = value;
					GetComponent<UIButton>().defaultColor = value ? _blanco : _colorFondoEdit;
				}
			}
		}

		public UISprite BordeTareaActual
		{
			get
			{
				return _bordeTareaActual;
			}
		}

		public UITexture Pictograma
		{
			get
			{
				return _pictograma.GetComponentInChildren<UITexture>();
			}
		}

		public Subtarea OldTarea
		{
			get
			{
				return _oldTarea;
			}
			set
			{
				_oldTarea = value;
			}
		}

		public UILabel _Nombre
		{
			get
			{
				return _nombre;
			}
			set
			{
				_nombre = value;
			}
		}

		public UISprite Background
		{
			get
			{
				return _background;
			}
		}

		public int Orden
		{
			get
			{
				return _orden;
			}
			set
			{
				_orden = value;
			}
		}

		public string UrlPictograma
		{
			get
			{
				return _urlPictograma;
			}
			set
			{
				if (_urlPictograma != value)
				{
					string old = _urlPictograma;
					_urlPictograma = value;
					// Marks a change only when both the old and new URLs are non-empty. For
					// example, "" to "a.png" is silent, while "a.png" to "b.png" flags the
					// Subtareas view.
					if (value.Length > 0 && old.Length > 0)
					{
						DataChanged();
						Manager<GUIManager>.Log("&&&&&&&& " + value, this);
					}
				}
			}
		}

		public Subtarea _Subtarea
		{
			get
			{
				return _subtarea;
			}
			set
			{
				_subtarea = value;
			}
		}

		public Color ColorGris
		{
			get
			{
				return _colorGris;
			}
			set
			{
				_colorGris = value;
			}
		}

		public Color ColorBlanco
		{
			get
			{
				return _colorBlanco;
			}
			set
			{
				_colorBlanco = value;
			}
		}

		public bool IsCompletada
		{
			get
			{
				return _completada.enabled;
			}
			set
			{
				_completada.enabled = value;
				// Setting this false only hides the tick and leaves the grey background. Setting
				// it true greys the row and tints the tick with the user's validation colour, or
				// grey if the user has no validation image.
				if (value)
				{
					_background.color = Color.gray;


					if (Manager<SesionManager>.Instance._Usuario._ImagenValidacion != Usuario.TipoValidacion.Ninguna)
					{
						Usuario.ColorValidacion color = Manager<SesionManager>.Instance._Usuario._ColorValidacion;

						_completada.color = _coloresValidados[(int)color];
					}
					else
					{
						_completada.color = Color.gray;
					}
				}
			}
		}

		public bool IsCancelada
		{
			get
			{
				return _cancelada.enabled;
			}
			set
			{
				_cancelada.enabled = value;
				// Cancelling shows a red cross and clears the completed state. Setting it false
				// only hides the cross.
				if (value)
				{
					_cancelada.color = Color.red;
					IsCompletada = false;
				}
			}
		}

		public bool ButtonEnabled
		{
			get
			{
				return _button.enabled;
			}
			set
			{
				_button.enabled = value;
			}
		}
		#endregion

		public void SetUIDrags(UIScrollView parent)
		{
			foreach (UIDragScrollView drag in _objetosConDrag)
			{
				drag.scrollView = parent;
			}
		}

		public void DataChanged()
		{
			// Outside the Subtareas view this does nothing.
			if (Manager<GUIManager>.Instance.VistaActual == Vista.Subtareas)
			{
				(Manager<GUIManager>.Instance.GetVistaController(Vista.Subtareas) as VistaSubtarea).DataChanged = true;
			}
		}

		protected void OnEnable()
		{
			VistaHoy hoy = Manager<GUIManager>.Instance.GetVistaController(Vista.Hoy) as VistaHoy;

			// Applies the user's own validation image and colour only when the SubtareasHoy view
			// shows that user's list. The image index is the enum value minus one, and the colour
			// comes from _coloresValidacion, not _coloresValidados.
			if(Manager<GUIManager>.Instance.VistaActual == Vista.SubtareasHoy && hoy.EmailUsuario == Manager<SesionManager>.Instance._Usuario._Email)
			{
				if (_spritesValidacion != null)
				{
					if (Manager<SesionManager>.Instance._Usuario._ImagenValidacion != Usuario.TipoValidacion.Ninguna)
					{
						Usuario.TipoValidacion imagen = Manager<SesionManager>.Instance._Usuario._ImagenValidacion;
						Usuario.ColorValidacion color = Manager<SesionManager>.Instance._Usuario._ColorValidacion;

						_completada.spriteName = _spritesValidacion[(int)imagen - 1].name;
						_completada.color = _coloresValidacion[(int)color];
					}
				}
				
			}
		}

		public void Remove()
		{
			// Removes by _orden from whichever subtask view is active. Only the Subtareas view is
			// also flagged as changed, and other views are left untouched.
			if (Manager<GUIManager>.Instance.VistaActual == Vista.Subtareas)
			{
				(Manager<GUIManager>.Instance.GetVistaController(Vista.Subtareas) as VistaSubtarea).RemoveTarea(_orden);
				(Manager<GUIManager>.Instance.GetVistaController(Vista.Subtareas) as VistaSubtarea).DataChanged = true;
			}
			else if(Manager<GUIManager>.Instance.VistaActual == Vista.SubtareasHoy)
			{
				(Manager<GUIManager>.Instance.GetVistaController(Vista.SubtareasHoy) as VistaSubtareasHoy).RemoveTarea(_orden);
			}
		}

		public void SelectPictogram()
		{
			Manager<GUIManager>.Instance.ShowSelectImagenSubtarea(this);
		}

		/// <summary>
		/// Se actualiza los datos de la nueva Subtarea
		/// </summary>
		public void ModifyTarea(bool editada = false)
		{
			_subtarea._Nombre = _nombre.text;
			// & binds tighter than &&, so the old pictogram is kept only when the URL is empty,
			// editada is true and an OldTarea exists. For example, with an empty URL, editada true
			// and old "x.png", "x.png" is kept. With editada false, "" is stored.
			_subtarea._Pictograma = string.IsNullOrEmpty(_urlPictograma) & editada && _oldTarea != null ? _oldTarea._Pictograma : _urlPictograma;
			_subtarea._Orden = _orden;

			// The image is re-rendered only when the pictogram differs from the pre-edit copy, and
			// never when there is no copy.
			if(_oldTarea != null && _subtarea._Pictograma != _oldTarea._Pictograma)
            {
				GetComponent<ImageDecoder>().RenderImage(_subtarea._Pictograma, null);
			}

			// With the copy cleared, a later call gets no fallback and no re-render until OldTarea
			// is set again.
			_oldTarea = null;
		}

		/// <summary>
		/// Activa el formlulario para poder completar la subtarea.
		/// </summary>
		public void Completar()
		{
			Debug.Log("OUCH!");

			_nToques++;

			if(_nToques == 1)
			{
				_completada.enabled = true;
			}
			else if(_nToques >= 2)
			{
				//Desactivar botón
				_button.enabled = false;

				//Dejar en gris y poner tilde
				IsCompletada = true;

				//Enviar parte de completada
				formCompletar.AddField(Manager<SesionManager>.Instance._Usuario._Email);
				// The fields go in this order: email, session, day, month, subtask id, parent task
				// id.
				formCompletar.AddField(Manager<SesionManager>.Instance._Sesion);
				formCompletar.AddField(DateTime.Now.Day.ToString());
				formCompletar.AddField(DateTime.Now.Month.ToString());
				formCompletar.AddField(_subtarea._Id.ToString());
				formCompletar.AddField(_subtarea._IdTarea.ToString());

				//Submit sin volver al formulario
				formCompletar.SubmitN(1, true, false, false, false);

				// Clears the fields so the next submission starts from an empty field list.
				formCompletar.ClearFields();

				//Siguiente tarea a realizar
				VistaSubtareasHoy sh = Manager<GUIManager>.Instance.GetVistaController(Vista.SubtareasHoyTEA) as VistaSubtareasHoy;
				// The next task is taken from the SubtareasHoyTEA controller, and its current task
				// is changed before the subtask is marked complete.
				if (sh != null)
				{ 
					sh.ChangeCurrentTask();
					sh.CompletarSubtarea();
				}
			}
		}

		public void BotonPulsado()
		{
			// In the TEA view every tap completes the subtask. Elsewhere, the user's own list
			// completes it, and edit mode or arriving from a VistaListaTarea opens the editor. Any
			// other case ignores the tap.
			if(Manager<GUIManager>.Instance.VistaActual == Vista.SubtareasHoyTEA)
            {
				Completar();
			}
            else
            {
				VistaSubtareasHoy subtareas = Manager<GUIManager>.Instance.GetVistaController(Vista.SubtareasHoy) as VistaSubtareasHoy;

				if (subtareas != null)
				{
					bool editVista = Manager<GUIManager>.Instance.GetVistaController(subtareas.VistaAnterior) is VistaListaTarea;

					VistaHoy hoy = Manager<GUIManager>.Instance.GetVistaController(Vista.Hoy) as VistaHoy;

					if (hoy.EmailUsuario == Manager<SesionManager>.Instance._Usuario._Email)
					{
						Completar();
					}
					else if (_editMode || editVista)
					{
						//Cuando estamos en el estado de edición no se pueden completar las tareas
						Manager<GUIManager>.Instance.ShowEditSubtarea(this);
					}
				} 
			}
		}

		/// <summary>
		/// Anima de forma escalada los objetos de la tarea cuando un edit mode
		/// </summary>
		/// <param name="enter"></param>
		public void EditMode(bool enter)
		{
			// Stored so BotonPulsado can route taps to the editor while editing.
			_editMode = enter;

			if (enter)
			{
				EnterEditMode();
			}
			else
			{
				ExitEditMode();
			}
		}

		private void EnterEditMode()
		{
			//Scalar tweens
			foreach (var tween in _scales)
			{
				// Forward plays the scale tweens into the edit pose, and ExitEditMode plays them
				// in reverse.
				tween.PlayForward();
			}

			//Color fondo
			_previousColorFondo = _background.color;
			// The current colour is saved first, because ExitEditMode restores it to both the
			// background and the button.
			_background.color = _colorFondoEdit;

			//Boton cancelar
			_cancelar.gameObject.SetActive(true);

			//Boton
			GetComponent<UIButton>().defaultColor = _colorFondoEdit;
		}

		private void ExitEditMode()
		{
			//Scalar tweens
			foreach (var tween in _scales)
			{
				tween.PlayReverse();
			}

			//Color fondo
			_background.color = _previousColorFondo;

			//Boton cancelar
			_cancelar.gameObject.SetActive(false);

			//Boton Opción
			GetComponent<UIButton>().defaultColor = _previousColorFondo;
		}

		public void SelectImage()
		{
			// Hands the pictogram's parent object and the Subtareas controller to the child
			// ImageDecoder's picker.
			GetComponentInChildren<ImageDecoder>().SelectImage(Pictograma.transform.parent.gameObject, Manager<GUIManager>.Instance.GetVistaController(Vista.Subtareas));
		}
	}
}
