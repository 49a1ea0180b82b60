using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using GarleVel.Battle;

//Calculates and executes attack computation
//Checks for win/loss conditions
//Handles Battle Stats and interacts with the battle UI

/// <summary>
/// The Battle manager is the Singleton instance of an otherwise behavior that's responsible for the following:
///     Keeping track of entities involved in a battle (enemy realm and the attacking warbands)
///     Recording battle related statistics (e.g. amount of loot captured, number of unit/building kills)
///     Notifing the gui behavior when battle is completed (ends)
///
/// It works by by constructing a <see cref="BattleRecorder"/> if the application isnt in first user FUX aka battle will be recorded, replayed, and animated 
/// Register all entities involved in the battle (See <see cref="RegisterEntity"/>. and tally up battle
/// information, such as looting, and provides access to these stats. 
///
/// Attacking warbands are stored in the <see cref="PlayerTeamWarbands"/> dictionary and the EnemyTeamWarbands are stored in the <see cref="EnemyTeamWarbands"/>.
/// Units can use the <see cref="BattleManager.FindTarget"/> method to scan their radius for possible combat targets
/// </summary>
public class BattleManager : Singleton<BattleManager>, ICombatEntityListener
{
    /// <summary> Layers considered to be part of the entity perimeter </summary>
    public LayerMask radiusSearchLayers;

    /// <summary> Delay before actually triggering the EndBattle to broadcast, in sec </summary>
    public float delayBeforeEndCombatTrigger = 1f;

    private WaitForSeconds waitForDelayBeforeCombatSecs;

    /// <summary> Controls log output for debugging </summary>
    public bool enableLogging = false;

    /// <summary> Keeps track of total number of buildings at the start (including bastions and stronghold) </summary>
    private int totalBuildingCount = 0;

    /// <summary> Keeps track of how many buildings remain to be destroyed </summary>
    private int buildingDeathRemaining = 0;

    /// <summary> total stronghold remaining in the base still alive (stronghold is destroyed at 0)</summary>
    private int strongholdsLeft = 0;

    /// <summary> Total number of strongholds at the start </summary>
    private int totalStrongholdCount = 0;

    /// <summary> Total number of bastions destroyed </summary>
    private int bastionsDestroyed = 0;

    private System.Collections.Generic.Dictionary<GameData.Team, ELNERO_List<ICombatEntity>> combatEntities = new System.Collections.Generic.Dictionary<GameData.Team, ELNERO_List<ICombatEntity>>(GameData.TeamComparer.Comparer);
    private System.Collections.Generic.Dictionary<GameData.Team, ELNERO_List<ICombatEntity>> deadEntities = new System.Collections.Generic.Dictionary<GameData.Team, ELNERO_List<ICombatEntity>>(GameData.TeamComparer.Comparer);
    private System.Collections.Generic.Dictionary<string, Warband> playerTeamWarbands = new System.Collections.Generic.Dictionary<string, Warband>();
    private System.Collections.Generic.Dictionary<string, Warband> enemyTeamWarbands = new System.Collections.Generic.Dictionary<string, Warband>();
    public System.Collections.Generic.Dictionary<string, Warband> PlayerTeamWarbands { get { return playerTeamWarbands; } }
    public System.Collections.Generic.Dictionary<string, Warband> EnemyTeamWarbands { get {return enemyTeamWarbands; } }

    /// <summary>
    /// Fired after stars cross attack threshold
    /// </summary>
    public delegate void ShieldCallback(int shieldNum);
    public ShieldCallback OnBattleStarCountChanged;


    private float botResourcePercentRequiredForShield = 0.1f; // bot/quest base shield percent
    private float playerResourcePercentRequiredForShield = 0.1f; // all other bases shield percent

    /// <summary> Records the battle for replay. </summary>
    private BattleRecorder recorder;
    /// <summary>
    /// tallies statistics about warbands
    /// </summary>
    private WarbandStatisticsRecorder warbandStatsTracker;
    
    private BattleProgressWatcher battleProgressWatcher;
    
    /// <summary> A record of the spells used in this battle </summary>
    private List<Spell> usedSpells = new List<Spell>();
    public bool IsRealPVPBattle
    {
        get
        {
            return CurrentQuestInfo == null && EnemyRealm != null && EnemyRealm.data.realmType == GameData.RealmInstance.RealmType.REAL_PLAYER;
        }
    }

    public bool IsFakePVPBattle
    {
        get
        {
            return CurrentQuestInfo == null && EnemyRealm != null && EnemyRealm.data.realmType == GameData.RealmInstance.RealmType.FAKE_PLAYER && EnemyRealm.faction != GameData.Faction.ORCS;
        }
    }

    public bool IsPVPBattle
    {
        get
        {
            return IsRealPVPBattle || IsFakePVPBattle;
        }
    }
    
    public bool IsQuestBattle
    {
        get
        {
            return CurrentQuestInfo != null;
        }
    }

    public bool IsTargetAttack
    {
        get
        {
          return this.BattleTrigger == BattleTrigger.Leaderboard;
        }
    }

    public bool IsBattlegroundsBattle
    {
        get
        {
            return BattlegroundsCombatData != null;
        }
    }
    
    /// <returns>
    /// True if the full loot should be shown to the player, which is the case in real PVP battles.
    /// </returns>
    public bool ShouldShowFullPVPLoot
    {
        get
        {
            return IsRealPVPBattle;
        }
    }

    public string BattleId
    {
        get;
        set;
    }
    private GarleVel.Realm.Realm _playerRealm;
    public GarleVel.Realm.Realm PlayerRealm {
        get { return _playerRealm; }
        set {
            _playerRealm = value;
            if (_playerRealm != null) {
                battleProgressWatcher.SetRealm(_playerRealm.data);
            }
        }
    }

    private GarleVel.Realm.Realm _enemyRealm;
    /// <summary>
    /// Represents the realm that the attackers are besieging
    /// Set when WorldMapInput.BeginBattle is called
    /// </summary>
    public GarleVel.Realm.Realm EnemyRealm {
        get { return _enemyRealm; }
        set {
            _enemyRealm = value;
            if (_enemyRealm != null) {
                // A quest's realm is seeded with the quest's remaining resources. Other realms
                // refresh their collectors and, outside FUX, repair every building.
                if (CurrentQuestInfo != null) {
                    // The active realm is used when PlayerRealm is not set yet. This allows
                    // EnemyRealm to be assigned first.
                    GarleVel.Realm.Realm realm = PlayerRealm ?? PlayerDataManager.Instance.GetActiveRealm();
                    int goldToSet, ironiteToSet;
                    GameData.QuestStatus questStatus = realm.CampaignManager.LookupQuestStatus(CurrentQuestInfo.QuestId);
                    if (questStatus == null) {
                        // First time starting the quest. We must set the resources before starting any quest battle.
                        // QuestStatus will be created and we will update it when the battle is over.
                        goldToSet = CurrentQuestInfo.RewardGold;
                        ironiteToSet = CurrentQuestInfo.RewardIronite;

                        // Prevent QuestBattle to lose their Gold and Ironite when you refresh the app and only 1 star was earned. 
                        realm.CampaignManager.UpdateQuestState(CurrentQuestInfo.QuestId, 0, goldToSet, ironiteToSet, false);
                    } else {
                        // Attacking quest at realm, set gold/ironite amount to stored amount at time of battle.
                        goldToSet = questStatus.GoldRemaining;
                        ironiteToSet = questStatus.IroniteRemaining;
                    }
                    _enemyRealm.data.AddResourceToQuestRealm(GameData.ResourceCurrency.GOLD, goldToSet);
                    _enemyRealm.data.AddResourceToQuestRealm(GameData.ResourceCurrency.IRONITE, ironiteToSet);
                } else {
                    _enemyRealm.data.UpdateCollectorStorage(GameData.ResourceCurrency.GOLD);
                    _enemyRealm.data.UpdateCollectorStorage(GameData.ResourceCurrency.IRONITE);
                    // Only repair the realm if FUX has finished.
                    // We don't want to trigger tutorials prematurely by repairing buildings during forced battles.
                    if (!Singleton<FUXManager>.Exists()) {
                        _enemyRealm.data.RepairAllBuildings();
                    }
                }
            }
        }
    }

    /// <summary>Current number of battle stars the attacking player has earned</summary>
    public int BattleStarCount { get; private set; }
    
    /// <summary> Total Gold the player actually looted </summary>
    public int GoldLooted { get; private set; }
    
    /// <summary> Total Ironite the player actually looted </summary>
    public int IroniteLooted { get; private set; }
    
    /// <summary> Total Gold in the realm </summary>
    public int TotalGold { get; private set; }
    
    /// <summary> Total Ironite in the realm </summary>
    public int TotalIronite { get; private set; }
    
    /// <summary> Number of spells used by the attacking player this battle </summary>
    public int SpellsUsed { get { return usedSpells.Count; } }

    /// <returns>Ratio of base building destruction relative to the buildings remaining </returns>
    public float DamagePercentage
    {
        get
        {
            // With 10 counted buildings and 4 still standing this is 1 - 4/10 = 0.6. If no
            // countable building was registered, totalBuildingCount is 0 and the float division
            // gives NaN or infinity rather than an exception.
            return 1.0f - ((float)buildingDeathRemaining / totalBuildingCount);
        }
    }
    
    
    /// <returns>True if combat ends</returns>
    public bool CombatHasEnded
    {
        get
        {
            return CombatEndTime >= 0f;
        }
        private set
        {
            if (value) {
                CombatEndTime = Time.time;
            } else {
                CombatEndTime = -1f;
            }
        }
    }
    private float CombatEndTime = -1f;
    
    // StartCombat Time, Time.time + ellapsedCombatTime = this
    private float CombatStartTime = -1f;
    public GameData.QuestBattleInfo CurrentQuestInfo { get; set; }
    public BattleTrigger BattleTrigger { get; set; }
    public GameData.BattlegroundsCombatData BattlegroundsCombatData { get; set; }

    /// <summary> Seconds since combat started, or the duration of the combat once it has ended </summary>
    public float ElapsedTime
    {
        get
        {
            float elapsedTime = 0f;
            if (CombatStartTime >= 0f) {
                if (CombatEndTime >= CombatStartTime) {
                    elapsedTime = CombatEndTime - CombatStartTime;
                } else {
                    elapsedTime = Time.time - CombatStartTime;
                }
            }
            return elapsedTime;
        }
    }
    protected override void SingletonAwake() {
        BattleStarCount = 0;
        CombatHasEnded = false;
        CurrentQuestInfo = null;
        battleProgressWatcher = gameObject.AddMissingComponent<BattleProgressWatcher>();
        waitForDelayBeforeCombatSecs = new WaitForSeconds(delayBeforeEndCombatTrigger);
    }

