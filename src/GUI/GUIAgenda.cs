/*
 * Drives one agenda entry in the agenda lists. It holds the entry's widgets and its Agenda, and
 * passes favourite, share and archive taps to the VistaListaAgenda controller that owns the list.
 * Choosing an entry does one of two things. It can give the agenda to the calendar day that is
 * waiting for one. From Historias, it instead fetches the agenda's tasks from the server and opens
 * the agenda editor with copies of them. Several actions read the current view from the GUIManager
 * singleton, so the same entry behaves differently depending on which list is shown.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TallaRen.GUI
{
	public class GUIAgenda : MonoBehaviour
	{
    #region Variables
    [SerializeField]
    private UITexture _imagen;

    [SerializeField]
    private UILabel _nombre;

    [SerializeField]
    private UILabel _fecha;

    [SerializeField]
    private GameObject _fav;

    [SerializeField]
    private UISprite _favorito;

    [SerializeField]
    private GameObject _compartir;

    [SerializeField]
    private UISprite _compartido;

    [SerializeField]
    private UISprite _ojo;
    
    [SerializeField]
    private UISprite _archivarIcon;

    [SerializeField]
    private UISprite _linea;

    /// <summary>
    /// Formulario de envío para saber las tareas de una agenda.
    /// </summary>
    [SerializeField]
    private NGUIForm _getTareasForm;

    /// <summary>
    /// Bool para saber si este objeto lo ha creado los históricos.
    /// </summary>
    private bool _historial = true;

    /// <summary>
    /// Agenda de este pictograma de agenda.
    /// </summary>
    private Agenda _agenda;
    #endregion

    #region Propiedades
    /// <summary>
    /// Get imagen.
    /// </summary>
    public UITexture Imagen
    {
      get
      {
        return _imagen;
      }
    }

    /// <summary>
    /// Get Nombre.
    /// </summary>
    public UILabel _Nombre
    {
      get
      {
        return _nombre;
      }
    }

    /// <summary>
    /// Get fecha.
    /// </summary>
    public UILabel _Fecha
    {
      get
      {
        return _fecha;
      }
    }

    /// <summary>
    /// Definir favorito.
    /// </summary>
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

    /// <summary>
    /// Definir compartido.
    /// </summary>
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
      // Decides which list Share reports to. It starts true, so entries go to the history list
      // unless this is cleared.
      get
      {
        return _historial;
      }
      set
      {
        _historial = value;
      }
    }
    #endregion

    #region Eventos
    public void Favorite()
    {
      // Favourites go to whichever list is current. Share instead picks its list by IsHistorial.
      IsFavorito = !IsFavorito;
      (Manager<GUIManager>.Instance.GetVistaController(Manager<GUIManager>.Instance.VistaActual) as VistaListaAgenda).Favorite(gameObject);
    }

    public void Share()
    {
      IsCompartido = !IsCompartido;

      // IsHistorial sends shares to HistorialAgenda. When it is false, they go to FavoritosAgenda.
      if (IsHistorial)
      {
        (Manager<GUIManager>.Instance.GetVistaController(Vista.HistorialAgenda) as VistaListaAgenda).Shared(gameObject);
      }
      else
      {
        (Manager<GUIManager>.Instance.GetVistaController(Vista.FavoritosAgenda) as VistaListaAgenda).Shared(gameObject);
      }
    }
    #endregion

    #region Propiedades
    /// <summary>
    /// Getter Línea
    /// </summary>
    public UISprite Linea
    {
      get
      {
        return _linea;
      }
    }

    /// <summary>
    /// Get Ojo
    /// </summary>
    public UISprite Ojo
    {
      get
      {
        return _ojo;
      }
    }

    /// <summary>
    /// Get Archivar icon
    /// </summary>
    public UISprite ArchivarIcon
    {
      get
      {
        return _archivarIcon;
      }
    }

    /// <summary>
    /// Favorito.
    /// </summary>
    public GameObject Fav
    {
      get
      {
        return _fav;
      }
    }

    /// <summary>
    /// Compartir.
    /// </summary>
    public GameObject Compartir
    {
      get
      {
        return _compartir;
      }
    }

    /// <summary>
    /// Agenda.
    /// </summary>
    public Agenda _Agenda
    {
      get
      {
        return _agenda;
      }

      set
      {
        _agenda = value;
      }
    }
    #endregion

    #region Eventos
    /// <summary>
    /// Evento del botón Archivar de una Agenda.
    /// </summary>
    public void Archivar()
    {
      Vista vista = Manager<GUIManager>.Instance.VistaActual;

      // When the history or favourites list was opened to fill a calendar day (DiaAsignar is set),
      // the archive button acts as a select button. The agenda is given to that day and nothing is
      // archived.
      if (vista == Vista.HistorialAgenda || vista == Vista.FavoritosAgenda)
      {
        if ((Manager<GUIManager>.Instance.GetVistaController(vista) as VistaListaAgenda).DiaAsignar != null)
        {
          SelectAgendaHistorial();
          return;
        }        
      }

      Manager<GUIManager>.Log("Archivar");

      (Manager<GUIManager>.Instance.GetVistaController(Manager<GUIManager>.Instance.VistaActual) as VistaListaAgenda).Archivar(this);
    }

    /// <summary>
    /// Evento para añadir una agenda al día seleccionado.
    /// </summary>
    public void SelectAgendaHistorial()
    {
      Manager<GUIManager>.Log("SelectAgendaHistorial");
      Vista vista = Manager<GUIManager>.Instance.VistaActual;
      
      // Views other than these three cases do nothing here.
      switch (vista)
      {
        case Vista.HistorialAgenda:
        case Vista.FavoritosAgenda:
          {
            // The day is registered with the calendar editor, given this agenda's id and picture,
            // and then sent back with Volver. Archivar only calls in here when DiaAsignar is set
            // for the current list.
            GUIDiaCalendar guiDiaCalendar = (Manager<GUIManager>.Instance.GetVistaController(vista) as VistaListaAgenda).DiaAsignar.GetComponent<GUIDiaCalendar>();
            (Manager<GUIManager>.Instance.GetVistaController(Vista.CrearCalendario) as VistaCalendario).AddDia(guiDiaCalendar);
            guiDiaCalendar.IDAgenda = _agenda._Id;
            guiDiaCalendar.Pictograma = _imagen.mainTexture;
            guiDiaCalendar.Volver();
          }
          break;

        case Vista.Historias:
          {
            // The editor is made current and then replaced by the loading view. The loading view
            // stays until TareasLoadedCallback sets CrearAgenda again.
            Manager<GUIManager>.Instance.VistaActual = Vista.CrearAgenda;
            Manager<GUIManager>.Instance.VistaActual = Vista.Carga;
            // The values go in the order email, session, agenda id, and must match the form's
            // names one to one. SubmitN with n = 1 and unico = true sends the names unchanged and
            // adds no "total" field. The false cambiarVista leaves the view switch to the
            // callback.
            _getTareasForm.AddField(Manager<SesionManager>.Instance._Usuario._Email);
            _getTareasForm.AddField(Manager<SesionManager>.Instance._Sesion);
            _getTareasForm.AddField(_agenda._Id.ToString());
            _getTareasForm.SubmitN(1, true, false, false, false, null, new ResponseHandler(TareasLoadedCallback));
            // Emptied so the next use of this form starts with no values.
            _getTareasForm.ClearFields();
          }
          break;
      }
    }

    private void TareasLoadedCallback(Response response, object obj = null)
    {
      VistaAgenda vistaAgenda = Manager<GUIManager>.Instance.GetVistaController(Vista.CrearAgenda) as VistaAgenda;
      // Tasks already in the editor are removed before the fetched ones are added.
      vistaAgenda.RemoveTareas();
      Agenda agenda = new Agenda(_agenda);
      agenda._Creador = Manager<SesionManager>.Instance._Usuario._Email;
      agenda._Id = 0;
      agenda._FechaCreacion = System.DateTime.Now;
      // The parsed objects are cast with Enumerable.Cast, so an element that is not a Tarea throws
      // InvalidCastException while the list is built.
      List<Tarea> tareas = new List<Tarea>(System.Linq.Enumerable.Cast<Tarea>(Manager<ParserManager>.Instance.Parse(response.Text, false)));

      foreach (Tarea tarea in tareas)
      {
        // Each task's id is reset to 0 before it is added, so no task in the editor keeps the id
        // of a task in the source agenda.
        tarea._Id = 0;
        vistaAgenda.NuevaTareaHistorial(tarea, true);
      }

      // The editor is left with no current agenda. The source agenda's name and picture url are
      // written to the bottom bar, and the url is set before LoadPictograma is called.
      vistaAgenda._Agenda = null;
      Manager<GUIManager>.Instance.VistaActual = Vista.CrearAgenda;
      vistaAgenda.BarraInferior.GetComponent<BarraInferior>().Nombre = _agenda._Nombre;
      vistaAgenda.BarraInferior.GetComponent<BarraInferior>()._UrlPictograma = _agenda._Imagen;
      vistaAgenda.BarraInferior.GetComponent<BarraInferior>().LoadPictograma();
    }

    /// <summary>
    /// Evento para añadir una agenda al día seleccionado.
    /// </summary>
    public void SelectAgendaFavoritos()
    {
      // Same day assignment as the Historial case. It always reads DiaAsignar from the favourites
      // list, whatever view is current.
      GUIDiaCalendar guiDiaCalendar = (Manager<GUIManager>.Instance.GetVistaController(Vista.FavoritosAgenda) as VistaListaAgenda).DiaAsignar.GetComponent<GUIDiaCalendar>();
      (Manager<GUIManager>.Instance.GetVistaController(Vista.CrearCalendario) as VistaCalendario).AddDia(guiDiaCalendar);
      guiDiaCalendar.IDAgenda = _agenda._Id;
      guiDiaCalendar.Pictograma = _imagen.mainTexture;
      guiDiaCalendar.Volver();
    }

    public void SelectAgendaCompartidos()
    {
      // Same as SelectAgendaFavoritos, but reads DiaAsignar from the shared-agendas list.
      GUIDiaCalendar guiDiaCalendar = (Manager<GUIManager>.Instance.GetVistaController(Vista.CompartidosAgenda) as VistaListaAgenda).DiaAsignar.GetComponent<GUIDiaCalendar>();
      (Manager<GUIManager>.Instance.GetVistaController(Vista.CrearCalendario) as VistaCalendario).AddDia(guiDiaCalendar);
      guiDiaCalendar.IDAgenda = _agenda._Id;
      guiDiaCalendar.Pictograma = _imagen.mainTexture;
      guiDiaCalendar.Volver();
    }

    public void ShowAgenda()
    {
      // Nothing happens while Hoy is already shown.
      if(Manager<GUIManager>.Instance.VistaActual != Vista.Hoy)
      {
        bool vieneDeCalendario = false;
        bool isEditing = false;

        // The agenda opens in Hoy with the flag set only when the previous view was the calendar
        // editor and that editor is in edit mode. From Historias both values stay false.
        if(Manager<GUIManager>.Instance.VistaActual != Vista.Historias && Manager<GUIManager>.Instance.PreviousView.Peek() != null)
        {
          vieneDeCalendario = (Vista)Manager<GUIManager>.Instance.PreviousView.Peek() == Vista.CrearCalendario;
          isEditing = Manager<GUIManager>.Instance.GetVistaController(Vista.CrearCalendario).IsModoEdicionActivated;
        }

        (Manager<GUIManager>.Instance.GetVistaController(Vista.Hoy) as VistaHoy).HideSubtareas(false);
        (Manager<GUIManager>.Instance.GetVistaController(Vista.Hoy) as VistaHoy).MostrarAgenda(_agenda, vieneDeCalendario && isEditing);
       
        // The eye icon's MenuElement performs the switch to its own destination view.
        _ojo.GetComponent<MenuElement>().CambioVista();
      }
    }
    #endregion
  }
}
