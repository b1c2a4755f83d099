/*
 * Runs a Unity interface made of screen controllers (`_pantallas`), view controllers (`_vistas`)
 * and many popup objects that are shown and hidden with `SetActive`. The current screen and
 * current view live in properties whose setters raise static events. The view setter also pushes
 * the view being left onto a shared `Stack`, and `Back`, `Volver`, `VolverConfirm` and `Cancel`
 * pop that stack to return. `Start` activates the controllers and sets the first view and screen,
 * and `Update` raises `OnScreenSizeChanged` when the aspect ratio changes and sends the app to the
 * background on the Android back key. Most popup Show methods activate an object and pass data
 * into a component found with `GetComponent`, while the matching Hide methods deactivate it; other
 * code reaches all of this through `Manager<GUIManager>.Instance`.
 */
using System.Collections;
using TallaRen.GUI;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System;

//! TallaRen namespace.
namespace TallaRen
{

	//! GUI Manager class.
	/*!
		Controlador de los eventos de la interfaz gráfica de usuario.
	 */
	public class GUIManager : Manager< GUIManager >
	{
		//! Root assets.
		[SerializeField]
		private GameObject _uIRoot;
        /// <summary>
        /// Indexed by the integer value of a `Pantalla`, so the array order in the inspector must
        /// match the enum order.
        /// </summary>
        [SerializeField]
		private PantallaController[] _pantallas;
        /// <summary>
        /// Indexed by the integer value of a `Vista`; `GetVistaController` returns null for values
        /// past the end, and `LeftLandPivot`, `LeftPortPivot` and `RightPivot` read entry 1
        /// directly.
        /// </summary>
        [SerializeField]
		private VistaController[] _vistas;

        /// <summary>
        /// Connection error popup, toggled by `ShowErrorConexion` and `HideErrorConexion` with no
        /// data passed in.
        /// </summary>
        [SerializeField]
		private GameObject _errorConexion;
        /// <summary>
        /// Needs an `ErrorGenerico` component, whose `Title` and `Text` are set by
        /// `ShowErrorGenerico`.
        /// </summary>
        [SerializeField]
		private GameObject _errorGenerico;
        /// <summary>
        /// Needs a `TimePicker` component; `ShowTimePicker` and the two `SetTimePicker` methods
        /// write into its fields.
        /// </summary>
        [SerializeField]
		private GameObject _timePicker;
        [SerializeField]
		private GameObject _cancelMessage;
        [SerializeField]
		private GameObject _createGroup;
        [SerializeField]
		private GameObject _selectAgenda;
        [SerializeField]
		private GameObject _asignarCalendario;
        [SerializeField]
		private GameObject _selectRecompensa;
        [SerializeField]
		private GameObject _editRecompensa;
        [SerializeField]
		private GameObject _concederRecompensa;
        [SerializeField]
		private GameObject _deleteAgendaTutorial;
        [SerializeField]
		private GameObject _recompensasDisponibles;
        [SerializeField]
		private GameObject _agendaToTutorial;
        [SerializeField]
		private GameObject _recompensaConcedida;
		//! Mensage de confirmacion.
        [SerializeField]
		private GameObject _backMessage;
		//! Mensage de confirmacion para cambio por el menu lateral.
        [SerializeField]
		private GameObject _lateralMessage;
        [SerializeField]
		private GameObject _addFamiliar;
        [SerializeField]
        private GameObject _addAlumno;
        [SerializeField]
        private GameObject _addParentesco;
        //! Mensage di confirmazione.
        [SerializeField]
		private GameObject _userAsignado;
        //! Mensage di confirmazione.
        [SerializeField]
		private GameObject _familiarAsignado;
        //! Mensage di confirmazione.
        [SerializeField]
		private GameObject _aceptarAgendaTutorial;
        [SerializeField]
		private GameObject _recuperarPass;
        [SerializeField]
		private GameObject _solicitudPass;
        //! Mensage de salida.
        [SerializeField]
		private GameObject _cerrarSesion;
        [SerializeField]
		private GameObject _confirmarAgenda;
        [SerializeField]
		private GameObject _confirmarCalendarioSinUsuario;
        [SerializeField]
		private GameObject _mensajeConfirmacion;
        [SerializeField]
        private GameObject _mensajeNoResultPictograma;
        [SerializeField]
		private GameObject _editTarea;
        [SerializeField]
		private GameObject _editSubtarea;
        [SerializeField]
		private GameObject _selectTarea;
        [SerializeField]
		private GameObject _selectCreacion;
        /// <summary>
        /// Landscape variant of the community window; the community methods pick it when
        /// `Screen.width` is greater than `Screen.height`.
        /// </summary>
        [SerializeField]
        private SelectComunity _ventanaComunidades;
        /// <summary>
        /// Portrait variant, chosen whenever the width is not greater than the height, including a
        /// square screen.
        /// </summary>
        [SerializeField]
        private SelectComunity _ventanaComunidadesPortrait;
        [SerializeField]
		private VentanaShowFamiliar _ventanaShowFamiliar;
        [SerializeField]
		private VentanaSeleccionEdicion _ventanaSelectEdicion;
        [SerializeField]
		private VentanaPreferencias _ventanaPreferencias;
        [SerializeField]
		private VentanaSeleccionEdicion _ventanaSelectImagen;
        [SerializeField]
        private CompartirAgenda _ventanaCompartirAgenda;
        [SerializeField]
        private AgendasDisponibles _ventanaAgendasCompartidas;
        [SerializeField]
        private AgendasHoy _ventanaAgendasHoy;
		/// <summary>
		/// Shown by `ShowBadVersion`; nothing in this class hides it again.
		/// </summary>
		[SerializeField]
    	private GameObject _ventanaBadVersion;
		[SerializeField]
		private AceptarAgendaCompartida _aceptarAgenda;
        /// <summary>
        /// `Refresh` shows this button only for `Alumno` and `UsuarioSimple` users, and `Logout`
        /// hides it.
        /// </summary>
        [SerializeField]
		private GameObject _botonEscaneado;

