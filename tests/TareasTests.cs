// The task-list jobs: browse, favourites, archive, share toggles, edit a task, edit a stored task's subtasks.
using System;
using System.Linq;
using TallaRen;
using TallaRen.GUI;
using STarea = TallaRen.Server.Tarea;
using SSubtarea = TallaRen.Server.Subtarea;
using UnityEngine;
using Xunit;

namespace TallaRen.Tests
{
    /// <summary>
    /// UI tests for the task views. Each test logs into a fresh account and seeds tasks straight
    /// into Servidor's lists. It then works the screen through the scene paths and handler names
    /// given to Tocar and Escribir, and checks two things: the rows shown and the stored Servidor
    /// objects. Changes made on screen reach those stored objects only after BarraInferior.Confirm.
    /// </summary>
    public class TareasTests : PruebaApp
    {
        /// <summary>
        /// Path prefixes into the main screen. Abrir appends a Vista value's name to Menu, so each
        /// side-menu entry must be named exactly like its enum member.
        /// </summary>
        const string Vistas = "UIRoot/Pantallas/Principal/Vistas/", Menu = "UIRoot/Pantallas/Principal/MenuLateral/";
        public TareasTests( AppFixture f ) : base( f ) { }

        /// <summary>
        /// Seeds one task, with an optional run of subtasks, owned by creador. Every seeded task
        /// runs from 09:30:00 to 10:00:00. FechaCreacion lies diasAtras days before now, so a task
        /// seeded with 3 is older than one seeded with 0. With subtareas = 3, it adds subtasks
        /// "Paso 1", "Paso 2" and "Paso 3" with Orden 0, 1 and 2.
        /// </summary>
        static STarea Sembrar( string creador, string nombre, int diasAtras, bool favorito = false, int subtareas = 0 )
        {
            // Orden is read before the Add, so it equals the number of tasks already stored. That
            // count includes tasks from every earlier test, so a task seeded after another always
            // gets the higher Orden.
            STarea t = new STarea { Id = Servidor.NuevoId(), Nombre = nombre, Creador = creador, Favorito = favorito,
                HoraInicio = "09:30:00", HoraFin = "10:00:00", FechaCreacion = DateTime.Now.AddDays( -diasAtras ), Orden = Servidor.Tareas.Count };
            Servidor.Tareas.Add( t );
            for ( int i = 0; i < subtareas; i++ )
                Servidor.Subtareas.Add( new SSubtarea { Id = Servidor.NuevoId(), IdTarea = t.Id, Orden = i, Nombre = "Paso " + ( i + 1 ), Creador = creador } );
            return t;
        }

        /// <summary>
        /// Filas has no index, so it names the first row path as it appears in Pantalla_ entries.
        /// </summary>
        const string Historial = Vistas + "HistorialTareas", Filas = Historial + "/_landscape/Tarea(Clone)", Barra = "UIRoot/Pantallas/Principal/BarraInferior";

        /// <summary>The rows of a list view, top to bottom: name, start, end.</summary>
        static string[] Nombres( string vista = Historial )
        {
            // Reads GUITarea components under the view's _landscape node in hierarchy order. Only
            // rows built for the current list and filter are counted.
            return TallaRen.Host.Escena.Buscar( vista + "/_landscape" ).GetComponentsInChildren<GUITarea>().Select( g => g._Nombre.text ).ToArray();
        }

        /// <summary>
        /// Turns a row name into the indexed clone path that Tocar and Buscar expect. Two rows with
        /// the same name resolve to the first one.
        /// </summary>
        static string Fila( string nombre, string vista = Historial )
        {
            var filas = TallaRen.Host.Escena.Buscar( vista + "/_landscape" ).GetComponentsInChildren<GUITarea>().ToList();
            // When no row has that name, FindIndex gives -1 and the path ends in "[-1]".
            return vista + "/_landscape/Tarea(Clone)[" + filas.FindIndex( g => g._Nombre.text == nombre ) + "]";
        }

        /// <summary>
        /// Opens a view from the side menu and waits for its list to load. The seeded tasks must
        /// therefore be in place before this is called.
        /// </summary>
        static void Abrir( Vista vista )
        {
            Tocar( Menu + vista, "MenuElement.CambioVista" );
            Esperar();
        }

