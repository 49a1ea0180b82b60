// NGUI stand-in: UIFont, a bitmap font that keeps its material, atlas and sprite name.
using UnityEngine;

public class UIFont : MonoBehaviour
{
	[SerializeField] Material mMat;
	[SerializeField] UIAtlas mAtlas;
	[SerializeField] string mSpriteName = "";

	public UIAtlas atlas
	{
		get { return mAtlas; }
		set { mAtlas = value; }
	}

	/// <summary>The atlas material when the font lives in an atlas, else its own.</summary>
	public Material material
	{
		get
		{
			if (mAtlas != null) return mAtlas.spriteMaterial;
			return mMat;
		}
		set { mMat = value; }
	}

	public string spriteName
	{
		get { return mSpriteName; }
		set { mSpriteName = value; }
	}
}
