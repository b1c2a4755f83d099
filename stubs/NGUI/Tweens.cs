// Stand-in for NGUI's UITweener and TweenScale: playing a tween jumps to its end state at once
// (forward: "to", reverse: "from") and runs onFinished with UITweener.current set.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	/// <summary>The tween whose onFinished is running.</summary>
	public static UITweener current;

	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	[System.NonSerialized] float mFactor = 0f;

	/// <summary>0 = "from", 1 = "to".</summary>
	public float tweenFactor
	{
		get { return mFactor; }
		set { mFactor = Mathf.Clamp01(value); }
	}

	public void PlayForward() { Play(true); }
	public void PlayReverse() { Play(false); }

	public void Play(bool forward)
	{
		Sample(forward ? 1f : 0f, true);
	}

	public void ResetToBeginning()
	{
		Sample(0f, false);
	}

	public void Sample(float factor, bool isFinished)
	{
		mFactor = Mathf.Clamp01(factor);
		OnUpdate(mFactor, isFinished);
		if (!isFinished) return;
		UITweener previous = current;
		current = this;
		try
		{
			EventDelegate.Execute(onFinished);
		}
		finally
		{
			current = previous;
		}
	}

	protected abstract void OnUpdate(float factor, bool isFinished);
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	public Vector3 value
	{
		get { return transform.localScale; }
		set { transform.localScale = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = from * (1f - factor) + to * factor;
	}
}
