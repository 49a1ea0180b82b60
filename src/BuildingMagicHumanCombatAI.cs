/*
 * Drives the human magic building. On offence it fires chain lightning: a bolt from the building
 * to a kept or randomly picked enemy, then up to a set number of jumps to other enemies near the
 * building. Each strike applies the ability and spends charge. On defence it puts a shield effect
 * on itself and registers a GeneratorDefenseListener on friendly buildings and units in range,
 * which heals each protected entity and moves the absorbed share of the damage onto the generator.
 * A GeneratorChargeSpender on the generator drains charge while the shield holds, and defence
 * stops once the shield or the charge runs out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GarleVel.Battle;

public class BuildingMagicHumanCombatAI : BuildingMagicCombatAI {
	/// <summary>
	/// Radius in tiles, measured from the building, used to find the next jump target.
	/// </summary>
	public int LightningJumpRange = 10;
	public float TimeBetweenJumps = 0.1f;
	public Color AttackEffectColorTint = Color.blue;
	
	private WaitForSeconds waitForTimeBetweenJumpsSecs;
	private GeneratorDefenseListener damageRedirector;
	private TemporaryEffect generatorShield;
	
	private List<ICombatEntity> possibleTargets = new List<ICombatEntity>();
	
	/// <summary>
	/// Calls base.Start to keep the battle-start subscription and range timer set up, then caches
	/// the delay between jumps.
	/// </summary>
	public new void Start() {
		base.Start();
		waitForTimeBetweenJumpsSecs = new WaitForSeconds(TimeBetweenJumps);
	}
	
	/// <summary>
	/// In defensive mode the shield must exist and hold a positive amount. Before UpdateDefensiveAI
	/// creates it, defensive activation always fails.
	/// </summary>
	protected override bool CanActivateAbility {
		get { 
			if (building.Data.BuildingMode == GameData.BuildingMode.MAGIC_DEFENSIVE) {
				return base.CanActivateAbility && generatorShield != null && generatorShield.ShieldAmount >0; 
			}
			return base.CanActivateAbility;
		}
	}
	
	/// <summary>
	/// Each pass runs one lightning volley, then waits out the remaining cooldown. It stops when
	/// the building can't activate or has died.
	/// </summary>
	public override IEnumerator UpdateOffensiveAI() {
		ICombatEntity offenseTarget = null;
		
		while(true) {
			if (!CanActivateAbility || !building.IsAlive()) { 
				SetToOff(); 
				yield break; 
			}
			
			int jump = 0;
			possibleTargets.Clear();
			foreach(Unit possibleTarget in verifiedUnitTargets) {
				if (possibleTarget.IsAlive() && possibleTarget.GetTeam() != building.GetTeam()) {
					possibleTargets.Add(possibleTarget);
				}
			}

			// The previous target is kept while it is still a living enemy in the verified set.
			// Otherwise a new one is drawn at random.
			if (offenseTarget != null) {
				if (!possibleTargets.Contains(offenseTarget as Unit) || !verifiedUnitTargets.Contains(offenseTarget as Unit)) {
					offenseTarget = null;
				}
			}
			
			if (offenseTarget == null && possibleTargets.Count > 0) {
				offenseTarget = possibleTargets[UnityEngine.Random.Range(0,possibleTargets.Count)];
			}
			
			if (offenseTarget != null) {
				SoundManager.PlaySoundAndForget("bv_human_magicbuilding_lightning");
				HashSet<ICombatEntity> hits = new HashSet<ICombatEntity>();
				hits.Add(offenseTarget);
				
				// The first bolt starts at the building itself.
				ICombatEntity previousTarget = building;
				Lightning(previousTarget, offenseTarget);
				
				previousTarget = offenseTarget;
				// Attribute 2 caps the number of jumps after the first bolt.
				int jumpCount = ability.GetAttribute(2).Int;
				
				for (jump = 0; jump < jumpCount; jump++) {
					// Candidates are searched around the building's tile, not around the last
					// target. Entities already in hits are skipped, so each entity is struck at
					// most once per volley.
					ELNERO_List<ICombatEntity> possible = Singleton<TileMap>.Instance.FindEntitiesInRadiusTileBased(building,
						building.GetTileMapBaseLoc(), LightningJumpRange, 
						TileMap.CombatEntitySearchOptions.Enemy, false);
					
					List<ICombatEntity> p2 = new List<ICombatEntity>();
					
					for (int i=0; i<possible.Count; i++) {
						if (possible[i].IsAlive() && !hits.Contains(possible[i])) {
							p2.Add (possible[i]);
						}
					}
					
					if (p2.Count == 0) {
						// no suitable jump targets
						break;
					}
					
					ICombatEntity target = p2[UnityEngine.Random.Range(0,p2.Count)];
					Lightning(previousTarget, target);
					hits.Add(target);
					previousTarget = target;
					yield return waitForTimeBetweenJumpsSecs;
				}
			}
				
			// Time spent between jumps counts toward the cooldown. For example, a 2 second
			// cooldown with 3 jumps at 0.1 waits 1.7 more seconds. With no target, jump stays 0
			// and the full cooldown is waited.
			yield return new WaitForSeconds(ability.Cooldown - (TimeBetweenJumps * jump));
		}
	}
	
	/// <summary>
	/// Shows the bolt, applies the ability, reports the attack and tints the target for attribute 5
	/// seconds. Every strike costs the same charge, round(attribute 1 × attribute 3), whatever the
	/// jump index.
	/// </summary>
	private void Lightning(ICombatEntity previous, ICombatEntity target) {
		building.LightningEffect(previous, target);
		ability.Apply(building, target);
		building.AttackStarted(target);
		TemporaryEffect.ApplyTemporaryEffect(target, TemporaryEffect.EffectType.ColourTint, AttackEffectColorTint).RevertAfterTime(ability.GetAttribute(5).Float);
		
		// drain magic power
		float chargeMod = ability.GetAttribute(1).Float;
		int jumpNumber = ability.GetAttribute(3).Int;
		int chargeSpent = Mathf.RoundToInt (chargeMod * jumpNumber);
		building.SpendCharge(chargeSpent);
	}
	
	/// <summary>
	/// Shields itself with attribute 2 worth of absorption and registers a charge spender with
	/// multiplier attribute 1. It then protects friendly buildings in range other than itself.
	/// Setting generatorShield here is what lets CanActivateAbility pass in defensive mode.
	/// </summary>
	public override IEnumerator UpdateDefensiveAI() {
		int shieldAmount = ability.GetAttribute(2).Int;
		generatorShield = TemporaryEffect.ApplyTemporaryEffect(building, TemporaryEffect.EffectType.Shield, shieldAmount);
		float chargeReduction = ability.GetAttribute(1).Float;
		building.RegisterListener(new GeneratorChargeSpender(chargeReduction));
		
		for (int i=0; i<friendlyBuildingsInRange.Count; i++) {
			if (friendlyBuildingsInRange[i] != building) {
				Protect(friendlyBuildingsInRange[i]);
			}
		}
		
		// Only polls each cooldown. Once the shield, charge or building is gone, it reverts the
		// shield and ends.
		while(true) {
			if (!CanActivateAbility) {
				SetToOff();
				if (generatorShield != null) {
					generatorShield.Revert();
				}
				yield break;
			}
			yield return waitForAbilityCooldownSecs;
		}
	}
	
	public override void UnitEnteredRange(Unit unit) {
		if (!CanActivateAbility) {
			return;
		}
		
		SetToOn();
		
		if (building.Data.BuildingMode == GameData.BuildingMode.MAGIC_DEFENSIVE && unit.GetTeam() == building.GetTeam()) {
			Protect(unit);
		}
	}
	
	public override void UnitExitedRange(Unit unit) {
		if (building.Data.BuildingMode == GameData.BuildingMode.MAGIC_DEFENSIVE && unit.GetTeam() == building.GetTeam()) {
			RemoveProtection(unit);
		}
	}
	
	/// <summary>
	/// Every protected entity gets the same lazily created listener. Its unit and building damage
	/// multipliers come from attributes 3 and 4.
	/// </summary>
	private void Protect(ICombatEntity entity) {
		// If the entity is a magic building that also provides a defensive buff, then we
		// don't want it to have a defensive shield.
		Building entityAsBuilding = entity as Building;
		if (entityAsBuilding != null && entityAsBuilding.HasTag("magic_building") && entityAsBuilding.Data.BuildingMode == GameData.BuildingMode.MAGIC_DEFENSIVE) {
			return;
		}
		
		if (damageRedirector == null) {
			float unitDamageModifier = ability.GetAttribute(3).Float;
			float buildingDamageModifier = ability.GetAttribute(4).Float;
			damageRedirector = new GeneratorDefenseListener(building, unitDamageModifier, buildingDamageModifier);
		}
		
		entity.RegisterListener(damageRedirector);
	}
	
	private void RemoveProtection(ICombatEntity entity) {
		entity.UnregisterListener(damageRedirector);
	}
}

/// <summary>
/// Listener on protected entities that shifts a share of each hit onto the generator's shield.
/// </summary>
class GeneratorDefenseListener : ICombatEntityListener {
	private Building absorber;
	private BuildingMagicHumanCombatAI ai;
	private float unitDamageMultiplier;
	private float buildingDamageMultiplier;
	
	public GeneratorDefenseListener(Building absorber, float unitDamageMultiplier, float buildingDamageMultiplier) {
		this.absorber = absorber;
		this.unitDamageMultiplier = unitDamageMultiplier;
		this.buildingDamageMultiplier = buildingDamageMultiplier;
		if (absorber != null) {
			ai = absorber.GetComponentInChildren<BuildingMagicHumanCombatAI>();
		}
	}
	
	/// <summary>
	/// Does nothing unless the generator is alive and charged, and the shield holds a positive
	/// amount.
	/// </summary>
	public void OnHit(ICombatEntity entity, int damage, ICombatEntity aggressor) {
		
		if (absorber == null || !absorber.IsAlive() || absorber.Data.charge <= 0) {
			return;
		}
		
		
		if (ai != null) {
			ai.SetToOn();
		}
		
		TemporaryEffect effect = TemporaryEffect.GetEffect(absorber, TemporaryEffect.EffectType.Shield);
		
		if (effect != null && effect.ShieldAmount > 0) {
			float damageModifier = 0f;
			
			// The damage counted is capped at the entity's max HP, and the building and unit
			// multipliers differ. Any other entity type keeps a multiplier of 0, so nothing is
			// absorbed.
			int damageToSum = damage;

			Building building = entity as Building;
			int buildingMaxHitPoints;
			if (building != null) {
				damageModifier = buildingDamageMultiplier;
				buildingMaxHitPoints = building.Data.MaxHPForLevel(building.Data.level);
				// If the amount of damage being done is more than the buildings maximum HP,
				// that means that the building is at full health, and the clickbot is "healing"
				// the building for a lot, so we should reduce the damage being counted for absorption
				// purposes to only be the total amount of hit points it has.
				if (damage > buildingMaxHitPoints) {
					damageToSum = buildingMaxHitPoints;
				}
			}
			
			Unit unit = entity as Unit;
			int unitMaxHitPoints;
			if (unit != null) {
				damageModifier = unitDamageMultiplier;
				unitMaxHitPoints = unit.Data.maxHitPoints;
				if (damage > unitMaxHitPoints) {
					damageToSum = unitMaxHitPoints;
				}
			}
			
			// Example: damage 100 at multiplier 0.5 absorbs 50. With a shield of 40 the remainder
			// is -10, so absorbed drops to 40 and damage becomes the shield amount, 40.
			int damageAbsorbed = Mathf.RoundToInt(Mathf.Round(damageToSum * damageModifier));
			int shieldRemaining = effect.ShieldAmount - damageAbsorbed;
			
			// The damage absorbed can't exceed the shield amount, so subtract any negative remainder
			// to the damage absorbed, and add negative damage to the damage being absorbed.
			if (shieldRemaining < 0) {
				damageAbsorbed += shieldRemaining;
				// This sets damage equal to the shield amount.
				damage += (effect.ShieldAmount - damage);
			}
			
			// Set the damage absorbed back on the unit.
			entity.Heal (damage,true);

			// Damage the generator that is absorbing the damage.
			absorber.Hit(damageAbsorbed, aggressor);
		}
	}
	
	public void OnAttackStarted (ICombatEntity attacker, ICombatEntity target) {}

	public void OnDeployed (ICombatEntity entity) {}

	public void OnHeal (ICombatEntity entity, int healAmout) {}

	public void OnDeath (ICombatEntity entity) {}

	public void OnOrderReceived (ICombatEntity entity, Order order) {}

	public void OnPlanningComplete (ICombatEntity entity, Order order, ELNERO_List<BattleAction> actions) {}

	public void OnTargetDestroyed (ICombatEntity fromEntity, ICombatEntity destroyedEntity) {}

	public void ChangeCharge (ICombatEntity entity, int charge) {}

	public void OnTemporaryEffectApplied(ICombatEntity entity, TemporaryEffect effect) {}

	public void OnTemporaryEffectReverted(ICombatEntity entity, TemporaryEffect effect) {}
}

/// <summary>
/// Registered on the generator itself; charges for hits taken while its shield still holds.
/// </summary>
class GeneratorChargeSpender : ICombatEntityListener {
	
	private float chargeMultiplier;
	
	public GeneratorChargeSpender(float chargeMultiplier) {
		this.chargeMultiplier = chargeMultiplier;
	}
	
	public void OnHit (ICombatEntity entity, int damage, ICombatEntity aggressor) {
		TemporaryEffect effect = TemporaryEffect.GetEffect(entity, TemporaryEffect.EffectType.Shield);
		
		if (effect!= null && effect.ShieldAmount > 0 && entity is Building) {
			// For example, 60 damage at a multiplier of 0.25 spends 15 charge.
			int chargeSpent = Mathf.RoundToInt (damage * chargeMultiplier);
			((Building)entity).SpendCharge(chargeSpent);
		}
	}
	
	public void OnAttackStarted (ICombatEntity attacker, ICombatEntity target) {}

	public void OnDeployed (ICombatEntity entity) {}

	public void OnHeal (ICombatEntity entity, int healAmout) {}

	public void OnDeath (ICombatEntity entity) {}

	public void OnOrderReceived (ICombatEntity entity, Order order) {}

	public void OnPlanningComplete (ICombatEntity entity, Order order, ELNERO_List<BattleAction> actions) {}

	public void OnTargetDestroyed (ICombatEntity fromEntity, ICombatEntity destroyedEntity) {}

	public void ChangeCharge (ICombatEntity entity, int charge) {}

	public void OnTemporaryEffectApplied(ICombatEntity entity, TemporaryEffect effect) {}

	public void OnTemporaryEffectReverted(ICombatEntity entity, TemporaryEffect effect) {}
}
