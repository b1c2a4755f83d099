/*
 * Repositions a set of transforms on screen size changes by device class and aspect ratio. It acts
 * only for the device class chosen in _device (tablet or not). Within that, only the ratio class
 * chosen in _aspectRatio applies: Wide uses _widePos when width over height exceeds 1.501, and
 * Square uses _squarePos below that. With All, neither ratio branch matches, so only the
 * tablet-only _force1610 override can move anything. Each moved element that has a GUITarea gets
 * UpdatePosition called after the move.
 */
using UnityEngine;

namespace TallaRen.GUI
{
    public class RelocableElementByRatio : DynamicElement
    {
        public enum Device
        {
            All,
            OnlyMobiles,
            OnlyBigScreens
        }

        public enum AspectRatio
        {
            All,
            Square,
            Wide
        }

        [SerializeField]
        private Device _device = Device.All;
        [SerializeField]
        private AspectRatio _aspectRatio = AspectRatio.All;
        [SerializeField]
        private Transform[] _relocableElements = null;
        [SerializeField]
        private Vector3[] _squarePos = null;
        [SerializeField]
        private Vector3[] _widePos = null;
        /// <summary>
        /// Optional per-element override for tablets at about 16:10. A zero or tiny entry means no
        /// override, and the array may be shorter than _relocableElements.
        /// </summary>
        [SerializeField]
        private Vector3[] _force1610 = null;

        protected override void OnScreenSizeChanged()
        {
            if (!Manager<GUIManager>.Instance.IsTablet && (this._device == Device.All || this._device == Device.OnlyMobiles))
            {
                for (int i = 0; i < this._relocableElements.Length; i++)
                {
                    // For example, 1136x640 gives about 1.775 and counts as wide, while 1024x768
                    // gives about 1.333 and counts as square. An aspect of exactly 1.501 matches
                    // neither branch.
                    float aspect = (float)Screen.width / (float)Screen.height;

                    GUITarea guiTarea = this._relocableElements[i].GetComponent<GUITarea>();

                    if (aspect > 1.501f && this._aspectRatio == AspectRatio.Wide)
                    {
                        this._relocableElements[i].transform.localPosition = this._widePos[i];
                        if (guiTarea != null)
                        {
                            guiTarea.UpdatePosition();
                        }
                    }
                    else if (aspect < 1.501f && this._aspectRatio == AspectRatio.Square)
                    {
                        this._relocableElements[i].transform.localPosition = this._squarePos[i];
                        if (guiTarea != null)
                        {
                            guiTarea.UpdatePosition();
                        }
                    }
                }
            }
            else if (Manager<GUIManager>.Instance.IsTablet && (this._device == Device.All || this._device == Device.OnlyBigScreens))
            {
                for (int i = 0; i < this._relocableElements.Length; i++)
                {
                    float aspect = (float)Screen.width / (float)Screen.height;

                    GUITarea guiTarea = this._relocableElements[i].GetComponent<GUITarea>();

                    if (aspect > 1.501f && this._aspectRatio == AspectRatio.Wide)
                    {
                        this._relocableElements[i].transform.localPosition = this._widePos[i];
                        if (guiTarea != null)
                        {
                            guiTarea.UpdatePosition();
                        }
                    }
                    else if (aspect < 1.501f && this._aspectRatio == AspectRatio.Square)
                    {
                        this._relocableElements[i].transform.localPosition = this._squarePos[i];
                        if (guiTarea != null)
                        {
                            guiTarea.UpdatePosition();
                        }
                    }

                    // This check runs after the ratio branches, so it overrides them. For example,
                    // 1280x800 gives 1.6, and a stored position longer than 0.01 replaces whatever
                    // was set just above.
                    if (aspect > 1.59f && aspect < 1.61f && i < this._force1610.Length && this._force1610[i].magnitude > 0.01f)
                    {
                        this._relocableElements[i].transform.localPosition = this._force1610[i];
                        if (guiTarea != null)
                        {
                            guiTarea.UpdatePosition();
                        }
                    }
                }
            }
        }
    }
}
