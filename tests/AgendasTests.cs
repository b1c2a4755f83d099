// The agenda jobs: the agenda editor with its tasks, subtasks and pictures, the agenda lists,
// sharing, templates and tutorials, and their error paths.
using System.IO;
using System.Linq;
using TallaRen;
using TallaRen.GUI;
using TallaRen.Server;
using Xunit;

namespace TallaRen.Tests
{
    /// <summary>
    /// UI-driven agenda tests. Each one calls NuevaCuenta, drives the app by scene path and handler
    /// name, then checks two things: the text dump Pantalla_ (lines such as "path = text" or
    /// "Diálogo name") and the in-memory Servidor records written by the backend.
    /// </summary>
    public class AgendasTests : PruebaApp
    {
        /// <summary>
        /// All scene paths in this class are built from these roots: P is the main screen, V its
        /// views, D the dialogs and Barra the editor's bottom bar. A renamed scene object is fixed
        /// here once.
        /// </summary>
        const string P = "UIRoot/Pantallas/Principal/", V = P + "Vistas/", D = "UIRoot/Dialogos/", Barra = P + "BarraInferior";
        /// <summary>
        /// Ficha is the first task tile in the editor and Sub the first subtask tile. A suffix such
        /// as "[1]" reaches a later clone, which is how the subtask test addresses Sub + "[" + i +
        /// "]".
        /// </summary>
        const string Ficha = V + "CrearAgenda/_panelTareas/Tarea(Clone)", Sub = V + "Subtareas/_panelLandscape/Subtarea(Clone)";
        /// <summary>
        /// The pictogram picker is its own screen beside Principal, so opening it changes
        /// GM.PantallaActual, as BusquedaSinResultadosNoDejaConfirmar checks.
        /// </summary>
        const string Picker = "UIRoot/Pantallas/SeleccionPictograma";

        public AgendasTests( AppFixture f ) : base( f ) { }

        /// <summary>
        /// Chooses a main view through the side-menu entry named after the Vista value. The wait
        /// lets the view load before the caller's next step touches it.
        /// </summary>
        static void Menu( Vista vista )
        {
            Tocar( P + "MenuLateral/" + vista, "MenuElement.CambioVistaMenuLateral" );
            Esperar();
        }

        /// <summary>Opens the editor, names the agenda and adds n empty tasks.</summary>
        static void NuevaAgenda( string nombre, int tareas )
        {
            Menu( Vista.CrearAgenda );
            Escribir( Barra + "/_nombre", nombre );
            // With tareas = 0 the loop is skipped and only the name is written, as the
            // empty-search test uses it. Each pass opens selectTarea, waits briefly for the
            // dialog, then creates one task, so 2 gives two Tarea(Clone) tiles.
            for ( int i = 0; i < tareas; i++ )
            {
                Tocar( "Managers/GUIManager", "GUIManager.ShowSelectTarea" );
                Esperar( 0.1f );
                Tocar( D + "selectTarea", "SelectTarea.CrearTarea" );
            }
        }

        /// <summary>Searches the bank and confirms the first tile.</summary>
        internal static void PictogramaDelBanco( string palabra )
        {
            // The caller must already have opened ventanaSelectImagen from some pictogram button.
            // This helper only takes the bank branch, searches, picks and confirms, then waits for
            // the picker to close.
            Tocar( D + "ventanaSelectImagen", "VentanaSeleccionEdicion.SelectPictograma" );
            Esperar( 0.2f );
            Escribir( Picker + "/_busquedaLand", palabra );
            Tocar( Picker, "PantallaSeleccionPic.GetPictogramas" );
            Esperar();
            // The "0" argument selects the first result tile; the asserts later expect the file
            // named after the search term.
            Tocar( Picker + "/_landscape/PanelPictogramas(Clone)/Pictograma(Clone)", "GUIPictograma.selectPictograma", "0" );
            Tocar( Picker, "PantallaSeleccionPic.Confirmar" );
            Esperar( 0.2f );
        }

        static void Guardar()
        {
            // Saving takes two steps, the bar's Confirm and then the confirmarAgenda dialog. The
            // wait lets the server reply before tests read Servidor or the confirmation text.
            Tocar( Barra, "BarraInferior.Confirm" );
            Tocar( D + "confirmarAgenda", "DescartarCambios.ConfirmarAgenda" );
            Esperar();
        }

