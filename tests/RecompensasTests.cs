// The reward jobs: create a reward, attach it to a task of a pupil's day, browse the
// reward lists, grant an earned reward and the pupil's acknowledgement; with the error paths they
// rest on. A pupil's day and earned rewards are put in the server's store where other jobs make them.
using System;
using System.IO;
using System.Linq;
using TallaRen.GUI;
using TallaRen.Host;
using UnityEngine;
using Xunit;

namespace TallaRen.Tests
{
    /// <summary>
    /// Pupils, rewards and days are seeded into Servidor's store under Servidor.Sync. The app is
    /// then driven by scene paths, and the tests read back the reward records and the dialogs that
    /// are open.
    /// </summary>
    public class RecompensasTests : PruebaApp
    {
        /// <summary>
        /// Fila is the path of a cloned reward row below a list view; appending "[n]" picks the nth
        /// row.
        /// </summary>
        const string Dialogos = "UIRoot/Dialogos/", Principal = "UIRoot/Pantallas/Principal", Vistas = Principal + "/Vistas/",
            Crear = Vistas + "CrearRecompensa", Historial = Vistas + "HistorialRecompensas", Favoritos = Vistas + "FavoritosRecompensa",
            Fila = "/_panelFilas/Recompensa(Clone)", Menu = Principal + "/MenuLateral/";

        public RecompensasTests( AppFixture f ) : base( f ) { }

        static string Texto( string ruta ) { return Escena.Buscar( ruta ).GetComponent<UILabel>().text; }

        /// <summary>
        /// Hoy is today in yyyy-MM-dd, the form in which the day records store their date.
        /// </summary>
        static string Hoy { get { return DateTime.Today.ToString( "yyyy-MM-dd" ); } }

        static string Foto()
        {
            // A Guid in the name keeps every picture file distinct; the image is a new 8 by 8
            // texture encoded as PNG.
            string ruta = Path.Combine( Path.GetTempPath(), "premio" + Guid.NewGuid().ToString( "N" ) + ".png" );
            File.WriteAllBytes( ruta, new Texture2D( 8, 8 ).EncodeToPNG() );
            return ruta;
        }

        /// <summary>Registers an account (no login) and answers its server record.</summary>
        static Server.Usuario Cuenta( string tipo, string nombre )
        {
            string email = NuevoEmail( nombre.ToLowerInvariant() );
            // Registrar only registers the account, so the caller signs in later with Entrar.
            Registrar( email, "secreto1", tipo, nombre );
            return Servidor.BuscarUsuario( email );
        }

        /// <summary>A pupil of the tutor's entity, as registration leaves one.</summary>
        static Server.Usuario Alumno( Server.Usuario tutor )
        {
            // The pupil shares the tutor's Entidad, which is what lets FilaDe find the pupil in
            // the tutor's user list.
            Server.Usuario u = new Server.Usuario { Email = NuevoEmail( "pablo" ), Nombre = "Pablo", Apellidos = "Ruiz", TipoUsuario = 4, Entidad = tutor.Entidad };
            lock ( Servidor.Sync )
                Servidor.Usuarios.Add( u );
            return u;
        }

        static Server.Recompensa Premio( Server.Usuario creador, string nombre, bool favorito = false )
        {
            Server.Recompensa r = new Server.Recompensa { Nombre = nombre, Creador = creador.Email, Favorito = favorito };
            lock ( Servidor.Sync )
            {
                r.Id = Servidor.NuevoId();
                // Two calls of DateTime.Now can give the same instant; the id keeps the creation order.
                r.FechaCreacion = DateTime.Now.AddTicks( r.Id );
                Servidor.Recompensas.Add( r );
            }
            return r;
        }

