/*
 * Shows the seconds left in the battle as a formatted duration, ends combat when the clock runs
 * out, and in PvP battles pulses the label whenever the trophy speed bonus steps to a new value.
 * All work after reading the time, including the bonus check, runs only on frames where the
 * whole-second count changes.
 */
using System;
using GarleVel;
using GarleVel.Utils;
using UnityEngine;

[RequireComponent(typeof(ELNERO_UILabel))]
public class HUDBattleTimer : ELNERO_MonoBehaviour {

    private ELNERO_UILabel label;
    private Int32 currentTime;
    private Int32 lastTime;

    #region PvpTimeBonus
    private int victorycount = -1;
    private int bonuscount = -1;
    #endregion

    private void Start() {
        label = GetComponent<ELNERO_UILabel>();
    }

    private void Update() {
        // Rounded up, so 12.3 seconds left shows as 13, and the count reaches 0 only when no time
        // remains.
        currentTime = Mathf.CeilToInt(Singleton<GUIBattleState>.Instance.TimeLeft());
        if (currentTime != lastTime) {
            lastTime = currentTime;
            label.text = TimeUtils.TimeDurationToString(currentTime, " ");
            // The Started state and the CombatHasEnded flag are both checked, so a clock at zero
            // does not end combat a second time.
            if (currentTime <= 0 && Singleton<GUIBattleState>.Instance.GetState() == GUIBattleState.BattleState.Started && !Singleton<BattleManager>.Instance.CombatHasEnded) {
                Singleton<GUIBattleState>.Instance.EndCombat();
            }

            UpdateBonusLevel();
        }
    }

    private void UpdateBonusLevel()
    {
        if (Singleton<BattleManager>.Exists())
        {
            BattleManager manager = Singleton<BattleManager>.Instance;
            if (manager.IsPVPBattle)
            {

                // -1 marks the base trophy score as not yet computed, so it is worked out once
                // from both realm levels; bonuscount is filled at the same moment so the first
                // check does not trigger a pulse.
                if (victorycount == -1)
                {
                    victorycount = ScoringEngine.CalculateTrophyScore(3,
                            (int)manager.PlayerRealm.data.level,
                            (int)manager.EnemyRealm.data.level,
                            manager.IsTargetAttack);

                    bonuscount = Tweakables.GetPVPTrophySpeedBonus(manager.ElapsedTime, victorycount);
                }

                int currentBonusCount = Tweakables.GetPVPTrophySpeedBonus(manager.ElapsedTime, victorycount);
                if (currentBonusCount != bonuscount)
                {
                    bonuscount = currentBonusCount;

                    label.TweenScaleUpThenDown(
                        Singleton<Tweakables>.Instance.UI.timeBonusScaleTime,
                        Singleton<Tweakables>.Instance.UI.timeBonusScaleAmount);
                }
            }
        }
    }
}
