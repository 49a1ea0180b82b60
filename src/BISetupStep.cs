/*
 * Once the network is ready, initializes the BI and attribution tracking managers, starts a
 * session on each, then completes immediately.
 */
using UnityEngine;
using System.Collections;

class BISetupStep : LoadStep
{
  public BISetupStep() { }

  protected override IEnumerator runInitialization()
  {
    Singleton<BIManager>.Instance.Init();
    Singleton<BIManager>.Instance.StartSession();
    AttributionTrackingManager.Instance.Init();
    AttributionTrackingManager.Instance.StartSession();
    Status = StepStatus.COMPLETE;

    yield break;
  }

  public override bool IsReadyToStart()
  {
    return initializer.State.IsNetworkReady;
  }
}
