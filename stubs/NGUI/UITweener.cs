// Stand-in for NGUI's UITweener: the base of the tweens; moves a factor over duration after delay and runs onFinished at the end.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Method { Linear, EaseIn, EaseOut, EaseInOut }
	public enum Style { Once, Loop, PingPong }

	/// <summary>The tweener whose onFinished is running.</summary>
	public static UITweener current;

	public Method method = Method.Linear;
	public Style style = Style.Once;
	public bool ignoreTimeScale = true;
	public float delay;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	[SerializeField] float mFactor;
	[SerializeField] float mAmountPerDelta = 1f;
	bool mStarted;
	float mStartTime;

	float amountPerDelta
	{
		get
		{
			float size = duration > 0f ? 1f / duration : 1000f;
			return mAmountPerDelta < 0f ? -size : size;
		}
	}

	/// <summary>How far the tween is, 0 (from) to 1 (to).</summary>
	public float tweenFactor
	{
		get { return mFactor; }
		set { mFactor = Mathf.Clamp01(value); }
	}

	protected virtual void Start() { Update(); }

	protected virtual void OnDisable() { mStarted = false; }

	void Update()
	{
		float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		float time = ignoreTimeScale ? Time.unscaledTime : Time.time;
		if (!mStarted)
		{
			delta = 0f;
			mStarted = true;
			mStartTime = time + delay;
		}
		if (time < mStartTime) return;

		mAmountPerDelta = amountPerDelta;
		mFactor += mAmountPerDelta * delta;
		if (style == Style.Loop)
		{
			if (mFactor > 1f) mFactor -= Mathf.Floor(mFactor);
		}
		else if (style == Style.PingPong)
		{
			if (mFactor > 1f)
			{
				mFactor = 1f - (mFactor - Mathf.Floor(mFactor));
				mAmountPerDelta = -mAmountPerDelta;
			}
			else if (mFactor < 0f)
			{
				mFactor = -mFactor;
				mFactor -= Mathf.Floor(mFactor);
				mAmountPerDelta = -mAmountPerDelta;
			}
		}

		if (style == Style.Once && (duration == 0f || mFactor > 1f || mFactor < 0f))
		{
			mFactor = Mathf.Clamp01(mFactor);
			Sample(mFactor, true);
			enabled = false;
			Finish();
		}
		else Sample(mFactor, false);
	}

	// Runs onFinished once; a delegate that is not one-shot stays for the next time.
	void Finish()
	{
		if (current == this) return;
		UITweener before = current;
		current = this;
		List<EventDelegate> ran = onFinished;
		onFinished = new List<EventDelegate>();
		EventDelegate.Execute(ran);
		foreach (EventDelegate del in ran)
			if (del != null && !del.oneShot) EventDelegate.Add(onFinished, del, false);
		current = before;
	}

	/// <summary>Applies the tween at this factor, eased by the method.</summary>
	public void Sample(float factor, bool isFinished)
	{
		float val = Mathf.Clamp01(factor);
		switch (method)
		{
			case Method.EaseIn: val = 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - val)); break;
			case Method.EaseOut: val = Mathf.Sin(0.5f * Mathf.PI * val); break;
			case Method.EaseInOut: val = val - Mathf.Sin(val * 2f * Mathf.PI) / (2f * Mathf.PI); break;
		}
		OnUpdate(val, isFinished);
	}

	protected abstract void OnUpdate(float factor, bool isFinished);

	/// <summary>Starts (or turns) the tween towards "to" (forward) or towards "from".</summary>
	public void Play(bool forward)
	{
		mAmountPerDelta = forward ? Mathf.Abs(amountPerDelta) : -Mathf.Abs(amountPerDelta);
		if (!enabled)
		{
			enabled = true;
			mStarted = false;
		}
		Update();
	}
	public void PlayForward() { Play(true); }
	public void PlayReverse() { Play(false); }

	/// <summary>Back to the start of the current direction ("from" going forward, "to" going back), applied at once.</summary>
	public void ResetToBeginning()
	{
		mStarted = false;
		mFactor = mAmountPerDelta < 0f ? 1f : 0f;
		Sample(mFactor, false);
	}

	/// <summary>Makes onFinished hold only this.</summary>
	public void SetOnFinished(EventDelegate.Callback del) { EventDelegate.Set(onFinished, del); }

	/// <summary>The tween of type T on go (added if there is none), set to run forward once from the start over duration.</summary>
	protected static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		comp.mStarted = false;
		comp.duration = duration;
		comp.mFactor = 0f;
		comp.mAmountPerDelta = Mathf.Abs(comp.amountPerDelta);
		comp.style = Style.Once;
		comp.enabled = true;
		return comp;
	}
}
