// Stand-in for NGUI's UIWidget: the drawable's state (color, alpha, width, height, pivot) without drawing;
// anchors set its size from the anchor targets' widgets.
using UnityEngine;

public class UIWidget : UIRect
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;

	public Color color
	{
		get { return mColor; }
		set { mColor = value; }
	}

	public override float alpha
	{
		get { return mColor.a; }
		set
		{
			Color c = mColor;
			c.a = value;
			mColor = c;
		}
	}

	public virtual Pivot pivot
	{
		get { return mPivot; }
		set { mPivot = value; }
	}

	public virtual int minWidth { get { return 2; } }
	public virtual int minHeight { get { return 2; } }

	public int width
	{
		get { return mWidth; }
		set { mWidth = Mathf.Max(value, minWidth); }
	}

	public int height
	{
		get { return mHeight; }
		set { mHeight = Mathf.Max(value, minHeight); }
	}

	/// <summary>The panel that would draw this widget.</summary>
	public UIPanel panel
	{
		get { return FindInParents<UIPanel>(transform); }
	}

	/// <summary>True when the widget would be drawn: enabled, active, not transparent, in an enabled panel.</summary>
	public bool isVisible
	{
		get
		{
			if (!enabled || !gameObject.activeInHierarchy || finalAlpha <= 0.001f) return false;
			UIPanel p = panel;
			return p == null || p.enabled;
		}
	}

	/// <summary>Sides anchored to the same target widget take their size from it.</summary>
	protected override void OnAnchor()
	{
		UIWidget horizontal = leftAnchor.target != null && leftAnchor.target == rightAnchor.target ? leftAnchor.target.GetComponent<UIWidget>() : null;
		if (horizontal != null)
		{
			width = Mathf.RoundToInt((rightAnchor.relative - leftAnchor.relative) * horizontal.width + rightAnchor.absolute - leftAnchor.absolute);
		}

		UIWidget vertical = bottomAnchor.target != null && bottomAnchor.target == topAnchor.target ? bottomAnchor.target.GetComponent<UIWidget>() : null;
		if (vertical != null)
		{
			height = Mathf.RoundToInt((topAnchor.relative - bottomAnchor.relative) * vertical.height + topAnchor.absolute - bottomAnchor.absolute);
		}
	}
}
