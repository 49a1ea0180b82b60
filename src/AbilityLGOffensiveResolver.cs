/*
 * Resolves the offensive lightning generator ability on one target. It deals damage, then applies
 * two timed slows, one to movement speed and one to attack rate, each reverted after its own
 * duration; every value is read from the ability by 1-based position.
 */
using UnityEngine;
using GameData;
using GarleVel.Battle;

public class AbilityLGOffensiveResolver : AbilityResolver
{
    /// <summary>
    /// Values are 1-based positions passed to Ability.GetAttribute, so each must match the order in
    /// which AssignData added the template's attributes; ChargeReduction and UnitsHit are not read
    /// here.
    /// </summary>
    public enum Attributes
    {
        ChargeReduction = 1,
        UnitsHit        = 2,
        Damage          = 3,
        MovementSpeedMod = 4,
        MovementSpeedDuration = 5,
        AttackRateMod   = 6,
        AttackRateDuration = 7
    }

    public override bool usesAttackAnim()
    {
        return false;
    }

    public override bool canUse(ICombatEntity source, Ability ability, out ICombatEntity target)
    {
        // Handled in Ability 2P Resolver where there is access to the target tile
        target = null;
        return true;
    }

    protected override void resolve(ICombatEntity source, Ability ability, ICombatEntity target, GameObject effect)
    {
        // don't actually do anything during the replay videos
        if (Singleton<GameManager>.Instance.CurrentState != GameStates.tilemap_replay_video)
        {
            // Resolve the ability
            int damageValue = ability.GetAttribute((int)Attributes.Damage).Int;
            target.Hit(damageValue, source);

            float moveSpeedMod = ability.GetAttribute((int)Attributes.MovementSpeedMod).Float;
            float moveSpeedDuration = ability.GetAttribute((int)Attributes.MovementSpeedDuration).Float;
            // Each TemporaryEffect holds its modifier and undoes it after the matching duration,
            // so the two slows end independently.
            TemporaryEffect.ApplyTemporaryEffect(target, TemporaryEffect.EffectType.MovementSpeed, moveSpeedMod)
                .RevertAfterTime(moveSpeedDuration);

            float atkMod = ability.GetAttribute((int)Attributes.AttackRateMod).Float;
            float atkModDuration = ability.GetAttribute((int)Attributes.AttackRateDuration).Float;
            TemporaryEffect.ApplyTemporaryEffect(target, TemporaryEffect.EffectType.AttackRate, atkMod)
                .RevertAfterTime(atkModDuration);
        }
    }
}
