// The calendar jobs: create a calendar with its days, assign agendas to days, assign the
// calendar to a user or a group, open and edit it, a user's calendar from the profile, and the lists.
using System;
using System.Linq;
using TallaRen;
using TallaRen.GUI;
using TallaRen.Host;
using UnityEngine;
using Xunit;
using S = TallaRen.Server;

namespace TallaRen.Tests
{
    /// <summary>
    /// Calendar tests. Agendas, pupils, groups and calendars are seeded straight into Servidor
    /// under its lock, then the calendar views are driven. Results are compared as sorted strings
    /// of saved days and assignments.
    /// </summary>
    public class CalendariosTests : PruebaApp
    {
        /// <summary>
        /// C is the calendar editor view; BARRA its bottom bar, where Confirm, the name field and
        /// the assign button live.
        /// </summary>
        const string V = "UIRoot/Pantallas/Principal/Vistas/", C = V + "CrearCalendario", BARRA = "UIRoot/Pantallas/Principal/BarraInferior";
        const string MENU = "UIRoot/Pantallas/Principal/MenuLateral/", DIALOGOS = "UIRoot/Dialogos/";

        public CalendariosTests( AppFixture f ) : base( f ) { }

        #region Ayudas
        /// <summary>The cell of day d of the month on screen.</summary>
        static GUIDiaCalendar Dia( int d )
        {
            // Only cells whose UISprite is enabled count, so day number d matches one shown cell
            // of the month on screen. First throws when no such cell exists.
            return Escena.Buscar( C + "/_padre" ).GetComponentsInChildren<GUIDiaCalendar>().First( x => x != null && x.GetComponent<UISprite>().enabled && x.Dia == d );
        }

        /// <summary>Taps day d, picks the list in the agenda picker, and the row of that agenda.</summary>
        static void Elegir( int d, string lista, string agenda )
        {
            // Tapping the day opens selectAgenda, and the short wait lets it appear.
            Dia( d ).ButtonDia();
            Esperar( 0.1f );
            // The same word names the dialog's list button and the view it switches to,
            // "HistorialAgenda" or "FavoritosAgenda".
            Tocar( DIALOGOS + "selectAgenda", "SelectAgenda." + lista );
            Tocar( DIALOGOS + "selectAgenda/" + lista, "MenuElement.CambioVista" );
            Esperar( 0.3f );
            // The row is chosen by agenda name. History rows use SelectAgendaHistorial and any
            // other list SelectAgendaFavoritos, which places that agenda on day d.
            GUIAgenda fila = Escena.Buscar( V + lista + "/_panelFilas" ).GetComponentsInChildren<GUIAgenda>().First( a => a._Agenda._Nombre == agenda );
            if ( lista == "HistorialAgenda" )
                fila.SelectAgendaHistorial();
            else
                fila.SelectAgendaFavoritos();
            Esperar( 0.1f );
        }

        static void Ir( string vista )
        {
            // Takes a view name as a string and goes through MenuElement.CambioVista, then waits
            // half a second for the view to load.
            Tocar( MENU + vista, "MenuElement.CambioVista" );
            Esperar( 0.5f );
        }

        static void Confirmar()
        {
            // The one-second wait lets the save reply arrive before the list and the server are
            // checked.
            Tocar( BARRA, "BarraInferior.Confirm" );
            Esperar( 1 );
        }

        /// <summary>The date (yyyy-MM-dd) of day d, meses months after this one.</summary>
        static string Fecha( int meses, int d )
        {
            // The month comes from AddMonths, which rolls the year over, then day d is set. For
            // meses = 1 and d = 20 this gives the 20th of next month, for example "yyyy-MM-20".
            // Days used here are at most 20, within every month.
            DateTime m = DateTime.Today.AddMonths( meses );
            return new DateTime( m.Year, m.Month, d ).ToString( "yyyy-MM-dd" );
        }

        static int NuevaAgenda( string creador, string nombre )
        {
            // Every direct write to the server lists in this class is made under Servidor.Sync.
            lock ( Servidor.Sync )
            {
                // Seeded agendas are favourites, so Elegir can also find them in the
                // FavoritosAgenda list.
                S.Agenda a = new S.Agenda { Id = Servidor.NuevoId(), Nombre = nombre, Creador = creador, FechaCreacion = DateTime.Now, Favorito = true };
                Servidor.Agendas.Add( a );
                return a.Id;
            }
        }