    // Search outward from the center to see if any units are close enough for the player to select them
    public ELNERO_List<ICombatEntity> FindEntitiesInRadiusTileBased(
        ICombatEntity searcher,
        UnityEngine.Vector2 centerTile,
        int radius,
        bool mustBeFriendly = false,
        bool mustBeEnemy = false,
        bool mustBeInWarband = false,
        bool mustBeUnit = false,
        bool mustBeBuilding = false,
        bool mustExcludeWalls = false
    ) {
        // use the search options based on these flags
        TileMap.CombatEntitySearchOptions searchOptions = TileMap.CombatEntitySearchOptions.None;
        if (mustBeFriendly) searchOptions = searchOptions | TileMap.CombatEntitySearchOptions.Friendly;
        if (mustBeEnemy) searchOptions = searchOptions | TileMap.CombatEntitySearchOptions.Enemy;
        if (mustBeInWarband) searchOptions = searchOptions | TileMap.CombatEntitySearchOptions.InWarband;
        if (mustBeUnit) searchOptions = searchOptions | TileMap.CombatEntitySearchOptions.Unit;
        if (mustBeBuilding) searchOptions = searchOptions | TileMap.CombatEntitySearchOptions.Building;
        if (mustExcludeWalls) searchOptions = searchOptions | TileMap.CombatEntitySearchOptions.NotWall;

        return TileMap.Instance.FindEntitiesInRadiusTileBased(
            searcher,
            centerTile,
            radius,
            searchOptions,
            false
        );
    }

    public ELNERO_List<ICombatEntity> FindEntitiesInRadiusWorldBased(
        ICombatEntity searcher,
        UnityEngine.Vector2 centerTile,
        int radius,
        bool mustBeFriendly = false,
        bool mustBeEnemy = false,
        bool mustBeInWarband = false,
        bool mustBeUnit = false,
        bool mustBeBuilding = false,
        bool mustExcludeWalls = false
    ) {
        // use the search options based on these flags
        TileMap.CombatEntitySearchOptions searchOptions = TileMap.CombatEntitySearchOptions.None;
        if (mustBeFriendly) searchOptions = searchOptions | TileMap.CombatEntitySearchOptions.Friendly;
        if (mustBeEnemy) searchOptions = searchOptions | TileMap.CombatEntitySearchOptions.Enemy;
        if (mustBeInWarband) searchOptions = searchOptions | TileMap.CombatEntitySearchOptions.InWarband;
        if (mustBeUnit) searchOptions = searchOptions | TileMap.CombatEntitySearchOptions.Unit;
        if (mustBeBuilding) searchOptions = searchOptions | TileMap.CombatEntitySearchOptions.Building;
        if (mustExcludeWalls) searchOptions = searchOptions | TileMap.CombatEntitySearchOptions.NotWall;

        return TileMap.Instance.FindEntitiesInRadiusWorldBased(
            searcher,
            centerTile,
            radius,
            radiusSearchLayers,
            searchOptions
        );
    }

    public static bool IsTargetable(ICombatEntity searcher, TileItem item)
    {
        return searcher.CanTarget(item);
    }

