/*
 * A user row built from a server record. Init reads fields under their Campos names and parses the
 * user type, the postal code and the two validation codes. Country, phone, sex and mobile get
 * fixed values instead of values from the record. The type flags are derived from _tipoUsuario,
 * and CompareTo orders users by surname.
 */
using System;
using System.Collections.Generic;

namespace TallaRen
{
    [Serializable]
    public class Usuario : Tabla, IComparable<Usuario>
    {
        public enum Campos
        {
            tipo_usuario,
            nombre,
            apellidos,
            email,
            direccion,
            codigo_postal,
            ciudad,
            pais,
            telefono,
            sexo,
            username,
            foto,
            entidad,
            grupo,
            clave,
            telefono_movil,
            imagen_validacion,
            color_validacion,
            grupo_name,
            parentesco,
        }
        public enum TipoValidacion
        {
            Ninguna,
            Aspa,
            Tick,
        }

        public enum ColorValidacion
        {
            Gris,
            Verde,
            Rojo,
            Amarillo,
        }

        public enum Sexo
        {
            Varon, Mujer, Otro, Vacio
        };

        public enum Pais
        {
            España,
        };

        private int _tipoUsuario;//0-vacio, 1-tutor, 2-admin, 3-familiar, 4-tea

        private String _nombre;
        private String _apellidos;

        private String _email;
        private String _direccion;
        private int _codigoPostal;
        private String _ciudad;
        private Pais _pais;
        private String _telefono;
        private Sexo _sexo;
        private String _username;
        private String _foto;
        private String _entidad;
        private String _parentesco;
        private int _grupo;
        private String _clave;
        private String _movil;
        private String _nombreGrupo;

        private TipoValidacion _imagenValidacion;
        /// <summary>
        /// Filled by Init from numeric codes, with defaults when the keys are missing.
        /// </summary>
        private ColorValidacion _colorValidacion;

        //------------------------------------------------------GETTERS
        public int _TipoUsuario { get { return _tipoUsuario; } }//tipo de usuario
        /// <summary>
        /// Any value below 3 counts, including 0. Example: 2 gives true and 3 gives false.
        /// </summary>
        public bool IsTutor { get { return _tipoUsuario < 3; } }//admin o tutor
        public bool IsTEAAF { get { return _tipoUsuario == 3; } }//typeA
        public bool IsTEA { get { return _tipoUsuario == 4; } }//typeB

        public String _Nombre { get { return _nombre; } }//nombre de usuario
        public String _Apellidos { get { return _apellidos; } }//apellidos de usuario
        public String _Email { get { return _email; } }//email de usuario
        public String _Direccion { get { return _direccion; } set { _direccion = value; } }//dirección de usuario
        public int _CodigoPostal { get { return _codigoPostal; } set { _codigoPostal = value; } }//código postal de usuario
        public String _Ciudad { get { return _ciudad; } set { _ciudad = value; } }//ciudad de usuario
        public Pais _Pais { get { return _pais; } }//código del país correspondiente
        public String _Telefono { get { return _telefono; } }//Teléfono de usuario
        public Sexo _Sexo { get { return _sexo; } }
        public String _Username { get { return _username; } }//Username de usuario
        public String _Foto { get { return _foto; } set { _foto = value; } }
        public String _Entidad { get { return _entidad; } }//instituto, centro, área familiar... Lo que sea para agrupar
        public String _Parentesco { get { return _parentesco; } }
        public int _Grupo { get { return _grupo; } set { _grupo = value; } }
        public String _Clave { get { return _clave; } }//contraseña del usuario
        public String _Movil { get { return _movil; } set { _movil = value; } }  //Telefono del usuario
        public String _NombreGrupo { get { return _nombreGrupo; } set { _nombreGrupo = value; } }
        public TipoValidacion _ImagenValidacion
        {

            get
            {
                return _imagenValidacion;
            }

            set
            {
                _imagenValidacion = value;
            }
        }

        public ColorValidacion _ColorValidacion
        {
            get
            {
                return _colorValidacion;
            }

            set
            {
                _colorValidacion = value;
            }
        }

        //------------------------- MÉTODOS INICIALES
        public override String[] Names()
        {
            return Enum.GetNames(typeof(Campos));
        }