        //////////////////////////////////////////
        private Pantalla _currentScreen;
        /// <summary>
        /// Changed only through the `VistaActual` setter, so that the back stack and
        /// `OnCambioVista` stay in step with it.
        /// </summary>
        private Vista _currentView;
        /// <summary>
        /// Holds boxed `Vista` values, because `Stack` is not generic; it is created lazily by
        /// `PreviousView`.
        /// </summary>
        private Stack _previousView;
        /// <summary>
        /// Changed only through `PantallaAnterior`; no navigation method in this class reads it.
        /// </summary>
        private Pantalla _previousScreen;
        /// <summary>
        /// Set once in `Start` from the physical screen diagonal.
        /// </summary>
        private bool _isTablet;
        

        /// <summary>
        /// Ha cambiado la pantalla del GUI.
        /// </summary>
        public delegate void CambioPantallaAction();
        /// <summary>
        /// Raised by both the `PantallaActual` and `PantallaAnterior` setters. The event is static,
        /// so handlers stay attached until they unsubscribe.
        /// </summary>
        public static event CambioPantallaAction OnCambioPantalla;

        /// <summary>
        /// Ha cambiado la vista del GUI.
        /// </summary>
        public delegate void CambioVistaAction();
        /// <summary>
        /// Raised by the `VistaActual` setter after the new view is stored, so handlers that read
        /// `VistaActual` see the new value.
        /// </summary>
        public static event CambioVistaAction OnCambioVista;

        /// <summary>
        /// Ha cambiado el tamaño de la screen ( al verlo en horizontal o en vertical ).
        /// </summary>
        public delegate void ScreenSizeChangeAction();
        /// <summary>
        /// Raised from `Update` when the width/height ratio changes, for example on rotation
        /// between portrait and landscape.
        /// </summary>
        public static event ScreenSizeChangeAction OnScreenSizeChanged;

        /////////////////////////////////////////

		private int _force;
        
        //! Root del UI.
        /*!
		 \return _uIRoot.
		 */
		public GameObject UIRoot
		{
			get
			{
				return _uIRoot;
			}
		}

        /// <summary>
        /// There is no bounds check here, so an index outside `_pantallas` throws
        /// `IndexOutOfRangeException`.
        /// </summary>
        public PantallaController GetPantallaController ( int pantalla )
        {
			return _pantallas[pantalla];
        }

        public PantallaController GetPantallaController ( Pantalla pantalla )
        {
			return GetPantallaController ( ( int )pantalla );
        }

		/// <summary>
		/// Only the upper bound is checked. Callers such as `RefrescarVista`, `Volver` and
		/// `ShowCancel` dereference the result without a null test.
		/// </summary>
		public VistaController GetVistaController ( Vista v )
        {
			if ( ( int )v < _vistas.Length )
			{
				return _vistas[ ( int )v ];
			}
			return null;
        }

		/// <summary>
		/// Created on first access, so code in this class never sees a null stack.
		/// </summary>
		public Stack PreviousView
		{
			get
			{
                if ( _previousView == null )
                {
                    _previousView = new Stack ();
				}
                return _previousView;
			}
		}

        /// <summary>
        /// Assigning the current value again does nothing, except for `Carga`, which raises
        /// `OnCambioPantalla` on every assignment. For example, two calls to `ShowPantallaCarga` in
        /// a row notify listeners twice.
        /// </summary>
        public Pantalla PantallaActual
         {
        		set
        		{
        			if ( value != _currentScreen || value == Pantalla.Carga )
        			{
        				_currentScreen = value;
        				if ( OnCambioPantalla != null )
        				{
        					OnCambioPantalla();
        				}
        			}
        		}
        		get
        		{
        			return _currentScreen;
        		}
        }

        /// <summary>
        /// Follows the same rule as `PantallaActual` and raises the same screen event, so listeners
        /// cannot tell which of the two changed.
        /// </summary>
        public Pantalla PantallaAnterior
        {
        		set
        		{
        			if ( value != _previousScreen || value == Pantalla.Carga )
        			{
        				_previousScreen = value;
        				if ( OnCambioPantalla != null )
        				{
        					OnCambioPantalla();
        				}
        			}
        		}
        		get
        		{
        			return _previousScreen;
        		}
        }

