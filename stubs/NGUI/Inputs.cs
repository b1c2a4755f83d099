// Stand-in for NGUI's UIInput, UIToggle and UIPopupList: they keep their value and run onChange
// when the value changes (the toggle and the popup with their static current set).
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	/// <summary>The label that shows the text; a child label when left empty.</summary>
	public UILabel label;

	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] protected string mValue = "";

	/// <summary>The text; setting a different one shows it in the label and runs onChange.</summary>
	public string value
	{
		get { return mValue; }
		set { Set(value, true); }
	}

	public void Set(string value, bool notify = true)
	{
		if (value == null) value = "";
		if (mValue == value) return;
		mValue = value;
		UpdateLabel();
		if (notify) EventDelegate.Execute(onChange);
	}

	protected virtual void Awake()
	{
		if (label == null) label = GetComponentInChildren<UILabel>();
	}

	public void UpdateLabel()
	{
		if (label == null) label = GetComponentInChildren<UILabel>();
		if (label != null) label.text = mValue;
	}
}

public class UIToggle : UIWidgetContainer
{
	/// <summary>The toggle whose onChange is running.</summary>
	public static UIToggle current;

	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] bool mIsActive = false;

	/// <summary>Checked state; setting a different one runs onChange.</summary>
	public bool value
	{
		get { return mIsActive; }
		set { Set(value, true); }
	}

	public void Set(bool state, bool notify = true)
	{
		if (mIsActive == state) return;
		mIsActive = state;
		if (!notify) return;
		UIToggle previous = current;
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

public class UIPopupList : UIWidgetContainer
{
	/// <summary>The popup whose onChange is running.</summary>
	public static UIPopupList current;

	public List<string> items = new List<string>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] protected string mSelectedItem;

	/// <summary>The selected item's text; setting a different one runs onChange.</summary>
	public string value
	{
		get { return mSelectedItem; }
		set { Set(value, true); }
	}

	public void Set(string value, bool notify = true)
	{
		if (mSelectedItem == value) return;
		mSelectedItem = value;
		if (value == null || !notify) return;
		UIPopupList previous = current;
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

	/// <summary>With nothing selected the first item is selected.</summary>
	protected virtual void Start()
	{
		if (string.IsNullOrEmpty(mSelectedItem) && items.Count > 0) value = items[0];
	}
}
