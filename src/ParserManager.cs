/*
 * Turns server replies into Tabla objects and a few string arrays. Parse picks its format from
 * NetworkManager's _LastResponse: for "JSON" it reads a "data" array of named records. Otherwise
 * it splits an HTML-tagged reply on <h2> and reads each piece's positional "campos" list. Either
 * way the concrete class comes from the reply's "tipo" and is created by reflection; it gets its
 * values through the shared valoresTipo dictionary, cleared before and after each Init.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Text.RegularExpressions;
using System.Linq;
using SimpleJSON;

namespace TallaRen{
    public class ParserManager : Manager<ParserManager>
    {
        /// <summary>
        /// Holds the last parsed JSON tree; each parse method overwrites it, so it only means
        /// something within one call.
        /// </summary>
        private SimpleJSON.JSONNode N;

        private Type tipoActual;
       
        /// <summary>
        /// Reused for every record: an Init implementation must copy what it needs, because the
        /// dictionary is cleared right after each call.
        /// </summary>
        private Dictionary<string, object> valoresTipo = new Dictionary<string, object>();

        /// <summary>
        /// With forceOne the reply is treated as holding exactly one message, whatever its tags
        /// say; without an &lt;h2&gt; tag that message is the whole reply (see Parse).
        /// </summary>
        private int CheckMessages(string stringJson, bool forceOne = false)
        {

            if (forceOne)
            {
                return 1;
            }

            // Three regexes narrow a tag such as "<h3>12</h3>" to ">12" and then to "12"; with no
            // such tag every match is empty and the count stays 0.
            Match c = new Regex("<h3>\\d+<\\/h3>").Match(stringJson);
            c = new Regex(">\\d+").Match(c.Value);
            c = new Regex("\\d+").Match(c.Value);

            int contador = 0;

            if (!string.IsNullOrEmpty(c.Value))
            {
                contador = int.Parse(c.Value);
            }

            return contador;
        }

        private string[] SplitMessages(string stringJson)
        {
            // Any text before the first <h2> lands at index 0, so messages start at index 1, which
            // is why Parse reads mensajes[i + 1].
            return new Regex("<h2>").Split(stringJson);
        }

        private List<String> CheckEmails(string stringJson, ref int j, int nivel)
        {
            // nivel picks the heading level whose tag holds the number of entries to read.
            Match c = new Regex("<h" + nivel + ">\\d+<\\/h" + nivel + ">").Match(stringJson);
            c = new Regex(">\\d+").Match(c.Value);
            c = new Regex("\\d+").Match(c.Value);
            // Throws if no <h{nivel}> count tag is present, because int.Parse gets an empty string.
            int contador = int.Parse(c.Value);

            List<String> lista = new List<string>();

            for (int i = 0; i < contador; i++)
            {
                // Entries are numbered through j, which the caller owns and which keeps counting
                // across calls. For j = 3, "<h4>3 name</h4>" narrows to ">3 name<", then "3 name",
                // " name" and finally "name". The required space stops "<h4>30 ...</h4>" from
                // matching.
                c = new Regex("<h4>" + j + " .+<\\/h4>").Match(stringJson);
                c = new Regex(">" + j + ".+<").Match(c.Value);
                c = new Regex(j + "( [^<>]+)").Match(c.Value);
                c = new Regex("( .+)").Match(c.Value);
                c = new Regex("[^ ].*").Match(c.Value);

                lista.Add(c.Value);
                j++;
            }

            return lista;
        }

        /// <summary>
        /// Builds one Tabla per record, choosing the concrete class from the reply's "tipo" name
        /// inside the TallaRen namespace.
        /// </summary>
        public Tabla[] Parse(string stringJson, bool forceOne = false)
        {
            // Clears anything left by a call that threw midway, since Add would throw on a
            // repeated key.
            valoresTipo.Clear();

            int numMensajes = CheckMessages(stringJson, forceOne);
            string[] mensajes = SplitMessages(stringJson);
            // A forced single message with no <h2> tag is moved to index 1 so that the shared i +
            // 1 indexing below still finds it.
            if (forceOne && mensajes.Length == 1) mensajes = new string[] { "", stringJson };
            Tabla t;
            int counter = 5;
            Tabla[] data=null;
 
            if(Manager<NetworkManager>.Instance._LastResponse == "JSON")
            {
                N = JSONNode.Parse(stringJson);
                Debug.LogWarning("NMensajes " + N["data"].Count + " from " + stringJson);
                data = new Tabla[N["data"].Count];
                string tipo = (string)N["tipo"];
                // Strips quotes so the type name matches a class name such as TallaRen.Calendario.
                tipo = Regex.Replace(tipo, @"\""", "");
                // An unknown type name makes Type.GetType return null, and CreateInstance then
                // throws.
                tipoActual = Type.GetType("TallaRen." + tipo);
                Debug.LogWarning("Tipo = " + tipoActual);
                Manager<GUIManager>.Log(N["data"]);
                for (int i = 0; i < N["data"].Count; i++)
                {
                    t = (Tabla)Activator.CreateInstance(tipoActual);
                    string[] names = t.Names();

                    for (int k = 0; k < names.Length; k++)
                    {
                        // A node with no children is a scalar and is stored as its string Value;
                        // anything else is read as an array and stored as a List<string>.
                        if (N["data"][i][names[k]].Count == 0)// si no es una lista
                        {
                            valoresTipo.Add(names[k], N["data"][i][names[k]].Value);

                        }
                        else // si es una lista
                        {
                            var array = N["data"][i][names[k]].AsArray;
                            List<string> list = new List<string>();
                            for (int m = 0; m < array.Count; m++)
                                list.Add(array[m][0]);
                            valoresTipo.Add(names[k], list);
                        }
                    }

                    t.Init(valoresTipo);
                    valoresTipo.Clear();
                    data[i] = t;
                    counter++;
                }


            }
            else
            {
                Manager<ParserManager>.Log("B");
                Debug.LogWarning("NMensajes " + numMensajes + " from " + stringJson);
                data = new Tabla[numMensajes];

                for (int i = 0; i < numMensajes; i++)
                {
                    
                    // Each piece is parsed on its own; numMensajes comes from the <h3> tag, so a
                    // count larger than the number of <h2> pieces throws.
                    N = JSON.Parse(mensajes[i + 1]);
                    int size = N["campos"].Count;
                    Debug.Log(mensajes[i + 1] + " "+ size);
                    string tipo = (string)N["tipo"];
                    tipo = Regex.Replace(tipo, @"\""", "");
                    tipoActual = Type.GetType("TallaRen." + tipo);
                    t = (Tabla)Activator.CreateInstance(tipoActual);

                    string[] names = t.Names();

                    for (int j = 0; j < size; j++)
                    {
                        // Values are matched to Names() by position, so the campos order must
                        // follow the Campos enum; more campos than names throws
                        // IndexOutOfRangeException.
                        valoresTipo.Add(names[j], N["campos"][j].Value);
                    }


                    t.Init(valoresTipo);
                    valoresTipo.Clear();
                    data[i] = t;
                    counter++;
                }
            }

            return data;

        }

        public string[] ParsePicsAraasac(string stringJson)
        {
            N = JSON.Parse(stringJson);
            int size = N["symbols"].Count;
            string[] urls = new string[size];
            for (int j = 0; j < size; j++)
            {
                // Each element of "symbols" contributes the string under its imagePNGURL key.
                urls[j] = (string)N["symbols"][j]["imagePNGURL"];
            }

            return urls;
        }

        public string[] ParsePics(string stringJson)
        {
            N = JSON.Parse(stringJson);
            int size = N["values"].Count;
            string[] images = new string[size];
            for (int j = 0; j < size; j++)
            {
                // Each element of "values" is taken as a string through SimpleJSON's implicit
                // conversion.
                images[j] = N["values"][j];
            }

            return images;
        }

        public Tabla ParseLogin(string stringJson, out string sesion)
        {
            N = JSON.Parse(stringJson);
            int size = N["campos"].Count;
            string tipo = (string)N["tipo"];
            tipo = Regex.Replace(tipo, @"\""", "");
            tipoActual = Type.GetType("TallaRen." + tipo);

            Tabla t = (Tabla)Activator.CreateInstance(tipoActual);
                    
            string[] names = t.Names();

            // All campos except the last are record fields, matched to Names() by position.
            for (int j = 0; j < size - 1; j++)
            {
                valoresTipo.Add(names[j], N["campos"][j].Value);

            }

            // The last campos element is the session token, returned through the out parameter and
            // kept out of the record.
            sesion = (string)N["campos"][size-1];
            t.Init(valoresTipo);
            valoresTipo.Clear();
            return t;
        }

		void Start()
		{

        }




    }
}
