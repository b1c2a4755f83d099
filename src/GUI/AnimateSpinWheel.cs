using UnityEngine;
using System.Collections;

namespace TallaRen.GUI
{
    /// <summary>
    /// The strip texture holds 12 frames side by side, and each frame is 1/12 of the width.
    /// </summary>
    [RequireComponent(typeof(UITexture))]
    public class AnimateSpinWheel : MonoBehaviour {
        protected void OnEnable() {
            // This restarts on every enable. Disabling only the component leaves its coroutine
            // running, so it is stopped first and only one loop runs at a time.
            StopAllCoroutines();
            StartCoroutine(Anima());
        }
    
        IEnumerator Anima() {
            UITexture texture = GetComponent<UITexture>();
    
            for (;;) {
                // The wait is multiplied by timeScale. At timeScale 0 it becomes zero seconds, so
                // the frame still advances on each tick.
                yield return new WaitForSeconds(0.1f * Time.timeScale);
                if (texture.isVisible) {
                    float x = texture.uvRect.x + (1f/12f);
                    // Wraps after the last frame. 11/12 is about 0.917, and adding 1/12 gives
                    // about 1.0, which is at least 0.98, so x resets to 0.
                    if (x >= .98f) {
                        x = 0f;
                    }
                    texture.uvRect = new Rect(x, 0f, 1f/12, 1f);
                }
            }
        }
    }
}
