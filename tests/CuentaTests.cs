// The account jobs and the common navigation: start-up, register, log in, recover
// the password, the warning screen, log out, failed requests, the information view, back, discard,
// side menu, refresh and the search filter; with the error paths they rest on.
using System.Linq;
using System.Reflection;
using TallaRen;
using TallaRen.GUI;
using TallaRen.Host;
using TallaRen.Server;
using UnityEngine;
using Xunit;

namespace TallaRen.Tests
{
    /// <summary>
    /// The account and navigation tests. Each one starts from PruebaApp's app and talks to its test
    /// server through Servidor.
    /// </summary>
    public class CuentaTests : PruebaApp
    {
        const string Dialogos = "UIRoot/Dialogos/", Principal = "UIRoot/Pantallas/Principal", Menu = Principal + "/MenuLateral/", Barra = Principal + "/BarraInferior";

        public CuentaTests( AppFixture f ) : base( f ) { }

        /// <summary>
        /// Reads the text of the UILabel on the object at the given scene path.
        /// </summary>
        static string Texto( string ruta ) { return Escena.Buscar( ruta ).GetComponent<UILabel>().text; }

        /// <summary>
        /// Shorthand for the session manager singleton, which holds the logged-in user and the
        /// session key.
        /// </summary>
        static SesionManager SM { get { return Manager<SesionManager>.Instance; } }

        /// <summary>
        /// Starts the app again and waits 2 so any automatic login can finish. PlayerPrefs survive
        /// the restart, so stored credentials are seen.
        /// </summary>
        static void Reiniciar()
        {
            Arrancar();
            Esperar( 2 );
        }

        [Fact]
        public void ArrancaEnElLoginYConCredencialesGuardadasEntraSolo()
        {
            Assert.Equal( Pantalla.Login, GM.PantallaActual );
            // A fresh start has no stored email, so the app opens on the login screen.
            Assert.False( PlayerPrefs.HasKey( "email" ) );
            string email = NuevaCuenta();
            Assert.Equal( email, PlayerPrefs.GetString( "email" ) );

            // The stored credentials log the user in again without the login form.
            Reiniciar();

            Assert.Equal( Pantalla.Principal, GM.PantallaActual );
            Assert.Equal( Vista.MenuGenerico, GM.VistaActual );
            Assert.Equal( email, SM._Usuario._Email );
            Assert.Contains( SM._Sesion, Servidor.BuscarUsuario( email ).Sesiones );
            // Two sessions exist: one from NuevaCuenta's login and one from the automatic login
            // after the restart.
            Assert.Equal( 2, Servidor.BuscarUsuario( email ).Sesiones.Count );
        }

        [Fact]
        public void RegistrarYEntrarLlevaALaPrimeraVistaDeSuTipo()
        {
            string email = NuevaCuenta();

            Assert.Equal( Pantalla.Principal, GM.PantallaActual );
            Assert.Equal( Vista.MenuGenerico, GM.VistaActual );
            Assert.Equal( email, SM._Usuario._Email );
            Assert.Contains( SM._Sesion, Servidor.BuscarUsuario( email ).Sesiones );
            Assert.Contains( "Ana López", Pantalla_ );
            Assert.True( Escena.Buscar( Principal + "/MenuLateral" ).activeSelf );

            // The first account logs out before the pupil account is made.
            Tocar( Managers( "GUIManager" ), "GUIManager.ShowCerrarSesion" );
            Tocar( Dialogos + "cerrarSesion", "DescartarCambios.CerrarSesionConfirm" );
            string alumno = NuevaCuenta( "Usuario", "Pablo" );

            // The pupil account has type 4 and lands on the HoyTEA view rather than MenuGenerico.
            Assert.Equal( 4, Servidor.BuscarUsuario( alumno ).TipoUsuario );
            Assert.Equal( Pantalla.Principal, GM.PantallaActual );
            Assert.Equal( Vista.HoyTEA, GM.VistaActual );
            Assert.True( Abierto( "botonEscaneado" ) );

            // A pupil logs out as well (the Hoy view's hidden tile is looked up on the way); the scan button goes with the session.
            Tocar( Managers( "GUIManager" ), "GUIManager.ShowCerrarSesion" );
            Tocar( Dialogos + "cerrarSesion", "DescartarCambios.CerrarSesionConfirm" );
            Assert.Equal( Pantalla.Login, GM.PantallaActual );
            Assert.False( Abierto( "botonEscaneado" ) );
            // Logging out also removes the stored password, not only the email.
            Assert.False( PlayerPrefs.HasKey( "password" ) );
        }

