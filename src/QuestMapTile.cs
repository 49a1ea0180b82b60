/*
 * Streams one quest map tile's texture from a compressed file on disk as the view bounds move.
 * TestIntersection keeps the texture loaded while the view touches an enlarged load area and shows
 * it only inside the tile's own bounds. Otherwise it unloads the texture and brings back opaque
 * clouds. Textures are pooled per edge size, and raw byte buffers per payload length, in static
 * tables shared by all tiles. Showing a tile fades its clouds out and turns on the chosen fog
 * particle edges.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using GarleVel.Utils;

[ExecuteInEditMode]
public class QuestMapTile : ELNERO_MonoBehaviour, IQuestMapTile {

	private static Color transparent = new Color(1,1,1,0f);
	private static Color opaque = new Color(1,1,1,1f);
    private string mTextureResourceBase;
	public bool logChanges;
	/// <summary>
	/// Pools exist only for sizes 256 and 512, so level must be one of these for loading and
	/// unloading to find a stack.
	/// </summary>
	private static Dictionary<int, Stack<UnityEngine.Texture2D>> sTextures = new Dictionary<int, Stack<Texture2D>>(3) {
		{ 256, new Stack<Texture2D>(24) },
		{ 512, new Stack<Texture2D>(12) },
	};
	/// <summary>
	/// Keyed by payload byte length. One buffer serves every load of that length, so its contents
	/// change on the next such load.
	/// </summary>
	private static Dictionary<int, byte[]> sBuffers = new Dictionary<int, byte[]>();
	
	public GameObject tile, clouds;
	
	public int level {
		get {
			return currentLevel;
		}
		// Unloading happens before currentLevel changes, so the old texture goes back to the pool
		// of its own size.
		set {
			if (value != currentLevel) {
				UnloadTile();
				currentLevel = value;
			}
		}
	}
	private int currentLevel = 512;

	public ParticleSystem northFoW, eastFoW, southFoW, westFoW;
	[HideInInspector]
	public bool useNorthFoW, useEastFoW, useSouthFoW, useWestFoW;

	private Material mat;
	private Material _cloudMat;
	private bool isMaterialLoaded = false, areCloudsShowing = false;
	public bool isTileShowing { get; private set; }
	
	public string textureResourceBase {
		get { return mTextureResourceBase; }
		// ".pkm" is appended, and the result is later used as a format string with the level as
		// argument. In the editor outside play mode the tile loads and shows at 512 straight away.
		set {
			mTextureResourceBase = value;
			mTextureResourceBase += ".pkm";

            if (inEditMode)
            {
                level = 512;
                LoadUsingFileOpen();
                ShowTile();
            }
		}
	}
	
	public ELNERO_MonoBehaviour monoBehaviour {
		get { return this; }
	}
	
	public Bounds bounds {
		get { return textureBounds; }
		// The load area shares the texture's centre but is scaled by loadBorder: a size of 10 with
		// loadBorder 1.5 gives 15, so a tile loads before it enters view. Without tweakables it
		// equals the texture bounds.
		set {
			textureBounds = value;
			loadBounds.center = textureBounds.center;
			if (Singleton<Tweakables>.Instance != null) {
				loadBounds.size = textureBounds.size * Singleton<Tweakables>.Instance.QuestMap.loadBorder;
			} else {
				loadBounds.size = textureBounds.size;
			}
		}
	}
	private Bounds loadBounds = new Bounds();
	private Bounds textureBounds = new Bounds();

	private Material cloudMat {
		get {
			if (_cloudMat == null) {
                _cloudMat = clouds.GetComponent<Renderer>().material;
			}
			return _cloudMat;
		}
	}

	private bool inEditMode;
	
	protected override void Awake() {
		base.Awake();

		// Outside play mode in the editor, a copy of the shared material is used so changes don't
		// touch the shared asset. At runtime the renderer's material instance starts without a
		// texture.
		if (UnityEngine.Application.isEditor && !UnityEngine.Application.isPlaying)
		{
			inEditMode = true;
			EditorSetup();
		}
		else
		{
			mat = tile.GetComponent<Renderer>().material;
			mat.mainTexture = null;
			
			HideParticles();
		}
	}

	private void EditorSetup()
	{
		Material copyOfSharedMat = new Material(tile.GetComponent<Renderer>().sharedMaterial);
		tile.GetComponent<Renderer>().sharedMaterial = copyOfSharedMat;
		mat = copyOfSharedMat;
	}

	/// <summary>
	/// A disabled tile is left hidden, with its texture back in the pool and clouds covering it.
	/// </summary>
	void OnDisable() {
		HideTile();
		UnloadTile();
		ShowClouds();
	}
	
	/// <summary>
	/// Destroys every pooled texture and drops all byte buffers, then has Unity unload assets no
	/// longer referenced.
	/// </summary>
	public static void ClearBuffers() {
		ClearTextures();
		sBuffers.Clear();
		Resources.UnloadUnusedAssets();
	}

	public static void ClearTextures(int level) {
		Stack<Texture2D> stack = null;
		if (sTextures.TryGetValue(level, out stack)) {
			while (stack.Count > 0) {
                DestroyImmediate(stack.Pop());
			}
		}
	}

	private static void ClearTextures() {
		ClearTextures(256);
		ClearTextures(512);
	}

	private void Log(string message) {
	}

	private void ShowClouds() {
		if (inEditMode) { return; }

		if (!areCloudsShowing) {
			cloudMat.color = opaque;
			clouds.SetActive(true);
			areCloudsShowing = true;
			HideParticles();
		}
	}

	private void HideClouds(object o = null) {
		if (inEditMode) { return; }

		// Clouds fade to transparent over cloudFadeTime and are deactivated only in
		// OnCloudsHidden, once the fade ends.
		if (areCloudsShowing) {
			GoTween tween = cloudMat.colorTo(Singleton<Tweakables>.Instance.QuestMap.cloudFadeTime, transparent);
            tween.setOnCompleteHandler(OnCloudsHidden);
			ShowParticles();
		}
	}

	public void DisableParticles()
	{
		useNorthFoW = false;
		useEastFoW = false;
		useSouthFoW = false;
		useWestFoW = false;
		HideParticles();
	}

	private void ShowParticles() {
		if (useNorthFoW) { northFoW.gameObject.SetActive(true); }
		if (useEastFoW) { eastFoW.gameObject.SetActive(true); }
		if (useSouthFoW) { southFoW.gameObject.SetActive(true); }
		if (useWestFoW) { westFoW.gameObject.SetActive(true); }
	}
	
	private void HideParticles() {
		if (northFoW != null) { northFoW.gameObject.SetActive(false); }
		if (eastFoW != null) { eastFoW.gameObject.SetActive(false); }
		if (southFoW != null) { southFoW.gameObject.SetActive(false); }
		if (westFoW != null)  { westFoW.gameObject.SetActive(false); }
	}
	
	public void TestIntersection(Bounds bounds, int level) {
		// Inside the load area the texture loads at the given level even while the tile stays
		// hidden. Outside it the texture is released and the clouds return at once.
		if (bounds.Intersects(loadBounds)) {
			this.level = level;
			LoadUsingFileOpen();
			if (bounds.Intersects(textureBounds)) {
				ShowTile();
			} else {
				HideTile();
			}
		} else {
			HideTile();
			UnloadTile();
			ShowClouds();
		}
	}
	
	private byte[] LoadPVRTCFile(string textureResourceName, out TextureFormat textureFormat) {
		textureFormat = TextureFormat.PVRTC_RGB4;
		byte[] data;
		
		using (var binaryReader = new BinaryReader(File.OpenRead(textureResourceName)))
		{
			const int headerSize = 52;
			int binarySize = (int)binaryReader.BaseStream.Length - headerSize;
			
			if (!sBuffers.TryGetValue(binarySize, out data))
			{
				data = new byte[binarySize];
				sBuffers.Add(binarySize, data);
			}
			
			binaryReader.BaseStream.Position = headerSize;
			binaryReader.Read(data, 0, binarySize);
		}
		
		return data;
	}

	private byte[] LoadPKMFile(string textureResourceName, out TextureFormat textureFormat) {
		textureFormat = TextureFormat.ETC_RGB4;
		byte[] data;
		
		using (var binaryReader = new BinaryReader(File.OpenRead(textureResourceName)))
		{
			const int headerSize = 16;
			// The 16-byte header is skipped, so a 32784-byte file yields a 32768-byte payload.
			int binarySize = (int)binaryReader.BaseStream.Length - headerSize;
			
			if (!sBuffers.TryGetValue(binarySize, out data))
			{
				data = new byte[binarySize];
				sBuffers.Add(binarySize, data);
			}
			
			binaryReader.BaseStream.Position = headerSize;
			binaryReader.Read(data, 0, binarySize);
		}
		
		return data;
	}

	private byte[] LoadFile(string textureFile, out TextureFormat textureFormat)
	{
		return LoadPKMFile(textureFile, out textureFormat);
	}
	
	private void LoadUsingFileOpen() {
		if (!isMaterialLoaded) {
			string filePath = string.Format(textureResourceBase, currentLevel);
            System.Diagnostics.Stopwatch loadTimer = new System.Diagnostics.Stopwatch();
			loadTimer.Start();
			TextureFormat textureFormat;
			byte[] data = LoadFile(filePath, out textureFormat);
			loadTimer.Stop();
            Texture2D texture = null;
			// A new level-by-level texture is made when this size's pool is empty or its top entry
			// compares as null. Otherwise the pooled texture is reused and refilled.
			if (sTextures[level].Count == 0 || sTextures[level].Peek() == null) {
                texture = new Texture2D(level, level, textureFormat, false);
            } else {
                texture = sTextures[level].Pop();
            }

			texture.LoadRawTextureData(data);
			texture.wrapMode = TextureWrapMode.Clamp;
			texture.Apply(false, false);
			mat.mainTexture = texture;
			isMaterialLoaded = true;
		}
	}
	
	private void UnloadTile() {
		if (!isMaterialLoaded) { return; }

		Texture2D tex = mat.mainTexture as Texture2D;
		mat.mainTexture = null;
		if (tex != null) {
			sTextures[level].Push(tex);
		} else {
			Debug.LogWarning("unloaded tile has a null texture");
		}

		isMaterialLoaded = false;
	}

	private void ShowTile() {
		// Showing needs a loaded texture; once shown, the clouds start fading out.
		if (mat.mainTexture != null && !isTileShowing) {
			isTileShowing = true;
            tile.GetComponent<Renderer>().enabled = true;
			mat.color = opaque;
			HideClouds();
		}
	}
	
	private void HideTile() {
        tile.GetComponent<Renderer>().enabled = false;
		isTileShowing = false;
	}
	
	public void DrawBounds() {
		Bounds boundsToDraw = bounds;
        Color color = tile.GetComponent<Renderer>().enabled ? Color.green: Color.red;
		DebugUtils.DrawBounds(boundsToDraw, color);
		Color loadColor = isMaterialLoaded ? Color.green : Color.red;
		DebugUtils.DrawBounds(loadBounds, loadColor);
	}

	/// <summary>
	/// The material instance and its current texture belong to this tile and are destroyed with it.
	/// </summary>
	private void OnDestroy() {
		if (mat != null) {
			if (mat.mainTexture != null) {
				DestroyImmediate(mat.mainTexture);
				mat.mainTexture = null;
			}
			DestroyImmediate(mat);
			mat = null;
		}
		if (_cloudMat != null) {
			DestroyImmediate(_cloudMat);
			_cloudMat = null;
		}
	}

    private void OnCloudsHidden(AbstractGoTween tw)
    {
        areCloudsShowing = false;
        clouds.SetActive(false);
    }
} //QuestMapTile
