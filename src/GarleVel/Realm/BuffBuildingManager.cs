using UnityEngine;

using System;
using System.Collections.Generic;

using GameData;
using GarleVel.Utils;



namespace GarleVel.Realm
{
	// This class is the backend for what buildings in the game are currently buffed by other buildings.
	// This class will keep track of the lifecycle of the buff buildings in the game, and provide functions to easily sort out the buffs for any specific building.
	public class BuffBuildingManager 
	{
		// Some small helper class to keep the data organized
		public class BuffData
		{
			public string BuildingId;
			public BuildingInstance BuildingInst;
			
			public BuffBuildingType BuffType;
			public DateTime BuildingStartTime;
			public DateTime BuildingEndTime;
			public Vector2 BuildingPosition;
			public float BuildingRange;
			public float BuffAmount;
			
			public BuffData()
			{ }
			
			/// <summary>
			/// Permanent buffs end at DateTime.MaxValue and so never expire. A temporary one whose
			/// removal time was MinValue has an end time at or before now and counts as expired at
			/// once.
			/// </summary>
			public bool IsExpired()
			{ return (BuildingEndTime <= ServerTime.ServerNow); }
		}
		
		private ELNERO_List<BuffData>                                      buffs;                  // Current list of all buffs in the game
		private ELNERO_List<BuffData>                                      emptyBuffList;          // Just a stupid optimization to pass a saved empty list when no buffs are found
		private Dictionary<BuildingInstance, ELNERO_List<BuffData>>        cachedBuildingBuffLists; // Saved list of buffs for every building. [Profile] Made this a cache so there wasn't constant allocations going on when querying buildings
		
		
		// Builds the buff backend
		public BuffBuildingManager()
		{
			buffs = new ELNERO_List<BuffData>();
			cachedBuildingBuffLists = new Dictionary<BuildingInstance, ELNERO_List<BuffData>>();
			// This one instance is returned to every caller whose building has no matching buff,
			// so nothing may ever be added to it.
			emptyBuffList = new ELNERO_List<BuffData>(1);
		}
		
		// Registers a building as a buff building. This will create the new building that needs to be added to any calculations
		public void RegisterBuffBuilding(BuildingInstance bldg)
		{
			// Only templates tagged "buff_building" are registered. Anything else is logged and
			// ignored.
			if (bldg.template.HasTag ("buff_building") == false)
			{
				Debug.LogError("Attempting to add buff building that doesn't have buff data!");
				return;
			}
			
			// Create the new data
			BuffData newData = new BuffData();
			
			// grab the attributes for the requested level
			BuildingLevelAttributes attrs = bldg.template.GetAttrsByLevel(bldg.level);
			
			// handle temporary buildings
			if (bldg.template.HasTag ("temp_building") == true)
			{
				// See if this building is already in the process of being destroyed??? This would be weird..
				newData.BuildingEndTime = bldg.removeAtTime;
				
				// MinValue means no removal time is set, so the start time stays at its default.
				// Otherwise start = end minus duration, e.g. removal at 12:00 with a duration of
				// 3600 s gives a start of 11:00.
				if (newData.BuildingEndTime != DateTime.MinValue)
				{
					newData.BuildingStartTime = newData.BuildingEndTime - TimeSpan.FromSeconds(attrs.BuildingDuration);
				}
			}
			else
			{
				// mark this as a permanent building
				newData.BuildingStartTime = DateTime.UtcNow;
				// MaxValue keeps IsExpired false for as long as the building exists.
				newData.BuildingEndTime = DateTime.MaxValue;
			}
			
			newData.BuildingId = bldg.id;
			newData.BuildingInst = bldg;
			
			newData.BuffType = attrs.BuffType;
			newData.BuffAmount = attrs.BuffAmount;
			
			// A range of exactly 999 is treated as unlimited by IsInRange.
			newData.BuildingRange = bldg.GetCombatStats().range;
			
			// Grab the tile position and convert to world space units
			//   ** We can't use the UpdateBuildingPosition function because it needs the buffs to already exist **
			newData.BuildingPosition = new Vector2(
				(float)(bldg.mapTilePosX * 2 + 1),
				(float)(bldg.mapTilePosY * 2 + 1));

			// Check for a previous buff for this building (replace it if found)
			bool found = false;
			// Matching by id means registering the same building again, for example at a new
			// level, replaces its entry instead of adding a second one.
			for (int idx = 0; idx < buffs.Count; idx++)
			{
				BuffData data = buffs[idx];
				
				if (data.BuildingId == bldg.id)
				{
					buffs[idx] = newData;
					found = true;
					break;
				}
			}
			
			// If a buff wasn't already found, add a new one
			if (found == false)
			{
				buffs.Add(newData);
			}
		}
		
