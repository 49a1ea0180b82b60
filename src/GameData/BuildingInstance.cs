using GarleVel.Utils;
using System.Collections.Generic;

using System;
using UnityEngine;
using System.Linq;
using GarleVel.Realm;

namespace GameData
{
    [Serializable]
    public class BuildingInstance : RealmItemInstance
    {
        public enum Status
        {
            None,
            Buying,
            Constructing,
            Operating,
            Upgrading,
            [Obsolete( "Do NOT use!", false )]
            Repairing
        }

        private int mLevel;
        private int mDamageTaken;
        private int mCharge;
        private int mMapTilePosX;
        private int mMapTilePosY;
        private DateTime? mLastActionTime; // Stored separatedly out of tile attrs.

        private Team mTeam;
        private Status mStatus;
        private ResourceList mStorage;
        private IList<BuildJob> mUnitBuildQueue = new ELNERO_List<BuildJob>( 3 );
        private int mStoredUnits;
        private IUpgradeJob mUpgradeJob;
        private StorageCapacity storageCapacity;
        private BuildingMode mBuildingMode;
		private bool isWall;
		private bool isGuildHall;
		private bool isTemporary;
		protected int tileBaseSizeX;
		protected int tileBaseSizeY;
		
		public MutableCombatStats combatStats;

        private ELNERO_List<GarleVel.Realm.BuffBuildingManager.BuffData> cachedBattleBuffs;
        private AttributeMap attrs = new AttributeMap();
        private DateTime mRemoveAtTime = DateTime.FromBinary( 0L );

        public BuildingInstance()
        {
            //Create an unitiialized building instance. This is used by XmlSerializer.
        }

        public BuildingInstance( BuildingTemplate template, int level )
        {
            mTemplate = template;
            isWall = template.HasTag("wall");
			isGuildHall = template.HasTag("guild_hall");
			isTemporary = template.HasTag("temp_building");
            this.level = level;
            // The template must be assigned before the level is set, because the level setter
            // reads it to fill storageCapacity. The level setter only acts when the value differs
            // from the current level, so level 0 leaves storageCapacity null and unit and resource
            // capacity read as 0.
            mStatus = Status.Operating; // Default to building, since most buildings are operational when created
            StorageCapacity storage = template.GetAttrsByLevel( level ).storage;
            // Buildings whose level has gold or ironite capacity start with both entries at 0, so
            // storage reads see a value rather than an empty list.
            if( storage.Gold > 0 || storage.Ironite > 0 )
            {
                mStorage = new ResourceList();
                mStorage[ResourceCurrency.GOLD] = 0;
                mStorage[ResourceCurrency.IRONITE] = 0;
            }
        }

