// 2D Toolkit stand-in: tk2dBaseSprite, a sprite that shows one definition of a collection with a colour, scale and sort order; it keeps these values and draws nothing itself (subclasses that build their own mesh do so through the overridable Build/Update* members).
using UnityEngine;

public abstract class tk2dBaseSprite : MonoBehaviour
{
	[SerializeField]
	private tk2dSpriteCollectionData collection;

	protected tk2dSpriteCollectionData collectionInst;

	[SerializeField]
	protected int _spriteId = 0;

	[SerializeField]
	protected Vector3 _scale = Vector3.one;

	[SerializeField]
	protected Color _color = Color.white;

	[SerializeField]
	protected int renderLayer = 0;

	protected Mesh meshColliderMesh;

	private tk2dSpriteDefinition blankDefinition;

	public tk2dSpriteCollectionData Collection
	{
		get { return collection; }
		set
		{
			collection = value;
			collectionInst = value != null ? value.inst : null;
		}
	}

	public int spriteId
	{
		get { return _spriteId; }
		set
		{
			if (value != _spriteId) {
				_spriteId = value;
				InitInstance();
				if (collectionInst != null) {
					UpdateMaterial();
					UpdateGeometry();
				}
			}
		}
	}

	public Color color
	{
		get { return _color; }
		set
		{
			_color = value;
			UpdateColors();
		}
	}

	public Vector3 scale
	{
		get { return _scale; }
		set
		{
			_scale = value;
			UpdateVertices();
		}
	}

	public bool FlipX
	{
		get { return _scale.x < 0f; }
		set
		{
			Vector3 s = _scale;
			s.x = value ? -Mathf.Abs(s.x) : Mathf.Abs(s.x);
			scale = s;
		}
	}

	public bool FlipY
	{
		get { return _scale.y < 0f; }
		set
		{
			Vector3 s = _scale;
			s.y = value ? -Mathf.Abs(s.y) : Mathf.Abs(s.y);
			scale = s;
		}
	}

	// The sort order, also handed to the renderer when there is one.
	public int SortingOrder
	{
		get { return renderLayer; }
		set
		{
			renderLayer = value;
			Renderer r = GetComponent<Renderer>();
			if (r != null) {
				r.sortingOrder = value;
			}
		}
	}

	// The definition shown now; without a collection (or with an id outside it) a blank one.
	public tk2dSpriteDefinition CurrentSprite
	{
		get
		{
			InitInstance();
			if (collectionInst != null && _spriteId >= 0 && _spriteId < collectionInst.spriteDefinitions.Length && collectionInst.spriteDefinitions[_spriteId] != null) {
				return collectionInst.spriteDefinitions[_spriteId];
			}
			if (blankDefinition == null) {
				blankDefinition = tk2dSpriteDefinition.Blank("");
			}
			return blankDefinition;
		}
	}

	public tk2dSpriteDefinition GetCurrentSpriteDef()
	{
		return CurrentSprite;
	}

	protected void Awake()
	{
		InitInstance();
	}

	private void InitInstance()
	{
		if (collection != null) {
			collectionInst = collection.inst;
		}
	}

	public void SetSprite(int newSpriteId)
	{
		spriteId = newSpriteId;
	}

	public bool SetSprite(string spriteName)
	{
		if (collection == null) {
			Debug.LogError("SetSprite - no sprite collection on " + name + " for sprite " + spriteName);
			return false;
		}
		int id = collection.GetSpriteIdByName(spriteName);
		if (id == -1) {
			Debug.LogError("SetSprite - sprite " + spriteName + " not found in collection " + collection.name);
			return false;
		}
		SetSprite(id);
		return true;
	}

	public void SetSprite(tk2dSpriteCollectionData newCollection, int newSpriteId)
	{
		if (newCollection != collection) {
			Collection = newCollection;
			// A new collection rebuilds even when the id stays the same.
			_spriteId = -1;
		}
		spriteId = newSpriteId;
	}

	public bool SetSprite(tk2dSpriteCollectionData newCollection, string spriteName)
	{
		if (newCollection == null) {
			return false;
		}
		int id = newCollection.GetSpriteIdByName(spriteName);
		if (id == -1) {
			Debug.LogError("SetSprite - sprite " + spriteName + " not found in collection " + newCollection.name);
			return false;
		}
		SetSprite(newCollection, id);
		return true;
	}

	// The current definition's bounds in the sprite's local space (scaled).
	public Bounds GetBounds()
	{
		return ScaleBounds(CurrentSprite.GetBounds());
	}

	public Bounds GetUntrimmedBounds()
	{
		return ScaleBounds(CurrentSprite.GetUntrimmedBounds());
	}

	private Bounds ScaleBounds(Bounds b)
	{
		Vector3 size = Vector3.Scale(b.size, _scale);
		size = new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z));
		return new Bounds(Vector3.Scale(b.center, _scale), size);
	}

	// Collections are built so that scale 1 shows a sprite at its native pixel size; the flips are kept.
	public void MakePixelPerfect()
	{
		scale = new Vector3(Mathf.Sign(_scale.x), Mathf.Sign(_scale.y), Mathf.Sign(_scale.z));
	}

	// Mesh bounds pushed back in z by the sort layer, so layers sort front to back.
	public static Bounds AdjustedMeshBounds(Bounds bounds, int renderLayer)
	{
		Vector3 c = bounds.center;
		c.z = -renderLayer * 0.01f;
		bounds.center = c;
		return bounds;
	}

	protected int GetNumVertices()
	{
		return CurrentSprite.positions.Length;
	}

	// Fills the vertex colours with the sprite colour (alpha-premultiplied when the collection is).
	protected void SetColors(Color32[] dest)
	{
		Color c = _color;
		if (collectionInst != null && collectionInst.premultipliedAlpha) {
			c.r *= c.a;
			c.g *= c.a;
			c.b *= c.a;
		}
		Color32 c32 = c;
		for (int i = 0; i < dest.Length; i++) {
			dest[i] = c32;
		}
	}

	// Sprite colliders come from the prefabs; none is generated from the definition.
	protected void CreateCollider()
	{
	}

	// Nothing is drawn, so building the mesh, material and colours does nothing unless a sprite kind overrides it.
	public virtual void Build()
	{
	}

	public virtual void ForceBuild()
	{
		Build();
	}

	protected virtual void UpdateMaterial()
	{
	}

	protected virtual void UpdateColors()
	{
	}

	protected virtual void UpdateVertices()
	{
	}

	protected virtual void UpdateGeometry()
	{
	}

	protected virtual int GetCurrentVertexCount()
	{
		return GetNumVertices();
	}
}
