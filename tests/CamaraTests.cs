// The camera jobs: scanning a printed pictogram and its error paths, the AR view, and the
// on-device matcher. The camera's frames are the picture named by TALLAREN_CAMERA.
using System;
using System.IO;
using System.Linq;
using TallaRen.GUI;
using TallaRen.Host;
using UnityEngine;
using Xunit;
using AgendaServidor = TallaRen.Server.Agenda;

namespace TallaRen.Tests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own picture folder.
    /// Dispose then clears both environment variables and deletes that folder once the test ends.
    /// </summary>
    public class CamaraTests : PruebaApp, IDisposable
    {
        /// <summary>
        /// Scene paths of the views and the side menu. The camera widget and the scan button are
        /// built from them below.
        /// </summary>
        const string Vistas = "UIRoot/Pantallas/Principal/Vistas/", Menu = "UIRoot/Pantallas/Principal/MenuLateral/";
        const string Camara = Vistas + "VistaEscanear/Camara", Boton = "UIRoot/Dialogos/botonEscaneado";
        /// <summary>
        /// Order matters because Recursos seeds each model's blocks with its index. The scene photo
        /// uses seed 3, the same as abuso_1, which is why the matcher test expects abuso_1.
        /// </summary>
        static readonly string[] Modelos = { "abuelo", "acabar", "aburrido", "abuso_1", "abuso_2" };

        // Set before the scene loads (field initialisers run before the base constructor): the scene's
        // Resources folder holds pictures made here.
        readonly string _carpeta = Recursos();

        public CamaraTests( AppFixture f ) : base( f ) { }

        /// <summary>Models made of coloured blocks, each its own pattern, and the scene's photo, which shows
        /// abuso_1; TALLAREN_RESOURCES points at them.</summary>
        static string Recursos()
        {
            // A fresh GUID in "N" form (32 hex digits, no hyphens) keeps each instance's folder
            // apart from the others.
            string carpeta = Path.Combine( Path.GetTempPath(), "tallaren-camara-" + Guid.NewGuid().ToString( "N" ) );
            for ( int i = 0; i < Modelos.Length; i++ )
                Imagen( carpeta, "Models/" + Modelos[ i ], 200, 200, Bloques( i ) );
            Imagen( carpeta, "Escena/foto", 200, 200, Bloques( 3 ) );
            // The variable is set only after every picture is on disk, and it points at the folder
            // the scene loads from.
            Environment.SetEnvironmentVariable( "TALLAREN_RESOURCES", carpeta );
            return carpeta;
        }

        /// <summary>
        /// Returns a pixel function rather than a pixel array. Every call with the same seed gives
        /// the same picture, so a model and the photo made from one seed match pixel for pixel.
        /// </summary>
        static Func<int, int, Color32> Bloques( int semilla )
        {
            // Fully qualified because UnityEngine also has a Random. A fixed seed makes the block
            // list repeatable.
            System.Random r = new System.Random( semilla );
            // There are 40 blocks. Corners lie in 0..179 and sizes in 5..19, so a block ends at
            // most at 198 and fits inside a 200-pixel picture.
            var bloques = Enumerable.Range( 0, 40 ).Select( _ => ( x: r.Next( 180 ), y: r.Next( 180 ), w: r.Next( 5, 20 ), h: r.Next( 5, 20 ),
                c: new Color32( ( byte )r.Next( 256 ), ( byte )r.Next( 256 ), ( byte )r.Next( 256 ), 255 ) ) ).ToList();
            // LastOrDefault takes the last block covering (x, y), so later blocks paint over
            // earlier ones. Where no block covers the pixel, the default tuple's colour has alpha
            // 0 and the pixel becomes opaque white.
            return ( x, y ) => bloques.LastOrDefault( b => x >= b.x && x < b.x + b.w && y >= b.y && y < b.y + b.h ).c is Color32 c && c.a > 0 ? c : new Color32( 255, 255, 255, 255 );
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable( "TALLAREN_CAMERA", null );
            Environment.SetEnvironmentVariable( "TALLAREN_RESOURCES", null );
            // Deletes the folder recursively, removing the Models and Escena subfolders along with
            // the files.
            Directory.Delete( _carpeta, true );
        }

        /// <summary>Writes a PNG of w x h whose pixel (x, y) is color(x, y); returns its path.</summary>
        static string Imagen( string carpeta, string nombre, int w, int h, Func<int, int, Color32> color )
        {
            Texture2D t = new Texture2D( w, h );
            // Pixels are listed row by row: index i maps to x = i % w and y = i / w. For example,
            // with w = 320, i = 650 gives (10, 2).
            t.SetPixels32( Enumerable.Range( 0, w * h ).Select( i => color( i % w, i / w ) ).ToArray() );
            string ruta = Path.Combine( carpeta, nombre + ".png" );
            // Creates the subfolder in the name (e.g. Models) before the write, which would fail
            // without it.
            Directory.CreateDirectory( Path.GetDirectoryName( ruta ) );
            File.WriteAllBytes( ruta, t.EncodeToPNG() );
            return ruta;
        }

        /// <summary>A pupil logs in with the camera pointed at the picture and opens the scan view.</summary>
        string AbrirEscaner( string camara )
        {
            // Set before the account is made and the view opened, so the camera setting is already
            // in place when the scan view starts. An empty string means no camera.
            Environment.SetEnvironmentVariable( "TALLAREN_CAMERA", camara );
            // A "Usuario" account is a pupil, which is the type that gets the scan button.
            string email = NuevaCuenta( "Usuario", "Pablo" );
            Assert.True( Escena.Buscar( Boton ).activeSelf );
            Tocar( Boton, "MenuElement.CambioVista" );
            Esperar( 0.2f );
            Assert.Equal( Vista.VistaEscanear, GM.VistaActual );
            return email;
        }

        /// <summary>
        /// Presses capture and runs the player until hecho holds, with a limit of 10. The assertion
        /// fails if the condition never comes true. The short wait afterwards lets the view settle
        /// before the caller checks it.
        /// </summary>
        void Capturar( Func<bool> hecho )
        {
            Tocar( Camara, "WebCamToTexture.OnCaptureButtonClick" );
            Assert.True( Player.RunUntil( hecho, 10 ) );
            Esperar( 0.2f );
        }

        [Fact]
        public void EscanearUnPictogramaAbreLaAgendaDeSuTutorial()
        {
            // The printed pictogram is the bank's "abuelo" (a plain orange placeholder); a tutor made a
            // tutorial of an agenda with that pictogram.
            Servidor.Agendas.Add( new AgendaServidor { Id = Servidor.NuevoId(), Nombre = "Visita al abuelo", Imagen = "http://x/pictogramas/abuelo.png",
                Creador = "tutor@example.com", FechaCreacion = DateTime.Now, Tutorial = true } );
            // The camera picture is 320 x 240 and a single colour.
            string email = AbrirEscaner( Imagen( _carpeta, "abuelo", 320, 240, ( x, y ) => new Color32( 230, 150, 30, 255 ) ) );
            Texture vista = Escena.Buscar( Camara ).GetComponent<UITexture>().mainTexture;
            // The live preview takes the camera frame's own size.
            Assert.Equal( ( 320, 240 ), ( vista.width, vista.height ) );

            Capturar( () => GM.VistaActual == Vista.Hoy );

            VistaHoy hoy = ( VistaHoy )GM.GetVistaController( Vista.Hoy );
            Assert.Equal( "Visita al abuelo", hoy._Agenda._Nombre );
            Assert.True( hoy._fromEscaner );
            Assert.False( Escena.Buscar( "UIRoot/Dialogos/mensajeNoResultPictograma" ).activeSelf );
            Texture2D subida = new Texture2D( 2, 2 );
            // LoadImage replaces the 2 x 2 placeholder with the PNG's real size. Captures are
            // keyed by the lower-cased email.
            subida.LoadImage( File.ReadAllBytes( Servidor.Capturas[ email.ToLowerInvariant() ] ) );
            // The upload is 256 x 256, not the 320 x 240 frame.
            Assert.Equal( ( 256, 256 ), ( subida.width, subida.height ) );
        }

        [Fact]
        public void UnaFotoQueNoEsDelBancoMuestraSinResultadoYVuelve()
        {
            // A plain white frame matches no pictogram in the bank.
            string email = AbrirEscaner( Imagen( _carpeta, "blanco", 320, 240, ( x, y ) => new Color32( 255, 255, 255, 255 ) ) );
            GameObject sinResultado = Escena.Buscar( "UIRoot/Dialogos/mensajeNoResultPictograma" );

            Capturar( () => sinResultado.activeSelf );

            // The capture is still uploaded even though nothing matched.
            Assert.True( Servidor.Capturas.ContainsKey( email.ToLowerInvariant() ) );
            Tocar( "UIRoot/Dialogos/mensajeNoResultPictograma", "MensajeNoResultPictograma.HideMensajeNoResultPictograma" );
            Esperar( 0.2f );
            Assert.False( sinResultado.activeSelf );
            Assert.Equal( Vista.VistaEscanear, GM.VistaActual );
        }

        [Fact]
        public void SinCamaraNoHayVistaPreviaNiCaptura()
        {
            // An empty camera value leaves the view with no camera.
            string email = AbrirEscaner( "" );

            // The view's frames and its leaving run without a camera to pause, play or stop.
            string salida = Salida( () => { Tocar( Camara, "WebCamToTexture.OnCaptureButtonClick" ); Esperar( 0.5f ); } );

            // Without a camera there is no preview texture, no upload, and the view does not
            // change.
            Assert.Null( Escena.Buscar( Camara ).GetComponent<UITexture>().mainTexture );
            Assert.False( Servidor.Capturas.ContainsKey( email.ToLowerInvariant() ) );
            Assert.Equal( Vista.VistaEscanear, GM.VistaActual );
            salida += Salida( () => { Tocar( Menu + "Informacion", "MenuElement.CambioVista" ); Esperar( 0.2f ); } );
            Assert.Equal( Vista.Informacion, GM.VistaActual );
            Assert.DoesNotContain( "Exception", salida );
            // The final check confirms the widget itself recorded that no camera is in use.
            Assert.False( Escena.Buscar( Camara ).GetComponent<WebCamToTexture>().ShouldUseCamera );
        }

        [Fact]
        public void LaVistaDeRealidadAumentadaEnciendeVuforiaYOcultaLosFondos()
        {
            NuevaCuenta();
            Vuforia.VuforiaBehaviour vuforia = Escena.Buscar( Vistas + "AR/_vuforiaBehaviour" ).GetComponent<Vuforia.VuforiaBehaviour>();
            // Both backgrounds must be hidden while the AR view shows, and shown again after
            // leaving it.
            GameObject[] fondos = { Escena.Buscar( "UIRoot/Fondo" ), Escena.Buscar( "UIRoot/Pantallas/Principal/Fondo" ) };

            Tocar( Menu + "AR", "MenuElement.CambioVista" );
            Esperar( 0.2f );
            Assert.Equal( Vista.AR, GM.VistaActual );
            Assert.True( vuforia.enabled );
            Assert.All( fondos, f => Assert.False( f.activeSelf ) );

            Tocar( Menu + "Informacion", "MenuElement.CambioVista" );
            Esperar( 0.2f );
            Assert.False( vuforia.enabled );
            Assert.All( fondos, f => Assert.True( f.activeSelf ) );
        }

        [Fact]
        public void ElMatcherMuestraElModeloDeLaFoto()
        {
            // The photo widget is shown at another size than its picture's.
            UITexture foto = Escena.Buscar( Vistas + "AR/Matcher" ).GetComponent<Matcher>().fotoUITexture;
            // The widget is resized to 120 x 90 while the photo stays 200 x 200. The result must
            // still match the model exactly.
            foto.width = 120;
            foto.height = 90;
            Tocar( Vistas + "AR/Matcher", "Matcher.Match" );

            // The result is read back as a Texture2D so its pixels can be compared.
            Color32[] resultado = ( ( Texture2D )Escena.Buscar( Vistas + "AR/Matcher/resultadoUITexture" ).GetComponent<UITexture>().mainTexture ).GetPixels32();
            Color32[] abuso1 = Resources.Load<Texture2D>( "Models/abuso_1" ).GetPixels32();
            // Only red, green and blue are compared; alpha is ignored.
            Assert.Equal( abuso1.Select( c => ( c.r, c.g, c.b ) ), resultado.Select( c => ( c.r, c.g, c.b ) ) );
        }

        [Fact]
        public void UnaFotoSinParecidoConNingunModeloNoMuestraNinguno()
        {
            Matcher matcher = Escena.Buscar( Vistas + "AR/Matcher" ).GetComponent<Matcher>();
            Tocar( Vistas + "AR/Matcher", "Matcher.Match" );
            // A first match against the scene photo does show a model. That makes the later null
            // prove the white photo cleared it.
            Assert.NotNull( matcher.resultadoUITexture.mainTexture );

            Texture2D blanca = new Texture2D( 200, 200 );
            // 200 x 200 opaque white pixels, which share no blocks with any model.
            blanca.SetPixels32( Enumerable.Repeat( new Color32( 255, 255, 255, 255 ), 200 * 200 ).ToArray() );
            matcher.fotoUITexture.mainTexture = blanca;
            Tocar( Vistas + "AR/Matcher", "Matcher.Match" );

            Assert.Null( matcher.resultadoUITexture.mainTexture );
        }
    }
}
