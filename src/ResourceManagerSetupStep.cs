using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Diagnostics;
using System.IO;
using GameData;
using GarleVel.Utils;
using GarleVel.Realm;

using Debug = UnityEngine.Debug;

internal class ResourceManagerSetupStep : LoadStep
{
    public ResourceManagerSetupStep() { }

    protected override IEnumerator runInitialization()
    {
        ResourceManager.Instance.Init();
        initializer.State.IsResourceManagerReady = true;

        // Does its own localization setup when the localization step has not run, and sets the
        // same flag that step sets.
        if (!LanguageManager.Exists())
        {
            LanguageManager.Instance.Init();    // This should already be complete.
            initializer.State.IsLocalizationReady = true;
        }
        LanguageManager.Instance.InitProfanityFiles();

		string[] resolutions = {"256", "512", "1024"};
		string extension = "pkm";

		// Wait until caching is enabled (must wait at least one frame)
		while (!Caching.enabled)
		{
			yield return null;
		}

		// Determine whether we are using latest version of quest map bundle
		string savedQuestMapsForVersion = PlayerPrefsKeys.GetStringWithDefault("CurQuestMapVersion", string.Empty);
		// Reads VersionInfo from the network step, even though this step says it is always ready;
		// it will throw if the version has not loaded yet.
		if (savedQuestMapsForVersion == NetworkManager.Instance.VersionInfo.ContentVersion)
		{
			Status = StepStatus.COMPLETE;
			yield break;
		}

		// Download bundle
		AssetBundle bundle = null;
		Debug.Log(ResourceManager.QuestmapBundlePath);
		Stopwatch watch = new Stopwatch();
		watch.Start();
		// A version derived from the content version is passed to LoadFromCacheOrDownload, so the
		// cache tells map versions apart; the stored content version decides whether to load at all.
		using (WWW www = WWW.LoadFromCacheOrDownload(ResourceManager.QuestmapBundlePath, NetworkManager.Instance.VersionInfo.ContentVersionInt))
		{
			yield return www;

			// Check for errors
			if (!string.IsNullOrEmpty(www.error)) {
				Status = StepStatus.FAILED;
				Debug.LogError("Error downloading quest maps: " + www.error);
                Singleton<ErrorSystemManager>.Instance.ShowDownloadFailedDialogue("LoadQuestMapBundle", www.error);
				BIManager.LogClientError(this, GameClientErrorEventArgs.ErrorType.AMBundleDLFailure, www.error + "; LoadQuestMapBundle");
                yield break;
            }

			bundle = www.assetBundle;
		}
		watch.Stop();
		Debug.Log("Downloading/loading quest maps took " + watch.ElapsedMilliseconds);

		// Create quest maps from bytes in bundle
		int questMapIndex = 0;
		// Writes 6 × 4 = 24 maps, each in 3 resolutions, making 72 files named by index 0 to 23.
		for (int p = 0; p < 6; ++p)
		{
			for (int l = 0; l < 4; ++l)
			{
				for (int r = 0; r < resolutions.Length; ++r)
				{
					string filename = string.Format("questmap_{0}_{1}.{2}", questMapIndex, resolutions[r], extension);
					string writepath = Path.Combine(Path.Combine(Application.persistentDataPath, "QuestMaps"), filename);
					string assetName = filename + ".bytes";

					// A missing asset stops the step before the version is saved, so the next
					// launch downloads the maps again.
					if (!bundle.Contains(assetName))
					{
						Singleton<ErrorSystemManager>.Instance.ShowDownloadFailedDialogue("LoadFromQuestMapBundle", assetName + " missing");
						BIManager.LogClientError(this, GameClientErrorEventArgs.ErrorType.BundleLoadFailure, "LoadFromQuestMapBundle; " + assetName + " missing");
						Status = StepStatus.FAILED;
						yield break;
					}

					TextAsset asset = bundle.LoadAsset<TextAsset>(assetName);
					byte[] bytes = asset.bytes;

					Directory.CreateDirectory(Path.GetDirectoryName(writepath));
					File.WriteAllBytes(writepath, bytes);
				}

				questMapIndex++;
			}	
		}

		// The version is saved only after every file has been written, so an interrupted run
		// retries in full.
		PlayerPrefs.SetString("CurQuestMapVersion", NetworkManager.Instance.VersionInfo.ContentVersion);

        Status = StepStatus.COMPLETE;
        bundle.Unload(true);
        yield break;
    }

    public override bool IsReadyToStart()
    {
        return true;
    }
}
