/*
 * Packs a set of sprites drawn from existing sprite collections into new runtime atlases by
 * rendering each sprite's source texture region into a render texture through an offscreen
 * orthographic camera. CreateBuilder builds the camera hierarchy and this component.
 * GenerateCollectionsAsync is a coroutine that measures each sprite, feeds rectangles to the
 * GarleVel atlas packer, then runs RenderSpritesAsync once per packed atlas. usedSprites is the
 * shared index space: every rect handed to the packer is paired with the usedSprites entry at the
 * same position, and atlas entries are read back through that index. Source asset bundles are
 * loaded on demand as the collection name changes, with the held bundle tracked in the bundle
 * field.
 */
using GarleVel.Atlas;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using Rect = UnityEngine.Rect;

public class ELNERO_SpriteCollectionBuilder : ELNERO_MonoBehaviour 
{
	/// <summary>
	/// Set only at the end of a run that reaches the render stage; the next
	/// GenerateCollectionsAsync destroys these objects and nulls the array before starting.
	/// </summary>
	public tk2dSpriteCollectionData[] collections { get; private set; }
	/// <summary>
	/// Sorted in place by GenerateCollectionsAsync with Array.Sort, so the element type must be
	/// comparable.
	/// </summary>
	public ELNERO_SpriteInfo[] sprites = new ELNERO_SpriteInfo[0];
	/// <summary>
	/// Compared against source definition names in ShouldBeCollated; all sprites whose definition
	/// has one of these names share a single packed rect.
	/// </summary>
	public string[] commonSpriteNames = new string[0];
	/// <summary>
	/// Multiplies both the measured pixel size and the rebuilt UV offsets; nothing in this class
	/// changes it from 1.
	/// </summary>
	private float spriteScaling = 1.0f;

	/// <summary>
	/// x and y pad the left and bottom of each rect, z and w the right and top; with (1,1,0,0) each
	/// rect is one pixel wider and taller and its quad is inset one pixel from the lower-left
	/// corner.
	/// </summary>
	private readonly Vector4 padding = new Vector4(1, 1, 0, 0);

	/// <summary>
	/// Filled in step with every AddRect call, so packer entry indexes resolve to the sprite that
	/// owns the rect.
	/// </summary>
	private ELNERO_List<ELNERO_SpriteInfo> usedSprites = new ELNERO_List<ELNERO_SpriteInfo>();

	/// <summary>
	/// prototype is the first sprite seen with a collated definition name and owns the packed rect;
	/// spriteInfos collects the later ones, which only get alias definitions.
	/// </summary>
	private class CollatedSprite
	{
		public ELNERO_SpriteInfo prototype;
		public int entryIndex;
		public int width;
		public int height;
		public ELNERO_List<ELNERO_SpriteInfo> spriteInfos = new ELNERO_List<ELNERO_SpriteInfo>();
	}

	/// <summary>
	/// Keyed by the source definition name, not by modname.
	/// </summary>
	private Dictionary<string, CollatedSprite> collatedSprites = new Dictionary<string, CollatedSprite>();
	/// <summary>
	/// Sprites whose untrimmed size is 2x2; element 0 holds the one shared rect and the rest become
	/// aliases of it.
	/// </summary>
	private ELNERO_List<ELNERO_SpriteInfo> emptySprites = new ELNERO_List<ELNERO_SpriteInfo>();

	/// <summary>
	/// Cached yield instruction reused for every end-of-frame wait before a camera render.
	/// </summary>
	private WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();

	protected override void Awake()
	{
		base.Awake();
	}

	/// <summary>
	/// When true, Update tears the camera down on the next frame.
	/// </summary>
	private bool autoKill;
	/// <summary>
	/// Name of the asset bundle currently held by LoadAssetBundleAsync, or null; shared by both
	/// coroutines so each knows whether to unload before loading another collection's bundle.
	/// </summary>
	private string bundle;
	private void Update()
	{
		if(autoKill)
		{
			Kill();
		}
	}

	public void Kill()
	{
		// Takes the first Camera among the parents, which for a builder made by CreateBuilder is
		// the SpriteRenderCamera; destroying it also destroys this child object.
		Camera cam = gameObject.GetComponentsInParents<Camera>()[0];
		cam.gameObject.SetActive(false);
		Destroy(cam.gameObject);
	}

