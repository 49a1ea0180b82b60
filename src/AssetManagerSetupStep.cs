/*
 * Builds AssetManager's bundle and prefab lookup tables while the game loads. After
 * AssetManager.Init, it compares the content version saved in PlayerPrefs with NetworkManager's
 * current version. If they match, it reuses the cached manifest texts. Otherwise it clears Unity's
 * bundle cache and downloads the manifests again. A v2 manifest is parsed into bundle sizes and a
 * collection-to-bundle map; if the v2 download fails, it fetches a v1 bundle list plus one
 * manifest per bundle instead. Any failed download shows the connection error dialog, marks the
 * step FAILED and stops before the version is saved, so the next run downloads everything again.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Text;
using System.Collections.Generic;
using System.IO;

public class AssetManagerSetupStep : LoadStep
{
  /// <summary>
  /// PlayerPrefs keys for the cached state. All three must exist for the cached manifests to be
  /// reused; if any one is missing, the cache is cleaned and everything is downloaded again.
  /// </summary>
  private const string LastVersionPrefsKey = "AssetManager.LastVersion";
  private const string AssetManifestKey = "AssetManager.AssetManifest";
  private const string PrefabManifestKey = "AssetManager.PrefabManifest";

  public AssetManagerSetupStep()
  {
  }

  protected override IEnumerator runInitialization()
  {
    AssetManager.Instance.Init();
    // True when manifests must come from the server. The same flag later decides whether the
    // prefab manifest is downloaded or read from PlayerPrefs.
    bool downloadManifest = false;
    //If the savedVals exist, we do not need to redownload the manifest
    if (PlayerPrefs.HasKey(LastVersionPrefsKey) && PlayerPrefs.HasKey(AssetManifestKey) && PlayerPrefs.HasKey(PrefabManifestKey))
    {
      int lastversion = PlayerPrefs.GetInt(LastVersionPrefsKey);
      int current = NetworkManager.Instance.VersionInfo.ContentVersionInt;
      //if the versions don't match, redownload the manifest to see if we need to redownload the assets. 
      if (lastversion != current)
      {
        // Clearing Unity's bundle cache drops bundles cached under the previous content version.
        Caching.CleanCache();
        downloadManifest = true;
      }
    }
    else
    {
      // First run, or a key is missing: the cache is cleared and both manifests are fetched.
      Caching.CleanCache();
      downloadManifest = true;
    }

    string manifestText = string.Empty;

    bool v2AssetManifest = false;
    Dictionary<string, int> bundles = new Dictionary<string, int>();
    Dictionary<string, string> collectiontobundle = new Dictionary<string, string>();
    // We check for a V2 manifest first. If we fail to download it, we fall back to V1 manifest.
    if (downloadManifest)
    {
      using (IFileDownloader downloader = FileDownloader.CreateDownloader(AssetManager.BundleListName_v2, 10))
      {
        Coroutine<bool> requestResult = this.StartCoroutine<bool>(downloader.Download());
        yield return requestResult.coroutine;

        // If the download fails, manifestText stays empty. The parse loop below then reads no
        // lines, and the v1 fallback runs.
        v2AssetManifest = requestResult.Value;
        
        if (v2AssetManifest)
        {
          manifestText = downloader.Data;
          
        }
      }
    }
    else
    {
      // Text under this key is always in v2 format, because it is written only when
      // v2AssetManifest is true.
      manifestText = PlayerPrefs.GetString(AssetManifestKey);
      v2AssetManifest = true;
    }
    using (StringReader reader = new StringReader(manifestText))
    {
      int linenum = 0;
      // Each v2 line has the form name,size:collection,collection. For example,
      // bundleA,3:coll1,coll2 sets bundles[bundleA] to 3 and maps both coll1 and coll2 to bundleA.
      for (string currentLine = reader.ReadLine(); currentLine != null; currentLine = reader.ReadLine())
      {
        if (currentLine == string.Empty)
        {
          continue;
        }
        int bundleSize = 0;
        string[] splitOnColon = currentLine.Split(':');
        // A line with no colon, or with more than one, is logged and skipped.
        if (splitOnColon.Length != 2)
        {
          Debug.LogError(string.Format("Invalid line in v2 asset bundle manifest file (type 1) on line {0}",linenum));
          continue;
        }
        string[] splitFirstPart = splitOnColon[0].Split(',');

        // The part before the colon must hold exactly a name and a size. A size that doesn't parse
        // leaves bundleSize at 0.
        if (splitFirstPart.Length != 2)
        {
          Debug.LogError(string.Format("Invalid line in v2 asset bundle manifest file (type 2) on line {0}", linenum));
          continue;
        }
        string bundleName = splitFirstPart[0];
        int.TryParse(splitFirstPart[1],out bundleSize);
        string[] collections = splitOnColon[1].Split(',');
        // Indexer assignment means a later line for the same bundle or collection overwrites the
        // earlier entry.
        bundles[bundleName] = bundleSize;
        for(int i = 0; i < collections.Length; i++)
        {
          collectiontobundle[collections[i]] = bundleName;
        }
        // Only lines that pass both checks advance this counter; empty and rejected lines do not.
        linenum++;
      }

    }

    //This is the backup in case the v2 manifest fails. We should have the option to go back to this.
    if (!v2AssetManifest)
    {
      Debug.LogWarning("No v2 manifest found, attempting v1");
      // v1 format: a plain list of bundle names. Each bundle has its own manifest file under
      // AssetBasePath that lists its collections.
      using (IFileDownloader downloader = FileDownloader.CreateDownloader(AssetManager.BundleListName, 10))
      {
        Coroutine<bool> requestResult = this.StartCoroutine<bool>(downloader.Download());
        yield return requestResult.coroutine;

        if(!requestResult.Value)
        {
          Debug.LogError("Download Failed: " + downloader.StatusCode + "/" + downloader.ErrorMessage);
          BIManager.LogClientError(this, GameClientErrorEventArgs.ErrorType.AMBundleListDLFailure, downloader.StatusCode + "/" + downloader.ErrorMessage);
          TryAgainLater();
          // Returning here means the partly filled dictionaries are never passed on, so
          // AssetManager receives no bundle data from this run.
          yield break;
        }

        using (StringReader reader = new StringReader(downloader.Data))
        {
          for (string currentLine = reader.ReadLine(); currentLine != null; currentLine = reader.ReadLine())
          {
            if (string.IsNullOrEmpty(currentLine))
            {
              continue;
            }

            // For a list line units, the file fetched is AssetBasePath/units_manifest.txt.
            string maniftestFileName = currentLine + "_manifest.txt";
            string manifestloc = AssetManager.AssetBasePath + "/" + maniftestFileName;

            using (IFileDownloader wwwmanifest = FileDownloader.CreateDownloader(manifestloc, 10))
            {
              Coroutine<bool> wwwResult = this.StartCoroutine<bool>(wwwmanifest.Download());
              yield return wwwResult.coroutine;

              if (!wwwResult.Value)
              {
                Debug.LogError("Download Failed: " + wwwmanifest.StatusCode + "/" + wwwmanifest.ErrorMessage);
                BIManager.LogClientError(this, GameClientErrorEventArgs.ErrorType.AMManifestDLFailure, wwwmanifest.StatusCode + "/" + wwwmanifest.ErrorMessage + ": " + maniftestFileName);
                TryAgainLater();
                yield break;
              }

              using (StringReader manifestReader = new StringReader(wwwmanifest.Data))
              {
                // No version to read, use 0
                int version = 0;
                bundles[currentLine] = version;
                for (string manifestLine = manifestReader.ReadLine(); manifestLine != null; manifestLine = manifestReader.ReadLine())
                {
                  if (!string.IsNullOrEmpty(manifestLine))
                  {
                    // Each non-empty line of the per-bundle manifest is a collection name, mapped
                    // to the bundle named on the current list line.
                    collectiontobundle[manifestLine] = currentLine;
                  }
                }
              }
            }
          }
        }
      }
    }
    // Both tables are handed over before the prefab manifest is fetched, so they stay set even if
    // that later download fails.
    AssetManager.Instance.SetBundleNames(bundles);
    AssetManager.Instance.SetCollectionToBundleMap(collectiontobundle);

    // In v1 fallback manifestText is still empty, so no manifest is cached and the next start
    // downloads again.
    if (v2AssetManifest)
    {
      PlayerPrefs.SetString(AssetManifestKey, manifestText);
    }
    else
    {
      PlayerPrefs.DeleteKey(AssetManifestKey);
    }

    {
      TaskPerformanceLog loadLog = LoadPerformanceLogger.StartTask("Asset Manager - Predownload prefabs");

      string prefabManifestText = string.Empty;
      // Uses the same cached-or-download decision as the bundle manifest, but prefabs have no
      // fallback source.
      if (downloadManifest)
      {
        using (IFileDownloader downloader = FileDownloader.CreateDownloader(AssetManager.PrefabListName, 10))
        {
          Coroutine<bool> requestResult = this.StartCoroutine<bool>(downloader.Download());
          yield return requestResult.coroutine;

          if (!requestResult.Value)
          {
            Debug.LogError("Download Failed: " + downloader.StatusCode + "/" + downloader.ErrorMessage);
            BIManager.LogClientError(this, GameClientErrorEventArgs.ErrorType.AMBundleListDLFailure, downloader.StatusCode + "/" + downloader.ErrorMessage);
            TryAgainLater();
            yield break;
          }

          prefabManifestText = downloader.Data;
        }
      }
      else
      {
        prefabManifestText = PlayerPrefs.GetString(PrefabManifestKey);
      }
      using (StringReader reader = new StringReader(prefabManifestText))
      {
        Dictionary<string, string> prefabNameToPath = new Dictionary<string, string>();

        for (string currentLine = reader.ReadLine(); currentLine != null; currentLine = reader.ReadLine())
        {
          if (string.IsNullOrEmpty(currentLine))
          {
            continue;
          }

          // For a line made of Tower followed by PlatformSuffix, the key becomes Tower and the
          // path AssetBasePath/Tower plus the suffix plus .unity3d. Replace removes every
          // occurrence of the suffix from the key.
          string path = AssetManager.AssetBasePath + "/" + currentLine + ".unity3d";

          prefabNameToPath[currentLine.Replace(AssetManager.PlatformSuffix, string.Empty)] = path;
        }

        AssetManager.Instance.SetBundledPrefabData(prefabNameToPath);


        LoadPerformanceLogger.StopTask(loadLog);
      }

      // This text is reused on a later start only while the saved content version still matches.
      PlayerPrefs.SetString(PrefabManifestKey, prefabManifestText);
    }

    // The new version is saved only after all downloads succeed.
    PlayerPrefs.SetInt(LastVersionPrefsKey, NetworkManager.Instance.VersionInfo.ContentVersionInt);

    Status = StepStatus.COMPLETE;

    yield break;
  }

  /// <summary>
  /// Reports ready unconditionally, even though runInitialization reads NetworkManager's version
  /// info.
  /// </summary>
  public override bool IsReadyToStart()
  {
    return true;
  }

  /// <summary>
  /// Every failure path calls this and then leaves the coroutine, so the saved content version is
  /// not updated.
  /// </summary>
  private void TryAgainLater()
  {
    Singleton<ErrorSystemManager>.Instance.ShowConnectionErrorDialog();
    Status = StepStatus.FAILED;
  }
}
