using System;
using UnityEngine;

//! TallaRen namespace.
namespace TallaRen
{
    //! Manager class.
    /*!
        Managaers main class.
    */
    public abstract class Manager< T > : MonoBehaviour where T : MonoBehaviour
    {
        // Fields
        private const string MANAGERS_ROOT_PATH = "/Managers/";

        //! Devuelve la insntancia del Manager.
        protected static T _instance;
        public static T Instance
        {
            get
            {
                // Resolved lazily on first access and cached. The object is looked up by absolute
                // hierarchy path, so a root object named "Managers" must have a direct child named
                // after the type. If none is found, GameObject.Find returns null and the
                // GetComponent call throws.
                if ( _instance == null )
                {
                    string fullname = typeof( T ).ToString ();
                    string[] parts = fullname.Split ( '.' );
                    // Only the last dotted segment is used. For example, "TallaRen.GUIManager"
                    // gives "GUIManager" and the path "/Managers/GUIManager".
                    string name = parts[ parts.Length - 1 ];

                    _instance = GameObject.Find ( MANAGERS_ROOT_PATH +
                        name ).GetComponent< T > ();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Wraps the message in quotes and cyan bold rich-text tags so these logs stand out in the
        /// Unity console. A context object makes the entry select that object when clicked.
        /// </summary>
        public static void Log ( object msg, UnityEngine.Object context = null )
        {
            if ( context != null )
            {
                Debug.Log ( "<color=cyan><b>\"" + msg + "\"</b></color>", context );
            }
            else
            {
                Debug.Log ( "<color=cyan><b>\"" + msg + "\"</b></color>" );
            }
        }
    }
}
