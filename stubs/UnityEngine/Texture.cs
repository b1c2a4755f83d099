// Stand-in for Unity's Texture, Texture2D (real pixels, row 0 at the bottom; PNG/JPG through
// StbImageSharp/StbImageWriteSharp), TextAsset, Resources (files in a folder) and the camera
// (WebCamTexture/WebCamDevice: the frames are the pixels of the image file named by the setting
// TALLAREN_CAMERA; no device when it is empty).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get { return 0; } }
        public virtual int height { get { return 0; } }
    }

    public sealed class Texture2D : Texture
    {
        private int _width;
        private int _height;
        private TextureFormat _format;
        private Color32[] _pixels;

        public Texture2D( int width, int height ) : this( width, height, TextureFormat.RGBA32, true ) { }

        public Texture2D( int width, int height, TextureFormat textureFormat, bool mipChain )
        {
            _format = textureFormat;
            Allocate( width, height );
        }

        public override int width { get { return _width; } }
        public override int height { get { return _height; } }
        public TextureFormat format { get { return _format; } }

        private bool HasAlpha { get { return _format != TextureFormat.RGB24; } }

        private void Allocate( int width, int height )
        {
            _width = Math.Max( 0, width );
            _height = Math.Max( 0, height );
            _pixels = new Color32[ _width * _height ];
            if ( !HasAlpha )
                for ( int i = 0; i < _pixels.Length; i++ )
                    _pixels[ i ].a = 255;
        }

        internal override Object CloneObject()
        {
            Texture2D copy = ( Texture2D )base.CloneObject();
            copy._pixels = ( Color32[] )_pixels.Clone();
            return copy;
        }

        /// <summary>Decodes PNG/JPG bytes and takes their size; false (texture unchanged) if they are not an image.</summary>
        public bool LoadImage( byte[] data ) { return LoadImage( data, false ); }

        /// <summary>
        /// markNonReadable is ignored, so the pixels stay readable. In Unity, passing true makes
        /// later GetPixels calls fail.
        /// </summary>
        public bool LoadImage( byte[] data, bool markNonReadable )
        {
            if ( data == null || data.Length == 0 )
                return false;
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory( data, StbImageSharp.ColorComponents.RedGreenBlueAlpha );
            }
            catch ( Exception )
            {
                return false;
            }
            if ( image == null || image.Data == null )
                return false;
            bool alpha = image.SourceComp == StbImageSharp.ColorComponents.RedGreenBlueAlpha || image.SourceComp == StbImageSharp.ColorComponents.GreyAlpha;
            _format = alpha ? TextureFormat.RGBA32 : TextureFormat.RGB24;
            _width = image.Width;
            _height = image.Height;
            _pixels = FromTopDown( image.Data, _width, _height, 4 );
            return true;
        }

        public byte[] EncodeToPNG()
        {
            int comp = HasAlpha ? 4 : 3;
            using ( MemoryStream stream = new MemoryStream() )
            {
                new ImageWriter().WritePng( ToTopDown( comp ), _width, _height, comp == 4 ? StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha : StbImageWriteSharp.ColorComponents.RedGreenBlue, stream );
                return stream.ToArray();
            }
        }

        public byte[] EncodeToJPG() { return EncodeToJPG( 75 ); }

        public byte[] EncodeToJPG( int quality )
        {
            using ( MemoryStream stream = new MemoryStream() )
            {
                new ImageWriter().WriteJpg( ToTopDown( 3 ), _width, _height, StbImageWriteSharp.ColorComponents.RedGreenBlue, stream, quality );
                return stream.ToArray();
            }
        }

        internal static Color32[] FromTopDown( byte[] data, int width, int height, int comp )
        {
            Color32[] pixels = new Color32[ width * height ];
            for ( int y = 0; y < height; y++ )
            {
                for ( int x = 0; x < width; x++ )
                {
                    int s = ( y * width + x ) * comp;
                    pixels[ ( height - 1 - y ) * width + x ] = new Color32( data[ s ], data[ s + 1 ], data[ s + 2 ], comp == 4 ? data[ s + 3 ] : ( byte )255 );
                }
            }
            return pixels;
        }

        private byte[] ToTopDown( int comp )
        {
            byte[] data = new byte[ _width * _height * comp ];
            for ( int y = 0; y < _height; y++ )
            {
                for ( int x = 0; x < _width; x++ )
                {
                    Color32 p = _pixels[ ( _height - 1 - y ) * _width + x ];
                    int d = ( y * _width + x ) * comp;
                    data[ d ] = p.r;
                    data[ d + 1 ] = p.g;
                    data[ d + 2 ] = p.b;
                    if ( comp == 4 )
                        data[ d + 3 ] = p.a;
                }
            }
            return data;
        }

        public Color32[] GetPixels32() { return ( Color32[] )_pixels.Clone(); }
        /// <summary>
        /// The constructor ignores mipChain, so only one level exists and any miplevel returns the
        /// full-size pixels. Unity returns the smaller mip for a higher level.
        /// </summary>
        public Color32[] GetPixels32( int miplevel ) { return GetPixels32(); }

        public void SetPixels32( Color32[] colors )
        {
            if ( colors == null || colors.Length != _pixels.Length )
                throw new ArgumentException( "Array size must be at least width*height" );
            for ( int i = 0; i < colors.Length; i++ )
                _pixels[ i ] = Fix( colors[ i ] );
        }

        public Color[] GetPixels()
        {
            Color[] colors = new Color[ _pixels.Length ];
            for ( int i = 0; i < colors.Length; i++ )
                colors[ i ] = _pixels[ i ];
            return colors;
        }

        public void SetPixels( Color[] colors )
        {
            if ( colors == null || colors.Length != _pixels.Length )
                throw new ArgumentException( "Array size must be at least width*height" );
            for ( int i = 0; i < colors.Length; i++ )
                _pixels[ i ] = Fix( colors[ i ] );
        }

        private Color32 Fix( Color32 c )
        {
            if ( !HasAlpha )
                c.a = 255;
            return c;
        }

        /// <summary>Reallocates: the contents are lost, as in the engine.</summary>
        public bool Resize( int width, int height )
        {
            Allocate( width, height );
            return true;
        }

        public bool Resize( int width, int height, TextureFormat format, bool hasMipMap )
        {
            _format = format;
            Allocate( width, height );
            return true;
        }

        /// <summary>
        /// Both Apply overloads are empty because pixel changes take effect at once in this stub.
        /// Unity needs Apply to upload changes to the GPU.
        /// </summary>
        public void Apply() { }
        public void Apply( bool updateMipmaps, bool makeNoLongerReadable = false ) { }
    }

    public class TextAsset : Object
    {
        private readonly byte[] _bytes;

        public TextAsset() : this( new byte[ 0 ] ) { }
        public TextAsset( string text ) : this( Encoding.UTF8.GetBytes( text ?? "" ) ) { }
        public TextAsset( byte[] bytes ) { _bytes = bytes ?? new byte[ 0 ]; }

        public byte[] bytes { get { return ( byte[] )_bytes.Clone(); } }
        public string text { get { return Encoding.UTF8.GetString( _bytes ); } }

        public override string ToString() { return text; }
    }

    /// <summary>
    /// Assets from the folder named by the setting TALLAREN_RESOURCES (default "Resources" beside the
    /// program): .png/.jpg/.jpeg load as Texture2D, other files as TextAsset; null when missing.
    /// </summary>
    public static class Resources
    {
        private static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();

        private static string Folder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable( "TALLAREN_RESOURCES" );
                return string.IsNullOrEmpty( folder ) ? Path.Combine( AppContext.BaseDirectory, "Resources" ) : folder;
            }
        }

        public static Object Load( string path ) { return Load( path, typeof( Object ) ); }
        public static T Load<T>( string path ) where T : Object { return ( T )Load( path, typeof( T ) ); }

        public static Object Load( string path, Type systemTypeInstance )
        {
            if ( string.IsNullOrEmpty( path ) )
                return null;
            string full = Path.Combine( Folder, path.Replace( '/', Path.DirectorySeparatorChar ) );
            string dir = Path.GetDirectoryName( full );
            string name = Path.GetFileName( full );
            if ( !Directory.Exists( dir ) )
                return null;
            string[] files = Directory.GetFiles( dir );
            Array.Sort( files, StringComparer.Ordinal );
            // Asking for TextAsset loads even a .png or .jpg as raw bytes. In Unity such files are
            // imported as textures, so a TextAsset load of them gives null.
            bool wantText = systemTypeInstance == typeof( TextAsset );
            foreach ( string file in files )
            {
                if ( Path.GetFileNameWithoutExtension( file ) != name )
                    continue;
                Object asset = LoadFile( file, wantText );
                if ( asset != null && systemTypeInstance.IsInstanceOfType( asset ) )
                    return asset;
            }
            return null;
        }

        private static Object LoadFile( string file, bool wantText )
        {
            string ext = Path.GetExtension( file ).ToLowerInvariant();
            bool image = !wantText && ( ext == ".png" || ext == ".jpg" || ext == ".jpeg" );
            string key = ( image ? "T|" : "A|" ) + file;
            if ( s_cache.TryGetValue( key, out Object cached ) && cached != null )
                return cached;
            byte[] bytes = File.ReadAllBytes( file );
            Object asset;
            if ( image )
            {
                Texture2D texture = new Texture2D( 2, 2 );
                if ( !texture.LoadImage( bytes ) )
                    return null;
                asset = texture;
            }
            else
                asset = new TextAsset( bytes );
            asset.name = Path.GetFileNameWithoutExtension( file );
            s_cache[ key ] = asset;
            return asset;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Nothing is freed and s_cache keeps every loaded asset, whereas Unity unloads assets
            // that nothing references.
            return new AsyncOperation { _isDone = true };
        }
    }

    public struct WebCamDevice
    {
        internal string _name;
        internal bool _isFrontFacing;

        public string name { get { return _name; } }
        public bool isFrontFacing { get { return _isFrontFacing; } }
    }

    public sealed class WebCamTexture : Texture
    {
        private Color32[] _frame;
        private int _frameWidth = 16;
        private int _frameHeight = 16;
        private bool _playing;

        public WebCamTexture() : this( "", 0, 0, 0 ) { }
        public WebCamTexture( string deviceName ) : this( deviceName, 0, 0, 0 ) { }
        public WebCamTexture( int requestedWidth, int requestedHeight ) : this( "", requestedWidth, requestedHeight, 0 ) { }
        public WebCamTexture( string deviceName, int requestedWidth, int requestedHeight ) : this( deviceName, requestedWidth, requestedHeight, 0 ) { }

        public WebCamTexture( string deviceName, int requestedWidth, int requestedHeight, int requestedFPS )
        {
            this.deviceName = deviceName;
            this.requestedWidth = requestedWidth;
            this.requestedHeight = requestedHeight;
            this.requestedFPS = requestedFPS;
        }

        private static string ImageFile { get { return Environment.GetEnvironmentVariable( "TALLAREN_CAMERA" ); } }

        /// <summary>One device named "Camera" when TALLAREN_CAMERA is set, none otherwise.</summary>
        public static WebCamDevice[] devices
        {
            get
            {
                if ( string.IsNullOrEmpty( ImageFile ) )
                    return new WebCamDevice[ 0 ];
                return new[] { new WebCamDevice { _name = "Camera", _isFrontFacing = false } };
            }
        }

        public string deviceName { get; set; }
        public int requestedWidth { get; set; }
        public int requestedHeight { get; set; }
        public float requestedFPS { get; set; }

        /// <summary>
        /// The requested width, height and FPS are ignored: after Play the size is always that of
        /// the image file. Unity tries to match the requested values.
        /// </summary>
        public override int width { get { return _frameWidth; } }
        public override int height { get { return _frameHeight; } }
        public bool isPlaying { get { return _playing; } }
        /// <summary>
        /// This is true on every frame while playing. Unity reports true only on frames when a new
        /// camera frame arrived.
        /// </summary>
        public bool didUpdateThisFrame { get { return _playing; } }

        public void Play()
        {
            if ( _frame == null )
            {
                string file = ImageFile;
                Texture2D image = new Texture2D( 2, 2 );
                if ( string.IsNullOrEmpty( file ) || !File.Exists( file ) || !image.LoadImage( File.ReadAllBytes( file ) ) )
                {
                    Debug.LogError( "Could not start the camera: no image at TALLAREN_CAMERA (" + file + ")" );
                    return;
                }
                _frame = image.GetPixels32();
                _frameWidth = image.width;
                _frameHeight = image.height;
            }
            _playing = true;
        }

        public void Pause() { _playing = false; }
        public void Stop() { _playing = false; }

        public Color32[] GetPixels32() { return GetPixels32( null ); }

        public Color32[] GetPixels32( Color32[] colors )
        {
            Color32[] frame = _frame ?? new Color32[ _frameWidth * _frameHeight ];
            if ( colors == null || colors.Length != frame.Length )
                return ( Color32[] )frame.Clone();
            Array.Copy( frame, colors, frame.Length );
            return colors;
        }

        public Color[] GetPixels()
        {
            Color32[] frame = GetPixels32();
            Color[] colors = new Color[ frame.Length ];
            for ( int i = 0; i < frame.Length; i++ )
                colors[ i ] = frame[ i ];
            return colors;
        }
    }
}
