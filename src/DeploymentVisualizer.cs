/*
 * Draws a deployment mask over the tile map: a texture with one pixel per tile is stretched over a
 * four-corner diamond mesh drawn with the "GarleVel/Deployment Visualizer" shader. SetFromTileMap
 * rebuilds the whole mask from the tile grid, AppendToMask paints extra blocked areas into the
 * same pixel buffer, and UpdateShaderParams hands the texture and four peak values to the
 * renderer's material. Awake fills the texture before Build creates the material, so Build's own
 * UpdateShaderParams call can bind it. ContainsBuilding and IsInBounds read the cached buffer, not
 * the texture.
 */
using UnityEngine;

[AddComponentMenu("GarleVel/TileMap/DeploymentVisualizer")]
public class DeploymentVisualizer : tk2dBaseSprite {
	
	Texture2D tex;
	/// <summary>
	/// CPU copy of the mask in row-major order (index y * width + x), kept in step with tex so
	/// areas can be repainted and queried without reading the texture back.
	/// </summary>
	Color32[] texData;
	TileItemContainer[,] tiles;
	
	Mesh mesh;
	Bounds meshBounds;
	
	/// Vertices in local space
	Vector3[] meshVertices;
	/// Normals in local space. Optional.
	Vector3[] meshNormals;	
	/// Tangents in local space. Optional.
	Vector4[] meshTangents;
	/// Texture coordinates
	Vector2[] meshUVs;
	/// Triangle indices
	 int[] meshTris;
	/// Vertex colors. Used to color the sprite, applied on top of vertex shading, if color is set
    Color32[] meshColors;
	
	/// <summary>
	/// Shader parameters; each public property below writes one and immediately pushes all four to
	/// the material.
	/// </summary>
	[SerializeField] private float _peakStart = 0;
	[SerializeField] private float _peakEnd = 1;
	[SerializeField] private float _peakLocation = 0.5f;
	[SerializeField] private float _peakAmplitude = 1;
	
	Material mat;
	
	/// <summary>
	/// Black has zero alpha, so deployable tiles stay transparent; red marks building tiles and
	/// white marks blocked ones.
	/// </summary>
	Color32 black = new Color32(0,0,0,0);
	Color32 white = new Color32(255,255,255,255);
	Color32 red = new Color32(255, 0,0,255);
	
	public float peakStart {
        get {
            return _peakStart;
        }
        set {
            _peakStart = value;
            UpdateShaderParams();
        }
    }
	
	public float peakEnd {
        get {
            return _peakEnd;
        }
        set {
            _peakEnd = value;
            UpdateShaderParams();
        }
    }
	
	public float peakLocation {
        get {
            return _peakLocation;
        }
        set {
            _peakLocation = value;
            UpdateShaderParams();
        }
    }
	
	public float peakAmplitude {
        get {
            return _peakAmplitude;
        }
        set {
            _peakAmplitude = value;
            UpdateShaderParams();
        }
    }
	
	public int RenderLayer {
        get {
            return renderLayer;
        }
        set {
            renderLayer = value;
        }
    }
	
	/// <summary>
	/// Rebuilds every pixel: red for a building, white for a tile not valid for deployment, black
	/// otherwise. A null grid leaves the buffer and texture untouched.
	/// </summary>
	public void SetFromTileMap(TileItemContainer[,] tileItems) {
		tiles = tileItems;
		
		if (tiles != null) {
			int w = tiles.GetLength(0);
			int h = tiles.GetLength(1);
			
			int width = w;
			int height = h;
			
			// Buffer and texture are reallocated only when the grid size changes; otherwise they
			// are reused and fully overwritten below.
			if (texData == null || texData.Length != width * height) {
				texData = new Color32[width * height];
				Color32 initColor = new Color32(0, 0, 0, 0);
				for (int i = 0; i < texData.Length; i++) {
					texData[i] = initColor;	
				}
			}
			
			for (int y = 0; y < h; y++) {
				int texIndex = y * width;
				for (int x = 0; x < w; x++) {
				
					if (tiles[x,y].ContainsBuilding()) {
						Color32 col = red;
						Building b = tiles[x,y].GetBuildingItem();
						// A taunt building whose GameObject is inactive keeps red but gets alpha
						// 0, so it is hidden yet ContainsBuilding still reports it.
						if (b.Data.template.HasTag("taunt_building")) {
							if (!b.gameObject.activeSelf) {
								col.a = 0;	
							}
						}
						
						texData[texIndex] = col;
					} else if (!tiles[x,y].IsValidForDeployment()) { 
						texData[texIndex] = white;	
					} else {
						texData[texIndex] = black;	
					}
					
					texIndex++;
				}
			}
			
			if (tex == null || tex.width != width || tex.height != height) {
				tex = new Texture2D(width, height, TextureFormat.ARGB32, false);
			}
				
			// Apply uploads the pixel changes to the GPU; without it the texture keeps its old
			// contents.
			tex.SetPixels32(texData);
			tex.Apply();
			
			UpdateShaderParams();
		}
	}
	
