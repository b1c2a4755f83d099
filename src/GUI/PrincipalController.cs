using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TallaRen.GUI
{
    /// <summary>
    /// Main screen (Pantalla.Principal). On entering it after a login it builds the session from
    /// the login reply, shows the side menu and the first view for the user's type, and then polls
    /// the lists kept here: shared agendas waiting for the user and the rewards of the user's
    /// pupils (tutors), and the rewards granted to the user (pupils).
    /// </summary>
    public class PrincipalController : PantallaController
    {
        /// <summary>
        /// Menú lateral.
        /// </summary>
        [SerializeField] GameObject _menuLateral;

        /// <summary>
        /// Nombre y foto del usuario en el menú lateral.
        /// </summary>
        [SerializeField] UILabel _nombreUsuario;
        [SerializeField] UITexture _fotoUsuario;

        /// <summary>
        /// Agendas compartidas conmigo pendientes de aceptar ([email, sesion]).
        /// </summary>
        [SerializeField] NGUIForm _formAgendasCompartidas;

        /// <summary>
        /// Recompensas que han conseguido mis alumnos ([email, sesion]).
        /// </summary>
        [SerializeField] NGUIForm _formRecompensas;

        /// <summary>
        /// Recompensas que me han concedido ([email, sesion]).
        /// </summary>
        [SerializeField] NGUIForm _formRecompensasValidadas;

        /// <summary>
        /// Segundos entre consultas de las listas.
        /// </summary>
        [SerializeField] float _intervaloNotificaciones = 60f;

        private bool _allowSimulation = true;
        private List<AgendaCompartida> _listaAgendasCompartidas = new List<AgendaCompartida>();
        private List<RecompensaUsuario> _listaRecompensas = new List<RecompensaUsuario>();
        private RecompensaUsuario _recompensaMostrada;
        private Coroutine _notificaciones;

        public bool AllowSimulation { get => _allowSimulation; set => _allowSimulation = value; }

        public List<AgendaCompartida> ListaAgendasCompartidas { get => _listaAgendasCompartidas; }

        public List<RecompensaUsuario> ListaRecompensas { get => _listaRecompensas; }

        /// <summary>
        /// The session is built the first time the screen is shown without a logged user, that is
        /// right after the login reply arrived.
        /// </summary>
        protected override void OnCambioPantalla()
        {
            base.OnCambioPantalla();

            if (_panel.enabled && _sesionManager._Usuario == null)
            {
                IniciarSesion();
            }
        }

        private void IniciarSesion()
        {
            // Set before the user, whose setter turns simulation off for IsTEAAF users.
            _allowSimulation = true;
            _sesionManager.Init(PantallaLogin.loginResponse);
            Usuario usuario = _sesionManager._Usuario;

            Refresh();
            ShowMenuLateral(true);
            // Started before the first view so that view's own request is the last one sent.
            _notificaciones = StartCoroutine(Notificaciones());

            if (usuario.IsTutor)
            {
                _guiManager.VistaActual = Vista.MenuGenerico;
            }
            else
            {
                // Pupils start on their own day; Reset places the tiles for this user.
                VistaHoyTEA hoy = _guiManager.GetVistaController(Vista.HoyTEA) as VistaHoyTEA;
                hoy.Reset();
                hoy.MostrarUsuario(usuario);
                _guiManager.VistaActual = Vista.HoyTEA;
            }
            // The first view has nothing to go back to.
            _guiManager.ClearVistaAnterior();
        }

        /// <summary>
        /// Ends the session and goes back to the login screen. Callers delete the saved e-mail.
        /// </summary>
        public void Logout()
        {
            if (_notificaciones != null)
            {
                StopCoroutine(_notificaciones);
                _notificaciones = null;
            }

            _guiManager.HideCerrarSesion();
            _guiManager.HideAgendasCompartidasDisponibles();
            _guiManager.HideRecompensaConcedida();
            ShowMenuLateral(false);

            // Views are reset while the user is still set, as some of them read it.
            _guiManager.Logout();
            _guiManager.VistaActual = Vista.None;
            _guiManager.ClearVistaAnterior();

            _listaAgendasCompartidas.Clear();
            _listaRecompensas.Clear();
            _recompensaMostrada = null;
            _sesionManager._Usuario = null;
            _sesionManager._Sesion = "";
            PantallaLogin.loginResponse = "";

            _guiManager.PantallaActual = Pantalla.Login;
        }

        public void ShowMenuLateral(bool show)
        {
            _menuLateral.SetActive(show);
        }

        /// <summary>
        /// Botón confirmar de la barra inferior: confirma la vista actual.
        /// </summary>
        public void Confirm()
        {
            _guiManager.GetVistaController(_guiManager.VistaActual).Confirm();
        }

        /// <summary>
        /// Opens the user list in selection mode to assign the calendar being edited.
        /// </summary>
        public void AsignarUser()
        {
            _guiManager.GetVistaController(Vista.ListaUsuarios).AsignarUser();
            _guiManager.VistaActual = Vista.ListaUsuarios;
        }

        /// <summary>
        /// Opens the group list in selection mode to assign the calendar being edited.
        /// </summary>
        public void AsignarGrupo()
        {
            _guiManager.GetVistaController(Vista.Grupos).AsignarGrupo();
            _guiManager.VistaActual = Vista.Grupos;
        }

        /// <summary>
        /// Shows the user's name and photo in the side menu and refreshes the views (after login
        /// and after a change of profile photo).
        /// </summary>
        public override void Refresh()
        {
            Usuario usuario = _sesionManager._Usuario;
            _nombreUsuario.text = string.Format("{0} {1}", usuario._Nombre, usuario._Apellidos);
            StartCoroutine(CargarFoto(usuario._Foto));
            _guiManager.Refresh();
        }

        private IEnumerator CargarFoto(string url)
        {
            _fotoUsuario.mainTexture = null;
            if (string.IsNullOrEmpty(url) || url == "NULL")
            {
                yield break;
            }

            yield return ImageDecoder.CargarEn(url, _fotoUsuario);
        }

        #region Notificaciones
        /// <summary>
        /// Consulta las listas al entrar y después cada _intervaloNotificaciones segundos.
        /// </summary>
        private IEnumerator Notificaciones()
        {
            while (true)
            {
                if (_sesionManager._Usuario.IsTutor)
                {
                    yield return StartCoroutine(Pedir(_formAgendasCompartidas, AgendasCompartidasCallback));
                    yield return StartCoroutine(Pedir(_formRecompensas, RecompensasCallback));
                }
                else
                {
                    yield return StartCoroutine(CheckRecompensasValidadas());
                }
                yield return new WaitForSeconds(_intervaloNotificaciones);
            }
        }

        /// <summary>
        /// Sends [email, sesion] on the notifications path, which neither shows the loading view
        /// nor changes view, and waits for the reply.
        /// </summary>
        private IEnumerator Pedir(NGUIForm form, ResponseHandler callback)
        {
            form.ClearFields();
            form.AddField(_sesionManager._Usuario._Email);
            form.AddField(_sesionManager._Sesion);
            form.SubmitN(1, true, true, true, false, null, callback);
            form.ClearFields();

            while (!_networkManager._FinishedNotify)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Re-queries the rewards granted to me and shows the first one not shown yet.
        /// </summary>
        public IEnumerator CheckRecompensasValidadas()
        {
            yield return StartCoroutine(Pedir(_formRecompensasValidadas, RecompensasValidadasCallback));
        }

        /// <summary>
        /// The window opens only when an agenda arrived that was not in the previous list.
        /// </summary>
        private void AgendasCompartidasCallback(Response response, object obj = null)
        {
            List<int> anteriores = _listaAgendasCompartidas.ConvertAll(a => a._IdAgenda);
            bool nuevas = false;
            _listaAgendasCompartidas.Clear();
            foreach (AgendaCompartida agenda in _parserManager.Parse(response.Text, false))
            {
                _listaAgendasCompartidas.Add(agenda);
                nuevas |= !anteriores.Contains(agenda._IdAgenda);
            }

            if (nuevas)
            {
                _guiManager.ShowAgendasCompartidasDisponibles(_listaAgendasCompartidas);
            }
        }

        /// <summary>
        /// Keeps the rewards my pupils earned and swaps the medal of those still to be granted in
        /// the user list.
        /// </summary>
        private void RecompensasCallback(Response response, object obj = null)
        {
            List<string> sinConceder = new List<string>();
            _listaRecompensas.Clear();
            foreach (RecompensaUsuario recompensa in _parserManager.Parse(response.Text, false))
            {
                _listaRecompensas.Add(recompensa);
                if (!recompensa.Validada && !sinConceder.Contains(recompensa.EmailUsuario))
                {
                    sinConceder.Add(recompensa.EmailUsuario);
                }
            }

            (_guiManager.GetVistaController(Vista.ListaUsuarios) as VistaListaUsuarios).ShowRecompensasSinConceder(sinConceder);
        }

        /// <summary>
        /// A reward is identified by what its confirmation sends (tutor, agenda, calendar, date),
        /// plus its order.
        /// </summary>
        private void RecompensasValidadasCallback(Response response, object obj = null)
        {
            foreach (RecompensaUsuario recompensa in _parserManager.Parse(response.Text, false))
            {
                if (recompensa.Validada)
                {
                    bool mostrada = _recompensaMostrada != null &&
                        _recompensaMostrada.EmailTutor == recompensa.EmailTutor &&
                        _recompensaMostrada.IdAgenda == recompensa.IdAgenda &&
                        _recompensaMostrada.IdCalendario == recompensa.IdCalendario &&
                        _recompensaMostrada.Fecha == recompensa.Fecha &&
                        _recompensaMostrada.Orden == recompensa.Orden;
                    if (!mostrada)
                    {
                        _recompensaMostrada = recompensa;
                        _guiManager.ShowRecompensaConcedida(recompensa);
                    }
                    return;
                }
            }
        }
        #endregion
    }
}
