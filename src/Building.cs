/*
 * Represents one placed structure on the tile map, used both while the player edits a base and
 * while it fights as a combat entity. Awake finds the basement and shadow child sprites and grabs
 * the shared grid and range overlays from TileMap, and Start adds the halo, bars and, when damaged
 * at base, a heal coroutine. Moving the building runs SetNewPosition, which writes building-grid
 * coordinates into Data and marks the realm dirty. Footprint and perimeter offset lists are
 * derived from the basement tile locations. As a combat entity it takes hits, turns the damaged
 * fraction into looted resources, and forwards every combat event to registered listeners.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameData;
using GarleVel.Battle;
using GarleVel.Realm;
using GarleVel.Utils;

/**
 * Class for buildings
 */
public class Building : TileItem, ICombatEntity
{
    /// <summary>
    /// Exact child object names that Awake compares against to pick out the basement and shadow
    /// sprites; renaming the child objects in a prefab breaks that lookup.
    /// </summary>
    public const string STATIC_BASEMENTSPRITE_NAME = "basementSprite";
    public const string STATIC_SHADOWSPRITE_NAME   = "shadowSprite";

    /// <summary>
    /// Minimum number of seconds between two gold (or two ironite) tap particles spawned by Hit.
    /// For example, gold hits at 1.0s and 1.3s spawn only one effect, and the next one can appear
    /// after 1.6s.
    /// </summary>
    private    const float  effectDelay       = 0.6f;
    
    public bool showDebugFootprint         = false;    // If true, will create small editor-only cubes for the footprint (tiles inside perimeter).
    public bool showDebugPerimeter         = false;    // If true, will create small editor-only cubes for the perimeter (tiles around the outside of the footprint).
    public bool ShowHealthBarWhenEmpty     = true;     // Whether this building will show the health bar when empty.
    public bool ShowHealthBarWhenFull      = false;    // Whether or not this building will show the health bar when at max health
    public bool hasBasementSprite          = true;
    public Building.PixelOverride[] PixelOffsetOverrides = new Building.PixelOverride[] {}; // For when we need to offset a building for specific sprite anim frames, e.g. flags.

    protected ELNERO_Sprite basementSprite    = null;     // The sprite used for the basement of a building.
    protected ELNERO_Sprite shadowSprite      = null;     // The sprite used for the shadow of a bulding.
    /// <summary>
    /// Receives OnHit, OnDeath, OnHeal, order, charge, attack and temporary-effect notifications.
    /// Hit, Die, Heal, TargetDestroyed and AddOrder walk this list directly, while SpendCharge and
    /// the attack and effect methods walk a copy of it.
    /// </summary>
    private ELNERO_List<ICombatEntityListener> entityListeners = new ELNERO_List<ICombatEntityListener>();
    /// <summary>
    /// Set by the SetStatic* methods and read through IsPositionValid to pick the halo colour and
    /// to decide whether walls may visually join.
    /// </summary>
    private bool positionValid             = true;

    /// <summary>
    /// Backing field for Realm. HealOverTime calls MarkDirty on it directly, and the loot methods
    /// use it through the Realm property, so it must be assigned before either of them runs.
    /// </summary>
    private GarleVel.Realm.Realm mRealm = null;

    [HideInInspector]
    public SelectionReticle SelectionHalo;

    private GUITileMapGrid tileMapGrid;
    private GUITileMapBuildingRange tileMapRange;

    [HideInInspector]
    public bool IsDragging;

    public Building.RotateType RotationType;

    /// <summary>
    /// Time.time of the last gold and ironite tap effects spawned by Hit, compared against
    /// effectDelay. Both start at zero, so the first effect of a battle is never held back once
    /// more than effectDelay seconds have passed since startup.
    /// </summary>
    private float lastIroniteTime;
    private float lastGoldTime;

    private HUDResourcesCollected amountCollectEffect;
    private Animator magicBuildingEffectAnimator;
    private BuildingMagicCombatAI magicBuildingAI;
    /// <summary>
    /// Handle of the HealOverTime coroutine. It runs on the BaseBuildingManager, not on this
    /// object, so it has to be stopped through that manager, which is what StopHealOverTime does.
    /// </summary>
    private Coroutine healCoroutine;

    /// <summary>
    /// For Magic combat AI buildings, index 0 is read as the defensive ability and index 1 as the
    /// offensive ability.
    /// </summary>
    public Ability[] Abilities;

    /// <summary>
    /// Filled on the first call to FindAffectedBuildingsForMagicBuildingDefensiveEffect from the
    /// defensive ability and then kept. It stays null when there is no defensive ability, and then
    /// no building is ever counted as affected.
    /// </summary>
    private IList<string> validBuildingTags;

    /// <summary>
    /// Position in building-grid units; UpdateTileVars converts it to tile units as pos * snap + 1.
    /// The -1 default marks an unset position.
    /// </summary>
    [HideInInspector]
    public int buildingTileStartPosX = -1;
    [HideInInspector]
    public int buildingTileStartPosY = -1;
    
    public string AttackEffectName         = "";      // Name of this building's attack.
    public string LiftEffectName           = "BuildingLift_Small";     // Name of this building's lift effect.
    public string DropEffectName           = "BuildingDrop_Small";     // Name of this building's drop effect.
    public string CompletedEffectName      = "BuildingComplete_Small"; // Name of this building's completed effect.
    /// <summary>
    /// Caches loot per resource. The first GetAvailableLoot call for a resource computes and stores
    /// the value, and every later call returns it unchanged, even when isForPVP differs.
    /// </summary>
    private Dictionary<ResourceCurrency, int> availableLoot = new Dictionary<ResourceCurrency, int>(); // Amount of loot the player has access to
    /// <summary>
    /// Running total of loot already taken from this building for each resource, so that each hit
    /// in Hit hands over only the newly earned difference.
    /// </summary>
    private Dictionary<ResourceCurrency, int> stolenLoot    = new Dictionary<ResourceCurrency, int>(); // Amount of loot the player has stolen
    /// <summary>
    /// Maps each child sprite to the sprite name recorded as its default. It is filled by
    /// SetDefaultState and CopyDefaultState and read back by ResetToDefaults.
    /// </summary>
    private Dictionary<tk2dBaseSprite, string> defaultSpriteState = new Dictionary<tk2dBaseSprite, string>();

    /// <summary>
    /// Buildings currently tweened by the magic and halfling selection effects. The Add* methods
    /// replace these lists with the result of a find call, and the Remove* methods end the tweens
    /// on whatever the lists hold at that moment.
    /// </summary>
    private ELNERO_List<Building> magicBuildingAffectedBuildingsInRealmMode  = new ELNERO_List<Building>();
    private ELNERO_List<Building> halfingBuildingAffectedBuildingsInRealmMode = new ELNERO_List<Building>();
    private ELNERO_List<Building> validHalfBuildings = new ELNERO_List<Building>();

    private float LightningAttackEffectScaleFactor = 0.25f;
    private string LightningAttackEffectName       = "MagicBldg_Human_AttackFX";

    /// <summary>
    /// The resources Hit transfers from this building's realm to the battle, processed gold first
    /// and then ironite.
    /// </summary>
    private static readonly ResourceCurrency[] LOOTABLE_RESOURCES = { ResourceCurrency.GOLD, ResourceCurrency.IRONITE };

    public ELNERO_Sprite BasementSprite
    {
        get
        {
            return this.basementSprite;
        }
    }

    public ELNERO_Sprite ShadowSprite
    {
        get
        {
            return this.shadowSprite;
        }
    }

    // The instance data for this building.
    [HideInInspector]
    public BuildingInstance Data { get; set; }

    public GarleVel.Realm.Realm Realm
    {
        get
        {
            return mRealm;
        }
        set
        {
            mRealm = value;
        }
    }

    /// <summary>
    /// True whenever no BattleManager exists, which includes replays. In that case Die skips
    /// removing the entity from the battle.
    /// </summary>
    private bool IsInReplayMode
    {
        get
        {
            return !Singleton<BattleManager>.Exists();
        }
    }

    public GUITileMapGrid TileMapGrid
    {
        get
        {
            return this.tileMapGrid;
        }
    }

    public GUITileMapBuildingRange TileMapRange
    {
        get
        {
            return this.tileMapRange;
        }
    }

    public bool IsSelected { get; private set; }

    public HUDResourcesCollected AmountCollectEffect
    {
        get
        {
            return this.amountCollectEffect;
        }
    }

    public Animator MagicBuildingEffectAnimator
    {
        get
        {
            return this.magicBuildingEffectAnimator;
        }
        set
        {
            this.magicBuildingEffectAnimator = value;
        }
    }

    /// <summary>
    /// Null unless the template's combat AI is Magic and at least one ability is set. It reads
    /// Data.template without a null check, so Data must be assigned first.
    /// </summary>
    public Ability MagicDefenseAbility
    {
        get
        {
            if (this.Data.template.combatAIType == BuildingCombatAIType.Magic && this.Abilities != null && this.Abilities.Length >= 1)
            {
                return this.Abilities[0];
            }
            return null;
        }
    }

    /// <summary>
    /// Needs a second ability slot; a Magic building that has only one ability returns null here
    /// but still has a defensive ability.
    /// </summary>
    public Ability MagicOffenseAbility
    {
        get
        {
            if (this.Data.template.combatAIType == BuildingCombatAIType.Magic && this.Abilities != null && this.Abilities.Length >= 2)
            {
                return this.Abilities[1];
            }
            return null;
        }
    }

    /// <summary>
    /// Counts both first-time construction and upgrading as under construction, and returns false
    /// when Data is not set yet.
    /// </summary>
    public bool IsUnderConstruction
    {
        get
        {
            if (this.Data != null)
            {
                return this.Data.status == BuildingInstance.Status.Constructing || this.Data.status == BuildingInstance.Status.Upgrading;
            }
            return false;
        }
    }

	/// <summary>
	/// Scans every child sprite except the main one and matches it by exact name. If several
	/// children share a name, the last one found wins. The TileMap singleton must already exist
	/// here, because its overlays are cached without a null check.
	/// </summary>
	protected override void Awake ()
	{
	    base.Awake();
	    
	    ELNERO_Sprite[] sprites = this.gameObject.GetComponentsInChildren<ELNERO_Sprite>();
	    for (int i = 0; i < sprites.Length; ++i)
	    {
	        ELNERO_Sprite s = sprites[i];
	        if (s != null && s != this.mySprite)
	        {
	            if (s.name == STATIC_BASEMENTSPRITE_NAME)
	            {
	                this.basementSprite = s;
	            }
	            else if (s.name == STATIC_SHADOWSPRITE_NAME)
	            {
	                this.shadowSprite = s;
	            }
	        }
	    }
	    
	    this.IsSelected = false;
	    this.tileMapGrid  = Singleton<TileMap>.Instance.tileMapGrid;
	    this.tileMapRange = Singleton<TileMap>.Instance.tileMapRange;
	}
    	