	/// <summary>
	/// Create sprite collation builder
	/// </summary>
	/// <param name="sprites">Sprites to collate (will have duplicate names remove)</param>
	/// <param name="spriteNamesToCollate">Sprite names to collate</param>
	public static ELNERO_SpriteCollectionBuilder CreateBuilder(ELNERO_SpriteInfo[] sprites, string[] spriteNamesToCollate = null)
	{
		GameObject go = new GameObject("SpriteRenderCamera");
		go.transform.position = new Vector3(0, 0, -1000);
		go.transform.localRotation = Quaternion.AngleAxis(180, Vector3.up);
		Camera cam = go.AddComponent<Camera>();
		// Disabled so the camera draws only when RenderGeometry calls Render; the transparent
		// clear colour leaves unpacked atlas areas empty.
		cam.enabled = false;
		cam.orthographic = true;
		cam.clearFlags = CameraClearFlags.SolidColor;
		cam.backgroundColor = new Color(0, 0, 0, 0);
		// The narrow clip range around 10 only admits the Sprites child placed at local z 10
		// below.
		cam.nearClipPlane = 9.99f;
		cam.farClipPlane = 10.01f;

		GameObject go2 = new GameObject("Sprites");
		go2.transform.parent = go.transform;
		go2.transform.LocalPRSReset();
		go2.transform.localPosition = new Vector3(0, 0, 10);

		ELNERO_SpriteCollectionBuilder builder = go2.AddComponent<ELNERO_SpriteCollectionBuilder>();
		// Duplicate modnames are dropped before storing, keeping the first occurrence.
		builder.sprites = builder.RemoveDuplicateNames(sprites);
		if (spriteNamesToCollate != null)
		{
			builder.commonSpriteNames = spriteNamesToCollate;
		}

		return builder;
	}
		