        static string NuevoAlumno( string tutor, string nombre )
        {
            lock ( Servidor.Sync )
            {
                // The pupil gets the tutor's Entidad; the tests then find this user in the tutor's
                // ListaUsuarios view.
                S.Usuario u = new S.Usuario { Email = NuevoEmail( nombre.ToLowerInvariant() ), Nombre = nombre, Apellidos = "Ruiz", TipoUsuario = 4, Entidad = Servidor.BuscarUsuario( tutor ).Entidad };
                Servidor.Usuarios.Add( u );
                return u.Email;
            }
        }

        /// <summary>A calendar of the creator with these (day of this month, agenda) entries, each also assigned to the user.</summary>
        static S.Calendario NuevoCalendario( string creador, string nombre, string usuario = null, params (int dia, int agenda)[] dias )
        {
            // Each (dia, agenda) pair adds a day in the current month. When usuario is given it
            // also adds the matching assignment, so a calendar seeded for one user has one
            // assignment per day. With no pairs the calendar is empty.
            lock ( Servidor.Sync )
            {
                S.Calendario c = new S.Calendario { Id = Servidor.NuevoId(), Nombre = nombre, Creador = creador, FechaCreacion = DateTime.Now };
                Servidor.Calendarios.Add( c );
                foreach ( var d in dias )
                {
                    Servidor.DiasCalendario.Add( new S.DiaCalendario { IdCalendario = c.Id, IdAgenda = d.agenda, Fecha = Fecha( 0, d.dia ) } );
                    if ( usuario != null )
                        Servidor.CalendariosAsignados.Add( new S.CalendarioAsignado { EmailUsuario = usuario, Creador = creador, IdCalendario = c.Id, IdAgenda = d.agenda, Fecha = Fecha( 0, d.dia ) } );
                }
                return c;
            }
        }

        static string[] Dias( int calendario )
        {
            // Each saved day becomes "date:agendaId", for example Fecha(0, 15) + ":7" for agenda
            // 7. Sorting makes the comparison independent of storage order, and dates sort in time
            // order.
            return Servidor.DiasCalendario.Where( d => d.IdCalendario == calendario ).Select( d => d.Fecha + ":" + d.IdAgenda ).OrderBy( x => x ).ToArray();
        }

        static string[] Asignados( int calendario )
        {
            // Each assignment becomes "email:date:agendaId", sorted, so one row per user and day
            // is compared.
            return Servidor.CalendariosAsignados.Where( a => a.IdCalendario == calendario ).Select( a => a.EmailUsuario + ":" + a.Fecha + ":" + a.IdAgenda ).OrderBy( x => x ).ToArray();
        }

        static void AbrirCalendario( string nombre )
        {
            Ir( "HistorialCalendario" );
            // ShowCalendar on the row with that name opens the calendar in the CrearCalendario
            // view.
            Escena.Buscar( V + "HistorialCalendario/_panelFilas" ).GetComponentsInChildren<GUICalendario>().First( c => c._Calendario._Nombre == nombre ).ShowCalendar();
            Esperar( 0.5f );
        }

        /// <summary>The calendar of that user, from the user's profile.</summary>
        static void AbrirCalendarioDe( string email )
        {
            Ir( "ListaUsuarios" );
            // The calendar is reached through the user's profile: VerPerfil opens the Usuario
            // view, whose MostrarCalendario opens the editor.
            Escena.Buscar( V + "ListaUsuarios" ).GetComponentsInChildren<UIUsuario>().First( u => u.Usuario._Email == email ).VerPerfil();
            Esperar( 0.3f );
            Tocar( V + "Usuario", "VistaUsuario.MostrarCalendario" );
            Esperar( 0.5f );
        }
        #endregion

        [Fact]
        public void CrearCalendarioGuardaLosDiasDeCadaMesConSuFecha()
        {
            string ana = NuevaCuenta();
            int manana = NuevaAgenda( ana, "Mañana" ), tarde = NuevaAgenda( ana, "Tarde" );

            Ir( "CrearCalendario" );
            Escribir( BARRA + "/_nombre", "Semana" );
            // The name is written and NombreCambiado is tapped before any save, as the name
            // assertions rely on.
            Tocar( BARRA, "BarraInferior.NombreCambiado" );
            Elegir( 15, "HistorialAgenda", "Mañana" );
            Tocar( C, "VistaCalendario.NextMonth" );
            // The value -1 means a day with no agenda, here the 15th of next month.
            Assert.Equal( -1, Dia( 15 ).IDAgenda );
            Elegir( 20, "FavoritosAgenda", "Tarde" );
            Tocar( C, "VistaCalendario.PreviousMonth" );
            // The day paged away from and back to keeps its agenda; the other month's is not shown here.
            Assert.Equal( manana, Dia( 15 ).IDAgenda );
            Assert.Equal( -1, Dia( 20 ).IDAgenda );
            Confirmar();

            Assert.Equal( Vista.HistorialCalendario, GM.VistaActual );
            Assert.Contains( "Calendario creado", Pantalla_ );
            Assert.Contains( "_nombre = Semana", Pantalla_ );
            S.Calendario cal = Servidor.Calendarios.Single( c => c.Creador == ana );
            Assert.Equal( "Semana", cal.Nombre );
            // Each day keeps the month it was picked in: the 15th of this month and the 20th of
            // the next.
            Assert.Equal( new[] { Fecha( 0, 15 ) + ":" + manana, Fecha( 1, 20 ) + ":" + tarde }, Dias( cal.Id ) );
            // With no user or group the calendar is assigned to nobody.
            Assert.Empty( Asignados( cal.Id ) );
        }