        /// <summary>
        /// Vista actual del GUI.
        /// </summary>
         public Vista VistaActual
         {
             // Repeating the current view is ignored, except for `None`, which always runs the
             // full update. When the current view is not `Carga`, the view being left is pushed
             // through the `VistaAnterior` setter, which skips duplicates of the top entry.
             set
             {
             	if ( value != _currentView || value == Vista.None )
                 {
             		// Leaving the loading view: if the stack top already equals the target, the
             		// `Log` argument reads `VistaAnterior` and so pops that entry. Example:
             		// current view X, then `Carga()` pushes X; when loading ends and the view is
             		// set back to X, X is popped, so X is not left below itself. That log call is
             		// therefore needed for navigation, not only for output.
             		if ( _currentView == Vista.Carga )
                 	{
	             		if ( PreviousView.Count > 0 && 
	             			( Vista )PreviousView.Peek () == value )
	             		{
	             			Log ( "PreviousView.Peek() FLUSHED " + VistaAnterior );
	             		}
	             		else
	             		{
	             			// This passes `Carga`, which the `VistaAnterior` setter drops, so
	             			// leaving the loading view for a different view pushes nothing.
	             			VistaAnterior = _currentView;
	             		}
             		}
             		else
             		{
             			VistaAnterior = _currentView;
             		}

                     _currentView = value;
                     Log ( "VISTA = " + _currentView );

                    if ( OnCambioVista != null )
                     {
                         OnCambioVista();
                     }

                     // In portrait orientation every view change closes the side menu of the
                     // `PRINCIPAL` screen, which must be a `PrincipalController`.
                     if ( Screen.height > Screen.width )
                     {
                         ( GetPantallaController ( PANTALLAS.PRINCIPAL ) as PrincipalController ).ShowMenuLateral ( false );
                     }
                 }
             }

             get
             {
                return _currentView;
             }
         }

        /// <summary>
        /// The setter ignores `Carga` and any value equal to the current top, so the same view
        /// never appears twice in a row. The getter is destructive: each read pops one entry, and
        /// `Vista.Empty` comes back once the stack is empty. Example: with `Hoy` pushed and then
        /// `Perfil` pushed, three reads return `Perfil`, `Hoy` and `Empty`. Reads inside log
        /// strings also consume entries.
        /// </summary>
        public Vista VistaAnterior
        {
 			set
 			{
               	if ( value == Vista.Carga )
               	{
               		return;
               	}
 				if ( PreviousView.Count == 0 || 
 					( Vista )PreviousView.Peek () != value )
 				{
					PreviousView.Push ( value );
				}

 			}
             get
             {
					if ( PreviousView.Count > 0 )
					{
						return ( Vista )PreviousView.Pop ();
					}
					return Vista.Empty;
             }
        }

        /// <summary>
        /// Enumerating a `Stack` does not remove anything; views are logged from the most recently
        /// pushed to the oldest.
        /// </summary>
        public void getVistasAnteriores()
        {
            foreach (Vista v in PreviousView)
            {
                Debug.Log(v);
            }
            
        }

        /// <summary>
        /// Uses `Count` rather than `VistaAnterior`, so checking leaves the stack unchanged.
        /// </summary>
        public bool HayVistasAnteriores
        {
            get
            {
                return PreviousView.Count > 0;
            }
        }

        #region MonoBehaviour

        /// <summary>
        /// Starts at 0, so the first `Update` with a nonzero height sees a different ratio and
        /// raises `OnScreenSizeChanged` once at startup.
        /// </summary>
        private float _aspectRatio;

        /// <summary>
        /// Cambio la resolución del app para que en las tablets se vea más bonito :s
        /// </summary>
        private void ChangeResolution ()
        {
            // Uses the monitor's current resolution, not the window size.
            Resolution res = Screen.currentResolution;
            float aspect = ( float )res.width / ( float )res.height;
            Debug.LogError(aspect);
            // The window is made 150 pixels shorter than the display, and its width is then
            // derived from the new height.
            res.height = res.height - 150;
            // A ratio between 1.77 and 1.78 keeps 16:9, and any other ratio gets 4:3. Example:
            // 1920x1080 has ratio 1.7778, so the height becomes 930 and the width
            // (int)(930*1.7777) = 1653. Example: 1280x1024 has ratio 1.25, so the height becomes
            // 874 and the width (int)(874*1.3333) = 1165.
            if ( aspect > 1.77f && aspect < 1.78f )
            {
                res.width = ( int )( res.height * 1.7777f );
            }
            else
            {
                res.width = ( int )( res.height * 1.3333f );
            }
            
            // The third argument, false, requests windowed mode.
            Screen.SetResolution ( res.width, res.height, false );
        }

        //! InitializeManager.
        private void Start ()
        {
            // Applies on every platform, before any platform-specific setup.
            Application.targetFrameRate = 30;
            // Only the Windows standalone player has its resolution changed.
            if ( Application.platform == RuntimePlatform.WindowsPlayer )
            {
                ChangeResolution ();
            }

            // Screen and view objects are activated here even if they start disabled in the scene.
            // The `_vistas` loop runs only when `_pantallas` is non-null.
            if ( _pantallas != null )
            {
                foreach ( PantallaController pc in _pantallas )
                {
                    if ( pc != null )
                    {
                        pc.gameObject.SetActive ( true );
                    }
                }

                foreach ( VistaController vc in _vistas )
                {
                    if ( vc != null )
                    {
                        vc.gameObject.SetActive ( true );
                    }
                }
            }

            // `None` always passes the `VistaActual` setter, so this runs the full view update and
            // pushes the field's default enum value onto the back stack. `Carga` always raises
            // `OnCambioPantalla`, so listeners are told the app starts in the loading screen.
            VistaActual = Vista.None;
            PantallaActual = Pantalla.Carga;

            if ( Application.platform == RuntimePlatform.Android )
            {
                Screen.fullScreen = true;
            }

            // Diagonal in pixels by Pythagoras, then inches = pixels / dpi. Example: 1920x1200
            // gives sqrt(5126400) ≈ 2264.2 pixels; at 320 dpi that is about 7.08 inches, which
            // counts as a tablet.
            float widthPixels = Screen.width * Screen.width;
            float heightPixels = Screen.height * Screen.height;
            float diagonalPixels = Mathf.Sqrt( widthPixels + heightPixels );
            float dpi = Screen.dpi;

            // Unity reports `Screen.dpi` as 0 when it is unknown. The float division then gives
            // infinity, so `_isTablet` becomes true.
            float diagonalInches = diagonalPixels / dpi;
            _isTablet = diagonalInches > 7.0f;
            Debug.Log ( "Diagonal Inches = " + diagonalInches + ", is Tablet = " + _isTablet );
        }

