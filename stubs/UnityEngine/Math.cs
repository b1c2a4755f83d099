// Stand-in for Unity's value types and math helpers: Mathf, Vector2, Vector3, Color,
// Color32 and Rect, with Unity's approximate equality operators.
using System;
using System.Globalization;

namespace UnityEngine
{
    public static class Mathf
    {
        public static readonly float Epsilon = float.Epsilon;

        public static float Abs( float f ) { return Math.Abs( f ); }
        public static int Abs( int value ) { return Math.Abs( value ); }
        public static float Sqrt( float f ) { return ( float )Math.Sqrt( f ); }
        public static float Min( float a, float b ) { return a < b ? a : b; }
        public static float Max( float a, float b ) { return a > b ? a : b; }
        public static int Min( int a, int b ) { return a < b ? a : b; }
        public static int Max( int a, int b ) { return a > b ? a : b; }
        public static float Round( float f ) { return ( float )Math.Round( f ); }
        public static float Floor( float f ) { return ( float )Math.Floor( f ); }
        public static int RoundToInt( float f ) { return ( int )Math.Round( f ); }
        public static int FloorToInt( float f ) { return ( int )Math.Floor( f ); }

        public static float Clamp( float value, float min, float max ) { return value < min ? min : value > max ? max : value; }
        public static int Clamp( int value, int min, int max ) { return value < min ? min : value > max ? max : value; }
        public static float Clamp01( float value ) { return Clamp( value, 0f, 1f ); }
        public static float Lerp( float a, float b, float t ) { return a + ( b - a ) * Clamp01( t ); }

        public static bool Approximately( float a, float b )
        {
            return Math.Abs( b - a ) < Math.Max( 1E-06f * Math.Max( Math.Abs( a ), Math.Abs( b ) ), Epsilon * 8f );
        }
    }

    public struct Vector2 : IEquatable<Vector2>
    {
        public float x;
        public float y;

        public Vector2( float x, float y ) { this.x = x; this.y = y; }

        public static Vector2 zero { get { return new Vector2( 0f, 0f ); } }
        public static Vector2 one { get { return new Vector2( 1f, 1f ); } }

        public float sqrMagnitude { get { return x * x + y * y; } }
        public float magnitude { get { return Mathf.Sqrt( sqrMagnitude ); } }

        public static float Distance( Vector2 a, Vector2 b ) { return ( a - b ).magnitude; }

        public static Vector2 operator +( Vector2 a, Vector2 b ) { return new Vector2( a.x + b.x, a.y + b.y ); }
        public static Vector2 operator -( Vector2 a, Vector2 b ) { return new Vector2( a.x - b.x, a.y - b.y ); }
        public static Vector2 operator -( Vector2 a ) { return new Vector2( -a.x, -a.y ); }
        public static Vector2 operator *( Vector2 a, float d ) { return new Vector2( a.x * d, a.y * d ); }
        public static Vector2 operator *( float d, Vector2 a ) { return new Vector2( a.x * d, a.y * d ); }
        public static Vector2 operator /( Vector2 a, float d ) { return new Vector2( a.x / d, a.y / d ); }
        public static bool operator ==( Vector2 a, Vector2 b ) { return ( a - b ).sqrMagnitude < 9.99999944E-11f; }
        public static bool operator !=( Vector2 a, Vector2 b ) { return !( a == b ); }
        public static implicit operator Vector3( Vector2 v ) { return new Vector3( v.x, v.y, 0f ); }
        public static implicit operator Vector2( Vector3 v ) { return new Vector2( v.x, v.y ); }

        public bool Equals( Vector2 other ) { return x == other.x && y == other.y; }
        public override bool Equals( object other ) { return other is Vector2 v && Equals( v ); }
        /// <summary>
        /// HashCode.Combine is seeded randomly for each process, so the hashes of Vector2, Vector3
        /// and Color differ from run to run. Unity builds them from the components' own float
        /// hashes, which give the same value every run. Equals and == behave as in Unity.
        /// </summary>
        public override int GetHashCode() { return HashCode.Combine( x, y ); }
        public override string ToString() { return string.Format( CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y ); }
    }

    public struct Vector3 : IEquatable<Vector3>
    {
        public float x;
        public float y;
        public float z;

        public Vector3( float x, float y, float z ) { this.x = x; this.y = y; this.z = z; }
        public Vector3( float x, float y ) { this.x = x; this.y = y; z = 0f; }

        public static Vector3 zero { get { return new Vector3( 0f, 0f, 0f ); } }
        public static Vector3 one { get { return new Vector3( 1f, 1f, 1f ); } }

