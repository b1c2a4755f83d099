// The profile and users jobs: own and other users' profiles, profile picture, a pupil's
// validation preferences, the user list, inviting a pupil, linking a relative,
// and their error paths.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using TallaRen.GUI;
using TallaRen.Host;
using TallaRen.Server;
using UnityEngine;
using Xunit;

namespace TallaRen.Tests
{
    /// <summary>
    /// Most tests seed other accounts and links straight into the server, then check what the
    /// profile and list views show and what the store holds after each dialog.
    /// </summary>
    public class PerfilTests : PruebaApp
    {
        const string Menu = "UIRoot/Pantallas/Principal/MenuLateral/";
        const string Perfil = "UIRoot/Pantallas/Principal/Vistas/Usuario";
        const string Lista = "UIRoot/Pantallas/Principal/Vistas/ListaUsuarios";
        /// <summary>
        /// Nombres and VerPerfil search only under this row container, so they find nothing
        /// elsewhere in the list view.
        /// </summary>
        const string Filas = Lista + "/_menuElements3";
        const string Dialogos = "UIRoot/Dialogos/";

        public PerfilTests( AppFixture f ) : base( f ) { }

        /// <summary>Another account, made through the server's own register route (type 4: a pupil).</summary>
        static string Cuenta( string nombre, string apellidos, string tipo = "4" )
        {
            // The e-mail comes from the lowercased first name through NuevoEmail, and the server's
            // reply is not read.
            string email = NuevoEmail( nombre.ToLowerInvariant() );
            Post( "/cgi-bin/registro", new Dictionary<string, string> { ["tipo_usuario"] = tipo, ["nombre"] = nombre, ["apellidos"] = apellidos, ["email"] = email, ["password"] = "secreto1" } );
            return email;
        }

        static string Post( string ruta, Dictionary<string, string> datos )
        {
            using HttpClient http = new HttpClient();
            // The base address comes from the TALLAREN_SERVER environment variable. The call
            // blocks on Result and answers the reply body as text.
            return http.PostAsync( System.Environment.GetEnvironmentVariable( "TALLAREN_SERVER" ) + ruta, new FormUrlEncodedContent( datos ) ).Result.Content.ReadAsStringAsync().Result;
        }

        static void Vincular( string email, string familiar, string parentesco )
        {
            lock ( Servidor.Sync )
                Servidor.Vinculos.Add( new Vinculo { Email = email, EmailFamiliar = familiar, Parentesco = parentesco } );
        }

        static string Texto( string ruta ) { return Escena.Buscar( ruta ).GetComponent<UILabel>().text; }

        static bool Activo( string ruta ) { return Escena.Buscar( ruta ).activeInHierarchy; }

        static string[] Nombres()
        {
            // The display names are returned in row order, which is the order the list shows.
            return Escena.Buscar( Filas ).GetComponentsInChildren<UIUsuario>().Select( u => u._Nombre.text ).ToArray();
        }

        static void AbrirLista()
        {
            Tocar( Menu + "ListaUsuarios", "MenuElement.CambioVistaMenuLateral" );
            Esperar();
        }

        static void VerPerfil( string nombre )
        {
            // The profile is opened by the row's shown name, so First throws if no row reads
            // exactly that name.
            Escena.Buscar( Filas ).GetComponentsInChildren<UIUsuario>().First( u => u._Nombre.text == nombre ).VerPerfil();
            Esperar();
        }

