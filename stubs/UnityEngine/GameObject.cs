// Stand-in for Unity's UnityEngine.GameObject: a named node with a Transform and components,
// active/inactive state, component lookup and GameObject.Find by name or "/A/B" path.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    /// <summary>
    /// This class has no tag, CompareTag or FindWithTag, which Unity's GameObject provides.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal long _serial;
        private readonly Transform _transform;
        private string _goName;

        public GameObject() : this( "New Game Object" ) { }

        public GameObject( string name )
        {
            _goName = name ?? "";
            _transform = new Transform();
            _transform._gameObject = this;
            _components.Add( _transform );
            Player.Register( this );
        }

        public GameObject( string name, params Type[] components ) : this( name )
        {
            foreach ( Type t in components )
                AddComponent( t );
        }

        internal override string GetName() { return _goName; }
        internal override void SetName( string value ) { _goName = value ?? ""; }

        public Transform transform { get { return _transform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any int is kept here, whereas Unity accepts only layers 0 to 31 and logs an error for
        /// any other value.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf { get { return _activeSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                for ( Transform t = _transform; t != null; t = t._parent )
                    if ( !t._gameObject._activeSelf )
                        return false;
                return !_destroyed;
            }
        }

        public void SetActive( bool value ) { Player.SetActive( this, value ); }

        public T AddComponent<T>() where T : Component { return ( T )AddComponent( typeof( T ) ); }
        public Component AddComponent( Type componentType ) { return Player.AddComponent( this, componentType, true ); }

        public T GetComponent<T>()
        {
            foreach ( Component c in _components )
                if ( c is T t )
                    return t;
            return default( T );
        }

        public Component GetComponent( Type type )
        {
            foreach ( Component c in _components )
                if ( type.IsInstanceOfType( c ) )
                    return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> result = new List<T>();
            foreach ( Component c in _components )
                if ( c is T t )
                    result.Add( t );
            return result.ToArray();
        }

        /// <summary>Depth first: this object, then its children; inactive objects are skipped unless includeInactive.</summary>
        public T GetComponentInChildren<T>( bool includeInactive = false )
        {
            List<T> found = new List<T>();
            Collect( this, includeInactive, found, true );
            return found.Count > 0 ? found[0] : default( T );
        }

        public T[] GetComponentsInChildren<T>( bool includeInactive = false )
        {
            List<T> found = new List<T>();
            Collect( this, includeInactive, found, false );
            return found.ToArray();
        }

        private static bool Collect<T>( GameObject go, bool includeInactive, List<T> found, bool firstOnly )
        {
            if ( !includeInactive && !go.activeInHierarchy )
                return false;
            foreach ( Component c in go._components )
            {
                if ( c is T t )
                {
                    found.Add( t );
                    if ( firstOnly )
                        return true;
                }
            }
            foreach ( Transform child in go._transform._children )
                if ( Collect( child._gameObject, includeInactive, found, firstOnly ) )
                    return true;
            return false;
        }

        public T GetComponentInParent<T>( bool includeInactive = false )
        {
            for ( Transform t = _transform; t != null; t = t._parent )
            {
                if ( !includeInactive && !t._gameObject.activeInHierarchy )
                    continue;
                T c = t._gameObject.GetComponent<T>();
                if ( c != null )
                    return c;
            }
            return default( T );
        }

        public void SendMessage( string methodName ) { Player.SendMessage( this, methodName, null, false, SendMessageOptions.RequireReceiver ); }
        public void SendMessage( string methodName, object value ) { Player.SendMessage( this, methodName, value, true, SendMessageOptions.RequireReceiver ); }
        public void SendMessage( string methodName, object value, SendMessageOptions options ) { Player.SendMessage( this, methodName, value, true, options ); }

        /// <summary>
        /// Active object by name, or by path: "/Root/Child" from a root object, "A/B" from any object named A.
        /// </summary>
        public static GameObject Find( string name )
        {
            if ( string.IsNullOrEmpty( name ) )
                return null;
            bool absolute = name.StartsWith( "/" );
            string path = absolute ? name.Substring( 1 ) : name;
            int slash = path.IndexOf( '/' );
            string first = slash < 0 ? path : path.Substring( 0, slash );
            string rest = slash < 0 ? null : path.Substring( slash + 1 );
            foreach ( GameObject go in Player.AllObjects() )
            {
                if ( go._destroyed || go.name != first || ( absolute && go._transform._parent != null ) )
                    continue;
                Transform found = rest == null ? go._transform : go._transform.Find( rest );
                if ( found != null && found._gameObject.activeInHierarchy )
                    return found._gameObject;
            }
            return null;
        }
    }
}
