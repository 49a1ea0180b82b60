using UnityEngine;

/// <summary>
/// Trophies of a PvP battle, from the stars won and the two realms' levels. A win is worth more
/// against a stronger realm; a lost battle (no star) gives the trophies at stake, which are more
/// when the loss is to a weaker realm. The result is never negative: callers negate a loss.
/// </summary>
public static class ScoringEngine
{
	private const int BASE_WIN_TROPHIES = 10;
	private const int BASE_LOSS_TROPHIES = 5;
	private const int MIN_TROPHIES = 1;
	private const int MAX_TROPHIES = 30;
	private const int MAX_STARS = 3;

	public static int CalculateTrophyScore(int stars, int attackerLevel, int defenderLevel, bool isTargetAttack = false)
	{
		int score;
		if (stars > 0) {
			int full = Mathf.Clamp(BASE_WIN_TROPHIES + (defenderLevel - attackerLevel), MIN_TROPHIES, MAX_TROPHIES);
			score = Mathf.Max(MIN_TROPHIES, Mathf.RoundToInt(full * Mathf.Min(stars, MAX_STARS) / (float)MAX_STARS));
		} else {
			score = Mathf.Clamp(BASE_LOSS_TROPHIES + (attackerLevel - defenderLevel), MIN_TROPHIES, MAX_TROPHIES);
		}
		if (isTargetAttack) {
			score = Mathf.RoundToInt(score * Singleton<Tweakables>.Instance.tournaments.targetAttackTrophyMultiplier);
		}
		return score;
	}
}
