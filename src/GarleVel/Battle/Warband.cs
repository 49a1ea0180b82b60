/*
 * Groups units into a squad that deploys as a block, takes orders and hands each order on from one
 * member to the next. IssueOrder gives an order to the lead unit only. When a member finishes
 * planning, the OnPlanningComplete listener callback copies the order to the next eligible member.
 * Before that copy it reserves the planned destination tiles in this warband's node maps, or it
 * passes the lead's actions straight to units that share a pathing group set during Deploy. Hits,
 * deaths and destroyed targets arrive through the other ICombatEntityListener callbacks and can
 * retarget the squad or reissue its order. Sub-warbands mirror selection, deployment and orders.
 * The reticle, sight radius, icon and path nodes are pooled objects that are handed back on
 * ClearAll or when no living members remain.
 */
using System;
using System.Collections.Generic;
using GarleVel.Battle;
using GarleVel.Utils;
using UnityEngine;

namespace GarleVel.Battle {
    /// <summary>
    /// AddToWarband(Unit) registers this warband as a listener on the unit, so the callbacks below
    /// run for combat events of its members.
    /// </summary>
    public class Warband : ICombatEntityListener {

        /// <summary>
        /// Creates no members list, id or team. The visual path lists are allocated only when realm
        /// units are hidden and the game is in a tilemap battle attack or defend state.
        /// </summary>
        public Warband() {
            IsSelected = false;

            // Outside these conditions the visual path lists stay null, and the code below that
            // touches them checks for null first.
            if (QualityManager.ShouldShowRealmUnits() == false) {
                if (Singleton<GameManager>.Instance.CurrentState == GameData.GameStates.tilemap_battle_attack ||
                    Singleton<GameManager>.Instance.CurrentState == GameData.GameStates.tilemap_battle_defend) {
                    // Capacity is one above BattleAttackInputStateController.MAX_VISUAL_PATH_NODES
                    // for both the position list and the node list.
                    visualPathNodePositions =
                        new ELNERO_List<Vector3>(BattleAttackInputStateController.MAX_VISUAL_PATH_NODES + 1);
                    visualPathNodes =
                        new ELNERO_List<PathNodeReturnToPool>(BattleAttackInputStateController.MAX_VISUAL_PATH_NODES + 1);
                }
            }
        }

        /// <summary>
        /// Sets up an empty members list and the flags given. Warbands built from a bastion never
        /// allocate visual path lists; others follow the same quality and game-state test as the
        /// parameterless constructor.
        /// </summary>
        public Warband(string wId, string wName, GameData.Team wTeam, string icon, bool virtualWarband = false,
            bool isGenerated = false, bool isBastion = false) {
            this.members = new ELNERO_List<Unit>();
            this.warbandId = wId;
            this.name = wName;
            this.team = wTeam;
            this.deployed = false;
            this.IsVirtualWarband = virtualWarband;
            this.IsSelected = false;
            this.IsGenerated = isGenerated;
            this.IsFromBastion = isBastion;

            this.Icon = icon;
            if (this.IsFromBastion == false) {
                if (QualityManager.ShouldShowRealmUnits() == false) {
                    if (Singleton<GameManager>.Instance.CurrentState == GameData.GameStates.tilemap_battle_attack ||
                        Singleton<GameManager>.Instance.CurrentState == GameData.GameStates.tilemap_battle_defend) {
                        visualPathNodePositions =
                            new ELNERO_List<Vector3>(BattleAttackInputStateController.MAX_VISUAL_PATH_NODES + 1);
                        visualPathNodes =
                            new ELNERO_List<PathNodeReturnToPool>(BattleAttackInputStateController.MAX_VISUAL_PATH_NODES +
                                                               1);
                    }
                }
            }
        }

        /// <summary>
        /// Starts as the constructor argument, but AddToWarband replaces it with the team of the
        /// first unit added.
        /// </summary>
        public GameData.Team team { get; private set; }

        public string warbandId;
        public string name;
        public ELNERO_List<Unit> members { get; private set; }
        /// <summary>
        /// Backing field for LeadUnit. Use the property so the leader flag on units and the icon
        /// placement stay in step.
        /// </summary>
        private Unit _lead = null;

        public bool enableTargeting = true;

        /// <summary>
        /// The setter clears the leader flag on the old lead and sets it on the new one, then moves
        /// the warband icon onto it. Assigning null clears the old lead and leaves the icon where
        /// it is.
        /// </summary>
        public Unit LeadUnit {
            get { return _lead; }
            set {
                if (_lead != null) {
                    _lead.SetAsLeader(false);
                }

                _lead = value;
                if (value != null) {
                    value.SetAsLeader(true);
                    MoveWbIconToLeader();
                }
            }
        }

        /// <summary>
        /// True when no BattleManager singleton exists. OnHit and OnTargetDestroyed use this to
        /// skip their reactions, and OnHit relies on it before calling BattleManager.Instance.
        /// </summary>
        private bool IsInReplayMode {
            get {
                if (Singleton<BattleManager>.Exists()) {
                    return false;
                }
                else {
                    return true;
                }
            }


        }

        /// <summary>
        /// Pool name passed to ObjectManager.GetObject in ShowVisualPathNodesForDrawing.
        /// </summary>
        private const string warbandPathingNodePrefabName = "PathNode";
        public Order currentOrder = null;
        /// <summary>
        /// Index into members of the unit that last got the current order during hand-down.
        /// IssueOrder resets it to 0 and OnPlanningComplete moves it forward.
        /// </summary>
        private int orderPlanningIndex = 0;
        /// <summary>
        /// Counts consecutive matching units. Deploy uses it to size pathing groups, and
        /// OnPlanningComplete uses it as the member number passed into PassActionsDownForGroup.
        /// </summary>
        private int orderPlanningGroupCount = 0;
        /// <summary>
        /// Deploy uses it as the next group id to hand out. During hand-down it holds the group id
        /// of the unit most recently picked.
        /// </summary>
        private int orderPlanningCurrentGroupId = 0;
        /// <summary>
        /// When false, Deploy assigns no group ids and OnPlanningComplete plans every member on its
        /// own.
        /// </summary>
        private bool useOrderGroupedPlanning = true;
        /// <summary>
        /// Grouping applies only while GetNumMembers (living members, sub-warbands included) is at
        /// least this value.
        /// </summary>
        private int orderPlanningMinWBSize = 10;
        /// <summary>
        /// Units whose Data.storageCost is above this value are never put into a pathing group.
        /// </summary>
        private int orderPlanningMaxStorageSize = 3;
        /// <summary>
        /// A run of matching units is split into a new group id once the match count reaches this
        /// value, so with the default of 4 each group holds at most four units.
        /// </summary>
        private int orderPlanningGroupMax = 4;
        /// <summary>
        /// Per-warband pathfinding grids. OnPlanningComplete writes reservations into them and
        /// ResetNodeMaps removes those reservations. Both methods check the maps for null.
        /// </summary>
        public PathGridNode[,] nodeGroundMap = null;
        public PathGridNode[,] nodeAirMap = null;
        /// <summary>
        /// The actions the lead unit planned for the current order. Copied orders get this same
        /// list object as their HintActions, so later members reuse the lead's plan.
        /// </summary>
        public ELNERO_List<BattleAction> hintActions = new ELNERO_List<BattleAction>();


        /// <summary>
        /// Grid tiles reserved as final move destinations during hand-down, each with the units
        /// reserved there. ResetNodeMaps uses this dictionary to undo exactly those node-map
        /// entries.
        /// </summary>
        private IDictionary<Vector2, TileItemContainer> toBeOccupiedGroundTiles =
            new Dictionary<Vector2, TileItemContainer>(Vector2Comparer.Comparer);

        private IDictionary<Vector2, TileItemContainer> toBeOccupiedAirTiles =
            new Dictionary<Vector2, TileItemContainer>(Vector2Comparer.Comparer);

        public IDictionary<Vector2, TileItemContainer> ToBeOccupiedGroundTiles {
            get { return toBeOccupiedGroundTiles; }
        }

        public IDictionary<Vector2, TileItemContainer> ToBeOccupiedAirTiles {
            get { return toBeOccupiedAirTiles; }
        }

        /// <summary>
        /// Time of the last order handed out. The stagger delay in OnPlanningComplete is measured
        /// from it.
        /// </summary>
        private float orderDelayLastTime = 0f;
        /// <summary>
        /// Clamp bounds for the stagger delay. Both are 0.1, so every delay comes out as 0.1
        /// seconds.
        /// </summary>
        private float minOrderDelayBetweenUnits = 0.1f;
        private float maxOrderDelayBetweenUnits = 0.1f;
        /// <summary>
        /// Set by Deploy before placement starts and cleared by Redeploy. IsDeployed reads it only
        /// for warbands that are not virtual.
        /// </summary>
        private bool deployed = false;
        private float deployedTime = 0f;
        private GameObject targetReticle = null;
        private GameObject sightRadius = null;
        private UnitSightRadius sightRadiusScript = null;

        /// <summary>
        /// Child warbands that receive copies of selection, orders and deployment. Adding one marks
        /// this warband virtual.
        /// </summary>
        private ELNERO_List<Warband> subWarbands = new ELNERO_List<Warband>();

        /// <summary>
        /// Tile distance within which a destroyed wall counts as the wall another warband's plan
        /// attacks, which triggers a replan in OnTargetDestroyed.
        /// </summary>
        private int wallReissueOrderClosenessRange = 10;

        public float DeployedTime {
            get { return deployedTime; }
        }

        public bool IsVirtualWarband { get; private set; }
        public bool IsSelected { get; private set; }

        public UnitSightRadius SightRadiusScript {
            get { return sightRadiusScript; }
        }

        public bool showDebugSightRadius = false;

        /// <summary>
        /// Stays true while OnHit is running, so an OnHit raised while it is issuing an order
        /// returns at once.
        /// </summary>
        private bool isHitThinking = false;

        private float lastChaseUnitOrderReIssueTime = -1f;
        private float minDelayBetweenChaseUnitReIssue = 2f;

        /// <summary>
        /// SearchForTarget runs a fresh BattleManager search at most once per
        /// maxSecondsBetweenTargetSearch (1 second).
        /// </summary>
        private float lastTargetSearch = 0f;
        private float maxSecondsBetweenTargetSearch = 1f;

        /// <summary>
        /// Warband of the unit targeted by the current attack order. IssueOrder sets it, and it is
        /// cleared when that warband has no living members left.
        /// </summary>
        public Warband targetAttackingWarband = null;

        public float LastChaseUnitOrderReIssueTime {
            get { return lastChaseUnitOrderReIssueTime; }
            set { lastChaseUnitOrderReIssueTime = value; }
        }

        public float MinDelayBetweenChaseUnitReIssue {
            get { return minDelayBetweenChaseUnitReIssue; }
        }