	/// <summary>
	/// Coroutine: destroys any earlier result, measures and packs the sprites, renders each atlas,
	/// then registers the new collections with the AssetManager and exposes them through
	/// collections; it yields while bundles load and before each render.
	/// </summary>
	public IEnumerator GenerateCollectionsAsync()
	{
		if (collections != null)
		{
			for (int i = 0; i < collections.Length; i++)
			{
				if (collections[i] != null && collections[i].gameObject != null)
				{
					Debug.Log("destroying: " + collections[i].gameObject.name);
					DestroyImmediate(collections[i].gameObject);
				}
				collections[i] = null;
			}
			collections = null;
		}
		collatedSprites.Clear();
		usedSprites.Clear();
		emptySprites.Clear();

		AssetManager assetManager = AssetManager.Instance;

		if (sprites == null)
		{
			yield break;
		}

		Array.Sort(sprites);

		tk2dSpriteCollectionData currentCollection = null;
		bundle = null;

		GarleVel.Atlas.Builder builder = new GarleVel.Atlas.Builder(2048, 2048, int.MaxValue, true, false);
		for (int i = 0; i < sprites.Length; i++)
		{
			string modname = sprites[i].modname;
			string collectionName, spriteName;
			// A modname that cannot be split into collection and sprite name is skipped and never
			// reaches the packer.
			if (!AssetManager.DemodifySpriteName(modname, out collectionName, out spriteName))
			{
				continue;
			}
			// On a collection change, a held bundle is unloaded only if the new collection is not
			// already LOADED; a new bundle is loaded only when none is held.
			if (currentCollection == null || collectionName != currentCollection.name)
			{
				if (bundle != null && assetManager.GetSpriteCollectionState(collectionName) != AssetManager.AssetState.LOADED)
				{
					assetManager.UnloadBundle(bundle);
					bundle = null;
				}

				if (bundle == null)
				{
					IEnumerator bundler = LoadAssetBundleAsync(collectionName);
					while (bundler.MoveNext())
					{
						yield return bundler.Current;
					}
				}

				currentCollection = assetManager.GetSpriteCollection(collectionName).inst;
				// currentCollection stays null, so the next sprite retries the lookup.
				if (currentCollection == null)
				{
					Debug.LogError(collectionName + " has no sprite collection! Boo!");
					continue;
				}
			}

			int spriteIndex = currentCollection.GetSpriteIdByName(spriteName, 0);
			tk2dSpriteDefinition spriteDef = currentCollection.inst.spriteDefinitions[spriteIndex];
			Bounds bounds = spriteDef.GetBounds();
			Bounds untrimmedBounds = spriteDef.GetUntrimmedBounds();
			Vector3 size = bounds.size;
			Vector3 untrimmedSize = untrimmedBounds.size;
			// really simplifed
			// get size of the pixels within the bounds, it's possible that the bounds
			// may be larger than the actual onscreen footprint of the sprite. this
			// attempts to trim it down to what was actually visible but since it's
			// just approximated from texel size, meshes with verts outside the UVs
			// may cause problems
			float texelMod = 1;
			// Low or Unsupported quality doubles the divisor, halving the rect: a sprite 64 texels
			// wide packs as 65 pixels normally and 33 at Low.
			if (QualityManager.Level == QualityManager.QualityLevel.Low || QualityManager.Level == QualityManager.QualityLevel.Unsupported)
			{
				texelMod = 2;
			}
			// Example: bounds 2 units wide with texel size 0.03125 gives round(64) + 1 + 0 = 65
			// pixels.
			int width = Mathf.RoundToInt(spriteScaling * size.x / (spriteDef.texelSize.x * texelMod) + padding.x + padding.z);
			int height = Mathf.RoundToInt(spriteScaling * size.y / (spriteDef.texelSize.y * texelMod) + padding.y + padding.w);

			// Measured without padding or the quality divisor; used only to spot empty 2x2
			// sprites.
			int untrimmedWidth = Mathf.RoundToInt(spriteScaling * untrimmedSize.x / spriteDef.texelSize.x);
			int untrimmedHeight = Mathf.RoundToInt(spriteScaling * untrimmedSize.y / spriteDef.texelSize.y);

			if (ShouldBeCollated(spriteDef.name))
			{
				// Only the first sprite per collated name adds a rect and a usedSprites entry;
				// later ones are recorded for aliasing.
				if (!collatedSprites.ContainsKey(spriteDef.name))
				{
					CollatedSprite coll = new CollatedSprite();
					coll.entryIndex = usedSprites.Count;
					coll.width = width;
					coll.height = height;
					coll.prototype = sprites[i];

					collatedSprites.Add(spriteDef.name, coll);
					builder.AddRect(width, height);
					usedSprites.Add(sprites[i]);
				}
				else
				{
					collatedSprites[spriteDef.name].spriteInfos.Add(sprites[i]);
				}
			}
			else if (untrimmedWidth == 2 && untrimmedHeight == 2)	// empty sprites, cram em in all into one block
			{
				// Only the first empty sprite takes a rect, unpadded at 2x2.
				if (emptySprites.Count == 0)
				{
					builder.AddRect(untrimmedWidth, untrimmedHeight);
					usedSprites.Add(sprites[i]);
				}
				emptySprites.Add(sprites[i]);
			}
			else
			{
				builder.AddRect(width, height);
				usedSprites.Add(sprites[i]);
			}
		}

		// Released after measuring; RenderSpritesAsync loads bundles again as it needs them.
		if (bundle != null)
		{
			assetManager.UnloadBundle(bundle);
			bundle = null;
		}

		// A positive result from Build ends the coroutine before anything is rendered, leaving
		// collections null.
		if (builder.Build() > 0)
		{
			yield break;
		}
		Data[] atlases = builder.GetAtlasData();
		ELNERO_List<tk2dSpriteCollectionData> generatedCollections = new ELNERO_List<tk2dSpriteCollectionData>(atlases.Length);
		{
			for (int i = 0; i < atlases.Length; i++)
			{
				// append a unique identifier
				string atlasId = "" + (DateTime.UtcNow.Ticks/100000L);

				// The identifier is the current UTC tick count divided by 100000, a value that
				// changes every 10 ms.
				IEnumerator renderer = RenderSpritesAsync(atlases[i], generatedCollections, string.Format("atlas_{0}_{1}x{2}", atlasId , atlases[i].width, atlases[i].height));
				while (renderer.MoveNext())
				{
					yield return renderer.Current;
				}
				// Empty sprites are handled only in the atlas holding their shared block; clearing them
				// afterwards keeps later atlases from counting or aliasing them again.
				if (ContainsEmptySprite(atlases[i].entries))
				{
					emptySprites.Clear();
				}
			}
		}

		// Registration happens only after every atlas has been rendered.
		for (int i = 0; i < generatedCollections.Count; i++)
		{
			assetManager.RegisterSpriteCollection(generatedCollections[i]);
		}

		collections = generatedCollections.ToArray();
	}

