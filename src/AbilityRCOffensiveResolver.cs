/*
 * Resolves the offensive runic column ability. It damages the target, freezes it by setting
 * movement speed and attack rate to zero and tinting it with FreezeColor for one shared duration,
 * and, when fired by a magic building, spends part of that building's charge.
 */
using UnityEngine;
using GameData;
using GarleVel.Battle;

public class AbilityRCOffensiveResolver : AbilityResolver
{
    public enum Attributes
    {
        ChargeReduction = 1,
        Damage = 2,
        MoveSpeedMod = 3,
        MoveSpeedDuration = 4,
        AttackRateMod = 5,
        AttackRateDuration = 6,
        FreezeDuration = 7,
    }


	/// <summary>
	/// Tint applied to the target for the freeze duration.
	/// </summary>
	public Color FreezeColor = new Color(0.0f, 0.6275f, 1.0f);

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

            float freezeDuration = ability.GetAttribute((int)Attributes.FreezeDuration).Float;

            // Freeze only for attack rate change and movement speed change
            TemporaryEffect.ApplyTemporaryEffect(target, TemporaryEffect.EffectType.MovementSpeed, 0).RevertAfterTime(freezeDuration);
            TemporaryEffect.ApplyTemporaryEffect(target, TemporaryEffect.EffectType.AttackRate, 0).RevertAfterTime(freezeDuration);

            TemporaryEffect.ApplyTemporaryEffect(target, TemporaryEffect.EffectType.ColourTint, FreezeColor)
                .RevertAfterTime(freezeDuration);

            // reduce building charge
            Building usedBuilding = source as Building;
            // The cast gives null for sources that are not buildings, so units skip the charge
            // step.
            if (usedBuilding != null && usedBuilding.HasTag("magic_building"))
            {
                // The charge spent is the reduction fraction times the damage attribute read as a
                // float, rounded by Mathf.RoundToInt; for example 0.5 and 40 give 20, while 0.25
                // and 10 give 2.5, which rounds to the even value 2.
                float chargeReductionPerc = ability.GetAttribute((int)Attributes.ChargeReduction).Float;
                float originalChargeBaseDamageValue = ability.GetAttribute((int)Attributes.Damage).Float;

                float chargeToReduce = chargeReductionPerc * originalChargeBaseDamageValue;
                usedBuilding.SpendCharge(Mathf.RoundToInt(chargeToReduce));
            }
        }
    }
}