        [Fact]
        public void UnaClaveIncorrectaMuestraElErrorYVuelveAlLogin()
        {
            string email = NuevoEmail( "ana" );
            Registrar( email, "secreto1" );

            // Only the password is wrong here; the email exists.
            Entrar( email, "otra" );

            Assert.True( Abierto( "errorGenerico" ) );
            Assert.Equal( "Usuario o clave incorrectos.", Texto( Dialogos + "errorGenerico/_text" ) );
            // A failed login leaves no user, no stored email and no server session.
            Assert.Null( SM._Usuario );
            Assert.False( PlayerPrefs.HasKey( "email" ) );
            Tocar( Dialogos + "errorGenerico", "ErrorGenerico.Cancel" );
            Assert.False( Abierto( "errorGenerico" ) );
            Assert.Equal( Pantalla.Login, GM.PantallaActual );
            Assert.Empty( Servidor.BuscarUsuario( email ).Sesiones );
        }

        [Fact]
        public void FastLoginEntraConLasCredencialesDeLaEscena()
        {
            string email = NuevoEmail( "ana" );
            Registrar( email, "secreto1" );
            FastLogin fast = Escena.Buscar( Login + "/FastLogin" ).GetComponent<FastLogin>();
            // Writes the private email and password fields by reflection. If either field is
            // renamed, GetField returns null and SetValue throws.
            typeof( FastLogin ).GetField( "email", BindingFlags.Instance | BindingFlags.NonPublic ).SetValue( fast, email );
            typeof( FastLogin ).GetField( "password", BindingFlags.Instance | BindingFlags.NonPublic ).SetValue( fast, "secreto1" );

            Tocar( Login + "/FastLogin", "FastLogin.Login" );
            // Waits 3 so the login request can finish before the checks.
            Esperar( 3 );

            Assert.Equal( Pantalla.Principal, GM.PantallaActual );
            Assert.Equal( email, SM._Usuario._Email );
        }

        [Fact]
        public void RegistrarEligeLaEntidadYSoloConfirmaConTodoValido()
        {
            const string ventana = Dialogos + "ventanaComunidades";
            Tocar( Login + "/Registrarse", "MenuElement.CambioPantalla" );
            Tocar( Registro, "PantallaRegistro.ShowComunidades" );
            Assert.True( Abierto( "ventanaComunidades" ) );
            // Confirm stays disabled until an association is chosen.
            Assert.False( Escena.Buscar( ventana + "/_confirmButton" ).GetComponent<UIButton>().isEnabled );
            Tocar( ventana + "/Comunidades/0", "ButtonComunity.ShowEntidades" );
            // The app itself fills the association buttons of the chosen region.
            string entidad = Texto( ventana + "/Entidades/0/tabla/1/label" );
            Assert.False( string.IsNullOrEmpty( entidad ) );
            Tocar( ventana + "/Entidades/0/tabla/1", "ButtonEntidades.Select" );
            Assert.True( Escena.Buscar( ventana + "/_confirmButton" ).GetComponent<UIButton>().isEnabled );
            Tocar( ventana, "SelectComunity.Confirm" );
            Assert.False( Abierto( "ventanaComunidades" ) );
            Assert.Equal( entidad, Texto( Registro + "/_entidad" ) );
            Assert.Equal( Texto( ventana + "/Comunidades/0/label" ), Texto( Registro + "/_comunidad" ) );

            UIButton confirmar = Escena.Buscar( Registro + "/_confirm" ).GetComponent<UIButton>();
            string email = NuevoEmail( "ana" );
            // An empty address is accepted. The postal code "280" is short, and it is the only
            // field changed before the button turns on.
            foreach ( var (campo, valor) in new[] { ( "tipo_usuario", "Tutor familiar" ), ( "nombre", "Ana" ), ( "apellidos", "López" ), ( "email", email ),
                ( "password", "secreto1" ), ( "direccion", "" ), ( "codigo_postal", "280" ), ( "ciudad", "Madrid" ), ( "username", "ana" ) } )
                Escribir( Registro + "/" + campo, valor );
            Escribir( Registro + "/_checkBoxLand", "true" );
            // Each short wait lets the form update the confirm button before it is checked.
            Esperar( 0.2f );
            Assert.False( confirmar.isEnabled );
            // The postal code is now valid, but the unticked box still keeps confirm disabled.
            Escribir( Registro + "/codigo_postal", "28001" );
            Escribir( Registro + "/_checkBoxLand", "false" );
            Esperar( 0.2f );
            Assert.False( confirmar.isEnabled );
            Escribir( Registro + "/_checkBoxLand", "true" );
            Esperar( 0.2f );
            // Only valid fields together with the ticked box turn confirm on.
            Assert.True( confirmar.isEnabled );

            Tocar( Registro, "PantallaRegistro.Confirm" );
            Esperar( 2 );

            var u = Servidor.BuscarUsuario( email );
            // "Tutor familiar" is stored as type 2.
            Assert.Equal( 2, u.TipoUsuario );
            Assert.Equal( entidad, u.Entidad );
            // The postal code is stored as a number, 28001.
            Assert.Equal( 28001, u.CodigoPostal );
            // The form is cleared after a successful registration.
            Assert.Equal( "", Escena.Buscar( Registro + "/email" ).GetComponent<UIInput>().value );
        }

