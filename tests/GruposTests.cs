// The group jobs: create a group from ticked users, list my groups, see, add and remove members, delete groups,
// and their error paths (the server's refusal, cancel and back restoring the rows).
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using TallaRen.GUI;
using TallaRen.Host;
using UnityEngine;
using Xunit;
using GrupoServidor = TallaRen.Server.Grupo;

namespace TallaRen.Tests
{
    /// <summary>
    /// Drives the running app through scene paths and named tap handlers against an in-process
    /// server store, then checks both the screen text and the store's group list. Each test calls
    /// Preparar first, because it sets _tutor and _alumnos, which Grupo and every member assertion
    /// read. Groups are either made through the app or put straight into Servidor.Grupos under its
    /// lock, and AbrirGrupos then shows them. Steps that reach the server are followed by Esperar
    /// before any check on the store or on a result dialog. Checks on hidden rows and on progress
    /// text run right after the tap, while the request is still pending.
    /// </summary>
    public class GruposTests : PruebaApp
    {
        /// <summary>
        /// Scene path prefixes. The row paths name the Usuario(Clone) and Grupo(Clone) objects the
        /// lists spawn, and a suffix such as "[2]" is added to reach one row of several.
        /// </summary>
        const string Vistas = "UIRoot/Pantallas/Principal/Vistas/";
        const string Barra = "UIRoot/Pantallas/Principal/BarraInferior";
        const string Menu = "UIRoot/Pantallas/Principal/MenuLateral/";
        const string FilaUsuario = Vistas + "ListaUsuarios/_menuElements3/Usuario(Clone)";
        const string FilaGrupo = Vistas + "Grupos/_menuElements1/Grupo(Clone)";

        /// <summary>
        /// _tutor holds the tutor's e-mail and _alumnos the pupils' e-mails in the order Arias,
        /// Blanco, Cano. Both stay null until Preparar runs.
        /// </summary>
        string _tutor;
        string[] _alumnos;

        public GruposTests( AppFixture f ) : base( f ) { }

        /// <summary>A type-1 tutor and three pupils (Arias, Blanco, Cano) of an entity of their own, registered
        /// through the server's register route; the tutor logs in through the app.</summary>
        void Preparar()
        {
            // The entity name is built from a fresh NuevoEmail value, so each test gets a centre
            // of its own that only the users registered below share.
            string entidad = "Centro " + NuevoEmail( "" );
            _tutor = RegistrarEnServidor( "Tutor educador", "Ana", "López", entidad );
            // ToArray runs the lazy Select at once and in order, so _alumnos[0], [1] and [2] are
            // Arias, Blanco and Cano.
            _alumnos = new[] { "Arias", "Blanco", "Cano" }.Select( a => RegistrarEnServidor( "Usuario", "Alumno", a, entidad ) ).ToArray();
            Entrar( _tutor, "secreto1" );
        }

        /// <summary>
        /// Posts the register form to the server named by the TALLAREN_SERVER environment variable
        /// and fails the test unless the reply contains OK. It returns the fresh e-mail built from
        /// the lower-cased surname, which Entrar later uses as the login.
        /// </summary>
        static string RegistrarEnServidor( string tipo, string nombre, string apellidos, string entidad )
        {
            string email = NuevoEmail( apellidos.ToLowerInvariant() );
            var datos = new Dictionary<string, string> { ["tipo_usuario"] = tipo, ["nombre"] = nombre, ["apellidos"] = apellidos,
                ["email"] = email, ["password"] = "secreto1", ["entidad"] = entidad };
            // Each .Result blocks, first on the request and then on reading the body, so the
            // account exists before the method returns. The client is disposed after this one
            // call.
            using ( HttpClient http = new HttpClient() )
                Assert.Contains( "OK", http.PostAsync( System.Environment.GetEnvironmentVariable( "TALLAREN_SERVER" ) + "/cgi-bin/registro",
                    new FormUrlEncodedContent( datos ) ).Result.Content.ReadAsStringAsync().Result );
            return email;
        }

        /// <summary>A group of the tutor on the server, with these members.</summary>
        GrupoServidor Grupo( string nombre, params string[] miembros )
        {
            // Locking Servidor.Sync makes taking the id, filling the members and inserting the
            // group one step for any other code that locks it. Creador is _tutor, so Preparar must
            // have run first.
            lock ( Servidor.Sync )
            {
                GrupoServidor g = new GrupoServidor { Id = Servidor.NuevoId(), Nombre = nombre, Creador = _tutor };
                // Members keep the order given, which later Assert.Equal checks compare element by
                // element.
                g.Miembros.AddRange( miembros );
                Servidor.Grupos.Add( g );
                return g;
            }
        }

