// Stand-in for NGUI's UIDragDropItem: the drag-and-drop base that reacts to the touch messages
// (OnPress, OnDragStart, OnDrag, OnDragEnd) with its virtual steps (StartDragging, OnDragDropStart,
// OnDragDropMove, OnDragDropRelease, OnDragDropEnd) and the protected state subclasses read.
using System.Collections.Generic;
using UnityEngine;

public class UIDragDropItem : MonoBehaviour
{
	public enum Restriction { None, Horizontal, Vertical, PressAndHold }

	/// <summary>The items being dragged now.</summary>
	public static List<UIDragDropItem> draggedItems = new List<UIDragDropItem>();

	public Restriction restriction = Restriction.None;
	public bool cloneOnDrag = false;
	public float pressAndHoldDelay = 1f;
	public bool interactable = true;

	[System.NonSerialized] protected Transform mTrans;
	[System.NonSerialized] protected Transform mParent;
	[System.NonSerialized] protected UIButton mButton;
	[System.NonSerialized] protected UIDragScrollView mDragScrollView;
	[System.NonSerialized] protected UICamera.MouseOrTouch mTouch;
	[System.NonSerialized] protected bool mPressed = false;
	[System.NonSerialized] protected bool mDragging = false;
	[System.NonSerialized] protected float mDragStartTime = 0f;

	protected virtual void Awake()
	{
		mTrans = transform;
	}

	protected virtual void OnEnable() { }

	protected virtual void OnDisable()
	{
		if (mDragging) StopDragging(UICamera.hoveredObject);
	}

	protected virtual void Start()
	{
		mButton = GetComponent<UIButton>();
		mDragScrollView = GetComponent<UIDragScrollView>();
	}

	protected virtual void OnPress(bool isPressed)
	{
		if (!interactable) return;
		if (isPressed)
		{
			if (!mPressed)
			{
				mTouch = UICamera.currentTouch;
				mDragStartTime = RealTime.time + pressAndHoldDelay;
				mPressed = true;
			}
		}
		else if (mPressed && mTouch == UICamera.currentTouch)
		{
			mPressed = false;
			if (!mDragging) mTouch = null;
		}
	}

	protected virtual void Update()
	{
		if (restriction == Restriction.PressAndHold && mPressed && !mDragging && mDragStartTime < RealTime.time)
		{
			StartDragging();
		}
	}

	protected virtual void OnDragStart()
	{
		if (!interactable || !enabled || mTouch != UICamera.currentTouch) return;
		if (restriction != Restriction.None)
		{
			Vector2 delta = mTouch != null ? mTouch.totalDelta : Vector2.zero;
			if (restriction == Restriction.Horizontal && Mathf.Abs(delta.x) < Mathf.Abs(delta.y)) return;
			if (restriction == Restriction.Vertical && Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) return;
			if (restriction == Restriction.PressAndHold) return;
		}
		StartDragging();
	}

	/// <summary>Starts dragging this item, or a copy of it when cloneOnDrag is set.</summary>
	public virtual void StartDragging()
	{
		if (!interactable || mDragging) return;
		if (!cloneOnDrag)
		{
			mDragging = true;
			OnDragDropStart();
			return;
		}

		mPressed = false;
		GameObject clone = Instantiate(gameObject, mTrans.parent) as GameObject;
		clone.transform.localPosition = mTrans.localPosition;
		clone.transform.localScale = mTrans.localScale;
		UIDragDropItem item = clone.GetComponent<UIDragDropItem>();
		if (item != null)
		{
			item.mTrans = clone.transform;
			item.mTouch = mTouch;
			item.mPressed = true;
			item.mDragging = true;
			item.Start();
			item.OnClone(gameObject);
			item.OnDragDropStart();
		}
		mTouch = null;
	}

	protected virtual void OnClone(GameObject original) { }

	protected virtual void OnDrag(Vector2 delta)
	{
		if (!interactable || !mDragging || !enabled || mTouch != UICamera.currentTouch) return;
		OnDragDropMove(delta);
	}

	protected virtual void OnDragEnd()
	{
		if (!interactable || !enabled || mTouch != UICamera.currentTouch) return;
		StopDragging(UICamera.hoveredObject);
	}

	/// <summary>Drops the item on go (the object under the pointer, or none).</summary>
	public virtual void StopDragging(GameObject go = null)
	{
		if (!mDragging) return;
		mDragging = false;
		OnDragDropRelease(go);
	}

	protected virtual void OnDragDropStart()
	{
		// This stub only records the parent and turns off the scroll view and button. NGUI's
		// version also moves the dragged item under the drag-drop root while it is being dragged.
		if (!draggedItems.Contains(this)) draggedItems.Add(this);
		if (mDragScrollView != null) mDragScrollView.enabled = false;
		if (mButton != null) mButton.isEnabled = false;
		mParent = mTrans.parent;
	}

	protected virtual void OnDragDropMove(Vector2 delta)
	{
		mTrans.localPosition = mTrans.localPosition + new Vector3(delta.x, delta.y, 0f);
	}

	/// <summary>Ends the drop: the item is usable again and its table lays out again; a clone is destroyed.</summary>
	protected virtual void OnDragDropRelease(GameObject surface)
	{
		// The surface is not used in this stub. In NGUI, dropping on a UIDragDropContainer moves
		// the item under that container; here the item stays where it was dropped, under its old
		// parent.
		if (!cloneOnDrag)
		{
			if (mButton != null) mButton.isEnabled = true;
			UITable table = mParent != null ? mParent.GetComponent<UITable>() : null;
			if (table != null) table.repositionNow = true;
			EnableDragScrollView();
			mPressed = false;
			mTouch = null;
		}
		else
		{
			Destroy(gameObject);
		}
		OnDragDropEnd();
	}

	protected virtual void OnDragDropEnd()
	{
		draggedItems.Remove(this);
	}

	protected void EnableDragScrollView()
	{
		if (mDragScrollView != null) mDragScrollView.enabled = true;
	}
}
