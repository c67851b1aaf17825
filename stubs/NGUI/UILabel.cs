// Stand-in for NGUI's UILabel: keeps its text, font, colour, alpha, effect and gradient; a resizing label measures its text; draws nothing.
using System.Text.RegularExpressions;
using UnityEngine;

public class UILabel : UIWidget
{
	public enum Effect { None, Shadow, Outline, Outline8 }
	public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }

	[SerializeField] string mText = "";
	[SerializeField] int mFontSize = 16;
	[SerializeField] UIFont mFont;
	[SerializeField] Font mTrueTypeFont;
	[SerializeField] Overflow mOverflow = Overflow.ShrinkContent;
	[SerializeField] Effect mEffectStyle = Effect.None;
	[SerializeField] Color mEffectColor = Color.black;
	[SerializeField] bool mApplyGradient;
	[SerializeField] Color mGradientTop = Color.white;
	[SerializeField] Color mGradientBottom = new Color(0.7f, 0.7f, 0.7f);

	public string text
	{
		get { return mText; }
		set { mText = value ?? ""; }
	}

	public int fontSize
	{
		get { return mFontSize; }
		set { mFontSize = Mathf.Clamp(value, 0, 256); }
	}

	public UIFont bitmapFont
	{
		get { return mFont; }
		set { mFont = value; if (value != null) mTrueTypeFont = null; }
	}

	public Font trueTypeFont
	{
		get { return mTrueTypeFont; }
		set { mTrueTypeFont = value; if (value != null) mFont = null; }
	}

	public Overflow overflowMethod
	{
		get { return mOverflow; }
		set { mOverflow = value; }
	}

	public Effect effectStyle
	{
		get { return mEffectStyle; }
		set { mEffectStyle = value; }
	}

	public Color effectColor
	{
		get { return mEffectColor; }
		set { mEffectColor = value; }
	}

	public bool applyGradient
	{
		get { return mApplyGradient; }
		set { mApplyGradient = value; }
	}

	public Color gradientTop
	{
		get { return mGradientTop; }
		set { mGradientTop = value; }
	}

	public Color gradientBottom
	{
		get { return mGradientBottom; }
		set { mGradientBottom = value; }
	}

	/// <summary>A label that resizes freely is as wide as its text; one that resizes its height wraps at its width.</summary>
	public override int width
	{
		get { return mOverflow == Overflow.ResizeFreely ? Even(Measure(0).x) : mWidth; }
		set { base.width = value; }
	}
	public override int height
	{
		get
		{
			if (mOverflow == Overflow.ResizeFreely) return Even(Measure(0).y);
			if (mOverflow == Overflow.ResizeHeight) return Even(Measure(mWidth).y);
			return mHeight;
		}
		set { base.height = value; }
	}

	protected override Vector2? nativeSize
	{
		get { return mOverflow == Overflow.ResizeFreely ? Measure(0) : (Vector2?)null; }
	}

	static int Even(float size)
	{
		int n = Mathf.Max(2, (int)Mathf.Ceil(size));
		return (n & 1) == 1 ? n + 1 : n;
	}

	static readonly Regex s_markup = new Regex(@"\[(?:[0-9a-fA-F]{6}|[0-9a-fA-F]{8}|-|/?[bius]|/?sub|/?sup|/?url(?:=[^\]]*)?|/?c)\]");

	// The printed size of the text, with NGUI's colour and style codes left out; wraps at wrapWidth when it is above zero.
	Vector2 Measure(int wrapWidth)
	{
		string plain = s_markup.Replace(mText ?? "", "");
		float widest = 0f;
		int lines = 0;
		foreach (string line in plain.Split('\n'))
		{
			float x = 0f;
			lines++;
			foreach (char ch in line)
			{
				float advance = ch >= 0x1100 ? mFontSize : mFontSize * 0.5f;
				if (wrapWidth > 0 && x + advance > wrapWidth && x > 0f)
				{
					widest = Mathf.Max(widest, x);
					x = 0f;
					lines++;
				}
				x += advance;
			}
			widest = Mathf.Max(widest, x);
		}
		return new Vector2(widest, lines * mFontSize);
	}
}
