/*
 * Loads the quest realm database through the resource manager and sets IsQuestRealmDataReady in
 * one call, once the version, resource manager and game content template flags are set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

using GameData;

using GarleVel.Realm;
using GarleVel.Utils;

using Debug = UnityEngine.Debug;

internal class QuestRealmDataLoadStep : LoadStep {
	public QuestRealmDataLoadStep() { }

	protected override IEnumerator runInitialization() {
		ResourceManager rMgr = ResourceManager.Instance;

		rMgr.LoadQuestRealmDatabase();
		initializer.State.IsQuestRealmDataReady = true;

		Status = StepStatus.COMPLETE;
		yield break;
	}

	public override bool IsReadyToStart() {
		return initializer.State.IsVersionLoaded && 
			initializer.State.IsResourceManagerReady && 
			initializer.State.IsGameContentTemplatesReady;
	}
}