        static TallaRen.Server.Agenda AgendaDe( string email, string nombre )
        {
            // Single throws on zero or several matches, so every lookup also proves that a save
            // created exactly one agenda with that creator and name.
            return Servidor.Agendas.Single( a => a.Creador == email && a.Nombre == nombre );
        }

        [Fact]
        public void CrearAgendaConTareasHorasYPictogramas()
        {
            // The returned e-mail is the Creador of everything this test saves.
            string email = NuevaCuenta();
            NuevaAgenda( "Mañana", 2 );
            Tocar( Barra, "BarraInferior.Favorite" );
            // The main pictogram from the bank.
            Tocar( Barra + "/_pictograma", "SelectPicto.Select" );
            PictogramaDelBanco( "Casa" );
            // The first task ends at 01:00 (time picker); its edit dialog opens with that time.
            Tocar( Ficha, "GUITarea.EditarHoraFin" );
            Tocar( D + "timePicker", "TimePicker.AumentarHora" );
            Tocar( D + "timePicker", "TimePicker.Aceptar" );
            // The first task: name, times and a bank pictogram in the edit dialog.
            Tocar( Ficha, "GUITarea.BotonPulsado" );
            Tocar( D + "ventanaSelectEdicion", "VentanaSeleccionEdicion.EditTarea" );
            Esperar( 0.1f );
            Escribir( D + "editTarea/_nombre", "Desayuno" );
            // The start goes up one step to 01:00. The end, already 01:00 from the time picker,
            // goes up twice to 03:00, which is the pair asserted on the saved row below.
            Tocar( D + "editTarea", "EditarTarea.AumentarHoraInicio" );
            Tocar( D + "editTarea", "EditarTarea.AumentarHoraFin" );
            Tocar( D + "editTarea", "EditarTarea.AumentarHoraFin" );
            Tocar( D + "editTarea", "EditarTarea.SelectPictogram" );
            PictogramaDelBanco( "comer" );
            Tocar( D + "editTarea", "EditarTarea.Confirmar" );
            // The tile in the editor shows the new name before anything is saved.
            Assert.Contains( "_nombre = Desayuno", Pantalla_ );
            Guardar();

            Assert.Contains( "Agenda creada", Pantalla_ );
            var agenda = AgendaDe( email, "Mañana" );
            Assert.True( agenda.Favorito );
            // The search was for "Casa", yet the stored URL ends in the lowercase file casa.png.
            Assert.EndsWith( ":5000/pictogramas/casa.png", agenda.Imagen );
            // Tasks are ordered by Orden. The second task was never edited and keeps the default
            // name "Sin nombre".
            var tareas = Servidor.Tareas.Where( t => t.IdAgenda == agenda.Id ).OrderBy( t => t.Orden ).ToList();
            Assert.Equal( new[] { "Desayuno", "Sin nombre" }, tareas.Select( t => t.Nombre ) );
            Assert.Equal( ( "01:00:00", "03:00:00" ), ( tareas[ 0 ].HoraInicio, tareas[ 0 ].HoraFin ) );
            Assert.EndsWith( ":5000/pictogramas/comer.png", tareas[ 0 ].Pictograma );
            // After the save the editor's controller carries the server Id, which lets a second
            // Guardar update this agenda instead of adding one, as the subtask test checks.
            Assert.Equal( agenda.Id, ( Manager<GUIManager>.Instance.GetVistaController( Vista.CrearAgenda ) as VistaAgenda )._Agenda._Id );

            // "Crear agenda" from the open editor starts an empty one.
            Tocar( D + "mensajeConfirmacion", "MensajeConfirmacion.HideMensajeConfirmacion" );
            // Choosing CrearAgenda again after a save clears the task panel.
            Menu( Vista.CrearAgenda );
            Assert.DoesNotContain( "_panelTareas/Tarea(Clone)", Pantalla_ );
        }

