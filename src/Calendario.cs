/*
 * Represents a calendar record with id, name, creation date, favourite flag and creator, filled by
 * Init from parsed reply values. The copy constructor duplicates another instance field by field,
 * and CompareTo orders calendars newest first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TallaRen{
    [Serializable]
    public class Calendario : Tabla, IComparable<Calendario>
    {
        private int _id;
        private string _nombre;
        private DateTime _fechaCreacion;
        private bool _favorito;
        private string _creador;

        /// <summary>
        /// Reads through the other instance's properties, so a null argument throws
        /// NullReferenceException.
        /// </summary>
        public Calendario(Calendario other)
        {
            _id = other._Id;
            _nombre = other._Nombre;
            _fechaCreacion = other._FechaCreacion;
            _favorito = other._Favorito;
            _creador = other._Creador;
        }

        public Calendario()
        {

        }

        public int _Id
        {
            get { return _id; }
        }

        /// <summary>
        /// Only the name is writable after Init.
        /// </summary>
        public String _Nombre
        {
            get { return _nombre; }
            set { _nombre = value; }
        }

        public DateTime _FechaCreacion
        {
            get { return _fechaCreacion; }
        }

        public bool _Favorito
        {
            get { return _favorito; }
        }

        public string _Creador
        {
            get { return _creador; }
        }

        public enum Campos
        {
            id, nombre, fecha_creacion, favorito, creador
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
            _id = int.Parse(aux);
            dicTipoString.TryGetValue(Campos.nombre.ToString(), out _nombre);
            // The server placeholders "NULL" and "Sin nombre" become an empty name; an absent name
            // stays null.
            _nombre = _nombre == "NULL" || _nombre == "Sin nombre" ? "" : _nombre;
            dicTipoString.TryGetValue(Campos.fecha_creacion.ToString(), out aux);
            // Convert.ToDateTime turns a null string into DateTime.MinValue, while an unparseable
            // string throws.
            _fechaCreacion = Convert.ToDateTime(aux);
            dicTipoString.TryGetValue(Campos.favorito.ToString(), out aux);
            // The flag arrives as an integer string: "0" gives false and any other integer gives
            // true.
            _favorito = Convert.ToBoolean(int.Parse(aux));
            dicTipoString.TryGetValue(Campos.creador.ToString(), out _creador);
        }

        public int CompareTo(Calendario calendario)
        {
            if (calendario == null)
            {
                return 1;
            }

            // Compares the argument's date with this one's, which reverses the natural order so
            // the later-created calendar sorts first; a null argument sorts before this instance.
            return calendario._fechaCreacion.CompareTo(this._fechaCreacion);
        }
    }
}