    /// <summary>
    /// The order of preference is: units first, nearest first; then buildings; among buildings,
    /// defensive ones first; then magic buildings; then strongholds. Distance breaks ties. Since
    /// candidates[0] is chosen, -1 means a is preferred.
    /// </summary>
    static ELNERO_List<TargetTile>.CompareFunc targetPriorityComparer = delegate (TargetTile a, TargetTile b) {
        if (a == b) {
            return 0;
        }
        // Prioritize targeting units first. If AI chooses another type of entity then we are in the prioritize fallback code so we can break out of this loop.
        if (a.targetEntity is Unit && !(b.targetEntity is Unit)) {
            return -1;
        }
        if (b.targetEntity is Unit && !(a.targetEntity is Unit)) {
            return 1;
        }
        if (a.targetEntity is Unit && b.targetEntity is Unit) {
            if (a.distance < b.distance) return -1;
            if (b.distance < a.distance) return 1;
            return 0;
        }
        if (a.targetEntity is Building && !(b.targetEntity is Building)) return -1;
        if (b.targetEntity is Building && !(a.targetEntity is Building)) return 1;
        if (a.targetEntity is Building && b.targetEntity is Building) {
            Building generalBuildingA = (Building)(a.targetEntity);
            Building generalBuildingB = (Building)(b.targetEntity);
            // Attack defensive buildings first.
            // If there are multiple defensive buildings then we will prioritize buildings under construction and closest distance.
            if (generalBuildingA.GetCombatStats().damage > 0 && !(generalBuildingA.IsUnderConstruction) && generalBuildingB.GetCombatStats().damage <= 0) {
                return -1;
            }
            if (generalBuildingB.GetCombatStats().damage > 0 && !(generalBuildingB.IsUnderConstruction) && generalBuildingA.GetCombatStats().damage <= 0) {
                return 1;
            }
            if (generalBuildingA.GetCombatStats().damage > 0 && generalBuildingB.GetCombatStats().damage > 0) {
                if (!(generalBuildingA.IsUnderConstruction) && generalBuildingB.IsUnderConstruction) {
                    return -1;
                }
                if (!(generalBuildingB.IsUnderConstruction) && generalBuildingA.IsUnderConstruction) {
                    return 1;
                }
                if (a.distance < b.distance) {
                    return -1;
                }
                if (b.distance < a.distance) {
                    return 1;
                }
                if (generalBuildingA.GetCombatStats().damage > generalBuildingB.GetCombatStats().damage) {
                    return -1;
                }
                if (generalBuildingB.GetCombatStats().damage > generalBuildingA.GetCombatStats().damage) {
                    return 1;
                }
                return 0;
            }
            // Attack magic buildings after defensive buildings. Buildings not under construction and charged first, followed by whether or not they are charged.
            // If there are multiple magic buildings then prioritize in the following order: building state, magic level, and then closest distance.
            if (generalBuildingA.HasTag("magic_building") && !(generalBuildingA.IsUnderConstruction) && generalBuildingA.Data.charge > 0 && !(generalBuildingB.HasTag("magic_building"))) {
                return -1;
            }
            if (!(generalBuildingA.HasTag("magic_building")) && generalBuildingB.HasTag("magic_building") && !(generalBuildingB.IsUnderConstruction) && generalBuildingB.Data.charge > 0) {
                return 1;
            }
            if (generalBuildingA.HasTag("magic_building") && generalBuildingB.HasTag("magic_building")) {
                // When both magic buildings are under construction they fall through to the
                // stronghold and distance checks below.
                if (generalBuildingA.IsUnderConstruction && generalBuildingB.IsUnderConstruction) {
                    // We still want to utilize the fallback priority code for buildings under construction.
                } else {
                    if (!(generalBuildingA.IsUnderConstruction) && generalBuildingB.IsUnderConstruction) {
                        return -1;
                    }
                    if (!(generalBuildingB.IsUnderConstruction) && generalBuildingA.IsUnderConstruction) {
                        return 1;
                    }
                    if (!(generalBuildingA.IsUnderConstruction) && !(generalBuildingB.IsUnderConstruction) && generalBuildingA.Data.charge > 0 && generalBuildingB.Data.charge <= 0) {
                        return -1;
                    }
                    if (!(generalBuildingB.IsUnderConstruction) && !(generalBuildingA.IsUnderConstruction) && generalBuildingB.Data.charge > 0 && generalBuildingA.Data.charge <= 0) {
                        return 1;
                    }
                    if (!(generalBuildingA.IsUnderConstruction) && !(generalBuildingB.IsUnderConstruction) && generalBuildingA.Data.charge > 0 && generalBuildingB.Data.charge > 0) {
                        int magicDefenseLevelA = ((generalBuildingA.MagicDefenseAbility == null) ? 0 : generalBuildingA.MagicDefenseAbility.GetDamageValue());
                        int magicDefenseLevelB = ((generalBuildingB.MagicDefenseAbility == null) ? 0 : generalBuildingB.MagicDefenseAbility.GetDamageValue());
                        if (magicDefenseLevelA > magicDefenseLevelB) {
                            return -1;
                        }
                        if (magicDefenseLevelB > magicDefenseLevelA) {
                            return 1;
                        }
                        return 0;
                    }
                    return 0;
                }
            }
            // We will only attack the stronghold if no defensive or magic buildings could be found.
            // We use distance as a fallback in case there are multiple defensive/magic buildings.
            if (BattleManager.Instance.IsEntityStronghold(a.targetEntity)) {
                return -1;
            }
            if (BattleManager.Instance.IsEntityStronghold(b.targetEntity)) {
                return 1;
            }
            if (a.distance < b.distance) {
                return -1;
            }
            if (b.distance < a.distance) {
                return 1;
            }
            return 0;
        }
        if (a.distance < b.distance) return -1;
        if (b.distance < a.distance) return 1;
        return 0;
    };
    private ELNERO_List<TargetTile> candidates = new ELNERO_List<TargetTile>();
    public Target FindTarget(ICombatEntity searcher, Warband warband = null)
    {
        // A warband without a lead unit falls back to the searcher. If both are missing, no target
        // can be found.
        if (searcher == null && (warband == null || warband.LeadUnit == null)) {
            return null;
        }
        if (warband != null && warband.LeadUnit != null) {
            // Use the lead unit in the warband for the sight radius and position.
            searcher = warband.LeadUnit;
        }
        candidates.Clear();
        
        // A searcher with sight radius 0 ignores distance and considers every living target of the
        // opposite team.
        if (searcher.getSightRadius() > 0) // Searchers w/ no sight radius can only attack adjacent tiles
        {
            ELNERO_List<ICombatEntity> combatEntities;
            if (warband != null && warband.SightRadiusScript != null) { // use world based radius search against the lead unit's sight radius location if exists.
                combatEntities = FindEntitiesInRadiusWorldBased(
                    searcher,
                    TileMap.Instance.GetTileLocationFromWorldPos(warband.SightRadiusScript.MyTransform.position),
                    searcher.getSightRadius(),
                    false,
                    true,
                    false,
                    false,
                    false,
                    true
                );
            } else { // use normal tile based radius search.
                combatEntities = FindEntitiesInRadiusTileBased(
                    searcher,
                    searcher.GetTileMapBaseLoc(),
                    searcher.getSightRadius(),
                    false,
                    true,
                    false,
                    false,
                    false,
                    true
                );
            }
            ICombatEntity entity = null;
            for (int i = 0; i < combatEntities.Count; i++)
            {
                entity = combatEntities[i];
                if (!entity.IsAlive())
                {
                    continue;
                }
                TargetTile tile = FindClosestTile(searcher, entity, null);
                if (tile != null) {
                    if (tile.tileLoc.x < 0 || tile.tileLoc.y < 0) {
                        // should never happen
                        Debug.LogError("Bad target location found: " + tile.tileLoc + ", Entity: " + tile.targetEntity.GetName());
                    }
                }
                if (tile != null && tile.targetEntity.IsAlive())
                {
                    candidates.Add(tile);
                }
            }                
        }
        else // All other entities search all targets of the opposite team
        {
            GameData.Team searcherTeam = searcher.GetTeam();
            ELNERO_List<ICombatEntity> enemyCombatEntities = null;
            if(searcherTeam == GameData.Team.Enemy)
            {
                enemyCombatEntities = GetEntitiesForTeam(GameData.Team.Player);
            }
            else
            {
                enemyCombatEntities = GetEntitiesForTeam(GameData.Team.Enemy);
            }
            ICombatEntity entity = null;
            for (int i = 0; i < enemyCombatEntities.Count; i++)
            {
                entity = enemyCombatEntities[i];
                // In the no-sight branch, walls are never candidates. Units are only candidates if
                // at least one of their warbands is real and deployed; dead entities are skipped.
                if (!entity.IsAlive() || (entity is Building && ((Building)entity).IsWall) || entity is Unit)
                {
                    // Verify there are RANGED units defending this area before allowing melee units to attack a wall.
                    if (entity is Unit)
                    {
                        bool foundWarband = false;
                        Warband tmpWarband = null;
                        for (int warbandIndex = 0; warbandIndex < ((Unit)entity).GetWarbands().Count; warbandIndex++)
                        {
                            tmpWarband = ((Unit)entity).GetWarbands()[warbandIndex];
                            if (!tmpWarband.IsVirtualWarband && tmpWarband.IsDeployed())
                            {
                                foundWarband = true;
                                break;
                            }
                        }
                        if (!foundWarband) {
                            // No non-virtual deployable units have been found in this wall. Do not allow these units to attack the wall.
                            continue;
                        }
                    }
                    else
                    {
                        continue;
                    }
                }
                TargetTile tile = FindClosestTile(searcher, entity, null, null);
                if (tile != null && tile.targetEntity.IsAlive())
                {
                    candidates.Add(tile);
                }
            }
        }
        // Sorting the shared candidates list makes FindTarget non-reentrant. A nested call would
        // clear it halfway through.
        candidates.Sort(targetPriorityComparer);
        
        TargetTile selection = null;
        if(candidates.Count > 0)
        {
            selection = candidates[0];
        }
        
        if (selection == null) {
            _log("BattleManager: no targets found");
            return null;
        }
        
        _log("BattleManager: " + searcher.GetName() + " found a target: " + selection.targetEntity.GetName());
        return Target.CreateForCombatEntity(selection.targetEntity, selection.tileLoc);
    }
    public TargetTile FindClosestTile(ICombatEntity source, ICombatEntity target, System.Collections.Generic.IDictionary<UnityEngine.Vector2, TileItemContainer> occupiedTiles = null, TargetTile fromLocation = null) {
        TargetTile targetTile = new TargetTile();
        targetTile.targetEntity = target;

        if (target != null && target is TileItem && (target as TileItem).Perimeter != null && (target as TileItem).Perimeter.Count > 0) { ///This is a building
            TileItem tileItem = (TileItem)target;
            int minStepsToBestTargetLoc = -1;
            bool didFindMainTargetLocation = false;
            int minUnitCountAtAnyLocation = 0;
            UnityEngine.Vector2 bestOccupiedLocation = new UnityEngine.Vector2();
            bool didFindMainOccupiedLocation = false;

            // This branch assumes the target is a Unit whose first queued action is a MoveAction.
            // Any other target or action would fail on the casts below.
            if ((source as ICombatEntity).IsChasingTarget(target)) {
                ELNERO_List<Vector3> targetPath;
                if (!(target as Unit).IsSingleTileFootprint) {
                    targetPath = ((target as Unit).AiSystem.ActionQueue.First.Value as MoveAction).BiggerTilePath;
                } else {
                    targetPath = ((target as Unit).AiSystem.ActionQueue.First.Value as MoveAction).SmallerTilePath;
                }

                Vector2 interceptNode = CalculateInterceptNode(source as Unit, target as Unit, targetPath);
                Unit sourceUnit = source as Unit;
                if (sourceUnit != null && sourceUnit.AiSystem != null &&
                    // For units that are defending a bastion/wall, check if they are able to attack the intercept node. Otherwise fallback to another location they can target.
                    sourceUnit.IsUnitInRangedDefenseMode && !sourceUnit.AiSystem.IsBastionDefensiveUnitWithinTargetingRangeOfTile(interceptNode)) {
                    int maxDistance = -1;
                    Vector2 maxDistanceLocationInTargetPath = new Vector2();
                    bool foundTargetablePath = false;
                    for (int targetPathIndex = 0; targetPathIndex < targetPath.Count; targetPathIndex++) {
                        interceptNode = TileMap.Instance.GetTileLocationFromWorldPos(targetPath[targetPathIndex]);
                        if (sourceUnit.AiSystem.IsBastionDefensiveUnitWithinTargetingRangeOfTile(interceptNode)) {
                            foundTargetablePath = true;
                            break;
                        }
                        if (maxDistance == -1 || GarleVel.Utils.TileMapUtils.DistanceTileBased(targetPath[targetPathIndex], sourceUnit.GetTileMapBaseLoc()) > maxDistance) {
                            maxDistance = GarleVel.Utils.TileMapUtils.DistanceTileBased(targetPath[targetPathIndex], sourceUnit.GetTileMapBaseLoc());
                            maxDistanceLocationInTargetPath = TileMap.Instance.GetTileLocationFromWorldPos(targetPath[targetPathIndex]);
                        }
                    }
                    // Intercept node is not attackable. Therefore fallback to the path they are taking that is closest away from the defending unit.
                    if (!foundTargetablePath && maxDistance != -1) {
                        interceptNode = maxDistanceLocationInTargetPath;
                    }
                }

                ///Unit Chasing a target, find available tile closest to intercept node
                for (int i = 0; i < tileItem.Perimeter.Count; i++) {
                    // Perimeter entries are offsets subtracted from a base location. Here they are
                    // taken from the intercept node, not from the target's own base.
                    UnityEngine.Vector2 subTargetLoc = interceptNode - tileItem.Perimeter[i];

                    if (!TileMap.Instance.IsTilePosWithinTileMap((int)subTargetLoc.x, (int)subTargetLoc.y)) {
                        continue;
                    }

                    Building building = TileMap.Instance.GetBuildingTileItemAtBaseLoc(subTargetLoc);
                    if (building != null && building.IsWall) {
                        continue;
                    }

                    // Free tiles always win over occupied ones. An occupied tile is only
                    // remembered until a free tile is found, and the one with the fewest units is
                    // preferred.
                    if (occupiedTiles == null || !occupiedTiles.ContainsKey(subTargetLoc)) {
                        int distance;
                        if (fromLocation == null) {
                            distance = GarleVel.Utils.TileMapUtils.DistanceTileBased(source.GetTileMapBaseLoc(), subTargetLoc);
                        } else {
                            distance = GarleVel.Utils.TileMapUtils.DistanceTileBased(fromLocation.tileLoc, subTargetLoc);
                        }
                        if (minStepsToBestTargetLoc == -1 || distance < minStepsToBestTargetLoc) {
                            minStepsToBestTargetLoc = distance;
                            targetTile.distance = distance;
                            targetTile.tileLoc = subTargetLoc;
                            didFindMainTargetLocation = true;
                        }
                    } else if (!didFindMainTargetLocation) {
                        int unitCountAtLocation = occupiedTiles[subTargetLoc].GetUnitItems().Count;
                        // minUnitCountAtAnyLocation at 0 means nothing has been recorded yet. A
                        // tile holding zero units therefore never blocks a later tile from
                        // replacing it.
                        if (minUnitCountAtAnyLocation == 0 || unitCountAtLocation < minUnitCountAtAnyLocation) {
                            minUnitCountAtAnyLocation = unitCountAtLocation;
                            bestOccupiedLocation = subTargetLoc;
                            didFindMainOccupiedLocation = true;
                        }
                    }
                }
            } else if (source is Unit && ((Unit)source).isGroundItem && target is Building && ((Building)target).IsWall) {
                // Specially handle this case. Find closes target location at any point in the perimeter. Check top perimeter first then check below.
                int closestPointInPerimeter = 0;
                for (int i = 0; i < tileItem.Perimeter.Count; i++) {
                    Vector2 subtractedSubTargetLoc = tileItem.TileMapBaseLoc - tileItem.Perimeter[i];
                    Building building = TileMap.Instance.GetBuildingTileItemAtBaseLoc(subtractedSubTargetLoc);
                    // We allow the wall to be attacked since there is no other targets around it.
                    if (building != null && building != target && building.IsWall) {
                        continue;
                    }
                    int distance;
                    if (fromLocation == null) {
                        distance = GarleVel.Utils.TileMapUtils.DistanceTileBased(source.GetTileMapBaseLoc(), subtractedSubTargetLoc);
                    } else {
                        distance = GarleVel.Utils.TileMapUtils.DistanceTileBased(fromLocation.tileLoc, subtractedSubTargetLoc);
                    }
                    if (minStepsToBestTargetLoc == -1 || distance < minStepsToBestTargetLoc) {
                        minStepsToBestTargetLoc = distance;
                        closestPointInPerimeter = i;
                    }
                }
                // The first pass only locates the nearest usable perimeter index. The count is
                // reset so the row and column walks below start with a fresh minimum.
                minStepsToBestTargetLoc = -1;
                // Search sub target locations from the perimeter until we find a non wall perimeter location. Start going to the right until we hit
                // a wall, then start going back left until we hit the beginning. Repeat for below.
                Vector2 closestPointInPerimeterSubtracted = tileItem.Perimeter[closestPointInPerimeter];
                float closestPointX = closestPointInPerimeterSubtracted.x;
                Vector2 closestPointInPerimeterSubtractedAgain = tileItem.Perimeter[closestPointInPerimeter];
                float closestPointY = closestPointInPerimeterSubtractedAgain.y;
                // Start from the closest point and go right to attack the previous y-level (which would be above).
                for (int i = closestPointInPerimeter; i < tileItem.Perimeter.Count; i++) {
                    if (closestPointY != tileItem.Perimeter[i].y) {
                        continue;
                    }
                    Vector2 subtractedSubTargetLoc = tileItem.TileMapBaseLoc - tileItem.Perimeter[i];
                    Building building = TileMap.Instance.GetBuildingTileItemAtBaseLoc(subtractedSubTargetLoc);
                    // We have encountered a wall, all other points to the right of this wall can not be attacked.
                    if (building != null && building != target && building.IsWall) {
                        break;
                    }
                    if (occupiedTiles == null || !occupiedTiles.ContainsKey(subtractedSubTargetLoc)) {
                        int distance;
                        if (fromLocation == null) {
                            distance = GarleVel.Utils.TileMapUtils.DistanceTileBased(source.GetTileMapBaseLoc(), subtractedSubTargetLoc);
                        } else {
                            distance = GarleVel.Utils.TileMapUtils.DistanceTileBased(fromLocation.tileLoc, subtractedSubTargetLoc);
                        }
                        // Because minStepsToBestTargetLoc was reset just before, the first free
                        // tile found in each walk is returned at once, not the nearest one.
                        if (minStepsToBestTargetLoc == -1 || distance < minStepsToBestTargetLoc) {
                            minStepsToBestTargetLoc = distance;
                            targetTile.distance = distance;
                            targetTile.tileLoc = subtractedSubTargetLoc;
                            return targetTile;
                        }
                    } else if (!didFindMainTargetLocation) {
                        int unitCountAtLocation = occupiedTiles[subtractedSubTargetLoc].GetUnitItems().Count;
                        if (minUnitCountAtAnyLocation == 0 || unitCountAtLocation < minUnitCountAtAnyLocation) {
                            minUnitCountAtAnyLocation = unitCountAtLocation;
                            bestOccupiedLocation = subtractedSubTargetLoc;
                            didFindMainOccupiedLocation = true;
                        }
                    }
                }
                // Start from the closest point and go back to the beginning to attack the next y-level (which would be above).
                for (int i = closestPointInPerimeter; i >= 0; i--) {
                    if (closestPointY != tileItem.Perimeter[i].y) {
                        continue;
                    }
                    Vector2 subtractedSubTargetLoc = tileItem.TileMapBaseLoc - tileItem.Perimeter[i];
                    Building building = TileMap.Instance.GetBuildingTileItemAtBaseLoc(subtractedSubTargetLoc);
                    if (building != null && building != target && building.IsWall) {
                        break;
                    }
                    if (occupiedTiles == null || !occupiedTiles.ContainsKey(subtractedSubTargetLoc)) {
                        int distance;
                        if (fromLocation == null) {
                            distance = GarleVel.Utils.TileMapUtils.DistanceTileBased(source.GetTileMapBaseLoc(), subtractedSubTargetLoc);
                        } else {
                            distance = GarleVel.Utils.TileMapUtils.DistanceTileBased(fromLocation.tileLoc, subtractedSubTargetLoc);
                        }
                        if (minStepsToBestTargetLoc == -1 || distance < minStepsToBestTargetLoc) {
                            minStepsToBestTargetLoc = distance;
                            targetTile.distance = distance;
                            targetTile.tileLoc = subtractedSubTargetLoc;
                            return targetTile;
                        }
                    } else if (!didFindMainTargetLocation) {
                        int unitCountAtLocation = occupiedTiles[subtractedSubTargetLoc].GetUnitItems().Count;
                        if (minUnitCountAtAnyLocation == 0 || unitCountAtLocation < minUnitCountAtAnyLocation) {
                            minUnitCountAtAnyLocation = unitCountAtLocation;
                            bestOccupiedLocation = subtractedSubTargetLoc;
                            didFindMainOccupiedLocation = true;
                        }
                    }
                }
                // Start from the closest point and go right to attack the previous x-level (which would be to the left).
                for (int i = closestPointInPerimeter; i < tileItem.Perimeter.Count; i++) {
                    if (closestPointX != tileItem.Perimeter[i].x) {
                        continue;
                    }
                    Vector2 subtractedSubTargetLoc = tileItem.TileMapBaseLoc - tileItem.Perimeter[i];
                    Building building = TileMap.Instance.GetBuildingTileItemAtBaseLoc(subtractedSubTargetLoc);
                    if (building != null && building != target && building.IsWall) {
                        break;
                    }
                    if (occupiedTiles == null || !occupiedTiles.ContainsKey(subtractedSubTargetLoc)) {
                        int distance;
                        if (fromLocation == null) {
                            distance = GarleVel.Utils.TileMapUtils.DistanceTileBased(source.GetTileMapBaseLoc(), subtractedSubTargetLoc);
                        } else {
                            distance = GarleVel.Utils.TileMapUtils.DistanceTileBased(fromLocation.tileLoc, subtractedSubTargetLoc);
                        }
                        if (minStepsToBestTargetLoc == -1 || distance < minStepsToBestTargetLoc) {
                            minStepsToBestTargetLoc = distance;
                            targetTile.distance = distance;
                            targetTile.tileLoc = subtractedSubTargetLoc;
                            return targetTile;
                        }
                    } else if (!didFindMainTargetLocation) {
                        int unitCountAtLocation = occupiedTiles[subtractedSubTargetLoc].GetUnitItems().Count;
                        if (minUnitCountAtAnyLocation == 0 || unitCountAtLocation < minUnitCountAtAnyLocation) {
                            minUnitCountAtAnyLocation = unitCountAtLocation;
                            bestOccupiedLocation = subtractedSubTargetLoc;
                            didFindMainOccupiedLocation = true;
                        }
                    }
                }
                // Start from the closest point and go back to the beginning to attack the next x-level (which would be to the left).
                for (int i = closestPointInPerimeter; i >= 0; i--) {
                    if (closestPointX != tileItem.Perimeter[i].x) {
                        continue;
                    }
                    Vector2 subtractedSubTargetLoc = tileItem.TileMapBaseLoc - tileItem.Perimeter[i];
                    Building building = TileMap.Instance.GetBuildingTileItemAtBaseLoc(subtractedSubTargetLoc);
                    if (building != null && building != target && building.IsWall) {
                        break;
                    }
                    if (occupiedTiles == null || !occupiedTiles.ContainsKey(subtractedSubTargetLoc)) {
                        int distance;
                        if (fromLocation == null) {
                            distance = GarleVel.Utils.TileMapUtils.DistanceTileBased(source.GetTileMapBaseLoc(), subtractedSubTargetLoc);
                        } else {
                            distance = GarleVel.Utils.TileMapUtils.DistanceTileBased(fromLocation.tileLoc, subtractedSubTargetLoc);
                        }
                        if (minStepsToBestTargetLoc == -1 || distance < minStepsToBestTargetLoc) {
                            minStepsToBestTargetLoc = distance;
                            targetTile.distance = distance;
                            targetTile.tileLoc = subtractedSubTargetLoc;
                            return targetTile;
                        }
                    } else if (!didFindMainTargetLocation) {
                        int unitCountAtLocation = occupiedTiles[subtractedSubTargetLoc].GetUnitItems().Count;
                        if (minUnitCountAtAnyLocation == 0 || unitCountAtLocation < minUnitCountAtAnyLocation) {
                            minUnitCountAtAnyLocation = unitCountAtLocation;
                            bestOccupiedLocation = subtractedSubTargetLoc;
                            didFindMainOccupiedLocation = true;
                        }
                    }
                }
            } else { ///Unit entering tiles to enter a building
                for (int i = 0; i < tileItem.Perimeter.Count; i++) {
                    UnityEngine.Vector2 subtractedSubTargetLoc = tileItem.TileMapBaseLoc - tileItem.Perimeter[i];

                    // For units that are defending a bastion/wall, check if they are able to attack the subtracted sub target loc. Otherwise skip this iteration.
                    Unit sourceUnit = source as Unit;
                    if (sourceUnit != null && sourceUnit.AiSystem != null &&
                        sourceUnit.IsUnitInRangedDefenseMode && !sourceUnit.AiSystem.IsBastionDefensiveUnitWithinTargetingRangeOfTile(subtractedSubTargetLoc)) {
                        continue;
                    }

                    if (!TileMap.Instance.IsTilePosWithinTileMap((int)subtractedSubTargetLoc.x, (int)subtractedSubTargetLoc.y)) {
                        continue;
                    }

                    Building building = TileMap.Instance.GetBuildingTileItemAtBaseLoc(subtractedSubTargetLoc);
                    if (source is Unit && target is Building) {
                        // If there is already a target building, we'll only allow the unit to target it if it is a wall.
                        if (building != null && (building != target || building.IsWall)) {
                            continue;
                        }
                    } else {
                        // Otherwise skip locations that contain a wall.
                        if (building != null && building.IsWall) {
                            continue;
                        }
                    }
                    if (occupiedTiles == null || !occupiedTiles.ContainsKey(subtractedSubTargetLoc)) {
                        int distance;
                        if (fromLocation == null) {
                            distance = GarleVel.Utils.TileMapUtils.DistanceTileBased(source.GetTileMapBaseLoc(), subtractedSubTargetLoc);
                        } else {
                            distance = GarleVel.Utils.TileMapUtils.DistanceTileBased(fromLocation.tileLoc, subtractedSubTargetLoc);
                        }
                        if (minStepsToBestTargetLoc == -1 || distance < minStepsToBestTargetLoc) {
                            minStepsToBestTargetLoc = distance;
                            targetTile.distance = distance;
                            targetTile.tileLoc = subtractedSubTargetLoc;
                            didFindMainTargetLocation = true;
                        }
                    } else if (!didFindMainTargetLocation) {
                        int unitCountAtLocation = occupiedTiles[subtractedSubTargetLoc].GetUnitItems().Count;
                        if (minUnitCountAtAnyLocation == 0 || unitCountAtLocation < minUnitCountAtAnyLocation) {
                            minUnitCountAtAnyLocation = unitCountAtLocation;
                            bestOccupiedLocation = subtractedSubTargetLoc;
                            didFindMainOccupiedLocation = true;
                        }
                    }
                }
            }

            // It returns null when no usable perimeter tile exists. FindTarget then drops that
            // entity from the candidates.
            if (didFindMainTargetLocation) {
                return targetTile;
            } else if (didFindMainOccupiedLocation) {
                targetTile.tileLoc = bestOccupiedLocation;
                targetTile.distance = fromLocation == null
                    ? GarleVel.Utils.TileMapUtils.DistanceTileBased(source.GetTileMapBaseLoc(), bestOccupiedLocation)
                    : GarleVel.Utils.TileMapUtils.DistanceTileBased(fromLocation.tileLoc, bestOccupiedLocation);
                return targetTile;
            }
            
            return null;
        }

        //This is a unit
        targetTile.tileLoc = target.GetTileMapBaseLoc();
        targetTile.distance = fromLocation == null
            ? GarleVel.Utils.TileMapUtils.DistanceTileBased(source.GetTileMapBaseLoc(), target.GetTileMapBaseLoc())
            : GarleVel.Utils.TileMapUtils.DistanceTileBased(fromLocation.tileLoc, target.GetTileMapBaseLoc());
        return targetTile;
    }

