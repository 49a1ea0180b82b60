	/*
	 * Draws one 2D Toolkit sprite through NGUI's sprite widget. The hidden collection and sprite
	 * id select a tk2d sprite definition. UpdateSprite gets a matching proxy atlas from
	 * ProxyAtlas.Factory and copies it and the definition's name into the widget's atlas and
	 * spriteName. It runs on init, on start, when making the sprite pixel-perfect, and on any
	 * update where NeedsUpdate finds a mismatch. OnFill then builds a single quad from the stored
	 * definition's UV bounds.
	 */
	using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("NGUI/UI/2D Toolkit Sprite")]
public class UIProxySprite : UISprite {

	[SerializeField] [HideInInspector]
	public tk2dSpriteCollectionData tk2dSpriteCollection = null;
	
	[SerializeField] [HideInInspector]
	public int tk2dSpriteId = 0;

	/// <summary>
	/// Cached by UpdateSprite and read by Tk2dFill for UV bounds and the flip mode.
	/// </summary>
	tk2dSpriteDefinition tkDef;

	ProxyAtlas proxyAtlas;

	public tk2dSpriteDefinition Tk2dSprite { get { return tkDef; } }

	public ProxyAtlas ProxyAtlas {
		get {
			return proxyAtlas;
		}
	}

	/// <summary>
	/// Runs before the base init so atlas and spriteName are already set when NGUI initialises.
	/// </summary>
	protected override void OnInit ()
	{
		UpdateSprite();
		base.OnInit();
	}
	
	protected override void OnStart()
	{
		UpdateSprite();
		base.OnStart();
	}
	
	protected override void OnUpdate()
	{
		if( NeedsUpdate() ) {
			UpdateSprite();
		}
		base.OnUpdate();
	}
	
	public override void OnFill (BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
	{
		if (tk2dSpriteCollection == null) {
			return;
		}

		Tk2dFill( verts, uvs, cols );
	}
	
	public override void MakePixelPerfect()
	{
		UpdateSprite();
		base.MakePixelPerfect();
	}
	
	public bool UpdateSprite()
	{
		if (tk2dSpriteCollection == null)
			return false;
		
		// The atlas is looked up on every call, and its reference is compared below to decide
		// whether anything changed.
		proxyAtlas = global::ProxyAtlas.Factory.GetAtlas (tk2dSpriteCollection, tk2dSpriteId);
		
		tkDef = tk2dSpriteCollection.inst.spriteDefinitions[ tk2dSpriteId ];
			
		var newSpriteName = tkDef.name;
		
		// Returns true only when the atlas or name really changed, so unchanged sprites are not
		// reassigned.
		if (proxyAtlas != this.atlas || newSpriteName != spriteName) {
			this.atlas = proxyAtlas;
			this.spriteName = newSpriteName;
			return true;
		}
		
		return false;
	}
	
	public bool NeedsUpdate()
	{
		if (tk2dSpriteCollection == null)
			return false;
		
		// Besides answering, this overwrites the cached proxyAtlas field, though the widget's
		// atlas is left as it was.
		proxyAtlas = global::ProxyAtlas.Factory.GetAtlas (tk2dSpriteCollection, tk2dSpriteId);
		
		var newSpriteName = tk2dSpriteCollection.inst.spriteDefinitions[ tk2dSpriteId ].name;
		
		return proxyAtlas != this.atlas || newSpriteName != spriteName;
	}

	protected void Tk2dFill ( BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols )
	{
		Rect UVBounds = global::ProxyAtlas.GetSpriteUVBounds(tkDef);

		Vector4 drawingDims = drawingDimensions;
				
		// Draw the sprite
		verts.Add(new Vector3(drawingDims.x, drawingDims.y));
		verts.Add(new Vector3(drawingDims.x, drawingDims.w));
		verts.Add(new Vector3(drawingDims.z, drawingDims.w));
		verts.Add(new Vector3(drawingDims.z, drawingDims.y));
		
		// Flipped definitions swap the second and fourth UVs, so the texture is read mirrored
		// across its diagonal to match how tk2d stored it.
		if( tkDef.flipped == tk2dSpriteDefinition.FlipMode.Tk2d ) {
			// flip if required
			uvs.Add(new Vector2(UVBounds.xMin, UVBounds.yMin));
			uvs.Add(new Vector2(UVBounds.xMax, UVBounds.yMin));
			uvs.Add(new Vector2(UVBounds.xMax, UVBounds.yMax));
			uvs.Add(new Vector2(UVBounds.xMin, UVBounds.yMax));	
		} else {
			uvs.Add(new Vector2(UVBounds.xMin, UVBounds.yMin));
			uvs.Add(new Vector2(UVBounds.xMin, UVBounds.yMax));
			uvs.Add(new Vector2(UVBounds.xMax, UVBounds.yMax));
			uvs.Add(new Vector2(UVBounds.xMax, UVBounds.yMin));
		}

		Color colF = color;
		colF.a = finalAlpha;
		// Uses the atlas set by UpdateSprite to decide whether the colour is premultiplied by
		// alpha.
		Color32 vertexColor = atlas.premultipliedAlpha ? NGUITools.ApplyPMA(colF) : colF;
		
		cols.Add(vertexColor);
		cols.Add(vertexColor);
		cols.Add(vertexColor);
		cols.Add(vertexColor);
	}
}