        public bool IsTablet
        {
            get
            {
                return true;
            }
        }

        //! UpdateManager.
        public void Update ()
        {
            // Runs every frame; the event fires only when `Mathf.Approximately` sees a real change
            // from the stored ratio.
            float newAspectRatio = 
				( float )Screen.width / ( float )Screen.height;
            if ( !Mathf.Approximately ( _aspectRatio, newAspectRatio ) )
            {
                _aspectRatio = newAspectRatio;
                if ( OnScreenSizeChanged != null )
                {
                    OnScreenSizeChanged ();
                }
            }
		    

            // `GetKeyUp` is true only on the frame the back key is released, so one press triggers
            // this once.
            if ( Application.platform == RuntimePlatform.Android &&
                 Input.GetKeyUp( KeyCode.Escape ) )
            {
                // Calls the Android activity's `moveTaskToBack(true)` through JNI. This puts the
                // app in the background instead of ending it, so the interface state survives.
                AndroidJavaClass unity = 
					new AndroidJavaClass ( "com.unity3d.player.UnityPlayer" );
                AndroidJavaObject activity = 
					unity.GetStatic<AndroidJavaObject> ( "currentActivity" );
                activity.Call<bool> ( "moveTaskToBack", true );
            }
        }

        #endregion


		/// <summary>
		/// Reloads each view controller, then sets the scan button for the logged-in user.
		/// `SesionManager.Instance._Usuario` must already be set.
		/// </summary>
		public void Refresh ()
		{
            foreach ( VistaController vc in _vistas )
            {
                if ( vc != null )
                {
                    vc.Recharge ();
                }
            }

			if ( SesionManager.Instance._Usuario._TipoUsuario == (int)Tipo_Usuario.Alumno ||
				 SesionManager.Instance._Usuario._TipoUsuario == (int)Tipo_Usuario.UsuarioSimple)
			{
				_botonEscaneado.SetActive (true);
			}
			else
			{
				_botonEscaneado.SetActive (false);
			}
		}

        /// <summary>
        /// The current view must have a controller in `_vistas`, or the returned null is
        /// dereferenced.
        /// </summary>
        public void RefrescarVista ()
        {
            GetVistaController( VistaActual ).RefrescarVista ();
        }

				 
		//! Cambio el estado del UI.
		public void Carga ()
		{
			// Inside the `Principal` screen, loading is shown as a view so the screen itself
			// stays; on any other screen the whole screen switches to `Carga`.
			if ( PantallaActual == Pantalla.Principal )
			{
				ShowVistaCarga ();
			}
			else
			{
				ShowPantallaCarga ();
            }
		}

        //! Cambio el estado del UI a carga.
		private void ShowPantallaCarga ()
		{
			Debug.Log ( "Cargando 1......................................." );
            PantallaActual = Pantalla.Carga;
		}

        //! Cambio el estado del UI a carga.
		private void ShowVistaCarga ()
		{
			Debug.Log ( "Cargando 2......................................." );
			// Setting `Carga` pushes the view being left, which lets loading return there. Pushing
			// `Carga` itself is blocked by the `VistaAnterior` setter.
			VistaActual = Vista.Carga;
		}

		//! //! Muestra el mensaje de error de conexión.
		public void ShowErrorConexion ()
		{
			_errorConexion.SetActive ( true );
		}

		//! Esconde el mensaje de error de conexión.
		public void HideErrorConexion ()
		{
			_errorConexion.SetActive ( false );
        }

        //! Muestra el mensaje de error de conexión.
		public void ShowErrorGenerico ( string title, string text )
		{
			Debug.Log ( "ERROR GENÉRICO... " + title + " / " + text );
			ErrorGenerico ge = _errorGenerico.GetComponent< ErrorGenerico > ();
			// Default texts apply only when both title and text are null or empty. If just the
			// title is empty, it stays empty.
			if ( title == null || title.Length == 0 )
			{
				if ( text == null || text.Length == 0 )
				{
					title = "Error de conexión";
					text = "No se pudo contactar con el servidor. Revisa tu conexión a Internet.";
					
				}
			}
			ge.Title = title;
			ge.Text = text;
			_errorGenerico.SetActive ( true );
		}

		//! Esconde el mensaje de error de conexión.
		public void HideErrorGenerico ()
		{
			_errorGenerico.SetActive ( false );
		}

