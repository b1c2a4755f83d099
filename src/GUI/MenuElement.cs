using UnityEngine;

namespace TallaRen.GUI
{
  /// <summary>
  /// Menu button that switches the current screen or view to the configured destination.
  /// </summary>
  public class MenuElement : MonoBehaviour
  {
    #region Variables
    private PantallaController _pantallaController;

    private VistaController _vistaController;

    private GUIManager _guiManager;

    /// <summary>
    /// Pantalla a la que hay que pasar.
    /// </summary>
    [SerializeField]
    protected Pantalla _pantallaDestino;

    /// <summary>
    /// Vista a la que hay que pasar.
    /// </summary>
    [SerializeField]
    protected Vista _vistaDestino;
    #endregion

    #region Propiedades
    public PantallaController _PantallaController
    {
      get
      {
        return _pantallaController;
      }

      set
      {
        _pantallaController = value;
      }
    }

    public VistaController _VistaController
    {
      get
      {
        return _vistaController;
      }

      set
      {
        _vistaController = value;
      }
    }
    #endregion

    #region Eventos
    /// <summary>
    /// Evento que se lanza al cambiar de pantalla.
    /// </summary>
    public void CambioPantalla()
    {
      // The current screen is saved first so it can be returned to.
      _guiManager.PantallaAnterior = _guiManager.PantallaActual;
      _guiManager.PantallaActual = _pantallaDestino;
    }

    /// <summary>
    /// Evento que se lanza al cambiar de vista.
    /// </summary>
    public virtual void CambioVista()
    {
      // The scan camera is stopped before the view is left.
      if (_guiManager.VistaActual == Vista.VistaEscanear)
      {
        (_guiManager.GetVistaController(Vista.VistaEscanear) as VistaEscanear).StopCamera();
      }

      // The menu's profile entry opens one's own profile (a user row opens others' itself).
      if (_vistaDestino == Vista.Usuario)
        (_guiManager.GetVistaController(Vista.Usuario) as VistaUsuario).MostrarUsuarioLogin();

      if (_vistaDestino == Vista.CrearAgenda)
      {
        // Coming from the task list keeps the agenda being edited; any other origin starts a new,
        // empty one.
        if (!(_guiManager.GetVistaController(_guiManager.VistaActual) is VistaListaTarea))
        {
          VistaAgenda vistaAgenda = (_guiManager.GetVistaController(Vista.CrearAgenda) as VistaAgenda);
          vistaAgenda._Agenda = null;
          vistaAgenda.Iniciado = false;
          // An open editor is left through Carga, so that it is entered again and starts empty.
          if (_guiManager.VistaActual == Vista.CrearAgenda)
            _guiManager.VistaActual = Vista.Carga;
        }
      }
      else if (_guiManager.VistaActual == Vista.CrearAgenda)
      {
        // When leaving the agenda editor, the bottom bar values are copied into the agenda, which
        // is created if needed, so edits are not lost.
        VistaAgenda agenda = (_guiManager.GetVistaController(Vista.CrearAgenda) as VistaAgenda);

        if (agenda._Agenda == null)
        {
          agenda._Agenda = new Agenda();
        }

        agenda._Agenda._Nombre = agenda.BarraInferior.GetComponent<BarraInferior>().Nombre;
        agenda._Agenda._Imagen = agenda.BarraInferior.GetComponent<BarraInferior>()._UrlPictograma;
        agenda._Agenda._Favorito = agenda.BarraInferior.GetComponent<BarraInferior>().IsFavorito;
        agenda._Agenda._Compartido = agenda.BarraInferior.GetComponent<BarraInferior>().IsCompartido;
      }

      // Entering the calendar editor sets its edit mode up, whatever view is left.
      if (_vistaDestino == Vista.CrearCalendario)
      {
        VistaController vista = _guiManager.GetVistaController(_guiManager.VistaActual);
        VistaCalendario vistaCalendario = (_guiManager.GetVistaController(Vista.CrearCalendario) as VistaCalendario);
        bool modoEditControl = vista is VistaListaAgenda;
        vistaCalendario.Editar(modoEditControl);
        vistaCalendario._editar.SetActive(vistaCalendario.ShowCalendar);
      }
      else if (_guiManager.VistaActual == Vista.CrearCalendario)
      {
        VistaCalendario vista = (_guiManager.GetVistaController(Vista.CrearCalendario) as VistaCalendario);
        vista._editar.SetActive(false);
      }

      // Hoy is entered again even when it is already current if the user is IsTEAAF, so the
      // simulation can restart.
      if (_guiManager.VistaActual != _vistaDestino || (_vistaDestino == Vista.Hoy && Manager<SesionManager>.Instance._Usuario.IsTEAAF))
      {
        if (_vistaDestino == Vista.Hoy && !Manager<SesionManager>.Instance._Usuario.IsTutor)
        {
          VistaHoy vista = (_guiManager.GetVistaController(Vista.Hoy) as VistaHoy);
          PrincipalController pc = Manager<GUIManager>.Instance.GetPantallaController(PantallaID.Principal) as PrincipalController;

          if (vista.Iniciado)
          {
            // Simulation is forced when it is disallowed or when this object's name contains
            // "222".
            if (!pc.AllowSimulation || name.Contains("222"))
            {
              Manager<GUIManager>.Log("Doble Simulación... " + pc.AllowSimulation.ToString());
              vista.ShowAgenda = false;
              vista.RefrescarVista();
              vista.Simular(true);
            }
          }
        }

        _guiManager.VistaActual = _vistaDestino;
      }
    }

    /// <summary>
    /// Evento que se lanza al cambiar de vista.
    /// </summary>
    public void CambioVistaMenuLateral()
    {
      PrincipalController pc = Manager<GUIManager>.Instance.GetPantallaController(PantallaID.Principal) as PrincipalController;
      // Simulation is disallowed only when going to Hoy as an IsTEAAF user; CambioVista reads this
      // flag.
      pc.AllowSimulation = (!(_vistaDestino == Vista.Hoy && Manager<SesionManager>.Instance._Usuario.IsTEAAF));

      if(_guiManager.VistaActual != Vista.None && _guiManager.VistaActual != Vista.Empty)
      {
        // Unsaved changes in the current view show the lateral prompt instead of switching.
        if (_guiManager.GetVistaController(_guiManager.VistaActual).DataChanged)
        {
          _guiManager.ShowLateral(this);
          return;
        }
      }
      
      CambioVista();
    }
    #endregion

    #region Métodos
    /// <summary>
    /// Start is called before the first frame update.
    /// </summary>
    void Start()
    {
      #region GetComponents
      _guiManager = Manager<GUIManager>.Instance;
      #endregion
    }
    #endregion
  }
}