        [Fact]
        public void LaCabeceraSigueAlMesTrasPasarDeAnoYCancelar()
        {
            NuevaCuenta();
            Ir( "CrearCalendario" );
            for ( int i = 0; i < 12; i++ )
                Tocar( C, "VistaCalendario.NextMonth" );
            string cabecera = Escena.Buscar( C + "/headerLabel" ).GetComponent<UILabel>().text;
            // Twelve NextMonth taps move the header into next year, so it ends with a space and
            // that year.
            Assert.EndsWith( " " + ( DateTime.Today.Year + 1 ), cabecera );

            Tocar( BARRA, "BarraInferior.ShowCancel" );
            Tocar( DIALOGOS + "cancelMessage", "DescartarCambios.Confirm" );
            // After Cancel, the same twelve taps give the same header, so cancelling returned the
            // view to the current month.
            for ( int i = 0; i < 12; i++ )
                Tocar( C, "VistaCalendario.NextMonth" );
            Assert.Equal( cabecera, Escena.Buscar( C + "/headerLabel" ).GetComponent<UILabel>().text );
        }

        [Fact]
        public void UnDiaSeAsignaYSeQuita()
        {
            string ana = NuevaCuenta();
            NuevaAgenda( ana, "Mañana" );
            int tarde = NuevaAgenda( ana, "Tarde" );

            Ir( "CrearCalendario" );
            Dia( 9 ).ButtonDia();
            Esperar( 0.1f );
            // Cancelling the picker leaves day 9 empty and the dialog closed.
            Tocar( DIALOGOS + "selectAgenda", "SelectAgenda.Cancel" );
            Assert.DoesNotContain( "Diálogo selectAgenda", Pantalla_ );
            Elegir( 10, "HistorialAgenda", "Mañana" );
            Elegir( 11, "FavoritosAgenda", "Tarde" );
            Assert.Equal( Vista.CrearCalendario, GM.VistaActual );
            // Delete clears day 10 again, so only day 11 is saved.
            Dia( 10 ).Delete();
            Assert.Equal( -1, Dia( 10 ).IDAgenda );
            Assert.Equal( -1, Dia( 9 ).IDAgenda );
            Confirmar();

            S.Calendario cal = Servidor.Calendarios.Single( c => c.Creador == ana );
            Assert.Equal( new[] { Fecha( 0, 11 ) + ":" + tarde }, Dias( cal.Id ) );
        }

        [Fact]
        public void ElCalendarioSeAsignaAUnUsuario()
        {
            string ana = NuevaCuenta();
            int manana = NuevaAgenda( ana, "Mañana" );
            string luis = NuevoAlumno( ana, "Luis" );

            Ir( "CrearCalendario" );
            Elegir( 15, "HistorialAgenda", "Mañana" );
            // Assigning opens asignarCalendario; SelectUsuario switches to ListaUsuarios, where
            // Select on the pupil's row returns to the editor with the count shown.
            Tocar( BARRA, "BarraInferior.ShowAsignarCalendario" );
            Esperar( 0.1f );
            Tocar( DIALOGOS + "asignarCalendario", "AsignarCalendario.SelectUsuario" );
            Esperar( 0.5f );
            Escena.Buscar( V + "ListaUsuarios" ).GetComponentsInChildren<UIUsuario>().First( u => u.Usuario._Email == luis ).Select();
            Esperar( 0.1f );
            Assert.Equal( Vista.CrearCalendario, GM.VistaActual );
            Assert.Contains( "Se han asignado 1 usuarios", Pantalla_ );
            // The userAsignado dialog is closed before Confirm. The save then writes one
            // assignment per user and day.
            Tocar( DIALOGOS + "userAsignado", "UserAsignado.Cancel" );
            Confirmar();

            S.Calendario cal = Servidor.Calendarios.Single( c => c.Creador == ana );
            Assert.Equal( new[] { luis + ":" + Fecha( 0, 15 ) + ":" + manana }, Asignados( cal.Id ) );
            Assert.Contains( "Calendario creado", Pantalla_ );
        }