        [Fact]
        public void ListasDeTareasFiltradas()
        {
            string email = NuevaCuenta();
            // Positions in the agendas follow the seed order (oldest first), so only newest-first passes.
            Sembrar( email, "Lavarse los dientes", 3, true );
            Sembrar( email, "Desayunar", 1, true, 2 );
            // Archivada is set after seeding but before the list loads, so this task is still left
            // out.
            Sembrar( email, "Lavar la ropa", 0 ).Archivada = true;
            Sembrar( email, "Recoger la habitación", 0 );
            // This task belongs to another account and is shared, so it may appear only under
            // CompartidosTarea.
            Sembrar( NuevoEmail( "otro" ), "Peinarse", 2 ).Compartido = true;

            Abrir( Vista.HistorialTareas );
            // The list is ordered newest first by creation date: "Recoger" (0 days), then
            // "Desayunar" (1), then "Lavarse" (3). The archived task and the other account's task
            // are both left out.
            Assert.Equal( new[] { "Recoger la habitación", "Desayunar", "Lavarse los dientes" }, Nombres() );
            // The stored "09:30:00" is shown with its seconds dropped.
            Assert.Contains( Filas + "/_horaInicio = 09:30", Pantalla_ );
            Assert.Equal( "Historial Tareas", GM.GetVistaController( Vista.HistorialTareas ).BarraInferior.GetComponent<BarraInferior>().Nombre );

            // The query is upper case and has no accent, yet it matches "habitación". Filtering is
            // therefore case-insensitive and accent-insensitive.
            Escribir( "UIRoot/Pantallas/Principal/Buscador/texto", "HABITACION" );
            Esperar( 2 );
            Assert.Equal( new[] { "Recoger la habitación" }, Nombres() );
            // An empty query brings back every unarchived task of the account.
            Escribir( "UIRoot/Pantallas/Principal/Buscador/texto", "" );
            Esperar( 2 );
            Assert.Equal( 3, Nombres().Length );

            Abrir( Vista.FavoritosTareas );
            // Only the two tasks seeded with favorito = true are listed, still newest first.
            Assert.Equal( new[] { "Desayunar", "Lavarse los dientes" }, Nombres( Vistas + "FavoritosTareas" ) );
            // The row's favourite state comes from the stored flag, not from a tap.
            Assert.True( TallaRen.Host.Escena.Buscar( Fila( "Desayunar", Vistas + "FavoritosTareas" ) ).GetComponent<GUITarea>().IsFavorito );
            Abrir( Vista.CompartidosTarea );
            Assert.Equal( new[] { "Peinarse" }, Nombres( Vistas + "CompartidosTarea" ) );
        }

        [Fact]
        public void MarcarFavoritaAlConfirmarYRevertirAlCancelarOVolver()
        {
            string email = NuevaCuenta();
            STarea t = Sembrar( email, "Desayunar", 1 );
            Abrir( Vista.HistorialTareas );

            // Tapping the star changes only the row. t.Favorito stays false until Confirm.
            Tocar( Fila( "Desayunar" ), "GUITarea.Favorite" );
            // This reference is kept so the asserts below read the same row object after each
            // dialog.
            GUITarea fila = TallaRen.Host.Escena.Buscar( Fila( "Desayunar" ) ).GetComponent<GUITarea>();
            Assert.True( fila.IsFavorito );
            Tocar( Barra, "BarraInferior.ShowCancel" );
            // Confirming the cancel dialog throws away the pending star.
            Tocar( "UIRoot/Dialogos/cancelMessage", "DescartarCambios.Confirm" );
            Assert.False( fila.IsFavorito );

            Tocar( Fila( "Desayunar" ), "GUITarea.Favorite" );
            Tocar( Barra, "BarraInferior.Volver" );
            // Leaving through Volver and confirming the back dialog also throws it away, and
            // nothing is written to the stored task.
            Tocar( "UIRoot/Dialogos/backMessage", "DescartarCambios.VolverConfirm" );
            Assert.False( fila.IsFavorito );
            Assert.False( t.Favorito );

            // The view is opened again because Volver left it.
            Abrir( Vista.HistorialTareas );
            Tocar( Fila( "Desayunar" ), "GUITarea.Favorite" );
            // Only Confirm writes the pending favourite to the stored task, which then appears in
            // FavoritosTareas.
            Tocar( Barra, "BarraInferior.Confirm" );
            Esperar();
            Assert.True( t.Favorito );
            Abrir( Vista.FavoritosTareas );
            Assert.Equal( new[] { "Desayunar" }, Nombres( Vistas + "FavoritosTareas" ) );
        }

