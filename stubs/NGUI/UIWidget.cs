// Stand-in for NGUI's UIWidget: the base of labels, sprites and textures; keeps colour, alpha, depth and size; draws nothing.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth;
	[SerializeField] protected Material mMat;

	public Color color
	{
		get { return mColor; }
		set { mColor = value; }
	}

	/// <summary>The widget's own alpha (its colour's alpha).</summary>
	public float alpha
	{
		get { return mColor.a; }
		set { mColor.a = value; }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	/// <summary>Size in UI units; a widget is never smaller than 2 units.</summary>
	public virtual int width
	{
		get { return mWidth; }
		set { mWidth = Mathf.Max(2, value); }
	}
	public virtual int height
	{
		get { return mHeight; }
		set { mHeight = Mathf.Max(2, value); }
	}

	public virtual Material material
	{
		get { return mMat; }
		set { mMat = value; }
	}

	public virtual Texture mainTexture
	{
		get { return mMat != null ? mMat.mainTexture : null; }
		set { }
	}

	/// <summary>The size the widget's content has by itself (a texture's pixels); null when it has none.</summary>
	protected virtual Vector2? nativeSize { get { return null; } }

	/// <summary>Takes the content's own size, puts the widget on whole units and resets its scale to 1 (keeping a flip).</summary>
	public virtual void MakePixelPerfect()
	{
		MakePixelPerfectRetainScale();
		Vector3 ls = transform.localScale;
		transform.localScale = new Vector3(ls.x < 0f ? -1f : 1f, ls.y < 0f ? -1f : 1f, 1f);
	}

	/// <summary>As MakePixelPerfect, but the widget keeps its scale.</summary>
	public virtual void MakePixelPerfectRetainScale()
	{
		Vector2? size = nativeSize;
		if (size.HasValue)
		{
			int w = Mathf.RoundToInt(size.Value.x), h = Mathf.RoundToInt(size.Value.y);
			// even sizes keep the centre on a whole unit
			width = (w & 1) == 1 ? w + 1 : w;
			height = (h & 1) == 1 ? h + 1 : h;
		}
		Vector3 pos = transform.localPosition;
		transform.localPosition = new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y), Mathf.Round(pos.z));
	}
}
