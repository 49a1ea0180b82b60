/*
 * Makes sure the game data files are current, downloading them if not, then loads the template
 * database; it waits until the version and the resource manager are ready. On a download or load
 * error it shows the connection dialog, sets FAILED and logs a client error. Otherwise it sets the
 * templates-ready flag and completes.
 */
using System.Collections;
using UnityEngine;

internal class TemplateDataLoadStep : LoadStep
{
	protected override IEnumerator runInitialization()
	{
		ResourceManager rMgr = ResourceManager.Instance;
		// Check version of game data binary files, download if needed
		if (rMgr.IsGameDataFilesUpToDate() == false)
		{
			rMgr.UpdateGameDataFiles();
			// Polls once per frame; a download error ends the step here instead of leaving it
			// waiting.
			while (rMgr.IsGameDataFilesUpToDate() == false)
			{
				if (rMgr.GameContentDownloadError != null)
				{
                    Singleton<ErrorSystemManager>.Instance.ShowConnectionErrorDialog();
					Status = StepStatus.FAILED;
                    BIManager.LogClientError(this, GameClientErrorEventArgs.ErrorType.ContentUnpackError, rMgr.GameContentDownloadError);
					yield break;
				}

				yield return null;
			}
		}

        rMgr.LoadTemplateDatabase();
		if (rMgr.GameContentDownloadError != null)
		{
            Singleton<ErrorSystemManager>.Instance.ShowConnectionErrorDialog();
			Status = StepStatus.FAILED;
            BIManager.LogClientError(this, GameClientErrorEventArgs.ErrorType.ContentUnpackError, rMgr.GameContentDownloadError);
			yield break;
		}

		// Mark this step is complete
        initializer.State.IsGameContentTemplatesReady = true;
		Status = StepStatus.COMPLETE;
	}

	public override bool IsReadyToStart()
	{
		return initializer.State.IsVersionLoaded && initializer.State.IsResourceManagerReady;
	}
}
