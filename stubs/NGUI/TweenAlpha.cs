// Stand-in for NGUI's TweenAlpha: fades the alpha of the widget or panel on its object (else the first one below it).
using UnityEngine;

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	UIWidget mWidget;
	UIPanel mPanel;
	bool mCached;

	void Cache()
	{
		mCached = true;
		mWidget = GetComponent<UIWidget>();
		mPanel = GetComponent<UIPanel>();
		if (mWidget == null && mPanel == null)
		{
			mWidget = GetComponentInChildren<UIWidget>();
			if (mWidget == null) mPanel = GetComponentInChildren<UIPanel>();
		}
	}

	/// <summary>The alpha it tweens (1 when there is nothing to fade).</summary>
	public float value
	{
		get
		{
			if (!mCached) Cache();
			if (mWidget != null) return mWidget.alpha;
			if (mPanel != null) return mPanel.alpha;
			return 1f;
		}
		set
		{
			if (!mCached) Cache();
			if (mWidget != null) mWidget.alpha = value;
			else if (mPanel != null) mPanel.alpha = value;
		}
	}

	protected override void OnUpdate(float factor, bool isFinished) { value = Mathf.Lerp(from, to, factor); }

	/// <summary>Fades go from its current alpha to alpha over duration; at once when duration is not above zero.</summary>
	public static TweenAlpha Begin(GameObject go, float duration, float alpha)
	{
		TweenAlpha comp = Begin<TweenAlpha>(go, duration);
		comp.from = comp.value;
		comp.to = alpha;
		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}
