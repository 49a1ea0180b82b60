/*
 * Checks network access and fetches game version info, which other steps wait on. It first
 * downloads from the configured network test URL, then fails if HasInternet is false or a
 * tweakable forces failure. Otherwise it sets IsNetworkReady, sends a version request and stores
 * the version info and CDN host ID. Each failure shows the connection error dialog and sets
 * FAILED, which halts the initializer.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

using GarleVel.Player;

internal class NetworkSetupStep : LoadStep
{
    public NetworkSetupStep() { }

    protected override IEnumerator runInitialization()
    {
        NetworkManager.Instance.Init();

        // Preflight check
        Stopwatch watch = Stopwatch.StartNew();
        using (FileDownloader networkTest = new FileDownloader("http://" + GameConfig.GetNetworkTestURL(), 5.0))
        {
            yield return networkTest.Download();
        }

        if (Singleton<Tweakables>.Instance.Errors.forceNetworkFailOnStartup ||
            !NetworkManager.Instance.HasInternet())
        {
            Debug.Log("Network access has failed");
            Singleton<ErrorSystemManager>.Instance.ShowConnectionErrorDialog();
            Status = StepStatus.FAILED;
            yield break;
        }
        else
        {
            // Now that we can communicate with the server here, we need to get the current versions
            initializer.State.IsNetworkReady = true;

            // IsNetworkReady is already true if this request fails, while IsVersionLoaded is set
            // only after it succeeds.
            using (GameVersionRequest request = new GameVersionRequest())
            {
                request.SendToServer();
                while (!request.IsComplete)
                {
                    yield return null;
                }

                bool success = request.response != null && request.response.success;

                // The forceVersionLoadFailure tweakable sends a successful response down the
                // failure branch.
                if (success && !Singleton<Tweakables>.Instance.Errors.forceVersionLoadFailure)
                {
                    NetworkManager.Instance.VersionInfo = request.response.versionInfo;
                    GameConfig.CdnHostID = request.response.cdnID;
                }
                else
                {
                    // Logs details from the response if there is one, else from the error; the
                    // dialog and FAILED follow in all three cases.
                    if (request.response != null)
                    {
                        Debug.LogError("Failed to load version data and time from server: " + request.response.statusCode + " - " + request.response.errorMessage + " - errno:" + request.response.errorCode);
                    }
                    else if (request.error != null)
                    {
                        Debug.LogError("Failed to load version data and time from server: " + request.error.statusCode + " - " + request.error.message + " - errno:" + request.error.errorCode);
                    }
                    else
                    {
                        Debug.LogError("Game version request returned null");
                    }

                    Singleton<ErrorSystemManager>.Instance.ShowConnectionErrorDialog();
                    Status = StepStatus.FAILED;
                    yield break;
                }
            }

            initializer.State.IsVersionLoaded = true;
        }

        Status = StepStatus.COMPLETE;
    }

    /// <summary>
    /// Has no prerequisites, because this step supplies the network and version flags that others
    /// wait on.
    /// </summary>
    public override bool IsReadyToStart()
    {
        return true;
    }
}
