using System;
using System.Collections.Generic;
using UnityEngine;

namespace TallaRen.GUI
{
    /// <summary>
    /// Day view (Hoy) for tutors and relatives: the tasks of a user's agenda on one day, or an
    /// agenda shown on its own (ShowAgenda). It uses the tile grid of VistaAgenda; a shown agenda
    /// is saved with VistaAgenda's save chain, a day with one batch request.
    /// </summary>
    public class VistaHoy : VistaAgenda
    {
        #region Campos
        [SerializeField] private UILabel _sinTareas = null;

        /// <summary>
        /// email, sesion, dia, mes, email_usuario. Responde la lista de Agenda del día.
        /// </summary>
        [SerializeField] private NGUIForm _formAgendasDia = null;

        /// <summary>
        /// email, sesion, dia, mes, email_usuario, id_agenda. Responde la lista de Tarea del día.
        /// </summary>
        [SerializeField] private NGUIForm _formTareasDia = null;

        /// <summary>
        /// email, sesion, dia, mes, email_usuario, id_agenda. Responde la lista de Subtarea.
        /// </summary>
        [SerializeField] private NGUIForm _formSubtareasDia = null;

        /// <summary>
        /// email, sesion, dia, mes, email_usuario, id_agenda. Responde la lista de
        /// RecompensaUsuario.
        /// </summary>
        [SerializeField] private NGUIForm _formRecompensasDia = null;

        /// <summary>
        /// email, sesion, id_agenda. Responde la lista de Tarea de la agenda.
        /// </summary>
        [SerializeField] private NGUIForm _formTareasAgenda = null;

        /// <summary>
        /// Un registro por tarea: email, sesion, dia, mes, email_usuario, id_agenda, id_tarea
        /// (0 = nueva), nombre, pictograma, hora_inicio, hora_fin, orden, id_recompensa (0 =
        /// ninguna).
        /// </summary>
        [SerializeField] private NGUIForm _formGuardarDia = null;

        /// <summary>
        /// Set by the scanner when it opens the agenda it recognised.
        /// </summary>
        public bool _fromEscaner;

        private string _emailUsuario = "";
        private int _dia;
        private int _mes;
        private bool _showAgenda;
        private bool _showRecompensas;
        private bool _editarAgenda;
        private bool _simular;
        private bool _ocultarSubtareas;
        private List<Agenda> _agendasDia = new List<Agenda>();
        private GUITarea _lastTarea;
        private GameObject _tareaAsignar;
        #endregion

        #region Propiedades
        public string EmailUsuario => _emailUsuario;
        public int Dia => _dia;
        public int Mes => _mes;
        public bool ShowAgenda { get => _showAgenda; set => _showAgenda = value; }
        public bool ShowRecompensas => _showRecompensas;
        public GUITarea LastTarea { get => _lastTarea; set => _lastTarea = value; }
        public GameObject TareaAsignar { get => _tareaAsignar; set => _tareaAsignar = value; }
        public int NTareas => _tareas.Count;

        protected override bool SubtareasVisibles => !_ocultarSubtareas;

        private int IdAgenda => _Agenda != null ? _Agenda._Id : -1;

        /// <summary>
        /// A shown agenda may be edited by its creator; a day by the tutor giving rewards.
        /// </summary>
        private bool Editable => ShowAgenda ? _Agenda != null && _Agenda._Creador == _sesionManager._Usuario._Email : _showRecompensas;

        /// <summary>
        /// Reward slots are shown on a day opened to give rewards.
        /// </summary>
        private bool Medallas => !ShowAgenda && _showRecompensas;
        #endregion

        #region Mostrar
        /// <summary>
        /// Today's plan of usuario; with showRecompensas the tutor can give rewards.
        /// </summary>
        public void MostrarUsuario(Usuario usuario, bool showRecompensas = false)
        {
            MostrarDia(DateTime.Now.Day, DateTime.Now.Month, usuario, showRecompensas);
        }

        /// <summary>
        /// A calendar day of usuario, opened to give rewards.
        /// </summary>
        public void MostrarAgendaUsuario(int dia, int mes, Usuario usuario)
        {
            MostrarDia(dia, mes, usuario, true);
        }

