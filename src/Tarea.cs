/*
 * A task row built from a server record. Init reads each field under the name of its Campos entry
 * from the string dictionary that GetStringDictionary builds, parsing integers, 0/1 flags and
 * dates; Names returns those same names. The copy constructor duplicates every field. CompareTo
 * chooses its ordering from the current view, read through GUIManager and NetworkManager, so the
 * same list sorts differently depending on which screen it is loaded for.
 */
using System;
using System.Collections.Generic;

namespace TallaRen
{
    [Serializable]
    public class Tarea : Tabla, IComparable<Tarea>
    {
        /// <summary>
        /// Entry names must match the record's keys exactly, since Init looks each one up by its
        /// ToString; Names returns them in declaration order.
        /// </summary>
        public enum Campos
        {
            id,
            nombre,
            pictograma,
            hora_inicio,
            hora_fin,
            numero_subtareas,
            favorito,
            creador,
            completada,
            compartido,
            cancelada,
            orden,
            fecha_creacion,
            repe,
        }

        private Int32 _id;
        private String _nombre;
        private String _pictograma;
        private DateTime _horaInicio;
        private DateTime _horaFin;
        private Int32 _numeroSubtareas;
        private Boolean _favorito;
        private String _creador;
        private Boolean _completada;
        /// <summary>
        /// Set only by Init and the copy constructor, since _FechaCreacion has no setter.
        /// </summary>
        private DateTime _fechaCreacion;
        private Boolean _compartido;
        private Boolean _cancelada;
        private int _orden;
        private int _repeticion;

        public Int32 _Id
        {
            get { return _id; }
            set { _id = value; }
        }
        public String _Nombre
        {
            get { return _nombre; }
            set { _nombre = value; }
        }
        public String _Pictograma
        {
            get { return _pictograma; }
            set { _pictograma = value; }
        }
        public DateTime _HoraInicio
        {
            get { return _horaInicio; }
            set { _horaInicio = value; }
        }
        public DateTime _HoraFin
        {
            get { return _horaFin; }
            set { _horaFin = value; }
        }
        public Int32 _NumeroSubtareas
        {
            get { return _numeroSubtareas; }
            set { _numeroSubtareas = value; }
        }
        public Boolean _Favorito
        {
            get { return _favorito; }
            set { _favorito = value; }
        }
        public Boolean _Compartido
        {
            get { return _compartido; }
            set { _compartido = value; }
        }
        public String _Creador
        {
            get { return _creador; }
            set { _creador = value; }
        }
        public Boolean _Completada
        {
            get { return _completada; }
            set { _completada = value; }
        }
        public Boolean _Cancelada
        {
            get { return _cancelada; }
            set { _cancelada = value; }
        }
        public int _Orden
        {
            get { return _orden; }
            set { _orden = value; }
        }

        public int _Repeticion
        {
            get { return _repeticion; }
            set { _repeticion = value; }
        }

        public DateTime _FechaCreacion
        {
            get { return _fechaCreacion; }
        }

        public Tarea()
        {

        }

        /// <summary>
        /// Copies every field, including the creation date, which has no setter and could not be
        /// set from outside.
        /// </summary>
        public Tarea(Tarea t)
        {
            _id = t._id;
            _nombre = t._nombre;
            _pictograma = t._pictograma;
            _horaInicio = t._horaInicio;
            _horaFin = t._horaFin;
            _numeroSubtareas = t._numeroSubtareas;
            _favorito = t._favorito;
            _creador = t._creador;
            _completada = t._completada;
            _compartido = t._compartido;
            _cancelada = t._cancelada;
            _orden = t._Orden;
            _fechaCreacion = t._fechaCreacion;
            _Repeticion = t._repeticion;
        }

        public override String[] Names()
        {
            return Enum.GetNames(typeof(Campos));
        }