		/// <summary>
		/// The picker keeps the label so it can write the chosen time back. The label text must
		/// contain a ':' (for example "09:30" gives "09" and "30"); otherwise `parts[1]` throws.
		/// </summary>
		public void ShowTimePicker ( UILabel hora )
		{
			_timePicker.SetActive ( true );
			TimePicker pt = _timePicker.GetComponent< TimePicker > ();
			pt._HoraTarea = hora;

			string[] parts = hora.text.Split ( ':' );
			pt._Hora.text = parts[ 0 ];
			pt._Minutos.text = parts[ 1 ];
		}

		/// <summary>
		/// Only stores the target label; the picker's visibility is not changed.
		/// </summary>
		public void SetTimePickerEndTime ( UILabel hora )
		{
			TimePicker pt = _timePicker.GetComponent< TimePicker > ();
			pt._LabelHoraFinTarea = hora;
		}

		public void SetTimePickerStartTime ( UILabel hora )
		{
			TimePicker pt = _timePicker.GetComponent< TimePicker > ();
			pt._LabelHoraInicioTarea = hora;
		}

		public void HideTimePicker ()
		{
			_timePicker.SetActive ( false );
		}

		//! Cambio el estado del UI a la vista Anterior.
		public void Back ()
		{
			// Pops the target. Setting `VistaActual` then pushes the view being left, and the read
			// of `VistaAnterior` in the second log pops it again. Example: stack [Hoy], current
			// Perfil: after `Back` the current view is Hoy and the stack is empty. When the stack
			// is already empty nothing changes.
			Vista vistaAnterior = VistaAnterior;
			Debug.Log ( "------------------------------------------------------------------------------------------------  Volviendo a " + vistaAnterior + "..." );
			if ( vistaAnterior != Vista.Empty )
			{
				VistaActual = vistaAnterior;
			}
			Debug.Log ( "------------------------------------------------------------------------------------------------  Desde " + VistaAnterior + "..." );
		}
	
		//! Pregunta por descartar cambios.
		public void Volver ()
		{
			// With unsaved changes the confirmation popup is flagged as coming from Back and
			// opened, and navigation waits for `VolverConfirm`.
			if ( GetVistaController ( VistaActual ).DataChanged == true )
			{
				Debug.Log ( "------------------------------------------------------------------------------------------------  Volver!!!!!!" );
				_backMessage.GetComponent< DescartarCambios > ()._fromBack = true;
                _backMessage.SetActive ( true );
                return;
             }

            // The view's own `Volver` runs before the stack is popped. The rest follows `Back`,
            // including the log read at the end that removes the view just left.
            GetVistaController ( VistaActual ).Volver ();
    
            Vista vistaAnterior = VistaAnterior;
            Debug.Log ( "------------------------------------------------------------------------------------------------  Volviendo a " + vistaAnterior + "..." );
            if ( vistaAnterior != Vista.Empty )
            {
                VistaActual = vistaAnterior;
            }
            Debug.Log ( "------------------------------------------------------------------------------------------------  Desde " + VistaAnterior + "..." );
		}

		//! Descartar cambio.
		public void VolverConfirm ()
		{
			// Here the target is popped before the view's `Volver` runs, the reverse of the order
			// in `Volver`. The closing log read again removes the view being left.
			Vista vistaAnterior = VistaAnterior;
			Debug.Log ( "------------------------------------------------------------------------------------------------  Volviendo a " + vistaAnterior + "..." );

			GetVistaController ( VistaActual ).Volver ();

			if ( vistaAnterior != Vista.Empty )
			{
				VistaActual = vistaAnterior;
			}
			Debug.Log ( "------------------------------------------------------------------------------------------------  Desde a " + VistaAnterior + "..." );

			HideBack ();
		}

		//! Descartar cambio.
		public void HideBack ()
		{
			_backMessage.SetActive ( false );
		}

		//! Cambio a una página que esta en la barra de menu lateral.
		public void ShowLateral ( MenuElement menuElement )
		{
			// The menu element is stored on the popup so `LateralConfirm` can perform that
			// navigation later, so `ShowLateral` must come first.
			_lateralMessage.SetActive ( true );
			_lateralMessage.GetComponent< DescartarCambios > ()._MenuElement = menuElement;
		}

		//! Descartar cambio.
		public void LateralConfirm ()
		{
			// Pending edits of the current view are discarded before the stored menu element
			// changes the view.
			GetVistaController ( VistaActual ).Cancel ();
			_lateralMessage.GetComponent< DescartarCambios > ()._MenuElement.CambioVista ();
			HideLateral ();
		}

		//! Descartar cambio.
		public void HideLateral ()
		{
			_lateralMessage.SetActive ( false );
		}
		
        //! Logout.
        public void Logout ()
        {
            // Limpiamos la ruta
            PreviousView.Clear ();
            // Runs after the back stack is cleared, so no history from the previous session
            // survives logout.
            _botonEscaneado.SetActive ( false );
            foreach ( VistaController vc in _vistas )
			{
				if ( vc != null )
				{
					vc.Reset ();
                    // The `Hoy` view also gets `RemoveTareas`, on top of the `Reset` every
                    // non-null view receives.
                    if ( vc._Vista == Vista.Hoy )
                    {
                        ( GetVistaController ( Vista.Hoy ) as VistaHoy
                            ).RemoveTareas ();
                    }
				}
			}     
        }

		public void ClearVistaAnterior ()
        {
            Manager< GUIManager >.Log ( "Me reclaman 22222!!!" );
            PreviousView.Clear ();

        }