        public BuildingInstance( IDictionary<string, object> data )
            : base( data )
        {
            // The template must be resolved before the level is set below, because the level
            // setter reads the template to fill storageCapacity.
            mTemplate = ResourceManager.Instance.TemplateDatabase.LookupBuilding( DataAccessHelper.GetString( "tId", data, string.Empty ) );
            if( mTemplate == null )
            {
                Debug.LogError( data.ToDebugString() );
                throw new MissingDataElementException( "Unable to find template '" + DataAccessHelper.GetString( "tId", data, string.Empty ) + "' for building instance '" + this.id + "'" );
            }
            isWall = template.HasTag("wall");
			isGuildHall = template.HasTag("guild_hall");
			isTemporary = template.HasTag("temp_building");
			
            // Goes through the property, not the field, so storageCapacity follows the loaded
            // level.
            level = DataAccessHelper.GetInt( "lvl", data );
            mDamageTaken = DataAccessHelper.GetInt( "dmg", data, 0 );
            mCharge = DataAccessHelper.GetInt( "c", data, 0 );
            mMapTilePosX = DataAccessHelper.GetInt( "x", data );
            mMapTilePosY = DataAccessHelper.GetInt( "y", data );
            // Fields missing from the data fall back to Operating and NONE, so older records still
            // load.
            mStatus = DataAccessHelper.GetEnum<Status>( "status", data, Status.Operating );
            mBuildingMode = DataAccessHelper.GetEnum<BuildingMode>( "bm", data, BuildingMode.NONE );

            // When the server sends the timestamp, it is converted from server time to local time.
            // Without it, production and job timers have no start point and report 0 uncollected
            // or 0 remaining.
            if(data.ContainsKey("lastActionTime")) 
            {
                long time = DataAccessHelper.GetLong("lastActionTime", data, 0);
                mLastActionTime = ServerTime.ServerTimeToLocalTime(time);
            }
            else if(mTemplate.HasTag("mine"))
            {
	            Debug.LogWarning("Mine (" + mTemplate.name + id + ") doesn't have a lastActionTime.");
            }

            if( data.ContainsKey( "storage" ) )
            {
                mStorage = new ResourceList();

                // HACK to support v19 'IRONITE': iron
                var storage = data["storage"] as IDictionary<string, object>;
                mStorage[ResourceCurrency.IRONITE] = DataAccessHelper.GetInt( "ironite", storage, 0 );
                mStorage[ResourceCurrency.GOLD] = DataAccessHelper.GetInt( "gold", storage, 0 );
                
                mStorage[ResourceCurrency.IRONITE]+= DataAccessHelper.GetInt( ResourceCurrency.IRONITE.ToString(), storage, 0 );
                mStorage[ResourceCurrency.GOLD]+= DataAccessHelper.GetInt( ResourceCurrency.GOLD.ToString(), storage, 0 );
            }
            else
            {
                // Add storage back
                BuildingTemplate template = (BuildingTemplate)this.mTemplate;
                // mLevel is already set above, so this reads the attributes for the loaded level.
                StorageCapacity storage = template.GetAttrsByLevel( mLevel ).storage; // Need the Level the instance was building at. Kinda hacky, but works
                if( storage.Gold > 0 || storage.Ironite > 0 )
                {
                    mStorage = new ResourceList();
                    mStorage[ResourceCurrency.GOLD] = 0;
                    mStorage[ResourceCurrency.IRONITE] = 0;
                }
            }

            if( data.ContainsKey( "workQueue" ) )
            {
                var queueList = DataAccessHelper.GetList( "workQueue", data );
                if( queueList != null )
                {
                    // Barracks and bastions hold a queue of unit jobs. Other upgradable buildings
                    // hold at most one upgrade job.
                    if( mTemplate.HasAnyTag( "barracks", "bastion" ) )
                    {
                        for( int i = 0, count = queueList.Count; i < count; i++ )
                        {
                            // Each job is parsed on its own. A malformed entry is logged and
                            // skipped without losing the rest, and jobs that parse but are not
                            // Valid are dropped.
                            try
                            {
                                BuildJob job = new BuildJob( queueList[i] as IDictionary<string, object>, id );
                                if( job.Valid )
                                {
                                    mUnitBuildQueue.Add( job );
                                }
                            }
                            catch( Exception e )
                            {
                                Debug.LogException( e );
                            }
                        }
                    }
                    else if( UpgradeJobFactory.CanBuildingUpgrade( template ) )
                    {
                        // Only the first entry is kept. Any extra entries are logged and
                        // discarded.
                        if( queueList.Count > 1 )
                        {
                            Debug.LogError( mTemplate.id + " has more than one item in the work queue. Ignoring all but first." );
                        }
                        if( queueList.Count == 1 )
                        {
                            try
                            {
                                IUpgradeJob upgradeJob = UpgradeJobFactory.GetUpgradeJobForBuilding( template, queueList[0] as IDictionary<string, object>, id );
                                mUpgradeJob = upgradeJob;
                            }
                            catch( Exception e )
                            {
                                Debug.LogException( e );
                            }
                        }                     
                    }
                    else
                    {
                        Debug.LogError( "Work queue found on a building that should have it: " + mTemplate.id );
                    }
                }
            }

			if ( data.ContainsKey( "attrs" ) )
			{
				attrs = new AttributeMap(data["attrs"] as IDictionary<string, object>);
			    // Buff buildings need a removal time. If "brt" is missing, a fresh one is made
			    // from now plus the level's BuildingDuration and written back into attrs, so it is
			    // saved on the next Encode.
			    if (template.HasTag("buff_building"))
			    {
			        if (attrs.ContainsKey("brt"))
			            mRemoveAtTime = ServerTime.ParseServerTime(attrs.GetLong("brt"));
			        else
			        {
			            Debug.LogError("removeattime not found");
                        mRemoveAtTime = ServerTime.ServerNow.AddSeconds(template.GetAttrsByLevel(level).BuildingDuration);
                        attrs["brt"] = ServerTime.LocalTimeToServerMs(mRemoveAtTime);
			        }
			    }
			}
        }

        public Building buildingTile
        {
            get
            {
                return tile as Building;
            }
            set
            {
                tile = value;
            }
        }

        public IList<BuildJob> unitBuildQueue
        {
            get { return mUnitBuildQueue; }
        }

        public IUpgradeJob upgradeJob
        {
            get { return mUpgradeJob; }
            set { mUpgradeJob = value; }
        }

        public int level
        {
            get { return mLevel; }
            set
            {
                if( value != mLevel )
                {
                    mLevel = value;
                    if( template != null && template.buildLevelAttrs.ContainsKey( mLevel ) )
                    {
                        storageCapacity = template.buildLevelAttrs[mLevel].storage;
                    }
                    else if( template != null )
                    {
                        Debug.Log( "Unable to find building attributes for level: " + mLevel + ", " + template.buildLevelAttrs.ToDebugString() );
                    }
                }
            }
        }

        public int damageTaken
        {
            get { return mDamageTaken; }
            set { mDamageTaken = value; }
        }
        
        public int charge
        {
            get { return mCharge; }
            set { mCharge = value; }
        }

        public int mapTilePosX
        {
            get { return mMapTilePosX; }
            set { mMapTilePosX = value; }
        }

        public int mapTilePosY
        {
            get { return mMapTilePosY; }
            set { mMapTilePosY = value; }
        }

        public new BuildingTemplate template
        {
            get { return mTemplate as BuildingTemplate; }
        }
        
        public DateTime removeAtTime {
			get { return mRemoveAtTime; }
		}

