/*
 * Runs as a coroutine: it raises isWaitingForPvPRealm, rebuilds factionFilter from the three
 * faction toggles, pays the cost through a spend coroutine, then sends one FindMatch request and
 * polls it every frame while the button is disabled. A found opponent leads to TransitionToBattle.
 * Otherwise the cost is added back and the dialog is awaited before the flag drops.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GarleVel.Realm;

public partial class PvPHUDPrefabItem
{
	/// <summary>
	/// Pays the match cost, asks the server for an opponent from the selected factions and goes
	/// into battle with it. Without a match the cost is given back and the player is told.
	/// </summary>
	private IEnumerator FindAMatch()
	{
		isWaitingForPvPRealm = true;

		// Cleared first, so toggles switched off since the last search drop out; with no toggle
		// active the filter is empty.
		factionFilter.Clear();
		if (humanButtonParent.State == GUIButtonToggle.ToggleState.Active) {
			factionFilter.Add(GameData.Faction.HUMANS);
		}
		if (dwarfButtonParent.State == GUIButtonToggle.ToggleState.Active) {
			factionFilter.Add(GameData.Faction.DWARVES);
		}
		if (teguButtonParent.State == GUIButtonToggle.ToggleState.Active) {
			factionFilter.Add(GameData.Faction.TEGU);
		}

		Realm realm = PlayerDataManager.Instance.GetActiveRealm();
		// A set matchCost takes precedence over the tweakable PvP cost, and this same list is what
		// gets refunded.
		IList<GameData.ResourceCost> cost = matchCost != null ? matchCost : Singleton<Tweakables>.Instance.GetPvPMatchCost(realm, BattleTrigger.Match);
		Coroutine<bool> spend = Manager.StartCoroutine<bool>(Singleton<BaseBuildingManager>.Instance.resources.TrySpendResources(cost, new CurrencySpend(CurrencySpend.Reason.PvpBattle), false));
		yield return spend.coroutine;
		// A false spend result ends the run here, clearing the flag, before any request is sent.
		if (!spend.Value) {
			isWaitingForPvPRealm = false;
			yield break;
		}

		findMatchBtn.isEnabled = false;
		float startedTime = Time.time;
		bool showingSearching = false;

		using (FindMatch finder = new FindMatch(factionFilter, false)) {
			finder.SendToServer();
			while (!finder.IsComplete) {
				yield return null;
				// Quick answers show no searching text.
				if (!showingSearching && Time.time >= startedTime + delayBeforeShowSearching) {
					// With a delay of 2 and a start at 10.0, the labels swap on the first frame at
					// 12.0 or later; an answer at 11.5 ends the loop first.
					findMatchLabel.gameObject.SetActive(false);
					findMatchLabel_searching1.gameObject.SetActive(true);
					showingSearching = true;
				}
			}

			findMatchLabel.gameObject.SetActive(true);
			findMatchLabel_searching1.gameObject.SetActive(false);
			findMatchBtn.isEnabled = true;

			bool success = finder.response != null && finder.response.opposingRealm != null;
			// forceNoMatchFound sends even a found opponent down the refund-and-dialog path.
			success &= !Singleton<Tweakables>.Instance.Errors.forceNoMatchFound;

			if (success) {
				SceneManager.Instance.TransitionToBattle(finder.response.opposingRealm, BattleTrigger.Match, null);
			}
			else {
				Debug.LogWarning("No match found: " + finder.GetErrorMessage());
				realm.data.AddResources(cost, null);
				Coroutine<bool> ack = Manager.StartCoroutine<bool>(ErrorSystemManager.Instance.ShowAcknowledgementDialog(
					LanguageManager.TryAndGetLocString("errdialog.findmatch.fail.title"),
					LanguageManager.TryAndGetLocString(finder.UsingFiltering() ? "errdialog.findmatch.failwithfilter.msg" : "errdialog.findmatch.fail.msg"),
					LanguageManager.TryAndGetLocString("errdialog.continue.button")));
				yield return ack.coroutine;
			}
		}

		isWaitingForPvPRealm = false;
	}
}
