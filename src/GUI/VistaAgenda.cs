using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

namespace TallaRen.GUI
{
    /// <summary>
    /// Agenda editor (CrearAgenda): a grid of task tiles plus the bottom bar's name, picture,
    /// favourite and share. ConfirmarCreacion saves the agenda, then its tasks, then their
    /// subtasks, then deletes the removed subtasks, one request after the other. VistaHoy reuses
    /// the tile grid and this save chain for the agenda it shows.
    /// </summary>
    public class VistaAgenda : VistaController
    {
        #region Campos
        [SerializeField] private GameObject _iconoTarea = null;
        [SerializeField] private GameObject _panelTareas = null;
        [SerializeField] private int _columnas = 4;
        [SerializeField] private float _anchoCelda = 220f;
        [SerializeField] private float _altoCelda = 260f;

        /// <summary>
        /// Nueva agenda: email, sesion, nombre, imagen, favorito, compartido. Responde
        /// {"OK":[{"id":n}]}.
        /// </summary>
        [SerializeField] private NGUIForm _formCrearAgenda = null;

        /// <summary>
        /// Agenda ya guardada: email, sesion, id_agenda, nombre, imagen, favorito, compartido.
        /// </summary>
        [SerializeField] private NGUIForm _formUpdateAgenda = null;

        /// <summary>
        /// Un registro por tarea: email, sesion, id_agenda, id_tarea (0 = nueva), nombre,
        /// pictograma, hora_inicio, hora_fin, orden. Responde {"OK":[{"id":n},...]} en el orden
        /// enviado.
        /// </summary>
        [SerializeField] private NGUIForm _formGuardarTareas = null;

        /// <summary>
        /// Un registro por subtarea: email, sesion, id_tarea, id_subtarea (0 = nueva), nombre,
        /// pictograma, orden. Responde {"OK":[{"id":n},...]} en el orden enviado.
        /// </summary>
        [SerializeField] private NGUIForm _formGuardarSubtareas = null;

        /// <summary>
        /// Un registro por subtarea quitada: email, sesion, id_subtarea.
        /// </summary>
        [SerializeField] private NGUIForm _formEliminarSubtareas = null;

        protected List<GUITarea> _tareas = new List<GUITarea>();
        private List<Subtarea> _subtareasEliminadas = new List<Subtarea>();
        private Agenda _agenda;
        private bool _isMainPictogram;
        private bool _isFavorite;
        private bool _agendaNueva;
        private GameObject _diaAsignar;
        #endregion

        #region Propiedades
        /// <summary>
        /// Null means a new agenda; the first save gives it its id.
        /// </summary>
        public Agenda _Agenda { get => _agenda; set => _agenda = value; }

        public bool IsMainPictogram { set => _isMainPictogram = value; }

        public bool IsFavorite
        {
            set
            {
                _isFavorite = value;
                DataChanged = true;
            }
        }

        /// <summary>
        /// The bar input reports every non-empty change, so the typed name is kept in the agenda
        /// even when another view clears the bar.
        /// </summary>
        public override bool NombreCambiado
        {
            set
            {
                if (value)
                {
                    ModeloAgenda()._Nombre = Barra.Nombre;
                    DataChanged = true;
                }
            }
        }

        protected BarraInferior Barra => BarraInferior.GetComponent<BarraInferior>();

        /// <summary>
        /// Whether the tiles show their "play subtasks" control.
        /// </summary>
        protected virtual bool SubtareasVisibles => true;
        #endregion

        #region Tareas
        /// <summary>
        /// Empty task added from the SelectTarea dialog.
        /// </summary>
        public void NuevaTarea()
        {
            Tarea tarea = new Tarea();
            tarea._Nombre = "Sin nombre";
            tarea._Pictograma = "NULL";
            tarea._HoraInicio = DateTime.Today;
            tarea._HoraFin = DateTime.Today;
            tarea._Creador = _sesionManager._Usuario._Email;
            AñadirTarea(tarea);
            DataChanged = true;
        }

        /// <summary>
        /// Adds a stored task (list pick or template). With nueva the task is saved as a new copy;
        /// otherwise the agenda links the stored task.
        /// </summary>
        public void NuevaTareaHistorial(Tarea tarea, bool nueva)
        {
            if (nueva)
            {
                tarea._Id = 0;
            }
            AñadirTarea(tarea);
            DataChanged = true;
        }

        public void RemoveTareas()
        {
            foreach (GUITarea guiTarea in _tareas)
            {
                if (guiTarea != null)
                {
                    Destroy(guiTarea.gameObject);
                }
            }
            _tareas.Clear();
            _subtareasEliminadas.Clear();
        }

