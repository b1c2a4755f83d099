/*
 * Keeps the signed-in user and the session token and sends profile-picture updates. Init fills
 * both from a login reply. UpdateProfileImage then sends the user's email, the token and the new
 * picture through the NGUIForm on the same object, and the callback reports the outcome through
 * GUIManager dialogs.
 */
using UnityEngine;

using TallaRen.GUI;

/**
 * Desde este manager pueden requerirse operaciones a nivel de red que afecten a usuarios
 */
namespace TallaRen{
    public class SesionManager : Manager<SesionManager>
    {
        private Usuario _usuario;
        private string _sesion;

        public Usuario _Usuario { get { return _usuario; } set {
                _usuario = value;
                // When IsTEAAF is true for the new user, simulation is turned off on the principal
                // screen; assigning null or any other user leaves it as it is.
                if (_usuario != null && _usuario.IsTEAAF)
                {
                    var pc = Manager<GUIManager>.Instance.GetPantallaController(PANTALLAS.PRINCIPAL) as PrincipalController;
                    pc.AllowSimulation = false;
                }
            }
        }
        /// <summary>
        /// The log shows only whether a session is set, never the token itself.
        /// </summary>
        public string _Sesion { get { return _sesion; } set { _sesion = value; Debug.Log("(1) JJJJJJJJJJJJJJJJJJJJJJJJJJJJJJJJ -> " + (string.IsNullOrEmpty(_sesion) ? "" : "***")); } }

        public void Init(string stringJson)
        {
            // Parse chooses its format from NetworkManager's last response, but the session is
            // then read as JSON data[0].sesion. This expects a JSON reply whose first record is a
            // Usuario; any other type fails the cast.
            Tabla[] tablas = Manager<ParserManager>.Instance.Parse(stringJson);
            _Usuario = (Usuario)(tablas[0]);
            SimpleJSON.JSONNode aux = SimpleJSON.JSONNode.Parse(stringJson);
            _Sesion = (string)aux["data"][0]["sesion"];
        }

        public void UpdateProfileImage(string image)
        {
            Log("Updating PROFILE picture");
            
            NGUIForm form = GetComponent<NGUIForm>();
            form.ClearFields();
            // The local photo changes before the request is sent, so it stays changed even when
            // the server rejects the update.
            _usuario._Foto = image;

            // Fields are added in the order email, session, picture.
            form.AddField(_usuario._Email);
            form.AddField(_sesion);
            form.AddField(_usuario._Foto);
            form.SubmitN(1, true, true, false, false, null, new ResponseHandler(ProfilePictureCallback));
        }

        private void ProfilePictureCallback(Response response, object obj=null)
        {
            if (NetworkManager.CheckResponse(response))
            {
                Manager<GUIManager>.Instance.ShowMensajeConfirmacion("Imagen de perfil", "La imagen de perfil ha sido actualizada");
                // After the confirmation the principal screen is refreshed.
                Manager<GUIManager>.Instance.GetPantallaController(PANTALLAS.PRINCIPAL).Refresh();
            }
            else
            {
                Manager<GUIManager>.Instance.ShowErrorGenerico("Imagen de perfil", "La imagen de perfil no pudo ser actualizada");
            }
        }
    }

    

}
