/*
 * Runs a building's visual state and attaches its combat behaviour. Start picks the death, upgrade
 * or idle animation from the instance data and, during a battle, adds one combat AI chosen by the
 * template as a child object. Update turns idle buildings to random facings and replays idle or
 * upgrade whenever no AI is animating, and it switches itself off when there is neither an AI nor
 * rotation. As the building's combat listener, it turns hits and heals into damage sounds and
 * animator damage levels, and death into the destroy and death animations.
 */
using UnityEngine;
using System.Collections.Generic;
using GarleVel.Battle;
using GarleVel.Utils;

public class BuildingController : ELNERO_MonoBehaviour, ICombatEntityListener {
	/// <summary>
	/// Bounds, in seconds, for the random pause between idle turns.
	/// </summary>
	private const float MinRotateWait = 2.0f;
	private const float MaxRotateWait = 6.0f;

	private BuildingAnimator animator;
	private Building building;
	private GameData.BuildingInstance instance;
	private GameData.BuildingTemplate template;

	private ELNERO_List<BuildingGenericAI> subroutines = new ELNERO_List<BuildingGenericAI>();

	private float LastRotateTime;
	/// <summary>
	/// Set once remaining HP falls below half, so the small-damage sound plays once per drop;
	/// OnHeal clears it when HP is back above half.
	/// </summary>
	private bool damageOverHalf;

	void Start () {
		animator = GetComponent<BuildingAnimator>();
		building = GetComponent<Building>();
		instance = building.Data;
		template = building.Data.template;

		building.RegisterListener(this);

		// Death is checked first, so a destroyed building that is still constructing plays death.
		if (instance.damageTaken >= building.Data.CurrentMaxHP()) {
			animator.PlayDeath();
		} else if (instance.status == GameData.BuildingInstance.Status.Upgrading || instance.status == GameData.BuildingInstance.Status.Constructing) {
			animator.PlayUpgrade(null, building.TileBaseSizeX / 2);
		} else {
			animator.PlayIdle();
		}

		// Combat AI is added only for combat templates, only in the attack or defend battle
		// states, and not while constructing or upgrading.
		if (template.combatAIType == GameData.BuildingCombatAIType.Offensive || template.combatAIType == GameData.BuildingCombatAIType.Defensive || template.combatAIType == GameData.BuildingCombatAIType.Magic) {
			if (GameManager.Instance.CurrentState == GameData.GameStates.tilemap_battle_attack || GameManager.Instance.CurrentState == GameData.GameStates.tilemap_battle_defend) {
				if (building.Data.status != GameData.BuildingInstance.Status.Constructing && building.Data.status != GameData.BuildingInstance.Status.Upgrading) {
					if (template.combatAIType == GameData.BuildingCombatAIType.Offensive) {
						AddOffensiveCombatAI();
					}
					else if (template.combatAIType == GameData.BuildingCombatAIType.Defensive) {
						AddDefensiveCombatAI();
					}
					else if (template.combatAIType == GameData.BuildingCombatAIType.Magic) {
						AddMagicCombatAI();
					}
				}
			}
		}
	}

	public void AddOffensiveCombatAI() {
		BuildingCombatAI ai = AddSubroutine<BuildingCombatAI>();
		AddCombatAIComponents(ai);
	}

	public void AddDefensiveCombatAI() {
		BuildingDefensiveCombatAI ai = AddSubroutine<BuildingDefensiveCombatAI>();
		AddCombatAIComponents(ai);
	}

	/// <summary>
	/// The AI type depends on the faction; any other faction logs an error and the building gets no
	/// magic AI.
	/// </summary>
	public void AddMagicCombatAI() {
		BuildingMagicCombatAI ai = null;
		switch (template.Faction) {
			case GameData.Faction.DWARVES:
				ai = AddSubroutine<BuildingMagicDwarfCombatAI>();
				break;
			
			case GameData.Faction.HUMANS:
				ai = AddSubroutine<BuildingMagicHumanCombatAI>();
				break;

			case GameData.Faction.TEGU:
				ai = AddSubroutine<BuildingMagicTeguCombatAI>();
				break;
			default:
				Debug.LogError("No magic building AI for " + template.Faction);
				break;
		}
		if (ai != null) 
		{
			AddCombatAIComponents(ai);
		}

	}