        private void MostrarDia(int dia, int mes, Usuario usuario, bool showRecompensas)
        {
            _emailUsuario = usuario != null ? usuario._Email : _sesionManager._Usuario._Email;
            _dia = dia;
            _mes = mes;
            _showRecompensas = showRecompensas;
            ShowAgenda = false;
            _Agenda = null;
            Iniciado = false;
        }

        /// <summary>
        /// Shows one agenda's tasks; editar opens it in edit mode (calendar being edited).
        /// </summary>
        public void MostrarAgenda(Agenda agenda, bool editar)
        {
            _Agenda = agenda;
            _editarAgenda = editar;
            ShowAgenda = true;
            Iniciado = false;
        }

        /// <summary>
        /// The agenda picked in the AgendasHoy dialog when the day has several.
        /// </summary>
        public void AgendaSelected(int idAgenda)
        {
            foreach (Agenda agenda in _agendasDia)
            {
                if (agenda._Id == idAgenda)
                {
                    _Agenda = agenda;
                }
            }
            CargarDia();
        }

        /// <summary>
        /// Runs the day as the user would: the first task neither completed nor cancelled is
        /// marked as the current one.
        /// </summary>
        public void Simular(bool simular)
        {
            _simular = simular;
            ChangeCurrentTask();
        }

        public void HideSubtareas(bool ocultar)
        {
            _ocultarSubtareas = ocultar;
            foreach (GUITarea guiTarea in _tareas)
            {
                guiTarea.IsSubtareaPlayActivated = SubtareasVisibles && guiTarea._Tarea._NumeroSubtareas > 0;
            }
        }

        public void NuevaTarea(Tarea tarea, bool nueva)
        {
            GUITarea guiTarea = AñadirTarea(tarea);
            guiTarea.MedallaSpriteEnabled = Medallas;
            _sinTareas.enabled = false;
            if (nueva)
            {
                DataChanged = true;
            }
        }

        /// <summary>
        /// While the day runs (Simular or a scanned agenda) only the first task neither completed
        /// nor cancelled is current and can be tapped; otherwise every tile can be tapped.
        /// </summary>
        public void ChangeCurrentTask()
        {
            bool simulando = _simular || _fromEscaner;
            bool buscando = simulando;
            foreach (GUITarea guiTarea in _tareas)
            {
                guiTarea.TareaActual = buscando && !guiTarea.IsCompletada && !guiTarea.IsCancelada;
                if (guiTarea.TareaActual)
                {
                    buscando = false;
                }
                if (!simulando)
                {
                    guiTarea.GetComponent<BoxCollider>().enabled = true;
                }
            }
        }
        #endregion

        #region Init
        /// <summary>
        /// VistaAgenda.Init starts an empty editor, so it is not called: the day view loads either
        /// the shown agenda or the day's agendas.
        /// </summary>
        public override void Init()
        {
            RemoveTareas();
            _sinTareas.enabled = false;
            // Leaving edit mode through the button keeps the button's own mode in step.
            if (IsModoEdicionActivated)
            {
                (_pantallaLandscape ? _buttonEditarLand : _buttonEditarPort).SalirEditar();
            }
            IsModoEdicionActivated = false;
            if (string.IsNullOrEmpty(_emailUsuario))
            {
                _emailUsuario = _sesionManager._Usuario._Email;
                _dia = DateTime.Now.Day;
                _mes = DateTime.Now.Month;
            }

            if (ShowAgenda && _Agenda != null)
            {
                NGUIForm form = _formTareasAgenda;
                form.ClearFields();
                form.AddField(_sesionManager._Usuario._Email);
                form.AddField(_sesionManager._Sesion);
                form.AddField(_Agenda._Id.ToString());
                form.SubmitN(1, true, false, false, false, null, new ResponseHandler(TareasCallback));
                form.ClearFields();
            }
            else
            {
                PedirDia(_formAgendasDia, false, AgendasDiaCallback);
            }
        }