        public DateTime? lastActionTime
        {
            get { return mLastActionTime; }
            set
            {
                // Stored in UTC, because every elapsed-time calculation compares it with
                // DateTime.UtcNow.
                if( value.HasValue )
                    mLastActionTime = value.Value.ToUniversalTime();
                else
                    mLastActionTime = null;
            }
        }

        public Team team
        {
            get { return mTeam; }
            set { mTeam = value; }
        }

        public Status status
        {
            get { return mStatus; }
            // Any status change clears the BuildTime override, so GetTotalTime falls back to the
            // template time for the new state.
            set
            {
                mStatus = value;
                this.BuildTime = 0;
            }
        }
        
        public BuildingMode BuildingMode
        {
            get{ return mBuildingMode; }
            set
            {
            	// Only magic buildings with a live tile and animator get the visual update. The
            	// mode itself is always stored.
            	if( mTemplate.HasTag( "magic_building" ) && buildingTile != null && buildingTile.MagicBuildingEffectAnimator != null )
            	{
            		if ( value == BuildingMode.MAGIC_DEFENSIVE )
            		{
            			buildingTile.MagicBuildingEffectAnimator.SetBool("Defensive", true);
            		}
            		else
            		{
            			buildingTile.MagicBuildingEffectAnimator.SetBool("Defensive", false);
            		}
            	}
            	mBuildingMode = value;
            }
        }

        public AttributeMap Attributes
        {
            get { return attrs; }
        }

        public bool IsRepairing
        {
            // Derived from damage alone. The obsolete Repairing status is not consulted.
            get { return damageTaken > 0; }
        }
		
		public int TileBaseSizeX
		{
			get { return tileBaseSizeX; }
			set { tileBaseSizeX = value; }
		}
		
		
		public int TileBaseSizeY
		{
			get { return tileBaseSizeY; }
			set { tileBaseSizeY = value; }
		}
		
		public int BuildTime
		{
			// Stored in attrs under "bt", so an override survives Encode and reload. 0 means no
			// override.
			get { return attrs.GetInt("bt", 0); }
			set { attrs["bt"] = value; }
		}
		
		public bool IsWall()
        {
			return isWall;
		}

		public bool IsTemporary()
		{
			return isTemporary;
		}
		
		public bool IsGuildHall()
		{
			return isGuildHall;
		}

        #region Unit support

        public bool CanStoreUnits
        {
            get { return GetUnitCapacity() > 0; }
        }


        public int StoredUnitsSize
        {
            get { return GetStorageUsageOfContainedUnits(); }
        }

        public int GetUnitCapacity()
        {
            int capacity = 0;
            if( storageCapacity != null )
            {
                capacity = storageCapacity.Units;
            }
            return capacity;
        }

        /// <summary>
        /// Counts the space taken by units already housed plus the TotalSpace of every queued build
        /// job. For example, capacity 20 with 8 housed and one queued job of 5 leaves 7.
        /// </summary>
        public int AvailableUnitStorage()
        {
            int capacity = StoredUnitsSize;

            if( mUnitBuildQueue != null )
            {
                for( int i = 0, count = mUnitBuildQueue.Count; i < count; i++ )
                {
                    capacity += mUnitBuildQueue[i].TotalSpace;
                }
            }
            return GetUnitCapacity() - capacity;
        }

        public bool CanAddUnit( UnitInstance unit )
        {
            return unit.storageCost <= AvailableUnitStorage();
        }

        /// <summary>
        /// The free-space check here counts only housed units, not queued jobs. A unit already
        /// located here returns true without being counted twice.
        /// </summary>
        public bool AddUnitToStore( UnitInstance unit )
        {
            int cost = unit.storageCost;
            int spaceAvailable = GetUnitCapacity() - StoredUnitsSize;
            if (unit.location == id) //No cost if you're already here.
                return true;
            if( cost > spaceAvailable )
            {
                return false;
            }

            mStoredUnits += cost;
            unit.location = id;

            return true;
        }

        /// <summary>
        /// Stops at the first failure. Units added before that point stay added.
        /// </summary>
        public bool AddUnitsToStore( IList<UnitInstance> units )
        {
            bool value = true;
            for( int i = 0, count = units.Count; i < count; i++ )
            {
                value &= AddUnitToStore( units[i] );
                if( !value ) //Short circuit as soon as an addition fails.
                    return false;
            }
            return value;
        }

        public bool RemoveUnitsFromStore( int number )
        {
            if( StoredUnitsSize < number )
            {
                return false;
            }

            mStoredUnits -= number;
            return true;
        }

        private int GetStorageUsageOfContainedUnits()
        {
            int usage = 0;
            // The usage is recomputed from the realm's unit manager on every call rather than from
            // mStoredUnits.
            IList<UnitInstance> units = GetUnitsInBuilding();
            for( int i = 0; i < units.Count; i++ )
            {
                usage += units[i].storageCost;
            }
            return usage;
        }

        #endregion

        public float GetHealDiscount()
        {
            return template.GetAttrsByLevel( level ).attrs.GetFloat( "heal.discount", 0 );
        }
        
