/*
 * Each frame, copies this object's UIInput value into the serialized connected UIInput whenever
 * the value changes.
 */
using UnityEngine;

public class ConnectedInput : MonoBehaviour
{

    [SerializeField]
    private UIInput _connectedInput;

    public UIInput _ConnectedInput
    {
        get { return _connectedInput; }
    }

    UIInput _input;
    void Start()
    {
        _input = GetComponent<UIInput>();
    }

    void Update()
    {
        if (!_inputText.Equals(_input.value))
        {
            _inputText = _input.value;
            _connectedInput.value = _inputText;
        }
    }
    /// <summary>
    /// The last value copied starts empty, so an input that begins empty is not copied.
    /// </summary>
    string _inputText = "";

}
