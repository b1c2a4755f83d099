/*
 * Pictogram button for the agenda-creation view. It first tells that view whether the main
 * pictogram is being chosen, then forwards the choice to the bottom bar for the main pictogram or
 * to the task GUI otherwise.
 */
using UnityEngine;

namespace TallaRen.GUI
{
	public class SelectPicto : MenuElement
    {
        [SerializeField]
        private bool _isMainPictogram;
        [SerializeField]
        private BarraInferior _barraInferior;
        [SerializeField]
        private GUITarea _guiTarea;

        public void Select()
        {
            // In any other view the flag is not passed on, but the forwarding below still runs.
            if (Manager<GUIManager>.Instance.VistaActual == Vista.CrearAgenda)
            {
                VistaController vista = Manager<GUIManager>.Instance.GetVistaController(Vista.CrearAgenda);
                (vista as VistaAgenda).IsMainPictogram = _isMainPictogram;
            }

            if (_isMainPictogram)
            {
                _barraInferior.SelectPictogram();
            }
            else
            {
                _guiTarea.SelectPictogram();
            }
        }
	}
}
