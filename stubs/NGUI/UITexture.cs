// Stand-in for NGUI's UITexture: keeps its texture and material; pixel-perfect takes the texture's size; draws nothing.
using UnityEngine;

public class UITexture : UIWidget
{
	[SerializeField] Texture mTexture;

	public override Texture mainTexture
	{
		get { return mTexture != null ? mTexture : mMat != null ? mMat.mainTexture : null; }
		set { mTexture = value; }
	}

	protected override Vector2? nativeSize
	{
		get
		{
			Texture tex = mainTexture;
			return tex != null ? new Vector2(tex.width, tex.height) : (Vector2?)null;
		}
	}
}