        [Fact]
        public void MiPerfilDesdeElMenuLateral()
        {
            string email = NuevaCuenta();

            Tocar( Menu + "Usuario", "MenuElement.CambioVistaMenuLateral" );
            Esperar();

            Assert.Equal( Vista.Usuario, GM.VistaActual );
            // The expected name and type are those of the account that NuevaCuenta makes with no
            // arguments.
            Assert.Equal( "Ana López", Texto( Perfil + "/_nombre" ) );
            Assert.Equal( email, Texto( Perfil + "/_email" ) );
            Assert.Equal( "Tutor educador", Texto( Perfil + "/_tipo" ) );
            Assert.Equal( "Entidad: " + Servidor.BuscarUsuario( email ).Entidad, Texto( Perfil + "/_entidad" ) );
            Assert.True( Escena.Buscar( Perfil + "/_foto" ).GetComponent<UIButton>().enabled );
            Assert.False( Activo( Perfil + "/_hoy" ) || Activo( Perfil + "/_calendario" ) || Activo( Perfil + "/_buttonFamiliar" ) || Activo( Perfil + "/_buttonPreferencias" ) );
        }

        [Fact]
        public void PerfilDeUnUsuarioYSuFamiliar()
        {
            string alumno = Cuenta( "Leo", "Zapata" );
            string email = NuevaCuenta( "Tutor familiar", "Eva" );
            Vincular( email, alumno, "Madre" );
            AbrirLista();

            VerPerfil( "Leo Zapata" );

            Assert.Equal( alumno, Texto( Perfil + "/_email" ) );
            // On another user's profile the photo button is disabled, and the pupil's controls are
            // shown.
            Assert.False( Escena.Buscar( Perfil + "/_foto" ).GetComponent<UIButton>().enabled );
            Assert.True( Activo( Perfil + "/_hoy" ) && Activo( Perfil + "/_calendario" ) && Activo( Perfil + "/_buttonPreferencias" ) );
            Assert.True( Escena.Buscar( Perfil + "/_buttonFamiliar" ).GetComponent<UIButton>().isEnabled );
            Tocar( Perfil, "VistaUsuario.ShowFamiliar" );
            // This reads the name through Pantalla_, where a label appears as its path, " = " and
            // its text.
            Assert.Contains( "ventanaShowFamiliar/_nombre = Eva López", Pantalla_ );
            Assert.Equal( email, Texto( Dialogos + "ventanaShowFamiliar/_email" ) );
            Assert.Equal( "Madre", Texto( Dialogos + "ventanaShowFamiliar/_parentesco" ) );

            // The side menu's entry brings back one's own profile.
            Tocar( Dialogos + "ventanaShowFamiliar", "VentanaShowFamiliar.Hide" );
            Tocar( Menu + "ListaUsuarios", "MenuElement.CambioVistaMenuLateral" );
            // Going through the list and back to the menu's Usuario entry replaces Leo's profile
            // with the tutor's own, as the e-mail check confirms.
            Tocar( Menu + "Usuario", "MenuElement.CambioVistaMenuLateral" );
            Esperar();
            Assert.Equal( email, Texto( Perfil + "/_email" ) );
        }

