/*
 * Heals a damaged friendly unit within the source's range. canUse picks the target through the
 * battle manager's tile-based search, and resolve restores health equal to the ability's first
 * attribute read as an integer.
 */
using UnityEngine;
using GameData;
using GarleVel.Battle;

public class AbilityHealResolver : AbilityResolver
{
    public override bool usesAttackAnim()
    {
        return true;
    }

    public override bool canUse(ICombatEntity source, Ability ability, out ICombatEntity target)
    {
        if (Singleton<BattleManager>.Exists())
        {
            ELNERO_List<ICombatEntity> entititesInRange = Singleton<BattleManager>.Instance
                .FindEntitiesInRadiusTileBased(source, source.GetTileMapBaseLoc(),
                source.GetCombatStats().range, true, false, false, true, false, true);

            // Takes the first entry in search order that is a living unit with damage taken above
            // zero, skipping the source so a healer never picks itself.
            for (int e = 0; e < entititesInRange.Count; e++)
            {
                // if its our friendly, and is a damaged one, add to the candidate list
                if (entititesInRange[e] == source)
                {
                    continue;
                }
                Unit unit = entititesInRange[e] as Unit;
                if (unit != null && unit.IsAlive() && unit.Data.damageTaken > 0)
                {
                    target = unit;
                    return true;
                }
            }
        }
        // Reached when no battle manager exists or no candidate qualifies; the caller then gets
        // false and a null target.
        target = null;
        return false;
    }

    protected override void resolve(ICombatEntity source, Ability ability, ICombatEntity target, GameObject effect)
    {
        // don't actually do anything during the replay videos
        if (Singleton<GameManager>.Instance.CurrentState != GameStates.tilemap_replay_video)
        {
            target.Heal(ability.Attribute1.Int);
        }
    }
}