	/// <summary>
	/// Renders one packed atlas: creates a render texture and a dynamic tk2d collection, walks the
	/// entries in index order batching quads per source material, builds a sprite definition with
	/// remapped UVs for each entry plus aliases, then adds the collection to storage. Nothing
	/// happens if no Camera is found in the parents.
	/// </summary>
	private IEnumerator RenderSpritesAsync(Data data, ELNERO_List<tk2dSpriteCollectionData> storage, string scName)
	{
		// create this whackadoo chain to instantiate the textures
		var dataWidth = data.width;
		var dataHeight = data.height;
		var atlasWidth = (float)dataWidth;
		var atlasHeight = (float)dataHeight;
		RenderTexture rt = null;
		var cam = gameObject.GetComponentInParents<Camera>();
		var assetManager = AssetManager.Instance;

		if (cam != null)
		{
			// 16-bit ARGB4444 target with no depth buffer.
			rt = new RenderTexture(dataWidth, dataHeight, 0, RenderTextureFormat.ARGB4444);
			// Half the atlas height as orthographic size makes one world unit one atlas pixel; a
			// 2048x1024 atlas gives size 512 and aspect 2.
			cam.orthographicSize = atlasHeight / 2f;
			cam.rect = new Rect(0, 0, 1, 1);
			cam.aspect = atlasWidth / atlasHeight;
			// Reset to clear for this atlas; RenderGeometry switches it to Nothing after the first
			// batch.
			cam.clearFlags = CameraClearFlags.SolidColor;
			cam.targetTexture = rt;

			GameObject go = new GameObject("Dynamic Sprite Collection");
			tk2dSpriteCollectionData sc = go.AddComponent<ELNERO_DynamicSpriteCollection>();
			tk2dSpriteCollectionSize size = tk2dSpriteCollectionSize.PixelsPerMeter(64.0f);
			sc.Transient = true;
			sc.version = 3;
			sc.invOrthoSize = 1.0f / size.orthoSize;
			sc.halfTargetHeight = size.TargetHeight*0.5f;
			sc.premultipliedAlpha = false;
			sc.buildKey = Random.Range(0, int.MaxValue);

			// The collection's material samples the render texture itself, so its sprites show
			// what the camera drew.
			Material material = new Material(Shader.Find("tk2d/BlendVertexColor"));
			material.mainTexture = rt;
			material.hideFlags = HideFlags.DontSave;
			sc.material = material;
			sc.materials = new Material[] { material };
			sc.textures = new Texture[] { rt };

			// One definition per entry, plus collated aliases, plus empty aliases less the one
			// that owns the entry; 10 entries, 3 collated aliases and 5 empty sprites give 10 + 3
			// + 4 = 17.
			int count = data.entries.Length + GetCountOfCollatedSprites(data.entries);
			if (ContainsEmptySprite(data.entries))
			{
				// collate all the empty sprites into one sprite def
				count += emptySprites.Count - 1;
			}
			sc.inst.spriteDefinitions = new tk2dSpriteDefinition[count];

			// Sorting by index restores usedSprites order, the order in which rects were measured.
			ELNERO_List<GarleVel.Atlas.Entry> spriteDefEntries = new ELNERO_List<GarleVel.Atlas.Entry>(data.entries);
			spriteDefEntries.Sort(delegate (GarleVel.Atlas.Entry a, GarleVel.Atlas.Entry b)
			{
				return a.index.CompareTo(b.index);
			});

			tk2dSpriteCollectionData _sc = null;
			MeshInfo geometry = new MeshInfo();
			Material lastMaterial = null;

			int spriteDefCreationIndex = 0;
			int spriteDefIndex = 0;

			for (spriteDefCreationIndex = 0; spriteDefCreationIndex < spriteDefEntries.Count; spriteDefCreationIndex++)
			{
				GarleVel.Atlas.Entry entry = spriteDefEntries[spriteDefCreationIndex];
				ELNERO_SpriteInfo spriteInfo = usedSprites[entry.index];

				string collectionName, spriteName;
				if (!AssetManager.DemodifySpriteName(spriteInfo.modname, out collectionName, out spriteName))
				{
					Debug.LogError("Unable to separate collection name");
					continue;
				}

				if (_sc == null || _sc.name != collectionName)
				{
					// The pending batch is rendered before the bundle is unloaded, since its
					// texture belongs to that bundle.
					if (bundle != null && assetManager.GetSpriteCollectionState(collectionName) != AssetManager.AssetState.LOADED)
					{
						yield return waitForEndOfFrame;

						RenderGeometry(cam, lastMaterial.mainTexture, geometry, dataWidth, dataHeight);
						assetManager.UnloadBundle(bundle);
						lastMaterial = null;
						geometry = new MeshInfo();
						bundle = null;
					}

					if (bundle == null)
					{
						IEnumerator bundler = LoadAssetBundleAsync(collectionName);
						while (bundler.MoveNext())
						{
							yield return bundler.Current;
						}
					}

					_sc = assetManager.GetSpriteCollection(collectionName);
				}

				int spriteIndex = _sc.GetSpriteIdByName(spriteName, 0);
				tk2dSpriteDefinition def = _sc.inst.spriteDefinitions[spriteIndex];

				// Source texture size in pixels, used for the empty-sprite UVs and the UV
				// remapping below.
				entry.src_w = def.material.mainTexture.width;
				entry.src_h = def.material.mainTexture.height;

				// Quads sharing a source material accumulate in one batch; a material change
				// renders the batch and starts a new one.
				if (lastMaterial == null)
				{
					lastMaterial = def.material;
					if (lastMaterial == null)
					{
						Debug.LogError(string.Format("{0}.{1} does not have a valid material!", collectionName, spriteName));
					}
				}
				else if (lastMaterial != def.material)
				{
					yield return waitForEndOfFrame;

					RenderGeometry(cam, lastMaterial.mainTexture, geometry, dataWidth, dataHeight);
					geometry = new MeshInfo();
					lastMaterial = def.material;
				}

				// Corners in order bottom-left, top-left, top-right, bottom-right, inset by
				// padding; an entry at (100,50) sized 65x33 gives (101,51), (101,83), (165,83),
				// (165,51), split into triangles 0-1-2 and 2-3-0.
				int index = geometry.verts.Count;
				geometry.verts.Add(new Vector3(entry.x + padding.x, entry.y + padding.y, 0f));
				geometry.verts.Add(new Vector3(entry.x + padding.x, entry.y + entry.h - padding.w, 0));
				geometry.verts.Add(new Vector3(entry.x + entry.w - padding.z, entry.y + entry.h - padding.w, 0));
				geometry.verts.Add(new Vector3(entry.x + entry.w - padding.z, entry.y + padding.y, 0));
				geometry.tris.AddRange(new int[] { index + 0, index + 1, index + 2, index + 2, index + 3, index + 0 });

				// The shared empty block samples just one source texel at the texture origin.
				if (emptySprites.Count > 0 && spriteInfo == emptySprites[0])
				{
					// compress all the empty sprite UVs onto a single point
					float xUV = 1f / entry.src_w;
					float yUV = 1f / entry.src_h;
					geometry.uvs.Add(new Vector2(0, 0));
					geometry.uvs.Add(new Vector2(0, yUV));
					geometry.uvs.Add(new Vector2(xUV, yUV));
					geometry.uvs.Add(new Vector2(xUV, 0));
				}
				else if (!emptySprites.Contains(spriteInfo))
				{
					Rect bounds = ProxyAtlas.GetSpriteUVBounds(def);
					// When the entry's flip matches the source flip, UV corners follow the vertex
					// order; otherwise they are transposed so the region lands rotated in its
					// rect.
					if (entry.flipped == (def.flipped == tk2dSpriteDefinition.FlipMode.Tk2d))
					{
						geometry.uvs.Add(new Vector2(bounds.xMin, bounds.yMin));
						geometry.uvs.Add(new Vector2(bounds.xMin, bounds.yMax));
						geometry.uvs.Add(new Vector2(bounds.xMax, bounds.yMax));
						geometry.uvs.Add(new Vector2(bounds.xMax, bounds.yMin));
					}
					else
					{
						geometry.uvs.Add(new Vector2(bounds.xMin, bounds.yMin));
						geometry.uvs.Add(new Vector2(bounds.xMax, bounds.yMin));
						geometry.uvs.Add(new Vector2(bounds.xMax, bounds.yMax));
						geometry.uvs.Add(new Vector2(bounds.xMin, bounds.yMax));
					}
				}

				// The clone is renamed from its source collection and definition name and pointed
				// at the new atlas material.
				tk2dSpriteDefinition newSpriteDef = CloneSpriteDef(def);
				newSpriteDef.name = AssetManager.ModifySpriteName(_sc.name, def.name);
				newSpriteDef.material = sc.material;
				newSpriteDef.materialInst = sc.material;

				newSpriteDef.flipped = entry.flipped ? tk2dSpriteDefinition.FlipMode.Tk2d : tk2dSpriteDefinition.FlipMode.None;

				Rect srcUVs = ProxyAtlas.GetSpriteUVBounds(def);
				Vector2 srcOrigin = new Vector2(srcUVs.xMin, srcUVs.yMin);
				// Inset lower-left corner of the rect in 0 to 1 atlas UV space.
				Vector2 dstPosition = new Vector2(
					(entry.x + padding.x) / atlasWidth,
					(entry.y + padding.y) / atlasHeight
				);

				// convoluted uv recalculation because they want srcUV - srcOrigin with reletive sizes
				// while having access to atlas pixel size
				// and the region size can vary from the original sprite size because of inpacking
				float srcWidth = entry.src_w;
				float srcHeight = entry.src_h;
				float texelMod = (QualityManager.Level == QualityManager.QualityLevel.Low || QualityManager.Level == QualityManager.QualityLevel.Unsupported) ? 2f : 1f;
				// Offsets are rescaled from source-texture UVs to atlas UVs: with a 512 pixel
				// source and 2048 pixel atlas, a 0.125 offset becomes 0.03125, i.e. 64 pixels stay
				// 64 pixels, or 32 at Low quality to match the halved rect.
				float unitWidthRatio = srcWidth / (atlasWidth * texelMod);
				float unitHeightRatio = srcHeight / (atlasHeight * texelMod);
				float srcUnitWidthRatio = srcWidth / (atlasHeight * texelMod);
				float srcUnitHeightRatio = srcHeight / (atlasWidth * texelMod);
				for (int i = 0; i < newSpriteDef.uvs.Length; i++)
				{
					Vector2 vertex = def.uvs[i];
					Vector2 vertexUVs = new Vector2();
					// rotate scale 90 to fit topped layout
					if (newSpriteDef.flipped != def.flipped)
					{
						vertexUVs.x = (vertex.y - srcOrigin.y) * srcUnitHeightRatio * spriteScaling;
						vertexUVs.y = (vertex.x - srcOrigin.x) * srcUnitWidthRatio * spriteScaling;
					}
					else
					{
						vertexUVs.x = (vertex.x - srcOrigin.x) * unitWidthRatio * spriteScaling;
						vertexUVs.y = (vertex.y - srcOrigin.y) * unitHeightRatio * spriteScaling;
					}
					newSpriteDef.uvs[i] = vertexUVs + dstPosition;
				}

				// Counted separately from the loop because aliases add extra definitions after
				// their owner.
				sc.inst.spriteDefinitions[spriteDefIndex++] = newSpriteDef;

				// check if this sprite was marked to be collated
				CollatedSprite collatedSprite = null;
				// Aliases copy the new definition and take the other sprite's modname unchanged.
				if (collatedSprites.TryGetValue(def.name, out collatedSprite))
				{
					for (int i = 0; i < collatedSprite.spriteInfos.Count; i++)
					{
						spriteInfo = collatedSprite.spriteInfos[i];
						tk2dSpriteDefinition alias = CloneSpriteDef(newSpriteDef);
						alias.name = spriteInfo.modname;
						sc.inst.spriteDefinitions[spriteDefIndex++] = alias;
					}
				}
				else if (emptySprites.Count > 0 && emptySprites[0] == spriteInfo)
				{
					for (int i = 1; i < emptySprites.Count; i++)
					{
						spriteInfo = emptySprites[i];
						tk2dSpriteDefinition alias = CloneSpriteDef(newSpriteDef);
						alias.name = spriteInfo.modname;
						sc.inst.spriteDefinitions[spriteDefIndex++] = alias;
					}
				}
			}

			// The last batch is rendered whenever lastMaterial is set, since a quad was then
			// queued; any bundle still held is unloaded afterwards.
			if (lastMaterial != null)
			{
				yield return waitForEndOfFrame;

				RenderGeometry(cam, lastMaterial.mainTexture, geometry, dataWidth, dataHeight);
			}
			if (bundle != null)
			{
				assetManager.UnloadBundle(bundle);
				bundle = null;
			}

			// Detached so later camera use does not draw into this atlas.
			cam.targetTexture = null;

			sc.inst.name = scName;
			sc.name = scName;
			sc.spriteCollectionName = scName;
			storage.Add(sc);
		}
	}