        /// <summary>A reward attached to the pupil's task of today (what saving the day stores).</summary>
        static Server.RecompensaUsuario Asignada( Server.Usuario alumno, Server.Usuario tutor, Server.Recompensa r, int orden, bool completada, bool validada )
        {
            // The reward record and the day's task share IdTarea and Orden. Completada lives on
            // the task and Validada on the reward, which lets tests seed earned, pending or
            // granted rewards.
            Server.RecompensaUsuario ru = new Server.RecompensaUsuario { EmailUsuario = alumno.Email, EmailTutor = tutor.Email, Fecha = Hoy, IdRecompensa = r.Id, Orden = orden, Validada = validada };
            lock ( Servidor.Sync )
            {
                ru.IdTarea = Servidor.NuevoId();
                Servidor.RecompensasUsuario.Add( ru );
                Servidor.TareasDia.Add( new Server.TareaDia { EmailUsuario = alumno.Email, Fecha = Hoy, IdTarea = ru.IdTarea, Orden = orden, Completada = completada } );
            }
            return ru;
        }

        /// <summary>
        /// Each step taps and then waits, so the next line sees the result.
        /// </summary>
        static void A( string ruta, string metodo ) { Tocar( ruta, metodo ); Esperar(); }

        /// <summary>An agenda of the tutor with one task at that time, on the pupil's today (through a calendar of its own, or none).</summary>
        static Server.Agenda AgendaDeHoy( Server.Usuario tutor, Server.Usuario alumno, string nombre, string tarea, string hora = "00:00:00", bool calendario = false )
        {
            lock ( Servidor.Sync )
            {
                Server.Agenda agenda = new Server.Agenda { Id = Servidor.NuevoId(), Nombre = nombre, Creador = tutor.Email, FechaCreacion = DateTime.Now };
                Servidor.Agendas.Add( agenda );
                Servidor.Tareas.Add( new Server.Tarea { Id = Servidor.NuevoId(), IdAgenda = agenda.Id, Nombre = tarea, HoraInicio = hora, Creador = tutor.Email, FechaCreacion = DateTime.Now } );
                // Without its own calendar the assignment gets IdCalendario -1; with one it gets a
                // fresh id from NuevoId.
                Servidor.CalendariosAsignados.Add( new Server.CalendarioAsignado { EmailUsuario = alumno.Email, Creador = tutor.Email, IdCalendario = calendario ? Servidor.NuevoId() : -1, IdAgenda = agenda.Id, Fecha = Hoy } );
                return agenda;
            }
        }

        /// <summary>From the day's tile, attaches the first favourite reward.</summary>
        static void AdjuntarFavorita( GUITarea tile )
        {
            tile.ShowRecompensa();
            Esperar();
            Assert.True( Abierto( "selectRecompensa" ) );
            Tocar( Dialogos + "selectRecompensa", "SelectRecompensa.FavoritosRecompensa" );
            A( Dialogos + "selectRecompensa/Favoritos", "MenuElement.CambioVista" );
            // The first favourite row is the one picked.
            A( Favoritos + Fila, "GUIRecompensa.SelectRecompensa" );
        }

        /// <summary>The user list's row of that user (other tests' users share the entity).</summary>
        static string FilaDe( Server.Usuario u )
        {
            const string filas = Vistas + "ListaUsuarios/_menuElements3";
            UIUsuario[] todas = Escena.Buscar( filas ).GetComponentsInChildren<UIUsuario>();
            // The path ends with the row's index, such as "Usuario(Clone)[2]". If no row has that
            // e-mail, FindIndex gives -1.
            return filas + "/Usuario(Clone)[" + Array.FindIndex( todas, x => x.Usuario._Email == u.Email ) + "]";
        }