        [Fact]
        public void SubtareasSeAnadenOrdenanQuitanYSeBorranAlGuardarDeNuevo()
        {
            string email = NuevaCuenta();
            NuevaAgenda( "Tarde", 1 );
            // Choosing EditSubtarea from the first task's selection dialog switches to the
            // Subtareas view for that task.
            Tocar( Ficha, "GUITarea.BotonPulsado" );
            Tocar( D + "ventanaSelectEdicion", "VentanaSeleccionEdicion.EditSubtarea" );
            Esperar( 0.2f );
            string[] nombres = { "Lavarse", "Vestirse", "Sobra" };
            // Each nuevaTarea adds a tile at the next index, so the name for index i is written
            // into Sub[i] right after it exists.
            for ( int i = 0; i < nombres.Length; i++ )
            {
                Tocar( V + "Subtareas", "VistaSubtarea.nuevaTarea" );
                Escribir( Sub + "[" + i + "]/_nombre", nombres[ i ] );
            }
            // "Sobra" is removed before saving and never reaches the server.
            Tocar( Sub + "[2]", "GUISubtarea.Remove" );
            // Press and hold the second tile, drag it onto the first slot and drop it.
            Tocar( Sub + "[1]", "UIDragDropItemNew.FachadaOnPress", "true" );
            Esperar();
            // The offset "-300,0" moves the held tile left onto the first slot. The press ("true")
            // and the drag end must bracket it for the drop to take.
            Tocar( Sub + "[1]", "UIDragDropItemNew.FachadaOnDrag", "-300,0" );
            Esperar( 0.2f );
            Tocar( Sub + "[1]", "UIDragDropItemNew.FachadaOnDragEnd" );
            // After the drop, Sub[1] still reaches the dragged tile, the one saved first:
            // subtareas[0] carries agua.png below.
            Tocar( Sub + "[1]", "GUISubtarea.SelectPictogram" );
            PictogramaDelBanco( "agua" );
            // Confirm in the subtask view only returns to the editor, as asserted; nothing is
            // saved until Guardar.
            Tocar( Barra, "BarraInferior.Confirm" );
            Esperar( 0.2f );
            Assert.Equal( Vista.CrearAgenda, GM.VistaActual );
            Guardar();

            var agenda = AgendaDe( email, "Tarde" );
            // Single also checks that the agenda still has exactly one task.
            int tarea = Servidor.Tareas.Single( t => t.IdAgenda == agenda.Id ).Id;
            // The order asserted here is the saved order, so it proves the drag swapped the two
            // subtasks.
            var subtareas = Servidor.SubtareasDe( tarea );
            Assert.Equal( new[] { "Vestirse", "Lavarse" }, subtareas.Select( s => s.Nombre ) );
            Assert.EndsWith( "agua.png", subtareas[ 0 ].Pictograma );

            // Second save: the agenda is updated, the kept subtask too, the removed one deleted.
            Tocar( D + "mensajeConfirmacion", "MensajeConfirmacion.HideMensajeConfirmacion" );
            Tocar( Ficha, "GUITarea.BotonPulsado" );
            Tocar( D + "ventanaSelectEdicion", "VentanaSeleccionEdicion.EditSubtarea" );
            Esperar( 0.2f );
            // The reloaded tiles follow the saved order, so index 1 is now "Lavarse"; only
            // "Vestirse" should remain.
            Tocar( Sub + "[1]", "GUISubtarea.Remove" );
            Tocar( Barra, "BarraInferior.Confirm" );
            Esperar( 0.2f );
            Escribir( Barra + "/_nombre", "Tarde 2" );
            Guardar();

            Assert.Contains( "Agenda guardada", Pantalla_ );
            Assert.Equal( "Tarde 2", agenda.Nombre );
            Assert.Single( Servidor.Agendas, a => a.Creador == email );
            // SubtareasDe yields one name while the raw Subtareas count for the task stays at two;
            // the test pins both figures together.
            Assert.Equal( new[] { "Vestirse" }, Servidor.SubtareasDe( tarea ).Select( s => s.Nombre ) );
            Assert.Equal( 2, Servidor.Subtareas.Count( s => s.IdTarea == tarea ) );
        }

        [Fact]
        public void BusquedaSinResultadosNoDejaConfirmar()
        {
            NuevaCuenta();
            // With zero tasks this only opens the editor and names the agenda.
            NuevaAgenda( "Vacía", 0 );
            Tocar( Barra + "/_pictograma", "SelectPicto.Select" );
            Tocar( D + "ventanaSelectImagen", "VentanaSeleccionEdicion.SelectPictograma" );
            Esperar( 0.2f );
            // The term is one the test expects the bank to have no match for.
            Escribir( Picker + "/_busquedaLand", "zzzz" );
            Tocar( Picker, "PantallaSeleccionPic.GetPictogramas" );
            Esperar();

            Assert.Equal( Pantalla.SeleccionPictograma, GM.PantallaActual );
            Assert.DoesNotContain( "Pictograma(Clone)", Pantalla_ );
            // The confirm button stays disabled while nothing is picked, so Cancel is the only way
            // out of the picker.
            Assert.False( Escena_Boton( Picker + "/_confirmarLand" ).isEnabled );
            Tocar( Picker, "PantallaSeleccionPic.Cancelar" );
            // Cancel returns both the screen and the view that opened the picker.
            Assert.Equal( Pantalla.Principal, GM.PantallaActual );
            Assert.Equal( Vista.CrearAgenda, GM.VistaActual );
        }

