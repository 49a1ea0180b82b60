// NGUI stand-in: UILabel keeps its text, font and style settings and draws nothing.
using UnityEngine;

public class UILabel : UIWidget
{
	public enum Effect
	{
		None,
		Shadow,
		Outline,
		Outline8,
	}

	public enum Overflow
	{
		ShrinkContent,
		ClampContent,
		ResizeFreely,
		ResizeHeight,
	}

	public enum Crispness
	{
		Never,
		OnDesktop,
		Always,
	}

	[SerializeField] Material mMaterial;
	[SerializeField] UIFont mFont;
	[SerializeField] Font mTrueTypeFont;
	[SerializeField] FontStyle mFontStyle = FontStyle.Normal;
	[SerializeField] int mFontSize = 16;
	[SerializeField] string mText = "";
	[SerializeField] NGUIText.Alignment mAlignment = NGUIText.Alignment.Automatic;
	[SerializeField] bool mEncoding = true;
	[SerializeField] int mMaxLineCount = 0;
	[SerializeField] Effect mEffectStyle = Effect.None;
	[SerializeField] Color mEffectColor = Color.black;
	[SerializeField] Vector2 mEffectDistance = Vector2.one;
	[SerializeField] Overflow mOverflow = Overflow.ShrinkContent;
	[SerializeField] bool mApplyGradient = false;
	[SerializeField] int mSpacingX = 0;
	[SerializeField] int mSpacingY = 0;

	public Crispness keepCrispWhenShrunk = Crispness.OnDesktop;

	public string text
	{
		get { return mText; }
		// This only marks the widget changed; NGUI's setter also reprocesses the text for layout.
		set
		{
			if (mText == value) return;
			mText = value ?? "";
			MarkAsChanged();
		}
	}

	public UIFont bitmapFont
	{
		get { return mFont; }
		set
		{
			if (mFont != value) {
				mFont = value;
				MarkAsChanged();
			}
		}
	}

	public Font trueTypeFont
	{
		get { return mTrueTypeFont; }
		set
		{
			if (mTrueTypeFont != value) {
				mTrueTypeFont = value;
				MarkAsChanged();
			}
		}
	}

	/// <summary>The label's own material, else its bitmap font's.</summary>
	public override Material material
	{
		// A label with only a TrueType font gets null in this stub, unlike NGUI's UILabel, which
		// falls back to that font's material.
		get
		{
			if (mMaterial != null) return mMaterial;
			if (mFont != null) return mFont.material;
			return null;
		}
		set
		{
			if (mMaterial != value) {
				mMaterial = value;
				MarkAsChanged();
			}
		}
	}

	public int fontSize
	{
		get { return mFontSize; }
		set
		{
			if (mFontSize != value) {
				mFontSize = value;
				MarkAsChanged();
			}
		}
	}

	public FontStyle fontStyle
	{
		get { return mFontStyle; }
		set
		{
			if (mFontStyle != value) {
				mFontStyle = value;
				MarkAsChanged();
			}
		}
	}

	public NGUIText.Alignment alignment
	{
		get { return mAlignment; }
		set
		{
			if (mAlignment != value) {
				mAlignment = value;
				MarkAsChanged();
			}
		}
	}

	public bool applyGradient
	{
		get { return mApplyGradient; }
		set
		{
			if (mApplyGradient != value) {
				mApplyGradient = value;
				MarkAsChanged();
			}
		}
	}

	public int spacingX
	{
		get { return mSpacingX; }
		set
		{
			if (mSpacingX != value) {
				mSpacingX = value;
				MarkAsChanged();
			}
		}
	}

	public int spacingY
	{
		get { return mSpacingY; }
		set
		{
			if (mSpacingY != value) {
				mSpacingY = value;
				MarkAsChanged();
			}
		}
	}

	public bool supportEncoding
	{
		get { return mEncoding; }
		set
		{
			if (mEncoding != value) {
				mEncoding = value;
				MarkAsChanged();
			}
		}
	}

	public int maxLineCount
	{
		get { return mMaxLineCount; }
		set
		{
			if (mMaxLineCount != value) {
				mMaxLineCount = Mathf.Max(value, 0);
				MarkAsChanged();
			}
		}
	}

	public Effect effectStyle
	{
		get { return mEffectStyle; }
		set
		{
			if (mEffectStyle != value) {
				mEffectStyle = value;
				MarkAsChanged();
			}
		}
	}

	public Color effectColor
	{
		get { return mEffectColor; }
		set
		{
			if (mEffectColor != value) {
				mEffectColor = value;
				MarkAsChanged();
			}
		}
	}

	public Vector2 effectDistance
	{
		get { return mEffectDistance; }
		set
		{
			if (mEffectDistance != value) {
				mEffectDistance = value;
				MarkAsChanged();
			}
		}
	}

	public Overflow overflowMethod
	{
		get { return mOverflow; }
		set
		{
			if (mOverflow != value) {
				mOverflow = value;
				MarkAsChanged();
			}
		}
	}
}