	/// <summary>
	/// Halo and health bar are skipped in realm builder mode, and the charge bar and magic AI
	/// lookup are added only for the magic_building tag. A heal coroutine is started only for a
	/// damaged building in the base-building state. CurrentState is read without checking that
	/// GameManager exists.
	/// </summary>
	public void Start ()
	{
	    if (!Singleton<GameManager>.Exists() || !Singleton<GameManager>.Instance.IsInRealmBuilderMode)
	    {
    	    this.CreateHalo();
    	    this.gameObject.AddComponent<PooledHealthBar>();
	    }
	    
	    if (HasTag("magic_building"))
	    {
    	    this.gameObject.AddComponent<PooledChargeBar>();
	        this.magicBuildingAI = GetComponentInChildren<BuildingMagicCombatAI>();
	    }

        this.magicBuildingEffectAnimator = GetComponent<Animator>();
	    
	    GameStates curState = Singleton<GameManager>.Instance.CurrentState;
	    // Only tilemap_base_building counts here, unlike CreateHalo, which also accepts the
	    // placement state.
	    bool isAtBase = curState == GameStates.tilemap_base_building;
	    
	    if (isAtBase && this.Data != null && this.Data.damageTaken > 0)
	    {
	        if (!Singleton<GameManager>.Exists() || !Singleton<GameManager>.Instance.IsInRealmBuilderMode)
	        {
        	    if (Singleton<BaseBuildingManager>.Exists())
        	    {
        	        // Hosted by the BaseBuildingManager, so the healing does not depend on this
        	        // component's own coroutine state. Because of that, it has to be stopped
        	        // explicitly in OnDestroy and RemoveBuilding.
        	        this.healCoroutine = Singleton<BaseBuildingManager>.Instance.StartCoroutine(this.HealOverTime());
        	    }
	        }
	    }
	}

    /// <summary>
    /// The shared grid and range overlays are reset only when they currently sit on this building,
    /// so destroying one building does not clear an overlay shown for another.
    /// </summary>
    public void OnDestroy()
    {
        this.StopHealOverTime();
        
        if (this.tileMapGrid != null && this.tileMapGrid.IsOnBuilding(this))
        {
            this.tileMapGrid.Reset();
        }
        
        if (this.tileMapRange != null && this.tileMapRange.IsOnBuilding(this))
        {
            this.tileMapRange.Reset();
        }
    }

    /// <summary>
    /// Clears the handle even when the manager is gone, so any later call does nothing further.
    /// </summary>
    private void StopHealOverTime()
    {
        if (this.healCoroutine != null && Singleton<BaseBuildingManager>.Exists())
        {
            Singleton<BaseBuildingManager>.Instance.StopCoroutine(this.healCoroutine);
        }
        this.healCoroutine = null;
    }