        public override void Init(Dictionary<string, object> dic)
        {
            Dictionary<string, string> dicString = GetStringDictionary(dic);
            string temp;

            // TryGetValue leaves temp null for a missing key, and Int32.Parse(null) throws
            // ArgumentNullException. So id, numero_subtareas, the four flags and orden must be
            // present in the record.
            dicString.TryGetValue(Campos.id.ToString(), out temp);
            _id = Int32.Parse(temp);
            dicString.TryGetValue(Campos.nombre.ToString(), out _nombre);
            // Both "NULL" and "Sin nombre" become an empty name; any other value is kept as read.
            _nombre = _nombre == "NULL" || _nombre == "Sin nombre" ? "" : _nombre;
            dicString.TryGetValue(Campos.pictograma.ToString(), out _pictograma);
            dicString.TryGetValue(Campos.hora_inicio.ToString(), out temp);
            // Convert.ToDateTime parses with the current culture and returns DateTime.MinValue for
            // a missing key instead of throwing.
            _horaInicio = Convert.ToDateTime(temp);
            dicString.TryGetValue(Campos.hora_fin.ToString(), out temp);
            _horaFin = Convert.ToDateTime(temp);
            dicString.TryGetValue(Campos.numero_subtareas.ToString(), out temp);
            _numeroSubtareas = Int32.Parse(temp);
            dicString.TryGetValue(Campos.favorito.ToString(), out temp);
            // Flags arrive as integers: "0" gives false and any other integer, such as "1", gives
            // true. Text such as "true" throws FormatException in Int32.Parse.
            _favorito = Convert.ToBoolean(Int32.Parse(temp));
            dicString.TryGetValue(Campos.creador.ToString(), out _creador);
            dicString.TryGetValue(Campos.completada.ToString(), out temp);
            _completada = Convert.ToBoolean(Int32.Parse(temp));
            dicString.TryGetValue(Campos.compartido.ToString(), out temp);
            _compartido = Convert.ToBoolean(Int32.Parse(temp));
            dicString.TryGetValue(Campos.cancelada.ToString(), out temp);
            _cancelada = Convert.ToBoolean(Int32.Parse(temp));
            dicString.TryGetValue(Campos.orden.ToString(), out temp);
            _orden = Int32.Parse(temp);
            dicString.TryGetValue(Campos.fecha_creacion.ToString(), out temp);
            _fechaCreacion = Convert.ToDateTime(temp);
            dicString.TryGetValue(Campos.repe.ToString(), out temp);
            // repe is optional: TryParse sets _repeticion to 0 when the key is missing or not a
            // number.
            Int32.TryParse(temp, out _repeticion);
        }

        public int CompareTo(Tarea tarea)
        {
            // Returning 1 puts a null task before this one.
            if (tarea == null)
            {
                return 1;
            }

            // History and favourites list newest first; the operands are swapped to make the order
            // descending by creation date. While a reply is handled the view is Carga, so the
            // request's view tells which list is sorted.
            Vista vista = Manager<GUIManager>.Instance.VistaActual == Vista.Carga ? Manager<NetworkManager>.Instance.SiguienteVista : Manager<GUIManager>.Instance.VistaActual;
            if (vista == Vista.HistorialTareas || vista == Vista.FavoritosTareas)
            {
                return tarea._fechaCreacion.CompareTo(_fechaCreacion);
            }
            else
            {
                // Elsewhere tasks sort by orden ascending; ties are broken by the cancellation
                // flag (cancelled first) and, between two cancelled tasks, by start hour and minute
                // only, ignoring the date; two tasks that are not cancelled stay equal.
                Int32 ret = _orden.CompareTo(tarea._orden);

                if (ret == 0)
                {
                    if ((_cancelada && tarea._cancelada))
                    {
                        // Example: two cancelled tasks with equal orden starting at 9:30 and 9:15
                        // tie on hour 9, so the minutes compare 30 with 15. The result is
                        // positive, and the 9:15 task sorts first.
                        ret = _horaInicio.Hour.CompareTo(tarea._horaInicio.Hour);
                        if (ret == 0)
                        {
                            return _horaInicio.Minute.CompareTo(tarea._horaInicio.Minute);
                        }
                    }
                    else if (_cancelada && (!tarea._cancelada))
                    { ret = -1; }
                    else
                    { ret = tarea._cancelada ? 1 : 0; }
                }

                return ret;
            }
        }
    }
}
