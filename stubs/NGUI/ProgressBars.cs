// Stand-in for NGUI's UIProgressBar, UISlider and UIScrollBar: they keep their value (0..1), fill
// direction and bar size, and run onChange (with UIProgressBar.current set) when these change.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : UIWidgetContainer
{
	public enum FillDirection { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

	/// <summary>The bar whose onChange is running.</summary>
	public static UIProgressBar current;

	public List<EventDelegate> onChange = new List<EventDelegate>();

	/// <summary>The widgets that draw the bar; their alpha is the bar's alpha.</summary>
	public UIWidget foregroundWidget;
	public UIWidget backgroundWidget;

	[SerializeField] protected FillDirection mFill = FillDirection.LeftToRight;
	[SerializeField] protected float mValue = 1f;

	public FillDirection fillDirection
	{
		get { return mFill; }
		set { mFill = value; }
	}

	/// <summary>Position 0..1 (clamped); setting a different one runs onChange.</summary>
	public float value
	{
		get { return mValue; }
		set { Set(value, true); }
	}

	public float alpha
	{
		get
		{
			if (foregroundWidget != null) return foregroundWidget.alpha;
			if (backgroundWidget != null) return backgroundWidget.alpha;
			return 1f;
		}
		set
		{
			if (foregroundWidget != null) foregroundWidget.alpha = value;
			if (backgroundWidget != null) backgroundWidget.alpha = value;
		}
	}

	protected void Set(float val, bool notify)
	{
		val = Mathf.Clamp01(val);
		if (mValue == val) return;
		mValue = val;
		if (notify) ExecuteOnChange();
	}

	protected void ExecuteOnChange()
	{
		UIProgressBar previous = current;
		current = this;
		try
		{
			EventDelegate.Execute(onChange);
		}
		finally
		{
			current = previous;
		}
	}
}

public class UISlider : UIProgressBar
{
}

public class UIScrollBar : UISlider
{
	[SerializeField] protected float mSize = 1f;

	/// <summary>Size of the thumb 0..1 (clamped); setting a different one runs onChange.</summary>
	public float barSize
	{
		get { return mSize; }
		set
		{
			float val = Mathf.Clamp01(value);
			if (mSize == val) return;
			mSize = val;
			ExecuteOnChange();
		}
	}
}
