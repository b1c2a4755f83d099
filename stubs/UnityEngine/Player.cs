// Stand-in for the Unity player's own loop (no counterpart in the engine's API): the scene's
// objects, the lifecycle messages called by name (Awake, OnEnable, Start, Update, LateUpdate,
// OnDisable, OnDestroy), the frame loop, end-of-frame Destroy and Instantiate's cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine
{
    public static partial class Player
    {
        private static readonly List<GameObject> s_objects = new List<GameObject>();
        private static readonly List<KeyValuePair<Object, float>> s_pendingDestroy = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();
        private static long s_serial;
        private static int s_hold;
        internal static GameObject _pendingOwner;

        #region Frame loop

        /// <summary>
        /// Runs build() with lifecycle messages held back, then calls Awake (then OnEnable) on every
        /// behaviour of each active object created during build, as a scene load does.
        /// </summary>
        public static void LoadScene( Action build )
        {
            long first = s_serial;
            s_hold++;
            try
            {
                build();
            }
            finally
            {
                s_hold--;
            }
            if ( s_hold > 0 )
                return;
            foreach ( GameObject go in s_objects.ToArray() )
            {
                if ( go._serial <= first || go._destroyed || !go.activeInHierarchy )
                    continue;
                foreach ( Component c in go._components.ToArray() )
                    if ( c is Behaviour b )
                        Wake( b );
            }
        }

        /// <summary>
        /// One frame: Start for behaviours not yet started, Update, coroutines, LateUpdate, end-of-frame destroys.
        /// </summary>
        public static void Frame()
        {
            Time.Advance();
            List<Behaviour> live = LiveBehaviours();
            foreach ( Behaviour b in live )
            {
                if ( !b._awoken )
                    Wake( b );
                if ( !b._started && b._enabled && b._awoken && IsLive( b ) )
                {
                    b._started = true;
                    Send( b, "Start" );
                }
            }
            foreach ( Behaviour b in live )
                if ( b._started && b._enabled && IsLive( b ) )
                    Send( b, "Update" );
            RunCoroutines();
            foreach ( Behaviour b in live )
                if ( b._started && b._enabled && IsLive( b ) )
                    Send( b, "LateUpdate" );
            ProcessDestroys();
        }

        internal static int _pendingRequests;

        /// <summary>Web requests sent and not yet answered.</summary>
        public static int PendingRequests { get { return System.Threading.Volatile.Read( ref _pendingRequests ); } }

        /// <summary>
        /// Runs frames (about 1 ms apart, so web requests progress) until condition() holds or
        /// `seconds` of real time pass; returns condition().
        /// </summary>
        public static bool RunUntil( Func<bool> condition, float seconds )
        {
            Stopwatch watch = Stopwatch.StartNew();
            while ( !condition() )
            {
                if ( watch.Elapsed.TotalSeconds >= seconds )
                    return condition();
                Frame();
                Thread.Sleep( 1 );
            }
            return true;
        }

        /// <summary>Forgets every object (they become destroyed, without messages) and resets Time.</summary>
        public static void Clear()
        {
            foreach ( GameObject go in s_objects )
            {
                go._destroyed = true;
                foreach ( Component c in go._components )
                    c._destroyed = true;
            }
            s_objects.Clear();
            s_coroutines.Clear();
            s_pendingDestroy.Clear();
            s_hold = 0;
            Time.Reset();
        }

        private static bool IsLive( Behaviour b )
        {
            return !b._destroyed && b._gameObject != null && b._gameObject.activeInHierarchy;
        }

        private static List<Behaviour> LiveBehaviours()
        {
            List<Behaviour> result = new List<Behaviour>();
            foreach ( GameObject go in s_objects.ToArray() )
                if ( go.transform._parent == null && go._activeSelf )
                    CollectBehaviours( go, result );
            return result;
        }

        private static void CollectBehaviours( GameObject go, List<Behaviour> result )
        {
            foreach ( Component c in go._components )
                if ( c is Behaviour b )
                    result.Add( b );
            foreach ( Transform child in go.transform._children )
                if ( child._gameObject._activeSelf )
                    CollectBehaviours( child._gameObject, result );
        }

        #endregion

        #region Objects and messages

        internal static void Register( GameObject go )
        {
            go._serial = ++s_serial;
            s_objects.Add( go );
        }

        internal static GameObject[] AllObjects() { return s_objects.ToArray(); }

        /// <summary>Objects of the given type (GameObjects or components) in creation order.</summary>
        internal static IEnumerable<Object> FindObjects( Type type, bool includeInactive )
        {
            foreach ( GameObject go in s_objects.ToArray() )
            {
                if ( go._destroyed || ( !includeInactive && !go.activeInHierarchy ) )
                    continue;
                if ( type.IsInstanceOfType( go ) )
                    yield return go;
                foreach ( Component c in go._components.ToArray() )
                    if ( type.IsInstanceOfType( c ) )
                        yield return c;
            }
        }

        private static MethodInfo FindMethod( Type type, string name, int parameters )
        {
            (Type, string, int) key = ( type, name, parameters );
            if ( s_methods.TryGetValue( key, out MethodInfo found ) )
                return found;
            for ( Type t = type; t != null && t != typeof( MonoBehaviour ) && t != typeof( object ); t = t.BaseType )
            {
                foreach ( MethodInfo m in t.GetMethods( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly ) )
                {
                    if ( m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == parameters )
                    {
                        found = m;
                        break;
                    }
                }
                if ( found != null )
                    break;
            }
            s_methods[ key ] = found;
            return found;
        }

        /// <summary>Calls a message method by name; exceptions are logged, as the engine does.</summary>
        private static bool Send( Component target, string name, object[] args = null )
        {
            MethodInfo m = FindMethod( target.GetType(), name, args == null ? 0 : args.Length );
            if ( m == null )
                return false;
            try
            {
                object result = m.Invoke( target, args );
                if ( result is IEnumerator routine && target is MonoBehaviour mb )
                    StartCoroutine( mb, routine );
            }
            catch ( TargetInvocationException e )
            {
                Debug.LogException( e.InnerException ?? e );
            }
            catch ( Exception e )
            {
                Debug.LogException( e );
            }
            return true;
        }

        internal static void SendMessage( GameObject go, string name, object value, bool hasValue, SendMessageOptions options )
        {
            // Whether go is active is never checked here, whereas Unity sends no messages to
            // inactive objects. Disabled behaviours still receive the message, as they do in
            // Unity.
            bool received = false;
            foreach ( Component c in go._components.ToArray() )
            {
                if ( !( c is MonoBehaviour ) )
                    continue;
                if ( hasValue && Send( c, name, new object[] { value } ) )
                    received = true;
                else if ( Send( c, name ) )
                    received = true;
            }
            if ( !received && options == SendMessageOptions.RequireReceiver )
                Debug.LogError( "SendMessage " + name + " has no receiver!" );
        }

        /// <summary>Awake (first time) and OnEnable (when enabled) for a behaviour on an active object.</summary>
        private static void Wake( Behaviour b )
        {
            if ( !IsLive( b ) )
                return;
            if ( !b._awoken )
            {
                b._awoken = true;
                Send( b, "Awake" );
            }
            if ( b._enabled && !b._onEnableCalled && IsLive( b ) )
            {
                b._onEnableCalled = true;
                Send( b, "OnEnable" );
            }
        }

        private static void Sleep( Behaviour b )
        {
            if ( b._onEnableCalled )
            {
                b._onEnableCalled = false;
                Send( b, "OnDisable" );
            }
        }

        private static void Activate( GameObject go )
        {
            if ( !go.activeInHierarchy )
                return;
            foreach ( Component c in go._components.ToArray() )
                if ( c is Behaviour b )
                    Wake( b );
            foreach ( Transform child in go.transform._children.ToArray() )
                if ( child._gameObject._activeSelf )
                    Activate( child._gameObject );
        }

        private static void Deactivate( GameObject go )
        {
            foreach ( Component c in go._components.ToArray() )
            {
                if ( c is MonoBehaviour mb )
                    StopAllCoroutines( mb );
                if ( c is Behaviour b )
                    Sleep( b );
            }
            foreach ( Transform child in go.transform._children.ToArray() )
                if ( child._gameObject._activeSelf )
                    Deactivate( child._gameObject );
        }

        internal static void SetActive( GameObject go, bool value )
        {
            if ( go._activeSelf == value )
                return;
            bool was = go.activeInHierarchy;
            go._activeSelf = value;
            bool now = go.activeInHierarchy;
            if ( was == now || s_hold > 0 )
                return;
            if ( now )
                Activate( go );
            else
                Deactivate( go );
        }

        internal static void SetEnabled( Behaviour b, bool value )
        {
            if ( b._enabled == value )
                return;
            b._enabled = value;
            if ( s_hold > 0 )
                return;
            if ( value )
                Wake( b );
            else
                Sleep( b );
        }

        internal static void SetParent( Transform child, Transform parent, bool worldPositionStays )
        {
            if ( parent == child._parent )
                return;
            for ( Transform t = parent; t != null; t = t._parent )
            {
                if ( t == child )
                {
                    Debug.LogError( "Cannot make " + child.name + " a child of its own descendant" );
                    return;
                }
            }
            GameObject go = child._gameObject;
            bool was = go.activeInHierarchy;
            Vector3 position = child.position;
            Vector3 scale = child.lossyScale;
            if ( child._parent != null )
                child._parent._children.Remove( child );
            child._parent = parent;
            if ( parent != null )
                parent._children.Add( child );
            // Only world position and scale are restored, and the local rotation is left as it
            // was. Unity's SetParent with worldPositionStays also keeps the world rotation.
            if ( worldPositionStays )
            {
                child.position = position;
                Vector3 ps = parent != null ? parent.lossyScale : Vector3.one;
                child._localScale = new Vector3( ps.x != 0 ? scale.x / ps.x : scale.x, ps.y != 0 ? scale.y / ps.y : scale.y, ps.z != 0 ? scale.z / ps.z : scale.z );
            }
            bool now = go.activeInHierarchy;
            if ( was == now || s_hold > 0 )
                return;
            if ( now )
                Activate( go );
            else
                Deactivate( go );
        }

        internal static Component AddComponent( GameObject go, Type type, bool addRequired )
        {
            if ( type == null || !typeof( Component ).IsAssignableFrom( type ) || type.IsAbstract || type == typeof( Transform ) )
            {
                Debug.LogError( "AddComponent: cannot add " + type );
                return null;
            }
            if ( addRequired )
            {
                foreach ( RequireComponent req in type.GetCustomAttributes( typeof( RequireComponent ), true ) )
                    foreach ( Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 } )
                        if ( t != null && go.GetComponent( t ) == null )
                            AddComponent( go, t, true );
            }
            GameObject previous = _pendingOwner;
            _pendingOwner = go;
            Component c;
            try
            {
                c = ( Component )Activator.CreateInstance( type, true );
            }
            finally
            {
                _pendingOwner = previous;
            }
            c._gameObject = go;
            go._components.Add( c );
            if ( c is Behaviour b && s_hold == 0 )
                Wake( b );
            return c;
        }

        #endregion

        #region Destroy

        internal static void QueueDestroy( Object obj, float delay )
        {
            if ( Object.IsNull( obj ) )
                return;
            s_pendingDestroy.Add( new KeyValuePair<Object, float>( obj, Time.time + delay ) );
        }

        private static void ProcessDestroys()
        {
            List<Object> due = new List<Object>();
            for ( int i = 0; i < s_pendingDestroy.Count; i++ )
            {
                if ( s_pendingDestroy[ i ].Value <= Time.time )
                {
                    due.Add( s_pendingDestroy[ i ].Key );
                    s_pendingDestroy.RemoveAt( i-- );
                }
            }
            foreach ( Object obj in due )
                DestroyNow( obj );
        }

        internal static void DestroyNow( Object obj )
        {
            if ( Object.IsNull( obj ) )
                return;
            if ( obj is GameObject go )
            {
                Transform parent = go.transform._parent;
                DestroyTree( go );
                if ( parent != null )
                    parent._children.Remove( go.transform );
            }
            else if ( obj is Transform )
                Debug.LogError( "Destroying the transform component is not allowed; destroy the GameObject instead." );
            else if ( obj is Component c )
            {
                DestroyComponent( c );
                c._gameObject._components.Remove( c );
            }
            else
                obj._destroyed = true;
        }

        private static void DestroyComponent( Component c )
        {
            if ( c is MonoBehaviour mb )
                StopAllCoroutines( mb );
            if ( c is Behaviour b )
            {
                Sleep( b );
                if ( b._awoken )
                    Send( b, "OnDestroy" );
            }
            c._destroyed = true;
        }

        private static void DestroyTree( GameObject go )
        {
            foreach ( Component c in go._components.ToArray() )
                DestroyComponent( c );
            foreach ( Transform child in go.transform._children.ToArray() )
                DestroyTree( child._gameObject );
            go._destroyed = true;
            s_objects.Remove( go );
        }

        #endregion

        #region Instantiate

        /// <summary>
        /// Clones a GameObject (or a component's GameObject) with its whole hierarchy; references
        /// inside the clone point to the cloned objects. Awake/OnEnable run on the clone if active.
        /// </summary>
        internal static Object Clone( Object original, Transform parent, bool worldPositionStays, bool atRoot )
        {
            if ( Object.IsNull( original ) )
                throw new ArgumentException( "The Object you want to instantiate is null." );
            GameObject source = original as GameObject ?? ( original as Component )?._gameObject;
            if ( source == null )
                return original.CloneObject();

            Dictionary<object, object> map = new Dictionary<object, object>( ReferenceEqualityComparer.Instance );
            GameObject root;
            s_hold++;
            try
            {
                root = CopyTree( source, map );
                root.name = source.name + "(Clone)";
                // Only position and scale come from the source's world values, and the rotation
                // stays the source's local angles. Unity's Instantiate gives the clone the
                // source's world rotation.
                if ( atRoot || worldPositionStays )
                {
                    root.transform._localPosition = source.transform.position;
                    root.transform._localScale = source.transform.lossyScale;
                }
                if ( parent != null )
                    SetParent( root.transform, parent, worldPositionStays );
                foreach ( KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>( map ) )
                    if ( pair.Key is Component c && !( c is Transform ) )
                        CopyFields( c, pair.Value, map, false );
            }
            finally
            {
                s_hold--;
            }
            if ( s_hold == 0 )
                Activate( root );
            return ( Object )map[ original ];
        }

        private static GameObject CopyTree( GameObject source, Dictionary<object, object> map )
        {
            GameObject go = new GameObject( source.name );
            go._activeSelf = source._activeSelf;
            go.layer = source.layer;
            map[ source ] = go;
            map[ source.transform ] = go.transform;
            go.transform._localPosition = source.transform._localPosition;
            go.transform._localScale = source.transform._localScale;
            go.transform._localEulerAngles = source.transform._localEulerAngles;
            foreach ( Component c in source._components )
                if ( !( c is Transform ) )
                    map[ c ] = AddComponent( go, c.GetType(), false );
            foreach ( Transform child in source.transform._children )
            {
                GameObject copy = CopyTree( child._gameObject, map );
                copy.transform._parent = go.transform;
                go.transform._children.Add( copy.transform );
            }
            return go;
        }

        /// <summary>
        /// Copies every instance field below the engine's base classes (delegates excepted; readonly
        /// ones only into uninitialized copies), remapping references into the clone.
        /// </summary>
        private static void CopyFields( object source, object target, Dictionary<object, object> map, bool includeReadonly )
        {
            for ( Type t = source.GetType(); t != null && t != typeof( object ); t = t.BaseType )
            {
                if ( t == typeof( MonoBehaviour ) || t == typeof( Behaviour ) || t == typeof( Component ) || t == typeof( Object ) )
                    break;
                // Private fields without SerializeField are copied too. Unity's Instantiate copies
                // only serialized data and leaves other fields at the values the constructor gives
                // them. Here the serialized test only decides whether a Serializable class is
                // copied deeply or shared.
                foreach ( FieldInfo f in t.GetFields( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly ) )
                {
                    if ( ( f.IsInitOnly && !includeReadonly ) || typeof( Delegate ).IsAssignableFrom( f.FieldType ) )
                        continue;
                    bool serialized = ( f.IsPublic || f.IsDefined( typeof( SerializeField ), false ) ) && !f.IsDefined( typeof( NonSerializedAttribute ), false );
                    f.SetValue( target, Remap( f.GetValue( source ), serialized, map ) );
                }
            }
            if ( source is Behaviour sb && target is Behaviour tb )
                tb._enabled = sb._enabled;
        }

        private static object Remap( object value, bool deep, Dictionary<object, object> map )
        {
            if ( value == null || value is string || value is Delegate )
                return value;
            if ( value is Object o )
                return map.TryGetValue( o, out object mapped ) ? mapped : o;
            Type type = value.GetType();
            if ( type.IsValueType )
                return value;
            if ( value is Array array )
            {
                Array copy = ( Array )array.Clone();
                if ( !type.GetElementType().IsValueType && array.Rank == 1 )
                    for ( int i = 0; i < copy.Length; i++ )
                        copy.SetValue( Remap( array.GetValue( i ), deep, map ), i );
                return copy;
            }
            if ( type.IsGenericType && type.GetGenericTypeDefinition() == typeof( List<> ) )
            {
                IList list = ( IList )Activator.CreateInstance( type );
                foreach ( object item in ( IList )value )
                    list.Add( Remap( item, deep, map ) );
                return list;
            }
            if ( deep && type.IsDefined( typeof( SerializableAttribute ), false ) && !( type.Namespace ?? "" ).StartsWith( "System" ) )
            {
                if ( map.TryGetValue( value, out object done ) )
                    return done;
                object copy = RuntimeHelpers.GetUninitializedObject( type );
                map[ value ] = copy;
                CopyFields( value, copy, map, true );
                return copy;
            }
            return value;
        }

        #endregion
    }
}
