/*
 * Offers edit choices for one of three targets: a task selector, a subtask or the bottom bar. Each
 * Show overload stores its own target and sets the other two to null. The action methods then tell
 * the targets apart by testing the task first, then the subtask, and otherwise use the bar. The
 * picking actions record the pictogram's parent GameObject on a view controller so it can be
 * replaced later, then start the picker and close the window.
 */
using UnityEngine;

namespace TallaRen.GUI
{
    public class VentanaSeleccionEdicion : MonoBehaviour
    {
        /// <summary>
        /// Only the field matching the most recent Show overload is non-null. The other two are
        /// cleared so the checks in SelectPictograma and SelectFoto pick the right branch.
        /// </summary>
        private IPictogramaSelector _tareaEditar;
        private GUISubtarea _subtarea;
        private BarraInferior _barra;

        public void Show(IPictogramaSelector tarea)
        {
            _tareaEditar = tarea;
            _subtarea = null;
            _barra = null;
            gameObject.SetActive(true);
        }

        public void Show(GUISubtarea subtarea)
        {
            _tareaEditar = null;
            _subtarea = subtarea;
            _barra = null;
            gameObject.SetActive(true);
        }

        public void Show(BarraInferior barra)
        {
            _tareaEditar = null;
            _subtarea = null;
            _barra = barra;
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            Debug.Log("" + this.name + " hidden!!!");
            gameObject.SetActive(false);
        }

        /// <summary>
        /// EditTarea and EditSubtarea use only _tareaEditar, so they expect the window to have been
        /// opened with Show(IPictogramaSelector).
        /// </summary>
        public void EditTarea()
        {
            Manager<GUIManager>.Instance.ShowEditTarea(_tareaEditar);
            Hide();
        }

        public void EditSubtarea()
        {
            _tareaEditar.ShowSubtareas();
            Hide();
        }

        public void SelectPictograma()
        {
            // For a task, the controller depends on the current view. CrearAgenda and Hoy map to
            // their own controllers, and any other view maps to SubtareasHoy.
            if (_tareaEditar != null)
            {
                if(Manager<GUIManager>.Instance.VistaActual == Vista.CrearAgenda)
                {
                    (Manager<GUIManager>.Instance.GetVistaController(Vista.CrearAgenda) as VistaAgenda)._PictogramaCambiar = _tareaEditar.Pictograma.transform.parent.gameObject;
                }
                else if(Manager<GUIManager>.Instance.VistaActual == Vista.Hoy)
                {
                    (Manager<GUIManager>.Instance.GetVistaController(Vista.Hoy) as VistaHoy)._PictogramaCambiar = _tareaEditar.Pictograma.transform.parent.gameObject;
                }
                else
                {
                    (Manager<GUIManager>.Instance.GetVistaController(Vista.SubtareasHoy) as VistaSubtareasHoy)._PictogramaCambiar = _tareaEditar.Pictograma.transform.parent.gameObject;
                }
            }
            else if (_subtarea != null)
            {
                (Manager<GUIManager>.Instance.GetVistaController(Vista.Subtareas) as VistaSubtarea)._PictogramaCambiar = _subtarea.Pictograma.transform.parent.gameObject;
            }
            else
            {
                (Manager<GUIManager>.Instance.GetVistaController(Vista.CrearAgenda) as VistaAgenda)._PictogramaCambiar = _barra.GetPictograma().transform.parent.gameObject;
            }
            
            (Manager<GUIManager>.Instance.GetPantallaController(Pantalla.SeleccionPictograma) as PantallaSeleccionPic).ChangeImagenTarea = true;
            // Set after ChangeImagenTarea so the selection screen already has the flag when it
            // becomes the current screen.
            Manager<GUIManager>.Instance.PantallaActual = Pantalla.SeleccionPictograma;
            Hide();
        }

        public void SelectFoto()
        {
            // Unlike SelectPictograma, the task case here always targets the CrearAgenda
            // controller, whatever view is current.
            if (_tareaEditar != null)
            {
                Debug.Log("Pic: " + _tareaEditar.Pictograma.transform.parent.name);
                (Manager<GUIManager>.Instance.GetVistaController(Vista.CrearAgenda) as VistaAgenda)._PictogramaCambiar = _tareaEditar.Pictograma.transform.parent.gameObject;
                (_tareaEditar as MonoBehaviour).gameObject.SetActive(true);
                // In each branch the pictogram to replace is recorded on a view controller before
                // SelectImage starts the image choice on the target.
                _tareaEditar.SelectImage();
            }
            else if (_subtarea != null)
            {
                (Manager<GUIManager>.Instance.GetVistaController(Vista.Subtareas) as VistaSubtarea)._PictogramaCambiar = _subtarea.Pictograma.transform.parent.gameObject;
                _subtarea.SelectImage();
            }
            else
            {
                (Manager<GUIManager>.Instance.GetVistaController(Vista.CrearAgenda) as VistaAgenda)._PictogramaCambiar = _barra.GetPictograma().transform.parent.gameObject;
                _barra.SelectImage();
            }
            Hide();
        }
    }
}