	/// <summary>
	/// Paints white the block around an item's location, using its temporary location when
	/// useTempLoc is set. Does nothing until SetFromTileMap has created the buffer and texture.
	/// </summary>
	public void AppendToMask(TileItem item, bool useTempLoc) {
		
		if (item != null && texData != null && tex != null) {
			
			Vector2 loc;
			
			if (useTempLoc) {
				loc = item.TileMapTempLoc;
			} else {
				loc = item.TileMapBaseLoc;
			}
			
			int adjustment = 2;
			int snap = Singleton<TileMap>.Instance.buildingGridSnapSize;
			
			// Example: loc (10,10), snap 1, TileSizeX 3 gives endOfX 13 and startOfX 13 - (3 + 2)
			// = 8, so columns 8 to 12 are painted.
			int endOfX = ((int)loc.x)+adjustment+1;
			int endOfY = ((int)loc.y)+adjustment+1;
			
			int startOfX = endOfX - (snap * (item.TileSizeX + adjustment));
			int startOfY = endOfY - (snap * (item.TileSizeY + adjustment));
			
			// Rows and columns outside the texture are skipped, so items at the edge paint only
			// their visible part.
			for (int y = startOfY; y < endOfY; y++) {
				if (y < 0 || y >= tex.height) {
					continue;
				}
				
				int texIndex = (y*tex.width);
				for (int x = startOfX; x < endOfX; x++) {
					
					if (x < 0 || x >= tex.width) {
						continue;
					}
					
					texData[texIndex + x] = white;
				}
			}
			
			tex.SetPixels32(texData); 
			tex.Apply();
		}
	}
	
	// Use this for initialization
	void Awake () {
		
		// The filter and renderer must exist before base.Awake runs and before the mesh is
		// assigned.
		NGUITools.AddMissingComponent<MeshFilter>(gameObject);
		NGUITools.AddMissingComponent<MeshRenderer>(gameObject);
		
		base.Awake();
		
		mesh = new Mesh();
		mesh.hideFlags = HideFlags.DontSave;
		
		GetComponent<MeshFilter>().mesh = mesh;
		
		TileMap tileMap = Singleton<TileMap>.Instance;
		SetFromTileMap(tileMap.Tiles);
		
		_spriteId = 0;
		Build ();
	}
	
	/// <summary>
	/// Unity leaves objects flagged DontSave for the code to destroy, so the mesh and material are
	/// destroyed here.
	/// </summary>
	protected void OnDestroy() {
		if (mesh) {
        	Destroy(mesh);
        }
        if (meshColliderMesh) {
            Destroy(meshColliderMesh);
        }
		
		if (mat != null) {
            Destroy(mat);
        }
    }
	
	/// <summary>
	/// Builds two triangles over the diamond from SetPositions, with the texture's corners on the
	/// diamond's corners so the grid runs along its edges.
	/// </summary>
	public override void Build () {	
		meshVertices = new Vector3[4];
		meshColors = new Color32[4];
		
        meshTris = new int[] { 0, 1, 2, 2, 3, 0 };

        meshUVs = new Vector2[] {
            new Vector2(0, 0),
            new Vector2(0, 1),
            new Vector2(1, 1),
            new Vector2(1, 0)
        };
		
		// Null out meshNormals/tangents, if they're set
		meshNormals = new Vector3[0];
		meshTangents = new Vector4[0];

		SetPositions();
		SetColors();
		
		if (mesh == null) {
            mesh = new Mesh();
            mesh.hideFlags = HideFlags.DontSave;
            MeshFilter meshFilter = GetComponent<MeshFilter>();
            if (meshFilter != null) { meshFilter.mesh = mesh; }
        }
        mesh.Clear();
        mesh.vertices = meshVertices;
		mesh.normals = meshNormals;
		mesh.tangents = meshTangents;
		mesh.colors32 = meshColors;
		mesh.uv = meshUVs;
		mesh.triangles = meshTris;
		mesh.bounds = tk2dBaseSprite.AdjustedMeshBounds(meshBounds, renderLayer);
		
		// UpdateMaterial creates the material once; UpdateShaderParams then binds the current
		// texture and peak values.
		UpdateMaterial();
		UpdateShaderParams();
	}
	
	protected override void UpdateGeometry() {
		UpdateGeometryImpl();
	}
	
	protected override void UpdateColors() {
		UpdateColorsImpl();
	}
	
	protected override void UpdateVertices() {
		UpdateVerticesImpl();
	}
	
	protected void UpdateColorsImpl() {
		if (mesh == null || meshColors == null || meshColors.Length == 0) {
            return;
		}
		SetColors();
		mesh.colors32 = meshColors;
	}

	protected void UpdateVerticesImpl() {
		if (mesh == null || meshVertices == null || meshVertices.Length == 0) {
            return;
		}
		
		mesh.vertices = meshVertices;
		mesh.normals = meshNormals;
		mesh.tangents = meshTangents;
        mesh.uv = meshUVs;
		mesh.bounds = tk2dBaseSprite.AdjustedMeshBounds(meshBounds, renderLayer);
	}
	