    /// <summary>
    /// Creates the halo only when none is assigned, a HUDManager and its halo prefab exist, and the
    /// game is in base-building or placement state. The halo is parented at this building's origin,
    /// starts inactive, is sorted just below the maximum hover draw order, and is coloured from
    /// positionValid.
    /// </summary>
    private void CreateHalo()
    {
        GameStates curState   = Singleton<GameManager>.Instance.CurrentState;
        bool atBase           = curState == GameStates.tilemap_base_building || curState == GameStates.tilemap_building_placement;
        bool hasHUDManager    = Singleton<HUDManager>.Instance != null;
        bool hasBuildRingPref = hasHUDManager && Singleton<HUDManager>.Instance.BuildingSelectionHalo != null;

        if (this.SelectionHalo == null)
        {
            if (hasHUDManager)
            {
                if (hasBuildRingPref)
                {
                    if (atBase)
                    {
                        this.SelectionHalo = (SelectionReticle)Object.Instantiate(Singleton<HUDManager>.Instance.BuildingSelectionHalo);
                        this.SelectionHalo.transform.parent = this.transform;
                        this.SelectionHalo.transform.localPosition = Vector3.zero;
                        // The halo is scaled by the size in building-grid cells; for example, a
                        // building 3 cells wide and 3 deep gets a halo scale of (3, 3, 1).
                        this.SelectionHalo.transform.localScale = new Vector3(this.TileSizeX, this.TileSizeY, 1f);
                        this.SelectionHalo.gameObject.SetActive(false);
                        ELNERO_Sprite sp = this.SelectionHalo.GetComponent<ELNERO_Sprite>();
                        if (sp != null)
                        {
                            sp.SortingOrder = Singleton<TileMap>.Instance.MaxHoverDrawOrder - 1;
                        }
                        if (this.IsPositionValid())
                        {
                            this.SelectionHalo.SetValid();
                        }
                        else
                        {
                            this.SelectionHalo.SetInvalid();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// The derived tile sizes and start positions must be updated before the base initialisation
    /// reads them.
    /// </summary>
    public void InitTile()
    {
        this.UpdateTileVars();
        
	    base.InitTile();
    }

    /// <summary>
    /// Same ordering rule as InitTile: refresh the tile variables first, then let the base class
    /// resize its sprites.
    /// </summary>
    public void UpdateSpriteSizes()
    {
        this.UpdateTileVars();
        
        base.UpdateSpriteSizes();
    }

    public override void CreateFootprintAndPerimeter()
    {
        // The footprint must exist before the perimeter is built, because CreatePerimeter returns
        // early while footprint is null.
        this.CreateFootprint();
        this.CreatePerimeter();
    }

    /// <summary>
    /// Converts the base tile location into building-grid coordinates with (loc - 1) / snap,
    /// truncated. For example, with a snap size of 2 and a base x of 9, the result is (9 - 1) / 2 =
    /// 4, which is the inverse of UpdateTileVars' 4 * 2 + 1 = 9.
    /// </summary>
    public override void SetNewPosition()
    {
        Vector2 baseLoc = this.TileMapBaseLoc;
        int tilePosX = (int)((baseLoc.x - 1) / Singleton<TileMap>.Instance.buildingGridSnapSize);
        baseLoc = this.TileMapBaseLoc;
        int tilePosY = (int)((baseLoc.y - 1) / Singleton<TileMap>.Instance.buildingGridSnapSize);
        
        bool sendDataChangedMsg = false;
        bool updateData         = true;
        
        // If we're dragging a building in the realm builder mode, do not update the underlying
        // data in real time. 
        if (Singleton<GameManager>.Exists() && Singleton<GameManager>.Instance.IsInRealmBuilderMode &&
            Singleton<GUIRealmBuilderBar>.Exists() && !Singleton<GUIRealmBuilderBar>.Instance.IsSettingNewLayoutLive)
        {
            // When a realm layout is being edited but not applied live, Data keeps its old
            // coordinates. sendDataChangedMsg is still set below, though, so the drop effect plays
            // as the building moves.
            updateData = false;   
        }

        if (tilePosX != this.Data.mapTilePosX)
        {
            if (updateData)
            {
                this.Data.mapTilePosX = tilePosX;
            }
            sendDataChangedMsg = true;
        }

        if (tilePosY != this.Data.mapTilePosY)
        {
            if (updateData)
            {
                this.Data.mapTilePosY = tilePosY;
            }
            sendDataChangedMsg = true;
        }
        
        // The drop effect plays only for a selected building when one or no tile items are
        // selected, so moving a group of buildings stays quiet.
        if (sendDataChangedMsg && this.IsSelected && Singleton<InputManager>.Exists())
        {
            BaseBuildingInputStateController controller = Singleton<InputManager>.Instance.CurrentStateController as BaseBuildingInputStateController;
            if (controller != null && controller.SelectedTileItems() != null && controller.SelectedTileItems().Count <= 1) // Do not initiate the effect if we're moving multiple buildings around.
            {
                this.PlayDropEffect();
            }
        }

        // Buff building positions are pushed on every call, whether or not the coordinates
        // changed.
        if (HasTag("buff_building"))
        {
            Singleton<GameManager>.Instance.CurrentRealm.BuffBuildingManager.UpdateBuildingPosition(Data);
        }

        // A building of the realm that moved to another place is saved with the realm.
        GarleVel.Realm.Realm realm = Singleton<GameManager>.Instance.CurrentRealm;
        // The realm is marked dirty only when Data really changed and the realm's building manager
        // knows this building's id.
        if (sendDataChangedMsg && updateData && realm != null && realm.BuildingManager.ContainsBuilding(Data.id))
        {
            realm.MarkDirty(this);
        }
    }

    /// <summary>
    /// Fills footprint with offsets computed as tileMapBaseLoc minus each basement tile location,
    /// then rebuilds the sprite's MeshCollider. There are three cases: while building or buying,
    /// the inner rectangle is used; with no collider, or for walls, the whole basement is used;
    /// otherwise the inner tiles that fall inside the existing collider mesh are used.
    /// </summary>
    private void CreateFootprint()
    {
        if (null == Singleton<TileMap>.Instance)
        {
            return;
        }
        
        // If we don't have a sprite yet (e.g. during placement), default to the size of the building.
        if (IsUnderConstruction || Data.status == BuildingInstance.Status.Buying)
        {
            this.footprint = new ELNERO_List<Vector2>();
            
            Vector2[] locs = Singleton<TileMap>.Instance.GetBasementTileLocations(this);
            int smallestX = -1;
            int smallestY = -1;
            int largestX  = -1;
            int largestY  = -1;
            
            // Finds the basement's bounding box, with -1 meaning that no tile has been seen yet.
            for (int i = 0; i < locs.Length; ++i)
            {
                if (smallestX == -1 || locs[i].x < smallestX)
                {
                    smallestX = (int)locs[i].x;
                }
                
                if (largestX == -1 || locs[i].x > largestX)
                {
                    largestX = (int)locs[i].x;
                }
                
                if (smallestY == -1 || locs[i].y < smallestY)
                {
                    smallestY = (int)locs[i].y;
                }
                
                if (largestY == -1 || locs[i].y > largestY)
                {
                    largestY = (int)locs[i].y;
                }
            }
                
            for (int i = 0; i < locs.Length; ++i)
            {
                if (locs[i].x == smallestX || locs[i].x == largestX || locs[i].y == smallestY || locs[i].y == largestY)
                {
                    continue;
                }
                
                this.footprint.Add(this.tileMapBaseLoc - locs[i]);
                
                if (this.showDebugFootprint)
                {
                    GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    cube.transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);
                    cube.transform.position   = Singleton<TileMap>.Instance.GetWorldPosFromTileLoc((int)locs[i].x, (int)locs[i].y, this.mySprite.transform.position.z);
                    cube.transform.parent     = this.transform;
                }
            }

            // Don't forget to add on a mesh collider.
            MeshCollider collider = this.mySprite.GetComponent<MeshCollider>();
            if (collider != null)
            {
                Object.DestroyImmediate(collider);
            }
            this.mySprite.gameObject.AddComponent<MeshCollider>();
            
            return;
        }
        
        // No when it is vertexLit shader, no collider is set
        if (this.mySprite != null && this.mySprite.GetComponent<Collider>() == null || this.IsWall)
        {
            this.footprint = new ELNERO_List<Vector2>();
                        
            Vector2[] locs = Singleton<TileMap>.Instance.GetBasementTileLocations(this);  
            for (int i = 0; i < locs.Length; ++i)
            {
                this.footprint.Add(this.tileMapBaseLoc - locs[i]);
                
                if (this.showDebugFootprint)
                {
                    GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    cube.transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);
                    cube.transform.position   = Singleton<TileMap>.Instance.GetWorldPosFromTileLoc((int)locs[i].x, (int)locs[i].y, this.mySprite.transform.position.z);
                    cube.transform.parent     = this.transform;
                }
            }
            
            // Don't forget to add on a mesh collider
            if (this.mySprite.GetComponent<Collider>() != null)
            {
                MeshCollider existingCollider = this.mySprite.GetComponent<MeshCollider>();
                if( existingCollider != null ){
                    Object.DestroyImmediate(existingCollider);
                }
            }
            this.mySprite.gameObject.AddComponent<MeshCollider>();
            
            return;
        }
        
        // Handle vertex lit shader -- for other cases
        MeshCollider meshCollider = this.mySprite != null ? this.mySprite.GetComponent<MeshCollider>() : null;
        if (meshCollider != null && meshCollider.sharedMesh != null)
        {
            Vector2[] locs = Singleton<TileMap>.Instance.GetBasementTileLocations(this);
            int smallestX = -1;
            int smallestY = -1;
            int largestX  = -1;
            int largestY  = -1;
            
            for (int i = 0; i < locs.Length; ++i)
            {
                if (smallestX == -1 || locs[i].x < smallestX)
                {
                    smallestX = (int)locs[i].x;
                }
                
                if (largestX == -1 || locs[i].x > largestX)
                {
                    largestX = (int)locs[i].x;
                }
                
                if (smallestY == -1 || locs[i].y < smallestY)
                {
                    smallestY = (int)locs[i].y;
                }
                
                if (largestY == -1 || locs[i].y > largestY)
                {
                    largestY = (int)locs[i].y;
                }
            }
            
            for (int i = 0; i < locs.Length; ++i)
            {
                if (locs[i].x == smallestX || locs[i].x == largestX || locs[i].y == smallestY || locs[i].y == largestY)
                {
                    continue;
                }
                
                // In Unity, Mesh.vertices returns a copy, so moving the vertices into world space
                // by adding the sprite position does not change the collider's mesh. The copy is
                // rebuilt for every inner tile.
                Vector3[] vertices = meshCollider.sharedMesh.vertices;
                for (int j = 0; j < vertices.Length; ++j)
                {
                    vertices[j] = new Vector3(vertices[j].x + mySprite.transform.position.x, vertices[j].y + mySprite.transform.position.y, vertices[j].z + mySprite.transform.position.z);
                }
                // An inner tile is kept only when its world position lies inside the collider's
                // world-space vertices, so irregular sprite shapes give irregular footprints.
                if (ColliderUtils.MeshColliderContainsPoint(vertices, Singleton<TileMap>.Instance.GetWorldPosFromTileLoc((int)locs[i].x, (int)locs[i].y, this.mySprite.transform.position.z))) 
                {
                    // The list is created only when missing; an existing footprint list is
                    // appended to rather than replaced in this case.
                    if( footprint == null ){
                        footprint = new ELNERO_List<Vector2>();
                    }
                    this.footprint.Add(this.tileMapBaseLoc - locs[i]);
                    
                    if (this.showDebugFootprint)
                    {
                        GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
                        cube.transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);
                        cube.transform.position   = Singleton<TileMap>.Instance.GetWorldPosFromTileLoc((int)locs[i].x, (int)locs[i].y, this.mySprite.transform.position.z);
                        cube.transform.parent     = this.transform;
                    }
                }
            }
            
            // Don't forget to add on a mesh collider.
            Object.DestroyImmediate(meshCollider);
            this.mySprite.gameObject.AddComponent<MeshCollider>();
        }
    }
    
    /// <summary>
    /// Builds perimeter offsets from the footprint. It takes the neighbours just outside each row
    /// and column, then the corner cells of the bounding box within one tile of the footprint, and
    /// finally sorts the result. A cell of the 2D array counts as footprint when it equals
    /// Vector2(i, j).
    /// </summary>
    private void CreatePerimeter()
    {
        if (footprint == null || null == Singleton<TileMap>.Instance)
        {
            return;
        }
        
        // Grab the perimeter
        Vector2[,] footprintArr = null;
        
        if (footprint != null)
        {
            footprintArr = Convert1DFootprintTo2DSortedArray(footprint.ToArray());
        }
        else
        {
            footprintArr = Convert1DFootprintTo2DSortedArray(Singleton<TileMap>.Instance.GetBasementTileLocations(this));
        }
        
        if( footprintArr != null ){
            this.perimeter = new ELNERO_List<Vector2>();
            
            // Despite their names, topPerim and bottomPerim track the smallest and largest first
            // index seen while scanning each row. Their starting values are sentinels that any
            // real neighbour replaces.
            int topPerim    = footprintArr.GetLength(0);
            int bottomPerim = 0;
            int leftPerim   = footprintArr.GetLength(0);
            int rightPerim  = 0;

            // Scans each j for the leftmost and rightmost occupied i and adds the cells just
            // beyond them. For example, a row j = 2 occupied at i = 1 to 3 adds (0, 2) and (4, 2).
            for (int j = 0; j < footprintArr.GetLength(1); ++j)
            {
                for (int i = 0; i < footprintArr.GetLength(0); ++i)
                {
                    if (footprintArr[i, j] == new Vector2(i, j))
                    {
                        if (i < leftPerim)
                        {
                            leftPerim = i;
                        }
                        
                        if (i > rightPerim)
                        {
                            rightPerim = i;
                        }
                    }
                }
                
                if (leftPerim != footprintArr.GetLength(0))
                {
                    this.perimeter.Add(new Vector2(leftPerim - 1, j));
                    
                    if (leftPerim - 1 < topPerim)
                    {
                        topPerim = leftPerim - 1;
                    }

                    if (this.showDebugPerimeter)
                    {
                        GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
                        cube.transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);
                        // Debug cubes convert the offset back to an absolute tile. They use the
                        // basement's z position, or -2 when there is no basement sprite.
                        cube.transform.position   = Singleton<TileMap>.Instance.GetWorldPosFromTileLoc((int)(this.tileMapBaseLoc.x - (leftPerim - 1)), (int)(this.tileMapBaseLoc.y - j), this.basementSprite == null ? -2f : this.basementSprite.transform.position.z);
                        cube.transform.parent     = this.transform;
                    }
                }
                
                if (rightPerim != 0)
                {
                    this.perimeter.Add(new Vector2(rightPerim + 1, j));
                    
                    if (rightPerim + 1 > bottomPerim)
                    {
                        bottomPerim = rightPerim + 1;
                    }
                    
                    if (this.showDebugPerimeter)
                    {
                        GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
                        cube.transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);
                        cube.transform.position   = Singleton<TileMap>.Instance.GetWorldPosFromTileLoc((int)(this.tileMapBaseLoc.x - (rightPerim + 1)), (int)(this.tileMapBaseLoc.y - j), this.basementSprite == null ? -2f : this.basementSprite.transform.position.z);
                        cube.transform.parent     = this.transform;
                    }

                }
                
                // The sentinels are reset so that each row's extremes are independent of the
                // previous row.
                leftPerim  = footprintArr.GetLength(0);
                rightPerim = 0;
            }

            // Repeats the scan along the other axis. For each i it adds the cells just below and
            // above the occupied j range, and rightPerimX and leftPerimX track the smallest and
            // largest such j.
            int rightPerimX   = footprintArr.GetLength(1);
            int leftPerimX    = 0;
            int botPerimX     = footprintArr.GetLength(1);
            int topPerimX     = 0;

            for (int i = 0; i < footprintArr.GetLength(0); ++i)
            {
                for (int j = 0; j < footprintArr.GetLength(1); ++j)
                {
                    if (footprintArr[i, j] == new Vector2(i, j))
                    {
                        if (j < botPerimX)
                        {
                            botPerimX = j;
                        }
                        
                        if (j > topPerimX)
                        {
                            topPerimX = j;
                        }
                    }
                }
                
                if (botPerimX != footprintArr.GetLength(1))
                {
                    this.perimeter.Add(new Vector2(i, botPerimX - 1));
                    
                    if (botPerimX - 1 < rightPerimX)
                    {
                        rightPerimX = botPerimX - 1;
                    }
                    
                    if (this.showDebugPerimeter)
                    {
                        GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
                        cube.transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);
                        cube.transform.position   = Singleton<TileMap>.Instance.GetWorldPosFromTileLoc((int)(this.tileMapBaseLoc.x - i), (int)(this.tileMapBaseLoc.y - (botPerimX - 1)), this.basementSprite == null ? -2f : this.basementSprite.transform.position.z);
                        cube.transform.parent     = this.transform;
                    }
                }
                
                if (topPerimX != 0)
                {
                    this.perimeter.Add(new Vector2(i, topPerimX + 1));
                    
                    if (topPerimX + 1 > leftPerimX)
                    {
                        leftPerimX = topPerimX + 1;
                    }
                    
                    if (this.showDebugPerimeter)
                    {
                        GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
                        cube.transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);
                        cube.transform.position   = Singleton<TileMap>.Instance.GetWorldPosFromTileLoc((int)(this.tileMapBaseLoc.x - i), (int)(this.tileMapBaseLoc.y - (topPerimX + 1)), this.basementSprite == null ? -2f : this.basementSprite.transform.position.z);
                        cube.transform.parent     = this.transform;
                    }
                }
                
                botPerimX = footprintArr.GetLength(1);
                topPerimX = 0;
            }
            
            // The row and column scans miss diagonal corners. This pass walks the bounding box of
            // all neighbours found so far and adds any cell that is not yet listed, not in the
            // footprint, and within one tile of it.
            for (int i = topPerim; i <= bottomPerim; ++i)
            {
                for (int j = rightPerimX; j <= leftPerimX; ++j)
                {
                    Vector2 loc = new Vector2(i, j);
                    if (!this.perimeter.Contains(loc) && !this.IsInFootprint(tileMapBaseLoc - loc) && this.IsWithinXTilesFromFootprint(tileMapBaseLoc - loc, 1))
                    {
                        this.perimeter.Add(loc);
    
                        if (this.showDebugPerimeter)
                        {
                            GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
                            cube.transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);
                            cube.transform.position   = Singleton<TileMap>.Instance.GetWorldPosFromTileLoc((int)(this.tileMapBaseLoc.x - loc.x), (int)(this.tileMapBaseLoc.y - loc.y), this.basementSprite == null ? -2f : this.basementSprite.transform.position.z);
                            cube.transform.parent     = this.transform;
                        }
    
                    }
                }
            }
            
