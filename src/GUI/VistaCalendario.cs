/*
 * Runs a month-grid calendar screen of 37 NGUI day cells in seven columns. The screen is used to
 * create a calendar, show a stored calendar or show a user's calendar, move between months, place
 * or remove agendas on days, and save the result. OnCambioVista rebuilds the grid whenever
 * Iniciado is false. Init makes the cells and, outside create mode, requests the calendar's
 * entries; the reply goes through InitCallback to UpdateCalendarios, which draws each entry's
 * image on its day cell. _calendarios holds every agenda-on-date entry across all months, but the
 * cells only show iMonth, so GuardarDiasMes copies the cells into the list before a month change
 * and ShowAgendasMes redraws from it afterwards. Confirmar starts a chain of server requests, each
 * callback calling the next: create or update the calendar (deleting recorded agendas first), send
 * the entries, assign tasks to users, then open the history view.
 */
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TallaRen.GUI {
    public class VistaCalendario : VistaController {
        /// <summary>
        /// Local y of the first grid row; ColocarDias moves each later row down from it by one cell
        /// height plus the gaps.
        /// </summary>
        private const int POSICION_ORIGINAL_Y = 190;
        private const int POSICION_MAXIMA_Y = -310;
        /// <summary>
        /// One column per weekday, Monday first (see GetDays); also the period of the column
        /// colours set in Init.
        /// </summary>
        private const int MAX_COLUMNAS = 7;
        /// <summary>
        /// The latest a month can start is Sunday, six cells in, and 6 + 31 days = 37, so every
        /// month fits in the grid.
        /// </summary>
        private const int MAX_DAYS = 37;

        [SerializeField] private GameObject _dayPrefab;
        [SerializeField] private GameObject _padre;
        /// <summary>
        /// dayLabels, days and _anadirLabels are filled by index in Init and each needs at least
        /// MAX_DAYS slots; slot i of each array belongs to the same day object.
        /// </summary>
        [SerializeField] private UILabel[] dayLabels;
        [SerializeField] private GameObject[] days;
        /// <summary>
        /// Weekday header sprites; ColocarDias lays them out before the day cells on the same index
        /// sequence, and Init copies the first one's scale to every cell.
        /// </summary>
        [SerializeField] private UISprite[] weekSprites;
        /// <summary>
        /// Extra spacing added to the fixed 2 units between cells, both across and down.
        /// </summary>
        [SerializeField] private float _offset;
        [SerializeField] private UILabel[] _anadirLabels;

        [SerializeField] private UISprite _nextButton;
        [SerializeField] private UISprite _previousButton;

        [SerializeField] private GameObject _asignarAgendas;
        [SerializeField] private GameObject _asignarUsuario;

        [SerializeField] private NGUIForm _getCalendarioUsuario;
        [SerializeField] private NGUIForm _getCalendarioMostrar;
        [SerializeField] private NGUIForm _getCalendario;
        [SerializeField] private NGUIForm _asignarTareasForm;
        [SerializeField] private NGUIForm _asignarTareasUsuarioForm;
        [SerializeField] private NGUIForm _getTareasForm;
        [SerializeField] private NGUIForm _getSubtareasForm;
        [SerializeField] private NGUIForm _asignarSubtareasForm;

        [SerializeField] private NGUIForm _formUpdateNombreCalendario;
        [SerializeField] private NGUIForm _updateCalendario;
        [SerializeField] private NGUIForm _deleteCalendarioAgenda;
        [SerializeField] private NGUIForm _resubirAgendas;
        [SerializeField] private NGUIForm _getUsuarios;

        /// <summary>
        /// Indexed with i % MAX_COLUMNAS in Init, so it needs at least seven entries; every cell in
        /// a column gets the same colour.
        /// </summary>
        [SerializeField] private List<Color> colores;

        /// <summary>
        /// Agenda ids gathered by GetIds, and by ParseId when it is given a list.
        /// </summary>
        private List<int> _listaId = new List<int>();
        private bool _createCalendar = true;

        /// <summary>
        /// Zero-based index into months for the header text; NextMonth and PreviousMonth wrap it at
        /// 11 and 0 and carry into yearCounter.
        /// </summary>
        private int monthCounter = DateTime.Now.Month - 1;

        private string _userSelected = "";

        /// <summary>
        /// Id of the calendar being shown or edited; ParseId replaces it with the server's id after
        /// a create or update, and every agenda and task request sends it.
        /// </summary>
        private int _idCalendario;

        /// <summary>
        /// Day cells that hold an agenda; task assignment and the subtask wait work on these, and
        /// AddDia keeps each cell in the list once.
        /// </summary>
        private List<GUIDiaCalendar> _listaDiasAsignar = new List<GUIDiaCalendar>();

        /// <summary>
        /// Every agenda-on-date entry of the calendar, for all months and not only the one on
        /// screen; confirmation sends this list to the server.
        /// </summary>
        private List<CalendarioUsuario> _calendarios = new List<CalendarioUsuario>();
        private List<SubtareaDia> _listaSubtareas = new List<SubtareaDia>();
        private List<AgendaEliminada> _agendasEliminadas;
        /// <summary>
        /// Default name kept until the user renames the calendar; CambiarCrearCalendario restores
        /// it.
        /// </summary>
        private string _nombreCalendario = "Sin nombre";

        /// <summary>
        /// Filled by CreateMonths; index 0 is January.
        /// </summary>
        private string[] months;

        [SerializeField] private UILabel headerLabel = null;

        private bool _showCalendar;
        private Usuario _usuarioMostrar = null;
        private Calendario _calendarioMostrar = null;

        /// <summary>
        /// Years added to the current year for the header only; the grid's real year is held in
        /// iMonth.
        /// </summary>
        private int yearCounter = 0;
        /// <summary>
        /// First day of the month on screen; every grid walk starts here and runs while the month
        /// is unchanged.
        /// </summary>
        private DateTime iMonth;
        /// <summary>
        /// Cursor shared by the grid walks; each walk resets it to iMonth and then steps one day at
        /// a time.
        /// </summary>
        private DateTime curDisplay;

        [SerializeField] public GameObject _editar;

        /// <summary>
        /// Emails of a chosen group; null means no group. Where both are checked, UserSelected
        /// takes precedence.
        /// </summary>
        private List<string> _grupoSelected;
        private bool _nombreCambiado = false;
        private List<Agenda> agendas;

        #region PROPIEDADESVISTACONTROLLER
        /// <summary>
        /// Email of a single chosen user; an empty string means none is chosen.
        /// </summary>
        public string UserSelected {
            get { return _userSelected; }
            set {
                _userSelected = value;
                GUIManager.Log("User Selected = " + _userSelected, null);
            }
        }

        public List<string> GrupoSelected {
            get { return _grupoSelected; }
            set { _grupoSelected = value; }
        }

        public Usuario UsuarioMostrar {
            get { return _usuarioMostrar; }
            set { _usuarioMostrar = value; }
        }

        /// <summary>
        /// Setting this also sets DataChanged to the same value and copies the bottom bar's name
        /// into NombreCalendario, so the bar must already hold the wanted name.
        /// </summary>
        public override bool NombreCambiado {
            set {
                _nombreCambiado = value;
                DataChanged = value;
                NombreCalendario = BarraInferior.GetComponent<BarraInferior>().Nombre;
            }
        }
        #endregion

        #region PROPIEDADESVISTACALENDARIO

        public bool ShowCalendar {
            get { return _showCalendar; }
            set {
                _showCalendar = value;
                Debug.Log("ShowCalendar = " + _showCalendar);
            }
        }

        public bool IsCreateCalendar {
            get { return _createCalendar; }
            private set {
                _createCalendar = value;
                Debug.Log("CreandoCalendario = " + _createCalendar);
            }
        }

        /// <summary>
        /// The list is created on first use, so Clear and Add never meet a null list.
        /// </summary>
        private List<AgendaEliminada> AgendasEliminadas {
            get {
                if (_agendasEliminadas == null) {
                    _agendasEliminadas = new List<AgendaEliminada>();
                }
                return _agendasEliminadas;
            }
        }

        public string NombreCalendario {
            get { return _nombreCalendario; }
            set { _nombreCalendario = value; }
        }
        #endregion

        /// <summary>
        /// Create mode is the starting state; in this class only MostrarCalendarioUsuario turns it
        /// off.
        /// </summary>
        private void Start()
        {
            IsCreateCalendar = true;
        }

        /// <summary>
        /// Records a cell that shows an agenda. A cell already in the list (the same object) is not
        /// added again, so redrawing a month does not duplicate it.
        /// </summary>
        public void AddDia(GUIDiaCalendar diaCalendar) {
            GUIManager.Log("Dia asignado: " + diaCalendar.Dia, null);
            if (!_listaDiasAsignar.Contains(diaCalendar)) {
                _listaDiasAsignar.Add(diaCalendar);
            }
        }

        /// <summary>
        /// Switches to "show a user's calendar" mode. Setting Iniciado to false makes the next
        /// OnCambioVista rebuild the grid and fetch that user's data. The calendar shown before is
        /// forgotten; GetCalendarioCallback sets the user's own, if there is one.
        /// </summary>
        public void MostrarCalendarioUsuario(Usuario usuario) {
            _calendarioMostrar = null;
            _usuarioMostrar = usuario;
            UserSelected = usuario._Email;
            Iniciado = false;
            IsCreateCalendar = false;
            ShowCalendar = true;
        }

        /// <summary>
        /// Switches to showing a stored calendar. The user is cleared so that Init takes the
        /// calendar branch, and the calendar's name and id are set at once; Iniciado false makes
        /// the next OnCambioVista rebuild the grid and fetch the calendar.
        /// </summary>
        public void MostrarCalendario(Calendario calendario) {
            _usuarioMostrar = null;
            UserSelected = "";
            _calendarioMostrar = calendario;
            Iniciado = false;
            ShowCalendar = true;
            NombreCalendario = calendario._Nombre;
            _idCalendario = calendario._Id;
        }

        private void ClearAgendasEliminadas() {
            Debug.Log("-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-= ClearAgendasEliminadas");
            AgendasEliminadas.Clear();
        }

        /// <summary>
        /// Leaves any display mode for a blank new calendar. Entries and pending deletions are
        /// dropped and, if the grid already exists, the month on screen is emptied and drawn again.
        /// </summary>
        public void CambiarCrearCalendario() {
            _calendarios.Clear();
            ClearAgendasEliminadas();
            IsCreateCalendar = true;
            ShowCalendar = false;
            if (Iniciado) {
                CleanDays();
                CreateCalendar();
            }
            // The view passes through Carga before CrearCalendario, so CrearCalendario is always
            // entered from another view.
            Manager<GUIManager>.Instance.VistaActual = Vista.Carga;
            Manager<GUIManager>.Instance.VistaActual = Vista.CrearCalendario;

            NombreCalendario = "Sin nombre";
            _idCalendario = 0;
            // The bar name is set before NombreCambiado, whose setter copies the bar name back
            // into NombreCalendario and clears DataChanged.
            BarraInferior.GetComponent<BarraInferior>().Nombre = NombreCalendario;
            NombreCambiado = false;
            _editar.SetActive(false);

            BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.AsignarUsuario, false);

            Debug.Log("CambiarCrearCalendario!!!");
        }

        /// <summary>
        /// Builds a fresh set of MAX_DAYS cells and, outside create mode, asks the server for the
        /// calendar's entries. Remove must run first, because days is overwritten here. The header,
        /// day numbers and layout are left to the callers, which run CreateMonths, CreateCalendar
        /// and ColocarDias after this.
        /// </summary>
        public override void Init() {
            GrupoSelected = null;

            monthCounter = DateTime.Now.Month - 1;
            yearCounter = 0;
            _calendarios.Clear();
            ClearAgendasEliminadas();
            for (int i = 0; i < MAX_DAYS; i++) {
                GameObject go = Instantiate(_dayPrefab, _padre.transform);
                go.SetActive(true);
                go.transform.localScale = weekSprites[0].transform.localScale;

                // Colour by column: cell 9 is in column 9 % 7 = 2, so it takes colores[2], as
                // every Wednesday cell does.
                go.GetComponent<UISprite>().color = colores[i % MAX_COLUMNAS];
                // The agenda image stays hidden until an entry is drawn on the cell.
                go.GetComponentInChildren<UITexture>().enabled = false;

                days[i] = go;
                dayLabels[i] = go.GetComponentInChildren<UILabel>();
                // The prefab needs a child named "+" with a UILabel, the add marker shown on free
                // cells; without that child Find returns null and this line throws.
                _anadirLabels[i] = go.transform.Find("+").GetComponent<UILabel>();
            }

            if(!IsModoEdicionActivated)
            {
                CleanDays();
            }

            // There are three modes. A stored calendar (with no user) is fetched by its id, and a
            // user's calendar is fetched by that user's email. In create mode nothing is fetched,
            // and only the month buttons are enabled.
            if (ShowCalendar && _usuarioMostrar == null) {

                BarraInferior.GetComponent<BarraInferior>().Nombre = _calendarioMostrar._Nombre;

                _getCalendarioMostrar.AddField(_sesionManager._Usuario._Email);
                _getCalendarioMostrar.AddField(_sesionManager._Sesion);
                _getCalendarioMostrar.AddField(_calendarioMostrar._Id.ToString());

                _getCalendarioMostrar.SubmitN(1, true, false, false, false, null, new ResponseHandler(InitCallback));
                // The shared form is emptied right after submitting, so the next request starts
                // with no leftover fields.
                _getCalendarioMostrar.ClearFields();
            } else if (!IsCreateCalendar) {
                _getCalendarioUsuario.AddField(_sesionManager._Usuario._Email);
                _getCalendarioUsuario.AddField(_sesionManager._Sesion);
                _getCalendarioUsuario.AddField(_usuarioMostrar._Email);

                _getCalendarioUsuario.SubmitN(1, true, false, false, false, null, new ResponseHandler(InitCallback));
                _getCalendarioUsuario.ClearFields();
            } else {
                HabilitarBotonesAvanzar(true);
            }
        }

        /// <summary>
        /// Receives the rows of the first fetch. For a user's calendar with at least one row, the
        /// first row's calendar id is used to fetch the calendar itself, with the rows sent along
        /// as obj; otherwise the rows are drawn at once.
        /// </summary>
        private void InitCallback(Response response, object obj = null) {
            if (CheckAbortCallback()) return;

            Tabla[] tablas = _parserManager.Parse(response.Text);
            if (_usuarioMostrar != null && tablas.Length != 0) {
                _getCalendario.AddField(_sesionManager._Usuario._Email);
                _getCalendario.AddField(_sesionManager._Sesion);
                _getCalendario.AddField((tablas[0] as CalendarioUsuario)._IdCalendario.ToString());

                _getCalendario.SubmitN(1, true, false, false, false, tablas, new ResponseHandler(GetCalendarioCallback));
                _getCalendario.ClearFields();
            } else {
                // This branch is also taken when a user has no calendar: with no rows nothing is
                // drawn and _calendarioMostrar stays null.
                CalendarioCallback(null, tablas);
            }
        }

        /// <summary>
        /// The "data" object is wrapped in a one-element array with a "tipo" marker so that the
        /// shared parser can turn it into a Calendario: its name goes to the bar and to
        /// NombreCalendario, as in MostrarCalendario; an edit keeps that name and its favourite state.
        /// </summary>
        private void GetCalendarioCallback(Response response, object obj = null) {
            if (CheckAbortCallback()) return;

            //parse a medias porque sólo me interesa saber el nombre del calendario
            JSONNode node = JSONNode.Parse(response.Text);
            string data = node["data"].ToString();
            string showData = "{\"data\":[" + data + "],\"tipo\":Calendario}";
            GUIManager.Log("RESPONSE = " + response.Text, null);
            GUIManager.Log("DATA1 = " + data, null);
            GUIManager.Log("DATA2 = " + showData, null);
            Tabla[] tablas = _parserManager.Parse(showData, true);
            _calendarioMostrar = tablas[0] as Calendario;
            NombreCalendario = _calendarioMostrar._Nombre;
            BarraInferior.GetComponent<BarraInferior>().Nombre = (tablas[0] as Calendario)._Nombre;

            // obj is the row array that InitCallback handed to SubmitN; the rows are now drawn on
            // the grid.
            CalendarioCallback(null, (Tabla[])obj);
        }

        /// <summary>
        /// obj must be a Tabla array of CalendarioUsuario rows; they are passed on to
        /// UpdateCalendarios.
        /// </summary>
        private void CalendarioCallback(Response response, object obj = null) {
            if (CheckAbortCallback()) return;

            Tabla[] tablas = (Tabla[])obj;

            if (response != null) {
                GUIManager.Log(response.Text, null);
                Tabla[] calendarioTablas = _parserManager.Parse(response.Text);
                if (tablas.Length != 0) {
                    BarraInferior.GetComponent<BarraInferior>().Nombre = (calendarioTablas[0] as Calendario)._Nombre;
                }
            }

            UpdateCalendarios(tablas);
        }

        /// <summary>
        /// For each row, walks the days of iMonth and, on the cell whose date matches, sets the
        /// agenda id, shows and renders the image and records the cell with AddDia. Every row is
        /// kept in _calendarios, even a row for another month, so ShowAgendasMes can draw it after
        /// navigation. _idCalendario ends up holding the last row's calendar id.
        /// </summary>
        private void UpdateCalendarios(Tabla[] tablas) {
            // The foreach casts each row, so a row of any other type throws InvalidCastException.
            foreach (CalendarioUsuario calendarioUsuario in tablas) {
                _idCalendario = calendarioUsuario._IdCalendario;

                curDisplay = iMonth;
                // Example: March 2024 starts on a Friday, so GetDays gives 5 and 1 March is cell
                // 4; 15 March is then cell 4 + 14 = 18, in row 2, column 4.
                int day = GetDays(curDisplay.DayOfWeek);

                int posDay = 0;

                if (day > 0) {
                    posDay = day - 1;
                } else {
                    posDay = day;
                }

                while (curDisplay.Month == iMonth.Month) {
                    if (curDisplay.Day == calendarioUsuario._Dia && curDisplay.Month == calendarioUsuario._Mes && curDisplay.Year == calendarioUsuario._Ano) {

                        days[posDay].GetComponent<GUIDiaCalendar>().IDAgenda = calendarioUsuario._IdAgenda;
                        days[posDay].GetComponentInChildren<UITexture>().enabled = true;
                        days[posDay].GetComponent<ImageDecoder>().RenderImage(calendarioUsuario._Imagen, null);

                        AddDia(days[posDay].GetComponent<GUIDiaCalendar>());
                    }
                    curDisplay = curDisplay.AddDays(1);
                    posDay++;
                }

                _calendarios.Add(calendarioUsuario);
            }

            Debug.Log("++++++++++++ _calendarioMostrar = " + _calendarioMostrar);
            if(_calendarioMostrar != null)
            {
                Debug.Log("++++++++++++ " + _calendarioMostrar._Creador + ", " + Manager<SesionManager>.Instance._Usuario._Email);
            }
            // The edit button only shows in display mode, and only for a calendar the current user
            // created; a user who has no calendar has none to edit.
            _editar.SetActive(ShowCalendar && _calendarioMostrar != null && _calendarioMostrar._Creador == Manager<SesionManager>.Instance._Usuario._Email);
            // List.Sort without a comparer needs CalendarioUsuario to be comparable; otherwise it
            // throws InvalidOperationException when there are two or more entries.
            _calendarios.Sort();
        }

        /// <summary>
        /// Switches the sprite and the UIButton of both month buttons on or off together.
        /// </summary>
        private void HabilitarBotonesAvanzar(bool activar) {
            _previousButton.enabled = activar;
            _previousButton.GetComponent<UIButton>().enabled = activar;
            _nextButton.enabled = activar;
            _nextButton.GetComponent<UIButton>().enabled = activar;
        }

        /// <summary>
        /// Lays out the header sprites and day cells on one seven-column grid between the left
        /// pivot for the current orientation and the right pivot. x grows by (width + offset + 2)
        /// per column from the first column's centre, and y drops from POSICION_ORIGINAL_Y by
        /// (height + offset + 2) per row.
        /// </summary>
        private void ColocarDias() {
            int divisions = MAX_COLUMNAS;
            int i = 0;
            float width = 0;
            float newPositionX = 0;
            int dayWidth = 0;
            // Cell height is fixed; sprites are drawn 2 units smaller, so a sprite is 69 high
            // while its collider is 71.
            int dayHeight = 71;

            // The header label is centred between the two pivots.
            float pivotPositionX;
            // Mejor coger el valor middle de las dos posiciones:
            // http://answers.unity3d.com/questions/358320/ngui-how-to-anchor-an-object-with-relative-position.html
            if (_pantallaLandscape) {
                pivotPositionX = (_leftLandPivot.transform.localPosition.x + _rightPivot.transform.localPosition.x) / 2f;
            } else {
                pivotPositionX = (_leftPortPivot.transform.localPosition.x + _rightPivot.transform.localPosition.x) / 2f;
            }

            float pivotPositionY = _pantallaLandscape ? _leftLandPivot.transform.localPosition.y : _leftPortPivot.transform.localPosition.y;

            // Example: pivots at -700 and 700 give dayWidth 1400 / 7 = 200, sprites 198 wide, and
            // a first column centred at -700 + 100 = -600.
            if (_pantallaLandscape) {
                dayWidth = (int)(_rightPivot.transform.localPosition.x - _leftLandPivot.transform.localPosition.x) / divisions;
                newPositionX = _leftLandPivot.transform.localPosition.x + dayWidth / 2;
            } else {
                dayWidth = (int)((_rightPivot.transform.localPosition.x - _leftPortPivot.transform.localPosition.x) / divisions);
                newPositionX = _leftPortPivot.transform.localPosition.x + dayWidth / 2;
            }
            var newPositionY = POSICION_ORIGINAL_Y;

            headerLabel.transform.localPosition = new Vector3(pivotPositionX, headerLabel.transform.localPosition.y, headerLabel.transform.localPosition.z);
            foreach (UISprite weekSprite in weekSprites) {

                weekSprite.width = dayWidth - 2;
                weekSprite.height = dayHeight - 2;
                // The first cell of each later row takes the first column's x; this gives the same
                // point as the general branch would with column 0.
                if (i % divisions == 0 && i >= divisions) {
                    var newSpriteY = newPositionY - (weekSprite.height + _offset + 2) * (i / divisions);
                    weekSprite.transform.localPosition = new Vector3(newPositionX, newSpriteY, weekSprite.transform.localPosition.z);
                } else {
                    var newSpriteX = newPositionX + (weekSprite.width + _offset + 2) * (i % divisions);
                    float height;
                    if (i / divisions > 0) {
                        height = newPositionY - (weekSprite.height + _offset + 2) * (i / divisions);
                    } else {
                        // On the first row i / divisions is 0, so the row offset is zero either
                        // way.
                        height = newPositionY - (weekSprite.height + 2) * (i / divisions);
                    }
                    weekSprite.transform.localPosition = new Vector3(newSpriteX, height, weekSprite.transform.localPosition.z);
                }
                i++;
            }
            // i is not reset here: with seven header sprites, cell 0 sits at i = 7, which is row
            // 1, column 0.
            foreach (GameObject goDay in days) {
                goDay.GetComponent<UISprite>().width = dayWidth - 2;
                goDay.GetComponent<UISprite>().height = dayHeight - 2;
                if (i % divisions == 0 && i >= divisions) {
                    var newSpriteY = newPositionY - (goDay.GetComponent<UISprite>().height + _offset + 2) * (i / divisions);
                    goDay.transform.localPosition = new Vector3(newPositionX, newSpriteY, goDay.transform.localPosition.z);
                } else {
                    var newSpriteX = newPositionX + (goDay.GetComponent<UISprite>().width + 2 + _offset) * (i % divisions);
                    float height;
                    if (i / divisions > 0) {
                        height = newPositionY - (goDay.GetComponent<UISprite>().height + 2 + _offset) * (i / divisions);
                    } else {
                        height = newPositionY - (goDay.GetComponent<UISprite>().height + 2) * (i / divisions);
                    }
                    goDay.transform.localPosition = new Vector3(newSpriteX, height, goDay.transform.localPosition.z);
                }
                // The collider uses the full cell size, 2 units larger than the drawn sprite in
                // each direction.
                goDay.GetComponent<BoxCollider>().size = new Vector3(dayWidth, dayHeight, 1);
                i++;
            }
        }

        /// <summary>
        /// Fills the Spanish month names, sets iMonth to the first of the current calendar month in
        /// the given year, and writes the header. The header takes its month and year from the
        /// clock, which matches monthCounter and yearCounter as Init resets them.
        /// </summary>
        private void CreateMonths(int year) {
            months = new string[12];

            iMonth = new DateTime(year, DateTime.Now.Month, 1);

            for (int i = 0; i < 12; i++) {
                switch (i + 1) {
                    case 1:
                        months[i] = "Enero";
                        break;
                    case 2:
                        months[i] = "Febrero";
                        break;
                    case 3:
                        months[i] = "Marzo";
                        break;
                    case 4:
                        months[i] = "Abril";
                        break;
                    case 5:
                        months[i] = "Mayo";
                        break;
                    case 6:
                        months[i] = "Junio";
                        break;
                    case 7:
                        months[i] = "Julio";
                        break;
                    case 8:
                        months[i] = "Agosto";
                        break;
                    case 9:
                        months[i] = "Septiembre";
                        break;
                    case 10:
                        months[i] = "Octubre";
                        break;
                    case 11:
                        months[i] = "Noviembre";
                        break;
                    case 12:
                        months[i] = "Diciembre";
                        break;
                }
            }

            headerLabel.text = months[DateTime.Now.Month - 1] + " " + DateTime.Now.Year;
        }

        /// <summary>
        /// For cells inicio up to fin - 1: shows or hides the cell and always hides its image. The
        /// cell is clickable only when no calendar is shown, and the add marker appears only on
        /// visible cells while creating.
        /// </summary>
        private void HabilitarCasillas(bool casillaEnabled, int inicio, int fin) {
            for (int i = inicio; i < fin; i++) {
                days[i].GetComponent<UISprite>().enabled = casillaEnabled;
                days[i].GetComponentInChildren<UITexture>().enabled = false;
                days[i].GetComponent<UIButton>().enabled = !ShowCalendar;

                _anadirLabels[i].enabled = (casillaEnabled && IsCreateCalendar && !ShowCalendar);
            }
        }

        /// <summary>
        /// Draws iMonth's day numbers. All cells are switched on, then those before the first
        /// weekday and after the last day are switched off, and each day's cell gets its label, day
        /// and month (but not the year). Images end up hidden, so entries must be drawn again
        /// afterwards.
        /// </summary>
        private void CreateCalendar() {
            curDisplay = iMonth;

            HabilitarCasillas(true, 0, days.Length);

            int day = GetDays(curDisplay.DayOfWeek);

            int posDay = 0;

            // GetDays always returns 1 to 7, so posDay is 0 for a month starting on Monday and 6
            // for one starting on Sunday.
            if (day > 0) {
                posDay = day - 1;
                HabilitarCasillas(false, 0, posDay);
            } else {
                posDay = day;
            }

            while (curDisplay.Month == iMonth.Month) {
                dayLabels[posDay].text = curDisplay.Day.ToString();
                days[posDay].GetComponent<GUIDiaCalendar>().Dia = curDisplay.Day;
                days[posDay].GetComponent<GUIDiaCalendar>().Mes = curDisplay.Month;
                curDisplay = curDisplay.AddDays(1);
                posDay++;
            }

            // Example: February 2021 starts on a Monday, so cells 0 to 27 hold its 28 days and
            // cells 28 to 36 are hidden.
            HabilitarCasillas(false, posDay, days.Length);
        }

        /// <summary>
        /// monthCounter and yearCounter only drive the header, while iMonth drives the grid; the
        /// two must move together. The agendas of the month left are kept by date and those of
        /// the new month are redrawn.
        /// </summary>
        public void NextMonth() {
            // Must run before iMonth moves, since GuardarDiasMes stamps the entries with iMonth's
            // month and year.
            GuardarDiasMes();
            monthCounter++;
            if (monthCounter > 11) {
                monthCounter = 0;
                yearCounter++;
            }

            headerLabel.text = months[monthCounter] + " " + (DateTime.Now.Year + yearCounter);
            // CreateCalendar writes labels only inside the new month, so the old numbers are
            // cleared first; otherwise they would remain on the cells outside it.
            ClearLabels();
            iMonth = iMonth.AddMonths(1);
            CreateCalendar();
            ShowAgendasMes();
        }

        /// <summary>
        /// Walks the cells of iMonth and sets any agenda id back to -1, the empty marker, hiding
        /// the image. Cells outside the month keep what they had.
        /// </summary>
        private void CleanDays() {
            curDisplay = iMonth;
            int day = GetDays(curDisplay.DayOfWeek);
            int posDay = 0;
            if (day > 0) {
                posDay = day - 1;
            } else {
                posDay = day;
            }
            while (curDisplay.Month == iMonth.Month) {
                UITexture uiTexture = days[posDay].GetComponentInChildren<UITexture>();

                if (days[posDay].GetComponent<GUIDiaCalendar>().IDAgenda != -1) {
                    days[posDay].GetComponent<GUIDiaCalendar>().IDAgenda = -1;
                    uiTexture.enabled = false;
                }
                curDisplay = curDisplay.AddDays(1);
                posDay++;
            }
        }

        /// <summary>
        /// Keeps each agenda chosen on a day of the month on screen as a dated entry, once.
        /// </summary>
        private void GuardarDiasMes() {
            foreach (GameObject day in days) {
                GUIDiaCalendar dia = day.GetComponent<GUIDiaCalendar>();
                // Only visible cells with an agenda id of 0 or more count, which skips the hidden
                // leading and trailing cells and the -1 marker. An entry with the same agenda,
                // day, month and year is not added twice.
                if (dia.IDAgenda >= 0 && day.GetComponent<UISprite>().enabled && !_calendarios.Exists(c => c._IdAgenda == dia.IDAgenda && c._Dia == dia.Dia && c._Mes == iMonth.Month && c._Ano == iMonth.Year)) {
                    CalendarioUsuario calendarioUsuario = new CalendarioUsuario();
                    // The date is built without zero padding: year 2024, month 3 and day 5 give
                    // "2024-3-5".
                    calendarioUsuario.Init(new Dictionary<string, object> { { "id_agenda", dia.IDAgenda.ToString() }, { "fecha", iMonth.Year + "-" + iMonth.Month + "-" + dia.Dia }, { "id_calendario", _idCalendario.ToString() } });
                    _calendarios.Add(calendarioUsuario);
                }
            }
        }

        /// <summary>
        /// Empties the month's cells, then draws every stored entry whose date falls in iMonth;
        /// each entry drawn also sets _idCalendario. The work grows as the number of entries times
        /// the days in the month.
        /// </summary>
        private void ShowAgendasMes() {
            CleanDays();
            foreach (CalendarioUsuario calendarioUsuario in _calendarios) {
                curDisplay = iMonth;
                int day = GetDays(curDisplay.DayOfWeek);
                int posDay = 0;
                if (day > 0) {
                    posDay = day - 1;
                } else {
                    posDay = day;
                }
                while (curDisplay.Month == iMonth.Month) {
                    UITexture uiTexture = days[posDay].GetComponentInChildren<UITexture>();

                    if (curDisplay.Day == calendarioUsuario._Dia && curDisplay.Month == calendarioUsuario._Mes && curDisplay.Year == calendarioUsuario._Ano) {
                        days[posDay].GetComponent<GUIDiaCalendar>().IDAgenda = calendarioUsuario._IdAgenda;
                        _idCalendario = calendarioUsuario._IdCalendario;
                        uiTexture.enabled = true;
                        days[posDay].GetComponent<ImageDecoder>().RenderImage(calendarioUsuario._Imagen, null);
                    }
                    curDisplay = curDisplay.AddDays(1);
                    posDay++;
                }
            }
        }

        /// <summary>
        /// Monday-first position, from 1 for Monday to 7 for Sunday; the grid walks subtract 1 from
        /// it to get the first cell. Any other value throws.
        /// </summary>
        private int GetDays(DayOfWeek day) {
            switch (day) {
                case DayOfWeek.Monday:
                    return 1;
                case DayOfWeek.Tuesday:
                    return 2;
                case DayOfWeek.Wednesday:
                    return 3;
                case DayOfWeek.Thursday:
                    return 4;
                case DayOfWeek.Friday:
                    return 5;
                case DayOfWeek.Saturday:
                    return 6;
                case DayOfWeek.Sunday:
                    return 7;
                default:
                    throw new Exception("Unexpected DayOfWeek: " + day);
            }
        }

        /// <summary>
        /// Mirrors NextMonth: saves the month's agendas, steps monthCounter back with a wrap from 0
        /// to 11 and one year less, and redraws the grid one month earlier.
        /// </summary>
        public void PreviousMonth() {
            GuardarDiasMes();
            monthCounter--;
            if (monthCounter < 0) {
                monthCounter = 11;
                yearCounter--;
            }
            headerLabel.text = months[monthCounter] + " " + (DateTime.Now.Year + yearCounter);
            ClearLabels();
            iMonth = iMonth.AddMonths(-1);
            CreateCalendar();
            ShowAgendasMes();
        }

        /// <summary>
        /// Clears every day label, including those outside the month.
        /// </summary>
        private void ClearLabels() {
            for (int i = 0; i < dayLabels.Length; i++) {
                dayLabels[i].text = null;
            }
        }

        /// <summary>
        /// Runs on each view change. With the panel on, it places the edit button and, when
        /// Iniciado is false, rebuilds in a fixed order: Remove, Init (cells and data request),
        /// CreateMonths (iMonth), CreateCalendar (numbers) and ColocarDias (layout). It then sets
        /// which bottom-bar buttons are shown.
        /// </summary>
        public override void OnCambioVista() {
            base.OnCambioVista();
            if (Panel.enabled)
            {
                _editar.SetActive(ShowCalendar);
                _editar.transform.localPosition = new Vector3(350,295.3f,0);
                // Creating a calendar, or having unsaved changes, always turns edit mode on.
                if ((!ShowCalendar) || DataChanged) {
                    Editar(true);
                }

                if (!Iniciado) {
                    Remove();
                    Init();
                    ClearLabels();
                    CreateMonths(DateTime.Now.Year);
                    CreateCalendar();
                    ColocarDias();
                    Iniciado = true;
                    // Assigned cells are forgotten on a rebuild, because the cells were just
                    // created again.
                    _listaDiasAsignar.Clear();

                    GUIManager.Log("Calendario iniciado ----------------------------------------------------------------", null);
                }
                SelectUsuario = false;
                SelectAgenda = false;

                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Volver);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Pictograma, false);

                if (IsCreateCalendar) {
                    BarraInferior.GetComponent<BarraInferior>().Nombre = NombreCalendario;
                } else {
                    if (ShowCalendar && _usuarioMostrar == null) {
                        BarraInferior.GetComponent<BarraInferior>().Nombre = _calendarioMostrar._Nombre;
                    }
                }
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Nombre, true, (ShowCalendar || IsCreateCalendar));

                // Cancel and confirm appear only while there are unsaved changes.
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Cancelar, DataChanged);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Confirmar, DataChanged);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Favorito, false);

                // Assigning a user is offered only when a shown calendar is in edit mode.
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.AsignarUsuario, ShowCalendar && IsModoEdicionActivated);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.CrearGrupo, false);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Compartido, false);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Refresco, false);

                TurnEditModeOnDays();
            }
            else
            {
                // The edit button is moved far to the side rather than deactivated, so it stays
                // out of sight while the panel is off.
                _editar.transform.localPosition = new Vector3(35000, 295.3f, 0);
            }
        }

        public override void Confirm() {
            base.Confirm();
            Confirmar();
        }

        /// <summary>
        /// Sends the assign-user request with four fields per user: one block for a single chosen
        /// user, or one block per group member, with that count passed to SubmitN. A single user
        /// wins over a group. With neither chosen, it goes straight to task assignment.
        /// </summary>
        public void ConfirmarAsignacionUsuario() {
            NGUIForm formAsignarUsuario = _asignarUsuario.GetComponent<NGUIForm>();

            formAsignarUsuario.ClearFields();

            if (!string.IsNullOrEmpty(UserSelected))
            {
                Debug.Log("(1) *** usuario unico: " + UserSelected);
                formAsignarUsuario.AddField(_sesionManager._Usuario._Email);
                formAsignarUsuario.AddField(_sesionManager._Sesion);
                formAsignarUsuario.AddField(UserSelected);
                formAsignarUsuario.AddField(_idCalendario.ToString());

                _guiManager.VistaActual = Vista.Carga;

                formAsignarUsuario.SubmitN(1, false, true, false, false, null, new ResponseHandler(AsignarTareasCallback));
            }
            else if(GrupoSelected != null)
            {
                _guiManager.VistaActual = Vista.Carga;
                int numPeticiones = _grupoSelected.Count;
                foreach (var userSelected in _grupoSelected)
                {
                    Debug.Log("(2) *** usuario multiple: " + userSelected);
                    formAsignarUsuario.AddField(_sesionManager._Usuario._Email);
                    formAsignarUsuario.AddField(_sesionManager._Sesion);
                    formAsignarUsuario.AddField(userSelected);
                    formAsignarUsuario.AddField(_idCalendario.ToString());
                }
                formAsignarUsuario.SubmitN(numPeticiones, false, true, false, false, null, new ResponseHandler(AsignarTareasCallback));
            }
            else
            {
                AsignarTareasCallback(null, null);
            }
        }

        /// <summary>
        /// Saves the calendar. With no calendar shown, it creates one through this object's own
        /// form; otherwise it updates the shown calendar through Fields2. Both replies lead on to
        /// sending the agendas.
        /// </summary>
        public void Confirmar() {
            Manager<GUIManager>.Instance.VistaActual = Vista.Carga;
            if (!ShowCalendar) {
                //ESTO ES CUANDO ESTÁ CREANDO. SI NO SE PONE CONDICIÓN, DA LA SURINGA
                GUIManager.Log("--------- CONFIRMAR CREACIÓN CALENDARIO!!! ----------", null);

                NGUIForm form = GetComponent<NGUIForm>();
                BarraInferior barraInferior = BarraInferior.GetComponent<BarraInferior>();
                form.AddField(_sesionManager._Usuario._Email);
                form.AddField(_sesionManager._Sesion);

                // A renamed calendar takes the name typed in the bar; otherwise the stored name is
                // used.
                if (_nombreCambiado) {
                    form.AddField(barraInferior.Nombre);
                } else {
                    form.AddField(NombreCalendario);
                }
                // The boolean goes as its text, "True" or "False".
                form.AddField("" + barraInferior.IsFavorito);
                form.AddField(_sesionManager._Usuario._Email);
                form.SubmitN(1, true, false, false, false, null, new ResponseHandler(ConfirmarCreacionCallback));
                form.ClearFields();
            } else {
                //ESTO ES CUANDO ESTÁ EDITANDO
                GUIManager.Log("--------- CONFIRMAR EDICIÓN CALENDARIO!!! ----------", null);

                NGUIForm form = _updateCalendario.GetComponent<NGUIForm>();
                form.Fields2.Clear();
                BarraInferior barraInferior = BarraInferior.GetComponent<BarraInferior>();
                form.Fields2.Add(_idCalendario.ToString());
                form.Fields2.Add(NombreCalendario);
                // Reads _calendarioMostrar, so it must be set in display mode. For a user with no
                // calendar it stays null, and this line throws.
                form.Fields2.Add("" + _calendarioMostrar._Favorito);
                form.Fields2.Add(_sesionManager._Usuario._Email);
                form.Fields2.Add(_sesionManager._Sesion);

                form.SubmitFields2(new ResponseHandler(ConfirmarEdicionCallback));
            }
        }

        /// <summary>
        /// Saves one entry per dated agenda of every month, for example "2024-3-15"; the month on
        /// screen is added to them first.
        /// </summary>
        private void ConfirmarCreacionCallback(Response response, object obj = null) {
            if (CheckAbortCallback()) return;

            _listaSubtareas.Clear();
            // On both the create and the edit path, the response here is the calendar request's
            // own reply. ParseId takes the calendar id from its first OK entry before any agenda
            // is sent.
            ParseId(response.Text, false);

            NGUIForm form = _asignarAgendas.GetComponent<NGUIForm>();

            GuardarDiasMes();
            int fieldCounter = 0;
            Debug.Log("DAYS = " + _calendarios.Count);
            // Each entry adds a block of five fields; fieldCounter counts the blocks and is passed
            // to SubmitN.
            foreach (CalendarioUsuario calendarioUsuario in _calendarios) {
                Debug.Log("ID Agenda: " + calendarioUsuario._IdAgenda, this);
                form.AddField(_sesionManager._Usuario._Email);
                form.AddField(_sesionManager._Sesion);
                form.AddField(calendarioUsuario._IdAgenda.ToString());
                form.AddField(_idCalendario.ToString());
                form.AddField(calendarioUsuario._Fecha);
                fieldCounter++;
            }

            // With no entries no request is sent, and the chain moves on directly.
            if (fieldCounter > 0) {
                form.SubmitN(fieldCounter, false, false, false, false, null, new ResponseHandler(AsignarAgendasCallback));
                form.ClearFields();
            } else {
                AsignarAgendasCallback(null, null);
            }
        }

        /// <summary>
        /// With no user or group chosen, creation ends here; otherwise, and after an edit, tasks
        /// are assigned next (an edit to the users the calendar already has).
        /// </summary>
        private void AsignarAgendasCallback(Response response, object obj = null) {
            if (CheckAbortCallback()) return;

            if (string.IsNullOrEmpty(UserSelected) && GrupoSelected == null && !ShowCalendar) {
                FinalCreacionCalendario();
            } else {
                AsignarTareasCallback(null, null);
            }
        }

        /// <summary>
        /// Decides who gets the tasks: the single user, else the group (the same list object, not a
        /// copy), else the calendar's current users, asked from the server. The list reaches
        /// GetUsuariosCallback either as obj with a null response, or as the server's reply.
        /// </summary>
        private void AsignarTareasCallback(Response response, object obj = null) {
            if (CheckAbortCallback()) return;

            Debug.Log("Asignar tareas!!!! " + UserSelected);

            List<string> usuariosAsignar = new List<string>();
            if ((UserSelected != null && !string.IsNullOrEmpty(UserSelected)) || GrupoSelected != null) {
                if (!string.IsNullOrEmpty(UserSelected)) {
                    usuariosAsignar.Add(UserSelected);
                } else if (GrupoSelected != null) {
                    usuariosAsignar = GrupoSelected;
                }

                GetUsuariosCallback(null, usuariosAsignar);
            } else {
                _getUsuarios.Fields2.Clear();
                _getUsuarios.Fields2.Add(_sesionManager._Usuario._Email);
                _getUsuarios.Fields2.Add(_sesionManager._Sesion);
                _getUsuarios.Fields2.Add(_idCalendario.ToString());

                _getUsuarios.SubmitFields2(new ResponseHandler(GetUsuariosCallback));
                _getUsuarios.Fields2.Clear();
            }
        }

        /// <summary>
        /// Takes the email list from the reply's data array, or from obj when there is no response.
        /// It then queues one seven-field block per entry and per user; for example, 3 entries and
        /// 2 users give 6 blocks. With no blocks it goes straight on.
        /// </summary>
        private void GetUsuariosCallback(Response response, object obj = null) {
            if (CheckAbortCallback()) return;

            List<string> usuariosAsignar = new List<string>();
            if (response != null) {
                JSONNode node = JSONNode.Parse(response.Text);
                for (int i = 0; i < node["data"].Count; i++) {
                    usuariosAsignar.Add((string)node["data"][i]["email"]);
                }
            } else {
                usuariosAsignar = (List<string>)obj;
            }

            _asignarTareasForm.ClearFields();
            int numPeticiones = 0;
            foreach (CalendarioUsuario diaCalendar in _calendarios) {
                foreach (string usuario in usuariosAsignar) {
                    _asignarTareasForm.AddField(_sesionManager._Usuario._Email);
                    _asignarTareasForm.AddField(_sesionManager._Sesion);
                    _asignarTareasForm.AddField(_sesionManager._Usuario._Email);
                    _asignarTareasForm.AddField(usuario);
                    _asignarTareasForm.AddField(_idCalendario.ToString());
                    _asignarTareasForm.AddField(diaCalendar._IdAgenda.ToString());
                    _asignarTareasForm.AddField(diaCalendar._Fecha);
                    numPeticiones++;
                }
            }

            if (numPeticiones > 0) {
                _asignarTareasForm.SubmitN(numPeticiones, false, false, false, false, usuariosAsignar, new ResponseHandler(AsignarTareasUsuarioCallback));
            } else {
                AsignarTareasUsuarioCallback(null, usuariosAsignar);
            }
        }

        /// <summary>
        /// Ends the task-assignment chain with the closing message and the view change.
        /// </summary>
        private void AsignarTareasUsuarioCallback(Response response, object obj = null) {
            if (CheckAbortCallback()) return;

            List<string> usuariosAsignar = (List<string>)obj;

            FinalEdicionCalendario();
        }

        /// <summary>
        /// obj carries the users list on to FinalAsignacionCalendario.
        /// </summary>
        private void SubtareasAsignadasCallback(Response response, object obj = null) {
            if (CheckAbortCallback()) return;

            List<string> usuariosAsignar = (List<string>)obj;

            FinalAsignacionCalendario(usuariosAsignar);
        }

        /// <summary>
        /// Closes a creation that has no user to assign: flags and selections are reset, a
        /// confirmation is shown and the history view opens.
        /// </summary>
        private void FinalCreacionCalendario() {
            Iniciado = false;
            DataChanged = false;
            UserSelected = "";
            _grupoSelected = null;
            _guiManager.ShowMensajeConfirmacion("Calendario creado", "Se ha creado el calendario correctamente.");
            (_guiManager.GetVistaController(Vista.HistorialCalendario) as VistaListaCalendario).Iniciado = false;
            (_guiManager.GetVistaController(Vista.FavoritosCalendario) as VistaListaCalendario).Iniciado = false;
            // Both list views were marked not started just above, so they load the new calendar.
            // The casts yield null, and the assignment throws, if those controllers are not
            // VistaListaCalendario.
            _guiManager.VistaActual = Vista.HistorialCalendario;
        }

        /// <summary>
        /// In edit mode, the per-day task assignment runs for these users first; otherwise the flow
        /// closes at once.
        /// </summary>
        private void FinalAsignacionCalendario(List<string> usuarios) {
            if (IsModoEdicionActivated) {
                ConfirmEdicionAux(usuarios);
            } else {
                FinalEdicionCalendario();
            }
        }

        /// <summary>
        /// Shows a created or an edited message depending on ShowCalendar, opens the history view,
        /// and resets the flags and selections. It also marks this view and both list views for
        /// rebuild. The last check reads VistaActual again, so the delayed refresh runs only when a
        /// list view is current.
        /// </summary>
        private void FinalEdicionCalendario() {
            if (ShowCalendar) {
                _guiManager.ShowMensajeConfirmacion("Calendario editado", "Se ha modificado el calendario correctamente.");
                _guiManager.VistaActual = Vista.HistorialCalendario;
            } else {
                _guiManager.ShowMensajeConfirmacion("Calendario creado", "Se ha creado el calendario correctamente.");
                _guiManager.VistaActual = Vista.HistorialCalendario;
            }
            Iniciado = false;
            (_guiManager.GetVistaController(Vista.HistorialCalendario) as VistaListaCalendario).Iniciado = false;
            (_guiManager.GetVistaController(Vista.FavoritosCalendario) as VistaListaCalendario).Iniciado = false;
            DataChanged = false;
            UserSelected = "";
            _grupoSelected = null;
            if(_guiManager.VistaActual == Vista.HistorialCalendario || _guiManager.VistaActual == Vista.FavoritosCalendario) {
                Manager<GUIManager>.Instance.GetVistaController(Manager<GUIManager>.Instance.VistaActual).RefrescarVistaDelayed();
            }
        }

        /// <summary>
        /// obj is the day cell passed in GetTareas. Each parsed row must be a Tarea; its id and the
        /// task itself are added to the cell, and any task with subtasks flags the cell.
        /// </summary>
        private void GetTareasDiaCallback(Response response, object obj = null) {
            GUIDiaCalendar diaCalendar = (GUIDiaCalendar)obj;
            Tabla[] tareas = _parserManager.Parse(response.Text);
            foreach (Tarea t in tareas) {
                diaCalendar.IDTareas.Add(t._Id);
                diaCalendar.Tareas.Add(t);
                if (t._NumeroSubtareas > 0) {
                    diaCalendar.TieneSubtareas = true;
                }
            }
        }

        /// <summary>
        /// Requests the tasks of the cell's agenda; the cell goes along as obj so the handler knows
        /// where to put them.
        /// </summary>
        private void GetTareas(GUIDiaCalendar dia, ResponseHandler handler) {
            _getTareasForm.AddField(_sesionManager._Usuario._Email);
            _getTareasForm.AddField(_sesionManager._Sesion);
            _getTareasForm.AddField(dia.IDAgenda.ToString());
            _getTareasForm.SubmitN(1, true, false, false, false, dia, handler);
            _getTareasForm.ClearFields();
        }

        /// <summary>
        /// Same pattern for one task's subtasks, again handing the cell to the handler.
        /// </summary>
        private void GetSubtareas(int idTarea, GUIDiaCalendar dia, ResponseHandler handler) {
            _getSubtareasForm.AddField(_sesionManager._Usuario._Email);
            _getSubtareasForm.AddField(_sesionManager._Sesion);
            _getSubtareasForm.AddField(idTarea.ToString());
            _getSubtareasForm.SubmitN(1, true, false, false, false, dia, handler);
            _getSubtareasForm.ClearFields();
        }


        /// <summary>
        /// Queues one seven-field block per assigned cell and per user, with the day and the month
        /// sent as separate fields, and passes the count to SubmitN. With no blocks it moves
        /// straight on to AsignacionEdicionCallback.
        /// </summary>
        private void ConfirmEdicionAux(List<string> usuarios) {
            _listaSubtareas.Clear();
            int fieldCounter = 0;
            foreach (GUIDiaCalendar diaCalendar in _listaDiasAsignar) {
                foreach (string usuario in usuarios) {
                    _asignarTareasUsuarioForm.AddField(_sesionManager._Usuario._Email);
                    _asignarTareasUsuarioForm.AddField(_sesionManager._Sesion);
                    _asignarTareasUsuarioForm.AddField(diaCalendar.IDAgenda.ToString());
                    _asignarTareasUsuarioForm.AddField(usuario);
                    _asignarTareasUsuarioForm.AddField(diaCalendar.Dia.ToString());
                    _asignarTareasUsuarioForm.AddField(diaCalendar.Mes.ToString());
                    _asignarTareasUsuarioForm.AddField(0.ToString());
                    fieldCounter++;
                }
            }

            if (fieldCounter > 0) {
                _asignarTareasUsuarioForm.SubmitN(fieldCounter, false, false, false, false, null, new ResponseHandler(AsignacionEdicionCallback));
                _asignarTareasUsuarioForm.ClearFields();
            } else {
                AsignacionEdicionCallback(null, null);
            }
        }

        /// <summary>
        /// Starts one task request per assigned cell; each reply fills its own cell through
        /// GetTareasDiaCallback.
        /// </summary>
        private void AsignacionEdicionCallback(Response response, object obj = null) {
            if (CheckAbortCallback()) return;

            foreach (GUIDiaCalendar diaCalendar in _listaDiasAsignar) {
                GetTareas(diaCalendar, new ResponseHandler(GetTareasDiaCallback));
            }
        }

        /// <summary>
        /// Checks once per frame, starting after the first yield, until every assigned cell either
        /// has no subtasks or has loaded them. It then closes with AsignarCalendarioCallback.
        /// </summary>
        private IEnumerator WaitForSubtareasUserCoroutine() {
            bool cargadas = false;
            do {
                yield return null;
                for (int i = 0; i < _listaDiasAsignar.Count; i++) {
                    // The scan stops at the first cell still waiting, so the whole list is checked
                    // again on the next frame.
                    cargadas = !_listaDiasAsignar[i].TieneSubtareas || _listaDiasAsignar[i].SubtareasCargadas;
                    if (!cargadas) {
                        break;
                    }
                }
            } while (!cargadas);

            AsignarCalendarioCallback(null, null);
        }

        /// <summary>
        /// Sends the single chosen user and the calendar id through the assign-user form, then
        /// closes through AsignarCalendarioCallback.
        /// </summary>
        private void AsignarUsuarioCallback(Response response, object obj = null) {
            if (CheckAbortCallback()) return;

            NGUIForm formAsignarUsuario = _asignarUsuario.GetComponent<NGUIForm>();

            formAsignarUsuario.ClearFields();

            Debug.Log("usuario unico: " + UserSelected + " " + _idCalendario);
            formAsignarUsuario.AddField(_sesionManager._Usuario._Email);
            formAsignarUsuario.AddField(_sesionManager._Sesion);
            formAsignarUsuario.AddField(UserSelected);
            formAsignarUsuario.AddField(_idCalendario.ToString());
            formAsignarUsuario.SubmitN(1, false, true, false, false, null, new ResponseHandler(AsignarCalendarioCallback));
            formAsignarUsuario.ClearFields();
        }

        /// <summary>
        /// Closing step: shows the modified message, resets Iniciado, DataChanged and the group,
        /// and opens the history view. UserSelected is left as it is.
        /// </summary>
        private void AsignarCalendarioCallback(Response response, object obj = null) {
            if (CheckAbortCallback()) return;

            _guiManager.ShowMensajeConfirmacion("Calendario modificado", "Se ha modificado el calendario correctamente.");
            Iniciado = false;
            DataChanged = false;
            _grupoSelected = null;
            Manager<GUIManager>.Instance.VistaActual = Vista.HistorialCalendario;
        }

        /// <summary>
        /// Adds each cell's agenda id other than 0 to _listaId, without clearing the list first.
        /// </summary>
        private void GetIds() {
            foreach (GameObject day in days) {
                if (day.GetComponent<GUIDiaCalendar>().IDAgenda != 0) {
                    _listaId.Add(day.GetComponent<GUIDiaCalendar>().IDAgenda);
                }
            }
        }

        /// <summary>
        /// Expects a reply such as {"OK":[{"ID":"42"}]}. With lista set, every ID is added to
        /// _listaId; otherwise the first ID sets _idCalendario, here to 42. int.Parse throws on an
        /// ID that is not a number.
        /// </summary>
        protected override void ParseId(string cadena, bool lista) {
            JSONNode jsonNode = JSONNode.Parse(cadena);
            Debug.Log("~~~~~~ " + cadena);
            if (lista) {
                for (int i = 0; i < jsonNode["OK"].Count; i++) {
                    _listaId.Add(int.Parse((string)jsonNode["OK"][i]["ID"]));
                }
            } else {
                _idCalendario = int.Parse((string)jsonNode["OK"][0]["ID"]);
            }
        }

        #region METODOSHIJOS

        /// <summary>
        /// Marks that a user is being picked for this calendar.
        /// </summary>
        public override void AsignarUser() {
            base.AsignarUser();

            SelectUsuario = true;
        }

        public void AsignarAgenda() {
            SelectAgenda = true;
        }

        /// <summary>
        /// Destroys every cell. Unity completes the destruction at the end of the frame, after
        /// which the references left in days compare equal to null.
        /// </summary>
        private void Remove() {
            for (int i = 0; i < MAX_DAYS; i++) {
                Destroy(days[i]);
            }
        }

        /// <summary>
        /// Drops unsaved changes. The grid is rebuilt in the same order as in OnCambioVista and,
        /// outside create mode, Init fetches the stored entries again. Init also empties
        /// _calendarios and the pending deletions, and edit mode is then left.
        /// </summary>
        public override void Cancel() {
            base.Cancel();
            _listaDiasAsignar.Clear();
            Remove();
            Init();
            ClearLabels();
            DataChanged = false;
            CreateMonths(DateTime.Now.Year);
            CreateCalendar();
            ColocarDias();
            Editar(false);
        }

        /// <summary>
        /// Leaving the view forgets the assigned cells and makes the next visit rebuild the grid.
        /// </summary>
        public override void Volver() {
            base.Volver();
            _listaDiasAsignar.Clear();
            Iniciado = false;
        }

        /// <summary>
        /// Destroys the cells and returns to create mode with no calendar shown.
        /// </summary>
        public override void Reset() {
            base.Reset();
            Remove();
            IsCreateCalendar = true;
            ShowCalendar = false;
        }

        /// <summary>
        /// Entering edit mode relabels the edit button; leaving it turns off the button's own edit
        /// state. The user-assign button follows the mode, and then every cell is updated to match.
        /// </summary>
        public override void Editar(bool activar) {
            base.Editar(activar);
            Debug.Log("IsModoEdicionActivated = " + IsModoEdicionActivated);
            if (activar) {
                _editar.GetComponentInChildren<UILabel>(true).text = "Salir";
            }
            else {
                _editar.GetComponentInChildren<ButtonEditarAgenda>(true).ModoEdicion = false;
            }
            BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.AsignarUsuario, activar);
            TurnEditModeOnDays();
        }

        /// <summary>
        /// Cells with an agenda id above 0 are clickable for editing only in edit mode. Other
        /// visible cells show the add marker and are clickable only in edit mode. Hidden and
        /// destroyed cells are skipped.
        /// </summary>
        private void TurnEditModeOnDays() {
            for (int i = 0; i < days.Length; i++) {
                if (days[i] != null) {
                    if (days[i].GetComponent<GUIDiaCalendar>().IDAgenda > 0) {
                        days[i].GetComponent<GUIDiaCalendar>().IsModoEdicionEnabled = IsModoEdicionActivated;
                        days[i].GetComponent<UIButton>().enabled = IsModoEdicionActivated;
                    } else if (days[i].GetComponent<UISprite>().enabled) {
                        _anadirLabels[i].enabled = IsModoEdicionActivated;
                        days[i].GetComponent<UIButton>().enabled = IsModoEdicionActivated;
                        days[i].GetComponent<GUIDiaCalendar>().IsModoEdicionEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds _calendarios from the cells that show an image: each cell's entry takes the
        /// current calendar id, and the cell is recorded. Because the list is cleared first,
        /// entries for months not on screen are not kept.
        /// </summary>
        private void UpdateCalendarios() {
            _calendarios.Clear();
            for (int i = 0; i < days.Length; i++) {
                if ((days[i] != null) && days[i].GetComponentInChildren<UITexture>().enabled) {
                    CalendarioUsuario calendarioUsuario = days[i].GetComponent<GUIDiaCalendar>()._CalendarioUsuario;
                    calendarioUsuario._IdCalendario = _idCalendario;
                    _calendarios.Add(calendarioUsuario);
                    AddDia(days[i].GetComponent<GUIDiaCalendar>());
                }
            }
            _calendarios.Sort();
        }

        /// <summary>
        /// Finds the first entry with the cell's day, month and agenda id (the year is not
        /// compared), records it as deleted for the next update and removes it. DataChanged is set
        /// even when nothing matches.
        /// </summary>
        public void DeleteAgenda(GameObject agendaButton) {
            GUIDiaCalendar guiDiaCalendar = agendaButton.GetComponent<GUIDiaCalendar>();
            int i = 0;
            while (i < _calendarios.Count && (_calendarios[i]._Dia != guiDiaCalendar.Dia || _calendarios[i]._Mes != guiDiaCalendar.Mes || _calendarios[i]._IdAgenda != guiDiaCalendar.IDAgenda)) {
                i++;
            }
            if (i < _calendarios.Count) {
                AgendaEliminada agendaEliminada = new AgendaEliminada(_calendarios[i]._IdAgenda, _calendarios[i]._Fecha);
                AgendasEliminadas.Add(agendaEliminada);
                _calendarios.RemoveAt(i);
            }

            DataChanged = true;
        }

        /// <summary>
        /// After an update, sends one five-field delete block per recorded deleted agenda, passing
        /// the update reply along as obj. With none recorded, it goes straight to sending the
        /// agendas with that reply.
        /// </summary>
        private void ConfirmarEdicionCallback(Response response, object obj = null) {
            _listaSubtareas.Clear();

            NGUIForm form = _deleteCalendarioAgenda.GetComponent<NGUIForm>();
            form.ClearFields();
            int numAgendasEliminadas = AgendasEliminadas.Count;
            if(numAgendasEliminadas > 0)
            {
                foreach (var agendaEliminada in AgendasEliminadas)
                {
                    form.AddField(_idCalendario.ToString());
                    form.AddField(agendaEliminada.ID.ToString());
                    form.AddField(agendaEliminada.Fecha);
                    form.AddField(Manager<SesionManager>.Instance._Usuario._Email);
                    form.AddField(Manager<SesionManager>.Instance._Sesion);
                }
                form.SubmitN(numAgendasEliminadas, false, false, false, false, response, new ResponseHandler(AgendasEliminadasCallback));
            }
            else
            {
                ConfirmarCreacionCallback(response, obj);
            }
        }

        /// <summary>
        /// obj is the update reply kept by ConfirmarEdicionCallback, so ParseId still reads the
        /// calendar id from it.
        /// </summary>
        private void AgendasEliminadasCallback(Response response, object obj = null) {
            if (CheckAbortCallback()) return;

            ConfirmarCreacionCallback((Response)obj);
        }

        /// <summary>
        /// Once the agendas have been sent again, user assignment follows.
        /// </summary>
        private void AgendasResubidasCallback(Response response, object obj = null) {
            if (CheckAbortCallback()) return;

            ConfirmarAsignacionUsuario();
        }
        #endregion
    }
}
