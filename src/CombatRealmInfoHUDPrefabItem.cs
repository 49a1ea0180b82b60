/*
 * Battle HUD panel showing the opponent or quest header, loot progress and the damage percentage.
 * Show sets visibility from the FUX flags and the battlegrounds double-points pref. It then fills
 * the header in one of three ways: PvP or FUX battles, battlegrounds battles, or plain quests. It
 * also takes a snapshot of the lootable totals from BattleManager. Update polls BattleManager
 * every frame and rewrites a label only when its value differs from the last one written, which
 * the last* fields track. HidePointDoubler can hide the double-points badge on its own.
 */
using System.Text;
using GarleVel.Utils;
using UnityEngine;

public class CombatRealmInfoHUDPrefabItem : HUDPrefabItem
{
	public ELNERO_UILabel goldLootAvailableLabel;

	public ELNERO_UILabel ironiteLootAvailableLabel;

	public ELNERO_UILabel damagePercentageLabel;

	public GameObject DamageGO;

	public GameObject LootGO;

	public GameObject PlayerNameGO;

	public ELNERO_UILabel PlayerNameLabel;

	public GameObject PlayerRankGO;

	public ELNERO_UILabel PlayerRankLabel;

	public UISprite PlayerLevelIcon;

	public GameObject BGx2PointsGO;

	public ELNERO_UILabel BGx2PointsMultiplierLabel;

	/// <summary>
	/// Snapshot taken in Show; Update works out the available amount as this total minus what has
	/// been looted.
	/// </summary>
	public int totalGold;

	public int totalIronite;

	private int currentAvailGold;

	/// <summary>
	/// The last value written to the gold label; Update compares against it to skip reformatting
	/// unchanged text.
	/// </summary>
	private int lastAvailGold;

	private int currentEarnedGold;

	private int currentAvailIronite;

	private int lastAvailIronite;

	private int currentEarnedIronite;

	private int currentDamagePercent;

	private int lastDamagePercent;

	/// <summary>
	/// A reused builder that is emptied after each damage-label write.
	/// </summary>
	private StringBuilder builder = new StringBuilder();

	public GameObject TrophyGO;

	/// <summary>
	/// Both offsets are subtracted from DamageGO's local y. So 80 moves it down 80 units, and -170
	/// moves it up 170.
	/// </summary>
	public int DamageOffsetWhenDisplayingTrophies = 80;

	public int DamageOffsetWhenFUXMode = -170;

	/// <summary>
	/// Makes sure the damage offset is applied only once per component, even though Show can run
	/// many times.
	/// </summary>
	private bool damageOffsetSet;