        [Fact]
        public void RegistrarConUnEmailEnUsoMuestraElErrorDelServidor()
        {
            string email = NuevoEmail( "ana" );
            Registrar( email, "secreto1" );
            // Ticks the warning screen and continues, which returns to the login screen before the
            // second registration.
            Escribir( "UIRoot/Pantallas/Warning/_checkBox", "true" );
            Esperar( 0.1f );
            Tocar( "UIRoot/Pantallas/Warning/Continuar", "MenuElement.CambioPantalla" );

            Registrar( email, "otra1234", nombre: "Eva" );

            Assert.True( Abierto( "errorGenerico" ) );
            Assert.Equal( "ERROR REGISTRO", Texto( Dialogos + "errorGenerico/_title" ) );
            Assert.Contains( "Ya existe una cuenta con ese email", Texto( Dialogos + "errorGenerico/_text" ) );
            Tocar( Dialogos + "errorGenerico", "ErrorGenerico.Cancel" );
            Assert.Equal( Pantalla.Login, GM.PantallaActual );
            // The first account is unchanged: its name is still Ana, and only one user has the
            // email.
            Assert.Equal( "Ana", Servidor.BuscarUsuario( email ).Nombre );
            Assert.Single( Servidor.Usuarios, u => u.Email == email );
        }

        [Fact]
        public void RecuperarLaClaveEnviaElCorreoYUnEmailDesconocidoDaError()
        {
            string email = NuevoEmail( "ana" );
            Registrar( email, "secreto1" );
            Escribir( "UIRoot/Pantallas/Warning/_checkBox", "true" );
            Esperar( 0.1f );
            Tocar( "UIRoot/Pantallas/Warning/Continuar", "MenuElement.CambioPantalla" );

            Tocar( Login, "PantallaLogin.RecoverPass" );
            Assert.True( Abierto( "recuperarPass" ) );
            // An address with no account gets the server's error in the generic dialog.
            Escribir( Dialogos + "recuperarPass/email", NuevoEmail( "nadie" ) );
            Tocar( Dialogos + "recuperarPass", "NGUIForm.Submit" );
            Esperar();
            Assert.True( Abierto( "errorGenerico" ) );
            Assert.Contains( "No existe ninguna cuenta con ese email", Texto( Dialogos + "errorGenerico/_text" ) );
            Tocar( Dialogos + "errorGenerico", "ErrorGenerico.Cancel" );

            Escribir( Dialogos + "recuperarPass/email", email );
            // The recovery mail shows up in the captured output, and the new password is read from
            // it there.
            string correo = Salida( () =>
            {
                Tocar( Dialogos + "recuperarPass", "NGUIForm.Submit" );
                Esperar();
            } );

            Assert.False( Abierto( "errorGenerico" ) );
            Assert.Equal( Pantalla.Login, GM.PantallaActual );
            // Cuts the text after "Para: " plus the email, then after "contraseña es: ", up to the
            // line end. For example, "contraseña es: k9x\n" yields "k9x".
            string clave = correo.Split( "Para: " + email )[ 1 ].Split( "contraseña es: " )[ 1 ].Split( '\n' )[ 0 ];
            Tocar( Managers( "GUIManager" ), "GUIManager.HideRecuperarPass" );
            // After recovery the old password no longer works.
            Entrar( email, "secreto1" );
            Assert.Equal( "Usuario o clave incorrectos.", Texto( Dialogos + "errorGenerico/_text" ) );
            Tocar( Dialogos + "errorGenerico", "ErrorGenerico.Cancel" );
            Entrar( email, clave );
            Assert.Equal( Pantalla.Principal, GM.PantallaActual );
        }

