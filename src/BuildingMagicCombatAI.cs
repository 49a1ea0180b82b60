using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GarleVel.Utils;
using GarleVel.Battle;

/// <summary>
/// Base for magic buildings. BattleStarted picks offensive or defensive mode once, starts that
/// mode's coroutine plus the range update, and subclasses decide what entering or leaving range
/// does.
/// </summary>
public abstract class BuildingMagicCombatAI : BuildingGenericAI {

	/// <summary>
	/// Animator bool names. They must match the parameters in the magic building's animator
	/// controller.
	/// </summary>
	public const string ON = "On";
	public const string DEFENSIVE = "Defensive";

	/// <summary>
	/// Set in BattleStarted. Before that it is null, so subclass code that reads it must not run
	/// earlier.
	/// </summary>
	protected Ability ability;
	
	// This is stored here so we can set the particle systems on / off in
	// the animation so we don't have to have separate prefabs for each
	// particle system effect
	private Animator magicAnimator;
	
	// Used to cache the units that are in range.
	// need to evaluate if the target is still in range in an AI update
	protected HashSet<Unit> possibleUnitTargets = new HashSet<Unit>();
	protected HashSet<Unit> verifiedUnitTargets = new HashSet<Unit>();
	
	// Need to cache buildings that are in range for magic buildings that
	// provide a defensive buff.
	protected ELNERO_List<Building> friendlyBuildingsInRange = new ELNERO_List<Building>();
	
	// This is how often the Range AI will check if the Units in range are still
	// valid to add/remove them from the verified unit targets.
	public float rangeAIUpdateFrequency = 0.3f;
	
	// Used to time the range AI update with the "rangeAIUpdateFrequency"
	protected WaitForSeconds waitForRangeAIUpdateSecs;
	
	// Used to time the frequency that the ability is used
	protected WaitForSeconds waitForAbilityCooldownSecs;
	
	/// <summary>
	/// Temporary list of units to remove from a target set during the range AI update.
	/// </summary>
	private ELNERO_List<Unit> unitsToRem = new ELNERO_List<Unit>();
	
	#region List of virtual/abstract functions.
	public abstract IEnumerator UpdateOffensiveAI();
	public abstract IEnumerator UpdateDefensiveAI();
	public abstract void UnitEnteredRange(Unit unit);
	public abstract void UnitExitedRange(Unit unit);
	#endregion
	
	#region Additional AI Functions
	/// <summary>
	/// Used to cache a list of tiles the IsInCombatRange to avoid constant
	/// recalculation of all of the tiles the building can see. Only used in
	/// the IsInCombatRange function
	/// </summary>
	private ELNERO_List<Vector2> isInCombatRangeFromTiles = new ELNERO_List<Vector2>();
	#endregion
	
	#region Building AI Framework
	// Magic  buildings do use the animator to indicate they are active.
	// this function prevents the base class from being triggered when
    // setting the magic animation.
    public override bool Animating() {
        // Always false, so the base class never treats this building as busy animating while the
        // magic animator is on.
        return false;
    }
	public void Start() {
		// Built once here, so later changes to rangeAIUpdateFrequency have no effect on a running
		// building.
		waitForRangeAIUpdateSecs = new WaitForSeconds(rangeAIUpdateFrequency);
		// Units move until battle starts (building._isActive is also set)
		// However, buildings (like Magic Buildings) that perform functions like Aura abilities
		// need to be ready to recieve events while those in battle still receive them.
		Dispatcher.Subscribe<StartBattleEventArgs>(BattleStarted);
	}
	
	void OnDestroy() {
		// Pairs with the Subscribe in Start, so the dispatcher does not call BattleStarted on a
		// destroyed object.
		Dispatcher.Unsubscribe<StartBattleEventArgs>(BattleStarted);
	}
	
	/// <summary>
	/// A building with zero or negative charge can't activate. Subclasses narrow this further.
	/// </summary>
	protected virtual bool CanActivateAbility {
		get { return building.IsAlive() && building.Data.charge>0; }
	}
	
	public void BattleStarted(object sender, StartBattleEventArgs args) {
		// Runs before the mode coroutines start, because the defensive coroutines buff
		// friendlyBuildingsInRange on their first step.
		RefreshNearbyBuildings();
		// Fetched here and not in Start. SetToOn, SetToOff and the mode setters all read
		// magicAnimator, so they fail if called before the battle starts.
		magicAnimator = transform.parent.GetComponent<Animator>();
	    
		if (building.Data.BuildingMode == GameData.BuildingMode.MAGIC_OFFENSIVE) {
			ability = building.MagicOffenseAbility;
			
			// The cooldown wait is cached once. Changing ability.Cooldown afterwards does not
			// change the interval.
			waitForAbilityCooldownSecs = new WaitForSeconds(ability.Cooldown);
			
			SetToOffensive();
			StartCoroutine(UpdateOffensiveAI());
		} else {
			ability = building.MagicDefenseAbility;
			
			waitForAbilityCooldownSecs = new WaitForSeconds(ability.Cooldown);
			SetToDefensive();
			StartCoroutine(UpdateDefensiveAI());
		}
		
		// Units are only verified, and UnitEnteredRange only fires, from this loop, at most once
		// every rangeAIUpdateFrequency seconds.
		StartCoroutine(RangeAIUpdate());
	}
	
	private void RefreshNearbyBuildings() {
		if (building != null) {
			friendlyBuildingsInRange = building.FindAffectedBuildingsForMagicBuildingDefensiveEffect();
		}
	}