	/// <summary>
	/// Parallel lists for one render batch in atlas pixel coordinates: four vertices, four UVs and
	/// six indices per quad.
	/// </summary>
	private class MeshInfo
	{
		public ELNERO_List<Vector3> verts = new ELNERO_List<Vector3>(4);
		public ELNERO_List<Vector2> uvs = new ELNERO_List<Vector2>(4);
		public ELNERO_List<int> tris = new ELNERO_List<int>(6);
	}

	/// <summary>
	/// Draws one batch: a temporary mesh under this object, shifted by minus half the atlas size so
	/// pixel coordinates fill the centred view, is rendered once with the source texture set to
	/// point filtering.
	/// </summary>
	private void RenderGeometry(Camera cam, Texture tex, MeshInfo geometry, int width, int height)
	{
		GameObject go = new GameObject();
		go.transform.parent = transform;
		go.transform.LocalPRSReset();
		go.transform.localPosition = new Vector3(-width / 2, -height / 2, 0);

		MeshInfo mesh = geometry;
		MeshFilter filter = go.AddComponent<MeshFilter>();
		Mesh _mesh = new Mesh();
		_mesh.vertices = mesh.verts.ToArray();
		_mesh.uv = mesh.uvs.ToArray();
		_mesh.triangles = mesh.tris.ToArray();
		_mesh.RecalculateBounds();
		filter.mesh = _mesh;

		Texture2D tex2D = tex as Texture2D;
		tex2D.filterMode = FilterMode.Point;
		MeshRenderer rend = go.AddComponent<MeshRenderer>();
		Material mat = new Material(Shader.Find("GarleVel/SolidVertexColor"));
		mat.hideFlags = HideFlags.DontSave;
		mat.mainTexture = tex as Texture2D;
		rend.material = mat;

		cam.Render();

		// Later batches of the same atlas draw over earlier ones instead of clearing them.
		cam.clearFlags = CameraClearFlags.Nothing;

		DestroyImmediate(mat);
		DestroyImmediate(go);
	}

