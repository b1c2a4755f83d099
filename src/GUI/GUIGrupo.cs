/*
 * A row in the groups list, bound to one Grupo. It can delete the group through VistaGrupos, set
 * the group's users as the assignees of the calendar being edited, or open the users list for this
 * group. EnableDeleteButton controls the delete button and the eye button together.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TallaRen.GUI
{
    public class GUIGrupo : MonoBehaviour
    {
        [SerializeField]
        private UILabel _nombre;
        [SerializeField]
        private UILabel _numeroUsuarios;
        [SerializeField]
        private UISprite _eliminar;
        [SerializeField]
        private UISprite _ojo;
        [SerializeField]
        private UISprite _linea;

        private Grupo _grupo;
        private int _index;


        public UILabel Nombre { get { return _nombre ; } }

        public UILabel Numero { get { return _numeroUsuarios; } }

        public UISprite EliminarButton { get { return _eliminar; } }

        public UISprite Linea { get { return _linea; } }

        public int Index { get { return _index; }set { _index = value; } }

        public Grupo Group { get { return _grupo; } set { _grupo = value; } }

        public UISprite Ojo { get { return _ojo; } }

        /// <summary>
        /// The getter reports only the delete sprite. The setter switches the sprite, the UIButton
        /// and the BoxCollider of both buttons, so hidden buttons also stop taking clicks.
        /// </summary>
        public bool EnableDeleteButton
        {
            get {return _eliminar.enabled; }
            set
            {
                _eliminar.enabled = value;
                _eliminar.GetComponent<UIButton>().enabled = value;
                _eliminar.GetComponent<BoxCollider>().enabled = value;

                _ojo.enabled = value;
                _ojo.GetComponent<UIButton>().enabled = value;
                _ojo.GetComponent<BoxCollider>().enabled = value;
            }
        }

        public void Eliminar()
        {
            (Manager<GUIManager>.Instance.GetVistaController(Vista.Grupos) as VistaGrupos).Eliminar(gameObject);
        }

        /// <summary>
        /// Marks the calendar data as changed and clears any single selected user before storing
        /// the group's user list, so the group replaces a user selection. It then shows the group's
        /// _Numero as the assignee and switches the view.
        /// </summary>
        public void SelectGrupo()
        {
            (Manager<GUIManager>.Instance.GetVistaController(Vista.CrearCalendario) as VistaCalendario).DataChanged = true;
            (Manager<GUIManager>.Instance.GetVistaController(Vista.CrearCalendario) as VistaCalendario).UserSelected = "";

            (Manager<GUIManager>.Instance.GetVistaController(Vista.CrearCalendario) as VistaCalendario).GrupoSelected = _grupo._Usuarios;
            Manager<GUIManager>.Instance.ShowUserAsignado(_grupo._Numero);
            GetComponent<MenuElement>().CambioVista();
        }

        public void ShowGrupo()
        {
            // Writes the call and each user entry of the group to the log before the view changes.
            Manager<GUIManager>.Log("ShowGrupo");
            List<string> lista = _grupo._Usuarios;
            for(int i = 0; i < lista.Count; i++)
            {
                Manager<GUIManager>.Log(lista[i]);
            }
            (Manager<GUIManager>.Instance.GetVistaController(Vista.ListaUsuarios) as VistaListaUsuarios).Grupo = _grupo._Nombre;
            (Manager<GUIManager>.Instance.GetVistaController(Vista.ListaUsuarios) as VistaListaUsuarios).GrupoId = _grupo._Id;
            (Manager<GUIManager>.Instance.GetVistaController(Vista.ListaUsuarios) as VistaListaUsuarios).Iniciado = false;
            // The users list controller receives the group name, the group id and Iniciado reset
            // to false before VistaActual changes to that view.
            Manager<GUIManager>.Instance.VistaActual = Vista.ListaUsuarios;
        }





    }
}