        static void AbrirGrupos()
        {
            Tocar( Menu + "Grupos", "MenuElement.CambioVista" );
            Esperar();
        }

        /// <summary>
        /// activeSelf reads only the object's own flag, so a row hidden for deletion reads false
        /// even while its list stays active.
        /// </summary>
        static bool Activo( string ruta ) { return Escena.Buscar( ruta ).activeSelf; }

        [Fact]
        public void CrearGrupoConLosUsuariosMarcados()
        {
            Preparar();
            Tocar( Menu + "ListaUsuarios", "MenuElement.CambioVista" );
            Esperar();

            // With one user ticked, the create-group sprite stays disabled; it turns on only once
            // a second user is ticked.
            Tocar( FilaUsuario + "[0]", "UIUsuario.Select" );
            Assert.False( Escena.Buscar( Barra + "/_crearGrupo" ).GetComponent<UISprite>().enabled );
            Tocar( FilaUsuario + "[2]", "UIUsuario.Select" );
            Assert.True( Escena.Buscar( Barra + "/_crearGrupo" ).GetComponent<UISprite>().enabled );
            Tocar( Barra, "BarraInferior.ShowCreateGroup" );
            Escribir( "UIRoot/Dialogos/createGroup/_nombreGrupo", "Mañanas" );
            Tocar( "UIRoot/Dialogos/createGroup", "CreateGroup.Confirm" );
            Assert.Contains( "Creando grupo", Pantalla_ );
            Esperar();

            Assert.Contains( "_title = Grupo creado", Pantalla_ );
            Assert.Contains( "_grupo = Mañanas", Pantalla_ );
            // Assert.Single fails if the confirm made no group or more than one. The members must
            // be exactly _alumnos[0] and _alumnos[2], in that order, matching the ticked rows 0
            // and 2.
            GrupoServidor g = Assert.Single( Servidor.Grupos, x => x.Creador == _tutor );
            Assert.Equal( "Mañanas", g.Nombre );
            Assert.Equal( new[] { _alumnos[0], _alumnos[2] }, g.Miembros );
        }

        [Fact]
        public void ListaMisGruposConSuNumeroDeUsuariosYFiltrada()
        {
            Preparar();
            Grupo( "Mañanas", _alumnos[0], _alumnos[1] );
            Grupo( "Tardes", _alumnos[2] );
            AbrirGrupos();

            // The screen text is read once, so all three checks see the same snapshot.
            string pantalla = Pantalla_;
            Assert.Equal( Vista.Grupos, GM.VistaActual );
            Assert.Contains( "Grupo(Clone)/_nombre = Mañanas", pantalla );
            Assert.Contains( "Grupo(Clone)/_numeroUsuarios = 2 usuarios", pantalla );
            Assert.Contains( "Grupo(Clone)/_numeroUsuarios = 1 usuarios", pantalla );

            // "mañ" is a lower-case, partial match for Mañanas. Esperar(2) gives the filter time
            // to act before the screen is read again, and Tardes must then be gone.
            Escribir( "UIRoot/Pantallas/Principal/Buscador/texto", "mañ" );
            Esperar( 2 );
            pantalla = Pantalla_;
            Assert.Contains( "_nombre = Mañanas", pantalla );
            Assert.DoesNotContain( "Tardes", pantalla );
        }

