// Chains that cross areas: a tutor plans a pupil's day from the user list; an agenda made
// from a calendar day and assigned with the calendar is that pupil's day.
using System;
using System.Linq;
using TallaRen.GUI;
using TallaRen.Host;
using UnityEngine;
using Xunit;

namespace TallaRen.Tests
{
    /// <summary>
    /// Each test signs in as a new tutor (NuevaCuenta) and registers a pupil under a fresh address
    /// from NuevoEmail. It then drives the app by scene paths and checks three things: the screen
    /// text in Pantalla_, the current view, and the server's store in Servidor.
    /// </summary>
    public class IntegracionTests : PruebaApp
    {
        const string P = "UIRoot/Pantallas/Principal/", V = P + "Vistas/", D = "UIRoot/Dialogos/", Barra = P + "BarraInferior";

        public IntegracionTests( AppFixture f ) : base( f ) { }

        static GUITarea[] Fichas( Vista vista )
        {
            // Only tiles active in the hierarchy and holding a task count, and they come back in
            // their Orden. This keeps inactive or empty tiles out of the Assert.Single checks.
            return GM.GetVistaController( vista ).GetComponentsInChildren<GUITarea>().Where( t => t.gameObject.activeInHierarchy && t._Tarea != null ).OrderBy( t => t.Orden ).ToArray();
        }

        static GUIDiaCalendar Dia( int d )
        {
            // Only cells whose sprite is enabled are candidates, so a cell carrying day number d
            // with its sprite disabled is never picked. First throws if no shown cell has that
            // number.
            return Escena.Buscar( V + "CrearCalendario/_padre" ).GetComponentsInChildren<GUIDiaCalendar>().First( x => x.GetComponent<UISprite>().enabled && x.Dia == d );
        }

        /// <summary>The row of the user list with that e-mail.</summary>
        static UIUsuario Fila( string email )
        {
            // The list is opened first so that its rows exist before they are searched. First
            // throws if no row carries that e-mail.
            Tocar( P + "MenuLateral/ListaUsuarios", "MenuElement.CambioVistaMenuLateral" );
            Esperar();
            return Escena.Buscar( V + "ListaUsuarios" ).GetComponentsInChildren<UIUsuario>().First( u => u.Usuario._Email == email );
        }

        static void NuevaTarea()
        {
            Tocar( "Managers/GUIManager", "GUIManager.ShowSelectTarea" );
            // The short wait lets the task chooser open before CrearTarea is sent to it.
            Esperar( 0.1f );
            Tocar( D + "selectTarea", "SelectTarea.CrearTarea" );
        }

        /// <summary>The pupil starts the app on a device of their own.</summary>
        static void EntraElAlumno( string alumno )
        {
            // Wiping the stored preferences before the restart means nothing the tutor's session
            // saved on this device carries into the pupil's sign-in.
            PlayerPrefs.DeleteAll();
            Arrancar();
            Entrar( alumno, "secreto1" );
        }

        [Fact]
        public void ElTutorPlaneaElDiaSinAgendaDeUnAlumnoYElAlumnoLoVe()
        {
            string alumno = NuevoEmail( "leo" );
            Registrar( alumno, "secreto1", "Usuario", "Leo" );
            NuevaCuenta();
            Fila( alumno ).VerPerfil();
            Esperar();
            Tocar( V + "Usuario", "VistaUsuario.MostrarHoy" );
            Esperar();
            // With no agenda on the pupil's today, the day view shows its empty-day text.
            Assert.Contains( "No hay tareas para hoy", Pantalla_ );

            NuevaTarea();
            // Confirm on the main screen saves the day holding the one new task, and the empty-day
            // text then disappears.
            Tocar( P.TrimEnd( '/' ), "PrincipalController.Confirm" );
            Esperar();
            Assert.Contains( "Día guardado", Pantalla_ );
            Assert.Single( Fichas( Vista.Hoy ) );
            Assert.DoesNotContain( "No hay tareas para hoy", Pantalla_ );

            EntraElAlumno( alumno );
            // The pupil lands directly on HoyTEA and sees the one task the tutor planned.
            Assert.Equal( Vista.HoyTEA, GM.VistaActual );
            Assert.Single( Fichas( Vista.HoyTEA ) );
        }

        [Fact]
        public void LaAgendaHechaDesdeUnDiaDelCalendarioEsElDiaDelAlumno()
        {
            string alumno = NuevoEmail( "leo" );
            Registrar( alumno, "secreto1", "Usuario", "Leo" );
            string tutor = NuevaCuenta();
            int hoy = DateTime.Today.Day;

            // A new agenda from a calendar day.
            Tocar( P + "MenuLateral/CrearCalendario", "MenuElement.CambioVista" );
            Esperar( 0.5f );
            Escribir( Barra + "/_nombre", "Semana" );
            // NombreCambiado makes the bar take the typed calendar name.
            Tocar( Barra, "BarraInferior.NombreCambiado" );
            // Tapping today's cell opens the agenda chooser, from which a new agenda is made.
            Dia( hoy ).ButtonDia();
            Esperar( 0.1f );
            Tocar( D + "selectAgenda", "SelectAgenda.CrearAgenda" );
            Tocar( D + "selectAgenda/CrearAgenda", "MenuElement.CambioVista" );
            Esperar( 0.3f );
            Escribir( Barra + "/_nombre", "Visita" );
            NuevaTarea();
            Tocar( Barra, "BarraInferior.Confirm" );
            Tocar( D + "confirmarAgenda", "DescartarCambios.ConfirmarAgenda" );
            Esperar();
            // Single throws unless this tutor has created exactly one agenda, the one just
            // confirmed.
            Server.Agenda visita = Servidor.Agendas.Single( a => a.Creador == tutor );
            Assert.Equal( Vista.CrearCalendario, GM.VistaActual );
            // Back on the calendar, today's cell now holds the new agenda's id.
            Assert.Equal( visita.Id, Dia( hoy ).IDAgenda );

            // The calendar, assigned to the pupil, is saved with that day.
            Tocar( Barra, "BarraInferior.ShowAsignarCalendario" );
            Esperar( 0.1f );
            Tocar( D + "asignarCalendario", "AsignarCalendario.SelectUsuario" );
            Esperar( 0.5f );
            // The pupil's row is selected from the user list that the assign dialog opened.
            Escena.Buscar( V + "ListaUsuarios" ).GetComponentsInChildren<UIUsuario>().First( u => u.Usuario._Email == alumno ).Select();
            Esperar( 0.1f );
            // The userAsignado dialog is dismissed before the calendar is confirmed.
            Tocar( D + "userAsignado", "UserAsignado.Cancel" );
            Tocar( Barra, "BarraInferior.Confirm" );
            Esperar();
            Assert.Contains( "Calendario creado", Pantalla_ );
            // The assignment links the pupil, the new agenda and today's date as a yyyy-MM-dd
            // string.
            Assert.Contains( Servidor.CalendariosAsignados, c => c.EmailUsuario == alumno && c.IdAgenda == visita.Id && c.Fecha == DateTime.Today.ToString( "yyyy-MM-dd" ) );

            // The pupil's day is that agenda's.
            EntraElAlumno( alumno );
            Assert.Equal( Vista.HoyTEA, GM.VistaActual );
            Assert.Single( Fichas( Vista.HoyTEA ) );
        }
    }
}
