/*
 * Base class for one screen view. On each GUIManager view-change event it shows its panel and
 * container only when its Vista is the current one, adjusts the shared bottom bar, stops child
 * image decoders when the view is being left and refreshes dynamic elements when it is shown. It
 * subscribes in OnEnable and unsubscribes in OnDisable, so only enabled views react. Subclasses
 * override the empty Init, Confirm, Cancel and similar hooks; RefrescarVista, the debounced filter
 * text and the delayed refresh all end in Init. The Select flags and the bottom bar reference are
 * static, so every view shares them.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using TallaRen.Common;

namespace TallaRen.GUI {
	//Esta clase controla el desplazamiento entre vistas.
	public class VistaController : Controller {

		#region campos
		[SerializeField]
		Vista _vista;
		[SerializeField]
		GameObject _container;
		/// <summary>
		/// Cached once for all views and looked up lazily by BarraInferior; while no BarraInferior
		/// exists in the scene, every access searches again.
		/// </summary>
		static MenuElement _barraInferior;
		bool _dataChanged;
		bool _iniciado;
		/// <summary>
		/// These four flags are static, so a value set through any view's property is seen by every
		/// other view.
		/// </summary>
		static bool _selectUsuario;
		static bool _selectAgenda;
		static bool _selectTarea;
		static bool _selectRecompensa;
		bool _modoEdicion;
		GameObject _pictogramaCambiar;

		[SerializeField]
        protected ButtonEditarAgenda _buttonEditarLand;
        [SerializeField]
        protected ButtonEditarAgenda _buttonEditarPort;

        [SerializeField]
        protected UIScrollBar _scrollBarLand;
        [SerializeField]
        protected UIScrollBar _scrollBarPort;

        protected Vector3 _posicionInicialMovido;
        [SerializeField]
        protected float _velocity;

        #endregion

        #region propiedades

        string _textoFiltro = "";

        /// <summary>
        /// Reading gives the filter lowered and stripped of accents, e.g. "Canción" reads as
        /// "cancion". Setting a different value restarts a one-second wait, so typing several
        /// characters in a row causes one refresh, one second after the last change.
        /// </summary>
        public string TextoFiltro{
            get{
                return QuitarTildes(_textoFiltro.ToLower());
            }
            set{
                if(_textoFiltro != value){
                    _textoFiltro = value;
                    if(refrescarFiltroCoroutine!=null) StopCoroutine(refrescarFiltroCoroutine);
                    refrescarFiltroCoroutine = StartCoroutine(RefrescarVistaCoroutine());
                }
            }
        }

        /// <summary>
        /// Pending debounce coroutine; stopped and replaced on each filter change, so only the
        /// latest one reaches RefrescarVista.
        /// </summary>
        Coroutine refrescarFiltroCoroutine;
        IEnumerator RefrescarVistaCoroutine()
        {
            yield return new WaitForSeconds(1);
            RefrescarVista();
        }

        public void RefrescarVistaDelayed(){
            StartCoroutine(RefrescarVistaDelayedCoroutine());
        }

        /// <summary>
        /// Polls once per frame until NetworkManager reports Finished, then rebuilds the view;
        /// while it never reports Finished, no refresh happens.
        /// </summary>
        protected virtual IEnumerator RefrescarVistaDelayedCoroutine(){
            while(!Manager<NetworkManager>.Instance.Finished){
                yield return null;
            }
            RefrescarVista();
            Manager<GUIManager>.Log("Delayed Refresh!", null);
        }

        public bool Iniciado{ 
			get {return _iniciado;} 
			set{_iniciado = value;}
		}

		public float _Velocity { get => _velocity;}

		public Vista _Vista { get  => _vista; }
		public GameObject _PictogramaCambiar { get => _pictogramaCambiar; set => _pictogramaCambiar = value; }
		public UIScrollBar _ScrollBarLand { get => _scrollBarLand; }
		public UIScrollBar _ScrollBarPort { get => _scrollBarPort; }
        public Vector3 _PosicionInicialMovido { get => _posicionInicialMovido; set => _posicionInicialMovido = new Vector3(value.x,value.y,value.z); }

        /// <summary>
        /// Only the current view toggles the bottom bar's Cancelar and Confirmar entries to match
        /// the flag; the flag itself is stored whatever the current view is.
        /// </summary>
        public virtual bool DataChanged {
			get {	return _dataChanged;	}
			set {
				Debug.Log("~~~~~~~~~~~ "+name+" /--/ Data changed = "+value, this);
				if (_Vista == Manager<GUIManager>.Instance.VistaActual)
				{
					BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Cancelar, value);
					BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Confirmar, value);

				}
				_dataChanged = value;
			}
		}

		public bool SelectUsuario{ 
			get{ return _selectUsuario; }
			set{_selectUsuario = value; }
		}

		public bool SelectAgenda{ 
			get{ return _selectAgenda; }
			set{ _selectAgenda = value;  }
		}

		public bool SelectTarea{ 
			get{ return _selectTarea; } 
			set{ _selectTarea = value;  }
		}

		public bool SelectRecompensa{
			get{ return _selectRecompensa;  }
			set{ _selectRecompensa = value;  }
		}

		public MenuElement BarraInferior {
			get {
				if (_barraInferior == null) {
					BarraInferior barra = FindObjectOfType<BarraInferior> ();
					if (barra != null)
						_barraInferior = barra.GetComponent<MenuElement>();
				}
				return _barraInferior;
			}
		}

        /// <summary>
        /// Chooses the landscape or portrait edit button by the inherited orientation flag; the
        /// getter reports whether that button's UISprite is enabled, and the setter shows and
        /// enables it, or hides and disables it.
        /// </summary>
        public bool ShowEditButton{
			get{
                return (_pantallaLandscape) ? _buttonEditarLand.GetComponent<UISprite>().enabled : _buttonEditarPort.GetComponent<UISprite>().enabled;
            }

            set{
				if(_pantallaLandscape)
				{
	                _buttonEditarLand.Show(value);
	                _buttonEditarLand.EnableButton = value;
            	}
            	else
            	{
            		_buttonEditarPort.Show(value);
	                _buttonEditarPort.EnableButton = value;
            	}
            }
        }

		public virtual bool IsModoEdicionActivated {
			get {	return _modoEdicion;	}
			set {	_modoEdicion = value;	}
		}

		/// <summary>
		/// Write-only hook whose setter does nothing here; subclasses override it to react to a
		/// name change.
		/// </summary>
		public virtual bool NombreCambiado {
			set {}
		}
		#endregion

		//Filtrados de cadenas

		protected string QuitarTildes(string cadena){
			// FormD splits accented letters into a base letter plus a nonspacing mark, the loop
			// drops the marks, then the text is recomposed and lowercased; e.g. "Ñandú" gives
			// "nandu".
			string normalizado = cadena.Normalize(System.Text.NormalizationForm.FormD);
			System.Text.StringBuilder cadenaSinAcentos = new System.Text.StringBuilder();
			for (int i = 0; i < normalizado.Length; i++)
			{
				if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(normalizado[i]) != System.Globalization.UnicodeCategory.NonSpacingMark)
				{
					cadenaSinAcentos.Append(normalizado[i]);
				} 
			}
			return cadenaSinAcentos.ToString().Normalize(System.Text.NormalizationForm.FormC).ToLower();
		}

		#region metodos propios
		void Start(){
        }

		/// <summary>
		/// Hides the container from the start, so it appears only once OnCambioVista finds this
		/// view current.
		/// </summary>
		protected virtual void Awake(){
			if (_container != null) {
				_container.SetActive (false);
			}
        }

		public virtual void OnCambioVista(){
			// Computed before the panel is updated: true only when the panel was visible and
			// another view has become current, meaning this view is being left.
			bool cerrando = _panel.enabled && _guiManager.VistaActual != _vista;
			_panel.enabled = _guiManager.VistaActual == _vista;
			if (_container != null)
				_container.SetActive (_panel.enabled);

			//Ocultamos y desocultamos elementos del menú solo si los tiene
            SetMenuElementsEnabled(_panel.enabled);
			if(GetComponent<CheckOrientation>()){
				GetComponent<CheckOrientation>().Reset();
			}
			// On the main screen's generic menu every bottom bar entry is hidden; BarraIndex.None
			// serves as the count, so every value before it is looped over.
			if (_guiManager.VistaActual == Vista.MenuGenerico && _guiManager.PantallaActual == Pantalla.Principal)
			{
				for (int j = 0; j < (int)BarraIndex.None; j++)
				{
					BarraInferior.GetComponent<BarraInferior>().Mostrar((BarraIndex)j, false);
				}
			}

			Usuario currentUser = Manager<SesionManager>.Instance._Usuario;
			// For a visible view other than Hoy with a logged user who is not IsTEA, the bottom
			// bar is shown, except for an IsTEAAF user on the Usuario view.
			if(_Vista != Vista.Hoy && Panel.enabled && currentUser!=null){

				if(!currentUser.IsTEA){
					BarraInferior.gameObject.SetActive(!(currentUser.IsTEAAF && _Vista == Vista.Usuario));
				}
			}

			//Descargar imágenes al salir de la vista
			if(cerrando){
				// Stops the coroutines of all child image decoders, so their pending work ends
				// when the view is left.
				ImageDecoder[] imgs = GetComponentsInChildren<ImageDecoder>();
				for(int i=0; i<imgs.Length;++i){
					if(imgs[i]!=null) imgs[i].StopAllCoroutines();
				}
			}
			
			//Los elementos dinámicos debemos volver a inicializarlos al hacerse visible la vista
			if(Panel.enabled){
				// Only DynamicElement components on this same object are refreshed, not those on
				// children.
				DynamicElement[] elems = GetComponents<DynamicElement>();
				for(int i=0;i<elems.Length;++i){
					if(elems[i]!=null) elems[i].Refresh();
				}
			}
		}
		protected override void OnEnable(){
			base.OnEnable();
			// Paired with the removal in OnDisable, so repeated enable and disable cycles do not
			// stack handlers.
			GUIManager.OnCambioVista += OnCambioVista;
			// Gives each assigned menu element this view and the PantallaController found among
			// the parents; null entries are skipped.
			foreach(MenuElement me in _menuElements){
				if(me!=null){
					me._VistaController = this;
					me._PantallaController = GetComponentInParent<PantallaController>();
				}
			}
			if(GetComponent<CheckOrientation>()!=null){
				GetComponent<CheckOrientation>().Reset();
			}
		}

		/// <summary>
		/// Stops listening while the view is disabled or destroyed; OnEnable subscribes again.
		/// </summary>
		protected virtual void OnDisable(){
			GUIManager.OnCambioVista -= OnCambioVista;
		}

		/// <summary>
		/// Updates only the panel and the menu element visibility, without the container, bottom
		/// bar, decoder or dynamic element steps of OnCambioVista.
		/// </summary>
		public virtual void Recharge(){
            _panel.enabled = _guiManager.VistaActual == _vista;
            //Ocultamos y desocultamos elementos del menú solo si los tiene
            SetMenuElementsEnabled(_panel.enabled);
        }

        /// <summary>
        /// The base Init is empty, so a rebuild happens only in subclasses that override Init.
        /// </summary>
        public void RefrescarVista()
        {
            Init();
        }

        #region Switch methos
        public virtual void Init() {

		}
		public virtual void Confirm() { }
		public virtual void Cancel() { }
		//Resetea los valores obtenidos a default
		public virtual void Reset() { _iniciado = false; }
		public virtual void AsignarUser() { }
		public virtual void AsignarGrupo(){}
		protected virtual void ParseId(string cadena, bool lista){}
		public virtual void Volver() { }
		public virtual void previsualizacion(Transform trans) { }
		public virtual void CambioPosicion(Transform trans) { }
		public virtual void listaTareasPorOrdenPrev() { }
		public virtual void listaTareasPorOrden() { }
		public virtual void ChangePictograma(GameObject pic){ }
		/// <summary>
		/// Goes through the virtual property, so a subclass override of IsModoEdicionActivated also
		/// sees the change.
		/// </summary>
		public virtual void Editar(bool activar){
			IsModoEdicionActivated = activar;
		}
        public virtual void VolverDesdePantalla(){ }

        #endregion
        //El controlador puede devolver un flag para cancelar el cambio de vista;
        public virtual bool CheckAbortCallback(){
			// Aborts when the current view is neither Carga nor this one, e.g. current Usuario
			// while this is Hoy; a current Carga view does not abort.
			var cvista = Manager<GUIManager>.Instance.VistaActual;
			var abort = cvista != Vista.Carga && cvista != _Vista;
			if(abort){
				Manager<GUIManager>.Log("ABORT!!! current = "+_Vista+", this = "+cvista, this);
			}
			return abort;
		}

		#endregion
	}
}
