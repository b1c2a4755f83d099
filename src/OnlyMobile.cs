using UnityEngine;

namespace TallaRen
{
    /// <summary>
    /// Hides its GameObject as soon as it starts, unless it runs on a phone or tablet.
    /// </summary>
    public class OnlyMobile : MonoBehaviour
    {
        void Start()
        {
            if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
                gameObject.SetActive(false);
        }
    }
}
