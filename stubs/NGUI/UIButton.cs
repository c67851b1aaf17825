// Stand-in for NGUI's UIButton: runs its onClick delegates on the OnClick message unless disabled or unreachable; keeps its normal sprite.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
	/// <summary>The button whose onClick is running.</summary>
	public static UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();
	/// <summary>The object whose sprite shows the button's state (the button's own object when not set).</summary>
	public GameObject tweenTarget;
	/// <summary>How long a change of the button's look takes.</summary>
	public float duration = 0.2f;

	[SerializeField] string mNormalSprite;
	bool mInitDone;

	void Awake() { Init(); }

	void Init()
	{
		if (mInitDone) return;
		mInitDone = true;
		if (tweenTarget == null) tweenTarget = gameObject;
		UISprite sprite = targetSprite;
		if (sprite != null && string.IsNullOrEmpty(mNormalSprite)) mNormalSprite = sprite.spriteName;
	}

	UISprite targetSprite { get { return (tweenTarget != null ? tweenTarget : gameObject).GetComponent<UISprite>(); } }

	/// <summary>The sprite shown while the button is enabled; setting it shows it at once unless the button is disabled and shows another.</summary>
	public string normalSprite
	{
		get { Init(); return mNormalSprite; }
		set
		{
			Init();
			UISprite sprite = targetSprite;
			bool showing = sprite != null && !string.IsNullOrEmpty(mNormalSprite) && sprite.spriteName == mNormalSprite;
			mNormalSprite = value;
			if (sprite != null && (showing || isEnabled)) sprite.spriteName = value;
		}
	}

	/// <summary>Whether the button takes clicks: the component is enabled and, if the object has colliders, one is enabled.
	/// Setting it switches the colliders (or the component when there is none).</summary>
	public bool isEnabled
	{
		get
		{
			if (!enabled) return false;
			Collider[] colliders = GetComponents<Collider>();
			Collider2D[] colliders2D = GetComponents<Collider2D>();
			if (colliders.Length == 0 && colliders2D.Length == 0) return true;
			foreach (Collider c in colliders) if (c.enabled) return true;
			foreach (Collider2D c in colliders2D) if (c.enabled) return true;
			return false;
		}
		set
		{
			if (isEnabled == value) return;
			Collider[] colliders = GetComponents<Collider>();
			Collider2D[] colliders2D = GetComponents<Collider2D>();
			if (colliders.Length == 0 && colliders2D.Length == 0)
			{
				enabled = value;
				return;
			}
			if (value) enabled = true;
			foreach (Collider c in colliders) c.enabled = value;
			foreach (Collider2D c in colliders2D) c.enabled = value;
		}
	}

	/// <summary>A click: runs onClick with current set to this button.</summary>
	protected virtual void OnClick()
	{
		if (current != null || !isEnabled || !NGUITools.IsClickable(gameObject)) return;
		current = this;
		try { EventDelegate.Execute(onClick); }
		finally { current = null; }
	}
}
