/*
 * Wraps a tk2d sprite on the same GameObject behind accessors for sorting order, color, name,
 * bounds and scale that tolerate a missing sprite. Awake caches the sprite through
 * FindSpriteObject. Most members then read that cached field and return a fixed fallback (-1,
 * Color.clear, an empty name, zero bounds or unit scale) when nothing was cached. Sprite names
 * that the current collection lacks are handed to AssetManager.
 */
using UnityEngine;

[RequireComponent(typeof(tk2dBaseSprite))]
[ExecuteInEditMode]
public class ELNERO_Sprite : ELNERO_MonoBehaviour {
	public delegate void BecameVisibleAction();

	private tk2dBaseSprite mySprite;

	public BecameVisibleAction BecameVisible;

	public Object SpriteObj {
		get {
			// Falls back to a fresh GetComponent lookup when nothing is cached yet, such as before
			// Awake has run.
			return mySprite != null ? mySprite : GetComponent<tk2dBaseSprite> ();
		}
	}

	public tk2dTiledSprite TiledSpriteObj {
		get {
			return GetComponent<tk2dTiledSprite> ();
		}
	}

	public int SortingOrder {
		get {
			if (mySprite != null) {
				return mySprite.SortingOrder;
			} else {
				return -1;
			}
		}
		set {
			if (mySprite == null) {
				return;
			}
			mySprite.SortingOrder = value;
		}
	}

	public Color color {
		get {
			if (mySprite != null) {
				return mySprite.color;
			} else {
				return Color.clear;
			}
		}
		set {
			if (mySprite == null) {
				return;
			}
			mySprite.color = value;
		}
	}

	public string SpriteName {
		get {
			if (mySprite != null) {
				return mySprite.CurrentSprite.name;
			}
			else {
				return string.Empty;
			}
		}
	}

	protected override void Awake() {
		this.FindSpriteObject ();
	}

	/// <summary>
	/// Throughout the game, some code seems to call 'GetComponent' on a UI element that actually isn't an immediate
	/// component,  but instead a parent component. This means we can't assume the component is correctly
	/// assigned to mySprite.
	/// </summary>
	public void FindSpriteObject() {
		if (mySprite != null) {
			return;
		}

		tk2dBaseSprite[] mySprites = gameObject.GetComponents<tk2dBaseSprite> ();
		// When several sprite components exist, the loop keeps overwriting the field, so the last
		// non-null one wins.
		for (int i = 0; i < mySprites.Length; i++) {
			if (mySprites[i] != null) {
				mySprite = mySprites[i];
			}
		}
	}

	public Bounds GetBounds() {
		if (mySprite != null && mySprite.Collection != null) {
			return mySprite.GetBounds ();
		}
		return new Bounds (Vector3.zero, Vector3.zero);
	}

	public void SetSprite(string spriteName) {
		// An empty name is rejected along with a missing sprite, and both cases log the same
		// warning.
		if (mySprite == null || spriteName == string.Empty) {
			Debug.LogWarning ("Can't SetSprite because underlying tk2dsprite is null.");
			return;
		}

		// GetSpriteIdByName returns -1 for names outside the current collection; those names are
		// passed to AssetManager together with the sprite.
		if (mySprite.Collection.GetSpriteIdByName (spriteName) != -1) {
			mySprite.SetSprite (spriteName);
		} else {
			AssetManager.Instance.SetSprite (mySprite, spriteName);
		}
	}

	public void SetSprite(int spriteId) {
		if (mySprite == null) {
			return;
		}

		mySprite.SetSprite (spriteId);
	}

	public void SetScale(Vector3 scale) {
		if (mySprite == null) {
			return;
		}
		mySprite.scale = scale;
	}

	public Vector3 GetScale() {
		if (mySprite == null) {
			return Vector3.one;
		}
		return mySprite.scale;
	}

	public Vector3 ScaleProp {
		get {
			return this.GetScale ();
		}

		set {
			this.SetScale (value);
		}
	}

	public Vector3 Scale {
		get {
			return this.GetScale ();
		}

		set {
			this.SetScale (value);
		}
	}

	/// <summary>
	/// Unity sends this when a renderer on this object becomes visible to any camera; it is
	/// forwarded only if a listener is attached.
	/// </summary>
	private void OnBecameVisible() {
		if (this.BecameVisible != null) {
			this.BecameVisible ();
		}
	}
}
