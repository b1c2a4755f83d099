// The day jobs: today's plan of a pupil, the tutor's day view
// and the chronometer. The pupil's day (an agenda on today's date) is put in the server's store.
using System;
using System.Linq;
using TallaRen;
using TallaRen.GUI;
using TallaRen.Server;
using UnityEngine;
using Xunit;

namespace TallaRen.Tests
{
    /// <summary>
    /// Checks the day views against the in-process server store. Agendas, tasks and subtasks are
    /// written straight into Servidor's lists under Servidor.Sync and assigned to a user for
    /// today's date; the app is then driven by logging in or by opening a pupil's profile. Tiles
    /// are read through Fichas and steps through Pasos, both filtered to objects that hold data and
    /// ordered by Orden, so array positions follow the day's order. Store checks come after
    /// Esperar, because saving and completing go through the app's network calls. The chronometer
    /// test uses only the scene and waits on real time.
    /// </summary>
    public class HoyTests : PruebaApp
    {
        const string VISTAS = "UIRoot/Pantallas/Principal/Vistas/", DIALOGOS = "UIRoot/Dialogos/", MENU = "UIRoot/Pantallas/Principal/MenuLateral/";

        public HoyTests( AppFixture f ) : base( f ) { }

        /// <summary>A pupil account (not logged in) with an agenda of these tasks on today's date, each
        /// task with the given number of subtasks; returns the agenda.</summary>
        static Server.Agenda DiaDeHoy( string alumno, string creador, params (string nombre, int subtareas)[] tareas )
        {
            // Every write happens under Servidor.Sync, so code that also locks it sees the agenda,
            // its tasks and the assignment all at once.
            lock ( Servidor.Sync )
            {
                var a = new Server.Agenda { Id = Servidor.NuevoId(), Nombre = "Mañana", Creador = creador, FechaCreacion = DateTime.Now };
                Servidor.Agendas.Add( a );
                for ( int i = 0; i < tareas.Length; i++ )
                {
                    // Task i starts at (9+i):00:00 and ends at (9+i):30:00. With two tasks, the
                    // first runs from 9:00:00 to 9:30:00 and the second from 10:00:00 to 10:30:00.
                    // Orden = i keeps the order given.
                    var t = new Server.Tarea { Id = Servidor.NuevoId(), IdAgenda = a.Id, Orden = i, Nombre = tareas[ i ].nombre, Creador = creador, HoraInicio = ( 9 + i ) + ":00:00", HoraFin = ( 9 + i ) + ":30:00", FechaCreacion = DateTime.Now };
                    Servidor.Tareas.Add( t );
                    // Subtask j takes the task's name with a 1-based suffix. For example,
                    // ("Vestirse", 2) gives "Vestirse 1" and "Vestirse 2", with Orden 0 and 1.
                    for ( int j = 0; j < tareas[ i ].subtareas; j++ )
                        Servidor.Subtareas.Add( new Server.Subtarea { Id = Servidor.NuevoId(), IdTarea = t.Id, Orden = j, Nombre = t.Nombre + " " + ( j + 1 ), Creador = creador } );
                }
                // The assignment gives the user this agenda on DateTime.Today formatted
                // yyyy-MM-dd, the same format the reward and day rows below use. Calling DiaDeHoy
                // twice gives one user two agendas on the same day.
                Servidor.CalendariosAsignados.Add( new CalendarioAsignado { EmailUsuario = alumno, Creador = creador, IdCalendario = -1, IdAgenda = a.Id, Fecha = DateTime.Today.ToString( "yyyy-MM-dd" ) } );
                return a;
            }
        }

        /// <summary>
        /// Only tiles that are active in the hierarchy and hold a _Tarea count, so the length
        /// equals the number of tasks shown. Sorting by Orden makes index 0 the day's first task.
        /// </summary>
        static GUITarea[] Fichas( Vista vista )
        {
            return GM.GetVistaController( vista ).GetComponentsInChildren<GUITarea>().Where( t => t.gameObject.activeInHierarchy && t._Tarea != null ).OrderBy( t => t.Orden ).ToArray();
        }