        [Fact]
        public void VerLosMiembrosYAnadirUsuariosAlGrupo()
        {
            Preparar();
            // The group starts with Cano (_alumnos[2]) as its only member.
            GrupoServidor g = Grupo( "Tardes", _alumnos[2] );
            AbrirGrupos();

            Tocar( FilaGrupo, "GUIGrupo.ShowGrupo" );
            Esperar();
            Assert.Equal( Vista.ListaUsuarios, GM.VistaActual );
            // The member first and ticked, the others after it and dimmed.
            Assert.Equal( "Alumno Cano", Escena.Buscar( FilaUsuario + "[0]/_nombre" ).GetComponent<UILabel>().text );
            Assert.True( Escena.Buscar( FilaUsuario + "[0]/_check" ).GetComponent<UISprite>().enabled );
            Assert.Equal( 1f, Escena.Buscar( FilaUsuario + "[0]" ).GetComponentInChildren<UILabel>().color.a );
            Assert.Equal( "Alumno Arias", Escena.Buscar( FilaUsuario + "[1]/_nombre" ).GetComponent<UILabel>().text );
            Assert.False( Escena.Buscar( FilaUsuario + "[1]/_check" ).GetComponent<UISprite>().enabled );
            Assert.Equal( 0.5f, Escena.Buscar( FilaUsuario + "[1]" ).GetComponentInChildren<UILabel>().color.a );
            // The list's add button stays hidden while the list shows a group's members.
            Assert.False( Activo( Vistas + "ListaUsuarios/_addButton" ) );

            // Tick Arias and confirm from the bottom bar.
            Tocar( FilaUsuario + "[1]", "UIUsuario.Select" );
            // The tick alone marks the view as changed; nothing is sent until the bottom bar's
            // Confirm.
            Assert.True( GM.GetVistaController( Vista.ListaUsuarios ).DataChanged );
            Tocar( Barra, "BarraInferior.Confirm" );
            Esperar();
            // Confirm stores the ticked rows in list order, Cano then Arias, and returns to Grupos
            // showing the new count.
            Assert.Equal( new[] { _alumnos[2], _alumnos[0] }, g.Miembros );
            Assert.Equal( Vista.Grupos, GM.VistaActual );
            Assert.Contains( "_numeroUsuarios = 2 usuarios", Pantalla_ );

            // Untick Cano and confirm: the group keeps only the ticked users.
            Tocar( FilaGrupo, "GUIGrupo.ShowGrupo" );
            Esperar();
            // Reopened with two members, Cano is the second row, so row 1 is the one that gets
            // unticked.
            Assert.Equal( "Alumno Cano", Escena.Buscar( FilaUsuario + "[1]/_nombre" ).GetComponent<UILabel>().text );
            Tocar( FilaUsuario + "[1]", "UIUsuario.Select" );
            Tocar( Barra, "BarraInferior.Confirm" );
            Esperar();
            Assert.Equal( new[] { _alumnos[0] }, g.Miembros );
            Assert.Contains( "_numeroUsuarios = 1 usuarios", Pantalla_ );
        }

        [Fact]
        public void EliminarGrupos()
        {
            Preparar();
            Grupo( "Mañanas", _alumnos[0] );
            Grupo( "Tardes", _alumnos[1] );
            AbrirGrupos();

            // Marking a group for deletion only hides its row; the server is untouched until
            // Confirm, as the store checks below show.
            Tocar( FilaGrupo + "[0]", "GUIGrupo.Eliminar" );
            Assert.False( Activo( FilaGrupo + "[0]" ) );
            Tocar( Barra, "BarraInferior.Confirm" );
            Assert.Contains( "Eliminando grupos", Pantalla_ );
            Esperar();

            Assert.Contains( "_title = Grupos eliminados", Pantalla_ );
            Assert.Equal( "Tardes", Assert.Single( Servidor.Grupos, x => x.Creador == _tutor ).Nombre );
            Assert.Contains( "_nombre = Tardes", Pantalla_ );
            Assert.DoesNotContain( "_nombre = Mañanas", Pantalla_ );

            // A second deletion in the same visit sends only the new one.
            Tocar( FilaGrupo + "[1]", "GUIGrupo.Eliminar" );
            Tocar( Barra, "BarraInferior.Confirm" );
            Esperar();
            Assert.Contains( "_title = Grupos eliminados", Pantalla_ );
            Assert.DoesNotContain( Servidor.Grupos, x => x.Creador == _tutor );
        }

        [Fact]
        public void CancelarYVolverDevuelvenLasFilas()
        {
            Preparar();
            Grupo( "Mañanas", _alumnos[0] );
            Grupo( "Tardes", _alumnos[1] );
            AbrirGrupos();

            // Cancel: the discard dialog's confirm restores the hidden row, nothing is sent.
            Tocar( FilaGrupo + "[0]", "GUIGrupo.Eliminar" );
            Tocar( Barra, "BarraInferior.ShowCancel" );
            Tocar( "UIRoot/Dialogos/cancelMessage", "DescartarCambios.Confirm" );
            Assert.True( Activo( FilaGrupo + "[0]" ) );
            // The tutor still has both groups on the server, so the discard sent nothing.
            Assert.Equal( 2, Servidor.Grupos.Count( x => x.Creador == _tutor ) );

            // Back: the same, leaving the view.
            Tocar( FilaGrupo + "[1]", "GUIGrupo.Eliminar" );
            Tocar( Barra, "BarraInferior.Volver" );
            Tocar( "UIRoot/Dialogos/backMessage", "DescartarCambios.VolverConfirm" );
            Assert.NotEqual( Vista.Grupos, GM.VistaActual );
            // The restored row is checked after the view has changed, through the same row path.
            Assert.True( Activo( FilaGrupo + "[1]" ) );
            Assert.Equal( 2, Servidor.Grupos.Count( x => x.Creador == _tutor ) );
        }
    }
}
