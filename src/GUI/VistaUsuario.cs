/*
 * Shows a user's profile (name, email, photo, entity and a type label) and decides which action
 * buttons that user gets. A caller first picks the user with MostrarUsuarioLogin or
 * MostrarUsuario, which set _usuarioMostrar and _cambiarFoto. When the panel becomes visible,
 * OnCambioVista hides every action button, runs Init once and fills the labels. Init posts the
 * session email, the session and the shown user's email through the NGUIForm. InitCallback uses
 * the reply to store the associated family user and re-show the buttons allowed for the shown
 * user's type. ShowFamiliar, ShowPreferencias, MostrarHoy and MostrarCalendario hand the stored
 * users on to other views.
 */
using TallaRen.GUI;
using OpenCVForUnity.CoreModule;
using OpenCVForUnity.UnityUtils;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TallaRen.GUI
{
    public class VistaUsuario : VistaController
    {
        [SerializeField]
        private UILabel _nombre;
        [SerializeField]
        private UILabel _email;
        [SerializeField]
        private UITexture _foto;
        [SerializeField]
        private UILabel _entidad;
        [SerializeField]
        private GameObject _hoy;
        [SerializeField]
        private UILabel _tipo;
        [SerializeField]
        private GameObject _calendario;
        [SerializeField]
        private UIButton _buttonFamiliar;
        [SerializeField]
        private UIButton _buttonPreferencias;

        /// <summary>
        /// True only for the logged-in user's own profile; OnCambioVista copies it to the photo's
        /// UIButton, so the photo is tappable there and not on another user's profile.
        /// </summary>
        private bool _cambiarFoto = true;

        /// <summary>
        /// First record of the InitCallback reply, or null when the reply has none; ShowFamiliar
        /// passes it on as it is, and OnCambioVista clears it each time the panel is shown.
        /// </summary>
        private Usuario _familiarAsociado;

        /// <summary>
        /// Must be set before the view is shown, because Init reads its _Email and OnCambioVista
        /// reads its fields right after Init.
        /// </summary>
        private Usuario _usuarioMostrar;
        public Usuario UsuarioMostrar { get => _usuarioMostrar; set => _usuarioMostrar = value; }

        public void MostrarUsuarioLogin()
        {
            // Both setters act only while this view is not the current one, so an already
            // displayed profile is not swapped to another user.
            if (_guiManager.VistaActual != this._Vista)
            {
                _cambiarFoto = true;
                UsuarioMostrar = _sesionManager._Usuario;
                // Own profile, so Hoy, calendar and preferences start hidden; InitCallback decides
                // them again from the user's type.
                _hoy.SetActive(false);
                _calendario.SetActive(false);
                _buttonPreferencias.gameObject.SetActive(false);
            }
        }

        public void MostrarUsuario(Usuario usuario)
        {
            if (_guiManager.VistaActual != this._Vista)
            {
                UsuarioMostrar = usuario;
                // Another user's profile, so OnCambioVista will disable the photo button.
                _cambiarFoto = false;
                _hoy.SetActive(true);
                _calendario.SetActive(true);
                _buttonPreferencias.gameObject.SetActive(true);
            }
        }

        public void MostrarHoy()
        {
            Debug.Log("2");
            (_guiManager.GetVistaController(Vista.Hoy) as VistaHoy).MostrarUsuario(_usuarioMostrar, true);
            // VistaHoy is filled with the shown user before the switch, so the new view opens on
            // this user's data.
            _hoy.GetComponent<MenuElement>().CambioVista();
        }

        public void MostrarCalendario()
        {
            (_guiManager.GetVistaController(Vista.CrearCalendario) as VistaCalendario).MostrarCalendarioUsuario(_usuarioMostrar);
            // The switch happens only after VistaCalendario has been given the user.
            _calendario.GetComponent<MenuElement>().CambioVista();
        }

        public override void Init()
        {
            base.Init();

            NGUIForm form = this.GetComponent<NGUIForm>();
            if (form != null)
            {
                // Three fields in this order: the session user's email, the session, and the email
                // of the user being shown; InitCallback handles the reply.
                form.AddField(_sesionManager._Usuario._Email);
                form.AddField(_sesionManager._Sesion);
                form.AddField(_usuarioMostrar._Email);
                form.SubmitN(1, true, false, false, false, null, new ResponseHandler(InitCallback));
                // Cleared after the submit, so the next use of the same form starts empty.
                form.ClearFields();
            }
        }


        private void InitCallback(Response response, object obj = null)
        {
            // Returns without touching the UI when CheckAbortCallback reports true.
            if (this.CheckAbortCallback()) return;

            Tabla[] tablas;
            var responseJSON = JSONNode.Parse(response.Text);
            // A present but empty "data" array means no family user and skips the parser; anything
            // else goes to ParserManager. For example, {"data":[]} gives an empty array and a
            // disabled family button.
            if (responseJSON["data"] != null && responseJSON["data"].AsArray.Count == 0)
            {
                tablas = new Tabla[0];
            }
            else
            {
                tablas = _parserManager.Parse(response.Text);
            }
            if (tablas.Length > 0)
            {
                _buttonFamiliar.isEnabled = true;
                _familiarAsociado = (Usuario)tablas[0];
            }
            else
            {
                _buttonFamiliar.isEnabled = false;
                _familiarAsociado = null;
            }

            // Types below 3 and TEAAF users get no Hoy, calendar or family button, and preferences
            // stay visible only for TEAAF. For example, type 1 with IsTEAAF false hides all four
            // buttons, and type 3 without TEAAF shows them all.
            if (_usuarioMostrar._TipoUsuario < 3 || _usuarioMostrar.IsTEAAF)
            {
                _hoy.SetActive(false);
                _calendario.SetActive(false);
                _buttonFamiliar.gameObject.SetActive(false);
                _buttonPreferencias.gameObject.SetActive(_usuarioMostrar.IsTEAAF);
            }
            else
            {

                _hoy.SetActive(true);
                _calendario.SetActive(true);
                _buttonFamiliar.gameObject.SetActive(true);
                _buttonPreferencias.gameObject.SetActive(true);

            }

        }

        public void ShowFamiliar()
        {
            _guiManager.ShowPerfilFamiliar(_familiarAsociado);
        }


        public void ShowPreferencias()
        {
            _guiManager.ShowPreferencias(_usuarioMostrar);
        }

        public override void OnCambioVista()
        {
            base.OnCambioVista();

            // Each time the panel becomes visible, the buttons start hidden and the old family
            // user is dropped, so nothing from the previous user shows until InitCallback answers.
            if (this.Panel.enabled)
            {
                _familiarAsociado = null;
                _hoy.SetActive(false);
                _calendario.SetActive(false);
                _buttonFamiliar.gameObject.SetActive(false);
                _buttonPreferencias.gameObject.SetActive(false);


                // Iniciado is reset whenever the panel is hidden, so each showing runs Init and
                // fills the labels once.
                if (!Iniciado)
                {
                    Init();
                    Iniciado = true;

                    Usuario usuario = _usuarioMostrar;

                    float leftLand = _leftLandPivot.transform.localPosition.x;

                    float leftPort = _leftPortPivot.transform.localPosition.x;
                    float right = _rightPivot.transform.localPosition.x;

                    // Label width spans the right pivot to the matching left edge. For example,
                    // right 300 and leftLand -400 give 700.
                    float width = _pantallaLandscape ? Math.Abs(right) + Math.Abs(leftLand) :
                        Math.Abs(right) + Math.Abs(leftPort);

                    this._nombre.text = usuario._Nombre + " " + usuario._Apellidos;
                    this._email.text = usuario._Email;

                    // The type label appears only when the logged-in user's type is below 3; shown
                    // users of any type other than 1 or 2 get an empty label.
                    if (_sesionManager._Usuario._TipoUsuario < 3)
                    {
                        _tipo.enabled = true;
                        string type = "";
                        switch (usuario._TipoUsuario)
                        {
                            case 1:
                                type = "Tutor educador";
                                break;
                            case 2:
                                type = "Tutor familiar";
                                break;
                        }
                        this._tipo.text = type;
                        this._tipo.width = (int)width;
                    }
                    else
                    {
                        _tipo.enabled = false;
                    }


                    _foto.GetComponent<ImageDecoder>().RenderImage(usuario._Foto);
                    // The photo can be tapped only on the logged-in user's own profile, as set by
                    // MostrarUsuarioLogin.
                    _foto.GetComponent<UIButton>().enabled = _cambiarFoto;

                    _entidad.pivot = UIWidget.Pivot.Center;

                    _entidad.text = "Entidad: " + usuario._Entidad;

                    // Of these bar entries only Volver and Nombre are set visible, and the bar
                    // title becomes "Perfil".
                    BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Volver, true, true);
                    BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Pictograma, false, true);
                    BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Nombre, true, false);
                    BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Cancelar, false, true);
                    BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Confirmar, false, true);
                    BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Favorito, false, true);
                    // comunicacion
                    BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.AsignarUsuario, false, true);
                    BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.CrearGrupo, false, true);
                    BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Compartido, false, true);
                    BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Refresco, false, true);

                    BarraInferior.GetComponent<BarraInferior>().Nombre = "Perfil";
                }
            }
            else
            {
                // Marking the view as not started makes the next showing rebuild it from the
                // current _usuarioMostrar.
                Iniciado = false;
            }

        }

        protected override IEnumerator RefrescarVistaDelayedCoroutine()
        {
            // Waits frame by frame until NetworkManager has finished before reapplying the shown
            // user and refreshing the view.
            while (!NetworkManager.Instance.Finished)
            {
                yield return null;
            }

            this.MostrarUsuario(_usuarioMostrar);
            this.RefrescarVista();
            GUIManager.Log("Delayed Refresh!");
        }
    }
}