        [Fact]
        public void ArchivarTareas()
        {
            string email = NuevaCuenta();
            STarea t = Sembrar( email, "Desayunar", 1 );
            Sembrar( email, "Vestirse", 0 );
            Abrir( Vista.HistorialTareas );

            // With a name filter the list has fewer rows than tasks; the tapped row goes.
            Escribir( "UIRoot/Pantallas/Principal/Buscador/texto", "desayunar" );
            Esperar( 2 );
            Tocar( Fila( "Desayunar" ), "GUITarea.Archivar" );
            Esperar( 0.1f );
            // The row goes at once, before Confirm stores anything.
            Assert.Empty( Nombres() );
            Tocar( Barra, "BarraInferior.Confirm" );
            Esperar();
            Assert.True( t.Archivada );
            // The confirmation message about archived tasks is shown after Confirm.
            Assert.Contains( "Tareas archivadas", Pantalla_ );
            // Clearing the filter shows that only the unarchived "Vestirse" is left.
            Escribir( "UIRoot/Pantallas/Principal/Buscador/texto", "" );
            Esperar( 2 );
            Assert.Equal( new[] { "Vestirse" }, Nombres() );
        }

        const string Editar = "UIRoot/Dialogos/editTarea";

        [Fact]
        public void EditarTareaConHoraFinCorregida()
        {
            string email = NuevaCuenta();
            STarea t = Sembrar( email, "Desayunar", 1 );
            Abrir( Vista.HistorialTareas );

            Tocar( Fila( "Desayunar" ), "GUITarea.Editar" );
            Tocar( "UIRoot/Dialogos/ventanaSelectEdicion", "VentanaSeleccionEdicion.EditTarea" );
            Esperar( 0.1f );
            // The start-hour input opens loaded from the stored start time, 09.
            Assert.Contains( Editar + "/horaInicio = [09]", Pantalla_ );
            Escribir( Editar + "/_nombre", "Desayunar fruta" );
            // This step takes the start hour from 09 to 10. Together with minute 45, the start
            // becomes 10:45.
            Tocar( Editar, "EditarTarea.AumentarHoraInicio" );
            Escribir( Editar + "/minutoInicio", "45" );
            // An end hour of 08 falls before the 10:45 start. The asserts below expect the end to
            // be saved equal to the start, "10:45:00".
            Escribir( Editar + "/horaFin", "08" );
            Tocar( Editar, "EditarTarea.SelectPictogram" );
            Tocar( "UIRoot/Dialogos/ventanaSelectImagen", "VentanaSeleccionEdicion.SelectPictograma" );
            Esperar( 0.1f );
            Escribir( "UIRoot/Pantallas/SeleccionPictograma/_busquedaLand", "agua" );
            Tocar( "UIRoot/Pantallas/SeleccionPictograma", "PantallaSeleccionPic.GetPictogramas" );
            Esperar();
            // Selects the first pictogram of the "agua" search results.
            Tocar( "UIRoot/Pantallas/SeleccionPictograma", "PantallaSeleccionPic.SelectPictograma", "0" );
            Tocar( "UIRoot/Pantallas/SeleccionPictograma", "PantallaSeleccionPic.Confirmar" );
            Esperar( 0.1f );
            Tocar( Editar, "EditarTarea.Confirmar" );
            Esperar();
            Assert.EndsWith( "/pictogramas/agua.png", t.Pictograma );
            Assert.Equal( "Desayunar fruta", t.Nombre );
            Assert.Equal( "10:45:00", t.HoraInicio );
            Assert.Equal( "10:45:00", t.HoraFin );
            Assert.Contains( "La tarea fue actualizada correctamente", Pantalla_ );
            // The list row is rebuilt with the new end time.
            Assert.Contains( Filas + "/_horaFin = 10:45", Pantalla_ );

            // A second edit: the end-minute input still holds "00" from the first one's reset; the typed 00 is saved.
            Tocar( Fila( "Desayunar fruta" ), "GUITarea.Editar" );
            Tocar( "UIRoot/Dialogos/ventanaSelectEdicion", "VentanaSeleccionEdicion.EditTarea" );
            Esperar( 0.1f );
            Escribir( Editar + "/horaFin", "11" );
            Escribir( Editar + "/minutoFin", "00" );
            Tocar( Editar, "EditarTarea.Confirmar" );
            Esperar();
            // The end time is built from both inputs: 11 and 00 give "11:00:00".
            Assert.Equal( "11:00:00", t.HoraFin );
        }