	/// <summary>
	/// The trigger sphere spans the combat range in world units; for example, range 3 with a tile
	/// width of 2 gives a radius of 6. The kinematic Rigidbody lets the AI receive trigger events
	/// without being moved by physics.
	/// </summary>
	public void AddCombatAIComponents(BuildingGenericAI ai){
		SphereCollider range = ai.gameObject.AddComponent<SphereCollider>();
		range.radius = building.GetCombatStats().range * TileMap.Instance.TileUnitSizeWidth;
		range.isTrigger = true;

		Rigidbody rb = ai.gameObject.AddComponent<Rigidbody>();
		rb.isKinematic = true;
	}

	void Update () {
		if (animator == null) {
			Debug.LogError("BuildingController.Update(): " + building.GetName() + " animator is null!");
			return;
		}

		// Idle turning runs only for an operating, living, rotating building once the random wait
		// has passed.
		if (instance.status == GameData.BuildingInstance.Status.Operating && animator != null && animator.Rotates() && Time.time > LastRotateTime && building.IsAlive()) {
			// Replay video counts as targeting, so no random turns happen during it; otherwise any
			// combat AI with a target suppresses them.
			bool IsTargetting = GameManager.Instance.CurrentState == GameData.GameStates.tilemap_replay_video;
			for (int i = 0; i < subroutines.Count && !IsTargetting; i++) {
				if (subroutines[i] is BuildingCombatAI) {
					BuildingCombatAI combatAI = subroutines[i] as BuildingCombatAI;
					if (combatAI.CurrentTarget != null) {
						IsTargetting = true;
					}
				}
			}
			if (!IsTargetting) {
				// The next turn is due 2 to 6 seconds from now, drawn again each time.
				LastRotateTime = Time.time + Random.Range(MinRotateWait, MaxRotateWait);

				List<Facing> options = new List<Facing>();

				// The candidate facings match the rotation type: 4, 6, 8 or 16 directions.
				switch (building.RotationType) {
					case Building.RotateType.FourWay:
						options.Add(Facing.EAST);
						options.Add(Facing.WEST);
						options.Add(Facing.NORTH);
						options.Add(Facing.SOUTH);
						break;

					case Building.RotateType.SixWay:
						options.Add(Facing.EAST);
						options.Add(Facing.WEST);
						options.Add(Facing.NE);
						options.Add(Facing.SE);
						options.Add(Facing.SW);
						options.Add(Facing.NW);
						break;
                    
                    case Building.RotateType.EightWay:
					    options.Add(Facing.EAST);
					    options.Add(Facing.WEST);
					    options.Add(Facing.NORTH);
					    options.Add(Facing.SOUTH);			
						options.Add(Facing.NE);
						options.Add(Facing.SE);
						options.Add(Facing.SW);
						options.Add(Facing.NW);                        
					    break;

					case Building.RotateType.SixteenWay:
						options.Add(Facing.EAST);
						options.Add(Facing.WEST);
						options.Add(Facing.NORTH);
						options.Add(Facing.SOUTH);			
						options.Add(Facing.NE);
						options.Add(Facing.SE);
						options.Add(Facing.SW);
						options.Add(Facing.NW);
						options.Add(Facing.NNE);
						options.Add(Facing.ENE);
						options.Add(Facing.NNW);
						options.Add(Facing.WNW);
						options.Add(Facing.SSE);
						options.Add(Facing.ESE);
						options.Add(Facing.SSW);
						options.Add(Facing.WSW);
						break;
				}

				Facing randomFacing = options[Random.Range(0, options.Count)];
				animator.PlayRotate(randomFacing);
			}
		}

		// With no AI and no rotation there is nothing left to update, so the component disables
		// itself.
		if (subroutines.Count == 0 && !animator.Rotates()) {
			enabled = false;
		} else {

			if (building == null || !building.IsAlive()) {
				return;
			}
			
			// Any animating AI owns the animator this frame; otherwise idle or upgrade is
			// requested again on every frame.
			BuildingGenericAI subroutine = null;
			for (int i = 0; i < subroutines.Count; i++) {
				subroutine = subroutines[i];
				if (subroutine.Animating()) {
					return;
				}
			}

			if (instance.status == GameData.BuildingInstance.Status.Constructing || instance.status == GameData.BuildingInstance.Status.Upgrading) {
				animator.PlayUpgrade(null, building.TileBaseSizeX / 2);
			} else {
				animator.PlayIdle();
			}
		}
	}

