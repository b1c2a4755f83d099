/*
 * Models one shared-agenda record as read-only properties that Init fills from a name-to-value
 * dictionary built by ParserManager from a server reply. Names exposes the Campos enum names. The
 * parser uses them as keys for the values it hands in, and Init reads them back through the base
 * class's string-only view.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TallaRen{
    public class AgendaCompartida : Tabla
    {

        private int _idAgenda;
        private string _email_creador;
        private string _email_invitado;
        private string _imagen;
        private string _nombre;

        public int _IdAgenda
        {
            get
            {
                return _idAgenda;
            }
        }

        public string _EmailCreador
        {
            get
            {
                return _email_creador;
            }
        }

        public string _EmailInvitado
        {
            get
            {
                return _email_invitado;
            }
        }

        public string _Imagen
        {
            get
            {
                return _imagen;
            }
        }

        public string _Nombre
        {
            get
            {
                return _nombre;
            }
        }


        /// <summary>
        /// Declaration order matters: ParserManager's positional path pairs the reply's field list
        /// with these names by index.
        /// </summary>
        public enum Campos
        {
            id_agenda,
            email_creador,
            email_invitado,
            nombre,
            imagen
        }

        public override string[] Names()
        {
            // The values are implicit, so GetNames returns the names in declaration order; these
            // are the keys Init looks up.
            return System.Enum.GetNames(typeof(Campos));
        }

        public override void Init(Dictionary<string, object> dic)
        {
            Dictionary<string, string> dicTipoString = GetStringDictionary(dic);
            string aux;
            // A missing id leaves aux null and int.Parse throws; the string fields simply stay
            // null when absent.
            dicTipoString.TryGetValue(Campos.id_agenda.ToString(), out aux);
            _idAgenda = int.Parse(aux);
            dicTipoString.TryGetValue(Campos.email_creador.ToString(), out _email_creador);
            dicTipoString.TryGetValue(Campos.email_invitado.ToString(), out _email_invitado);
            dicTipoString.TryGetValue(Campos.nombre.ToString(), out _nombre);
            dicTipoString.TryGetValue(Campos.imagen.ToString(), out _imagen);
        }
    }
}
