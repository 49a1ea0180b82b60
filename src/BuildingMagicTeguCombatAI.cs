/*
 * Runs a magic building's combat ability against units and buildings in range. UpdateOffensiveAI
 * pulses on a cooldown, healing same-team entities and damaging others. UpdateDefensiveAI,
 * UnitEnteredRange and UnitExitedRange add and revert per-entity movement and attack-rate effects.
 * Those effects are kept in two dictionaries so that RemoveAllBuffs can revert them when the
 * ability can no longer activate. Building charge is spent by building heals, by every damage
 * pulse, and by a shared PhoenixDefenseListener when a buffed entity starts an attack.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using GarleVel.Battle;

public class BuildingMagicTeguCombatAI : BuildingMagicCombatAI {
	/// <summary>
	/// Created on the first defensive buff and then shared by every entity it is registered on, so
	/// attribute 1 is read for it only once.
	/// </summary>
	private PhoenixDefenseListener chargeSpender;
	/// <summary>
	/// Snapshot of verifiedUnitTargets, rebuilt at each pulse and in RemoveAllBuffs so the loops
	/// see a stable list.
	/// </summary>
	private ELNERO_List<Unit> copiedVerifiedUnitTargets;
	
	private Dictionary<GarleVel.Battle.ICombatEntity, TemporaryEffect> moveSpeedEffectMap = new Dictionary<GarleVel.Battle.ICombatEntity, TemporaryEffect>();    // For tracking buffs/debuffs we apply.
	private Dictionary<GarleVel.Battle.ICombatEntity, TemporaryEffect> attackRateEffectMap = new Dictionary<GarleVel.Battle.ICombatEntity, TemporaryEffect>();  // For tracking buffs/debuffs we apply.

	/// <summary>
	/// Orange tint applied to each damaged entity and reverted 1.5 seconds later in Damage.
	/// </summary>
	private Color unitDamageTint = new Color(1f, 0.35f, 0f);
	
	public override IEnumerator UpdateOffensiveAI() {
		while (true) {
			// Checked before every pulse, so losing the ability ends the loop within one cooldown.
			if (!CanActivateAbility) {
				SetToOff();
				// Reverts every tracked effect on entities still in range with no delay.
				RemoveAllBuffs();
				// Abort coroutine if we've been disabled.
				break;
			}

			// Clone our list in case it is modified while we are iterating through it.
			copiedVerifiedUnitTargets = new ELNERO_List<Unit>(verifiedUnitTargets);
			
			// Each update, we heal friendly and damage hostile entities in our range.
			bool healed = false;
			bool damaged = false;
			for (int i = 0; i < copiedVerifiedUnitTargets.Count; i++) {
				Unit u = copiedVerifiedUnitTargets[i];
				if (!u.IsAlive()) {
					continue;
				}
				
				// The team check alone decides between heal and damage for each live unit.
				if (u.GetTeam() == building.GetTeam()) {
					if (Heal(u)) {
						healed = true;
					}
				}
				else {
					if (Damage(u)) {
						damaged = true;
					}
				}
			}

			// This list is iterated directly, not through a snapshot. The team check is repeated,
			// so any building of another team in it is damaged.
			for (int i = 0; i < friendlyBuildingsInRange.Count; i++) {
				Building b = friendlyBuildingsInRange[i];
				if (!b.IsAlive()) {
					continue;
				}
				
				if (b.GetTeam() == building.GetTeam()) {
					if (Heal(b)) {
						healed = true;
					}
				}
				else {
					if (Damage(b)) {
						damaged = true;
					}
				}
			}
			
			// The building is switched on only when at least one heal or damage took effect in
			// this pulse.
			if (healed || damaged) {
				SetToOn();
			}


			// Each sound plays at most once per pulse, however many entities were affected.
			if (healed) {
				SoundManager.PlaySoundAndForget("BV_Spell_Heal");
			}

			if (damaged) {
				SoundManager.PlaySoundAndForget("global_magicbuilding_shield");
			}
			
			yield return waitForAbilityCooldownSecs;
		}
	}

	/// <summary>
	/// Buildings already in range are buffed once at start; units are buffed as they arrive through
	/// UnitEnteredRange. The loop afterwards only polls for the ability being lost.
	/// </summary>
	public override IEnumerator UpdateDefensiveAI() {
		if (CanActivateAbility) {
			for (int i = 0; i < friendlyBuildingsInRange.Count; i++) {
				ApplyDefensiveBuff(friendlyBuildingsInRange[i]);
			}
		}
		while (true) {
			if (!CanActivateAbility) {
				SetToOff();
				RemoveAllBuffs();
				// Abort coroutine if we've been disabled.
				break;
			}
			
			yield return waitForAbilityCooldownSecs;
		}
	}
	
	// A new unit has entered our range.
	public override void UnitEnteredRange(Unit unit) {
		if (!CanActivateAbility) {
			return;
		}
		// Switches on for any arriving unit, friend or foe, before the mode checks.
		SetToOn();
		
		if (building.Data.BuildingMode == GameData.BuildingMode.MAGIC_DEFENSIVE) {
			if (unit.GetTeam() == building.GetTeam()) {
				ApplyDefensiveBuff(unit);
			}
		}
		
		if (building.Data.BuildingMode == GameData.BuildingMode.MAGIC_OFFENSIVE) {
			if (unit.GetTeam() != building.GetTeam()) {
				ApplyOffensiveDebuff(unit);
			}
		}
	}
	
	// A unit has left our range.
	public override void UnitExitedRange(Unit unit) {
		// No CanActivateAbility check here, so effects are still removed after the ability is
		// lost.
		if (building.Data.BuildingMode == GameData.BuildingMode.MAGIC_DEFENSIVE) {
			if (unit.GetTeam() == building.GetTeam()) {
				RemoveDefensiveBuff(unit);
			}
		}
		if (building.Data.BuildingMode == GameData.BuildingMode.MAGIC_OFFENSIVE) {
			if (unit.GetTeam() != building.GetTeam()) {
				RemoveOffensiveDebuff(unit);
			}
		}
	}
	
	private void ApplyMovementBuff(GarleVel.Battle.ICombatEntity entity, float amount) {
		TemporaryEffect effect = TemporaryEffect.ApplyTemporaryEffect(entity, TemporaryEffect.EffectType.MovementSpeed, amount);
		// Add throws if the entity already has an entry, so each entity must have its effect
		// removed before it can be given another.
		moveSpeedEffectMap.Add(entity, effect);
	}

	/// <summary>
	/// The entry is dropped at once while the effect reverts after the delay. This lets an entity
	/// that re-enters get a fresh effect while the old one is still running out.
	/// </summary>
	private void RemoveMovementBuff(GarleVel.Battle.ICombatEntity entity, float delay) {
		if (moveSpeedEffectMap.ContainsKey(entity)) {
			TemporaryEffect effect = moveSpeedEffectMap[entity];
			moveSpeedEffectMap.Remove(entity);
			effect.RevertAfterTime(delay);
		}
	}
	
	private void ApplyAttackRateBuff(GarleVel.Battle.ICombatEntity entity, float amount) {
		TemporaryEffect effect = TemporaryEffect.ApplyTemporaryEffect(entity, TemporaryEffect.EffectType.AttackRate, amount);
		attackRateEffectMap.Add(entity, effect);
	}
	
	private void RemoveAttackRateBuff(GarleVel.Battle.ICombatEntity entity, float delay) {
		if (attackRateEffectMap.ContainsKey(entity)) {
			TemporaryEffect effect = attackRateEffectMap[entity];
			attackRateEffectMap.Remove(entity);
			effect.RevertAfterTime(delay);
		}
	}
	
	private void ApplyDefensiveBuff(GarleVel.Battle.ICombatEntity entity) {
		// Apply reads attributes 2 and 4 as amounts, while RemoveDefensiveBuff reads attributes 3
		// and 5 as revert delays.
		float moveSpeedBonus = ability.GetAttribute(2).Float;
		float attackSpeedBonus = ability.GetAttribute(4).Float;
		ApplyMovementBuff(entity, moveSpeedBonus);
		ApplyAttackRateBuff(entity, attackSpeedBonus);
		
		if (chargeSpender == null) {
			float phoenixChargeSpendMultiplier = ability.GetAttribute(1).Float;
			chargeSpender = new PhoenixDefenseListener(building, phoenixChargeSpendMultiplier);
		}
		// Every buffed entity reports its attacks to the same listener, which spends this
		// building's charge.
		entity.RegisterListener(chargeSpender);
	}
	
	private void RemoveDefensiveBuff(GarleVel.Battle.ICombatEntity entity) {
		float moveSpeedBonus = ability.GetAttribute(3).Float;
		float attackSpeedBonus = ability.GetAttribute(5).Float;
		RemoveMovementBuff(entity, moveSpeedBonus);
		RemoveAttackRateBuff(entity, attackSpeedBonus);
		entity.UnregisterListener(chargeSpender);
	}
	
	private void ApplyOffensiveDebuff(GarleVel.Battle.ICombatEntity entity) {
		// Attributes 3 and 5 serve here as debuff amounts; RemoveOffensiveDebuff uses 4 and 6 as
		// the revert delays.
		float moveSpeedPenalty = ability.GetAttribute(3).Float;
		float attackRatePenalty = ability.GetAttribute(5).Float;
		
		ApplyMovementBuff(entity, moveSpeedPenalty);
		ApplyAttackRateBuff(entity, attackRatePenalty);
	}
	
	private void RemoveOffensiveDebuff(GarleVel.Battle.ICombatEntity entity) {
		float moveSpeedPenalty = ability.GetAttribute(4).Float;
		float attackRatePenalty = ability.GetAttribute(6).Float;
		RemoveMovementBuff(entity, moveSpeedPenalty);
		RemoveAttackRateBuff(entity, attackRatePenalty);
	}
	
	/// <summary>
	/// Success is detected by comparing damageTaken before and after, so an entity at full health
	/// returns false. Units heal by attribute 7 and buildings by attribute 8. Only building heals
	/// spend charge: with a multiplier of 0.5 and a heal of 30, RoundToInt(15) = 15 charge.
	/// </summary>
	private bool Heal(GarleVel.Battle.ICombatEntity entity) {
		float gravityPowerMultiplier = ability.GetAttribute(1).Float;
		int healAmount = 0;
		bool healed = false;
		
		Unit u = entity as Unit;
		if (u != null) {
			int beforeHealth = u.Data.damageTaken;
			healAmount = ability.GetAttribute(7).Int;
			u.Heal(healAmount, false);
			healed = beforeHealth != u.Data.damageTaken;
		}

		Building b = entity as Building;
		if (b != null) {
			int beforeHealth = b.Data.damageTaken;
			healAmount = ability.GetAttribute(8).Int;
			b.Heal(healAmount, false);
			healed = beforeHealth != b.Data.damageTaken;
			if (healed) {
				int chargeSpent = Mathf.RoundToInt(gravityPowerMultiplier * healAmount);
				building.SpendCharge(chargeSpent);
			}
		}

		return healed;
	}

	/// <summary>
	/// The hit, attack notice and tint always happen. The return value reflects only the charge
	/// spent: a multiplier of 0.2 with damage 2 gives RoundToInt(0.4) = 0, so this returns false
	/// even though the hit landed.
	/// </summary>
	private bool Damage(GarleVel.Battle.ICombatEntity entity) {
		float gravityPowerMultiplier = ability.GetAttribute(1).Float;
		int damage = ability.GetAttribute(2).Int;

		entity.Hit(damage, building);
		building.AttackStarted(entity);
		TemporaryEffect.ApplyTemporaryEffect(entity, TemporaryEffect.EffectType.ColourTint, unitDamageTint).RevertAfterTime(1.5f);
		
		int chargeSpent = Mathf.RoundToInt(gravityPowerMultiplier * damage);
		building.SpendCharge(chargeSpent);

		return chargeSpent > 0;
	}

	/// <summary>
	/// Only entities currently in the range lists are covered; effects on entities that already
	/// left were handled in UnitExitedRange.
	/// </summary>
	private void RemoveAllBuffs() {
		copiedVerifiedUnitTargets = new ELNERO_List<Unit>(verifiedUnitTargets);
		
		for (int i = 0; i < copiedVerifiedUnitTargets.Count; i++) {
			Unit u = copiedVerifiedUnitTargets[i];
			RemoveMovementBuff(u, 0f);
			RemoveAttackRateBuff(u, 0f);
		}

		for (int i = 0; i < friendlyBuildingsInRange.Count; i++) {
			Building b = friendlyBuildingsInRange[i];
			RemoveMovementBuff(b, 0f);
			RemoveAttackRateBuff(b, 0f);
		}
	}
}

/// <summary>
/// Listens on defensively buffed entities and spends the totem's charge whenever one of them starts
/// an attack; every other callback does nothing.
/// </summary>
class PhoenixDefenseListener : GarleVel.Battle.ICombatEntityListener {
	Building phoenixTotem;
	// We reference our component class directly here due to need for SetToOn to visibly show when attacks land.
	BuildingMagicTeguCombatAI ai;
	float chargeMultiplier;
	
	public PhoenixDefenseListener(Building phoenixTotem, float chargeMultiplier) {
		this.phoenixTotem = phoenixTotem;
		this.chargeMultiplier = chargeMultiplier;

		if (phoenixTotem != null) {
			// Finds the totem's AI so an attack can visibly switch the building on; it stays null
			// when no totem is given.
			this.ai = phoenixTotem.GetComponentInChildren<BuildingMagicTeguCombatAI>();
		}
	}
	
	public void OnAttackStarted(GarleVel.Battle.ICombatEntity attacker, GarleVel.Battle.ICombatEntity target) {
		// Once the totem is gone, dead or out of charge, attacks cost nothing and the building
		// stays as it is.
		if (phoenixTotem == null || !phoenixTotem.IsAlive() || phoenixTotem.Data.charge <= 0) {
			return;
		}
		
		if (ai != null) {
			ai.SetToOn();
		}
		
		// Cost scales with the attacker's damage stat; a multiplier of 0.4 and damage 25 spend 10
		// charge.
		int charge = Mathf.RoundToInt(chargeMultiplier * attacker.GetCombatStats().damage);
		phoenixTotem.SpendCharge(charge);
	}

	public void OnHit(GarleVel.Battle.ICombatEntity entity, int damage, GarleVel.Battle.ICombatEntity aggressor) { }
	public void OnDeployed(GarleVel.Battle.ICombatEntity entity) { }
	public void OnHeal(GarleVel.Battle.ICombatEntity entity, int healAmout) { }
	public void OnDeath(GarleVel.Battle.ICombatEntity entity) { }
	public void OnOrderReceived(GarleVel.Battle.ICombatEntity entity, GarleVel.Battle.Order order) { }
	public void OnPlanningComplete(GarleVel.Battle.ICombatEntity entity, GarleVel.Battle.Order order, ELNERO_List<GarleVel.Battle.BattleAction> actions) { }
	public void OnTargetDestroyed(GarleVel.Battle.ICombatEntity fromEntity, GarleVel.Battle.ICombatEntity destroyedEntity) { }
	public void ChangeCharge(GarleVel.Battle.ICombatEntity entity, int charge) { }
	public void OnTemporaryEffectApplied(GarleVel.Battle.ICombatEntity entity, TemporaryEffect effect) { }
	public void OnTemporaryEffectReverted(GarleVel.Battle.ICombatEntity entity, TemporaryEffect effect) { }
}