        [Fact]
        public void ElCalendarioSeAsignaAUnGrupo()
        {
            string ana = NuevaCuenta();
            int manana = NuevaAgenda( ana, "Mañana" );
            string luis = NuevoAlumno( ana, "Luis" ), eva = NuevoAlumno( ana, "Eva" );
            lock ( Servidor.Sync )
                Servidor.Grupos.Add( new S.Grupo { Id = Servidor.NuevoId(), Nombre = "Clase", Creador = ana, Miembros = { luis, eva } } );

            Ir( "CrearCalendario" );
            Elegir( 15, "HistorialAgenda", "Mañana" );
            Tocar( BARRA, "BarraInferior.ShowAsignarCalendario" );
            Esperar( 0.1f );
            Tocar( DIALOGOS + "asignarCalendario", "AsignarCalendario.SelectGrupo" );
            Esperar( 0.5f );
            // Single: the seeded group is the only row in the Grupos view.
            Escena.Buscar( V + "Grupos" ).GetComponentsInChildren<GUIGrupo>().Single().SelectGrupo();
            Esperar( 0.1f );
            Assert.Equal( Vista.CrearCalendario, GM.VistaActual );
            Assert.Contains( "Se han asignado 2 usuarios", Pantalla_ );
            Confirmar();

            S.Calendario cal = Servidor.Calendarios.Single( c => c.Creador == ana );
            // One assignment per group member for the single day, sorted as Asignados sorts them.
            Assert.Equal( new[] { luis, eva }.Select( e => e + ":" + Fecha( 0, 15 ) + ":" + manana ).OrderBy( x => x ), Asignados( cal.Id ) );
        }

        [Fact]
        public void AbrirYEditarUnCalendarioLoGuardaParaSusUsuarios()
        {
            string ana = NuevaCuenta();
            int manana = NuevaAgenda( ana, "Mañana" ), tarde = NuevaAgenda( ana, "Tarde" );
            string luis = NuevoAlumno( ana, "Luis" );
            S.Calendario cal = NuevoCalendario( ana, "Semana", luis, (15, manana), (17, manana) );
            // The favourite flag is set on the seeded record so the test can check that an edit
            // keeps it.
            cal.Favorito = true;
            Ir( "FavoritosCalendario" );

            AbrirCalendario( "Semana" );
            Assert.Equal( Vista.CrearCalendario, GM.VistaActual );
            Assert.Equal( manana, Dia( 15 ).IDAgenda );
            // An opened calendar shows Editar, and the edit mode it turns on must precede the
            // Delete and Elegir below.
            Assert.Contains( "_editar/boton/label = Editar", Pantalla_ );
            Tocar( C + "/_editar/boton", "ButtonEditarAgenda.Editar" );
            Dia( 15 ).Delete();
            Elegir( 16, "FavoritosAgenda", "Tarde" );
            Escribir( BARRA + "/_nombre", "Diciembre" );
            Tocar( BARRA, "BarraInferior.NombreCambiado" );
            Confirmar();

            Assert.Equal( Vista.HistorialCalendario, GM.VistaActual );
            Assert.Contains( "Calendario editado", Pantalla_ );
            Assert.Equal( "Diciembre", cal.Nombre );
            Assert.True( cal.Favorito );
            // Day 15 removed, 16 added with the other agenda, 17 kept.
            Assert.Equal( new[] { Fecha( 0, 16 ) + ":" + tarde, Fecha( 0, 17 ) + ":" + manana }, Dias( cal.Id ) );
            // The user the calendar had gets the new day and loses the removed one.
            Assert.Equal( new[] { luis + ":" + Fecha( 0, 16 ) + ":" + tarde, luis + ":" + Fecha( 0, 17 ) + ":" + manana }, Asignados( cal.Id ) );
            // The favourites list, loaded before the edit, shows the new name.
            Ir( "FavoritosCalendario" );
            Assert.Contains( "_nombre = Diciembre", Pantalla_ );
        }

