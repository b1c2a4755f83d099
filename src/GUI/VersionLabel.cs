/*
 * Puts the application's version string into the attached UILabel once, at Start.
 */
using UnityEngine;

namespace TallaRen.GUI
{
    [RequireComponent(typeof(UILabel))]
    public class VersionLabel : MonoBehaviour
    {
        void Start()
        {
            GetComponent<UILabel>().text = Application.version;
        }
    }
}