        public float GetConstructionSpeedBonus()
        {
  			return template.GetAttrsByLevel( level ).attrs.GetFloat( "build.speed.bonus", 0 );
        }

        public IList<UnitInstance> GetUnitsInBuilding()
        {
            Realm activeRealm = PlayerDataManager.Instance.GetActiveRealm();
            if( activeRealm != null )
            {
                UnitManager manager = activeRealm.UnitManager;
                if( manager != null )
                {
                	return manager.FindUnitsByLocation( id );
                }
                else
                {
                    Debug.LogError( "Unit Manager is null" );
                }
            }
            else
            {
                Debug.LogError( "Active realm is null" );
            }
            // Without an active realm or unit manager, the building reads as empty.
            return new List<UnitInstance>();
        }
        #region Storage management
        public bool OnlyHasStorage( ResourceCurrency resource )
        {
            return HasStorage( resource ) && !DoesProduction( resource );
        }

        /// <summary>
        /// Determines if this building can store a particular resource
        /// </summary>
        /// <param name="resource">Resource to check if it can be stored</param>
        /// <returns>True if this building can store the resource, false if it cannot.</returns>
        public bool HasStorage( ResourceCurrency resource )
        {
            return template.buildLevelAttrs[level].storage.GetCapacity( resource ) > 0;
        }

        public int GetStoredAmount( ResourceCurrency resource )
        {
            try
            {
                // A null storage reads as 0. Non-producers always report 0, even if a stored value
                // exists.
                int amount = ( mStorage == null ) ? 0 : mStorage[resource];
                if( !DoesProduction( resource ) && ( amount != 0 ) )
                {
                    amount = 0;
                    Debug.LogError( template.id + ": Only mines store resources directly!" );
                }
                return amount;
            }
            catch( Exception e )
            {
                Debug.LogException( e );
                Debug.LogError( "Error accessing resource " + resource.ToString() );
                // Rethrows after logging, so callers still see the failure.
                throw e;
            }
        }

        /// <summary>
        /// (LOCAL ONLY) Store any production that has been made since the last time this
        /// building was stored.
        /// </summary>
		public void StoreProduction(ResourceCurrency resource)
		{
		    // Only operating producers with a known lastActionTime accrue resources. Otherwise
		    // nothing changes, including the timestamp.
		    if( status == Status.Operating && DoesProduction( resource ) ) {
				// We're calculating the amount of resources produces
				int toStore = 0;
				
				if(lastActionTime != null) {
					toStore = 0;
					
					//Calculate how long we've been producing.
					DateTime current_time = DateTime.UtcNow;
					var time_diff = current_time.Subtract(lastActionTime.Value);
					
					if(time_diff.Ticks > 0) { //Only produce if any time has passed.
						// For example, 0.5 per second gives 1800 per hour. After 2 hours that is
						// 3600, before the clamp to free space.
						toStore += Mathf.RoundToInt((float)(ProductionRatePerHour(resource)*time_diff.TotalHours));
					}
					
					// Anything beyond free space is lost, because the timestamp is reset to now
					// regardless.
					toStore = Mathf.Clamp(toStore, 0, AvailableStorage(resource));
					
					lastActionTime = current_time; //Reset the lastActionTime to right now.
					
					//Now add this to the storage
					AddToStore(resource, toStore);
				}
			}
		}

        /// <summary>
        /// Get the amount of a resource that this building is capable of storing.
        /// </summary>
        /// <param name="resource">Resource being checked if it can be stored</param>
        /// <returns>The total amount of resource that can be stored</returns>
        public int GetStorageCapacity( ResourceCurrency resource )
        {
            int capacity = 0;
            if( storageCapacity != null )
            {
                capacity = storageCapacity.GetCapacity( resource );
            }
            return capacity;
        }


        /// <summary>
        /// Gets the number of units can still be stored.
        /// </summary>
        /// <param name="resource">The resource to check</param>
        /// <returns>The space still available for storing the resource</returns>
        public int AvailableStorage( ResourceCurrency resource )
        {
            return GetStorageCapacity( resource ) - GetStoredAmount( resource );
        }

        /// <summary>
        /// Adds the given amount of a resource to storage.
        /// </summary>
        /// <returns>Returns false if the storage cannot be added</returns>
        public bool AddToStore( ResourceCurrency resource, int amount )
        {
            // The capacity check runs before the zero shortcut, so an amount of 0 succeeds only
            // when the store is not over capacity. The storage list is created on first use.
            if( GetStoredAmount( resource ) + amount > GetStorageCapacity( resource ) )
            {
                Debug.LogWarning( "Attempting to store more (" + amount + ") " + resource + " than can be stored." );
                return false;
            }
            if( amount == 0 )
            {
                return true;
            }
            if( mStorage == null )
            {
                mStorage = new ResourceList();
            }
            mStorage[resource] += amount;
            return true;
        }

        /// <summary>
        /// Attempt to remove the given amount from storage
        /// </summary>
        /// <param name="resource">Resource to remove</param>
        /// <param name="amount">Amount of resource to remove</param>
        /// <returns>True if resources were removed, false if could not be removed</returns>
        public bool RemoveFromStore( ResourceCurrency resource, int amount )
        {
            // Fails when the stored amount is smaller than requested. Non-producers always read 0
            // here.
            if( GetStoredAmount( resource ) < amount )
            {
                return false;
            }
            mStorage[resource] -= amount;
            return true;
        }

