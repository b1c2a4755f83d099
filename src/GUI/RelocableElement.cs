/*
 * Moves a set of transforms to preset local positions when the screen size changes, choosing
 * positions by device type. On a tablet the small positions are used, unless _onlyFor4S is set, in
 * which case nothing moves. On a non-tablet the big positions are used; with _onlyFor4S set, they
 * apply only when width over height is close to 1.5. With _onlyY set, each element keeps its
 * current x, so only y and z come from the preset. The position arrays are indexed in step with
 * _relocableElements and must be at least as long.
 */
using UnityEngine;

namespace TallaRen.GUI
{
    public class RelocableElement : DynamicElement
    {
        [SerializeField]
        private Transform[] _relocableElements = null;
        [SerializeField]
        private bool _onlyFor4S = false;
        [SerializeField]
        private bool _onlyY = false;

        [SerializeField]
        private Vector3[] _smallPos = null;
        [SerializeField]
        private Vector3[] _bigPos = null;

        protected override void OnScreenSizeChanged()
        {
            // The tablet branch applies only when _onlyFor4S is off. A tablet with _onlyFor4S set
            // falls through both branches and nothing moves.
            if (Manager<GUIManager>.Instance.IsTablet && !this._onlyFor4S)
            {
                for (int i = 0; i < this._relocableElements.Length; i++)
                {
                    Vector3 newPosition = this._smallPos[i];

                    if (this._onlyY)
                    {
                        newPosition.x = this._relocableElements[i].transform.localPosition.x;
                    }

                    this._relocableElements[i].transform.localPosition = newPosition;
                }
            }
            else if (!Manager<GUIManager>.Instance.IsTablet)
            {
                if (this._onlyFor4S)
                {
                    // For example, 960x640 gives 1.5, inside the 1.49 to 1.51 window, so the big
                    // positions apply. 1136x640 gives about 1.775, so the elements stay where they
                    // are.
                    float aspect = (float)Screen.width / (float)Screen.height;

                    if (aspect > 1.49f && aspect < 1.51f)
                    {
                        Debug.LogError("4S!");
                        for (int j = 0; j < this._relocableElements.Length; j++)
                        {
                            Vector3 newPosition = this._bigPos[j];

                            if (this._onlyY)
                            {
                                newPosition.x = this._relocableElements[j].transform.localPosition.x;
                            }

                            this._relocableElements[j].transform.localPosition = newPosition;
                        }
                    }
                }
                else
                {
                    // This is the plain non-tablet case: big positions always apply, whatever the
                    // aspect ratio.
                    for (int j = 0; j < this._relocableElements.Length; j++)
                    {
                        Vector3 newPosition = this._bigPos[j];

                        if (this._onlyY)
                        {
                            newPosition.x = this._relocableElements[j].transform.localPosition.x;
                        }

                        this._relocableElements[j].transform.localPosition = newPosition;
                    }
                }
            }
        }
    }
}
