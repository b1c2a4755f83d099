/*
 * Grants a reward from a popup. Other code first sets the user, date, order and reward id through
 * the properties. Confirm looks up the matching pending entry in the main screen's reward list,
 * sends the grant request, removes that entry locally and reshows the user's available rewards.
 * The callback hides the popup and refreshes available rewards on success, or shows a generic
 * error.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TallaRen.GUI
{
    public class ConcederRecompensa : MonoBehaviour
    {
        private GUIManager _guiManager;
        private string _usuario = "";
        private int _dia, _mes;
        private string _fecha;
        private int _orden;

        private int _idRecompensa;

        [SerializeField]
        private NGUIForm _concederRecompensa;

        public string Usuario
        {
            get
            {
                return _usuario;
            }
            set
            {
                _usuario = value;
            }
        }

        public int Dia
        {
            get
            {
                return _dia;
            }
            set
            {
                _dia = value;
            }
        }
        public int Mes
        {
            get
            {
                return _mes;
            }
            set
            {
                _mes = value;
            }
        }

        public string Fecha
        {
            get
            {
                return _fecha;
            }
            set
            {
                _fecha = value;
            }
        }

        public int Orden
        {
            get
            {
                return _orden;
            }
            set
            {
                _orden = value;
            }
        }

        public int IdRecompensa
        {
            get
            {
                return _idRecompensa;
            }
            set
            {
                _idRecompensa = value;
            }
        }

        void Start()
        {
            _guiManager = Manager<GUIManager>.Instance;
        }

        public void Confirm()
        {           
            List<RecompensaUsuario> lista = (_guiManager.GetPantallaController(Pantalla.Principal) as PrincipalController).ListaRecompensas;
            // The search stops at the first entry matching user, date and reward id. With no
            // match, idx ends at lista.Count; for example, three entries and no match leave idx at
            // 3.
            int idx = 0;
            for (; idx < lista.Count; idx++)
            {
                if (lista[idx].EmailUsuario == this.Usuario && lista[idx].Fecha == _fecha && lista[idx].IDRecompensa == IdRecompensa)
                    break;
            }
            // The user's row is reset and the request sent whenever the list has any entry,
            // matched or not. With an empty list, Confirm does nothing and the popup stays open.
            if (lista.Count > 0)
            {
                (_guiManager.GetVistaController(Vista.ListaUsuarios) as VistaListaUsuarios).ResetUsuario(_usuario);
                Debug.Log("Concediendo recompensa a " + _usuario);
                _concederRecompensa.AddField(Manager<SesionManager>.Instance._Usuario._Email);
                _concederRecompensa.AddField(Manager<SesionManager>.Instance._Sesion);
                _concederRecompensa.AddField(_usuario);
                _concederRecompensa.AddField(_fecha);
                _concederRecompensa.AddField(_orden.ToString());
                _concederRecompensa.SubmitN(1, true, false, false, false, null, new ResponseHandler(this.ConcederCallback));
                _concederRecompensa.ClearFields();

                // The matched entry is removed without waiting for ConcederCallback, so it stays
                // removed even when the callback reports an error.
                if (idx < lista.Count)
                    (_guiManager.GetPantallaController(Pantalla.Principal) as PrincipalController).ListaRecompensas.RemoveAt(idx);
                (Manager<GUIManager>.Instance.GetVistaController(Vista.ListaUsuarios) as VistaListaUsuarios).ShowRecompensasDisponibles(_usuario);
            }
        }

        public void ConcederCallback(Response response, object obj = null)
        {
            if (NetworkManager.CheckResponse(response))
            {
                _guiManager.HideConcederRecompensa();
                _guiManager.UpdateRecompensasDisponibles();
            }
            else
            {
                _guiManager.ShowErrorGenerico("Conceder recompensa", "No se pudo conceder la recompensa.");
            }
        }

        /// <summary>
        /// Cancelling sends nothing but still reshows the user's available rewards.
        /// </summary>
        public void Cancel()
        {
            _guiManager.HideConcederRecompensa();
            (Manager<GUIManager>.Instance.GetVistaController(Vista.ListaUsuarios) as VistaListaUsuarios).ShowRecompensasDisponibles(_usuario);
        }
    }  
}
