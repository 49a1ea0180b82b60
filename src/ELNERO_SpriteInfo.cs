using System.Collections.Generic;

/// <summary>
/// Just a simple class that intended to be enought information to reload a sprite in a seperate scene.
/// The class is mainly useful to keep track of a sprites scene/bundle and full modified name.
/// </summary>
[System.Serializable]
public class ELNERO_SpriteInfo : System.IComparable<ELNERO_SpriteInfo> {
	/// <summary>
	/// Compares by modname alone, so two infos with the same name but different bundles count as
	/// equal.
	/// </summary>
	public static readonly IEqualityComparer<ELNERO_SpriteInfo> SameSpriteComparer = new Comparer ();

	public string modname;
	public string bundleName;

	public ELNERO_SpriteInfo() {}

	/// <summary>
	/// Builds the info from the sprite's current collection and sprite id.
	/// </summary>
	public ELNERO_SpriteInfo(tk2dBaseSprite sp) : this(sp.Collection, sp.spriteId) {}

	public ELNERO_SpriteInfo(tk2dSpriteCollectionData c, int i) {
		// The modified name combines the collection name and the sprite definition name; the
		// bundle is looked up from the collection name.
		this.modname = AssetManager.ModifySpriteName (c.spriteCollectionName, c.inst.spriteDefinitions [i].name);
		this.bundleName = AssetManager.BundleNameForCollection (c.spriteCollectionName);
	}

	public ELNERO_SpriteInfo(string modname) {
		this.modname = modname;
		string origname, collname;
		// Here the bundle is found from the collection name taken out of modname, as in the
		// constructor above.
		AssetManager.DemodifySpriteName (modname, out collname, out origname);
		this.bundleName = AssetManager.BundleNameForCollection (collname);
	}

	public int CompareTo(ELNERO_SpriteInfo a) {
		// Orders by bundle first, then by modname, so sorted lists group sprites by bundle.
		int c = this.bundleName.CompareTo (a.bundleName);
		if (c == 0) {
			c = this.modname.CompareTo (a.modname);
		}
		return c;
	}

	private class Comparer : IEqualityComparer<ELNERO_SpriteInfo> {
		#region IEqualityComparer[SpriteInfo] implementation
		public bool Equals (ELNERO_SpriteInfo a, ELNERO_SpriteInfo b) {
			return a.modname == b.modname;
		}

		public int GetHashCode (ELNERO_SpriteInfo a) {
			return a.modname.GetHashCode ();
		}
		#endregion
	}
}