        /// <summary>
        /// Reads the UIButton on the scene object at that path so enabled state can be asserted
        /// directly.
        /// </summary>
        static UIButton Escena_Boton( string ruta ) => TallaRen.Host.Escena.Buscar( ruta ).GetComponent<UIButton>();

        /// <summary>Opens the first task's edit dialog and its picture choice, with a bank file to pick.</summary>
        static void FotoDeLaPrimeraTarea()
        {
            Tocar( Ficha, "GUITarea.BotonPulsado" );
            Tocar( D + "ventanaSelectEdicion", "VentanaSeleccionEdicion.EditTarea" );
            Esperar( 0.1f );
            Tocar( D + "editTarea", "EditarTarea.SelectPictogram" );
            // NextPick is set after the pictogram choice is open and before callers tap
            // SelectFoto, which then takes this bank file as the chosen photo.
            FileBrowser.NextPick = Path.Combine( Backend.BankFolder, "dormir.png" );
        }

        [Fact]
        public void FotoSubidaComoPictogramaDeUnaTarea()
        {
            string email = NuevaCuenta();
            NuevaAgenda( "Fotos", 1 );
            FotoDeLaPrimeraTarea();
            // SelectFoto uploads the queued file. The wait lets the upload finish before the task
            // is confirmed.
            Tocar( D + "ventanaSelectImagen", "VentanaSeleccionEdicion.SelectFoto" );
            Esperar();
            Tocar( D + "editTarea", "EditarTarea.Confirmar" );
            Guardar();

            // The picture is kept under its own name, the task has its URL, the profile picture is untouched.
            var tarea = Servidor.Tareas.Single( t => t.IdAgenda == AgendaDe( email, "Fotos" ).Id );
            // The stored file name is the URL's last segment after '/'.
            string fichero = tarea.Pictograma.Substring( tarea.Pictograma.LastIndexOf( '/' ) + 1 );
            Assert.Contains( ":5000/pics/", tarea.Pictograma );
            // The file is checked in PicsFolder, where uploads go, not in the BankFolder it was
            // picked from.
            Assert.True( File.Exists( Path.Combine( Backend.PicsFolder, fichero ) ) );
            // The profile's Foto stays the text "NULL", so a task picture never sets the profile
            // picture.
            Assert.Equal( "NULL", Servidor.BuscarUsuario( email ).Foto );
            Assert.Equal( Vista.CrearAgenda, GM.VistaActual );
        }

        [Fact]
        public void UnaFotoQueNoSeSubeSoloMuestraElErrorDeConexionYSeReintenta()
        {
            NuevaCuenta();
            NuevaAgenda( "Fotos", 1 );
            FotoDeLaPrimeraTarea();
            // Both values are read before the stop. The folder is passed back to Start, and the
            // count checks that exactly one file is added after the retry.
            string datos = Backend.DataFolder;
            int fotos = Directory.GetFiles( Backend.PicsFolder ).Length;
            // With the backend stopped, the upload triggered below fails.
            Backend.Stop();
            // The finally block restarts the backend even when an assertion inside the try fails.
            try
            {
                Tocar( D + "ventanaSelectImagen", "VentanaSeleccionEdicion.SelectFoto" );
                Esperar();
                // A failed upload opens only the connection error, never the generic one.
                Assert.True( Abierto( "errorConexion" ) );
                Assert.False( Abierto( "errorGenerico" ) );
            }
            finally
            {
                Backend.Start( 5000, 80, datos );
            }

            // Retry resends the upload to the restarted backend. If PicsFolder held 3 files
            // before, it must hold 4 now, with no error dialog left open.
            Tocar( D + "errorConexion", "ErrorConexion.Retry" );
            Esperar();
            Assert.False( Abierto( "errorConexion" ) || Abierto( "errorGenerico" ) );
            Assert.Equal( fotos + 1, Directory.GetFiles( Backend.PicsFolder ).Length );
        }

