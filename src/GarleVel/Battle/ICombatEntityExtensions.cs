/*
 * Builds and runs attacks for combat entities, checks whether an ability's effect prefabs can be
 * played, finds the attack anchor on an entity, and answers questions about movement and
 * targeting. Attack picks an effect name and sound from a Unit, or from a Building's magic ability
 * or plain attack effect, and passes a new Damage ability to UseAbility. UseAbility borrows effect
 * prefabs from the ObjectManager pool and resolves a launch point through FindLaunchPoint or a
 * temporary transform. It plays each effect, then the sound, then calls AttackStarted.
 */
using UnityEngine;
using GarleVel.Battle;
using GarleVel.Utils;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace GarleVel.Battle
{
	/// <summary>
	/// Static class for extending ICombatEntity in functionality without bloating the class itself.
	/// </summary>
	public static class ICombatEntityExtensions
	{
		// Name of anchor point in Unity prefab to base attack effect on.
		// Should also have an optional 'direction suffix', i.e. Attack_left, Attack_right, Attack_back
		private const string anchorpointName = "Attack";
		
		public static void Attack (this ICombatEntity entity, ICombatEntity target, int damage)
		{
			Attack (entity, target);
		}
		
		public static void Attack (this ICombatEntity entity, ICombatEntity target)
		{
			// A one-element array so the chosen name fits EffectNames. It stays null, and the
			// sound stays empty, when no branch below sets it, and UseAbility then calls Apply
			// directly.
			string[] attackEffectName = new string[1];
			string attackSound = string.Empty;

			Unit unit = entity as Unit;
			if (unit != null) {
				attackEffectName[0] = unit.AttackEffectName;
				attackSound = unit.AttackSound;
			} else {
				Building building = entity as Building;
				if (building != null) {
					if(building.HasTag ("magic_building")){
						Ability ability = null;
						
						// Defensive mode uses the defense ability's first effect. Every other
						// mode, including unlisted ones, falls through to the offensive case. An
						// empty first name leaves the slot null.
						switch (building.Data.BuildingMode) {
						case GameData.BuildingMode.MAGIC_DEFENSIVE:
							ability = building.MagicDefenseAbility;
							if(ability != null && ability.EffectNames != null && ability.EffectNames.Length > 0 && !string.IsNullOrEmpty(ability.EffectNames[0]))
								attackEffectName[0] = ability.EffectNames[0];
							break;
						case GameData.BuildingMode.MAGIC_OFFENSIVE:
						default:
							ability = building.MagicOffenseAbility;
							if(ability != null && ability.EffectNames != null && ability.EffectNames.Length > 0 && !string.IsNullOrEmpty(ability.EffectNames[0]))
								attackEffectName[0] = ability.EffectNames[0];

							// special case: magic attack sound.
							if(building.Data.template.faction == GameData.Faction.HUMANS){
								// Lightning and this fixed sound are extra to the ability, whose
								// own sound is always empty for buildings.
								building.LightningEffect(building, target);
								SoundManager.PlaySoundAndForget("bv_human_magicbuilding_lightning");
							}else if(building.Data.template.faction == GameData.Faction.TEGU){
								SoundManager.PlaySoundAndForget("global_magicbuilding_shield");
							}
							break;
						}
					}else{
						attackEffectName[0] = building.AttackEffectName;
					}
				}
			}
			
			// A fresh ability is built for each attack, so the cooldown set in UseAbility lands on
			// this throwaway instance.
			UseAbility (entity, new Ability (Ability.AbilityType.Damage, attackEffectName, attackSound), target);
		}

		/// <summary>
		/// Returns true when the first effect name is empty. Otherwise each prefab needs an
		/// AttackEffect, and effects that don't move to the target need an anchor. The finally
		/// block returns each pooled object, even on an early false.
		/// </summary>
		public static bool IsAbilityReady (this ICombatEntity entity, Ability ability)
		{
			string[] effectNames = ability.EffectNames;
			if (effectNames != null && effectNames.Length > 0 && !string.IsNullOrEmpty(effectNames[0])) 
			{
				AttackEffect effect = null;
				for(int i = 0; i < effectNames.Length; i++){
					GameObject effectPrefab = Singleton<ObjectManager>.Instance.GetObject(effectNames[i]);
					try
					{
						effect = effectPrefab.GetComponent<AttackEffect> ();
						if (!effect) {
							return false;
						}

						if (!effect.MoveToTarget) {
							Transform launchPoint = entity.FindLaunchPoint ();
							if (launchPoint == null) {
								return false;
							}
						}
					}
					finally
					{
						Singleton<ObjectManager>.Instance.ReturnObject(effectPrefab);
					}
				}
			}
			return true;
		}

		public static void UseAbility (this ICombatEntity entity, Ability ability, ICombatEntity target)
		{
			string[] effectNames = ability.EffectNames;
			string soundName = ability.SoundName;

			// The cooldown starts before anything plays, so it is set even if a missing
			// AttackEffect aborts the method.
			ability.TriggerCooldown ();
			// With no first effect name the ability applies at once. Otherwise Apply is not called
			// here, and each effect's Play receives the ability instead.
			if (effectNames == null || effectNames.Length < 1 || effectNames[0]==null || effectNames[0].Equals(string.Empty)) {
				ability.Apply (entity, target);
			} else {
				AttackEffect effect = null;
				for(int i = 0; i < effectNames.Length; i++){
					if(effectNames[i]==null || string.IsNullOrEmpty(effectNames[i]))
						continue;

					GameObject effectPrefab = Singleton<ObjectManager>.Instance.GetObject(effectNames[i]);
					
					effect = effectPrefab.GetComponent<AttackEffect> ();
					
					// A prefab without AttackEffect is destroyed rather than pooled. The return
					// skips any remaining effects, the sound and AttackStarted.
					if (!effect) {
						Debug.LogError ("Attack effect prefab is missing a script that extends AttackEffect");
						Object.Destroy (effectPrefab);
						return;
					}

					Transform launchPoint;
					if (effect.MoveToTarget) {
						launchPoint = target.GetGameObject ().transform;
					} else {
						launchPoint = entity.FindLaunchPoint ();
						if (launchPoint == null) {
							// A temporary anchor sits at the origin of the sprite child, or of the
							// root if there is none, with up pointing left. Its name marks it for
							// removal after Play.
							launchPoint = new GameObject (string.Format ("{0} temp", anchorpointName)).transform;
							GameObject entityGameObject = entity.GetGameObject ();
							ELNERO_Sprite entitySprite = entityGameObject.GetComponentInChildren<ELNERO_Sprite> ();
							Transform entitySpriteTransform = (entitySprite != null) ? entitySprite.transform : entityGameObject.transform;
							launchPoint.parent = entitySpriteTransform;
							launchPoint.transform.localPosition = Vector3.zero;
							launchPoint.up = Vector3.left;
						}
					}

					//set the aoe size based on the equipment modification radius
					if (effect is ProjectileAOE) {
						ProjectileAOE aoeAttack = effect as ProjectileAOE;
						// The cast truncates: a radius of 2.7 becomes 2.
						aoeAttack.AOERange = (int)entity.GetCombatStats ().splashRadius;
					}

					effect.Play (entity, ability, launchPoint, target);
					if (launchPoint.name.Equals (string.Format ("{0} temp", anchorpointName))) {
						// Unity defers Destroy to the end of the frame, so Play can still read
						// this transform this frame.
						Object.Destroy (launchPoint.gameObject);
					}
				}
			}

			// play the sound effects after the attack effects so the attackstarted can trigger the sound effect as well
			if (!string.IsNullOrEmpty (soundName)) {
				SoundManager.PlaySoundAndForget (soundName);
			}
			entity.AttackStarted (target);
		}

		/// <summary>
		/// Searches every active transform, root included, for a case-insensitive "Attack" first.
		/// Only Buildings then try a name with the facing from their BuildingAnimator appended.
		/// Returns null if neither matches.
		/// </summary>
		public static Transform FindLaunchPoint (this ICombatEntity entity)
		{
			Transform[] transforms = entity.GetGameObject ().GetComponentsInChildren<Transform> ();
			string oldAnchorPointName = anchorpointName;
			for (int i = 0; i < transforms.Length; i++) {
				if (string.Equals (transforms [i].name, oldAnchorPointName, System.StringComparison.OrdinalIgnoreCase)) {
					return transforms [i];
				}
			}
			// Building-specific attack anchors
			if (entity is Building) {
				BuildingAnimator buildingAnimator = entity.GetGameObject ().GetComponentInChildren<BuildingAnimator> ();
				Facing facing = buildingAnimator.Facing;
				string anchorPointNameWithfacing = oldAnchorPointName + "_" + DirectionUtils.FacingToString (facing);
				for (int i = 0; i < transforms.Length; i++) {
					// Find anchor point with 'left, right, back, front' syntax, i.e. Attack_left
					if (string.Equals (transforms [i].name, anchorPointNameWithfacing, System.StringComparison.OrdinalIgnoreCase)) {
						return transforms [i];
					}
				}
			}

			return null;
		}

		public static bool IsMoving (this ICombatEntity entity)
		{
			return entity is Unit && IsMoving ((Unit)entity);
		}

		private static bool IsMoving (Unit unit)
		{
			UnitAISystem aiSystem = unit.AiSystem;
			LinkedList<BattleAction> actionQueue = aiSystem != null ? aiSystem.ActionQueue : null;
			// A unit counts as moving only while the head of its AI queue is a MoveAction.
			return aiSystem != null && actionQueue != null && actionQueue.Count > 0 && actionQueue.First.Value is MoveAction;
		}

		public static bool IsChasingTarget (this ICombatEntity source, ICombatEntity target)
		{
			// Only the target's movement is checked; the source just has to be a Unit.
			return source is Unit && target is Unit && IsMoving ((Unit)target);
		}

		/// <summary>
		/// All rules for what can be targeted and when should be in here.
		/// </summary>
		/// <param name="item">Item.</param>
		public static bool CanTarget (this ICombatEntity searcher, TileItem item)
		{
			// Only Units and Buildings of another team without the "indestructible" tag pass.
			// Every other TileItem is rejected.
			if (item is ICombatEntity) {

				if (item is Unit) {
					Unit u = item as Unit;
					if ( u.GetTeam () != searcher.GetTeam () && !u.HasTag ("indestructible"))
					{
						return true;
					}
					return false;
				} else if (item is Building) {
					Building b = item as Building;
					if ( b.GetTeam () != searcher.GetTeam () && !b.HasTag ("indestructible"))
					{
						return true;
					}
					return false;
				}
				return false;
			}
			return false;
		}
	}
}