        public override void Init(Dictionary<string, object> dic)
        {
            Dictionary<string, string> dicString = GetStringDictionary(dic);
            string temp;
            // tipo_usuario and codigo_postal are required: a missing key leaves temp null and
            // Int32.Parse throws ArgumentNullException, and a non-numeric value throws
            // FormatException.
            dicString.TryGetValue(Campos.tipo_usuario.ToString(), out temp);
            Manager<GUIManager>.Log("Tipo de usuario = " + temp);
            _tipoUsuario = Int32.Parse(temp);
            dicString.TryGetValue(Campos.nombre.ToString(), out _nombre);
            dicString.TryGetValue(Campos.apellidos.ToString(), out _apellidos);
            dicString.TryGetValue(Campos.email.ToString(), out _email);
            dicString.TryGetValue(Campos.direccion.ToString(), out _direccion);
            dicString.TryGetValue(Campos.codigo_postal.ToString(), out temp);
            _codigoPostal = Int32.Parse(temp);
            dicString.TryGetValue(Campos.ciudad.ToString(), out _ciudad);
            // Country and phone are not read from the record; every user gets España and an empty
            // phone.
            _pais = Pais.España;
            _telefono = "";
            // The sexo value read into temp is not used, so every user ends with Sexo.Vacio.
            dicString.TryGetValue(Campos.sexo.ToString(), out temp);
            _sexo = Sexo.Vacio;
            dicString.TryGetValue(Campos.username.ToString(), out _username);
            dicString.TryGetValue(Campos.foto.ToString(), out _foto);
            dicString.TryGetValue(Campos.entidad.ToString(), out _entidad);
            dicString.TryGetValue(Campos.parentesco.ToString(), out _parentesco);
            dicString.TryGetValue(Campos.clave.ToString(), out _clave);
            // The mobile is always this fixed string after Init, because telefono_movil is never
            // read.
            _movil = "000000000";
            // grupo_name fills _nombreGrupo, but the grupo key is not read, so _grupo stays 0
            // unless set through _Grupo.
            dicString.TryGetValue(Campos.grupo_name.ToString(), out _nombreGrupo);

            dicString.TryGetValue(Campos.imagen_validacion.ToString(), out temp);
            // A missing key falls back to Ninguna. A present value is cast without a range check:
            // "2" gives Tick, and "7" gives an enum value with no name.
            if (temp == null)
            {
                _ImagenValidacion = TipoValidacion.Ninguna;
            }
            else
            {
                _ImagenValidacion = (TipoValidacion)Int32.Parse(temp);
            }

            dicString.TryGetValue(Campos.color_validacion.ToString(), out temp);
            if (temp == null)
            {
                _ColorValidacion = ColorValidacion.Gris;

            }
            else
            {
                // Same cast as the image code: "1" gives Verde, and a missing key has already
                // given Gris.
                _ColorValidacion = (ColorValidacion)Int32.Parse(temp);
            }

        }
        //------------------------- MÉTODOS ÚTILES
        override public String ToString()
        {
            // The output leaves out _Clave, so whatever logs or shows it does not expose the
            // password field.
            return String.Format("[Usuario: _TipoUsuario={0}, _Nombre={1}, _Apellidos={2}, _Email={3}, _Direccion={4}, _CodigoPostal={5}, _Ciudad={6}, _Pais={7}, _Telefono={8}, _Sexo={9}, _Username={10}, _Foto={11}, _Entidad={12}, _Grupo={13}, _Movil={14}]", _TipoUsuario, _Nombre, _Apellidos, _Email, _Direccion, _CodigoPostal, _Ciudad, _Pais, _Telefono, _Sexo, _Username, _Foto, _Entidad, _Grupo, _Movil);
        }

        /// <summary>
        /// Sorts by surname with culture-sensitive string comparison; a missing (null) surname
        /// sorts first.
        /// </summary>
        public int CompareTo(Usuario user)
        {
            if (user == null)
            {
                return 1;
            }
            else
            {
                // Example: "García" against "López" returns a negative number, so García sorts
                // first.
                return String.Compare(_apellidos, user._apellidos);
            }
        }
    }
}
