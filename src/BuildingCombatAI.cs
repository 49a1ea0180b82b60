/*
 * Runs a building's attack loop: trigger events collect enemy units as candidates, and a coroutine
 * started after a staggered delay keeps a live, in-range target, turns the building toward it and
 * plays the attack animation at the building's attack rate. Damage lands only when the animator
 * raises its "hit" event. The trigger sphere and Rigidbody come from
 * BuildingController.AddCombatAIComponents.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GarleVel.Battle;
using GarleVel.Utils;

public class BuildingCombatAI : BuildingGenericAI {
	const float timeBetweenTargetChecks = 0.5f;

	private WaitForSeconds waitForTimeBetweenTargetChecksSecs;
	private WaitForSeconds waitForAttackRateSecs;
	private float cachedAttackRate;

	const float staggerIncrement = 0.2f;
	/// <summary>
	/// Shared by all instances: each Start adds 0.2 before waiting, so the first instance waits 0.2
	/// s and the second 0.4 s, and OnDestroy takes its share back.
	/// </summary>
	static float stagger = 0;

	private Target target;

	public Target CurrentTarget {
		get { return target; }
	}

	private bool animating = false;

	public override bool Animating()
	{
		return animating;
	}


	IEnumerator Start () {
		waitForTimeBetweenTargetChecksSecs = new WaitForSeconds(timeBetweenTargetChecks);
		UpdateAttackRateWaitFunction();
		
		stagger += staggerIncrement;
		yield return new WaitForSeconds(stagger);
		StartCoroutine(UpdateAI());
	}

	/// <summary>
	/// Rebuilds the WaitForSeconds only when attackRate changes, so a new rate applies from the
	/// next attack.
	/// </summary>
	private void UpdateAttackRateWaitFunction() {
		if (cachedAttackRate != building.GetCombatStats().attackRate) {
			cachedAttackRate = building.GetCombatStats().attackRate;
			waitForAttackRateSecs = new WaitForSeconds(cachedAttackRate);
		}
	}

	void OnEnable() {
		animator.listenForTrigger(OnAttackFire);
	}
	void OnDisable() {
		animator.stopListeningForTrigger(OnAttackFire);
	}

	void OnDestroy() {
		stagger -= staggerIncrement;
	}

	/// <summary>
	/// Ends when the building dies; each pass waits 0.5 s after a turn or when there is no target,
	/// and attackRate seconds after an attack.
	/// </summary>
	IEnumerator UpdateAI() {

		while (true) {
			if (!building.IsAlive()) {
				break;
			}

			if (target == null || !target.GetEntity().IsAlive() || !IsInCombatRange(target)) {
				target = findTarget();

			}

			if (target != null) {
				Facing newFacing;
				animating = true;

				// Aims from the base location minus half the base size; for example, base (10, 10)
				// with a size of 2 by 4 gives (9, 8).
				if (building.RotationType != Building.RotateType.None) {
					Vector2 buildingLoc = building.TileMapBaseLoc - new Vector2(building.TileBaseSizeX , building.TileBaseSizeY) / 2.0f;
					Vector2 targetLoc = target.GetEntity().GetTileMapBaseLoc();

					switch (building.RotationType) {
						case Building.RotateType.FourWay:
							newFacing = TileMap.Instance.GetDirection4Ways(buildingLoc, targetLoc);
							break;

						case Building.RotateType.SixWay:
							newFacing = TileMap.Instance.GetDirection6Ways(buildingLoc, targetLoc);
							break;

						case Building.RotateType.EightWay:
						    newFacing = TileMap.Instance.GetDirection8Ways (buildingLoc, targetLoc);
						    break;

						case Building.RotateType.SixteenWay:
							newFacing = TileMap.Instance.GetDirection16Ways(buildingLoc, targetLoc);
							break;

						default:
							newFacing = Facing.EAST;
							break;
					}
				}
				else {
					newFacing = animator.Facing;
				}

				// A facing change first turns the building, animated if it rotates, and the attack
				// waits for a later pass once the facing matches.
				if (newFacing != animator.Facing) {
					if (animator.Rotates()) {
						animator.PlayRotate(newFacing);
					}
					else {
						animator.Facing = newFacing;
					}
					yield return waitForTimeBetweenTargetChecksSecs;
				}
				else {
					animator.PlayAttack();
					UpdateAttackRateWaitFunction();
					yield return waitForAttackRateSecs;
				}
			}
			else {
				animating = false;
				yield return waitForTimeBetweenTargetChecksSecs;
			}
		}
	}

	public bool IsInCombatRange(Target testTarget) {
		if (testTarget == null) {
			return false ;
		}
		if (testTarget.IsCombatEntity()) {
			TileItem item = testTarget.GetEntity() as TileItem;
			// Fills the reused list with the small tiles covering the target's base tile, then
			// tests each one against every footprint tile.
			TileMap.Instance.GetAllSmallerTilesWithinBuildingTileWorldPos( TileMap.Instance.GetWorldPosFromTileLoc(item.TileMapBaseLoc), ref isInCombatRangeFromTiles);
			int minRange = building.GetCombatStats().range;
			float maxRange = building.GetCombatStats().minRange;
			int distance;
			foreach(Vector2 tile in isInCombatRangeFromTiles )
			{
				foreach(Vector2 footprintTile in building.Footprint)
				{
					Vector2 targetTile =  building.TileMapBaseLoc - footprintTile;
					distance = TileMapUtils.DistanceTileBased(tile, targetTile);
					distance--;

					// minRange holds the stats range and maxRange holds the stats minRange. A pair
					// passes when the decremented distance is at most the range and, unless
					// minRange is 0, above minRange. For example, with range 5 and minRange 2, a
					// raw distance of 4 gives 3 and passes, while a raw 3 gives 2 and fails.
					if (distance <= minRange )
					{
						if (maxRange ==0 || distance > maxRange)
						{
							return  true;
						}
						
					}
				}
			}
			return false;
		}
		return false;
	}

	private ELNERO_List<Vector2> isInCombatRangeFromTiles = new ELNERO_List<Vector2>();

	private void OnAttackFire(string animName, string eventString, int eventInt, float eventFloat) {
		if (eventString == "hit" && building != null && target != null) {
			building.Attack(target.GetEntity());
		}
	}

	HashSet<Unit> possibleTargets = new HashSet<Unit>();
	Target tryTarget;

	/// <summary>
	/// Returns the first live, targetable, in-range candidate in set order, or null.
	/// </summary>
	Target findTarget() {
		foreach (Unit unit in possibleTargets) {
			tryTarget = Target.CreateForCombatEntity(unit);
			if (unit.IsAlive() && canTarget(unit) && IsInCombatRange(tryTarget)) {
					return tryTarget;
			}
		}
		return null;
	}

	bool canTarget(Unit unit) {
		GameData.CombatStats bCS = building.GetCombatStats();
		if (bCS.targetElevation == GameData.CombatElevation.GroundAndAir) {
			return true;
		}

		if (unit.isGroundItem) {
			return bCS.targetElevation == GameData.CombatElevation.Ground;
		}

		return (bCS.targetElevation == GameData.CombatElevation.Air);
	}

	/// <summary>
	/// Reads the Unit from the collider's parent; only units of another team become candidates.
	/// </summary>
	void OnTriggerEnter(Collider other) {
		Unit unit = other.transform.parent.GetComponent<Unit>();
		if (unit != null && unit.GetTeam() != building.GetTeam()) {
			possibleTargets.Add(unit);
		}
	}

	void OnTriggerExit(Collider other) {
		Unit unit = other.transform.parent.GetComponent<Unit>();
		if (unit != null && possibleTargets.Contains(unit)) {
			possibleTargets.Remove(unit);
		}
	}
}
