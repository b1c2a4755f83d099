/*
 * Holds one agenda record as a Tabla subclass. Init fills it from a dictionary of column values
 * keyed by the Campos names, which Names also returns. Two constructors build it by copying
 * another agenda or from explicit values. CompareTo sorts agendas newest first by creation date.
 */
using System;
using System.Collections.Generic;

namespace TallaRen
{
	[Serializable]
	public class Agenda : Tabla, IComparable<Agenda>
	{
		/// <summary>
		/// These member names are both the keys Init looks up and the list Names returns, so
		/// renaming one changes both.
		/// </summary>
		public enum Campos
		{
			id,
			nombre,
			fecha_creacion,
			favorito,
			imagen,
			creador,
			compartido
		}
		
		private int _id;
		public int _Id
		{
			get { return _id;  }
			set { _id = value; }
		}
		
		private string _nombre;
		public string _Nombre
		{
			get { return _nombre;  }
			set { _nombre = value; }
		}
		
		private DateTime _fechaCreacion;
		public DateTime _FechaCreacion
		{
			get { return _fechaCreacion;  }
			set { _fechaCreacion = value; }
		}
		
		private bool _favorito;
		public bool _Favorito
		{
			get { return _favorito;  }
			set { _favorito = value; }
		}
		
		private bool _compartido;
		public bool _Compartido
		{
			get { return _compartido;  }
			set { _compartido = value; }
		}
		
		private string _imagen;
		public string _Imagen
		{
			get { return _imagen;  }
			set { _imagen = value; }
		}
		
		private string _creador;
		public string _Creador
		{
			get { return _creador;  }
			set { _creador = value; }
		}
		
		public override string[] Names()
		{
			return Enum.GetNames(typeof(Campos));
		}
		
		public override void Init(Dictionary<string, object> dic)
		{
			Dictionary<string, string> stringDic = GetStringDictionary(dic);

			string sId, sFechaCreacion, sFavorito, sCompartido;

			stringDic.TryGetValue(Campos.id.ToString(), out sId);
			// If the id key is missing, sId stays null and int.Parse throws.
			_id = int.Parse(sId);
			stringDic.TryGetValue(Campos.nombre.ToString(), out _nombre);
			// Both the text "NULL" and the placeholder "Sin nombre" become an empty name, but a
			// missing key leaves the name null.
			_nombre = (_nombre == "NULL" || _nombre == "Sin nombre") ? "" : _nombre;
			stringDic.TryGetValue(Campos.fecha_creacion.ToString(), out sFechaCreacion);
			// A missing date leaves the string null, and Convert.ToDateTime then yields
			// DateTime.MinValue instead of throwing.
			_fechaCreacion = Convert.ToDateTime(sFechaCreacion);
			stringDic.TryGetValue(Campos.favorito.ToString(), out sFavorito);
			// Flags arrive as integer text: "1" gives true, "0" gives false, and any nonzero
			// number counts as true.
			_favorito = Convert.ToBoolean(int.Parse(sFavorito));
			stringDic.TryGetValue(Campos.imagen.ToString(), out _imagen);
			stringDic.TryGetValue(Campos.creador.ToString(), out _creador);
			stringDic.TryGetValue(Campos.compartido.ToString(), out sCompartido);
			_compartido = Convert.ToBoolean(int.Parse(sCompartido));
		}
		
		public Agenda() { }

		public Agenda(Agenda agenda)
		{
			_id             = agenda._Id;
			_nombre         = agenda._Nombre;
			_fechaCreacion  = agenda._FechaCreacion;
			_favorito       = agenda._Favorito;
			_imagen         = agenda._Imagen;
			_creador        = agenda._Creador;
			_compartido    = agenda._Compartido;
		}


		public Agenda(int id, string nombre, DateTime fechaCreacion, bool favorito, string imagen, string creador, bool compartido)
		{
			_id             = id;
			_nombre         = nombre;
			_fechaCreacion  = fechaCreacion;
			_favorito       = favorito;
			_imagen         = imagen;
			_creador        = creador;
			_compartido     = compartido;
		}

		//Orden descendente, de más moderna a más antigua
		public int CompareTo(Agenda agenda)
		{
            // A null agenda compares as smaller, so it sorts first.
            if (agenda == null)
            {
				return 1;
            }

			// The operands are swapped to reverse the order: a later date on the argument gives a
			// positive result, so this agenda sorts after it.
			return agenda._fechaCreacion.CompareTo(_fechaCreacion);
		}


	}
}
