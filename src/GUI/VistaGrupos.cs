/*
 * Shows the user's groups as a scrollable list of rows, in either a landscape list or a portrait
 * list depending on _pantallaLandscape at the moment of each call. Init clears the current rows
 * and submits a form with the email and session, and InitCallback parses the reply, keeps the
 * groups that match TextoFiltro, and instantiates one row per group, each 110 units below the
 * previous one. Eliminar hides rows and moves them to a pending list, Confirm submits the deletion
 * of all pending groups, and Cancel or Volver return the pending rows to the list. SelectUsuario
 * switches between picking a group (rows clickable, delete hidden) and managing groups (delete
 * shown).
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections; // Coroutines.
using TallaRen;

namespace TallaRen.GUI
{
    /////////////////////////////////////////////////////////////////////////////////////
    /// <sumary>
    /// Vista Grupos.
    /// </sumary>
    public class VistaGrupos : VistaController
    {
        // NGUIForm para eliminar varios grupos al mismo tiempo
        [SerializeField]
        private NGUIForm _eliminarGruposForm;
        // Lista de grupos del usuario.
        private List<Grupo> _listaGrupos = new List<Grupo>();
        // Lista de botones de los grupos.
        private List<GameObject> _gruposPortrait = new List<GameObject>();
        // Lista de botones de los grupos para la orientación landscape.
        // Esto es por que en landscape la lista va sobre una escena 3D y en portrait sobre el in game GUI.
        private List<GameObject> _gruposLandscape = new List<GameObject>();
        // prefabs originales para significar los grupos
        [SerializeField]
        private GameObject _grupoListaLand;
        /// <summary>
        /// Row prefab for portrait; InitCallback passes this one or _grupoListaLand to createGrupo
        /// according to _pantallaLandscape.
        /// </summary>
        [SerializeField]
        private GameObject _grupoListaPort;
        // Número de grupos (elementos de la lista) que caben en la vista.
        private const int N_ELEMENTOS_LAND = 4;
        private const int N_ELEMENTOS_PORT = 3;
        //numero de grupos que quiero eliminar
        private List<GameObject> _gruposEliminarPort = new List<GameObject>();
        /// <summary>
        /// Rows hidden by Eliminar wait here, inactive but not destroyed, until Confirm submits
        /// them or Cancel or Volver puts them back in the visible list of the same orientation.
        /// </summary>
        private List<GameObject> _gruposEliminarLand = new List<GameObject>();

        //////////////////////////////////////////////////////////////////////////
        /// <sumary>
        /// Constructora de un objeto de la clase en el editor.
        /// Poner en Variables todas las variables que no sean constantes.
        /// NO PONER INICIALIZACIÓN DE VARIABLES!!!!
        /// </sumary>
        public VistaGrupos()
        {
        }

        /////////////////////////////////////////////////////////////////////////////////
        /// <sumary>
        /// Crea un objeto.
        /// </sumary>
        /// <param name="grupo">Grupo para el que se instancia el objeto.</param>
        /// <param name="grupoLista">Prefab del objeto a instanciar.</param>
        /// <param name="padre">El nuevo objeto será hijo del Transform indicado.</param>
        /// <param name="offset">Coordenada Y en la que se tendrá que situar dentro de la vista.</param>
        private GameObject createGrupo(Grupo grupo, GameObject grupoLista, Transform padre, float offset)
        {
            Debug.Log("CREATE GRUPO", this);
            // The copy is created as a child of padre, and the caller's offset then sets its Y
            // inside that parent.
            GameObject instance = GameObject.Instantiate(grupoLista, padre);
            instance.SetActive(true);
            // The prefab must carry a GUIGrupo component, because its labels and buttons are
            // filled in next.
            GUIGrupo script = instance.GetComponent<GUIGrupo>();
            script.Nombre.text = grupo._Nombre;
            script.Numero.text = grupo._Numero.ToString() + " usuarios";
            script.Group = grupo;
            // The delete button is shown only in management mode, where SelectUsuario is false.
            script.EnableDeleteButton = !SelectUsuario;

            // The landscape layout also places the Ojo element and widens the line to 2048; the
            // portrait layout leaves Ojo as the prefab has it.
            if (_pantallaLandscape)
            {
                Colocar(script.Nombre.gameObject, 2, 30);
                Colocar(script.Numero.gameObject, 10, 30);
                Colocar(script.EliminarButton.gameObject, 21, 30);
                Colocar(script.Ojo.gameObject, 23, 30);
                Colocar(script.Linea.gameObject, 1, 2);
                script.Linea.width = 2048;
            }
            else
            {
                Colocar(script.Nombre.gameObject, 8, 30);
                Colocar(script.Numero.gameObject, 8, 30);
                Colocar(script.EliminarButton.gameObject, 23, 30);
                Colocar(script.Linea.gameObject, 1, 2);
            }

            // The row reacts to clicks only when a group is being picked.
            instance.GetComponent<UIButton>().enabled = SelectUsuario;
            instance.transform.localScale = Vector3.one;
            // Only Y is replaced, so X and Z stay as the prefab set them.
            instance.transform.localPosition = new Vector3(instance.transform.localPosition.x, offset, instance.transform.localPosition.z);
            // Dragging a row scrolls this view's UIScrollView instead of being swallowed by the
            // row.
            instance.GetComponent<UIDragScrollView>().scrollView = transform.GetComponent<UIScrollView>();
            return instance;
        }

        /////////////////////////////////////////////////////////////////////////////////
        /// <sumary>
        /// Método perteneciente al interface IVista.
        /// Cada vista la implementa de manera diferente.
        /// </sumary>
        public override void Init()
        {
            base.Init();
            // Old rows of the current orientation are destroyed first, so a repeated Init doesn't
            // stack a second copy of the list.
            RefreshInit();
            NGUIForm formulario = GetComponent<NGUIForm>();
            formulario.AddField(_sesionManager._Usuario._Email);
            formulario.AddField(_sesionManager._Sesion);
            // The count argument is 1, matching the single set of fields added above; the reply is
            // handled by InitCallback.
            formulario.SubmitN(1, true, true, false, false, null, new ResponseHandler(InitCallback));
            // The fields are cleared so the next submit on this form starts empty.
            formulario.ClearFields();
        }

        private void InitCallback(Response response, object obj = null)
        {
            if (CheckAbortCallback())
                return;

            // The foreach loops below cast each parsed Tabla to Grupo, so an element of another
            // type throws InvalidCastException.
            Tabla[] grupos = _parserManager.Parse(response.Text);

            Manager<GUIManager>.Log("InitCallback");

            // Rows start at Y = -65 and step down by 110, so three groups sit at -65, -175 and
            // -285.
            float offset = -65;
            // Index 0 is the portrait parent and index 1 the landscape parent for the new rows.
            MenuElement menuPortrait = _menuElements[0];
            MenuElement menuLandscape = _menuElements[1];
            if (_pantallaLandscape)
            {
                foreach (Grupo grupo in grupos)
                {
                    // An empty filter keeps every group. The group name is lowercased and stripped of
                    // accents as TextoFiltro is.
                    if (TextoFiltro.Length < 1 || QuitarTildes(grupo._Nombre.ToLower()).Contains(TextoFiltro))
                    {
                        // _listaGrupos keeps only the groups that passed the filter, not every
                        // parsed group.
                        _listaGrupos.Add(grupo);
                        GameObject button = createGrupo(grupo, _grupoListaLand, menuLandscape.transform, offset);
                        _gruposLandscape.Add(button);
                        offset = offset - 110;

                    }
                }
            }
            else
            {
                foreach (Grupo grupo in grupos)
                {
                    // Same filter as in the landscape branch.
                    if (TextoFiltro.Length < 1 || QuitarTildes(grupo._Nombre.ToLower()).Contains(TextoFiltro))
                    {
                        _listaGrupos.Add(grupo);
                        GameObject button = createGrupo(grupo, _grupoListaPort, menuPortrait.transform, offset);
                        _gruposPortrait.Add(button);
                        offset = offset - 110;
                    }
                }
            }
            //Al actualizar da saltos, hay que centrar.
            StartCoroutine(ResetScrollbar());
        }

        private IEnumerator ResetScrollbar()
        {
            // Waiting one frame lets the rows created in InitCallback exist before the view state
            // is touched.
            yield return null;
            //si la vista inicial estaba a medias se refresca para evitar errores
            if (Manager<GUIManager>.Instance.VistaActual == Vista.Carga)
            {
                // If the GUI is still on the loading view, it is switched to this view.
                Manager<GUIManager>.Instance.VistaActual = _Vista;
            }
            yield return null;
            // After a second frame the landscape scrollbar is set to -0.15, and this happens in
            // portrait too.
            _scrollBarLand.value = -0.15f;
            // The list's parent is reached through the first row, so nothing is reset when no
            // group passed the filter.
            if (_gruposLandscape.Count > 0)
                _gruposLandscape[0].transform.parent.transform.localPosition = Vector3.zero;
        }

        public override void OnCambioVista()
        {
            base.OnCambioVista();
            
            // Nothing happens while this view's panel is disabled.
            if (Panel.enabled)
            {
                // The first visible entry loads from the server; later entries only lay out the
                // rows already built.
                if (!Iniciado)
                {
                    Init();
                    Iniciado = true;
                }
                else
                {
                    Refresh();
                }

                // Row click state is brought in line with SelectUsuario before the bottom bar is
                // set up.
                EnableButtons();
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Volver, true);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Pictograma, false);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Nombre, true, false);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Cancelar, false);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Confirmar, false);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Favorito, false);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.AsignarUsuario, false);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.CrearGrupo, false);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Compartido, false);
                // Only Volver, Nombre and Refresco are shown in this view's bottom bar; the other
                // entries are hidden.
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Refresco, true);

                BarraInferior.GetComponent<BarraInferior>().Nombre = "Grupos";
            }
        }


        public override void AsignarGrupo()
        {
            base.AsignarGrupo();
            Manager<GUIManager>.Log("AsignarGrupo");
            // The new mode reaches existing rows only through a later EnableButtons, Refresh or
            // createGrupo.
            SelectUsuario = true;
        }

        /// <summary>
        /// Only the rows of the current orientation are updated.
        /// </summary>
        private void EnableButtons()
        {
            if (_pantallaLandscape)
            {
                foreach (GameObject button in _gruposLandscape)
                {
                    button.GetComponent<UIButton>().enabled = SelectUsuario;
                }
            }
            else
            {
                foreach (GameObject button in _gruposPortrait)
                {
                    button.GetComponent<UIButton>().enabled = SelectUsuario;
                }
            }
        }

        /// <summary>
        /// Método para reordenar los elementos de la lista de grupos.
        /// </summary>
        private void Refresh()
        {
            // Uses the same -65 start and 110 step as InitCallback, so after a removal the
            // remaining rows close the gap: with the second of three removed, the other two move
            // to -65 and -175.
            float offset = -65;
            if (_pantallaLandscape)
            {
                foreach (GameObject grupo in _gruposLandscape)
                {
                    grupo.transform.localPosition = new Vector3(grupo.transform.localPosition.x, offset, grupo.transform.localPosition.z);
                    // The delete button is also switched here, so a change of SelectUsuario takes
                    // effect on existing rows.
                    grupo.GetComponent<GUIGrupo>().EnableDeleteButton = !SelectUsuario;
                    offset = offset - 110;
                }
            }
            else
            {
                foreach (GameObject grupo in _gruposPortrait)
                {
                    grupo.transform.localPosition = new Vector3(grupo.transform.localPosition.x, offset, grupo.transform.localPosition.z);
                    grupo.GetComponent<GUIGrupo>().EnableDeleteButton = !SelectUsuario;
                    offset = offset - 110;
                }
            }
        }

        /// <summary>
        /// Método para vaciar los elementos de la lista de grupos.
        /// </summary>
        private void RefreshInit()
        {
            // Cancelar and Confirmar are hidden because any pending deletion is dropped from view
            // along with the list.
            BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Cancelar,false);
            BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Confirmar, false);
            if (_pantallaLandscape)
            {
                foreach (GameObject grupo in _gruposLandscape)
                {
                    // Unity's Destroy takes effect at the end of the frame; clearing the list
                    // right after stops later code from reaching these rows.
                    Destroy(grupo);
                }

                _gruposLandscape.Clear();

            }
            else
            {
                foreach (GameObject grupo in _gruposPortrait)
                {
                    Destroy(grupo);
                }

                _gruposPortrait.Clear();
            }
            // The pending deletion lists are not cleared here.
            _listaGrupos.Clear();
        }

        public void Eliminar(GameObject grupo)
        {
            Debug.Log("Eliminar Grupo");
            // DataChanged stays true until GrupoEliminado handles the reply.
            DataChanged = true;
            if (_pantallaLandscape)
            {
                _gruposEliminarLand.Add(grupo);
                _gruposLandscape.Remove(grupo);
            }
            else
            {
                _gruposEliminarPort.Add(grupo);
                _gruposPortrait.Remove(grupo);
            }
            // The row is deactivated before Refresh so that the remaining rows take its place.
            grupo.SetActive(false);
            Refresh();
            grupo.SetActive(false);
        }

        public override void Confirm()
        {
            base.Confirm();

            //Primero eliminamos
            int count;
            // Only the pending list of the current orientation is sent.
            if (_pantallaLandscape)
            {
                count = _gruposEliminarLand.Count;
                foreach (GameObject eliminar in _gruposEliminarLand)
                {
                    // Each group adds three fields in this order (email, session, group id), and
                    // count tells SubmitN how many such sets there are.
                    _eliminarGruposForm.AddField(_sesionManager._Usuario._Email);
                    _eliminarGruposForm.AddField(_sesionManager._Sesion.ToString());
                    _eliminarGruposForm.AddField(eliminar.GetComponent<GUIGrupo>().Group._Id.ToString());
                }
            }
            else
            {
                count = _gruposEliminarPort.Count;
                foreach (GameObject eliminar in _gruposEliminarPort)
                {
                    _eliminarGruposForm.AddField(_sesionManager._Usuario._Email);
                    _eliminarGruposForm.AddField(_sesionManager._Sesion.ToString());
                    _eliminarGruposForm.AddField(eliminar.GetComponent<GUIGrupo>().Group._Id.ToString());
                }
            }
            // With no pending groups count is 0 and no field was added.
            _eliminarGruposForm.SubmitN(count, false, true, false, false, null, new ResponseHandler(GrupoEliminado));
            _eliminarGruposForm.ClearFields();
            // The sent groups are no longer pending, so a later Confirm, Cancel or Volver leaves them out.
            _gruposEliminarLand.Clear();
            _gruposEliminarPort.Clear();
            ((_guiManager.GetVistaController(Vista.ListaUsuarios)) as VistaListaUsuarios).Iniciado = false;
            // This message is shown right away; GrupoEliminado replaces it when the reply arrives.
            _guiManager.ShowMensajeConfirmacion("Eliminando grupos","Se están realizando las acciones solicitadas...");

        }

        public void GrupoEliminado(Response response, object obj = null)
        {
            // The success message appears only when CheckResponse accepts the reply.
            if (NetworkManager.CheckResponse(response))
            {
                _guiManager.ShowMensajeConfirmacion("Grupos eliminados", "Los grupos fueron eliminados correctamente.");
            }

            // DataChanged is reset whether or not the deletion succeeded.
            DataChanged = false;
        }

        public override void Cancel()
        {
            base.Cancel();

            // Hiding Cancelar and Confirmar ends the pending-deletion state in the bar.
            BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Cancelar, false);
            BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Confirmar, false);

            if (_pantallaLandscape)
            {
                foreach (GameObject grupo in _gruposEliminarLand)
                {
                    // Restored rows are appended after the remaining ones, so with rows A, B and C
                    // where B was removed, the order after Cancel is A, C, B.
                    _gruposLandscape.Add(grupo);
                    grupo.SetActive(true);
                }
                _gruposEliminarLand.Clear();
            }
            else
            {
                foreach (GameObject grupo in _gruposEliminarPort)
                {
                    _gruposPortrait.Add(grupo);
                    grupo.SetActive(true);
                }
                _gruposEliminarPort.Clear();
            }

            // Refresh then places the restored rows at the end of the list.
            Refresh();
        }

        public override void Volver()
        {
            // Same restore steps as Cancel, run after the base Volver.
            base.Volver();

            BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Cancelar, false);
            BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Confirmar, false);

            if (_pantallaLandscape)
            {
                foreach (GameObject grupo in _gruposEliminarLand)
                {
                    // As in Cancel, restored rows go to the end of the list.
                    _gruposLandscape.Add(grupo);
                    grupo.SetActive(true);
                }
                _gruposEliminarLand.Clear();
            }
            else
            {
                foreach (GameObject grupo in _gruposEliminarPort)
                {
                    _gruposPortrait.Add(grupo);
                    grupo.SetActive(true);
                }
                _gruposEliminarPort.Clear();
            }

            // Refresh then places the restored rows at the end of the list.
            Refresh();
        }

        public void CambiarVistaGrupos()
        {
            // Se tiene que abrir la vista de grupos en modo gestión.
            SelectUsuario = false;
            // The first call loads the list with delete buttons shown; later calls only re-lay out
            // the rows and show their delete buttons, leaving row clicks to EnableButtons.
            if (!Iniciado)
            {
                Init();
                Iniciado = true;
            }
            else
            {
                Refresh();
            }
        }
    }
}