	/// <summary>
	/// Arrays get fresh copies so edits to the clone's UVs do not touch the source; the material
	/// reference is shared and normals and tangents are left empty.
	/// </summary>
	public static tk2dSpriteDefinition CloneSpriteDef(tk2dSpriteDefinition srcDef)
	{
		tk2dSpriteDefinition def = new tk2dSpriteDefinition();
		def.material = srcDef.material;
		def.boundsData = srcDef.boundsData;
		def.untrimmedBoundsData = srcDef.untrimmedBoundsData;
		def.texelSize = srcDef.texelSize;
		def.flipped = srcDef.flipped;
		def.complexGeometry = srcDef.complexGeometry;

		def.attachPoints = new tk2dSpriteDefinition.AttachPoint[srcDef.attachPoints.Length];
		for (int i = 0; i < def.attachPoints.Length; i++)
		{
			def.attachPoints[i] = new tk2dSpriteDefinition.AttachPoint();
			def.attachPoints[i].CopyFrom(srcDef.attachPoints[i]);
		}

		def.positions = new Vector3[srcDef.positions.Length];
		for (int i = 0; i < def.positions.Length; i++)
		{
			def.positions[i] = srcDef.positions[i];
		}

		def.indices = new int[srcDef.indices.Length];
		srcDef.indices.CopyTo(def.indices, 0);

		def.colliderType = srcDef.colliderType;
		CopyColliderData(def, srcDef);

		def.uvs = new Vector2[srcDef.uvs.Length];
		srcDef.uvs.CopyTo(def.uvs, 0);
		def.normals = new Vector3[0];
		def.tangents = new Vector4[0];

		return def;
	}

