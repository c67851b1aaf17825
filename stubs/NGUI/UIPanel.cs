// Stand-in for NGUI's UIPanel: keeps its alpha, depth and clip region (a centre and size, moved by the clip offset); draws nothing.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	[SerializeField] float mAlpha = 1f;
	[SerializeField] int mDepth;
	[SerializeField] Vector4 mClipRange = Vector4.zero;
	[SerializeField] Vector2 mClipOffset = Vector2.zero;

	public float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	/// <summary>The clip rectangle before the offset: centre (x, y) and size (z = width, w = height). A zero size means the panel does not clip.</summary>
	public Vector4 baseClipRegion
	{
		get { return mClipRange; }
		set { mClipRange = value; }
	}

	/// <summary>How far the clip rectangle has moved from its base (a scroll view moves it opposite to its content).</summary>
	public Vector2 clipOffset
	{
		get { return mClipOffset; }
		set { mClipOffset = value; }
	}

	internal bool clips { get { return mClipRange.z > 0f && mClipRange.w > 0f; } }

	/// <summary>The clip rectangle with the offset applied; a panel that does not clip sees the whole screen.</summary>
	internal Vector4 finalClipRegion
	{
		get
		{
			Vector2 size = GetViewSize();
			return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, size.x, size.y);
		}
	}

	/// <summary>The size of what the panel shows: its clip size, or else the screen in UI units (as the UIRoot above scales it).</summary>
	public Vector2 GetViewSize()
	{
		if (clips) return new Vector2(mClipRange.z, mClipRange.w);
		Vector2 screen = NGUITools.screenSize;
		UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
		if (root != null && screen.y > 0f) screen *= root.activeHeight / screen.y;
		return screen;
	}
}
