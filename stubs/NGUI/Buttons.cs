// Stand-in for NGUI's UIWidgetContainer, UIButtonColor and UIButton: the button tints its target widget
// with its idle colour, or grey while it is disabled (at once, no tween).
using UnityEngine;

public abstract class UIWidgetContainer : MonoBehaviour
{
}

public class UIButtonColor : UIWidgetContainer
{
	public enum State { Normal, Disabled }

	/// <summary>The object whose widget is tinted; this object when left empty.</summary>
	public GameObject tweenTarget;
	public Color disabledColor = Color.grey;

	[System.NonSerialized] protected State mState = State.Normal;
	[System.NonSerialized] protected Color mDefaultColor;
	[System.NonSerialized] protected UIWidget mWidget;
	[System.NonSerialized] protected bool mInitDone = false;

	/// <summary>Normal, or Disabled while greyed out through UIButton.isEnabled.</summary>
	public State state { get { return mState; } }

	/// <summary>The idle tint; setting it tints the target when the button is idle.</summary>
	public Color defaultColor
	{
		get
		{
			if (!mInitDone) OnInit();
			return mDefaultColor;
		}
		set
		{
			if (!mInitDone) OnInit();
			mDefaultColor = value;
			UpdateColor(true);
		}
	}

	protected virtual void Awake()
	{
		if (!mInitDone) OnInit();
	}

	protected virtual void OnInit()
	{
		mInitDone = true;
		if (tweenTarget == null) tweenTarget = gameObject;
		mWidget = tweenTarget.GetComponent<UIWidget>();
		mDefaultColor = mWidget != null ? mWidget.color : Color.white;
	}

	public virtual void SetState(State state, bool instant)
	{
		if (!mInitDone) OnInit();
		mState = state;
		UpdateColor(instant);
	}

	/// <summary>Applies the colour of the current state to the target widget.</summary>
	public void UpdateColor(bool instant)
	{
		if (!mInitDone) OnInit();
		if (mWidget == null) return;
		switch (mState)
		{
			case State.Disabled: mWidget.color = disabledColor; break;
			default: mWidget.color = mDefaultColor; break;
		}
	}
}

public class UIButton : UIButtonColor
{
	[SerializeField] bool mIsEnabled = true;

	/// <summary>Whether the button reacts to clicks (greyed out when not); false while the component is disabled.</summary>
	public bool isEnabled
	{
		get { return enabled && mIsEnabled; }
		set
		{
			if (mIsEnabled == value) return;
			mIsEnabled = value;
			SetState(value ? State.Normal : State.Disabled, false);
		}
	}
}