        /// <summary>
        /// Determines if the storage for a certain resource is full
        /// </summary>
        /// <param name="resource">Resource to check for</param>
        /// <returns>true if the storage for the resource is full, false otherwise </returns>
        public bool IsStorageFull( ResourceCurrency resource )
        {
            if( !DoesProduction( resource ) )
            {
                Debug.LogError( "Only mines have available storage!" );
                // Non-producers report full, so callers never try to fill them.
                return true;
            }
            return mStorage[resource] >= GetStorageCapacity( resource );
        }

        #endregion

        /// <summary>
        /// Check to see if this building produces the given resource
        /// </summary>
        /// <param name="resource">Resource to check</param>
        /// <returns>True if this building produces this resource, 
        /// false if it doesn't</returns>
        public bool DoesProduction( ResourceCurrency resource )
        {
            // A building is a producer only when its current level has a positive per-second rate
            // for this resource.
            return ProductionRate( resource ) > 0;
        }


        /// <summary>
        /// Determines if the popup when clicking on a building with resources available to collect
        /// </summary>
        /// <param name="resource">Resource to check for</param>
        /// <param name="triggerPercentage">Percentage full storage has to be in order to trigger popup</param>
        /// <param name="minAmount">If the resource amount is larger than this, the popup will show</param>
        /// <returns>True if popup should show, false otherwise</returns>
        public bool ShouldShowCollectionPopup(ResourceCurrency resource, float triggerPercentage = 0.01f, int minAmount = 100)
        {

            // No popup while the collect effect is still playing.
            if (buildingTile != null && buildingTile.AmountCollectEffect != null && buildingTile.AmountCollectEffect.IsPlaying())
                return false;
            
            // True if storage is above the trigger percentage or more than minAmount resources are stored
            int storageLimit = GetStorageCapacity(resource);
            int stored = this.GetStoredAmount(resource);
            // For example, capacity 5000 at 1% gives a limit of 50. With zero capacity the limit
            // is 0, so any stored amount shows the popup.
            int triggeringLimit = (int)(storageLimit * triggerPercentage);
            if (stored >= triggeringLimit)
                return true;

		    if (stored > minAmount)
		        return true;

		    return false;

		}

        /// <summary>
        /// Gets the amuont of a given resource that this mine has avaialble to be collected.
        /// </summary>
        /// <param name="resource">Resource to check</param>
        /// <returns>The amount available to be collected at the moment</returns>
        public int GetUncollectedResource(ResourceCurrency resource)
        {
            int resourceCount = 0;
            if ( DoesProduction( resource ) )
            {
                if( lastActionTime != null )
                {
                    TimeSpan span = DateTime.UtcNow - lastActionTime.Value;
                    // Counts production since lastActionTime, floored, plus what is already
                    // stored. It is not clamped to capacity here; CollectResource does that.
                    resourceCount += Mathf.FloorToInt( ProductionRate( resource ) * (float)span.TotalSeconds );
                }

                //Add the stored resources
                resourceCount += GetStoredAmount( resource );
            }
            return resourceCount;


        }

        /// <summary>
        /// Collects the given resource from a building. 
        /// </summary>
        /// <param name="resource">Resource to collect</param>
        /// <param name="max">Max amount of resource to collect</param>
        /// <returns>The amount collected</returns>
        public int CollectResource( ResourceCurrency resource, int max = int.MaxValue )
        {
            int uncollected = GetUncollectedResource(resource);
            // Uncollected production is capped at capacity before the max limit is applied.
            int resourceCount = Mathf.Clamp(uncollected, 0, GetStorageCapacity(resource));

            int collected = Math.Min( resourceCount, max );

            DateTime storedTime = DateTime.UtcNow;
            // When only part is collected, lastActionTime is moved back by the time it takes to
            // produce the remainder, so the leftover is counted again on the next read. For
            // example, 1000 available at 2 per second with max 400 leaves 600, so the timestamp is
            // set 300 seconds in the past.
            if (collected < resourceCount)
            {
                // ProductionRate is a float, so this divides in floating point.
                double timeLeft= ((resourceCount - collected) / ProductionRate(resource));  //Number of seconds remaining.
                storedTime = storedTime.AddSeconds(-timeLeft); //Number of seconds ago, the action should have happened.
            }

            lastActionTime = storedTime;

            if( mStorage != null )
            {
                RemoveFromStore( resource, GetStoredAmount( resource ) );
            }

            return collected;
        }


        /// <summary>
        /// Gets the production rate of a given resource per hour.
        /// </summary>
        /// <param name="resource">Resource to check</param>
        /// <returns>The production rate</returns>
        public float ProductionRatePerHour( ResourceCurrency resource )
        {
            // ProductionRate is per second, so it is multiplied by 3600.
            return ProductionRate( resource ) * 60 * 60;
        }

