/*
 * Declares a Unity component class that holds no fields or methods.
 */
using UnityEngine;

namespace TallaRen.GUI
{
        
    public class VistaAsignacionRecompensas: MonoBehaviour
    {
       
    }
}
