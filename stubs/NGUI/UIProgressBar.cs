// Stand-in for NGUI's UIProgressBar: a value from 0 to 1 that runs onChange when it changes (SmoothChangeValue: the fill follows slowly).
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
	/// <summary>The bar whose onChange is running.</summary>
	public static UIProgressBar current;

	/// <summary>The widget that shows the filled part.</summary>
	public UIWidget foregroundWidget;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	/// <summary>When set, the shown fill moves towards a new value (a whole bar in a second) instead of jumping to it.</summary>
	public bool SmoothChangeValue;

	[SerializeField] float mValue = 1f;
	float mShown = 1f;
	bool mStarted;

	public float value
	{
		get { return mValue; }
		set
		{
			float val = Mathf.Clamp01(value);
			if (val < 0.001f) val = 0f;
			if (val == mValue) return;
			mValue = val;
			if (!SmoothChangeValue || !mStarted) mShown = val;
			if (mStarted && gameObject.activeInHierarchy)
			{
				UIProgressBar before = current;
				current = this;
				try { EventDelegate.Execute(onChange); }
				finally { current = before; }
			}
		}
	}

	void Start()
	{
		mStarted = true;
		mShown = mValue;
	}

	void Update()
	{
		if (mShown != mValue) mShown = Mathf.MoveTowards(mShown, mValue, Time.deltaTime);
	}
}
