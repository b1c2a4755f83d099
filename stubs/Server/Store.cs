// Stands in for the app's backend (its database): the records the Flask API and the CGI scripts
// keep, held in memory. Every list is guarded by Store.Sync; the JSON shapes are the ones the
// app's ParserManager reads (keys = the Campos names of its Tabla classes, flags 0/1).
using System;
using System.Collections.Generic;
using System.Linq;

namespace TallaRen.Server
{
	public class Usuario
	{
		public string Email, ClaveHash, Nombre = "", Apellidos = "", Direccion = "", Ciudad = "", Pais = "España", Telefono = "", Sexo = "", Username = "", Foto = "NULL", Entidad = "";
		public int TipoUsuario = 1, CodigoPostal, ImagenValidacion, ColorValidacion;
		public List<string> Sesiones = new List<string>();
	}

	/// <summary><c>Email</c> linked <c>EmailFamiliar</c> as a relative with <c>Parentesco</c>.</summary>
	public class Vinculo { public string Email, EmailFamiliar, Parentesco; }

	/// <summary>An accepted invitation: the pupil belongs to the tutor's entity.</summary>
	public class Asignacion { public string EmailTutor, EmailAlumno; }

	public class Invitacion { public string Token, EmailTutor, EmailAlumno, Entidad; public bool Aceptada; }

	public class Grupo { public int Id; public string Nombre, Creador; public List<string> Miembros = new List<string>(); }

	public class Agenda { public int Id; public string Nombre, Imagen = "NULL", Creador; public DateTime FechaCreacion; public bool Favorito, Compartido, Archivada, Tutorial; }

	public class Tarea
	{
		public int Id, IdAgenda = -1, Orden, Repe;
		public string Nombre, Pictograma = "NULL", Creador, HoraInicio = "00:00:00", HoraFin = "00:00:00";
		public bool Favorito, Compartido, Archivada;
		public DateTime FechaCreacion;
	}

	/// <summary>A subtask; <c>Orden</c> -1 means removed from its task.</summary>
	public class Subtarea { public int Id, IdTarea, Orden; public string Nombre, Pictograma = "NULL", Creador; }

	public class Calendario { public int Id; public string Nombre, Creador; public DateTime FechaCreacion; public bool Favorito, Archivado; }

	/// <summary>An agenda on a day of a calendar (Fecha is yyyy-MM-dd).</summary>
	public class DiaCalendario { public int IdCalendario, IdAgenda; public string Fecha; }

	/// <summary>R22 (one day, IdAgenda and Fecha set) or R23 (whole calendar, IdAgenda -1, Fecha "").</summary>
	public class CalendarioAsignado { public string EmailUsuario, Creador, Fecha = ""; public int IdCalendario, IdAgenda = -1; }

	public class AgendaCompartida { public int IdAgenda; public string EmailCreador, EmailInvitado, Estado = "pendiente"; }

	public class Recompensa { public int Id; public string Nombre, Imagen = "NULL", Creador; public DateTime FechaCreacion; public bool Favorito, Archivada; }

	/// <summary>A reward attached to a pupil's task on a day; granted when Validada, seen by the pupil when Vista.</summary>
	public class RecompensaUsuario
	{
		public string EmailUsuario, EmailTutor, Fecha;
		public int IdRecompensa, Orden, IdTarea = -1, IdAgenda = -1, IdCalendario = -1;
		public bool Validada, Vista;
	}

	/// <summary>The state of a task in a user's day (dia/mes of Fecha); the day's own name, picture and times when
	/// planned for that day (guardar_dia), and Nueva for a task added to that day only (in agenda IdAgenda).</summary>
	public class TareaDia
	{
		public string EmailUsuario, Fecha, Nombre, Pictograma, HoraInicio, HoraFin; public int IdTarea, Orden = -1, IdAgenda = -1; public bool Completada, Cancelada, Nueva;
	}

	/// <summary>The state of a subtask in a user's day; Nueva when it was added for that day only.</summary>
	public class SubtareaDia { public string EmailUsuario, Fecha; public int IdSubtarea, IdTarea, Orden = -1; public bool Completada, Cancelada, Nueva; }

