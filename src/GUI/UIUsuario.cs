using UnityEngine;

namespace TallaRen.GUI
{
    /// <summary>
    /// Fila de un usuario en VistaListaUsuarios: nombre, grupo, ojo para ver el perfil, marca de
    /// selección y medallas de recompensas sin conceder.
    /// </summary>
    public class UIUsuario : MonoBehaviour
    {
        [SerializeField]
        private UILabel _nombre;
        [SerializeField]
        private UILabel _grupo;
        [SerializeField]
        private UISprite _ojo;
        [SerializeField]
        private UISprite _check;
        [SerializeField]
        private UISprite _medalla;
        [SerializeField]
        private UISprite _medalla2;

        private Usuario _usuario;
        private bool _seleccionado;

        public UILabel _Nombre { get { return _nombre; } }

        public UILabel _Grupo { get { return _grupo; } }

        public Usuario Usuario { get { return _usuario; } set { _usuario = value; } }

        /// <summary>
        /// Medalla normal; se cambia por Medalla2 cuando el usuario tiene recompensas sin conceder.
        /// </summary>
        public UISprite Medalla { get { return _medalla; } }

        public UISprite Medalla2 { get { return _medalla2; } }

        /// <summary>
        /// Shows or hides the view button. The sprite, UIButton and BoxCollider are switched so
        /// that a hidden button also stops receiving clicks, as in GUIGrupo.
        /// </summary>
        public bool EnableEyeSelection
        {
            get { return _ojo.enabled; }
            set
            {
                _ojo.enabled = value;
                _ojo.GetComponent<UIButton>().enabled = value;
                _ojo.GetComponent<BoxCollider>().enabled = value;
            }
        }

        /// <summary>
        /// Marca la fila como seleccionada y se lo dice a la lista.
        /// </summary>
        public void Check()
        {
            _seleccionado = true;
            _check.enabled = true;
            (Manager<GUIManager>.Instance.GetVistaController(Vista.ListaUsuarios) as VistaListaUsuarios).CogerUsuario(true, _usuario);
        }

        public void ResetMedallas()
        {
            _medalla.enabled = true;
            _medalla2.enabled = false;
        }

        /// <summary>
        /// Pulsación sobre la fila en modo selección. Si la lista se abrió para asignar un
        /// calendario, el calendario se asigna a este usuario y se vuelve a él; si no, la fila se
        /// marca o desmarca.
        /// </summary>
        public void Select()
        {
            GUIManager guiManager = Manager<GUIManager>.Instance;
            VistaListaUsuarios lista = guiManager.GetVistaController(Vista.ListaUsuarios) as VistaListaUsuarios;

            if (lista._fromAsignarCalendario)
            {
                VistaCalendario calendario = guiManager.GetVistaController(Vista.CrearCalendario) as VistaCalendario;
                calendario.DataChanged = true;
                calendario.GrupoSelected = null;
                calendario.UserSelected = _usuario._Email;
                lista._fromAsignarCalendario = false;
                lista.SelectUsuario = false;
                lista.Iniciado = false;
                guiManager.ShowUserAsignado(1);
                guiManager.VistaActual = Vista.CrearCalendario;
                return;
            }

            _seleccionado = !_seleccionado;
            _check.enabled = _seleccionado;
            lista.CogerUsuario(_seleccionado, _usuario);
        }

        /// <summary>
        /// Botón ojo: muestra el perfil del usuario.
        /// </summary>
        public void VerPerfil()
        {
            (Manager<GUIManager>.Instance.GetVistaController(Vista.Usuario) as VistaUsuario).MostrarUsuario(_usuario);
            Manager<GUIManager>.Instance.VistaActual = Vista.Usuario;
        }

        /// <summary>
        /// Medalla de recompensas sin conceder: abre las recompensas disponibles del usuario.
        /// </summary>
        public void ShowRecompensas()
        {
            if (_medalla2.enabled)
            {
                (Manager<GUIManager>.Instance.GetVistaController(Vista.ListaUsuarios) as VistaListaUsuarios).ShowRecompensasDisponibles(_usuario._Email);
            }
        }
    }
}
