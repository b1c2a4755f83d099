/*
 * Runs in edit mode as well as play mode, and exposes a shared static Scale vector through a
 * read-only property.
 */
using UnityEngine;

[ExecuteInEditMode]
public class EditorScale : MonoBehaviour
{

    public static Vector2 Scale
    {
        get {
            return _scale;
        }
    }

    private static Vector2 _scale;
    private float _xscale;

    void Update()
    {

    }
}
