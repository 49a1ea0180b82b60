// UnityEngine stand-in: renderers, meshes, materials, shaders, textures and fonts keep their values and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1,
		ARGB4444 = 2,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
		RGB565 = 7,
		DXT1 = 10,
		DXT5 = 12,
		RGBA4444 = 13,
		BGRA32 = 14,
		PVRTC_RGB2 = 30,
		PVRTC_RGBA2 = 31,
		PVRTC_RGB4 = 32,
		PVRTC_RGBA4 = 33,
		ETC_RGB4 = 34
	}

	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1
	}

	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1,
		Trilinear = 2
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		Depth = 1,
		ARGBHalf = 2,
		RGB565 = 4,
		ARGB4444 = 5,
		ARGB1555 = 6,
		Default = 7
	}

	public enum FontStyle
	{
		Normal = 0,
		Bold = 1,
		Italic = 2,
		BoldAndItalic = 3
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

		public static Shader Find(string name)
		{
			lock (shaders) {
				Shader s;
				if (!shaders.TryGetValue(name, out s)) {
					// Here any name yields a shader, which is created and kept on first request;
					// Unity returns null for a shader it cannot find.
					s = new Shader();
					s.name = name;
					shaders[name] = s;
				}
				return s;
			}
		}

		public int renderQueue { get; set; } = 2000;

		public bool isSupported
		{
			get { return true; }
		}
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> properties = new Dictionary<string, object>();

		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader != null ? shader.name : "";
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			renderQueue = source.renderQueue;
			foreach (KeyValuePair<string, object> p in source.properties) {
				properties[p.Key] = p.Value;
			}
		}

		public Shader shader { get; set; }

		public int renderQueue { get; set; } = -1;

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public Vector2 mainTextureScale
		{
			get { object v; return properties.TryGetValue("_MainTex_ST_scale", out v) ? (Vector2)v : new Vector2(1f, 1f); }
			set { properties["_MainTex_ST_scale"] = value; }
		}

		public Vector2 mainTextureOffset
		{
			get { object v; return properties.TryGetValue("_MainTex_ST_offset", out v) ? (Vector2)v : new Vector2(0f, 0f); }
			set { properties["_MainTex_ST_offset"] = value; }
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public bool HasProperty(string propertyName)
		{
			return properties.ContainsKey(propertyName);
		}

		public void SetFloat(string propertyName, float value)
		{
			properties[propertyName] = value;
		}

		public float GetFloat(string propertyName)
		{
			object v;
			return properties.TryGetValue(propertyName, out v) && v is float ? (float)v : 0f;
		}

		public void SetColor(string propertyName, Color color)
		{
			properties[propertyName] = color;
		}

		public Color GetColor(string propertyName)
		{
			object v;
			return properties.TryGetValue(propertyName, out v) && v is Color ? (Color)v : new Color(1f, 1f, 1f, 1f);
		}

		public void SetTexture(string propertyName, Texture texture)
		{
			properties[propertyName] = texture;
		}

		public Texture GetTexture(string propertyName)
		{
			object v;
			return properties.TryGetValue(propertyName, out v) ? v as Texture : null;
		}

		public void SetVector(string propertyName, Vector4 vector)
		{
			properties[propertyName] = vector;
		}

		public void SetInt(string propertyName, int value)
		{
			properties[propertyName] = (float)value;
		}
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }

		public virtual int height { get; set; }

		public TextureWrapMode wrapMode { get; set; }

		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

		public int anisoLevel { get; set; } = 1;
	}

	public class Texture2D : Texture
	{
		Color[] pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			Resize(width, height);
			this.format = format;
		}

		public TextureFormat format { get; private set; }

		public int mipmapCount
		{
			// Always 1 here, whatever the mipmap argument was; Unity reports the texture's actual
			// number of mip levels.
			get { return 1; }
		}

		void Resize(int w, int h)
		{
			width = Math.Max(0, w);
			height = Math.Max(0, h);
			pixels = new Color[width * height];
		}

		public Color[] GetPixels()
		{
			return (Color[])pixels.Clone();
		}

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			Color[] block = new Color[Math.Max(0, blockWidth) * Math.Max(0, blockHeight)];
			for (int row = 0; row < blockHeight; row++) {
				for (int col = 0; col < blockWidth; col++) {
					block[row * blockWidth + col] = GetPixel(x + col, y + row);
				}
			}
			return block;
		}

		public Color32[] GetPixels32()
		{
			Color32[] result = new Color32[pixels.Length];
			for (int i = 0; i < pixels.Length; i++) {
				result[i] = pixels[i];
			}
			return result;
		}

		public void SetPixels(Color[] colors)
		{
			Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
		}

		public void SetPixels32(Color32[] colors)
		{
			for (int i = 0; i < colors.Length && i < pixels.Length; i++) {
				pixels[i] = colors[i];
			}
		}

		public Color GetPixel(int x, int y)
		{
			if (width == 0 || height == 0) {
				return new Color(0f, 0f, 0f, 0f);
			}
			// This stub always clamps out-of-range coordinates, whereas Unity clamps or repeats
			// them according to wrapMode.
			x = Math.Max(0, Math.Min(width - 1, x));
			y = Math.Max(0, Math.Min(height - 1, y));
			return pixels[y * width + x];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < width && y < height) {
				pixels[y * width + x] = color;
			}
		}

		public void Apply()
		{
		}

		public void Apply(bool updateMipmaps)
		{
		}

		/// <summary>
		/// Does nothing here, so pixels stay readable even with makeNoLongerReadable; in Unity,
		/// Apply uploads pixels to the GPU, and that flag frees the readable copy.
		/// </summary>
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
		{
		}

		public void LoadRawTextureData(byte[] data)
		{
		}

		// Reads the size from PNG/JPEG headers; the pixels are not decoded (nothing is drawn).
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length < 24) {
				return false;
			}
			if (data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47) {
				int w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
				int h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
				Resize(w, h);
				format = TextureFormat.ARGB32;
				return true;
			}
			if (data[0] == 0xFF && data[1] == 0xD8) {
				for (int i = 2; i + 8 < data.Length;) {
					if (data[i] != 0xFF) {
						i++;
						continue;
					}
					byte marker = data[i + 1];
					int len = (data[i + 2] << 8) | data[i + 3];
					if (marker >= 0xC0 && marker <= 0xC3) {
						Resize((data[i + 7] << 8) | data[i + 8], (data[i + 5] << 8) | data[i + 6]);
						format = TextureFormat.RGB24;
						return true;
					}
					i += 2 + len;
				}
			}
			return false;
		}

		public byte[] EncodeToPNG()
		{
			// Always empty here; Unity returns the texture encoded as PNG.
			return new byte[0];
		}
	}

	public class RenderTexture : Texture
	{
		bool created;

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
		{
		}

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width;
			this.height = height;
			this.depth = depth;
			this.format = format;
		}

		public int depth { get; set; }

		public RenderTextureFormat format { get; set; }

		public static RenderTexture active { get; set; }

		public bool Create()
		{
			created = true;
			return true;
		}

		public bool IsCreated()
		{
			return created;
		}

		public void Release()
		{
			created = false;
		}

		public void DiscardContents()
		{
		}
	}

	public class Font : Object
	{
		public Material material { get; set; }

		public bool dynamic { get; set; }

		public string[] fontNames { get; set; } = new string[0];
	}

	public class Mesh : Object
	{
		Vector3[] verticesValue = new Vector3[0];

		public Vector3[] vertices
		{
			get { return (Vector3[])verticesValue.Clone(); }
			set { verticesValue = value != null ? (Vector3[])value.Clone() : new Vector3[0]; RecalculateBounds(); }
		}

		public int vertexCount
		{
			get { return verticesValue.Length; }
		}

		public int[] triangles { get; set; } = new int[0];

		public Vector2[] uv { get; set; } = new Vector2[0];

		public Vector2[] uv2 { get; set; } = new Vector2[0];

		public Vector3[] normals { get; set; } = new Vector3[0];

		public Vector4[] tangents { get; set; } = new Vector4[0];

		public Color[] colors { get; set; } = new Color[0];

		public Color32[] colors32 { get; set; } = new Color32[0];

		public Bounds bounds { get; set; }

		public int subMeshCount { get; set; } = 1;

		public void Clear()
		{
			Clear(true);
		}

		public void Clear(bool keepVertexLayout)
		{
			verticesValue = new Vector3[0];
			triangles = new int[0];
			uv = new Vector2[0];
			uv2 = new Vector2[0];
			normals = new Vector3[0];
			tangents = new Vector4[0];
			colors = new Color[0];
			colors32 = new Color32[0];
			bounds = new Bounds(new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 0f));
		}

		public void RecalculateBounds()
		{
			if (verticesValue.Length == 0) {
				bounds = new Bounds(new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 0f));
				return;
			}
			Vector3 min = verticesValue[0], max = verticesValue[0];
			foreach (Vector3 v in verticesValue) {
				min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
				max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
			}
			Bounds b = new Bounds(new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 0f));
			b.SetMinMax(min, max);
			bounds = b;
		}

		/// <summary>
		/// Leaves normals as they are here; Unity computes them from the triangles and vertices.
		/// </summary>
		public void RecalculateNormals()
		{
		}

		public void Optimize()
		{
		}

		public void MarkDynamic()
		{
		}

		/// <summary>
		/// The submesh index is ignored: one triangle list serves every submesh here, while Unity
		/// keeps one list per submesh.
		/// </summary>
		public void SetTriangles(int[] triangles, int submesh)
		{
			this.triangles = triangles;
		}

		public int[] GetTriangles(int submesh)
		{
			return triangles;
		}
	}

	public class MeshFilter : Component
	{
		Mesh meshValue;

		public Mesh sharedMesh
		{
			get { return meshValue; }
			set { meshValue = value; }
		}

		// Reading mesh gives this filter its own copy of a shared mesh, as Unity does.
		public Mesh mesh
		{
			get
			{
				// This stub returns the shared mesh itself, not a copy as Unity makes; a missing
				// mesh is the only case it changes, replacing it with a new empty one.
				if (meshValue == null) {
					meshValue = new Mesh();
				}
				return meshValue;
			}
			set { meshValue = value; }
		}
	}

	public class Renderer : Component
	{
		bool enabledFlag = true;
		Material[] materialsValue = new Material[0];

		public bool enabled
		{
			get { return enabledFlag; }
			set { enabledFlag = value; }
		}

		public bool isVisible
		{
			// Always false here; Unity gives true while a camera renders the object.
			get { return false; }
		}

		public Material sharedMaterial
		{
			get { return materialsValue.Length > 0 ? materialsValue[0] : null; }
			set { materialsValue = value == null ? new Material[0] : new Material[] { value }; }
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])materialsValue.Clone(); }
			set { materialsValue = value != null ? (Material[])value.Clone() : new Material[0]; }
		}

		// Reading material gives this renderer its own instance of the shared material, as Unity does.
		public Material material
		{
			get
			{
				if (materialsValue.Length == 0) {
					return null;
				}
				if (!instanced) {
					materialsValue[0] = new Material(materialsValue[0]);
					instanced = true;
				}
				return materialsValue[0];
			}
			set { sharedMaterial = value; instanced = true; }
		}

		bool instanced;

		public Material[] materials
		{
			// Returns the shared materials without copying them, whereas Unity's materials gives
			// this renderer its own instances.
			get { return sharedMaterials; }
			set { sharedMaterials = value; }
		}

		public int sortingOrder { get; set; }

		public string sortingLayerName { get; set; } = "Default";

		public int sortingLayerID { get; set; }

		public Bounds bounds
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				Vector3 p = transform.position;
				if (filter == null || filter.sharedMesh == null) {
					return new Bounds(p, new Vector3(0f, 0f, 0f));
				}
				Bounds local = filter.sharedMesh.bounds;
				Vector3 s = transform.lossyScale;
				// The box scales the mesh bounds but ignores rotation, so a rotated object gets a
				// different box than Unity's world-space box that encloses the rotated mesh.
				return new Bounds(transform.TransformPoint(local.center), new Vector3(Math.Abs(local.size.x * s.x), Math.Abs(local.size.y * s.y), Math.Abs(local.size.z * s.z)));
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SpriteRenderer : Renderer
	{
		public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

		public bool flipX { get; set; }

		public bool flipY { get; set; }
	}
}
