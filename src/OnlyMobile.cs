using UnityEngine;

namespace TallaRen
{
    /// <summary>
    /// Hides its GameObject as soon as it starts.
    /// </summary>
    public class OnlyMobile : MonoBehaviour
    {
        void Start()
        {
            gameObject.SetActive(false);
        }
    }
}