	protected void UpdateGeometryImpl() {
        if (mesh == null) {
            return;
        }
		
		if (meshVertices == null) {
			// first time
			meshVertices = new Vector3[4];
			meshNormals = new Vector3[0];
            meshTangents = new Vector4[0];
			meshColors = new Color32[4];
		}
		
		SetPositions();
		SetColors();
		
		mesh.Clear();
        mesh.vertices = meshVertices;
		mesh.normals = meshNormals;
		mesh.tangents = meshTangents;
		mesh.colors32 = meshColors;
		mesh.uv = meshUVs;
		mesh.triangles = meshTris;
		mesh.bounds = tk2dBaseSprite.AdjustedMeshBounds(meshBounds, renderLayer);
	}

    protected override void UpdateMaterial() {

        // Created once from the named shader and reused; its sorting order takes the renderLayer
        // current at that moment.
        if (mat == null && GetComponent<Renderer>() != null) {
            mat = new Material(Shader.Find("GarleVel/Deployment Visualizer"));
            mat.hideFlags = HideFlags.DontSave;

            GetComponent<Renderer>().material = mat;

            GetComponent<Renderer>().sortingOrder = renderLayer;
            UpdateShaderParams();
        }
    }
	
	protected override int GetCurrentVertexCount() {
        if (meshVertices == null) {
            return 0;
        }
        else {
            return meshVertices.Length;
        }
    }
	
	/// <summary>
	/// Places the corners as a diamond centred at (TileMapUnitPosTopX, 0): top and bottom at plus
	/// or minus TileMapUnitPosTopY, right and left at plus or minus TileMapUnitPosLeftX, and fits
	/// meshBounds around them.
	/// </summary>
	void SetPositions() {
		TileMap tileMap = Singleton<TileMap>.Instance;
		
		float halfX = tileMap.TileMapUnitPosLeftX;
		float halfW = tileMap.TileMapUnitPosTopX;
		float halfH = tileMap.TileMapUnitPosTopY;
		
		meshVertices[0].Set(halfW, halfH, 0.0f); 
		meshVertices[1].Set(halfX + halfW, 0.0f, 0.0f); 
		meshVertices[2].Set(halfW, -halfH, 0.0f); 
		meshVertices[3].Set(-halfX + halfW, 0.0f, 0.0f);
		
		float minX = Mathf.Min(Mathf.Min(-halfX + halfW, halfX + halfW), halfW);
		float minY = Mathf.Min(-halfH, halfH);
		
		float maxX = Mathf.Max(Mathf.Max(-halfX + halfW, halfX + halfW), halfW);
		float maxY = Mathf.Max(-halfH, halfH);

        meshBounds.SetMinMax(new Vector3(minX, minY, 0.0f), new Vector3(maxX, maxY, 0.0f));
	}
	
	/// <summary>
	/// Fills all vertex colours with the tint, RGB premultiplied by alpha: (1, 0.5, 0, 0.5) becomes
	/// (0.5, 0.25, 0, 0.5).
	/// </summary>
	void SetColors() {
		
		bool useHalfTexel = true;
		Color c = _color;
		if (useHalfTexel) {
			c.r *= c.a;
			c.g *= c.a;
			c.b *= c.a;
		}
		Color32 c32 = c;
		
		for (int i = 0; i < meshColors.Length; i++) {
            meshColors[i] = c32;
        }
	}
	
	public override void ForceBuild() {
        Build();
        MeshFilter meshFilter = GetComponent<MeshFilter>();
        if (meshFilter != null) { meshFilter.mesh = mesh; }
    }
	
	/// <summary>
	/// The texture is reassigned only when it differs from the material's, such as after
	/// SetFromTileMap recreated it.
	/// </summary>
	void UpdateShaderParams() {
		if (GetComponent<Renderer>() != null && GetComponent<Renderer>().material != null) {
			Material m = GetComponent<Renderer>().material;
			
			m.SetFloat("_peakStart", _peakStart);
			m.SetFloat("_peakEnd", _peakEnd);
			m.SetFloat("_peakLocation", _peakLocation);
			m.SetFloat("_peakAmplitude", _peakAmplitude);
			
			if (m.mainTexture != tex) {
				m.mainTexture = tex;
			}
		}
	}
	
	/// <summary>
	/// Forces alpha to 255 before comparing, so hidden taunt buildings (red, alpha 0) still count.
	/// Coordinates must lie inside the texture.
	/// </summary>
	public bool ContainsBuilding(int x, int y) {
		int i = (tex.width * y) + x;
		
		Color32 c = texData[i];
		c.a = 255;
		
		return c.Equals(red) ? true : false;
	}
	
	public bool IsInBounds(int x, int y) {
		int i = (tex.width * y) + x;
		return (i > 0 && i < texData.Length) ? true : false;
	}
}