        /// <summary>
        /// Gets the production rate of a given resource per second.
        /// </summary>
        /// <param name="resource">Resource to check</param>
        /// <returns>The production rate</returns>
        public float ProductionRate( ResourceCurrency resource )
        {
            BuildingLevelAttributes resourceAttrs = template.buildLevelAttrs[level];
            ResourceProductionData data = resourceAttrs.resourceProduction;
            if( data == null )
            {
                return 0f;
            }

            // Only gold and ironite have rates. Any other currency yields 0.
            return ( resource == ResourceCurrency.GOLD ) ? data.goldRate :
                         ( resource == ResourceCurrency.IRONITE ) ? data.ironiteRate : 0f;
        }

        /// <summary>
        /// Sets a number of seconds for all of the times we need to be using,
        /// return actual time, not integer
        /// </summary>
        public void SetTotalTime(int seconds)
        {
            this.BuildTime = seconds;
        }
        
        /// <summary>
        /// Get's the total time required for this building to enter a state.
        /// 
        /// This doesn't take into account the time currently remaining on a
        /// job.
        /// 
        /// This method will always return 0 for a non-Constructing, non-Upgrading
        /// building
        /// </summary>
        /// <returns>The total time, or 0 if the building isn't in a valid state.</returns>
		public int GetTotalTime( Status state, bool allowOverride = true )
		{
		    int time = 0;
		    if( status != state )
		    {
		        return 0;
		    }

            // A stored BuildTime replaces the template time. It is reduced by workshops when an
            // active realm exists, and used raw otherwise.
            if ( allowOverride && BuildTime > 0 ) {
                if( PlayerDataManager.Instance != null && PlayerDataManager.Instance.GetActiveRealm() != null )
                {
                    return PlayerDataManager.Instance.GetActiveRealm().BuildingManager.DiscountTimeForWorkshops( BuildTime );
                }
                return BuildTime;
            }

			if ( state == Status.Constructing ) {
				time = template.BuildTime;
			} else if ( state == Status.Upgrading ) {
				// Upgrading uses the next level's upgradeTime. At max level there is no next
				// level, so the time is 0.
				int nextLevel = level + 1;
		        BuildingLevelAttributes nextLevelAttrs = null;
                if( template.buildLevelAttrs.TryGetValue( nextLevel, out nextLevelAttrs ) )
                {
                    time = nextLevelAttrs.upgradeTime;
                }
			}
		    
		    return time;
		}

		public float GetRemainingTime( Status state )
		{
		    //One could argue that a building that doesn't
		    //have a job is done performing that job.
		    if(status != state)
		    {
		        return 0f;
		    }

		    // Without a start time, the remaining time is 0, which also guards GetTimeDiscount
		    // below, since it reads lastActionTime.Value.
		    if(lastActionTime == null)
            {
                return 0f;
            }

		    int totalTime = GetTotalTime( state );
		    DateTime startTime = lastActionTime.Value;
		    DateTime endTime = startTime.AddSeconds(totalTime);   
            // This is negative once the end time has passed. Callers get the raw difference.
            float remainingTime = (float)(endTime - DateTime.UtcNow).TotalSeconds;

		    float buffTimeDiscount = 0f;
		    var buildingBuffs = Singleton<GameManager>.Instance.CurrentRealm.BuffBuildingManager.GetBuffsForBuilding(this);
		    for (int i = 0; i < buildingBuffs.Count; i++)
		    {
		        if (buildingBuffs[i].BuffType == BuffBuildingType.WORKER_SPEED 
                    && buildingBuffs[i].BuildingEndTime > ServerTime.ServerNow)
                {
		            // Only unexpired worker-speed buffs shorten the remaining time, and several of
		            // them add together.
		            buffTimeDiscount+= GetTimeDiscount(buildingBuffs[i], state);
		        }
		    }
		    
		    return remainingTime - buffTimeDiscount;
		}

		public float GetRemainingTime()
		{
		    return GetRemainingTime( status );
		}

		/// <summary>
		/// Requires lastActionTime to be set. The overlap runs from the later of job start and buff
		/// start up to job end. For example, a 600-second job with a buff starting 100 seconds in
		/// and BuffAmount 0.5 gives 500 × 0.5 = 250 seconds.
		/// </summary>
		public float GetTimeDiscount( GarleVel.Realm.BuffBuildingManager.BuffData buff, BuildingInstance.Status state )
		{
		    if (buff.BuffType != BuffBuildingType.WORKER_SPEED)
		    {
		        Debug.LogError("wrong buff type");
		        return 0f;
		    }

		    int totalTime = GetTotalTime(state);
		    DateTime progressStartTime = lastActionTime.Value;
		    DateTime progressEndTime = progressStartTime.AddSeconds(totalTime);

		    DateTime buffTimeStart = progressStartTime > buff.BuildingStartTime
		        ? progressStartTime
		        : buff.BuildingStartTime;
            DateTime buffTimeEnd = progressEndTime;

		    TimeSpan overlapTime = buffTimeEnd - buffTimeStart;
		    float buffDiscount = (float)overlapTime.TotalSeconds*buff.BuffAmount;
            
            // A buff starting after the job's end gives a negative overlap, which is clamped to 0.
            return Mathf.Max( buffDiscount, 0);
		}

