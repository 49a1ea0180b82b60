/*
 * Initializes the daily bonus manager and completes in the same call; it has no prerequisites, so
 * it begins as soon as the initializer reaches it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using GarleVel.Utils;
using Debug = UnityEngine.Debug;

public class DailyBonusSetupStep : LoadStep {

	public DailyBonusSetupStep() { }

	protected override IEnumerator runInitialization() {
		DailyBonusManager.Instance.Init();
		Status = StepStatus.COMPLETE;
		yield break;
	}

	public override bool IsReadyToStart() {
		return true;
	}
}