	public class Store
	{
		public readonly object Sync = new object();
		public readonly List<Usuario> Usuarios = new List<Usuario>();
		public readonly List<Vinculo> Vinculos = new List<Vinculo>();
		public readonly List<Asignacion> Asignaciones = new List<Asignacion>();
		public readonly List<Invitacion> Invitaciones = new List<Invitacion>();
		public readonly List<Grupo> Grupos = new List<Grupo>();
		public readonly List<Agenda> Agendas = new List<Agenda>();
		public readonly List<Tarea> Tareas = new List<Tarea>();
		public readonly List<Subtarea> Subtareas = new List<Subtarea>();
		public readonly List<Calendario> Calendarios = new List<Calendario>();
		public readonly List<DiaCalendario> DiasCalendario = new List<DiaCalendario>();
		public readonly List<CalendarioAsignado> CalendariosAsignados = new List<CalendarioAsignado>();
		public readonly List<AgendaCompartida> AgendasCompartidas = new List<AgendaCompartida>();
		public readonly List<Recompensa> Recompensas = new List<Recompensa>();
		public readonly List<RecompensaUsuario> RecompensasUsuario = new List<RecompensaUsuario>();
		public readonly List<TareaDia> TareasDia = new List<TareaDia>();
		public readonly List<SubtareaDia> SubtareasDia = new List<SubtareaDia>();
		/// <summary>The last camera capture per e-mail: the file's path under the data folder.</summary>
		public readonly Dictionary<string, string> Capturas = new Dictionary<string, string>();
		public string UltimaCaptura;
		private int _nextId = 1;

		public int NuevoId() { return _nextId++; }

		public Usuario BuscarUsuario( string email ) { return Usuarios.FirstOrDefault( u => string.Equals( u.Email, email, StringComparison.OrdinalIgnoreCase ) ); }
		public Agenda BuscarAgenda( int id ) { return Agendas.FirstOrDefault( a => a.Id == id ); }
		public Tarea BuscarTarea( int id ) { return Tareas.FirstOrDefault( t => t.Id == id ); }
		public Subtarea BuscarSubtarea( int id ) { return Subtareas.FirstOrDefault( s => s.Id == id ); }
		public Calendario BuscarCalendario( int id ) { return Calendarios.FirstOrDefault( c => c.Id == id ); }
		public Recompensa BuscarRecompensa( int id ) { return Recompensas.FirstOrDefault( r => r.Id == id ); }

		public List<Subtarea> SubtareasDe( int idTarea ) { return Subtareas.Where( s => s.IdTarea == idTarea && s.Orden >= 0 ).OrderBy( s => s.Orden ).ToList(); }

		public TareaDia EstadoTarea( string email, string fecha, int idTarea, bool crear )
		{
			TareaDia e = TareasDia.FirstOrDefault( x => Iguales( x.EmailUsuario, email ) && x.Fecha == fecha && x.IdTarea == idTarea );
			if( e == null && crear )
			{
				e = new TareaDia { EmailUsuario = email, Fecha = fecha, IdTarea = idTarea };
				TareasDia.Add( e );
			}
			return e;
		}

		public SubtareaDia EstadoSubtarea( string email, string fecha, int idSubtarea, int idTarea, bool crear )
		{
			SubtareaDia e = SubtareasDia.FirstOrDefault( x => Iguales( x.EmailUsuario, email ) && x.Fecha == fecha && x.IdSubtarea == idSubtarea );
			if( e == null && crear )
			{
				e = new SubtareaDia { EmailUsuario = email, Fecha = fecha, IdSubtarea = idSubtarea, IdTarea = idTarea };
				SubtareasDia.Add( e );
			}
			return e;
		}

		public static bool Iguales( string a, string b ) { return string.Equals( a, b, StringComparison.OrdinalIgnoreCase ); }

		#region JSON records (the keys the app parses)
		public const string FormatoFecha = "yyyy-MM-dd HH:mm:ss";

		public Dictionary<string, object> Json( Usuario u, string parentesco = "", string sesion = null, string pidiendo = null )
		{
			Grupo g = Grupos.FirstOrDefault( x => x.Miembros.Any( m => Iguales( m, u.Email ) ) && ( pidiendo == null || Iguales( x.Creador, pidiendo ) ) );
			var d = new Dictionary<string, object>
			{
				["tipo_usuario"] = u.TipoUsuario, ["nombre"] = u.Nombre, ["apellidos"] = u.Apellidos, ["email"] = u.Email,
				["direccion"] = u.Direccion, ["codigo_postal"] = u.CodigoPostal, ["ciudad"] = u.Ciudad, ["pais"] = u.Pais,
				["telefono"] = u.Telefono, ["sexo"] = u.Sexo, ["username"] = u.Username, ["foto"] = u.Foto, ["entidad"] = u.Entidad,
				["grupo"] = g == null ? -1 : g.Id, ["clave"] = "", ["telefono_movil"] = "", ["imagen_validacion"] = u.ImagenValidacion,
				["color_validacion"] = u.ColorValidacion, ["grupo_name"] = g == null ? "" : g.Nombre, ["parentesco"] = parentesco ?? "",
			};
			if( sesion != null )
				d["sesion"] = sesion;
			return d;
		}

		public Dictionary<string, object> Json( Agenda a )
		{
			return new Dictionary<string, object>
			{
				["id"] = a.Id, ["nombre"] = a.Nombre, ["fecha_creacion"] = a.FechaCreacion.ToString( FormatoFecha ), ["favorito"] = Bit( a.Favorito ),
				["imagen"] = a.Imagen, ["creador"] = a.Creador, ["compartido"] = Bit( a.Compartido ),
			};
		}