        [Fact]
        public void CrearUnaRecompensaConFotoLaGuardaConSuImagen()
        {
            string email = NuevaCuenta();
            A( Menu + "CrearRecompensa", "MenuElement.CambioVistaMenuLateral" );
            Escribir( Crear + "/_nombreRecompensa", "Helado" );
            // Favorite marks the new reward as a favourite before its photo is picked.
            Tocar( Crear, "VistaRecompensa.Favorite" );
            FileBrowser.NextPick = Foto();
            A( Crear, "VistaRecompensa.SelectFoto" );
            A( Principal, "PrincipalController.Confirm" );

            Assert.Equal( Vista.CrearRecompensa, GM.VistaActual );
            Assert.True( Abierto( "mensajeConfirmacion" ) );
            Assert.Equal( "Recompensa creada", Texto( Dialogos + "mensajeConfirmacion/_title" ) );
            Server.Recompensa r = Servidor.Recompensas.Single( x => x.Creador == email );
            Assert.Equal( "Helado", r.Nombre );
            Assert.True( r.Favorito );
            // The photo is stored on the server, and its file under PicsFolder has the last
            // segment of the saved URL as its name.
            Assert.Contains( "/pics/", r.Imagen );
            Assert.True( File.Exists( Path.Combine( Server.Backend.PicsFolder, r.Imagen.Substring( r.Imagen.LastIndexOf( '/' ) + 1 ) ) ) );
            // The form is blank again for the next reward.
            Assert.Equal( "", Escena.Buscar( Crear + "/_nombreRecompensa" ).GetComponent<UIInput>().value );
            Assert.False( Escena.Buscar( Crear + "/_favorito" ).GetComponent<UISprite>().enabled );
            // The next reward, made without a photo, is saved without one.
            Escribir( Crear + "/_nombreRecompensa", "Cromo" );
            A( Principal, "PrincipalController.Confirm" );
            // The form is reset after each save, so a reward saved without a photo gets no stored
            // picture.
            Assert.DoesNotContain( "/pics/", Servidor.Recompensas.Single( x => x.Creador == email && x.Nombre == "Cromo" ).Imagen );
        }

        [Fact]
        public void LaFotoDeRecompensaSeEscalaA512ConSusColores()
        {
            NuevaCuenta();
            A( Menu + "CrearRecompensa", "MenuElement.CambioVistaMenuLateral" );
            // A cancelled pick comes first, to show that it leaves the form open for the real
            // pick.
            FileBrowser.NextPick = null;
            A( Crear, "VistaRecompensa.SelectFoto" );
            Texture2D roja = new Texture2D( 40, 30 );
            roja.SetPixels( Enumerable.Repeat( Color.red, 40 * 30 ).ToArray() );
            FileBrowser.NextPick = Path.Combine( Path.GetTempPath(), "premio" + Guid.NewGuid().ToString( "N" ) + ".png" );
            File.WriteAllBytes( FileBrowser.NextPick, roja.EncodeToPNG() );
            A( Crear + "/Pictograma/Imagen", "ImageDecoder.SelectImageRecompensa" );

            Texture2D foto = ( Texture2D )Escena.Buscar( Crear + "/Pictograma/Imagen" ).GetComponent<UITexture>().mainTexture;
            Assert.Equal( ( 512, 512 ), ( foto.width, foto.height ) );
            // The 40 by 30 red image comes back as 512 by 512. Index 512 * 256 + 256 is the pixel
            // at row 256, column 256, the middle of the picture.
            Assert.Equal( Color.red, foto.GetPixels()[ 512 * 256 + 256 ] );
        }

        [Fact]
        public void UnPictogramaElegidoNoDoblaLosOyentesDeLasVistas()
        {
            const string Picker = "UIRoot/Pantallas/SeleccionPictograma";
            // The two static events are private, so they are read through reflection. Each one's
            // invocation list is counted before the pictogram picker runs and again after it.
            System.Reflection.FieldInfo evento = typeof( GUIManager ).GetField( "OnCambioVista", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic );
            System.Reflection.FieldInfo eventoPantalla = typeof( GUIManager ).GetField( "OnCambioPantalla", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic );
            NuevaCuenta();
            A( Menu + "CrearRecompensa", "MenuElement.CambioVistaMenuLateral" );
            int oyentes = ( ( Delegate )evento.GetValue( null ) ).GetInvocationList().Length;
            int oyentesPantalla = ( ( Delegate )eventoPantalla.GetValue( null ) ).GetInvocationList().Length;

            Tocar( Crear, "VistaRecompensa.SelectPictogram" );
            Escribir( Picker + "/_busquedaLand", "Casa" );
            A( Picker, "PantallaSeleccionPic.GetPictogramas" );
            // The third argument, "0", is passed to selectPictograma on the first pictogram found
            // for "Casa".
            Tocar( Picker + "/_landscape/PanelPictogramas(Clone)/Pictograma(Clone)", "GUIPictograma.selectPictograma", "0" );
            A( Picker, "PantallaSeleccionPic.Confirmar" );
            Assert.Equal( Vista.CrearRecompensa, GM.VistaActual );
            // Equal counts show that going through the picker and back added no extra listeners to
            // either event.
            Assert.Equal( oyentes, ( ( Delegate )evento.GetValue( null ) ).GetInvocationList().Length );
            Assert.Equal( oyentesPantalla, ( ( Delegate )eventoPantalla.GetValue( null ) ).GetInvocationList().Length );
        }

