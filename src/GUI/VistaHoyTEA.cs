/*
 * Builds the "today" view of one user's task tiles from server replies. MostrarUsuario picks the
 * viewed user and today's date and clears Iniciado, so the next OnCambioVista that enables the
 * panel calls Init. Init clears the old tiles and sends the day's request, and InitAux then waits
 * on the network manager between three requests: the tasks, the rewards of the shown tiles, and
 * the agenda id. Each tile is instantiated at a movable anchor, which CreateTarea then advances
 * through a grid using the shared _nTareas counter, and the first pending task becomes the current
 * one. While no tasks have loaded, CheckTareas polls once a minute and reruns Init once a reply
 * carries data.
 */
using System;
using System.Linq;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace TallaRen.GUI {

    /// <summary>
    /// Every landscape/portrait pair of fields below is chosen by the inherited _pantallaLandscape
    /// flag, so only the current orientation's objects are laid out, filled or destroyed.
    /// </summary>
    public class VistaHoyTEA : VistaController {
        [SerializeField]
        private GameObject _iconoTarea;
        [SerializeField]
        private UILabel _sinTareasLand;
        [SerializeField]
        private UILabel _sinTareasPort;
        [SerializeField]
        private UITexture _textureSinTareasLand;
        [SerializeField]
        private UITexture _textureSinTareasPort;
        /// <summary>
        /// Anchor that marks where the next landscape tile goes; CreateTarea moves it one slot per
        /// tile, and InitAux hides it once loading is done.
        /// </summary>
        [SerializeField]
        private UnityEngine.GameObject _nuevaTareaLand;
        [SerializeField]
        private UnityEngine.GameObject _nuevaTareaPort;
        [SerializeField]
        private UnityEngine.GameObject _panelLandscape;
        [SerializeField]
        private UnityEngine.GameObject _panelPortrait;
        /// <summary>
        /// Preset tiles that RemoveTareas deactivates and resets; the tiles shown for tasks are new
        /// instances of _iconoTarea.
        /// </summary>
        [SerializeField]
        private GUITarea[] _landTareas;
        [SerializeField]
        private GUITarea[] _portTareas;
        [SerializeField]
        private UnityEngine.GameObject _recompensaPrefab;


        /// <summary>
        /// Tasks from the day reply after filtering and sorting; RemoveTareas clears it, and its
        /// count decides whether the "no tasks" art is shown.
        /// </summary>
        private List<Tarea> _listaTareas = new List<Tarea>();
        private List<Tarea> _listaTareasModificadas = new List<Tarea>();
        /// <summary>
        /// Set once a load yields tasks; CheckTareas keeps polling only while this is false.
        /// </summary>
        private bool _checkTareas;
        private bool _showRecompensas;
        private GUITarea _lastTarea;
        /// <summary>
        /// Day and month sent by Init and the agenda request, set by MostrarUsuario; CheckTareas
        /// sends the current date instead.
        /// </summary>
        private int _dia;
        private int _mes;
        /// <summary>
        /// Set by ParseId from the last "ID:&lt;digits&gt;" in the agenda reply, or -1 when the
        /// reply has none.
        /// </summary>
        private int _idAgenda;
        private Agenda _agenda;
        private bool _showCalendar;
        private bool _showAgenda;

        private UnityEngine.GameObject _tareaAsignar;

        [SerializeField]
        private NGUIForm _formGetRecompensas;
        [SerializeField]
        private NGUIForm _formGetAgenda;
        /// <summary>
        /// Gap in local units added to both the horizontal and the vertical step between tiles.
        /// </summary>
        [SerializeField]
        private int _offset;
        [SerializeField]
        private NGUIForm _getIdAgendaForm;
        /// <summary>
        /// Email of the user whose tasks are shown, sent as the last field of each request; the
        /// session user's email is sent separately first.
        /// </summary>
        private string _emailUsuario = "";
        private bool _reordenadas;

        private Coroutine _lastCoroutine;
        // Flask replies leave NetworkManager._LastResponse as "JSON", so the text is kept here.
        private string _respuesta = "";
        /// <summary>
        /// The row step is the anchor sprite's height divided by this plus _offset; a height of 100
        /// and an offset of 10 give 100 / 1.25 + 10 = 90 per row.
        /// </summary>
        private const float FACTOR_BETWEEN_LINES = 1.25f;
        public int CurrentTarea;
        public string EmailUsuario { get => _emailUsuario; set => _emailUsuario = value; }
        public UnityEngine.GameObject TareaAsignar => _tareaAsignar;
        public UnityEngine.GameObject IconoRecompensa => _recompensaPrefab;
        public bool ShowAgenda { get => _showAgenda; set => _showAgenda = value; }
        public bool ShowRecompensas { get => _showRecompensas; set => _showRecompensas = value; }
        public GUITarea LastTarea { get => _lastTarea; set => _lastTarea = value; }
        public int Dia => _dia;
        public int Mes => _mes;
        public Agenda _Agenda => _agenda;

        /// <summary>
        /// Needs LastTarea to have been set first.
        /// </summary>
        public void CompletarLastTarea() {
            _lastTarea.Completar(true, false, null, true);
        }

        private List<UnityEngine.GameObject> listaTareasPort = new List<UnityEngine.GameObject>();
        private List<UnityEngine.GameObject> listaTareasLand = new List<UnityEngine.GameObject>();
        private int _nTareas;
        /// <summary>
        /// The counter rises before layout, so CreateTarea sees a 1-based count and stores _nTareas
        /// - 1 as the tile number. Landscape rows hold _maxTareasLand tiles from Start, portrait
        /// rows hold 2.
        /// </summary>
        public void nuevaTarea(Tarea tarea) {
            _nTareas++;
            UnityEngine.Transform panel;
            UnityEngine.GameObject tareaCreada;
            if (_pantallaLandscape) {
                panel = _panelLandscape.transform;
                tareaCreada = CreateTarea(tarea, panel, _nuevaTareaLand, _xLand, _yLand, _maxTareasLand);
                listaTareasLand.Add(tareaCreada);
            } else {
                panel = _panelPortrait.transform;
                tareaCreada = CreateTarea(tarea, panel, _nuevaTareaPort, _xPort, _yPort, 2);
                listaTareasPort.Add(tareaCreada);
            }
        }
        /// <summary>
        /// Anchor origins that tiles are laid out from, read in Start and Init and restored by
        /// RemoveTareas.
        /// </summary>
        private float _xPort, _yPort, _xLand, _yLand;
        private int _maxTareasLand;
        /// <summary>
        /// With no logged-in user it returns before placing anchors, so the origins and
        /// _maxTareasLand keep their previous values.
        /// </summary>
        protected void Start() {

            if (_sesionManager._Usuario == null)
                return;
            // Anchors start at slot 1 of the span, or slot 3 when IsTEAAF is set: landscape uses
            // eighths, portrait the inherited Colocar with fifths.
            ColocarTareaPred(_nuevaTareaLand, 1 + (_sesionManager._Usuario.IsTEAAF ? 2 : 0), 8);
            Colocar(_nuevaTareaPort, 1 + (_sesionManager._Usuario.IsTEAAF ? 2 : 0), 5);

            _checkTareas = false;
            // Origins are read after the anchors are placed, so they hold the computed positions.
            _xLand = _nuevaTareaLand.transform.localPosition.x;
            _yLand = _nuevaTareaLand.transform.localPosition.y;
            _xPort = _nuevaTareaPort.transform.localPosition.x;
            _yPort = _nuevaTareaPort.transform.localPosition.y;

            float limitX1 = _leftPortPivot.transform.localPosition.x;
            float limitX2 = _rightPivot.transform.localPosition.x;
            // Tiles per landscape row: span width over half the tile sprite width, minus 2. Pivots
            // at -600 and 600 with a sprite width of 200 give 1200 / 100 - 2 = 10.
            _maxTareasLand = (int)((Mathf.Abs(limitX2) + Mathf.Abs(limitX1)) / (_nuevaTareaLand.GetComponentInChildren<UISprite>(true).width / 2)) - 2;
            _showCalendar = false;
            _showRecompensas = false;
            ShowAgenda = false;
        }

        /// <summary>
        /// Sets x to x1 + (|x2| + |x1|) * posicion / divisiones and keeps y and z. With x1 -600, x2
        /// 600 and 1 of 8, x is -600 + 150 = -450.
        /// </summary>
        private void ColocarTareaPred(UnityEngine.GameObject obj, float posicion, float divisiones) {
            float x2 = _rightPivot.transform.localPosition.x;
            float x1 = _leftPortPivot.transform.localPosition.x;
            float x;
            x = (Mathf.Abs(x2) + Mathf.Abs(x1)) * (posicion / divisiones);
            x = x1 + x;
            obj.transform.localPosition = new Vector3(x, obj.transform.localPosition.y, obj.transform.localPosition.z);
        }

        protected override void OnEnable() {
            base.OnEnable();
        }
        /// <summary>
        /// GameObject GUITarea para Background
        /// </summary>
        private GameObject[] Backgrounds => _pantallaLandscape ? _landBackgrounds : _portBackgrounds;

        [SerializeField]
        private GameObject[] _landBackgrounds;
        [SerializeField]
        private GameObject[] _portBackgrounds;

        /// <summary>
        /// The tiles' panel of the current orientation.
        /// </summary>
        public UnityEngine.Transform PanelTareas => _pantallaLandscape ? _panelLandscape.transform : _panelPortrait.transform; //GameObject de las tareas
        [SerializeField]
        private UnityEngine.GameObject _panelTop;
        public UnityEngine.Transform PanelTop => _panelTop.transform;
        [SerializeField]
        private UnityEngine.GameObject _barraLateral;
        [SerializeField]
        private UnityEngine.GameObject _barraInferior;
        [SerializeField]
        private UnityEngine.GameObject _guiTareaBig;
        public GUITarea BigOne;
        /// <summary>
        /// Starting at index, moves each following tile 50 to the right while it shares a row (same
        /// y) with the tile before it; it stops at the first row change. A negative or out-of-range
        /// index moves nothing. With four tiles in one row and index 1, tiles 2 and 3 move.
        /// </summary>
        private void DesplazarTareas(int index, List<UnityEngine.GameObject> lista) {
            int i = index;
            Debug.LogWarning("Index: " + i + ", " + lista.Count);

            while (i >= 0 && i < lista.Count - 1 && Mathf.Approximately(lista[i].transform.localPosition.y, lista[i + 1].transform.localPosition.y))
            {
                lista[i + 1].transform.localPosition = new Vector3(lista[i + 1].transform.localPosition.x + 50, lista[i + 1].transform.localPosition.y, lista[i + 1].transform.localPosition.z);
                i++;
            }
        }
        /// <summary>
        /// Needs i of at least 1, since it compares with tile i - 1. A tile on the same row as the
        /// one before moves 50 to the left; a tile that opens a row instead pushes the rest of its
        /// row to the right.
        /// </summary>
        private void DesplazarTareaAtras(int i, List<UnityEngine.GameObject> lista) {
            Debug.Log("********* " + i);
            if (Mathf.Approximately(lista[i].transform.localPosition.y, lista[i - 1].transform.localPosition.y))
                lista[i].transform.localPosition = new Vector3(lista[i].transform.localPosition.x - 50, lista[i].transform.localPosition.y, lista[i].transform.localPosition.z);
            if (i < lista.Count - 1 && !Mathf.Approximately(lista[i].transform.localPosition.y, lista[i - 1].transform.localPosition.y))
                DesplazarTareas(i, lista);
        }
        GUITarea[] GUITareas => _pantallaLandscape ? _landTareas : _portTareas;
        /// <summary>
        /// The new tile takes the anchor's position and is parented to padre. A tile is current
        /// only if its task is neither completed nor cancelled and no earlier tile has claimed
        /// _currentTask, which stores the task's Orden; callers reset it to -1 before a pass.
        /// </summary>
        private UnityEngine.GameObject CreateTarea(Tarea tarea, UnityEngine.Transform padre, UnityEngine.GameObject agregarTarea, float xOrigen, float yOrigen, int maxTareas) {
            UnityEngine.GameObject go = Instantiate(_iconoTarea, padre);
            GUITarea guiTarea = go.GetComponent<GUITarea>();
            if (tarea._Completada || tarea._Cancelada) {
                guiTarea.TareaActual = false;
            } else {
                if (_currentTask == -1) {
                    guiTarea.TareaActual = true;
                    _currentTask = tarea._Orden;
                } else {
                    guiTarea.TareaActual = false;
                }
            }
            // The column step is half the sprite width plus _offset; a width of 200 and an offset
            // of 10 give 110.
            int FACTOR_FOR_MORE_TASKS=2;
            UnityEngine.Vector3 position = agregarTarea.transform.localPosition;
            go.transform.localPosition = new Vector3(position.x, position.y, position.z);
            // The new tile takes the anchor's old place, and the anchor moves on to the next slot.
            // When the count is an exact multiple of the row limit, the anchor returns to column
            // xOrigen one row lower. Example: with maxTareas 2 and _nTareas 2, the anchor drops one
            // row to yOrigen - (height / 1.25 + _offset). The anchor is hidden by then, so its sprite
            // is looked up among inactive objects.
            if (_nTareas % maxTareas == 0 && _nTareas >= maxTareas) {
                float vy = yOrigen - (agregarTarea.GetComponentInChildren<UISprite>(true).height / FACTOR_BETWEEN_LINES + _offset) * (_nTareas / maxTareas);
                agregarTarea.transform.localPosition = new Vector3(xOrigen, vy, agregarTarea.transform.localPosition.z);
            } else {
                // Column is _nTareas % maxTareas and row is _nTareas / maxTareas. With maxTareas
                // 2, _nTareas 3, a column step of 110 and a row step of 90, the anchor goes to
                // xOrigen + 110, yOrigen - 90.
                float vx = xOrigen + (agregarTarea.GetComponentInChildren<UISprite>(true).width / FACTOR_FOR_MORE_TASKS + _offset) * (_nTareas % maxTareas);
                float vy;
                if ((_nTareas / maxTareas) > 0) { 
                    vy = yOrigen - (agregarTarea.GetComponentInChildren<UISprite>(true).height / FACTOR_BETWEEN_LINES + _offset) * (_nTareas / maxTareas);
                }
                else { 
                    // This branch runs only when the quotient is 0, so vy is always yOrigen here.
                    vy = yOrigen - (agregarTarea.GetComponentInChildren<UISprite>(true).height) * (_nTareas / maxTareas);
                }
                agregarTarea.transform.localPosition = new Vector3(vx, vy, agregarTarea.transform.localPosition.z);
            }
            // Zero-based, while _nTareas counts tiles from 1.
            guiTarea._NumTarea = _nTareas - 1;
            guiTarea.Orden = tarea._Orden;
            guiTarea._Tarea = tarea;
            // The pictogram's parent sprite is hidden and the pictogram itself shown.
            guiTarea.Pictograma.transform.parent.GetComponent<UISprite>().enabled = false;
            guiTarea.Pictograma.enabled = true;

            string nombre = tarea._Nombre;
            // A null, empty or "Sin nombre" name shows as a blank label.
            if (nombre == null || nombre == "Sin nombre" || nombre.Length == 0) {
                nombre = "";
            }
            guiTarea._Nombre.text = nombre;
            // Hour and minute are padded to two digits, so 9:05 shows as "09:05" and midnight
            // becomes "00:00", which is shown as blank.
            string hora = (tarea._HoraInicio.Hour < 10) ? "0" + tarea._HoraInicio.Hour : tarea._HoraInicio.Hour.ToString();
            string minutos = (tarea._HoraInicio.Minute < 10) ? "0" + tarea._HoraInicio.Minute : tarea._HoraInicio.Minute.ToString();
            string finalTime = string.Format("{0}:{1}", hora, minutos);
            if (finalTime == "0:00" || finalTime == "0:0" || finalTime == "00:00") {
                finalTime = "";
            }

            guiTarea._HoraInicio.text = finalTime;
            hora = (tarea._HoraFin.Hour < 10) ? "0" + tarea._HoraFin.Hour : tarea._HoraFin.Hour.ToString();
            minutos = (tarea._HoraFin.Minute < 10) ? "0" + tarea._HoraFin.Minute : tarea._HoraFin.Minute.ToString();
            guiTarea.gameObject.SetActive(true);
            guiTarea.enabled = true;
            finalTime = string.Format("{0}:{1}", hora, minutos);
            if (finalTime == "0:00" || finalTime == "0:0" || finalTime == "00:00") {
                finalTime = "";
            }
            guiTarea._HoraFin.text = finalTime;
            // The pictogram is drawn here and drawn again by InitAux after rewards are applied.
            guiTarea.GetComponent<ImageDecoder>().RenderImage(tarea._Pictograma);

            //Comprobamos si tiene recompensa
            if (!tarea._Cancelada && _showRecompensas) {
                guiTarea.MedallaSpriteEnabled = true;
            }
            else {
                guiTarea.MedallaSpriteEnabled = false;
            }
            guiTarea.IsCompartido = tarea._Compartido;
            guiTarea.IsFavorito = tarea._Favorito;
            guiTarea.IsCancelada = tarea._Cancelada;
            guiTarea.IsCompletada = tarea._Completada;
            // The subtask play control is on only when the task has at least one subtask.
            if (tarea._NumeroSubtareas > 0) {
                guiTarea.IsSubtareaPlayActivated = true;
            } else {
                guiTarea.IsSubtareaPlayActivated = false;
            }

            return guiTarea.gameObject;
        }


        /// <summary>
        /// It must run before the view is shown so that Init sends the right user and date.
        /// Clearing Iniciado makes the next OnCambioVista that enables the panel run Init.
        /// </summary>
        public void MostrarUsuario(Usuario usuario, bool showRecompensas = false) {
            _showRecompensas = showRecompensas;
            _emailUsuario = usuario._Email;
            Iniciado = false;
            ShowAgenda = false;
            _showCalendar = false;
            _dia = DateTime.Now.Day;
            _mes = DateTime.Now.Month;
        }
        /// <summary>
        /// RemoveTareas first puts the anchors back at the stored origins, and the origins are then
        /// read again. The day request sends five fields in order: session email, session token,
        /// day, month, viewed email.
        /// </summary>
        public override void Init() {
            base.Init();
            RemoveTareas();
            _xLand = _nuevaTareaLand.transform.localPosition.x;
            _yLand = _nuevaTareaLand.transform.localPosition.y;
            _xPort = _nuevaTareaPort.transform.localPosition.x;
            _yPort = _nuevaTareaPort.transform.localPosition.y;

            NGUIForm form = GetComponent<NGUIForm>();
            form.AddField(_sesionManager._Usuario._Email);
            form.AddField(_sesionManager._Sesion);
            form.AddField(_dia.ToString());
            form.AddField(_mes.ToString());
            form.AddField(_emailUsuario);
            // Cleared before sending, so InitAux never parses the previous request's text.
            _respuesta = "";
            form.SubmitN(1, true, true, false, false, null, GuardarRespuesta);
            form.ClearFields();
            StartCoroutine(InitAux());
        }
        /// <summary>
        /// Keeps the reply text in _respuesta for InitAux; the day request and the rewards request
        /// both use it.
        /// </summary>
        private void GuardarRespuesta(Response response, object obj = null) {
            _respuesta = response.Text;
        }
        /// <summary>
        /// Runs three requests one after another, each time yielding frames until
        /// _networkManager.Finished, then lays out tiles, applies rewards, reads the agenda id and
        /// picks the "no tasks" art.
        /// </summary>
        private IEnumerator InitAux() {
            //esperamos la get para que todo salga en condiciones
            while (!_networkManager.Finished)
                yield return null;
            Debug.Log("(0) ID = " + _idAgenda);
            CurrentTarea = 1;

            TallaRen.Tabla[] tablas = _parserManager.Parse(_respuesta);
            // foreach casts each parsed table to Tarea. Cancelled tasks are kept only for user
            // type 3 and above.
            foreach (Tarea t in tablas) {
                if (!t._Cancelada || _sesionManager._Usuario._TipoUsuario >= 3)
                    _listaTareas.Add(t);
            }

            // The list is sorted by Tarea's own comparison; tiles are laid out in this order, and
            // that order decides which pending task becomes current.
            _listaTareas.Sort();
            _currentTask = -1;
            foreach (Tarea t in _listaTareas) {
                nuevaTarea(t);
            }
            List<UnityEngine.GameObject> lista = _pantallaLandscape ? listaTareasLand : listaTareasPort;
            DesplazarTareas(_currentTask, lista);

            // The rewards request is sent only when at least one tile exists.
            if (lista.Count > 0) {
                foreach (UnityEngine.GameObject obj in lista) {
                    // Sends one group of four fields per tile (names numbered per group, then total).
                    _formGetRecompensas.AddField(_sesionManager._Usuario._Email);
                    _formGetRecompensas.AddField(_sesionManager._Sesion);
                    _formGetRecompensas.AddField(obj.GetComponent<GUITarea>()._Tarea._Id.ToString());
                    _formGetRecompensas.AddField(_emailUsuario);
                }
                _respuesta = "";
                _formGetRecompensas.SubmitN(lista.Count, false, true, false, false, null, GuardarRespuesta);
                _formGetRecompensas.ClearFields();

                while (!_networkManager.Finished)
                    yield return null;

                // The reply is read as RecompensaUsuario entries, matched to tiles by Orden.
                tablas = _parserManager.Parse(_respuesta);

                // Each tile's reward image is turned off first; when several rewards share an
                // Orden, the last one's id and name stay.
                foreach (UnityEngine.GameObject t in lista) {
                    t.GetComponent<GUITarea>().RecompensaTexureEnabled = false;
                    foreach (RecompensaUsuario r in tablas) {
                        if (t.GetComponent<GUITarea>()._Tarea._Orden == r.Orden) {
                            t.GetComponent<GUITarea>().RecompensaTexureEnabled = true;
                            t.GetComponent<GUITarea>()._IDRecompensa = r.IDRecompensa;
                            t.GetComponent<GUITarea>().RecompensaName = r.NombreRecompensa;
                            t.GetComponent<GUITarea>().RenderRecompensa(r.ImagenRecompensa);
                        }
                    }
                    t.GetComponent<ImageDecoder>().RenderImage(t.GetComponent<GUITarea>()._Tarea._Pictograma);
                }
            }

            // The agenda request sends the same five fields as Init, and its reply is read from
            // _LastResponse rather than through a callback.
            _getIdAgendaForm.AddField(_sesionManager._Usuario._Email);
            _getIdAgendaForm.AddField(_sesionManager._Sesion);
            _getIdAgendaForm.AddField(_dia.ToString());
            _getIdAgendaForm.AddField(_mes.ToString());
            _getIdAgendaForm.AddField(_emailUsuario);
            _getIdAgendaForm.SubmitN(1, true);
            _getIdAgendaForm.ClearFields();
            //esperamos la get para que nos llegue todo
            while (!_networkManager.Finished)
                yield return null;
            ParseId(_networkManager._LastResponse);

            // The anchors are hidden after layout; CreateTarea reaches their sprite through an
            // inactive-inclusive lookup.
            _nuevaTareaLand.gameObject.SetActive(false);
            _nuevaTareaPort.gameObject.SetActive(false);
            // With no tasks, the label and texture for the current orientation are shown and
            // _checkTareas stays false, so CheckTareas keeps polling.
            if (_listaTareas.Count == 0) {//GET devuelve vacío
                _checkTareas = false;
                if (_pantallaLandscape) {
                    _sinTareasLand.enabled = true;
                    _textureSinTareasLand.enabled = true;
                    _textureSinTareasPort.enabled = false;
                    _sinTareasPort.enabled = false;
                } else {
                    _sinTareasPort.enabled = true;
                    _sinTareasLand.enabled = false;
                    _textureSinTareasLand.enabled = false;
                    _textureSinTareasPort.enabled = true;
                }
            } else {
                _checkTareas = true;
                _sinTareasLand.enabled = false;
                _sinTareasPort.enabled = false;
                _textureSinTareasLand.enabled = false;
                _textureSinTareasPort.enabled = false;
            }
        }
        

        /// <summary>
        /// Filled by ParseId when it is called with lista set.
        /// </summary>
        private List<int> _listaIDTareas = new List<int>();
        private List<int> _listaPosicionesTareas = new List<int>();
        /// <summary>
        /// Orden of the current task, or -1 when no tile is pending.
        /// </summary>
        private int _currentTask = -1;
        /// <summary>
        /// Rescans the current orientation's tiles in list order. The first tile neither completed
        /// nor cancelled becomes current and every other tile is cleared. For tiles [done, pending
        /// A, pending B], A becomes current and DesplazarTareaAtras runs on index 1.
        /// </summary>
        public void ChangeCurrentTask() {
            List<UnityEngine.GameObject> lista = _pantallaLandscape ? listaTareasLand : listaTareasPort;
            _currentTask = -1;
            GUITarea g;
            foreach (UnityEngine.GameObject tarea in lista) {
                g = tarea.GetComponent<GUITarea>();
                if (!g.IsCompletada && !g.IsCancelada) {
                    if (_currentTask == -1) {
                        g.TareaActual = true;
                        _currentTask = g._Tarea._Orden;
                        // The tile's place in the list, not its Orden, is the index; the first
                        // tile has no tile before it to move back to.
                        if (lista.IndexOf(tarea) > 0)
                            DesplazarTareaAtras(lista.IndexOf(tarea), lista);
                    } else {
                        g.TareaActual = false;
                    }
                } else
                    if (g.TareaActual) {
                    g.TareaActual = false;
                }
            }
        }

        
        /// <summary>
        /// The panel also stays enabled when moving to SubtareasHoy while it was already enabled.
        /// </summary>
        public override void OnCambioVista() {
            _panel.enabled = (_guiManager.VistaActual == _Vista || (_panel.enabled && _guiManager.VistaActual == Vista.SubtareasHoy));
            //Comprobaciones para no ejecutar cuando viene de ModosSubTareas.OnSelected y sean iguales la última vista y nueva
            // || esta comprobación lo cambia de Init
            SetMenuElementsEnabled(_panel.enabled);

            if (GetComponent<CheckOrientation>())
                GetComponent<CheckOrientation>().Reset();

            if (_guiManager.VistaActual == Vista.Hoy && _guiManager.PantallaActual == Pantalla.Principal) {
                // Hides every bottom-bar button whose enum value is below None.
                for (int i = 0; i < (int)BarraIndex.None; ++i) {
                    BarraInferior.GetComponent<BarraInferior>().Mostrar((BarraIndex)i, false);
                }
            }

            if (Panel.enabled) {
                _sinTareasLand.enabled = false;
                _sinTareasPort.enabled = false;
                _textureSinTareasLand.enabled = false;
                _textureSinTareasPort.enabled = false;
                _nuevaTareaLand.gameObject.SetActive(false);
                _nuevaTareaPort.gameObject.SetActive(false);

                GetComponent<CheckOrientation>().Reset();

                // Init runs only once until MostrarUsuario or Volver clears Iniciado.
                if (!Iniciado) {
                    Init();
                    Iniciado = true;
                }
                SelectRecompensa = false;

                bool mostrarVolver = _guiManager.HayVistasAnteriores;

                //Volver
                if (_sesionManager._Usuario._TipoUsuario > 2) {
                    // Polling runs only for user types above 2; the handle is kept so the
                    // coroutine can be stopped when the panel is disabled.
                    _lastCoroutine = StartCoroutine(CheckTareas());
                }
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Volver, mostrarVolver);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Pictograma, false);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Nombre, false);
                // Cancelar and Confirmar show only when DataChanged is set.
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Cancelar, DataChanged);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Confirmar, DataChanged);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Favorito, false);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.AsignarUsuario, false);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.CrearGrupo, false);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Compartido, false);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Refresco, false);
                
            } else {
                if (_lastCoroutine != null)
                    StopCoroutine(_lastCoroutine);
            }
        }

        /// <summary>
        /// Waits 60 seconds first, then polls once a minute while no tasks have loaded and the
        /// panel is enabled, with the loop condition checked after each wait. It sends the current
        /// date rather than _dia and _mes.
        /// </summary>
        private IEnumerator CheckTareas() {
            NGUIForm form = GetComponent<NGUIForm>();
            yield return new WaitForSeconds(60.0f);

            //espera a notifCheckDay
            while (!_checkTareas && Panel.enabled) {
                form.ClearFields();
                form.AddField(_sesionManager._Usuario._Email);
                form.AddField(_sesionManager._Sesion);
                form.AddField(DateTime.Now.Day.ToString());
                form.AddField(DateTime.Now.Month.ToString());
                // The viewed user's email goes last, as in Init.
                form.AddField(_emailUsuario);
                // The reply is taken by this request's own handler: the notify buffer is shared with
                // the main screen's polling, whose reply may land first.
                string resp = null;
                form.SubmitN(1, true, true, true, false, null, (response, obj) => resp = response.Text);
                form.ClearFields();

                // Yields frames until this request's reply has come.
                while (resp == null) {
                    yield return null;
                }

                // A reply with "OK" and at least one parsed table rebuilds the view; setting the
                // flag here ends the loop.
                if (resp.Contains("OK") && _parserManager.Parse(resp).Length != 0) {
                    Init();
                    _checkTareas = true;
                }

                yield return new WaitForSeconds(60.0f);
            }
        }

        /// <summary>
        /// Resets the counter so that layout starts again at the first slot. Only the current
        /// orientation's instantiated tiles are destroyed; the other orientation's list is left as
        /// it is.
        /// </summary>
        private void RemoveTareas() {
            _nTareas = 0;
           
            // Backgrounds must have at least as many entries as GUITareas, or the loop throws
            // IndexOutOfRangeException.
            for (int i = 0; i < GUITareas.Length; i++) {
                GUITareas[i].gameObject.SetActive(false);
                GUITareas[i].Reset(false);
                Backgrounds[i].SetActive(false);
            }
            BigOne = null;
            // The anchors go back to the origin that the tiles are laid out from.
            _nuevaTareaLand.transform.localPosition = new Vector3(_xLand, _yLand, _nuevaTareaLand.transform.localPosition.z);
            _nuevaTareaPort.transform.localPosition = new Vector3(_xPort, _yPort, _nuevaTareaPort.transform.localPosition.z);
            if (_pantallaLandscape) {
                foreach (UnityEngine.GameObject tarea in listaTareasLand)
                    Destroy(tarea);
                listaTareasLand.Clear();
                _sinTareasLand.enabled = false;
            } else {
                foreach (UnityEngine.GameObject tarea in listaTareasPort)
                    Destroy(tarea);
                listaTareasPort.Clear();
                _sinTareasPort.enabled = false;
            }
            _listaTareasModificadas.Clear();
            _listaTareas.Clear();
            _recompensaPrefab.SetActive(false);
        }

        /// <summary>
        /// Every "ID:&lt;digits&gt;" match is parsed. With lista set, each id is appended to
        /// _listaIDTareas; otherwise _idAgenda takes the last one, so "ID:12 ID:7" gives 7. No
        /// match leaves -1.
        /// </summary>
        protected override void ParseId(string cadena, bool lista = false) {
            base.ParseId(cadena, lista);

            string patron = @"ID:\d+";
            _idAgenda = -1;
            foreach (Match m in Regex.Matches(cadena, patron)) {
                // int.Parse throws OverflowException for a digit run beyond the int range.
                Regex re = new Regex(@"\d+");
                Match matched = re.Match(m.Value);

                if (lista)
                    _listaIDTareas.Add(int.Parse(matched.Value));
                else
                    _idAgenda = int.Parse(matched.Value);

            }
        }

        /// <summary>
        /// Clearing Iniciado makes the view reload the next time it is shown.
        /// </summary>
        public override void Volver() {
            base.Volver();
            Iniciado = false;
            DataChanged = false;
        }

        /// <summary>
        /// Stores the tile for TareaAsignar before opening the reward picker.
        /// </summary>
        public void ShowRecompensa(UnityEngine.GameObject tarea) {
            _tareaAsignar = tarea;
            _guiManager.ShowSelectRecompensa(tarea);
        }

        /// <summary>
        /// Reruns Start to place the anchors again and recompute the landscape row limit.
        /// </summary>
        public override void Reset() {
            base.Reset();
            Start();
        }
    }
}
