// Stand-in for Unity's small static services and declarations: Time (simulated clock), Screen,
// Resolution, Application, Input, Debug (to standard output), the enums and attributes the code
// uses, AndroidJavaClass/AndroidJavaObject (inert: only reached on Android), and the
// UnityEngine.UI / UnityEngine.SceneManagement namespaces (imported only).
using System;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    /// <summary>
    /// The clock moves only when Advance is called, by exactly 1/30 s times timeScale per frame. In
    /// Unity, Time follows the real time each frame took.
    /// </summary>
    public static class Time
    {
        private const float FrameSeconds = 1f / 30f;
        private static float s_time;
        private static float s_unscaledTime;
        private static int s_frameCount;

        public static float time { get { return s_time; } }
        public static float unscaledTime { get { return s_unscaledTime; } }
        public static float deltaTime { get { return FrameSeconds * timeScale; } }
        public static float unscaledDeltaTime { get { return FrameSeconds; } }
        public static float timeScale { get; set; } = 1f;
        internal static int frameCount { get { return s_frameCount; } }

        internal static void Advance()
        {
            s_frameCount++;
            s_time += deltaTime;
            s_unscaledTime += FrameSeconds;
        }

        internal static void Reset()
        {
            s_time = 0f;
            s_unscaledTime = 0f;
            s_frameCount = 0;
            timeScale = 1f;
        }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    /// <summary>Screen size: 1920x1080 (landscape) unless set.</summary>
    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi { get; set; } = 96f;
        public static bool fullScreen { get; set; }

        public static Resolution currentResolution
        {
            // The refresh rate is always 60, and the size always mirrors Screen.width and
            // Screen.height. In Unity, currentResolution reports the display's mode.
            get { return new Resolution { width = width, height = height, refreshRate = 60 }; }
        }

        public static void SetResolution( int width, int height, bool fullscreen )
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16
    }

    public static class Application
    {
        /// <summary>
        /// Always LinuxPlayer, whatever the host system is, so platform checks such as the Android
        /// one never pass here.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// A fixed string in this stub. Unity returns the version set in the project's player
        /// settings.
        /// </summary>
        public static string version { get { return "1.0"; } }
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27
    }

    public enum DeviceOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        FaceUp = 5,
        FaceDown = 6
    }

    /// <summary>No keyboard or sensors here: keys are never pressed; the pointer position can be set.</summary>
    public static class Input
    {
        public static Vector3 mousePosition { get; set; }
        public static DeviceOrientation deviceOrientation { get; set; } = DeviceOrientation.Unknown;

        public static bool GetKeyUp( KeyCode key ) { return false; }
    }

    /// <summary>Console log to standard output; rich-text tags are dropped.</summary>
    public static class Debug
    {
        private static readonly Regex s_tags = new Regex( "</?(b|i|color|size)(=[^>]*)?>" );

        public static void Log( object message ) { Write( "", message ); }
        /// <summary>
        /// The context argument is ignored in every overload. In the Unity editor it selects the
        /// related object when the log entry is clicked.
        /// </summary>
        public static void Log( object message, Object context ) { Write( "", message ); }
        public static void LogWarning( object message ) { Write( "Warning: ", message ); }
        public static void LogWarning( object message, Object context ) { Write( "Warning: ", message ); }
        public static void LogError( object message ) { Write( "Error: ", message ); }
        public static void LogError( object message, Object context ) { Write( "Error: ", message ); }
        public static void LogException( Exception exception ) { Write( "Exception: ", exception ); }
        public static void LogException( Exception exception, Object context ) { Write( "Exception: ", exception ); }

        private static void Write( string prefix, object message )
        {
            string text = message == null || ( message is Object o && Object.IsNull( o ) ) ? "Null" : message.ToString();
            Console.Out.WriteLine( prefix + s_tags.Replace( text, "" ) );
        }
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    [AttributeUsage( AttributeTargets.Field )]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage( AttributeTargets.Field, AllowMultiple = true )]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;

        public HeaderAttribute( string header ) { this.header = header; }
    }

    [AttributeUsage( AttributeTargets.Field )]
    public class TooltipAttribute : Attribute
    {
        public readonly string tooltip;

        public TooltipAttribute( string tooltip ) { this.tooltip = tooltip; }
    }

    [AttributeUsage( AttributeTargets.Class )]
    public sealed class ExecuteInEditMode : Attribute
    {
    }

    /// <summary>AddComponent adds the required components first, as the engine does.</summary>
    [AttributeUsage( AttributeTargets.Class, AllowMultiple = true )]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public Type m_Type1;
        public Type m_Type2;

        public RequireComponent( Type requiredComponent ) { m_Type0 = requiredComponent; }
        public RequireComponent( Type requiredComponent, Type requiredComponent2 ) : this( requiredComponent ) { m_Type1 = requiredComponent2; }
        public RequireComponent( Type requiredComponent, Type requiredComponent2, Type requiredComponent3 ) : this( requiredComponent, requiredComponent2 ) { m_Type2 = requiredComponent3; }
    }

    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject( string className, params object[] args ) { }

        public void Call( string methodName, params object[] args ) { }
        public ReturnType Call<ReturnType>( string methodName, params object[] args ) { return default( ReturnType ); }
        public FieldType GetStatic<FieldType>( string fieldName ) { return default( FieldType ); }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass( string className ) : base( className ) { }
    }
}

namespace UnityEngine.UI
{
    internal static class Placeholder
    {
    }
}

namespace UnityEngine.SceneManagement
{
    internal static class Placeholder
    {
    }
}