        [Fact]
        public void ElAlumnoVeLasTareasDeHoyConSuRecompensa()
        {
            string alumno = NuevoEmail( "leo" );
            Registrar( alumno, "secreto1", "Usuario", "Leo" );
            // Two tasks at 9:00 and 10:00; Vestirse has two subtasks.
            DiaDeHoy( alumno, "tutor@example.com", ("Desayunar", 0), ("Vestirse", 2) );
            // A second agenda of the day: its task (orden 0 in it) is at 17:00 and has the reward.
            Server.Agenda tarde = DiaDeHoy( alumno, "tutor@example.com", ("Merendar", 0) );
            lock ( Servidor.Sync )
            {
                // Single finds the one task of the second agenda. Its start moves to 17:00:00, and
                // a reward row for today with IdRecompensa 99 is tied to its id.
                Server.Tarea merendar = Servidor.Tareas.Single( t => t.IdAgenda == tarde.Id );
                merendar.HoraInicio = "17:00:00";
                Servidor.RecompensasUsuario.Add( new Server.RecompensaUsuario { EmailUsuario = alumno, EmailTutor = "tutor@example.com", Fecha = DateTime.Today.ToString( "yyyy-MM-dd" ), IdTarea = merendar.Id, IdRecompensa = 99 } );
            }
            Entrar( alumno, "secreto1" );
            Esperar( 2 );

            Assert.Equal( Vista.HoyTEA, GM.VistaActual );
            GUITarea[] fichas = Fichas( Vista.HoyTEA );
            Assert.Equal( new[] { "Desayunar", "Vestirse", "Merendar" }, fichas.Select( t => t._Nombre.text ) );
            // Orden runs 0, 1, 2 across both agendas, so tiles are numbered for the whole day
            // rather than per agenda. Only Merendar carries reward 99.
            Assert.Equal( new[] { 0, 1, 2 }, fichas.Select( t => t.Orden ) );
            Assert.Equal( new[] { 0, 0, 99 }, fichas.Select( t => t._IDRecompensa ) );
            // The stored start "9:00:00" is drawn as "09:00".
            Assert.Contains( "09:00", Pantalla_ );

            // Back from the day and to it again: the reloaded tiles lie where the first ones did.
            Vector3[] sitios = fichas.Select( t => t.transform.localPosition ).ToArray();
            Tocar( "UIRoot/Pantallas/Principal/BarraInferior", "BarraInferior.Volver" );
            Tocar( MENU + "Cronometro", "MenuElement.CambioVistaMenuLateral" );
            Tocar( "UIRoot/Pantallas/Principal/BarraInferior", "BarraInferior.Volver" );
            Esperar( 2 );
            fichas = Fichas( Vista.HoyTEA );
            Assert.Equal( sitios, fichas.Select( t => t.transform.localPosition ) );

            // A later task done first: the first one stays current.
            fichas[ 2 ].BotonPulsado();
            // As with steps, the second press completes the tile. Completing tile 2 out of turn
            // leaves tile 0 current.
            fichas[ 2 ].BotonPulsado();
            Assert.True( fichas[ 0 ].TareaActual );

            // Done, the first task hands over to the next one of the day.
            fichas[ 0 ].BotonPulsado();
            fichas[ 0 ].BotonPulsado();
            Assert.True( fichas[ 1 ].TareaActual );

            // Logged out and in again, the day shows each task once.
            Tocar( "Managers/GUIManager", "GUIManager.ShowCerrarSesion" );
            Tocar( "UIRoot/Dialogos/cerrarSesion", "DescartarCambios.CerrarSesionConfirm" );
            Esperar();
            Entrar( alumno, "secreto1" );
            Esperar( 2 );
            // Fichas counts only active tiles that hold a task, so 3 means the earlier session's
            // tiles were not kept beside the reloaded ones.
            Assert.Equal( 3, Fichas( Vista.HoyTEA ).Length );
        }