        [Fact]
        public void ListasDeAgendasMarcanCompartenArchivanOCancelan()
        {
            string email = NuevaCuenta();
            NuevaAgenda( "Lista", 1 );
            Guardar();
            Tocar( D + "mensajeConfirmacion", "MensajeConfirmacion.HideMensajeConfirmacion" );
            var agenda = AgendaDe( email, "Lista" );
            // This account has one agenda, so the first row of the history list is the one just
            // saved.
            string fila = V + "HistorialAgenda/_panelFilas/Agenda(Clone)";

            Menu( Vista.HistorialAgenda );
            Assert.Contains( "Agenda(Clone)/_nombre = Lista", Pantalla_ );
            // Cancel undoes the pending toggles and sends nothing.
            Tocar( fila, "GUIAgenda.Favorite" );
            Tocar( Barra, "BarraInferior.ShowCancel" );
            Tocar( D + "cancelMessage", "DescartarCambios.Confirm" );
            // Both the server flag and the row's IsFavorito are false, so Cancel reverted the
            // toggle on screen as well as skipping the send.
            Assert.False( agenda.Favorito );
            Assert.False( TallaRen.Host.Escena.Buscar( fila ).GetComponent<GUIAgenda>().IsFavorito );

            Menu( Vista.HistorialAgenda );
            // Both toggles are held on the row and sent together by the single Confirm below.
            Tocar( fila, "GUIAgenda.Favorite" );
            Tocar( fila, "GUIAgenda.Share" );
            Tocar( Barra, "BarraInferior.Confirm" );
            Esperar();
            Assert.True( agenda.Favorito && agenda.Compartido );
            Assert.Contains( "Los cambios se han guardado correctamente.", Pantalla_ );

            Tocar( D + "mensajeConfirmacion", "MensajeConfirmacion.HideMensajeConfirmacion" );
            Menu( Vista.FavoritosAgenda );
            Assert.Contains( "FavoritosAgenda/_panelFilas/Agenda(Clone)/_nombre = Lista", Pantalla_ );
            Menu( Vista.HistorialAgenda );
            // Archiving is also sent on Confirm, and the archived row then leaves the history
            // list.
            Tocar( fila, "GUIAgenda.Archivar" );
            Tocar( Barra, "BarraInferior.Confirm" );
            Esperar();
            Assert.True( agenda.Archivada );
            // No row name remains at all, since this was the account's only agenda.
            Assert.DoesNotContain( "Agenda(Clone)/_nombre", Pantalla_ );
        }

