// Stand-in for NGUI's UICamera (the touch being handled and the object under the pointer, set by
// whoever stands in for the touch screen) and RealTime (unscaled time from UnityEngine.Time).
using UnityEngine;

public class UICamera : MonoBehaviour
{
	/// <summary>State of one touch or the mouse.</summary>
	public class MouseOrTouch
	{
		public Vector2 pos;
		public Vector2 delta;
		public Vector2 totalDelta;
	}

	/// <summary>The touch whose events are being sent.</summary>
	public static MouseOrTouch currentTouch;

	/// <summary>The object under the pointer (the drop target of a drag).</summary>
	public static GameObject hoveredObject { get; set; }
}

public class RealTime : MonoBehaviour
{
	public static float time { get { return Time.unscaledTime; } }
	public static float deltaTime { get { return Time.unscaledDeltaTime; } }
}
