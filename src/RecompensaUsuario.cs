/*
 * Represents a reward assigned to a user, together with the reward's name and picture, the tutor,
 * and agenda and calendar ids. Init parses the id, order and validated flag and keeps the other
 * fields as strings, the agenda and calendar ids included, so those stay null when absent. The
 * day, month and year properties read and rewrite the "year-month-day" _fecha string through
 * DateTime on every access.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TallaRen{

    public class RecompensaUsuario : Tabla
    {
        private string _emailUsuario;
        private int _idRecompensa;
        private bool _validada;
        private int _orden;
        private string _fecha;

        /// <summary>
        /// Filled from the nombre, imagen, tutor, email_tutor, id_agenda and id_calendario keys;
        /// the two ids stay strings and are never parsed.
        /// </summary>
        private string _nombreRecompensa;
        private string _imagenRecompensa;
        private string _tutor;
        private string _email_tutor;
        private string _id_agenda;
        private string _id_calendario;

        public string NombreRecompensa
        {
            get
            {
                return _nombreRecompensa;
            }
        }

        public string ImagenRecompensa
        {
            get
            {
                return _imagenRecompensa;
            }
        }

        public string EmailUsuario
        {
            get { return _emailUsuario; }
        }
        public string EmailTutor
        {
            get { return _email_tutor; }
        }

        public string IdAgenda
        {
            get { return _id_agenda; }
        }
        public string IdCalendario
        {
            get { return _id_calendario; }
        }
        
        public string Fecha
        {
            get { return _fecha; }
        }

        /// <summary>
        /// Filled from the reply's id key.
        /// </summary>
        public int IDRecompensa
        {
            get { return _idRecompensa; }
        }

        public string Tutor
        {
            get { return _tutor; }
        }

        public int Orden
        {
            get { return _orden; }
        }

        public bool Validada
        {
            get { return _validada; }
        }

        public int _Dia
        {
            get
            {
                // Every getter parses _fecha, so a null or malformed date throws.
                return DateTime.Parse(_fecha).Day;
            }

            set
            {
                // Combined with the current year and month; an impossible day throws
                // ArgumentOutOfRangeException and _fecha keeps its old value.
                DateTime date = new DateTime(_Ano, _Mes, value);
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
                // Month and day are kept, so the 29th of February fails when the new year is not a
                // leap year.
                DateTime date = new DateTime(value, _Mes, _Dia);
                _fecha = date.Year + "-" + date.Month + "-" + date.Day;
            }
        }

        /// <summary>
        /// GetNames returns these in declaration order, and a positional reply must follow that
        /// order; here email_usuario comes before id.
        /// </summary>
        public enum Campos
        {
            email_usuario,
            id,
            email_tutor,
            validada,
            orden,
            fecha,
            nombre,
            imagen,
            tutor,
            id_agenda,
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
            dicTipoString.TryGetValue(Campos.id.ToString(), out aux);

            // id, validada and orden are required; a missing one makes int.Parse throw.
            _idRecompensa = int.Parse(aux);
            dicTipoString.TryGetValue(Campos.validada.ToString(), out aux);
            // validada arrives as an integer string: "0" gives false and any other integer gives
            // true.
            _validada = Convert.ToBoolean(int.Parse(aux));
            dicTipoString.TryGetValue(Campos.orden.ToString(), out aux);
            _orden = int.Parse(aux); ;
            dicTipoString.TryGetValue(Campos.email_usuario.ToString(), out _emailUsuario);
            dicTipoString.TryGetValue(Campos.fecha.ToString(), out _fecha);
            dicTipoString.TryGetValue(Campos.nombre.ToString(), out _nombreRecompensa);
            dicTipoString.TryGetValue(Campos.imagen.ToString(), out _imagenRecompensa);
            dicTipoString.TryGetValue(Campos.tutor.ToString(), out _tutor);
            dicTipoString.TryGetValue(Campos.email_tutor.ToString(), out _email_tutor);
            // Stored as strings without parsing, so an absent id stays null instead of throwing.
            dicTipoString.TryGetValue(Campos.id_agenda.ToString(), out _id_agenda);
            dicTipoString.TryGetValue(Campos.id_calendario.ToString(), out _id_calendario);

        }

    }
}
