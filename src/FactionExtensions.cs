using GameData;
using UnityEngine;

/// <summary>
/// Faction extension form of BattlegroundsHelper.BarColourForFaction.
/// </summary>
public static class FactionExtensions
{
	public static Color BarColourForFaction(this Faction faction)
	{
		return BattlegroundsHelper.BarColourForFaction(faction);
	}
}