		//This makes edits to the job time remaining directly.
		//This is now saved, so if the application shuts down in the middle of a job,
		//it will keep the new remaining time.
		//THIS IS A PERMANENT CHANGE
		public void ApplyBuffPermanently( GarleVel.Realm.BuffBuildingManager.BuffData buff)
		{
		    if (buff.BuffType != BuffBuildingType.WORKER_SPEED)
		    {
		        Debug.LogError("Not a Building Construction/Upgrade buff");
                return;
		    }

		    // Writes the reduced time into the "bt" override, which is saved with attrs. Any later
		    // status change resets it to 0.
		    Status state = status;
		    float newTime =
		        GetTotalTime( state ) 
		        - GetTimeDiscount( buff, state );
		    // The time never drops below 1 second, so a non-zero override stays in effect and the
		    // job does not finish instantly.
		    if(newTime < 1)
		    {
		        newTime = 1;
		    }

		    SetTotalTime((int)newTime);
		}

		public bool IsMaxLevel
		{
			get
			{
				int nextBuildingLevel = level + 1;
				// The maximum level is the one with no attributes defined for the next level.
				return !template.buildLevelAttrs.ContainsKey(nextBuildingLevel);
			}
		}
		
		public float GetRemainingConstructionTime() 
		{
			return GetRemainingTime( Status.Constructing );
		}
		
		public float GetRemainingUpgradeTime() 
		{
			return GetRemainingTime( Status.Upgrading );
		}

		public List<ResourceCost> GetUpgradeCosts()
		{
			int nextLevel = level + 1;
			if ( template.buildLevelAttrs.ContainsKey( nextLevel ) )
			{
				List<ResourceCost> upgradeCosts = template.buildLevelAttrs[nextLevel].upgradeCosts;
				return upgradeCosts;
			}
			// Returns null at max level.
			return null;
		}

        /// <summary>
        /// Determines if a buliding can attack.
        /// 
        /// This checks the building against NONE for attack type
        /// </summary>
        /// <returns>true if the building is capable of attacking, flase otherwise.</returns>
        public bool CanAttack()
        {
            CombatStats stats = GetCombatStats();
            return (stats.attackType != AttackType.NONE);
        }

        /// <summary>
        /// Gets the combat stats associated with this building.
        /// </summary>
        /// <param name="level">The level to get stats for</param>
        /// <returns>Returns the CombatStats of the building at the given level,
        /// or null if there are no stats avaibible.</returns>
        public CombatStats GetCombatStats( int level )
        {
            CombatStats stats = null;
            BuildingLevelAttributes attrs = null;
            if( template.buildLevelAttrs.TryGetValue( level, out attrs ) )
            {
                stats = attrs.combatStats;
            }
            return stats;
        }

	    public CombatStats GetCombatStats()
	    {
	        // Built once from the template level current at first call and cached. It is not
	        // rebuilt when the level changes.
	        if (combatStats == null)
	        {
	            combatStats = new MutableCombatStats( template.getCombatStatsForLevel(level) );
	        }
	        return combatStats;
	    }

	    public int CurrentMaxHP()
		{
			if( template != null )
			{
				int buildingMaxHp = GetCombatStats().maxHitPoints;

				int buffHp = 0;
				if (template.HasTag("combat"))
				{
                    //This builds a cache of buildingBuffs so that the mobile CPU
                    //didn't have to rebulid every frame at the cost of a little
                    //memory. The cache is only updated on fresh battle states.
				    if (cachedBattleBuffs == null
                        || (Singleton<GameManager>.Instance.CurrentState != GameStates.tilemap_battle_attack
                            && Singleton<GameManager>.Instance.CurrentState != GameStates.tilemap_battle_defend
                            && Singleton<GameManager>.Instance.CurrentState != GameStates.tilemap_replay_video))
                    {
                        cachedBattleBuffs = Singleton<GameManager>.Instance.CurrentRealm.BuffBuildingManager.GetBuffsForBuilding(this);
                    }
                    for (int i = 0; i < cachedBattleBuffs.Count; i++)
                    {
                        if (cachedBattleBuffs[i].BuffType == BuffBuildingType.DEFENSE_HP
                            && cachedBattleBuffs[i].BuildingEndTime > ServerTime.ServerNow)
                        {
                            // Each active defense-HP buff adds a share of base HP. For example,
                            // 1000 HP with 0.2 adds 200.
                            buffHp += (int)(buildingMaxHp * cachedBattleBuffs[i].BuffAmount);
                        }
                    }
				}
				return buildingMaxHp + buffHp;
			}
			return 0;
		}

	    public int MaxHPForLevel(int level)
	    {
	        // -1 marks a level with no combat stats.
	        const int UNINITIALIZED_VALUE = -1;

	        int ret = UNINITIALIZED_VALUE;
	        CombatStats stats = GetCombatStats( level );
	        if( stats != null )
	        {
	            ret = stats.maxHitPoints;
	        }

	        return ret;
	    }

		
		public float GetBuildSpeedBonus()
		{
			return template.GetBuildSpeedBonus(level);
		}

