/*
 * Represents a group with id, name, member count, creator and a list of member ids. Init reads the
 * scalar fields through the base string view. It takes the member list from the raw dictionary,
 * because that view drops non-string values such as the List<string> ParserManager builds for JSON
 * arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TallaRen{
    public class Grupo : Tabla
    {
        private int _id;
        private string _nombre;
        /// <summary>
        /// Taken from numero_usuarios as sent; nothing here ties it to the length of _idsUsuarios.
        /// </summary>
        private int _numero;
        private string _creador;
        private List<String> _idsUsuarios = new List<String>();

        public int _Id
        {
            get
            {
                return _id;
            }
        }

        public string _Nombre
        {
            get
            {
                return _nombre;
            }
        }

        public int _Numero
        {
            get
            {
                return _numero;
            }
        }

        public string _Creador
        {
            get
            {
                return _creador;
            }
        }
        /// <summary>
        /// Returns the live list, so a caller that modifies it changes this group's members.
        /// </summary>
        public List<String> _Usuarios
        {
            get
            {
                return _idsUsuarios;
            }
        }


        public enum Campos
        {
            id,
            nombre,
            numero_usuarios,
            creador,
            usuarios
        }

        public override string[] Names()
        {
            return Enum.GetNames(typeof(Campos));
        }

        public override void Init(Dictionary<string, object> dic)
        {
            Dictionary<string, string> dicTipoString = GetStringDictionary(dic);
            // primero elementos de la clase, luego elemtnos lista
            string aux;
            dicTipoString.TryGetValue(Campos.id.ToString(), out aux);
            _id = int.Parse(aux);
            dicTipoString.TryGetValue(Campos.nombre.ToString(), out _nombre);
            dicTipoString.TryGetValue(Campos.numero_usuarios.ToString(), out aux);
            // numero_usuarios is required: when it is absent, int.Parse throws just as it does for
            // id.
            _numero = int.Parse(aux);
            dicTipoString.TryGetValue(Campos.creador.ToString(), out _creador);
            object users = new List<String>();
            // Reads the raw dictionary because the string view built above has already discarded
            // any list value.
            dic.TryGetValue(Campos.usuarios.ToString(), out users);

            // A missing or non-list value gives an empty list, never null; a list of any element
            // type (a deserialized JSON array holds plain objects) keeps its members as strings.
            _idsUsuarios = users is System.Collections.IList lista ? lista.Cast<object>().Select(Convert.ToString).ToList() : new List<String>();

            foreach(string str in _idsUsuarios)
            {
                Debug.Log(str);
            } 
            
        }

        
    }
}