        [Fact]
        public void SinImagenNoSeOfreceConfirmar()
        {
            NuevaCuenta();
            A( Menu + "CrearRecompensa", "MenuElement.CambioVistaMenuLateral" );
            Escribir( Crear + "/_nombreRecompensa", "Helado" );
            // With a name but no picture, the bar's confirm button stays hidden.
            Assert.False( Escena.Buscar( Principal + "/BarraInferior/_confirmar" ).GetComponent<UISprite>().enabled );

            FileBrowser.NextPick = Foto();
            A( Crear, "VistaRecompensa.SelectFoto" );
            // Picking a photo shows it.
            Assert.True( Escena.Buscar( Principal + "/BarraInferior/_confirmar" ).GetComponent<UISprite>().enabled );
        }

        [Fact]
        public void LasListasMuestranHistorialYFavoritasYGuardanFavoritoYArchivo()
        {
            Server.Usuario tutor = Cuenta( "Tutor educador", "Ana" );
            Server.Recompensa helado = Premio( tutor, "Helado", true ), parque = Premio( tutor, "Parque acuático" ), cromo = Premio( tutor, "Cromo" );
            Entrar( tutor.Email, "secreto1" );
            A( Menu + "HistorialRecompensas", "MenuElement.CambioVistaMenuLateral" );
            Assert.Equal( "Cromo", Texto( Historial + Fila + "[0]/_nombre" ) );
            Assert.Equal( "Helado", Texto( Historial + Fila + "[2]/_nombre" ) );

            // A pending change is undone by Cancel and nothing is sent.
            Tocar( Historial + Fila + "[1]", "GUIRecompensa.Favorite" );
            // A change that has not been saved is thrown away by Cancel and its confirmation: the
            // row's star clears and the store's Parque record is unchanged.
            Tocar( Principal + "/BarraInferior", "BarraInferior.ShowCancel" );
            Tocar( Dialogos + "cancelMessage", "DescartarCambios.Confirm" );
            Assert.False( Escena.Buscar( Historial + Fila + "[1]" ).GetComponent<GUIRecompensa>().IsFavorito );
            Assert.False( parque.Favorito );

            Tocar( Historial + Fila + "[1]", "GUIRecompensa.Favorite" );
            Tocar( Historial + Fila + "[2]", "GUIRecompensa.Archivar" );
            // The archived row is hidden at once, but the store changes only on Confirm.
            Assert.False( Escena.Buscar( Historial + Fila + "[2]" ).activeSelf );
            A( Principal, "PrincipalController.Confirm" );

            Assert.Equal( "Los cambios se han guardado correctamente.", Texto( Dialogos + "mensajeConfirmacion/_text" ) );
            Assert.True( parque.Favorito );
            Assert.True( helado.Archivada );
            // Only the rows changed before Confirm were updated; Cromo was left untouched.
            Assert.False( cromo.Favorito || cromo.Archivada );
            A( Menu + "FavoritosRecompensa", "MenuElement.CambioVistaMenuLateral" );
            Assert.Contains( "Parque", Pantalla_ );
            // The favourites list shows Parque acuático, now a favourite, and not Helado, which is
            // archived.
            Assert.DoesNotContain( "Helado", Pantalla_ );
            // Searching "acuatico" without the accent still finds "Parque acuático".
            Escribir( Principal + "/Buscador/texto", "acuatico" );
            Esperar( 2 );
            Assert.Contains( "Parque acuático", Pantalla_ );
        }