    public UnityEngine.Vector2 CalculateInterceptNode
    (Unit sourceUnit, Unit targetUnit, ELNERO_List<Vector3> targetPath) {
        if (sourceUnit == null || targetUnit == null) {
            // (-99, -99) is an off-map sentinel. FindClosestTile subtracts perimeter offsets from
            // it and then drops every result through the map-bounds check.
            return new Vector2(-99, -99);
        }

        if (targetPath == null || targetPath.Count < 2) {
            return TileMap.Instance.GetTileLocationFromWorldPos(targetUnit.MyTransform.position);
        }

        float targetSpeed = targetUnit.GetSpeed();

        // The direction comes only from the first path step, so turns later in the path are
        // ignored when estimating velocity.
        Vector2 targetDirection = TileMap.Instance.GetTileLocationFromWorldPos(targetPath[1]) - TileMap.Instance.GetTileLocationFromWorldPos(targetPath[0]);
        if (!targetUnit.IsSingleTileFootprint) {
            // Normalize target direction since its a big-unit and we're using bigger path.
            targetDirection /= TileMap.Instance.buildingGridSnapSize;
        }
        targetDirection *= targetSpeed;

        Vector2 targetVelocity = targetDirection;

        // This could be divided by 0, but we would've suicided already and probably wouldn't be doing this calculation anymore.
        Vector2 seperationVector = TileMap.Instance.GetTileLocationFromWorldPos(targetUnit.MyTransform.position) - TileMap.Instance.GetTileLocationFromWorldPos(sourceUnit.MyTransform.position);

        // We could also calculate the interception position exactly using approach speed but this is enough precision.
        float timeToPathfindNextNode = seperationVector.magnitude / targetVelocity.magnitude;

        // We can just iterate the path until we reach our approaching time.
        Vector2 interceptNode = TileMap.Instance.GetTileLocationFromWorldPos(targetUnit.MyTransform.position);
        if (targetSpeed > 0) {
            // The travel time is divided by speed a second time and rounded up to a path index.
            // Any result of 0 or past the end of the path falls back to the last node.
            int pathIndex = Mathf.CeilToInt(timeToPathfindNextNode / targetSpeed);
            if (pathIndex > 0 && pathIndex < targetPath.Count) {
                // We should intercept at the node our unit will be in aka the next node we will be at after we've traveled the amount of seconds it'll take to intercept.
                interceptNode = TileMap.Instance.GetTileLocationFromWorldPos(targetPath[pathIndex]);
            } else {
                interceptNode = TileMap.Instance.GetTileLocationFromWorldPos(targetPath[targetPath.Count - 1]);
            }
        } else {
            interceptNode = TileMap.Instance.GetTileLocationFromWorldPos(targetPath[0]);
        }
        return interceptNode;
    }