        [Fact]
        public void SinTareasHoySeAvisaYSeVuelveAMirarCadaMinuto()
        {
            string alumno = NuevoEmail( "leo" );
            Registrar( alumno, "secreto1", "Usuario", "Leo" );
            Entrar( alumno, "secreto1" );
            Esperar( 2 );
            // With no agenda assigned, the day view shows the notice and no tiles.
            Assert.Contains( "No hay tareas para hoy", Pantalla_ );
            Assert.Empty( Fichas( Vista.HoyTEA ) );

            // The agenda is added after the empty day has been drawn, so only the periodic check
            // can pick it up.
            DiaDeHoy( alumno, "tutor@example.com", ("Desayunar", 0) );
            lock ( Servidor.Sync )
            {
                // The minute's check waits on the server while the reply of another poll (the rewards)
                // lands in the notifications buffer, as it does when both are sent together.
                for ( int i = 0; i < 61 * 30; i++ )
                    Player.Frame();
                // Setting _LastResponseNotify and _FinishedNotify together makes the next frame
                // handle a finished notifications reply carrying an empty RecompensaUsuario list.
                Manager<NetworkManager>.Instance._LastResponseNotify = "{\"OK\":\"OK\",\"tipo\":\"RecompensaUsuario\",\"data\":[]}";
                Manager<NetworkManager>.Instance._FinishedNotify = true;
                Player.Frame();
            }
            // Once the lock is released, the pending check gets its answer; the new task must
            // appear and the notice must be gone.
            Esperar( 2 );
            Assert.Equal( "Desayunar", Fichas( Vista.HoyTEA ).Single()._Nombre.text );
            Assert.DoesNotContain( "No hay tareas para hoy", Pantalla_ );
        }

        [Fact]
        public void ElAlumnoHaceUnaTareaPasoAPaso()
        {
            string alumno = NuevoEmail( "leo" );
            Registrar( alumno, "secreto1", "Usuario", "Leo" );
            Server.Agenda agenda = DiaDeHoy( alumno, "tutor@example.com", ("Vestirse", 3) );
            lock ( Servidor.Sync )
            {
                // The tutor's plan for today: the second and third steps removed, a new one added,
                // so the task is done after the day's two steps.
                int id = Servidor.Tareas.Single( t => t.IdAgenda == agenda.Id ).Id, nueva = Servidor.NuevoId();
                string hoy = DateTime.Today.ToString( "yyyy-MM-dd" );
                // The added subtask is stored with Orden -1; its place in the day comes from the
                // SubtareaDia row with Orden 1.
                Servidor.Subtareas.Add( new Server.Subtarea { Id = nueva, IdTarea = id, Orden = -1, Nombre = "Calcetines" } );
                // Each SubtareaDia row applies only to this pupil, today's date and this task id.
                Servidor.SubtareasDia.Add( new Server.SubtareaDia { EmailUsuario = alumno, Fecha = hoy, IdTarea = id, IdSubtarea = Servidor.SubtareasDe( id )[ 1 ].Id, Cancelada = true } );
                Servidor.SubtareasDia.Add( new Server.SubtareaDia { EmailUsuario = alumno, Fecha = hoy, IdTarea = id, IdSubtarea = Servidor.SubtareasDe( id )[ 2 ].Id, Cancelada = true } );
                Servidor.SubtareasDia.Add( new Server.SubtareaDia { EmailUsuario = alumno, Fecha = hoy, IdTarea = id, IdSubtarea = nueva, Orden = 1, Nueva = true } );
                Servidor.BuscarUsuario( alumno ).ImagenValidacion = 2;
                Servidor.BuscarUsuario( alumno ).ColorValidacion = 1;
            }
            Entrar( alumno, "secreto1" );
            Esperar( 2 );

            GUITarea tarea = Fichas( Vista.HoyTEA ).Single();
            Assert.True( tarea.TareaActual );
            tarea.BotonPulsado();
            // A current task with steps opens the step view when pressed. The view shows Vestirse
            // 1 then Calcetines, so the day's cancellations and addition have been applied.
            Esperar();
            Assert.Equal( Vista.SubtareasHoyTEA, GM.VistaActual );
            GUISubtarea[] pasos = Pasos();
            Assert.Equal( new[] { "Vestirse 1", "Calcetines" }, pasos.Select( s => s._Nombre.text ) );
            Assert.True( pasos[ 0 ].TareaActual );

            // The first tap only shows the tick; the second completes the step and sends it.
            pasos[ 0 ].BotonPulsado();
            Esperar();
            // A completed row for the pupil is looked for after each press: none after the first,
            // exactly one after the second.
            Assert.DoesNotContain( Servidor.SubtareasDia, e => e.EmailUsuario == alumno && e.Completada );
            pasos[ 0 ].BotonPulsado();
            Esperar();
            Assert.Single( Servidor.SubtareasDia, e => e.EmailUsuario == alumno && e.Completada );
            Assert.True( pasos[ 0 ].IsCompletada );
            // Completada reads the step's private _completada sprite, which turns green once the
            // step is done.
            Assert.Equal( Color.green, Completada( pasos[ 0 ] ).color );
            Assert.True( pasos[ 1 ].TareaActual );

            pasos[ 1 ].BotonPulsado();
            pasos[ 1 ].BotonPulsado();
            Esperar();
            // Completing the last step completes the task itself and stores a completed TareaDia
            // row.
            Assert.True( tarea.IsCompletada );
            Assert.True( Servidor.TareasDia.Single( e => e.EmailUsuario == alumno ).Completada );
        }