        /// <summary>
        /// Subtasks removed in the subtask editor; they are deleted on the server on save.
        /// </summary>
        public void AddSubtareaEliminada(Subtarea subtarea)
        {
            if (!_subtareasEliminadas.Contains(subtarea))
            {
                _subtareasEliminadas.Add(subtarea);
            }
            DataChanged = true;
        }

        protected GUITarea AñadirTarea(Tarea tarea)
        {
            GameObject go = Instantiate(_iconoTarea, _panelTareas.transform);
            go.SetActive(true);
            go.transform.localScale = Vector3.one;

            GUITarea guiTarea = go.GetComponent<GUITarea>();
            guiTarea._Tarea = tarea;
            guiTarea._Nombre.text = tarea._Nombre;
            guiTarea._HoraInicio.text = Hora(tarea._HoraInicio);
            guiTarea._HoraFin.text = Hora(tarea._HoraFin);
            // The placeholder frame gives way to the picture.
            guiTarea.Pictograma.transform.parent.GetComponent<UISprite>().enabled = false;
            guiTarea.Pictograma.enabled = true;
            guiTarea.IsFavorito = tarea._Favorito;
            guiTarea.IsCompartido = tarea._Compartido;
            guiTarea.IsCompletada = tarea._Completada;
            guiTarea.IsCancelada = tarea._Cancelada;
            guiTarea.IsSubtareaPlayActivated = SubtareasVisibles && tarea._NumeroSubtareas > 0;
            guiTarea.MedallaSpriteEnabled = false;
            go.GetComponentInChildren<ImageDecoder>().RenderImage(tarea._Pictograma);

            // Dragging a tile scrolls this view.
            go.GetComponent<UIDragScrollView>().scrollView = GetComponent<UIScrollView>();

            _tareas.Add(guiTarea);
            Recolocar();
            return guiTarea;
        }

        /// <summary>
        /// Tiles fill the grid row by row in list order; a tile's number and order are its index.
        /// </summary>
        protected void Recolocar()
        {
            for (int i = 0; i < _tareas.Count; i++)
            {
                _tareas[i].transform.localPosition = new Vector3((i % _columnas) * _anchoCelda, -(i / _columnas) * _altoCelda, 0);
                _tareas[i]._NumTarea = i;
                _tareas[i].Orden = i;
            }
        }

        /// <summary>
        /// The dropped tile takes the grid cell nearest to where it was released; the tiles
        /// between its old and new index shift by one.
        /// </summary>
        public override void CambioPosicion(Transform trans)
        {
            base.CambioPosicion(trans);
            GUITarea movida = trans.GetComponent<GUITarea>();
            int origen = _tareas.IndexOf(movida);
            if (origen < 0)
            {
                return;
            }

            int columna = Math.Min(Math.Max((int)Math.Round(trans.localPosition.x / _anchoCelda), 0), _columnas - 1);
            int fila = Math.Max((int)Math.Round(-trans.localPosition.y / _altoCelda), 0);
            int destino = Math.Min(fila * _columnas + columna, _tareas.Count - 1);

            _tareas.RemoveAt(origen);
            _tareas.Insert(destino, movida);
            Recolocar();
            if (destino != origen)
            {
                DataChanged = true;
            }
        }

        /// <summary>
        /// "HH:MM" with zero padding, the form the tile labels and the time picker use.
        /// </summary>
        protected static string Hora(DateTime hora)
        {
            return string.Format("{0:D2}:{1:D2}", hora.Hour, hora.Minute);
        }
        #endregion

        #region Vista
        /// <summary>
        /// Starts an empty agenda. A calendar day waiting for an agenda is kept.
        /// </summary>
        public override void Init()
        {
            base.Init();
            RemoveTareas();
            _agenda = null;
            _isFavorite = false;
            IsModoEdicionActivated = true;
            Barra.Nombre = "Sin nombre";
        }

        public override void OnCambioVista()
        {
            // Computed before the panel changes: true only when this view is being left.
            bool cerrando = Panel.enabled && _guiManager.VistaActual != _Vista;
            base.OnCambioVista();
            if (Panel.enabled)
            {
                MostrarVista();
            }
            else if (cerrando)
            {
                OcultarVista();
            }
        }