    public bool IsEntityStronghold(ICombatEntity entity)
    {
         return entity != null && entity.HasTag("stronghold");
    }

    private void _log(string message) {
        if (enableLogging) {
            Debug.Log(message);
        }
    }

    #region ICombatEntity Subscription
    /// <summary>
    /// Registers the entity with its team, listens to the countable <see cref="Building"/> types
    /// and tracks the statistics of units
    /// </summary>
    /// <param name="entity"></param>
    public void RegisterEntity(ICombatEntity entity) {
        ELNERO_List<ICombatEntity> entities = GetEntitiesForTeam(entity.GetTeam());
        if (!entities.Contains(entity)){
            _log("Registering Entity: " + entity.GetGameObject().name);
            entities.Add(entity);
        }
        else
        {
            _log("Entity already registered: " + entity.ToString());
        }

        Building building = entity as Building;
        // Only these buildings count toward damage and stars, and only they report deaths to
        // OnDeath. Walls, decorations and indestructible buildings are left out of both totals.
        if (building && !building.IsWall && !building.Data.template.HasTag("decoration") && !building.HasTag("indestructible")) {
            entity.RegisterListener(this);
            totalBuildingCount++;
            // The remaining count is reset to the running total on each registration. Registering
            // a building after one has already died would bring it back to full and lose that
            // death.
            buildingDeathRemaining = totalBuildingCount;
            if (entity.HasTag("stronghold"))
            {
                strongholdsLeft++;
                totalStrongholdCount++;
            }
        } else if (entity is Unit) {
            if (warbandStatsTracker == null) {
                warbandStatsTracker = new WarbandStatisticsRecorder();
            }
            warbandStatsTracker.TrackEntity(entity);
        }
    }

    /// <summary>
    /// Removes and unsubribes an entity from the battle, can trigger a battle end condition
    /// </summary>
    /// <param name="entity"></param>
    public void RemoveEntity(ICombatEntity entity) {
        ELNERO_List<ICombatEntity> entities = GetEntitiesForTeam(entity.GetTeam());
        _log("Removing Unit: " + entity.GetGameObject().name);
        entities.Remove(entity);

        // Move entity to dead entities list for battle rewards
        if (!entity.IsAlive()) {
            GetDeadEntitiesForTeam(entity.GetTeam()).Add(entity);
        } 

        // When the last player entity leaves, combat ends only if no real warband still has
        // members waiting. The GUI ending is used when that state exists.
        if (entity.GetTeam() == GameData.Team.Player && entities.Count == 0) {
            int unitsLeft = 0;
            foreach (KeyValuePair<string, Warband> it in playerTeamWarbands) {
                Warband warband = it.Value;
                if (!warband.IsVirtualWarband) {
                  unitsLeft += warband.GetNumMembers();
                }
            }
            if (unitsLeft == 0 && Singleton<GUIBattleState>.Exists()) {
                Singleton<GUIBattleState>.Instance.EndCombat();
            } else if (unitsLeft == 0) {
                EndCombat();
            }
        }
    }

    public void RegisterPlayerWarband(Warband wb) {
        if (!playerTeamWarbands.ContainsKey(wb.warbandId)) {
            playerTeamWarbands.Add(wb.warbandId, wb);
        }
    }

	public void RegisterEnemyWarband(Warband wb) {
    if (!enemyTeamWarbands.ContainsKey(wb.warbandId)) {
      enemyTeamWarbands.Add(wb.warbandId, wb);
    }
	}
	
	public Warband LookupWarband(string id) {
		if (playerTeamWarbands.ContainsKey(id)) {
			return playerTeamWarbands[id];
		} else if (enemyTeamWarbands.ContainsKey(id)) {
			return enemyTeamWarbands[id];
		}
		return null;
	}
  
  public void RemovePlayerWarband(Warband wb) {
    if (playerTeamWarbands.ContainsKey(wb.warbandId)) {
      playerTeamWarbands.Remove(wb.warbandId);
    }
  }

  public void RemoveEnemyWarband(Warband wb) {
    if (enemyTeamWarbands.ContainsKey(wb.warbandId)) {
      enemyTeamWarbands.Remove(wb.warbandId);
    }
  }

    /// <summary>
    /// Retrieve the entity lists based on their team parameter
    /// </summary>
    /// <param name="t"></param>
    /// <returns></returns>
    public ELNERO_List<ICombatEntity> GetEntitiesForTeam(GameData.Team t)
    {
        // Entity lists for every team are created lazily on first access. ClearOutBattleData
        // clears this dictionary, so the lists are rebuilt empty on the next access.
        if(combatEntities.Count == 0)
        {
            foreach (GameData.Team e in System.Enum.GetValues(typeof(GameData.Team)))
            {
                combatEntities.Add(e, new ELNERO_List<ICombatEntity>());
            }
        }
        return combatEntities[t];
    }

    /// <summary>
    /// Returns all the entities for the specified team that are dead
    /// </summary>
    /// <param name="t"></param>
    /// <returns></returns>
    private ELNERO_List<ICombatEntity> GetDeadEntitiesForTeam(GameData.Team t)
    {
        // Dead lists are created lazily like the live ones. ClearOutBattleData clears them and
        // resets bastionsDestroyed, so neither carries into the next battle.
        if(deadEntities.Count == 0)
        {
            foreach (GameData.Team e in System.Enum.GetValues(typeof(GameData.Team)))
            {
                deadEntities.Add(e, new ELNERO_List<ICombatEntity>());
            }
        }
        return deadEntities[t];
    }

    /// <summary>
    /// Get the current gold and iron in the enemy realm
    /// </summary>
    /// <param name="currency"></param>
    /// <returns></returns>
    public int GetLootableTotal(GameData.ResourceCurrency currency)
    {
        int lootableTotal = 0;
        // After the lazy setup, every team key exists, so this only checks that setup has run.
        // EnemyRealm must be set when it has.
        if (this.combatEntities.ContainsKey(GameData.Team.Enemy)) {
            lootableTotal = EnemyRealm.data.GetAvailableLoot(currency, PlayerRealm, ShouldShowFullPVPLoot);
        }
        return lootableTotal;
    }
    #endregion
    public void RecordSpellUse(Spell theSpell)
    {
        usedSpells.Add(theSpell);
    }

    /// <summary>
    /// Clears the warbands, entities and statistics of the battle
    /// </summary>
    public void ClearOutBattleData()
    {
        foreach (KeyValuePair<string, Warband> it in playerTeamWarbands) {
            it.Value.ClearAll();
        }
        playerTeamWarbands.Clear();
        foreach (KeyValuePair<string, Warband> it in enemyTeamWarbands) {
            it.Value.ClearAll();
        }
        enemyTeamWarbands.Clear();
        combatEntities.Clear();
        deadEntities.Clear();
        bastionsDestroyed = 0;
        buildingDeathRemaining = 0;
        totalBuildingCount = 0;
        usedSpells.Clear();
        strongholdsLeft = 0;
        totalStrongholdCount = 0;
        BattleStarCount = 0;
        GoldLooted = 0;
        IroniteLooted = 0;
        CombatHasEnded = false;
        BattleId = null;
        // Setting these to null skips all setter side effects, because both setters only act on
        // non-null values.
        PlayerRealm = null;
        EnemyRealm = null;
    }