		// Returns a list of buff data that is active for the passed in target building
		public ELNERO_List<BuffData> GetBuffsForBuilding(BuildingInstance bldg)
		{
			if (buffs.Count == 0)
			{
				return emptyBuffList;
			}
			
			// The per-building cached list is fetched only on the first match, so a building with
			// no matching buff gets the shared empty list.
			ELNERO_List<BuffData> currentBuffs = emptyBuffList;
			
			for (int idx = 0; idx < buffs.Count; idx++)
			{
				if (IsInRange(bldg, buffs[idx].BuildingInst, buffs[idx].BuildingRange) == true && AppliesToBuilding(bldg, buffs[idx].BuildingInst, buffs[idx].BuffType) == true)
				{
					if (currentBuffs == emptyBuffList)
					{
						// The cached list is cleared and refilled, so a list returned earlier for
						// this building changes on the next call. Callers must copy it if they
						// need to keep it.
						if (cachedBuildingBuffLists.TryGetValue(bldg, out currentBuffs) == true)
						{ currentBuffs.Clear(); }
						else
						{
							currentBuffs = new ELNERO_List<BuffData>();
							cachedBuildingBuffLists.Add(bldg, currentBuffs);
						}
					}
					
					currentBuffs.Add(buffs[idx]);
				}
			}
			
			return currentBuffs;
		}

		/// <summary>
        /// Gets whether the given building is being boosted by any of the other buildings.
        /// </summary>
        /// <param name="target">The building we want to check.</param>
        /// <param name="source">The building that we want to compare against to see if it is boosting target.</param>
        /// <returns>Whether the building is being boosted.</returns>
        public bool IsBuildingBuffingTarget(BuildingInstance target, BuildingInstance source)
		{
            if (target == null || source == null)
            {
                return false;
            }

			// Try to find the buff for thet source
			BuffData buffData = FindBuff(source);
			
			if (buffData == null)
            {
				// Not a valid buff
				return false;
            }
			
			return IsInRange(target, source, buffData.BuildingRange) && AppliesToBuilding(target, source, buffData.BuffType);
		}
		
		/// <summary>
		/// Matches by instance reference, unlike registration, which matches by id. Returns null
		/// for a building that was never registered.
		/// </summary>
		public BuffData FindBuff(BuildingInstance buffBuilding)
		{
			for (int idx = 0; idx < buffs.Count; idx++)
			{
				BuffData data = buffs[idx];
				
				if (data.BuildingInst == buffBuilding)
				{ return data; }
			}
			
			return null;
		}
		
		// Checks to see if the target building is in range of the source building. This is just a simple world position based distance check
		public bool IsInRange(BuildingInstance targetBuilding, BuildingInstance sourceBuilding, float range)
		{
			if (targetBuilding == null || sourceBuilding == null)
            {
				// One of the buildings was setup incorrectly (or probably a UI issue)
				return false; 
            }
			
			// Infinite range
			if (range == 999f)
            {
                // Only exactly 999 takes this path. 998.9 still goes through the distance check.
                return true;
            }
						
			// Grab the target building position and set it to tile units.
			// Buildings graphics positions are specified in pixel units where Y pos is up on the CENTER of the buildings and Z pos is used for the sorting order
			Vector2 targetPos = new Vector2(
				(float)(targetBuilding.mapTilePosX * 2 + 1),  
				(float)(targetBuilding.mapTilePosY * 2 + 1));

            targetPos.x -= targetBuilding.TileBaseSizeX / 2;
            targetPos.y -= targetBuilding.TileBaseSizeY / 2;

			// Both positions get the same offset and the same round trip through world space, so
			// they are compared in the same building tile units.
			targetPos = Singleton<TileMap>.Instance.GetBuildingTileLocationFromWorldPos(Singleton<TileMap>.Instance.GetWorldPosFromTileLoc(targetPos));
						
			// Grab the source building position and set it to tile units
			Vector2 sourcePos = new Vector2(
				(float)(sourceBuilding.mapTilePosX * 2 + 1),
				(float)(sourceBuilding.mapTilePosY * 2 + 1));

            // Offset by the buffing buildings height - aka: a one tile tall building has effectively the same position as 
            //  a three tile tall building.
            sourcePos.x -= sourceBuilding.TileBaseSizeX / 2;
            sourcePos.y -= sourceBuilding.TileBaseSizeY / 2;

			sourcePos = Singleton<TileMap>.Instance.GetBuildingTileLocationFromWorldPos(Singleton<TileMap>.Instance.GetWorldPosFromTileLoc(sourcePos));
            
			// Corrects for tiles that are not square, e.g. 128 by 64 pixel tiles give a scale of
			// 2.
			float scale = (float)Singleton<TileMap>.Instance.BuildingTilePixelSizeWidth / (float)Singleton<TileMap>.Instance.BuildingTilePixelSizeHeight;
            // With the one-tile allowance below, a range of 5 accepts a scaled distance of up to
            // 6.0.
            float dist = TileMapUtils.DistanceWorldBased(Singleton<TileMap>.Instance.GetWorldPosFromTileLoc(sourcePos), Singleton<TileMap>.Instance.GetWorldPosFromTileLoc(targetPos)) * scale * Singleton<TileMap>.Instance.buildingGridSnapSize;

			// Check the distance, allowing a bit of error so a building on the border will become affected (player's can't see the tiles, so they can't know exactly how far away a building is from the border)
			if (dist <= range + 1.0f)
			{ return true; }

			return false;
		}
		
