/*
 * Gives the dwarf magic building its two battle behaviours. In offensive mode a coroutine fires
 * the ability once per cooldown at an enemy taken from the verified targets kept by the base
 * class, and it prefers enemies not struck yet. In defensive mode it buffs friendly buildings at
 * battle start and friendly units as they enter range. It keeps the effects in effectMap so they
 * can be reverted when a unit leaves or the building can no longer activate. One shared
 * RunicDefenseListener on every buffed entity drains the building's charge as those entities
 * attack or take hits on their bonus HP.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GarleVel.Battle;

public class BuildingMagicDwarfCombatAI : BuildingMagicCombatAI
{
	public enum DefensiveAttributes
	{
		ChargeReduction = 1,
		HPMod = 2,
		DamageMod = 3,
		MoveSpeedMod = 4,
		MoveSpeedDuration = 5,
		AttackRateMod = 6,
		AttackRateDuration = 7,
	}
	
	/// <summary>
	/// Size multiplier applied only to buffed units, on top of the four stat effects.
	/// </summary>
	private const float UNIT_BUFF_SCALE = 1.5f;
	
	/// <summary>
	/// Maps each buffed entity to the effects applied to it, so RemoveDefensiveBuffs can revert
	/// exactly those effects.
	/// </summary>
	private Dictionary<ICombatEntity, IList<TemporaryEffect>> effectMap = new Dictionary<ICombatEntity, IList<TemporaryEffect>>();
	/// <summary>
	/// Created lazily by the first ApplyDefensiveBuffs call, then registered on every buffed entity
	/// as the same instance.
	/// </summary>
	private RunicDefenseListener chargeSpender;
	
	private List<ICombatEntity> possibleTargets = new List<ICombatEntity>();
	/// <summary>
	/// Enemies already chosen by FindTarget. Entries leave only through
	/// RunicDefenseListener.OnDeath.
	/// </summary>
	public List<ICombatEntity> recentTargets = new List<ICombatEntity>();
	/// <summary>
	/// Runs until the ability can no longer activate, turning the animation off before it ends. A
	/// cooldown wait follows every pass, even when no target was found.
	/// </summary>
	public override IEnumerator UpdateOffensiveAI () {
		ICombatEntity offenseTarget = null;
		while (true) {
			if (!CanActivateAbility) {
				SetToOff();
				yield break;
			}
			
			offenseTarget = FindTarget();
			
			if (offenseTarget != null) {
				building.UseAbility(ability, offenseTarget);
			}
			
			yield return waitForAbilityCooldownSecs;
		}
	}
	
	/// <summary>
	/// First picks the first living enemy not yet in recentTargets, and records it there. Once
	/// every candidate is in recentTargets, it picks one at random. It returns null when no living
	/// enemy is verified in range.
	/// </summary>
	private ICombatEntity FindTarget() {
		possibleTargets.Clear();
		
		foreach(Unit possibleTarget in verifiedUnitTargets) {
			if (possibleTarget.IsAlive() && possibleTarget.GetTeam() != building.GetTeam()) {
				possibleTargets.Add(possibleTarget);
			}
		}
		
		// go through the offensive targets and see if any of them have NOT been attacked recently.
		for (int i=0; i<possibleTargets.Count; i++) {
			if (!recentTargets.Contains(possibleTargets[i])) {
				recentTargets.Add(possibleTargets[i]);
				return possibleTargets[i];
			}
		}
		
		// Every candidate has been hit before, so targets rotate randomly from here on.
		if (possibleTargets.Count > 0) {
			return possibleTargets[UnityEngine.Random.Range(0,possibleTargets.Count)];
		}
		
		return null;
	}
	
	/// <summary>
	/// Buildings in range are buffed once, at battle start. Units are buffed later through
	/// UnitEnteredRange.
	/// </summary>
	public override IEnumerator UpdateDefensiveAI () {
		if (CanActivateAbility) {
			for (int i=0; i<friendlyBuildingsInRange.Count; i++) {
				ApplyDefensiveBuffs(friendlyBuildingsInRange[i]);
			}
		}
		// Only polls activation each cooldown. When charge runs out or the building dies, every
		// buff it granted is removed in one go.
		while (true) {
			if (!CanActivateAbility) {
				SetToOff();
				RemoveAllDefensiveBuffs();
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

		// Offensive-mode buildings only switch on. Only friendly units in defensive mode get
		// buffs.
		if (building.Data.BuildingMode == GameData.BuildingMode.MAGIC_DEFENSIVE && unit.GetTeam() == building.GetTeam()) {
			ApplyDefensiveBuffs(unit);
		}
	}
	
	public override void UnitExitedRange(Unit unit) {
		if (building.Data.BuildingMode == GameData.BuildingMode.MAGIC_DEFENSIVE && unit.GetTeam() == building.GetTeam()) {
			RemoveDefensiveBuffs(unit);
		}
	}
	
	/// <summary>
	/// Reads the four stat modifiers from the ability's attributes by DefensiveAttributes index,
	/// applies them as temporary effects, and attaches the charge-draining listener.
	/// </summary>
	private void ApplyDefensiveBuffs(ICombatEntity entity) {
		float hpModifier = ability.GetAttribute((int)DefensiveAttributes.HPMod).Float;
		float damageModifier = ability.GetAttribute((int)DefensiveAttributes.DamageMod).Float;
		float moveSpeedModifier = ability.GetAttribute ((int)DefensiveAttributes.MoveSpeedMod).Float;
		float attackRateModifier = ability.GetAttribute ((int)DefensiveAttributes.AttackRateMod).Float;
		
		TemporaryEffect hpEffect = TemporaryEffect.ApplyTemporaryEffect(entity, TemporaryEffect.EffectType.HP, hpModifier);
		TemporaryEffect damageEffect = TemporaryEffect.ApplyTemporaryEffect(entity, TemporaryEffect.EffectType.Damage, damageModifier);
		TemporaryEffect moveSpeedEffect = TemporaryEffect.ApplyTemporaryEffect(entity, TemporaryEffect.EffectType.MovementSpeed, moveSpeedModifier);
		TemporaryEffect attackRateEffect = TemporaryEffect.ApplyTemporaryEffect(entity, TemporaryEffect.EffectType.AttackRate, attackRateModifier);
		
		// A fresh list replaces any earlier entry for this entity.
		effectMap[entity] = new ELNERO_List<TemporaryEffect>();
		
		effectMap[entity].Add(hpEffect);
		effectMap[entity].Add(damageEffect);
		effectMap[entity].Add(moveSpeedEffect);
		effectMap[entity].Add(attackRateEffect);
		
		if (entity is Unit) {
			TemporaryEffect sizeEffect = TemporaryEffect.ApplyTemporaryEffect(entity, TemporaryEffect.EffectType.Size, UNIT_BUFF_SCALE);
			effectMap[entity].Add(sizeEffect);
			SoundManager.PlaySoundAndForget("bv_dwarf_buff");
		}
		
		// The charge-reduction attribute is read only once, when the shared listener is created.
		if (chargeSpender == null) { 
			float chargeReduction = ability.GetAttribute((int)DefensiveAttributes.ChargeReduction).Float;
			chargeSpender = new RunicDefenseListener(building, chargeReduction);
		}
		
		entity.RegisterListener(chargeSpender);
	}
	
	/// <summary>
	/// Speed and attack-rate effects linger for their duration attributes after the unit leaves.
	/// HP, damage and size are reverted at once.
	/// </summary>
	private void RemoveDefensiveBuffs(ICombatEntity entity) {
		
		float moveDuration = ability.GetAttribute((int)DefensiveAttributes.MoveSpeedDuration).Float;
		float attackDuration = ability.GetAttribute((int)DefensiveAttributes.AttackRateDuration).Float;
		
		IList<TemporaryEffect> removedEffects = null;
		if (effectMap.TryGetValue(entity, out removedEffects)) {
			
			for (int i=0; i<removedEffects.Count; i++) {
				switch(removedEffects[i].Type) {
				case TemporaryEffect.EffectType.MovementSpeed:
					removedEffects[i].RevertAfterTime(moveDuration);
					break;
				case TemporaryEffect.EffectType.AttackRate:
					removedEffects[i].RevertAfterTime(attackDuration);
					break;
				default:
					removedEffects[i].Revert();
					break;
				}
			}
			
			effectMap.Remove(entity);
		}
		
		// Unregistering runs even when the entity had no recorded effects.
		entity.UnregisterListener(chargeSpender);
	}
	
	private void RemoveAllDefensiveBuffs() {
		// Copies the keys first, because RemoveDefensiveBuffs removes entries from effectMap and a
		// Dictionary cannot be changed while it is being enumerated.
		ELNERO_List<ICombatEntity> entities = new ELNERO_List<ICombatEntity>(effectMap.Keys);
		
		for (int i=0; i<entities.Count; i++) {
			RemoveDefensiveBuffs (entities[i]);
		}
	}
}

/// <summary>
/// Listener on buffed entities that turns their combat activity into charge spent by the dwarf
/// building, and keeps that building's target memory current.
/// </summary>
class RunicDefenseListener : ICombatEntityListener {
	private Building runicColumn;
	private BuildingMagicDwarfCombatAI ai;
	private float chargeMultiplier;
	
	public RunicDefenseListener(Building building, float chargeMultiplier) {
		runicColumn = building;
		this.chargeMultiplier = chargeMultiplier;
		if (runicColumn != null) {
			ai = runicColumn.GetComponentInChildren<BuildingMagicDwarfCombatAI>();
		}
	}
	
	public void OnAttackStarted (ICombatEntity attacker, ICombatEntity target)
	{
		if (!runicColumn.IsAlive()) { return; }
		// Charge scales with the attacker's damage. For example, a multiplier of 0.5 and damage of
		// 30 spend 15 charge.
		int chargeSpent = Mathf.RoundToInt(chargeMultiplier * attacker.GetCombatStats().damage);
		runicColumn.SpendCharge(chargeSpent);
	}
	
	public void OnHit (ICombatEntity entity, int damage, ICombatEntity aggressor)
	{
		// Charge is spent only while the building is alive and charged, and only on damage that
		// cuts into the HP granted by the HP effect.
		if (runicColumn == null || runicColumn.IsAlive () == false || runicColumn.Data.charge <= 0) { return; }
		
		TemporaryEffect hpEffect = TemporaryEffect.GetEffect(entity, TemporaryEffect.EffectType.HP);
		if (hpEffect != null) {
			int chargeSpent = 0;
			int maxHP;
			int hpModBonus;
			
			int maxHPToUse = 0;
			
			Building building = entity as Building;
			
			if (building != null) {
				maxHP = building.Data.template.GetAttrsByLevel(building.Data.level).combatStats.maxHitPoints;
				hpModBonus = building.GetCombatStats().maxHitPoints - maxHP;
				// The bonus left before this hit is the bonus minus (damageTaken minus this hit).
				// For example, with a bonus of 50, damageTaken of 30 and a hit of 20, 40 remains,
				// so all 20 damage is charged.
				maxHPToUse = hpModBonus - (building.Data.damageTaken - damage);
			}
			
			Unit unit = entity as Unit;
			if (unit != null) {
				maxHP = unit.Data.template.GetAttrsByLevel(unit.Data.level).combatStats.maxHitPoints;
				hpModBonus = unit.GetCombatStats().maxHitPoints - maxHP;
				maxHPToUse = hpModBonus - (unit.Data.damageTaken - damage);
			}
			
			// When the earlier damage already exceeds the bonus, maxHPToUse is zero or less and no
			// charge is spent.
			if (maxHPToUse > 0) {
				chargeSpent = Mathf.RoundToInt (chargeMultiplier * (Mathf.Clamp(damage,0,maxHPToUse)));
				runicColumn.SpendCharge(chargeSpent);
			}
		}
		
		// Being hit turns the building's animation on, subject to SetToOn's own checks.
		if (ai != null) {
			ai.SetToOn();
		}
	}
	/// <summary>
	/// These callbacks do nothing here; they are needed to implement ICombatEntityListener.
	/// </summary>
	public void OnDeployed (ICombatEntity entity)
	{
	}

	public void OnHeal (ICombatEntity entity, int healAmout)
	{
	}

	public void OnDeath (ICombatEntity entity)
	{
		// Lets FindTarget treat a dead entity as never struck.
		if (ai != null && ai.recentTargets != null && ai.recentTargets.Contains(entity)) {
			ai.recentTargets.Remove(entity);
		}
	}

	public void OnOrderReceived (ICombatEntity entity, Order order)
	{
	}

	public void OnPlanningComplete (ICombatEntity entity, Order order, ELNERO_List<BattleAction> actions)
	{
	}

	public void OnTargetDestroyed (ICombatEntity fromEntity, ICombatEntity destroyedEntity)
	{
	}

	public void ChangeCharge (ICombatEntity entity, int charge) {}

	public void OnTemporaryEffectApplied(ICombatEntity entity, TemporaryEffect effect) {
	}

	public void OnTemporaryEffectReverted(ICombatEntity entity, TemporaryEffect effect) {
	}
}