    /// <summary>
    /// Starts the battle: tallies the available loot, sets up the recorder for PVP battles and broadcasts the start
    /// </summary>
    public void StartCombat()
    {
        // An id set before the start is kept. Otherwise a fresh GUID is made for each battle.
        if (string.IsNullOrEmpty(BattleId)) {
            BattleId = Guid.NewGuid().ToString();
        }
        CombatStartTime = Time.time;

        StartBattleEventArgs args = new StartBattleEventArgs();
        args.attackerRealm = PlayerRealm;
        args.defenderRealm = EnemyRealm;
        args.battleId = BattleId;
        args.questInfo = CurrentQuestInfo;
        args.clonedRealm = battleProgressWatcher.GetRealmToSendToServer();
        args.battlegroundsData = BattlegroundsCombatData;
        args.isPvPBattle = IsPVPBattle;
        args.isTargetAttack = IsTargetAttack;
        if (Singleton<FUXManager>.Exists()) {
            args.DontSendToServer = true;
        }

        SoundManager.PlayMusic("Music/Music_Battle", false);
        if (Singleton<DialogManager>.Exists()) {
            Singleton<DialogManager>.Instance.CancelCurrentState();
        }

        // Lootable totals are captured once at the start. The shield ratios at the end are
        // measured against these starting values.
        TotalGold = GetLootableTotal(GameData.ResourceCurrency.GOLD);
        TotalIronite = GetLootableTotal(GameData.ResourceCurrency.IRONITE);

        ELNERO_List<ICombatEntity> enemyBuildings = GetEntitiesForTeam(GameData.Team.Enemy).FindAll(x => x is Building);
        for (int i = 0; i < enemyBuildings.Count; i++) {
            Building building = enemyBuildings[i] as Building;
            building.GetAvailableLoot(GameData.ResourceCurrency.GOLD, ShouldShowFullPVPLoot);
            building.GetAvailableLoot(GameData.ResourceCurrency.IRONITE, ShouldShowFullPVPLoot);
        }

        // Only PVP battles outside FUX are recorded for replay. The recorder starts from the
        // entity lists as they stand at this moment.
        if (!Singleton<FUXManager>.Exists() && IsPVPBattle) {
            recorder = gameObject.AddMissingComponent<BattleRecorder>();
            recorder.Initialize(combatEntities);
            recorder.GoldLootAvailable = TotalGold;
            recorder.IroniteLootAvailable = TotalIronite;
        }

        if (IsTargetAttack) {
            TournamentsManager.Instance.SetLastTargetAttackTime();
        }

        Dispatcher.FireEvent(this, args);
    }

    /// <summary>
    /// Broadcasts that the battle was aborted (not during FUX)
    /// </summary>
    public void AbortCombat()
    {
        if (!Singleton<FUXManager>.Exists()) {
            BattleAbortedEventArgs args = new BattleAbortedEventArgs();
            args.defenderRealm = EnemyRealm;
            args.attackerRealm = PlayerRealm;
            args.trigger = this.BattleTrigger;
            args.isPvPBattle = IsPVPBattle;
            Dispatcher.FireEvent(this, args);
        }
    }

    #region ICombatEntityListener
    public void OnDeployed(ICombatEntity entity) { }

    public void OnAttackStarted(ICombatEntity entity, ICombatEntity target) { }

    public void OnHit(ICombatEntity entity, int damage, ICombatEntity aggressor) { }
    
    public void OnHeal(ICombatEntity entity, int healAmount) { }

    /// <summary>
    /// Called when a building dies, decreases the remaining building count and updates the stars
    /// </summary>
    /// <param name="entity"></param>
    public void OnDeath(ICombatEntity entity) {
        // This filter checks the decoration tag on the entity, while RegisterEntity checks it on
        // the template. Only buildings registered there send OnDeath here, because this listener
        // is attached to no other entity.
        if (entity is Building && !(entity as Building).IsWall && !entity.HasTag("decoration")) {
            buildingDeathRemaining--;
            // convert to percentage
            float buildingDamagePercent = 1.0f - ((float)buildingDeathRemaining / totalBuildingCount);


            if (recorder != null)
            {
                recorder.RecordRealmDamage(100.0f * buildingDamagePercent);
            }

            if (entity.HasTag("stronghold")) {
                strongholdsLeft--;
            } else if (entity.HasTag("bastion")) {
                bastionsDestroyed++;
            }
            #region determine how many stars should be awarded

            // each condition the attacker has fulfilled results in 1 star being rewarded
            int stars = 0;
            // need to destroy all buildings for 3 stars
            if (buildingDeathRemaining == 0)
            {
                // 3 stars implies all other conditions are fulfilled
                stars = 3;
            }
            else
            {
                // destroy at least half the base for 1 star
                if (buildingDamagePercent >= 0.5f)
                {
                    stars++;
                }
                // destroy the stronghold for 1 star
                if (strongholdsLeft == 0)
                {
                    stars++;
                }
            }
            #endregion
            
            if (BattleStarCount != stars)
            {
                // earned new star
                if (OnBattleStarCountChanged != null)
                {
                    OnBattleStarCountChanged(stars);
                }
                if (recorder != null)
                {
                    recorder.RecordStars(stars);
                }
            }
            BattleStarCount = stars;
        }
    }

    public void OnOrderReceived(ICombatEntity entity, Order order) { }

    public void OnPlanningComplete(ICombatEntity entity, Order order, ELNERO_List<BattleAction> actions) { }

    public void OnTargetDestroyed(ICombatEntity fromEntity, ICombatEntity destroyedEntity) { }

    public void ChangeCharge(ICombatEntity entity, int charge) { }

    public void OnTemporaryEffectApplied(ICombatEntity entity, TemporaryEffect effect) { }
    
    public void OnTemporaryEffectReverted(ICombatEntity entity, TemporaryEffect effect) { }
    #endregion


    #region Battle End Reporting
    /// <summary>
    /// Collect and track information about the warbands used in a battle.
    /// This centralizes that tracking logic and prevents memory leaks.
    /// </summary>
    private class WarbandStatisticsRecorder : ICombatEntityListener {
        private HashSet<GameData.WarbandInstance> deployedWarbands = new HashSet<GameData.WarbandInstance>();
        private ELNERO_List<ICombatEntity> trackedEntities = new ELNERO_List<ICombatEntity>();

        public WarbandStatisticsRecorder() {
            
        }

        public void TrackEntity(ICombatEntity entity) {
            entity.RegisterListener(this);
            trackedEntities.Add(entity);
        }

        /// <summary>
        /// Victories are counted only for non-generated warbands when the attack earned a star. All
        /// listeners are then detached, so tracked entities hold no reference to this object.
        /// </summary>
        public void EndCombat(int stars) {
            if (stars > 0) {
                foreach (GameData.WarbandInstance wbi in deployedWarbands) {
                    if (!wbi.generatedWarband) {
                        wbi.SetStatistic<int>("victories", wbi.GetStatistic<int>("victories") + 1);
                    }
                }
            }
            deployedWarbands.Clear();
            
            for (int i = 0; i < trackedEntities.Count; i++) {
                trackedEntities[i].UnregisterListener(this);
            }
            trackedEntities.Clear();
        }

        public static void SetWarbandStatistic<T>(ICombatEntity entity, string statName, T val) {
            GameData.WarbandInstance wbi = FindWarbandInstanceForEntity(entity);
            if (wbi != null && !wbi.generatedWarband) {
                wbi.SetStatistic<T>(statName, val);
            }
        }
        public static T GetWarbandStatistic<T>(ICombatEntity entity, string statName) {
            T val = default(T);
            GameData.WarbandInstance wbi = FindWarbandInstanceForEntity(entity);
            if (wbi != null && !wbi.generatedWarband) {
                val = wbi.GetStatistic<T>(statName);
            }
            return val;
        }
        public static void IncrementWarbandStatistic(ICombatEntity entity, string statName, int amount) {
            SetWarbandStatistic(entity, statName, GetWarbandStatistic<int>(entity, statName) + amount);
        }
        private static GarleVel.Battle.Warband FindWarbandForEntity(ICombatEntity entity) {
            GarleVel.Battle.Warband wb = null;
            if (entity is Unit) {
                Unit unit = (Unit)entity;
                wb = unit.ActiveWarband;
            }
            return wb;
        }
        private static GameData.WarbandInstance FindWarbandInstanceForEntity(ICombatEntity entity) {
            GameData.WarbandInstance wbi = null;
            GarleVel.Battle.Warband wb = FindWarbandForEntity(entity);
            if (wb != null) {
                string warbandId = wb.warbandId;
                if (!string.IsNullOrEmpty(warbandId)) {
                    GarleVel.Realm.UnitManager unitManager = null;
                    if (entity.GetTeam() == GameData.Team.Player) {
                        unitManager = Singleton<BattleManager>.Instance.PlayerRealm.UnitManager;
                    } else {
                        unitManager = Singleton<BattleManager>.Instance.EnemyRealm.UnitManager;
                    }
                    if (unitManager != null) {
                        wbi = unitManager.LookupWarband(warbandId);
                    }
                }
            }
            return wbi;
        }

        public void OnDeployed(ICombatEntity entity) {
            GameData.WarbandInstance wbi = FindWarbandInstanceForEntity(entity);
            // A warband's battle count goes up once per battle, however many of its units deploy.
            if (wbi != null && !deployedWarbands.Contains(wbi) && !wbi.generatedWarband) {
                wbi.SetStatistic<int>("battles", wbi.GetStatistic<int>("battles") + 1);
                deployedWarbands.Add(wbi);
            }
        }
        public void OnDeath(ICombatEntity entity) {
            // Unlike the helpers, this reads ActiveWarband directly, so a unit without an active
            // warband would fail here.
            if (entity is Unit && !((Unit)entity).ActiveWarband.IsGenerated) {
                IncrementWarbandStatistic(entity, "deaths", 1);
            }
        }
        public void OnTargetDestroyed(ICombatEntity fromEntity, ICombatEntity destroyedEntity) {
            if (fromEntity is Unit) {
                if (destroyedEntity is Unit && !((Unit)fromEntity).ActiveWarband.IsGenerated) {
                    IncrementWarbandStatistic(fromEntity, "kills", 1);
                } else if (destroyedEntity is Building) {
                    IncrementWarbandStatistic(fromEntity, "bk", 1);
                }
            }
        }

