/*
 * A combat unit on the tile map, which is also treated as an obstacle. Combat stats are built
 * lazily from the unit's data template, its level and any technology modifiers of its realm.
 * Damage taken decides whether the unit is alive. Each combat event (orders, hits, heals, deaths,
 * planning results, effects) goes to the registered ICombatEntityListener objects through a copy
 * of the listener list, so callbacks may register or unregister listeners safely. Range checks
 * compare tile distances against the attack range, and melee attackers with range above 1 are also
 * blocked by walls in between. Death runs Hit, then Die, then OnDeath listeners, then either the
 * death animation or FadeAndDestroy.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using GarleVel.Battle;
using GarleVel.Realm;

using TileMapUtils = GarleVel.Utils.TileMapUtils;

/// <summary>
/// Implements IComparable so units can be ordered by attack range and then move speed; units with
/// the same template compare as equal.
/// </summary>
public class Unit : PathMoveableGroundUnit, ICombatEntity, IComparable<Unit>
{
	// ====================
	// Public Properties
	// ====================	

    // Animation
    public UnitAnimator animator { get; private set; }
	/// <summary>
	/// Seconds passed to Invoke after the death animation finishes, before FadeAndDestroy runs.
	/// </summary>
	public float FadeDelay = 1.0f;
	/// <summary>
	/// Pooled object that FadeAndDestroy fetches from ObjectManager and places just under the
	/// corpse; an empty string skips the effect.
	/// </summary>
	public string CorpseDisappearEffectName = "CorpseEffect";
	
	//SOUND
	public string DeployFXName = "UnitDeployFX_Ice";

	public string BastionDeployFXName = "UnitDeployFX_Bastion";

	/// <summary>
	/// InitializeUnitHalo uses the first name for non-enemy units and the second for enemy units;
	/// an empty name means that team gets no halo.
	/// </summary>
	public string unitSelectionHaloName = "UnitSelectionHalo";
	public string unitDefenseSelectionHaloName = "UnitDefenseSelectionHalo";
	public float unitSelectionHaloScale = 1.0f;
	/// <summary>
	/// Children of the halo are matched by exact name against the reticle and main-sprite names
	/// below; the two scale values are applied uniformly on all three axes.
	/// </summary>
	public string unitSelectionReticleGOName = "ReticleWarbandPing";
	public float unitSelectionReticleGOScale = 2.0f;
	public string unitSelectionReticleMainSpriteName = "Sprite";
	public string unitSelectionReticleMainSpriteSelectionName = "UnitReticule";
	public string unitSelectionReticleMainSpriteHoldName = "Holdreticule";
	public string AttackEffectName = string.Empty;
	public string AttackSound = string.Empty;
    private const string SHADOW_NAME = "shadowSprite";

	/// <summary>
	/// Pooled buff effect object; ClearBuffEffects returns it to ObjectManager and clears the
	/// field, so calling it again does nothing.
	/// </summary>
	private GameObject activeBuffFx;

	/// <summary>
	/// Cached in Start only when a BattleManager exists. Die and Destroy set it to null after
	/// RemoveEntity, so a second cleanup does not remove the unit twice. Hit only checks
	/// CombatHasEnded while this is set.
	/// </summary>
	private BattleManager battleManager;

	public bool showDebugFootprint = false;
	public bool showDebugPerimeter = false;
	public bool showDebugSightRadius = false;
	public bool PlayDeathAnimation = false;

	/// <summary>
	/// Events are never delivered by iterating this list directly; each notifier copies it first,
	/// so listeners may add or remove themselves inside a callback.
	/// </summary>
	private ELNERO_List<ICombatEntityListener> entityListeners = new ELNERO_List<ICombatEntityListener>();

	/// <summary>
	/// Filled on the first GetCombatStats call and reused afterwards, so later changes to
	/// Data.level or realm do not change the cached stats.
	/// </summary>
	private GameData.MutableCombatStats combatStats;
	private GameData.Team team;

	private GarleVel.Realm.Realm mRealm;

	/// <summary>
	/// Set by SelectUnit and DeselectUnit; InitializeUnitHalo reads it to decide whether a new halo
	/// starts visible.
	/// </summary>
	private bool selected = false;
	/// <summary>
	/// Set through SetAsLeader; Start redeploys a leader when it appears in the base-building
	/// state.
	/// </summary>
	private bool isLeader = false;

	public Warband ActiveWarband;
	
	/// <summary>
	/// Together with the attack rate this defines the window in which attackInProgress is true.
	/// </summary>
	[HideInInspector]
	public float lastAttackTime;

	/// <summary>
	/// Holds at most maxAggressorHistoryLength distinct entities; AddAggressor drops the oldest
	/// entry first.
	/// </summary>
	private ELNERO_List<ICombatEntity> recentAggressors = new ELNERO_List<ICombatEntity>();
	private int maxAggressorHistoryLength = 5;

	private ELNERO_List<GarleVel.Battle.Warband> myWarbands = new ELNERO_List<GarleVel.Battle.Warband>();

	/// <summary>
	/// Scratch lists reused between calls to avoid allocating. Each is cleared at the start of its
	/// method, so its contents are only valid during that call.
	/// </summary>
	private ELNERO_List<Vector2> isInCombatRangeFromTiles = new ELNERO_List<Vector2>();
	private ELNERO_List<Vector2> willBeInCombatRangeFromTiles = new ELNERO_List<Vector2>();
	/// <summary>
	/// The same list instance is passed to every OnPlanningComplete listener and is refilled on the
	/// next planning result, so a listener that keeps the reference sees it change.
	/// </summary>
	private ELNERO_List<BattleAction> planningCompleteActions = new ELNERO_List<BattleAction>();

    [HideInInspector]
    public GameData.UnitInstance Data { get; set; }

    public GarleVel.Realm.Realm realm
    {
        get { return mRealm; }
        set { mRealm = value; }
    }

    private UnitAISystem aiSystem;
    public Ability[] Abilities;

    public UnitAISystem AiSystem
    {
        get { return aiSystem; }
        set { aiSystem = value; }
    }

	private GameObject SelectionHalo;
	private GameObject SelectionReticle;

	public string unitOrderVOGroup;

	/// <summary>
	/// Found among the halo children by InitializeUnitHalo; EnableUnitHoldMode swaps its sprite
	/// between the selection and hold names.
	/// </summary>
	public ELNERO_Sprite unitSelectionReticleMainSprite;

	/// <summary>
	/// True for attackRate seconds after lastAttackTime. For example, with lastAttackTime 10 and
	/// attackRate 1.5 it stays true until Time.time reaches 11.5.
	/// </summary>
	public bool attackInProgress
	{
		get {
            return Time.time < lastAttackTime + GetCombatStats().attackRate;
      	}
	}

    public bool IsSingleTileFootprint
    {
        get
        {
            if (TileSizeX == 1 && TileSizeY == 1)
                return true;
            return false;
        }
    }

    public enum UnitDefenseMode
    {
        Undefined = 0,
        FreeRoam = 1,
        BastionRadiusRestricted = 2,
        BastionClose = 3,
    }

    public UnitDefenseMode defenseMode= UnitDefenseMode.Undefined;

    public Building defenseBastion = null;

    /// <summary>
    /// A bastion mode alone is not enough; a bastion must also be assigned.
    /// </summary>
    public bool IsUnitInRangedDefenseMode
    {
        get
        {
            return (defenseMode == UnitDefenseMode.BastionRadiusRestricted || defenseMode == UnitDefenseMode.BastionClose) && defenseBastion != null;
        }
    }

    /// <summary>
    /// Only BastionRadiusRestricted with an assigned bastion borrows the bastion's own range.
    /// BastionClose and every other case use a fixed range of 2.
    /// </summary>
    public int UnitDefenseModeRange
    {
        get
        {
            if (defenseMode == UnitDefenseMode.BastionRadiusRestricted && defenseBastion != null)
            {
                return defenseBastion.GetCombatStats().range;
            }
            else
            {
                return 2;
            }
        }
    }

	/// <summary>
	/// In the base-building and base-view states the halo is only built while a FUXManager exists
	/// and is not complete. In other states the halo is chosen by team, and enemy halos appear only
	/// when QualityManager.ShouldShowRealmUnits returns false.
	/// </summary>
	public void InitializeUnitHalo()
	{
		if (Singleton<GameManager>.Instance.CurrentState == GameData.GameStates.tilemap_base_building ||
			Singleton<GameManager>.Instance.CurrentState == GameData.GameStates.tilemap_view_base)
		{
			if (!Singleton<FUXManager>.Exists() || Singleton<FUXManager>.Instance.IsComplete)
				return;
		}
		
		if (team != GameData.Team.Enemy && !String.IsNullOrEmpty(unitSelectionHaloName)) {
			SelectionHalo = Singleton<ObjectManager>.Instance.GetObject(unitSelectionHaloName);
		}else if (team == GameData.Team.Enemy && !String.IsNullOrEmpty(unitDefenseSelectionHaloName) && !QualityManager.ShouldShowRealmUnits()) {
			SelectionHalo = Singleton<ObjectManager>.Instance.GetObject(unitDefenseSelectionHaloName);
		}

		if (SelectionHalo != null) {
			// The halo is parented to the unit at its local origin, so it follows the unit without
			// further updates.
			SelectionHalo.transform.parent = transform;
            SelectionHalo.transform.localPosition = Vector3.zero;
			SelectionHalo.transform.localScale = new Vector3(unitSelectionHaloScale,unitSelectionHaloScale,unitSelectionHaloScale);

			// Enemy halos start visible; friendly halos are visible only if the unit is already
			// selected.
			if (selected || team==GameData.Team.Enemy) {
				SelectionHalo.SetActive(true);
			} else {
				SelectionHalo.SetActive(false);
			}

			// The ping reticle is scaled and hidden until SelectUnit asks for it. The main sprite
			// starts on the selection image. The scan stops once both have been found.
			foreach( Transform child in SelectionHalo.transform ) {
                if (String.Equals(child.gameObject.name, unitSelectionReticleGOName))
                {
					SelectionReticle = child.gameObject;
					child.localScale = new Vector3(unitSelectionReticleGOScale,unitSelectionReticleGOScale,unitSelectionReticleGOScale);
					SelectionReticle.SetActive(false);
				}else if (String.Equals(child.gameObject.name, unitSelectionReticleMainSpriteName)){
					unitSelectionReticleMainSprite = child.GetComponent<ELNERO_Sprite>();
					unitSelectionReticleMainSprite.SetSprite(unitSelectionReticleMainSpriteSelectionName);
				}
				if(SelectionReticle!=null && unitSelectionReticleMainSprite!=null)
					break;
			}
		}
	}
	
	/// <summary>
	/// Caches the battle manager, animator and AI system from this game object. A leader in the
	/// base-building state, with at least one warband and an existing RealmUnitManager, moves its
	/// first warband's icon to itself and is redeployed. A PooledHealthBar is then added.
	/// </summary>
	public void Start()
	{
		if (Singleton<BattleManager>.Exists())
			battleManager = Singleton<BattleManager>.Instance;
        animator = gameObject.GetComponent<UnitAnimator>();
        aiSystem = gameObject.GetComponent<UnitAISystem>();

        if (this.myWarbands != null && this.myWarbands.Count > 0 && Singleton<RealmUnitManager>.Exists() && Singleton<GameManager>.Instance.CurrentState == GameData.GameStates.tilemap_base_building && this.isLeader)
        {
            this.myWarbands[0].MoveWbIconToLeader();
            Singleton<RealmUnitManager>.Instance.RedeployAtLocation(this.Data, false);
        }

        this.gameObject.AddComponent<PooledHealthBar>();
	}
	
	/// <summary>
	/// The value -99 for either tile coordinate means "use the unit's current world position". A
	/// target counts as in range when tile distance minus 1 is at most the attack range. For
	/// example, with range 2 a tile distance of 3 passes, since 3 - 1 = 2. Non-combat targets are
	/// never in range.
	/// </summary>
	public bool IsInCombatRange(Target target, int fromTileX = -99, int fromTileY = -99)
	{
		if (target == null)
			return false;

		if (target.IsCombatEntity())
		{
			TileItem tileItem = (TileItem)target.GetEntity();
			
			Vector2 unitTile = new Vector2(fromTileX, fromTileY);
			if (unitTile.x == -99 || unitTile.y == -99)
				unitTile =  Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(MyTransform.position);
			
			isInCombatRangeFromTiles.Clear();
			
			// A single-tile unit, or a call that supplies fromTileX, tests from one tile.
			// Otherwise every smaller tile inside the building-tile cell under the unit is used as
			// a start tile.
			if (IsSingleTileFootprint || (fromTileX != -99 && fromTileX != -99))
				isInCombatRangeFromTiles.Add(unitTile);
			else
                Singleton<TileMap>.Instance.GetAllSmallerTilesWithinBuildingTileWorldPos(Singleton<TileMap>.Instance.GetWorldPosFromTileLoc(Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(MyTransform.position)), ref isInCombatRangeFromTiles);

            int attackerRange = GetCombatStats().range;
			GameData.AttackType attackerType = GetCombatStats().attackType;

            int distance;

            // Multi-tile targets are tested tile by tile through their footprint. The first
            // start-tile and target-tile pair within range decides the result.
            if (tileItem.TileBaseSizeX > 1 || tileItem.TileBaseSizeY > 1)
            {
                for (int i = 0, l = isInCombatRangeFromTiles.Count; i < l; ++i)
                {
                    Vector2 unitTileLocation = isInCombatRangeFromTiles[i];

                    if (tileItem.Footprint == null)
                        return false;

                    for (int j = 0, k = tileItem.Footprint.Count; j < k; ++j)
                    {
                        Vector2 buildingTileLocation = tileItem.Footprint[j];

                        Vector2 tileDiff;

                        // Subtracting a footprint offset from the target's base tile gives one
                        // tile the target covers, the same convention CreateFootprint uses. Moving
                        // units use their live world position instead of their stored base tile.
                        if (tileItem is Unit)
                        {
                            tileDiff = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(((Unit)tileItem).MyTransform.position) - buildingTileLocation;
                        }
                        else
                        {
                            tileDiff = tileItem.TileMapBaseLoc - buildingTileLocation;
                        }


                        distance = TileMapUtils.DistanceTileBased(unitTileLocation, tileDiff);

                        if (distance - 1 <= attackerRange)
                        {
                            // Melee attackers with range above 1 need a clear line. The loops walk
                            // the rectangle spanned by the two tiles, and any living wall other
                            // than the target inside it returns false. Other tile pairs are not
                            // tried after that.
                            if (attackerType == GameData.AttackType.MELEE && attackerRange > 1)
                            {
                                Vector2 unitBuildingTileLocation =Singleton<TileMap>.Instance.GetBuildingTileLocationFromWorldPos(Singleton<TileMap>.Instance.GetWorldPosFromTileLoc(unitTileLocation));
                                Vector2 buildingTileDiff = Singleton<TileMap>.Instance.GetBuildingTileLocationFromWorldPos(Singleton<TileMap>.Instance.GetWorldPosFromTileLoc(tileDiff)) - unitBuildingTileLocation;
                                Vector2 left = (unitTileLocation.x <= tileDiff.x) ? unitTileLocation : tileDiff;
                                Vector2 right = (unitTileLocation.x <= tileDiff.x) ? tileDiff : unitTileLocation;
                                Vector2 bottom = (unitTileLocation.y <= tileDiff.y) ? unitTileLocation : tileDiff;
                                Vector2 top = (unitTileLocation.y <= tileDiff.y) ? tileDiff : unitTileLocation;

                                for (int x = (int)left.x; x <= (int)right.x; ++x)
                                {
                                    for (int y = (int)bottom.y; y <= (int)top.y; ++y)
                                    {
                                        Vector2 isInCombatRangeCheckTileCenter = Singleton<TileMap>.Instance.GetBuildingTileLocationFromWorldPos(Singleton<TileMap>.Instance.GetWorldPosFromTileLoc(new Vector2(x, y)));
                                        // When the building-cell offset is an exact diagonal,
                                        // tiles whose absolute x and y differ are skipped.
                                        if (Mathf.Abs(buildingTileDiff.x) == Mathf.Abs(buildingTileDiff.y) && (Mathf.Abs(x) != Mathf.Abs(y)))
                                            continue;

                                        // For an offset that is not along one axis, tiles whose
                                        // building cell shares a row or column with the unit's
                                        // cell are skipped.
                                        if (buildingTileDiff.x != 0 && buildingTileDiff.y != 0 && (unitBuildingTileLocation.x == isInCombatRangeCheckTileCenter.x || unitBuildingTileLocation.y == isInCombatRangeCheckTileCenter.y))
                                            continue;

                                        Vector2 isInCombatRangeCheckTile = new Vector2(x, y);
                                        Building tileItemBad = Singleton<TileMap>.Instance.GetBuildingTileItemAtBaseLoc(isInCombatRangeCheckTile);
                                        if (tileItemBad != null && tileItemBad.IsWall && tileItemBad.IsAlive() && (object)tileItemBad != (object)target.GetEntity())
                                            return false;
                                    }
                                }

                                return true;
                            }
                            else
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            } else
            {
                // Same test for a single-tile target. The target tile comes from its world
                // position if it is a Unit, otherwise from its base tile.
                for (int i = 0, l = isInCombatRangeFromTiles.Count; i < l; ++i)
                {
                    Vector2 unitTileLocation = isInCombatRangeFromTiles[i];
                    Vector2 tileDiff;
                    if (target.GetEntity() is Unit)
                    {
                        tileDiff = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(((Unit)target.GetEntity()).MyTransform.position);
                    }
                    else
                    {
                        tileDiff = target.GetEntity().GetTileMapBaseLoc();
                    }
                    distance = TileMapUtils.DistanceTileBased(unitTileLocation, tileDiff);

                    if (distance - 1 <= attackerRange)
                    {
                        if (attackerType == GameData.AttackType.MELEE && attackerRange > 1)
                        {
                            Vector2 unitBuildingTileLocation =Singleton<TileMap>.Instance.GetBuildingTileLocationFromWorldPos(Singleton<TileMap>.Instance.GetWorldPosFromTileLoc(unitTileLocation));
                            Vector2 buildingTileDiff = Singleton<TileMap>.Instance.GetBuildingTileLocationFromWorldPos(Singleton<TileMap>.Instance.GetWorldPosFromTileLoc(tileDiff)) - unitBuildingTileLocation;
                            Vector2 left = (unitTileLocation.x <= tileDiff.x) ? unitTileLocation : tileDiff;
                            Vector2 right = (unitTileLocation.x <= tileDiff.x) ? tileDiff : unitTileLocation;
                            Vector2 bottom = (unitTileLocation.y <= tileDiff.y) ? unitTileLocation : tileDiff;
                            Vector2 top = (unitTileLocation.y <= tileDiff.y) ? tileDiff : unitTileLocation;

                            for (int x = (int)left.x; x <= (int)right.x; ++x)
                            {
                                for (int y = (int)bottom.y; y <= (int)top.y; ++y)
                                {
                                    Vector2 isInCombatRangeCheckTileCenter = Singleton<TileMap>.Instance.GetBuildingTileLocationFromWorldPos(Singleton<TileMap>.Instance.GetWorldPosFromTileLoc(new Vector2(x, y)));
                                    if (Mathf.Abs(buildingTileDiff.x) == Mathf.Abs(buildingTileDiff.y) && (Mathf.Abs(x) != Mathf.Abs(y)))
                                        continue;

                                    if (buildingTileDiff.x != 0 && buildingTileDiff.y != 0 && (unitBuildingTileLocation.x == isInCombatRangeCheckTileCenter.x || unitBuildingTileLocation.y == isInCombatRangeCheckTileCenter.y))
                                        continue;

                                    Vector2 isInCombatRangeCheckTile = new Vector2(x, y);
                                    Building tileItemBad = Singleton<TileMap>.Instance.GetBuildingTileItemAtBaseLoc(isInCombatRangeCheckTile);
                                    if (tileItemBad != null && tileItemBad.IsWall && tileItemBad.IsAlive() && (object)tileItemBad != (object)target.GetEntity())
                                        return false;
                                }
                            }

                            return true;
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
		}
		
		return false;
	}
	
	/// <summary>
	/// Predicts range against a target tile given by the caller. It measures from this unit's
	/// stored TileMapBaseLoc rather than its world position and skips the melee wall check, so it
	/// can return true where IsInCombatRange would not.
	/// </summary>
	public bool WillTargetBeInCombatRange(Target target, Vector2 targetTilePos)
	{
		if (target == null)
		return false;
		
		if (target.IsCombatEntity())
		{
			TileItem tileItem = (TileItem)target.GetEntity();
			willBeInCombatRangeFromTiles.Clear();
            Vector2 unitTile = TileMapBaseLoc;
			if (IsSingleTileFootprint)
				willBeInCombatRangeFromTiles.Add(unitTile);
			else
                Singleton<TileMap>.Instance.GetAllSmallerTilesWithinBuildingTileWorldPos(Singleton<TileMap>.Instance.GetWorldPosFromTileLoc(TileMapBaseLoc), ref willBeInCombatRangeFromTiles);

			int distance;
			if (tileItem.TileBaseSizeX > 1 || tileItem.TileBaseSizeY > 1)
			{
				for (int i = 0, l = willBeInCombatRangeFromTiles.Count; i < l; ++i)
				{
					Vector2 tileList = willBeInCombatRangeFromTiles[i];

                    for (int j = 0, k = tileItem.Footprint.Count; j < k; ++j)
                    {
                        Vector2 buildingTileLocation = tileItem.Footprint[j];

                        // The footprint offset is subtracted from the predicted target tile to get
                        // each tile the target would cover there.
                        Vector2 tileDiff = targetTilePos - buildingTileLocation;

                        distance = TileMapUtils.DistanceTileBased(tileList, tileDiff);

                        if (distance - 1 <= GetCombatStats().range)
                            return true;
                    }
				}

				return false;
			} else
			{
				for (int i = 0, l = willBeInCombatRangeFromTiles.Count; i < l; ++i)
				{
					Vector2 tileList = willBeInCombatRangeFromTiles[i];

					distance = TileMapUtils.DistanceTileBased(tileList, targetTilePos);	
				
					if (distance - 1 <= GetCombatStats().range)
						return true;
				}
				return false;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Does nothing for dead units or when no AI system is attached. Turning targeting off shows
	/// the hold sprite, and turning it back on restores the selection sprite.
	/// </summary>
	public void EnableUnitHoldMode(bool enableT)
	{
		if (!IsAlive() || aiSystem == null)
			return;
		
		aiSystem.enableTargeting = enableT;
		
		if (unitSelectionReticleMainSprite!=null){
			if (enableT)
				unitSelectionReticleMainSprite.SetSprite(unitSelectionReticleMainSpriteSelectionName);
			else	
				unitSelectionReticleMainSprite.SetSprite(unitSelectionReticleMainSpriteHoldName);
		}
	}
	
	/// <summary>
	/// Alive while damage taken is below maximum hit points. For example, with 100 max hit points,
	/// 99 damage is alive and 100 is dead. Heal with allowRevive can bring a unit back.
	/// </summary>
	public bool IsAlive() 
	{
		return Data.damageTaken < GetCombatStats().maxHitPoints;
	}
	
	/// <summary>
	/// Duplicates are ignored. Once 5 entries are held, adding a new aggressor removes the oldest
	/// one at index 0.
	/// </summary>
	private void AddAggressor(ICombatEntity aggressor) 
	{
		if (recentAggressors.Contains(aggressor))
			return;
		
		if (recentAggressors.Count == maxAggressorHistoryLength)
			recentAggressors.RemoveAt(0);
		
		recentAggressors.Add(aggressor);
	}
	
	/// <summary>
	/// Units with the same template are equal regardless of stats. Otherwise the longer range sorts
	/// later, then the higher Data.moveSpeed. For example, range 3 against range 1 returns 1. The
	/// speed here is the data value, not GetSpeed.
	/// </summary>
	public int CompareTo(Unit other) 
	{
		if (this.Data.templateId == other.Data.templateId)
		{
			return 0;
		}
		if (this.GetCombatStats().range > other.GetCombatStats().range)
		{
			return 1;
		}
		if (this.GetCombatStats().range < other.GetCombatStats().range)
		{
			return -1;
		}
		if (this.Data.moveSpeed > other.Data.moveSpeed)
		{
			return 1;
		}
		if (this.Data.moveSpeed < other.Data.moveSpeed)
		{
			return -1;
		}
		return 0;
	}
	
	/// <summary>
	/// Only a living unit passes the order to its listeners. A dead unit logs an error and the
	/// order stops here.
	/// </summary>
	public void AddOrder(Order order)
	{
		if (IsAlive())
		{
			ELNERO_List<ICombatEntityListener> currentListeners = new ELNERO_List<ICombatEntityListener>(entityListeners);
			ICombatEntityListener listener = null;
			for (int i = 0; i < currentListeners.Count; i++)
			{
				listener = currentListeners[i];	// use local listener in case list is modified below with recursive calls
				listener.OnOrderReceived(this, order);
			}
			currentListeners.Clear();
		}
		else 
		{
			Debug.LogError("unit " + name + " received order but is dead, this order will not get passed down to other units after this one in the warband");
		}
	}
	
	/// <summary>
	/// Ignored for dead units, after combat has ended, and for damage of zero or less. Listeners
	/// receive OnHit after the damage is stored, so they see the new total before any death
	/// handling.
	/// </summary>
	public void Hit(int damage, ICombatEntity aggressor = null)
	{
		if (!IsAlive() || (battleManager != null && battleManager.CombatHasEnded))
		return;
		
            if(damage > 0) {
                int oldDamage = Data.damageTaken;
			Data.damageTaken += damage;
	
			// handle integer wrap
	        if( oldDamage > Data.damageTaken ) {
	            Data.damageTaken = int.MaxValue;
	        }
	
			ELNERO_List<ICombatEntityListener> currentListeners = new ELNERO_List<ICombatEntityListener>(entityListeners);
			ICombatEntityListener listener = null;
			for (int i = 0; i < currentListeners.Count; i++)
			{
				listener = currentListeners[i];	// use local listener in case list is modified below with recursive calls
				listener.OnHit(this, damage, aggressor);
			}
			currentListeners.Clear();

			// A survivor remembers the aggressor. A killed unit runs Die first and only then tells
			// a still-living aggressor that its target was destroyed.
			if (IsAlive())
			{
				if (aggressor != null)
				{
					AddAggressor(aggressor);
				}
			}
			else
			{
				Die();
				if (aggressor != null && aggressor.IsAlive()) 
				{
					aggressor.TargetDestroyed(this);
				}
			}
		}
	}
	
	/// <summary>
	/// Called on the attacker. Listeners receive this unit as the killer and the entity it
	/// destroyed.
	/// </summary>
	public void TargetDestroyed(ICombatEntity destroyedEntity)
	{
		ELNERO_List<ICombatEntityListener> currentListeners = new ELNERO_List<ICombatEntityListener>(entityListeners);
		ICombatEntityListener listener = null;
		for (int i = 0; i < currentListeners.Count; i++)
		{
			listener = currentListeners[i];	// use local listener in case list is modified below with recursive calls
			listener.OnTargetDestroyed(this, destroyedEntity);
		}
		currentListeners.Clear();
	}
	 
		/// <summary>
		/// Only active, living units can be selected. The ping reticle is shown only when
		/// showSelectionPingAnim is true, even though the halo itself always turns on.
		/// </summary>
		public void SelectUnit(bool showSelectionPingAnim = false){
		if (gameObject.activeSelf && IsAlive()){
			selected = true;
			TweenFade(false);
			TweenGrow(false);
			if (SelectionHalo) {
				SelectionHalo.SetActive(true);
				if (SelectionReticle!=null){
					if(showSelectionPingAnim){
						SelectionReticle.SetActive(true);
					}
				}
			}
		}				
	}
	
	/// <summary>
	/// Runs unconditionally, so it also resets a dead or inactive unit's flag and tweens.
	/// </summary>
	public void DeselectUnit(){
		selected = false;
		TweenEndFade();
		TweenEndGrow();
		if (SelectionHalo) {
			SelectionHalo.SetActive(false);
			if (SelectionReticle!=null){
					SelectionReticle.SetActive(false);
			}
		}
	}
	
	private void ClearBuffEffects()
	{
		if (activeBuffFx != null)
		{
			Singleton<ObjectManager>.Instance.ReturnObject(activeBuffFx);
			activeBuffFx = null;
		}
	}
	
	private void ReturnHalo()
	{
		if (SelectionHalo != null)
		{
			Singleton<ObjectManager>.Instance.ReturnObject(SelectionHalo);
			SelectionHalo = null;
		}
	}
	
	/// <summary>
	/// Performs the same resource and battle-manager cleanup as Die, but without deselecting,
	/// listener notification or death visuals.
	/// </summary>
	private void Destroy()
	{
		ClearBuffEffects();
		ReturnHalo();
	
		if (battleManager != null)
		{
			battleManager.RemoveEntity(this);
			battleManager = null;
		}
	
		recentAggressors.Clear();
		realm = null;
	}

    public override float GetSpeed()
    {
        return GetCombatStats().speed;
    }
	
	/// <summary>
	/// The halo is returned before DeselectUnit runs, so DeselectUnit only clears the flag and
	/// tweens. The battle manager is released before listeners hear OnDeath.
	/// </summary>
	public void Die()
	{
		ClearBuffEffects();
		ReturnHalo();
		DeselectUnit();	
		
		if (battleManager != null)
		{
			battleManager.RemoveEntity(this);
			battleManager = null;
		}
			
		recentAggressors.Clear();
		ELNERO_List<ICombatEntityListener> currentListeners = new ELNERO_List<ICombatEntityListener>(entityListeners);
		ICombatEntityListener listener = null;
		for (int i = 0; i < currentListeners.Count; i++)
		{
			listener = currentListeners[i];	// use local listener in case list is modified below with recursive calls
			listener.OnDeath(this);
		}
		currentListeners.Clear();

		if (PlayDeathAnimation) {
			if (animator != null) {
				animator.Facing = GarleVel.Utils.Facing.SOUTH;
				// The callback names OnDeathAnimationComplete by string, so renaming that method
				// breaks the link.
				animator.PlayDeath(new GarleVel.Utils.Callback( this.gameObject, "OnDeathAnimationComplete"));
			}
		} else {
			FadeAndDestroy();
		}
		realm = null;
	}
		
	public void OnDeathAnimationComplete()
	{
		// MonoBehaviour.Invoke looks up FadeAndDestroy by name after FadeDelay seconds.
		Invoke("FadeAndDestroy", FadeDelay);
	}
		
	/// <summary>
	/// Rechecks death, so a unit revived during the delay keeps its visuals. The corpse effect is
	/// placed 0.2 units below the unit, and the animator's inner game object is deactivated; the
	/// unit's own game object stays active.
	/// </summary>
	private void FadeAndDestroy()
	{
		if (!IsAlive())
		{
            if (CorpseDisappearEffectName != string.Empty)
            {
                Singleton<ObjectManager>.Instance.GetObject(CorpseDisappearEffectName).transform.position = transform.position - Vector3.up * 0.2f;
            }

            if (animator != null && animator.animator != null && animator.animator.gameObject != null)
            {
                animator.animator.gameObject.SetActive(false);
            }
        }
    }
	
	/// <summary>
	/// Actions come from the planner if given, else from the active warband's hint actions, else
	/// the list is left empty. When actions is null, ActiveWarband must be set.
	/// </summary>
	public void OnAIPlanningComplete(Order order, ICollection<BattleAction> actions)
	{
		if (actions != null)
		{
			planningCompleteActions.Clear();
			planningCompleteActions.AddRange(actions);
		} else if (ActiveWarband.hintActions != null)
		{
			planningCompleteActions.Clear();
			planningCompleteActions.AddRange(ActiveWarband.hintActions);
		} else {
			planningCompleteActions.Clear();
		}
		
		ELNERO_List<ICombatEntityListener> currentListeners = new ELNERO_List<ICombatEntityListener>(entityListeners);
		ICombatEntityListener listener = null;
		for (int i = 0; i < currentListeners.Count; i++)
		{
			listener = currentListeners[i];	// use local listener in case list is modified below with recursive calls
			listener.OnPlanningComplete(this, order, planningCompleteActions);
		}
		currentListeners.Clear();
	}

    /// <summary>
    /// With exactly one warband, that warband's own dictionary is returned, not a copy. With
    /// several, the first container seen for each tile is reused and later warbands' unit items are
    /// added into it, which changes that warband's container. With no warbands the result is empty.
    /// </summary>
    public IDictionary<Vector2, TileItemContainer> GetAllWarbandToBeOccupiedGroundTiles()
    {
        if (myWarbands.Count == 1)
            return myWarbands[0].ToBeOccupiedGroundTiles;

        IDictionary<Vector2, TileItemContainer> returnTiles = new Dictionary<Vector2, TileItemContainer>(Vector2Comparer.Comparer);
        Warband warband = null;
        for (int i = 0; i < myWarbands.Count; i++)
        {
            warband = myWarbands[i];
            foreach (KeyValuePair<Vector2, TileItemContainer> pair in warband.ToBeOccupiedGroundTiles)
            {
                if (returnTiles.ContainsKey(pair.Key))
                {
                    TileItem tempI = null;
                    for (int j = 0; j < pair.Value.GetUnitItems().Count; ++j)
                    {
                        tempI = pair.Value.GetUnitItems()[j];
                        returnTiles[pair.Key].AddItemToContainer(tempI);
                    }
                }
                else
                {
                    returnTiles.Add(pair.Key, pair.Value);
                }
            }
        }

        return returnTiles;
    }

    public IDictionary<Vector2, TileItemContainer> GetAllWarbandToBeOccupiedAirTiles()
    {
        if (myWarbands.Count == 1)
            return myWarbands[0].ToBeOccupiedAirTiles;

        IDictionary<Vector2, TileItemContainer> returnTiles = new Dictionary<Vector2, TileItemContainer>(Vector2Comparer.Comparer);
        Warband warband = null;
        for (int i = 0; i < myWarbands.Count; i++)
        {
            warband = myWarbands[i];
            foreach (KeyValuePair<Vector2, TileItemContainer> pair in warband.ToBeOccupiedAirTiles)
            {
                if (returnTiles.ContainsKey(pair.Key))
                {
                    TileItem tempI = null;
                    for (int j = 0; j < pair.Value.GetUnitItems().Count; ++j)
                    {
                        tempI = pair.Value.GetUnitItems()[j];
                        returnTiles[pair.Key].AddItemToContainer(tempI);
                    }
                }
                else
                {
                    returnTiles.Add(pair.Key, pair.Value);
                }
            }
        }

        return returnTiles;
    }

    /// <summary>
    /// With one warband, its map is returned directly. With several, the first warband's node array
    /// is used as the result and the other warbands' pending ground items are written into its
    /// nodes. With no warbands the result is null.
    /// </summary>
    public PathGridNode[,] GetCombinedWarbandNodeGroundMap()
    {
        if (myWarbands.Count == 1)
            return myWarbands[0].nodeGroundMap;

        PathGridNode[,] groundMap = null;
        Warband warband = null;
        for (int i = 0; i < myWarbands.Count; i++)
        {
            warband = myWarbands[i];

            if (groundMap == null)
            {
                groundMap = warband.nodeGroundMap;
            }
            else
            {
                foreach (KeyValuePair<Vector2, TileItemContainer> pair in warband.ToBeOccupiedGroundTiles)
                {
                    if (groundMap[(int)pair.Key.x, (int)pair.Key.y].occupyingTileItems == null)
                        groundMap[(int)pair.Key.x, (int)pair.Key.y].occupyingTileItems = new TileItemContainer();
                    TileItem tempI = null;
                    for (int j = 0; j < pair.Value.GetUnitItems().Count; ++j)
                    {
                        tempI = pair.Value.GetUnitItems()[j];
                        groundMap[(int)pair.Key.x, (int)pair.Key.y].occupyingTileItems.AddItemToContainer(tempI);
                    }
                }
            }
        }

        return groundMap;
    }

    /// <summary>
    /// Same merge as the ground map, using the air map and pending air tiles.
    /// </summary>
    public PathGridNode[,] GetCombinedWarbandNodeAirMap()
    {
        if( myWarbands.Count == 1)
            return myWarbands[0].nodeAirMap;

        PathGridNode[,] airMap = null;
        Warband warband = null;
        for (int i = 0; i < myWarbands.Count; i++) {
            warband = myWarbands[i];

            if( airMap == null ) {
                airMap = warband.nodeAirMap;
            } else {
                foreach (KeyValuePair<Vector2, TileItemContainer> pair in warband.ToBeOccupiedAirTiles)
                {
                    if (airMap[(int)pair.Key.x, (int)pair.Key.y].occupyingTileItems == null)
                        airMap[(int)pair.Key.x, (int)pair.Key.y].occupyingTileItems = new TileItemContainer();
                    TileItem tempI = null;
                    for (int j = 0; j < pair.Value.GetUnitItems().Count; ++j)
                    {
                        tempI = pair.Value.GetUnitItems()[j];
                        airMap[(int)pair.Key.x, (int)pair.Key.y].occupyingTileItems.AddItemToContainer(tempI);
                    }
                }
            }
        }
        
        return airMap;
    }

    /// <summary>
    /// Disables the AI component rather than removing it, and returns the animator to idle.
    /// </summary>
    public void StopAI()
    {
        if (this.aiSystem != null)
        {
            aiSystem.enabled = false;
        }

        if (animator != null)
        {
            animator.PlayIdle();
        }
    }
		
	public void SetAsLeader(bool leader)
    {
        isLeader = leader;
    }
	
	public void OnDeploy()
	{
        ELNERO_List<ICombatEntityListener> currentListeners = new ELNERO_List<ICombatEntityListener>(entityListeners);
        for (int i = 0; i < currentListeners.Count; i++)
		{
			currentListeners[i].OnDeployed(this);	// use local listener in case list is modified below with recursive calls
		}
        currentListeners.Clear();
    }
		
    public void AttackStarted(ICombatEntity target)
	{
        ELNERO_List<ICombatEntityListener> currentListeners = new ELNERO_List<ICombatEntityListener>(entityListeners);
        for (int i = 0; i < currentListeners.Count; i++)
		{
			currentListeners[i].OnAttackStarted(this, target);	// use local listener in case list is modified below with recursive calls
		}
        currentListeners.Clear();
    }

    /// <summary>
    /// Returns an ability only while the AI's current action is an AttackAction; otherwise null.
    /// </summary>
    public Ability GetActiveAbility()
    {
        Ability ability = null;

        if (aiSystem != null && aiSystem.CurrentAction is AttackAction)
        {
            ability = ((AttackAction)aiSystem.CurrentAction).ability;
        }

        return ability;
    }
	
	public GameData.Team GetTeam()
	{
	    return team;
	}

    public void SetTeam(GameData.Team newTeam)
    {
        team = newTeam;
    }

    public GameObject GetGameObject()
    {
        return this.gameObject;
    }

    public Vector2 GetTileMapBaseLoc()
    {
        return TileMapBaseLoc;
    }

    public string GetName()
    {
        return this.gameObject.name;
    }

    /// <summary>
    /// Data must be set before the first call. Technology modifiers are applied only if realm is
    /// already set at that moment, because the result is cached.
    /// </summary>
    public GameData.CombatStats GetCombatStats()
    {
        if (combatStats == null)
        {
            combatStats = new GameData.MutableCombatStats(Data.template.getCombatStatsForLevel(Data.level));
            if (realm != null)
            {
                IList<GameData.StatModifier> techMods = realm.TechnologyManager.GetUnitImprovements(Data.template);
                combatStats.AddModifierSet(techMods);
            }
        }

        return combatStats;
    }

    public void RegisterListener(ICombatEntityListener listener)
    {
        entityListeners.Add(listener);
    }

    public void UnregisterListener(ICombatEntityListener listener)
    {
        entityListeners.Remove(listener);
    }

    /// <summary>
    /// Falls back to the default rules when the unit has no data.
    /// </summary>
    public GameData.TargetingRules GetTargetingRules()
    {
        if (Data != null)
        {
            return Data.template.targetingRules;
        }
        else
        {
            return GameData.TargetingRules.DEFAULT_RULES;
        }
    }

    public ELNERO_List<Warband> GetWarbands()
    {
        return myWarbands;
    }

    public void AddWarband(Warband warband)
    {
        myWarbands.Add(warband);
    }

    public void RemoveWarband(Warband warband)
    {
        myWarbands.Remove(warband);
    }

    public bool HasTag(string tag)
    {
        return Data != null && Data.template != null && Data.template.HasTag(tag);
    }

    /// <summary>
    /// Returns -1 as the value for a unit without data.
    /// </summary>
    public int getSightRadius()
    {
        if (Data != null)
        {
            return Data.sightRadius;
        }
        return -1;
    }

    public bool IsRecentAggressor(ICombatEntity entity)
    {
        return recentAggressors.Contains(entity);
    }

    /// <summary>
    /// An undamaged unit ignores healing, and a dead one is healed only with allowRevive. Damage is
    /// clamped at 0, but listeners receive the requested amount. For example, 30 damage healed by
    /// 50 ends at 0 and OnHeal reports 50.
    /// </summary>
    public void Heal(int healAmount, bool allowRevive = false)
    {
        if (Data.damageTaken != 0 && (allowRevive || IsAlive()))
        {
            Data.damageTaken = Mathf.Max(0, Data.damageTaken - healAmount);

            ELNERO_List<ICombatEntityListener> currentListeners = new ELNERO_List<ICombatEntityListener>(entityListeners);
            ICombatEntityListener listener = null;
            for (int i = 0; i < currentListeners.Count; i++)
            {
                listener = currentListeners[i];	// use local listener in case list is modified below with recursive calls
                listener.OnHeal(this, healAmount);
            }
            currentListeners.Clear();
        }
    }

    public void TemporaryEffectApplied(TemporaryEffect effect)
    {
        ELNERO_List<ICombatEntityListener> currentListeners = new ELNERO_List<ICombatEntityListener>(entityListeners);
        for (int i = 0; i < currentListeners.Count; i++)
        {
            currentListeners[i].OnTemporaryEffectApplied(this, effect);	// use local listener in case list is modified below with recursive calls
        }
        currentListeners.Clear();
    }

    public void TemporaryEffectReverted(TemporaryEffect effect)
    {
        ELNERO_List<ICombatEntityListener> currentListeners = new ELNERO_List<ICombatEntityListener>(entityListeners);
        for (int i = 0; i < currentListeners.Count; i++)
        {
            currentListeners[i].OnTemporaryEffectReverted(this, effect);	// use local listener in case list is modified below with recursive calls
        }
        currentListeners.Clear();
    }

	// OBSTACLE:
	public override void CreateFootprintAndPerimeter()
	{
		// The footprint must exist before CreatePerimeter, which prefers it over querying the tile
		// map again.
		CreateFootprint();
		CreatePerimeter();
		// A convex MeshCollider is added to the sprite only if it has none, and a kinematic
		// Rigidbody goes on the unit so physics queries can hit it without moving it.
		if (this.mySprite != null && this.mySprite.gameObject.GetComponent<MeshCollider>() == null)
		{
			MeshCollider mc = this.mySprite.gameObject.AddComponent<MeshCollider>();
			mc.convex = true;
		}
		Rigidbody rigidBody = this.gameObject.AddComponent<Rigidbody>();
		rigidBody.isKinematic = true;
	}

	/// <summary>
	/// Stores each covered tile as base tile minus tile location. For example, base (5,5) and tile
	/// (4,5) give offset (1,0). Debug spheres mark each tile when enabled.
	/// </summary>
	private void CreateFootprint()
	{
		if (Singleton<TileMap>.Instance == null)
			return;

		footprint = new ELNERO_List<Vector2>();
		foreach (Vector2 loc in Singleton<TileMap>.Instance.GetBasementTileLocations(this))
		{
			footprint.Add(tileMapBaseLoc - loc);

			if (showDebugFootprint)
			{
				GameObject go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
				go.transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);
				go.transform.position = Singleton<TileMap>.Instance.GetWorldPosFromTileLoc((int)(tileMapBaseLoc - loc).x, (int)(tileMapBaseLoc - loc).y, transform.position.z);
				go.transform.parent = transform;
			}
		}
	}
	
	/// <summary>
	/// Builds the ring of tiles around the footprint, using the same base-minus-location offsets. A
	/// 2D footprint cell counts as occupied when it holds its own index.
	/// </summary>
	private void CreatePerimeter()
	{
		if (Singleton<TileMap>.Instance == null)
			return;

		// which array should be passed in?
		Vector2[,] footprint2D;
		if (this.footprint != null)
		{
			footprint2D = Convert1DFootprintTo2DSortedArray(this.footprint.ToArray());
		}
		else
		{
			footprint2D = Convert1DFootprintTo2DSortedArray(Singleton<TileMap>.Instance.GetBasementTileLocations(this));
		}

		// A one-cell footprint gets all eight neighbouring offsets directly.
		if (footprint2D.Length == 1) // unit
		{
			perimeter = new ELNERO_List<Vector2>();
			perimeter.Add(new Vector2(-1, -1));
			perimeter.Add(new Vector2(-1, 0));
			perimeter.Add(new Vector2(-1, 1));
			perimeter.Add(new Vector2(0, -1));
			perimeter.Add(new Vector2(0, 1));
			perimeter.Add(new Vector2(1, -1));
			perimeter.Add(new Vector2(1, 0));
			perimeter.Add(new Vector2(1, 1));

			if (showDebugPerimeter)
			{
				for (int i = 0; i < perimeter.Count; i++)
				{
					Vector2 vec = perimeter[i];
					GameObject go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                    go.name = "pSphere" + i.ToString().PadLeft(2, '0');
		
					go.transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);
					go.transform.position = Singleton<TileMap>.Instance.GetWorldPosFromTileLoc((int)(tileMapBaseLoc.x - vec.x), (int)(tileMapBaseLoc.y - vec.y), transform.position.z);
					go.transform.parent = transform;
				}
			}
		}
		else if (footprint2D != null)
		{
			perimeter = new ELNERO_List<Vector2>();

			// By the end of the row pass, topY and bottomY hold the smallest and largest x values
			// added. The column pass below does the same for y in bottomMostY and topMostY.
			// Together these bound the fill box.
			int topY = footprint2D.GetLength(0);
			int bottomY = 0;
			int leftX = footprint2D.GetLength(0);  // Size(x)
			int rightX = 0;

			// For each row, the tiles just left of the leftmost and just right of the rightmost
			// occupied cell are added. The bounds are reset before the next row.
			for (int y = 0; y < footprint2D.GetLength(1); y++) // corners
			{
				for (int x = 0; x < footprint2D.GetLength(0); x++) // find min & max x points
				{
					if (footprint2D[x, y] == new Vector2(x, y))
					{
						if (x < leftX)
							leftX = x;
						if (x > rightX)
							rightX = x;
					}
				}
				if (leftX != footprint2D.GetLength(0)) // found at least one non-empty
				{
					perimeter.Add(new Vector2(leftX - 1, y));
					if (leftX - 1 < topY)
						topY = leftX - 1;

					if (showDebugPerimeter)
					{
						GameObject goLeft = GameObject.CreatePrimitive(PrimitiveType.Sphere);
						goLeft.transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);
						goLeft.transform.position = Singleton<TileMap>.Instance.GetWorldPosFromTileLoc((int)(tileMapBaseLoc.x - (leftX - 1)), (int)(tileMapBaseLoc.y - y), transform.position.z);
						goLeft.transform.parent = transform;
					}
				}
				if (rightX != 0)
				{
					perimeter.Add(new Vector2(rightX + 1, y));
					if (rightX + 1 > bottomY)
						bottomY = rightX + 1;

					if (showDebugPerimeter)
					{
						GameObject goRight = GameObject.CreatePrimitive(PrimitiveType.Sphere);
						goRight.transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);
						goRight.transform.position = Singleton<TileMap>.Instance.GetWorldPosFromTileLoc((int)(tileMapBaseLoc.x - (rightX + 1)), (int)(tileMapBaseLoc.y - y), transform.position.z);
						goRight.transform.parent = transform;
					}
				}

				leftX = footprint2D.GetLength(0);
				rightX = 0;
			}

			int bottomMostY = footprint2D.GetLength(1);
			int topMostY = 0;
			int topX = footprint2D.GetLength(1);  // Size(y)
			int bottomX = 0;

			// For each column, the tiles just above the lowest and just below the highest occupied
			// cell are added.
			for (int x = 0; x < footprint2D.GetLength(0); x++) // corners
			{
				for (int y = 0; y < footprint2D.GetLength(1); y++) // find min & max y points
				{
					if (footprint2D[x, y] == new Vector2(x, y))
					{
						if (y < topX)
							topX = y;
						if (y > bottomX)
							bottomX = y;
					}
				}
				if (topX != footprint2D.GetLength(1)) // found at least one non-empty
				{
					perimeter.Add(new Vector2(x, topX - 1));
					if (topX - 1 < bottomMostY)
						bottomMostY = topX - 1;

					if (showDebugPerimeter)
					{
						GameObject goTop = GameObject.CreatePrimitive(PrimitiveType.Sphere);
						goTop.transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);
						goTop.transform.position = Singleton<TileMap>.Instance.GetWorldPosFromTileLoc((int)(tileMapBaseLoc.x - x), (int)(tileMapBaseLoc.y - (topX - 1)), transform.position.z);
						goTop.transform.parent = transform;
					}
				}
				if (bottomX != 0)
				{
					perimeter.Add(new Vector2(x, bottomX + 1));
					if (bottomX + 1 > topMostY)
						topMostY = bottomX + 1;

					if (showDebugPerimeter)
					{
						GameObject goBottom = GameObject.CreatePrimitive(PrimitiveType.Sphere);
						goBottom.transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);
						goBottom.transform.position = Singleton<TileMap>.Instance.GetWorldPosFromTileLoc((int)(tileMapBaseLoc.x - x), (int)(tileMapBaseLoc.y - (bottomX + 1)), transform.position.z);
						goBottom.transform.parent = transform;
					}
				}

				topX = footprint2D.GetLength(1);
				bottomX = 0;
			}

			// fill in the inner boxes the outlines above missed
			for (int x = topY; x <= bottomY; x++)
			{
				for (int y = bottomMostY; y <= topMostY; y++)
				{
					Vector2 point = new Vector2(x, y);
					// Points are converted back to map tiles before the footprint and distance
					// checks. Only points not yet listed, outside the footprint and within one
					// tile of it are added.
					if (!perimeter.Contains(point)
					    && !IsInFootprint(tileMapBaseLoc - point)
					    && IsWithinXTilesFromFootprint(tileMapBaseLoc - point, 1))
					{	
						perimeter.Add(point);
						if (showDebugPerimeter)
						{
							GameObject go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
							go.transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);
							go.transform.position = Singleton<TileMap>.Instance.GetWorldPosFromTileLoc((int)(tileMapBaseLoc.x - point.x), (int)(tileMapBaseLoc.y - point.y), transform.position.z);
							go.transform.parent = transform;
						}
					}
				}
			}

			// sort the list into east going order
			perimeter.Sort(delegate(Vector2 a, Vector2 b)
			{
				// Orders by x first, then y, so the perimeter list is ascending in x.
				if (a == b) return 0;
				if (a.x < b.x) return -1;
				if (b.x < a.x) return 1;
				if (a.y < b.y) return -1;
				if (b.y < a.y) return 1;
				return 0;
			});
		}
	}
}