        [Fact]
        public void CambiarMiFotoDePerfil()
        {
            string email = NuevaCuenta();
            Tocar( Menu + "Usuario", "MenuElement.CambioVistaMenuLateral" );
            Esperar();
            // NuevoEmail gives the temporary file a fresh name each run.
            string fichero = Path.Combine( Path.GetTempPath(), NuevoEmail( "foto" ) + ".png" );
            Texture2D imagen = new Texture2D( 40, 30 );
            // The source is a solid red 40 by 30 PNG, so any pixel of the upload should be red.
            imagen.SetPixels( Enumerable.Repeat( Color.red, 40 * 30 ).ToArray() );
            File.WriteAllBytes( fichero, imagen.EncodeToPNG() );

            // A cancelled dialog first: the next pick uploads its own picture.
            FileBrowser.NextPick = null;
            Tocar( Perfil + "/_foto", "ImageDecoder.SelectImage" );
            FileBrowser.NextPick = fichero;
            Tocar( Perfil + "/_foto", "ImageDecoder.SelectImage" );
            Esperar( 2 );

            string nombre = System.Convert.ToHexString( MD5.HashData( Encoding.ASCII.GetBytes( email ) ) ) + ".jpg";
            Assert.Equal( Manager<NetworkManager>.Instance.MainUrl + ":5000/pics/" + nombre, Servidor.BuscarUsuario( email ).Foto );
            // LoadImage resizes this small texture to the size of the loaded file.
            Texture2D subida = new Texture2D( 2, 2 );
            subida.LoadImage( File.ReadAllBytes( Path.Combine( Backend.PicsFolder, nombre ) ) );
            // The 40-wide source comes back 256 wide, so the upload is rescaled.
            Assert.Equal( 256, subida.width );
            // The index width * height / 2 falls on the middle row of the image, away from any
            // edge.
            Assert.Equal( Color.red, subida.GetPixels()[ subida.width * subida.height / 2 ] );
            Assert.Contains( "La imagen de perfil ha sido actualizada", Pantalla_ );
            Assert.Equal( Vista.Usuario, GM.VistaActual );
            Assert.Equal( 256, Escena.Buscar( Perfil + "/_foto" ).GetComponent<UITexture>().mainTexture.width );

            // A second picture in the same run is the one uploaded.
            imagen.SetPixels( Enumerable.Repeat( Color.blue, 40 * 30 ).ToArray() );
            File.WriteAllBytes( fichero, imagen.EncodeToPNG() );
            FileBrowser.NextPick = fichero;
            Tocar( Perfil + "/_foto", "ImageDecoder.SelectImage" );
            Esperar( 2 );
            subida.LoadImage( File.ReadAllBytes( Path.Combine( Backend.PicsFolder, nombre ) ) );
            // The same file now reads blue, so the second pick replaced the first upload.
            Assert.Equal( Color.blue, subida.GetPixels()[ subida.width * subida.height / 2 ] );

            // Tapped with its target object but no view (a button passes one argument), the pick ends cleanly.
            FileBrowser.NextPick = fichero;
            // Salida captures the app's output while the tap runs. The third argument passes the
            // photo object as the only argument, and the pick must still finish without an
            // exception.
            string salida = Salida( () => { Tocar( Perfil + "/_foto", "ImageDecoder.SelectImage", Perfil + "/_foto" ); Esperar( 2 ); } );
            Assert.DoesNotContain( "Exception", salida );
        }

        [Fact]
        public void ElegirFotoCanceladoNoCambiaNada()
        {
            string email = NuevaCuenta();
            Tocar( Menu + "Usuario", "MenuElement.CambioVistaMenuLateral" );
            Esperar();

            FileBrowser.NextPick = null;
            Tocar( Perfil + "/_foto", "ImageDecoder.SelectImage" );
            Esperar();

            // After a cancelled pick the user's Foto stays at "NULL", the value an account without
            // a photo holds here.
            Assert.Equal( "NULL", Servidor.BuscarUsuario( email ).Foto );
            Assert.Equal( Vista.Usuario, GM.VistaActual );
            Assert.DoesNotContain( "Diálogo", Pantalla_ );
        }