		//! Cambio el estado del UI a la vista Anterior.
		public void Cancel ()
		{
			// Pops the target first and then cancels the current view. Unlike `Back`, the state is
			// not read again afterwards, so the view being left stays pushed. Example: stack
			// [Hoy], current Edicion: afterwards the current view is Hoy and the stack holds
			// Edicion.
			Vista vistaAnterior = VistaAnterior;
			Debug.Log ( "AAAAA " + vistaAnterior );
			GetVistaController ( VistaActual ).Cancel ();
			if ( vistaAnterior != Vista.Empty )
			{
				VistaActual = vistaAnterior;
			}
			HideCancel ();
		}

		//! Cambio el estado del UI a la vista Anterior.
		public void CancelNoBack ()
		{
			// Discards changes but leaves the current view and the back stack as they are.
			GetVistaController ( VistaActual ).Cancel ();
			HideCancel ();
		}

        public void ShowCerrarSesion ()
        {
            _cerrarSesion.SetActive ( true );
        }

		public void HideCerrarSesion ()
		{
			_cerrarSesion.SetActive ( false );
		}

		public void ShowCancel ()
		{
			// Without unsaved changes in the current view this does nothing.
			if ( GetVistaController ( VistaActual ).DataChanged == true )
			{
				_cancelMessage.SetActive ( true );
			}
		}

		/// <summary>
		/// Delegates to the `PRINCIPAL` screen, which must be a `PrincipalController`.
		/// </summary>
		public void Confirm ()
		{
			( GetPantallaController ( PANTALLAS.PRINCIPAL ) as 
				PrincipalController ).Confirm ();
		}

		public void HideCancel ()
		{
			_cancelMessage.SetActive ( false );
		}

		public void ShowCreateGroup ()
		{
			_createGroup.SetActive ( true );
		}

		public void HideCreateGroup ()
		{
			_createGroup.SetActive ( false );
		}

		/// <summary>
		/// The popup is activated before the day is assigned to its `SelectAgenda` component.
		/// </summary>
		public void ShowSelectAgenda ( GameObject dia )
		{
			_selectAgenda.SetActive ( true );
			_selectAgenda.GetComponent< SelectAgenda > ().Dia = dia;
		}

		public void HideSelectAgenda ()
		{
			_selectAgenda.SetActive ( false );
		}

		public void ShowAsignarCalendario ()
		{
			_asignarCalendario.SetActive ( true );
		}

		public void HideAsignarCalendario ()
		{
			_asignarCalendario.SetActive ( false );
		}

		public void ShowSelectRecompensa ( GameObject tarea )
		{
			_selectRecompensa.SetActive ( true );
			_selectRecompensa.GetComponent< SelectRecompensa > ().Tarea = tarea;
		}

		public void ShowEditRecompensa ( GameObject tarea )
		{
			_editRecompensa.SetActive ( true );
			_editRecompensa.GetComponent<EditRecompensa>().Tarea = tarea;
		}

		public void HideSelectRecompensa ()
		{
			_selectRecompensa.SetActive ( false );
		}

		public void HideEditRecompensa ()
		{
			_editRecompensa.SetActive ( false );
		}

		/// <summary>
		/// All four values are written before activation, so the component holds them when it
		/// becomes active.
		/// </summary>
		public void ShowConcederRecompensa ( string usuario, string fecha, int idRecompensa, int ordenRecompensa )
		{
			_concederRecompensa.GetComponent< ConcederRecompensa > ().Usuario = usuario;
			_concederRecompensa.GetComponent< ConcederRecompensa > ().Fecha = fecha;
			_concederRecompensa.GetComponent< ConcederRecompensa > ().IdRecompensa = idRecompensa;
            _concederRecompensa.GetComponent< ConcederRecompensa > ().Orden = ordenRecompensa;
            _concederRecompensa.SetActive ( true );
		}

		public void ShowRecompensasDisponibles ( string usuario )
		{
			_recompensasDisponibles.GetComponent<RecompensasDisponibles>().Email = usuario;
			_recompensasDisponibles.SetActive ( true );    
        }

        public void UpdateRecompensasDisponibles ()
        {
            _recompensasDisponibles.GetComponent< RecompensasDisponibles > ().UpdateRecompensasDisponibles ();
        }

		public void ShowAgendasToAdd ( List< GameObject > agendas )
		{
			_agendaToTutorial.SetActive ( true );
			_agendaToTutorial.GetComponent< AddAgendaTutorial > ().ListaAgendasYaTutorial = agendas;
		}

		public void ShowAceptarAgendaTutorial(string id_agenda)
		{
			_aceptarAgendaTutorial.SetActive (true);
			_aceptarAgendaTutorial.GetComponent<AceptarAgendaTutorial> ().IdAgenda = id_agenda;
		}

		public void HideAceptarAgendaTutorial ()
		{
			_aceptarAgendaTutorial.SetActive (false);
		}


		public void ShowDeleteAgendaTutorial(string id_agenda)
		{
			_deleteAgendaTutorial.SetActive (true);
			_deleteAgendaTutorial.GetComponent<EliminarAgendaTutorial> ().IdAgenda = id_agenda;
		}

		public void HideDeleteAgendaTutorial ()
		{
			_deleteAgendaTutorial.SetActive (false);
		}

