// Stand-in for NGUI's UIRect and UIRect.AnchorPoint: the base of widgets and panels, with its
// parent rect, alpha and four side anchors (target, relative, absolute).
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	/// <summary>Where one side of a rect is anchored: a point relative to the target's size plus pixels.</summary>
	[System.Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public float relative = 0f;
		public int absolute = 0;

		public AnchorPoint() { }
		public AnchorPoint(float relative) { this.relative = relative; }

		public void Set(float relative, float absolute)
		{
			this.relative = relative;
			this.absolute = Mathf.FloorToInt(absolute + 0.5f);
		}

		public void Set(Transform target, float relative, float absolute)
		{
			this.target = target;
			Set(relative, absolute);
		}
	}

	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint(1f);
	public AnchorPoint bottomAnchor = new AnchorPoint();
	public AnchorPoint topAnchor = new AnchorPoint(1f);

	public abstract float alpha { get; set; }

	/// <summary>Alpha multiplied by the alphas of the rects above.</summary>
	public float finalAlpha
	{
		get
		{
			UIRect p = parent;
			return p != null ? p.finalAlpha * alpha : alpha;
		}
	}

	/// <summary>The first rect above this one in the hierarchy.</summary>
	public UIRect parent
	{
		get { return transform.parent == null ? null : FindInParents<UIRect>(transform.parent); }
	}

	public bool isAnchored
	{
		get { return leftAnchor.target != null || rightAnchor.target != null || bottomAnchor.target != null || topAnchor.target != null; }
	}

	/// <summary>Recomputes the anchored layout now.</summary>
	public void UpdateAnchors()
	{
		if (isAnchored) OnAnchor();
	}

	protected virtual void OnAnchor() { }

	/// <summary>The first component of type T on t or above it.</summary>
	public static T FindInParents<T>(Transform t) where T : Component
	{
		for (; t != null; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}
}
