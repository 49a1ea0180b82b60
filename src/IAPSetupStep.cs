/*
 * Initializes the IAP manager and completes in the same call, once the network, version and game
 * content template flags are all set.
 */
using System.Collections;
using UnityEngine;

using Debug = UnityEngine.Debug;

using GarleVel.Player;
using GarleVel.Utils;

internal class IAPSetupStep : LoadStep {
	public IAPSetupStep() { }

	protected override IEnumerator runInitialization() {
		IAPManager.Instance.Init();
		Status = StepStatus.COMPLETE;
		yield break;
	}

	public override bool IsReadyToStart() {
		return initializer.State.IsNetworkReady && initializer.State.IsVersionLoaded && initializer.State.IsGameContentTemplatesReady;
	}
}