        public void SetCustomTauntMessage(string taunterPlayerName, string taunterRealmId, string customMessage)
        {
            TauntMessageHelper.SetCustomTauntMessage(this, taunterPlayerName, taunterRealmId, customMessage);
        }

        public void SetPredefinedTauntMessage(string taunterPlayerName, string taunterRealmId, string localizationKey)
        {
            TauntMessageHelper.SetPredefinedTauntMessage(this, taunterPlayerName, taunterRealmId, localizationKey);
        }

        public string GetTauntMessage()
        {
            return TauntMessageHelper.GetTauntMessage(this);
        }

        public DateTime GetTauntTime()
        {
            return TauntMessageHelper.GetTauntTime(this);
        }

        public string GetTaunterName()
        {
            return TauntMessageHelper.GetTaunterName(this);
        }

        public string GetTaunterRealmId()
        {
            return TauntMessageHelper.GetTaunterRealmId(this);
        }

        public List<ResourceCost> GetChargeRefillCost() 
		{
		    var resourceCosts = new List<ResourceCost>();
		    // For example, a max charge of 10 with current charge 4 and a cost of 50 per unit
		    // gives 300 gold.
		    int fullChargeDelta = template.GetMaximumCharge(level) - charge;
		    int refillCost = fullChargeDelta*template.GetGoldCostPerChargeUnit(level);
            resourceCosts.Add( new ResourceCost( ResourceCurrency.GOLD, refillCost) );
		    return resourceCosts;
		}
		
		public void SetupNewMagicBuilding()
		{
			if ( template.HasTag( "magic_building" ) )
			{
				charge = template.GetMaximumCharge(level);
				BuildingMode = BuildingMode.MAGIC_OFFENSIVE;
			}
		}
		
		public void SetupNewTemporaryBuilding()
		{
            // A removal time is only set when none exists yet, so calling this again does not
            // extend a temporary building's life.
            if ( template.HasTag( "temp_building" ) && template.GetAttrsByLevel(level).BuildingDuration > 0 && !attrs.ContainsKey("brt") )
       		{
       			mRemoveAtTime = ServerTime.ServerNow.AddSeconds(template.GetAttrsByLevel(level).BuildingDuration);
                attrs["brt"] = ServerTime.LocalTimeToServerMs(mRemoveAtTime);
			}
		}

		public override IDictionary<string, object> Encode()
		{
			// Dictionary.Add throws on a duplicate key, so these keys must not already be written
			// by the base encoder.
			IDictionary<string, object> building = base.Encode();
			
			building.Add( "lvl", level );
			building.Add( "dmg", damageTaken );
			building.Add( "c", charge );
			building.Add( "x", mapTilePosX );
			building.Add( "y", mapTilePosY );
			building.Add( "status", status.ToString().ToUpper() );
			building.Add( "bm", mBuildingMode.ToString() );
			// A missing timestamp is sent as the string "-1". Otherwise it is sent as a
			// server-time millisecond string.
			building.Add( "lastActionTime", (lastActionTime == null) ? "-1" : ServerTime.LocalTimeToServerMsTimeString(mLastActionTime.Value)); //v19 lets us know the timestamp is serverTime metric, not local.
			
			if ( template.HasTag( "buff_building" ) )
			{
				// Buff buildings also send "brt" at the top level, besides the copy kept in attrs.
				building.Add("brt", ServerTime.LocalTimeToServerMs(mRemoveAtTime));
			}
			
			if (mStorage != null) 
			{
				// Storage is sent only for mines, storage buildings and strongholds, keyed by the
				// uppercase currency names that the loader also accepts.
				if ( mTemplate.HasTag("mine") || mTemplate.HasTag("storage")  || mTemplate.HasTag("stronghold"))
				{
					var store = new Dictionary<string, object>(3);
					store.Add( ResourceCurrency.IRONITE.ToString().ToUpper(), GetStoredAmount( ResourceCurrency.IRONITE ) );
					store.Add( ResourceCurrency.GOLD.ToString().ToUpper(), GetStoredAmount( ResourceCurrency.GOLD ) );

					building.Add ( "storage", store );
				}
			}
			
			// Unit jobs take precedence. The upgrade job is sent only when the unit queue is
			// empty, and invalid unit jobs are left out.
			if( mUnitBuildQueue != null && mUnitBuildQueue.Count > 0 )
			{
			    var buildQueue = new List<object>( mUnitBuildQueue.Count );
				for( int i = 0, count = mUnitBuildQueue.Count; i < count; i++ )
				{
				    if( mUnitBuildQueue[i].Valid )
				    {
						buildQueue.Add( mUnitBuildQueue[i].Encode() );
				    }
				}
                if( buildQueue.Count > 0 )
                {
                    building.Add( "workQueue", buildQueue.ToArray() );
                }
            }
            else if(mUpgradeJob != null)
            {
                building.Add("workQueue", new[] { mUpgradeJob.Encode() });
            }
			

			//attrs section below
			if ( Attributes.Keys.Count > 0 )
				building.Add ( "attrs", attrs.Encode () );


			return building;
		}
		
		public string toJSONString()
		{
			return MiniJSON.Json.Serialize( Encode() );
		}

        public override string ToString()
        {
            return template.name+"."+template.id;
        }
	}
}