        /// <summary>
        /// Day requests send the user and the date; those about the chosen agenda also its id.
        /// </summary>
        private void PedirDia(NGUIForm form, bool conAgenda, ResponseHandler callback)
        {
            form.ClearFields();
            form.AddField(_sesionManager._Usuario._Email);
            form.AddField(_sesionManager._Sesion);
            form.AddField(_dia.ToString());
            form.AddField(_mes.ToString());
            form.AddField(_emailUsuario);
            if (conAgenda)
            {
                form.AddField(IdAgenda.ToString());
            }
            form.SubmitN(1, true, false, false, false, null, callback);
            form.ClearFields();
        }

        /// <summary>
        /// One agenda is loaded at once; several are offered in the AgendasHoy dialog, unless the
        /// day is reloaded with one of them already chosen.
        /// </summary>
        private void AgendasDiaCallback(Response response, object obj = null)
        {
            _agendasDia.Clear();
            foreach (Agenda agenda in _parserManager.Parse(response.Text))
            {
                _agendasDia.Add(agenda);
            }

            Agenda elegida = _Agenda != null ? _agendasDia.Find(a => a._Id == _Agenda._Id) : null;
            if (_agendasDia.Count == 1 || elegida != null)
            {
                _Agenda = elegida ?? _agendasDia[0];
                CargarDia();
            }
            else if (_agendasDia.Count > 1)
            {
                _guiManager.ShowAgendasHoy(_agendasDia);
            }
            else
            {
                // A day without agenda still shows the tasks added to that day only.
                _Agenda = null;
                CargarDia();
            }
        }

        private void CargarDia()
        {
            RemoveTareas();
            PedirDia(_formTareasDia, true, TareasCallback);
        }

        /// <summary>
        /// Tiles follow the tasks' order; a day then asks for its subtasks and rewards.
        /// </summary>
        private void TareasCallback(Response response, object obj = null)
        {
            List<Tarea> tareas = new List<Tarea>();
            foreach (Tarea tarea in _parserManager.Parse(response.Text))
            {
                tareas.Add(tarea);
            }
            tareas.Sort((a, b) => a._Orden.CompareTo(b._Orden));

            RemoveTareas();
            foreach (Tarea tarea in tareas)
            {
                GUITarea guiTarea = AñadirTarea(tarea);
                guiTarea.MedallaSpriteEnabled = Medallas && !tarea._Cancelada;
            }
            _sinTareas.enabled = tareas.Count == 0;

            // A shown agenda's tiles load their subtasks when opened; a day's subtasks carry the
            // day's state, so they are asked for here.
            if (tareas.Count > 0 && !ShowAgenda)
            {
                PedirDia(_formSubtareasDia, true, SubtareasDiaCallback);
            }
            FinalCarga();
        }

        /// <summary>
        /// The day's subtasks are asked again after the subtasks view saves them.
        /// </summary>
        public void RecargarSubtareas()
        {
            PedirDia(_formSubtareasDia, true, SubtareasDiaCallback);
        }

        /// <summary>
        /// Each tile gets the subtasks of its task, in order, and does not ask for them again.
        /// </summary>
        private void SubtareasDiaCallback(Response response, object obj = null)
        {
            TallaRen.Tabla[] tablas = _parserManager.Parse(response.Text);
            foreach (GUITarea guiTarea in _tareas)
            {
                guiTarea.Subtareas.Clear();
                foreach (Subtarea subtarea in tablas)
                {
                    if (subtarea._IdTarea == guiTarea._Tarea._Id)
                    {
                        guiTarea.Subtareas.Add(subtarea);
                    }
                }
                guiTarea.Subtareas.Sort();
                guiTarea.ButtonSubtareas = false;
            }
            PedirDia(_formRecompensasDia, true, RecompensasCallback);
        }

        /// <summary>
        /// Rewards are matched to tiles by the task's order, as the server stores them.
        /// </summary>
        private void RecompensasCallback(Response response, object obj = null)
        {
            TallaRen.Tabla[] tablas = _parserManager.Parse(response.Text);
            foreach (GUITarea guiTarea in _tareas)
            {
                guiTarea.RecompensaTexureEnabled = false;
                foreach (RecompensaUsuario recompensa in tablas)
                {
                    if (recompensa.Orden == guiTarea._Tarea._Orden)
                    {
                        guiTarea.RecompensaTexureEnabled = true;
                        guiTarea._IDRecompensa = recompensa.IDRecompensa;
                        guiTarea.RecompensaName = recompensa.NombreRecompensa;
                        guiTarea.RenderRecompensa(recompensa.ImagenRecompensa);
                    }
                }
            }
        }

