// Stand-in for Unity's UnityEngine.Object: base of every engine-owned object, with Unity's
// "destroyed equals null" comparison, name, Destroy (end of frame), Instantiate (clones the whole
// hierarchy) and FindObjectOfType.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        private string _name = "";
        internal bool _destroyed;

        public string name
        {
            get { return GetName(); }
            set { SetName( value ); }
        }

        internal virtual string GetName() { return _name; }
        internal virtual void SetName( string value ) { _name = value ?? ""; }

        internal static bool IsNull( Object o ) { return ReferenceEquals( o, null ) || o._destroyed; }

        public static implicit operator bool( Object exists ) { return !IsNull( exists ); }

        public static bool operator ==( Object x, Object y )
        {
            bool xNull = IsNull( x ), yNull = IsNull( y );
            if ( xNull || yNull )
                return xNull && yNull;
            return ReferenceEquals( x, y );
        }

        public static bool operator !=( Object x, Object y ) { return !( x == y ); }

        public override bool Equals( object other )
        {
            if ( other == null )
                return IsNull( this );
            return other is Object o && this == o;
        }

        /// <summary>
        /// Uses the runtime's identity hash, where Unity returns the object's instance ID.
        /// </summary>
        public override int GetHashCode() { return RuntimeHelpers.GetHashCode( this ); }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        /// <summary>Copy used by Instantiate for objects that are neither GameObjects nor components.</summary>
        internal virtual Object CloneObject()
        {
            Object copy = ( Object )MemberwiseClone();
            copy._name = _name + "(Clone)";
            return copy;
        }

        public static void Destroy( Object obj ) { Player.QueueDestroy( obj, 0f ); }
        public static void Destroy( Object obj, float t ) { Player.QueueDestroy( obj, t ); }

        public static Object Instantiate( Object original ) { return Player.Clone( original, null, false, true ); }
        public static Object Instantiate( Object original, Transform parent ) { return Player.Clone( original, parent, false, false ); }
        public static Object Instantiate( Object original, Transform parent, bool instantiateInWorldSpace ) { return Player.Clone( original, parent, instantiateInWorldSpace, false ); }
        public static T Instantiate<T>( T original ) where T : Object { return ( T )Player.Clone( original, null, false, true ); }
        public static T Instantiate<T>( T original, Transform parent ) where T : Object { return ( T )Player.Clone( original, parent, false, false ); }
        public static T Instantiate<T>( T original, Transform parent, bool worldPositionStays ) where T : Object { return ( T )Player.Clone( original, parent, worldPositionStays, false ); }

        /// <summary>First object of type T on an active GameObject, or null.</summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach ( Object o in Player.FindObjects( typeof( T ), false ) )
                return ( T )o;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> result = new List<T>();
            foreach ( Object o in Player.FindObjects( typeof( T ), false ) )
                result.Add( ( T )o );
            return result.ToArray();
        }

        public static Object FindObjectOfType( Type type )
        {
            foreach ( Object o in Player.FindObjects( type, false ) )
                return o;
            return null;
        }
    }
}
