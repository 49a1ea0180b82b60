/*
 * Deploys a building's warbands when enemies come near. Trigger events gather enemy units, and a
 * coroutine polls every 0.1 s until one is alive and in range, then deploys each undeployed
 * warband at the building's deploy point. If the building dies first, the warbands deploy anyway
 * and each member takes a hit. Animating is always false, so BuildingController keeps replaying
 * idle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GarleVel.Battle;
using GarleVel.Utils;

public class BuildingDefensiveCombatAI : BuildingGenericAI {
 	const float timeBetweenTargetChecks = 0.1f;
	/// <summary>
	/// The name of the anchor point which enemy warbands should appear from in this building.
	/// </summary>
	const string anchorpointName = "Deploy";


	private WaitForSeconds waitForTimeBetweenTargetChecksSecs;


	public bool IsDeployed
	{get{return isDeployed;}}
	private Target target;
	/// <summary>
	/// Used to prevent deploying more than once.
	/// </summary>
	private bool isDeployed = false;
	/// <summary>
	/// Reference to the warbands that should deploy.
	/// </summary>
	private ELNERO_List<GarleVel.Battle.Warband> deployWarbands;
	
	public override bool Animating()
	{
	  	return false;
	}
	
	public void Start () {
		waitForTimeBetweenTargetChecksSecs = new WaitForSeconds(timeBetweenTargetChecks);
		StartCoroutine(UpdateAI());
	}

	/// <summary>
	/// The loop exits as soon as any warband deploys or the building dies; only the death path
	/// below runs afterwards.
	/// </summary>
	IEnumerator UpdateAI() {
		while (!isDeployed && building.IsAlive()) {
			if (target == null || !target.GetEntity().IsAlive() || !IsInCombatRange(target)) {
				target = findTarget();
			}

			if (target != null) {
				deployWarbands = building.GetWarbands();
				for(int i = 0; i < deployWarbands.Count; i++)
				{
					if(deployWarbands[i] != null && !deployWarbands[i].IsDeployed())
					{
						deployWarbands[i].Deploy(FindDeployPointTile(),true,true); 
						isDeployed = true;
					}
				}
			}
			yield return waitForTimeBetweenTargetChecksSecs;
		}
		// Runs only when the building died before any deployment.
		if (!isDeployed && !building.IsAlive()) {
			deployWarbands = building.GetWarbands();
			for(int i = 0; i < deployWarbands.Count; i++)
			{
				if(deployWarbands[i] != null && !deployWarbands[i].IsDeployed())
				{
					deployWarbands[i].Deploy(FindDeployPointTile(),true,true);
					isDeployed = true;
					yield return null; // let the deployment stuff do its thing.
					// Each hit is truncated to int, so a member with 12 max HP takes 2, and the
					// hit passes a null aggressor.
					for(int y = 0; y < deployWarbands[i].members.Count; y++)
					{
						deployWarbands[i].members[y].Hit((int)(deployWarbands[i].members[y].GetCombatStats().maxHitPoints*0.2f), null); // 20% hp....
					}
				}
			}
		}

	}

	/// <summary>
	/// The warbands just dump everywhere and anywhere when deployed, so we have to explicitly figure out where they should show up.
	/// </summary>
	/// <returns>The deploy position for enemy warbands.</returns>
	Vector2 FindDeployPointTile()
	{
		// Takes the first child transform named Deploy, in any letter case, whose tile is a valid
		// enemy deploy position.
		Transform[] test =  building.gameObject.GetComponentsInChildren<Transform>();
		string loweranchorpointname = anchorpointName.ToLowerInvariant();
		for(int i = 0; i< test.Length;i++)
		{
			if(test[i].name.ToLowerInvariant() == loweranchorpointname && TileMap.Instance.IsValidWarbandEnemyDeployPosition(TileMap.Instance.GetTileLocationFromWorldPos(test[i].position),null))
			{
				return TileMap.Instance.GetTileLocationFromWorldPos(test[i].position);
			}
		}
		// Without such a child, it starts from the base location, or from the start position when
		// the base is (-1, -1), and subtracts the first perimeter tile or else the first footprint
		// tile. For example, base (10, 8) minus perimeter (1, 0) gives (9, 8).
		Vector2 defaultDeployPoint = building.TileMapBaseLoc != new Vector2(-1,-1) ? building.TileMapBaseLoc : new Vector2(building.TileMapStartPosX,building.TileMapStartPosY);
		if (building.Perimeter != null && building.Perimeter.Count>0) 
		{
			defaultDeployPoint -= building.Perimeter[0];
		}
		else
		{
			defaultDeployPoint -= building.Footprint[0];
		}
		return defaultDeployPoint;
	}

	//stolen from Buildingcombatai
	public bool IsInCombatRange(Target testTarget) {
		if (testTarget == null) {
			return false ;
		}
		if (testTarget.IsCombatEntity()) {
			TileItem item = testTarget.GetEntity() as TileItem;
			// Uses the same tile check as BuildingCombatAI but with no minimum: any covered tile
			// whose decremented distance to a footprint tile is at most the range passes. For
			// example, with range 2, a raw distance of 3 passes.
			TileMap.Instance.GetAllSmallerTilesWithinBuildingTileWorldPos( TileMap.Instance.GetWorldPosFromTileLoc(item.TileMapBaseLoc), ref isInCombatRangeFromTiles);
			int range = building.GetCombatStats().range;
			foreach(Vector2 tile in isInCombatRangeFromTiles )
			{
				foreach(Vector2 footprintTile in building.Footprint)
				{
					Vector2 targetTile =  building.TileMapBaseLoc - footprintTile;
					int distance = TileMapUtils.DistanceTileBased(tile, targetTile);
					distance--;
					if (distance <= range )
					{
						return  true;
					}
				}
			}
			return false;
		}
		return false;
	}
	
	private ELNERO_List<Vector2> isInCombatRangeFromTiles = new ELNERO_List<Vector2>();
	// stolen from Buildingcombatai

	HashSet<Unit> possibleTargets = new HashSet<Unit>();
	Target tryTarget;

	/// <summary>
	/// Returns the first live candidate in range, in set order; canTarget accepts every unit.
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
		return true;
	}

	void OnTriggerEnter(Collider other) {
		Unit unit = other.transform.parent.GetComponent<Unit>();
		// Collection stops once deployed or dead; as in BuildingCombatAI, the Unit is read from
		// the collider's parent.
		if (!isDeployed && building.IsAlive() && unit != null && unit.GetTeam() != building.GetTeam()) {
			possibleTargets.Add(unit);
		}
	} //stolen from buildingcombat ai
	
	/// <summary>
	/// Removes a unit that leaves range so it is not picked later.
	/// </summary>
	void OnTriggerExit(Collider other) {
		Unit unit = other.transform.parent.GetComponent<Unit>();
		if (unit != null && possibleTargets.Contains(unit)) {
			possibleTargets.Remove(unit);
		}
	}// stolen from Buildingcombatai
}
