/*
 * Shows a leaderboard help dialog with two tabs, info and prizes. Start opens the prizes tab when
 * a tournament exists that is running or has not yet started, and otherwise opens the info tab.
 * Each Show method disables the button of the tab it opens, enables the other one and swaps which
 * container is visible. Prize cards are built once from the active tournament's reward tiers. The
 * back button swaps this panel for the leaderboard panel.
 */
using System.Collections.Generic;
using System;

using UnityEngine;

public class LeaderboardInfoDialog : HUDPrefabItem {
	public ELNERO_UIButton infoTabButton;
	public ELNERO_UIButton prizesTabButton;

	public GameObject infoContainer;
	public GameObject prizesContainer;

	// Member's that's only for the info tab
	public InfoTabMembers infoTabMembers;
	// Members for prizes tab 
	public PrizeTabMembers prizeTabMembers;


	[System.Serializable]
	public class InfoTabMembers {
		public ELNERO_UILabel TouramentsHelpLabel;
		public ELNERO_UILabel RewardsHelpLabel; // translated text - "During tournaments compete to win rewards for you...."
		public ELNERO_UILabel TargetedAttackHelpLabel; // translated text - "Speical targeted attacks do...."
		public int defaultTournamentDays = 7;
	}

	[System.Serializable]
	public class PrizeTabMembers {
		public GameObject prizeCardPrototype;
		public UIGrid prizesCardGrid;
		public ELNERO_UILabel prizesUnavailableLabel;

		[HideInInspector]
		public bool isPrizesSetup = false;
	}

	void Start() {
		// A tournament counts here if it is active now or has a positive time left before it
		// starts; a finished tournament, or none at all, opens the info tab.
		if ( TournamentsManager.Instance.ActiveTournament != null && (TournamentsManager.Instance.ActiveTournament.IsActive() || TournamentsManager.Instance.ActiveTournament.GetTimeToStart().TotalSeconds > 0)) {
			ShowPrizes();
		}
		else {
			ShowInfo();
		}
	}



	public void ShowInfo() {
		infoTabButton.isEnabled = false;
		prizesTabButton.isEnabled = true;
		infoContainer.SetActive(true);
		prizesContainer.SetActive(false);
		infoTabMembers.RewardsHelpLabel.text = Localization.Get("leaderInfo.info.rewards.text");
		// The localized text is a format string whose first placeholder gets the target-attack
		// cooldown hours from the tweakables.
		infoTabMembers.TargetedAttackHelpLabel.text = string.Format(Localization.Get("leaderInfo.info.attack.text"), Singleton<Tweakables>.Instance.tournaments.targetAttackCooldownHours);
	}

	public void ShowPrizes() {
		infoTabButton.isEnabled = true;
		prizesTabButton.isEnabled = false;
		infoContainer.SetActive(false);
		prizesContainer.SetActive(true);

		// The flag is set before the null check, so the unavailable label is shown once and later
		// calls skip building cards even if a tournament appears afterwards.
		if ( !prizeTabMembers.isPrizesSetup ) {
			prizeTabMembers.isPrizesSetup = true;
			if ( TournamentsManager.Instance.ActiveTournament == null ) {
				prizeTabMembers.prizesUnavailableLabel.gameObject.SetActive(true);
				return;
			}
			IList<GameData.RewardTier> tiers = TournamentsManager.Instance.ActiveTournament.rewardRules.tiers;
			for ( int i = 0; i < tiers.Count; ++i ) {
				// Each tier gets its own clone of the prototype, parented into the grid with its
				// local transform reset, so cards appear in tier list order.
				GameObject prizeCard = UnityEngine.Object.Instantiate(prizeTabMembers.prizeCardPrototype.gameObject) as GameObject;
				GUILeaderboardPrizeCard component = prizeCard.GetComponent<GUILeaderboardPrizeCard>();
				component.SetReward(tiers[i]);
				component.transform.parent = prizeTabMembers.prizesCardGrid.transform;
				component.transform.LocalPRSReset();
				prizeCard.SetActive(true);
			}
		}
	}

	public void BackButtonClicked() {
		Manager.SwapWithNoEffects(RealmViewHUDManager.Panels.LeaderboardInfo, RealmViewHUDManager.Panels.LeaderboardPanel);
	}




}
