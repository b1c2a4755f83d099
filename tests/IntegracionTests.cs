// Chains that cross areas: a tutor plans a pupil's day from the user list (J15, J51); an agenda made
// from a calendar day (J38) is that pupil's day in the calendar (J41) and, as a tutorial (J35), the
// agenda the pupil's camera opens (J59).
using System;
using System.IO;
using System.Linq;
using TallaRen.GUI;
using TallaRen.Host;
using TallaRen.Server;
using UnityEngine;
using Xunit;

namespace TallaRen.Tests
{
    public class IntegracionTests : PruebaApp
    {
        const string P = "UIRoot/Pantallas/Principal/", V = P + "Vistas/", D = "UIRoot/Dialogos/", Barra = P + "BarraInferior";
        const string Picker = "UIRoot/Pantallas/SeleccionPictograma";

        public IntegracionTests( AppFixture f ) : base( f ) { }

        static GUITarea[] Fichas( Vista vista )
        {
            return GM.GetVistaController( vista ).GetComponentsInChildren<GUITarea>().Where( t => t.gameObject.activeInHierarchy && t._Tarea != null ).OrderBy( t => t.Orden ).ToArray();
        }

        static GUIDiaCalendar Dia( int d )
        {
            return Escena.Buscar( V + "CrearCalendario/_padre" ).GetComponentsInChildren<GUIDiaCalendar>().First( x => x.GetComponent<UISprite>().enabled && x.Dia == d );
        }

        /// <summary>The row of the user list (J13) with that e-mail.</summary>
        static UIUsuario Fila( string email )
        {
            Tocar( P + "MenuLateral/ListaUsuarios", "MenuElement.CambioVistaMenuLateral" );
            Esperar();
            return Escena.Buscar( V + "ListaUsuarios" ).GetComponentsInChildren<UIUsuario>().First( u => u.Usuario._Email == email );
        }

        static void NuevaTarea()
        {
            Tocar( "Managers/GUIManager", "GUIManager.ShowSelectTarea" );
            Esperar( 0.1f );
            Tocar( D + "selectTarea", "SelectTarea.CrearTarea" );
        }

        /// <summary>The pupil starts the app on a device of their own.</summary>
        static void EntraElAlumno( string alumno )
        {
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
            Assert.Contains( "No hay tareas para hoy", Pantalla_ );

            NuevaTarea();
            Tocar( P.TrimEnd( '/' ), "PrincipalController.Confirm" );
            Esperar();
            Assert.Contains( "Día guardado", Pantalla_ );
            Assert.Single( Fichas( Vista.Hoy ) );
            Assert.DoesNotContain( "No hay tareas para hoy", Pantalla_ );

            EntraElAlumno( alumno );
            Assert.Equal( Vista.HoyTEA, GM.VistaActual );
            Assert.Single( Fichas( Vista.HoyTEA ) );
        }

