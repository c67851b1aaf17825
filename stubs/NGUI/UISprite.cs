// Stand-in for NGUI's UISprite: keeps its sprite name (the atlas is not modelled, so a sprite has no size of its own); draws nothing.
using UnityEngine;

public class UISprite : UIWidget
{
	[SerializeField] string mSpriteName;

	public string spriteName
	{
		get { return mSpriteName; }
		set { mSpriteName = value; }
	}
}
