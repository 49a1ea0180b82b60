using UnityEngine;
using System.Collections;

class AppVersionCheckStep : LoadStep
{
  /// <summary>
  /// Version checking happens elsewhere; this step only waits until the version is loaded.
  /// </summary>
  public AppVersionCheckStep() { }

  protected override IEnumerator runInitialization()
  {
    // This step is completed in the Gameloader's handling of the VersionRequest.
    // Once a version is read then we move forward.

    Status = StepStatus.COMPLETE;

   yield break;
  }

  public void OnSkip()
  {
    Debug.Log("Skip button clicked.");
  }

  public override bool IsReadyToStart()
  {
    // The step stays pending until the network is ready and a version is known.
    return initializer.State.IsNetworkReady && initializer.State.IsVersionLoaded;
  }
}