        [Fact]
        public void ElTutorAsignaCambiaYQuitaLaRecompensaDeUnaTareaDelDia()
        {
            Server.Usuario tutor = Cuenta( "Tutor educador", "Ana" ), alumno = Alumno( tutor );
            Server.Recompensa helado = Premio( tutor, "Helado", true );
            AgendaDeHoy( tutor, alumno, "Mañana", "Vestirse" );
            Entrar( tutor.Email, "secreto1" );
            A( Menu + "ListaUsuarios", "MenuElement.CambioVistaMenuLateral" );
            A( FilaDe( alumno ), "UIUsuario.VerPerfil" );
            A( Vistas + "Usuario", "VistaUsuario.MostrarHoy" );
            // Saving the day reloads it, with new tiles.
            Func<GUITarea> tile = () => Escena.Buscar( Vistas + "Hoy" ).GetComponentsInChildren<GUITarea>().Single();
            // SingleOrDefault gives null once the reward has been taken off the saved day.
            Func<Server.RecompensaUsuario> guardada = () => Servidor.RecompensasUsuario.SingleOrDefault( x => x.EmailUsuario == alumno.Email );

            // Attach one from the favourites, then save the day.
            AdjuntarFavorita( tile() );
            Assert.Equal( Vista.Hoy, GM.VistaActual );
            Assert.Equal( helado.Id, tile()._IDRecompensa );
            A( Principal, "PrincipalController.Confirm" );
            // The reward is stored only once the day is saved with Confirm.
            Assert.Equal( helado.Id, guardada().IdRecompensa );

            // Change it for a new one, created for this task.
            tile().ShowRecompensa();
            Esperar();
            // With a reward already attached, the tile opens the edit dialog.
            Assert.True( Abierto( "editRecompensa" ) );
            Tocar( Dialogos + "editRecompensa", "EditRecompensa.CambiarRecompensa" );
            Tocar( Dialogos + "selectRecompensa", "SelectRecompensa.CrearRecompensa" );
            A( Dialogos + "selectRecompensa/Crear", "MenuElement.CambioVista" );
            Escribir( Crear + "/_nombreRecompensa", "Parque" );
            FileBrowser.NextPick = Foto();
            A( Crear, "VistaRecompensa.SelectFoto" );
            A( Principal, "PrincipalController.Confirm" );
            Server.Recompensa parque = Servidor.Recompensas.Single( x => x.Nombre == "Parque" && x.Creador == tutor.Email );
            Assert.Equal( Vista.Hoy, GM.VistaActual );
            // A reward created from the chooser returns to the day and goes straight onto the
            // tile.
            Assert.Equal( parque.Id, tile()._IDRecompensa );
            Assert.Equal( "Parque", tile().RecompensaName );
            A( Principal, "PrincipalController.Confirm" );
            Assert.Equal( parque.Id, guardada().IdRecompensa );

            // Remove it.
            tile().ShowRecompensa();
            Esperar();
            Tocar( Dialogos + "editRecompensa", "EditRecompensa.EliminarRecompensa" );
            // A tile without a reward holds 0 as its reward id.
            Assert.Equal( 0, tile()._IDRecompensa );
            A( Principal, "PrincipalController.Confirm" );
            Assert.Null( guardada() );
        }