        /// <summary>A tutor and a pupil of the same centre; the pupil has today's agenda, the tutor is logged in
        /// and opens the pupil's day from the pupil's profile. Returns the pupil's e-mail.</summary>
        string DiaDelAlumnoDesdeSuPerfil( out Server.Agenda agenda, params (string, int)[] tareas )
        {
            string alumno = NuevoEmail( "leo" );
            Registrar( alumno, "secreto1", "Usuario", "Leo" );
            return DiaDelAlumnoDesdeSuPerfil( out agenda, alumno, tareas );
        }

        /// <summary>
        /// Lets a test register the pupil itself, for example to give it another agenda first. The
        /// tutor is always new and is the agenda's creator.
        /// </summary>
        string DiaDelAlumnoDesdeSuPerfil( out Server.Agenda agenda, string alumno, params (string, int)[] tareas )
        {
            string tutor = NuevoEmail( "ana" );
            Registrar( tutor, "secreto1", "Tutor educador", "Ana" );
            agenda = DiaDeHoy( alumno, tutor, tareas );
            Entrar( tutor, "secreto1" );
            // What a row of the user list does (UIUsuario.VerPerfil) with the pupil's record.
            var registro = Servidor.Json( Servidor.BuscarUsuario( alumno ) ).ToDictionary( k => k.Key, k => ( object )Convert.ToString( k.Value, System.Globalization.CultureInfo.InvariantCulture ) );
            Usuario usuario = new Usuario();
            usuario.Init( registro );
            ( ( VistaUsuario )GM.GetVistaController( Vista.Usuario ) ).MostrarUsuario( usuario );
            // VistaActual is set by hand after MostrarUsuario has filled the profile view.
            GM.VistaActual = Vista.Usuario;
            Esperar();
            Tocar( VISTAS + "Usuario", "VistaUsuario.MostrarHoy" );
            Esperar();
            return alumno;
        }

        [Fact]
        public void ElTutorAbreElDiaDeUnAlumnoDesdeSuPerfil()
        {
            string alumno = DiaDelAlumnoDesdeSuPerfil( out var agenda, ("Desayunar", 0), ("Vestirse", 2) );

            Assert.Equal( Vista.Hoy, GM.VistaActual );
            VistaHoy hoy = ( VistaHoy )GM.GetVistaController( Vista.Hoy );
            // The day view keeps the pupil's e-mail and the assigned agenda's id, and the second
            // tile holds Vestirse's two subtasks.
            Assert.Equal( alumno, hoy.EmailUsuario );
            Assert.Equal( agenda.Id, hoy._Agenda._Id );
            Assert.Equal( new[] { "Desayunar", "Vestirse" }, Fichas( Vista.Hoy ).Select( t => t._Nombre.text ) );
            Assert.Equal( 2, Fichas( Vista.Hoy )[ 1 ].Subtareas.Count );
        }