	/// <summary>
	/// Copies collider settings and gives the clone its own vertex, index and 2D point arrays.
	/// </summary>
	static void CopyColliderData(tk2dSpriteDefinition def, tk2dSpriteDefinition srcDef)
	{
		def.colliderConvex = srcDef.colliderConvex;
		def.colliderType = srcDef.colliderType;
		def.colliderSmoothSphereCollisions = srcDef.colliderSmoothSphereCollisions;
		def.physicsEngine = srcDef.physicsEngine;

		def.colliderVertices = new Vector3[srcDef.colliderVertices.Length];
		srcDef.colliderVertices.CopyTo(def.colliderVertices, 0);

		def.colliderIndicesFwd = new int[srcDef.colliderIndicesFwd.Length];
		srcDef.colliderIndicesFwd.CopyTo(def.colliderIndicesFwd, 0);

		def.colliderIndicesBack = new int[srcDef.colliderIndicesBack.Length];
		srcDef.colliderIndicesBack.CopyTo(def.colliderIndicesBack, 0);

		def.polygonCollider2D = new tk2dCollider2DData[srcDef.polygonCollider2D.Length];
		for (int i = 0; i < def.polygonCollider2D.Length; i++)
		{
			def.polygonCollider2D[i] = new tk2dCollider2DData();
			def.polygonCollider2D[i].points = new Vector2[srcDef.polygonCollider2D[i].points.Length];
			srcDef.polygonCollider2D[i].points.CopyTo(def.polygonCollider2D[i].points, 0);
		}

		def.edgeCollider2D = new tk2dCollider2DData[srcDef.edgeCollider2D.Length];
		for (int i = 0; i < def.edgeCollider2D.Length; i++)
		{
			def.edgeCollider2D[i] = new tk2dCollider2DData();
			def.edgeCollider2D[i].points = new Vector2[srcDef.edgeCollider2D[i].points.Length];
			srcDef.edgeCollider2D[i].points.CopyTo(def.edgeCollider2D[i].points, 0);
		}
	}