        private void FinalCarga()
        {
            ChangeCurrentTask();
            ShowEditButton = Editable;
            if (ShowAgenda && _editarAgenda && Editable)
            {
                Editar(true);
            }
        }
        #endregion

        #region Vista
        protected override void MostrarVista()
        {
            SelectRecompensa = false;
            if (!Iniciado)
            {
                Init();
                Iniciado = true;
            }

            BarraInferior barra = Barra;
            barra.Mostrar(BarraIndex.Volver, _guiManager.HayVistasAnteriores || _fromEscaner, true);
            barra.Mostrar(BarraIndex.Pictograma, false, true);
            barra.Mostrar(BarraIndex.Nombre, ShowAgenda, false);
            barra.Mostrar(BarraIndex.Cancelar, DataChanged, true);
            barra.Mostrar(BarraIndex.Confirmar, DataChanged, true);
            barra.Mostrar(BarraIndex.Favorito, false, true);
            barra.Mostrar(BarraIndex.AsignarUsuario, false, true);
            barra.Mostrar(BarraIndex.CrearGrupo, false, true);
            barra.Mostrar(BarraIndex.Compartido, false, true);
            barra.Mostrar(BarraIndex.Refresco, false, true);
            if (ShowAgenda && _Agenda != null)
            {
                barra.Nombre = _Agenda._Nombre;
            }
        }

        /// <summary>
        /// The agenda chooser belongs to this view and closes with it.
        /// </summary>
        protected override void OcultarVista()
        {
            _guiManager.HideAgendasHoy();
        }
        #endregion

        #region Confirmar
        /// <summary>
        /// A shown agenda is saved as an agenda; a day with one batch of its tasks.
        /// </summary>
        public override void Confirm()
        {
            if (ShowAgenda && _Agenda != null)
            {
                GuardarAgenda();
                return;
            }

            NGUIForm form = _formGuardarDia;
            form.ClearFields();
            for (int i = 0; i < _tareas.Count; i++)
            {
                // The labels may have been changed in the edit dialog.
                _tareas[i].ModifyTarea(false);
                Tarea tarea = _tareas[i]._Tarea;
                form.AddField(_sesionManager._Usuario._Email);
                form.AddField(_sesionManager._Sesion);
                form.AddField(_dia.ToString());
                form.AddField(_mes.ToString());
                form.AddField(_emailUsuario);
                form.AddField(IdAgenda.ToString());
                form.AddField(tarea._Id.ToString());
                form.AddField(tarea._Nombre);
                form.AddField(tarea._Pictograma);
                form.AddField(Hora(tarea._HoraInicio));
                form.AddField(Hora(tarea._HoraFin));
                form.AddField(i.ToString());
                form.AddField(_tareas[i]._IDRecompensa.ToString());
            }
            form.SubmitN(_tareas.Count, false, false, false, false, null, new ResponseHandler(DiaGuardadoCallback));
            form.ClearFields();
        }

        private void DiaGuardadoCallback(Response response, object obj = null)
        {
            DataChanged = false;
            _guiManager.ShowMensajeConfirmacion("Día guardado", "Se han guardado los cambios del día.");
            RefrescarVista();
        }

        protected override void AgendaGuardada(bool nueva)
        {
            _guiManager.ShowMensajeConfirmacion("Agenda guardada", "La agenda se ha guardado correctamente.");
            RefrescarVista();
        }

        /// <summary>
        /// Leaving the view drops a shown agenda, so the next visit shows the day again.
        /// </summary>
        protected override void Vaciar()
        {
            ShowAgenda = false;
            _fromEscaner = false;
            _editarAgenda = false;
            DataChanged = false;
            Iniciado = false;
        }

        /// <summary>
        /// On logout the view forgets the user and day it showed.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            _emailUsuario = "";
            _Agenda = null;
            _showRecompensas = false;
            _simular = false;
        }
        #endregion
    }
}
