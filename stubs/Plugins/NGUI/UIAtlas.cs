// NGUI stand-in: UIAtlas, a material plus a named list of sprite rectangles; a replacement atlas stands in for it when set.
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
	[SerializeField] Material material;
	[SerializeField] List<UISpriteData> mSprites = new List<UISpriteData>();
	[SerializeField] UIAtlas mReplacement;

	public Material spriteMaterial
	{
		get { return (mReplacement != null) ? mReplacement.spriteMaterial : material; }
		set
		{
			if (mReplacement != null) {
				mReplacement.spriteMaterial = value;
			} else {
				material = value;
			}
		}
	}

	/// <summary>True when the atlas material's shader works with premultiplied alpha.</summary>
	public bool premultipliedAlpha
	{
		get
		{
			if (mReplacement != null) return mReplacement.premultipliedAlpha;
			Material mat = spriteMaterial;
			return mat != null && mat.shader != null && mat.shader.name.Contains("Premultiplied");
		}
	}

	public List<UISpriteData> spriteList
	{
		get { return (mReplacement != null) ? mReplacement.spriteList : mSprites; }
		set
		{
			if (mReplacement != null) {
				mReplacement.spriteList = value;
			} else {
				mSprites = value;
			}
		}
	}

	public Texture texture
	{
		get
		{
			if (mReplacement != null) return mReplacement.texture;
			return material != null ? material.mainTexture : null;
		}
	}

	public UIAtlas replacement
	{
		get { return mReplacement; }
		set
		{
			UIAtlas rep = value;
			if (rep == this) rep = null;
			if (mReplacement != rep) {
				if (rep != null && rep.replacement == this) rep.replacement = null;
				mReplacement = rep;
				MarkAsChanged();
			}
		}
	}

	public UISpriteData GetSprite(string name)
	{
		if (mReplacement != null) return mReplacement.GetSprite(name);
		if (string.IsNullOrEmpty(name)) return null;
		for (int i = 0; i < mSprites.Count; ++i) {
			UISpriteData s = mSprites[i];
			if (s != null && s.name == name) return s;
		}
		return null;
	}

	/// <summary>Tells the sprites that use this atlas that it changed.</summary>
	public void MarkAsChanged()
	{
		// Only UISprites are refreshed here, whereas NGUI's UIAtlas.MarkAsChanged also refreshes
		// the fonts and labels that use the atlas.
		UISprite[] sprites = (UISprite[])Object.FindObjectsOfType(typeof(UISprite));
		for (int i = 0; i < sprites.Length; ++i) {
			UISprite sp = sprites[i];
			if (sp.atlas == this || (sp.atlas != null && sp.atlas.replacement == this)) sp.MarkAsChanged();
		}
	}
}