        [Fact]
        public void ElTutorConcedeLaRecompensaQueElAlumnoHaGanado()
        {
            Server.Usuario tutor = Cuenta( "Tutor educador", "Ana" ), alumno = Alumno( tutor );
            Server.RecompensaUsuario ganada = Asignada( alumno, tutor, Premio( tutor, "Helado" ), 0, true, false );
            Server.RecompensaUsuario pendiente = Asignada( alumno, tutor, Premio( tutor, "Cromo" ), 1, false, false );
            Entrar( tutor.Email, "secreto1" );
            PrincipalController pc = ( PrincipalController )GM.GetPantallaController( Pantalla.Principal );
            // The main screen lists only earned rewards that are not yet granted: Helado's task is
            // completed, while Cromo's is not.
            Assert.Equal( new[] { ganada.IdRecompensa }, pc.ListaRecompensas.Select( r => r.IDRecompensa ) );

            A( Menu + "ListaUsuarios", "MenuElement.CambioVistaMenuLateral" );
            string fila = FilaDe( alumno );
            Esperar( 61 );
            Assert.True( Escena.Buscar( fila + "/_medalla2" ).GetComponent<UISprite>().enabled );
            A( fila, "UIUsuario.ShowRecompensas" );
            Assert.True( Abierto( "recompensasDisponibles" ) );
            Assert.Contains( "Helado", Pantalla_ );
            // Each earned reward appears as a row in the recompensasDisponibles dialog, and
            // granting starts from that row.
            A( Dialogos + "recompensasDisponibles/_panel/RecompensaUsuario(Clone)", "GUIRecompensaUsuario.ConcederRecompensa" );
            Assert.True( Abierto( "concederRecompensa" ) );
            A( Dialogos + "concederRecompensa", "ConcederRecompensa.Confirm" );

            // Only the granted reward becomes Validada; the pending one is left as it was.
            Assert.True( ganada.Validada );
            Assert.False( pendiente.Validada );
            Assert.False( Abierto( "concederRecompensa" ) || Abierto( "recompensasDisponibles" ) );
            Assert.False( Escena.Buscar( fila + "/_medalla2" ).GetComponent<UISprite>().enabled );
            // Once granted, the medal on the row goes and the main screen's list of rewards to
            // grant is empty.
            Assert.Empty( pc.ListaRecompensas );
        }

        [Fact]
        public void LasRecompensasDeUnDiaDeDosCalendariosSeConcedenLasDos()
        {
            Server.Usuario tutor = Cuenta( "Tutor educador", "Ana" ), alumno = Alumno( tutor );
            Server.Recompensa helado = Premio( tutor, "Helado", true );
            // Two calendars put an agenda each on the pupil's today; the second one's task starts first.
            Server.Agenda[] agendas = { AgendaDeHoy( tutor, alumno, "Mañana", "Mañana", "10:00:00", true ), AgendaDeHoy( tutor, alumno, "Tarde", "Tarde", "09:00:00", true ) };
            Entrar( tutor.Email, "secreto1" );
            A( Menu + "ListaUsuarios", "MenuElement.CambioVistaMenuLateral" );
            A( FilaDe( alumno ), "UIUsuario.VerPerfil" );
            Func<GUITarea> tile = () => Escena.Buscar( Vistas + "Hoy" ).GetComponentsInChildren<GUITarea>().Single();

            // The favourite on the task of each agenda, each day saved; the saved day shows it again.
            foreach ( Server.Agenda agenda in agendas )
            {
                A( Vistas + "Usuario", "VistaUsuario.MostrarHoy" );
                // ventanaAgendasHoy offers each agenda on today, and the agenda for this round is
                // picked by its Id.
                Escena.Buscar( Dialogos + "ventanaAgendasHoy" ).GetComponentsInChildren<GUIAgendaHoy>().Single( x => x.IdAgenda == agenda.Id ).AceparAgenda();
                Esperar();
                AdjuntarFavorita( tile() );
                A( Principal, "PrincipalController.Confirm" );
                Assert.Equal( helado.Id, tile()._IDRecompensa );
                // Volver goes back to the profile, so the next round can open today again.
                A( Principal + "/BarraInferior", "BarraInferior.Volver" );
            }

            // The pupil has done both tasks; the tutor grants both rewards.
            Server.RecompensaUsuario[] dia = Servidor.RecompensasUsuario.Where( x => x.EmailUsuario == alumno.Email ).ToArray();
            lock ( Servidor.Sync )
                foreach ( Server.RecompensaUsuario ru in dia )
                    Servidor.EstadoTarea( alumno.Email, Hoy, ru.IdTarea, true ).Completada = true;
            A( Principal + "/BarraInferior", "BarraInferior.Volver" );
            Esperar( 61 );
            A( FilaDe( alumno ), "UIUsuario.ShowRecompensas" );
            foreach ( Server.RecompensaUsuario ru in dia )
            {
                A( Dialogos + "recompensasDisponibles/_panel/RecompensaUsuario(Clone)", "GUIRecompensaUsuario.ConcederRecompensa" );
                A( Dialogos + "concederRecompensa", "ConcederRecompensa.Confirm" );
            }
            Assert.Equal( 2, dia.Length );
            Assert.All( dia, ru => Assert.True( ru.Validada ) );
        }

