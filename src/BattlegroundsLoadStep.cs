/*
 * Loads battlegrounds data from the server as a load step. It sends a request for all update types
 * and polls it each frame. On a good response it builds an instance, stores it in the player data
 * manager and evaluates the battleground message rules. A failed request still completes the step;
 * only a failed parse of the response sets FAILED.
 */
using GameData;
using System.Collections;
using UnityEngine;

internal class BattlegroundsLoadStep : LoadStep {

	public BattlegroundsLoadStep() { }

	protected override IEnumerator runInitialization() {
		Status = StepStatus.IN_PROGRESS;
		using(BattlegroundsDataRequest request = new BattlegroundsDataRequest(new BattlegroundsDataUpdateEventArgs(BattlegroundsDataUpdateEventArgs.UpdateType.All))) {
			request.SendToServer();
			while(!request.IsComplete) {
				yield return null;
			}

			bool success = request.response != null && request.response.success;

			if(success) {
				BattlegroundsInstance bgInst = new BattlegroundsInstance();
				bool b = bgInst.LoadDataFromRequest(request);
				if(!b) {
					Status = StepStatus.FAILED;
				} else {
					PlayerDataManager.Instance.battlegrounds = bgInst;
					PlayerDataManager.Instance.BattlegroundMessages.EvaluateRules();

					Status = StepStatus.COMPLETE;
				}
			} else {
				// Battlegrounds data is secondary: a failed request is logged and the boot goes on.
				HandleServerError(request.error);
				Status = StepStatus.COMPLETE;
			}
		}
	}

	private void HandleServerError(GameServer.GameServerErrorEventArgs e) {
		Debug.LogError("BattlegroundsLoadStep error: " + e);
	}

	/// <summary>
	/// Waits for both the network and the player session, so it cannot begin before
	/// PlayerDataLoadStep has set IsSessionInitialized.
	/// </summary>
	public override bool IsReadyToStart() {
		return this.initializer.State.IsNetworkReady && this.initializer.State.IsSessionInitialized;
	}
}