        public void ChangeCharge(GarleVel.Battle.ICombatEntity entity, int charge) { }
        public void OnOrderReceived(GarleVel.Battle.ICombatEntity entity, GarleVel.Battle.Order order) { }
        public void OnPlanningComplete(GarleVel.Battle.ICombatEntity entity, GarleVel.Battle.Order order, ELNERO_List<GarleVel.Battle.BattleAction> actions) { }
        public void OnAttackStarted(GarleVel.Battle.ICombatEntity entity, GarleVel.Battle.ICombatEntity target) { }
        public void OnHit(GarleVel.Battle.ICombatEntity entity, int damage, GarleVel.Battle.ICombatEntity aggressor) { 
            bool aggressor_is_building = aggressor is Building;
            bool entity_is_building = entity is Building;
            bool aggressor_is_unit = aggressor is Unit;
            bool entity_is_unit = entity is Unit;
            // The keys record damage taken from buildings, damage taken from units, damage dealt
            // to units and damage dealt to buildings. Each is credited to the unit side of the
            // hit.
            if (aggressor_is_building && entity_is_unit == true) {
                IncrementWarbandStatistic(entity, "db", damage);
            } else if (aggressor_is_unit && entity_is_unit == true) {
                IncrementWarbandStatistic(entity, "du", damage);
                IncrementWarbandStatistic(aggressor, "ud", damage);
            } else if (aggressor_is_unit && entity_is_building) {
                IncrementWarbandStatistic(aggressor, "bd", damage);
            }
        }
        public void OnHeal(GarleVel.Battle.ICombatEntity entity, int healAmout) { }

        public void OnTemporaryEffectApplied(GarleVel.Battle.ICombatEntity entity, TemporaryEffect effect) { }

        public void OnTemporaryEffectReverted(GarleVel.Battle.ICombatEntity entity, TemporaryEffect effect) { }
    }

    /// <summary>
    /// Collector bookkeeper, counts the entities destroyed and attachs all the information into the
    /// <see cref="BattleEndedEventArgs"/> object. This object is then broadcast to GUIBattleState for
    /// the UI to display all the tabulated information.
    /// 
    /// This should only know about GarleVel/GameData stuff but not about any sprites, visual assets
    /// or animations. All visual representattions should be handled elsewhere.
    /// </summary>
    /// <param name="useCallbackDelay"></param>
    public void EndCombat(bool useCallbackDelay = true) {
        // indicate that combat has ended so validation code can continue
        CombatHasEnded = true;

        // realm view post processing has a different handling then what occurs after combat against quests, bots and other players
        if (Singleton<FUXManager>.Exists() && Singleton<FUXManager>.Instance.FUX_PlayingBattleInRealmView) {
            BattleEndedEventArgs postProcessingBattleEndedEventArgs = new BattleEndedEventArgs();
            if (useCallbackDelay) {
                StartCoroutine(PauseBeforeTriggerEndCombatEvent(postProcessingBattleEndedEventArgs));
            } else {
                Dispatcher.FireEvent(this, postProcessingBattleEndedEventArgs);
            }
            return;
        }
        
        // pause the battle, in case we delay triggering the end combat event
        Singleton<GUIBattleState>.Instance.Pause();
        
        // stop ai for all units from both sides
        var entIt = combatEntities.GetEnumerator();
        while (entIt.MoveNext()) {
            for (int i = 0; i < entIt.Current.Value.Count; i++) {
                ICombatEntity ent = entIt.Current.Value[i];
                if(recorder != null)
                {
                    ent.UnregisterListener(recorder);
                }
                Unit unit = ent as Unit;
                Building building = ent as Building;
                if (unit) {
                    unit.StopAI();
                } else if (building) {
                    building.StopAI();
                }
            }
        }
        
        // build the end battle event object
        BattleEndedEventArgs args = new BattleEndedEventArgs();
        args.battleId = BattleId;
        args.starsWon = BattleStarCount;
        args.percentDamage = Mathf.CeilToInt(DamagePercentage * 100);
        args.bastionsDestroyed = bastionsDestroyed;
        // True if at least one stronghold fell, not only when all of them did.
        args.strongholdDestroyed = strongholdsLeft < totalStrongholdCount;
        args.attackerRealm = PlayerRealm;
        args.defenderRealm = EnemyRealm;
        args.questInfo = CurrentQuestInfo;
        args.battlegroundsData = BattlegroundsCombatData;
        args.trigger = this.BattleTrigger;        
        args.battleDurationSeconds = (int)ElapsedTime; 
        args.usedSpells.AddRange(usedSpells);
        args.isPvPBattle = IsPVPBattle;
        if (Singleton<FUXManager>.Exists()) {
            // don't send FUX battles to the server,since a we are pretending reality
            args.DontSendToServer = true;
            if (Singleton<FUXManager>.Instance.IsFirstQuest(EnemyRealm.id)) {
                Singleton<FUXManager>.Instance.FirstQuestStarsEarned = BattleStarCount;
                Singleton<FUXManager>.Instance.FirstQuestGoldEarned = GoldLooted;
                Singleton<FUXManager>.Instance.FirstQuestIroniteEarned = IroniteLooted;
            }
        }

        if (recorder != null)
        {
          // add the encoded battle action data
          bool compressString = !Singleton<Tweakables>.Instance.Server.compressRealmDataToServer;
          args.replay = recorder.Encode(compressString);
          args.isReplayCompressed = compressString;
          Destroy(recorder);
        }

        if (battleProgressWatcher != null)
        {
          // destroy the battle progress watcher so it stops checking stronghold hp after battle ends
          Destroy(battleProgressWatcher);  
        }
        
        // add player units to the event object
        ELNERO_List<ICombatEntity> entities = GetEntitiesForTeam(GameData.Team.Player);
        for (int i = 0; i < entities.Count; i++) {
            Unit entity = entities[i] as Unit;
            if (entity) {
                args.totalPlayerUnits.Add(entity);
                GameData.UnitInstance unitInstance = entity.Data;
                if (unitInstance.damageTaken != 0) {
                    args.damagedPlayerUnits.Add(entity);
                }
            }
        }
        // add dead player units to the event object
        entities = GetDeadEntitiesForTeam(GameData.Team.Player);
        for (int i = 0; i < entities.Count; i++) {
            Unit entity = entities[i] as Unit;
            if (entity) {
                args.totalPlayerUnits.Add(entity);
                args.deadPlayerUnits.Add(entity);
            }
        }
        
        // loop through dead enemy entities and tally up units and building destroyed
        ELNERO_List<ICombatEntity> deadEnemyEntities = GetDeadEntitiesForTeam(GameData.Team.Enemy);
        int numUnitsDestroyed = 0;
        int numBuildingsDestroyed = 0;
        for (int i = 0; i < deadEnemyEntities.Count; i++) {
            if (deadEnemyEntities[i] is Unit) {
                ++numUnitsDestroyed;
                Unit entity = deadEnemyEntities[i] as Unit;
                if (entity) {
                    args.deadEnemyUnits.Add(entity);
                }

                // Check if data is not null. A quest specific WarbandInstance will not have unit data.
                if (entity != null && entity.Data != null  && (!entity.Data.template.HasTag("hero"))) {
                    args.defenderRealm.UnitManager.RemoveUnit(entity.Data);
                }
            } else if (deadEnemyEntities[i] is Building) {
                ++numBuildingsDestroyed;
            }
        }
        args.numEnemyBuildingsDestroyed = numBuildingsDestroyed;
        args.numEnemyUnitsDestroyed = numUnitsDestroyed;

        if (warbandStatsTracker != null) {
            warbandStatsTracker.EndCombat(args.starsWon);
        }

        // Read before this battle's stars are saved below, so only a replay of a won quest counts as one.
        bool questCompletedBefore = CurrentQuestInfo != null && PlayerRealm.CampaignManager.HasCompletedQuest(CurrentQuestInfo.QuestId);
        if (CurrentQuestInfo != null) {
            foreach (var reputationMapping in CurrentQuestInfo.ReputationRewards) {
                bool destroyedAllBuildings = buildingDeathRemaining == 0;
                // This is true when at least half the buildings are destroyed, matching the
                // half-base star test in OnDeath. With 10 buildings and 3 left standing it is
                // true, and with 6 left it is false.
                bool destroyedHalfBuildings = 1.0f - ((float)buildingDeathRemaining / totalBuildingCount) >= 0.5f;
                bool destroyedStronghold = strongholdsLeft == 0;
                int reputationChange = PlayerDataManager.Instance.GetActiveRealm().CalculateQuestReputationChange(
                    reputationMapping.Key, 
                    CurrentQuestInfo, 
                    destroyedHalfBuildings, 
                    destroyedAllBuildings, 
                    destroyedStronghold
                );
                args.reputationChanges[reputationMapping.Key] = reputationChange;
                PlayerDataManager.Instance.GetActiveRealm().UpdateReputation(
                    reputationMapping.Key,
                    reputationChange
                );
            }

            GarleVel.Realm.CampaignManager campaignManager = PlayerDataManager.Instance.GetActiveRealm().CampaignManager;
            GameData.QuestStatus questStatus = campaignManager.LookupQuestStatus(CurrentQuestInfo.QuestId);

            // Make sure the looted gold and ironite amounts aren't above the quest's reward values or exceed the remaining amount in the bank.
            this.GoldLooted = Mathf.Clamp(this.GoldLooted, 0, Mathf.Min(questStatus.GoldRemaining, CurrentQuestInfo.RewardGold));
            this.IroniteLooted = Mathf.Clamp(this.IroniteLooted, 0, Mathf.Min(questStatus.IroniteRemaining, CurrentQuestInfo.RewardIronite));
            
            int remainingGold = (questStatus.GoldRemaining - this.GoldLooted);
            int remainingIronite = (questStatus.IroniteRemaining - this.IroniteLooted);
            campaignManager.UpdateQuestState(
                CurrentQuestInfo.QuestId, 
                Mathf.Max(this.BattleStarCount, questStatus.StarsEarned),
                remainingGold,
                remainingIronite,
                true
            );
        }
        else if (IsPVPBattle) {
            args.trophyCount = ScoringEngine.CalculateTrophyScore(BattleStarCount, (int)args.attackerRealm.data.level, (int)args.defenderRealm.data.level, IsTargetAttack);
            if (args.starsWon == 0)
            {
                // A 0-star PVP battle turns the trophy score into a loss of the same size. The
                // defender below subtracts it and so gains it.
                args.trophyCount = -(args.trophyCount);
            }
        }
        
        
        // award rewards for battle won
        IList<GameData.QuestBattleInfo.QuestDialog> dialogToShow = null;
        if (BattleStarCount >= 1) {
            if (CurrentQuestInfo != null) {
                int rewardXP = CurrentQuestInfo.RewardXP;
                if (questCompletedBefore) {
                    // Users are only awarded half of a quest's XP for replaying it after doing it once.
                    rewardXP = Mathf.CeilToInt(rewardXP * 0.5f);
                }
                args.attackerRealm.EarnXP(rewardXP, XPSource.Quest);
                dialogToShow = CurrentQuestInfo.BattleWinDialog;
            } else if (BattlegroundsCombatData != null) {
                int xpEarned = XPLevelEngine.GetAttackerXPRewardForRealm(BattleStarCount, args.attackerRealm);
                args.xpEarned = xpEarned;
                args.attackerRealm.EarnXP(xpEarned, XPSource.BattleGroundsBattle);
            } else {
                int xpEarned = XPLevelEngine.GetAttackerXPRewardForRealm(BattleStarCount, args.attackerRealm);
                args.xpEarned = xpEarned;
                args.attackerRealm.EarnXP(xpEarned, XPSource.PVPBattle);
            }
        } else if (CurrentQuestInfo != null) {
            dialogToShow = CurrentQuestInfo.BattleLoseDialog;
        }
        
        // Quest info is cleared here, so IsQuestBattle and IsPVPBattle are evaluated below without
        // it.
        CurrentQuestInfo = null;
        
        // if the combat started, do all the post processing (rewards, stat tab updates, etc), otherwise assume something went wrong or they exited early
        if (CombatStartTime >= 0) {            
            // update realm score to the attacker
            PlayerDataManager.Instance.UpdateRealmScore(PlayerRealm, args.trophyCount + args.trophyBonus);
            
            // update realm score and shield for the defender
            EnemyRealm.data.score -= args.trophyCount;
            // The defender's score never drops below 0.
            if (EnemyRealm.data.score < 0) {
                EnemyRealm.data.score = 0;
            }
            if (BattleStarCount > 0) {
                EnemyRealm.data.shieldExpiry = GarleVel.Utils.ShieldProtectionUtils.GetProtectionHoursFromBattleStars(EnemyRealm.data.GetStrongholdLevel(), BattleStarCount);
            }

            // looted Gold and Ironite should be added to the Attacker's warehouse;
            args.lootGained.Add(new GameData.ResourceCost(GameData.ResourceCurrency.GOLD, GoldLooted));
            args.lootGained.Add(new GameData.ResourceCost(GameData.ResourceCurrency.IRONITE, IroniteLooted));

            // Bot realms get a fixed 2-star protection if at least 10% of either starting resource
            // was looted. Otherwise any earlier protection is removed.
            if (GarleVel.Realm.RealmID.IsBotRealm(EnemyRealm.data) && PlayerDataManager.Exists()) {
                // Apply bot realm stars here. FUX Battles use the EnemyRealm hack to be used as the first bot realm so don't award this stuff.
                if ((TotalGold > 0 && ((float)GoldLooted / TotalGold) >= botResourcePercentRequiredForShield)
                    || (TotalIronite > 0 && ((float)IroniteLooted / TotalIronite) >= botResourcePercentRequiredForShield)) {
                    DateTime newProtectionExpiry = GarleVel.Utils.ShieldProtectionUtils.GetProtectionHoursFromBattleStars(EnemyRealm.data.GetStrongholdLevel(), 2);
                    PlayerDataManager.Instance.SaveBotRealmProtection(EnemyRealm.data.id, newProtectionExpiry);
                } else {
                    PlayerDataManager.Instance.DeleteBotRealmProtection(EnemyRealm.id);
                }
            }
            // Only sheild non-bot realms.
            else if (BattleStarCount < 1) {
                if ((TotalGold > 0 && ((float)GoldLooted / TotalGold) >= playerResourcePercentRequiredForShield)
                    || (TotalIronite > 0 && ((float)IroniteLooted / TotalIronite) >= playerResourcePercentRequiredForShield)) {
                    EnemyRealm.data.shieldExpiry = GarleVel.Utils.ShieldProtectionUtils.GetProtectionHoursFromBattleStars(EnemyRealm.data.GetStrongholdLevel(), 1);
                }
            }
            // update player realm statistics
            if (args.questInfo == null) {
                if (args.win) {
                    args.attackerRealm.data.stats.Increment("TV", 1); // total victories
                    if (args.enemyFaction == GameData.Faction.DWARVES) {
                      args.attackerRealm.data.stats.Increment("VAD", 1); // vs faction dwarf
                    } else if (args.enemyFaction == GameData.Faction.HUMANS) {
                      args.attackerRealm.data.stats.Increment("VAH", 1); // vs faction human
                    } else if (args.enemyFaction == GameData.Faction.TEGU) {
                      args.attackerRealm.data.stats.Increment("VAT", 1); // vs faction tegu
                    } else if (args.enemyFaction == GameData.Faction.ORCS) {
                      args.attackerRealm.data.stats.Increment("VAO", 1); // vs faction orc
                    }
                }
                if (args.strongholdDestroyed) {
                    args.attackerRealm.data.stats.Increment("SD", 1); // strongholds destroyed
                }
                if (args.bastionsDestroyed > 0) {
                    args.attackerRealm.data.stats.Increment("BD", args.bastionsDestroyed); // bastions destroyed
                }
                if (args.isPvPBattle) {
                    args.attackerRealm.data.stats.Increment("TPB", 1); // total PVP battles attacked
                    if (args.win) {
                        args.attackerRealm.data.stats.Increment("TPW", 1); // total PVP battles won
                    }
                }
                if (args.isBattlegroundsBattle) {
                  args.attackerRealm.data.stats.Increment("TBB", 1); // total battlegrounds battles attacked
                  if (args.win) {
                        args.attackerRealm.data.stats.Increment("TBW", 1); // total battlegrounds battles won
                  }
                }
            }
        }
        
        // The speed bonus dialog is shown only once per device. The flag is set after the dialog
        // closes.
        bool shownSpeedBonusDialog = PlayerPrefs.GetInt("speedBonusWin.shown", 0) != 0;
        // if it's a quest battle that has an associated dialog, cue the dialog prior to triggering the end combat event
        if (dialogToShow != null && CombatStartTime >= 0) {
            StartCoroutine(ShowQuestDialogBeforeTriggerEndCombatEvent(args, dialogToShow, useCallbackDelay));
         } else if (IsPVPBattle && args.trophyBonus > 0 && !shownSpeedBonusDialog && !Singleton<FUXManager>.Exists()) {
            StartCoroutine(ShowSpeedBonusDialogBeforeTriggerEndCombatEvent(args, useCallbackDelay));
        } else {
            if (useCallbackDelay) {
                StartCoroutine(PauseBeforeTriggerEndCombatEvent(args));
            } else {
                Dispatcher.FireEvent(this, args);
            }
        }
    }

