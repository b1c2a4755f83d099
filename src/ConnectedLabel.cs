/*
 * Each frame, copies the text of every label in one serialized list to the label at the same index
 * in a second list, writing only labels whose text differs.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConnectedLabel : MonoBehaviour
{

    [SerializeField]
    private List<UILabel> _labels;
    [SerializeField]
    private List<UILabel> _connectedLabels;

    void Update()
    {
        if (_labels!=null && _labels.Count > 0 && _connectedLabels!=null && _connectedLabels.Count>0)
        {
            // The loop runs over the first list's count, so the connected list needs at least that
            // many labels.
            for (int i = 0; i < _labels.Count; i++)
            {
                if (_labels[i].text!=_connectedLabels[i].text)
                {
                    _connectedLabels[i].text = _labels[i].text;
                }
            }
        }
    }
}