        [Fact]
        public void CompartirPorEmailYAceptarLaAgenda()
        {
            // The invitee registers first. NuevaCuenta then leaves the sharing account signed in
            // for the steps below.
            string bea = NuevoEmail( "bea" );
            Registrar( bea, "secreto1", nombre: "Bea" );
            string ana = NuevaCuenta();
            // The server refuses an agenda not saved yet; the editor stays open.
            Menu( Vista.CrearAgenda );
            Tocar( Barra, "BarraInferior.Compartir" );
            Assert.Contains( "Diálogo ventanaCompartirAgenda", Pantalla_ );
            Escribir( D + "ventanaCompartirAgenda/_email", bea );
            Tocar( D + "ventanaCompartirAgenda", "CompartirAgenda.Confirm" );
            Esperar();
            // The error text comes back from the server through errorGenerico; cancelling it keeps
            // the editor as the current view.
            Assert.Contains( "La agenda no existe.", Pantalla_ );
            Tocar( D + "errorGenerico", "ErrorGenerico.Cancel" );
            Assert.Equal( Vista.CrearAgenda, GM.VistaActual );
            // NuevaAgenda reopens the editor through the menu, so a saved agenda now exists to
            // share.
            NuevaAgenda( "Juntas", 1 );
            Guardar();
            Tocar( D + "mensajeConfirmacion", "MensajeConfirmacion.HideMensajeConfirmacion" );

            // An unknown e-mail is refused by the server, shown in the error dialog.
            Tocar( Barra, "BarraInferior.Compartir" );
            Escribir( D + "ventanaCompartirAgenda/_email", "nadie@example.com" );
            Tocar( D + "ventanaCompartirAgenda", "CompartirAgenda.Confirm" );
            Esperar();
            // Passing Pantalla_ as the message prints the whole screen dump if the error text is
            // missing.
            Assert.True( Pantalla_.Contains( "No existe ningún usuario con ese email." ), Pantalla_ );
            Tocar( D + "errorGenerico", "ErrorGenerico.Cancel" );

            Tocar( Barra, "BarraInferior.Compartir" );
            Escribir( D + "ventanaCompartirAgenda/_email", bea );
            Tocar( D + "ventanaCompartirAgenda", "CompartirAgenda.Confirm" );
            Esperar();
            Assert.Contains( "Se ha enviado la solicitud con éxito.", Pantalla_ );
            var agenda = AgendaDe( ana, "Juntas" );
            // A valid invite leaves one row in state "pendiente" linking the agenda to the
            // invitee.
            Assert.Contains( Servidor.AgendasCompartidas, c => c.IdAgenda == agenda.Id && c.EmailInvitado == bea && c.Estado == "pendiente" );

            // Bea logs in: the pending invitation is offered, she accepts it.
            Tocar( D + "mensajeConfirmacion", "MensajeConfirmacion.HideMensajeConfirmacion" );
            // Logs out through the GUIManager dialog so the invitee can sign in on the same app.
            Tocar( "Managers/GUIManager", "GUIManager.ShowCerrarSesion" );
            Tocar( D + "cerrarSesion", "DescartarCambios.CerrarSesionConfirm" );
            Esperar();
            Entrar( bea, "secreto1" );
            // The longer wait covers the login and the loading of the shared-invitations dialog.
            Esperar( 2 );
            Assert.Contains( "ventanaAgendasCompartidas/_panel/AgendaCompartida(Clone)/_nombre = Juntas", Pantalla_ );
            // AceparAgenda opens the accept dialog, which names the sharing account's e-mail.
            Tocar( D + "ventanaAgendasCompartidas/_panel/AgendaCompartida(Clone)", "GUIAgendaCompartida.AceparAgenda" );
            Assert.Contains( "El usuario " + ana + " ha compartido esta agenda contigo.", Pantalla_ );
            Tocar( D + "aceptarAgenda", "AceptarAgendaCompartida.Aceptar" );
            // Her row tapped again before the answer: the invitation is no longer pending.
            Tocar( D + "ventanaAgendasCompartidas/_panel/AgendaCompartida(Clone)", "GUIAgendaCompartida.AceparAgenda" );
            Assert.Contains( "Esta invitación ya no está pendiente.", Pantalla_ );
            // This wait lets the accept reply arrive after the second tap was refused.
            Esperar();

            Assert.Equal( "aceptada", Servidor.AgendasCompartidas.Single( c => c.IdAgenda == agenda.Id ).Estado );
            // The invitations dialog closes once its only invitation is accepted.
            Assert.DoesNotContain( "Diálogo ventanaAgendasCompartidas", Pantalla_ );
            Menu( Vista.CompartidosAgenda );
            Assert.Contains( "CompartidosAgenda/_panelFilas/Agenda(Clone)/_nombre = Juntas", Pantalla_ );
        }