        /// <summary>
        /// Every view resets the bar's name and picture, so they are restored from the agenda
        /// each time the editor is shown again.
        /// </summary>
        protected virtual void MostrarVista()
        {
            BarraInferior barra = Barra;
            barra.Mostrar(BarraIndex.Volver, true, true);
            barra.Mostrar(BarraIndex.Pictograma, true, true);
            barra.Mostrar(BarraIndex.Nombre, true, true);
            barra.Mostrar(BarraIndex.Cancelar, DataChanged, true);
            barra.Mostrar(BarraIndex.Confirmar, DataChanged, true);
            barra.Mostrar(BarraIndex.Favorito, true, true);
            barra.Mostrar(BarraIndex.AsignarUsuario, false, true);
            barra.Mostrar(BarraIndex.CrearGrupo, false, true);
            barra.Mostrar(BarraIndex.Compartido, true, true);
            barra.Mostrar(BarraIndex.Refresco, false, true);

            if (!Iniciado)
            {
                // Only an editor opened from the calendar keeps the day it was asked for.
                bool desdeCalendario = _guiManager.PreviousView.Count > 0 && (Vista)_guiManager.PreviousView.Peek() == Vista.CrearCalendario;
                if (!desdeCalendario)
                {
                    _diaAsignar = null;
                }
                Init();
                Iniciado = true;
            }

            barra.IsFavorito = _isFavorite;
            if (_agenda != null)
            {
                barra.Nombre = _agenda._Nombre;
                barra._UrlPictograma = _agenda._Imagen;
                barra.LoadPictograma();
            }
        }

        /// <summary>
        /// Keeps the bar's name and picture in the agenda while another view uses the bar.
        /// </summary>
        protected virtual void OcultarVista()
        {
            BarraInferior barra = Barra;
            if (!string.IsNullOrEmpty(barra.Nombre))
            {
                ModeloAgenda()._Nombre = barra.Nombre;
            }
            if (!string.IsNullOrEmpty(barra._UrlPictograma))
            {
                ModeloAgenda()._Imagen = barra._UrlPictograma;
            }
        }

        private Agenda ModeloAgenda()
        {
            if (_agenda == null)
            {
                _agenda = new Agenda();
                _agenda._Creador = _sesionManager._Usuario._Email;
                _agenda._FechaCreacion = DateTime.Now;
                _agenda._Imagen = "NULL";
            }
            return _agenda;
        }

        /// <summary>
        /// pic has a "url" label child, and either a "Pictograma" child (pictogram bank) or the
        /// uploaded texture in its children (photo). The target is the bar's picture, the task
        /// edit dialog, or a tile, whichever _PictogramaCambiar belongs to.
        /// </summary>
        public override void ChangePictograma(GameObject pic)
        {
            string url = pic.transform.Find("url").GetComponent<UILabel>().text;
            Transform imagen = pic.transform.Find("Pictograma");
            Texture textura = (imagen != null ? imagen.GetComponent<UITexture>() : pic.GetComponentInChildren<UITexture>()).mainTexture;

            UITexture principal = Barra.GetPictograma();
            bool esPrincipal = _PictogramaCambiar != null ? _PictogramaCambiar == principal.transform.parent.gameObject : _isMainPictogram;
            _isMainPictogram = false;
            if (esPrincipal)
            {
                principal.mainTexture = textura;
                principal.enabled = true;
                Barra._UrlPictograma = url;
                ModeloAgenda()._Imagen = url;
                DataChanged = true;
                return;
            }

            if (_PictogramaCambiar == null)
            {
                return;
            }

            Transform padre = _PictogramaCambiar.transform.parent;
            EditarTarea editar = padre != null ? padre.GetComponent<EditarTarea>() : null;
            if (editar != null)
            {
                editar.Pictograma.mainTexture = textura;
                editar.Pictograma.enabled = true;
                editar._UrlPictograma = url;
                _guiManager.ShowEditTarea();
                return;
            }

            foreach (GUITarea guiTarea in _tareas)
            {
                if (guiTarea.Pictograma.transform.parent.gameObject == _PictogramaCambiar)
                {
                    guiTarea.Pictograma.mainTexture = textura;
                    guiTarea.Pictograma.enabled = true;
                    guiTarea._UrlPictograma = url;
                    guiTarea._Tarea._Pictograma = url;
                    DataChanged = true;
                }
            }
        }

        /// <summary>
        /// The share request sends the agenda's id (0 before the first save); the server refuses an
        /// agenda it does not know.
        /// </summary>
        public void Compartir()
        {
            ModeloAgenda();
            _guiManager.ShowCompartir();
        }

        /// <summary>
        /// The next saved agenda goes to this calendar day. The view change comes from the
        /// dialog's menu element.
        /// </summary>
        public void AsignarCalendario(GameObject dia)
        {
            _diaAsignar = dia;
            if (_guiManager.VistaActual != _Vista)
            {
                Iniciado = false;
            }
        }
        #endregion