	/// <summary>
	/// Reuses a T already under this object. Otherwise it creates a child named after the type at
	/// the building's origin, tracks it in subroutines and returns it.
	/// </summary>
	T AddSubroutine<T>() where T : BuildingGenericAI {
		if (GetComponentInChildren<T>()) {
			return GetComponentInChildren<T>();
		}
		GameObject subroutineGO = new GameObject(typeof(T).ToString());
		subroutineGO.transform.parent = transform;
		subroutineGO.transform.localPosition = Vector3.zero;

		T ai = subroutineGO.AddComponent<T>();
		subroutines.Add(ai);
		return ai;
	}

	void RemoveSubroutine<T>() where T : BuildingGenericAI {
		T ai = GetComponent<T>();
		if (ai) {
			subroutines.Remove(ai);
			ObjectManager.Instance.ReturnObject(ai.gameObject);
		}
	}

	// ICombatEntityListener.
	public void OnDeployed(ICombatEntity entity) {}
	public void OnAttackStarted(ICombatEntity entity, ICombatEntity target) {}

	/// <summary>
	/// Logs a callback from another entity but still handles it.
	/// </summary>
	public void OnHit(ICombatEntity entity, int damage, ICombatEntity aggressor) {
  		if (entity != building) {
  		  Debug.Log("Weird callback on building controller for " + building.name);
  		}
		
   		// The value is the fraction of HP left: 120 damage out of 200 max gives 0.4. The first hit
   		// that crosses below half plays the small-damage sound and sets the flag, and later hits
   		// play the regular one.
   		float damagePercentage = 1.0f - (float)instance.damageTaken / (float)building.Data.CurrentMaxHP();
		if (damagePercentage < 0.5f && !damageOverHalf) {
		  damageOverHalf = true;
 	 	  SoundManager.PlaySoundAndForget("BV_Structure_Damage_Small", 1.0f, null, 0, null);
 	 	  
  		} else {
   		  SoundManager.PlaySoundAndForget("BV_Structure_Damage", 1.0f, null, 0, null);
  		}
  
  		animator.SetDamagePercentage(damagePercentage);
	}

	public void OnHeal(ICombatEntity entity, int healAmount) {
  		if (entity != building) {
   		 	Debug.Log("Weird callback on building controller for " + building.name);
  		}
   		float damagePercentage = 1.0f - (float)instance.damageTaken / (float)building.Data.CurrentMaxHP();
   		animator.SetDamagePercentage(damagePercentage);
		// Re-arms the small-damage sound once HP is back above half.
		if (damagePercentage > 0.5f) {
   		 damageOverHalf = false;
 		}
	}

	/// <summary>
	/// Frees the building's tile location, removes the combat AI and plays the destroy animation,
	/// with the death animation following through the callback.
	/// </summary>
	public void OnDeath(ICombatEntity entity) {
		if (TileMap.Instance != null) {
			TileMap.Instance.RemoveTileItemFromLocation(building);
		}
		RemoveSubroutine<BuildingCombatAI>();
		animator.PlayDestroy(new Callback(gameObject, "DestroyedAnimationComplete"));
		SoundManager.PlaySoundAndForget("BV_Structure_Damage_Large", 1.0f, null, 0, null);
	}

	/// <summary>
	/// Called by name through the Callback passed to PlayDestroy.
	/// </summary>
	void DestroyedAnimationComplete() {
		animator.PlayDeath();
	}

	public void OnOrderReceived(ICombatEntity entity, Order order) {}
	public void OnPlanningComplete(ICombatEntity entity, Order order, ELNERO_List<BattleAction> actions) {}

	public void OnTargetDestroyed(ICombatEntity fromEntity, ICombatEntity destroyedEntity) {}

	public void ChangeCharge(ICombatEntity entity, int charge)
	{}
	public void OnTemporaryEffectApplied(ICombatEntity entity, TemporaryEffect effect)
	{}
	public void OnTemporaryEffectReverted(ICombatEntity entity, TemporaryEffect effect)
	{}
}