        public float sqrMagnitude { get { return x * x + y * y + z * z; } }
        public float magnitude { get { return Mathf.Sqrt( sqrMagnitude ); } }

        public static float Distance( Vector3 a, Vector3 b ) { return ( a - b ).magnitude; }
        public static Vector3 Scale( Vector3 a, Vector3 b ) { return new Vector3( a.x * b.x, a.y * b.y, a.z * b.z ); }

        public static Vector3 operator +( Vector3 a, Vector3 b ) { return new Vector3( a.x + b.x, a.y + b.y, a.z + b.z ); }
        public static Vector3 operator -( Vector3 a, Vector3 b ) { return new Vector3( a.x - b.x, a.y - b.y, a.z - b.z ); }
        public static Vector3 operator -( Vector3 a ) { return new Vector3( -a.x, -a.y, -a.z ); }
        public static Vector3 operator *( Vector3 a, float d ) { return new Vector3( a.x * d, a.y * d, a.z * d ); }
        public static Vector3 operator *( float d, Vector3 a ) { return new Vector3( a.x * d, a.y * d, a.z * d ); }
        public static Vector3 operator /( Vector3 a, float d ) { return new Vector3( a.x / d, a.y / d, a.z / d ); }
        public static bool operator ==( Vector3 a, Vector3 b ) { return ( a - b ).sqrMagnitude < 9.99999944E-11f; }
        public static bool operator !=( Vector3 a, Vector3 b ) { return !( a == b ); }

        public bool Equals( Vector3 other ) { return x == other.x && y == other.y && z == other.z; }
        public override bool Equals( object other ) { return other is Vector3 v && Equals( v ); }
        public override int GetHashCode() { return HashCode.Combine( x, y, z ); }
        public override string ToString() { return string.Format( CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z ); }
    }

    public struct Color : IEquatable<Color>
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color( float r, float g, float b, float a ) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color( float r, float g, float b ) : this( r, g, b, 1f ) { }

        public static Color white { get { return new Color( 1f, 1f, 1f, 1f ); } }
        public static Color red { get { return new Color( 1f, 0f, 0f, 1f ); } }
        public static Color green { get { return new Color( 0f, 1f, 0f, 1f ); } }
        public static Color blue { get { return new Color( 0f, 0f, 1f, 1f ); } }
        public static Color yellow { get { return new Color( 1f, 0.92156863f, 0.015686275f, 1f ); } }
        public static Color gray { get { return new Color( 0.5f, 0.5f, 0.5f, 1f ); } }
        public static Color grey { get { return gray; } }

        public static Color Lerp( Color a, Color b, float t )
        {
            t = Mathf.Clamp01( t );
            return new Color( a.r + ( b.r - a.r ) * t, a.g + ( b.g - a.g ) * t, a.b + ( b.b - a.b ) * t, a.a + ( b.a - a.a ) * t );
        }

        public static Color operator *( Color a, Color b ) { return new Color( a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a ); }
        public static Color operator *( Color a, float d ) { return new Color( a.r * d, a.g * d, a.b * d, a.a * d ); }

        public static bool operator ==( Color lhs, Color rhs )
        {
            float dr = lhs.r - rhs.r, dg = lhs.g - rhs.g, db = lhs.b - rhs.b, da = lhs.a - rhs.a;
            return dr * dr + dg * dg + db * db + da * da < 9.99999944E-11f;
        }

        public static bool operator !=( Color lhs, Color rhs ) { return !( lhs == rhs ); }

        public bool Equals( Color other ) { return r == other.r && g == other.g && b == other.b && a == other.a; }
        public override bool Equals( object other ) { return other is Color c && Equals( c ); }
        public override int GetHashCode() { return HashCode.Combine( r, g, b, a ); }
        public override string ToString() { return string.Format( CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a ); }
    }

    public struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32( byte r, byte g, byte b, byte a ) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static implicit operator Color32( Color c )
        {
            return new Color32( ToByte( c.r ), ToByte( c.g ), ToByte( c.b ), ToByte( c.a ) );
        }

        public static implicit operator Color( Color32 c ) { return new Color( c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f ); }

        private static byte ToByte( float f ) { return ( byte )Math.Round( Mathf.Clamp01( f ) * 255f ); }

        public override string ToString() { return "RGBA(" + r + ", " + g + ", " + b + ", " + a + ")"; }
    }

    public struct Rect
    {
        public float x { get; set; }
        public float y { get; set; }
        public float width { get; set; }
        public float height { get; set; }

        public Rect( float x, float y, float width, float height )
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public override string ToString() { return string.Format( CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height ); }
    }
}
