/*
 * Sets up the combat bar when it is shown and starts the search for the next match from it. Show
 * turns on the warband bar and decides whether the next-realm button is visible and enabled, based
 * on the FUX flags, the battle type, what the PvP match costs and what the player holds. It also
 * re-reads the localized dialog strings. StartFindNextMatch aborts the current combat and runs
 * either the battlegrounds search coroutine or the PvP search coroutine on the parent
 * BattleViewHUDManager. The faction filter is rebuilt from player prefs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GarleVel;
using GarleVel.Realm;
using UnityEngine;

public partial class CombatBarHUDPrefabItem : HUDPrefabItem
{
	public GameObject warbandBar;

	public ELNERO_UIButton nextRealmButton;

	public ELNERO_UILabel matchCostLabel;

	/// <summary>
	/// Factions whose saved filter toggle is Active; LoadFactionFiltersFromPlayerPrefs rebuilds
	/// this list.
	/// </summary>
	private ELNERO_List<GameData.Faction> factionFilter = new ELNERO_List<GameData.Faction>(4);

	public float delayBeforeShowMatchingProgress = 2f;

	private string findMatchProgressTitle;

	private string findMatchProgressMessage;

	private string findMatchFailTitle;

	private string findMatchFailWithFilterMessage;

	private string findMatchFailMessage;

	private string continueButtonText;

	private ELNERO_List<BattleViewHUDManager.Panels> panelsToReshowOnFail = new ELNERO_List<BattleViewHUDManager.Panels>();

	/// <summary>
	/// While set, StartFindNextMatch returns at once, so a second search cannot be started on top
	/// of the first.
	/// </summary>
	private bool isWaitingForPvPRealm;

	private BattleViewHUDManager _hudManager;

	public override void Show()
	{
		base.Show();
		warbandBar.SetActive(value: true);
		Singleton<GUIWarbandBattlebar>.Instance.Realign();
		// When no FUXManager exists this check fails, so the button falls through to the
		// battle-type rules below.
		if (Singleton<FUXManager>.Exists() && !Singleton<FUXManager>.Instance.FUX_ShowNextBattleBtn)
		{
			NGUITools.SetActive(nextRealmButton.gameObject, state: false);
		}
		else
		{
			// The button is shown only for real PvP or battlegrounds battles that were not started
			// from the leaderboard.
			if ((Singleton<BattleManager>.Instance.IsRealPVPBattle || Singleton<BattleManager>.Instance.IsBattlegroundsBattle) && SceneManager.Instance.BattleTrigger != BattleTrigger.Leaderboard)
			{
				NGUITools.SetActive(nextRealmButton.gameObject, state: true);
				IList<GameData.ResourceCost> pvPMatchCost = Singleton<Tweakables>.Instance.GetPvPMatchCost(PlayerDataManager.Instance.GetActiveRealm());
				if (pvPMatchCost != null && pvPMatchCost.Count > 0)
				{
					GameData.ResourceCost cost = pvPMatchCost[0];
					GameData.ResourceCost price = new GameData.ResourceCost(GameData.ResourceCurrency.CRYSTAL, Singleton<Tweakables>.Instance.GetCrystalsForResource(cost.cost));
					// The button is disabled only when the player can pay neither the resource
					// cost itself nor its crystal equivalent. If the cost list is null or empty,
					// isEnabled keeps whatever value it had before.
					if (!Singleton<BaseBuildingManager>.Instance.resources.HasResourcesAvailable(cost) && !Singleton<BaseBuildingManager>.Instance.resources.HasResourcesAvailable(price))
					{
						nextRealmButton.isEnabled = false;
					}
					else
					{
						nextRealmButton.isEnabled = true;
					}
				}
			}
			else
			{
				NGUITools.SetActive(nextRealmButton.gameObject, state: false);
			}
		}
		if (matchCostLabel != null)
		{
			matchCostLabel.text = Singleton<Tweakables>.Instance.GetPvPMatchCost(PlayerDataManager.Instance.GetActiveRealm())[0].cost.ToString();
		}
		// These strings are looked up again on every Show.
		findMatchProgressTitle = LanguageManager.TryAndGetLocString("errdialog.findmatch.inprogress.title");
		findMatchProgressMessage = LanguageManager.TryAndGetLocString("errdialog.findmatch.inprogress.title");
		findMatchFailTitle = LanguageManager.TryAndGetLocString("errdialog.findmatch.fail.title");
		findMatchFailWithFilterMessage = LanguageManager.TryAndGetLocString("errdialog.findmatch.failwithfilter.msg");
		findMatchFailMessage = LanguageManager.TryAndGetLocString("errdialog.findmatch.fail.msg");
		continueButtonText = LanguageManager.TryAndGetLocString("errdialog.continue.button");
	}

	/// <summary>
	/// Finds the BattleViewHUDManager up the parent hierarchy on first use and caches it. If none
	/// is found, the field stays null and the search runs again on the next access.
	/// </summary>
	private BattleViewHUDManager hudManager
	{
		get
		{
			if (_hudManager == null)
			{
				_hudManager = GameObjectExtensions.GetComponentInParents<BattleViewHUDManager>(base.gameObject);
			}
			return _hudManager;
		}
	}

	public void StartFindNextMatch()
	{
		if (!isWaitingForPvPRealm && !(hudManager == null))
		{
			Singleton<BattleManager>.Instance.AbortCombat();
			BattleTrigger bt = Singleton<BattleManager>.Instance.BattleTrigger;
			// A default or None trigger is treated as Match, so it takes the PvP path below.
			if (bt == default(BattleTrigger) || bt == BattleTrigger.None)
			{
				bt = BattleTrigger.Match;
			}
			if (bt == BattleTrigger.BattleGrounds)
			{
				// The coroutine runs on the HUD manager, so its lifetime follows that object and
				// not this item.
				hudManager.StartCoroutine(FindNextBGMatch());
			}
			else
			{
				hudManager.StartCoroutine(FindNextPvPMatch());
			}
		}
	}

	private void LoadFactionFiltersFromPlayerPrefs()
	{
		// Clearing first keeps repeated loads from adding duplicate factions.
		factionFilter.Clear();
		// A missing pref defaults to "Active", so a player with no saved filters gets all three
		// factions. Enum.Parse throws if the stored string is not a ToggleState name.
		if ((GUIButtonToggle.ToggleState)Enum.Parse(typeof(GUIButtonToggle.ToggleState), GameData.PlayerPrefsKeys.GetStringWithDefault("lastbattlefilter_human", GUIButtonToggle.ToggleState.Active.ToString())) == GUIButtonToggle.ToggleState.Active)
		{
			factionFilter.Add(GameData.Faction.HUMANS);
		}
		if ((GUIButtonToggle.ToggleState)Enum.Parse(typeof(GUIButtonToggle.ToggleState), GameData.PlayerPrefsKeys.GetStringWithDefault("lastbattlefilter_dwarf", GUIButtonToggle.ToggleState.Active.ToString())) == GUIButtonToggle.ToggleState.Active)
		{
			factionFilter.Add(GameData.Faction.DWARVES);
		}
		if ((GUIButtonToggle.ToggleState)Enum.Parse(typeof(GUIButtonToggle.ToggleState), GameData.PlayerPrefsKeys.GetStringWithDefault("lastbattlefilter_tegu", GUIButtonToggle.ToggleState.Active.ToString())) == GUIButtonToggle.ToggleState.Active)
		{
			factionFilter.Add(GameData.Faction.TEGU);
		}
	}
}