	/// <summary>
	/// Exact-match linear scan; an empty commonSpriteNames collates nothing.
	/// </summary>
	private bool ShouldBeCollated(string spriteName)
	{
		for (int i = 0; i < commonSpriteNames.Length; i++)
		{
			if (spriteName == commonSpriteNames[i])
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Sums the alias counts of entries whose sprite name is a collated key, for sizing the
	/// definition array.
	/// </summary>
	private int GetCountOfCollatedSprites(GarleVel.Atlas.Entry[] entries)
	{
		int additionalCount = 0;
		for (int i = 0; i < entries.Length; i++)
		{
			ELNERO_SpriteInfo spriteInfo = usedSprites[entries[i].index];
			string collectionName, spriteName;
			AssetManager.DemodifySpriteName(spriteInfo.modname, out collectionName, out spriteName);
			CollatedSprite collatedSprite = null;
			if (collatedSprites.TryGetValue(spriteName, out collatedSprite))
			{
				additionalCount += collatedSprite.spriteInfos.Count;
			}
		}
		return additionalCount;
	}

	/// <summary>
	/// True only when this atlas holds the first empty sprite, the one that owns the shared block.
	/// </summary>
	private bool ContainsEmptySprite(GarleVel.Atlas.Entry[] entries)
	{
		if (emptySprites.Count == 0)
		{
			return false;
		}
		for (int i = 0; i < entries.Length; i++)
		{
			if (usedSprites[entries[i].index] == emptySprites[0])
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Can't use duplicate keys, just remove them.
	/// </summary>
	/// <param name="infos">Sprites to filter</param>
	private ELNERO_SpriteInfo[] RemoveDuplicateNames(ELNERO_SpriteInfo[] infos)
	{
		ELNERO_List<ELNERO_SpriteInfo> spriteInfos = new ELNERO_List<ELNERO_SpriteInfo>(infos.Length);
		HashSet<string> nameSet = new HashSet<string>();
		for (int i = 0; i < infos.Length; i++)
		{
			nameSet.Add(infos[i].modname);
		}
		for (int i = 0; i < infos.Length; i++)
		{
			string name = infos[i].modname;
			if (nameSet.Contains(name))
			{
				spriteInfos.Add(infos[i]);
				nameSet.Remove(name);
			}
		}
		return spriteInfos.ToArray();
	}

	/// <summary>
	/// Starts loading the collection's bundle, yields a frame while its state is LOADING, then
	/// records it as the held bundle; an empty or null bundle name loads nothing and leaves bundle
	/// unchanged.
	/// </summary>
	private IEnumerator LoadAssetBundleAsync(string collectionName)
	{
		string bundleName = AssetManager.BundleNameForCollection(collectionName);
		AssetManager assetManager = AssetManager.Instance;
		if (!string.IsNullOrEmpty(bundleName))
		{
			assetManager.LoadBundle(bundleName);
			while (assetManager.GetSpriteCollectionState(collectionName) == AssetManager.AssetState.LOADING)
			{
				yield return null;
			}
			bundle = bundleName;
		}
		// The final yield hands the bundle name up through the callers' forwarding loops.
		yield return bundle;
	}
}