		// Checks to see if this building would actually be buffed by the specified building type (i.e. does training center get boosted by an attached barrack type buff?)
		private bool AppliesToBuilding(BuildingInstance target, BuildingInstance source, BuffBuildingType type)
		{
			// Buff types not listed here apply to nothing.
			switch (type)
			{
				// Bastions are matched both here and by DEFENSE_HP, so both buff types affect
				// them.
				case BuffBuildingType.UNIT_BUILD:       return (target.template.HasTag ("barracks") == true || target.template.HasTag ("bastion") == true);
				case BuffBuildingType.UNIT_UPGRADE:     return (target.template.HasTag ("training_center") == true); 
				case BuffBuildingType.WORKER_SPEED:     return (target.status == BuildingInstance.Status.Constructing || target.status == BuildingInstance.Status.Upgrading); // Workers don't have a building, so check whether the target is being worked on
				case BuffBuildingType.SPELL_COST:       return (target.template.HasTag ("academy") == true);
                case BuffBuildingType.DEFENSE_HP:       return (target.template.HasTag("combat") == true ||
                                                                target.template.HasTag("magic_building") == true ||
                                                                target.template.HasTag("bastion") == true); 
				case BuffBuildingType.MINE_YIELD:       return (target.template.HasTag ("mine") == true); 
				default: return false;
			}
		}
		
		// Called from the building instance to update the position of the building
		public void UpdateBuildingPosition(BuildingInstance bldg)
		{
			// Find the building in the list
			for (int idx = 0; idx < buffs.Count; idx++)
			{
				BuffData data = buffs[idx];

                if (data.BuildingId == bldg.id)
				{
					// Matches by id. Nothing changes if the building was never registered.
					data.BuildingPosition = new Vector2((float)(bldg.mapTilePosX * Singleton<TileMap>.Instance.buildingGridSnapSize + 1), (float)(bldg.mapTilePosY * Singleton<TileMap>.Instance.buildingGridSnapSize + 1));
					break;
				}
			}
		}

        /// <summary>
        /// Returns a new list on every call. The list is empty when the building is not a buff
        /// building.
        /// </summary>
        public ELNERO_List<BuildingInstance> GetBuffedBuildings(Building buffBuilding)
        {
            ELNERO_List<BuildingInstance> buffedBuildings = new ELNERO_List<BuildingInstance>();
            if (!buffBuilding.Data.template.HasTag("buff_building"))
            {
                Debug.LogError("Not a buff building");
                return buffedBuildings;
            }

            var buffData = FindBuff(buffBuilding.Data);
            if (buffData == null)
            {
                return buffedBuildings;
            }
            // The sphere only gathers candidates that have 3D colliders. IsInRange below makes the
            // actual decision.
            var colliders = Physics.OverlapSphere(buffBuilding.transform.position, buffData.BuildingRange * Singleton<TileMap>.Instance.TileUnitSizeWidth);
            foreach (var collider in colliders)
            {
                // The collider can sit on a child object, and one building can own several
                // colliders. The Contains check keeps each building in the list once.
                var building = collider.GetComponentInParent<Building>();
                if (building != null && IsInRange(building.Data, buffData.BuildingInst, buffData.BuildingRange) && AppliesToBuilding(building.Data, buffData.BuildingInst, buffData.BuffType) && !buffedBuildings.Contains(building.Data))
                {
                    buffedBuildings.Add(building.Data);
                }
            }

            return buffedBuildings;
        }

    }


}
