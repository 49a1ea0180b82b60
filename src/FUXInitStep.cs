/*
 * Preloads and verifies the FUX stages when a FUX manager exists and then sets IsFUXReady; the
 * step completes either way and has no prerequisites.
 */
using System.Collections;
using UnityEngine;

using Debug = UnityEngine.Debug;

using GarleVel.Player;
using GarleVel.Utils;

internal class FUXInitStep : LoadStep {
	public FUXInitStep() { }

	protected override IEnumerator runInitialization() {
		if(FUXManager.Exists()) {
			FUXManager.Instance.PreloadAndVerifyFUXStages();
			initializer.State.IsFUXReady = true;
		}
		Status = StepStatus.COMPLETE;
		yield break;
	}

	public override bool IsReadyToStart() {
		return true;
	}
}
