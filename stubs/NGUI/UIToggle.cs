// Stand-in for NGUI's UIToggle: a checkbox or a radio tab of a group; a click flips it, a change runs onChange; draws nothing.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
	/// <summary>The enabled toggles.</summary>
	static readonly List<UIToggle> list = new List<UIToggle>();

	/// <summary>The toggle whose onChange is running.</summary>
	public static UIToggle current;

	/// <summary>Toggles of the same group other than 0 are a radio group.</summary>
	public int group;
	/// <summary>The state it takes when it starts.</summary>
	public bool startsActive;
	/// <summary>The checkmark appears and disappears at once instead of fading.</summary>
	public bool instantTween;
	/// <summary>Whether a toggle of a group may be switched off so that none is on.</summary>
	public bool optionCanBeNone;
	/// <summary>The checkmark: opaque when on, transparent when off.</summary>
	public UIWidget activeSprite;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	bool mIsActive = true;
	bool mStarted;

	/// <summary>The active toggle of the group, or null.</summary>
	public static UIToggle GetActiveToggle(int group)
	{
		foreach (UIToggle toggle in list)
			if (toggle != null && toggle.group == group && toggle.mIsActive) return toggle;
		return null;
	}

	public bool value
	{
		get { return mStarted ? mIsActive : startsActive; }
		set
		{
			if (!mStarted) startsActive = value;
			else if (group == 0 || value || optionCanBeNone) Set(value);
		}
	}

	void OnEnable() { list.Add(this); }
	void OnDisable() { list.Remove(this); }

	void Start()
	{
		if (mStarted) return;
		mIsActive = !startsActive;
		mStarted = true;
		bool instant = instantTween;
		instantTween = true;
		Set(startsActive);
		instantTween = instant;
	}

	/// <summary>A click flips the toggle (a group's active toggle stays on unless optionCanBeNone).</summary>
	void OnClick()
	{
		if (enabled && NGUITools.IsClickable(gameObject)) value = !value;
	}

	void Set(bool state)
	{
		if (!mStarted)
		{
			mIsActive = state;
			startsActive = state;
			if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;
			return;
		}
		if (mIsActive == state) return;

		// switching one on switches the others of its group off first
		if (group != 0 && state)
		{
			for (int i = 0, count = list.Count; i < count;)
			{
				UIToggle other = list[i];
				if (other != this && other.group == group) other.Set(false);
				if (list.Count != count) { count = list.Count; i = 0; }
				else i++;
			}
		}
		mIsActive = state;

		if (activeSprite != null)
		{
			if (instantTween || !gameObject.activeInHierarchy) activeSprite.alpha = state ? 1f : 0f;
			else TweenAlpha.Begin(activeSprite.gameObject, 0.15f, state ? 1f : 0f);
		}

		if (current == null)
		{
			current = this;
			try { EventDelegate.Execute(onChange); }
			finally { current = null; }
		}
	}
}
