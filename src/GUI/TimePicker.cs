/*
 * Hour-and-minute picker for a task's start or end time. The _hora and _minutos labels hold
 * two-digit values; the step buttons change them with wraparound, and LateUpdate caps them.
 * Aceptar writes "HH:MM" into the label set through _HoraTarea. The bound being edited is inferred
 * from which opposite label was assigned last. Aceptar then marks the agenda-creation view as
 * changed and closes the picker.
 */
using System;
using UnityEngine;
using TallaRen.Network.Controllers;
using TallaRen.Network;
using TallaRen.GUI;

namespace TallaRen.GUI
{
	public class TimePicker : MonoBehaviour
    {
        #region  INSPECTOR
        [SerializeField]
        private UILabel _hora;
        [SerializeField]
        private UILabel _minutos;
        #endregion

        #region ATRIBUTES
        /// <summary>
        /// The task time the picker is editing; it is None until one of the two bound labels is
        /// assigned.
        /// </summary>
        enum Tipo
        {
            None,
            Inicio,
            Fin
        }

        Tipo tipo = Tipo.None;

        UILabel _horaTarea;
        UILabel _labelHoraInicioTarea;
        UILabel _labelHoraFinTarea;
        #endregion


        #region PROPERTIES
        /// <summary>
        /// Assigning the end-time label means the start time is being edited, with this label as
        /// the other bound; if both labels are assigned, the later one wins.
        /// </summary>
        public UILabel _LabelHoraFinTarea
        {
            get
            {
                return _labelHoraFinTarea;
            }
            set
            {
                _labelHoraFinTarea = value;
                tipo = Tipo.Inicio;
            }
        }

        /// <summary>
        /// Mirror of the end-time setter: providing the start-time label switches the picker to
        /// editing the end time.
        /// </summary>
        public UILabel _LabelHoraInicioTarea
        {
            get
            {
                return _labelHoraInicioTarea;
            }
            set
            {
                _labelHoraInicioTarea = value;
                tipo = Tipo.Fin;
            }
        }

        public UILabel _Hora
        {
            get
            {
                return _hora;
            }
            set
            {
                _hora = value;
            }
        }

        public UILabel _Minutos
        {
            get
            {
                return _minutos;
            }
            set
            {
                _minutos = value;
            }
        }

        /// <summary>
        /// Label that receives the accepted time; it has to be set before Aceptar runs.
        /// </summary>
        public UILabel _HoraTarea
        {
            get
            {
                return _horaTarea;
            }
            set
            {
                _horaTarea = value;
            }
        }

        #endregion


        #region CONTROLLER
        /// <summary>
        /// The chosen values and the other bound, read from its label, are parsed into locals for
        /// both ends. That label must read "H:M" with numeric parts, or int.Parse throws. With tipo
        /// None only the task label is written.
        /// </summary>
        public void Aceptar()
        {
            _horaTarea.text = _hora.text + ":" + _minutos.text;

            int horaInicio;
            int horaFin;
            int minutoInicio;
            int minutoFin;
            switch (tipo)
            {
                case Tipo.Inicio:
                    horaInicio = int.Parse(_hora.text);
                    minutoInicio = int.Parse(_minutos.text);

                    string[] partesFin = _labelHoraFinTarea.text.Split(':');
                    horaFin = int.Parse(partesFin[0]);
                    minutoFin = int.Parse(partesFin[1]);
                    break;
                case Tipo.Fin:
                    string[] partesInicio = _labelHoraInicioTarea.text.Split(':');
                    horaInicio = int.Parse(partesInicio[0]);
                    minutoInicio = int.Parse(partesInicio[1]);

                    horaFin = int.Parse(_hora.text);
                    minutoFin = int.Parse(_minutos.text);
                    break;
                default:
                    break;
            }
            // The agenda-creation view is flagged whichever view opened the picker.
            VistaController vista = Manager<GUIManager>.Instance.GetVistaController(Vista.CrearAgenda);
            (vista as VistaAgenda).DataChanged = true;
            Manager<GUIManager>.Instance.HideTimePicker();
        }

        public void Cancelar()
        {
            Manager<GUIManager>.Instance.HideTimePicker();
        }

        /// <summary>
        /// Steps the hour up with wraparound and zero padding: "23" becomes "00", "08" becomes
        /// "09", and "11" becomes "12".
        /// </summary>
        public void AumentarHora()
        {
            int horaAux = int.Parse(_hora.text);
            horaAux++;

            if (horaAux > 23)
            {
                _hora.text = "00";
            }
            else if (horaAux < 10)
            {
                _hora.text = "0" + horaAux;
            }
            else
            {
                _hora.text = "" + horaAux;
            }

            
        }

        

        /// <summary>
        /// Steps down the same way: "00" becomes "23" and "10" becomes "09".
        /// </summary>
        public void DisminuirHora()
        {
            int horaAux = int.Parse(_hora.text);
            horaAux--;

            if (horaAux < 0)
            {
                _hora.text = "23";
            }
            else if (horaAux < 10)
            {
                _hora.text = "0" + horaAux;
            }
            else
            {
                _hora.text = "" + horaAux;
            }
        }

        /// <summary>
        /// "59" becomes "00" and "05" becomes "06".
        /// </summary>
        public void AumentarMinuto()
        {
            int minutoAux = int.Parse(_minutos.text);
            minutoAux++;

            if (minutoAux > 59)
            {
                _minutos.text = "00";
            }
            else if (minutoAux < 10)
            {
                _minutos.text = "0" + minutoAux;
            }
            else
            {
                _minutos.text = "" + minutoAux;
            }


        }

        /// <summary>
        /// "00" becomes "59" and "10" becomes "09".
        /// </summary>
        public void DisminuirMinuto()
        {
            int minutoAux = int.Parse(_minutos.text);
            minutoAux--;

            if (minutoAux < 0)
            {
                _minutos.text = "59";
            }
            else if (minutoAux < 10)
            {
                _minutos.text = "0" + minutoAux;
            }
            else
            {
                _minutos.text = "" + minutoAux;
            }
        }

        /// <summary>
        /// Each frame caps values that other code pushed above range at 23 and 59; both labels must
        /// always hold a whole number, or int.Parse throws here.
        /// </summary>
        void LateUpdate()
        {
            if (int.Parse(_hora.text) > 23)
            {
                _hora.text = "23";
            }
            if (int.Parse(_minutos.text) > 59)
            {
                _minutos.text = "59";
            }
            
        }
        #endregion
    }
}