        [Fact]
        public void ElTutorPlaneaYEditaElDiaDeUnAlumno()
        {
            string alumno = DiaDelAlumnoDesdeSuPerfil( out var agenda, ("Desayunar", 0), ("Vestirse", 3) );

            // A new task for this day, named in the edit dialog, then the day saved.
            Tocar( "Managers/GUIManager", "GUIManager.ShowSelectTarea" );
            Esperar( 0.1f );
            Tocar( DIALOGOS + "selectTarea", "SelectTarea.CrearTarea" );
            Tocar( VISTAS + "Hoy/_buttonEditarLand", "ButtonEditarAgenda.Editar" );
            Fichas( Vista.Hoy )[ 2 ].BotonPulsado();
            Tocar( DIALOGOS + "ventanaSelectEdicion", "VentanaSeleccionEdicion.EditTarea" );
            Esperar( 0.1f );
            Escribir( DIALOGOS + "editTarea/_nombre", "Lavarse" );
            Tocar( DIALOGOS + "editTarea", "EditarTarea.Confirmar" );
            // Confirm saves the day. The new task goes up as a TareaDia row marked Nueva with
            // Orden 2, not as a change to the agenda.
            Tocar( "UIRoot/Pantallas/Principal", "PrincipalController.Confirm" );
            Esperar();
            Assert.Contains( "Día guardado", Pantalla_ );
            Assert.Equal( new[] { "Desayunar", "Vestirse", "Lavarse" }, Fichas( Vista.Hoy ).Select( t => t._Nombre.text ) );
            Assert.Contains( Servidor.TareasDia, e => e.EmailUsuario == alumno && e.Nueva && e.Nombre == "Lavarse" && e.Orden == 2 );

            // That day only, the first two steps are removed, the third renamed and a step added after it.
            Fichas( Vista.Hoy )[ 1 ].BotonPulsado();
            Esperar();
            Assert.Equal( Vista.SubtareasHoy, GM.VistaActual );
            Tocar( VISTAS + "SubtareasHoy/_buttonEditarLand", "ButtonEditarAgenda.Editar" );
            // Steps are ordered by Orden, so before any change pasos[0..2] are Vestirse 1 to 3.
            GUISubtarea[] pasos = GM.GetVistaController( Vista.SubtareasHoy ).GetComponentsInChildren<GUISubtarea>().Where( p => p._Subtarea != null ).OrderBy( p => p.Orden ).ToArray();
            pasos[ 0 ].Remove();
            pasos[ 1 ].Remove();
            pasos[ 2 ].BotonPulsado();
            Esperar( 0.1f );
            Escribir( DIALOGOS + "editSubtarea/_nombre", "Camiseta" );
            Tocar( DIALOGOS + "editSubtarea", "EditarTarea.Confirmar" );
            // ShowCrearSubTarea opens the same editSubtarea dialog for a new step, which is placed
            // after the renamed one.
            Tocar( VISTAS + "SubtareasHoy", "VistaSubtareasHoy.ShowCrearSubTarea" );
            Esperar( 0.1f );
            Escribir( DIALOGOS + "editSubtarea/_nombre", "Calcetines" );
            Tocar( DIALOGOS + "editSubtarea", "EditarTarea.Confirmar" );
            Tocar( "UIRoot/Pantallas/Principal", "PrincipalController.Confirm" );
            Esperar( 3 );
            int vestirse = Servidor.Tareas.Single( t => t.IdAgenda == agenda.Id && t.Nombre == "Vestirse" ).Id;
            var dia = Servidor.SubtareasDia.Where( e => e.EmailUsuario == alumno ).ToList();
            // Three cancelled original rows: the two removed steps plus Vestirse 3, since a rename
            // for the day is stored as a cancellation and a new subtask.
            Assert.Equal( 3, dia.Count( e => e.Cancelada && !e.Nueva && e.IdSubtarea > 0 ) );
            // A day row holds only a subtask id, so names come from BuscarSubtarea, in Orden
            // order.
            Assert.Equal( new[] { "Camiseta", "Calcetines" }, dia.Where( e => e.Nueva && !e.Cancelada && e.IdTarea == vestirse ).OrderBy( e => e.Orden ).Select( e => Servidor.BuscarSubtarea( e.IdSubtarea ).Nombre ) );
            // The view shows the steps as saved at once.
            Assert.Equal( new[] { "Camiseta", "Calcetines" }, Pasos( Vista.SubtareasHoy ).Select( p => p._Nombre.text ) );

            // A second edit of that day removes Camiseta, the first step drawn; Calcetines stays.
            Tocar( "UIRoot/Pantallas/Principal/BarraInferior", "BarraInferior.Volver" );
            Esperar();
            Fichas( Vista.Hoy )[ 1 ].BotonPulsado();
            Esperar();
            Tocar( VISTAS + "SubtareasHoy/_buttonEditarLand", "ButtonEditarAgenda.Editar" );
            // The step is found by name because Camiseta is now a day-added subtask rather than
            // one of the agenda's own.
            GM.GetVistaController( Vista.SubtareasHoy ).GetComponentsInChildren<GUISubtarea>().Single( p => p._Subtarea?._Nombre == "Camiseta" ).Remove();
            Tocar( "UIRoot/Pantallas/Principal", "PrincipalController.Confirm" );
            Esperar( 3 );
            // Of this day's new rows for Vestirse, only Calcetines stays uncancelled.
            Assert.Equal( new[] { "Calcetines" }, Servidor.SubtareasDia.Where( e => e.EmailUsuario == alumno && e.Nueva && !e.Cancelada && e.IdTarea == vestirse ).Select( e => Servidor.BuscarSubtarea( e.IdSubtarea ).Nombre ) );
        }

