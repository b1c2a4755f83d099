// Stand-in for NGUI's UIScrollView and UIDragScrollView: the scroll view keeps its scroll position
// (drag amount 0..1 per axis) in step with its scroll bars and knows whether it is being dragged;
// a drag scroll view hands a row's presses and drags on to its scroll view.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	public UIProgressBar horizontalScrollBar;
	public UIProgressBar verticalScrollBar;

	[System.NonSerialized] protected bool mPressed = false;
	[System.NonSerialized] protected bool mDragStarted = false;
	[System.NonSerialized] protected Vector2 mDragAmount;
	[System.NonSerialized] bool mIgnoreCallbacks = false;

	/// <summary>True while the user presses and drags the view.</summary>
	public bool isDragging
	{
		get { return mPressed && mDragStarted; }
	}

	/// <summary>The scroll bars move the view, as NGUI wires them.</summary>
	protected virtual void Start()
	{
		if (horizontalScrollBar != null) horizontalScrollBar.onChange.Add(new EventDelegate(OnScrollBar));
		if (verticalScrollBar != null) verticalScrollBar.onChange.Add(new EventDelegate(OnScrollBar));
	}

	public void OnScrollBar()
	{
		if (!mIgnoreCallbacks) UpdatePosition();
	}

	public void SetDragAmount(float x, float y, bool updateScrollbars)
	{
		mDragAmount = new Vector2(Mathf.Clamp01(x), Mathf.Clamp01(y));
		if (updateScrollbars) UpdateScrollbars();
	}

	/// <summary>Scrolls back to the start.</summary>
	public void ResetPosition()
	{
		SetDragAmount(0f, 0f, true);
	}

	/// <summary>Moves the view to where its scroll bars say.</summary>
	public void UpdatePosition()
	{
		float x = horizontalScrollBar != null ? horizontalScrollBar.value : mDragAmount.x;
		float y = verticalScrollBar != null ? verticalScrollBar.value : mDragAmount.y;
		SetDragAmount(x, y, false);
	}

	/// <summary>Shows the view's position on its scroll bars.</summary>
	public void UpdateScrollbars()
	{
		mIgnoreCallbacks = true;
		try
		{
			if (horizontalScrollBar != null) horizontalScrollBar.value = mDragAmount.x;
			if (verticalScrollBar != null) verticalScrollBar.value = mDragAmount.y;
		}
		finally
		{
			mIgnoreCallbacks = false;
		}
	}

	public void Press(bool pressed)
	{
		mPressed = pressed;
		if (!pressed) mDragStarted = false;
	}

	public void Drag()
	{
		if (mPressed) mDragStarted = true;
	}
}

public class UIDragScrollView : MonoBehaviour
{
	/// <summary>The scroll view to drive; the one above this object when left empty.</summary>
	public UIScrollView scrollView;

	protected virtual void Start()
	{
		if (scrollView == null) scrollView = UIRect.FindInParents<UIScrollView>(transform);
	}

	protected virtual void OnPress(bool pressed)
	{
		if (scrollView != null && enabled && gameObject.activeInHierarchy) scrollView.Press(pressed);
	}

	protected virtual void OnDrag(Vector2 delta)
	{
		if (scrollView != null && enabled && gameObject.activeInHierarchy) scrollView.Drag();
	}
}
