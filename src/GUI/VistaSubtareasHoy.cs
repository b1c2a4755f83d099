/*
 * Shows the subtasks of the task last opened in the today view as a horizontal row of tiles, and
 * lets the user add, remove and drag them in edit mode before the changes go to the server through
 * NGUI forms. Init clears the row, and InitAux waits for the network, copies and sorts the task's
 * subtasks and lays out one tile each with CreateSubtarea, keeping the "new subtask" button one
 * slot past the last tile. Landscape and portrait keep separate tile, preview and slot-position
 * lists, and most methods pick the set for the current orientation. Drags move tiles between the
 * recorded slot positions and rewrite each tile's Orden. Confirm then takes one of two save paths,
 * one for a day's copy of the task and one for the task itself, and each save ends by leaving edit
 * mode and clearing DataChanged.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;

namespace TallaRen.GUI
{
  public class VistaSubtareasHoy : VistaController
  {
    /// <summary>
    /// Id of the task whose subtasks are shown. InitAux sets it from _lastTarea, and ParseId in
    /// single mode overwrites it; the day forms send it as the task id.
    /// </summary>
    private int _idTarea = 0;

    /// <summary>
    /// Prefab cloned for each tile. The clone must carry GUISubtarea, UIDragScrollView,
    /// ImageDecoder and a UIButton child, since CreateSubtarea fetches all of them from it.
    /// </summary>
    [SerializeField]
    private GameObject _iconoSubtarea;
    /// <summary>
    /// "New subtask" buttons for each orientation. CreateSubtarea moves the current one after each
    /// new tile, and Start records their first placed positions as the layout origin.
    /// </summary>
    [SerializeField]
    private GameObject _nuevaTareaLand;
    [SerializeField]
    private GameObject _nuevaTareaPort;
    [SerializeField]
    private GameObject _panelLandscape;
    [SerializeField]
    private GameObject _panelPortrait;
    /// <summary>
    /// Scroll view of the current orientation, picked in Start. InitAux refreshes its scrollbars
    /// after building the row.
    /// </summary>
    private UIScrollView _panelAct;

    private GameObject _tareaAsignar;
  

    /// <summary>
    /// Gap in widget units. Adding it to the button's sprite width gives one slot's step along x.
    /// </summary>
    [SerializeField]
    private int _offset;

    /// <summary>
    /// Number of tiles counted in the layout. It is raised before each new tile and lowered on
    /// removal, and the button's x is computed from it.
    /// </summary>
    private int _nTareas = 0;
    /// <summary>
    /// Button origins for each orientation, read in Start after Colocar has placed the buttons.
    /// </summary>
    private float _xPort, _yPort;
    private float _xLand, _yLand;
    /// <summary>
    /// Completed subtasks counted while tiles are built, plus one for each CompletarSubtarea call.
    /// It is compared with the task's subtask total.
    /// </summary>
    private int _subtareascompletadas = 0;

    /// <summary>
    /// Row in the today view (or its TEA version) whose subtasks are shown. InitAux fetches it, and
    /// new subtasks take its task id.
    /// </summary>
    private GUITarea _lastTarea;

    private UIScrollBar _barra;

    /// <summary>
    /// Sorted copy of that row's subtasks. It includes cancelled ones, which get no tile.
    /// </summary>
    private List<Subtarea> _listaSubtareas = new List<Subtarea>();
    /// <summary>
    /// Subtasks added, edited or removed since the last load. When it is empty only the order can
    /// have changed, and Confirm takes the order-only save.
    /// </summary>
    private List<Subtarea> _listaSubtareasModificadas = new List<Subtarea>();
    /// <summary>
    /// Tiles in display order for each orientation. A removed tile stays here, hidden, so the save
    /// loops still reach it.
    /// </summary>
    private List<GameObject> listaSubtareasPort = new List<GameObject>();
    private List<GameObject> listaSubtareasLand = new List<GameObject>();

    private Vista _vistaAnterior;

    /// <summary>
    /// The same tiles again, kept sorted by Orden during a drag preview so a tile can be found by
    /// slot index.
    /// </summary>
    [Header("-----------------------Edición--------------------------")]
    private List<GameObject> listaSubtareasPrevPort = new List<GameObject>();
    private List<GameObject> listaSubtareasPrevLand = new List<GameObject>();
    /// <summary>
    /// Slot positions recorded when each tile was made, in creation order. Drags snap to the
    /// nearest of these and use its index as the slot.
    /// </summary>
    private List<Vector3> listaSubtareasTransPort = new List<Vector3>();
    private List<Vector3> listaSubtareasTransLand = new List<Vector3>();

    /// <summary>
    /// Tile ids in display order when edit mode was entered. listaTareasPorOrden compares against
    /// it to tell whether a drop changed the order.
    /// </summary>
    private List<int> _listaOrdenOriginal = new List<int>();
    private bool _reordenadas = false;
    /// <summary>
    /// Ids read from the server's answer to the day upload, in the order they appear in the answer.
    /// </summary>
    private List<int> _listaIDSubtareas = new List<int>();
    /// <summary>
    /// List indexes of the tiles uploaded by Confirm on the day path. They are paired by position
    /// with _listaIDSubtareas.
    /// </summary>
    private List<int> _listaPosicionesSubtareas = new List<int>();

    /// <summary>
    /// Each form collects fields for several rows with AddField, is sent with SubmitN and the row
    /// count, and is then cleared so the next save starts empty.
    /// </summary>
    [SerializeField]
    private NGUIForm _formSubtareas, _subirSForm, _updateSubtareasOrdenForm, _updateSubtareasOrdenHoyForm, _cancelarTareasForm, _asignarSubtareasForm, _updateSubtareasForm;

    /// <summary>
    /// Today views fetched in Start. They supply the day, month, user email, edit permissions and
    /// reloads.
    /// </summary>
    private VistaHoy _vistaHoy;
    private VistaHoyTEA _vistaHoyTea;


    public int IDTarea
    {
      get { return _idTarea; }
      set { _idTarea = value; }
    }

    public GameObject TareaAsignar
    {
      get { return _tareaAsignar; }
    }

    public Vista VistaAnterior
    {
      get { return _vistaAnterior; }
      set { _vistaAnterior = value; }
    }

    /// <summary>
    /// Orden of the tile marked as the current step, or -1 when no tile is marked.
    /// </summary>
    private int _currentTask = -1;

    /// <summary>
    /// Shows a "new subtask" button only while edit mode is on. The landscape button is used
    /// whenever _panelLandscape is assigned; otherwise the portrait one is used, and its position
    /// is refreshed only outside the TEA view.
    /// </summary>
    public override bool IsModoEdicionActivated
    {
      get
      {
        return base.IsModoEdicionActivated;
      }
      set
      {
        base.IsModoEdicionActivated = value;
        Debug.Log("Modo edición = " + value);
        if (_panelLandscape)
        {
          _nuevaTareaLand.SetActive(value);
          if (value)
          {
            RefreshNuevaTareaPos();
          }
        }
        else
        {
          _nuevaTareaPort.SetActive(value);
          if (value)
          {
            if (!IsTEA)
            {
              RefreshNuevaTareaPos();
            }
          }
        }
      }
    }

    /// <summary>
    /// Picks the scroll view and scrollbar for the current orientation and fetches both today
    /// views. Outside the TEA view it places both buttons first, because every later layout adds
    /// slots to the positions read here.
    /// </summary>
    void Start()
    {
      _panelAct = _pantallaLandscape ? _panelLandscape.GetComponent<UIScrollView>() : _panelPortrait.GetComponent<UIScrollView>();

      if (!IsTEA)
      {
        Colocar(_nuevaTareaLand, 1f, 5f);
        Colocar(_nuevaTareaPort, 1f, 5f);
      }
      _xLand = _nuevaTareaLand.transform.localPosition.x;
      _yLand = _nuevaTareaLand.transform.localPosition.y;

      _xPort = _nuevaTareaPort.transform.localPosition.x;
      _yPort = _nuevaTareaPort.transform.localPosition.y;

      _vistaHoy = Manager<GUIManager>.Instance.GetVistaController(Vista.Hoy) as VistaHoy;
      _vistaHoyTea = Manager<GUIManager>.Instance.GetVistaController(Vista.HoyTEA) as VistaHoyTEA;

      _barra = _pantallaLandscape ? _scrollBarLand : _scrollBarPort;
    }

    /// <summary>
    /// Switches each tile of the current orientation in or out of edit mode. On entry it records
    /// the tile ids in display order, which listaTareasPorOrden reads index by index after a drop;
    /// on exit it clears that record.
    /// </summary>
    public override void Editar(bool activar)
    {
      base.Editar(activar);
      Debug.Log("Editar");
      List<GameObject> lista = _pantallaLandscape ? listaSubtareasLand : listaSubtareasPort;
      foreach (GameObject tarea in lista)
        tarea.GetComponent<GUISubtarea>().EditMode(activar);
      if (activar)
      {
        GUISubtarea guiSubtarea;
        for (int cont = 0; cont < lista.Count; cont++)
        {
          guiSubtarea = lista[cont].GetComponent<GUISubtarea>();
          _listaOrdenOriginal.Add(guiSubtarea._Subtarea._Id);
        }
      }
      else
      {
        _listaOrdenOriginal.Clear();
      }
    }

    /// <summary>
    /// Adds a tile for a subtask loaded from the server. The tile goes into the display list, the
    /// preview list and, as its resting slot, the position list at the same index, so slot index,
    /// preview order and display order start out equal.
    /// </summary>
    public void NuevaSubtarea(Subtarea subtarea)
    {
      _nTareas++;
      if (_pantallaLandscape)
      {
        Transform padre = _panelLandscape.transform;
        GameObject subtareaGO = CreateSubtarea(subtarea, padre, _nuevaTareaLand, _xLand, _yLand);
        listaSubtareasPrevLand.Add(subtareaGO);
        listaSubtareasTransLand.Add(new Vector3(subtareaGO.transform.localPosition.x, subtareaGO.transform.localPosition.y, subtareaGO.transform.localPosition.z));
        listaSubtareasLand.Add(subtareaGO);
      }
      else
      {
        Transform padre = _panelPortrait.transform;
        GameObject subtareaGO = CreateSubtarea(subtarea, padre, _nuevaTareaPort, _xPort, _yPort);
        listaSubtareasPrevPort.Add(subtareaGO);
        listaSubtareasTransPort.Add(new Vector3(subtareaGO.transform.localPosition.x, subtareaGO.transform.localPosition.y, subtareaGO.transform.localPosition.z));
        listaSubtareasPort.Add(subtareaGO);
      }
    }

    /// <summary>
    /// True only while the GUI manager's current view is the TEA subtasks view. It changes the
    /// tiles' placement and scale and stops the button from moving.
    /// </summary>
    private bool IsTEA
    {
      get
      {
        return Manager<GUIManager>.Instance.VistaActual == Vista.SubtareasHoyTEA;
      }
    }

    /// <summary>
    /// A new subtask starts with id 0 and Orden equal to its place in the list, after the removed
    /// (hidden) tiles too. It is registered as modified right away so Confirm sends it.
    /// </summary>
    public void ShowCrearSubTarea()
    {
      // Counted first, as CreateSubtarea expects, so the button moves on past the new item.
      _nTareas++;
      Subtarea sub = new Subtarea();
      sub._Nombre = "Sin Nombre";
      sub._Orden = (_pantallaLandscape ? listaSubtareasLand : listaSubtareasPort).Count;
      sub._Id = 0;
      sub._Cancelada = false;
      sub._Completada = false;
      // _lastTarea is set by InitAux, so a new subtask can only be made after a load has finished.
      sub._IdTarea = _lastTarea._Tarea._Id;

      GameObject subtareaGO;

      if(_pantallaLandscape)
      {
        subtareaGO = CreateSubtarea(sub, _panelLandscape.transform, _nuevaTareaLand, _xLand, _yLand);
        listaSubtareasPrevLand.Add(subtareaGO);
        listaSubtareasTransLand.Add(new Vector3(subtareaGO.transform.localPosition.x, subtareaGO.transform.localPosition.y, subtareaGO.transform.localPosition.z));
        listaSubtareasLand.Add(subtareaGO);       
      }
      else{
        subtareaGO = CreateSubtarea(sub, _panelPortrait.transform, _nuevaTareaPort, _xPort, _yPort);
        listaSubtareasPrevPort.Add(subtareaGO);
        listaSubtareasTransPort.Add(new Vector3(subtareaGO.transform.localPosition.x, subtareaGO.transform.localPosition.y, subtareaGO.transform.localPosition.z));
        listaSubtareasPort.Add(subtareaGO);
      }
      Manager<GUIManager>.Instance.ShowEditSubtarea(subtareaGO.GetComponent<GUISubtarea>());
      AddTareasEditadas(sub);
    }

    /// <summary>
    /// This places a new icon one slot after the "new subtask" button and then moves the button
    /// further along. Example: xOrigen=0, sprite width 100, _offset 20 and _nTareas 3 put the button at
    /// 0 + 120*3 = 360. Callers increment _nTareas before this call, so the button lands one slot
    /// past the new item. In the TEA view, icons are drawn at half scale, shifted 260 left and
    /// fixed at y 200. The button is hidden while the view loads, so its sprite is looked up among
    /// inactive objects.
    /// </summary>
    private GameObject CreateSubtarea(Subtarea subtarea, Transform padre, GameObject agregarTarea, float xOrigen, float yOrigen)
    {
      GUISubtarea subInst = Instantiate(_iconoSubtarea, padre).GetComponent<GUISubtarea>();
      subInst.gameObject.SetActive(true);
      // The tile sits _offset past the button's current x. With the button at 240 and _offset 20
      // it lands at 260; in the TEA view it moves 260 further left, to 0, at y 200.
      subInst.transform.localPosition = new Vector3(agregarTarea.transform.localPosition.x + _offset - (IsTEA ? 260 : 0), IsTEA ? 200 : agregarTarea.transform.localPosition.y, agregarTarea.transform.localPosition.z);
      if (IsTEA)
      {
        subInst.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
      }
      else
      {
        subInst.transform.localScale = Vector3.one;
      }
      // Dragging a tile scrolls the UIScrollView on this view's own object.
      subInst.GetComponent<UIDragScrollView>().scrollView = GetComponent<UIScrollView>();
      float ultimaPos = xOrigen + (agregarTarea.GetComponentInChildren<UISprite>(true).width + _offset) * _nTareas;
      agregarTarea.transform.localPosition = new Vector3(ultimaPos, yOrigen, agregarTarea.transform.localPosition.z);
      subInst._Subtarea = subtarea;
      // The pictogram's frame sprite is hidden and its texture enabled; ImageDecoder is then
      // handed the pictogram value below.
      subInst.Pictograma.transform.parent.GetComponent<UISprite>().enabled = false;
      subInst.Pictograma.enabled = true;
      subInst._Nombre.text = subtarea._Nombre;
      // A null pictogram is stored on the tile as an empty string.
      subInst.UrlPictograma = subtarea._Pictograma ?? "";
      subInst.Orden = subtarea._Orden;
      subInst.IsCompletada = subtarea._Completada;
      subInst.IsCancelada = subtarea._Cancelada;

      // Completed or cancelled steps cannot be pressed. Only completed ones add to
      // _subtareascompletadas, so a cancelled step never counts toward finishing the task.
      if (subtarea._Completada || subtarea._Cancelada)
      {
        subInst.ButtonEnabled = false;
      }
      if (subtarea._Completada)
      {
        _subtareascompletadas++;
      }

      subInst.gameObject.SetActive(true);
      subInst.enabled = true;
      subInst.GetComponent<ImageDecoder>().RenderImage(subtarea._Pictograma);

      subInst.GetComponentInChildren<UIButton>().enabled = true;

      return subInst.gameObject;
    }

    /// <summary>
    /// Counts one more completed step and, once the count reaches the task's subtask total,
    /// completes the task in the TEA today view. Example: total 3 with one step done at load leaves
    /// the counter at 1, so the second call brings it to 3 and completes the task.
    /// </summary>
    public void CompletarSubtarea()
    {
      _subtareascompletadas++;

      if (_subtareascompletadas >= _lastTarea._Tarea._NumeroSubtareas)
      {
        _vistaHoyTea.CompletarLastTarea();
      }
    }

    /// <summary>
    /// Resets the scrollbar to full size at its start and zeroes the completed count before any
    /// tiles are built, since CreateSubtarea increments it. It then destroys the current tiles and
    /// rebuilds them in InitAux.
    /// </summary>
    public override void Init()
    {
      base.Init();
      if (_barra != null)
      {
        _barra.barSize = 1;
        _barra.value = 0;
      }
      _subtareascompletadas = 0;
      RemoveTareas();

      StartCoroutine(InitAux());
    }

    /// <summary>
    /// Waits until no network request is pending so the today view's row is up to date. Users of
    /// type below 3 read the row from the normal today view, and the others read it from the TEA
    /// one.
    /// </summary>
    IEnumerator InitAux()
    {
      while (!_networkManager.Finished)
        yield return null;

      if (_sesionManager._Usuario._TipoUsuario < 3)
      {
        _lastTarea = (_guiManager.GetVistaController(Vista.Hoy) as VistaHoy).LastTarea;
      }
      else
      {
        _lastTarea = (_guiManager.GetVistaController(Vista.HoyTEA) as VistaHoyTEA).LastTarea;
      }
      _idTarea = _lastTarea._Tarea._Id;
      Debug.Log(("_lastTarea = " + _lastTarea), _lastTarea);
      Debug.Log("_lastTarea.Subtareas = " + _lastTarea.Subtareas);
      // The row's list is copied before sorting, so the row's own order is left untouched. Sort
      // uses Subtarea's own comparison.
      _listaSubtareas = new List<Subtarea>(_lastTarea.Subtareas);
      _listaSubtareas.Sort();
      foreach (Subtarea sub in _listaSubtareas)
      {
        // Cancelled subtasks, and those with a negative Orden such as ones saved as removed, get
        // no tile.
        if (sub._Cancelada == false && sub._Orden >= 0)
        {
          NuevaSubtarea(sub);
        }
      }      

      // Uses the landscape tiles if any were built, and the portrait ones otherwise.
      List<GameObject> lista = listaSubtareasLand.Count > 0 ? listaSubtareasLand : listaSubtareasPort; 
      // Outside Hoy and SubtareasHoy, users of type above 2 get the first open step marked as
      // current. Example: states done, cancelled, open, open mark the third tile, set _currentTask
      // to its Orden and unmark the fourth.
      if(_guiManager.VistaActual != Vista.Hoy && _guiManager.VistaActual != Vista.SubtareasHoy && _sesionManager._Usuario._TipoUsuario > 2) {
        _currentTask = -1;
        GUISubtarea guiSubtarea;
        
        foreach(GameObject go in lista){
          guiSubtarea = go.GetComponent<GUISubtarea>();
          
          if(!guiSubtarea._Subtarea._Completada && !guiSubtarea._Subtarea._Cancelada){
            if(_currentTask == -1) {
              guiSubtarea.TareaActual = true;
              _currentTask = guiSubtarea._Subtarea._Orden;
            }
            else {
              guiSubtarea.TareaActual = false;
            }
          }
        }
      }

      // Each pictogram is rendered again once the whole row exists.
      foreach (GameObject tarea in lista)
      {
        tarea.GetComponent<ImageDecoder>().RenderImage(tarea.GetComponent<GUISubtarea>()._Subtarea._Pictograma);
      }

      if (!_sesionManager._Usuario.IsTEA)
      {
        // Non-TEA users see the edit button when the today view shows rewards or they created its
        // agenda, the task has subtasks, and the view was not opened from the task list.
        ShowEditButton = (_vistaHoy.ShowRecompensas || (_vistaHoy._Agenda != null && _vistaHoy._Agenda._Creador == _sesionManager._Usuario._Email)) && _listaSubtareas.Count > 0 && !((_guiManager.GetVistaController(_vistaAnterior) is VistaListaTarea));
      }
      else
      {
        ShowEditButton = false;
      }
      // When opened from the task list, the view starts in edit mode at once.
      if (_guiManager.GetVistaController(_vistaAnterior) is VistaListaTarea)
      {
        Editar(true);
      }
      if (_barra != null)
      {
        _panelAct.UpdateScrollbars();
      }

      // The buttons stay hidden unless edit mode is already on, which covers the task-list case
      // above.
      if (!IsModoEdicionActivated)
      {
        _nuevaTareaLand.gameObject.SetActive(false);
        _nuevaTareaPort.gameObject.SetActive(false);
      }
    }

    /// <summary>
    /// When this view's panel is on, it hides the buttons, resets orientation checks, rebuilds the
    /// row if Iniciado is false and leaves edit mode, then sets the bottom bar: Back is shown,
    /// Cancel and Confirm only while DataChanged, and every other entry is hidden. When the panel
    /// is off, the remembered previous view is cleared unless the loading view is current, so a
    /// loading screen between views keeps it.
    /// </summary>
    public override void OnCambioVista()
    {
      base.OnCambioVista();
      if (Panel.enabled)
      {
        Debug.Log("OnCambioVista SubtareasHoy");
        _nuevaTareaLand.gameObject.SetActive(false);
        _nuevaTareaPort.gameObject.SetActive(false);
        GetComponent<CheckOrientation>().Reset();

        bool activo = true;

        // Iniciado is cleared by Confirm, Cancel and Volver, so the next time the view is shown it
        // rebuilds from the server data; a day's save draws the view itself once the day answers.
        if (!Iniciado)
        {
          Init();
          Iniciado = true;
        }
        // The edit buttons are left alone when coming from the task list, where InitAux switches
        // edit mode on itself.
        if (_buttonEditarLand != null && _buttonEditarPort != null && !(_guiManager.GetVistaController(_vistaAnterior) is VistaListaTarea))
        {
          if (IsModoEdicionActivated)
          {
            if (_pantallaLandscape)
              _buttonEditarLand.SalirEditar();
            else
              _buttonEditarPort.SalirEditar();
          }
          Colocar(_buttonEditarLand.gameObject, 5f, 6.0f);
          Colocar(_buttonEditarPort.gameObject, 5f, 6.0f);
        }

        BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Volver, activo);
        BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Pictograma, false);
        BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Nombre, false);
        BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Cancelar, DataChanged);
        BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Confirmar, DataChanged);
        BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Favorito, false);
        BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.AsignarUsuario, false);
        BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.CrearGrupo, false);
        BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Compartido, false);
        BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Refresco, false);
      }
      else
      {
        if (_guiManager.VistaActual != Vista.Carga)
          _vistaAnterior = Vista.None;
      }
    }
    /// <summary>
    /// Marks the current step the same way InitAux does, but reads the tiles' own done and
    /// cancelled flags, so it follows changes made on screen. A finished or cancelled tile that is
    /// still flagged current only loses its border; the flag itself is not cleared.
    /// </summary>
    public void ChangeCurrentTask(){
      List<GameObject> lista = _pantallaLandscape ? listaSubtareasLand : listaSubtareasPort;
      _currentTask = -1;
      GUISubtarea guiSubtarea;
      
      foreach(GameObject go in lista){
        guiSubtarea = go.GetComponent<GUISubtarea>();
        
        if(!guiSubtarea.IsCompletada && !guiSubtarea.IsCancelada){
          if(_currentTask == -1) {
            guiSubtarea.TareaActual = true;
            _currentTask = guiSubtarea._Subtarea._Orden;
          }
          else {
            guiSubtarea.TareaActual = false;
          }
        }
        else {
          if(guiSubtarea.TareaActual) {
            guiSubtarea.BordeTareaActual.enabled = false;
          }
        }
      }
    }

    /// <summary>
    /// A Subtarea instance appears at most once in the list. Adding the same instance again only
    /// overwrites its existing slot. Its tile keeps a copy (OldTarea), so Confirm sends it as the
    /// day's new version of the subtask.
    /// </summary>
    public void AddTareasEditadas(Subtarea subtarea)
    {
      // Only the first call for a tile stores a copy, because OldTarea is set only while it is
      // null; later edits keep the state from before the first change.
      foreach (GameObject go in _pantallaLandscape ? listaSubtareasLand : listaSubtareasPort)
      {
        if (go.GetComponent<GUISubtarea>()._Subtarea == subtarea && go.GetComponent<GUISubtarea>().OldTarea == null)
          go.GetComponent<GUISubtarea>().OldTarea = new Subtarea(subtarea);
      }
      if (!_listaSubtareasModificadas.Contains(subtarea))
      {
        _listaSubtareasModificadas.Add(subtarea);
      }
      else
      {
        // The match is overwritten with the same object, so the list keeps a single entry for it.
        int indice = 0;
        for (int i = 0; i < _listaSubtareasModificadas.Count; i++)
        {
          if (_listaSubtareasModificadas[i] == subtarea)
          {
            indice = i;
            break;
          }
        }
        _listaSubtareasModificadas[indice] = subtarea;
      }
    }

    /// <summary>
    /// Empties the row for the current orientation: it destroys its tiles, clears its three lists
    /// and resets the count and, outside TEA, the button. The modified, loaded, original-order and
    /// upload-position lists are cleared too, but the other orientation's tiles are left as they
    /// are.
    /// </summary>
    private void RemoveTareas()
    {
      _nTareas = 0;
      if (_pantallaLandscape)
      {
        if (!IsTEA)
        {
          Colocar(_nuevaTareaLand, 1f, 5f);
        }
        foreach (GameObject subtarea in listaSubtareasLand)
        {
          Destroy(subtarea);
        }
        listaSubtareasLand.Clear();
        listaSubtareasPrevLand.Clear();
        listaSubtareasTransLand.Clear();
      }
      else
      {
        if (!IsTEA)
        {
          Colocar(_nuevaTareaPort, 1f, 5f);
        }
        foreach (GameObject subtarea in listaSubtareasPort)
        {
          Destroy(subtarea);
        }
        listaSubtareasPort.Clear();
        listaSubtareasPrevPort.Clear();
        listaSubtareasTransPort.Clear();
      }
      _listaSubtareasModificadas.Clear();
      _listaSubtareas.Clear();
      _listaOrdenOriginal.Clear();
      _listaPosicionesSubtareas.Clear();
    }

    /// <summary>
    /// Hides the tile at index nTarea and marks it cancelled. The tile stays in the list, so the
    /// save loops still send it with its cancelled flag. OldTarea is copied here before _Cancelada
    /// is set, and AddTareasEditadas then keeps that copy because it is no longer null.
    /// </summary>
    public void RemoveTarea(int nTarea)
    {
      _nTareas--;
      if (_pantallaLandscape)
      {
        GameObject tarea = listaSubtareasLand[nTarea];
        GUISubtarea gui = tarea.GetComponent<GUISubtarea>();
        gui.IsCancelada = true;
        Subtarea subtarea = gui._Subtarea;
        gui.OldTarea = new Subtarea(subtarea);
        gui._Subtarea._Cancelada = true;
        AddTareasEditadas(subtarea);
        // A copy with null at the removed index lets Refresh treat it as a gap without changing
        // the real list.
        List<GameObject> subtareas = new List<GameObject>(listaSubtareasLand);
        subtareas[nTarea] = null;
        Refresh(subtareas, _nuevaTareaLand, _xLand, _yLand);

        if (listaSubtareasLand.Count == 0)
        {
          DataChanged = false;
        }
        tarea.SetActive(false);
      }
      else
      {
        GameObject tarea = listaSubtareasPort[nTarea];
        GUISubtarea gui = tarea.GetComponent<GUISubtarea>();
        gui.IsCancelada = true;
        Subtarea subtarea = gui._Subtarea;
        gui.OldTarea = new Subtarea(subtarea);
        gui._Subtarea._Cancelada = true;
        AddTareasEditadas(subtarea);

        List<GameObject> subtareas = new List<GameObject>(listaSubtareasPort);
        subtareas[nTarea] = null;
        Refresh(subtareas, _nuevaTareaPort, _xPort, _yPort);

        if (listaSubtareasPort.Count == 0)
        {
          DataChanged = false;
        }
        tarea.SetActive(false);
      }
      // DataChanged ends up true on both branches, so Confirm and Cancel are shown.
      DataChanged = true;
    }

    /// <summary>
    /// Moves every tile after k null entries left by k slots, then places the button. Example:
    /// sprite width 100, _offset 20 and a gap at index 1 of 4 move tiles 2 and 3 left by 120 each.
    /// Tiles hidden by earlier removals are not null here, so each call shifts only for its own
    /// gap. The width is read from the button's own UISprite.
    /// </summary>
    private void Refresh(List<GameObject> listaTareas, GameObject agregarTarea, float xOrigen, float yOrigen)
    {
      int tamTarea = agregarTarea.GetComponent<UISprite>().width;
      int tareasEliminadas = 0;
      for (int i = 0; i < listaTareas.Count; i++)
      {
        if (listaTareas[i] == null)
        {
          tareasEliminadas++;
        }
        else
        {
          if (tareasEliminadas > 0)
          {
            Vector3 posAct = listaTareas[i].transform.localPosition;
            posAct.x = posAct.x - ((tamTarea + _offset) * tareasEliminadas);
            listaTareas[i].transform.localPosition = posAct;
          }
        }
      }
      RefreshNuevaTareaPos();
    }

    /// <summary>
    /// Takes the day path when the previous view is VistaHoy and its agenda is hidden, and the task
    /// path otherwise. Each path chooses an order-only save when nothing was added, edited or
    /// removed.
    /// </summary>
    public override void Confirm()
    {
      base.Confirm();
      List<GameObject> cambios = _pantallaLandscape ? listaSubtareasLand : listaSubtareasPort;
      if (_guiManager.GetVistaController(_vistaAnterior) is VistaHoy && !_vistaHoy.ShowAgenda)
      {
        if (_listaSubtareasModificadas.Count == 0)
        {
          Debug.LogWarning("SOLO SE HAN MOVIDO");
          ConfirmEditMoveHoy(cambios);
          return;
        }
        int cont = 0;
        int total = 0;

        foreach (GameObject sub in cambios)
        {
          // Only tiles with an OldTarea are uploaded, five fields each. Their list index is kept
          // so ConfirmEditChangesHoy can pair the server's new ids with tiles.
          if (sub.GetComponent<GUISubtarea>().OldTarea != null)
          {
            _listaPosicionesSubtareas.Add(cont);
            total++;

            Subtarea cur = sub.GetComponent<GUISubtarea>()._Subtarea;

            _subirSForm.AddField(_sesionManager._Usuario._Email);
            _subirSForm.AddField(_sesionManager._Sesion);
            _subirSForm.AddField(cur._IdTarea.ToString());
            _subirSForm.AddField(cur._Nombre);
            string pictograma;
            if (cur._Pictograma == null)
            {
              pictograma = "";
            }
            else
            {
              pictograma = cur._Pictograma;
            }
            _subirSForm.AddField(pictograma);
          }
          cont++;
        }
        // Sent as total rows. ConfirmEditChangesHoy waits for the answer before sending anything
        // else.
        _subirSForm.SubmitN(total);

        _subirSForm.ClearFields();

        StartCoroutine(ConfirmEditChangesHoy(cambios));
      }
      else
      {

        // The task's row asks the server for its steps again once they are saved.
        _lastTarea.RecargarSubtareas();
        if (_listaSubtareasModificadas.Count == 0)
        {
          ConfirmEditMove(cambios);
          return;
        }
        StartCoroutine(ConfirmEditChanges(cambios));
      }
    }

    /// <summary>
    /// Sends one row of seven fields for every tile that has an OldTarea, is new (id 0) or is
    /// listed as modified, hidden removed tiles included. It then waits for the answer before
    /// leaving edit mode.
    /// </summary>
    IEnumerator ConfirmEditChanges(List<GameObject> lista)
    {
      int cont = 0;
      int total = 0;
      foreach (GameObject sub in lista)
      {
        if (sub.GetComponent<GUISubtarea>().OldTarea != null ||
          sub.GetComponent<GUISubtarea>()._Subtarea._Id == 0 ||
          _listaSubtareasModificadas.Contains(sub.GetComponent<GUISubtarea>()._Subtarea))
        {

          Subtarea cur = sub.GetComponent<GUISubtarea>()._Subtarea;
          // Cancelled subtasks are saved with Orden -1, which InitAux skips on the next load.
          if (cur._Cancelada)
          {
            cur._Orden = -1;
          }

          _listaPosicionesSubtareas.Add(cont);
          total++;

          cur = sub.GetComponent<GUISubtarea>()._Subtarea;
          _updateSubtareasForm.AddField(_sesionManager._Usuario._Email);
          _updateSubtareasForm.AddField(_sesionManager._Sesion);
          _updateSubtareasForm.AddField(cur._Nombre);
          string pictograma;
          if (cur._Pictograma == null)
          {
            pictograma = "";
          }
          else
          {
            pictograma = cur._Pictograma;
          }
          _updateSubtareasForm.AddField(pictograma);
          _updateSubtareasForm.AddField(cur._Orden.ToString());
          // Uses the copy's id when the tile has one, and the current subtask's id otherwise.
          _updateSubtareasForm.AddField((sub.GetComponent<GUISubtarea>().OldTarea ?? cur)._Id.ToString());
          _updateSubtareasForm.AddField(cur._IdTarea.ToString());
          Debug.Log("SSSSSSSSSSSSSSS");
        }
        cont++;
      }
      _updateSubtareasForm.SubmitN(total, false, true);

      _updateSubtareasForm.ClearFields();

      while (!_networkManager.Finished)
      {
        yield return null;
      }
      if (IsModoEdicionActivated)
      {
        if (_pantallaLandscape)
          _buttonEditarLand.SalirEditar();
        else
          _buttonEditarPort.SalirEditar();
      }

      DataChanged = false;
      // Clearing Iniciado makes the next OnCambioVista rebuild the row from the saved data.
      Iniciado = false;
    }

    /// <summary>
    /// Puts the button one slot past the last counted tile plus 10 units, measured from _xLand for
    /// both orientations. Example: _xLand 0, width 100, _offset 20 and _nTareas 3 give 0 + 120 * 3
    /// + 10 = 370. Nothing moves in the TEA view.
    /// </summary>
    private void RefreshNuevaTareaPos()
    {
      if (IsTEA)
        return;
      Transform boton = _panelLandscape != null ? _nuevaTareaLand.transform : _nuevaTareaPort.transform;
      float ultimaPos = _xLand + (boton.GetComponentInChildren<UISprite>(true).width + _offset) * _nTareas + 10;
      Vector3 posAct = boton.localPosition;
      boton.localPosition = new Vector3(ultimaPos, posAct.y, posAct.z);
    }
    /// <summary>
    /// Runs three requests in turn, each after the previous answer: order rows for every tile
    /// (eight fields, hidden ones too), cancel rows with the old id for uploaded tiles that have an
    /// OldTarea, and assign rows that link each new server id to its tile's order and completion.
    /// It then leaves edit mode and reloads the day.
    /// </summary>
    IEnumerator ConfirmEditChangesHoy(List<GameObject> lista)
    {
      while (!_networkManager.Finished)
      {
        yield return null;
      }

      // In list mode ParseId appends the ids from the upload answer to _listaIDSubtareas.
      ParseId(_networkManager._LastResponse, true);

      int indSub = 0;
      int total = 0;

      foreach (GameObject sub in lista)
      {
        _updateSubtareasOrdenHoyForm.AddField(_sesionManager._Usuario._Email);
        _updateSubtareasOrdenHoyForm.AddField(_sesionManager._Sesion);
        _updateSubtareasOrdenHoyForm.AddField(_vistaHoy.Dia.ToString());//dia
        _updateSubtareasOrdenHoyForm.AddField(_vistaHoy.Mes.ToString());//mes
        _updateSubtareasOrdenHoyForm.AddField(_vistaHoy.EmailUsuario);
        _updateSubtareasOrdenHoyForm.AddField(sub.GetComponent<GUISubtarea>()._Subtarea._Id.ToString());
        _updateSubtareasOrdenHoyForm.AddField(_idTarea.ToString());
        _updateSubtareasOrdenHoyForm.AddField(sub.GetComponent<GUISubtarea>().Orden.ToString());
      }
      _updateSubtareasOrdenHoyForm.SubmitN(lista.Count);

      _updateSubtareasOrdenHoyForm.ClearFields();

      while (!_networkManager.Finished)
      {
        yield return null;
      }
      indSub = 0;
      total = 0;
      if (_listaPosicionesSubtareas.Count > 0)
      {
        for (int i = 0; i < _listaPosicionesSubtareas.Count; i++)
        {
          indSub = _listaPosicionesSubtareas[i];
          // Every uploaded tile has an OldTarea, so its copied id is the one cancelled.
          Subtarea cur = lista[indSub].GetComponent<GUISubtarea>().OldTarea;

          if (cur != null)
          {
            total++;

            _cancelarTareasForm.AddField(_sesionManager._Usuario._Email);
            _cancelarTareasForm.AddField(_sesionManager._Sesion);
            _cancelarTareasForm.AddField(_vistaHoy.EmailUsuario);
            _cancelarTareasForm.AddField(cur._Id.ToString());
            _cancelarTareasForm.AddField(_idTarea.ToString());
            _cancelarTareasForm.AddField(_vistaHoy.Dia.ToString());//dia
            _cancelarTareasForm.AddField(_vistaHoy.Mes.ToString());//mes
            _cancelarTareasForm.AddField(cur._Completada.ToString());

          }
        }
        _cancelarTareasForm.SubmitN(total);

        _cancelarTareasForm.ClearFields();

      }

      while (!_networkManager.Finished)
      {
        yield return null;
      }
      int idSubtarea = 0;
      indSub = 0;
      total = 0;
      if (_listaPosicionesSubtareas.Count > 0)
      {
        // This iterates over the returned ids, not the positions, so the loop count follows what
        // the server sent back. A removed subtask is only cancelled for the day.
        for (int i = 0; i < _listaIDSubtareas.Count; i++)
        {
          // The i-th returned id is paired with the i-th uploaded position, so the answer must
          // list ids in upload order.
          indSub = _listaPosicionesSubtareas[i];
          idSubtarea = _listaIDSubtareas[i];
          Subtarea cur = lista[indSub].GetComponent<GUISubtarea>()._Subtarea;
          if (cur._Cancelada)
            continue;
          total++;

          _asignarSubtareasForm.AddField(_sesionManager._Usuario._Email);
          _asignarSubtareasForm.AddField(_sesionManager._Sesion);
          _asignarSubtareasForm.AddField(_vistaHoy.EmailUsuario);
          _asignarSubtareasForm.AddField(idSubtarea.ToString());
          _asignarSubtareasForm.AddField(_idTarea.ToString());
          _asignarSubtareasForm.AddField(_vistaHoy.Dia.ToString());//dia
          _asignarSubtareasForm.AddField(_vistaHoy.Mes.ToString());//mes
          _asignarSubtareasForm.AddField(cur._Completada.ToString());
          _asignarSubtareasForm.AddField(lista[indSub].GetComponent<GUISubtarea>().Orden.ToString());
        }
        _asignarSubtareasForm.SubmitN(total, false, true);

        _asignarSubtareasForm.ClearFields();
      }

      if (IsModoEdicionActivated)
      {
        if (_pantallaLandscape)
          _buttonEditarLand.SalirEditar();
        else
          _buttonEditarPort.SalirEditar();
      }

      DataChanged = false;
      // The ids are cleared for the next save, while the positions remain until RemoveTareas runs
      // on the next load.
      _listaIDSubtareas.Clear();
      StartCoroutine(RecargarDia());
    }

    /// <summary>
    /// Once the day answers the save, its subtasks are asked again and the view is drawn with them
    /// (only then, so the steps as they were before the save are not drawn in between).
    /// </summary>
    IEnumerator RecargarDia()
    {
      while (!_networkManager.Finished)
      {
        yield return null;
      }
      _vistaHoy.RecargarSubtareas();
      RefrescarVistaDelayed();
    }
    /// <summary>
    /// Order-only save on the day path: eight fields per tile, hidden removed tiles included. It
    /// then leaves edit mode, and RecargarDia redraws once the day answers.
    /// </summary>
    private void ConfirmEditMoveHoy(List<GameObject> lista)
    {
      foreach (GameObject sub in lista)
      {
        _updateSubtareasOrdenHoyForm.AddField(_sesionManager._Usuario._Email);
        _updateSubtareasOrdenHoyForm.AddField(_sesionManager._Sesion);
        _updateSubtareasOrdenHoyForm.AddField(_vistaHoy.Dia.ToString());//dia
        _updateSubtareasOrdenHoyForm.AddField(_vistaHoy.Mes.ToString());//mes
        _updateSubtareasOrdenHoyForm.AddField(_vistaHoy.EmailUsuario);
        _updateSubtareasOrdenHoyForm.AddField(sub.GetComponent<GUISubtarea>()._Subtarea._Id.ToString());
        _updateSubtareasOrdenHoyForm.AddField(_idTarea.ToString());
        _updateSubtareasOrdenHoyForm.AddField(sub.GetComponent<GUISubtarea>().Orden.ToString());
      }
      _updateSubtareasOrdenHoyForm.SubmitN(lista.Count, false, true);

      _updateSubtareasOrdenHoyForm.ClearFields();

      if (IsModoEdicionActivated)
      {
        if (_pantallaLandscape)
          _buttonEditarLand.SalirEditar();
        else
          _buttonEditarPort.SalirEditar();
      }

      DataChanged = false;
      StartCoroutine(RecargarDia());
    }
    /// <summary>
    /// Order-only save on the task path, with five fields per tile. It then leaves edit mode, marks
    /// the view for a rebuild and goes back to the previous view.
    /// </summary>
    private void ConfirmEditMove(List<GameObject> lista)
    {
      foreach (GameObject sub in lista)
      {
        _updateSubtareasOrdenForm.AddField(_sesionManager._Usuario._Email);
        _updateSubtareasOrdenForm.AddField(_sesionManager._Sesion);
        _updateSubtareasOrdenForm.AddField(sub.GetComponent<GUISubtarea>()._Subtarea._Id.ToString());
        _updateSubtareasOrdenForm.AddField(_idTarea.ToString());
        _updateSubtareasOrdenForm.AddField(sub.GetComponent<GUISubtarea>().Orden.ToString());
      }
      _updateSubtareasOrdenForm.SubmitN(lista.Count);

      _updateSubtareasOrdenForm.ClearFields();

      if (IsModoEdicionActivated)
      {
        if (_pantallaLandscape)
          _buttonEditarLand.SalirEditar();
        else
          _buttonEditarPort.SalirEditar();
      }
      Iniciado = false;
      DataChanged = false;

      _guiManager.Volver();
    }


    /// <summary>
    /// After the base parse, it reads the digits of each "ID:" followed by digits. Example:
    /// "ID:12,ID:15" appends 12 and then 15 in list mode; otherwise _idTarea ends as 15, the last
    /// match.
    /// </summary>
    protected override void ParseId(string cadena, bool lista)
    {
      base.ParseId(cadena, lista);
      Regex regexObj = new Regex("ID:\\d+");
      foreach (Match matchResult in regexObj.Matches(cadena))
      {
        Match m = new Regex("\\d+").Match(matchResult.Value);

        if (lista)
        {
          _listaIDSubtareas.Add(int.Parse(m.Value));
        }
        else
        {
          _idTarea = int.Parse(m.Value);
        }
      }
    }

    /// <summary>
    /// Copies the chosen picker item's texture from its "Pictograma" child into the edited
    /// pictogram, hides that sprite, and stores the item's "url" label text in the EditarTarea on
    /// its parent. It then returns to the subtask editor.
    /// </summary>
    public override void ChangePictograma(GameObject pic)
    {
      _PictogramaCambiar.GetComponentInChildren<UITexture>(true).mainTexture = pic.transform.Find("Pictograma").gameObject.GetComponent<UITexture>().mainTexture;
      _PictogramaCambiar.GetComponent<UISprite>().enabled = false;
      _PictogramaCambiar.transform.parent.gameObject.GetComponent<EditarTarea>()._UrlPictograma = pic.transform.Find("url").GetComponent<UILabel>().text;
      _PictogramaCambiar.transform.Find("Imagen").GetComponent<UITexture>().enabled = true;
      _guiManager.ShowEditSubtarea();
    }

    /// <summary>
    /// Coming back from another screen reopens the subtask editor.
    /// </summary>
    public override void VolverDesdePantalla()
    {
      base.VolverDesdePantalla();
      _guiManager.ShowEditSubtarea();
    }

    /// <summary>
    /// Drops the edits by clearing DataChanged and Iniciado and redrawing the view, then leaves
    /// edit mode.
    /// </summary>
    public override void Cancel()
    {
      base.Cancel();
      DataChanged = false;
      Iniciado = false;
      RefrescarVista();
      if (IsModoEdicionActivated)
      {
        if (_pantallaLandscape)
          _buttonEditarLand.SalirEditar();
        else
          _buttonEditarPort.SalirEditar();
      }
    }

    /// <summary>
    /// Also marks the today view for a rebuild when this view was opened from it, and leaves edit
    /// mode.
    /// </summary>
    public override void Volver()
    {
      base.Volver();
      DataChanged = false;
      Iniciado = false;
      // A discarded removal flagged the row's cached subtask, so the row asks again when reopened.
      _lastTarea.ButtonSubtareas = true;
      if (_guiManager.GetVistaController(_vistaAnterior) is VistaHoy)
      {
        (_guiManager.GetVistaController(Vista.Hoy) as VistaHoy).Iniciado = false;
      }
      if (IsModoEdicionActivated)
      {
        if (_pantallaLandscape)
          _buttonEditarLand.SalirEditar();
        else
          _buttonEditarPort.SalirEditar();
      }
    }

    /// <summary>
    /// Both buttons are hidden after a recharge.
    /// </summary>
    public override void Recharge()
    {
      base.Recharge();
      _nuevaTareaLand.gameObject.SetActive(false);
      _nuevaTareaPort.gameObject.SetActive(false);
    }

    /// <summary>
    /// Live drag preview over the preview list. posIni is the slot the dragged tile started from
    /// and posFin is the nearest recorded slot to where it is now. Tiles between the two move one
    /// slot toward posIni and take new Orden values, and the dragged tile takes Orden posFin. The
    /// list is then re-sorted and _PosicionInicialMovido moves to posFin, so the next call measures
    /// from there.
    /// </summary>
    public override void previsualizacion(Transform trans)
    {
      base.previsualizacion(trans);
      List<GameObject> Lista = _pantallaLandscape ? listaSubtareasPrevLand : listaSubtareasPrevPort;
      List<Vector3> listaTrans = _pantallaLandscape ? listaSubtareasTransLand : listaSubtareasTransPort;
      GameObject subtarea = null;
      float dist;
      Vector3 tareaRefPos;
      int posIni = 0;
      int posFin = 0;
      int j = 0;
      float oldDist = 99999;

      //HALLAZGO POSICION INICIAL.
      for (; _PosicionInicialMovido != listaTrans[j]; j++) ;
      posIni = j;
      //FIN HALLAZGO POSICION INICIAL.

      foreach (GameObject tarea in Lista)
      {

        if (tarea.transform == trans)
        {
          subtarea = tarea;
        }
      }
      tareaRefPos = new Vector3(subtarea.transform.localPosition.x, subtarea.transform.localPosition.y, subtarea.transform.localPosition.z);

      // Picks the recorded slot closest to the tile's current position.
      foreach (Vector3 posicion in listaTrans)
      {
        dist = Vector3.Distance(trans.localPosition, posicion);
        if (dist < oldDist)
        {
          oldDist = dist;
          tareaRefPos = posicion;
        }
      }

      j = 0;
      for (; tareaRefPos != listaTrans[j]; j++) ;



      posFin = j;
      //FIN HALLAZGO POSICION FIN.

      if (posIni - posFin != 0)
      {
        int posToPos = posIni - posFin;
        //MOVIMIENTOS
        switch (posToPos)
        {
          // Neighbour case: the tile at posFin moves to the old slot and takes the dragged tile's
          // Orden, so the two simply swap.
          case -1:
            Lista[posFin].transform.localPosition = _PosicionInicialMovido;
            Lista[posFin].GetComponent<GUISubtarea>().Orden = subtarea.GetComponent<GUISubtarea>().Orden;
            subtarea.GetComponent<GUISubtarea>().Orden = posFin;
            break;
          case 1:
            Lista[posFin].transform.localPosition = _PosicionInicialMovido;
            Lista[posFin].GetComponent<GUISubtarea>().Orden = subtarea.GetComponent<GUISubtarea>().Orden;
            subtarea.GetComponent<GUISubtarea>().Orden = posFin;
            break;
          // Longer moves. Example: posIni 4 and posFin 1 send Lista[3] to slot 4, then Lista[2]
          // and Lista[1] to slots 3 and 2 with Orden 3 and 2, and the dragged tile takes Orden 1.
          default:
            if (posToPos > 0)
            {
              Lista[posIni - 1].transform.localPosition = _PosicionInicialMovido;
              Lista[posIni - 1].GetComponent<GUISubtarea>().Orden = subtarea.GetComponent<GUISubtarea>().Orden;
              subtarea.GetComponent<GUISubtarea>().Orden = posFin;

              for (int i = posIni - 2; i > posFin - 1; i--)
              {
                Lista[i].transform.localPosition = listaTrans[i + 1];
                Lista[i].GetComponent<GUISubtarea>().Orden = i + 1;
              }
            }
            else
            {
              Lista[posIni + 1].transform.localPosition = _PosicionInicialMovido;
              Lista[posIni + 1].GetComponent<GUISubtarea>().Orden = subtarea.GetComponent<GUISubtarea>().Orden;
              subtarea.GetComponent<GUISubtarea>().Orden = posFin;

              for (int i = posIni + 2; i < posFin + 1; i++)
              {
                Lista[i].transform.localPosition = listaTrans[i - 1];
                Lista[i].GetComponent<GUISubtarea>().Orden = i - 1;
              }
            }
            break;
        }
        //FIN MOVIMIENTOS
      }
      // Re-sorting by Orden keeps list index equal to slot index for the next call.
      listaTareasPorOrdenPrev();
      _PosicionInicialMovido = tareaRefPos;
    }

    /// <summary>
    /// Same shift as previsualizacion, but applied on drop to the display list. The dragged tile
    /// snaps to its nearest slot, and the final sort decides DataChanged.
    /// </summary>
    public override void CambioPosicion(Transform trans)
    {
      base.CambioPosicion(trans);
      List<GameObject> Lista = _pantallaLandscape ? listaSubtareasLand : listaSubtareasPort;
      List<Vector3> listaTrans = _pantallaLandscape ? listaSubtareasTransLand : listaSubtareasTransPort;
      GameObject subtarea = null;
      float dist;
      Vector3 tareaRefPos;
      int posIni = 0;
      int posFin = 0;
      int j = 0;
      float oldDist = 99999;

      //HALLAZGO POSICION INICIAL.
      for (; _PosicionInicialMovido != listaTrans[j]; j++) ;
      posIni = j;
      //FIN HALLAZGO POSICION INICIAL.

      foreach (GameObject tarea in Lista)
      {

        if (tarea.transform == trans)
        {
          subtarea = tarea;
        }
      }
      tareaRefPos = new Vector3(subtarea.transform.localPosition.x, subtarea.transform.localPosition.y, subtarea.transform.localPosition.z);

      foreach (Vector3 posicion in listaTrans)
      {
        dist = Vector3.Distance(trans.localPosition, posicion);
        if (dist < oldDist)
        {
          oldDist = dist;
          tareaRefPos = posicion;
        }
      }

      j = 0;
      for (; tareaRefPos != listaTrans[j]; j++) ;



      posFin = j;
      // Snaps the dropped tile onto the slot it was matched to.
      subtarea.transform.localPosition = tareaRefPos;
      //FIN HALLAZGO POSICION FIN.

      if (posIni - posFin != 0)
      {
        int posToPos = posIni - posFin;
        //MOVIMIENTOS
        switch (posToPos)
        {
          case -1:
            Lista[posFin].transform.localPosition = _PosicionInicialMovido;
            Lista[posFin].GetComponent<GUISubtarea>().Orden = subtarea.GetComponent<GUISubtarea>().Orden;
            subtarea.GetComponent<GUISubtarea>().Orden = posFin;
            break;
          case 1:
            Lista[posFin].transform.localPosition = _PosicionInicialMovido;
            Lista[posFin].GetComponent<GUISubtarea>().Orden = subtarea.GetComponent<GUISubtarea>().Orden;
            subtarea.GetComponent<GUISubtarea>().Orden = posFin;
            break;
          default:
            if (posToPos > 0)
            {
              Lista[posIni - 1].transform.localPosition = _PosicionInicialMovido;
              Lista[posIni - 1].GetComponent<GUISubtarea>().Orden = subtarea.GetComponent<GUISubtarea>().Orden;
              subtarea.GetComponent<GUISubtarea>().Orden = posFin;

              for (int i = posIni - 2; i > posFin - 1; i--)
              {
                Lista[i].transform.localPosition = listaTrans[i + 1];
                Lista[i].GetComponent<GUISubtarea>().Orden = i + 1;
              }
            }
            else
            {
              Lista[posIni + 1].transform.localPosition = _PosicionInicialMovido;
              Lista[posIni + 1].GetComponent<GUISubtarea>().Orden = subtarea.GetComponent<GUISubtarea>().Orden;
              subtarea.GetComponent<GUISubtarea>().Orden = posFin;

              for (int i = posIni + 2; i < posFin + 1; i++)
              {
                Lista[i].transform.localPosition = listaTrans[i - 1];
                Lista[i].GetComponent<GUISubtarea>().Orden = i - 1;
              }
            }
            break;
        }
        //FIN MOVIMIENTOS
      }

      listaTareasPorOrden();
    }

    /// <summary>
    /// Bubble-sorts the current display list by Orden, swapping only when the left value is larger,
    /// then compares the tile ids with the order recorded when edit mode was entered.
    /// _listaOrdenOriginal must hold at least as many ids as there are tiles. Example: recorded [7,
    /// 9, 4] against current [9, 7, 4] differs at index 0, so the row counts as reordered.
    /// DataChanged is set from this comparison alone.
    /// </summary>
    public override void listaTareasPorOrden()
    {
      base.listaTareasPorOrden();
      List<GameObject> Lista = _pantallaLandscape ? listaSubtareasLand : listaSubtareasPort;
      GameObject temp;
      for (int pasada = Lista.Count - 1; pasada > 0; pasada--)
      {
        for (int i = 0; i <= pasada - 1; i++)
        {
          if ((Lista[i].GetComponent<GUISubtarea>().Orden) > (Lista[i + 1].GetComponent<GUISubtarea>().Orden))
          {
            temp = Lista[i];
            Lista[i] = Lista[i + 1];
            Lista[i + 1] = temp;
          }
        }
      }

      bool reordenado = false;

      for (int i = 0; i < Lista.Count; i++)
      {
        if (_listaOrdenOriginal[i] != Lista[i].GetComponent<GUISubtarea>()._Subtarea._Id)
        {
          reordenado = true;
          break;
        }
      }
      DataChanged = _reordenadas = reordenado;
      Debug.Log("Subtareas Reordenadas = " + _reordenadas);
    }
    /// <summary>
    /// Sorts the preview list by Orden the same way; unlike listaTareasPorOrden, it leaves
    /// DataChanged untouched.
    /// </summary>
    public override void listaTareasPorOrdenPrev()
    {
      base.listaTareasPorOrdenPrev();
      List<GameObject> Lista = _pantallaLandscape ? listaSubtareasPrevLand : listaSubtareasPrevPort;
      GameObject temp;
      for (int pasada = Lista.Count - 1; pasada > 0; pasada--)
      {
        for (int i = 0; i <= pasada - 1; i++)
        {
          if ((Lista[i].GetComponent<GUISubtarea>().Orden) > (Lista[i + 1].GetComponent<GUISubtarea>().Orden))
          {
            temp = Lista[i];
            Lista[i] = Lista[i + 1];
            Lista[i + 1] = temp;
          }
        }
      }
    }

  }
}