        [Fact]
        public void LosPasosDelDiaMovidosSeVenEnSuNuevoOrdenAlGuardar()
        {
            DiaDelAlumnoDesdeSuPerfil( out _, ("Vestirse", 3) );
            Fichas( Vista.Hoy )[ 0 ].BotonPulsado();
            Esperar();
            Tocar( VISTAS + "SubtareasHoy/_buttonEditarLand", "ButtonEditarAgenda.Editar" );
            string paso = VISTAS + "SubtareasHoy/_panelLandscape/Subtarea(Clone)[0]";
            // Press with "true", a drag of 600,0 and a release move the first step to the right,
            // past the other two. After saving, Vestirse 1 comes last.
            Tocar( paso, "UIDragDropItemNew.FachadaOnPress", "true" );
            Esperar();
            Tocar( paso, "UIDragDropItemNew.FachadaOnDrag", "600,0" );
            Esperar( 0.2f );
            Tocar( paso, "UIDragDropItemNew.FachadaOnDragEnd" );
            Tocar( "UIRoot/Pantallas/Principal", "PrincipalController.Confirm" );
            Esperar( 3 );
            Assert.Equal( new[] { "Vestirse 2", "Vestirse 3", "Vestirse 1" }, Pasos( Vista.SubtareasHoy ).Select( p => p._Nombre.text ) );
        }

        [Fact]
        public void ElTutorEligeQueAgendaDelDiaVer()
        {
            string alumno = NuevoEmail( "leo" );
            Registrar( alumno, "secreto1", "Usuario", "Leo" );
            // This agenda is made first by another creator and renamed Tarde, so when the tutor
            // opens the day the pupil has two agendas.
            Server.Agenda tarde = DiaDeHoy( alumno, "tutor@example.com", ("Merendar", 0) );
            tarde.Nombre = "Tarde";
            DiaDelAlumnoDesdeSuPerfil( out var manana, alumno, ("Desayunar", 0), ("Vestirse", 0) );

            // With two agendas on the day, the chooser dialog is open before any agenda is picked.
            Assert.True( Escena_( DIALOGOS + "ventanaAgendasHoy" ).activeSelf );
            // Rows with IdAgenda 0 or less are left out. The names are compared after sorting, so
            // the dialog's own order is not checked.
            GUIAgendaHoy[] filas = Escena_( DIALOGOS + "ventanaAgendasHoy" ).GetComponentsInChildren<GUIAgendaHoy>().Where( f => f.IdAgenda > 0 ).ToArray();
            Assert.Equal( new[] { "Tarde", "Mañana" }, filas.Select( f => f.Nombre.text ).OrderByDescending( n => n ) );
            // AceparAgenda on the morning agenda's row closes the chooser and loads that agenda's
            // two tasks.
            filas.Single( f => f.IdAgenda == manana.Id ).AceparAgenda();
            Esperar();
            Assert.False( Escena_( DIALOGOS + "ventanaAgendasHoy" ).activeSelf );
            Assert.Equal( manana.Id, ( ( VistaHoy )GM.GetVistaController( Vista.Hoy ) )._Agenda._Id );
            Assert.Equal( new[] { "Desayunar", "Vestirse" }, Fichas( Vista.Hoy ).Select( t => t._Nombre.text ) );

            // Reloading the day keeps the chosen agenda.
            Tocar( VISTAS + "Hoy", "VistaHoy.RefrescarVista" );
            Esperar();
            Assert.False( Escena_( DIALOGOS + "ventanaAgendasHoy" ).activeSelf );
            Assert.Equal( 2, Fichas( Vista.Hoy ).Length );
        }