        #region Confirmar
        /// <summary>
        /// The bar's confirm asks first; the dialog then calls ConfirmarCreacion.
        /// </summary>
        public override void Confirm()
        {
            base.Confirm();
            _guiManager.ShowConfirmarAgenda();
        }

        public void ConfirmarCreacion()
        {
            BarraInferior barra = Barra;
            Agenda agenda = ModeloAgenda();
            if (!string.IsNullOrEmpty(barra.Nombre))
            {
                agenda._Nombre = barra.Nombre;
            }
            if (!string.IsNullOrEmpty(barra._UrlPictograma))
            {
                agenda._Imagen = barra._UrlPictograma;
            }
            agenda._Favorito = _isFavorite;
            GuardarAgenda();
        }

        /// <summary>
        /// First step of the save chain: creates the agenda (id 0) or updates it.
        /// </summary>
        protected void GuardarAgenda()
        {
            _agendaNueva = _agenda._Id == 0;
            NGUIForm form = _agendaNueva ? _formCrearAgenda : _formUpdateAgenda;
            form.ClearFields();
            form.AddField(_sesionManager._Usuario._Email);
            form.AddField(_sesionManager._Sesion);
            if (!_agendaNueva)
            {
                form.AddField(_agenda._Id.ToString());
            }
            form.AddField(_agenda._Nombre);
            form.AddField(_agenda._Imagen);
            form.AddField(_agenda._Favorito.ToString());
            form.AddField(_agenda._Compartido.ToString());
            form.SubmitN(1, true, false, false, false, null, new ResponseHandler(AgendaGuardadaCallback));
            form.ClearFields();
        }

        private void AgendaGuardadaCallback(Response response, object obj = null)
        {
            if (!NetworkManager.CheckResponse(response))
            {
                _guiManager.ShowErrorGenerico("Guardar agenda", "No se pudo guardar la agenda.");
                return;
            }
            if (_agendaNueva)
            {
                _agenda._Id = LeerIds(response.Text)[0];
            }
            GuardarTareas();
        }

        /// <summary>
        /// Tasks go in grid order, so the order sent is the tile's index.
        /// </summary>
        private void GuardarTareas()
        {
            if (_tareas.Count == 0)
            {
                GuardarSubtareas();
                return;
            }

            _formGuardarTareas.ClearFields();
            for (int i = 0; i < _tareas.Count; i++)
            {
                // The labels may have been changed by the time picker or the edit dialog.
                _tareas[i].ModifyTarea(false);
                Tarea tarea = _tareas[i]._Tarea;
                _formGuardarTareas.AddField(_sesionManager._Usuario._Email);
                _formGuardarTareas.AddField(_sesionManager._Sesion);
                _formGuardarTareas.AddField(_agenda._Id.ToString());
                _formGuardarTareas.AddField(tarea._Id.ToString());
                _formGuardarTareas.AddField(tarea._Nombre);
                _formGuardarTareas.AddField(tarea._Pictograma);
                _formGuardarTareas.AddField(Hora(tarea._HoraInicio));
                _formGuardarTareas.AddField(Hora(tarea._HoraFin));
                _formGuardarTareas.AddField(i.ToString());
            }
            _formGuardarTareas.SubmitN(_tareas.Count, false, false, false, false, null, new ResponseHandler(TareasGuardadasCallback));
            _formGuardarTareas.ClearFields();
        }

        private void TareasGuardadasCallback(Response response, object obj = null)
        {
            List<int> ids = LeerIds(response.Text);
            for (int i = 0; i < _tareas.Count && i < ids.Count; i++)
            {
                _tareas[i]._Tarea._Id = ids[i];
                foreach (Subtarea subtarea in _tareas[i].Subtareas)
                {
                    subtarea._IdTarea = ids[i];
                }
            }
            GuardarSubtareas();
        }

        private void GuardarSubtareas()
        {
            _formGuardarSubtareas.ClearFields();
            int n = 0;
            foreach (GUITarea guiTarea in _tareas)
            {
                for (int j = 0; j < guiTarea.Subtareas.Count; j++)
                {
                    Subtarea subtarea = guiTarea.Subtareas[j];
                    _formGuardarSubtareas.AddField(_sesionManager._Usuario._Email);
                    _formGuardarSubtareas.AddField(_sesionManager._Sesion);
                    _formGuardarSubtareas.AddField(guiTarea._Tarea._Id.ToString());
                    _formGuardarSubtareas.AddField(subtarea._Id.ToString());
                    _formGuardarSubtareas.AddField(subtarea._Nombre);
                    _formGuardarSubtareas.AddField(string.IsNullOrEmpty(subtarea._Pictograma) ? "NULL" : subtarea._Pictograma);
                    _formGuardarSubtareas.AddField(j.ToString());
                    n++;
                }
            }

            if (n == 0)
            {
                EliminarSubtareas();
                return;
            }
            _formGuardarSubtareas.SubmitN(n, false, false, false, false, null, new ResponseHandler(SubtareasGuardadasCallback));
            _formGuardarSubtareas.ClearFields();
        }

