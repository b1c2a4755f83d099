using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TallaRen.GUI
{
	/// <summary>
	/// Ficha de una tarea: en la rejilla del día y del editor de agendas, y como fila de las listas
	/// de tareas. Es la versión para tareas de GUISubtarea (ficha) y de GUIAgenda (fila).
	/// </summary>
	public class GUITarea : MonoBehaviour, IPictogramaSelector
	{
		private Tarea _tarea;
		private List<Subtarea> _subtareas = new List<Subtarea>();
		private int _orden;
		private int _numTarea;
		private string _urlPictograma = "";
		private int _nToques;

		/// <summary>
		/// Mientras sea true, las subtareas se piden al servidor antes de mostrarlas. Pasa a false
		/// al recibirlas o al editarlas en VistaSubtarea.
		/// </summary>
		private bool _buttonSubtareas = true;

		/// <summary>
		/// Bool para saber si esta fila la ha creado el historial.
		/// </summary>
		private bool _historial = true;

		/// <summary>
		/// 0 = sin recompensa.
		/// </summary>
		private int _idRecompensa;
		private string _recompensaName = "";

		/// <summary>
		/// Lo que se hace al tener las subtareas cargadas.
		/// </summary>
		private Action _trasCargarSubtareas;

		[SerializeField]
		private Color _colorGris;
		[SerializeField]
		private Color _colorBlanco;

		[SerializeField]
		private UILabel _nombre;
		[SerializeField]
		private UILabel _horaInicio;
		[SerializeField]
		private UILabel _horaFin;
		[SerializeField]
		private GameObject _pictograma;
		[SerializeField]
		private UISprite _fondo;
		[SerializeField]
		private UISprite _bordeTareaActual;
		[SerializeField]
		private UISprite _completada;
		[SerializeField]
		private UISprite _cancelada;

		[SerializeField]
		private GameObject _fav;
		[SerializeField]
		private UISprite _favorito;
		[SerializeField]
		private GameObject _compartir;
		[SerializeField]
		private UISprite _compartido;
		[SerializeField]
		private UIButton _editarButtonLista;
		[SerializeField]
		private UISprite _archivarIcon;
		[SerializeField]
		private UISprite _linea;

		/// <summary>
		/// Botón para ver las subtareas de la tarea.
		/// </summary>
		[SerializeField]
		private GameObject _subtareasPlay;

		/// <summary>
		/// Hueco de la recompensa y su imagen.
		/// </summary>
		[SerializeField]
		private UISprite _medalla;
		[SerializeField]
		private UITexture _recompensa;

		/// <summary>
		/// Formulario para pedir las subtareas de la tarea.
		/// </summary>
		[SerializeField]
		private NGUIForm _formSubtareas;

		/// <summary>
		/// Formulario para marcar la tarea completada o cancelada en el día.
		/// </summary>
		[SerializeField]
		private NGUIForm _formCompletar;


		#region Properties
		/// <summary>
		/// Cambiar de tarea olvida las subtareas cargadas y toma su pictograma.
		/// </summary>
		public Tarea _Tarea
		{
			get
			{
				return _tarea;
			}
			set
			{
				_tarea = value;
				_subtareas.Clear();
				_buttonSubtareas = true;
				_urlPictograma = value != null && value._Pictograma != null ? value._Pictograma : "";
			}
		}

		public List<Subtarea> Subtareas
		{
			get
			{
				return _subtareas;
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

		public UILabel _HoraInicio
		{
			get
			{
				return _horaInicio;
			}
			set
			{
				_horaInicio = value;
			}
		}

		public UILabel _HoraFin
		{
			get
			{
				return _horaFin;
			}
			set
			{
				_horaFin = value;
			}
		}

		/// <summary>
		/// El setter copia la textura, como en EditarTarea.
		/// </summary>
		public UITexture Pictograma
		{
			get
			{
				return _pictograma.GetComponentInChildren<UITexture>();
			}
			set
			{
				Pictograma.mainTexture = value.mainTexture;
			}
		}

		/// <summary>
		/// Solo un cambio entre dos url no vacías cuenta como edición, igual que en GUISubtarea.
		/// </summary>
		public string _UrlPictograma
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
					if (!string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(old))
					{
						DataChanged();
					}
				}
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

		public int _NumTarea
		{
			get
			{
				return _numTarea;
			}
			set
			{
				_numTarea = value;
			}
		}

		/// <summary>
		/// El collider sigue al borde, así que solo la tarea actual se puede pulsar, como en
		/// GUISubtarea.
		/// </summary>
		public bool TareaActual
		{
			get
			{
				return _bordeTareaActual.enabled;
			}
			set
			{
				_bordeTareaActual.enabled = value;
				GetComponent<BoxCollider>().enabled = value;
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
				_fondo.color = value ? _colorGris : _colorBlanco;
			}
		}

		/// <summary>
		/// Cancelar una tarea quita la marca de completada.
		/// </summary>
		public bool IsCancelada
		{
			get
			{
				return _cancelada.enabled;
			}
			set
			{
				_cancelada.enabled = value;
				if (value)
				{
					_cancelada.color = Color.red;
					IsCompletada = false;
				}
			}
		}

		public bool IsFavorito
		{
			get
			{
				return _favorito.enabled;
			}
			set
			{
				_favorito.enabled = value;
			}
		}

		public bool IsCompartido
		{
			get
			{
				return _compartido.enabled;
			}
			set
			{
				_compartido.enabled = value;
			}
		}

		/// <summary>
		/// Definir si es un histórico o un favorito.
		/// </summary>
		public bool IsHistorial
		{
			get
			{
				return _historial;
			}
			set
			{
				_historial = value;
			}
		}

		public bool IsSubtareaPlayActivated
		{
			set
			{
				_subtareasPlay.SetActive(value);
			}
		}

		public bool ButtonSubtareas
		{
			get
			{
				return _buttonSubtareas;
			}
			set
			{
				_buttonSubtareas = value;
			}
		}

		public bool MedallaSpriteEnabled
		{
			set
			{
				_medalla.enabled = value;
			}
		}

		public bool RecompensaTexureEnabled
		{
			set
			{
				_recompensa.enabled = value;
			}
		}

		public int _IDRecompensa
		{
			get
			{
				return _idRecompensa;
			}
			set
			{
				_idRecompensa = value;
			}
		}

		public string RecompensaName
		{
			get
			{
				return _recompensaName;
			}
			set
			{
				_recompensaName = value;
			}
		}

		/// <summary>
		/// Null quita la recompensa de la tarea.
		/// </summary>
		public Texture RecompensaTexture
		{
			set
			{
				_recompensa.mainTexture = value;
				_recompensa.enabled = value != null;
				if (value == null)
				{
					_idRecompensa = 0;
					_recompensaName = "";
				}
			}
		}

		public GameObject Fav
		{
			get
			{
				return _fav;
			}
		}

		public GameObject Compartir
		{
			get
			{
				return _compartir;
			}
		}

		public UIButton EditarButtonLista
		{
			get
			{
				return _editarButtonLista;
			}
		}

		public UISprite ArchivarIcon
		{
			get
			{
				return _archivarIcon;
			}
		}

		public UISprite Linea
		{
			get
			{
				return _linea;
			}
		}

		public UISprite Fondo
		{
			get
			{
				return _fondo;
			}
		}

		public Color _ColorGris
		{
			get
			{
				return _colorGris;
			}
		}

		public Color _ColorBlanco
		{
			get
			{
				return _colorBlanco;
			}
		}
		#endregion

		/// <summary>
		/// Marca como cambiada la vista actual.
		/// </summary>
		private void DataChanged()
		{
			VistaController vista = Manager<GUIManager>.Instance.GetVistaController(Manager<GUIManager>.Instance.VistaActual);
			if (vista != null)
			{
				vista.DataChanged = true;
			}
		}

		/// <summary>
		/// Limpia la ficha antes de reutilizarla.
		/// </summary>
		public void Reset(bool tareaActual)
		{
			_tarea = null;
			_subtareas.Clear();
			_buttonSubtareas = true;
			_urlPictograma = "";
			_orden = 0;
			_numTarea = 0;
			_nToques = 0;
			_nombre.text = "";
			_horaInicio.text = "";
			_horaFin.text = "";
			_cancelada.enabled = false;
			IsCompletada = false;
			MedallaSpriteEnabled = false;
			RecompensaTexture = null;
			TareaActual = tareaActual;
		}

		/// <summary>
		/// Se actualizan los datos de la tarea con los de la ficha. Con editada, una url vacía
		/// mantiene el pictograma que tenía la tarea.
		/// </summary>
		public void ModifyTarea(bool editada = false)
		{
			_tarea._Nombre = _nombre.text;
			_tarea._HoraInicio = LeerHora(_horaInicio.text, _tarea._HoraInicio);
			_tarea._HoraFin = LeerHora(_horaFin.text, _tarea._HoraFin);
			_tarea._Pictograma = string.IsNullOrEmpty(_urlPictograma) && editada ? _tarea._Pictograma : _urlPictograma;
			_tarea._Orden = _orden;
		}

		/// <summary>
		/// "HH:MM" en el día de fecha; un texto sin hora da las 00:00.
		/// </summary>
		private DateTime LeerHora(string texto, DateTime fecha)
		{
			int horas = 0;
			int minutos = 0;
			string[] partes = texto.Split(':');
			if (partes.Length != 2 || !int.TryParse(partes[0], out horas) || !int.TryParse(partes[1], out minutos))
			{
				horas = 0;
				minutos = 0;
			}
			return new DateTime(fecha.Year, fecha.Month, fecha.Day, horas, minutos, 0);
		}

		/// <summary>
		/// Recoloca los elementos de la ficha tras moverla. RelocableElementByRatio queda fuera
		/// porque es quien llama aquí.
		/// </summary>
		public void UpdatePosition()
		{
			foreach (DynamicElement elemento in GetComponentsInChildren<DynamicElement>())
			{
				if (!(elemento is RelocableElementByRatio))
				{
					elemento.Refresh();
				}
			}
		}

		#region Eventos
		/// <summary>
		/// Pulsación sobre la ficha; lo que hace depende de la vista actual.
		/// </summary>
		public void BotonPulsado()
		{
			GUIManager guiManager = Manager<GUIManager>.Instance;
			VistaController vista = guiManager.GetVistaController(guiManager.VistaActual);

			switch (guiManager.VistaActual)
			{
				case Vista.CrearAgenda:
					guiManager.ShowSelectEdicion(this);
					break;
				case Vista.HistorialTareas:
				case Vista.FavoritosTareas:
				case Vista.CompartidosTarea:
					if (vista.SelectTarea)
					{
						SelectTareaLista();
					}
					break;
				case Vista.HoyTEA:
					Realizar();
					break;
				case Vista.Hoy:
					// El día propio se realiza; el de otro usuario se edita en modo edición.
					if ((vista as VistaHoy).EmailUsuario == Manager<SesionManager>.Instance._Usuario._Email)
					{
						Realizar();
					}
					else if (vista.IsModoEdicionActivated)
					{
						guiManager.ShowSelectEdicion(this);
					}
					else
					{
						ShowSubtareasHoy();
					}
					break;
			}
		}

		/// <summary>
		/// Con subtareas se muestran; sin ellas el primer toque marca la tarea y el segundo la
		/// completa, como GUISubtarea.Completar.
		/// </summary>
		private void Realizar()
		{
			if (_tarea._NumeroSubtareas > 0)
			{
				ShowSubtareasHoy();
				return;
			}

			_nToques++;
			if (_nToques == 1)
			{
				_completada.enabled = true;
			}
			else
			{
				Completar(true, false, null, true);
			}
		}

		/// <summary>
		/// Marca la tarea completada o cancelada y lo envía: una ficha de VistaHoy, para el día que
		/// muestra; una de VistaHoyTEA, para el día de hoy del usuario. Con siguiente, la vista de la
		/// ficha pasa a la tarea siguiente.
		/// </summary>
		public void Completar(bool completada, bool cancelada, ResponseHandler respuesta, bool siguiente)
		{
			GUIManager guiManager = Manager<GUIManager>.Instance;
			SesionManager sesionManager = Manager<SesionManager>.Instance;
			VistaHoy hoy = guiManager.GetVistaController(Vista.Hoy) as VistaHoy;
			bool tutor = GetComponentInParent<VistaHoy>() != null;

			_nToques = 0;
			IsCompletada = completada;
			IsCancelada = cancelada;
			_tarea._Completada = completada;
			_tarea._Cancelada = cancelada;
			TareaActual = false;

			_formCompletar.ClearFields();
			_formCompletar.AddField(sesionManager._Usuario._Email);
			_formCompletar.AddField(sesionManager._Sesion);
			_formCompletar.AddField((tutor ? hoy.Dia : DateTime.Now.Day).ToString());
			_formCompletar.AddField((tutor ? hoy.Mes : DateTime.Now.Month).ToString());
			_formCompletar.AddField(tutor ? hoy.EmailUsuario : sesionManager._Usuario._Email);
			_formCompletar.AddField(_tarea._Id.ToString());
			_formCompletar.AddField(completada.ToString());
			_formCompletar.AddField(cancelada.ToString());
			if (respuesta != null)
			{
				_formCompletar.SubmitN(1, true, false, false, false, null, respuesta);
			}
			else
			{
				_formCompletar.SubmitN(1, true, false);
			}
			_formCompletar.ClearFields();

			if (siguiente)
			{
				if (tutor)
				{
					hoy.ChangeCurrentTask();
				}
				else
				{
					(guiManager.GetVistaController(Vista.HoyTEA) as VistaHoyTEA).ChangeCurrentTask();
				}
			}
		}

		/// <summary>
		/// Abre las subtareas de la tarea en la vista del día (SubtareasHoyTEA desde HoyTEA,
		/// SubtareasHoy desde cualquier otra).
		/// </summary>
		public void ShowSubtareasHoy()
		{
			GUIManager guiManager = Manager<GUIManager>.Instance;
			Vista actual = guiManager.VistaActual;
			Vista destino = actual == Vista.HoyTEA ? Vista.SubtareasHoyTEA : Vista.SubtareasHoy;

			if (Manager<SesionManager>.Instance._Usuario._TipoUsuario < 3)
			{
				(guiManager.GetVistaController(Vista.Hoy) as VistaHoy).LastTarea = this;
			}
			else
			{
				(guiManager.GetVistaController(Vista.HoyTEA) as VistaHoyTEA).LastTarea = this;
			}

			VistaSubtareasHoy vista = guiManager.GetVistaController(destino) as VistaSubtareasHoy;
			vista.VistaAnterior = actual;
			vista.IDTarea = _tarea._Id;
			vista.Iniciado = false;
			CargarSubtareas(() => guiManager.VistaActual = destino);
		}

		/// <summary>
		/// Abre el editor de subtareas con las subtareas de esta tarea. Fuera del editor de agendas
		/// se editan en la vista de subtareas del día.
		/// </summary>
		public void ShowSubtareas()
		{
			if (Manager<GUIManager>.Instance.VistaActual != Vista.CrearAgenda)
			{
				ShowSubtareasHoy();
				return;
			}

			CargarSubtareas(() =>
			{
				VistaSubtarea vista = Manager<GUIManager>.Instance.GetVistaController(Vista.Subtareas) as VistaSubtarea;
				vista.TareaAsignar = this;
				vista.RemoveTareas();
				List<Subtarea> lista = new List<Subtarea>(_subtareas);
				lista.Sort();
				foreach (Subtarea subtarea in lista)
				{
					GUISubtarea guiSubtarea = vista.AddSubtarea(subtarea);
					guiSubtarea._Nombre.text = subtarea._Nombre;
					guiSubtarea.UrlPictograma = subtarea._Pictograma ?? "";
					guiSubtarea.GetComponent<ImageDecoder>().RenderImage(subtarea._Pictograma, null);
				}
				Manager<GUIManager>.Instance.VistaActual = Vista.Subtareas;
			});
		}

		/// <summary>
		/// Tras guardar las subtareas de la tarea: las pide de nuevo en cuanto el servidor responde
		/// al guardado, y la vista de subtareas se construye otra vez con ellas, así muestra las
		/// guardadas también cuando se vuelve a ella sin pasar por la ficha.
		/// </summary>
		public void RecargarSubtareas()
		{
			_buttonSubtareas = true;
			StartCoroutine(RecargarTrasGuardar());
		}

		private IEnumerator RecargarTrasGuardar()
		{
			// El guardado se envía justo después de la llamada.
			yield return null;
			while (!Manager<NetworkManager>.Instance.Finished)
			{
				yield return null;
			}
			CargarSubtareas(() => (Manager<GUIManager>.Instance.GetVistaController(Vista.SubtareasHoy) as VistaSubtareasHoy).Iniciado = false);
		}

		/// <summary>
		/// Pide las subtareas al servidor si hace falta y después sigue con siguiente.
		/// </summary>
		private void CargarSubtareas(Action siguiente)
		{
			if (_buttonSubtareas && _tarea._Id > 0)
			{
				_trasCargarSubtareas = siguiente;
				_formSubtareas.ClearFields();
				_formSubtareas.AddField(Manager<SesionManager>.Instance._Usuario._Email);
				_formSubtareas.AddField(Manager<SesionManager>.Instance._Sesion);
				_formSubtareas.AddField(_tarea._Id.ToString());
				_formSubtareas.SubmitN(1, true, false, false, false, null, new ResponseHandler(SubtareasCallback));
				_formSubtareas.ClearFields();
			}
			else
			{
				siguiente();
			}
		}

		private void SubtareasCallback(Response response, object obj = null)
		{
			_subtareas.Clear();
			foreach (Subtarea subtarea in Manager<ParserManager>.Instance.Parse(response.Text, false))
			{
				_subtareas.Add(subtarea);
			}
			_buttonSubtareas = false;
			_trasCargarSubtareas();
		}

		/// <summary>
		/// Fila de una lista en modo selección: añade una copia nueva de la tarea a la agenda o al
		/// día desde el que se abrió la lista y vuelve a él.
		/// </summary>
		private void SelectTareaLista()
		{
			GUIManager guiManager = Manager<GUIManager>.Instance;
			if (guiManager.PreviousView.Count == 0)
			{
				return;
			}

			Tarea tarea = new Tarea(_tarea);
			tarea._Id = 0;
			tarea._Completada = false;
			tarea._Cancelada = false;

			switch ((Vista)guiManager.PreviousView.Peek())
			{
				case Vista.CrearAgenda:
					(guiManager.GetVistaController(Vista.CrearAgenda) as VistaAgenda).NuevaTareaHistorial(tarea, true);
					break;
				case Vista.Hoy:
					VistaHoy hoy = guiManager.GetVistaController(Vista.Hoy) as VistaHoy;
					tarea._Orden = hoy.NTareas - 1;
					hoy.NuevaTarea(tarea, true);
					break;
			}

			guiManager.GetVistaController(guiManager.VistaActual).SelectTarea = false;
			guiManager.Back();
		}

		public void Favorite()
		{
			// El icono cambia antes de que la lista lo lea.
			IsFavorito = !IsFavorito;
			VistaListaTarea lista = Manager<GUIManager>.Instance.GetVistaController(Manager<GUIManager>.Instance.VistaActual) as VistaListaTarea;
			if (lista != null)
			{
				lista.Favorite(gameObject);
			}
			else
			{
				_tarea._Favorito = IsFavorito;
				DataChanged();
			}
		}

		public void Share()
		{
			IsCompartido = !IsCompartido;

			// Solo se avisa a la lista (historial o favoritos) que creó esta fila.
			if (IsHistorial)
			{
				(Manager<GUIManager>.Instance.GetVistaController(Vista.HistorialTareas) as VistaListaTarea).Compartidos(gameObject);
			}
			else
			{
				(Manager<GUIManager>.Instance.GetVistaController(Vista.FavoritosTareas) as VistaListaTarea).Compartidos(gameObject);
			}
		}

		public void Archivar()
		{
			(Manager<GUIManager>.Instance.GetVistaController(Manager<GUIManager>.Instance.VistaActual) as VistaListaTarea).Archivar(this);
		}

		/// <summary>
		/// Botón editar: abre la ventana de selección de edición (la tarea, sus subtareas o su
		/// pictograma).
		/// </summary>
		public void Editar()
		{
			Manager<GUIManager>.Instance.ShowSelectEdicion(this);
		}

		public void EditarHoraInicio()
		{
			Manager<GUIManager>.Instance.ShowTimePicker(_horaInicio);
			Manager<GUIManager>.Instance.SetTimePickerEndTime(_horaFin);
		}

		public void EditarHoraFin()
		{
			Manager<GUIManager>.Instance.ShowTimePicker(_horaFin);
			Manager<GUIManager>.Instance.SetTimePickerStartTime(_horaInicio);
		}

		/// <summary>
		/// Hueco de la recompensa: sin recompensa se elige una; con ella se cambia o se quita.
		/// </summary>
		public void ShowRecompensa()
		{
			GUIManager guiManager = Manager<GUIManager>.Instance;
			(guiManager.GetVistaController(Vista.Hoy) as VistaHoy).TareaAsignar = gameObject;
			if (_idRecompensa > 0)
			{
				guiManager.ShowEditRecompensa(gameObject);
			}
			else
			{
				guiManager.ShowSelectRecompensa(gameObject);
			}
		}

		public void SelectPictogram()
		{
			Manager<GUIManager>.Instance.ShowSelectImagen(this);
		}

		public void SelectImage()
		{
			GetComponentInChildren<ImageDecoder>().SelectImage(Pictograma.transform.parent.gameObject, Manager<GUIManager>.Instance.GetVistaController(Vista.CrearAgenda));
		}

		public void RenderRecompensa(string url)
		{
			StartCoroutine(ImageDecoder.CargarEn(url, _recompensa));
		}
		#endregion
	}
}
