/*
 * Represents one step of a task with its order, picture, and completed and cancelled flags, all
 * readable and writable. Init fills it from parsed reply values, and the copy constructor
 * duplicates another step. CompareTo sorts steps by order, placing cancelled steps first among
 * steps with equal orders.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TallaRen{
    [Serializable]
    public class Subtarea : TallaRen.Tabla, IComparable<Subtarea>
    {
        private int _id;
        private int _idTarea;
        private string _nombre;
        private string _pictograma;
        private int _orden;
        private bool _completada;
        private bool _cancelada;
    
        public int _Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public int _IdTarea
        {
            get { return _idTarea; }
            set { _idTarea = value; }
        }

        public String _Nombre
        {
            get { return _nombre; }
            set { _nombre = value; }
        }

        public string _Pictograma
        {
            get { return _pictograma; }
            set { _pictograma = value; }
        }

        public int _Orden
        {
            get { return _orden; }
            set { _orden = value; }
        }

        public bool _Completada
        {
            get { return _completada; }
            set { _completada = value; }
        }

        public bool _Cancelada
        {
            get { return _cancelada; }
            set { _cancelada = value; }
        }

        /// <summary>
        /// Declaration order is the position each field must have in a positional reply.
        /// </summary>
        public enum Campos
        {
            id, 
            id_tarea,
            nombre,
            pictograma,
            orden,
            completada,
            cancelada
        }

        public override string[] Names()
        {
            return Enum.GetNames(typeof(Campos));
        }

        public Subtarea()
        {

        }

        public Subtarea(Subtarea t)
        {
            // Copies fields directly except the task id, which goes through its property; both
            // paths store the same value.
            _id = t._id;
            _IdTarea = t._IdTarea;
            _nombre = t._nombre;
            _pictograma = t._pictograma;
            _orden = t._orden;
            _completada = t._completada;
            _cancelada = t._cancelada;
        }

        public override void Init(Dictionary<string, object> dic)
        {

            Dictionary<string, string> dicTipoString = GetStringDictionary(dic);
            string aux;
            dicTipoString.TryGetValue(Campos.id.ToString(), out aux);
            // Every numeric and flag field is required; an absent one leaves aux null and
            // int.Parse throws.
            _id = int.Parse(aux);
            dicTipoString.TryGetValue(Campos.id_tarea.ToString(), out aux);
            _idTarea = int.Parse(aux);
            dicTipoString.TryGetValue(Campos.nombre.ToString(), out _nombre);
            dicTipoString.TryGetValue(Campos.pictograma.ToString(), out _pictograma);
            dicTipoString.TryGetValue(Campos.orden.ToString(), out aux);
            _orden = int.Parse(aux);
            dicTipoString.TryGetValue(Campos.completada.ToString(), out aux);
            // Flags arrive as integer strings, with "0" meaning false and any other integer
            // meaning true.
            _completada = Convert.ToBoolean(int.Parse(aux));
            dicTipoString.TryGetValue(Campos.cancelada.ToString(), out aux);
            _cancelada = Convert.ToBoolean(int.Parse(aux));
        }

        public int CompareTo(Subtarea subtarea)
        {
            if (subtarea == null)
            {
                // A null argument sorts before this step.
                return 1;
            }
            // Ascending by _Orden. For two steps both at orden 2 where only this one is cancelled,
            // the result becomes -1 and this step comes first.
            int aux = _Orden.CompareTo(subtarea._Orden);
            if (aux == 0)
            {
                // Ties between two cancelled steps or two active steps stay at 0.
                if (_cancelada && !subtarea._cancelada)
                {
                    aux = -1;
                }
                else if (!_cancelada && subtarea._cancelada)
                {
                    aux = 1;
                }
            }
            return aux;

        }

    }

    
            
}