        /// <summary>
        /// Reading this has a side effect: when the target warband has no living members
        /// (sub-warbands included), the reference is cleared and 0 is returned.
        /// </summary>
        public int TargetAttackingWarbandMemCount {
            get {
                if (targetAttackingWarband != null) {
                    int memNum = targetAttackingWarband.GetNumMembers();
                    if (memNum == 0) {
                        targetAttackingWarband = null;
                    }
                    return memNum;
                }
                else {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Warband is used when spawning for enemy defense, target of attack/skirmish for player
        /// </summary>
        public bool IsGenerated { get; private set; }

        /// <summary>
        /// Warband is generated from Player's Bastion
        /// </summary>
        public bool IsFromBastion { get; private set; }

        /// <summary>
        /// Card in the GUI for this warband. The code here only stores it for others to read.
        /// </summary>
        private GUIUnitCard guiWarbandButton = null;

        public GUIUnitCard GuiWarbandButton {
            get { return guiWarbandButton; }
            set { guiWarbandButton = value; }
        }

        /// <summary>
        /// World positions of the drawn or planned path. Entry i matches visualPathNodes[i] through
        /// the node's nodePosIndex when both lists are allocated.
        /// </summary>
        private ELNERO_List<Vector3> visualPathNodePositions = null;

        public ELNERO_List<Vector3> VisualPathNodePositions {
            get { return visualPathNodePositions; }
        }

        private ELNERO_List<PathNodeReturnToPool> visualPathNodes = null;

        public ELNERO_List<PathNodeReturnToPool> VisualPathNodes {
            get { return visualPathNodes; }
        }

        /// <summary>
        /// Public draw position, not read or written by the methods here.
        /// </summary>
        public Vector3 currentVisualPathDrawPos = Vector3.zero;

        /// <summary>
        /// The member whose planning result the normal hand-down waits for. OnPlanningComplete
        /// ignores results from other units unless the order is in pass-down-chain mode.
        /// </summary>
        private ICombatEntity lastUnitSentOrder = null;

        public string Icon = string.Empty;

        public ELNERO_Sprite warbandIcon = null;
        public string WarbandIconPrefabName = "WarbandIcon";

        /// <summary>
        /// Index in visualPathNodes of the node currently moving along the drawn path. -1 means
        /// none, and the fade methods reset it to -1.
        /// </summary>
        public int lastMovingVisualPathNodeIndex = -1;

        private const float warbandIconOffset = 0.4f;

        /// <summary>
        /// Set once the icon has been taken from the pool, so SetupWbIcon runs its setup once.
        /// </summary>
        private bool wbIconIsSetup = false;

        /// <summary>
        /// Takes the icon from the pool only for player warbands that are neither generated nor
        /// from a bastion, whose lead has no "worker" tag, and whose Icon is not an icon sprite
        /// name. It needs a non-null LeadUnit, which MoveWbIconToLeader checks before calling it.
        /// </summary>
        private void SetupWbIcon() {
            if ((wbIconIsSetup == false) && (team == GameData.Team.Player) && (IsGenerated == false) &&
                (IsFromBastion == false) && (LeadUnit.HasTag("worker") == false) &&
                (WarbandIconPrefabName != string.Empty) && (GameData.IconMappings.IsIconSpriteName(Icon) == false)) {
                GameObject warbandIconObj = Singleton<ObjectManager>.Instance.GetObject(WarbandIconPrefabName);
                warbandIcon = warbandIconObj.GetComponentInChildren<ELNERO_Sprite>();
                wbIconIsSetup = true;
                // wbIconIsSetup is already true here, so this call positions the icon without
                // coming back into SetupWbIcon.
                MoveWbIconToLeader();

                // The doubled scale is applied after positioning. Later calls to
                // MoveWbIconToLeader change its position but do not double the scale again.
                warbandIcon.Scale = warbandIcon.Scale * 2f;
            }
        }

        /// <summary>
        /// Parents the icon to the lead and places it above the lead sprite. The sprite centre is
        /// raised by half the scaled sprite height, then by half the icon height. Example: sprite
        /// height 1 at scale y 2 puts the icon base 1 unit above the sprite centre.
        /// </summary>
        public void MoveWbIconToLeader() {
            if (LeadUnit == null) {
                return;
            }

            if (wbIconIsSetup == false) {
                SetupWbIcon();
            }

            if (warbandIcon == null) {
                return;
            }

            // Falls back to the component transform when the unit has no cached MyTransform.
            Transform parent = LeadUnit.MyTransform;
            if (parent == null) {
                parent = LeadUnit.transform;
            }

            warbandIcon.transform.parent = parent;
            warbandIcon.transform.position = LeadUnit.MySpriteTransform.position +
                                             Vector3.up * ((LeadUnit.MySprite.GetBounds().size.y *
                                                            LeadUnit.MySprite.Scale.y) / 2f);
            // Restores full alpha in case the pooled icon was faded when it was returned.
            warbandIcon.color = new Color(warbandIcon.color.r, warbandIcon.color.g, warbandIcon.color.b, 1f);
            // Sets the sprite before the second offset, because that offset uses the icon's own
            // bounds.
            warbandIcon.SetSprite(Icon);
            warbandIcon.transform.position +=
                Vector3.up * (warbandIcon.GetBounds().size.y / 2f);
        }

        private bool isNodeMapInit = false;

        /// <summary>
        /// Builds nodeGroundMap once, when the first member is added. In the usual case it is a
        /// reference copy of the pathfinder's GroundMap, so its nodes are the same objects and
        /// occupancy written through it is seen by the shared grid.
        /// </summary>
        private void InitNodeMaps() {
            if (isNodeMapInit == true) {
                return;
            }

            nodeGroundMap = new PathGridNode[Singleton<PathFinder2D>.Instance.GroundMap.GetLength(0),
                Singleton<PathFinder2D>.Instance.GroundMap.GetLength(1)];

            // The lead decides the map layout. A lead that is in ranged defense mode gets a map
            // fenced around its bastion, and later lead changes do not rebuild it.
            if ((LeadUnit == null) || (LeadUnit.IsUnitInRangedDefenseMode == false)) {
                Array.Copy(Singleton<PathFinder2D>.Instance.GroundMap, nodeGroundMap, nodeGroundMap.Length);
            }
            else {
                // The bastion base location is shifted by half its footprint to get a centre.
                // Example: defense range 3 makes unitRange 5; a 4x4 bastion at (20,30) gives
                // centre (18,28) and a search box of x 13..23 and y 23..33, clamped to the grid.
                int unitRange = LeadUnit.UnitDefenseModeRange + 2;
                Vector2 bastionLoc = LeadUnit.defenseBastion.GetTileMapBaseLoc();
                bastionLoc.x = bastionLoc.x - (LeadUnit.defenseBastion.TileBaseSizeX / 2);
                bastionLoc.y = bastionLoc.y - (LeadUnit.defenseBastion.TileBaseSizeY / 2);

                int minX = (int) bastionLoc.x - unitRange;
                if (minX < 0) {
                    minX = 0;
                }

                int maxX = (int) bastionLoc.x + unitRange;
                if (maxX > (Singleton<PathFinder2D>.Instance.GroundMap.GetLength(0) - 1)) {
                    maxX = Singleton<PathFinder2D>.Instance.GroundMap.GetLength(0) - 1;
                }

                int minY = (int) bastionLoc.y - unitRange;
                if (minY < 0) {
                    minY = 0;
                }

                int maxY = (int) bastionLoc.y + unitRange;
                int stepsAway = 0;
                if (maxY > (Singleton<PathFinder2D>.Instance.GroundMap.GetLength(1) - 1)) {
                    maxY = Singleton<PathFinder2D>.Instance.GroundMap.GetLength(1) - 1;
                }

                Vector2 otherUnitBaseLoc;
                bool alreadySet = false;
                PathGridNode otherNode = null;
                // The whole grid is visited so that cells outside the box are also filled; the box
                // check only saves distance calls for cells that cannot qualify.
                for (int i = 0; i < Singleton<PathFinder2D>.Instance.GroundMap.GetLength(0); i++) {
                    for (int j = 0; j < Singleton<PathFinder2D>.Instance.GroundMap.GetLength(1); j++) {
                        alreadySet = false;

                        if ((i >= minX) && (i <= maxX) && (j >= minY) && (j <= maxY)) {
                            otherNode = Singleton<PathFinder2D>.Instance.GroundMap[i, j];
                            otherUnitBaseLoc = new Vector2(otherNode.x, otherNode.y);
                            stepsAway = GarleVel.Utils.TileMapUtils.DistanceTileBased(bastionLoc, otherUnitBaseLoc);
                            // A cell keeps its shared pathfinder node when its tile distance minus
                            // one is within unitRange. With unitRange 5 that means a distance of 6
                            // or less.
                            if (stepsAway - 1 <= unitRange) {
                                nodeGroundMap[i, j] = otherNode;
                                alreadySet = true;
                            }
                        }

                        if (alreadySet == false) {
                            // Other cells get a new node with the same coordinates and ID, marked
                            // fully blocking, so units in defense mode cannot path away from the
                            // bastion.
                            otherNode = new PathGridNode(i, j, Singleton<PathFinder2D>.Instance.GroundMap[i, j].xCoord,
                                Singleton<PathFinder2D>.Instance.GroundMap[i, j].yCoord,
                                Singleton<PathFinder2D>.Instance.GroundMap[i, j].zCoord,
                                Singleton<PathFinder2D>.Instance.GroundMap[i, j].ID,
                                null, null);
                            otherNode.isFullyBlockingPathNode = true;
                            nodeGroundMap[i, j] = otherNode;
                        }
                    }
                }
            }

            isNodeMapInit = true;
        }

        /// <summary>
        /// Selects living members, passing the current ShowSelectionPingAnim, and shows the reticle
        /// and debug radius. Sub-warbands are selected recursively. The ping flag is cleared
        /// afterwards, so a ping plays on one selection only.
        /// </summary>
        public void Select() {
            IsSelected = true;
            if (targetReticle != null) {
                targetReticle.SetActive(true);
            }

            Unit unit = null;
            int count;
            for (count = 0; count < members.Count; ++count) {
                unit = members[count];
                if (unit.IsAlive() == true) {
                    unit.SelectUnit(ShowSelectionPingAnim);
                }
            }

            ShowDebugSightRadius();

            Warband subwarband = null;
            for (int i = 0; i < subWarbands.Count; i++) {
                subwarband = subWarbands[i];
                subwarband.Select();
            }

            ShowSelectionPingAnim = false;
        }

        /// <summary>
        /// Clears the ping flag first, then deselects living members and recurses into
        /// sub-warbands. Dead members keep whatever selection state they had.
        /// </summary>
        public void Unselect() {
            IsSelected = false;
            if (targetReticle != null) {
                this.targetReticle.SetActive(false);
            }

            ShowSelectionPingAnim = false;
            Unit unit = null;
            int count;
            for (count = 0; count < members.Count; ++count) {
                unit = members[count];
                if (unit.IsAlive() == true) {
                    unit.DeselectUnit();
                }
            }

            Warband subwarband = null;
            for (int i = 0; i < subWarbands.Count; i++) {
                subwarband = subWarbands[i];
                subwarband.Unselect();
            }
        }

        /// <summary>
        /// Takes a sight-radius reticle from the HUD pool once per warband, and only once the
        /// warband is deployed, alive and not virtual. Deploy calls it after placing units.
        /// </summary>
        public void AddSightRadius() {
            if (IsDeployed() == false ||
                IsWarbandAlive() == false ||
                this.IsVirtualWarband == true || sightRadius != null) {
                return;
            }

            sightRadius = Singleton<HUDManager>.Instance.GetReticleInstance(HUDManager.ReticleType.DebugSightRadius);
            sightRadius.SetActive(true);
            sightRadiusScript = sightRadius.GetComponent<UnitSightRadius>();
            if (sightRadiusScript != null) {
                sightRadiusScript.Init(this);
            }

            ShowDebugSightRadius();
        }

        /// <summary>
        /// Hides the radius when the debug flag is off or no reticle exists. Otherwise it scales
        /// the first child sprite by the lead's sight radius divided by 5 with integer division, so
        /// radius 12 gives scale 2.
        /// </summary>
        public void ShowDebugSightRadius() {
            if (showDebugSightRadius == false || sightRadius == null) {
                if (sightRadiusScript != null) {
                    sightRadiusScript.ShowDebugRadius(false);
                }

                return;
            }

            ELNERO_Sprite[] sprites = null;
            sprites = sightRadius.GetComponentsInChildren<ELNERO_Sprite>(true);
            if (sprites.Length <= 0) {
                return;
            }

            ELNERO_Sprite sprite = sprites[0];
            // Places the sprite three sorting orders above the tile map's minimum.
            sprite.SortingOrder = Singleton<TileMap>.Instance.MinSortingOrder + 3;
            //This is weird, but we can't double scale a tmgsprite we have to just use the set rad numbers
            int radx = LeadUnit.getSightRadius();
            int rady = LeadUnit.getSightRadius();
            sprite.SetScale(new Vector3(radx / 5, rady / 5, 1));

            if (sightRadiusScript != null) {
                sightRadiusScript.ShowDebugRadius(true);
            }
        }

        /// <summary>
        /// Has two paths. Within a second of the last search, or while the targeted warband still
        /// has living members, it re-attacks that warband's lead or drops the target. Otherwise it
        /// asks BattleManager for a new target and attacks it.
        /// </summary>
        public void SearchForTarget() {
            if (Time.time - lastTargetSearch <= maxSecondsBetweenTargetSearch || TargetAttackingWarbandMemCount > 0) {
                // The member count is read again because the first read may have cleared
                // targetAttackingWarband. A positive count guarantees the reference is still set.
                if (TargetAttackingWarbandMemCount > 0 && targetAttackingWarband.LeadUnit != null) {
                    bool okayToAttack = true;

                    // A lead in ranged defense mode attacks only when the target threatens its
                    // area. If the target lead's next action is a move, the target must have some
                    // tile on that path within targeting range; otherwise its current tile must be
                    // in range.
                    if (LeadUnit.AiSystem != null && LeadUnit.IsUnitInRangedDefenseMode) {
                        if (targetAttackingWarband.LeadUnit.AiSystem != null &&
                            targetAttackingWarband.LeadUnit.AiSystem.ActionQueue != null &&
                            targetAttackingWarband.LeadUnit.AiSystem.ActionQueue.Count > 0 &&
                            (targetAttackingWarband.LeadUnit.AiSystem.ActionQueue.First.Value is MoveAction)) {
                            // Multi-tile units are checked along BiggerTilePath and single-tile
                            // units along SmallerTilePath.
                            ELNERO_List<Vector3> movingTilePath =
                                targetAttackingWarband.LeadUnit.IsSingleTileFootprint == false
                                    ? (targetAttackingWarband.LeadUnit.AiSystem.ActionQueue.First.Value as MoveAction)
                                    .BiggerTilePath
                                    : (targetAttackingWarband.LeadUnit.AiSystem.ActionQueue.First.Value as MoveAction)
                                    .SmallerTilePath;
                            bool movingTowardsMe = false;
                            for (int i = 0; i < movingTilePath.Count; ++i) {
                                if (LeadUnit.AiSystem.IsBastionDefensiveUnitWithinTargetingRangeOfTile(
                                    Singleton<TileMap>.Instance.GetBuildingTileLocationFromWorldPos(movingTilePath[i]),
                                    false)) {
                                    movingTowardsMe = true;
                                    break;
                                }
                            }

                            okayToAttack = movingTowardsMe;
                        }
                        else if (!LeadUnit.AiSystem.IsBastionDefensiveUnitWithinTargetingRangeOfTile(
                            targetAttackingWarband.LeadUnit.GetTileMapBaseLoc(), false)) {
                            okayToAttack = false;
                        }
                    }

                    if (okayToAttack == true) {
                        Order order = OrderFactory.CreateAttackOrder(
                            Target.CreateForCombatEntity(targetAttackingWarband.LeadUnit), LeadUnit);
                        IssueOrder(order);
                    }
                    else {
                        // When the target is out of reach, the lead's current order is cancelled,
                        // every member's AI queue is cleared and the target warband is forgotten.
                        LeadUnit.AiSystem.CancelOrder(currentOrder);
                        for (int i = 0; i < members.Count; ++i) {
                            if (members[i] != null && members[i].AiSystem != null) {
                                members[i].AiSystem.CancelAll();
                            }
                        }

                        targetAttackingWarband = null;
                    }
                }

                return;
            }


            Target target = null;

            // The timestamp is recorded before searching, so the one-second throttle holds even
            // when no target is found.
            lastTargetSearch = Time.time;

            if (Singleton<BattleManager>.Exists()) {
                target = Singleton<BattleManager>.Instance.FindTarget(LeadUnit, this);
                if (target != null && target.IsCombatEntity()) {
                    Order order = OrderFactory.CreateAttackOrder(target, LeadUnit);
                    IssueOrder(order);
                }
            }
        }

        /// <summary>
        /// Main way orders enter the warband, and only the lead receives the order here. Other
        /// members get copies one by one from OnPlanningComplete. Calls are ignored when the
        /// warband is not deployed, has no living members, or the order is null.
        /// </summary>
        public void IssueOrder(Order order, bool skipOverrideOfActiveWarband = false) {
            if (IsDeployed() == false || IsWarbandAlive() == false || order == null) {
                return;
            }

            // When FUXManager waits for an item-targeted event and this attack order targets that
            // item, it is told before the order proceeds.
            if (Singleton<FUXManager>.Exists() == true && Singleton<FUXManager>.Instance.FUX_TriggerItemTargetedEvent &&
                Singleton<FUXManager>.Instance.FUX_itemTargeted != null && order != null && order is AttackOrder &&
                ((AttackOrder) order).target != null && ((AttackOrder) order).target.GetEntity() != null &&
                ((AttackOrder) order).target.GetEntity() == Singleton<FUXManager>.Instance.FUX_itemTargeted) {
                Singleton<FUXManager>.Instance.OnItemTargeted(this, null);
            }

            // Virtual warbands show no reticle of their own. For an attack on a living entity, the
            // reticle is taken from the pool on first use, placed on the target, shown only while
            // selected and parented to the target so it follows it.
            if (IsVirtualWarband == false) {
                AttackOrder attackOrder = order as AttackOrder;
                if (attackOrder != null && attackOrder.target.GetEntity().IsAlive()) {
                    if (targetReticle == null) {
                        targetReticle =
                            Singleton<HUDManager>.Instance.GetReticleInstance(HUDManager.ReticleType.WarbandTargetRed);
                    }

                    targetReticle.transform.position = attackOrder.target.GetEntity().GetGameObject().transform.position;
                    targetReticle.SetActive(IsSelected);

                    // The DestroyWarbandReticleOnDeath component is added to the pooled reticle
                    // once and reused, with its target and warband updated for each order.
                    DestroyWarbandReticleOnDeath deathScript =
                        targetReticle.GetComponent<DestroyWarbandReticleOnDeath>();

                    if (!deathScript) {
                        deathScript = targetReticle.gameObject.AddComponent<DestroyWarbandReticleOnDeath>();
                    }

                    deathScript.target = attackOrder.target.GetEntity();
                    deathScript.warband = this;
                    targetReticle.transform.parent = attackOrder.target.GetEntity().GetGameObject().transform;

                    TileItem otherTileItem = attackOrder.target.GetEntity() as TileItem;
                    if (otherTileItem != null) {
                        int tileSizeX = otherTileItem.TileBaseSizeX;
                        int tileSizeY = otherTileItem.TileBaseSizeY;

                        // Building footprints are divided by buildingGridSnapSize before scaling
                        // the reticle. Example: a 4x4 building with snap size 2 gives scale 2x2,
                        // while a 2x1 unit gives 2x1.
                        if (attackOrder.target.GetEntity() is Building) {
                            tileSizeX /= Singleton<TileMap>.Instance.buildingGridSnapSize;
                            tileSizeY /= Singleton<TileMap>.Instance.buildingGridSnapSize;
                        }

                        targetReticle.transform.localScale = new Vector3(tileSizeX, tileSizeY, 1);
                    }
                }
                else if (targetReticle != null) {
                    ClearReticle();
                }
            }

            // Reservations from the previous order are removed before new planning starts, so they
            // do not block the new paths.
            ResetNodeMaps();

            Warband subwarband = null;
            for (int i = 0; i < subWarbands.Count; i++) {
                subwarband = subWarbands[i];
                // Each sub-warband gets its own copy aimed at its lead. A null copy is skipped.
                Order suborder = OrderFactory.CopyOrder(order, subwarband.LeadUnit, false);
                if (suborder != null) {
                    subwarband.IssueOrder(suborder, skipOverrideOfActiveWarband);
                }
            }

            // Reissues from OnTargetDestroyed pass true, so members keep following whichever
            // warband they currently belong to.
            if (skipOverrideOfActiveWarband == false) {
                Unit memUnit = null;
                for (int i = 0; i < members.Count; i++) {
                    memUnit = members[i];
                    memUnit.ActiveWarband = this;
                }
            }

            // A dead or missing lead is replaced by the first living member. When none is alive,
            // no order is given and the planning state is left as it was.
            if (LeadUnit == null || LeadUnit.IsAlive() == false) {
                if (members.Count > 0) {
                    Unit curUnit = null;
                    for (int i = 0; i < members.Count; i++) {
                        curUnit = members[i];
                        if (curUnit.IsAlive() == true) {
                            LeadUnit = curUnit;
                            break;
                        }
                    }
                }
            }

            if (LeadUnit != null) {
                // Hand-down restarts from member 0 with fresh grouping counters, and the lead
                // becomes the unit whose planning result is awaited.
                orderPlanningIndex = 0;
                orderPlanningGroupCount = 0;
                orderPlanningCurrentGroupId = 0;
                currentOrder = order;
                lastUnitSentOrder = LeadUnit;
                orderDelayLastTime = Time.time;

                LeadUnit.AddOrder(currentOrder);

                // Only attacks on units record a target warband. Other orders clear it.
                if (currentOrder != null && currentOrder is AttackOrder &&
                    ((AttackOrder) currentOrder).target.GetEntity() is Unit) {
                    targetAttackingWarband = ((Unit) ((AttackOrder) currentOrder).target.GetEntity()).ActiveWarband;
                }
                else {
                    targetAttackingWarband = null;
                }

                EnableUnitHoldMode(true);
                // Voice plays only for fresh player orders. It uses the lead's own order voice
                // group if it has one, otherwise the default for its faction.
                if (currentOrder != null && currentOrder.OrderFromPlayer && !currentOrder.OrderIsReIssued) {
                    string voToUse;
                    if (string.IsNullOrEmpty(LeadUnit.unitOrderVOGroup) == false) {
                        voToUse = LeadUnit.unitOrderVOGroup;
                    }
                    else {
                        voToUse = Singleton<Tweakables>.Instance.Audio
                            .GetDefaultOrderVOForFaction(LeadUnit.Data.template.faction);
                    }

                    SoundManager.PlaySoundAndForget(voToUse);
                }
            }
        }

        /// <summary>
        /// Removes the death-watch component before returning the reticle to the pool, so a
        /// recycled reticle does not keep tracking the old target.
        /// </summary>
        public void ClearReticle() {
            if (!targetReticle) {
                return;
            }

            if (targetReticle.GetComponent<DestroyWarbandReticleOnDeath>()) {
                UnityEngine.Object.Destroy(targetReticle.GetComponent<DestroyWarbandReticleOnDeath>());
            }

            Singleton<ObjectManager>.Instance.ReturnObject(targetReticle);
            targetReticle = null;
        }

        public bool ShowSelectionPingAnim = false;

        /// <summary>
        /// Undoes reservations by removing each unit recorded in toBeOccupied from the matching
        /// node's occupyingTileItems. In the shared-grid case this also clears them from the
        /// pathfinder map. Then it clears the hint actions and both dictionaries.
        /// </summary>
        private void ResetNodeMaps() {
            if (nodeGroundMap != null && toBeOccupiedGroundTiles != null) {
                foreach (KeyValuePair<Vector2, TileItemContainer> kvp in toBeOccupiedGroundTiles) {
                    TileItem removalTileItem = null;
                    for (int i = 0; i < kvp.Value.GetUnitItems().Count; ++i) {
                        removalTileItem = kvp.Value.GetUnitItems()[i];
                        if (nodeGroundMap[(int) kvp.Key.x, (int) kvp.Key.y].occupyingTileItems != null) {
                            nodeGroundMap[(int) kvp.Key.x, (int) kvp.Key.y].occupyingTileItems
                                .RemoveItem(removalTileItem);
                        }
                    }
                }
            }

            if (nodeAirMap != null && toBeOccupiedAirTiles != null) {
                foreach (KeyValuePair<Vector2, TileItemContainer> kvp in toBeOccupiedAirTiles) {
                    TileItem removalTileItem = null;
                    for (int i = 0; i < kvp.Value.GetUnitItems().Count; ++i) {
                        removalTileItem = kvp.Value.GetUnitItems()[i];
                        if (nodeAirMap[(int) kvp.Key.x, (int) kvp.Key.y].occupyingTileItems != null) {
                            nodeAirMap[(int) kvp.Key.x, (int) kvp.Key.y].occupyingTileItems.RemoveItem(removalTileItem);
                        }
                    }
                }
            }

            // Hint actions are cleared together with the reservations because copied orders share
            // this list.
            hintActions.Clear();

            toBeOccupiedGroundTiles.Clear();
            toBeOccupiedAirTiles.Clear();
        }

        /// <summary>
        /// Creates the node's container when it is first needed. The coordinates must lie inside
        /// the initialised map.
        /// </summary>
        public void AddTileItemToGroundMap(int gridX, int gridY, TileItem tile) {
            if (nodeGroundMap[gridX, gridY].occupyingTileItems == null) {
                nodeGroundMap[gridX, gridY].occupyingTileItems = new TileItemContainer();
            }

            nodeGroundMap[gridX, gridY].occupyingTileItems.AddItemToContainer(tile);
        }

        /// <summary>
        /// Does nothing when the node has no container, because then nothing was ever added there.
        /// </summary>
        public void RemoveTileItemFromGroundMap(int gridX, int gridY, TileItem tile) {
            if (nodeGroundMap[gridX, gridY].occupyingTileItems == null) {
                return;
            }

            nodeGroundMap[gridX, gridY].occupyingTileItems.RemoveItem(tile);
        }

        public void AddTileItemToAirMap(int gridX, int gridY, TileItem tile) {
            if (nodeAirMap[gridX, gridY].occupyingTileItems == null) {
                nodeAirMap[gridX, gridY].occupyingTileItems = new TileItemContainer();
            }

            nodeAirMap[gridX, gridY].occupyingTileItems.AddItemToContainer(tile);
        }

        public void RemoveTileItemFromAirMap(int gridX, int gridY, TileItem tile) {
            if (nodeAirMap[gridX, gridY].occupyingTileItems == null) {
                return;
            }

            nodeAirMap[gridX, gridY].occupyingTileItems.RemoveItem(tile);
        }

        /// <summary>
        /// Counts dead members as well. An empty warband returns true.
        /// </summary>
        public bool IsWarbandGroundUnitsOnly() {
            Unit unit = null;
            for (int i = 0; i < members.Count; ++i) {
                unit = members[i];
                if (unit.isGroundItem == false) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The first unit added becomes lead and sets the team, which must happen before
        /// InitNodeMaps so the lead decides the map layout. A null unit throws
        /// ArgumentNullException.
        /// </summary>
        public void AddToWarband(Unit unit) {
            if (unit == null) {
                throw new ArgumentNullException();
            }

            if (members.Count == 0) {
                LeadUnit = unit;
                team = unit.GetTeam();
            }

            members.Add(unit);
            unit.RegisterListener(this);
            unit.AddWarband(this);

            if (!isNodeMapInit) {
                InitNodeMaps();
            }
        }

        /// <summary>
        /// Orders members by Unit.CompareTo and makes the first one lead. Deploy reads members in
        /// this order when choosing placement priority.
        /// </summary>
        public void SortWarband() {
            members.Sort(new ELNERO_List<Unit>.CompareFunc((u1, u2) => {
                return u1.CompareTo(u2);
            }));

            if (members.Count > 0) {
                LeadUnit = members[0];
            }
        }

        /// <summary>
        /// Adds a sub-warband once and marks this warband virtual, which changes how IsDeployed
        /// answers and stops it showing a reticle.
        /// </summary>
        public void AddToWarband(Warband subwarband) {
            if (subWarbands.Contains(subwarband) == false) {
                subWarbands.Add(subwarband);
            }

            IsVirtualWarband = true;
        }

        /// <summary>
        /// When the lead is removed, members[0] becomes lead whether it is alive or not, or null if
        /// the list is empty. A null unit throws.
        /// </summary>
        public void RemoveFromWarband(Unit unit) {
            if (unit == null) {
                throw new ArgumentNullException();
            }

            members.Remove(unit);
            unit.UnregisterListener(this);

            if (LeadUnit == unit) {
                if (members.Count > 0) {
                    LeadUnit = members[0];
                }
                else {
                    LeadUnit = null;
                }
            }
        }

        /// <summary>
        /// Clears the virtual flag once no sub-warbands remain, including when the list was already
        /// empty before the call.
        /// </summary>
        public void RemoveFromWarband(Warband subwarband) {
            if (subWarbands.Contains(subwarband) == true) {
                subWarbands.Remove(subwarband);
            }

            if (subWarbands.Count == 0) {
                IsVirtualWarband = false;
            }
        }

        /// <summary>
        /// Unregisters from members, clears membership, reservations and node-map slots, and hands
        /// pooled objects back. Array.Clear empties only this warband's map slots; the shared
        /// pathfinder nodes stay in place.
        /// </summary>
        public void ClearAll() {
            Unit unit = null;
            for (int i = 0; i < members.Count; ++i) {
                unit = members[i];
                unit.UnregisterListener(this);
            }

            members.Clear();
            LeadUnit = null;

            toBeOccupiedGroundTiles.Clear();
            toBeOccupiedAirTiles.Clear();

            if (nodeGroundMap != null) {
                Array.Clear(nodeGroundMap, 0, nodeGroundMap.Length);
            }

            if (nodeAirMap != null) {
                Array.Clear(nodeAirMap, 0, nodeAirMap.Length);
            }

            subWarbands.Clear();
            targetAttackingWarband = null;
            if (visualPathNodes != null) {
                for (int i = 0; i < visualPathNodes.Count; i++) {
                    if (visualPathNodes[i] != null) {
                        Singleton<ObjectManager>.Instance.ReturnObject(visualPathNodes[i].gameObject);
                    }
                }

                visualPathNodes.Clear();
            }

            if (visualPathNodePositions != null) {
                visualPathNodePositions.Clear();
            }

            if (targetReticle != null) {
                Singleton<ObjectManager>.Instance.ReturnObject(targetReticle);
                targetReticle = null;
            }

            if (sightRadius != null) {
                Singleton<ObjectManager>.Instance.ReturnObject(sightRadius);
                sightRadius = null;
                sightRadiusScript = null;
            }

            if (warbandIcon != null) {
                warbandIcon.gameObject.SetActive(false);
                Singleton<ObjectManager>.Instance.ReturnObject(warbandIcon.gameObject);
                warbandIcon = null;
            }
        }

        /// <summary>
        /// Skips null entries and passes the flag to living and dead members alike.
        /// </summary>
        public void EnableUnitHoldMode(bool enableT) {
            Unit unit = null;
            for (int count = 0; count < members.Count; ++count) {
                unit = members[count];
                if (unit != null) {
                    unit.EnableUnitHoldMode(enableT);
                }
            }
        }

        /// <summary>
        /// Counts living members, then adds sub-warband counts recursively. Example: 3 of 5 members
        /// alive plus a sub-warband with 2 living gives 5.
        /// </summary>
        public int GetNumMembers() {
            int retval = 0;

            for (int i = 0, iMax = members.Count; i < iMax; ++i) {
                if (members[i].IsAlive() == true) {
                    ++retval;
                }
            }

            for (int i = 0, iMax = subWarbands.Count; i < iMax; ++i) {
                retval += subWarbands[i].GetNumMembers();
            }

            return retval;
        }

        /// <summary>
        /// Clears the deployed flag so Deploy does not return early.
        /// </summary>
        public void Redeploy(Vector2 tileLocation, bool forEnemyDefense = false, bool showSpawnEffect = true) {
            deployed = false;
            Deploy(tileLocation, forEnemyDefense, showSpawnEffect);
        }

        /// <summary>
        /// Places members by breadth-first search outward from the snapped start tile. Units are
        /// taken in priority order and each is tried on queued tiles until one validates.
        /// Neighbours of each tried tile are queued whether the unit fits or not. Units still left
        /// when the queue runs dry stay unplaced, although the warband is marked deployed.
        /// </summary>
        public void Deploy(Vector2 tileLocation, bool forEnemyDefense = false, bool showSpawnEffect = true) {
            // Repeat calls, a null list and an empty warband are ignored.
            if (deployed == true || members == null || members.Count < 1) {
                return;
            }

            // FUXManager can force the deploy location for player deploys.
            if (Singleton<FUXManager>.Exists() == true && Singleton<FUXManager>.Instance.FUX_OverridePlayerDeploy) {
                tileLocation = Singleton<FUXManager>.Instance.FUX_OverridePlayerDeployLoc;
            }

            // Enemy-defense deploys and player deploys use different TileMap validity checks, both
            // for the start tile and for every neighbour queued later.
            if (forEnemyDefense == true) {
                if (Singleton<TileMap>.Instance.IsValidWarbandEnemyDeployPosition(tileLocation, this) == false) {
                    return;
                }
            }
            else {
                if (Singleton<TileMap>.Instance.IsValidWarbandPlayerDeployPosition(tileLocation) == false) {
                    return;
                }
            }

            // Marked deployed before placement, so a re-entrant Deploy returns early.
            this.deployed = true;
            this.deployedTime = Time.time;
            Queue<Vector2> deployableLocations = new Queue<Vector2>();
            tileLocation = Singleton<TileMap>.Instance.SnapRegularTileLocToBuildingTileLoc((int) tileLocation.x,
                (int) tileLocation.y);
            deployableLocations.Enqueue(tileLocation);
            ELNERO_List<Unit> sortedListOfMembers = new ELNERO_List<Unit>(members);
            //Flipping the sorted list around because it was sorted by unit priority 
            //and the stack pops off the last item, and we want the highest priority
            //units to be deployed first.
            sortedListOfMembers.Reverse();
            // Building a Stack from the reversed list pushes in reverse, so the first member is
            // popped first. Example: members [A,B,C] become [C,B,A], pushed C, B, A, and A pops
            // first.
            Stack<Unit> unitStack = new Stack<Unit>(sortedListOfMembers);
            sortedListOfMembers.Clear();
            sortedListOfMembers = null;

            // Bounds start at the first member's current position and are reset from the first
            // placed unit's position.
            Vector3 farLeft = members[0].transform.position;
            float minX = farLeft.x, maxX = farLeft.x;
            float minY = farLeft.y, maxY = farLeft.y;
            bool setup = true;

            Unit prevUnit = null;
            HashSet<Vector2> triedLocations = new HashSet<Vector2>(Vector2Comparer.Comparer);
            while (unitStack.Count > 0) {
                if (deployableLocations.Count == 0) {
                    break;
                }

                Vector2 point = deployableLocations.Dequeue();
                // A tile is tried once per unit. The set is cleared after a successful placement,
                // so a tile that failed for one unit can still be tried for the next.
                if (triedLocations.Add(point) == false) {
                    continue;
                }

                Unit unit = unitStack.Pop();
                Unit curUnit = unit;
                curUnit.ActiveWarband = this;
                // Single-tile units go to the tile's world position. Larger units are snapped to
                // the building grid that holds it.
                if (IsValidLoc(curUnit, point)) {
                    triedLocations.Clear();
                    GameObject unitObject = unit.GetGameObject();
                    if (curUnit.IsSingleTileFootprint) {
                        unitObject.transform.position = Singleton<TileMap>.Instance.GetWorldPosFromTileLoc(point);
                    }
                    else {
                        unitObject.transform.position =
                            Singleton<TileMap>.Instance.GetWorldBuildingTilePosFromRegularTileWorldLoc(
                                Singleton<TileMap>.Instance.GetWorldPosFromTileLoc(point));
                    }

                    // Local z is zeroed after placing, so depth comes from UpdateDrawOrder rather
                    // than the world position.
                    Vector3 pos = unitObject.transform.localPosition;
                    pos.z = 0;
                    unitObject.transform.localPosition = pos;

                    unitObject.SetActive(true);

                    // Player units are selected as they appear. Enemy-defense units are not.
                    if (forEnemyDefense == false) {
                        curUnit.SelectUnit();
                    }

                    curUnit.UpdateDrawOrder();
                    // Registers the unit's tile so later IsValidLoc checks see this tile as taken.
                    Singleton<TileMap>.Instance.SetTileItemLocation((TileItem) curUnit, (int) point.x, (int) point.y);
                    Transform trans = curUnit.MyTransform;
                    if (trans == null) {
                        trans = curUnit.transform;
                    }

                    // Consecutive units with the same template, cheap storage and at least 10
                    // living warband members share a pathing group id. Example with six such
                    // units: u1 to u4 get id 0. u5 pushes the count to 4, so the id moves to 1,
                    // and u5 and u6 get id 1.
                    if (useOrderGroupedPlanning && prevUnit != null && prevUnit.Data.templateId.Equals(curUnit.Data.templateId) &&
                        GetNumMembers() >= orderPlanningMinWBSize && curUnit.Data.storageCost <= orderPlanningMaxStorageSize) {
                        orderPlanningGroupCount++;
                        if (orderPlanningGroupCount >= orderPlanningGroupMax) {
                            prevUnit.unitPathingGroupId = orderPlanningCurrentGroupId;
                            orderPlanningCurrentGroupId++;
                            orderPlanningGroupCount = 0;
                        }
                        else {
                            prevUnit.unitPathingGroupId = orderPlanningCurrentGroupId;
                        }

                        curUnit.unitPathingGroupId = orderPlanningCurrentGroupId;
                    }
                    else if (useOrderGroupedPlanning) {
                        if (orderPlanningGroupCount > 0) {
                            orderPlanningCurrentGroupId++;
                        }

                        orderPlanningGroupCount = 0;
                    }

                    prevUnit = curUnit;
                    // Track the spread of placed units so the spawn effect can be centred and
                    // sized.
                    if (setup) {
                        setup = false;
                        farLeft = trans.position;
                        minX = farLeft.x;
                        maxX = farLeft.x;
                        minY = farLeft.y;
                        maxY = farLeft.y;
                    }
                    else {
                        if (trans.position.x < minX) {
                            minX = trans.position.x;
                        }

                        if (trans.position.x > maxX) {
                            maxX = trans.position.x;
                        }

                        if (trans.position.y < minY) {
                            minY = trans.position.y;
                        }

                        if (trans.position.y > maxY) {
                            maxY = trans.position.y;
                        }
                    }
                }
                else {
                    // The same unit is tried again on the next queued tile.
                    unitStack.Push(unit); // wait try again if earlier unit was spawned/updated
                }


                // Vertical neighbours are 2 tiles away. Horizontal ones are 1 tile for single-tile
                // units or one building snap for larger ones. Example: a multi-tile unit at
                // (10,10) with snap 2 queues (10,12), (10,8), (12,10) and (8,10) for players, and
                // enemy defense adds the four diagonals. The step comes from the unit just popped,
                // even if it failed.
                int tileSize = 2;
                int stepSize = 1;
                if (!curUnit.IsSingleTileFootprint) {
                    stepSize = Singleton<TileMap>.Instance.buildingGridSnapSize;
                }

                if (forEnemyDefense == true) {
                    if (Singleton<TileMap>.Instance.IsValidWarbandEnemyDeployPosition(
                        point + (Vector2.up * tileSize), this)) {
                        deployableLocations.Enqueue(point + (Vector2.up * tileSize));
                    }

                    if (Singleton<TileMap>.Instance.IsValidWarbandEnemyDeployPosition(
                        point - (Vector2.up * tileSize), this)) {
                        deployableLocations.Enqueue(point - (Vector2.up * tileSize));
                    }

                    if (Singleton<TileMap>.Instance.IsValidWarbandEnemyDeployPosition(
                        point + (Vector2.right * stepSize), this)) {
                        deployableLocations.Enqueue(point + (Vector2.right * stepSize));
                    }

                    if (Singleton<TileMap>.Instance.IsValidWarbandEnemyDeployPosition(
                        point - (Vector2.right * stepSize), this)) {
                        deployableLocations.Enqueue(point - (Vector2.right * stepSize));
                    }

                    if (Singleton<TileMap>.Instance.IsValidWarbandEnemyDeployPosition(
                        point + (Vector2.up * tileSize) + (Vector2.right * stepSize), this)) {
                        deployableLocations.Enqueue(point + (Vector2.up * tileSize) + (Vector2.right * stepSize));
                    }

                    if (Singleton<TileMap>.Instance.IsValidWarbandEnemyDeployPosition(
                        point - (Vector2.up * tileSize) + (Vector2.right * stepSize), this)) {
                        deployableLocations.Enqueue(point - (Vector2.up * tileSize) + (Vector2.right * stepSize));
                    }

                    if (Singleton<TileMap>.Instance.IsValidWarbandEnemyDeployPosition(
                        point + (Vector2.up * tileSize) - (Vector2.right * stepSize), this)) {
                        deployableLocations.Enqueue(point + (Vector2.up * tileSize) - (Vector2.right * stepSize));
                    }

                    if (Singleton<TileMap>.Instance.IsValidWarbandEnemyDeployPosition(
                        point - (Vector2.up * tileSize) - (Vector2.right * stepSize), this)) {
                        deployableLocations.Enqueue(point - (Vector2.up * tileSize) - (Vector2.right * stepSize));
                    }
                }
                else {
                    if (Singleton<TileMap>.Instance.IsValidWarbandPlayerDeployPosition(
                        point + (Vector2.up * tileSize))) {
                        deployableLocations.Enqueue(point + (Vector2.up * tileSize));
                    }

                    if (Singleton<TileMap>.Instance.IsValidWarbandPlayerDeployPosition(
                        point - (Vector2.up * tileSize))) {
                        deployableLocations.Enqueue(point - (Vector2.up * tileSize));
                    }

                    if (Singleton<TileMap>.Instance.IsValidWarbandPlayerDeployPosition(point +
                        (Vector2.right * stepSize))) {
                        deployableLocations.Enqueue(point + (Vector2.right * stepSize));
                    }

                    if (Singleton<TileMap>.Instance.IsValidWarbandPlayerDeployPosition(point -
                        (Vector2.right * stepSize))) {
                        deployableLocations.Enqueue(point - (Vector2.right * stepSize));
                    }
                }
            }

            // Added after placement because AddSightRadius requires the deployed flag.
            AddSightRadius();

            //Spawn Effect
            if (showSpawnEffect) {
                // With several members the effect sits at the centre of the placed units, scaled
                // to their x spread plus one. Example: minX 2, maxX 6 gives scale 5 at x 4. A
                // single member uses its own position at scale 1.
                Vector3 effectScale = Vector3.one;
                if (members.Count > 1) {
                    farLeft = new Vector3(minX + (maxX - minX) / 2f, minY + (maxY - minY) / 2f, farLeft.z);
                    float each = (maxX - minX) + 1;
                    effectScale = new Vector3(each, each, each);
                }

                // Bastion deploys always use the bastion effect. Other player deploys use the
                // first member's effect when it has one, and enemy warbands show none.
                if (IsFromBastion) {
                    GameObject fx =
                        Singleton<ObjectManager>.Instance.GetObject(members[0].BastionDeployFXName);
                    fx.transform.localScale = effectScale;
                    fx.transform.position = farLeft;
                }
                else if (team == GameData.Team.Player && members[0].DeployFXName != string.Empty) {
                    GameObject fx =
                        Singleton<ObjectManager>.Instance.GetObject(members[0].DeployFXName);
                    fx.transform.localScale = effectScale;
                    fx.transform.position = farLeft;
                }
            }

            // Sub-warbands deploy at the same start tile after this warband's units hold their
            // tiles, so their search moves around them.
            Warband subwarband = null;
            for (int i = 0; i < subWarbands.Count; i++) {
                subwarband = subWarbands[i];
                subwarband.Deploy(tileLocation, forEnemyDefense, showSpawnEffect);
            }

            if (Singleton<FUXManager>.Exists() && Singleton<FUXManager>.Instance.FUX_TriggerPlayerDeployEvent &&
                forEnemyDefense == false) {
                Singleton<FUXManager>.Instance.OnPlayerDeploy(this, null);
            }

            // OnDeploy runs for each member, including any that found no tile.
            for (int i = 0; i < members.Count; i++) {
                members[i].OnDeploy();
            }

            // The deploy event is raised only for non-enemy-defense deploys.
            if (forEnemyDefense == false) {
                Dispatcher.FireEvent(this, new WarbandDeployedEventArgs(this));
            }
        }

        private bool IsValidLoc(Unit unit, Vector2 tileLoc) {
            return Singleton<TileMap>.Instance.ValidateTileItemLocation(unit, (int) tileLoc.x, (int) tileLoc.y);
        }

        /// <summary>
        /// A virtual warband counts as deployed when its sub-warbands are, ignoring its own flag.
        /// With no sub-warbands it answers true.
        /// </summary>
        public bool IsDeployed() {
            if (this.IsVirtualWarband == true) {
                Warband subwarband = null;
                for (int i = 0; i < subWarbands.Count; i++) {
                    subwarband = subWarbands[i];
                    if (subwarband.IsDeployed() == false) {
                        return false;
                    }
                }

                return true;
            }

            return deployed;
        }

        /// <summary>
        /// Checks direct members, then the direct members of sub-warbands one level down. Deeper
        /// sub-warbands are not visited.
        /// </summary>
        public bool IsWarbandAlive() {
            Unit unit = null;
            int count;
            for (count = 0; count < members.Count; ++count) {
                unit = members[count];
                if (unit.IsAlive() == true) {
                    return true;
                }
            }

            Warband subwarband = null;
            for (int j = 0; j < subWarbands.Count; j++) {
                subwarband = subWarbands[j];
                for (int k = 0; k < subwarband.members.Count; ++k) {
                    unit = subwarband.members[k];
                    if (unit.IsAlive() == true) {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Largest combat range among living members, or 0 when none is alive.
        /// </summary>
        public int WarbandMaxRange() {
            int retVal = 0;

            Unit unit = null;
            for (int i = 0; i < members.Count; ++i) {
                unit = members[i];
                if (unit.IsAlive() == true && unit.GetCombatStats().range > retVal) {
                    retVal = unit.GetCombatStats().range;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Any sign of work counts as busy: target search against a living warband, an order that
        /// is planning or needs planning, an unfinished final action on a live attack or a move, or
        /// the player drawing a path for this warband. A warband with no living members is idle.
        /// </summary>
        public bool IsWarbandIdle() {
            if (IsWarbandAlive()) {
                if (TargetAttackingWarbandMemCount > 0 && LeadUnit != null && LeadUnit.AiSystem != null &&
                    LeadUnit.AiSystem.IsSearchingForTarget == true) {
                    return false;
                }

                if (LeadUnit != null && LeadUnit.AiSystem != null && LeadUnit.AiSystem.ActiveOrder != null) {
                    if (LeadUnit.AiSystem.ActiveOrder.IsActivelyPlanning() ||
                        LeadUnit.AiSystem.ActiveOrder.IsNeedsPlanning()) {
                        return false;
                    }
                }

                // The last queued action is checked because the order is not done until the end of
                // its plan.
                if (LeadUnit != null && LeadUnit.AiSystem != null && LeadUnit.AiSystem.ActionQueue != null &&
                    LeadUnit.AiSystem.ActionQueue.Count > 0 &&
                    LeadUnit.AiSystem.ActionQueue.Last.Value.IsComplete() == false) {
                    if (currentOrder is AttackOrder &&
                        ((AttackOrder) currentOrder).target.GetEntity().IsAlive()) {
                        return false;
                    }

                    if (currentOrder is MoveOrder &&
                        LeadUnit.AiSystem.ActionQueue.Last.Value.IsComplete() == false) {
                        return false;
                    }
                }
                else if (Singleton<InputManager>.Instance.CurrentStateController != null &&
                         Singleton<InputManager>.Instance.CurrentStateController is
                             BattleAttackInputStateController &&
                         ((BattleAttackInputStateController) Singleton<InputManager>.Instance.CurrentStateController)
                         .IsVisualPathDrawing &&
                         ((BattleAttackInputStateController) Singleton<InputManager>.Instance.CurrentStateController)
                         .SelectedWarbandForDrawing == this) {
                    return false;
                }
            }

            return true;
        }

        public void OnDeployed(ICombatEntity entity) { }

        public void OnAttackStarted(ICombatEntity entity, ICombatEntity target) { }

        public void ChangeCharge(ICombatEntity entity, int charge) { }

        /// <summary>
        /// Reacts to a member being hit by attacking back, unless the warband is busy. It does
        /// nothing while the current order is planning or while an earlier OnHit is still running
        /// on the stack.
        /// </summary>
        public void OnHit(ICombatEntity entity, int damage, ICombatEntity aggressor) {
            if (isHitThinking ||
                (currentOrder != null && (currentOrder.IsNeedsPlanning() || currentOrder.IsActivelyPlanning()))) {
                return;
            }

            isHitThinking = true;

            // Needs targeting enabled, an idle and living warband, a living aggressor, and a
            // running battle.
            if (enableTargeting == true && IsWarbandIdle() == true && IsWarbandAlive() == true &&
                aggressor != null &&
                aggressor.IsAlive() == true && IsInReplayMode == false) {
                // A lead in bastion defense attacks back only if some living member of the
                // aggressor's warband is within targeting range. Otherwise the warband is ordered
                // back to the bastion tile.
                if (LeadUnit.IsUnitInRangedDefenseMode && aggressor is Unit && LeadUnit.AiSystem != null &&
                    LeadUnit.defenseBastion != null) {
                    bool okayToAttack = false;
                    Unit unit = aggressor as Unit;
                    if (unit != null && unit.ActiveWarband != null) {
                        Unit memUnit = null;
                        for (int i = 0; i < unit.ActiveWarband.members.Count; ++i) {
                            memUnit = unit.ActiveWarband.members[i];

                            if (memUnit != null && memUnit.IsAlive() == true &&
                                LeadUnit.AiSystem.IsBastionDefensiveUnitWithinTargetingRangeOfTile(
                                    memUnit.GetTileMapBaseLoc(), false)) {
                                okayToAttack = true;
                                break;
                            }
                        }

                        if (okayToAttack == false) {
                            Target moveTarget = Target.CreateForWaypoint(LeadUnit.defenseBastion.GetTileMapBaseLoc());
                            Order replyMoveToBastionOrder = OrderFactory.CreateMoveOrder(moveTarget, LeadUnit);
                            IssueOrder(replyMoveToBastionOrder);

                            // The guard flag is cleared before each early return so later hits are
                            // not ignored.
                            isHitThinking = false;
                            return;
                        }
                    }
                }

                // When the aggressor is not a unit, such as a building, a unit target from
                // BattleManager is preferred. If none is found, it falls through to attacking the
                // aggressor.
                if (!(aggressor is Unit)) {
                    Target target = Singleton<BattleManager>.Instance.FindTarget(LeadUnit, this);
                    if (target != null && target.IsCombatEntity() && target.GetEntity() is Unit) {
                        AttackOrder attackOrder =
                            OrderFactory.CreateAttackOrder(Target.CreateForCombatEntity(target.GetEntity()),
                                LeadUnit);
                        IssueOrder(attackOrder);

                        isHitThinking = false;
                        return;
                    }
                }


                AttackOrder order =
                    OrderFactory.CreateAttackOrder(Target.CreateForCombatEntity(aggressor), LeadUnit);
                IssueOrder(order);
            }

            isHitThinking = false;
        }

        public void OnHeal(ICombatEntity entity, int healAmout) { }

        /// <summary>
        /// When the lead dies, the first living member takes over. If none is alive, the dead lead
        /// stays assigned. Once the warband has no living members, the reticle, sight radius and
        /// icon go back to their pools.
        /// </summary>
        public void OnDeath(ICombatEntity entity) {
            if (entity == LeadUnit) {
                if (members.Count > 0) {
                    Unit unit = null;
                    for (int count = 0; count < members.Count; ++count) {
                        unit = members[count];
                        if (unit.IsAlive() == true) {
                            LeadUnit = unit;
                            break;
                        }
                    }
                }
                else {
                    LeadUnit = null;
                }
            }

            int numMem = GetNumMembers();
            if (targetReticle != null && numMem == 0) {
                Singleton<ObjectManager>.Instance.ReturnObject(targetReticle);
                targetReticle = null;
            }

            if (sightRadius != null && numMem == 0) {
                Singleton<ObjectManager>.Instance.ReturnObject(sightRadius);
                sightRadius = null;
                sightRadiusScript = null;
            }

            if (numMem == 0 && warbandIcon != null) {
                warbandIcon.gameObject.SetActive(false);
                Singleton<ObjectManager>.Instance.ReturnObject(warbandIcon.gameObject);
                warbandIcon = null;
            }
        }

        public void OnOrderReceived(ICombatEntity entity, Order order) { }

        /// <summary>
        /// Drives hand-down of an order through the members. Results from units following another
        /// warband are ignored. Chain-mode orders let each unit pass a copy to the next one.
        /// Otherwise the result from the awaited unit reserves its destination and the order goes
        /// to the next eligible member, either planned fresh or as copied group actions.
        /// </summary>
        public void OnPlanningComplete(ICombatEntity entity, Order order, ELNERO_List<BattleAction> actions) {
            if ((entity as Unit).ActiveWarband != this) {
                return;
            }

            // Chain mode: the first living, non-jumping member after this unit in list order gets
            // a copy. That happens only if it has no live order and an empty queue, and the copy
            // keeps the flag so the chain goes on. The normal hand-down below is skipped.
            if (order.DontPassOrderDownToWarbandUnits) {
                Unit nextUnit = null;
                bool pastMe = false;
                for (int i = 0; i < members.Count; i++) {
                    if (members[i] == (Unit) entity) {
                        pastMe = true;
                        continue;
                    }

                    if (pastMe && members[i].IsAlive() && members[i].ActiveWarband == this &&
                        members[i].IsJumping == false) {
                        nextUnit = members[i];
                        break;
                    }
                }


                if (nextUnit == null) {
                    return;
                }

                if (nextUnit.AiSystem != null) {
                    if (nextUnit.AiSystem.ActiveOrder == null || nextUnit.AiSystem.ActiveOrder.IsCompleted() ||
                        nextUnit.AiSystem.ActiveOrder.IsCancelled()) {
                        if (nextUnit.AiSystem.ActionQueue == null || nextUnit.AiSystem.ActionQueue.Count < 1) {
                            Order newOrder = OrderFactory.CopyOrder(order, nextUnit, false);
                            newOrder.HintActions = hintActions;
                            newOrder.DontPassOrderDownToWarbandUnits = true;
                            nextUnit.AddOrder(newOrder);
                        }
                    }
                }

                return;
            }

            // Stale results from units handed the order earlier are dropped, so the hand-down
            // follows one unit at a time.
            if (entity != lastUnitSentOrder) {
                return;
            }

            // The lead's result becomes the hint plan for later members unless the hints already
            // belong to this order. Fresh player orders that were not drawn by hand also show
            // their path.
            if (entity is Unit && (Unit) entity == LeadUnit) {
                currentOrder = order;

                if (!(hintActions.Count > 0 && hintActions[0].order == currentOrder)) {
                    hintActions.Clear();
                    hintActions.AddRange(actions);
                }

                if (team == GameData.Team.Player && order.OrderFromPlayer && !order.OrderIsReIssued &&
                    !order.IsFromDrawnPath) {
                    this.ShowVisualPathNodesForOrder(order, actions);

                    if (Singleton<InputManager>.Instance.CurrentStateController != null &&
                        Singleton<InputManager>.Instance.CurrentStateController is
                            BattleAttackInputStateController) {
                        ((BattleAttackInputStateController) Singleton<InputManager>.Instance.CurrentStateController)
                            .DrawLineForOrderAndFadeOut(order);
                    }
                }
            }

            // Stops if the order was cancelled or replaced while this unit was planning.
            if (order.IsCancelled() || order.IsSame(currentOrder) == false) {
                return;
            }

            // Moves past the unit just handled. Example: with 5 members, the lead at index 0
            // finishing moves the search start to 1, and an index of 5 ends the hand-down.
            ++orderPlanningIndex;
            if (orderPlanningIndex >= members.Count) {
                return;
            }

            Unit unit = null;
            int nextIndex;
            // Dead members, jumping members, members following another warband and the reporting
            // unit are skipped.
            for (nextIndex = orderPlanningIndex; nextIndex < members.Count; nextIndex++) {
                if (members[nextIndex] != (Unit) entity && members[nextIndex].IsAlive() &&
                    members[nextIndex].ActiveWarband == this && members[nextIndex].IsJumping == false) {
                    unit = members[nextIndex];
                    orderPlanningIndex = nextIndex;
                    break;
                }
            }

            // The next unit is grouped when it carries the group id currently being handed out,
            // for example the second unit of group 0 after the first.
            bool isGroupedOrder = false;
            if (useOrderGroupedPlanning && unit != null && orderPlanningCurrentGroupId != -1 &&
                orderPlanningCurrentGroupId == unit.unitPathingGroupId ) {
                isGroupedOrder = true;
                orderPlanningGroupCount++;
            }
            else {
                orderPlanningGroupCount = 0;
            }

            if (unit != null) {
                orderPlanningCurrentGroupId = unit.unitPathingGroupId;
            }

            if (unit != null) {
                // Ungrouped units reserve the reporting unit's destination so later members path
                // elsewhere. Actions are scanned backwards for the last move. A wall attack seen
                // before an earlier move makes that move the chosen one, so [move, attack wall,
                // move] reserves the first move's end.
                if (useOrderGroupedPlanning == false || unit.unitPathingGroupId == -1 || isGroupedOrder == false) {
                    bool multiTile = !((Unit) entity).IsSingleTileFootprint;

                    IDictionary<Vector2, TileItemContainer> toBeOccupiedTileList = toBeOccupiedGroundTiles;
                    PathGridNode[,] nodeMap = nodeGroundMap;
                    if (((Unit) entity).isGroundItem == false) {
                        toBeOccupiedTileList = toBeOccupiedAirTiles;
                        nodeMap = nodeAirMap;
                    }

                    BattleAction action = null;
                    bool lastMovePath = false;
                    bool wallDestroyed = false;
                    int moveIndex = 0;
                    for (int i = actions.Count - 1; i >= 0; --i) {
                        action = actions[i];
                        if (action is MoveAction) {
                            if (lastMovePath == false || wallDestroyed == true) {
                                lastMovePath = true;
                                wallDestroyed = false;
                                moveIndex = i;
                            }
                        }

                        if (action is AttackAction) {
                            if (lastMovePath == true && ((AttackAction) action).target != null &&
                                ((AttackAction) action).target.GetEntity() != null &&
                                ((AttackAction) action).target.GetEntity() is Building &&
                                ((Building) ((AttackAction) action).target.GetEntity()).IsWall) {
                                wallDestroyed = true;
                            }
                        }
                    }

                    // Multi-tile units reserve every small tile inside the building tile of their
                    // destination, and single-tile units reserve just that tile. Ground units
                    // write to the ground map, others to the air map.
                    if (lastMovePath == true && moveIndex >= 0 && moveIndex < actions.Count) {
                        action = actions[moveIndex];
                        Vector2 finalPathLoc = ((MoveAction) action).target.GetWaypointLocation();
                        ELNERO_List<Vector2> targetTilesToUse = null;
                        if (multiTile) {
                            targetTilesToUse = new ELNERO_List<Vector2>();
                            Singleton<TileMap>.Instance.GetAllSmallerTilesWithinBuildingTileWorldPos(
                                Singleton<TileMap>.Instance.GetWorldPosFromTileLoc(finalPathLoc), ref targetTilesToUse);
                        }
                        else {
                            targetTilesToUse = new ELNERO_List<Vector2>(1);
                            targetTilesToUse.Add(finalPathLoc);
                        }

                        for (int i = 0; i < targetTilesToUse.Count; ++i) {
                            Vector2 gridLoc = targetTilesToUse[i];
                            if (toBeOccupiedTileList.ContainsKey(gridLoc) == false) {
                                TileItemContainer toOccupy = new TileItemContainer();
                                toBeOccupiedTileList.Add(gridLoc, toOccupy);
                            }

                            toBeOccupiedTileList[gridLoc].AddItemToContainer((TileItem) entity);

                            if (nodeMap != null) {
                                if (nodeMap[(int) gridLoc.x, (int) gridLoc.y].occupyingTileItems == null) {
                                    nodeMap[(int) gridLoc.x, (int) gridLoc.y].occupyingTileItems =
                                        new TileItemContainer();
                                }

                                nodeMap[(int) gridLoc.x, (int) gridLoc.y].occupyingTileItems.AddItemToContainer(
                                    (TileItem) entity);

                                // Each reserved tile also reserves its (x+1, y+1) neighbour,
                                // stepping back to x-1 or y-1 at the map's last column or row.
                                // Example: (5,7) also reserves (6,8). The neighbour is recorded
                                // too, so ResetNodeMaps removes it.
                                int tempX = (int) (gridLoc.x + 1);
                                if (tempX > (Singleton<TileMap>.Instance.tileNumberX - 1)) {
                                    tempX = (int) (gridLoc.x - 1);
                                }

                                int tempY = (int) (gridLoc.y + 1);
                                if (tempY > (Singleton<TileMap>.Instance.tileNumberY - 1)) {
                                    tempY = (int) (gridLoc.y - 1);
                                }

                                if (nodeMap[tempX, tempY].occupyingTileItems == null) {
                                    nodeMap[tempX, tempY].occupyingTileItems =
                                        new TileItemContainer();
                                }

                                nodeMap[tempX, tempY].occupyingTileItems.AddItemToContainer(
                                    (TileItem) entity);

                                Vector2 diagLoc = new Vector2(tempX, tempY);
                                if (toBeOccupiedTileList.ContainsKey(diagLoc) == false) {
                                    toBeOccupiedTileList.Add(diagLoc, new TileItemContainer());
                                }

                                toBeOccupiedTileList[diagLoc].AddItemToContainer((TileItem) entity);
                            }
                        }
                    }
                }

                // Grouped units skip planning. They get a copy whose actions come from the lead's
                // plan, with member number groupMemNum. If the unit died meanwhile, the next
                // eligible member is used.
                if (useOrderGroupedPlanning && unit.unitPathingGroupId != -1 && isGroupedOrder == true) {
                    Order newOrder = OrderFactory.CopyOrder(currentOrder, unit, false);
                    newOrder.HintActions = hintActions;
                    if (unit.IsAlive() == false) {
                        unit = null;
                        for (int j = orderPlanningIndex; j < members.Count; j++) {
                            if (members[j] != (Unit) entity && members[j].IsAlive() && members[j].ActiveWarband == this &&
                                members[j].IsJumping == false) {
                                unit = members[j];
                                orderPlanningIndex = j;
                                break;
                            }
                        }
                    }

                    PassActionsDownForGroup(newOrder, unit, actions,
                        orderPlanningGroupCount + 1);

                    return;
                }


                // Ungrouped units plan from a copy. For non-player attacks on the target warband,
                // targets are spread out. The unit leaves its old target's UnitsTargetingMe list,
                // keeps its current live target when the order asks not to search the same
                // warband, or otherwise takes FindUnitInWarbandToAttack's pick, and then joins the
                // new target's list.
                Order newOrder2 = OrderFactory.CopyOrder(currentOrder, unit, false);
                if (newOrder2 != null) {
                    if (targetAttackingWarband != null && !newOrder2.OrderFromPlayer && newOrder2 is AttackOrder &&
                        ((AttackOrder) newOrder2).target.GetEntity() is Unit &&
                        ((Unit) ((AttackOrder) newOrder2).target.GetEntity()).ActiveWarband == targetAttackingWarband) {
                        AttackOrder curOrder = (AttackOrder) newOrder2;

                        Unit previousTargetUnit = (Unit) ((AttackOrder) newOrder2).target.GetEntity();
                        if (previousTargetUnit != null && previousTargetUnit.AiSystem != null &&
                            previousTargetUnit.AiSystem.UnitsTargetingMe.Contains(unit)) {
                            previousTargetUnit.AiSystem.UnitsTargetingMe.Remove(unit);
                        }

                        if (curOrder != null && unit != null & targetAttackingWarband != null &&
                            order.DontFindNewUnitTargetsInSameWarband &&
                            order.OrderIsReIssued == false && order is AttackOrder &&
                            ((AttackOrder) order).target.GetEntity() is Unit &&
                            ((Unit) ((AttackOrder) order).target.GetEntity()).ActiveWarband ==
                            targetAttackingWarband &&
                            unit.AiSystem != null && unit.AiSystem.ActiveOrder != null &&
                            unit.AiSystem.ActiveOrder.IsCompleted() == false &&
                            unit.AiSystem.ActiveOrder is AttackOrder &&
                            ((AttackOrder) unit.AiSystem.ActiveOrder).target.GetEntity().IsAlive() == true &&
                            unit.AiSystem.ActionQueue.Count > 0) {
                            curOrder.target.SetEntity(((AttackOrder) unit.AiSystem.ActiveOrder).target.GetEntity());
                        }
                        else {
                            Unit newUnitToAttack = FindUnitInWarbandToAttack(unit, targetAttackingWarband);
                            if (newUnitToAttack != null) {
                                if (curOrder != null) {
                                    curOrder.target.SetEntity(newUnitToAttack);
                                }
                            }
                        }

                        Unit newTargetUnit = (Unit) ((AttackOrder) newOrder2).target.GetEntity();
                        if (newTargetUnit != null && newTargetUnit.AiSystem != null &&
                            newTargetUnit.AiSystem.UnitsTargetingMe.Contains(unit) == false) {
                            newTargetUnit.AiSystem.UnitsTargetingMe.Add(unit);
                        }
                    }

                    newOrder2.HintActions = hintActions;

                    // Staggers the next unit's planning. The delay of 0.5 divided by speed is
                    // clamped to 0.1. If 0.04 s have passed since the last hand-off the pause is
                    // 0.06 s; after 0.2 s it is 0.
                    float delay = 0.5f / ((Unit) entity).GetSpeed();
                    if (delay < minOrderDelayBetweenUnits) {
                        delay = minOrderDelayBetweenUnits;
                    }
                    else if (delay > maxOrderDelayBetweenUnits) {
                        delay = maxOrderDelayBetweenUnits;
                    }

                    float remainingTime = delay - (Time.time - orderDelayLastTime);
                    orderDelayLastTime = Time.time;
                    newOrder2.preplanningPauseSecs = (remainingTime < 0f) ? 0f : remainingTime;

                    // The unit is picked again if it died during the steps above.
                    if (unit.IsAlive() == false) {
                        unit = null;
                        for (int j = orderPlanningIndex; j < members.Count; j++) {
                            if (members[j] != (Unit) entity && members[j].IsAlive() && members[j].ActiveWarband == this &&
                                members[j].IsJumping == false) {
                                unit = members[j];
                                orderPlanningIndex = j;
                                break;
                            }
                        }
                    }

                    // The order is checked once more because the target changes above run before
                    // it is handed on.
                    if (unit != null && order.IsCancelled() == false && order.IsSame(currentOrder)) {
                        lastUnitSentOrder = unit;
                        unit.AddOrder(newOrder2);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the unit's orders and queue and installs a copy of the lead's actions for its
        /// member number. It then reports planning complete for that unit, which calls
        /// OnPlanningComplete again and continues the hand-down without planning. A dead unit is
        /// passed to OnPlanningComplete directly.
        /// </summary>
        private void PassActionsDownForGroup(Order order, Unit nextUnit, ELNERO_List<BattleAction> actions,
            int groupMemNum)
        {
            if (nextUnit != null && order.IsCancelled() == false && order.IsSame(currentOrder)) {
                lastUnitSentOrder = nextUnit;

                nextUnit.AiSystem.ClearOrders();
                nextUnit.AiSystem.ClearActionQueue();
                nextUnit.AiSystem.CopyAndSetActionQueueForGroup(order, actions, groupMemNum);
                if (nextUnit.IsAlive()) {
                    nextUnit.OnAIPlanningComplete(order, actions);
                }
                else {
                    Debug.Log("YUP, " + nextUnit.name + " died, passing directly");
                    OnPlanningComplete(nextUnit, order, actions);
                }
            }
        }

        /// <summary>
        /// Runs when a target is destroyed. It reissues the current order so that it replans, or
        /// switches to the next unit of the targeted warband. A destroyed wall can also make other
        /// player warbands replan.
        /// </summary>
        public void OnTargetDestroyed(ICombatEntity fromEntity, ICombatEntity destroyedEntity) {
            if (IsInReplayMode == true) {
                return;
            }

            // The member count read also clears the reference once the target warband is wiped
            // out.
            if (destroyedEntity is Unit && targetAttackingWarband != null &&
                targetAttackingWarband == ((Unit) destroyedEntity).ActiveWarband &&
                TargetAttackingWarbandMemCount == 0) {
                targetAttackingWarband = null;
            }

            // Since && binds tighter than ||, this reissues when the current order is not an
            // attack, or when it attacks something else and the destroyed entity is not a unit.
            // Reissues keep members' active warbands and are flagged so no voice line plays.
            if (!(currentOrder is AttackOrder) ||
                ((AttackOrder) currentOrder).target.GetEntity() != destroyedEntity &&
                !(destroyedEntity is Unit)) {
                Order order = OrderFactory.CopyOrder(currentOrder, LeadUnit, true);
                if (order != null) {
                    order.OrderIsReIssued = true; //don't keep playing VO (checked in warband.issueorder)
                    if (order.HintActions != null && order.HintActions.Count > 0) {
                        //don't replan all the actions that have been done.  we've stopped so we will pick up from the first non-complete action
                        ELNERO_List<BattleAction> doneActions = new ELNERO_List<BattleAction>(order.HintActions.Count);
                        // Only the leading run of completed hint actions is dropped. Example:
                        // hints [done, done, pending, done] lose the first two.
                        for (int i = 0; i < order.HintActions.Count; i++) {
                            if (order.HintActions[i].CompleteCalled) {
                                doneActions.Add(order.HintActions[i]);
                            }
                            else {
                                break;
                            }
                        }

                        for (int i = 0; i < doneActions.Count; i++) {
                            order.HintActions.Remove(doneActions[i]);
                        }

                        doneActions.Clear();
                    }

                    IssueOrder(order, true);
                }
            }
            else if (destroyedEntity is Unit && targetAttackingWarband != null &&
                     targetAttackingWarband == ((Unit) destroyedEntity).ActiveWarband &&
                     TargetAttackingWarbandMemCount > 0 &&
                     targetAttackingWarband.LeadUnit != null) {
                Order order = OrderFactory.CreateAttackOrder(
                    Target.CreateForCombatEntity(targetAttackingWarband.LeadUnit), LeadUnit);
                if (order != null) {
                    order.DontFindNewUnitTargetsInSameWarband = true;
                    IssueOrder(order);
                }
            }

            // When a wall falls, other non-virtual player warbands with live orders are checked.
            // If their unfinished plan attacks this wall or another within
            // wallReissueOrderClosenessRange tiles, their order is reissued so they replan around
            // the gap.
            if (destroyedEntity is Building && ((Building) destroyedEntity).IsWall) {
                foreach (KeyValuePair<string, Warband> kvp in Singleton<BattleManager>.Instance.PlayerTeamWarbands) {
                    Warband otherWarband = kvp.Value;
                    if (otherWarband != this && otherWarband.IsVirtualWarband == false &&
                        otherWarband.currentOrder != null &&
                        otherWarband.currentOrder.IsCancelled() == false) {
                        if (otherWarband.hintActions == null || otherWarband.hintActions.Count < 1 ||
                            !otherWarband.hintActions[otherWarband.hintActions.Count - 1].IsComplete()) {
                            bool foundWallAction = false;
                            BattleAction curAction = null;
                            for (int i = 0; i < otherWarband.hintActions.Count; ++i) {
                                curAction = otherWarband.hintActions[i];
                                if (curAction is AttackAction && ((AttackAction) curAction).target.GetEntity() is Building) {
                                    Building curWall = (Building) ((AttackAction) curAction).target.GetEntity();
                                    if (curWall.IsWall == true) {
                                        if (destroyedEntity == curWall ||
                                            TileMapUtils.DistanceTileBased(
                                                new Vector2(curWall.TileMapStartPosX, curWall.TileMapStartPosY),
                                                new Vector2(((Building) destroyedEntity).TileMapStartPosX,
                                                    ((Building) destroyedEntity).TileMapStartPosY)) <=
                                            wallReissueOrderClosenessRange) {
                                            foundWallAction = true;
                                            break;
                                        }
                                    }
                                }
                            }

                            // If the hint plan has no such wall, each living member's own action
                            // queue is searched, which covers units working from plans of their
                            // own.
                            if (foundWallAction == false) {
                                Unit curUnit = null;
                                for (int i = 0; i < otherWarband.members.Count; i++) {
                                    curUnit = otherWarband.members[i];
                                    if (curUnit.IsAlive() && curUnit.AiSystem != null &&
                                        curUnit.AiSystem.ActionQueue != null) {
                                        // The queue is copied into a list before it is walked.
                                        ELNERO_List<BattleAction> actions = new ELNERO_List<BattleAction>(
                                            curUnit.AiSystem.ActionQueue);
                                        for (int j = 0; j < actions.Count; j++) {
                                            curAction = actions[j];
                                            if (curAction is AttackAction &&
                                                ((AttackAction) curAction).target.GetEntity() is Building) {
                                                Building curWall =
                                                    (Building) ((AttackAction) curAction).target.GetEntity();
                                                if (curWall.IsWall == true) {
                                                    if (destroyedEntity == curWall ||
                                                        TileMapUtils.DistanceTileBased(
                                                            new Vector2(curWall.TileMapStartPosX,
                                                                curWall.TileMapStartPosY),
                                                            new Vector2(
                                                                ((Building) destroyedEntity).TileMapStartPosX,
                                                                ((Building) destroyedEntity).TileMapStartPosY)) <=
                                                        wallReissueOrderClosenessRange) {
                                                        foundWallAction = true;
                                                        break;
                                                    }
                                                }
                                            }
                                        }

                                        if (foundWallAction == true) {
                                            break;
                                        }
                                    }
                                }
                            }

                            if (foundWallAction) {
                                Order order = OrderFactory.CopyOrder(otherWarband.currentOrder, otherWarband.LeadUnit,
                                    false);
                                if (order != null) {
                                    order.OrderIsReIssued = true;
                                    otherWarband.IssueOrder(order, true);
                                }
                            }
                        }
                    }
                }
            }
        }

        public void OnTemporaryEffectApplied(ICombatEntity entity, TemporaryEffect effect) { }

        public void OnTemporaryEffectReverted(ICombatEntity entity, TemporaryEffect effect) { }

        /// <summary>
        /// Prefers the closest living member that no unit targets yet. If there is none, it takes
        /// the member with the fewest targeters. Units in bastion defense consider only members
        /// within range. Ties keep the first member found.
        /// </summary>
        private static Unit FindUnitInWarbandToAttack(Unit unitSearching, Warband targetWarband) {
            if (targetWarband == null) {
                return null;
            }

            bool bastionDefenseMode = false;
            if (unitSearching != null && unitSearching.IsUnitInRangedDefenseMode) {
                bastionDefenseMode = true;
            }

            // Zero works as "not set yet". Example: targeter counts [2,1,3] choose the member with
            // 1.
            int lowestTargetCount = 0;
            Unit lowestCountRetVal = null;
            Unit closestUnitRetVal = null;
            int closestDist = 0;
            int curDist = 0;
            for (int i = 0; i < targetWarband.members.Count; ++i) {
                if (targetWarband.members[i].IsAlive() == false) {
                    continue;
                }

                curDist = GarleVel.Utils.TileMapUtils.DistanceTileBased(unitSearching.GetTileMapBaseLoc(),
                    targetWarband.members[i].GetTileMapBaseLoc());

                if (targetWarband.members[i].AiSystem != null &&
                    targetWarband.members[i].AiSystem.UnitsTargetingMe.Count == 0) {
                    if (bastionDefenseMode == false || unitSearching.AiSystem == null ||
                        unitSearching.AiSystem.IsBastionDefensiveUnitWithinTargetingRangeOfTile(
                            targetWarband.members[i].GetTileMapBaseLoc(), true)) {
                        if (closestUnitRetVal == null || curDist < closestDist) {
                            closestUnitRetVal = targetWarband.members[i];
                            closestDist = curDist;
                            continue;
                        }
                    }
                }

                if (targetWarband.members[i].AiSystem != null) {
                    if (targetWarband.members[i].AiSystem.UnitsTargetingMe.Count < lowestTargetCount ||
                        lowestTargetCount == 0) {
                        if (bastionDefenseMode == false || unitSearching.AiSystem == null ||
                            unitSearching.AiSystem.IsBastionDefensiveUnitWithinTargetingRangeOfTile(
                                targetWarband.members[i].GetTileMapBaseLoc(), true)) {
                            lowestTargetCount = targetWarband.members[i].AiSystem.UnitsTargetingMe.Count;
                            lowestCountRetVal = targetWarband.members[i];
                        }
                    }
                }
            }

            if (closestUnitRetVal != null) {
                return closestUnitRetVal;
            }

            return lowestCountRetVal;
        }

        /// <summary>
        /// Each node starts its own return timer, and the lists are cleared at once, so the warband
        /// stops tracking nodes that are still fading.
        /// </summary>
        public void FadeOutAllVisualPathNodesOverTime() {
            if (visualPathNodes != null && visualPathNodes.Count > 0) {
                for (int i = 0; i < visualPathNodes.Count; i++) {
                    if (visualPathNodes[i] != null) {
                        visualPathNodes[i].StartDrawnPathReturnTimer();
                    }
                }

                if (visualPathNodes != null) {
                    visualPathNodes.Clear();
                }

                if (visualPathNodePositions != null) {
                    visualPathNodePositions.Clear();
                }

                lastMovingVisualPathNodeIndex = -1;
            }
        }

        /// <summary>
        /// Fades and returns each node to the pool right away, then clears the lists and the moving
        /// index.
        /// </summary>
        public void FadeOutAllVisualPathNodesInstantly() {
            if (visualPathNodes != null && visualPathNodes.Count > 0) {
                for (int i = 0; i < visualPathNodes.Count; i++) {
                    if (visualPathNodes[i] != null) {
                        visualPathNodes[i].FadeOutImmediately();
                        visualPathNodes[i].ReturnPathNodeToPool();
                    }
                }

                if (visualPathNodes != null) {
                    visualPathNodes.Clear();
                }

                if (visualPathNodePositions != null) {
                    visualPathNodePositions.Clear();
                }

                lastMovingVisualPathNodeIndex = -1;
            }
        }

        /// <summary>
        /// Clears the path nodes of every player warband, then stores the small-tile path positions
        /// of each move action. The first step of each move, its start tile, is skipped. Only
        /// positions are stored; no node objects are created here.
        /// </summary>
        private void ShowVisualPathNodesForOrder(Order order, ELNERO_List<BattleAction> actions) {
            //Fade out previous path node
            Warband curWB = null;
            foreach (KeyValuePair<string, Warband> kvp in Singleton<BattleManager>.Instance.PlayerTeamWarbands) {
                curWB = kvp.Value;

                curWB.FadeOutAllVisualPathNodesInstantly();
            }

            if (visualPathNodePositions != null) {
                visualPathNodePositions.Clear();
            }

            BattleAction action = null;
            for (int i = 0; i < actions.Count; i++) {
                action = actions[i];

                if (action is MoveAction) {
                    for (int j = 0; j < ((MoveAction) action).SmallerTilePath.Count; j++) {
                        if (j == 0) {
                            continue;
                        }

                        Vector3 newPathNode = ((MoveAction) action).SmallerTilePath[j];

                        if (visualPathNodePositions != null) {
                            visualPathNodePositions.Add(newPathNode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds one drawn path node. A new path first clears the living members' orders and wipes
        /// the nodes of every player warband.
        /// </summary>
        public void ShowVisualPathNodesForDrawing(Vector3 newNode, bool newPath = false, bool isForMove = true) {
            if (newPath) {
                for (int i = 0; i < members.Count; i++) {
                    if (members[i] != null && members[i].IsAlive() && members[i].AiSystem != null) {
                        members[i].AiSystem.ClearOrders();
                    }
                }

                Warband curWB = null;
                foreach (KeyValuePair<string, Warband> kvp in Singleton<BattleManager>.Instance
                    .PlayerTeamWarbands) {
                    curWB = kvp.Value;

                    curWB.FadeOutAllVisualPathNodesInstantly();
                }
            }

            GameObject pathNodeInstance =
                Singleton<ObjectManager>.Instance.GetObject(warbandPathingNodePrefabName);
            pathNodeInstance.transform.position = newNode;
            PathNodeReturnToPool script = pathNodeInstance.GetComponent<PathNodeReturnToPool>();
            if (script != null) {
                script.warband = this;
                if (visualPathNodes != null) {
                    visualPathNodes.Add(script);
                }

                // The node keeps its index into the position list so it can find its place in the
                // path later.
                if (visualPathNodePositions != null) {
                    visualPathNodePositions.Add(newNode);
                    script.nodePosIndex = visualPathNodePositions.Count - 1;
                }

                // The second node starts the first one moving toward it. Each later node starts
                // the node before it, if that node is idle. Example: adding a third node starts
                // node 1 and sets lastMovingVisualPathNodeIndex to 1.
                if (visualPathNodes != null && visualPathNodes.Count == 2) {
                    visualPathNodes[0].InitForDrawnDynamicPath(isForMove);
                    visualPathNodes[1].InitForDrawnDynamicPath(isForMove);
                    visualPathNodes[0].FadeInAndStartMovingForDynamicPath();
                    visualPathNodes[0].NextNodeFinal = true;
                    lastMovingVisualPathNodeIndex = 0;
                }
                else if (visualPathNodes != null && visualPathNodes.Count > 2) {
                    script.InitForDrawnDynamicPath(isForMove);
                    if (visualPathNodes[visualPathNodes.Count - 2].isMoving == false) {
                        visualPathNodes[visualPathNodes.Count - 2].FadeInAndStartMovingForDynamicPath();
                        visualPathNodes[visualPathNodes.Count - 2].NextNodeFinal = true;
                        lastMovingVisualPathNodeIndex = visualPathNodes.Count - 2;
                    }
                }
            }
        }
    }
}