		public void HideAgendasToAdd ()
		{
			_agendaToTutorial.SetActive ( false );
		}

		public void HideRecompensasDisponibles ()
		{
			_recompensasDisponibles.SetActive ( false );
        }

        public void HideConcederRecompensa ()
        {
            _concederRecompensa.SetActive ( false );
        }

        public void ShowRecompensaConcedida ( RecompensaUsuario recompensa )
        {
            _recompensaConcedida.SetActive ( true );
            _recompensaConcedida.GetComponent< RecompensaConseguida > ().Init ( recompensa);
        }


        public void HideRecompensaConcedida ()
        {
            _recompensaConcedida.SetActive ( false );
        }

        public void ShowUserAsignado ( int nUsuarios )
        {
            // The count is formatted into the message before the popup is shown.
            _userAsignado.GetComponent< UserAsignado > ().Text = string.Format( "Se han asignado {0} usuarios\n al calendario", nUsuarios );
			_userAsignado.SetActive ( true );
		}

		public void HideUserAsignado ()
		{
			_userAsignado.SetActive ( false );
        }

        public void ShowAddFamiliar ()
        {
            _addFamiliar.SetActive ( true );
        }

        public void HideAddFamiliar ()
        {
            _addFamiliar.SetActive ( false );
        }

        public void ShowAddAlumno ()
        {
            _addAlumno.SetActive ( true );
        }

        public void HideAddAlumno ()
        {
            _addAlumno.SetActive ( false );
        }

        public void ShowAddParentesco ( string familiar )
        {
            _addParentesco.SetActive ( true );
            _addParentesco.GetComponent< AddParentesco > ().Email = familiar;
        }

        public void HideAddParentesco ()
        {
            _addParentesco.SetActive ( false );
        }

        public void ShowFamiliarAsignado ()
        {
            _familiarAsignado.SetActive ( true );
        }

        public void HideFamiliarAsignado ()
        {
            _familiarAsignado.SetActive ( false );
        }


        public void ShowRecuperarPass ()
        {
            _recuperarPass.SetActive ( true );
        }
        
        public void HideRecuperarPass ()
        {
            _recuperarPass.SetActive ( false );
        }

        public void ShowSolicitudPass ()
        {
            _solicitudPass.SetActive ( true );
        }
        
        public void HideSolicitudPass ()
        {
            _solicitudPass.SetActive ( false );
        }

        public void ShowConfirmarAgenda ()
        {
            _confirmarAgenda.SetActive ( true );
        }

        public void HideConfirmarAgenda ()
        {
            _confirmarAgenda.SetActive ( false );
        }

        public void ShowConfirmarCalendarioSinUsuario ()
        {
            _confirmarCalendarioSinUsuario.SetActive ( true );
        }

        public void HideConfirmarCalendarioSinUsuario ()
        {
            _confirmarCalendarioSinUsuario.SetActive ( false );
        }

        public void ShowSelectTarea()
        {
            _selectTarea.SetActive(true);
        }

		public void HideSelectTarea()
		{
			_selectTarea.SetActive(false);
		}


		public void ShowSelectCreacion()
		{
			_selectCreacion.SetActive(true);
		}

		public void HideSelectCreation()
		{
			_selectCreacion.SetActive(false);
		}

        public void ShowMensajeConfirmacion ( String title, String text )
        {
            _mensajeConfirmacion.GetComponent< MensajeConfirmacion > ().Title = title;
            _mensajeConfirmacion.GetComponent< MensajeConfirmacion > ().Text = text;
            _mensajeConfirmacion.SetActive ( true );
        }

        public void ShowMensajeNoResultPictograma ()
        {
           _mensajeNoResultPictograma.SetActive(true);
        }

        public void HideMensajeNoResultPictograma ()
        {
            _mensajeNoResultPictograma.SetActive(false);
        }

        public void HideMensajeConfirmacion ()
        {
            _mensajeConfirmacion.SetActive ( false );
        }

        public void ShowEditTarea()
        {
            _editTarea.SetActive(true);
        }



        public void ShowEditTarea ( IPictogramaSelector tarea )
		{
			_editTarea.SetActive ( true );
			_editTarea.GetComponent< EditarTarea > ().Show ( tarea );
        }

        public void MostrarTutorial ( string id_agenda )
        {
            // Por ahora está anulado
        }

        /// <summary>
        /// Marks the current view as changed, so a later `Volver` or `ShowCancel` asks before
        /// discarding the edit.
        /// </summary>
        public void ConfirmEditTarea ()
        {
            GetVistaController ( VistaActual ).DataChanged = true;
            HideEditTarea();
        }

        public void HideEditTarea ()
        {
            _editTarea.SetActive ( false );
        }

        public void ShowEditSubtarea ()
        {
            _editSubtarea.SetActive ( true );
        }

		/// <summary>
		/// Uses the same `EditarTarea` component type as the task editor, on the subtask popup
		/// object.
		/// </summary>
		public void ShowEditSubtarea ( GUISubtarea tarea )
		{
			_editSubtarea.SetActive ( true );
			_editSubtarea.GetComponent< EditarTarea > ().Show ( tarea );
		}

        public void ConfirmEditSubtarea()
        {
            GetVistaController ( VistaActual ).DataChanged = true;
            HideEditSubtarea();
        }

        public void HideEditSubtarea ()
        {
            _editSubtarea.SetActive ( false );
        }

