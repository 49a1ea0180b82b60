// NGUI stand-in: UITexture keeps a texture, shader and UV rectangle and draws nothing.
using UnityEngine;

public class UITexture : UIWidget
{
	[SerializeField] Rect mRect = new Rect(0f, 0f, 1f, 1f);
	[SerializeField] Texture mTexture;
	[SerializeField] Material mMat;
	[SerializeField] Shader mShader;

	public override Texture mainTexture
	{
		get
		{
			if (mTexture != null) return mTexture;
			if (mMat != null) return mMat.mainTexture;
			return null;
		}
		set
		{
			if (mTexture != value) {
				mTexture = value;
				MarkAsChanged();
			}
		}
	}

	public override Material material
	{
		get { return mMat; }
		set
		{
			if (mMat != value) {
				mMat = value;
				MarkAsChanged();
			}
		}
	}

	public override Shader shader
	{
		get
		{
			if (mMat != null) return mMat.shader;
			// With no material and no shader set, this stub returns null, unlike NGUI, which looks
			// up a default shader.
			return mShader;
		}
		set
		{
			if (mShader != value) {
				mShader = value;
				MarkAsChanged();
			}
		}
	}

	public bool premultipliedAlpha
	{
		get
		{
			Shader sh = shader;
			return sh != null && sh.name.Contains("Premultiplied");
		}
	}

	public Rect uvRect
	{
		get { return mRect; }
		set
		{
			if (mRect != value) {
				mRect = value;
				MarkAsChanged();
			}
		}
	}

	/// <summary>Takes the texture's pixel size.</summary>
	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		Texture tex = mainTexture;
		if (tex == null) return;
		int x = Mathf.RoundToInt(tex.width * uvRect.width);
		int y = Mathf.RoundToInt(tex.height * uvRect.height);
		if ((x & 1) == 1) ++x;
		if ((y & 1) == 1) ++y;
		SetDimensions(x, y);
	}
}
