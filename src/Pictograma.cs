/*
 * Declares a class holding only a private URL string, outside the Tabla hierarchy.
 */
using UnityEngine;

namespace TallaRen{
    public class Pictograma
    {
        private string _url;
    }
}
