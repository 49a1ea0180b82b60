/*
 * Shows one realm's info panel during a replay: rank, a default player name, loot totals and a
 * damage percentage. When a target realm is set, Show derives the rank from its XP, then fills the
 * labels. Update rewrites a label only when its value differs from the one last written, using the
 * last* fields as a cache so unchanged labels are not rewritten each frame.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using GarleVel.Utils;

public class ReplayRealmInfoHUDItem : HUDPrefabItem
{
	public ELNERO_UILabel	goldLootAvailableLabel;
	public ELNERO_UILabel	ironiteLootAvailableLabel;
	public ELNERO_UILabel	damagePercentageLabel;
	public GameObject DamageGO;
	public GameObject LootGO;
	public GameObject PlayerNameGO;
	public UILabel PlayerNameLabel;
	public GameObject PlayerRankGO;
	public int totalGold;
	public int totalIronite;
	int currentAvailGold;
	int lastAvailGold;
	int currentAvailIronite;
	int lastAvailIronite;
	int currentDamagePercent;
	int lastDamagePercent;
	public GameObject			TrophyGO;
	StringBuilder builder = new StringBuilder();
	public int DamageOffsetWhenDisplayingTrophies = 80;
	
	public GarleVel.Realm.Realm targetRealm;
	
	public override void Show ()
	{
		base.Show ();
		if(targetRealm != null)
		{
			PlayerRankGO.SetActive (true);
			foreach(UILabel level in PlayerRankGO.GetComponentsInChildren<UILabel>())
			{
				level.text = XPLevelEngine.GetLevelForXP(targetRealm.GetXP()).ToString();
			}
			foreach(UILabel labels in PlayerNameLabel.GetComponentsInChildren<UILabel>())
				labels.text = Localization.Get("battlehud.realminfo.defaultPlayerName");
			TrophyGO.SetActive (true);
			// Moves the damage panel down by DamageOffsetWhenDisplayingTrophies, relative to its
			// current position.
			DamageGO.transform.localPosition -= Vector3.up * DamageOffsetWhenDisplayingTrophies;
		}
		// Loot totals are set to fixed values and written here, and the last* copies are set to
		// match so Update does not rewrite them.
		totalGold = 99999;
		totalIronite = 99999;
		currentAvailGold = totalGold;
		lastAvailGold = currentAvailGold;
		currentAvailIronite = totalIronite;
		lastAvailIronite = currentAvailIronite;
		goldLootAvailableLabel.text = Text.FormatInteger(totalGold, " ");
		ironiteLootAvailableLabel.text = Text.FormatInteger(totalIronite, " ");
		currentDamagePercent = 100;
		// lastDamagePercent starts at 0, so the first Show writes "100%"; the builder is emptied
		// after each use so its text does not build up.
		if (currentDamagePercent != lastDamagePercent)
		{
			damagePercentageLabel.text = builder.AppendFormat("{0}{1}", currentDamagePercent.ToString(), "%").ToString();
			builder.Remove(0,builder.Length);
			lastDamagePercent = currentDamagePercent;
		}
	}
	
	private void Update ()
	{
		currentAvailGold = totalGold;
		if (currentAvailGold != lastAvailGold)
		{
			
			goldLootAvailableLabel.text = Text.FormatInteger(currentAvailGold, " ");
			lastAvailGold = currentAvailGold;
		}
		
		currentAvailIronite = totalIronite;
		if (currentAvailIronite != lastAvailIronite)
		{
			ironiteLootAvailableLabel.text = Text.FormatInteger(currentAvailIronite, " ");
			lastAvailIronite = currentAvailIronite;
		}
		
		// CeilToInt(0f) is 0, so after Show's 100 the next Update writes "0%" once and later
		// frames skip the write.
		currentDamagePercent = Mathf.CeilToInt(0f);
		
		if (currentDamagePercent != lastDamagePercent)
		{
			damagePercentageLabel.text = builder.AppendFormat("{0}{1}", currentDamagePercent.ToString(), "%").ToString();
			builder.Remove(0,builder.Length);
			lastDamagePercent = currentDamagePercent;
		}
	}
	
	
}
