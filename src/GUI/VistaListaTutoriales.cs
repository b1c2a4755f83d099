/*
 * Shows the signed-in user's agendas as a scrollable list of rows, with one row template for
 * landscape and one for portrait. Init destroys the current orientation's rows and sends the
 * user's email and session through the view's form. InitCallback parses the reply into Agenda
 * records and sorts them. It then creates a row for each agenda that passes the text filter,
 * stacking rows 110 units apart, and starts a coroutine that renders each row's image.
 * OnCambioVista calls Init only while Iniciado is false; on every show it re-applies SelectAgenda
 * to the row buttons and sets up the bottom bar.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TallaRen.GUI {
    public class VistaListaTutoriales : VistaController {
        /// <summary>
        /// Agenda records from the last load, in sorted order; RefreshInit empties it before each
        /// reload.
        /// </summary>
        private List<Agenda> _listaAgendas = new List<Agenda>();
        /// <summary>
        /// Row objects per orientation. A load fills only the list of the orientation active at
        /// that moment, and EnableButtons, LoadImages, Refresh and ShowAgendasToTutorial each walk
        /// only that list.
        /// </summary>
        private List<GameObject> _agendasPortrait = new List<GameObject>();
        private List<GameObject> _agendasLandscape = new List<GameObject>();

        /// <summary>
        /// Row templates cloned by createAgenda; the landscape one is used while _pantallaLandscape
        /// is set.
        /// </summary>
        [SerializeField] private GameObject _agendaListaLand;
        [SerializeField] private GameObject _agendaListaPort;
        [SerializeField] private NGUIForm _removeAgendaTutorialForm;
        /// <summary>
        /// Chooses the bottom-bar title in OnCambioVista; any value other than Historial, Favoritos
        /// or Compartidos leaves the title unchanged.
        /// </summary>
        [SerializeField] private TipoLista _tipoVentanaLista;

        private const int N_ELEMENTOS_LAND = 6;
        private const int N_ELEMENTOS_PORT = 4;
        private bool _fromTutoriales;
        
        private GameObject _deletedTutorial;

        /// <summary>
        /// Clones a row template under padre, fills it from agenda and puts it at height offset.
        /// The date has no zero padding, so day 5 of month 3 becomes "5/3/" followed by the year.
        /// Each child element is passed to Colocar with a different pair of values per orientation,
        /// and in landscape the Linea width is set to 2048.
        /// </summary>
        private GameObject createAgenda(Agenda agenda, GameObject agendaLista, Transform padre, float offset) {
            GameObject go = Instantiate(agendaLista, padre);
            go.SetActive(true);
            GUIAgendaTutorial script = go.GetComponent<GUIAgendaTutorial>();
            script.Nombre.text = agenda._Nombre;
            script.Fecha.text = string.Format("{0}/{1}/{2}", agenda._FechaCreacion.Day.ToString(),
                                      agenda._FechaCreacion.Month.ToString(), agenda._FechaCreacion.Year.ToString());
            script.Agenda = agenda;
            // Template rows (Historias) are picked through their GUIAgenda, which needs the agenda too.
            if (go.GetComponent<GUIAgenda>() != null)
                go.GetComponent<GUIAgenda>()._Agenda = agenda;

            if (_pantallaLandscape) {
                Colocar(script.Imagen.gameObject, 1f, 6f);
                Colocar(script.Nombre.gameObject, 11f, 60f);
                Colocar(script.Fecha.gameObject, 16f, 30f);
                Colocar(script.Ojo.gameObject, 58f, 80f);
                Colocar(script.Eliminiar.gameObject, 62f, 80f);
                Colocar(script.Linea.gameObject, 14f, 30f);
                script.Linea.width = 2048;
            } else {
                Colocar(script.Imagen.gameObject, 7f, 30f);
                Colocar(script.Nombre.gameObject, 11f, 30f);
                Colocar(script.Fecha.gameObject, 11f, 30f);
                Colocar(script.Ojo.gameObject, 19f, 30f);
                Colocar(script.Eliminiar.gameObject, 27f, 30f);
                Colocar(script.Linea.gameObject, 1f, 2f);
            }

            // Visibility depends only on the signed-in user, so every row in one load gets the
            // same eye state.
            if (_sesionManager._Usuario.IsTEA)
                script.Ojo.gameObject.SetActive(false);
            else
                script.Ojo.gameObject.SetActive(true);


            // Scale is reset to one, and only the y coordinate is replaced; the template's x and z
            // are kept.
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = new Vector3(go.transform.localPosition.x, offset, go.transform.localPosition.z);
            // Dragging a row scrolls the UIScrollView on this view's own object.
            go.GetComponent<UIDragScrollView>().scrollView = transform.GetComponent<UIScrollView>();

            return go;
        }

        /// <summary>
        /// Old rows are destroyed before the request goes out, so a reload doesn't leave the
        /// previous rows beside the new ones. The form's fields are cleared right after submitting,
        /// so the next request starts empty.
        /// </summary>
        public override void Init() {
            base.Init();            
            RefreshInit();
            
            NGUIForm form = GetComponent<NGUIForm>();
            form.AddField(_sesionManager._Usuario._Email);
            form.AddField(_sesionManager._Sesion);
            form.SubmitN(1, true, true, false, false, null, InitCallback);
            form.ClearFields();

            // InitCallback copies SelectAgenda into each new row's button, and EnableButtons
            // applies it again on each show.
            if (_Vista == Vista.Historias) {
                SelectAgenda = true;
            }
        }

        /// <summary>
        /// Runs when the agenda request answers, and returns at once if CheckAbortCallback says so.
        /// Every parsed Tabla is cast to Agenda, so an entry of another type throws. Rows start at
        /// -65 and drop 110 each time: the first three matching agendas sit at -65, -175 and -285,
        /// and filtered-out agendas take no slot.
        /// </summary>
        private void InitCallback(Response response, object obj = null) {
            if (CheckAbortCallback()) {
                return;
            }

            Tabla[] values = _parserManager.Parse(response.Text, false);
            foreach (Agenda a in values) {
                _listaAgendas.Add(a);
            }

            // Sorting uses Agenda's own comparison and fixes the top-to-bottom order of the rows.
            _listaAgendas.Sort();

            //PAISAJE            
            float offset = -65f;
            // Index 0 of _menuElements is the portrait container and index 1 the landscape one.
            MenuElement portrait = _menuElements[0];
            MenuElement landscape = _menuElements[1];

            int i = 0;
            if (_pantallaLandscape) {
                foreach (Agenda a in _listaAgendas) {
                    // The name is lowercased and stripped of accents as TextoFiltro is. An empty
                    // filter shows every agenda.
                    if (TextoFiltro.Length < 1 || QuitarTildes(a._Nombre.ToLower()).Contains(TextoFiltro)) {                        
                        GameObject go = createAgenda(a, _agendaListaLand, landscape.transform, offset);
                        _agendasLandscape.Add(go);
                        // Rows get the button state current at load time; EnableButtons brings
                        // them up to date when SelectAgenda changes later.
                        go.GetComponent<UIButton>().enabled = SelectAgenda;
                        offset -= 110f;
                        i++;
                    }
                }
            } else {
                //RETRATO
                foreach (Agenda a in _listaAgendas) {
                    if (TextoFiltro.Length < 1 || QuitarTildes(a._Nombre.ToLower()).Contains(TextoFiltro)) {
                        GameObject go = createAgenda(a, _agendaListaPort, portrait.transform, offset);
                        _agendasPortrait.Add(go);
                        go.GetComponent<UIButton>().enabled = SelectAgenda;
                        offset -= 110f;
                        i++;
                    }
                }
            }

            //Spin up coroutine to deal with delayed download
            StartCoroutine(LoadImages());

            GetComponent<NGUIForm>().ClearFields();
        }

        /// <summary>
        /// In landscape it leaves the loading screen, waits one frame, sets the scrollbar to -0.15
        /// and moves the rows' parent to its local origin before rendering. Portrait goes straight
        /// to rendering, with no frame wait.
        /// </summary>
        IEnumerator LoadImages() {
            if (_pantallaLandscape) {
                //Loading. Es porque las imagenes son mas grandes y tarde mas
                if (GUIManager.Instance.VistaActual == Vista.Carga) {
                    GUIManager.Instance.VistaActual = _Vista;
                }
                yield return null;

                _scrollBarLand.value = -0.15f;
                // The parent is reached through the first row, so an empty or fully filtered list
                // must skip this step.
                if (_agendasLandscape.Count > 0)
                    _agendasLandscape[0].transform.parent.transform.localPosition = Vector3.zero;

                for (int i = 0; i < _agendasLandscape.Count; i++) {
                    // Each row decodes the image stored on its own Agenda, found through the
                    // GUIAgendaTutorial filled in by createAgenda.
                    _agendasLandscape[i].GetComponent<ImageDecoder>().RenderImage(_agendasLandscape[i].GetComponent<GUIAgendaTutorial>().Agenda._Imagen, null);
                }
            } else {
                for (int i = 0; i < _agendasPortrait.Count; i++) {
                    _agendasPortrait[i].GetComponent<ImageDecoder>().RenderImage(_agendasPortrait[i].GetComponent<GUIAgendaTutorial>().Agenda._Imagen, null);
                }
            }
        }
        
        /// <summary>
        /// Only sets flags; the row buttons pick up SelectAgenda on the next OnCambioVista through
        /// EnableButtons.
        /// </summary>
        public void FromTutoriales() {
            SelectAgenda = true;
            _fromTutoriales = true;
        }

        /// <summary>
        /// Init runs only while Iniciado is false, so the list is fetched once until something
        /// resets the flag. Button state and the bottom bar are applied on every show while the
        /// panel is enabled.
        /// </summary>
        public override void OnCambioVista() {
            base.OnCambioVista();

            if (Panel.enabled) {
                if (!Iniciado) {
                    Init();
                    Iniciado = true;
                }

                EnableButtons();

                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Volver, true, true);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Pictograma, false, true);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Nombre, true, false);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Cancelar, false, true);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Confirmar, false, true);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Favorito, false, true);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.AsignarUsuario, false, true);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.CrearGrupo, false, true);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Compartido, false, true);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Refresco, true, true);

                switch (_tipoVentanaLista) {
                    case TipoLista.Historial:
                        BarraInferior.GetComponent<BarraInferior>().Nombre = "Historial Agenda";
                        break;
                    case TipoLista.Favoritos:
                        BarraInferior.GetComponent<BarraInferior>().Nombre = "Agendas Favoritas";
                        break;
                    case TipoLista.Compartidos:
                        BarraInferior.GetComponent<BarraInferior>().Nombre = "Agendas Compartidas";
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Only the rows of the current orientation are updated.
        /// </summary>
        private void EnableButtons() {
            if (_pantallaLandscape) {
                foreach (GameObject go in _agendasLandscape) {
                    go.GetComponent<UIButton>().enabled = SelectAgenda;
                }
            } else {
                foreach (GameObject go in _agendasPortrait) {
                    go.GetComponent<UIButton>().enabled = SelectAgenda;
                }
            }
        }

        /// <summary>
        /// Lays out the current orientation's rows again in list order, starting at 0 and moving
        /// down 110 each time. Unlike InitCallback, the first row goes to 0, not -65.
        /// </summary>
        void Refresh() {
            float offset = 0;

            if (_pantallaLandscape) {
                foreach (GameObject a in _agendasLandscape) {
                    a.transform.localPosition = new Vector3(a.transform.localPosition.x, offset, a.transform.localPosition.z);
                    offset -= 110f;
                }
            } else {
                foreach (GameObject a in _agendasPortrait) {
                    a.transform.localPosition = new Vector3(a.transform.localPosition.x, offset, a.transform.localPosition.z);
                    offset -= 110f;
                }
            }              
        }

        /// <summary>
        /// Unity defers Destroy to the end of the frame, so the lists are emptied at once while the
        /// objects vanish later. Only the current orientation's rows are destroyed, but
        /// _listaAgendas is always cleared.
        /// </summary>
        private void RefreshInit() {
            BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Cancelar, false, true);
            BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Confirmar, false, true);

            if (_pantallaLandscape) {
                foreach (GameObject a in _agendasLandscape) {                    
                    Destroy(a);
                }
                _agendasLandscape.Clear();
            } else {                
                foreach (GameObject a in _agendasPortrait) {                    
                    Destroy(a);
                }
                _agendasPortrait.Clear();
            }
            _listaAgendas.Clear();
        }

        /// <summary>
        /// Passes GUIManager the row objects of the current orientation, not the Agenda records.
        /// </summary>
        public void ShowAgendasToTutorial() {
            _guiManager.ShowAgendasToAdd(_pantallaLandscape ? _agendasLandscape : _agendasPortrait);
        }
    }
}