        /// <summary>
        /// New subtasks take their ids in the order sent, so a second save updates them.
        /// </summary>
        private void SubtareasGuardadasCallback(Response response, object obj = null)
        {
            List<int> ids = LeerIds(response.Text);
            int n = 0;
            foreach (GUITarea guiTarea in _tareas)
            {
                foreach (Subtarea subtarea in guiTarea.Subtareas)
                {
                    if (n < ids.Count)
                    {
                        subtarea._Id = ids[n++];
                    }
                }
            }
            EliminarSubtareas();
        }

        private void EliminarSubtareas()
        {
            if (_subtareasEliminadas.Count == 0)
            {
                FinalGuardado();
                return;
            }

            _formEliminarSubtareas.ClearFields();
            foreach (Subtarea subtarea in _subtareasEliminadas)
            {
                _formEliminarSubtareas.AddField(_sesionManager._Usuario._Email);
                _formEliminarSubtareas.AddField(_sesionManager._Sesion);
                _formEliminarSubtareas.AddField(subtarea._Id.ToString());
            }
            _formEliminarSubtareas.SubmitN(_subtareasEliminadas.Count, false, false, false, false, null, new ResponseHandler(SubtareasEliminadasCallback));
            _formEliminarSubtareas.ClearFields();
        }

        private void SubtareasEliminadasCallback(Response response, object obj = null)
        {
            _subtareasEliminadas.Clear();
            FinalGuardado();
        }

        /// <summary>
        /// The agenda lists reload the next time they are shown.
        /// </summary>
        private void FinalGuardado()
        {
            DataChanged = false;
            foreach (Vista vista in new Vista[] { Vista.HistorialAgenda, Vista.FavoritosAgenda, Vista.CompartidosAgenda })
            {
                VistaController lista = _guiManager.GetVistaController(vista);
                if (lista != null)
                {
                    lista.Iniciado = false;
                }
            }
            AgendaGuardada(_agendaNueva);
        }

        /// <summary>
        /// An agenda made for a calendar day is put on that day, which then returns to the
        /// calendar; otherwise the editor stays open with the saved agenda.
        /// </summary>
        protected virtual void AgendaGuardada(bool nueva)
        {
            if (_diaAsignar != null)
            {
                GUIDiaCalendar dia = _diaAsignar.GetComponent<GUIDiaCalendar>();
                (_guiManager.GetVistaController(Vista.CrearCalendario) as VistaCalendario).AddDia(dia);
                dia.IDAgenda = _agenda._Id;
                dia.Pictograma = Barra.Pictograma;
                _diaAsignar = null;
                Iniciado = false;
                dia.Volver();
                return;
            }

            if (nueva)
            {
                _guiManager.ShowMensajeConfirmacion("Agenda creada", "La agenda se ha creado correctamente.");
            }
            else
            {
                _guiManager.ShowMensajeConfirmacion("Agenda guardada", "La agenda se ha guardado correctamente.");
            }
        }

        /// <summary>
        /// Ids of a {"OK":[{"id":n},...]} reply, in order.
        /// </summary>
        protected static List<int> LeerIds(string texto)
        {
            List<int> ids = new List<int>();
            JSONNode ok = JSONNode.Parse(texto)["OK"];
            for (int i = 0; i < ok.Count; i++)
            {
                ids.Add(int.Parse(ok[i]["id"]));
            }
            return ids;
        }

        public override void Cancel()
        {
            base.Cancel();
            Vaciar();
        }

        public override void Volver()
        {
            base.Volver();
            Vaciar();
        }

        public override void Reset()
        {
            base.Reset();
            Vaciar();
        }

        /// <summary>
        /// Drops the edited agenda; the next visit starts a new one.
        /// </summary>
        protected virtual void Vaciar()
        {
            RemoveTareas();
            _agenda = null;
            _isFavorite = false;
            _diaAsignar = null;
            DataChanged = false;
            Iniciado = false;
        }
        #endregion
    }
}
