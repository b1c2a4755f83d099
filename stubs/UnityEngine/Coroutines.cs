// Stand-in for Unity's yield instructions (YieldInstruction, Coroutine, WaitForSeconds,
// CustomYieldInstruction, AsyncOperation) and its coroutine scheduler, driven by Player.Frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal IEnumerator _routine;
        internal MonoBehaviour _owner;
        internal object _wait;
        internal int _minFrame;
        internal float _resumeTime;
        internal Coroutine _child;
        internal bool _done;

        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSeconds( float seconds ) { _seconds = seconds; }
    }

    /// <summary>Keeps the coroutine waiting while keepWaiting is true.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    /// <summary>
    /// Unlike Unity's AsyncOperation, there is no completed event, so callers can only poll isDone
    /// or yield the operation.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        internal volatile bool _isDone;

        public bool isDone { get { return _isDone; } }
        /// <summary>
        /// This stub gives only 0 or 1, whereas Unity reports partial progress while the operation
        /// runs.
        /// </summary>
        public float progress { get { return _isDone ? 1f : 0f; } }
        /// <summary>
        /// The value is stored but never read here, whereas Unity uses it to order queued async
        /// operations.
        /// </summary>
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;
    }

    public static partial class Player
    {
        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();

        internal static Coroutine StartCoroutine( MonoBehaviour owner, IEnumerator routine )
        {
            if ( routine == null )
            {
                Debug.LogError( "StartCoroutine: routine is null" );
                return null;
            }
            if ( Object.IsNull( owner ) || !owner._gameObject.activeInHierarchy )
            {
                Debug.LogError( "Coroutine couldn't be started because the the game object '" + ( Object.IsNull( owner ) ? "null" : owner.name ) + "' is inactive!" );
                return null;
            }
            Coroutine co = new Coroutine { _routine = routine, _owner = owner };
            s_coroutines.Add( co );
            Step( co );
            return co;
        }

        internal static void StopCoroutine( Coroutine co )
        {
            for ( ; co != null; co = co._child )
                co._done = true;
        }

        internal static void StopCoroutine( MonoBehaviour owner, IEnumerator routine )
        {
            foreach ( Coroutine co in s_coroutines.ToArray() )
                if ( co._owner == owner && co._routine == routine )
                    StopCoroutine( co );
        }

        internal static void StopAllCoroutines( MonoBehaviour owner )
        {
            foreach ( Coroutine co in s_coroutines )
                if ( ReferenceEquals( co._owner, owner ) )
                    co._done = true;
        }

        private static void Step( Coroutine co )
        {
            object current;
            try
            {
                if ( !co._routine.MoveNext() )
                {
                    co._done = true;
                    return;
                }
                current = co._routine.Current;
            }
            catch ( Exception e )
            {
                Debug.LogException( e );
                co._done = true;
                return;
            }
            if ( co._done )
                return;
            co._wait = current;
            co._child = null;
            co._minFrame = Time.frameCount + 1;
            if ( current is WaitForSeconds w )
                co._resumeTime = Time.time + w._seconds;
            else if ( current is IEnumerator e && !( current is CustomYieldInstruction ) )
                co._wait = co._child = StartCoroutine( co._owner, e );
        }

        private static bool Ready( Coroutine co )
        {
            if ( Time.frameCount < co._minFrame )
                return false;
            switch ( co._wait )
            {
                case WaitForSeconds _:
                    return Time.time >= co._resumeTime;
                case Coroutine c:
                    return c._done;
                case CustomYieldInstruction y:
                    return !y.keepWaiting;
                case AsyncOperation op:
                    return op.isDone;
                default:
                    return true;
            }
        }

        private static void RunCoroutines()
        {
            foreach ( Coroutine co in s_coroutines.ToArray() )
            {
                if ( co._done )
                    continue;
                if ( Object.IsNull( co._owner ) || !co._owner._gameObject.activeInHierarchy )
                {
                    co._done = true;
                    continue;
                }
                bool ready;
                try
                {
                    ready = Ready( co );
                }
                catch ( Exception e )
                {
                    Debug.LogException( e );
                    co._done = true;
                    continue;
                }
                if ( ready )
                    Step( co );
            }
            s_coroutines.RemoveAll( c => c._done );
        }
    }
}
