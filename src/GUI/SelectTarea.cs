/*
 * Task-choice popup. CrearTarea depends on the view on screen: in agenda creation it asks
 * VistaAgenda for a new task, in Hoy it builds a placeholder task and adds it to VistaHoy, and in
 * any other view it creates nothing. The history, favourites and shared options set the
 * SelectTarea flag on their list view. Every option ends by closing the popup.
 */
using UnityEngine;
using TallaRen.GUI;
using TallaRen.Network.Controllers;
using TallaRen.Network;
using TallaRen.MasterData;
using System;
using System.Text.RegularExpressions;

namespace TallaRen.GUI
{
    public class SelectTarea : MonoBehaviour
    {
        #region ATRIBUTES
        Tarea _tarea;
        GUIManager _guiManager;
        #endregion

        #region INSPECTOR
        #endregion

        #region PROPERTIES
        public Tarea _Tarea
        {
            get
            {
                return _tarea;
            }
            set
            {
                _tarea = value;
            }
        }
        #endregion

        #region UNITY METHODS
        void Start()
        {
            _guiManager = Manager<GUIManager>.Instance;
        }
        #endregion

        #region CONTROL DE VISTAS / BOTONES
        public void CrearTarea()
        {
            if (Manager<GUIManager>.Instance.VistaActual == Vista.CrearAgenda)
            {
                VistaAgenda vista = _guiManager.GetVistaController(Vista.CrearAgenda) as VistaAgenda;
                vista.NuevaTarea();
            }
            else if(Manager<GUIManager>.Instance.VistaActual == Vista.Hoy)
            {
                VistaHoy vista = _guiManager.GetVistaController(Vista.Hoy) as VistaHoy;

                // Placeholder values: the name "Sin nombre", the literal text "NULL" as pictogram,
                // and start and end both at 00:00 of today's date from DateTime.Now.
                Tarea t = new Tarea();
                t._Nombre = "Sin nombre";
                t._Pictograma = "NULL";

                string horas;
                string minutos;
                // ParseHora("00:00") yields "00" and "00", which int.Parse turns into 0 and 0.
                ParseHora("00:00", out horas, out minutos);
                t._HoraInicio = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, int.Parse(horas), int.Parse(minutos), 0);
                t._HoraFin = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, int.Parse(horas), int.Parse(minutos), 0);
                t._Favorito = false;
                t._Compartido = false;
                t._Cancelada = false;
                // Example: with NTareas at 4 the new task gets order 3.
                t._Orden = vista.NTareas - 1;
                t._NumeroSubtareas = 0;
                vista.NuevaTarea(t, true);
            }

            _guiManager.HideSelectTarea();
        }

        /// <summary>
        /// Takes the first run of digits as the hours and the digits right after the first colon as
        /// the minutes; "9:05" gives "9" and "05", and "12:30:45" gives "12" and "30".
        /// </summary>
        public void ParseHora(string hora, out string horas, out string minutos)
        {
            Match match = new Regex(@"\d+").Match(hora);
            horas = match.Value;
            match = new Regex(@":\d+").Match(hora);
            match = new Regex(@"\d+").Match(match.Value);

            minutos = match.Value;
        }

        public void HistorialTarea()
        {
            VistaListaTarea vista = _guiManager.GetVistaController(Vista.HistorialTareas) as VistaListaTarea;
            // The three list options differ only in which registered view receives the flag.
            vista.SelectTarea = true;

            _guiManager.HideSelectTarea();
        }

        public void FavoritosTarea()
        {
            VistaListaTarea vista = _guiManager.GetVistaController(Vista.FavoritosTareas) as VistaListaTarea;
            vista.SelectTarea = true;

            _guiManager.HideSelectTarea();
        }

        public void CompartidosTarea()
        {
            VistaListaTarea vista = _guiManager.GetVistaController(Vista.CompartidosTarea) as VistaListaTarea;
            vista.SelectTarea = true;

            _guiManager.HideSelectTarea();
        }

        public void Cancel()
        {
            _guiManager.HideSelectTarea();
        }
        #endregion
    }
}