        [Fact]
        public void ElTutorVeUnaAgendaEnLaVistaDelDia()
        {
            string tutor = NuevaCuenta( "Tutor educador", "Ana" );
            // The agenda is created by the new tutor for an e-mail that has no account, so
            // HistorialAgenda lists it as the tutor's only agenda.
            Server.Agenda agenda = DiaDeHoy( NuevoEmail( "leo" ), tutor, ("Desayunar", 0), ("Vestirse", 1) );
            Tocar( MENU + "HistorialAgenda", "MenuElement.CambioVistaMenuLateral" );
            Esperar();
            // The single active GUIAgenda row is that agenda. ShowAgenda opens it in the Hoy view
            // with ShowAgenda set, and the bottom bar carries the agenda's name.
            GM.GetVistaController( Vista.HistorialAgenda ).GetComponentsInChildren<GUIAgenda>().Single( a => a.gameObject.activeSelf ).ShowAgenda();
            Esperar();

            Assert.Equal( Vista.Hoy, GM.VistaActual );
            Assert.True( ( ( VistaHoy )GM.GetVistaController( Vista.Hoy ) ).ShowAgenda );
            Assert.Equal( new[] { "Desayunar", "Vestirse" }, Fichas( Vista.Hoy ).Select( t => t._Nombre.text ) );
            Assert.Equal( "Mañana", UnityEngine.Object.FindObjectOfType<BarraInferior>().Nombre );
        }

        [Fact]
        public void ReiniciarElDiaYSimularloAlVolverAHoy()
        {
            // A Familiar account reaches the Hoy view from the side menu rather than HoyTEA after
            // login.
            string familiar = NuevoEmail( "eva" );
            Registrar( familiar, "secreto1", "Familiar", "Eva" );
            DiaDeHoy( familiar, "tutor@example.com", ("Desayunar", 0), ("Vestirse", 0) );
            Entrar( familiar, "secreto1" );
            Tocar( MENU + "Hoy", "MenuElement.CambioVistaMenuLateral" );
            Esperar();
            Fichas( Vista.Hoy )[ 0 ].BotonPulsado();
            Fichas( Vista.Hoy )[ 0 ].BotonPulsado();
            Esperar();
            // Two presses complete the first task and store a completed day row.
            Assert.Contains( Servidor.TareasDia, e => e.EmailUsuario == familiar && e.Completada );

            // Back to Hoy: the day runs from the first task not done.
            Tocar( MENU + "Cronometro", "MenuElement.CambioVistaMenuLateral" );
            Tocar( MENU + "Hoy", "MenuElement.CambioVistaMenuLateral" );
            Esperar();
            GUITarea[] fichas = Fichas( Vista.Hoy );
            Assert.True( fichas[ 0 ].IsCompletada );
            Assert.True( fichas[ 1 ].TareaActual );

            // Restart.Reset removes the day's completed rows from the server and redraws the day
            // with the first task current again.
            Tocar( VISTAS + "Hoy/Restart", "Restart.Reset" );
            Esperar();
            Assert.DoesNotContain( Servidor.TareasDia, e => e.EmailUsuario == familiar && e.Completada );
            fichas = Fichas( Vista.Hoy );
            Assert.False( fichas[ 0 ].IsCompletada );
            Assert.True( fichas[ 0 ].TareaActual );
            Assert.False( fichas[ 1 ].TareaActual );
        }

