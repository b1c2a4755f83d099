/*
 * Each frame, copies the selected value of this object's UIPopupList into the serialized connected
 * popup when they differ, skipping the copy while either popup is missing.
 */
using UnityEngine;

public class ConnectedPopUp : MonoBehaviour
{
    UIPopupList _popup;
    [SerializeField]
    private UIPopupList _connectedPopup;

    void Start()
    {
        _popup = GetComponent<UIPopupList>();
    }

    void Update()
    {
        if (_popup != null && _connectedPopup!=null)
        {
            if (_connectedPopup.value != _popup.value)
            {
                _connectedPopup.value = _popup.value;
            }
        }
    }
}
