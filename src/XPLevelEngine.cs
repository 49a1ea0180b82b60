using GameData;
using GarleVel.Realm;
using UnityEngine;

/// <summary>
/// Realm experience and level: the total XP each level needs, the level a total reaches, the
/// rewards of a new level and the XP an attacker earns from a battle.
/// </summary>
public static class XPLevelEngine
{
	public const int MAX_LEVEL = 100;

	/// <summary>
	/// Level L needs 50 * L * (L - 1) XP in total: 100 for level 2, 300 for level 3, 4500 for
	/// level 10.
	/// </summary>
	private const int XP_STEP = 50;

	/// <summary>
	/// Every fifth level is a milestone and also rewards crystals.
	/// </summary>
	private const int MILESTONE_INTERVAL = 5;
	private const int RESOURCE_REWARD_PER_LEVEL = 100;
	private const int CRYSTAL_REWARD_PER_MILESTONE = 5;

	/// <summary>
	/// An attacker earns, per star, a base amount plus a share that grows with its own level.
	/// </summary>
	private const int BATTLE_XP_PER_STAR = 10;
	private const int BATTLE_XP_PER_STAR_PER_LEVEL = 2;

	public static int GetRequiredXPForLevel(int level)
	{
		level = Mathf.Clamp(level, 1, MAX_LEVEL + 1);
		return XP_STEP * level * (level - 1);
	}

	public static int GetLevelForXP(int xp)
	{
		int level = 1;
		while (level < MAX_LEVEL && GetRequiredXPForLevel(level + 1) <= xp) {
			level++;
		}
		return level;
	}

	public static bool IsMilestoneLevel(int level)
	{
		return level > 1 && level % MILESTONE_INTERVAL == 0;
	}

	/// <summary>
	/// Gold and ironite grow with the level; crystals come only with a milestone level.
	/// </summary>
	public static int GetResourceRewardForLevel(int level, ResourceCurrency currency)
	{
		switch (currency) {
			case ResourceCurrency.GOLD:
			case ResourceCurrency.IRONITE:
				return level * RESOURCE_REWARD_PER_LEVEL;
			case ResourceCurrency.CRYSTAL:
				return IsMilestoneLevel(level) ? (level / MILESTONE_INTERVAL) * CRYSTAL_REWARD_PER_MILESTONE : 0;
			default:
				return 0;
		}
	}

	public static int GetAttackerXPRewardForRealm(int stars, Realm attacker)
	{
		if (stars <= 0) {
			return 0;
		}
		int level = attacker != null && attacker.data != null ? attacker.data.level : 1;
		return stars * (BATTLE_XP_PER_STAR + BATTLE_XP_PER_STAR_PER_LEVEL * level);
	}
}