        [Fact]
        public void ElCronometroCuentaHaciaAtras()
        {
            NuevaCuenta();
            Tocar( MENU + "Cronometro", "MenuElement.CambioVistaMenuLateral" );
            const string CRONO = VISTAS + "Cronometro";
            // Lowering minutes from 00 wraps to 59, and one added second gives 59:01. The next
            // AumentarMinuto wraps 59 back to 00, and +1, +1, -1 seconds then leave 00:02.
            Tocar( CRONO, "VistaCronometro.DisminuirMinuto" );
            Tocar( CRONO, "VistaCronometro.AumentarSegundo" );
            Assert.Equal( ("59", "01"), (Texto( CRONO + "/_minutosLand" ), Texto( CRONO + "/_segundosLand" )) );
            Tocar( CRONO, "VistaCronometro.AumentarMinuto" );
            Tocar( CRONO, "VistaCronometro.AumentarSegundo" );
            Tocar( CRONO, "VistaCronometro.AumentarSegundo" );
            Tocar( CRONO, "VistaCronometro.DisminuirSegundo" );
            Assert.Equal( ("00", "02"), (Texto( CRONO + "/_minutosLand" ), Texto( CRONO + "/_segundosLand" )) );

            // Start with 00:00 does nothing; with 00:02 it counts down and the bar turns from green to red.
            Tocar( CRONO, "VistaCronometro.AumentarSegundo" );
            Tocar( CRONO, "VistaCronometro.Comenzar" );
            // The start button hides while the count runs and shows again when it ends.
            Assert.False( Escena_( CRONO + "/_botonComenzarLand" ).activeSelf );
            Esperar( 1.5f );
            Assert.Equal( "01", Texto( CRONO + "/_segundosLand" ) );
            UISprite barra = Escena_( CRONO + "/_barraForegroundUISpriteLand" ).GetComponent<UISprite>();
            // Mid-count the bar mixes red and green; at zero it is pure green.
            Assert.True( barra.color.r > 0 && barra.color.g > 0 );
            Esperar( 2 );
            Assert.Equal( ("00", "00"), (Texto( CRONO + "/_minutosLand" ), Texto( CRONO + "/_segundosLand" )) );
            Assert.Equal( Color.green, barra.color );
            Assert.True( Escena_( CRONO + "/_botonComenzarLand" ).activeSelf );

            // One minute is added, started and cancelled after 1 s. Cancelar resets the display to
            // 00:00 and hides the cancel button.
            Tocar( CRONO, "VistaCronometro.AumentarMinuto" );
            Tocar( CRONO, "VistaCronometro.Comenzar" );
            Esperar( 1 );
            Tocar( CRONO, "VistaCronometro.Cancelar" );
            Assert.Equal( ("00", "00"), (Texto( CRONO + "/_minutosLand" ), Texto( CRONO + "/_segundosLand" )) );
            Assert.False( Escena_( CRONO + "/_botonCancelarLand" ).activeSelf );
        }

        static string Texto( string ruta ) { return Escena_( ruta ).GetComponent<UILabel>().text; }

        /// <summary>
        /// Uses the full name of Escena because this file does not import TallaRen.Host.
        /// </summary>
        static GameObject Escena_( string ruta ) { return TallaRen.Host.Escena.Buscar( ruta ); }

        /// <summary>
        /// Defaults to the pupil's step view. Steps without _Subtarea are skipped and the rest are
        /// ordered by Orden.
        /// </summary>
        static GUISubtarea[] Pasos( Vista vista = Vista.SubtareasHoyTEA )
        {
            return GM.GetVistaController( vista ).GetComponentsInChildren<GUISubtarea>().Where( s => s._Subtarea != null ).OrderBy( s => s.Orden ).ToArray();
        }

        /// <summary>
        /// Reads the non-public _completada field by reflection. If no field has that name,
        /// GetField returns null and the call throws.
        /// </summary>
        static UISprite Completada( GUISubtarea paso )
        {
            return ( UISprite )typeof( GUISubtarea ).GetField( "_completada", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic ).GetValue( paso );
        }
    }
}
