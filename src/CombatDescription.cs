/*
 * Fills four stat rows from combat stats: range, damage type, target elevation and attack
 * frequency. It can also add the gain that the building's next level would bring.
 */
using System;
using GameData;
using UnityEngine;

public class CombatDescription : DescriptionBox
{
	public TargetingRules targetRules;

	public System.Collections.Generic.List<StatDataLine> combatStats;

	public void Set(CombatStats stats, bool showUpgradeValues = false, BuildingInstance building = null)
	{
		// Range is shown in tiles: a range of 30 with a grid snap size of 10 gives 3.
		float num = (float)stats.range / (float)Singleton<TileMap>.Instance.buildingGridSnapSize;
		string text = string.Empty;
		// Upgrade hints appear only below max level. For example, a next level with range 40 would
		// add ' (+1)'.
		if (showUpgradeValues && building != null && building.level != building.template.MaxLevel)
		{
			int maxLevel = building.template.MaxLevel;
			int level = Math.Min(building.level + 1, maxLevel);
			int range = building.template.getCombatStatsForLevel(level).range;
			if (range != stats.range)
			{
				float num2 = (float)range / (float)Singleton<TileMap>.Instance.buildingGridSnapSize - num;
				text = string.Format(" (+{0:0.#})", num2);
			}
		}
		// Rows are addressed by index, so combatStats needs at least four entries in this order.
		combatStats[0].Set(Localization.Get("combatStats.range"), string.Format("{0} {1}{2}", num.ToString(), Localization.Get("combatStats.tiles"), text));
		combatStats[1].Set(Localization.Get("combatStats.damageType"), LanguageManager.TryAndGetString(stats.attackType));
		combatStats[2].Set(Localization.Get("combatStats.target"), LanguageManager.TryAndGetString(stats.targetElevation));
		text = string.Empty;
		if (showUpgradeValues && building != null && building.level != building.template.MaxLevel)
		{
			int maxLevel2 = building.template.MaxLevel;
			int level = Math.Min(building.level + 1, maxLevel2);
			float attackRate = building.template.getCombatStatsForLevel(level).attackRate;
			if (attackRate != stats.attackRate)
			{
				// The shown frequency is 1/attackRate, so the hint is the difference of the two
				// inverses. An attackRate of 0.5 going to 0.4 shows 2 with ' (+0.5)'.
				float num3 = 1f / attackRate - 1f / stats.attackRate;
				text = string.Format(" (+{0:0.#})", num3);
			}
		}
		combatStats[3].Set(Localization.Get("upgradeUnitDialog.stat.attackFrequency"), string.Format("{0:0.#}{1}", 1f / stats.attackRate, text));
	}
}