        /// <summary>
        /// Subtareas without an index points to the first step tile. EditarSub is the step edit
        /// dialog.
        /// </summary>
        const string Subtareas = Vistas + "SubtareasHoy/_panelLandscape/Subtarea(Clone)", EditarSub = "UIRoot/Dialogos/editSubtarea";

        /// <summary>Opens the subtasks of the stored task from its row: edit button, then "subtasks".</summary>
        static VistaSubtareasHoy AbrirSubtareas( string tarea )
        {
            // The step view opens from the row's edit button and the edition chooser. The cast
            // expects the SubtareasHoy controller to be a VistaSubtareasHoy.
            Tocar( Fila( tarea ), "GUITarea.Editar" );
            Tocar( "UIRoot/Dialogos/ventanaSelectEdicion", "VentanaSeleccionEdicion.EditSubtarea" );
            Esperar();
            return ( VistaSubtareasHoy )GM.GetVistaController( Vista.SubtareasHoy );
        }

        /// <summary>The names of the shown step tiles, left to right.</summary>
        static string[] Pasos()
        {
            // Same reading as Nombres, but for GUISubtarea tiles in the landscape panel.
            return TallaRen.Host.Escena.Buscar( Vistas + "SubtareasHoy/_panelLandscape" ).GetComponentsInChildren<GUISubtarea>().Select( g => g._Nombre.text ).ToArray();
        }

