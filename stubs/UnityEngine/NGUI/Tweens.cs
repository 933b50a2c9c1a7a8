// Stand-in of NGUI: the tweens (UITweener, TweenAlpha, TweenScale, TweenPosition).
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves a value from its start (factor 0) to its end (factor 1) over duration seconds of game time,
/// after delay, in Update while enabled; played in reverse it goes back toward 0. At the end it
/// disables itself and runs onFinished. PlayForward/PlayReverse enable it and go on from where it is.
/// </summary>
public abstract class UITweener : MonoBehaviour
{
	public float delay = 0f;
	public float duration = 1f;
	/// <summary>Lets callers pick some of the tweens on an object.</summary>
	public int tweenGroup = 0;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	[SerializeField] protected float mFactor = 0f;
	[SerializeField] protected bool mReverse = false;

	protected bool mStarted = false;
	protected float mStartTime = 0f;

	/// <summary>Where the tween is, 0 (start) .. 1 (end).</summary>
	public float tweenFactor
	{
		get { return mFactor; }
		set { mFactor = Mathf.Clamp01(value); }
	}

	/// <summary>Factor change a second: 1/duration, negative when playing in reverse.</summary>
	public float amountPerDelta
	{
		get
		{
			float amount = duration > 0f ? 1f / duration : 1000f;
			return mReverse ? -amount : amount;
		}
	}

	protected virtual void Update()
	{
		float now = Time.time;
		if (!mStarted)
		{
			mStarted = true;
			mStartTime = now + delay;
		}
		if (now < mStartTime) return;

		if (duration > 0f) mFactor += amountPerDelta * Time.deltaTime;
		else mFactor = mReverse ? 0f : 1f;

		bool finished = mReverse ? mFactor <= 0f : mFactor >= 1f;
		if (!finished)
		{
			Sample(mFactor, false);
			return;
		}
		mFactor = Mathf.Clamp01(mFactor);
		Sample(mFactor, true);
		EventDelegate.Execute(onFinished);
		// Stays enabled if onFinished played it again the other way or moved it.
		if (duration <= 0f || (mReverse ? mFactor == 0f : mFactor == 1f)) enabled = false;
	}

	/// <summary>Enables the tween playing toward its end (forward) or its start, and takes a step at once.</summary>
	public void Play(bool forward)
	{
		mReverse = !forward;
		enabled = true;
		Update();
	}

	public void PlayForward() { Play(true); }

	public void PlayReverse() { Play(false); }

	/// <summary>Puts the tween at its beginning (the start, or the end when it plays in reverse) and
	/// applies that value; the delay counts again.</summary>
	public void ResetToBeginning()
	{
		mStarted = false;
		mFactor = mReverse ? 1f : 0f;
		Sample(mFactor, false);
	}

	/// <summary>Applies the value at that factor.</summary>
	public void Sample(float factor, bool isFinished)
	{
		OnUpdate(Mathf.Clamp01(factor), isFinished);
	}

	protected abstract void OnUpdate(float factor, bool isFinished);
}

/// <summary>Drives the alpha of the widget or panel on its object (or, failing one, the first below it).</summary>
public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	private UIRect mRect;
	private float mOwnAlpha = 1f;

	private UIRect cachedRect
	{
		get
		{
			if (mRect == null)
			{
				mRect = GetComponent<UIRect>();
				if (mRect == null) mRect = GetComponentInChildren<UIRect>(true);
			}
			return mRect;
		}
	}

	/// <summary>The alpha now.</summary>
	public float value
	{
		get { UIRect r = cachedRect; return r != null ? r.alpha : mOwnAlpha; }
		set { UIRect r = cachedRect; if (r != null) r.alpha = value; else mOwnAlpha = value; }
	}

	/// <summary>Older name of value.</summary>
	public float alpha
	{
		get { return value; }
		set { this.value = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Mathf.Lerp(from, to, factor);
	}
}

/// <summary>Drives the local scale of its object.</summary>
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

/// <summary>Drives the local position of its object.</summary>
public class TweenPosition : UITweener
{
	public Vector3 from = Vector3.zero;
	public Vector3 to = Vector3.zero;

	public Vector3 value
	{
		get { return transform.localPosition; }
		set { transform.localPosition = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = from * (1f - factor) + to * factor;
	}
}