	public override void Show()
	{
		base.Show();
		if (Singleton<FUXManager>.Exists() && !Singleton<FUXManager>.Instance.FUX_ShowBattlePlayerName && PlayerNameGO != null)
		{
			PlayerNameGO.SetActive(value: false);
		}
		else if (PlayerNameGO != null)
		{
			PlayerNameGO.SetActive(value: true);
		}
		if (Singleton<FUXManager>.Exists() && !Singleton<FUXManager>.Instance.FUX_ShowBattleLoot && LootGO != null)
		{
			LootGO.SetActive(value: false);
		}
		else if (LootGO != null)
		{
			LootGO.SetActive(value: true);
		}
		// The x2 badge appears only in a battlegrounds battle when the pref "bg.doublepoints_set"
		// is exactly 1.
		if (BGx2PointsGO != null && Singleton<BattleManager>.Instance.IsBattlegroundsBattle && PlayerPrefs.GetInt("bg.doublepoints_set", 0) == 1)
		{
			BGx2PointsMultiplierLabel.text = $"x{Singleton<BattlegroundsRules>.Instance.GeneralRules.BattleBoostPointMultiplier.ToString()}";
			BGx2PointsGO.SetActive(value: true);
		}
		else if (BGx2PointsGO != null)
		{
			BGx2PointsGO.SetActive(value: false);
		}
		// This branch covers PvP battles, and FUX-incomplete battles whose enemy realm is not the
		// first quest.
		if (Singleton<BattleManager>.Instance.IsPVPBattle || (Singleton<FUXManager>.Exists() && !Singleton<FUXManager>.Instance.IsComplete && !Singleton<FUXManager>.Instance.IsFirstQuest(Singleton<BattleManager>.Instance.EnemyRealm.data.id)))
		{
			PlayerRankLabel.text = Singleton<BattleManager>.Instance.EnemyRealm.data.level.ToString();
			// An empty or null player name falls back to a localized default.
			if (string.IsNullOrEmpty(Singleton<BattleManager>.Instance.EnemyRealm.data.playerName))
			{
				PlayerNameLabel.text = Localization.Get("battlehud.realminfo.defaultPlayerName");
			}
			else
			{
				PlayerNameLabel.text = Singleton<BattleManager>.Instance.EnemyRealm.data.playerName;
			}
			if (Singleton<FUXManager>.Exists() && !Singleton<FUXManager>.Instance.FUX_ShowBattleTrophy && TrophyGO != null)
			{
				TrophyGO.SetActive(value: false);
			}
			else if (TrophyGO != null)
			{
				TrophyGO.SetActive(value: true);
			}
			if (!damageOffsetSet)
			{
				if (Singleton<FUXManager>.Exists() && Singleton<FUXManager>.Instance.FUX_MoveBattleDamage && DamageGO != null)
				{
					DamageGO.transform.localPosition -= Vector3.up * DamageOffsetWhenFUXMode;
				}
				else if (DamageGO != null)
				{
					DamageGO.transform.localPosition -= Vector3.up * DamageOffsetWhenDisplayingTrophies;
				}
				damageOffsetSet = true;
			}
		}
		else if (Singleton<BattleManager>.Instance.IsBattlegroundsBattle)
		{
			PlayerRankLabel.text = string.Empty;
			GameData.BattlegroundsTileInstance tileInstance = Singleton<BattleManager>.Instance.BattlegroundsCombatData.TileInstance;
			// The fallback format "{0} {1}" gives the zone name followed by the region name.
			string battleDialogTitle = LanguageManager.TryAndGetLocString("battlegrounds.battleDialog.title", "{0} {1}");
			string zoneName = LanguageManager.TryAndGetString(tileInstance.zone);
			string regionName = LanguageManager.TryAndGetString(tileInstance.region);
			PlayerNameLabel.text = string.Format(battleDialogTitle, zoneName, regionName);
			GameData.Faction faction = Singleton<BattleManager>.Instance.EnemyRealm.faction;
			PlayerLevelIcon.spriteName = GameData.BattlegroundsHelper.GetFactionIcon(faction);
		}
		else
		{
			// In a plain quest, the rank label shows the quest difficulty and the icon is a fixed
			// sprite.
			PlayerRankLabel.text = Singleton<BattleManager>.Instance.CurrentQuestInfo.Difficulty.ToString();
			PlayerNameLabel.text = Singleton<BattleManager>.Instance.CurrentQuestInfo.Node.LocalizedTitle;
			PlayerLevelIcon.spriteName = "Bar_Xp";
		}
		totalGold = Singleton<BattleManager>.Instance.GetLootableTotal(GameData.ResourceCurrency.GOLD);
		totalIronite = Singleton<BattleManager>.Instance.GetLootableTotal(GameData.ResourceCurrency.IRONITE);
		currentAvailGold = totalGold;
		lastAvailGold = currentAvailGold;
		currentEarnedGold = 0;
		currentAvailIronite = totalIronite;
		lastAvailIronite = currentAvailIronite;
		currentEarnedIronite = 0;
		goldLootAvailableLabel.text = string.Format("{0} / {1}", Text.FormatInteger(currentEarnedGold, " "), Text.FormatInteger(totalGold, " "));
		ironiteLootAvailableLabel.text = string.Format("{0} / {1}", Text.FormatInteger(currentEarnedIronite, " "), Text.FormatInteger(totalIronite, " "));
		// The starting value is 100. Because lastDamagePercent begins at 0, the first Show writes
		// the label; later Shows write it only if the last value written differs from 100.
		currentDamagePercent = 100;
		if (currentDamagePercent != lastDamagePercent)
		{
			damagePercentageLabel.text = builder.AppendFormat("{0}{1}", currentDamagePercent.ToString(), "%").ToString();
			builder.Remove(0, builder.Length);
			lastDamagePercent = currentDamagePercent;
		}
	}

	private void Update()
	{
		// Example: totalGold 1000 with 250 looted gives available 750, and the label shows earned
		// 250 over total 1000.
		currentAvailGold = totalGold - Singleton<BattleManager>.Instance.GoldLooted;
		currentEarnedGold = Singleton<BattleManager>.Instance.GoldLooted;
		if (currentAvailGold != lastAvailGold)
		{
			goldLootAvailableLabel.text = string.Format("{0} / {1}", Text.FormatInteger(currentEarnedGold, " "), Text.FormatInteger(totalGold, " "));
			lastAvailGold = currentAvailGold;
		}
		currentAvailIronite = totalIronite - Singleton<BattleManager>.Instance.IroniteLooted;
		currentEarnedIronite = Singleton<BattleManager>.Instance.IroniteLooted;
		if (currentAvailIronite != lastAvailIronite)
		{
			ironiteLootAvailableLabel.text = string.Format("{0} / {1}", Text.FormatInteger(currentEarnedIronite, " "), Text.FormatInteger(totalIronite, " "));
			lastAvailIronite = currentAvailIronite;
		}
		// The fraction is scaled and rounded up, so 0.423 becomes 42.3 and then 43.
		currentDamagePercent = Mathf.CeilToInt(Singleton<BattleManager>.Instance.DamagePercentage * 100f);
		if (currentDamagePercent != lastDamagePercent)
		{
			damagePercentageLabel.text = builder.AppendFormat("{0}{1}", currentDamagePercent.ToString(), "%").ToString();
			builder.Remove(0, builder.Length);
			lastDamagePercent = currentDamagePercent;
		}
	}

	/// <summary>
	/// Hides only the x2 badge and leaves all other state alone.
	/// </summary>
	public void HidePointDoubler()
	{
		if (BGx2PointsGO != null)
		{
			BGx2PointsGO.SetActive(value: false);
		}
	}
}
