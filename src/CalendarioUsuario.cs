/*
 * Represents a calendar assigned to an agenda on a given day, keeping that day as a
 * "year-month-day" string. The day, month and year properties parse the string on every read and
 * rebuild it on every write, so each part always goes through DateTime. CompareTo orders entries
 * chronologically, and Init maps an absent calendar id to -1.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TallaRen{

    public class CalendarioUsuario : Tabla, IComparable<CalendarioUsuario>
    {

        private int _idAgenda;
        private string _fecha;
        private string _imagen;
        private int _idCalendario;

        public int _IdAgenda
        {
            get
            {
                return _idAgenda;
            }

            set
            {
                _idAgenda = value;
            }
        }

        /// <summary>
        /// Every getter parses _fecha, so a null or malformed date throws until Init has stored a
        /// valid one.
        /// </summary>
        public int _Dia
        {
            get
            {
                return DateTime.Parse(_fecha).Day;
            }

            set
            {
                // The new day is combined with the current year and month; an impossible result,
                // such as day 31 in a 30-day month, throws ArgumentOutOfRangeException and leaves
                // _fecha unchanged.
                DateTime date = new DateTime(_Ano, _Mes, value);
                // Parts are written without zero padding, so month 3 and day 7 end the string as
                // "-3-7".
                _fecha = date.Year + "-" + date.Month + "-" + date.Day;
            }
        }

        public int _Mes
        {
            get
            {
                return DateTime.Parse(_fecha).Month;
            }
            set
            {
                // The current day is kept, so moving from day 31 to a 30-day month throws instead
                // of rolling over.
                DateTime date = new DateTime(_Ano, value, _Dia);
                _fecha = date.Year + "-" + date.Month + "-" + date.Day;
            }
        }

        public int _Ano
        {
            get
            {
                return DateTime.Parse(_fecha).Year;
            }
            set
            {
                DateTime date = new DateTime(value, _Mes, _Dia);
                _fecha = date.Year + "-" + date.Month + "-" + date.Day;
            }
        }
        public string _Fecha
        {
            get
            {
                return _fecha;
            }
        }

        public string _Imagen
        {
            get
            {
                return _imagen;
            }
        }

        public int _IdCalendario
        {
            get
            {
                return _idCalendario;
            }

            set
            {
                _idCalendario = value;
            }
        }

        public enum Campos
        {
            id_agenda,
            fecha,
            /// <summary>
            /// The explicit value only changes the numbering; Enum.GetNames sorts by value, so the
            /// names still come out in declaration order.
            /// </summary>
            imagen = 3,
            id_calendario
        }

        public override string[] Names()
        {
            return Enum.GetNames(typeof(Campos));
        }

        public override void Init(Dictionary<string, object> dic)
        {
            Dictionary<string, string> dicTipoString = GetStringDictionary(dic);
            string aux;
            dicTipoString.TryGetValue(Campos.id_agenda.ToString(), out aux);
            _idAgenda = int.Parse(aux);
            dicTipoString.TryGetValue(Campos.fecha.ToString(), out _fecha);
            dicTipoString.TryGetValue(Campos.imagen.ToString(), out _imagen);

            dicTipoString.TryGetValue(Campos.id_calendario.ToString(), out aux);
            // An absent id_calendario becomes -1 instead of throwing as a missing id_agenda would.
            if (aux != null)
            {
                _idCalendario = int.Parse(aux);
            }
            else  // NULL
            {
                _idCalendario = -1;
            }
           
        }


        public int CompareTo(CalendarioUsuario calendarioUsuario)
        {
            if (calendarioUsuario == null)
            {
                return 1;
            }

            // Ordering is ascending by parsed date, earlier first; a date that fails to parse
            // throws during the sort.
            DateTime date1 = DateTime.Parse(_fecha);
            DateTime date2 = DateTime.Parse(calendarioUsuario._fecha);

            return date1.CompareTo(date2);
        }
    }
}
