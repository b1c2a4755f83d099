// Stand-in for Unity's UnityEngine.Component, Transform, Behaviour, MonoBehaviour, Collider,
// BoxCollider and Camera: components attached to a GameObject, the Transform hierarchy
// (positions ignore rotation), the enabled flag and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject _gameObject;

        public Component()
        {
            _gameObject = Player._pendingOwner;
        }

        internal override string GetName() { return _gameObject != null ? _gameObject.name : base.GetName(); }

        internal override void SetName( string value )
        {
            if ( _gameObject != null )
                _gameObject.name = value;
            else
                base.SetName( value );
        }

        public GameObject gameObject { get { return _gameObject; } }
        public Transform transform { get { return _gameObject != null ? _gameObject.transform : null; } }

        public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
        public Component GetComponent( Type type ) { return _gameObject.GetComponent( type ); }
        public T[] GetComponents<T>() { return _gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>( bool includeInactive = false ) { return _gameObject.GetComponentInChildren<T>( includeInactive ); }
        public T[] GetComponentsInChildren<T>( bool includeInactive = false ) { return _gameObject.GetComponentsInChildren<T>( includeInactive ); }
        public T GetComponentInParent<T>( bool includeInactive = false ) { return _gameObject.GetComponentInParent<T>( includeInactive ); }

        public void SendMessage( string methodName ) { _gameObject.SendMessage( methodName ); }
        public void SendMessage( string methodName, object value ) { _gameObject.SendMessage( methodName, value ); }
        public void SendMessage( string methodName, object value, SendMessageOptions options ) { _gameObject.SendMessage( methodName, value, options ); }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();
        internal Vector3 _localPosition = Vector3.zero;
        internal Vector3 _localScale = Vector3.one;
        internal Vector3 _localEulerAngles = Vector3.zero;

        public Transform parent
        {
            get { return _parent; }
            set { SetParent( value, true ); }
        }

        public void SetParent( Transform p ) { SetParent( p, true ); }
        public void SetParent( Transform p, bool worldPositionStays ) { Player.SetParent( this, p, worldPositionStays ); }

        public Transform root
        {
            get
            {
                Transform t = this;
                while ( t._parent != null )
                    t = t._parent;
                return t;
            }
        }

        public int childCount { get { return _children.Count; } }
        /// <summary>
        /// An index out of range throws ArgumentOutOfRangeException from the List here, whereas
        /// Unity throws a UnityException.
        /// </summary>
        public Transform GetChild( int index ) { return _children[ index ]; }

        /// <summary>Child by name, or by path "a/b" through children; inactive children are found too.</summary>
        public Transform Find( string n )
        {
            if ( n == null )
                return null;
            Transform t = this;
            foreach ( string part in n.Split( '/' ) )
            {
                if ( part.Length == 0 )
                    continue;
                Transform next = null;
                foreach ( Transform c in t._children )
                {
                    if ( c.name == part )
                    {
                        next = c;
                        break;
                    }
                }
                if ( next == null )
                    return null;
                t = next;
            }
            return t;
        }

        public Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; } }
        public Vector3 localScale { get { return _localScale; } set { _localScale = value; } }
        public Vector3 localEulerAngles { get { return _localEulerAngles; } set { _localEulerAngles = value; } }

        public Vector3 lossyScale
        {
            get { return _parent == null ? _localScale : Vector3.Scale( _parent.lossyScale, _localScale ); }
        }

        public Vector3 position
        {
            get { return _parent == null ? _localPosition : _parent.TransformPoint( _localPosition ); }
            set { _localPosition = _parent == null ? value : _parent.InverseTransformPoint( value ); }
        }

        public Vector3 TransformPoint( Vector3 p ) { return position + Vector3.Scale( lossyScale, p ); }

        public Vector3 InverseTransformPoint( Vector3 p )
        {
            Vector3 s = lossyScale;
            Vector3 d = p - position;
            return new Vector3( s.x != 0 ? d.x / s.x : 0, s.y != 0 ? d.y / s.y : 0, s.z != 0 ? d.z / s.z : 0 );
        }

        public IEnumerator GetEnumerator() { return _children.ToArray().GetEnumerator(); }
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;
        internal bool _awoken;
        internal bool _started;
        internal bool _onEnableCalled;

        public bool enabled
        {
            get { return _enabled; }
            set { Player.SetEnabled( this, value ); }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the first step at once; later steps are resumed by Player.Frame.</summary>
        public Coroutine StartCoroutine( IEnumerator routine ) { return Player.StartCoroutine( this, routine ); }
        public void StopCoroutine( Coroutine routine ) { Player.StopCoroutine( routine ); }
        public void StopCoroutine( IEnumerator routine ) { Player.StopCoroutine( this, routine ); }
        public void StopAllCoroutines() { Player.StopAllCoroutines( this ); }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        /// <summary>
        /// This stub defaults to orthographic, whereas a Camera added in Unity starts as a
        /// perspective camera.
        /// </summary>
        public bool orthographic { get; set; } = true;

        /// <summary>The first enabled camera on an active object (the scene has no tags here).</summary>
        public static Camera main
        {
            get
            {
                foreach ( Object o in Player.FindObjects( typeof( Camera ), false ) )
                    if ( ( ( Camera )o )._enabled )
                        return ( Camera )o;
                return null;
            }
        }
    }
}