        [Fact]
        public void ElAvisoSoloDejaContinuarConLaCasillaMarcada()
        {
            Registrar( NuevoEmail( "ana" ), "secreto1" );

            Assert.Equal( Pantalla.Warning, GM.PantallaActual );
            UIButton continuar = Escena.Buscar( "UIRoot/Pantallas/Warning/Continuar" ).GetComponent<UIButton>();
            // Continue starts disabled until the checkbox is ticked.
            Assert.False( continuar.isEnabled );
            Escribir( "UIRoot/Pantallas/Warning/_checkBox", "true" );
            Esperar( 0.1f );
            Assert.True( continuar.isEnabled );
            Tocar( "UIRoot/Pantallas/Warning/Continuar", "MenuElement.CambioPantalla" );
            Assert.Equal( Pantalla.Login, GM.PantallaActual );
        }

        [Fact]
        public void CerrarSesionVuelveAlLoginYOlvidaElEmail()
        {
            string email = NuevaCuenta();
            // Opens Informacion first, so cancelling the logout can be seen to keep the current
            // view.
            Tocar( Menu + "Informacion", "MenuElement.CambioVistaMenuLateral" );

            Tocar( Managers( "GUIManager" ), "GUIManager.ShowCerrarSesion" );
            Assert.True( Abierto( "cerrarSesion" ) );
            Tocar( Dialogos + "cerrarSesion", "DescartarCambios.CerrarSesionCancel" );
            Assert.False( Abierto( "cerrarSesion" ) );
            Assert.Equal( Vista.Informacion, GM.VistaActual );

            Tocar( Managers( "GUIManager" ), "GUIManager.ShowCerrarSesion" );
            Tocar( Dialogos + "cerrarSesion", "DescartarCambios.CerrarSesionConfirm" );
            Esperar();

            Assert.False( Abierto( "cerrarSesion" ) );
            Assert.Equal( Pantalla.Login, GM.PantallaActual );
            // Logging out resets the view to None, clears the user, hides the side menu and
            // empties the password box.
            Assert.Equal( Vista.None, GM.VistaActual );
            Assert.Null( SM._Usuario );
            Assert.False( PlayerPrefs.HasKey( "email" ) );
            Assert.False( Escena.Buscar( Principal + "/MenuLateral" ).activeSelf );
            Assert.Equal( "", Escena.Buscar( Login + "/_password" ).GetComponent<UIInput>().value );
            // The Informacion controller is no longer started, so the next login runs its Init
            // again.
            Assert.False( GM.GetVistaController( Vista.Informacion ).Iniciado );

            // The next start no longer logs in by itself.
            Reiniciar();
            Assert.Equal( Pantalla.Login, GM.PantallaActual );
            Entrar( email, "secreto1" );
            Assert.Equal( Pantalla.Principal, GM.PantallaActual );
        }

