using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameData;
using GarleVel.Realm;

public partial class CombatBarHUDPrefabItem
{
	/// <summary>
	/// "Next opponent" in a PvP battle: pays the match cost, hides the battle panels while the
	/// server looks for another realm from the saved faction filters, and goes into battle with
	/// it. Without a match the cost is given back, the panels come back and the player is told.
	/// </summary>
	private IEnumerator FindNextPvPMatch()
	{
		isWaitingForPvPRealm = true;

		Realm realm = PlayerDataManager.Instance.GetActiveRealm();
		IList<ResourceCost> cost = Singleton<Tweakables>.Instance.GetPvPMatchCost(realm, BattleTrigger.Match);
		Coroutine<bool> spend = hudManager.StartCoroutine<bool>(Singleton<BaseBuildingManager>.Instance.resources.TrySpendResources(cost, new CurrencySpend(CurrencySpend.Reason.PvpBattle), false));
		yield return spend.coroutine;
		if (!spend.Value) {
			isWaitingForPvPRealm = false;
			yield break;
		}

		BattleViewHUDManager manager = hudManager;
		panelsToReshowOnFail.Clear();
		foreach (BattleViewHUDManager.Panels panel in (BattleViewHUDManager.Panels[])System.Enum.GetValues(typeof(BattleViewHUDManager.Panels))) {
			if (panel == BattleViewHUDManager.Panels.None) {
				continue;
			}
			HUDPrefabItem panelItem = manager.FindPanel(panel);
			if (panelItem != null && panelItem.gameObject.activeInHierarchy) {
				panelsToReshowOnFail.Add(panel);
			}
			manager.Transition(panel, BattleViewHUDManager.PanelActions.Hide);
		}

		LoadFactionFiltersFromPlayerPrefs();
		float startedTime = Time.time;
		bool showingProgress = false;

		using (FindMatch finder = new FindMatch(factionFilter, false)) {
			finder.SendToServer();
			while (!finder.IsComplete) {
				yield return null;
				if (!showingProgress && Time.time >= startedTime + delayBeforeShowMatchingProgress) {
					ErrorSystemManager.Instance.ShowInProgressDialog(findMatchProgressTitle, findMatchProgressMessage, false);
					showingProgress = true;
				}
			}

			if (showingProgress) {
				ErrorSystemManager.Instance.HideInProgressDialog();
			}

			bool success = finder.response != null && finder.response.opposingRealm != null;
			success &= !Singleton<Tweakables>.Instance.Errors.forceNoMatchFound;

			if (success) {
				SceneManager.Instance.TransitionToBattle(finder.response.opposingRealm, BattleTrigger.Match, null);
			}
			else {
				Debug.LogWarning("No next match found: " + finder.GetErrorMessage());
				realm.data.AddResources(cost, null);
				for (int i = 0; i < panelsToReshowOnFail.Count; i++) {
					manager.Transition(panelsToReshowOnFail[i], BattleViewHUDManager.PanelActions.Show);
				}
				panelsToReshowOnFail.Clear();

				Coroutine<bool> ack = manager.StartCoroutine<bool>(ErrorSystemManager.Instance.ShowAcknowledgementDialog(
					findMatchFailTitle,
					finder.UsingFiltering() ? findMatchFailWithFilterMessage : findMatchFailMessage,
					continueButtonText));
				yield return ack.coroutine;
			}
		}

		isWaitingForPvPRealm = false;
	}

	/// <summary>
	/// "Next opponent" in a battlegrounds battle: pays the battlegrounds cost and asks for another
	/// realm of the opposing faction on the same tile, mapped to that faction and the tile's
	/// terrain. On failure the cost is given back.
	/// </summary>
	private IEnumerator FindNextBGMatch()
	{
		isWaitingForPvPRealm = true;

		BattlegroundsCombatData combatInstance = Singleton<BattleManager>.Instance.BattlegroundsCombatData;
		Realm realm = PlayerDataManager.Instance.GetActiveRealm();
		IList<ResourceCost> cost = Singleton<Tweakables>.Instance.GetPvPMatchCost(realm, BattleTrigger.BattleGrounds);
		Coroutine<bool> spend = hudManager.StartCoroutine<bool>(Singleton<BaseBuildingManager>.Instance.resources.TrySpendResources(cost, new CurrencySpend(CurrencySpend.Reason.BGBattle), false));
		yield return spend.coroutine;
		if (!spend.Value) {
			isWaitingForPvPRealm = false;
			yield break;
		}

		Faction playerFaction = PlayerDataManager.Instance.GetAccount().bgFaction;
		// The opponent is whichever of the battle's two factions is not the player's.
		Faction targetFaction = combatInstance.Factions[0] == playerFaction ? combatInstance.Factions[1] : combatInstance.Factions[0];
		float startedTime = Time.time;
		bool showingProgress = false;

		using (BattlegroundsAttackRequest request = new BattlegroundsAttackRequest(combatInstance, targetFaction, PlayerDataManager.Instance.GetAccount().bgDifficulty, false)) {
			request.SendToServer();
			while (!request.IsComplete) {
				if (!showingProgress && Time.time >= startedTime + delayBeforeShowMatchingProgress) {
					ErrorSystemManager.Instance.ShowInProgressDialog(findMatchProgressTitle, findMatchProgressMessage, false);
					showingProgress = true;
				}
				yield return null;
			}

			if (request.response == null || !request.response.success) {
				Debug.LogError("Next battlegrounds match failed: " + request.GetErrorMessage());
				if (showingProgress) {
					ErrorSystemManager.Instance.HideInProgressDialog();
				}
				realm.data.AddResources(cost, null);

				Coroutine<bool> ack = hudManager.StartCoroutine<bool>(ErrorSystemManager.Instance.ShowAcknowledgementDialog(
					findMatchFailTitle, findMatchFailMessage, continueButtonText));
				yield return ack.coroutine;
			}
			else {
				// The progress dialog stays up through the scene change.
				RealmInstance opposing = request.response.opposingRealm;
				RealmInstance asTarget = opposing.MapToNewFactionForBattlegrounds(targetFaction);
				asTarget.originalRealmId = opposing.id;
				asTarget.templateId = BattlegroundsHelper.GetRealmTemplateIdForTileType(combatInstance.TileInstance.terrain, targetFaction);

				Realm targetRealm = new Realm();
				targetRealm.initialize(asTarget);

				SceneManager.Instance.TransitionToBattle(targetRealm, BattleTrigger.BattleGrounds, combatInstance);
			}
		}

		isWaitingForPvPRealm = false;
	}
}
