/*
 * Every frame, shows or hides each listed element by device type. On a tablet each element takes
 * the flag at its index in _smallState; on other devices it takes the flag in _bigState.
 */
using System;
using UnityEngine;

namespace TallaRen.GUI
{
    public class ActivableElement : MonoBehaviour
    {
        [SerializeField] private Transform[] _activableElements;

        /// <summary>
        /// Both flag arrays are indexed with positions from _activableElements, so each must be at
        /// least as long; a shorter one throws IndexOutOfRangeException in Update.
        /// </summary>
        [SerializeField] private Boolean[] _smallState;
        [SerializeField] private Boolean[] _bigState;


        protected void Update()
        {
            if (Manager<GUIManager>.Instance.IsTablet)
            {
                for (int i = 0; i < _activableElements.Length; ++i)
                {
                    _activableElements[i].gameObject.SetActive(_smallState[i]);
                }
            }
            else
            {
                for (int i = 0; i < _activableElements.Length; ++i)
                {
                    _activableElements[i].gameObject.SetActive(_bigState[i]);
                }
            }
        }
    }
}