        public void HideCompartir()
        {
			_ventanaCompartirAgenda.gameObject.SetActive ( false );
		}

		public void ShowCompartir()
		{
			_ventanaCompartirAgenda.gameObject.SetActive ( true );
		}

        /// <summary>
        /// The landscape or portrait window is chosen at the moment of each call. If the device
        /// rotates between calls, `ShowEntidades`, `SelectEntidad` and `SelectComunidad` may act on
        /// the other window.
        /// </summary>
        public void ShowVentanaComunidades ( bool show, 
			PantallaRegistro registro )
        {
            SelectComunity ventanaComunidades = UnityEngine.Screen.width
                > UnityEngine.Screen.height ? _ventanaComunidades :
                _ventanaComunidadesPortrait;

            ventanaComunidades.gameObject.SetActive ( show );
            ventanaComunidades._PantallaRegistro = registro;
        }

		public void ShowEntidades ( UIPanel panel, string comunidad )
		{
			SelectComunity ventanaComunidades = UnityEngine.Screen.width
                > UnityEngine.Screen.height ? _ventanaComunidades :
                _ventanaComunidadesPortrait;

			// All panels are hidden before the entities of the chosen community are shown.
			ventanaComunidades.HidePanels ();
			ventanaComunidades.ShowEntidades ( panel, comunidad );
		}

		public void SelectEntidad ( string entidadName, ButtonEntidades entidad )
		{
			SelectComunity ventanaComunidades = UnityEngine.Screen.width
                > UnityEngine.Screen.height ? _ventanaComunidades :
                _ventanaComunidadesPortrait;

			ventanaComunidades.Entidad = entidadName;
			ventanaComunidades.UnSelectEntidades ( entidad );
		}

		public void SelectComunidad ( string comunidadName )
		{
			SelectComunity ventanaComunidades = UnityEngine.Screen.width
                > UnityEngine.Screen.height ? _ventanaComunidades :
                _ventanaComunidadesPortrait;

			ventanaComunidades.Comunidad = comunidadName;
		}

		public void ShowPerfilFamiliar ( Usuario familiar )
		{
			// A null user is ignored, and the window is left as it was.
			if ( familiar != null )
			{
				_ventanaShowFamiliar.Show ( familiar );
			}
		}

		public void ShowSelectEdicion ( GUITarea tarea )
        {
			_ventanaSelectEdicion.Show ( tarea );
		}

		public void ShowSelectImagen ( IPictogramaSelector tarea )
        {
			_ventanaSelectImagen.Show ( tarea );

		}

		public void ShowSelectImagenSubtarea ( GUISubtarea subtarea )
        {
			_ventanaSelectImagen.Show ( subtarea );
		}

		public void ShowSelectImagenBarra ( BarraInferior barra )
        {
			_ventanaSelectImagen.Show ( barra );
		}

		public void ShowPreferencias ( Usuario user )
		{
			_ventanaPreferencias.Show ( user );
		}

		public UISprite LeftLandPivot
		{
			get
			{
				// Assumes `_vistas` has at least two entries and reads the controller at index 1.
				return _vistas[ 1 ].LeftLandPivot;
			}
		}

		public UISprite LeftPortPivot
		{
			get
			{
				return _vistas[ 1 ].LeftPortPivot;
			}
		}

		public UISprite RightPivot
		{
			get
			{
				return _vistas[ 1 ].RightPivot;
			}
		}

		public void ShowInformacion ()
        {
        }

        #region Ventanas Compartidas (Agendas y Elementos)


        /// <summary>
        /// After the accept window closes, a non-empty list refreshes the shared-agenda list, and a
        /// null or empty list hides it. The list window is not activated here, only refreshed.
        /// </summary>
        public void HideAceptarAgendaCompartida ( List< AgendaCompartida > agendas = null )
		{
			_aceptarAgenda.gameObject.SetActive ( false );
            Debug.Log(agendas != null ? agendas.Count : 0);
			if ( agendas != null && agendas.Count > 0  )
			{
				_ventanaAgendasCompartidas.ShowAgendasCompartidas ( agendas );
			}
			else
			{
				HideAgendasCompartidasDisponibles ();
			}

		}

        /// <summary>
        /// The agenda id is handed over before the window is activated.
        /// </summary>
        public void ShowAceptarAgendaCompartida( int idAgenda )
        {
			_aceptarAgenda.ShowWithAgendas( idAgenda );
			_aceptarAgenda.gameObject.SetActive ( true );
		}


		public void HideAgendasCompartidasDisponibles ()
		{
			_ventanaAgendasCompartidas.gameObject.SetActive ( false );
		}

		public void HideAgendasHoy ()
		{
			_ventanaAgendasHoy.gameObject.SetActive ( false );
		}

		public void ShowAgendasCompartidasDisponibles ( List< AgendaCompartida > agendas )
		{
			// The window is activated before it is filled with the list.
			_ventanaAgendasCompartidas.gameObject.SetActive ( true );
			_ventanaAgendasCompartidas.ShowAgendasCompartidas ( agendas );
		}

        public void ShowAgendasHoy ( List< Agenda > agendas )
        {
			_ventanaAgendasHoy.gameObject.SetActive ( true );
            _ventanaAgendasHoy.ShowAgendasHoy(agendas);
        }

        #endregion

        public void ShowBadVersion()
        {
			_ventanaBadVersion.SetActive(true);
        }
	}
}
