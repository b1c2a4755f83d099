// Shared fixture: the backend replacement in-process on 127.0.0.1, and the scene loaded by the host's own loader
// with a temporary data folder. Each test starts from a freshly loaded scene on the login screen.
using System;
using System.IO;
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
    [CollectionDefinition( "App" )]
    public class AppCollection : ICollectionFixture<AppFixture> { }

    public class AppFixture : IDisposable
    {
        public AppFixture()
        {
            string datos = Path.Combine( Path.GetTempPath(), "tallaren-tests-" + Guid.NewGuid().ToString( "N" ) );
            if ( Environment.GetEnvironmentVariable( "TALLAREN_SERVER" ) == null )
                Environment.SetEnvironmentVariable( "TALLAREN_SERVER", "http://127.0.0.1" );
            Environment.SetEnvironmentVariable( "TALLAREN_DATA", Path.Combine( datos, "app" ) );
            Backend.Start( 5000, 80, Path.Combine( datos, "server" ) );
        }

        public void Dispose()
        {
            Backend.Stop();
        }
    }

    [Collection( "App" )]
    public abstract class PruebaApp
    {
        protected const string Login = "UIRoot/Pantallas/Login";
        protected const string Registro = "UIRoot/Pantallas/Registro";

        protected PruebaApp( AppFixture fixture )
        {
            PlayerPrefs.DeleteAll();
            Arrancar();
        }

        /// <summary>Starts the app as a new process does (the saved preferences stay): the objects, the
        /// listeners of static events (GUIManager.OnCambioPantalla...) and the static flags of the previous scene are gone.</summary>
        protected static void Arrancar()
        {
            Player.Clear();
            foreach ( Type t in typeof( GUIManager ).Assembly.GetTypes().Where( t => !t.ContainsGenericParameters && !t.Name.StartsWith( "<" ) ) )
                foreach ( FieldInfo f in t.GetFields( BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic ) )
                    if ( !f.IsLiteral && !f.IsInitOnly && ( typeof( Delegate ).IsAssignableFrom( f.FieldType ) || typeof( UnityEngine.Object ).IsAssignableFrom( f.FieldType ) || f.FieldType == typeof( bool ) ) )
                        f.SetValue( null, f.FieldType == typeof( bool ) ? false : null );
            Escena.Cargar();
            TallaRen.Host.Program.Esperar( 2 );
        }

        protected static GUIManager GM { get { return Manager<GUIManager>.Instance; } }

        protected static Store Servidor { get { return Backend.Store; } }

        /// <summary>A new e-mail for each account, so tests do not see each other's data.</summary>
        protected static string NuevoEmail( string nombre )
        {
            return nombre + Guid.NewGuid().ToString( "N" ).Substring( 0, 8 ) + "@example.com";
        }

        protected static void Tocar( string ruta, string metodo, string argumento = null )
        {
            Assert.False( Escena.Deshabilitado( Escena.Buscar( ruta ) ), ruta + " is disabled" );
            int punto = metodo.LastIndexOf( '.' );
            Escena.Tocar( ruta, metodo.Substring( 0, punto ), metodo.Substring( punto + 1 ), argumento );
        }

        protected static void Escribir( string ruta, string texto )
        {
            Escena.Escribir( ruta, texto );
        }

        protected static void Esperar( float segundos = 1 )
        {
            TallaRen.Host.Program.Esperar( segundos );
        }

        protected static string Pantalla_ { get { return Escena.Mostrar(); } }

        /// <summary>Whether that dialog (under UIRoot/Dialogos) is open.</summary>
        protected static bool Abierto( string dialogo ) { return Escena.Buscar( "UIRoot/Dialogos/" + dialogo ).activeSelf; }

        /// <summary>What is printed (the server's mails among it) while the action runs.</summary>
        protected static string Salida( Action accion )
        {
            TextWriter antes = Console.Out;
            StringWriter salida = new StringWriter();
            Console.SetOut( salida );
            try
            {
                accion();
            }
            finally
            {
                Console.SetOut( antes );
            }
            return salida.ToString();
        }

        /// <summary>Fills the registration form as a user does and confirms it.</summary>
        protected static void Registrar( string email, string password, string tipo = "Tutor educador", string nombre = "Ana" )
        {
            Tocar( Login + "/Registrarse", "MenuElement.CambioPantalla" );
            Escribir( Registro + "/tipo_usuario", tipo );
            Escribir( Registro + "/nombre", nombre );
            Escribir( Registro + "/apellidos", "López" );
            Escribir( Registro + "/email", email );
            Escribir( Registro + "/password", password );
            Escribir( Registro + "/direccion", "Calle Mayor 1" );
            Escribir( Registro + "/codigo_postal", "28001" );
            Escribir( Registro + "/ciudad", "Madrid" );
            Escribir( Registro + "/username", nombre.ToLowerInvariant() );
            Tocar( Registro, "PantallaRegistro.ShowComunidades" );
            Tocar( "UIRoot/Dialogos/ventanaComunidades/Comunidades/0", "ButtonComunity.ShowEntidades" );
            Tocar( "UIRoot/Dialogos/ventanaComunidades/Entidades/0/tabla/1", "ButtonEntidades.Select" );
            Tocar( "UIRoot/Dialogos/ventanaComunidades", "SelectComunity.Confirm" );
            Escribir( Registro + "/_checkBoxLand", "true" );
            Tocar( Registro, "PantallaRegistro.Confirm" );
            Esperar( 2 );
        }

        /// <summary>Types the credentials on the login screen and logs in.</summary>
        protected static void Entrar( string email, string password )
        {
            Escribir( Login + "/_email", email );
            Escribir( Login + "/_password", password );
            Tocar( Login, "PantallaLogin.Login" );
            Esperar( 3 );
        }

        /// <summary>Registers a new account and logs in with it; returns its e-mail.</summary>
        protected static string NuevaCuenta( string tipo = "Tutor educador", string nombre = "Ana" )
        {
            string email = NuevoEmail( nombre.ToLowerInvariant() );
            Registrar( email, "secreto1", tipo, nombre );
            Entrar( email, "secreto1" );
            return email;
        }
    }
}