        [Fact]
        public void EditarAnadirYBorrarSubtareasDeUnaTareaGuardada()
        {
            string email = NuevaCuenta();
            // The seeded steps are "Paso 1" to "Paso 3". Only the third gets a stored picture, so
            // the keep-picture case below has something to keep.
            STarea t = Sembrar( email, "Desayunar", 1, false, 3 );
            Servidor.SubtareasDe( t.Id )[ 2 ].Pictograma = Manager<NetworkManager>.Instance.MainUrl + ":5000/pictogramas/agua.png";
            Abrir( Vista.HistorialTareas );
            VistaSubtareasHoy vista = AbrirSubtareas( "Desayunar" );
            Assert.Equal( Vista.SubtareasHoy, GM.VistaActual );
            // Opening steps this way puts the view in edit mode.
            Assert.True( vista.IsModoEdicionActivated );

            // Index 1 is "Paso 2". It is renamed and given a picture from the bank.
            Tocar( Subtareas + "[1]", "GUISubtarea.BotonPulsado" );
            Esperar( 0.1f );
            Escribir( EditarSub + "/_nombre", "Untar tostada" );
            Tocar( EditarSub, "EditarTarea.SelectPictogram" );
            // Picks the "comer" pictogram from the bank, using the helper in AgendasTests.
            AgendasTests.PictogramaDelBanco( "comer" );
            Tocar( EditarSub, "EditarTarea.Confirmar" );
            Esperar();
            Assert.Equal( "Untar tostada", Servidor.SubtareasDe( t.Id )[ 1 ].Nombre );
            Assert.EndsWith( "/pictogramas/comer.png", Servidor.SubtareasDe( t.Id )[ 1 ].Pictograma );
            Assert.Contains( Subtareas + "/_nombre = [Untar tostada]", Pantalla_ );
            // A rename without a new picture keeps the stored one.
            Tocar( Subtareas + "[2]", "GUISubtarea.BotonPulsado" );
            Esperar( 0.1f );
            Escribir( EditarSub + "/_nombre", "Fregar" );
            Tocar( EditarSub, "EditarTarea.Confirmar" );
            Esperar();
            Assert.EndsWith( "/pictogramas/agua.png", Servidor.SubtareasDe( t.Id )[ 2 ].Pictograma );

            // The new step is added after the existing ones, so "Recoger" is stored last.
            Tocar( Vistas + "SubtareasHoy", "VistaSubtareasHoy.ShowCrearSubTarea" );
            Escribir( EditarSub + "/_nombre", "Recoger" );
            Tocar( EditarSub, "EditarTarea.Confirmar" );
            Esperar();
            // Removing "Paso 1" and confirming leaves the three names below, in the same order.
            Tocar( Subtareas + "[0]", "GUISubtarea.Remove" );
            Tocar( Barra, "BarraInferior.Confirm" );
            Esperar();
            Assert.Equal( new[] { "Untar tostada", "Fregar", "Recoger" }, Servidor.SubtareasDe( t.Id ).Select( x => x.Nombre ).ToArray() );
            Assert.DoesNotContain( "Diálogo errorGenerico", Pantalla_ );

            // Volver on the list, and then a reopening, show the saved steps; a removal takes the tapped step, a second one too.
            foreach ( string[] quedan in new[] { new[] { "Untar tostada", "Recoger" }, new[] { "Untar tostada" } } )
            {
                // In the first round, Volver from the list returns to the step view. In the second
                // round, the view is reopened from the history.
                if ( quedan.Length > 1 )
                    Tocar( Barra, "BarraInferior.Volver" );
                else
                {
                    Abrir( Vista.HistorialTareas );
                    AbrirSubtareas( "Desayunar" );
                }
                Esperar();
                // Either way, the tiles shown must match the stored steps.
                Assert.Equal( Servidor.SubtareasDe( t.Id ).Select( x => x.Nombre ), Pasos() );
                // Removing index 1 takes "Fregar" in the first round and "Recoger" in the second.
                Tocar( Subtareas + "[1]", "GUISubtarea.Remove" );
                Tocar( Barra, "BarraInferior.Confirm" );
                Esperar();
                Assert.Equal( quedan, Servidor.SubtareasDe( t.Id ).Select( x => x.Nombre ) );
            }

            // A removal discarded on the way back leaves the stored steps for the next opening.
            Abrir( Vista.HistorialTareas );
            AbrirSubtareas( "Desayunar" );
            // The removal is pending only. The back dialog discards it, so the reopened view still
            // shows "Untar tostada".
            Tocar( Subtareas + "[0]", "GUISubtarea.Remove" );
            Tocar( Barra, "BarraInferior.Volver" );
            Tocar( "UIRoot/Dialogos/backMessage", "DescartarCambios.VolverConfirm" );
            AbrirSubtareas( "Desayunar" );
            Assert.Equal( new[] { "Untar tostada" }, Pasos() );
        }

        [Fact]
        public void UnPasoAnadidoAUnaTareaSinPasosSeVeAlReabrirla()
        {
            string email = NuevaCuenta();
            Sembrar( email, "Peinarse", 1 );
            Abrir( Vista.HistorialTareas );
            AbrirSubtareas( "Peinarse" );
            Tocar( Vistas + "SubtareasHoy", "VistaSubtareasHoy.ShowCrearSubTarea" );
            // The add button moves on past the new step.
            Assert.True( TallaRen.Host.Escena.Buscar( Vistas + "SubtareasHoy/_nuevaTareaLand" ).transform.localPosition.x > TallaRen.Host.Escena.Buscar( Subtareas ).transform.localPosition.x );
            Escribir( EditarSub + "/_nombre", "Cepillo" );
            Tocar( EditarSub, "EditarTarea.Confirmar" );
            // The dialog's Confirmar alone does not store the step; the bar's Confirm does.
            Tocar( Barra, "BarraInferior.Confirm" );
            Esperar();
            Abrir( Vista.HistorialTareas );
            AbrirSubtareas( "Peinarse" );
            Assert.Equal( new[] { "Cepillo" }, Pasos() );
        }

