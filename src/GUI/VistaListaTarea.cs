/*
 * Shows one of three task lists (history, favourites or shared, chosen by _tipoVentanaLista) as
 * scrollable rows, and lets the user queue favourite, share and archive changes before confirming
 * them. OnCambioVista runs Init once per Iniciado cycle. Init clears old data and posts the user's
 * email and session; InitCallback parses the reply, sorts it, filters it by TextoFiltro and builds
 * one row per match with createTarea, then LoadImages fills in the pictograms. Favorite and
 * Compartidos record toggled rows and Archivar moves a task into _listaArchivadas, and these calls
 * update DataChanged; Cancel, Volver, or a view change with DataChanged set, flip the toggled rows
 * back. Confirm posts the favourite marks, SecondStepConfirmation then posts archived tasks, and
 * FinishConfirmation clears Iniciado on all three list views so they reload next time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System;

namespace TallaRen.GUI
{
    /// <summary>
    /// Each instance serves the single list type set in the inspector, and rows are built only for
    /// the orientation current at load time, under _landscape or _portrait.
    /// </summary>
    public class VistaListaTarea : VistaController
    {
        #region Campos
        [SerializeField] private GameObject _portrait = null;
        [SerializeField] private GameObject _landscape = null;
        [SerializeField] private GameObject _tareaListaLand = null;
        [SerializeField] private GameObject _tareaListaPort = null;
        [SerializeField] private NGUIForm _marcarTareasForm = null;
        [SerializeField] private NGUIForm _marcarTareasFormCompartido = null;
        [SerializeField] private NGUIForm _archivarTareasForm = null;
        [SerializeField] private TipoLista _tipoVentanaLista;
        [SerializeField] private UIScrollView _scrollView;

        /// <summary>
        /// Tasks parsed from the last load, kept sorted; Archivar removes entries from it, so it
        /// can be shorter than what the server returned.
        /// </summary>
        private List<Tarea> _listaTareas = new List<Tarea>();
        /// <summary>
        /// Rows built for each orientation; only the list matching the orientation at build time is
        /// filled, and Refresh, EnableButtons and LoadImages walk it in order.
        /// </summary>
        private List<GameObject> _tareasPortrait = new List<GameObject>();
        private List<GameObject> _tareasLandscape = new List<GameObject>();
        /// <summary>
        /// Rows whose favourite star was toggled but not yet confirmed. A row is listed after an
        /// odd number of toggles, and UnFavorite flips each listed row back.
        /// </summary>
        private List<GameObject> _tareasFavPortrait = new List<GameObject>();
        private List<GameObject> _tareasFavLandscape = new List<GameObject>();
        /// <summary>
        /// Rows whose share state was toggled but not yet confirmed; UnCompartido flips each listed
        /// row back.
        /// </summary>
        private List<GameObject> _tareasCompPortrait = new List<GameObject>();
        private List<GameObject> _tareasCompLandscape = new List<GameObject>();

        /// <summary>
        /// Copies of the tasks removed by Archivar, posted to the archive form by
        /// SecondStepConfirmation and emptied by RefreshInit.
        /// </summary>
        private List<Tarea> _listaArchivadas = new List<Tarea>();
        #endregion

        #region Propiedades
        private const int N_ELEMENTOS_LAND = 6;
        private const float N_ELEMENTOS_PORT = 4.5f;
        #endregion

        #region Métodos

        // --------- UTIL ------------

        #region Create tarea
        private GameObject createTarea(Tarea tarea, GameObject tareaLista, Transform padre, float offset)
        {
            // The clone is activated explicitly, so it shows whatever the template's own active
            // state is.
            GameObject fila = UnityEngine.Object.Instantiate(tareaLista, padre);
            fila.SetActive(true);

            GUITarea guiTarea = fila.GetComponent<GUITarea>();
            guiTarea._Nombre.text = tarea._Nombre;

            // Pads hour and minute to two digits: 9:05 gives "09" and "05", so the label reads
            // "09:05". Values of 10 and up go through ToString unchanged.
            string hour = tarea._HoraInicio.Hour < 10 ? "0" + tarea._HoraInicio.Hour : tarea._HoraInicio.Hour.ToString();
            string minute = tarea._HoraInicio.Minute < 10 ? "0" + tarea._HoraInicio.Minute : tarea._HoraInicio.Minute.ToString();
            guiTarea._HoraInicio.text = string.Format("{0}:{1}", hour, minute);

            hour = tarea._HoraFin.Hour < 10 ? "0" + tarea._HoraFin.Hour : tarea._HoraFin.Hour.ToString();
            minute = tarea._HoraFin.Minute < 10 ? "0" + tarea._HoraFin.Minute : tarea._HoraFin.Minute.ToString();
            guiTarea._HoraFin.text = string.Format("{0}:{1}", hour, minute);

            // A task whose start and end both format as 00:00 has both time labels hidden.
            if (guiTarea._HoraInicio.text == "00:00" &&
                guiTarea._HoraFin.text == "00:00")
            {
                guiTarea._HoraInicio.gameObject.SetActive(false);
                guiTarea._HoraFin.gameObject.SetActive(false);
            }

            guiTarea.IsFavorito = tarea._Favorito;    //actualiza el estado de las estrellas
            guiTarea._Tarea = tarea;       //actualiza la referencia a la tarea
            guiTarea.IsHistorial = true;


            // The current user's own tasks, and every task outside the shared list, show their
            // shared state; other users' tasks in the shared list have their share and favourite
            // controls hidden.
            if (tarea._Creador == _sesionManager._Usuario._Email || 
                _tipoVentanaLista != TipoLista.Compartidos)
            {
                guiTarea.IsCompartido = tarea._Compartido;
            }
            else
            {
                guiTarea.Compartir.SetActive(false);
                guiTarea.Fav.SetActive(false);
            }

            // Subtask play is on only when the task reports at least one subtask; a count of zero
            // or below turns it off.
            if(tarea._NumeroSubtareas > 0)
            {
                guiTarea.IsSubtareaPlayActivated = true;
            }
            else
            {
                guiTarea.IsSubtareaPlayActivated = false;
            }


            // The edit button is null-checked here and is disabled while SelectTarea is on.
            if(guiTarea.EditarButtonLista != null)
                guiTarea.EditarButtonLista.enabled = !SelectTarea;

            // These lines run after the branch above. Compartir always ends hidden, Fav follows
            // SelectTarea but stays hidden for others' tasks in the shared list, and IsHistorial
            // replaces the value set earlier.
            guiTarea.Compartir.SetActive(false);
            guiTarea.Fav.SetActive(!SelectTarea && (tarea._Creador == _sesionManager._Usuario._Email || _tipoVentanaLista != TipoLista.Compartidos));
            guiTarea.IsHistorial = _tipoVentanaLista == TipoLista.Historial;

            // Colocar receives each widget with a pair of numbers. Landscape and portrait use
            // different pairs, and the edit button is passed only outside the shared list.
            if (_pantallaLandscape)
            {
                Colocar(guiTarea.Pictograma.gameObject, 1, 80f);
                Colocar(guiTarea._HoraInicio.gameObject, 42, 80f);
                Colocar(guiTarea._HoraFin.gameObject, 42, 80f);
                Colocar(guiTarea._Nombre.gameObject, 30, 80f);
                Colocar(guiTarea.Compartir.gameObject, 50, 80f);
                // In landscape the edit button's first number depends on whether the row has an
                // ArchivarIcon: 66 with it, 62 without.
                if(guiTarea.ArchivarIcon != null)
                {
                    Colocar(guiTarea.ArchivarIcon.gameObject, 62, 80f);
                    if (_tipoVentanaLista != TipoLista.Compartidos)
                    {
                        Colocar(guiTarea.EditarButtonLista.gameObject, 66, 80f);
                    }
                }
                else if(_tipoVentanaLista != TipoLista.Compartidos)
                {
                    Colocar(guiTarea.EditarButtonLista.gameObject, 62, 80f);
                }
                Colocar(guiTarea.Fav, 58, 80f);
                Colocar(guiTarea.Linea.gameObject, 14f, 30f);
                // The divider width is set only in landscape.
                guiTarea.Linea.width = 2048;
            }
            else
            {
                Colocar(guiTarea.Pictograma.gameObject, 4, 30f);
                Colocar(guiTarea._HoraInicio.gameObject, 9, 30f);
                Colocar(guiTarea._HoraFin.gameObject, 9, 30f);
                Colocar(guiTarea._Nombre.gameObject, 15, 31f);
                Colocar(guiTarea.Compartir.gameObject, 20, 30f);
                Colocar(guiTarea.Fav, 24, 30f);
                if(_tipoVentanaLista != TipoLista.Compartidos)
                {
                    Colocar(guiTarea.EditarButtonLista.gameObject, 28f, 30f);
                }
                Colocar(guiTarea.Linea.gameObject, 1f, 2f);
            }

            // Establece el tamaño de la tarea en la lista
            fila.transform.localScale = Vector3.one;
            // Only y changes to offset; the clone keeps the x and z it got from the template.
            fila.transform.localPosition = new Vector3(fila.transform.localPosition.x, offset, fila.transform.localPosition.z);

            // Dragging a row scrolls the UIScrollView found on this view's own transform, which is
            // looked up separately from the _scrollView field.
            fila.GetComponent<UIDragScrollView>().scrollView = transform.GetComponent<UIScrollView>();
            return fila;
        }
        #endregion

        // --------- INIT ------------
        #region Init
        public override void Init()
        {
            // Base initialization runs first. RefreshInit then destroys the current orientation's
            // rows and empties the task and pending lists, so the reply is not appended to stale
            // data.
            base.Init();

            RefreshInit();

            // The view's own form carries the email and then the session. The reply is handled
            // asynchronously by InitCallback, and the fields are cleared right after submitting.
            NGUIForm form = GetComponent<NGUIForm>();
            form.AddField(_sesionManager._Usuario._Email);
            form.AddField(_sesionManager._Sesion);
            form.SubmitN(1, true, true, false, false, null, new ResponseHandler(InitCallback));
            form.ClearFields();
        }

        private void InitCallback(Response response, object obj = null)
        {
            // Returns early if CheckAbortCallback says so, leaving the lists as RefreshInit left
            // them.
            if (CheckAbortCallback()) return;

            // Each parsed item is cast to Tarea; the sort order comes from Tarea's own comparison.
            List<Tarea> tareas = _parserManager.Parse(response.Text, false).Cast<Tarea>().ToList();
           
            foreach (Tarea tarea in tareas)
            {
                _listaTareas.Add(tarea);
            }

            _listaTareas.Sort();

            // Rows start at y -65 and step down 110 each, so the first three sit at -65, -175 and
            // -285. Tasks removed by the filter take no slot.
            float offset = -65;
            int i = 0;
            if (_pantallaLandscape)
            {
                foreach (Tarea tarea in _listaTareas)
                {
                    // The name is lowercased and stripped of accents as TextoFiltro is. An empty
                    // filter shows every task.
                    if (TextoFiltro.Length < 1 ||
                        QuitarTildes(tarea._Nombre.ToLower()).Contains(TextoFiltro))
                    {
                        GameObject fila = createTarea(tarea, _tareaListaLand, _landscape.transform, offset);
                        _tareasLandscape.Add(fila);
                                      
                        // Row buttons are active only in selection mode; EnableButtons reapplies
                        // this on each view change.
                        fila.GetComponent<UIButton>().enabled = SelectTarea;

                        offset -= 110f;
                        i++;
                    }
                }
            }
            else
            {
                foreach (Tarea tarea in _listaTareas)
                {
                    if (TextoFiltro.Length < 1 ||
                        QuitarTildes(tarea._Nombre.ToLower()).Contains(TextoFiltro))
                    {
                        GameObject fila = createTarea(tarea, _tareaListaPort, _portrait.transform, offset);
                        _tareasPortrait.Add(fila);
                       
                        fila.GetComponent<UIButton>().enabled = SelectTarea;

                        offset -= 110f;
                        i++;
                    }
                }
            }

            // Pictograms load in a coroutine after the rows exist, while the scroll view is
            // recomputed and reset straight away.
            StartCoroutine(LoadImages());
            GetComponent<NGUIForm>().ClearFields();

            _scrollView.UpdatePosition();
            _scrollView.ResetPosition();
        }

        IEnumerator LoadImages()
        {
            // If the current view is still the loading view, it switches to this view before the
            // wait.
            if (Manager<GUIManager>.Instance.VistaActual == Vista.Carga)
            {
                Manager<GUIManager>.Instance.VistaActual = _Vista;
            }

            // Waits one frame before touching positions and rendering images.
            yield return null;

            // The parent of the landscape rows is moved to its local origin whenever landscape
            // rows exist, regardless of the current orientation.
            if(_tareasLandscape.Count > 0)
                _tareasLandscape[0].transform.parent.transform.localPosition = Vector3.zero;

            // Each row's ImageDecoder renders the pictogram stored on that row's own task.
            if (_pantallaLandscape)
            {
                for (int i = 0; i < _tareasLandscape.Count; i++)
                {
                    // Carga la imagen del pictograma y la muestra en la tarea
                    _tareasLandscape[i].GetComponent<ImageDecoder>().RenderImage(_tareasLandscape[i].GetComponent<GUITarea>()._Tarea._Pictograma, null);
                }
            }
            else
            {
                for (int i = 0; i < _tareasPortrait.Count; i++)
                {
                    // Carga la imagen del pictograma y la muestra en la tarea
                    _tareasPortrait[i].GetComponent<ImageDecoder>().RenderImage(_tareasPortrait[i].GetComponent<GUITarea>()._Tarea._Pictograma, null);
                }
            }
        }
        #endregion

        // --------- Vistas ------------
        #region Vistas

        public override void OnCambioVista()
        {
            base.OnCambioVista();

            // Does nothing unless the panel is enabled.
            if (Panel.enabled)
            {
                // No inicia la vista si ya esta iniciada
                if (!Iniciado)
                {
                    Init();
                    Iniciado = true;
                }

                // Unconfirmed favourite and share toggles are reverted before the buttons are
                // re-enabled.
                if(DataChanged)
                {
                    UnFavorite();
                    UnCompartido();
                }

                EnableButtons();

                // Back and name are shown, the editing entries are hidden, and refresh is offered
                // only outside selection mode.
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Volver, true, true);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Pictograma, false, true);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Nombre, true, false);

                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Cancelar, false, true);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Confirmar, false, true);

                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Favorito, false, true);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.AsignarUsuario, false, true);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.CrearGrupo, false, true);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Compartido, false, true);

                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Refresco, !SelectTarea, true);

                // The bar title follows the list type; other values leave the title unchanged.
                switch (_tipoVentanaLista)
                {
                    case TipoLista.Historial:
                        BarraInferior.GetComponent<BarraInferior>().Nombre = "Historial Tareas";

                        break;
                    case TipoLista.Favoritos:
                        BarraInferior.GetComponent<BarraInferior>().Nombre = "Tareas Favoritas";
                        break;
                    case TipoLista.Compartidos:
                        BarraInferior.GetComponent<BarraInferior>().Nombre = "Tareas Compartidas";
                        break;
                }
            }
        }
        #endregion

        #region Botones menú
        /// <summary>
        /// Applies SelectTarea to the row buttons of the current orientation only.
        /// </summary>
        private void EnableButtons()
        {
            if (_pantallaLandscape)
            {
                foreach (GameObject tarea in _tareasLandscape)
                {
                    tarea.GetComponent<UIButton>().enabled = SelectTarea;
                }
            }
            else
            {
                foreach (GameObject tarea in _tareasPortrait)
                {
                    tarea.GetComponent<UIButton>().enabled = SelectTarea;
                }
            }
        }

        /// <summary>
        /// Flips IsFavorito back on each pending row of the current orientation, then empties both
        /// orientation lists and clears DataChanged.
        /// </summary>
        private void UnFavorite()
        {
            if (_pantallaLandscape)
            {
                foreach (GameObject tarea in _tareasFavLandscape)
                {
                    tarea.GetComponent<GUITarea>().IsFavorito = !tarea.GetComponent<GUITarea>().IsFavorito;
                }
            }
            else
            {
                foreach (GameObject tarea in _tareasFavPortrait)
                {
                    tarea.GetComponent<GUITarea>().IsFavorito = !tarea.GetComponent<GUITarea>().IsFavorito;
                }
            }
            _tareasFavLandscape.Clear();
            _tareasFavPortrait.Clear();

            DataChanged = false;
        }

        /// <summary>
        /// Does for the share state what UnFavorite does for favourites; it also clears
        /// DataChanged, so calling both leaves it false.
        /// </summary>
        private void UnCompartido()
        {
            if (_pantallaLandscape)
            {
                foreach (GameObject tarea in _tareasCompLandscape)
                {
                    tarea.GetComponent<GUITarea>().IsCompartido = !tarea.GetComponent<GUITarea>().IsCompartido;
                }
            }
            else
            {
                foreach (GameObject tarea in _tareasCompPortrait)
                {
                    tarea.GetComponent<GUITarea>().IsCompartido = !tarea.GetComponent<GUITarea>().IsCompartido;
                }
            }
            _tareasCompLandscape.Clear();
            _tareasCompPortrait.Clear();

            DataChanged = false;
        }

        /// <summary>
        /// Restacks the remaining rows from y 0 downward in steps of 110, closing the gap left by
        /// an archived row: three remaining rows end at 0, -110 and -220.
        /// </summary>
        private void Refresh()
        {
            // Redimensiona las tareas de la lista

            float offset = 0;
            if (_pantallaLandscape)
            {
                foreach (GameObject tarea in _tareasLandscape)
                {
                    tarea.transform.localPosition = new Vector3(tarea.transform.localPosition.x, offset, tarea.transform.localPosition.z);
                    offset = offset - 110f;
                }
            }
            else
            {
                foreach (GameObject tarea in _tareasPortrait)
                {
                    tarea.transform.localPosition = new Vector3(tarea.transform.localPosition.x, offset, tarea.transform.localPosition.z);
                    offset = offset - 110f;
                }
            }

            // This scroll view is the one found among the children, not the _scrollView field.
            GetComponentInChildren<UIScrollView>().UpdatePosition();
        }

        /// <summary>
        /// Hides cancel and confirm and destroys only the current orientation's rows. It also
        /// empties the pending favourite, share and archive lists and the task list, so archived
        /// tasks not yet posted are dropped.
        /// </summary>
        private void RefreshInit()
        {
            BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Cancelar, false, true);
            BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Confirmar, false, true);

            if (_pantallaLandscape)
            {
                // Borra las tareas creadas
                foreach (GameObject tarea in _tareasLandscape)
                {
                    Destroy(tarea);
                }
                _tareasLandscape.Clear();
            }
            else
            {
                // Borra las tareas creadas
                foreach (GameObject tarea in _tareasPortrait)
                {
                    Destroy(tarea);
                }
                _tareasPortrait.Clear();
            }

            _tareasFavLandscape.Clear();
            _tareasFavPortrait.Clear();

            _tareasCompLandscape.Clear();
            _tareasCompPortrait.Clear();

            _listaArchivadas.Clear();
            _listaTareas.Clear();
        }

        #endregion

        #region Favoritos y compartir
        /// <summary>
        /// Toggles the row in the current orientation's pending list; the Contains check keeps
        /// duplicates out. Adding sets DataChanged, and removing the last entry clears it and
        /// returns, while removing one of several leaves it true. Example: toggle A and B to get
        /// [A, B], toggle A to leave [B] with DataChanged true, then toggle B to empty the list and
        /// clear DataChanged.
        /// </summary>
        public void Favorite(GameObject tarea)
        {
            DataChanged = true;

            if (_pantallaLandscape)
            {
                if (_tareasFavLandscape.Contains(tarea))
                {
                    _tareasFavLandscape.Remove(tarea);

                    if (_tareasFavLandscape.Count == 0)
                    {
                        DataChanged = false;
                        return;
                    }
                }
                else
                {
                    _tareasFavLandscape.Add(tarea);
                    DataChanged = true;
                }
            }
            else
            {
                if (_tareasFavPortrait.Contains(tarea))
                {
                    _tareasFavPortrait.Remove(tarea);

                    if (_tareasFavPortrait.Count == 0)
                    {
                        DataChanged = false;
                        return;
                    }
                }
                else
                {
                    _tareasFavPortrait.Add(tarea);
                    DataChanged = true;
                }
            }
        }

        /// <summary>
        /// Applies the same toggle rule as Favorite to the shared lists that UnCompartido later
        /// reverts.
        /// </summary>
        public void Compartidos(GameObject tarea)
        {
            DataChanged = true;

            if (_pantallaLandscape)
            {
                if (_tareasCompLandscape.Contains(tarea))
                {
                    _tareasCompLandscape.Remove(tarea);

                    if (_tareasCompLandscape.Count == 0)
                    {
                        DataChanged = false;
                        return;
                    }
                }
                else
                {
                    _tareasCompLandscape.Add(tarea);
                    DataChanged = true;
                }
            }
            else
            {
                if (_tareasCompPortrait.Contains(tarea))
                {
                    _tareasCompPortrait.Remove(tarea);

                    if (_tareasCompPortrait.Count == 0)
                    {
                        DataChanged = false;
                        return;
                    }
                }
                else
                {
                    _tareasCompPortrait.Add(tarea);
                    DataChanged = true;
                }
            }
        }
        #endregion

        #region Confirmar
        /// <summary>
        /// Posts one entry per pending favourite row, each made of email, session and task id, and
        /// passes the row count to SubmitN. With no pending rows nothing is posted and the archive
        /// step runs at once; otherwise ConfirmCallback starts it.
        /// </summary>
        public override void Confirm()
        {
            base.Confirm();
            // Fields are cleared first so entries from an earlier submit are not sent again.
            NGUIForm form = _marcarTareasForm.GetComponent<NGUIForm>();
            form.ClearFields();

            bool confirm = false;
            if (_pantallaLandscape)
            {
                int num = _tareasFavLandscape.Count;
                confirm = num > 0;

                if (confirm)
                {
                    foreach (var tarea in _tareasFavLandscape)
                    {
                        form.AddField(_sesionManager._Usuario._Email);
                        form.AddField(_sesionManager._Sesion);
                        form.AddField(tarea.GetComponent<GUITarea>()._Tarea._Id.ToString());
                    }
                    form.SubmitN(num, false, true, false, false, null, new ResponseHandler(ConfirmCallback));
                }
            }
            else
            {
                int num = _tareasFavPortrait.Count;
                confirm = num > 0;
                if (confirm)
                {
                    foreach (var tarea in _tareasFavPortrait)
                    {
                        // Portrait reads the email and session through the SesionManager singleton
                        // rather than the _sesionManager field.
                        form.AddField(Manager<SesionManager>.Instance._Usuario._Email);
                        form.AddField(Manager<SesionManager>.Instance._Sesion);
                        form.AddField(tarea.GetComponent<GUITarea>()._Tarea._Id.ToString());
                    }
                    form.SubmitN(num, false, !confirm, false, false, null, new ResponseHandler(ConfirmCallback));
                }
            }

            if(!confirm)
            {
                SecondStepConfirmation();
            }
        }

        /// <summary>
        /// Clears Iniciado on the favourites, history and shared list views and on this one, so
        /// each reloads through Init the next time OnCambioVista finds it enabled.
        /// </summary>
        private void FinishConfirmation()
        {
            (Manager<GUIManager>.Instance.GetVistaController(Vista.FavoritosTareas) as VistaListaTarea).Iniciado = false;
            (Manager<GUIManager>.Instance.GetVistaController(Vista.HistorialTareas) as VistaListaTarea).Iniciado = false;
            (Manager<GUIManager>.Instance.GetVistaController(Vista.CompartidosTarea) as VistaListaTarea).Iniciado = false;
            Iniciado = false;
        }

        /// <summary>
        /// A successful favourite post continues to the archive step. A failed one shows an error
        /// and finishes without archiving, leaving _listaArchivadas filled until the next
        /// RefreshInit.
        /// </summary>
        private void ConfirmCallback(Response response, object obj = null)
        {
            if (NetworkManager.CheckResponse(response))
            {
                SecondStepConfirmation();
            }
            else
            {
                Manager<GUIManager>.Instance.ShowErrorGenerico("Tarea favorita", "No se pudo completar la operación.");
                FinishConfirmation();
            }
        }
        #endregion

        #region Cancelar
        /// <summary>
        /// Reverts pending favourite and share toggles after the base cancel; _listaArchivadas is
        /// not touched here.
        /// </summary>
        public override void Cancel()
        {
            base.Cancel();
            UnFavorite();
            UnCompartido();

            DataChanged = false;
        }
        #endregion

        #region 
        /// <summary>
        /// Reverts toggles the same way as Cancel, after the base back navigation.
        /// </summary>
        public override void Volver()
        {
            base.Volver();
            UnFavorite();
            UnCompartido();

            DataChanged = false;
        }
        #endregion

        /// <summary>
        /// Cambia el sprite del pictograma de la tarea asignada
        /// </summary>
        /// <param name="pic"></param>
        public override void ChangePictograma(GameObject pic)
        {
            /// Cambia imagen del Icono
            _PictogramaCambiar.GetComponentInChildren<UITexture>(true).mainTexture =
                pic.transform.Find("Pictograma").gameObject.GetComponent<UITexture>().mainTexture;
            /// Apaga cuadrado
            _PictogramaCambiar.GetComponent<UISprite>().enabled = false;

            /// Guarda la ruta del pictograma
            _PictogramaCambiar.transform.parent.gameObject.GetComponent<EditarTarea>()._UrlPictograma =
                pic.transform.Find("url").GetComponent<UILabel>().text;
            // The UITexture on the child named Imagen is enabled before the edit view is shown.
            _PictogramaCambiar.transform.Find("Imagen").GetComponent<UITexture>().enabled = true;

            _guiManager.ShowEditTarea();
        }

        /// <summary>
        /// Acts only in landscape. It finds the task by id in _listaTareas, keeps a copy for the
        /// archive post, removes it from the list, destroys its row and restacks the rest with
        /// Refresh. An id that is not found still sets DataChanged and restacks.
        /// </summary>
        public void Archivar(GUITarea guiTarea)
        {
            if(_pantallaLandscape)
            {
                for (int i = 0; i < _listaTareas.Count; i++)
                {
                    if (_listaTareas[i]._Id == guiTarea._Tarea._Id)
                    {
                        // Añade la tarea a la lista de tareas a archivar, 
                        // para que cuando se confirmen los cambios se archive.
                        _listaArchivadas.Add(new Tarea(_listaTareas[i]));

                        // Elimina la tarea de la lista local
                        _listaTareas.RemoveAt(i);
                        // Elimina la tarea de la vista (su fila: con un filtro hay menos filas que tareas)
                        Destroy(guiTarea.gameObject);
                        // Elimina la tarea de la lista de tareas creadas
                        _tareasLandscape.Remove(guiTarea.gameObject);
                        break;
                    }
                }

                DataChanged = true;

                // Redimensiona las tareas restantes
                Refresh();
            }
        }

        /// <summary>
        /// Posts one email, session and id entry per archived task, with the task count; when there
        /// are none it goes straight to FinishConfirmation.
        /// </summary>
        private void SecondStepConfirmation()
        {
            if (_listaArchivadas.Count > 0)
            {
                NGUIForm form = _archivarTareasForm.GetComponent<NGUIForm>();
                form.ClearFields();

                foreach (Tarea tarea in _listaArchivadas)
                {
                    form.AddField(_sesionManager._Usuario._Email);
                    form.AddField(_sesionManager._Sesion);
                    form.AddField(tarea._Id.ToString());
                }

                form.SubmitN(_listaArchivadas.Count, false, true, false, false, null, new ResponseHandler(ArchivadasCallback));
            }
            else
            {
                FinishConfirmation();
            }
        }

        /// <summary>
        /// RefrescarVista runs whether or not the post succeeded; the message shown afterwards
        /// reports the outcome.
        /// </summary>
        private void ArchivadasCallback(Response response, object obj = null)
        {
            RefrescarVista();

            if(NetworkManager.CheckResponse(response))
            {
                Manager<GUIManager>.Instance.ShowMensajeConfirmacion("Tareas archivadas", "Las tareas han sido archivadas correctamente.");
            }
            else
            {
                Manager<GUIManager>.Instance.ShowErrorGenerico("Archivando tareas", "Las tareas no han podido ser archivadas correctamente.");
            }
        }
        #endregion
    }
}
