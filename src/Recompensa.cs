/*
 * Represents a reward with id, name, picture, favourite flag, creation date and creator, exposed
 * read-only. Init fills it from parsed reply values, and the copy constructor duplicates another
 * reward through its properties.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TallaRen{

    public class Recompensa : Tabla
    {
        private int _id;
        private string _nombre;
        private DateTime _fechaCreacion;
        private bool _favorito;
        private string _imagen;
        private string _creador;

        public int _Id
        {
            get { return _id; }
        }

        public string _Nombre
        {
            get { return _nombre; }
        }

        public DateTime _FechaCreacion
        {
            get { return _fechaCreacion; }
        }

        public bool _Favorito
        {
            get { return _favorito; }
        }

        public string _Imagen
        {
            get { return _imagen; }
        }

        public string _Creador
        {
            get { return _creador; }
        }

        /// <summary>
        /// A positional reply must follow this order, with imagen before favorito and
        /// fecha_creacion; it differs from Calendario's order.
        /// </summary>
        public enum Campos
        {
            id, nombre, imagen, favorito, fecha_creacion, creador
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
            // Only id and favorito are required; missing strings stay null, and a missing date
            // becomes DateTime.MinValue through Convert.ToDateTime.
            _id = int.Parse(aux);
            dicTipoString.TryGetValue(Campos.nombre.ToString(), out _nombre);
            dicTipoString.TryGetValue(Campos.imagen.ToString(), out _imagen);
            dicTipoString.TryGetValue(Campos.favorito.ToString(), out aux);
            // favorito is an integer string: "0" gives false and any other integer gives true.
            _favorito = Convert.ToBoolean(int.Parse(aux));
            dicTipoString.TryGetValue(Campos.fecha_creacion.ToString(), out aux);
            _fechaCreacion = Convert.ToDateTime(aux);
            dicTipoString.TryGetValue(Campos.creador.ToString(), out _creador);

        }

        public Recompensa()
        {
        }

        public Recompensa(Recompensa recompensa)
        { 
            // Reads through the other reward's properties, so a null argument throws
            // NullReferenceException.
            _id = recompensa._Id;
            _nombre = recompensa._Nombre;
            _fechaCreacion = recompensa._FechaCreacion;
            _favorito = recompensa._Favorito;
            _imagen = recompensa._Imagen;
            _creador = recompensa._Creador;
        }
        
    }
}