        [Fact]
        public void ConcederUnaRecompensaQueYaNoExisteMuestraElErrorDelServidor()
        {
            Server.Usuario tutor = Cuenta( "Tutor educador", "Ana" ), alumno = Alumno( tutor );
            Server.RecompensaUsuario ganada = Asignada( alumno, tutor, Premio( tutor, "Helado" ), 0, true, false );
            Entrar( tutor.Email, "secreto1" );
            // The grant dialog is opened directly, and the reward is deleted before Confirm is
            // pressed.
            GM.ShowConcederRecompensa( alumno.Email, ganada.Fecha, ganada.IdRecompensa, 0 );
            Esperar();
            lock ( Servidor.Sync )
                Servidor.RecompensasUsuario.Remove( ganada );
            A( Dialogos + "concederRecompensa", "ConcederRecompensa.Confirm" );

            Assert.True( Abierto( "errorGenerico" ) );
            // The server's error is shown in the generic error dialog, and the grant dialog stays
            // open.
            Assert.Equal( "La recompensa no existe.", Texto( Dialogos + "errorGenerico/_text" ) );
            Assert.True( Abierto( "concederRecompensa" ) );
        }

        [Fact]
        public void ElAlumnoVeSusRecompensasConcedidasUnaTrasOtra()
        {
            Server.Usuario tutor = Cuenta( "Tutor educador", "Ana" );
            // This pupil is a real account, made with Registrar, so it can sign in with Entrar.
            Server.Usuario alumno = Cuenta( "Usuario", "Pablo" );
            Server.RecompensaUsuario helado = Asignada( alumno, tutor, Premio( tutor, "Helado" ), 0, true, true );
            Server.RecompensaUsuario parque = Asignada( alumno, tutor, Premio( tutor, "Parque" ), 1, true, true );
            Entrar( alumno.Email, "secreto1" );

            // Right after sign-in, the first granted reward that has not been seen, Helado at
            // Orden 0, is shown.
            Assert.True( Abierto( "recompensaConcedida" ) );
            Assert.Equal( "Helado", Texto( Dialogos + "recompensaConcedida/_nombreRecompensa" ) );
            Assert.Equal( "Tutor: Ana López", Texto( Dialogos + "recompensaConcedida/_nombreTutor" ) );
            Assert.NotNull( Escena.Buscar( Dialogos + "recompensaConcedida/_imagen" ).GetComponent<UITexture>().mainTexture );
            A( Dialogos + "recompensaConcedida", "RecompensaConseguida.Confirm" );

            // Confirm marks only the reward shown as seen, then shows the next one, Parque.
            Assert.True( helado.Vista );
            Assert.False( parque.Vista );
            Assert.True( Abierto( "recompensaConcedida" ) );
            Assert.Equal( "Parque", Texto( Dialogos + "recompensaConcedida/_nombreRecompensa" ) );
            A( Dialogos + "recompensaConcedida", "RecompensaConseguida.Confirm" );

            Assert.True( parque.Vista );
            // Once both are seen, the dialog stays closed.
            Assert.False( Abierto( "recompensaConcedida" ) );
        }
    }
}
