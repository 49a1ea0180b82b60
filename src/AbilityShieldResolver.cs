/*
 * Gives a timed shield to a friendly unit in range. canUse picks the first living unit, other than
 * the source, that carries no Shield-type TemporaryEffect, and resolve applies a shield sized by
 * the first attribute for the second attribute's duration; resolve acts only when the source is a
 * Unit.
 */
using UnityEngine;
using GameData;
using GarleVel.Battle;

public class AbilityShieldResolver : AbilityResolver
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

            for (int e = 0; e < entititesInRange.Count; e++)
            {
                // If it's our friendly and doesn't already have a shield, add to the candidate list
                if (entititesInRange[e] == source)
                {
                    // Always skip yourself
                    continue;
                }

                Unit unit = entititesInRange[e] as Unit;
                if (unit != null && unit.IsAlive())
                {
                    // A unit may hold several TemporaryEffect components, and any one of type
                    // Shield rules it out, so canUse does not choose a unit that is already
                    // shielded.
                    TemporaryEffect[] allTemporaryEffects = unit.GetComponents<TemporaryEffect>();
                    bool shieldFound = false;
                    foreach (TemporaryEffect curEffect in allTemporaryEffects)
                    {
                        if (curEffect.Type == TemporaryEffect.EffectType.Shield) { shieldFound = true; }
                    }

                    if (shieldFound == false)
                    {
                        target = unit;
                        return true;
                    }
                }
            }
        }
        target = null;
        return false;
    }

    protected override void resolve(ICombatEntity source, Ability ability, ICombatEntity target, GameObject effect)
    {
        if (source is Unit)
        {
            float shieldAmount = ability.Attribute1.Float;
            // When AssignData filled the ability, a missing second attribute defaults to 10 and a
            // missing first to 100.
            float duration = ability.Attribute2.Float;
            TemporaryEffect.ApplyTemporaryEffect(target, TemporaryEffect.EffectType.Shield, shieldAmount)
                .RevertAfterTime(duration);

            // If an effect was spawned with the ability, adjust it to the duration of the ability.
            if (effect != null)
            {
                // Check to see if the effect has the EffectDestroy script attached.
                EffectDestroy effectDestroy = effect.AddMissingComponent<EffectDestroy>();
                effectDestroy.lifeTime = duration;
            }
        }
    }
}