		/// <summary>A task; with a day state its completada, cancelada and orden are the day's.</summary>
		public Dictionary<string, object> Json( Tarea t, TareaDia dia = null )
		{
			return new Dictionary<string, object>
			{
				["id"] = t.Id, ["nombre"] = dia?.Nombre ?? t.Nombre, ["pictograma"] = dia?.Pictograma ?? t.Pictograma,
				["hora_inicio"] = dia?.HoraInicio ?? t.HoraInicio, ["hora_fin"] = dia?.HoraFin ?? t.HoraFin,
				["numero_subtareas"] = SubtareasDe( t.Id ).Count, ["favorito"] = Bit( t.Favorito ), ["creador"] = t.Creador,
				["completada"] = Bit( dia != null && dia.Completada ), ["compartido"] = Bit( t.Compartido ), ["cancelada"] = Bit( dia != null && dia.Cancelada ),
				["orden"] = dia != null && dia.Orden >= 0 ? dia.Orden : t.Orden, ["fecha_creacion"] = t.FechaCreacion.ToString( FormatoFecha ), ["repe"] = t.Repe,
				["id_agenda"] = t.IdAgenda,
			};
		}

		public Dictionary<string, object> Json( Subtarea s, SubtareaDia dia = null )
		{
			return new Dictionary<string, object>
			{
				["id"] = s.Id, ["id_tarea"] = s.IdTarea, ["nombre"] = s.Nombre, ["pictograma"] = s.Pictograma,
				["orden"] = dia != null && dia.Orden >= 0 ? dia.Orden : s.Orden, ["completada"] = Bit( dia != null && dia.Completada ), ["cancelada"] = Bit( dia != null && dia.Cancelada ),
			};
		}

		public Dictionary<string, object> Json( Calendario c )
		{
			return new Dictionary<string, object>
			{
				["id"] = c.Id, ["nombre"] = c.Nombre, ["fecha_creacion"] = c.FechaCreacion.ToString( FormatoFecha ), ["favorito"] = Bit( c.Favorito ), ["creador"] = c.Creador,
			};
		}

		public Dictionary<string, object> JsonDia( int idAgenda, string fecha, int idCalendario )
		{
			Agenda a = BuscarAgenda( idAgenda );
			return new Dictionary<string, object> { ["id_agenda"] = idAgenda, ["fecha"] = fecha, ["imagen"] = a == null ? "NULL" : a.Imagen, ["id_calendario"] = idCalendario };
		}

		public Dictionary<string, object> Json( Grupo g )
		{
			return new Dictionary<string, object>
			{
				["id"] = g.Id, ["nombre"] = g.Nombre, ["numero_usuarios"] = g.Miembros.Count, ["creador"] = g.Creador,
				["usuarios"] = g.Miembros.Select( m => new Dictionary<string, object> { ["email"] = m } ).ToList(),
			};
		}

		public Dictionary<string, object> Json( AgendaCompartida c )
		{
			Agenda a = BuscarAgenda( c.IdAgenda );
			return new Dictionary<string, object>
			{
				["id_agenda"] = c.IdAgenda, ["email_creador"] = c.EmailCreador, ["email_invitado"] = c.EmailInvitado,
				["nombre"] = a == null ? "" : a.Nombre, ["imagen"] = a == null ? "NULL" : a.Imagen,
			};
		}

		public Dictionary<string, object> Json( Recompensa r )
		{
			return new Dictionary<string, object>
			{
				["id"] = r.Id, ["nombre"] = r.Nombre, ["imagen"] = r.Imagen, ["favorito"] = Bit( r.Favorito ), ["fecha_creacion"] = r.FechaCreacion.ToString( FormatoFecha ), ["creador"] = r.Creador,
			};
		}

		public Dictionary<string, object> Json( RecompensaUsuario ru )
		{
			Recompensa r = BuscarRecompensa( ru.IdRecompensa );
			Usuario tutor = BuscarUsuario( ru.EmailTutor );
			return new Dictionary<string, object>
			{
				["email_usuario"] = ru.EmailUsuario, ["id"] = ru.IdRecompensa, ["email_tutor"] = ru.EmailTutor, ["validada"] = Bit( ru.Validada ),
				["orden"] = ru.Orden, ["fecha"] = ru.Fecha, ["nombre"] = r == null ? "" : r.Nombre, ["imagen"] = r == null ? "NULL" : r.Imagen,
				["tutor"] = tutor == null ? ru.EmailTutor : ( tutor.Nombre + " " + tutor.Apellidos ).Trim(), ["id_agenda"] = ru.IdAgenda.ToString(),
				["id_calendario"] = ru.IdCalendario.ToString(), ["id_tarea"] = ru.IdTarea,
			};
		}

		private static int Bit( bool b ) { return b ? 1 : 0; }
		#endregion
	}
}
