// Stand-in for Vuforia's VuforiaBehaviour (the AR camera component): a plain behaviour; the app only
// switches it on and off, and there is no AR tracking here.
using UnityEngine;

namespace Vuforia
{
    public class VuforiaBehaviour : MonoBehaviour
    {
    }
}
