/*
 * Loads the game's data: the template database, language and profanity text lists, the quest realm
 * manifest and FUX realm files. The downloadGameContent tweakable decides whether templates come
 * from a downloaded, password-protected content zip or from JSON files on disk.
 * UpdateGameDataFiles fetches that zip, retries failed requests until three attempts, and records
 * the saved version in PlayerPrefs. Download or zip-loading failures land in
 * gameContentDownloadError, and LoadTemplateDatabase then skips the steps that need a full
 * database. Init reads the saved content version that IsGameDataFilesUpToDate compares against.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BestHTTP;
using GameData;
using ICSharpCode.SharpZipLib.Zip;
using MiniJSON;
using GarleVel;
using GarleVel.Utils;
using UnityEngine;

public class ResourceManager : ELNERO_MonoBehaviour
{
	public const string REALM_MANIFEST_FILENAME = "quest_realm_manifest";
	public const string TXT_EXTENSION = ".txt";
	public const string JSON_EXTENSION = ".json";
	private const string DEFAULT_CONTENT_VERSION = "0.0.0";
	private const string CONTENT_URL_PATTERN = "https://{0}/client/gamedata/Content_{1}.zip";
	public const string QUESTMAP_BUNDLE_NAME_PVR = "QuestMaps_pvr.unity3d";
	public const string QUESTMAP_BUNDLE_NAME_PKM = "QuestMaps_pkm.unity3d";

	/// <summary>
	/// Created on demand by Instance and cleared in OnDestroy.
	/// </summary>
	private static ResourceManager instance;
	
	private string gameContentDownloadError;
	/// <summary>
	/// Remains "0.0.0" until Init reads a saved version; that value means no content has been
	/// downloaded.
	/// </summary>
	private string curGameContentVersion = DEFAULT_CONTENT_VERSION;
	private GameData.TemplateDatabase templateDb;
	private GameData.QuestRealmDatabase questRealmDB;
	private GameData.FUXRealmDatabase fuxRealmDB;
	
	/// <summary>
	/// Counts every response handled by OnDownloadRequestFinished; retrying stops once it reaches
	/// 3, and nothing in this class resets it.
	/// </summary>
	private int downloadAttempts = 0;
	
	public static ResourceManager Instance
	{
		get 
		{
			if (ResourceManager.instance == null)
			{
				// First access creates a GameObject holding the component; DontDestroyOnLoad keeps
				// it across scene loads.
				var go = new GameObject("_ResourceManager");
				DontDestroyOnLoad(go);
				ResourceManager.instance = go.AddComponent<ResourceManager>();
			}
			return ResourceManager.instance;
		}
	}

	void OnDestroy()
	{
		// Lets the next Instance access build a new manager after this one is destroyed.
		ResourceManager.instance = null;
	}

	public static string QuestmapBundlePath
	{
		get
		{
			return string.Format("{0}/{1}", AssetManager.AssetBasePath, ResourceManager.QUESTMAP_BUNDLE_NAME_PKM);
		}
	}

	public string ContentZipFilePath
	{
		get
		{
			// The path follows the server's current content version, e.g. version 1.2.0 gives
			// Content_1.2.0.zip under the download folder.
			return string.Format("{0}/Content_{1}.zip", DataPaths.DownloadHomePath, NetworkManager.Instance.VersionInfo.GameDataContentVersion);
		}
	}

	public string CurrentGameContentVersion
	{
		get
		{
			return this.curGameContentVersion;
		}
	}

	public string GameContentDownloadError
	{
		get
		{
			return this.gameContentDownloadError;
		}
	}

	public TemplateDatabase TemplateDatabase
	{
		get
		{
			return this.templateDb;
		}
	}

	public ShopDatabase ShopDatabase
	{
		get
		{
			// Null until a template database exists.
			return this.TemplateDatabase == null ? null : this.TemplateDatabase.ShopDatabase;
		}
	}
	
	public GameData.QuestRealmDatabase questRealmDatabase
	{
		get
		{
			return questRealmDB;
		}
	}
	
	public GameData.FUXRealmDatabase fuxRealmDatabase
	{
		get
		{
			return fuxRealmDB;
		}
	}

	public void Init()
	{
		this.debugLoggingEnabled = true;
		// The last downloaded version, written by OnDownloadRequestFinished.
		this.curGameContentVersion = PlayerPrefsKeys.GetStringWithDefault("CurGameContentVersion", DEFAULT_CONTENT_VERSION);
		
		// Only a real saved version is passed on; the default "0.0.0" means nothing was
		// downloaded.
		if (Singleton<Tweakables>.Instance.Gameplay.downloadGameContent && !this.curGameContentVersion.Equals(DEFAULT_CONTENT_VERSION))
		{
			DataPaths.DownloadedContentDataVersion = this.curGameContentVersion;
		}
	}

	public List<TextAsset> LoadLanguageFiles()
	{
		var textFiles = new List<TextAsset>();
		// The list file holds one file name per line; each name is loaded from Resources without
		// its extension.
		TextAsset txtAsset = Resources.Load(Path.GetFileNameWithoutExtension(DataPaths.LanguageFileListPath)) as TextAsset;
		StringReader reader = new StringReader(txtAsset.text);
		string fileName;
		
		// Reading stops at the end or at the first empty line, so any names after an empty line
		// are not loaded.
		while (!string.IsNullOrEmpty( (fileName = reader.ReadLine()) ))
		{
			string key = Path.GetFileNameWithoutExtension(fileName);
			var t = Resources.Load(key) as TextAsset;
			if (t == null)
			{
				// A listed file missing from Resources aborts the whole load.
				throw new FileLoadException("Failed to load text asset: " + fileName);
			}
			textFiles.Add(t);
		}
		
		return textFiles;
	}
	
	public List<TextAsset> LoadProfanityFiles()
	{
		var textFiles = new List<TextAsset>();
		// Same line-by-line loading as LoadLanguageFiles, from the profanity list.
		TextAsset txtAsset = Resources.Load(Path.GetFileNameWithoutExtension(DataPaths.ProfanityFileListPath)) as TextAsset;
		StringReader reader = new StringReader(txtAsset.text);
		string fileName;
		
		while (!string.IsNullOrEmpty( (fileName = reader.ReadLine()) ))
		{
			string key = Path.GetFileNameWithoutExtension(fileName);
			var t = Resources.Load(key) as TextAsset;
			if (t == null)
			{
				throw new FileLoadException("Failed to load text asset: " + fileName);
			}
			textFiles.Add(t);
		}
		
		return textFiles;
	}
	
	public void LoadTemplateDatabase()
	{
		// Created once; later calls load into the same instance.
		if (this.templateDb == null)
		{
			this.templateDb = new TemplateDatabase();
		}
		
		if (Singleton<Tweakables>.Instance.Gameplay.downloadGameContent)
		{
			this.LoadTemplateDBFromZip();
		}
		else
		{
			this.LoadTemplateDBFromFilesystem();
		}
		
		// A content zip that failed to load leaves its error for the load step; nothing is built on a partial database.
		if (this.gameContentDownloadError != null)
		{
			return;
		}
		
		// These steps need all templates loaded: shop items first, then spell research items, then
		// the quest node links.
		this.templateDb.RegenerateShopDatabase();
		this.templateDb.GenerateSpellResearchItems();
		this.BuildQuestNodeDependencies();
		
		if (Singleton<Tweakables>.Instance.Gameplay.validateTemplatesAtRuntime)
		{
			this.templateDb.RunTemplateValidation();
		}
	}
	
	private void LoadTemplateDBFromZip()
	{
		this.debug("Load Template DB from zip file");
		
		try
		{
			// Each zip entry is parsed as one JSON document. A failure is kept as the content
			// error (GameContentDownloadError) for the load step.
			using (var zipFile = new ZipFile(this.ContentZipFilePath))
			{
			zipFile.Password = "ZIP_PASSWORD_PLACEHOLDER";
			
			var zipCount = zipFile.Count;
			for (int i = 0; i < zipCount; ++i)
			{
				using (var entryStream = zipFile.GetInputStream(i))
				{
					// Each entry is read as its own JSON object; its top-level keys select the
					// template types to load.
					var jsonContent = FileHelper.LoadJSONData(entryStream);
					this.LoadTemplates(jsonContent);
					jsonContent.Clear();
					jsonContent = null;
				}
			}
			}
		}
		catch (Exception e)
		{
			// Any exception ends the loop; templates from entries already read stay in the
			// database.
			this.gameContentDownloadError = "Failed to load templates: " + e.Message;
			UnityEngine.Debug.LogError("Failed to load templates: " + e.Message);
		}
	}
	
	private void LoadTemplateDBFromFilesystem()
	{
	    this.debug("Load Template DB from filesystem");
	    
	    // Every .json file under the folder and its subfolders is loaded, in the order
	    // Directory.GetFiles returns.
	    var jsonFiles = Directory.GetFiles(DataPaths.AppContentTemplateDataPath, "*.json", SearchOption.AllDirectories);
	    foreach (var file in jsonFiles)
	    {
	        var jsonContent = FileHelper.LoadJSONData(file);
	        this.LoadTemplates(jsonContent);
	        jsonContent.Clear(); // make sure emptied so memory can be released faster
	        jsonContent = null;
	    }
	}
	
	private void LoadTemplates(IDictionary<string, object> data)
	{
		foreach(var kvp in data)
		{
			string key = kvp.Key;
			var type = GameData.TemplateDatabase.TemplateType.UNDEFINED;
			// Top-level keys not in DATA_KEY_TO_TYPE_MAP are skipped, so one file may hold several
			// template types alongside other data.
			if (GameData.TemplateDatabase.DATA_KEY_TO_TYPE_MAP.TryGetValue(key, out type))
			{
				this.debug(string.Format("Loading {0} data into the template DB", type));
				this.templateDb.LoadData(type, data[key] as IDictionary<string, object>);
			}
		}
	}
	
	public void LoadQuestRealmDatabase()
	{
		if(questRealmDB == null)
		{
			questRealmDB = new GameData.QuestRealmDatabase();
		}
		
		debug("Loading QuestRealmDatabase Manifest");
		// The manifest maps realm ids to file names; only this mapping is stored here, not realm
		// content.
		TextAsset rawTextAsset = Resources.Load(REALM_MANIFEST_FILENAME) as TextAsset;
		ByteReader reader = new ByteReader(rawTextAsset);
		Dictionary<string, string> realmIdToFilenameMappings = reader.ReadDictionary();
		
		questRealmDB.realmIdToFilenameMappings = realmIdToFilenameMappings;	
	}
	
	public void LoadFUXRealmDatabase()
	{
		if(fuxRealmDB == null)
		{
			fuxRealmDB = new GameData.FUXRealmDatabase();
		}
		
		// Each listed realm file is parsed as JSON. A file that doesn't parse to an object is
		// logged and skipped, and an AddRealmData failure is logged so the remaining files still
		// load.
		TextAsset txtAsset = Resources.Load(Path.GetFileNameWithoutExtension(DataPaths.AppContentFUXRealmListPath)) as TextAsset;
		StringReader reader = new StringReader(txtAsset.text);
		string fileName;
		
		while (!string.IsNullOrEmpty( (fileName = reader.ReadLine()) ))
		{
			string key = Path.GetFileNameWithoutExtension(fileName);
			TextAsset t = Resources.Load(key) as TextAsset;
			IDictionary<string, object> jsonMap = Json.Deserialize(t.text) as IDictionary<string, object>;
			if(jsonMap != null)
			{
				try
				{
					fuxRealmDB.AddRealmData(jsonMap);
				}
				catch (Exception e)
				{
					Debug.LogError(string.Format("Failed to setup FUX realm from file {0}: {1}", fileName, e));
				}
				
				jsonMap.Clear();
				jsonMap = null;
			}
			else
			{
				this.debug("Failed to parse file: " + fileName);
			}	
		}
	}
	
	public void ClearFUXRealmDatabase()
	{
		// Clearing and dropping the reference lets LoadFUXRealmDatabase build a fresh database
		// later.
		if(null != fuxRealmDB)
		{
			fuxRealmDB.Clear();
			fuxRealmDB = null;
		}
	}
	
	private void BuildQuestNodeDependencies()
	{
		// Links each quest node forward to the nodes that require it.
		var linkedNodes = this.TemplateDatabase.LookupAllQuestNodes();
		for (int i = 0, iCount = linkedNodes.Count; i < iCount; ++i)
		{
			var linkedNodeSource = linkedNodes[i];
			var linkedNodeRequirements = linkedNodes[i].Requirements;
			for(int j = 0, jCount = linkedNodeRequirements.Count; j < jCount; ++j)
			{
				// Battle requirements are read as NodeCompleteQuestRequirement, and the required
				// node gets a link to the node that needs it: if B requires A, A.NextNodes gains a
				// link to B.
				if (linkedNodeRequirements[j].Type() == QuestRequirementType.Battle)
				{
					var nodeCompleteReq = (linkedNodeRequirements[j]) as NodeCompleteQuestRequirement;
					nodeCompleteReq.LinkedNode.NextNodes.Add(
						new QuestNodeTemplate.QuestNodeLink(linkedNodeSource, nodeCompleteReq)
					);
				}
			}
		}
	}
	
	public bool IsGameDataFilesUpToDate()
	{
		// With downloading turned off the templates are read from the app's own folder, so no zip is needed.
		bool upToDate = !Singleton<Tweakables>.Instance.Gameplay.downloadGameContent || (NetworkManager.Instance.VersionInfo.IsGameDataVersionUpToDate(this.curGameContentVersion) && new FileInfo(this.ContentZipFilePath).Exists);
		return upToDate;
	}
	
	public void UpdateGameDataFiles()
	{
		if (Singleton<Tweakables>.Instance.Gameplay.downloadGameContent)
		{
			// The file name matches ContentZipFilePath's, so the saved zip is found by the same
			// version string.
			string url = string.Format(CONTENT_URL_PATTERN, GameConfig.CDNHost, NetworkManager.Instance.VersionInfo.GameDataContentVersion);
			// The request finishes asynchronously; the result and any retry are handled in
			// OnDownloadRequestFinished.
			HTTPRequest request = new HTTPRequest(new Uri(url), HTTPMethods.Get, OnDownloadRequestFinished);
			this.debug("Initiate content file download: " + url);
			request.Send();
		}
	}
	
	private void OnDownloadRequestFinished(HTTPRequest request, HTTPResponse response)
	{
		// Counted before the result is checked: attempts 1 and 2 retry on failure, attempt 3
		// records the error.
		++downloadAttempts;
		
		if (response == null)
		{
			Debug.LogError(System.DateTime.Now + ": Failed to receive response from server");
			if(downloadAttempts < 3)
			{
				debug("Retry Download");
				UpdateGameDataFiles();
			}
			else
			{
				gameContentDownloadError = "Unable to download file"; 
				return;
			}
		}
		else if (response.StatusCode >= 400)
		{
			// Any status of 400 or higher is handled like a missing response.
			Debug.LogError("Failed download file: " + response.StatusCode + ", " + response.Message);
			if(downloadAttempts < 3)
			{
				debug("Retry Download");
				UpdateGameDataFiles();
			}
			else
			{
				gameContentDownloadError = "Failed download file: " + response.StatusCode + ", " + response.Message;  
				return;
			}
		}
		else
		{
			try
			{
				if (!Directory.Exists(DataPaths.DownloadHomePath))
				{
					Directory.CreateDirectory(DataPaths.DownloadHomePath);
				}
				
				// An older file at the same path is removed before the new data is written.
				if (File.Exists(this.ContentZipFilePath))
				{
					this.debug("Found existing zip file, deleting it");
					File.Delete(this.ContentZipFilePath);
				}
				
				string savePath = Path.GetFullPath(this.ContentZipFilePath);
				this.debug(string.Format("Writing http response to file: {0}", savePath));
				File.WriteAllBytes(savePath, response.Data);
				
				// The version is recorded only after the write succeeds, so a failed write leaves
				// the old version and IsGameDataFilesUpToDate keeps returning false.
				DataPaths.DownloadedContentDataVersion = NetworkManager.Instance.VersionInfo.GameDataContentVersion;
				// Saved under the key Init reads on the next start.
				PlayerPrefs.SetString("CurGameContentVersion", NetworkManager.Instance.VersionInfo.GameDataContentVersion);
				this.curGameContentVersion = NetworkManager.Instance.VersionInfo.GameDataContentVersion;
			}
			catch (Exception e)
			{
				this.gameContentDownloadError = "Failed to write content zip to filesystem: " + e.Message;
				UnityEngine.Debug.LogException(e);
			}
		}
	}
	
	/// <summary>
	/// Installs a store. It loads the store's inventory as virtual goods, attaches the store to the
	/// shop database, stamps a first-seen time for timed stores, and fires StoreUpdatedEventArg.
	/// </summary>
	public void LoadStoreDefinition(StoreDefinition storeDef)
	{
		TemplateDatabase.LoadVirtualGoodStore(storeDef.inventory);
		TemplateDatabase.ShopDatabase.StoreDefinition = storeDef;

		var playersAccount = PlayerDataManager.Instance.GetAccount();
		// Only a store with a positive duration that the account hasn't seen yet is stamped with
		// the current server time.
		if(!playersAccount.HasSeenStore(storeDef.id) && storeDef.duration > 0)
		{
			playersAccount.SetStoreTimestamp(storeDef.id, ServerTime.ServerNow);
		}

		Dispatcher.FireEvent<StoreUpdatedEventArg>(this, new StoreUpdatedEventArg(storeDef));
	}
}
