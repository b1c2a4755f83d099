/*
 * Lists users for the signed-in account and collects selections used to create or update groups.
 * GetListaUsuarios chooses one of three requests. When Grupo is set, it fetches the group's
 * members and then the full list; CallbackAllUsuarios splits that list into members and
 * non-members. Otherwise it sends a single request whose fields depend on the user type.
 * InitCallback builds one row per user that passes the filter, listing members first, with each
 * member row passed to Check in group mode. Users ticked through CogerUsuario feed CreateGrupo,
 * which creates a group and assigns users once the server returns its id, or Confirm, which sends
 * them for the group in GrupoId.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TallaRen.GUI {
    public class VistaListaUsuarios : VistaController {
        /// <summary>
        /// Users from the last load: the sorted list, followed in group mode by the sorted
        /// non-members.
        /// </summary>
        private List<Usuario> _listaUsuarios = new List<Usuario>();
        private List<GameObject> _usuariosPortrait = new List<GameObject>();
        private List<GameObject> _usuariosLandscape = new List<GameObject>();
        /// <summary>
        /// Users ticked through CogerUsuario; read by CreateGrupo, CreateGrupoAux and Confirm, and
        /// emptied by RefreshInit and CreateGrupoAux.
        /// </summary>
        private List<Usuario> _usersSelected = new List<Usuario>();
        /// <summary>
        /// When non-empty, the next GetListaUsuarios loads in group mode with this value and then
        /// resets it to empty. A later load is a normal one unless Grupo is set again.
        /// </summary>
        public string Grupo = "";

        [SerializeField] private GameObject _usuarioListaLand;
        [SerializeField] private GameObject _usuarioListaPort;
        [SerializeField] private NGUIForm _crearGrupoForm;
        [SerializeField] private NGUIForm _asignarGrupoForm;
        [SerializeField] private NGUIForm _updateGrupoForm;
        [SerializeField] private NGUIForm _getUsuariosFamiliar;
        [SerializeField] private NGUIForm _getUsuariosGrupo;

        private const int N_ELEMENTOS_LAND = 6;
        private const int N_ELEMENTOS_PORT = 4;

        [SerializeField] private UIScrollView _scrollLandscape;
        [SerializeField] private UIScrollView _scrollPortrait;
        /// <summary>
        /// False while InitCallback builds rows, so CogerUsuario doesn't set DataChanged for
        /// selections reported during the build.
        /// </summary>
        private bool _endUsersLoad;

        /// <summary>
        /// Id of a group just created, read from the create reply by ParseId and used by
        /// CreateGrupoAux.
        /// </summary>
        private int idGrupo;

        [SerializeField] private GameObject _addButton;
        /// <summary>
        /// Group that Confirm sends users to; separate from idGrupo.
        /// </summary>
        public int GrupoId;
        /// <summary>
        /// True while the list shows a group's members: member rows get Check, the add button is
        /// hidden, and selection changes set DataChanged.
        /// </summary>
        private bool _fromGrupo = false;
        /// <summary>
        /// While false, landscape rows allow eye selection whatever SelectUsuario is.
        /// </summary>
        public bool _fromAsignarCalendario = false;

        /// <summary>
        /// Clones a row template, fills in full name and group name, and places it at height offset
        /// with x scale 0.9. Button and eye selection are opposites: selection mode enables the
        /// button and disables the eye. Dragging scrolls the UIScrollView found on padre.
        /// </summary>
        private GameObject createUsuario(Usuario usuario, GameObject usuarioLista, Transform padre, float offset) {
            GameObject go = Instantiate(usuarioLista, padre);
            go.SetActive(true);
            UIUsuario script = go.GetComponent<UIUsuario>();
            script._Nombre.text = string.Format("{0} {1}", usuario._Nombre, usuario._Apellidos);
            script._Grupo.text = usuario._NombreGrupo;
            script.Usuario = usuario;
            script.EnableEyeSelection = !SelectUsuario;

            go.GetComponent<UIButton>().enabled = SelectUsuario;
            go.transform.localScale = new Vector3(.9f, 1f, 1f);
            go.transform.localPosition = new Vector3(go.transform.localPosition.x, offset, go.transform.localPosition.z);
            go.GetComponent<UIDragScrollView>().scrollView = padre.GetComponent<UIScrollView>();

            return go;
        }

        /// <summary>
        /// Rows and selection are cleared before the new request, so the reply builds a fresh list.
        /// </summary>
        public override void Init() {
            base.Init();

            RefreshInit();
            GetListaUsuarios();
        }

        //Necesitams primero los usuarios que nos pertenecen 
        //Y ademas necesitamos la lista de usuarios en total para crear
        //La Esfera del usuario con todas las caracteristicas de forma en grupo o no

        private void CallbackUsuariosGrupo(Response responseGrupo, object obj = null) {
            // Second request of group mode: sends email, session and entity through this view's
            // own form. It passes responseGrupo as the state object, so CallbackAllUsuarios
            // receives both replies.
            NGUIForm form = GetComponent<NGUIForm>();
            form.AddField(_sesionManager._Usuario._Email);
            form.AddField(_sesionManager._Sesion);
            form.AddField(_sesionManager._Usuario._Entidad);
            form.SubmitN(1, true, true, false, false, responseGrupo, CallbackAllUsuarios);
            form.ClearFields();
        }

        /// <summary>
        /// obj carries the group-members response from the first request, and responseTotal carries
        /// the full user list.
        /// </summary>
        private void CallbackAllUsuarios(Response responseTotal, object obj = null) {
            // Every parsed entry is cast to Usuario, so an entry of another type in either reply
            // throws. The abort check happens only in InitCallback, after this parsing has already
            // run.
            Response responseGrupo = (Response)obj;

            Tabla[] listaGrupo = _parserManager.Parse(responseGrupo.Text, false);
            Tabla[] listaTotal = _parserManager.Parse(responseTotal.Text, false);
            List <Usuario> listaUser = new List<Usuario>();
            foreach (Usuario user in listaGrupo) {
                listaUser.Add(user);
            }

            List<Usuario> notMembers = new List<Usuario>();

            // notMember stays true when no group member has the same email, so notMembers ends up
            // as the full list minus the group. Emails are compared exactly and case-sensitively,
            // and each check walks the whole member list.
            foreach (Usuario totalUser in listaTotal) {
                bool notMember = true;
                foreach (Usuario user in listaUser) {
                    if (totalUser._Email.Equals(user._Email)) {
                        notMember = false;
                        break;
                    }
                }
                if (notMember)
                    notMembers.Add(totalUser);
            }

            // Members reach InitCallback as its response and non-members as obj, so the group
            // reply is parsed a second time there.
            InitCallback(responseGrupo, notMembers);
        }

        /// <summary>
        /// Builds rows first for the users parsed from response, then for the users passed in obj.
        /// Offsets keep falling across both passes: with two members, rows sit at -65 and -175 and
        /// the first non-member at -285. In landscape, non-member labels are set to alpha 0.5;
        /// portrait non-member rows keep their color.
        /// </summary>
        private void InitCallback(Response response, object obj = null) {
            if (CheckAbortCallback()) {
                return;
            }

            // Until the build ends, CogerUsuario won't set DataChanged.
            _endUsersLoad = false;
            Tabla[] values = _parserManager.Parse(response.Text, false);

            float offset = -65f;
            MenuElement portrait = _menuElements[2];
            MenuElement landscape = _menuElements[3];

            int i = 0;

            foreach (Usuario u in values) {
                _listaUsuarios.Add(u);
            }

            // Sorting uses Usuario's own comparison.
            _listaUsuarios.Sort();

            foreach (Usuario usuario in _listaUsuarios) {
                if (_pantallaLandscape) {
                    // The filter is matched as a substring against "name surname", lowercased and
                    // with accents removed.
                    if (TextoFiltro.Length < 1 || QuitarTildes(usuario._Nombre.ToLower() + " " + usuario._Apellidos.ToLower()).Contains(TextoFiltro)) {
                        GameObject go = createUsuario(usuario, _usuarioListaLand, landscape.transform, offset);

                        if (!_fromAsignarCalendario) {
                            go.GetComponent<UIUsuario>().EnableEyeSelection = true;
                        }

                        // In group mode each member row has Check called on it; the portrait
                        // branch below does the same.
                        if (_fromGrupo) {
                            go.GetComponent<UIUsuario>().Check();
                        }
                        _usuariosLandscape.Add(go);
                        offset -= 110f;
                        i++;
                    }
                } else {
                    //RETRATO
                    if (TextoFiltro.Length < 1 || QuitarTildes(usuario._Nombre.ToLower() + " " + usuario._Apellidos.ToLower()).Contains(TextoFiltro)) {
                        GameObject go = createUsuario(usuario, _usuarioListaPort, portrait.transform, offset);
                        _usuariosPortrait.Add(go);
                        if (_fromGrupo) {
                            go.GetComponent<UIUsuario>().Check();
                        }
                        offset -= 110f;
                        i++;
                    }
                }
            }

            List<Usuario> notAdded = new List<Usuario>();
            // obj is null outside group mode, so notAdded stays empty and the second pass adds
            // nothing.
            if (obj != null){
                notAdded = (List<Usuario>)obj;
            }

            notAdded.Sort();
            foreach (Usuario usuario in notAdded) {
                // Non-members are appended after the members, so _listaUsuarios is sorted within
                // each part, not as a whole.
                _listaUsuarios.Add(usuario);

                if (_pantallaLandscape) {
                    if (TextoFiltro.Length < 1 || QuitarTildes(usuario._Nombre.ToLower() + " " + usuario._Apellidos.ToLower()).Contains(TextoFiltro)) {
                        GameObject go = createUsuario(usuario, _usuarioListaLand, landscape.transform, offset);

                        if (!_fromAsignarCalendario) {
                            go.GetComponent<UIUsuario>().EnableEyeSelection = true;
                        }

                        // Only the first UILabel under the row is dimmed, and its RGB values are
                        // kept.
                        Color color = go.GetComponent<UIUsuario>().GetComponentInChildren<UILabel>().color;
                        go.GetComponent<UIUsuario>().GetComponentInChildren<UILabel>().color = new Color(color.r, color.g, color.b, 0.5f);

                        _usuariosLandscape.Add(go);
                        offset -= 110f;
                        i++;
                    }
                } else {
                    //RETRATO
                    if (TextoFiltro.Length < 1 || QuitarTildes(usuario._Nombre.ToLower() + " " + usuario._Apellidos.ToLower()).Contains(TextoFiltro)) {
                        GameObject go = createUsuario(usuario, _usuarioListaPort, portrait.transform, offset);
                        _usuariosPortrait.Add(go);
                        offset -= 110f;
                        i++;
                    }
                }
            }

            // From here on, CogerUsuario may set DataChanged, and the newly loaded list starts
            // unchanged.
            _endUsersLoad = true;
            DataChanged = false;

            // Both scrollbars go back to 0 and are recomputed; LoadImages sets the landscape one
            // to -0.15 a frame later.
            _scrollBarLand.value = 0f;
            _scrollBarPort.value = 0f;

            _scrollLandscape.UpdateScrollbars();
            _scrollPortrait.UpdateScrollbars();

            //Spin up coroutine to deal with delayed download
            StartCoroutine(LoadImages());

            GetComponent<NGUIForm>().ClearFields();

            // The add button is hidden in group mode and shown otherwise.
            _addButton.SetActive(!_fromGrupo);
        }

        public void ShowAddAlumno() {
            //Si está logeado un profesor
            if (_sesionManager._Usuario._TipoUsuario == 1) {
                _guiManager.ShowAddAlumno();
            } else {
                _guiManager.ShowAddFamiliar();
            }
        }

        /// <summary>
        /// Enables selection and clears Iniciado, so the next OnCambioVista rebuilds the list with
        /// selectable rows.
        /// </summary>
        public override void AsignarUser() {
            base.AsignarUser();
            SelectUsuario = true;
            Iniciado = false;
        }

        /// <summary>
        /// Leaves the loading screen if it is still current and waits one frame. It then sets the
        /// landscape scrollbar, resets the rows' parent, and renders each row's photo for the
        /// current orientation.
        /// </summary>
        IEnumerator LoadImages() {
            if (GUIManager.Instance.VistaActual == Vista.Carga) {
                GUIManager.Instance.VistaActual = _Vista;
            }
            yield return null;

            _scrollBarLand.value = -0.15f;
            // Skipped when there is no landscape row, since the parent is reached through the
            // first row.
            if (_usuariosLandscape.Count > 0)
                _usuariosLandscape[0].transform.parent.transform.localPosition = Vector3.zero;

            // The count and each index come from the list of the current orientation.
            var size = _pantallaLandscape ? _usuariosLandscape.Count : _usuariosPortrait.Count;
            for (int i = 0; i < size; i++) {
                if (_pantallaLandscape) {
                    _usuariosLandscape[i].GetComponent<ImageDecoder>().RenderImage(_usuariosLandscape[i].GetComponent<UIUsuario>().Usuario._Foto, null);
                } else {
                    _usuariosPortrait[i].GetComponent<ImageDecoder>().RenderImage(_usuariosPortrait[i].GetComponent<UIUsuario>().Usuario._Foto, null);
                }
            }
        }

        /// <summary>
        /// Compares emails exactly and resets medals on every matching row of the current
        /// orientation, not only the first one.
        /// </summary>
        public void ResetUsuario(string usuario) {
            var size = _pantallaLandscape ? _usuariosLandscape.Count : _usuariosPortrait.Count;
            for (int i = 0; i < size; i++) {
                if (_pantallaLandscape) {
                    if (_usuariosLandscape[i].GetComponent<UIUsuario>().Usuario._Email == usuario) {
                        _usuariosLandscape[i].GetComponent<UIUsuario>().ResetMedallas();
                    }
                } else if (_usuariosPortrait[i].GetComponent<UIUsuario>().Usuario._Email == usuario) {
                    _usuariosPortrait[i].GetComponent<UIUsuario>().ResetMedallas();
                }
            }
        }

        public override void OnCambioVista() {
            base.OnCambioVista();

            if (Panel.enabled) {
                // The list loads only while Iniciado is false; AsignarUser and CreateGrupoAux
                // clear that flag to force a reload on the next show.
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
                BarraInferior.GetComponent<BarraInferior>().Nombre = "Lista Usuarios";

                // Applied on every show, because _fromGrupo can change between loads.
                _addButton.SetActive(!_fromGrupo);
            }
        }

        /// <summary>
        /// Rows whose email is in usuarios get Medalla hidden and Medalla2 shown. Other rows are
        /// left as they are, so this only adds markers and never removes them.
        /// </summary>
        public void ShowRecompensasSinConceder(List<string> usuarios) {
            Debug.Log("$$$$$$$$$$$$$$$$$$$$$ ShowRecompensasSinConceder $$$$$$$$$$$$$$$$$$$$$");
            if (_pantallaLandscape) {
                foreach (GameObject go in _usuariosLandscape) {
                    if (usuarios.Contains(go.GetComponent<UIUsuario>().Usuario._Email)) {
                       go.GetComponent<UIUsuario>().Medalla.enabled = false;
                       go.GetComponent<UIUsuario>().Medalla2.enabled = true;
                    }
                }
            } else {
                foreach (GameObject go in _usuariosPortrait) {
                    if (usuarios.Contains(go.GetComponent<UIUsuario>().Usuario._Email)) {
                        go.GetComponent<UIUsuario>().Medalla.enabled = false;
                        go.GetComponent<UIUsuario>().Medalla2.enabled = true;
                    }
                }
            }
        }

        public void ShowConcederRecompensa(string email, int idRecompensa, string fechaRecompensa, int ordenRecompensa) {
            // GUIManager takes the date before the id, the reverse of this method's parameter
            // order.
            _guiManager.ShowConcederRecompensa(email, fechaRecompensa, idRecompensa, ordenRecompensa);
        }

        public void ShowRecompensasDisponibles(string usuario_email) {
            _guiManager.ShowRecompensasDisponibles(usuario_email);
        }

        private void EnableButtons() {
            if (_pantallaLandscape) {
                foreach (GameObject go in _usuariosLandscape) {
                    go.GetComponent<UIButton>().enabled = SelectUsuario;
                }
            } else {
                foreach (GameObject go in _usuariosPortrait) {
                    go.GetComponent<UIButton>().enabled = SelectUsuario;
                }
            }
        }

        /// <summary>
        /// Fields are added in the order the request expects, and each branch clears the form right
        /// after submitting. Group mode chains two requests; the other branches go straight to
        /// InitCallback.
        /// </summary>
        public void GetListaUsuarios() {
            if (Grupo.Length > 0) {
                Debug.Log("##########################Grupo##### "+Grupo);
                NGUIForm form = _getUsuariosGrupo;

                form.AddField(_sesionManager._Usuario._Email);
                form.AddField(_sesionManager._Sesion);
                form.AddField(Grupo);
                Grupo = "";
                _fromGrupo = true;
                form.SubmitN(1, true, true, false, false, null, CallbackUsuariosGrupo);
                form.ClearFields();
            } else {
                // Type 1 sends email, session and entity through this view's form. Any other type
                // uses _getUsuariosFamiliar with email and session only.
                if (_sesionManager._Usuario._TipoUsuario == 1)
                {
                    //Sirven mis alumnos y entidades
                    NGUIForm form = GetComponent<NGUIForm>();
                    form.AddField(_sesionManager._Usuario._Email);
                    form.AddField(_sesionManager._Sesion);
                    form.AddField(_sesionManager._Usuario._Entidad);
                    _fromGrupo = false;
                    form.SubmitN(1, true, true, false, false, null, InitCallback);
                    form.ClearFields();
                }
                else
                {
                    //Cojo mis alumnos asignados
                    NGUIForm form = _getUsuariosFamiliar;

                    form.AddField(_sesionManager._Usuario._Email);
                    form.AddField(_sesionManager._Sesion);
                    _fromGrupo = false;
                    form.SubmitN(1, true, true, false, false, null, InitCallback);
                    form.ClearFields();
                }
            }
        }

        /// <summary>
        /// Sends the group name and the number of selected users; the users are assigned in
        /// CreateGrupoAux once the reply carries the new id. CogerUsuario shows the CrearGrupo
        /// button only when at least two users are selected.
        /// </summary>
        public void CreateGrupo(string nombreGrupo) {
            GUIManager.Instance.ShowMensajeConfirmacion("Creando grupo", "Se está realizando la operación...");
            _crearGrupoForm.AddField(_sesionManager._Usuario._Email);
            _crearGrupoForm.AddField(_sesionManager._Sesion);
            _crearGrupoForm.AddField(nombreGrupo);
            _crearGrupoForm.AddField(_usersSelected.Count.ToString());
            _crearGrupoForm.SubmitN(1, true, false, false, false, null, CreateGrupoAux);
            _crearGrupoForm.ClearFields();
        }

        /*
         * Este método se ejecuta sólo cuando se ha recibido la respuesta del servidor
         * después de crear el grupo.
         */
        public void CreateGrupoAux(Response response, object obj = null) {
            if (CheckAbortCallback()) {
                return;
            }

            // ParseId stores the new group's id in idGrupo, which the assignment fields below
            // need.
            ParseId(response.Text, false);

            // Each selected user adds a block of four fields, and SubmitN gets the number of
            // blocks: three users give twelve fields and a count of three.
            foreach (Usuario usuario in _usersSelected) {
                _asignarGrupoForm.AddField(_sesionManager._Usuario._Email);
                _asignarGrupoForm.AddField(_sesionManager._Sesion);
                _asignarGrupoForm.AddField(idGrupo.ToString());
                _asignarGrupoForm.AddField(usuario._Email);
            }
            _asignarGrupoForm.SubmitN(_usersSelected.Count, false, true, false, false, null, GrupoCreated);
            _asignarGrupoForm.ClearFields();
            // The selection is cleared only after its count has gone to SubmitN.
            _usersSelected.Clear();

            ((VistaGrupos)GUIManager.Instance.GetVistaController(Vista.Grupos)).Iniciado = false;
            // Both this view and the Grupos view are marked for reload, so each fetches again the
            // next time it is shown.
            Iniciado = false;
        }

        /// <summary>
        /// Reports the outcome of the assignment step, judged by NetworkManager.CheckResponse.
        /// </summary>
        public void GrupoCreated(Response response, object obj = null) {
            if (NetworkManager.CheckResponse(response)) {
                GUIManager.Instance.ShowMensajeConfirmacion("Grupo creado", "Grupo creado correctamente.");
            } else {
                GUIManager.Instance.ShowErrorGenerico("Error", "El grupo no pudo ser creado.");
            }
        }

        /// <summary>
        /// Destroy is deferred to the end of the frame, while the lists are emptied right away.
        /// Only the current orientation's rows are destroyed, but the user and selection lists are
        /// always cleared.
        /// </summary>
        private void RefreshInit() {
            if (_pantallaLandscape) {
                foreach (GameObject go in _usuariosLandscape) {                    
                    Destroy(go);
                }
                _usuariosLandscape.Clear();
            } else {                
                foreach (GameObject go in _usuariosPortrait) {                    
                    Destroy(go);
                }
                _usuariosPortrait.Clear();
            }            
            _listaUsuarios.Clear();
            _usersSelected.Clear();
        }

        /// <summary>
        /// Expects JSON whose "OK" array holds the id in its first element: {"OK":[{"id":"12"}]}
        /// sets idGrupo to 12. int.Parse throws if the value is not an integer.
        /// </summary>
        protected override void ParseId(string cadena, bool lista) {
            base.ParseId(cadena, lista);

            var json = SimpleJSON.JSONNode.Parse(cadena);
            idGrupo = int.Parse(json["OK"][0]["id"]);
            Debug.Log("IDGrupo: " + idGrupo);
        }

        /// <summary>
        /// Selecting the same user twice adds it twice, and unselecting removes one matching entry.
        /// In group mode, a change after loading sets DataChanged. Otherwise the CrearGrupo button
        /// follows the count: one selected user hides it, two show it.
        /// </summary>
        public void CogerUsuario(bool selected, Usuario user) {
            if (selected) {
                _usersSelected.Add(user);
            } else {
                _usersSelected.Remove(user);
            }

            if (_fromGrupo) {
                if (_endUsersLoad)
                    DataChanged = true;
            } else {
                if (_usersSelected.Count >= 2)
                    BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.CrearGrupo, true, true);
                else
                    BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.CrearGrupo, false, true);
            }
        }

        /// <summary>
        /// Sends a block of four fields per selected user, with GrupoId as the group, and submits
        /// nothing when no user is selected. The selection is kept afterwards, and the Grupos view
        /// is marked for reload either way.
        /// </summary>
        public override void Confirm() {
            NGUIForm form = _updateGrupoForm;
            form.ClearFields();
            int i = 0;
            foreach (Usuario usuario in _usersSelected) {
                _updateGrupoForm.AddField(_sesionManager._Usuario._Email);
                _updateGrupoForm.AddField(_sesionManager._Sesion);
                _updateGrupoForm.AddField(GrupoId.ToString());
                _updateGrupoForm.AddField(usuario._Email);
                i++;
            }
            if (i > 0) {
                form.SubmitN(i, false, true);
                form.ClearFields();
            }

            ((VistaGrupos)(GUIManager.Instance.GetVistaController(Vista.Grupos))).Iniciado = false;
        }

        /// <summary>
        /// Leaves selection mode. If the list is already built, it is rebuilt now so rows pick up
        /// the new button and eye states; otherwise the next OnCambioVista builds it.
        /// </summary>
        public void CambiarVistaUsuarios() {
            SelectUsuario = false;
            if (Iniciado) {
                Init();
                Iniciado = true;
            }
        }
    }
}
