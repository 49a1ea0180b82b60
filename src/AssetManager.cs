/*
 * Loads Unity asset bundles, from the network or the local cache, and hands out the tk2d sprite
 * collections, animation variants and prefabs inside them. Bundle names come from lookup tables
 * set from outside: bundle sizes, collection-to-bundle and prefab-to-path maps. Each downloaded
 * bundle is wrapped in an AssetContent stored in loadedAssets under its bundle name; the
 * AssetContent loads collections on demand and links their platform-specific data. A sprite swap
 * is applied at once when the collection is already registered or loaded; otherwise a lower-level
 * sprite is shown and a coroutine downloads the bundle and applies the real sprite. The
 * downloadsInProgress set marks loads in flight and drives the reported states, while a separate
 * queue of names and sizes feeds the loading-screen percentage.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

/// <summary>
/// This class is used to load and store data that is part of the asset bundle.
/// It can store references to textures, materials, and prefabs.
/// Textures and materials can be applied to sprites by calling their SetSprite function
/// and passing in their full name such as "SC_building_dwarf_outpost_lvl01.SC_building_dwarf_outpost_lvl01-Source.prefab"
/// </summary>
public class AssetManager : ELNERO_MonoBehaviour {
    private const string BundleFormat = "AssetBundle{0}{1}{2}.unity3d";
    private const string BundleLevelFormat = "AssetBundle{0}{1}lvl{2:D2}.unity3d";
    /// <summary>
    /// Suffixes appended to list file names by PlatformSuffix: iOS and Android each get their own,
    /// and every other platform uses the standalone one.
    /// </summary>
    public const string StandaloneSuffix = "_stand";
    public const string IOSSuffix = "_ios";
    public const string AndroidSuffix = "_and";
    public const string ManifestSuffix = "_manifest";
    /// <summary>
    /// Values returned by GetSpriteCollectionState and GetBundleState; UNKNOWN means the name is
    /// neither loaded nor being downloaded.
    /// </summary>
    public enum AssetState
    {
        UNKNOWN,
        LOADING,
        LOADED,
        UNLOADED,
        CANNOT_LOAD
    }
    /// <summary>
    /// Callback from LoadPrefabBundle that receives the loaded prefab and the caller's extra
    /// argument, passed through unchanged.
    /// </summary>
    public delegate void PrefabDownloadFinished(GameObject prefab, object args);
    /// <summary>
    /// Invoked by the SetSpriteAsync coroutines from their finally blocks, with this manager as
    /// sender and the caller's args.
    /// </summary>
    public delegate void OnSetSpriteCompleteEventDelegate(object sender, SetSpriteCompleteArgs args);

    /// <summary>
    /// Payload supplied by the caller and handed back to the completion callback; nothing in this
    /// class reads its fields.
    /// </summary>
    public class SetSpriteCompleteArgs : EventArgs
    {
        public tk2dBaseSprite sprite;
        public Building building;
    }

    /// <summary>
    /// Gates the verbose debug output only; error logs that are not wrapped in this check are
    /// always written.
    /// </summary>
    private static bool logging = false;

  	#region STATIC FIELDS
   /// <summary>
   /// Base building collection names per faction, indexed by the integer value of GameData.Faction
   /// and read by LoadBaseBundlesForFaction.
   /// </summary>
   private static readonly string[][] BaseCollectionsByFaction;
   

	/// <summary>
	/// Scans all Faction values to find the largest one, sizes the table from it and fills the
	/// listed factions. It then gives every slot still null one shared empty array, so a lookup for
	/// any other faction iterates over nothing.
	/// </summary>
	static AssetManager()
	{
		int maxFaction = 0;
		foreach (GameData.Faction faction in Enum.GetValues(typeof(GameData.Faction))) {
			if (maxFaction < (int)faction) {
				maxFaction = (int)faction;
			}
		}
		BaseCollectionsByFaction = new string[maxFaction][];
		BaseCollectionsByFaction[(int)GameData.Faction.DWARVES] = new string[]{ "SC_building_dwarf_cannon_lvl01", "SC_building_dwarf_mortar_lvl01", "SC_buildings_dwarf_lvl01", "SC_buildings_walls_lvl01" };
		BaseCollectionsByFaction[(int)GameData.Faction.HUMANS] = new string[]{ "SC_building_human_cannon_lvl01", "SC_building_human_mortar_lvl01", "SC_buildings_human_lvl01", "SC_buildings_walls_lvl01" };
		BaseCollectionsByFaction[(int)GameData.Faction.TEGU] = new string[]{ "SC_building_tegu_cannon_lvl01", "SC_building_tegu_mortar_lvl01", "SC_buildings_tegu_lvl01", "SC_buildings_walls_lvl01" };
		BaseCollectionsByFaction[(int)GameData.Faction.ORCS] = new string[]{ "SC_building_orc_cannon_lvl01", "SC_building_orc_mortar_lvl01", "SC_buildings_orc_lvl01", "SC_buildings_walls_lvl01" };
		
		var emptyarray = new string[0];
		for (int i = 0; i < maxFaction; ++i) {
			if (BaseCollectionsByFaction[i] == null) {
				BaseCollectionsByFaction[i] = emptyarray;
			}
		}
	}
   ///<summary>
	///A list of all the available bundle names, used to ensure bundle loads are for valid files.
	///</summary>
   private static Dictionary<string, int> bundleList = new Dictionary<string, int>();
   /// <summary>
   /// Maps a sprite collection name to the bundle that holds it; SetCollectionToBundleMap replaces
   /// it outright, and it is read through BundleNameForCollection.
   /// </summary>
   private static Dictionary<string, string> collectionToBundlename = new Dictionary<string, string>();
	/// <summary>
	/// Sum of the weights of bundles queued for the loading-screen progress; downloadedSize counts
	/// the same units as bundles finish, and message is the text shown before the percentage.
	/// </summary>
	private int bundleQueueSize;
	private int downloadedSize;
	private string message;
   
   #endregion
   
   #region INSTANCE FIELDS
   /// <summary>
   /// Created lazily by Instance and reset in OnDestroy, so the next access builds a fresh manager.
   /// </summary>
   private static AssetManager instance = null;
   
   /// <summary>
   /// Bundle names marked by LoadBundle(name, true). UnloadBundle skips them unless forced, and
   /// LoadAssetBundleAsync loads all their collections as soon as they arrive.
   /// </summary>
   private ELNERO_List<string> dontUnload = new ELNERO_List<string>();
   
   /// <summary>
   /// Persistent collections registered by RegisterSpriteCollection, keyed by collection name;
   /// every lookup checks them before any bundle.
   /// </summary>
   private Dictionary<string, tk2dSpriteCollectionData> nonBundledAssets = new Dictionary<string, tk2dSpriteCollectionData>();
   //Note on assetbundles: the string name of the bundle is NOT case sensitive.
   //However, each asset name in the bundle IS case sensitive, nor is the asset name dependent on the name of the AssetBundle.
   //This leaves us with three possible names:
   //1. AssetBundleNameObject (the original asset in the original bundle that had the bundle name - irrelevant)
   //2. BundleName (the string we used to load the bundle - used to keep track of loaded bundles)
   //3. AssetInBundleName (the name of an asset contained within the bundle - name could be anything!)
   private Dictionary<string,AssetContent> loadedAssets = new Dictionary<string, AssetContent>();
   
   /// <summary>
   /// Transient collections, searched first by GetSprite and by the frame SetSprite using the full
   /// sprite name rather than a split collection name.
   /// </summary>
   private ELNERO_List<tk2dSpriteCollectionData> dynamicCollections = new ELNERO_List<tk2dSpriteCollectionData>();
   /// <summary>
   /// Animation variants built by GetAnimationVariant, keyed by the variant name; Clear destroys
   /// their GameObjects.
   /// </summary>
   private Dictionary<string, tk2dSpriteAnimation> animations = new Dictionary<string, tk2dSpriteAnimation>();
   private Dictionary<string, int> pendingBundleUses = new Dictionary<string, int>();
   /// <summary>
   /// Maps a prefab name to the location passed to WWW when loading its bundle; replaced wholesale
   /// by SetBundledPrefabData.
   /// </summary>
   private Dictionary<string, string> prefabNameToPath = new Dictionary<string, string>();
   
   //whenever a download or load is in progress, we add it to one of these hashsets.. when complete, we remove it. Thus, bundle state can be multiplexed across these.
   private HashSet<string> downloadsInProgress = new HashSet<string>();
   /// <summary>
   /// Sprites that have a SetSpriteAsync coroutine running; further SetSprite calls for them are
   /// ignored until that coroutine ends.
   /// </summary>
   private HashSet<tk2dBaseSprite> pendingSpriteSwaps = new HashSet<tk2dBaseSprite>();
   /// <summary>
   /// Animation frames with a pending async swap, used the same way as pendingSpriteSwaps.
   /// </summary>
   private HashSet<tk2dSpriteAnimationFrame> pendingFrameSwaps = new HashSet<tk2dSpriteAnimationFrame>();
   
   /// <summary>
   /// One WaitForSeconds instance is reused for every retry pause instead of allocating a new one
   /// per retry.
   /// </summary>
   private WaitForSeconds waitFor0_5Secs = new WaitForSeconds(0.5f);
   /// <summary>
   /// Collections whose textures GetAnimationVariant has already unloaded, so that later calls do
   /// not unload them again.
   /// </summary>
   private HashSet<tk2dSpriteCollectionData> unloaded = new HashSet<tk2dSpriteCollectionData>();
   #endregion

   #region PROPERTIES
   /// <summary>
   /// Get our singleton instance of AssetManager.
   /// </summary>
   public static AssetManager Instance
   {
      // On first access creates a GameObject that survives scene loads and attaches the component;
      // because OnDestroy resets the field, a destroyed manager is rebuilt the next time it is
      // requested.
      get
      {
         if (instance == null)
		 {
			GameObject go = new GameObject("_AssetManager");
			DontDestroyOnLoad(go);
            instance = go.AddComponent<AssetManager>();
         }
         return instance;
      }
   }
   
   public bool DownloadFinished
   {
   	get
   	{
   		// True only after DownloadStarted is set and no load is in flight; until the flag is set
   		// this stays false, even when nothing is downloading.
   		return DownloadStarted && downloadsInProgress.Count <= 0;
   	}
   }
   
   public bool DownloadStarted
   {
   	get;
   	private set;
   }
   
    /// <summary>
    /// Returns the shared static dictionary itself, so changes made through it affect every lookup
    /// in this class.
    /// </summary>
    public static Dictionary<string, int> BundleList
    {
      get { return bundleList; }
    }
    
    public static Dictionary<string, string> CollectionToBundleName
    {
      get { return collectionToBundlename; }
    }

    public Dictionary<string, string> PrefabNameToBundleName
    {
      get { return prefabNameToPath; }
    }

   public static string PlatformSuffix
   {
   		get
   		{
			// Editor and desktop players fall through to the standalone suffix.
			switch (Application.platform)
			{
				case RuntimePlatform.IPhonePlayer:
					return IOSSuffix;
				case RuntimePlatform.Android:
					return AndroidSuffix;
				default:
					return StandaloneSuffix;
			}
	    }
    }

   public static string AssetBasePath
   {
      get
      {
         // Builds a per-platform base path on the configured CDN host that ends in the current
         // content version, so a new content version points every bundle and list request at a new
         // folder.
         switch (Application.platform) {
            case RuntimePlatform.Android:
                return string.Format("https://{0}/client/android/asset-bundles/{1}", GameConfig.CDNHost, NetworkManager.Instance.VersionInfo.ContentVersion);
            case RuntimePlatform.IPhonePlayer:
                return string.Format("https://{0}/client/ios/asset-bundles/{1}", GameConfig.CDNHost, NetworkManager.Instance.VersionInfo.ContentVersion);
            default:
                return string.Format("https://{0}/client/stand/asset-bundles/{1}", GameConfig.CDNHost, NetworkManager.Instance.VersionInfo.ContentVersion);
         }
      }
    }
	#endregion
   
   public bool IsLocal(string path)
   {
      // Any path that contains a file scheme counts as local and is loaded directly instead of
      // through the versioned cache.
      return !string.IsNullOrEmpty(path) && path.Contains("file://");
   }
   
   
    /// <summary>
    /// Returns the size recorded in the bundle list, or 0 for a name the list does not contain.
    /// </summary>
    public int GetSizeOfBundle(string bundleName)
    {
        int size;
        if (bundleList.TryGetValue(bundleName, out size)) {
            return size;
        }

        return 0;
    }

    public static string BundleListName
    {
		get
		{
			// For example, with the Android suffix this yields the base path followed by
			// /AllBundles_and.txt.
			return string.Format("{0}/AllBundles{1}.txt", AssetBasePath, PlatformSuffix);
	    }
    }

    public static string BundleListName_v2
    {
        get
        {
            return string.Format("{0}/AllBundles_v2{1}.txt", AssetBasePath, PlatformSuffix);
        }
    }

    public static string PrefabListName
    {
        get
        {
            return string.Format("{0}/PrefabBundles{1}.txt", AssetBasePath, PlatformSuffix);
        }
    }

    /// <summary>
    /// Replaces the static list instead of merging into it; names missing from the new dictionary
    /// make LoadAssetBundleAsync log an error and stop counting toward the download queue.
    /// </summary>
    public void SetBundleNames(Dictionary<string, int> bundlenamesandversions) 
    {
        bundleList = bundlenamesandversions;
    }

    public void SetCollectionToBundleMap (Dictionary<string, string> collectionToBundleMap)
    {
        collectionToBundlename = collectionToBundleMap;
    }
    
	public void Init()
	{
	}
	
	/// <summary>
	/// Releases everything the manager holds before clearing the singleton field, so Instance
	/// creates a new manager afterwards.
	/// </summary>
	private void OnDestroy() {
		Clear();
		instance = null;
	}
	
   public void Clear()
   {
      // Coroutines are stopped before the bookkeeping is emptied, so no running load adds entries
      // back afterwards. The progress counters and the static lookup tables are left unchanged.
      StopAllCoroutines();
      downloadsInProgress.Clear();
      pendingSpriteSwaps.Clear();
      pendingFrameSwaps.Clear();

      foreach ( var anim in animations) 
      {
         if (anim.Value != null) 
         {
            GameObject.Destroy(anim.Value.gameObject);
         }
      }
      animations.Clear();

      for (int i = 0; i < dynamicCollections.Count; ++i) 
      {
         // Only the first material and texture of each transient collection's instance are
         // destroyed; the material's texture reference is cleared before the material itself is
         // destroyed.
         var col = dynamicCollections[i].inst;
         if (col != null) 
         {
            if (col.materials[0] != null) 
            {
               col.materials[0].mainTexture = null;
               GameObject.Destroy(col.materials[0]);
            }
            if (col.textures[0] != null) GameObject.Destroy(col.textures[0]);
            if (col.gameObject != null) GameObject.Destroy(col.gameObject);
         }
      }
      dynamicCollections.Clear();

      // AssetContent.Clear unloads the bundle together with its loaded objects and destroys the
      // cached collections.
      foreach (var asset in loadedAssets)
      {
         asset.Value.Clear();
      }
      loadedAssets.Clear();
      dontUnload.Clear();
      
      foreach (var asset in nonBundledAssets)
      {
         if (asset.Value != null) {
            asset.Value.UnloadTextures(); //non bundled assets aren't unloaded by tk2d's cleanup, so we gotta do it manually
         }
      }
      nonBundledAssets.Clear();      
   }
   
   /// <summary>
   /// Assets that are not bundled should be registered
   /// </summary>
   /// <param name="collection">The sprite collection</param>
   public void RegisterSpriteCollection(tk2dSpriteCollectionData collection)
   {
      // Transient collections go to the dynamic list, checked by reference. Persistent ones are
      // keyed by name, so a second collection with a name already registered is ignored, with a
      // warning only when logging is on.
      if (collection == null) 
      {
         Debug.LogError("Attempted to register null collection as nonbundled asset");
         return;
      }
      
      if (collection.Transient)
      {
         if (!dynamicCollections.Contains(collection))
         {
            dynamicCollections.Add(collection);
         }
         else
         {
            Debug.LogWarning(string.Format("Sprite Collection {0} already registered", collection.name));
         }
      }
      else
      {
         if (!nonBundledAssets.ContainsKey(collection.name)) 
         {
            nonBundledAssets.Add(collection.name, collection);
         }
         else if (logging) 
         {
            Debug.LogWarning(string.Format("Sprite Collection {0} already registered", collection.name));
          }
      }
   }
   
   public AssetState GetSpriteCollectionState(string collectionName)
   {
      // A registered non-bundled collection always reports LOADED. Otherwise its bundle is looked
      // up: a loaded bundle gives LOADED if the collection is cached or inside the bundle and
      // CANNOT_LOAD if not, a bundle still downloading gives LOADING, and anything else, including
      // a collection with no known bundle, stays UNKNOWN.
      AssetState state = AssetState.UNKNOWN;
      if (nonBundledAssets.ContainsKey(collectionName))
      {
         state = AssetState.LOADED;
      }
      else
      {
        string name = BundleNameForCollection(collectionName);
        AssetContent content = null;
        if (loadedAssets.TryGetValue(name, out content))
        {
          state = content.HasSpriteCollection(collectionName) ? AssetState.LOADED : AssetState.CANNOT_LOAD;
        }
        else if (downloadsInProgress.Contains(name))
        {
          state = AssetState.LOADING;
        }
      }
      return state;
   }
   
   
   /// <summary>
   /// Gets a sprite collection by name.
   /// </summary>
   /// <param name="collectionName">The full name of the texture as it was uploaded to the modnet, e.g. "SC_building_dwarf_outpost_lvl01.SC_building_dwarf_outpost_lvl01-Source.prefab"</param>
   public tk2dSpriteCollectionData GetSpriteCollection(string collectionName)
   {
      // Checks registered collections first, then the loaded bundle content, which loads the
      // collection from the bundle on first request. Returns null when the bundle has not been
      // downloaded yet; no download is started.
      tk2dSpriteCollectionData returnInt = null;
      if (!nonBundledAssets.TryGetValue(collectionName, out returnInt)) 
      { //it's not a nonbundled asset
         AssetContent content = null;
         string name = BundleNameForCollection(collectionName);
         if (loadedAssets.TryGetValue(name, out content)) 
         {
            returnInt = content.GetSpriteCollection(collectionName);
         }
      }
      
      return returnInt;
   }
   
   /// <summary>
   /// Based on a mod name, converts it to a format usable by the build() function, i.e. "standard" names and mod names of assets uploaded to the modnet.
   /// </summary>
   /// <returns><c>true</c> if it's able to be converted.</returns>
   /// <param name="modname">Input mod name, e.g. "GC_hud_barracks01ram"</param>
   public bool GetSprite(string modname, out tk2dSpriteCollectionData collection, out int id)
	{
		//because of sorting issues, units were disappearing in small limbo battles. supposedly, 
		//in a Sprite Collection, each "sprite" is a quad that points to a part of a page. Each page 
		//is a texture. So, by ensuring that the pages share the same texture/Material (which they do), and using the same renderqueue, 
		//we should get no batching issues (in particular, draw order) by combining collections
		collection = null;
   		// Search order: first transient collections by the full name, then the collection and
   		// sprite parts split out by DemodifySpriteName, e.g. "SC_x_lvl02.gate" gives collection
   		// SC_x_lvl02 and sprite gate. When nothing matches, id ends at -1 and nothing is
   		// downloaded.
   		id = -1;
   		for (int i = 0; i < dynamicCollections.Count; ++i) 
   		{
   			id = dynamicCollections[i].GetSpriteIdByName(modname);
			if (id != -1){
				collection = dynamicCollections[i];
				return true;
			}
   		}
				
   		string collectionName, spriteName;
   		if (DemodifySpriteName(modname, out collectionName, out spriteName))
		{
			tk2dSpriteCollectionData data = GetSpriteCollection(collectionName);
			if (data != null)
			{
				if ((id = data.GetSpriteIdByName(spriteName)) != -1) {
					collection = data;
					return true;
				}
			}
		}
		return false;
	}
   /// <summary>
   /// Sets the sprite of the tk2dBaseSprite to a sprite in an asset bundle.
   /// </summary>
   /// <param name="sprite">The tk2dBaseSprite to modify</param>
   /// <param name="modname">Mod name.</param>
   public void SetSprite(tk2dBaseSprite sprite, string modname, OnSetSpriteCompleteEventDelegate onCompleteDelegate = null, SetSpriteCompleteArgs args = null)
   {
      // While an async swap for this sprite is running, new requests are dropped and the earlier
      // one wins. An available sprite is applied at once; otherwise DowngradeSprite shows a lower
      // level and the coroutine loads the bundle. Names that do not split do nothing, and the
      // callback runs only on the async path.
      if (pendingSpriteSwaps.Contains(sprite)) 
      {
        return;
      }

      tk2dSpriteCollectionData collection;
      int id;
      if (GetSprite(modname, out collection, out id)) 
	  {
		sprite.SetSprite(collection, id);
	  } 
	  else
	  {
	  	string collectionName, spriteName;
	  	if (DemodifySpriteName(modname, out collectionName, out spriteName))
		{
         DowngradeSprite(sprite, collectionName, spriteName);
         StartCoroutine(SetSpriteAsync(sprite, collectionName, spriteName, onCompleteDelegate, args));
		}
	  }
   }
   
   public void SetSprite(tk2dSpriteAnimationFrame frame, string modname, OnSetSpriteCompleteEventDelegate onCompleteDelegate = null, SetSpriteCompleteArgs args = null)
   {
      if (pendingFrameSwaps.Contains(frame)) {
         return;
      }   
      
      // Compares the full name directly against the sprite definition names in each transient
      // collection's instance and stores the matching index as the frame's sprite id.
      for (int i = 0; i < dynamicCollections.Count; ++i)
      {
         for (int j = 0; j < dynamicCollections[i].inst.spriteDefinitions.Length; ++j) 
         {
            var def = dynamicCollections[i].inst.spriteDefinitions[j];
            if (def != null && def.name == modname)
            {
               frame.spriteCollection = dynamicCollections[i];
               frame.spriteId = j;
               return;
            }
         }
      }

      string collectionName, spriteName;
      if (DemodifySpriteName(modname, out collectionName, out spriteName))
   		{
   			tk2dSpriteCollectionData data = GetSpriteCollection(collectionName);
   			if (data != null) 
			{
				int id = data.GetSpriteIdByName(spriteName);
				if (id != -1) 
				{
					frame.spriteCollection = data;
					frame.spriteId = id;
				}
			}
			else
			{
	         StartCoroutine(SetSpriteAsync(frame, collectionName, spriteName, onCompleteDelegate, args));
			}
	   }
   }

   /// <summary>
   /// Loads the bundles holding the base building collections of a faction and keeps their collections once the bundles are released.
   /// </summary>
   /// <param name="faction">The faction whose base collections are loaded.</param>
   public IEnumerator LoadBaseBundlesForFaction(GameData.Faction faction)
   {
      // Collects distinct bundle names; a collection with no known bundle yields an empty name and
      // is skipped.
      HashSet<string> bundleNames = new HashSet<string>();
      string[] collectionList = BaseCollectionsByFaction[(int)faction];
      for (int i = 0; i < collectionList.Length; ++i)
      {
         string bundleName = BundleNameForCollection(collectionList[i]);
         if (!string.IsNullOrEmpty(bundleName))
         {
            bundleNames.Add(bundleName);
         }
      }

      foreach (string bundle in bundleNames)
      {
         // The name is marked in progress before its load runs step by step inside this coroutine,
         // so bundles load one after another and GetBundleState reports LOADING meanwhile;
         // LoadAssetBundleAsync removes the mark.
         downloadsInProgress.Add(bundle);
         IEnumerator loader = LoadAssetBundleAsync(bundle);
         while (loader.MoveNext())
         {
            yield return loader.Current;
         }

         AssetContent content;
         if (loadedAssets.TryGetValue(bundle, out content))
         {
            // Each collection is requested so that it is cached before ReleaseBundle unloads the
            // bundle with Unload(false). Cached collections stay usable afterwards; any other
            // collection in that bundle can no longer be loaded from this content.
            for (int i = 0; i < collectionList.Length; ++i)
            {
               if (content.HasSpriteCollection(collectionList[i]))
               {
                  content.GetSpriteCollection(collectionList[i]);
               }
            }
            content.ReleaseBundle();
         }
         else
         {
            Debug.LogWarning("NOT LOADED AS EXPECTED???");
         }
      }
      yield return null;
   }
  
   /// <summary>
   /// Marks the sprite pending for the whole operation. If the bundle is not loaded, it waits for
   /// LoadAssetBundleAsync as a nested coroutine and then reads the content from loadedAssets. The
   /// finally block clears the pending mark and invokes the callback on every exit, including an
   /// exception.
   /// </summary>
   private IEnumerator SetSpriteAsync(tk2dBaseSprite sprite, string collection, string spriteName, OnSetSpriteCompleteEventDelegate onCompleteDelegate = null, SetSpriteCompleteArgs args = null)
   {
      pendingSpriteSwaps.Add(sprite);
      try
      {
         tk2dSpriteCollectionData newData = null;
         if (!nonBundledAssets.TryGetValue(collection, out newData)) 
         {
            newData = null;
            string bundleName = BundleNameForCollection(collection);
            AssetContent content;
            if (loadedAssets.TryGetValue(bundleName, out content))  {
               newData = content.GetSpriteCollection(collection);
            }
            else {
               // Nested coroutine: this coroutine resumes only after the bundle load has finished.
               yield return StartCoroutine(LoadAssetBundleAsync(bundleName));
               newData = loadedAssets[bundleName].GetSpriteCollection(collection);
            }
         }
         int id = newData.GetSpriteIdByName(spriteName);
         sprite.SetSprite(newData, id);
         sprite.Build();
      }
      finally
      {
         pendingSpriteSwaps.Remove(sprite);
         if (onCompleteDelegate != null) 
         {
           onCompleteDelegate(this, args);
         }
      }
   }
   
   /// <summary>
   /// Same flow as the sprite overload, but it only assigns the frame's collection and id, because
   /// a frame has no mesh to rebuild.
   /// </summary>
   private IEnumerator SetSpriteAsync(tk2dSpriteAnimationFrame frame, string collection, string spriteName, 
   	OnSetSpriteCompleteEventDelegate onCompleteDelegate = null, SetSpriteCompleteArgs args = null)
   {
      pendingFrameSwaps.Add(frame);
      try
      {
         tk2dSpriteCollectionData newData = null;
         if (!nonBundledAssets.TryGetValue(collection, out newData)) 
         {
            newData = null;
            string bundleName = BundleNameForCollection(collection);
            AssetContent content;
            if (loadedAssets.TryGetValue(bundleName, out content))  {
               newData = content.GetSpriteCollection(collection);
            }
            else {
               yield return StartCoroutine(LoadAssetBundleAsync(bundleName));
               newData = loadedAssets[bundleName].GetSpriteCollection(collection);
            }
         }
         int id = newData.GetSpriteIdByName(spriteName);
         frame.spriteCollection = newData;
         frame.spriteId = id;
      }
      finally
      {
         pendingFrameSwaps.Remove(frame);
         if (onCompleteDelegate != null) {
           onCompleteDelegate(this, args);
         }
      }
   }
   
   /// <summary>
   /// For a levelled collection, tries each level from one below down to 1 and applies the first
   /// sprite that is already available; nothing is downloaded. For example, SC_x_lvl03 with sprite
   /// gate tries SC_x_lvl02.gate and then SC_x_lvl01.gate. A name ending in source fails to parse
   /// its last two characters and is left unchanged.
   /// </summary>
   private void DowngradeSprite(tk2dBaseSprite sprite, string collection, string spriteName) {
      if (IsLeveledSpriteCollection(collection)) {
         string column = collection.Substring(0,collection.Length-2);
         string level = collection.Substring(collection.Length-2);
         int levelNumber;
         if (!int.TryParse(level, out levelNumber)) {
            return;
         }
         for (int i = levelNumber - 1; i > 0; i--) {
            // D2 pads the level back to two digits so the rebuilt name keeps the original width,
            // e.g. 2 becomes 02.
            string lowerTierCollectionName = string.Format("{0}{1:D2}", column, i);
            string lowerTierSpriteName = ModifySpriteName(lowerTierCollectionName, spriteName);
            
            tk2dSpriteCollectionData newData;
            int newId;
            if (GetSprite(lowerTierSpriteName, out newData, out newId)) {  
               sprite.SetSprite(newData, newId);
               sprite.Build();
               break;
            }
         }
      }
   }

   /// <summary>
   /// Frame counterpart of the level fallback; it assigns the collection and id instead of
   /// rebuilding a mesh.
   /// </summary>
   private void DowngradeSprite(tk2dSpriteAnimationFrame frame, string collection, string spriteName) {
      if (IsLeveledSpriteCollection(collection)) {
         string column = collection.Substring(0,collection.Length-2);
         string level = collection.Substring(collection.Length-2);
         int levelNumber;
         if (!int.TryParse(level, out levelNumber)) {
            return;
         }
         for (int i = levelNumber - 1; i > 0; i--) {
            string lowerTierCollectionName = string.Format("{0}{1:D2}", column, i);
            string lowerTierSpriteName = ModifySpriteName(lowerTierCollectionName, spriteName);
            
            tk2dSpriteCollectionData newData;
            int newId;
            if (GetSprite(lowerTierSpriteName, out newData, out newId)) {  
               frame.spriteCollection = newData;
               frame.spriteId = newId;
               break;
            }
         }
      }
   }
   
   /// <summary>
   /// Fetches a bundle in up to three attempts half a second apart, stores it in loadedAssets under
   /// the bundle name and updates the loading-screen progress. Callers add the name to
   /// downloadsInProgress beforehand, and this method removes it after the retry loop.
   /// </summary>
   private IEnumerator LoadAssetBundleAsync(string bundleName)
   {
     UnityEngine.AssetBundle bundle = null;
     string loc = string.Format("{0}/{1}.unity3d", AssetBasePath, bundleName);
    
     // Uses the performance logger's task when it returns one; otherwise a local stopwatch times
     // the optional log line.
     var loadLog = LoadPerformanceLogger.StartTask(string.Format("Downloading Asset Bundle - {0}(version: {1})", loc, NetworkManager.Instance.VersionInfo.ContentVersionInt));
     Stopwatch watch = null;
     if(loadLog == null) 
     {
         watch = Stopwatch.StartNew();
     }
   
     if (logging) Debug.Log(System.DateTime.Now.ToString() + ": Loading " + loc);

     int size;
	 // A name missing from the bundle list is only logged; the load is still attempted.
	 if (!bundleList.TryGetValue(bundleName, out size))
	 {
		Debug.LogError(string.Format("{0} is not in bundle list", bundleName));
	 }
	 
	 // A tweakable switch simulates a failure: the fatal dialogue is shown and the coroutine ends
	 // without touching loadedAssets.
	 if (Singleton<Tweakables>.Instance.Errors.forceAssetBundleLoadFail)
	 {
	 	string context = IsLocal(loc) ? "Loading bundle {0} from cache: {1}" : "Downloading bundle {0}: {1}";
     	FatalDownloadError(string.Format(context, bundleName, loc), "Fake error");
     	yield break;
	 }
   
      while (!Caching.enabled) //wait until the cache is ready for use
      {
          yield return null;
      }

      Singleton<TransitionManager>.Instance.SetCustomTitle(GetDownloadQueueProgress());
      // Three attempts with a 0.5 s pause between them; there is no pause after the last failure.
      int tries = 3;
      bool loaded = false;
      string uselessError = string.Empty;
      while (!loaded && tries > 0)
      {
        tries--;
			#pragma warning disable
			// Local paths bypass the cache. Remote ones go through Unity's cache keyed by the
			// content version, so a new version number forces a fresh download. Each WWW is
			// disposed at the end of its attempt.
			using (WWW www = IsLocal(loc) ? new WWW(loc) : WWW.LoadFromCacheOrDownload(loc, NetworkManager.Instance.VersionInfo.ContentVersionInt)) {
				#pragma warning restore
				yield return www;
				if (www.isDone && string.IsNullOrEmpty(www.error)) 
				{
				    bundle = www.assetBundle;   
				                  
				    // Content that already exists for the name is reused and only its bundle is
				    // replaced, which keeps any collections cached earlier.
				    if (bundle != null)
					{
					    AssetContent content;
					    if (!loadedAssets.TryGetValue(bundleName, out content)) {
					        content = new AssetContent();
					        loadedAssets.Add(bundleName, content);
					    }        
					    
					    content.bundle = bundle;
					    content.name = bundleName;
					    
					    // Retained bundles have every collection loaded at once;
					    // LoadAllCollections then unloads the bundle file while keeping those
					    // collections in memory.
					    if (dontUnload.Contains(bundleName)) 
					    {
					        content.LoadAllCollections();
					    }
                        BundleDownloadedLoadQueue(bundleName);
                        Singleton<TransitionManager>.Instance.SetCustomTitle(GetDownloadQueueProgress());
				    }
				    loaded = true;
				} 
				else 
				{
					string context = IsLocal(loc) ? "Loading bundle {0} from cache: {1}" : "Downloading bundle {0}: {1}";
					context = string.Format(context, bundleName, loc);					
					uselessError = www.error;
			     	if (logging) Debug.LogError(context + ", Error: " + uselessError); 
					if (tries > 0) {
						yield return waitFor0_5Secs;
			     	}
				} 
			}
		}
		
		// Clears the loading title and the in-progress mark once the attempts are over, so
		// GetBundleState stops reporting LOADING.
		Singleton<TransitionManager>.Instance.ClearCustomTitle();
		downloadsInProgress.Remove(bundleName);
		
		//@NOTE Failed to download bundle, exit
		if(!loaded) {
			// When all three attempts fail, the fatal dialogue is raised with the last error
			// recorded.
			string context = IsLocal(loc) ? "Loading bundle {0} from cache: {1}" : "Downloading bundle {0}: {1}";
			context = string.Format(context, bundleName, loc);					
			FatalDownloadError(context, uselessError);
			Debug.LogError(context + ", Error: " + uselessError);
		}
		LoadPerformanceLogger.StopTask(loadLog);
		if(watch != null && logging) Debug.Log(string.Format("Downloading asset bundle from {0}(version: {1}) took {2} ms",
            loc,
            NetworkManager.Instance.VersionInfo.ContentVersionInt,
            watch.ElapsedMilliseconds));
   }

	/// <summary>
	/// Starts downloading the bundle unless it is already loaded or being downloaded.
	/// </summary>
	/// <param name="bundleName">Bundle name.</param>
   public void LoadBundle(string bundleName)
   {
   		LoadBundle(bundleName, false);
   }

	/// <summary>
	/// Starts downloading the bundle unless it is already loaded or being downloaded.
	/// </summary>
	/// <param name="bundleName">Bundle name.</param>
	/// <param name="retain">If set to <c>true</c> the bundle is kept from being unloaded and all its collections are loaded.</param>
   public void LoadBundle(string bundleName, bool retain)
   {
   		// Starts a load only when none is running for the name and the bundle is either absent or
   		// its content no longer holds a bundle, as after ReleaseBundle.
   		if (!downloadsInProgress.Contains(bundleName) 
   			&& (!loadedAssets.ContainsKey(bundleName) || loadedAssets[bundleName].bundle == null)) 
   		{
          downloadsInProgress.Add(bundleName);
          StartCoroutine(LoadAssetBundleAsync(bundleName));
 		}
		// The retain flag is recorded even when no load starts; marking a bundle that has already
		// arrived does not load its collections eagerly, since that only happens when a bundle
		// arrives.
		if (retain && !dontUnload.Contains(bundleName))
		{
		 dontUnload.Add(bundleName);
		}
	}

	/// <summary>
	/// This is the high level 'unload' of assets mechanism.
	/// </summary>
	/// <param name="bundleName">Bundle name.</param>
	public void UnloadBundle(string bundleName)
   {
   	UnloadBundle(bundleName, false);
   }

	/// <summary>
	/// This is the high level 'unload' of assets mechanism.
	/// </summary>
	/// <param name="bundleName">Bundle name.</param>
	public void UnloadBundle(string bundleName, bool force)
   {
   	// Without force, retained bundles are left alone. Clear unloads the bundle with Unload(true)
   	// and destroys its collections, so sprites still pointing at them lose their data. Unknown
   	// names do nothing.
   	if (!force && dontUnload.Contains(bundleName)) 
   		return;
   	
   	AssetContent content = null;
	if (loadedAssets.TryGetValue(bundleName, out content))
	{
   		if (logging) Debug.Log(string.Format("Unloading bundle: {0}", bundleName));  
	    content.Clear();
	    loadedAssets.Remove(bundleName);
	}
  }

  public AssetState GetBundleState(string bundleName)
  {
    // In-progress takes precedence over loaded, so a bundle that is being downloaded again reports
    // LOADING; names never requested report UNKNOWN.
    AssetState state = AssetState.UNKNOWN;
    if (downloadsInProgress.Contains(bundleName)) {
      state = AssetState.LOADING;
    } else if (loadedAssets.ContainsKey(bundleName)) {
      state = AssetState.LOADED;
    }
    return state;
  }
	
   /// <summary>
   /// An asset handle, which contains the bundle and the sprite collections loaded from it.
   /// </summary>
   private class AssetContent
   {
      /// <summary>
      /// bundle is null after ReleaseBundle, and the collections dictionary then serves only what
      /// was cached before that.
      /// </summary>
      public UnityEngine.AssetBundle bundle;
      public string name;
      public Dictionary<string, tk2dSpriteCollectionData> collections = new Dictionary<string, tk2dSpriteCollectionData>();
      
      /// <summary>
      /// Returns the cached collection, or loads the asset named n from the bundle, takes its
      /// tk2dSpriteCollectionData component and caches it through AddCollection. Returns null when
      /// the bundle is gone, lacks the asset, or the asset is not a GameObject carrying that
      /// component.
      /// </summary>
      public tk2dSpriteCollectionData GetSpriteCollection (string n) 
      {
         tk2dSpriteCollectionData collection = null;
         if (!collections.TryGetValue(n, out collection)) 
         {
         	if(bundle == null) 
         	{
         		Debug.Log(string.Format("bundle null {0}", name));
         	}
         	if (bundle != null)
         	{
         		if (bundle.Contains(n)) 
         		{
		            Object o = bundle.LoadAsset(n);
		            if (o is GameObject) {
		               collection = ((GameObject)o).GetComponent<tk2dSpriteCollectionData>();
		               if (collection != null) AddCollection(n, collection);
		            }
		         }
		    }
         }
         if (logging && collection == null) Debug.Log("Unable to find collection: " + n);
		 return collection;
      }
      
      /// <summary>
      /// Loads every asset in the bundle, caches each GameObject that carries a collection under
      /// that GameObject's name, destroys the loaded objects it does not cache, and finally unloads
      /// the bundle file with Unload(false) so the loaded objects stay alive.
      /// </summary>
      public void LoadAllCollections() 
      {
         if (bundle != null) 
         {   
            Object[] objs = bundle.LoadAllAssets();
            for (int i = 0; i < objs.Length; i++) {
               if (objs[i] is GameObject) {
                  GameObject gobj = objs[i] as GameObject;
                  tk2dSpriteCollectionData sc = gobj.GetComponent<tk2dSpriteCollectionData>();
                  if (sc != null && !collections.ContainsKey(gobj.name)) {
                     AddCollection(gobj.name, sc);
                     continue;
                  }
               }
               GameObject.Destroy(objs[i]);
            }
            bundle.Unload(false);
         }
      }
      
      /// <summary>
      /// A collection counts as present if it is cached, or if the bundle still exists and contains
      /// an asset with that name; after a release, only cached collections count.
      /// </summary>
      public bool HasSpriteCollection (string n) 
      {
         bool flag = false;
         if (collections.ContainsKey(n)) flag = true;
         else if (bundle != null) 
         {
            flag = bundle.Contains(n);
         }
         return flag;
      }
      
      /// <summary>
      /// Unload(false) frees the bundle file but keeps objects already loaded. Cache entries whose
      /// Unity objects have since been destroyed compare equal to null and are removed in a second
      /// pass, because a dictionary cannot be changed while it is being enumerated.
      /// </summary>
      public void ReleaseBundle()
      {
         if (bundle != null) {
            bundle.Unload(false);
            bundle = null;
         }
         ELNERO_List<string> erases = new ELNERO_List<string>(5);
         foreach (var collection in collections) 
		 {
		 	if (collection.Value == null) {
			 	erases.Add(collection.Key);
			}
		 }
         for (int i = 0; i < erases.Count; ++i) {
            collections.Remove(erases[i]);
         }
      }
      
      /// <summary>
      /// Unload(true) also destroys the objects loaded from the bundle. Each remaining collection
      /// gets platformSpecificData pointed at itself if it is unset, has its textures unloaded, and
      /// is then destroyed with asset destruction allowed.
      /// </summary>
      public void Clear() 
      {
         if (bundle != null) {
            bundle.Unload(true);
         }
         foreach ( var col in collections )
         {
            if ( col.Value != null )
            {
               var c = col.Value;
               if (c.platformSpecificData == null) 
               {
                  c.platformSpecificData = c;
               }
               c.UnloadTextures(); //removes materials and nulls out textures
               Object.DestroyImmediate(c, true);
            }
         }
         collections.Clear();
      }
      
      
      /// <summary>
      /// Adds the collection to our SpriteCollection cache, while fixing platform specific data.
      /// We want to enable fallback platform setup, i.e. we want to be able to use ETC for standalone
      /// because reimporting textures takes a minute, however it makes our game look significantly worse,
      /// however, runtime conversion is too taxing ~ we want to have both available and default if
      /// the correct platform file can't be found. So, the default settings for collection exports are ETC,
      /// and a platform file for standalone contained alongside, which will be replaced by source data if
      /// set via unity.
      ///  
      /// Problems with platform system this resolves: Imports SC1 platform data, and part of SC2 platform data (i.e. bundle index mishaps.)
      /// </summary>
      /// <param name="collection">Collection.</param>
      /// <param name="n">Name.</param>
      private void AddCollection (string n, tk2dSpriteCollectionData collection) 
      {
         // Runs only when no platform data is linked. A collection without platform data points to
         // itself. Otherwise it looks up name@CurrentPlatform in the cache, or loads that asset
         // from the bundle, links it and caches it as well through a recursive call. A missing
         // asset or bundle is logged and the collection is cached without a link.
         if (collection.platformSpecificData == null) 
         {
            if (collection.hasPlatformData) //modifed code to include all platform data, but bail at finding each platform
            {
               string collectionName = collection.name+'@'+tk2dSystem.CurrentPlatform;
               if (!collections.TryGetValue(collectionName, out collection.platformSpecificData))
               {
                  if (bundle != null) 
                  {
                     if ( bundle.Contains(collectionName) ) 
                     {
                        GameObject go = bundle.LoadAsset(collectionName, typeof(GameObject)) as GameObject;
                        tk2dSpriteCollectionData platSC = go.GetComponent<tk2dSpriteCollectionData>();
                        collection.platformSpecificData = platSC;
                        AddCollection(platSC.name, platSC);
                     } 
                     else 
                     {                        
                        Debug.LogError(string.Format("bundle does not contain {0}", collectionName));
                     }
                  } 
                  else
                  {                 
                     Debug.LogError(string.Format("bundle null when trying to load platform data for {0}", collection.name));
                  }
               }
            } 
            else 
            {
               collection.platformSpecificData = collection;
            }
         }
         // Add throws on an existing key, which is why GetSpriteCollection and LoadAllCollections
         // check the cache before calling this.
         collections.Add(n, collection);
      }
   }
   #region pendingsetsprite methods
   /// <summary>
   /// True while a SetSpriteAsync coroutine for this sprite is running.
   /// </summary>
   public bool IsSwapping( tk2dBaseSprite sprite ) 
   {
      return pendingSpriteSwaps.Contains( sprite );
   }
   #endregion
   
   #region Bundled Prefabs
   public void SetBundledPrefabData(Dictionary<string, string> prefabToPathMap)
   {
   	  prefabNameToPath = prefabToPathMap;
   }
   
   /// <summary>
   /// A prefab counts as bundled only if its name is a key in the map set by SetBundledPrefabData.
   /// </summary>
   public bool IsBundledPrefab(string prefabName)
   {
   	  string pathToBundle;
   	  return prefabNameToPath.TryGetValue(prefabName, out pathToBundle);
   }
   
   public bool GetBundledPrefabAsync(string prefabName, PrefabDownloadFinished onfinish, object onfinishedArgs = null)
   {
   	  // An unknown prefab raises the fatal download dialogue and returns false without starting
   	  // anything. A return of true means only that the coroutine was started, not that the prefab
   	  // loaded.
   	  if (!IsBundledPrefab(prefabName))
   	  {
   	  	FatalDownloadError("GetBundledPrefabAsync", string.Format("{0} is not a bundled prefab", prefabName));
   	  	return false;
   	  }
   	  Tuple<string, PrefabDownloadFinished, object> loadPrefabArgs = new Tuple<string, PrefabDownloadFinished, object>(prefabName, onfinish, onfinishedArgs);
   	  StartCoroutine("LoadPrefabBundle", loadPrefabArgs);
   	  return true;		
   }
   
   public IEnumerator LoadPrefabBundle(Tuple<string, PrefabDownloadFinished> args)
   {
   	 // Adapter for callers that have no extra argument: wraps the call in the three-item form with
   	 // a null third item and yields the inner coroutine.
   	 yield return LoadPrefabBundle(new Tuple<string, PrefabDownloadFinished, object>(args.First, args.Second, null));
   }
   
   /// <summary>
   /// Uses the prefab name as the key in downloadsInProgress and loadedAssets, and the mapped path
   /// as the download location. It waits while another load of the same prefab runs, serves the
   /// prefab from an already loaded bundle, and otherwise downloads with three tries. If every try
   /// fails, the callback is never called.
   /// </summary>
   public IEnumerator LoadPrefabBundle(Tuple<string, PrefabDownloadFinished, object> args)
   {
     	 string loc = string.Empty;
         if (!prefabNameToPath.TryGetValue(args.First, out loc)) {
            Debug.LogError(string.Format("Could not find {0} in prefab bundles", args.First));
         } 
         else 
         {
            while (downloadsInProgress.Contains(args.First)) {
               yield return null;
            }
         
            if (logging) Debug.Log(System.DateTime.Now.ToString() + ": Loading file: " + args.First);
         
            AssetContent content = null;
            if (loadedAssets.TryGetValue(args.First, out content)) {
               // When the bundle for this prefab is already loaded, the callback fires in the same
               // frame without any download.
               args.Second(content.bundle.LoadAsset(args.First, typeof(GameObject)) as GameObject, args.Third);
            } else {
               while (!Caching.enabled) //wait until the cache is ready for use
               {
                  yield return null;
               }
               Singleton<TransitionManager>.Instance.SetCustomTitle(GetDownloadQueueProgress());
               // While marked, other requests for the same prefab wait at the loop above until
               // this load ends.
               downloadsInProgress.Add(args.First);

			      int tries = 3;
			      bool loaded = false;
			      string uselessError = string.Empty;
			      while (!loaded && tries > 0)
			      {
			        tries--;
				   #pragma warning disable
				  using (WWW www = IsLocal(loc) ? new WWW(loc) : WWW.LoadFromCacheOrDownload(loc, NetworkManager.Instance.VersionInfo.ContentVersionInt)) {
				   #pragma warning restore
					yield return www;
					if (www.isDone && string.IsNullOrEmpty(www.error)) 
					{
					    content = new AssetContent();
					    content.bundle = www.assetBundle;
					    loadedAssets.Add(args.First, content);
					    // Progress is credited under the path rather than the prefab name;
					    // AddToDownloadQueue accepts such paths through
					    // prefabNameToPath.ContainsValue.
					    BundleDownloadedLoadQueue(loc);
					    GameObject prefab = www.assetBundle.LoadAsset(args.First, typeof(GameObject)) as GameObject;
		               // Platform data is linked on the prefab's sprite collections before the
		               // prefab is handed to the callback.
		               ProcessPrefabForPlatformData(prefab, www.assetBundle);
          
					    args.Second(www.assetBundle.LoadAsset(args.First, typeof(GameObject)) as GameObject, args.Third);
					    loaded = true;
					} 
					else 
					{
						string context = IsLocal(loc) ? "Loading file from cache: {0}" : "Downloading file: {0}";
						context = string.Format(context, loc);					
						uselessError = www.error;
				     	if (logging) Debug.LogError(context + ", Error: " + uselessError); 
						if (tries > 0) {
							yield return waitFor0_5Secs;
				     	}
					} 
				}
			}
			Singleton<TransitionManager>.Instance.SetCustomTitle(GetDownloadQueueProgress());
			if(!loaded) {
				string context = IsLocal(loc) ? "Loading file from cache: {0}" : "Downloading file: {0}";
				context = string.Format(context, loc);					
				FatalDownloadError(context, uselessError);
				Debug.LogError(context + ", Error: " + uselessError);
			}
			// The mark is cleared after success or failure. After a failure, any waiting request
			// for the prefab finds no loaded content and tries the download itself.
			downloadsInProgress.Remove(args.First);
         }
      }
   }
   
   /// <summary>
   /// For every sprite in the prefab, inactive children included, whose collection is an asset in
   /// this bundle: a collection with platform data but no link is linked to name@CurrentPlatform
   /// when the bundle contains it, and one without platform data is linked to itself. Links that
   /// already exist are left alone.
   /// </summary>
   private void ProcessPrefabForPlatformData(GameObject prefab, UnityEngine.AssetBundle bundle) {
      tk2dBaseSprite[] sprites = prefab.GetComponentsInChildren<tk2dBaseSprite>(true);
      for (int i = 0; i < sprites.Length; i++) {
         if (sprites[i].Collection != null && bundle.Contains(sprites[i].Collection.name)) {
            GameObject sc = bundle.LoadAsset(sprites[i].Collection.name, typeof(GameObject)) as GameObject;
            tk2dSpriteCollectionData scData = sc.GetComponent<tk2dSpriteCollectionData>();
            if (scData.hasPlatformData && scData.platformSpecificData == null) {
               string platname = string.Format("{0}@{1}", scData.name, tk2dSystem.CurrentPlatform);
               if (bundle.Contains(platname)) {
                  GameObject platSC = bundle.LoadAsset(platname, typeof(GameObject)) as GameObject;
                  tk2dSpriteCollectionData platSCData = platSC.GetComponent<tk2dSpriteCollectionData>();
                  scData.platformSpecificData = platSCData;
               }
            } else if (scData.platformSpecificData == null) {
               scData.platformSpecificData = scData;
            }
         }
      }
   }
   #endregion
   
   #region Error Handling
	/// <summary>
	/// Shows the download-failure dialogue and reports a bundle download failure to BIManager, with
	/// the error text followed by its context.
	/// </summary>
	public void FatalDownloadError(string context, string errorMessage) {
		Singleton<ErrorSystemManager>.Instance.ShowDownloadFailedDialogue(context, errorMessage);
		BIManager.LogClientError(this, GameClientErrorEventArgs.ErrorType.AMBundleDLFailure, errorMessage + "; " + context);
	}
	#endregion

	/// <summary>
	/// Unknown collections are logged as errors and return an empty string;
	/// LoadBaseBundlesForFaction skips that value, and the other callers simply find no content
	/// under it.
	/// </summary>
	public static string BundleNameForCollection( string collectionName )
		{
			string bundleName;
			if ( collectionToBundlename.TryGetValue( collectionName, out bundleName ) )
			{
				return bundleName;
			}
			else
			{
				Debug.LogError( string.Format( "Could not find {0} in bundles", collectionName ) );
				return string.Empty;
			}
		}
	
	/// <summary>
	/// Adds the collection name and a dot in front unless the sprite name already contains the
	/// collection name anywhere. For example, (SC_x_lvl02, gate) gives SC_x_lvl02.gate, while
	/// (SC_x, SC_x.gate) is returned unchanged.
	/// </summary>
	public static string ModifySpriteName(string collectionName, string spriteName) {
		return (spriteName.Contains(collectionName)) ? spriteName : string.Format("{0}.{1}", collectionName, spriteName);
	}

	/// <summary>
	/// Splits on '.' and '@' and keeps only the first and last parts: a.b gives a and b, and a.b@c
	/// gives a and c. A name without a separator returns false, with an empty collection and the
	/// whole name as the sprite. A trailing dot, as in a.b., leaves an empty sprite and also
	/// returns false.
	/// </summary>
	public static bool DemodifySpriteName(string sourceSpriteName, out string collectionName, out string spriteName) {
		string[] test = sourceSpriteName.Split(new char[] { '.', '@' });
		if (test.Length > 2) 
		{
			test = new string[] { test[0], test[test.Length - 1] };
		}
		if (test.Length == 2) 
		{
			collectionName = test[0];
			spriteName = test[test.Length - 1];
			return !string.IsNullOrEmpty(collectionName) && !string.IsNullOrEmpty(spriteName);
		} 
		else 
		{
			collectionName = string.Empty;
			spriteName = sourceSpriteName;
			return false;
		}
	}
	
	#region Sprite Animation Swapping
	/// <summary>
	/// Builds, once per variant name, a copy of the animation in which frames from levelled
	/// collections point to the same sprite in collectionName, while other frames keep their
	/// original collection and id. Afterwards it unloads the textures of source collections touched
	/// during the build, skipping any already unloaded; on a cache hit nothing is touched.
	/// </summary>
	public tk2dSpriteAnimation GetAnimationVariant(tk2dSpriteAnimation anim, string collectionName) {
		string spriteName, garbage;
		// Only the sprite part of the animation's GameObject name is used, so the variant is
		// cached under collectionName followed by that sprite part.
		DemodifySpriteName(anim.gameObject.name, out garbage, out spriteName);
		string animationName = ModifySpriteName(collectionName, spriteName);
		tk2dSpriteAnimation nAnim = null;
		HashSet<tk2dSpriteCollectionData> touchedCollections = new HashSet<tk2dSpriteCollectionData>();
		
		if (!animations.TryGetValue(animationName, out nAnim)) {
			GameObject go = new GameObject(animationName);
			nAnim = go.AddComponent<tk2dSpriteAnimation>();
			
			nAnim.clips = new tk2dSpriteAnimationClip[anim.clips.Length];
			for (int i = 0; i < nAnim.clips.Length; i++) {
				tk2dSpriteAnimationClip nClip = new tk2dSpriteAnimationClip();
				tk2dSpriteAnimationClip oClip = anim.clips[i];
				nClip.name = oClip.name;
				nClip.fps = oClip.fps;
				nClip.loopStart = oClip.loopStart;
				nClip.wrapMode = oClip.wrapMode;
				
				nClip.frames = new tk2dSpriteAnimationFrame[oClip.frames.Length];
				for (int j = 0; j < nClip.frames.Length; j++) {
					tk2dSpriteAnimationFrame nFrame = new tk2dSpriteAnimationFrame();
					tk2dSpriteAnimationFrame oFrame = oClip.frames[j];
					
					string originalSpriteCollectionName = oFrame.spriteCollection.spriteCollectionName;
               // Each frame starts as a copy of the original, so a frame whose target sprite
               // cannot be resolved keeps its original sprite.
               nFrame.spriteCollection = oFrame.spriteCollection;
               nFrame.spriteId = oFrame.spriteId;
               nFrame.CopyTriggerFrom(oFrame);
	
					
               string spriteCollectionName,spriteNameStandalone;
               // The frame's current sprite definition name is split to decide whether that sprite
               // belongs to a levelled collection.
               DemodifySpriteName(oFrame.spriteCollection.inst.spriteDefinitions[oFrame.spriteId].name, out spriteCollectionName, out spriteNameStandalone);
                  //the outer name can be empty, if inner name isn't e.g. a standalone sprite.
                  if (string.IsNullOrEmpty(spriteCollectionName)) {
                     spriteCollectionName = originalSpriteCollectionName;
                  }

					if (IsLeveledSpriteCollection(spriteCollectionName)) {
						// This may start an async load; the frame then keeps its original sprite
						// until the load completes and reassigns it.
						SetSprite(nFrame, ModifySpriteName(collectionName, spriteNameStandalone));
					}
					nClip.frames[j] = nFrame;
					if (!string.IsNullOrEmpty(originalSpriteCollectionName) && originalSpriteCollectionName.EndsWith("source")) 
					{
						touchedCollections.Add(oFrame.spriteCollection);
					}
				}
				nAnim.clips[i] = nClip;
			}
			
			animations.Add(animationName, nAnim);
		}
		// ExceptWith drops collections already unloaded, and UnionWith records the new ones, so
		// each source collection's textures are unloaded only once.
		touchedCollections.ExceptWith(unloaded);
		foreach(tk2dSpriteCollectionData data in touchedCollections)
		{
			data.UnloadTextures();
		}
		unloaded.UnionWith(touchedCollections);
		return nAnim;
	}
	
   private bool IsLeveledSpriteCollection(string colname) {
      // A name counts as levelled if it ends in source, or if it is longer than five characters,
      // contains lvl and ends in two digits. For example, SC_orc_lvl03 is levelled and SC_orc is
      // not.
      if (colname.EndsWith("source")) return true;
      if (colname.Length > 5 && colname.Contains("lvl") && char.IsDigit(colname[colname.Length-2]) && char.IsDigit(colname[colname.Length-1])) {
         return true;
      } else {
         return false;
      }
   }	

   #endregion

    #region Bundle Download Handling
        /// <summary>
        /// adds the provided bundle name to a HashSet for later use in total sum of bundles to
        /// be downloaded for tracking download progress.
        /// </summary>
        /// <param name="bundleName">name of bundle to add to queue</param>
        public void AddToDownloadQueue(string bundleName)
        {
            // Queues only names from the bundle list or prefab path values, each once. Bundle-list
            // entries add their recorded size and prefab paths add 1; for example, bundles of size
            // 300 and 200 plus one prefab path give a total of 501.
            if ((!bundleQueueNames.Contains(bundleName)) && (bundleList.ContainsKey(bundleName) || prefabNameToPath.ContainsValue(bundleName)))
            {
                bundleQueueNames.Add(bundleName);
                if (bundleList.ContainsKey(bundleName))
                {
                    bundleQueueSize += bundleList[bundleName];
                }
                else
                {
                    bundleQueueSize++;
                }
            }
        }

        //doesn't matter what bundle this is called by since only pressing through the initial loading screens matters
        /// <summary>
        /// Adds the size of the provided bundle name to the total in our HashSet to track
        /// download progress on our loading screen
        /// </summary>
        /// <param name="bundleName"></param>
        public void BundleDownloadedLoadQueue(string bundleName)
        {
            // Credits a queued name once, using the same weighting rule as AddToDownloadQueue;
            // names that were never queued are ignored.
            if (bundleQueueNames.Contains(bundleName) && !downloadedBundles.Contains(bundleName) && (bundleList.ContainsKey(bundleName) || prefabNameToPath.ContainsValue(bundleName)))
            {
                if (bundleList.ContainsKey(bundleName))
                {
                    downloadedSize += bundleList[bundleName];
                }
                else
                {
                    downloadedSize++;
                }
                downloadedBundles.Add(bundleName);
            }
        }

        /// <summary>
        /// Resets progress tracking before a new loading phase; the message text is kept.
        /// </summary>
        public void ClearDownloadQueue()
        {
            downloadedBundles.Clear();
            bundleQueueNames.Clear();
            bundleQueueSize = 0;
            downloadedSize = 0;
        }

        public void SetDownloadQueueMessage(string s)
        {
            message = s;
        }

        public string GetDownloadQueueProgress()
        {
            if (bundleQueueNames.Count > 0)
            {
                // For example, 250 of 500 shows the message followed by 50%. The int cast
                // truncates, so 99.9 shows as 99. With nothing queued, the localized downloading
                // text is returned instead.
                return string.Format("{0} {1}%", message, (int)((((float)downloadedSize) / ((float)bundleQueueSize) * 100)));
            }
            else return Localization.Get("loadscreen.msg.downloading");
        }

        #endregion

        /// <summary>
        /// Queued names and names already credited are kept in separate sets, so a bundle loaded
        /// twice is counted only once.
        /// </summary>
        private HashSet<string> bundleQueueNames = new HashSet<string>();
        private HashSet<string> downloadedBundles = new HashSet<string>();
}
