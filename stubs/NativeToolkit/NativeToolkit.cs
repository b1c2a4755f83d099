// Stand-in for the NativeToolkit phone plugin (gallery picker): this machine has no phone gallery, so
// OnImagePicked is never raised here.
using System;
using UnityEngine;

public static class NativeToolkit
{
    /// <summary>Raised on a phone with the picked picture and its file path.</summary>
#pragma warning disable CS0067 // never raised here
    public static event Action<Texture2D, string> OnImagePicked;
#pragma warning restore CS0067
}