        [Fact]
        public void ReordenarSubtareasAlSoltar()
        {
            string email = NuevaCuenta();
            STarea t = Sembrar( email, "Desayunar", 1, false, 3 );
            Abrir( Vista.HistorialTareas );
            AbrirSubtareas( "Desayunar" );

            // Press and hold the first tile, drag it onto the third slot and drop it.
            Tocar( Subtareas + "[0]", "UIDragDropItemNew.FachadaOnPress", "true" );
            Esperar();
            Tocar( Subtareas + "[0]", "UIDragDropItemNew.FachadaOnDrag", "600,0" );
            Esperar( 0.2f );
            Tocar( Subtareas + "[0]", "UIDragDropItemNew.FachadaOnDragEnd" );
            Tocar( Barra, "BarraInferior.Confirm" );
            Esperar();
            // The stored order now follows the drop: the moved step comes last.
            Assert.Equal( new[] { "Paso 2", "Paso 3", "Paso 1" }, Servidor.SubtareasDe( t.Id ).Select( x => x.Nombre ).ToArray() );
            // Confirm on the step view returns to the task list.
            Assert.Equal( Vista.HistorialTareas, GM.VistaActual );
            // Volver from the list shows the step view again, already in the new order. Reopening
            // it from the history gives the same order.
            Tocar( Barra, "BarraInferior.Volver" );
            Esperar();
            Assert.Equal( new[] { "Paso 2", "Paso 3", "Paso 1" }, Pasos() );
            Abrir( Vista.HistorialTareas );
            AbrirSubtareas( "Desayunar" );
            Assert.Equal( new[] { "Paso 2", "Paso 3", "Paso 1" }, Pasos() );
        }

        [Fact]
        public void CompartirSoloQuedaPendienteYSeDeshaceAlCancelar()
        {
            string email = NuevaCuenta();
            STarea t = Sembrar( email, "Desayunar", 1 );
            Abrir( Vista.HistorialTareas );
            GUITarea fila = TallaRen.Host.Escena.Buscar( Fila( "Desayunar" ) ).GetComponent<GUITarea>();
            // The row's share object starts hidden for a task that is not shared.
            Assert.False( fila.Compartir.activeSelf );

            Tocar( Fila( "Desayunar" ), "GUITarea.Share" );
            Assert.True( fila.IsCompartido );
            // Confirm leaves the share pending: the stored Compartido is still false.
            Tocar( Barra, "BarraInferior.Confirm" );
            Esperar();
            Assert.False( t.Compartido );
            Tocar( Barra, "BarraInferior.ShowCancel" );
            Tocar( "UIRoot/Dialogos/cancelMessage", "DescartarCambios.Confirm" );
            // Cancelling clears the pending share from the row.
            Assert.False( fila.IsCompartido );
        }

        [Fact]
        public void TareasConElMismoOrdenSeListanEnElOrdenRecibido()
        {
            NuevaCuenta();
            string otro = NuevoEmail( "otro" );
            // Only these two are shared while the list loads (the other tests' shared tasks are set aside).
            var otras = Servidor.Tareas.Where( t => t.Compartido && !t.Archivada ).ToList();
            otras.ForEach( t => t.Archivada = true );
            STarea a = Sembrar( otro, "Merendar", 0 ), b = Sembrar( otro, "Cenar", 0 );
            a.Compartido = b.Compartido = true;
            // With both tasks at the same Orden, only their order of arrival can decide the
            // result. "Merendar" was seeded first, so it is expected first.
            b.Orden = a.Orden;
            try
            {
                Abrir( Vista.CompartidosTarea );
                Assert.Equal( new[] { "Merendar", "Cenar" }, Nombres( Vistas + "CompartidosTarea" ) );
            }
            finally
            {
                // Restores the tasks this test archived and archives its own two, so later tests
                // see the shared list as it was before.
                otras.ForEach( t => t.Archivada = false );
                a.Archivada = b.Archivada = true;
            }
        }
    }
}