    IEnumerator ShowQuestDialogBeforeTriggerEndCombatEvent(BattleEndedEventArgs args, IList<GameData.QuestBattleInfo.QuestDialog> dialog, bool useCallbackDelay) {
        yield return StartCoroutine(RunDialogChain(dialog));
        if (useCallbackDelay) {
            StartCoroutine(PauseBeforeTriggerEndCombatEvent(args));
        } else {
            Dispatcher.FireEvent(this, args);
        }

        yield return null;
    }

    IEnumerator ShowSpeedBonusDialogBeforeTriggerEndCombatEvent(BattleEndedEventArgs args, bool useCallbackDelay) {
        int totalTrophies = args.trophyCount + args.trophyBonus;
        // trophyCount of 0 here would divide by zero. The dialog is only reached when trophyBonus
        // is above 0.
        int percentBonus = Mathf.RoundToInt((args.trophyBonus * 1.0f / args.trophyCount) * 100);
        yield return StartCoroutine(Singleton<DialogManager>.Instance.WaitForCallToActionDialog(
            Localization.Get("popup.speedBonusWin.title"),
            string.Format(Localization.Get("popup.speedBonusWin.format"), totalTrophies, percentBonus),
            string.Empty,
            "recruiter",
            string.Empty,
            false));

        PlayerPrefs.SetInt("speedBonusWin.shown", 1);

        if (useCallbackDelay) {
            StartCoroutine(PauseBeforeTriggerEndCombatEvent(args));
        } else {
            Dispatcher.FireEvent(this, args);
        }

        yield return null;
    }

    public IEnumerator RunDialogChain(IList<GameData.QuestBattleInfo.QuestDialog> dialogList) {
        for (int i = 0; i < dialogList.Count; ++i) {
            GameData.QuestBattleInfo.QuestDialog dlg = dialogList[i];
            Coroutine<PopUpDialogBox.Button> result = this.StartCoroutine<PopUpDialogBox.Button>(Singleton<DialogManager>.Instance.WaitForPortraitDialog(
                dlg.node.LocalizedTitle,
                dlg.GetLocalizedText(),
                Localization.Get("Continue"),
                GameData.IconMappings.CharacterIcon(dlg.characterSpriteId)
            ));
            yield return result.coroutine;
        }
    }

    IEnumerator PauseBeforeTriggerEndCombatEvent(BattleEndedEventArgs args) {
        // The wait is built once in SingletonAwake. Changing delayBeforeEndCombatTrigger later has
        // no effect.
        yield return waitForDelayBeforeCombatSecs;
        Dispatcher.FireEvent(this, args);
        yield return null;
    }

    #endregion

    /// <summary>
    /// Add loot to the battle, used by the pickup unit
    /// </summary>
    /// <param name="resource"></param>
    /// <param name="amount"></param>
    public void AddLoot(GameData.ResourceCurrency resource, int amount)
    {
        switch (resource)
        {
            case GameData.ResourceCurrency.GOLD:
                // Amounts are added without limit here. Quest battles clamp the totals in
                // EndCombat.
                GoldLooted += amount;
                break;
            case GameData.ResourceCurrency.IRONITE:
                IroniteLooted += amount;
                break;
        }
        
        if(recorder != null)
        {
            recorder.RecordLootCapture(resource, amount);
        }
    }
    
    /// <summary>
    /// Track an event where spell is used in the attacker's warband
    /// </summary>
    /// <param name="spell"></param>
    /// <param name="pos"></param>
    /// <param name="entitiesHit"></param>
    public void RegisterSpellCast(Spell spell, UnityEngine.Vector2 pos, IList<GarleVel.Battle.ICombatEntity> entitiesHit)
    {
        if(recorder)
        {
            recorder.RecordSpell(spell, pos, entitiesHit);
        }
    }
}
