/*
 * Serves as the base for every record type the parser builds. Names lists the keys a subclass
 * reads, and Init fills the subclass from a key-to-value dictionary. GetStringDictionary gives
 * subclasses a view that holds only the string values.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TallaRen{

    public abstract class Tabla {

        public abstract string[] Names();
        public abstract void Init(Dictionary<string, object> dic);

        protected Dictionary<string, string> GetStringDictionary(Dictionary<string, object> dic)
        {
            
            Dictionary<string, string> dicTipoString = new Dictionary<string, string>();
            foreach (KeyValuePair<string, object> pair in dic)
            {
                // Lists and other non-string values are dropped, so a subclass that needs them
                // must read the original dictionary.
                if (pair.Value is string)
                {
                    dicTipoString.Add(pair.Key, pair.Value.ToString());
                }
            }

            return dicTipoString;
        }
    }

}
