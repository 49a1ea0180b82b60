// NGUI stand-in: UISprite names a sprite of an atlas and keeps its type and fill; it draws nothing.
using UnityEngine;

public class UISprite : UIWidget
{
	public enum Type
	{
		Simple,
		Sliced,
		Tiled,
		Filled,
		Advanced,
	}

	[SerializeField] UIAtlas mAtlas;
	[SerializeField] string mSpriteName = "";
	[SerializeField] protected Type mType = Type.Simple;
	[SerializeField] protected float mFillAmount = 1.0f;

	[System.NonSerialized] UISpriteData mSprite;

	public virtual Type type
	{
		get { return mType; }
		set
		{
			if (mType != value) {
				mType = value;
				MarkAsChanged();
			}
		}
	}

	public float fillAmount
	{
		get { return mFillAmount; }
		set
		{
			float val = Mathf.Clamp01(value);
			if (mFillAmount != val) {
				mFillAmount = val;
				MarkAsChanged();
			}
		}
	}

	public UIAtlas atlas
	{
		get { return mAtlas; }
		set
		{
			// Unlike NGUI, setting an atlas here while the sprite name is empty does not pick the
			// atlas's first sprite.
			if (mAtlas != value) {
				mAtlas = value;
				mSprite = null;
				MarkAsChanged();
			}
		}
	}

	public string spriteName
	{
		get { return mSpriteName; }
		set
		{
			if (string.IsNullOrEmpty(value)) {
				if (string.IsNullOrEmpty(mSpriteName)) return;
				mSpriteName = "";
				mSprite = null;
				MarkAsChanged();
			} else if (mSpriteName != value) {
				mSpriteName = value;
				mSprite = null;
				MarkAsChanged();
			}
		}
	}

	public override Material material { get { return mAtlas != null ? mAtlas.spriteMaterial : null; } }

	public override Texture mainTexture
	{
		get
		{
			Material mat = material;
			return mat != null ? mat.mainTexture : null;
		}
	}

	public bool premultipliedAlpha { get { return mAtlas != null && mAtlas.premultipliedAlpha; } }

	/// <summary>The atlas entry for the current sprite name, or null.</summary>
	public UISpriteData GetAtlasSprite()
	{
		if (mAtlas == null) return null;
		if (mSprite == null || mSprite.name != mSpriteName) mSprite = mAtlas.GetSprite(mSpriteName);
		return mSprite;
	}

	/// <summary>Simple and filled sprites take the size of their atlas entry (with padding).</summary>
	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		if (mType != Type.Simple && mType != Type.Filled) return;
		UISpriteData sp = GetAtlasSprite();
		if (sp == null) return;
		// This stub ignores the atlas pixel size, unlike NGUI, which scales these sizes by it.
		int x = sp.width + sp.paddingLeft + sp.paddingRight;
		int y = sp.height + sp.paddingTop + sp.paddingBottom;
		if ((x & 1) == 1) ++x;
		if ((y & 1) == 1) ++y;
		SetDimensions(x, y);
	}
}
