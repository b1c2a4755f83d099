/*
 * Handles the create-group popup. Confirm asks the user-list view to create a group named by the
 * label's current text. Both paths reset the label to its placeholder and hide the popup, and
 * Cancel also tells the attached MenuElement that the view changed.
 */
using UnityEngine;

namespace TallaRen.GUI
{
    public class CreateGroup : MonoBehaviour
    {
        [SerializeField]
        private UILabel _nombreGrupo;
        public void Confirm()
        {
            (Manager<GUIManager>.Instance.GetVistaController(Vista.ListaUsuarios) as VistaListaUsuarios).CreateGrupo(_nombreGrupo.text);
            _nombreGrupo.text = "Nombre del grupo...";
            Manager<GUIManager>.Instance.HideCreateGroup();
        }

        public void Cancel()
        {
            _nombreGrupo.text = "Nombre del grupo...";
            Manager<GUIManager>.Instance.HideCreateGroup();
            gameObject.GetComponent<MenuElement>().CambioVista();
        }
    }
}