        [Fact]
        public void EditarElCalendarioDeUnUsuarioLoDejaFavorito()
        {
            string ana = NuevaCuenta();
            string luis = NuevoAlumno( ana, "Luis" );
            S.Calendario cal = NuevoCalendario( ana, "Semana", luis, (15, NuevaAgenda( ana, "Mañana" )) );
            cal.Favorito = true;

            AbrirCalendarioDe( luis );
            // Edit mode opened from the profile works like the one from the list, and the save
            // keeps the name and favourite flag.
            Tocar( C + "/_editar/boton", "ButtonEditarAgenda.Editar" );
            Dia( 15 ).Delete();
            Confirmar();

            Assert.Equal( "Semana", cal.Nombre );
            Assert.True( cal.Favorito );
        }

        [Fact]
        public void ElCalendarioVacioDeUnUsuarioNoEditaElMostradoAntes()
        {
            string ana = NuevaCuenta();
            NuevoCalendario( ana, "Semana", null, (15, NuevaAgenda( ana, "Mañana" )) );
            string eva = NuevoAlumno( ana, "Eva" );
            AbrirCalendario( "Semana" );
            // With a calendar shown, the edit control is active.
            Assert.True( Escena.Buscar( C + "/_editar" ).activeSelf );

            // Eva has no calendar: there is none to edit, and surely not the one shown before.
            AbrirCalendarioDe( eva );
            Assert.Equal( Vista.CrearCalendario, GM.VistaActual );
            // The edit control is hidden when the opened user has no calendar.
            Assert.False( Escena.Buscar( C + "/_editar" ).activeSelf );
        }

        [Fact]
        public void DelEditorDeAgendasAlCalendarioMostradoSaleDeLaEdicion()
        {
            string ana = NuevaCuenta();
            NuevoCalendario( ana, "Semana", null, (15, NuevaAgenda( ana, "Mañana" )) );
            AbrirCalendario( "Semana" );
            Tocar( C + "/_editar/boton", "ButtonEditarAgenda.Editar" );
            // In edit mode the button reads Salir.
            Assert.Contains( "_editar/boton/label = Salir", Pantalla_ );

            // Going to CrearAgenda and back must switch edit mode off and restore the Editar
            // label.
            Ir( "CrearAgenda" );
            Ir( "CrearCalendario" );
            Assert.False( ( GM.GetVistaController( Vista.CrearCalendario ) as VistaCalendario ).IsModoEdicionActivated );
            Assert.Contains( "_editar/boton/label = Editar", Pantalla_ );
        }

        [Fact]
        public void ElCalendarioDeUnUsuarioAbreSuDiaEnHoy()
        {
            string ana = NuevaCuenta();
            int manana = NuevaAgenda( ana, "Mañana" );
            string luis = NuevoAlumno( ana, "Luis" );
            NuevoCalendario( ana, "Semana", luis, (15, manana) );

            AbrirCalendarioDe( luis );
            Assert.Equal( Vista.CrearCalendario, GM.VistaActual );
            Assert.Equal( manana, Dia( 15 ).IDAgenda );
            Assert.Equal( -1, Dia( 16 ).IDAgenda );

            // The path index is the cell's position among all GUIDiaCalendar children of _padre.
            // If day 15 is the 18th child (position 17), the tap goes to "Dia(Clone)[17]". Tapping
            // a day with an agenda in a user's calendar opens the Hoy view.
            Tocar( C + "/_padre/Dia(Clone)[" + Escena.Buscar( C + "/_padre" ).GetComponentsInChildren<GUIDiaCalendar>().ToList().IndexOf( Dia( 15 ) ) + "]", "GUIDiaCalendar.ButtonDia" );
            Assert.Equal( Vista.Hoy, GM.VistaActual );
        }

        [Fact]
        public void LasListasMarcanFavoritoYArchivan()
        {
            string ana = NuevaCuenta();
            S.Calendario semana = NuevoCalendario( ana, "Semana" ), mes = NuevoCalendario( ana, "Mes" );

            Ir( "HistorialCalendario" );
            Assert.Contains( "_nombre = Semana", Pantalla_ );
            Assert.Contains( "_nombre = Mes", Pantalla_ );
            GUICalendario[] filas = Escena.Buscar( V + "HistorialCalendario/_panelFilas" ).GetComponentsInChildren<GUICalendario>();
            // Both changes are held on the rows and sent by one Confirm.
            filas.First( f => f._Calendario._Nombre == "Semana" ).Favorite();
            filas.First( f => f._Calendario._Nombre == "Mes" ).Archivar();
            Confirmar();

            Assert.True( semana.Favorito );
            Assert.True( mes.Archivado );
            // The archived calendar leaves the history list. The favourite then appears under
            // FavoritosCalendario.
            Assert.DoesNotContain( "_nombre = Mes", Pantalla_ );
            Ir( "FavoritosCalendario" );
            Assert.Contains( "_nombre = Semana", Pantalla_ );
        }
    }
}
