// Stand-in for NGUI's UISpriteAnimation: steps its UISprite through a list of sprite names at framesPerSecond.
using System.Collections.Generic;
using UnityEngine;

public class UISpriteAnimation : MonoBehaviour
{
	public int framesPerSecond = 30;
	public bool loop = true;
	/// <summary>The frames, in order (what NGUI reads from the atlas by namePrefix).</summary>
	public List<string> spriteNames = new List<string>();

	float mDelta;
	int mIndex;
	bool mActive = true;

	UISprite sprite { get { return GetComponent<UISprite>(); } }

	void Update()
	{
		if (!mActive || spriteNames.Count < 2 || framesPerSecond <= 0) return;
		mDelta += Mathf.Min(1f, Time.unscaledDeltaTime);
		float rate = 1f / framesPerSecond;
		while (rate < mDelta)
		{
			mDelta -= rate;
			if (++mIndex >= spriteNames.Count)
			{
				mIndex = 0;
				mActive = loop;
			}
			if (mActive && sprite != null) sprite.spriteName = spriteNames[mIndex];
		}
	}

	/// <summary>Back to the first frame, playing.</summary>
	public void ResetToBeginning()
	{
		mActive = true;
		mIndex = 0;
		mDelta = 0f;
		if (sprite != null && spriteNames.Count > 0) sprite.spriteName = spriteNames[0];
	}
}