        [Fact]
        public void UnaSesionCaducadaCierraLaSesionAlAceptarElError()
        {
            string email = NuevaCuenta();
            // Removing the sessions on the server leaves the app holding a key the server no
            // longer accepts.
            Servidor.BuscarUsuario( email ).Sesiones.Clear();

            // Opening a list sends a request with that key, which the server rejects with the
            // session error.
            Tocar( Menu + "HistorialTareas", "MenuElement.CambioVistaMenuLateral" );
            Esperar();

            Assert.True( Abierto( "errorGenerico" ) );
            Assert.Equal( "ERROR SESIÓN", Texto( Dialogos + "errorGenerico/_title" ) );
            // Accepting the session error logs out: login screen, no user, no stored email.
            Tocar( Dialogos + "errorGenerico", "ErrorGenerico.Cancel" );
            Assert.False( Abierto( "errorGenerico" ) );
            Assert.Equal( Pantalla.Login, GM.PantallaActual );
            Assert.Null( SM._Usuario );
            Assert.False( PlayerPrefs.HasKey( "email" ) );
        }

        [Fact]
        public void SinServidorSaleElErrorDeConexionConReintentarYCancelar()
        {
            string email = NuevoEmail( "ana" );
            // The data folder is saved so the restarted server keeps the same users.
            string datos = Backend.DataFolder;
            Backend.Stop();
            // The finally block restarts the server even if an assertion fails, so later tests
            // still have one.
            try
            {
                Registrar( email, "secreto1" );
                Assert.True( Abierto( "errorConexion" ) );
                Tocar( Dialogos + "errorConexion", "ErrorConexion.Cancel" );
                Assert.False( Abierto( "errorConexion" ) );
                Assert.Equal( Pantalla.Login, GM.PantallaActual );

                // A second registration with the server down leaves the connection error open
                // across the restart.
                Registrar( email, "secreto1" );
                Assert.True( Abierto( "errorConexion" ) );
            }
            finally
            {
                Backend.Start( 5000, 80, datos );
            }

            // Retry sends the pending registration again, this time to the running server, and it
            // reaches the warning screen.
            Tocar( Dialogos + "errorConexion", "ErrorConexion.Retry" );
            Player.RunUntil( () => GM.PantallaActual == Pantalla.Warning, 5 );

            Assert.False( Abierto( "errorConexion" ) );
            Assert.Equal( Pantalla.Warning, GM.PantallaActual );
            Assert.NotNull( Servidor.BuscarUsuario( email ) );
        }

        [Fact]
        public void LaClaveYLaSesionEnviadasNoSeEscribenEnLaSalida()
        {
            string email = NuevoEmail( "ana" );
            string salida = Salida( () =>
            {
                Registrar( email, "secreto1" );
                Entrar( email, "secreto1" );
                Assert.Equal( Pantalla.Principal, GM.PantallaActual );
                // A list asked for with a session the server refuses: its error is logged too.
                SM._Sesion = "caducada";
                Tocar( Menu + "HistorialTareas", "MenuElement.CambioVistaMenuLateral" );
                Esperar();
            } );

            Assert.True( Abierto( "errorGenerico" ) );
            // The password field appears in the output only in this masked form. Neither the
            // password nor a "sesion=" parameter ever appears.
            Assert.Contains( "#####password", salida );
            Assert.DoesNotContain( "secreto1", salida );
            Assert.DoesNotContain( "sesion=", salida );
        }

        [Fact]
        public void UnEmailConMasAbreLasListasConSuSesion()
        {
            // An address with a '+' must still open a list with its session, without a session
            // error.
            string email = "ana+" + NuevoEmail( "" );
            Registrar( email, "secreto1" );
            Entrar( email, "secreto1" );

            Tocar( Menu + "HistorialTareas", "MenuElement.CambioVistaMenuLateral" );
            Esperar();

            Assert.False( Abierto( "errorGenerico" ) );
            Assert.Equal( Vista.HistorialTareas, GM.VistaActual );
            Assert.Equal( email, SM._Usuario._Email );
        }

