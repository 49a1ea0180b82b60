/*
 * Builds the file-system locations the game reads bundled content from and writes downloads and
 * player data to, all derived from Unity's Application paths. Most properties nest on one another:
 * the GameData paths build on AppDataPath, and the download paths build on persistentDataPath. The
 * only stored state is the downloaded content version. Once it is set through the write-only
 * property, the template path points into the downloaded content folder instead of GameData.
 */
using UnityEngine;

public class DataPaths
{
	/// <summary>
	/// Written only through DownloadedContentDataVersion; while null or empty, template lookups
	/// stay in the bundled GameData folder.
	/// </summary>
	private static string contentVersion;
	

	static DataPaths()
	{

	}


	public static string AppDataPath
	{
		get
		{
			return Application.dataPath;
		}
	}


	public static string DownloadedContentDataVersion
	{
		set
		{
			contentVersion = value;
		}
	}


	/// <summary>
	/// Picks the streaming-content root per platform. iOS uses dataPath plus "/Raw", Android and
	/// macOS players use Application.streamingAssetsPath, and any other platform falls back to
	/// dataPath plus "/StreamingAssets".
	/// </summary>
	public static string AppContentDataPath
	{
		get
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				return string.Format("{0}/Raw", AppDataPath);
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				// Android streamingAssetsPath automatically inserts StreamingAssets
				return Application.streamingAssetsPath;
			}
			else if (Application.platform == RuntimePlatform.OSXPlayer)
			{
				return Application.streamingAssetsPath;
			}

			return string.Format("{0}/StreamingAssets", AppDataPath);
		}
	}


	public static string AppContentGameDataPath
	{
		get
		{
			return string.Format("{0}/GameData", AppDataPath);
		}
	}


	public static string AppContentTemplateDataPath
	{
		get
		{
			if (!string.IsNullOrEmpty(contentVersion))
			{
				// For example, with version "5" this gives persistentDataPath +
				// "/Downloads/Content/5/Templates".
				return string.Format("{0}/{1}/Templates", DownloadedContentHomePath, contentVersion); 
			}

			return string.Format("{0}/Templates", AppContentGameDataPath); 
		}
	}


	public static string AppContentQuestmapRealmDataPath
	{
		get
		{
			return string.Format("{0}/QuestRealms/Resources", AppContentGameDataPath);
		}
	}


	public static string AppContentFUXRealmDataPath
	{
		get
		{
			return string.Format("{0}/FUXRealms/Resources", AppContentGameDataPath);
		}
	}


	public static string AppContentFUXRealmListPath
	{
		get
		{
			return string.Format("{0}/FUXRealmList.txt", AppContentFUXRealmDataPath);
		}
	}


	public static string LanguageFileSourcesPath
	{
		get
		{
			// Unlike the other language paths, this one sits directly under Application.dataPath
			// rather than under GameData.
			return string.Format("{0}/LanguageFiles/Sources", Application.dataPath);
		}
	}


	public static string LanguageFilePath
	{
		get
		{
			return string.Format("{0}/LanguageFiles/Resources", AppContentGameDataPath);
		}
	}


	public static string ProfanityFilePath
	{
		get
		{
			return string.Format("{0}/LanguageFiles/Profanity/Resources", AppContentGameDataPath);
		}
	}



	public static string LanguageFileListPath
	{
		get
		{
			return string.Format("{0}/LanguageList.txt",LanguageFilePath);
		}
	}


	public static string ProfanityFileListPath
	{
		get
		{
			return string.Format("{0}/ProfanityList.txt", ProfanityFilePath);
		}
	}



	public static string DownloadHomePath
	{
		get
		{
			return string.Format ("{0}/Downloads", Application.persistentDataPath);
		}
	}


	public static string DownloadedContentHomePath
	{
		get
		{
			return string.Format("{0}/Content", DownloadHomePath);
		}
	}


	public static string PLAYER_IDENTITY_FILE_PATH
	{
		get
		{
			return string.Format("{0}/player.info", Application.persistentDataPath); 
		}
	}
}