        [Fact]
        public void LaAgendaHechaDesdeUnDiaDelCalendarioEsElDiaDelAlumnoYLaQueAbreSuCamara()
        {
            string alumno = NuevoEmail( "leo" );
            Registrar( alumno, "secreto1", "Usuario", "Leo" );
            string tutor = NuevaCuenta();
            int hoy = DateTime.Today.Day;

            // J38: a new agenda from a calendar day, its main pictogram the bank's "abuelo".
            Tocar( P + "MenuLateral/CrearCalendario", "MenuElement.CambioVista" );
            Esperar( 0.5f );
            Escribir( Barra + "/_nombre", "Semana" );
            Tocar( Barra, "BarraInferior.NombreCambiado" );
            Dia( hoy ).ButtonDia();
            Esperar( 0.1f );
            Tocar( D + "selectAgenda", "SelectAgenda.CrearAgenda" );
            Tocar( D + "selectAgenda/CrearAgenda", "MenuElement.CambioVista" );
            Esperar( 0.3f );
            Escribir( Barra + "/_nombre", "Visita" );
            NuevaTarea();
            Tocar( Barra + "/_pictograma", "SelectPicto.Select" );
            Tocar( D + "ventanaSelectImagen", "VentanaSeleccionEdicion.SelectPictograma" );
            Esperar( 0.2f );
            Escribir( Picker + "/_busquedaLand", "abuelo" );
            Tocar( Picker, "PantallaSeleccionPic.GetPictogramas" );
            Esperar();
            Tocar( Picker + "/_landscape/PanelPictogramas(Clone)/Pictograma(Clone)", "GUIPictograma.selectPictograma", "0" );
            Tocar( Picker, "PantallaSeleccionPic.Confirmar" );
            Esperar( 0.2f );
            Tocar( Barra, "BarraInferior.Confirm" );
            Tocar( D + "confirmarAgenda", "DescartarCambios.ConfirmarAgenda" );
            Esperar();
            Server.Agenda visita = Servidor.Agendas.Single( a => a.Creador == tutor );
            Assert.Equal( Vista.CrearCalendario, GM.VistaActual );
            Assert.Equal( visita.Id, Dia( hoy ).IDAgenda );

            // The calendar, assigned to the pupil, is saved with that day.
            Tocar( Barra, "BarraInferior.ShowAsignarCalendario" );
            Esperar( 0.1f );
            Tocar( D + "asignarCalendario", "AsignarCalendario.SelectUsuario" );
            Esperar( 0.5f );
            Escena.Buscar( V + "ListaUsuarios" ).GetComponentsInChildren<UIUsuario>().First( u => u.Usuario._Email == alumno ).Select();
            Esperar( 0.1f );
            Tocar( D + "userAsignado", "UserAsignado.Cancel" );
            Tocar( Barra, "BarraInferior.Confirm" );
            Esperar();
            Assert.Contains( "Calendario creado", Pantalla_ );
            Assert.Contains( Servidor.CalendariosAsignados, c => c.EmailUsuario == alumno && c.IdAgenda == visita.Id && c.Fecha == DateTime.Today.ToString( "yyyy-MM-dd" ) );

            // J41: the pupil's calendar from the profile; the day opens that agenda in the day view.
            Fila( alumno ).VerPerfil();
            Esperar();
            Tocar( V + "Usuario", "VistaUsuario.MostrarCalendario" );
            Esperar( 0.5f );
            Dia( hoy ).ButtonDia();
            Esperar();
            Assert.Equal( Vista.Hoy, GM.VistaActual );
            Assert.Equal( visita.Id, ( ( VistaHoy )GM.GetVistaController( Vista.Hoy ) )._Agenda._Id );
            Assert.Single( Fichas( Vista.Hoy ) );

            // J35: the agenda becomes a tutorial.
            Tocar( P + "MenuLateral/Tutoriales", "MenuElement.CambioVistaMenuLateral" );
            Esperar();
            Tocar( V + "Tutoriales", "VistaListaTutoriales.ShowAgendasToTutorial" );
            Esperar();
            Tocar( D + "agendaToTutorial/_panel/AgendaTutorial(Clone)", "GUIAgendaTutorial.AddAgendaToTutorial" );
            Tocar( D + "aceptarAgendaTutorial", "AceptarAgendaTutorial.CreateTutorial" );
            Esperar();
            Assert.True( visita.Tutorial );

            // J59: the pupil's camera sees the bank's picture; its tutorial opens in the day view.
            Environment.SetEnvironmentVariable( "TALLAREN_CAMERA", Path.Combine( Backend.BankFolder, "abuelo.png" ) );
            try
            {
                EntraElAlumno( alumno );
                Tocar( D + "botonEscaneado", "MenuElement.CambioVista" );
                Esperar( 0.2f );
                Tocar( V + "VistaEscanear/Camara", "WebCamToTexture.OnCaptureButtonClick" );
                Assert.True( Player.RunUntil( () => GM.VistaActual == Vista.Hoy, 10 ) );
                Esperar( 0.2f );
            }
            finally
            {
                Environment.SetEnvironmentVariable( "TALLAREN_CAMERA", null );
            }
            Assert.Equal( visita.Id, ( ( VistaHoy )GM.GetVistaController( Vista.Hoy ) )._Agenda._Id );
            Assert.Single( Fichas( Vista.Hoy ) );
        }
    }
}
