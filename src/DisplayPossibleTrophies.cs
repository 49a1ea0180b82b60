/*
 * Shows how many trophies the player stands to win or lose, plus a time bonus. Start derives the
 * win and loss amounts from both realms' levels. When the target-attack multiplier differs from 1,
 * it appends the multiplier to the labels. Update recomputes the bonus from elapsed battle time
 * every frame and touches the label only when the value changes.
 */
using UnityEngine;

public class DisplayPossibleTrophies : ELNERO_MonoBehaviour {
	public ELNERO_UILabel VictoryTrophyCount;
	public ELNERO_UILabel BonusTrophyCount;
	public ELNERO_UILabel DefeatTrophyCount;
	
	private int victorycount;
	private int losscount;
	private int bonuscount;
	
	public void Start() {
		int playerTrophyCount = (int)(Singleton<BattleManager>.Instance.PlayerRealm.data.level);
		int enemyTrophyCount = (int)(Singleton<BattleManager>.Instance.EnemyRealm.data.level);
		
		float elapsed = Singleton<BattleManager>.Instance.ElapsedTime;
		victorycount = ScoringEngine.CalculateTrophyScore((int)GameData.GameResult.win, playerTrophyCount, enemyTrophyCount);
		// The loss score is shown with its sign flipped.
		losscount = -ScoringEngine.CalculateTrophyScore((int)GameData.GameResult.lose, playerTrophyCount, enemyTrophyCount);
		bonuscount = Tweakables.GetPVPTrophySpeedBonus(elapsed, victorycount);
		
		if (Singleton<BattleManager>.Instance.IsTargetAttack &&
			Singleton<Tweakables>.Instance.tournaments.targetAttackTrophyMultiplier != 1f) {
			// Shows the unmultiplied count with the multiplier beside it, for example "25 (x2)".
			VictoryTrophyCount.text = string.Format("{0} (x{1})", victorycount, Singleton<Tweakables>.Instance.tournaments.targetAttackTrophyMultiplier);
			DefeatTrophyCount.text = string.Format("{0} (x{1})", losscount, Singleton<Tweakables>.Instance.tournaments.targetAttackTrophyMultiplier);
		}
		else {
			VictoryTrophyCount.text = victorycount.ToString();
			DefeatTrophyCount.text = losscount.ToString();
		}
		// A bonus of zero or less leaves the label empty; otherwise it reads like "+3".
		BonusTrophyCount.text = bonuscount <= 0 ? string.Empty : string.Format("+{0}", bonuscount);
	}
	
	public void Update() {
		float elapsed = Singleton<BattleManager>.Instance.ElapsedTime;
		int tmpbonus = Tweakables.GetPVPTrophySpeedBonus(elapsed, victorycount);
		if(tmpbonus != bonuscount) {
			bonuscount = tmpbonus;
			BonusTrophyCount.text = bonuscount <= 0 ? string.Empty : string.Format("+{0}", bonuscount);
			// The scale pulse plays only when a positive bonus appears or changes, not when it
			// drops to zero.
			if (bonuscount > 0) {
				BonusTrophyCount.TweenScaleUpThenDown(Singleton<Tweakables>.Instance.UI.timeBonusScaleTime, Singleton<Tweakables>.Instance.UI.timeBonusScaleAmount);
			}
		}
	}
}