        [Fact]
        public void PreferenciasDeValidacionDeUnAlumno()
        {
            string alumno = Cuenta( "Leo", "Zapata" );
            Vincular( NuevaCuenta( "Tutor familiar", "Eva" ), alumno, "Madre" );
            AbrirLista();
            VerPerfil( "Leo Zapata" );

            Tocar( Perfil, "VistaUsuario.ShowPreferencias" );
            // A pupil with no validation choices shows Ninguna for the image and Gris for the
            // colour.
            Assert.Equal( "Ninguna", Texto( Dialogos + "ventanaPreferencias/_imagenes" ) );
            Assert.Equal( "Gris", Texto( Dialogos + "ventanaPreferencias/_colores" ) );
            Escribir( Dialogos + "ventanaPreferencias/_listaImagenes", "Tick" );
            Escribir( Dialogos + "ventanaPreferencias/_listaColores", "Verde" );
            Tocar( Dialogos + "ventanaPreferencias", "VentanaPreferencias.Confirm" );
            Esperar();

            // Choosing Tick and Verde stores 2 and 1 on the pupil's record.
            Assert.Equal( 2, Servidor.BuscarUsuario( alumno ).ImagenValidacion );
            Assert.Equal( 1, Servidor.BuscarUsuario( alumno ).ColorValidacion );
            Assert.False( Activo( Dialogos + "ventanaPreferencias" ) );
            Assert.Equal( Vista.Usuario, GM.VistaActual );
            // The shown profile's user takes the new colour at once, without reloading the view.
            Assert.Equal( Usuario.ColorValidacion.Verde, ( GM.GetVistaController( Vista.Usuario ) as VistaUsuario ).UsuarioMostrar._ColorValidacion );

            // The pupil's own session carries them, which its completed subtasks are drawn with.
            Tocar( "Managers/GUIManager", "GUIManager.ShowCerrarSesion" );
            Tocar( Dialogos + "cerrarSesion", "DescartarCambios.CerrarSesionConfirm" );
            // The pupil's own session is then checked for the same Tick and Verde.
            Entrar( alumno, "secreto1" );
            Assert.Equal( Usuario.TipoValidacion.Tick, Manager<SesionManager>.Instance._Usuario._ImagenValidacion );
            Assert.Equal( Usuario.ColorValidacion.Verde, Manager<SesionManager>.Instance._Usuario._ColorValidacion );
        }

        [Fact]
        public void ListaDeUsuariosOrdenadaFiltradaYRefrescada()
        {
            string email = NuevaCuenta( "Tutor familiar", "Eva" );
            Vincular( email, Cuenta( "Leo", "Zapata" ), "Hijo" );
            Vincular( email, Cuenta( "Lucía", "Alba" ), "Hija" );

            AbrirLista();
            Assert.Equal( new[] { "Lucía Alba", "Leo Zapata" }, Nombres() );
            Assert.Equal( "Lista Usuarios", Escena.Buscar( "UIRoot/Pantallas/Principal/BarraInferior" ).GetComponent<BarraInferior>().Nombre );

            Escribir( "UIRoot/Pantallas/Principal/Buscador/texto", "lucia" );
            // Typing lowercase "lucia" finds "Lucía", so the filter ignores case and the accent.
            // The wait gives the filter time before the rows are read.
            Esperar( 2 );
            Assert.Equal( new[] { "Lucía Alba" }, Nombres() );
            Escribir( "UIRoot/Pantallas/Principal/Buscador/texto", "" );
            Esperar( 2 );
            // Clearing the search box brings back both rows.
            Assert.Equal( 2, Nombres().Length );

            Vincular( Cuenta( "Iker", "Bravo" ), email, "Padre" );
            // RefrescarVista reloads the list from the server, so the link added directly to the
            // store shows up and the view stays the user list.
            Tocar( "UIRoot/Pantallas/Principal/BarraInferior", "BarraInferior.RefrescarVista" );
            Esperar();
            Assert.Equal( new[] { "Lucía Alba", "Iker Bravo", "Leo Zapata" }, Nombres() );
            Assert.Equal( Vista.ListaUsuarios, GM.VistaActual );
        }