	// When another ai randomly moves into the towers collider area...
	void OnTriggerEnter(Collider other) {
		// cache the unit in the possible target list since we don't know it's exact position
		// until the range AI updates
		Unit unit = other.transform.parent.GetComponent<Unit>();
		if (unit != null) {
			// The trigger only suggests a target. The range update checks tile distance before the
			// unit reaches verifiedUnitTargets.
			possibleUnitTargets.Add(unit);
		}
	}
	
	void OnTriggerExit(Collider other) {
		Unit unit = other.transform.parent.GetComponent<Unit>();
		if (unit != null) {
			// Only the unverified set is cleared here. A verified unit that leaves the trigger is
			// dropped later, when IsInCombatRange fails.
			possibleUnitTargets.Remove(unit);
		}
	}
	#endregion
	
	#region Magic Building Controls
	public void SetToOn() {
		// Returning early when already on keeps the activation sound from replaying every time a
		// unit enters or a hit lands.
		if (magicAnimator.GetBool(ON) || building == null || !CanActivateAbility) {
			return;
		}
		magicAnimator.SetBool(ON, true);
		if (building != null && building.Data.BuildingMode == GameData.BuildingMode.MAGIC_DEFENSIVE) {
			SoundManager.PlaySoundAndForget("global_magicbuilding_shield");
		}
		else {
			SoundManager.PlaySoundAndForget("global_magicbuilding_offensive");
		}
	}
	
	public void SetToOff() {
		magicAnimator.SetBool(ON, false);
	}
	
	public void SetToDefensive() {
		magicAnimator.SetBool(DEFENSIVE, true);
	}
	
	public void SetToOffensive() {
		magicAnimator.SetBool(DEFENSIVE, false);
	}
	#endregion
	
	#region Magic Building AI
	/// <summary>
	/// Moves units between possibleUnitTargets and verifiedUnitTargets. Each set is collected first
	/// and removed after its loop, because removing inside foreach over a HashSet would throw.
	/// </summary>
	private void UpdateValidUnitTargets() {
		unitsToRem.Clear();
		
		// Check to see if any existing verified targets have moved out of range or have otherwise
		// become invalid targets.
		foreach (Unit targetUnit in verifiedUnitTargets) {
			// UnitExitedRange runs before the unit is removed, so subclasses can still undo
			// effects tied to it.
			if (!targetUnit.IsAlive() || !canTarget(targetUnit) || !IsInCombatRange(targetUnit)) {
				UnitExitedRange(targetUnit);
				unitsToRem.Add(targetUnit);
				// A unit that is still alive and targetable goes back to the possible set, so it
				// can be verified again if it returns without a new trigger event.
				if (targetUnit.IsAlive() && canTarget(targetUnit)) {
					possibleUnitTargets.Add(targetUnit);
				}
			}
		}
		for (int i=0; i<unitsToRem.Count; i++) {
			verifiedUnitTargets.Remove(unitsToRem[i]);
		}
		unitsToRem.Clear();
		
		// Check to see if any possible targets are in range to be added to the list.
		foreach (Unit targetUnit in possibleUnitTargets) {
			// A unit added to verifiedUnitTargets here is not re-checked until the next update.
			if (targetUnit.IsAlive() && canTarget(targetUnit) && IsInCombatRange(targetUnit)) {
				UnitEnteredRange(targetUnit);
				verifiedUnitTargets.Add(targetUnit);
				unitsToRem.Add(targetUnit);
			}
		}
		for (int i=0; i<unitsToRem.Count; i++) {
			possibleUnitTargets.Remove(unitsToRem[i]);
		}
	}
	
	private IEnumerator RangeAIUpdate() {
		// Stops once the building dies. After that the target sets are no longer maintained.
		while(building.IsAlive()) {
			UpdateValidUnitTargets();
			yield return waitForRangeAIUpdateSecs;
		}
	}
	
	private bool canTarget(Unit unit) {
		GameData.CombatStats stats = building.GetCombatStats();
		
		if (stats.targetElevation == GameData.CombatElevation.GroundAndAir) {
			return true;
		}
		
		// With a single elevation, ground units match only Ground and every other unit matches
		// only Air.
		if (unit.isGroundItem) { return stats.targetElevation == GameData.CombatElevation.Ground; }
		return stats.targetElevation == GameData.CombatElevation.Air;
	}

	// Instead of caluclating the distance from the tower's position, calculate the distance
	// from the closest tile to the unit.
	public bool IsInCombatRange(Unit testTarget) {
		// Check the default unity engine null
		if (testTarget == null) { return false; }

		TileItem entityExt = testTarget;
		Singleton<TileMap>.Instance.GetAllSmallerTilesWithinBuildingTileWorldPos(Singleton<TileMap>.Instance.GetWorldPosFromTileLoc(
			entityExt.TileMapBaseLoc), ref isInCombatRangeFromTiles);

		int doneSearchingRadius = building.getSightRadius();
		int dist;
		
		Vector2 temp = building.GetTileMapBaseLoc();
		// Moves the building's base location back by half its footprint, in integer tiles. For
		// example, a 3x3 footprint shifts it by 1 on each axis.
		temp.x -= (int)((building.TileBaseSizeX)/2);
		temp.y -= (int)((building.TileBaseSizeY)/2);
		temp = Singleton<TileMap>.Instance.GetBuildingTileLocationFromWorldPos(Singleton<TileMap>.Instance.GetWorldPosFromTileLoc(temp));
		foreach (Vector2 tileLoc in isInCombatRangeFromTiles) {
			dist = TileMapUtils.DistanceTileBased(tileLoc, temp);
			// Takes one tile off each distance, so a unit one tile beyond the sight radius still
			// counts as in range.
			dist -= 1;
			// Returns at the first of the unit's tiles within range, so one tile in range is
			// enough.
			if (dist <= doneSearchingRadius) {
				return true;
			}
		}
		
		return false;
	}
	#endregion
}
