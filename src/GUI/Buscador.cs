/*
 * Pushes the search box text into the current view's filter once it has more than two characters,
 * or when it is emptied. One or two characters leave the filter unchanged.
 */
using UnityEngine;

namespace TallaRen.GUI
{
    public class Buscador : MonoBehaviour
    {
        public void OnChange()
        {
            string label = GetComponentInChildren<UIInput>().label.text;
            if (label.Length > 2 || label.Length == 0)
            {
                Manager<GUIManager>.Instance.GetVistaController(Manager<GUIManager>.Instance.VistaActual).TextoFiltro = label;
            }
        }
    } 
}