        [Fact]
        public void InvitarUnAlumnoAMiCentro()
        {
            string email = NuevaCuenta( "Tutor educador", "Eva" );
            string alumno = Cuenta( "Leo", "Zapata" );
            AbrirLista();

            Tocar( Lista, "VistaListaUsuarios.ShowAddAlumno" );
            Escribir( Dialogos + "addAlumno/_email", alumno );
            string correo = Salida( () =>
            {
                Tocar( Dialogos + "addAlumno", "AddFamiliar.AddAlumno" );
                Esperar();
            } );

            Assert.Contains( "Se ha enviado la invitación con éxito", Pantalla_ );
            Assert.False( Activo( Dialogos + "addAlumno" ) );
            Invitacion inv = Servidor.Invitaciones.Single( i => i.EmailAlumno == alumno );
            // The invitation carries the inviting tutor's entity.
            Assert.Equal( Servidor.BuscarUsuario( email ).Entidad, inv.Entidad );
            // The captured output is cut at this pupil's mail so that any earlier mail in the
            // output is skipped.
            correo = correo.Substring( correo.IndexOf( "Para: " + alumno ) );
            // The link runs from the first "http" to the end of its line.
            string enlace = correo.Substring( correo.IndexOf( "http" ) ).Split( '\n' )[ 0 ].Trim();

            using ( HttpClient http = new HttpClient() )
                Assert.StartsWith( "OK", http.GetStringAsync( enlace ).Result );
            Tocar( "UIRoot/Pantallas/Principal/BarraInferior", "BarraInferior.RefrescarVista" );
            Esperar();
            Assert.Contains( "Leo Zapata", Nombres() );
        }

        [Fact]
        public void VincularUnFamiliarConSuParentesco()
        {
            string alumno = Cuenta( "Leo", "Zapata" );
            string email = NuevaCuenta( "Tutor familiar", "Eva" );
            AbrirLista();

            Tocar( Lista, "VistaListaUsuarios.ShowAddAlumno" );
            Escribir( Dialogos + "addFamiliar/_email", alumno );
            Tocar( Dialogos + "addFamiliar", "AddFamiliar.CheckEmail" );
            Esperar();
            // A known e-mail closes the e-mail dialog, and the relationship is asked for next.
            Assert.False( Activo( Dialogos + "addFamiliar" ) );
            Escribir( Dialogos + "addParentesco/_parentesco", "Madre" );
            Tocar( Dialogos + "addParentesco", "AddParentesco.SubmitParentesco" );
            Esperar();

            Assert.True( Activo( Dialogos + "familiarAsignado" ) );
            // The link is stored with the tutor as Email and the pupil as EmailFamiliar, holding
            // the chosen relationship.
            Assert.Equal( "Madre", Servidor.Vinculos.Single( v => v.Email == email && v.EmailFamiliar == alumno ).Parentesco );
            Tocar( Dialogos + "familiarAsignado", "UserAsignado.HideFamiliarAsignado" );
            Tocar( "UIRoot/Pantallas/Principal/BarraInferior", "BarraInferior.RefrescarVista" );
            Esperar();
            VerPerfil( "Leo Zapata" );
            Tocar( Perfil, "VistaUsuario.ShowFamiliar" );
            // After a refresh, the pupil's profile shows that relationship for the tutor.
            Assert.Equal( "Madre", Texto( Dialogos + "ventanaShowFamiliar/_parentesco" ) );
        }

        [Fact]
        public void FamiliarDesconocidoMuestraElErrorDelServidor()
        {
            string email = NuevaCuenta( "Tutor familiar", "Eva" );
            AbrirLista();

            Tocar( Lista, "VistaListaUsuarios.ShowAddAlumno" );
            Escribir( Dialogos + "addFamiliar/_email", NuevoEmail( "nadie" ) );
            Tocar( Dialogos + "addFamiliar", "AddFamiliar.CheckEmail" );
            Esperar();

            // An unknown e-mail shows the server's error in the generic error dialog, which is
            // read after Trim.
            Assert.Equal( "ERROR USUARIO", Texto( Dialogos + "errorGenerico/_title" ) );
            Assert.Equal( "No existe ningún usuario con ese email.", Texto( Dialogos + "errorGenerico/_text" ).Trim() );
            // The relationship dialog never opens and no link is stored.
            Assert.False( Activo( Dialogos + "addParentesco" ) );
            Assert.DoesNotContain( Servidor.Vinculos, v => v.Email == email );
        }
    }
}
