/*
 * Resolves a damage ability by hitting the target once. The damage is the ability's first
 * attribute or, when there is none, the source's damage against that target; AbilityResolver maps
 * the Damage type to this class.
 */
using UnityEngine;
using GameData;
using GarleVel.Battle;


public class AbilityDamageResolver : AbilityResolver
{
    public override bool usesAttackAnim()
    {
        return true;
    }

    public override bool canUse(ICombatEntity source, Ability ability, out ICombatEntity target)
    {
        target = null;
        return true;
    }

    protected override void resolve(ICombatEntity source, Ability ability, ICombatEntity target, GameObject effect)
    {
        // don't actually do anything during the replay videos
        if (Singleton<GameManager>.Instance.CurrentState != GameStates.tilemap_replay_video)
        {
            int finalDamageValue;
            // Attribute1 is null only when the ability holds no attributes, because AssignData
            // pads a missing first attribute with 100.
            if (ability.Attribute1 != null)
            {
                finalDamageValue = ability.Attribute1.Int;
            }
            else
            {
                finalDamageValue = source.GetCombatStats().damageVsTarget(target);
            }
            target.Hit(finalDamageValue, source);
        }
    }
}