        [Fact]
        public void LaInformacionMuestraVolverSoloAFamiliaresYUsuarios()
        {
            NuevaCuenta();
            Tocar( Menu + "Informacion", "MenuElement.CambioVistaMenuLateral" );
            Assert.Equal( Vista.Informacion, GM.VistaActual );
            // The default account gets no back button on Informacion; the Familiar account does.
            Assert.False( Escena.Buscar( "UIRoot/Pantallas/Principal/Vistas/Informacion/_botonAtras" ).activeSelf );
            Tocar( Managers( "GUIManager" ), "GUIManager.ShowCerrarSesion" );
            Tocar( Dialogos + "cerrarSesion", "DescartarCambios.CerrarSesionConfirm" );

            NuevaCuenta( "Familiar", "Eva" );
            Tocar( Menu + "Informacion", "MenuElement.CambioVistaMenuLateral" );

            Assert.Equal( Vista.Informacion, GM.VistaActual );
            Assert.True( Escena.Buscar( "UIRoot/Pantallas/Principal/Vistas/Informacion/_botonAtras" ).activeSelf );
        }

        [Fact]
        public void NavegarVolverDescartarCambiosRefrescarYFiltrar()
        {
            NuevaCuenta();
            Tocar( Menu + "Informacion", "MenuElement.CambioVistaMenuLateral" );
            Assert.Equal( Vista.Informacion, GM.VistaActual );
            // Back from Informacion returns to MenuGenerico, the view it was opened from.
            Tocar( Barra, "BarraInferior.Volver" );
            Assert.Equal( Vista.MenuGenerico, GM.VistaActual );

            // Unsaved changes: back and the side menu ask first.
            Tocar( Menu + "CrearAgenda", "MenuElement.CambioVistaMenuLateral" );
            Escribir( Barra + "/_nombre", "Mañana" );
            // Typing a name marks CrearAgenda as changed, and from then on back and the side menu
            // ask before leaving.
            Assert.True( GM.GetVistaController( Vista.CrearAgenda ).DataChanged );
            Tocar( Barra, "BarraInferior.Volver" );
            Assert.True( Abierto( "backMessage" ) );
            // Cancelling keeps both the view and the typed name.
            Tocar( Dialogos + "backMessage", "DescartarCambios.VolverCancel" );
            Assert.False( Abierto( "backMessage" ) );
            Assert.Equal( Vista.CrearAgenda, GM.VistaActual );
            Tocar( Menu + "Informacion", "MenuElement.CambioVistaMenuLateral" );
            Assert.True( Abierto( "lateralMessage" ) );
            Tocar( Dialogos + "lateralMessage", "DescartarCambios.LateralCancel" );
            Assert.Equal( Vista.CrearAgenda, GM.VistaActual );

            // Refresh runs the view's Init again: the new agenda starts over.
            Tocar( Barra, "BarraInferior.RefrescarVista" );
            // After refreshing, the name is back to "Sin nombre".
            Assert.Equal( "Sin nombre", Texto( Barra + "/_nombre" ) );

            Tocar( Menu + "Informacion", "MenuElement.CambioVistaMenuLateral" );
            // Confirming discards the changes and moves on to Informacion.
            Tocar( Dialogos + "lateralMessage", "DescartarCambios.LateralConfirm" );
            Assert.False( Abierto( "lateralMessage" ) );
            Assert.Equal( Vista.Informacion, GM.VistaActual );
            Tocar( Barra, "BarraInferior.Volver" );
            // Back from Informacion returns to CrearAgenda, the view that came before it.
            Assert.Equal( Vista.CrearAgenda, GM.VistaActual );

            // The search box filters from three characters on, and an empty box clears it.
            VistaController vista = GM.GetVistaController( GM.VistaActual );
            Escribir( Principal + "/Buscador/texto", "Ma" );
            // Two characters set no filter.
            Assert.Equal( "", vista.TextoFiltro );
            Escribir( Principal + "/Buscador/texto", "Mañ" );
            // "Mañ" becomes "man": it is lower-cased and the ñ is stored as n.
            Assert.Equal( "man", vista.TextoFiltro );
            Escribir( Principal + "/Buscador/texto", "" );
            // Emptying the box clears the filter.
            Assert.Equal( "", vista.TextoFiltro );
        }

        /// <summary>
        /// Builds the scene path of a manager object under "Managers/".
        /// </summary>
        static string Managers( string nombre ) { return "Managers/" + nombre; }
    }
}