        [Fact]
        public void TutorialesSeCreanDesdeMisAgendasSirvenDePlantillaYSeBorran()
        {
            string email = NuevaCuenta();
            // Two tasks let the copy's task count be compared with the template's.
            NuevaAgenda( "Modelo de música", 2 );
            Guardar();
            Tocar( D + "mensajeConfirmacion", "MensajeConfirmacion.HideMensajeConfirmacion" );
            var modelo = AgendaDe( email, "Modelo de música" );

            // One of my agendas becomes a tutorial; the list shows it.
            Menu( Vista.Tutoriales );
            // This opens the list of the account's own agendas, takes its row and confirms it as a
            // tutorial. The server flag and the list row are checked after.
            Tocar( V + "Tutoriales", "VistaListaTutoriales.ShowAgendasToTutorial" );
            Esperar();
            Tocar( D + "agendaToTutorial/_panel/AgendaTutorial(Clone)", "GUIAgendaTutorial.AddAgendaToTutorial" );
            Tocar( D + "aceptarAgendaTutorial", "AceptarAgendaTutorial.CreateTutorial" );
            Esperar();
            Assert.True( modelo.Tutorial );
            Assert.Equal( Vista.Tutoriales, GM.VistaActual );
            // Contains matches a prefix here, so the full "Modelo de música" row satisfies it.
            Assert.Contains( "AgendaTutorial(Clone)/_nombre = Modelo", Pantalla_ );
            // The search text has no accent yet must still find "música"; the two-second wait
            // covers the search.
            Escribir( P + "Buscador/texto", "musica" );
            Esperar( 2 );
            Assert.Contains( "AgendaTutorial(Clone)/_nombre = Modelo de música", Pantalla_ );

            // The template opens the editor filled with its tasks and is saved as a new agenda.
            Tocar( "Managers/GUIManager", "GUIManager.ShowSelectCreacion" );
            Tocar( D + "selectCreacion", "SelectCreacion.Plantilla" );
            Esperar();
            string fila = V + "Historias/_menuElements1/AgendaHistoria(Clone)";
            // The rows are walked until the one for the template is found: the unsuffixed first
            // clone, then "[1]", "[2]" and on. If the template is the third row, fila ends as
            // "...AgendaHistoria(Clone)[2]".
            for ( int i = 0; TallaRen.Host.Escena.Buscar( fila ).GetComponent<GUIAgendaTutorial>().Agenda._Id != modelo.Id; i++ )
                fila = V + "Historias/_menuElements1/AgendaHistoria(Clone)[" + ( i + 1 ) + "]";
            // Selecting a template row opens the editor filled with its tasks.
            Tocar( fila, "GUIAgenda.SelectAgendaHistorial" );
            Esperar();
            Assert.Equal( Vista.CrearAgenda, GM.VistaActual );
            // The new name lets AgendaDe find the copy apart from the template.
            Escribir( Barra + "/_nombre", "Copia" );
            Guardar();
            var copia = AgendaDe( email, "Copia" );
            // A distinct Id and two tasks on each agenda show the template was copied, not moved
            // or emptied.
            Assert.NotEqual( modelo.Id, copia.Id );
            Assert.Equal( 2, Servidor.Tareas.Count( t => t.IdAgenda == copia.Id ) );
            Assert.Equal( 2, Servidor.Tareas.Count( t => t.IdAgenda == modelo.Id ) );

            // Deleting the tutorial.
            Tocar( D + "mensajeConfirmacion", "MensajeConfirmacion.HideMensajeConfirmacion" );
            Menu( Vista.Tutoriales );
            fila = V + "Tutoriales/_menuElements1/AgendaTutorial(Clone)";
            // Same walk as above, this time over the tutorial list.
            for ( int i = 0; TallaRen.Host.Escena.Buscar( fila ).GetComponent<GUIAgendaTutorial>().Agenda._Id != modelo.Id; i++ )
                fila = V + "Tutoriales/_menuElements1/AgendaTutorial(Clone)[" + ( i + 1 ) + "]";
            // Removal needs the row's remove button and then the deleteAgendaTutorial
            // confirmation. Afterwards the agenda's Tutorial flag is cleared and the view stays
            // Tutoriales.
            Tocar( fila, "GUIAgendaTutorial.RemoveAgendaTutorial" );
            Tocar( D + "deleteAgendaTutorial", "EliminarAgendaTutorial.EliminiarTutorial" );
            Esperar();
            Assert.False( modelo.Tutorial );
            Assert.Equal( Vista.Tutoriales, GM.VistaActual );
        }

        [Fact]
        public void VolverConCambiosPreguntaYDescartarNoGuarda()
        {
            string email = NuevaCuenta();
            Menu( Vista.HistorialAgenda );
            NuevaAgenda( "Borrador", 1 );
            // The unsaved task makes Volver ask through backMessage instead of leaving.
            Tocar( Barra, "BarraInferior.Volver" );
            Assert.Contains( "Diálogo backMessage", Pantalla_ );
            // VolverCancel keeps the editor and its task as they were.
            Tocar( D + "backMessage", "DescartarCambios.VolverCancel" );
            Assert.Equal( Vista.CrearAgenda, GM.VistaActual );
            Assert.Contains( "_panelTareas/Tarea(Clone)", Pantalla_ );

            Tocar( Barra, "BarraInferior.Volver" );
            // VolverConfirm discards the draft. Nothing reaches the server, and the editor opens
            // empty next time.
            Tocar( D + "backMessage", "DescartarCambios.VolverConfirm" );
            Esperar();
            Assert.Equal( Vista.HistorialAgenda, GM.VistaActual );
            Assert.DoesNotContain( Servidor.Agendas, a => a.Creador == email );
            Menu( Vista.CrearAgenda );
            Assert.DoesNotContain( "_panelTareas/Tarea(Clone)", Pantalla_ );
        }
    }
}