            // Sorts by x and then y, so the perimeter order does not depend on the order in which
            // the scans found the cells.
            this.perimeter.Sort(delegate(Vector2 a, Vector2 b)
            {
                if (a == b) { return 0; }
                if (a.x < b.x) { return -1; }
                if (b.x < a.x) { return 1; }
                if (a.y < b.y) { return -1; }
                if (b.y < a.y) { return 1; }
                
                return 0;
            });
        }
    }

    /// <summary>
    /// Converts building-grid units into tile units. For example, with a snap size of 2, a
    /// TileSizeX of 3 gives tileBaseSizeX 6, and a start position of 4 gives tileMapStartPosX 4 * 2
    /// + 1 = 9.
    /// </summary>
    private void UpdateTileVars()
    {
        if (null != Singleton<TileMap>.Instance)
        {
            this.tileBaseSizeX  = this.TileSizeX * Singleton<TileMap>.Instance.buildingGridSnapSize;
            this.tileBaseSizeY  = this.TileSizeY * Singleton<TileMap>.Instance.buildingGridSnapSize;
            this.tileMapStartPosX = this.buildingTileStartPosX * Singleton<TileMap>.Instance.buildingGridSnapSize + 1;
            this.tileMapStartPosY = this.buildingTileStartPosY * Singleton<TileMap>.Instance.buildingGridSnapSize + 1;
        } 
    }

    public override void SetStaticValid()
    {
        this.positionValid = true;
        if (this.SelectionHalo != null)
        {
            this.SelectionHalo.SetValid();
        }
    }

    public override void SetStaticInvalid()
    {
        this.positionValid = false;
        if (this.SelectionHalo != null)
        {
            this.SelectionHalo.SetInvalid();
        }
    }

    /// <summary>
    /// Restores the normal state, which behaves exactly like SetStaticValid here.
    /// </summary>
    public override void SetStaticNormal()
    {
        this.positionValid = true;
        if (this.SelectionHalo != null)
        {
            this.SelectionHalo.SetValid();
        }
    }

    public bool IsPositionValid()
    {
        return this.positionValid;
    }
    
    /// <summary>
    /// The basement always gets its fixed draw order. The reticle is raised only while the building
    /// is selected, and the shared grid and range overlays are raised only while selected and
    /// placed on this building.
    /// </summary>
    public override void PostUpdateDrawOrder()
    {
        if (this.basementSprite != null)
        {
            this.basementSprite.SortingOrder = (int)DrawOrderings.BUILDING_BASEMENT;
        }
        
        if (this.SelectionHalo != null && this.IsSelected)
        {
            ELNERO_Sprite sprite = this.SelectionHalo.GetComponentInChildren<ELNERO_Sprite>();
            if (sprite != null)
            {
                sprite.SortingOrder = (int)DrawOrderings.BUILDING_RETICLE;
            }
        }

        if (this.IsSelected && this.tileMapGrid != null && this.tileMapGrid.IsOnBuilding(this))
        {
            this.tileMapGrid.sortingOrder = (int)DrawOrderings.BUILDING_GRID;
        }
        
        if (this.IsSelected && this.tileMapRange != null && this.tileMapRange.IsOnBuilding(this))
        {
            this.tileMapRange.sortingOrder = (int)DrawOrderings.BUILDING_GRID;
        }
    }

    /// <summary>
    /// Picks the wall segment animation from the walls two tiles away in +y (treated as left) and
    /// +x (treated as right). A selected wall looks up its neighbours among the selected items by
    /// their temporary locations, so a group of walls being moved joins only among itself.
    /// </summary>
    [ContextMenu("Wall")]
    public void UpdateWallVisual()
    {
        // Dead walls, non-walls and walls under repair keep their current animation.
        if (!this.IsAlive() || !this.IsWall || this.Data.IsRepairing)
        {
            return;
        }
    
        Vector2 loc;
        Building b1;
        Building b2;
        
        if (this.IsSelected)
        {
            loc = this.TileMapTempLoc;
            InputStateTileMapController controller = Singleton<InputManager>.Instance.CurrentStateController as InputStateTileMapController;
            Vector2 offleft  = new Vector2(loc.x, loc.y + 2);
            Vector2 offright = new Vector2(loc.x + 2, loc.y);
            
            b1 = controller.SelectedTileItems().Find(item => item.TileMapTempLoc == offleft) as Building;
            b2 = controller.SelectedTileItems().Find(item => item.TileMapTempLoc == offright) as Building;
        }
        else
        {
            loc = this.GetTileMapBaseLoc();
            b1  = Singleton<TileMap>.Instance.GetBuildingTileItemAtBaseLoc(new Vector2(loc.x, loc.y + 2));
            b2  = Singleton<TileMap>.Instance.GetBuildingTileItemAtBaseLoc(new Vector2(loc.x + 2, loc.y));
        }
        
        // Two walls join only if both are dragging or neither is, and a pair made of one selected
        // and one unselected wall joins only when the selected one is at a valid position. For
        // example, if this wall is selected and invalid and b1 is unselected, the last clause is
        // false, so there is no left join.
        bool left  = (b1 != null && b1.IsAlive() && b1.IsWall) && ((b1.IsDragging && this.IsDragging) || (!b1.IsDragging && !IsDragging)) && (!b1.IsSelected || IsSelected || b1.IsPositionValid()) && (!IsSelected || b1.IsSelected || IsPositionValid());
        bool right = (b2 != null && b2.IsAlive() && b2.IsWall) && ((b2.IsDragging && this.IsDragging) || (!b2.IsDragging && !IsDragging)) && (!b2.IsSelected || IsSelected || b2.IsPositionValid()) && (!IsSelected || b2.IsSelected || IsPositionValid());
        
        if (this.gameObject != null)
        {
            // Only the first sprite animator found, inactive ones included, is switched between
            // single, both, left and right.
            ELNERO_SpriteAnimator[] animator = this.GetComponentsInChildren<ELNERO_SpriteAnimator>(true);
            if (animator != null && animator.Length > 0 && animator[0] != null)
            {
                ELNERO_SpriteAnimator anim = animator[0];
                
                if (!left && !right)
                {
                    anim.Play("single");
                }
                else if (left && right)
                {
                    anim.Play("both");
                }
                else if (left)
                {
                    anim.Play("left");
                }
                else
                {
                    anim.Play("right");
                }
            }
        }
    }
    
    /// <summary>
    /// Returns false when the tap was used up by resource collection, a taunt, or a daily bonus
    /// claim, and true otherwise. The realm builder always returns true before any of these checks
    /// run. A taunt is shown even if resources were just collected, but the daily bonus is checked
    /// only when nothing earlier used the tap.
    /// </summary>
    public override bool PreSelect()
    {
        bool ret = true;
    
        if (Singleton<GameManager>.Exists() && Singleton<GameManager>.Instance.IsInRealmBuilderMode)
        {
            return ret;
        }

        // Collect Resources
        ResourceCurrency resource = ResourceCurrency.UNDEFINED;
        // Gold is checked before ironite, so a building that produces both is treated as a gold
        // building here.
        if (this.Data.DoesProduction(ResourceCurrency.GOLD))
        {
            resource = ResourceCurrency.GOLD;
        }
        else if (this.Data.DoesProduction(ResourceCurrency.IRONITE))
        {
            resource = ResourceCurrency.IRONITE;
        }
        if (resource != ResourceCurrency.UNDEFINED)
        {
            if (this.Data.ShouldShowCollectionPopup(resource))
            {
                // Collection happens only when the player's storage has room; otherwise the tap is
                // not used up and selection can go ahead.
                bool availableStorage = Singleton<BaseBuildingManager>.Instance.resources.GetAvailableStorage(resource) > 0;
                if (availableStorage == true)
                {
                    this.CollectStoredResources();
                    ret = false;
                }
            }
        }

        // taunt building
        if (this.Data.template.HasTag("taunt_building") && Singleton<GameManager>.Instance.CurrentState == GameData.GameStates.tilemap_base_building)
        {
            // Show taunts
            GameData.TauntMessageHelper.ShowTauntMessage(this.Data, true);
            ret = false;
        }

        if (ret)
        {
            SummonGateController sgCtrl = GetComponent<SummonGateController>();
            if ((bool)sgCtrl)
            {
                if (!DailyBonusManager.Instance.HasClaimed() && Singleton<GameManager>.Instance.CurrentState == GameData.GameStates.tilemap_base_building)
                {
                    sgCtrl.DailyBonusClickEffect.SetActive(true);
                    sgCtrl.DisableClickEffect(5.0f);
                    DailyBonusManager.Instance.ClaimDailyBonus();
                    ret = false;
                }
            }
        }
        
        return ret;
    }
    
    /// <summary>
    /// The grid and range overlays are shared by all buildings, and FadeInOnBuilding moves them
    /// onto this one.
    /// </summary>
    private void AddTileMapGrid()
    {
        this.tileMapGrid.FadeInOnBuilding(this);
        this.tileMapRange.FadeInOnBuilding(this);
    }

    /// <summary>
    /// Fades out the shared overlays no matter which building they are currently on.
    /// </summary>
    private void RemoveTileMapGrid()
    {
        this.tileMapGrid.FadeOut();
        this.tileMapRange.FadeOut();
    }

    // ATTACHED POPUPS //
    public void ShowSelectionPopup()
    {
        // Taunt building should not display a popup when they are selected.
        if (this.Data.template.HasTag("taunt_building"))
        {
            return;
        }

        HUDSelectionPopup popup = Singleton<BuildingPopupManager>.Instance.AttachNewPopup<HUDSelectionPopup>(this, "SelectionPopup") as HUDSelectionPopup;
        if (popup != null)
        {
            popup.SetName(Data.template.name);
            if (Singleton<GameManager>.Instance.CurrentState == GameStates.tilemap_base_building && this.Data.template.HasTag("barracks"))
            {
                WarbandInstance warband = PlayerDataManager.Instance.GetActiveRealm().UnitManager.GetBarracksWarband(this.Data.id, true);
                if (warband != null)
                {
                    if (!string.IsNullOrEmpty(warband.name))
                    {
                        popup.SetName(warband.name);
                    }
                    popup.SetCrest(warband.icon);
                }
            }
            
            if (Singleton<GameManager>.Instance.CurrentState == GameStates.tilemap_base_building && this.Data.template.HasTag("guild_hall") && PlayerDataManager.Instance.IsInGuild())
            {
                popup.SetName(PlayerDataManager.Instance.Guild.name);
                popup.SetCrest(PlayerDataManager.Instance.Guild.icon);
            }
            
            if (this.Data.template.MaxLevel > 1)
            {
                popup.SetLevel(Data.level);
                popup.ShowLevel(true);
            }
            else if (this.Data.template.HasTag("temp_building") && Singleton<GameManager>.Instance.CurrentState == GameStates.tilemap_base_building)
            {
                popup.ShowExpiryTimer();
            }
            else
            {
                popup.ShowLevel(false);
            }
        }
    }

    public void RemoveSelectionPopup()
    {
        Singleton<BuildingPopupManager>.Instance.RemovePopup<HUDSelectionPopup>(this);
    }

    /// <summary>
    /// Takes a pooled effect object by name and moves it to the building. When the pool returns
    /// nothing, no effect is shown.
    /// </summary>
    public void PlayCompletedEffect()
    {
        GameObject obj = Singleton<ObjectManager>.Instance.GetObject(this.CompletedEffectName);
        if (obj)
        {
            obj.transform.localPosition = this.transform.position;
        }
    }

    public void PlayLiftEffect()
    {
        GameObject obj = Singleton<ObjectManager>.Instance.GetObject(this.LiftEffectName);
        if (obj)
        {
            obj.transform.localPosition = this.transform.position;
        }
    }

    public void PlayDropEffect()
    {
        GameObject obj = Singleton<ObjectManager>.Instance.GetObject(this.DropEffectName);
        if (obj)
        {
            obj.transform.localPosition = this.transform.position;
        }
    }

    /// <summary>
    /// The first matching tag wins, so the order of the checks matters; for example, a building
    /// tagged both barracks and wall gets the barracks sound. If no tag matches, or MasterAudio has
    /// no such group, the default sound plays instead.
    /// </summary>
    public void PlayBuildingSelectSound()
    {
        string defaultSound = "RV_Structure_Select";
        string buildingSelectAudioGroup = string.Empty;

        if (HasTag("barracks") || HasTag("bastion"))
        {
            buildingSelectAudioGroup = "RV_Structure_Select_Barracks";
        }
        else if (HasTag("mine") && HasTag("gold"))
        {            
            buildingSelectAudioGroup = "RV_Structure_Select_GoldMine";
        }
        else if (HasTag("storage") && HasTag("gold"))
        {
            buildingSelectAudioGroup = "RV_Structure_Select_GoldStorage";
        }
        else if (HasTag("hero"))
        {
            buildingSelectAudioGroup = "RV_Structure_Select_Hero";
        }else if (HasTag("mine") && HasTag("ironite"))
        {
            buildingSelectAudioGroup = "RV_Structure_Select_IroniteMine";
        }
        else if (HasTag("storage") && HasTag("ironite"))
        {
            buildingSelectAudioGroup = "RV_Structure_Select_IroniteStorage";
        }
        else if (HasTag("academy"))
        {
            buildingSelectAudioGroup = "RV_Structure_Select_MagicAcademy";
        }
        else if (HasTag("stronghold"))
        {
            buildingSelectAudioGroup = "RV_Structure_Select_Stronghold";
        }
        else if (HasTag("summon_gate"))
        {
            buildingSelectAudioGroup = "RV_Structure_Select_SummonGate";
        }else if (HasTag("training_center"))
        {
            buildingSelectAudioGroup = "RV_Structure_Select_TrainingCenter";
        }
        else if (HasTag("wall"))
        {
            buildingSelectAudioGroup = "RV_Structure_Select_Wall";
        }
        
        if(string.Compare(buildingSelectAudioGroup, string.Empty) == 0 || MasterAudio.GrabGroup(buildingSelectAudioGroup) == null)
        {
            buildingSelectAudioGroup = defaultSound;
        }

        SoundManager.PlaySoundAndForget(buildingSelectAudioGroup);
    }

    /// <summary>
    /// Does nothing for a dead building. ignoreCallbacks suppresses the GUIManager callback, and
    /// selecting several at once or ignoreSelectEffectsAndSound suppresses the lift effect and
    /// sound. IsSelected is set after the callback, so the callback still sees the earlier value.
    /// </summary>
    public void Select(bool isSelectingMultiple = false, bool ignoreCallbacks = false, bool ignoreSelectEffectsAndSound = false)
    {
        if (this.IsAlive())
        {
            if (this.SelectionHalo)
            {
                this.SelectionHalo.gameObject.SetActive(true);
                
                if (this.IsPositionValid())
                {
                    this.SelectionHalo.SetValid();
                }
                else
                {
                    this.SelectionHalo.SetInvalid();
                }
            }
            if (!ignoreCallbacks && Singleton<GUIManager>.Instance != null && Singleton<GUIManager>.Instance.OnBuildingSelected != null)
            {
                Singleton<GUIManager>.Instance.OnBuildingSelected(this);
            }
            
            this.IsSelected  = true;
            
            if (!isSelectingMultiple && !ignoreSelectEffectsAndSound)
            {
                this.PlayLiftEffect();
                PlayBuildingSelectSound();
            }
        
            // Walls and taunt buildings never bring up the shared grid and range overlays.
            if (!this.IsWall && !this.Data.template.HasTag("taunt_building"))
            {
                this.AddTileMapGrid();
            }
            
            // The magic effect is shown only at base, with an animator present, and not while the
            // building is being bought. AddMagicBuildingEffect applies further checks of its own.
            if (this.Data.template.HasTag("magic_building") && Singleton<GameManager>.Instance.CurrentState == GameStates.tilemap_base_building && this.magicBuildingEffectAnimator != null && this.Data.status != BuildingInstance.Status.Buying)
            {
                this.AddMagicBuildingEffect();
            }

            if (this.Data.template.HasTag("halfling") && Singleton<GameManager>.Instance.CurrentState == GameStates.tilemap_base_building && this.Data.status != BuildingInstance.Status.Buying)
            {
                this.AddHalfingBuildingEffect();
            }
            
            this.UpdateDrawOrder();
        }
    }

    /// <summary>
    /// Runs even for dead buildings and always removes both the magic and halfling effects, so it
    /// can be called without knowing what Select turned on.
    /// </summary>
    public void Deselect()
    {
        if (this.SelectionHalo)
        {
            this.SelectionHalo.gameObject.SetActive(false);
        }
        if (Singleton<GUIManager>.Instance != null && Singleton<GUIManager>.Instance.OnBuildingDeselected != null)
        {
            Singleton<GUIManager>.Instance.OnBuildingDeselected(this);
        }
        
        this.IsSelected  = false;
        
        this.RemoveTileMapGrid();
        this.RemoveMagicBuildingEffect();
        this.RemoveHalflingBuildingEffect();

        this.UpdateDrawOrder();
    }

    void ClearParticlesEvent()
    {
        // Sends ClearParticles to this object and all its children; if no component handles it,
        // nothing happens and no error is raised.
        this.BroadcastMessage("ClearParticles", SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Returns early without an animator, when the effect is already on, during construction or
    /// repair, or with no charge left. Range tweens appear at base for defensive magic or for
    /// offensive magic of the TEGU faction. The sound depends only on the mode, not on the game
    /// state.
    /// </summary>
    public void AddMagicBuildingEffect()
    {
        if (this.magicBuildingEffectAnimator == null || this.magicBuildingEffectAnimator.GetBool("On") || IsUnderConstruction || this.Data.IsRepairing || this.Data.charge <= 0)
        {
            return;
        }

        this.magicBuildingEffectAnimator.SetBool("On", true);

        // if magic is defensive, show tween and sound
        if (this.Data.BuildingMode == BuildingMode.MAGIC_DEFENSIVE && Singleton<GameManager>.Instance.CurrentState == GameStates.tilemap_base_building)
        {
            AddTweenToBuildingsInRangeOfMagicBuilding();
        }
        else if (this.Data.template.faction == Faction.TEGU && this.Data.BuildingMode == BuildingMode.MAGIC_OFFENSIVE && Singleton<GameManager>.Instance.CurrentState == GameStates.tilemap_base_building)
        {
            AddTweenToBuildingsInRangeOfMagicBuilding();
        }

        if (this.Data.BuildingMode == BuildingMode.MAGIC_DEFENSIVE)
        {
            SoundManager.PlaySoundAndForget("global_magicbuilding_shield");
        }
        else
        {
            SoundManager.PlaySoundAndForget("global_magicbuilding_offensive");
        }
    }
    
    /// <summary>
    /// Only affected buildings that are still alive start the fade tween.
    /// </summary>
    public void AddTweenToBuildingsInRangeOfMagicBuilding()
    {
        this.magicBuildingAffectedBuildingsInRealmMode = FindAffectedBuildingsForMagicBuildingDefensiveEffect();
        
        for (int i = 0; i < this.magicBuildingAffectedBuildingsInRealmMode.Count; i++)
        {
            if (this.magicBuildingAffectedBuildingsInRealmMode[i] != null && this.magicBuildingAffectedBuildingsInRealmMode[i].IsAlive())
            {
                this.magicBuildingAffectedBuildingsInRealmMode[i].TweenFade(false);
            }
        }
    }

    /// <summary>
    /// The animator flag is cleared in every state, but the range tweens are ended only in the
    /// base-building state.
    /// </summary>
    public void RemoveMagicBuildingEffect()
    {
        if (this.magicBuildingEffectAnimator == null)
        {
            return;
        }

        this.magicBuildingEffectAnimator.SetBool("On", false);
        
        if (Singleton<GameManager>.Instance.CurrentState == GameStates.tilemap_base_building)
        {
            RemoveTweenToBuildingsInRangeOfMagicBuilding();
        }
    }

    public void RemoveTweenToBuildingsInRangeOfMagicBuilding()
    {
        for (int i = 0; i < this.magicBuildingAffectedBuildingsInRealmMode.Count; i++)
        {
            if (this.magicBuildingAffectedBuildingsInRealmMode[i] != null)
            {
                this.magicBuildingAffectedBuildingsInRealmMode[i].TweenEndFade();
            }
        }
    }
    
    public void AddHalfingBuildingEffect()
    {
        // Buildings under construction or repair show no halfling range effect.
        if (IsUnderConstruction || this.Data.IsRepairing)
        {
            return;
        }

        if (Singleton<GameManager>.Instance.CurrentState == GameStates.tilemap_base_building)
        {
            this.AddTweenToBuildingsInRangeOfHalfingBuilding();
        }
    }
    
    public void AddTweenToBuildingsInRangeOfHalfingBuilding()
    {
        this.halfingBuildingAffectedBuildingsInRealmMode = FindAffectedBuildingsForHalflingBuildingEffect();
        
        for (int i = 0; i < this.halfingBuildingAffectedBuildingsInRealmMode.Count; i++)
        {
            if (this.halfingBuildingAffectedBuildingsInRealmMode[i] != null && this.halfingBuildingAffectedBuildingsInRealmMode[i].IsAlive())
            {
                this.halfingBuildingAffectedBuildingsInRealmMode[i].TweenFade(false);
            }
        }
    }

    public void RemoveHalflingBuildingEffect()
    {
        if (Singleton<GameManager>.Instance.CurrentState == GameStates.tilemap_base_building)
        {
            this.RemoveTweenToBuildingsInRangeOfHalfingBuilding();
        }
    }

    public void RemoveTweenToBuildingsInRangeOfHalfingBuilding()
    {
        for (int i = 0; i < this.halfingBuildingAffectedBuildingsInRealmMode.Count; i++)
        {
            if (this.halfingBuildingAffectedBuildingsInRealmMode[i] != null)
            {
                this.halfingBuildingAffectedBuildingsInRealmMode[i].TweenEndFade();
            }
        }
    }

    /// <summary>
    /// Reused by every call, so the list returned by the magic find method is this same instance. A
    /// later call clears it and refills it under any caller still holding it, including the magic
    /// affected-buildings field.
    /// </summary>
    private ELNERO_List<Building> validBuildings = new ELNERO_List<Building>(); //Use as a global to prevent excessive instantiation

    /// <summary>
    /// The first search runs from the building's bottom-left corner, snapped to the building grid,
    /// with the sight radius as the radius. A second search starts one snap size further down and
    /// left and adds buildings not already found. A building counts only when it carries one of the
    /// defensive ability's valid target tags.
    /// </summary>
    public ELNERO_List<Building> FindAffectedBuildingsForMagicBuildingDefensiveEffect()
    {
        var options = TileMap.CombatEntitySearchOptions.None;
        options |= TileMap.CombatEntitySearchOptions.Building;
        
        // We do our calculation based on the bottom left corner of the building.
        Vector2 loc = this.GetTileMapBaseLoc();
        // Moves from the base location to the bottom-left corner; for example, a base of (20, 20)
        // with base sizes of 6 gives (17, 17) before snapping.
        loc.x -= this.TileBaseSizeX / 2;
        loc.y -= this.TileBaseSizeY / 2;
        // Going through world space and back snaps the corner onto a building-grid tile.
        loc = Singleton<TileMap>.Instance.GetBuildingTileLocationFromWorldPos(Singleton<TileMap>.Instance.GetWorldPosFromTileLoc(loc));
        
        ELNERO_List<ICombatEntity> entities = Singleton<TileMap>.Instance.FindEntitiesInRadiusTileBased(this, loc, this.getSightRadius(), options);

        if (validBuildingTags == null && this.MagicDefenseAbility != null)
        {
            validBuildingTags = MagicDefenseAbility.GetDefensiveMagicBuildingValidTargetBuildingTags();
        }
        
        validBuildings.Clear();
        
        for (int i = 0; i < entities.Count; i++)
        {
            if (entities[i] is Building && validBuildingTags != null)
            {
                for (int j = 0; j < validBuildingTags.Count; j++)
                {
                    if (entities[i].HasTag(validBuildingTags[j]))
                    {
                        validBuildings.Add(entities[i] as Building);
                    }
                }
            }
        }
        
        loc -= new Vector2(Singleton<TileMap>.Instance.buildingGridSnapSize, Singleton<TileMap>.Instance.buildingGridSnapSize);

        entities = Singleton<TileMap>.Instance.FindEntitiesInRadiusTileBased(this, loc, this.getSightRadius(), options, false);

        for (int i = 0; i < entities.Count; i++)
        {
            if (entities[i] is Building && !validBuildings.Contains(entities[i] as Building) && validBuildingTags != null)
            {
                for (int j = 0; j < validBuildingTags.Count; j++)
                {
                    if (entities[i].HasTag(validBuildingTags[j]))
                    {
                        validBuildings.Add(entities[i] as Building);
                    }
                }

            }
        }

        return validBuildings;
    }

    List<BuildingInstance> halfBuildings;

    /// <summary>
    /// Uses the assigned realm, or the active realm when none is set. It keeps non-wall buildings
    /// that the buff manager reports as targets of this building's buff and that have a spawned
    /// building tile.
    /// </summary>
    public ELNERO_List<Building> FindAffectedBuildingsForHalflingBuildingEffect()
    {
        GarleVel.Realm.Realm realm = (Realm == null ? PlayerDataManager.Instance.GetActiveRealm() : Realm);
        
        halfBuildings = realm.BuildingManager.FindAllBuildings();
        validHalfBuildings.Clear();
        
        for (int i = 0; i < halfBuildings.Count; i++)
        {
            if (!halfBuildings[i].IsWall() && realm.BuffBuildingManager.IsBuildingBuffingTarget(halfBuildings[i], this.Data))
            {
                if (halfBuildings[i].buildingTile)
                {
                    this.validHalfBuildings.Add(halfBuildings[i].buildingTile);
                }
            }
        }
        
        return validHalfBuildings;
    }

    protected override bool OffsetsFromBottom()
    {
        return true;
    }

    /// <summary>
    /// Computed from this building's own realm data and its stronghold level. The realm passed in
    /// is the battle's PlayerRealm during a battle, unless the first-time experience is incomplete
    /// in the base state, and otherwise the active realm. The first result for each resource is
    /// cached for the life of this object.
    /// </summary>
    public int GetAvailableLoot(ResourceCurrency resource, bool isForPVP)
    {
        int ret = 0;
        GarleVel.Realm.Realm realm = null;
        
        if (!this.availableLoot.TryGetValue(resource, out ret))
        {
            if (Singleton<BattleManager>.Exists())
            {
                if (!Singleton<FUXManager>.Exists() || Singleton<FUXManager>.Instance.IsComplete || Singleton<GameManager>.Instance.CurrentState != GameStates.tilemap_base_building)
                {
                    // Get the defending player (or PVE monster) resources
                    realm = Singleton<BattleManager>.Instance.PlayerRealm;
                }
                else
                {
                    realm = PlayerDataManager.Instance.GetActiveRealm();
                }
            }
            else
            {
                // Get the active realm loot available
                realm = PlayerDataManager.Instance.GetActiveRealm();
            }
                
            ret = this.Realm.data.GetAvailableLoot(resource, this.Data, this.Realm.BuildingManager.GetStrongholdLevel(), realm, isForPVP);
            this.availableLoot.Add(resource, ret);
        }
        
        return ret;
    }

    /// <summary>
    /// Alive while damageTaken is below the current max HP; for example, with a max of 500, damage
    /// of 500 means dead. Without Data or combat stats, the building counts as alive.
    /// </summary>
    public bool IsAlive()
    {
        if (this.Data != null && this.GetCombatStats() != null)
        {
            return this.Data.damageTaken < this.Data.CurrentMaxHP();
        }

        return true;
    }

    /// <summary>
    /// Hits on dead or indestructible buildings, and hits of zero or negative damage, change
    /// nothing.
    /// </summary>
    public void Hit(int damage, ICombatEntity aggressor)
    {
        if (!this.IsAlive() || this.HasTag("indestructible"))
        {
            return;
        }

        if (damage > 0)
        {
            // Any damage switches the magic AI on, and the AI lookup is retried here in case Start
            // did not find one.
            if (HasTag("magic_building"))
            {
                if( magicBuildingAI == null ){
                    magicBuildingAI = GetComponentInChildren<BuildingMagicCombatAI>();
                }
                if( magicBuildingAI != null ){
                    magicBuildingAI.SetToOn();
                }
            }
            
            // Unchecked int addition wraps to a negative value on overflow, and comparing with the
            // previous value detects that. For example, a damage of int.MaxValue - 10 plus a hit
            // of 20 wraps, so it is clamped to int.MaxValue.
            int previousDamageTaken = this.Data.damageTaken;
            this.Data.damageTaken += damage;

            // Handle overflowing damage taken
            if (previousDamageTaken > this.Data.damageTaken)
            {
                this.Data.damageTaken = int.MaxValue;
            }
        
            // Despite its name, this is the fraction of HP lost: 0 when untouched, 1 at max
            // damage, and above 1 on overkill, which is why the loot below is clamped.
            float healthRemaining = (float)this.Data.damageTaken / (float)this.Data.CurrentMaxHP();

            for (int i = 0; i < this.entityListeners.Count; ++i)
            {
                this.entityListeners[i].OnHit(this, damage, aggressor);
            }

            if (Singleton<BattleManager>.Exists())
            {
                for (int i = 0; i < LOOTABLE_RESOURCES.Length; ++i)
                {
                    ResourceCurrency resource = LOOTABLE_RESOURCES[i];
                    int totalLoot = this.GetAvailableLoot(resource, Singleton<BattleManager>.Instance.ShouldShowFullPVPLoot);
                    
                    // Loot follows the damage fraction, rounded up. For example, with 1000 loot,
                    // 400 max HP and 100 damage taken, the fraction is 0.25, so 250 is stolen in
                    // total. If 150 was already taken, the delta of 100 goes to the battle and is
                    // spent from the realm.
                    int totalStolenSoFarFromBuilding = Mathf.Clamp(Mathf.CeilToInt(totalLoot * healthRemaining), 0, totalLoot);
                    int totalStolenUpUntilThisEntityHit = 0;
                    if (!this.stolenLoot.TryGetValue(resource, out totalStolenUpUntilThisEntityHit))
                    {
                        totalStolenUpUntilThisEntityHit = 0;
                        this.stolenLoot.Add(resource, totalStolenUpUntilThisEntityHit);
                    }
                        
                    int delta = totalStolenSoFarFromBuilding - totalStolenUpUntilThisEntityHit;
                    
                    if (delta > 0)
                    {
                        Singleton<BattleManager>.Instance.AddLoot(resource, delta);
                        this.Realm.data.SpendResource(resource, delta, CurrencySpend.DoNotTrack);
                        this.stolenLoot[resource] = totalStolenSoFarFromBuilding;
                        
                        // Each resource has its own throttle, so gold and ironite effects can both
                        // appear within the same effectDelay window.
                        if (resource == ResourceCurrency.GOLD && Time.time > lastGoldTime + effectDelay)
                        {
                            GameObject obj = Singleton<ObjectManager>.Instance.GetObject("GoldTapEffectLow");
                            obj.transform.position = this.transform.position + Vector3.up * 0.2f;
                            obj.GetComponent<ParticleSystem>().Play();
                            lastGoldTime = Time.time;
                        }
                        else if (resource == ResourceCurrency.IRONITE && Time.time > lastIroniteTime + effectDelay)
                        {
                            GameObject obj = Singleton<ObjectManager>.Instance.GetObject("IroniteTapEffectLow");
                            obj.transform.position = this.transform.position + Vector3.up * 0.2f;
                            obj.GetComponent<ParticleSystem>().Play();
                            lastIroniteTime = Time.time;
                        }
                    }
                }
            }

            // Death is handled after the hit listeners and loot have run, and the aggressor is
            // told about the kill only if it is still alive.
            if (!this.IsAlive())
            {
                this.Die();
                if (aggressor != null && aggressor.IsAlive())
                {
                    aggressor.TargetDestroyed(this);
                }
            }
        }
    }

    /// <summary>
    /// Dead buildings ignore kill notifications and orders.
    /// </summary>
    public void TargetDestroyed(ICombatEntity destroyedEntity)
    {
        if (this.IsAlive())
        {
            for (int i = 0; i < this.entityListeners.Count; ++i)
            {
                this.entityListeners[i].OnTargetDestroyed(this, destroyedEntity);
            }
        }
    }

    public void AddOrder(Order order)
    {
        if (this.IsAlive())
        {
            for (int i = 0; i < this.entityListeners.Count; ++i)
            {
                this.entityListeners[i].OnOrderReceived(this, order);
            }
        }
    }

    /// <summary>
    /// A destroyed wall makes nearby wall tiles update their joins. Listeners hear OnDeath before
    /// the magic AI is switched off, and the entity is removed from the battle except in replay
    /// mode.
    /// </summary>
    public void Die()
    {
        if (this.IsWall)
        {
            Vector2 loc = this.GetTileMapBaseLoc();
            Singleton<TileMap>.Instance.UpdateWallTilesNearLocation(loc);
        }
        
        for (int i = 0; i < this.entityListeners.Count; ++i)
        {
            this.entityListeners[i].OnDeath(this);
        }

        if (this.HasTag("magic_building"))
        {
            if( magicBuildingAI == null ){
                magicBuildingAI = GetComponentInChildren<BuildingMagicCombatAI>();
            }
            if( magicBuildingAI != null ){
                magicBuildingAI.SetToOff();
            }
        }
        
        if (!this.IsInReplayMode)
        {
            Singleton<BattleManager>.Instance.RemoveEntity(this);
        }
    }
    
    /// <summary>
    /// Stops every coroutine on the child combat AI, then shows the upgrade animation (centred at
    /// half the tile base width) or the idle animation. A BuildingAnimator component is required.
    /// </summary>
    public void StopAI()
    {
        BuildingCombatAI ai = GetComponentInChildren<BuildingCombatAI>();
        if ((bool)ai)
        {
            ai.StopAllCoroutines();
        }

        if (IsUnderConstruction)
        {
            this.GetComponent<BuildingAnimator>().PlayUpgrade(null, this.tileBaseSizeX / 2);
        }
        else
        {
            this.GetComponent<BuildingAnimator>().PlayIdle();
        }
    }

    public Team GetTeam()
    {
        return this.Data.team;
    }
    
    public void SetTeam(Team newTeam)
    {
        this.Data.team = newTeam;
    }

    public GameObject GetGameObject()
    {
        return this.gameObject;
    }

    /// <summary>
    /// When either starting tile coordinate is -1, the building's own base location is used. Only
    /// combat-entity targets can be in range, measured as tile distance against the combat stats
    /// range.
    /// </summary>
    public bool IsInCombatRange(Target target, int fromTileX = -1, int fromTileY = -1)
    {
        if (target == null)
        {
            return false;
        }

        if (target.IsCombatEntity())
        {
            Vector2 loc = new Vector2(fromTileX, fromTileY);
            if (loc.x == -1 || loc.y == -1)
            {
                loc = this.TileMapBaseLoc;
            }
            // For example, with a range of 5, a target 5 tiles away counts as in range and one 6
            // tiles away does not.
            int dist = TileMapUtils.DistanceTileBased(loc, target.GetEntity().GetTileMapBaseLoc());
            return (dist <= this.GetCombatStats().range);
        }

        return false;
    }

    public Vector2 GetTileMapBaseLoc()
    {
        return this.TileMapBaseLoc;
    }
    
    public string GetName()
    {
        return this.GetGameObject().name;
    }

    public CombatStats GetCombatStats()
    {
        return this.Data.GetCombatStats();
    }
    
    public void RegisterListener(ICombatEntityListener listener)
    {
        // Listeners receive every combat notification this building raises for as long as they
        // stay registered.
        this.entityListeners.Add(listener);
    }

    public void UnregisterListener(ICombatEntityListener listener)
    {
        this.entityListeners.Remove(listener);
    }

    public TargetingRules GetTargetingRules()
    {
        if (this.Data != null)
        {
            return this.Data.template.targetingRules;
        }

        return TargetingRules.DEFAULT_RULES;
    }

    /// <summary>
    /// Returns false when Data or its template is missing, unlike most members here, which
    /// dereference Data directly.
    /// </summary>
    public bool HasTag(string tag)
    {
        return this.Data != null && this.Data.template != null && this.Data.template.HasTag(tag);
    }

    // Some buildings may have warbands that are associated with them.
    // e.g. the unit holding pen, a worker hut, guard towers, etc.
    private ELNERO_List<Warband> buildingWarbands = new ELNERO_List<Warband>();
    /// <summary>
    /// Returns the internal list itself, so changes made by the caller affect this building.
    /// </summary>
    public ELNERO_List<Warband> GetWarbands()
    {
        return this.buildingWarbands;
    }

    // Adds the given warband to this building.
    public void AddWarband(Warband warband)
    {
        if (warband != null && !this.buildingWarbands.Contains(warband))
        {
            this.buildingWarbands.Add(warband);
        }
    }

    // Removes the given warband from this building.
    public void RemoveWarband(Warband warband)
    {
        this.buildingWarbands.Remove(warband);
    }

    // When attached to units in the base, buildings will use their sight radius.
    public int getSightRadius()
    {
        if (this.Data != null)
        {
            return this.Data.template.getCombatStatsForLevel(this.Data.level).range;
        }
        
        return -1;
    }

    public bool IsRecentAggressor(ICombatEntity entity)
    {
        return false;
    }

    /// <summary>
    /// Does nothing when undamaged, and a dead building heals only with allowRevive. Damage never
    /// drops below zero, and listeners are told the requested amount: for example, 30 damage healed
    /// by 50 leaves 0 damage but reports 50.
    /// </summary>
    public void Heal(int healAmount, bool allowRevive = false)
    {
        if (this.Data.damageTaken != 0 && (allowRevive || this.IsAlive()))
        {
            this.Data.damageTaken = Mathf.Max(0, this.Data.damageTaken - healAmount);

            for (int i = 0; i < this.entityListeners.Count; ++i)
            {
                this.entityListeners[i].OnHeal(this, healAmount);
            }
        }
    }

    /// <summary>
    /// A zero amount is ignored and charge never goes below zero. A negative amount raises the
    /// charge. Listeners receive the negated requested amount even when it was clamped.
    /// </summary>
    public void SpendCharge(int chargeAmount)
    {
        if (chargeAmount == 0)
        {
            return;
        }

        int newCharge = this.Data.charge - chargeAmount;
        if (newCharge < 0)
        {
            newCharge = 0;
        }
        
        this.Data.charge = newCharge;
        
        // In case we process a message from a different thread
        // the underlying list might change while iterating over the list
        // to be safe make a copy when iterating
        ELNERO_List<ICombatEntityListener> listenersToNotify = new ELNERO_List<ICombatEntityListener>(this.entityListeners);
        
        ICombatEntityListener listener = null;
        for (int i = 0; i < listenersToNotify.Count; i++)
        {
            listener = listenersToNotify[i];
            listener.ChangeCharge(this, -1 * chargeAmount);
        }

        listenersToNotify.Clear();
    }

    public void AttackStarted(ICombatEntity target)
    {
        ELNERO_List<ICombatEntityListener> listenersToNotify = new ELNERO_List<ICombatEntityListener>(this.entityListeners);
        for (int i = 0; i < listenersToNotify.Count; i++)
        {
            listenersToNotify[i].OnAttackStarted(this, target);
        }
        listenersToNotify.Clear();
    }

    public void TemporaryEffectApplied(TemporaryEffect effect)
    {
        ELNERO_List<ICombatEntityListener> listenersToNotify = new ELNERO_List<ICombatEntityListener>(this.entityListeners);
        for (int i = 0; i < listenersToNotify.Count; i++)
        {
            listenersToNotify[i].OnTemporaryEffectApplied(this, effect);
        }
        listenersToNotify.Clear();
    }

    public void TemporaryEffectReverted(TemporaryEffect effect)
    {
        ELNERO_List<ICombatEntityListener> listenersToNotify = new ELNERO_List<ICombatEntityListener>(this.entityListeners);

        for (int i = 0; i < listenersToNotify.Count; i++)
        {
            listenersToNotify[i].OnTemporaryEffectReverted(this, effect);
        }

        listenersToNotify.Clear();
    }
    
    /// <summary>
    /// Gold is preferred over ironite, and a building that produces neither only logs an error.
    /// Resources move only when some are stored and the storage has room. When storage is full, a
    /// message names this faction's matching storage building. With room but nothing stored,
    /// nothing happens.
    /// </summary>
    public void CollectStoredResources()
    {
        ResourceCurrency resource = ResourceCurrency.UNDEFINED;
        string tagString = null;
        
        if (this.Data.DoesProduction(ResourceCurrency.GOLD))
        {
            resource  = ResourceCurrency.GOLD;
            tagString = "gold";
        }
        else if (this.Data.DoesProduction(ResourceCurrency.IRONITE))
        {
            resource  = ResourceCurrency.IRONITE;
            tagString = "ironite";
        }
        
        if (resource == ResourceCurrency.UNDEFINED)
        {
            Debug.LogError("Resource undefined!");
            return;
        }
        
        int storedAmount = this.Data.GetStoredAmount(resource);
        bool availableStorage = Singleton<BaseBuildingManager>.Instance.resources.GetAvailableStorage(resource) > 0;
        if (storedAmount > 0 && availableStorage == true)
        {
            int amountToMove = Singleton<BaseBuildingManager>.Instance.resources.MoveResourcesFromBuildingToStorage(this.Data);
            
            this.PlayCollectEffects(amountToMove, resource);
            Singleton<BaseBuildingManager>.Instance.callToAction.ShowAppropriatePopup(this.Data, false);
        }
        else if ( availableStorage == false ){
            BuildingTemplate storageBuilding = ResourceManager.Instance.TemplateDatabase.LookupBuilding(PlayerDataManager.Instance.GetActiveRealm().faction, new string[]{"storage", tagString});
            string msg = string.Format(Localization.Get("popup.resources.getMoreStorageScreenMessage"), storageBuilding.name);
            Singleton<MessageDisplay>.Instance.AddMessage(msg);
        }
    }

    /// <summary>
    /// Picks the particle size from the share of storage capacity collected: below 0.25 is low,
    /// below 0.5 is mid, and anything else is high. For example, 300 of 1000 gives 0.3, which is
    /// mid. A zero capacity makes the float division produce infinity or NaN, and both fall through
    /// to high.
    /// </summary>
    public void PlayCollectEffects(int amount, ResourceCurrency resource)
    {
        float percentage    = (float)amount / (float)this.Data.GetStorageCapacity(resource);
        string particleName = null;
        
        if (percentage < 0.25f)
        {
            if (resource == ResourceCurrency.GOLD)
            {
                particleName = "GoldTapEffectLow";
            }
            else if (resource == ResourceCurrency.IRONITE)
            {
                particleName = "IroniteTapEffectLow";
            }
        }
        else if (percentage < 0.5f)
        {
            if (resource == ResourceCurrency.GOLD)
            {
                particleName = "GoldTapEffectMid";
            }
            else if (resource == ResourceCurrency.IRONITE)
            {
                particleName = "IroniteTapEffectMed";
            }
        }
        else
        {
            if (resource == ResourceCurrency.GOLD)
            {
                particleName = "GoldTapEffectHigh";
            }
            else if (resource == ResourceCurrency.IRONITE)
            {
                particleName = "IroniteTapEffectHigh";
            }
        }
        
        if (particleName == null)
        {
            Debug.LogError("Invalid resource type");
            return;
        }
        
        ParticleSystem tapEffect = Singleton<ObjectManager>.Instance.GetObject(particleName).GetComponent<ParticleSystem>();
        tapEffect.transform.position = this.transform.position + Vector3.up * 0.2f;
        tapEffect.Play();
        
        // The amount popup is created once, from the tweakable prefab name, and parented to this
        // building. Its resource is fixed at creation, and later calls only update the amount and
        // restart it.
        if (this.amountCollectEffect == null && !string.IsNullOrEmpty(Singleton<Tweakables>.Instance.HUDPopup.amountCollectedObject))
        {
            GameObject obj = Singleton<ObjectManager>.Instance.GetObject(Singleton<Tweakables>.Instance.HUDPopup.amountCollectedObject);
            obj.transform.parent = this.transform;
            obj.transform.LocalPRSReset();
            this.amountCollectEffect = obj.GetComponent<HUDResourcesCollected>();
            this.amountCollectEffect.resource = resource;
        }
        
        if (this.amountCollectEffect != null)
        {
            this.amountCollectEffect.amount = amount;
            this.amountCollectEffect.Reset();
        }
    }
    
    /// <summary>
    /// Restores every recorded default sprite, going through the AssetManager when the name decodes
    /// into a type and name, and otherwise setting it directly. Sizes and draw order are then
    /// refreshed, and walls rejoin their neighbours.
    /// </summary>
    public void ResetToDefaults()
    {
        AssetManager am = AssetManager.Instance;

        foreach (var kvp in defaultSpriteState)
        {
            string spriteType, spriteName;
            if (AssetManager.DemodifySpriteName(kvp.Value, out spriteType, out spriteName))
            {
                am.SetSprite(kvp.Key, kvp.Value);
            }
            else
            {
                // set the sprite directly because we couldn't find a matching sprite in an atlas
                kvp.Key.SetSprite(kvp.Value);
            }
        }

        UpdateSpriteSizes();
        UpdateDrawOrder();
        
        if (IsWall)
        {
            this.UpdateWallVisual();
            Singleton<TileMap>.Instance.UpdateWallTilesNearLocation(this.TileMapTempLoc);
        }
    }
    
    /// <summary>
    /// Records the current sprite name of every tk2dBaseSprite below this object, inactive ones
    /// included, and overwrites earlier entries.
    /// </summary>
    public void SetDefaultState()
    {
        tk2dBaseSprite[] sprites = GetComponentsInChildren<tk2dBaseSprite>(true);
        for (int i = 0, ilen = sprites.Length; i < ilen; ++i)
        {
            tk2dBaseSprite sprite = sprites[i];
            if (sprite.CurrentSprite != null)
            {
                defaultSpriteState[sprite] = sprite.CurrentSprite.name;
            }
        }
    }

    /// <summary>
    /// Copies only between buildings with the same template and level. Sprites are matched by their
    /// hierarchy path with the root's own path removed from the front, so two instances with the
    /// same child layout match one to one. Sprites that cannot be matched are logged.
    /// </summary>
    public void CopyDefaultState(Building b)
    {
        if (b.Data.templateId == this.Data.templateId && b.Data.level == this.Data.level)
        {
            Dictionary<tk2dBaseSprite, string> from = b.defaultSpriteState;

            string fromRoot = NGUITools.GetHierarchy(b.gameObject);
            string toRoot = NGUITools.GetHierarchy(this.gameObject);

            Dictionary<string, tk2dBaseSprite> toTable = new Dictionary<string, tk2dBaseSprite>();
            var toSprites = GetComponentsInChildren<tk2dBaseSprite>(true);
            
            for (int i = 0, ilen = toSprites.Length; i < ilen; ++i)
            {
                toTable[NGUITools.GetHierarchy(toSprites[i].gameObject).Remove(0, toRoot.Length)] = toSprites[i];
            }

            foreach (var kvp in from)
            {
                string fromPath = NGUITools.GetHierarchy(kvp.Key.gameObject).Remove(0, fromRoot.Length);
                tk2dBaseSprite foundSprite = null;
                if (toTable.TryGetValue(fromPath, out foundSprite) == true)
                {
                    defaultSpriteState[foundSprite] = kvp.Value;
                }
                else
                {
                    Debug.LogError(string.Format("Can't match sprite {0} in {1}", fromPath, toRoot));
                }
            }
        }
    
    }

    public void SetDefaultState(tk2dBaseSprite sprite, string modname)
    {
        defaultSpriteState[sprite] = modname;
    }

    /// <summary>
    /// Heals at the tweakable rate, or at repairRate times the level's max HP when repairRate is
    /// positive. For example, a rate of 0.05 with 400 HP gives 20 HP per second.
    /// </summary>
    private IEnumerator HealOverTime()
    {
        float startTime      = Time.time;
        float hpPerSecond    = Singleton<Tweakables>.Instance.Gameplay.buildingHealingHPPerSecond;

        if (this.Data.template.repairRate > 0)
        {
            hpPerSecond = this.Data.template.repairRate * this.Data.MaxHPForLevel(this.Data.level);
        }

        int startDamage   = this.Data.damageTaken;

        while (this.Data.damageTaken > 0)
        {
            // The total amount healed since the beginning of this coroutine.
            int totalHealed = Mathf.RoundToInt((Time.time - startTime) * hpPerSecond);
            int remainingDamage = Mathf.Max(0, startDamage - totalHealed);
            
            // The amount healed so far this frame.
            int healedThisFrame = this.Data.damageTaken - remainingDamage;
            
            // Revive is allowed, so a building that starts at zero HP can heal back. The loop ends
            // when damageTaken reaches zero.
            Heal(healedThisFrame, true);
            
            yield return null;
        }

        // Make sure we are reset to the default state when we are done.
        this.ResetToDefaults();
        BuildingAnimator anim = this.GetComponent<BuildingAnimator>();
        if (anim != null && !this.IsWall)
        {
            anim.PlayIdle();
        }

        if (Singleton<BaseBuildingManager>.Exists())
        {
            BaseBuildingManager baseMan = Singleton<BaseBuildingManager>.Instance;
            // Only an operating building is handed back to the base manager once healed.
            if (this.Data.status == BuildingInstance.Status.Operating)
            {
                baseMan.AddBuilding(this.Data);
            }

            baseMan.callToAction.ShowAppropriatePopup(this.Data, true);
        }
        
        // The realm is saved as changed after healing, which requires mRealm to be set.
        mRealm.MarkDirty(this);
    }
    
    /// <summary>
    /// Draws a lightning bolt from the previous entity to the target. When the previous entity is
    /// this building, the bolt starts at its launch point if one exists, otherwise at its sprite.
    /// Units and buildings use their sprite position, and other entities use their tile's world
    /// position.
    /// </summary>
    public void LightningEffect(ICombatEntity previous, ICombatEntity target)
    {
        if (target == null || previous == null)
        {
            return;
        }
        
        Vector3 previousLoc;
        
        if (previous == this as ICombatEntity)
        {
            Transform launchPoint = this.FindLaunchPoint();
            if (launchPoint != null)
            {
                previousLoc = launchPoint.position;
            }
            else
            {
                previousLoc = this.mySprite.transform.position;
            }
        } 
        else if (previous is Unit)
        {
            previousLoc = (previous as Unit).MySprite.transform.position;
        }
        else if (previous is Building)
        {
            previousLoc = ((previous as Building).MySprite.transform.position);
        }
        else
        {
            previousLoc = Singleton<TileMap>.Instance.GetWorldPosFromTileLoc(previous.GetTileMapBaseLoc());
        }
            
        Vector3 targetLoc;
        if (target is Unit)
        {
            targetLoc = (target as Unit).MySprite.transform.position;
        }
        else if (target is Building)
        {
            targetLoc = ((target as Building).MySprite.transform.position);
        }
        else
        {
            targetLoc = Singleton<TileMap>.Instance.GetWorldPosFromTileLoc(target.GetTileMapBaseLoc());
        }

        Vector3 middleLoc = (targetLoc + previousLoc) / 2f;

        GameObject effect = Singleton<ObjectManager>.Instance.GetObject(this.LightningAttackEffectName);
        effect.transform.position = middleLoc;
        // The effect is centred between both ends with its right axis pointing at the target. Its
        // x scale is 0.25 times the distance, so a distance of 8 gives a scale of 2.
        effect.transform.right = (targetLoc - middleLoc).normalized;
        
        float distance = (targetLoc - previousLoc).magnitude;
        effect.transform.localScale = new Vector3(this.LightningAttackEffectScaleFactor * distance, .8f, 1);
    }

    /// <summary>
    /// Stops healing and, in the realm builder, removes the building from the bar. Buffs that
    /// upgrade units or speed up workers are made permanent on the buildings they affect, with
    /// train jobs taking priority. The building is then deselected, removed from the map, returned
    /// to the pool, cleared of workers, and finally removed from the active realm.
    /// </summary>
    public void RemoveBuilding()
    {
        this.StopHealOverTime();
        
        if (Singleton<GameManager>.Exists() && Singleton<GameManager>.Instance.IsInRealmBuilderMode && Singleton<GUIRealmBuilderBar>.Exists())
        {
            Singleton<GUIRealmBuilderBar>.Instance.CompletelyRemoveBuilding(Data);
        }

        GameData.BuildingLevelAttributes attrs = this.Data.template.GetAttrsByLevel(this.Data.level);
        if (attrs.BuffType == GameData.BuffBuildingType.UNIT_UPGRADE || attrs.BuffType == GameData.BuffBuildingType.WORKER_SPEED)
        {
            GameData.TrainJob job;
            GarleVel.Realm.Realm realm = Singleton<GameManager>.Instance.CurrentRealm;
            ELNERO_List<BuildingInstance> list = realm.BuffBuildingManager.GetBuffedBuildings(this);
            for (int i = 0; i < list.Count; i++)
            {
                BuildingInstance b = list[i];
                job = b.upgradeJob as TrainJob;
                if (job != null)
                {
                    job.ApplyBuffPermanently(realm.BuffBuildingManager.FindBuff(this.Data));
                }
                else if (attrs.BuffType == GameData.BuffBuildingType.WORKER_SPEED)
                {
                    b.ApplyBuffPermanently(realm.BuffBuildingManager.FindBuff(this.Data));
                }
            }
        }

        Singleton<GUIManager>.Instance.DeselectBuildings();
        Singleton<TileMap>.Instance.RemoveTileItemFromLocation(this);
        Singleton<ObjectManager>.Instance.ReturnObject(this.gameObject, false);
        Singleton<BaseBuildingManager>.Instance.constructor.RemoveWorkersFromBuilding(this.Data);
        PlayerDataManager.Instance.GetActiveRealm().BuildingManager.RemoveBuilding(this.Data);
    }

    private void Update()
    {
        // A temporary building removes itself once server time passes its removal time while
        // operating, except during an attack battle or a replay video.
        if (Data.IsTemporary() && Singleton<GameManager>.Instance.CurrentState != GameStates.tilemap_battle_attack && 
            Singleton<GameManager>.Instance.CurrentState != GameStates.tilemap_replay_video &&
            ServerTime.ServerNow > Data.removeAtTime && Data.status == BuildingInstance.Status.Operating)
        {
            RemoveBuilding();
        }
    }

    /// <summary>
    /// How many facing directions a building's art supports, with None meaning it does not rotate.
    /// </summary>
    public enum RotateType
    {
        None,
        FourWay,
        SixWay,
        EightWay,
        SixteenWay,
    }

    /// <summary>
    /// Pairs a pixel offset with a building level, which defaults to 1, as used by
    /// PixelOffsetOverrides.
    /// </summary>
    [System.Serializable]
    public class PixelOverride
    {
        public Vector2 offset;
        public int level = 1;
    }
}
