/*
 * Lets a user edit another user's validation image type and color. Show preloads two popup lists
 * from that user's current enum values and keeps the user. Confirm later reads two labels and
 * sends the chosen values through a form tagged with the session user's email and session. It then
 * copies the values onto the user shown in the Usuario view and refreshes the current view. The
 * window closes whether or not anything was sent.
 */
using System;

using UnityEngine;

namespace TallaRen.GUI
{
    public class VentanaPreferencias : MonoBehaviour
    {
        /// <summary>
        /// Set by Show, and Confirm reads its email, so Show has to run before Confirm.
        /// </summary>
        private Usuario _usuario;

        [SerializeField]
        private UILabel _imagenes;
        [SerializeField]
        private UILabel _colores;
        [SerializeField]
        private UIPopupList _listaImagenes;
        [SerializeField]
        private UIPopupList _listaColores;
        [SerializeField]
        private NGUIForm _form;

        public void Show(Usuario user)
        {
            gameObject.SetActive(true);
            _listaImagenes.value = user._ImagenValidacion.ToString();
            _listaColores.value = user._ColorValidacion.ToString();
            _usuario = user;
        }

        public void Confirm()
        {
            try
            {
                // Enum.Parse throws ArgumentException for a name that matches no member, and
                // throws ArgumentNullException, a subclass of it, for null text. Both end in the
                // catch below.
                Usuario.TipoValidacion image = (Usuario.TipoValidacion)Enum.Parse(typeof(Usuario.TipoValidacion), _imagenes.text);
                Usuario.ColorValidacion color = (Usuario.ColorValidacion)Enum.Parse(typeof(Usuario.ColorValidacion), _colores.text);

                // Enum.Parse also accepts numeric text, so "9" parses even if no member has the
                // value 9. IsDefined rejects such values, and in that case nothing is submitted.
                if (Enum.IsDefined(typeof(Usuario.TipoValidacion), image) && Enum.IsDefined(typeof(Usuario.ColorValidacion), color))
                {
                    int imageValue = (int)Enum.Parse(typeof(Usuario.TipoValidacion), _imagenes.text);
                    int colorValue = (int)Enum.Parse(typeof(Usuario.ColorValidacion), _colores.text);
                    // The fields go in this order: session user's email, session, edited user's
                    // email, then image and color as integers.
                    _form.AddField(Manager<SesionManager>.Instance._Usuario._Email);
                    _form.AddField(Manager<SesionManager>.Instance._Sesion);
                    _form.AddField(_usuario._Email);
                    _form.AddField(imageValue.ToString());
                    _form.AddField(colorValue.ToString());
                    _form.SubmitN(1,true);
                    // Cleared after sending so the next Confirm starts from an empty form.
                    _form.ClearFields();
                    Manager<GUIManager>.Log("Confirmar!");
                    (Manager<GUIManager>.Instance.GetVistaController(Vista.Usuario) as VistaUsuario).UsuarioMostrar._ImagenValidacion = (Usuario.TipoValidacion)Enum.Parse(typeof(Usuario.TipoValidacion), _imagenes.text);
                    (Manager<GUIManager>.Instance.GetVistaController(Vista.Usuario) as VistaUsuario).UsuarioMostrar._ColorValidacion = (Usuario.ColorValidacion)Enum.Parse(typeof(Usuario.ColorValidacion), _colores.text);
                    // Refreshes whichever view is current, after the Usuario view's displayed user
                    // has received the new image and color.
                    Manager<GUIManager>.Instance.GetVistaController(Manager<GUIManager>.Instance.VistaActual).RefrescarVistaDelayed();
                }
            }
            catch (ArgumentException)
            {
                Debug.LogError("No existe ese tipo de imagen en el enumerado.");
            }

            // Runs the same way after a send, after rejection by IsDefined, or after a caught
            // parse error.
            Hide();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
