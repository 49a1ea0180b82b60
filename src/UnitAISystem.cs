/*
 * Drives one unit's behaviour. It keeps a queue of orders and turns the order at the head into a
 * queue of pooled battle actions through planning coroutines, then runs the first action each
 * frame through Think and Act. Planning asks the shared path finder for a tile path, waits for the
 * SetPath callback, and splits ground paths at walls into move, jump and attack steps. When
 * nothing is queued and no planning runs, the idle branch plays animations, lets a warband's lead
 * unit wander near its building, or starts a target search. The coroutines share planPath,
 * planningActionQueue and the scratch lists, so each step reads what the one before it wrote.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GarleVel.Battle;

using System.Linq;
using GarleVel.Utils;
public class UnitAISystem : ELNERO_MonoBehaviour, IActionManager, ICombatEntityListener
{
    /// <summary>
    /// Gates the periodic target search in the idle branch. When false, an idle lead unit that is
    /// not wandering never calls SearchForTarget.
    /// </summary>
    public bool enableTargeting = true;


    /// <summary>
    /// Orders waiting for this unit. Update treats index 0 as the current order, and QueueOrder
    /// with priority places a new order there so it takes over on the next frame.
    /// </summary>
    ELNERO_List<Order> orderQueue = new ELNERO_List<Order>();
    /// <summary>
    /// Actions planned for activeOrder. The first node is the action run each frame, and
    /// InjectAction can push a new action in front of it.
    /// </summary>
    LinkedList<BattleAction> actionQueue = new LinkedList<BattleAction>();
    /// <summary>
    /// Normally equals orderQueue[0]. Update switches it when the head of the queue changes and
    /// clears it when the order completes or is cancelled.
    /// </summary>
    Order activeOrder = null;

    /// <summary>
    /// Result of FindPathAndCreateActions, read by the planning coroutines once that coroutine
    /// returns. It gets reassigned to tempActionQueue, so both fields can name the same list; a
    /// later tempActionQueue.Clear empties it too, which is why callers copy it out before the next
    /// path step.
    /// </summary>
    ELNERO_List<BattleAction> planningActionQueue = new ELNERO_List<BattleAction>();
    /// <summary>
    /// Minimum gap in seconds between two target searches started from the idle branch.
    /// </summary>
    float maxSecondsBetweenTargetSearch = 1f;
    /// <summary>
    /// Time of the next special ability check. A value of -1 means none is scheduled, and Update
    /// then picks a time 1 to 2 seconds ahead using the two constants below.
    /// </summary>
    float nextSpecialActionCheck = -1f;
    const float minTimeBetweenSAChecks = 1f;
    const float maxTimeBetweenSAChecks = 2f;

    public bool enablePlanLogging = false;
    public bool enableUpdateLogging = false;

    /// <summary>
    /// The first wander happens 0 to 8 seconds after a lead unit becomes idle, and each later one
    /// comes 4 to 8 seconds after the previous one.
    /// </summary>
    private const float wanderDelay = 8f;
    /// <summary>
    /// Distance from the building centre at which the pull back toward the building reaches full
    /// strength in the wander code.
    /// </summary>
    private const float maxWanderDistFromBldg = 20f;
    /// <summary>
    /// Smallest random offset radius, in tiles, for a wander target. It grows to the unit's
    /// distance from its building when that distance is larger.
    /// </summary>
    private const int wanderSearchRange = 8;
    private Unit unit;
    private UnitAnimator animator;

    public Order ActiveOrder { get { return activeOrder; } }
    public LinkedList<BattleAction> ActionQueue { get { return actionQueue; } }

    /// <summary>
    /// Set on the first idle frame, which also restarts the target search timer. Cleared whenever
    /// an order is queued or the unit is dead.
    /// </summary>
    bool isIdling = false;
    public bool IsIdling { get { return isIdling; } }

    float lastTargetSearch = 0f;
    float nextWander = 0f;

    /// <summary>
    /// Filled by SetPath with the path finder's result. Cleared after each planning pass.
    /// </summary>
    ELNERO_List<Vector3> planPath = new ELNERO_List<Vector3>();

    /// <summary>
    /// Start creates this many actions of each kind, and orderPoolSize orders of each kind. The
    /// GetNextUnused methods hand out the first entry whose IsInUse is false and add a new entry
    /// when all are taken, so the pools only grow.
    /// </summary>
    const int actionPoolSize = 10;
    ELNERO_List<AttackAction> pooledAttackActions = new ELNERO_List<AttackAction>(actionPoolSize, 5);
    ELNERO_List<MoveAction> pooledMoveActions = new ELNERO_List<MoveAction>(actionPoolSize, 5);
    ELNERO_List<JumpAction> pooledJumpActions = new ELNERO_List<JumpAction>(actionPoolSize, 5);

    const int orderPoolSize = 5;
    ELNERO_List<AttackOrder> pooledAttackOrders = new ELNERO_List<AttackOrder>(orderPoolSize, 2);
    ELNERO_List<MoveOrder> pooledMoveOrders = new ELNERO_List<MoveOrder>(orderPoolSize, 2);

    ELNERO_List<SpecialAbilityAction> pooledSAActions = new ELNERO_List<SpecialAbilityAction>(2, 1);
    /// <summary>
    /// True while a planning coroutine runs. Update skips the idle branch while it is set, so a
    /// unit with no actions yet does not wander or search in the middle of planning.
    /// </summary>
    bool planningInProgress = false;
    /// <summary>
    /// Set just before each path request and cleared by SetPath. The planning coroutines poll it
    /// once per frame.
    /// </summary>
    bool waitingForPathCalc= false;
    bool isSearchingForTarget = false;
    public bool IsSearchingForTarget { get { return isSearchingForTarget; } }

    /// <summary>
    /// Scratch lists reused by every planning pass instead of being allocated per call. Their
    /// contents only hold until the next pass writes them.
    /// </summary>
    ELNERO_List<Vector3> curPath = new ELNERO_List<Vector3>();
    ELNERO_List<Vector3> savedPlanPath = new ELNERO_List<Vector3>();
    ELNERO_List<Vector3> newSubPath = new ELNERO_List<Vector3>();
    ELNERO_List<Vector3> activePath = new ELNERO_List<Vector3>();
    ELNERO_List<Vector3> copiedPath = new ELNERO_List<Vector3>();
    ELNERO_List<Vector2> possiblePerims = new ELNERO_List<Vector2>();
    ELNERO_List<BattleAction> newActionQueue = new ELNERO_List<BattleAction>();
    ELNERO_List<BattleAction> hintActions = new ELNERO_List<BattleAction>();
    ELNERO_List<BattleAction> tempActionQueue = new ELNERO_List<BattleAction>();
    /// <summary>
    /// Caches the Unit and UnitAnimator on the same object and registers as the unit's listener, so
    /// OnDeath and OnOrderReceived reach this class. It then fills the action and order pools.
    /// Update relies on unit being set here.
    /// </summary>
    void Start()
    {
        unit = gameObject.GetComponent<Unit>();
        unit.RegisterListener(this);
        animator = gameObject.GetComponent<UnitAnimator>();

        lastTargetSearch = 0f;

        for (int i = 0; i < actionPoolSize; i++)
        {
            pooledAttackActions.Add(new AttackAction(this));
        }

        for (int i = 0; i < actionPoolSize; i++)
        {
            pooledMoveActions.Add(new MoveAction(this));
        }

        for (int i = 0; i < actionPoolSize; i++)
        {
            pooledJumpActions.Add(new JumpAction(this));
        }

        for (int i = 0; i < orderPoolSize; i++)
        {
            pooledAttackOrders.Add(new AttackOrder());
        }

        for (int i = 0; i < orderPoolSize; i++)
        {
            pooledMoveOrders.Add(new MoveOrder());
        }
    }

    /// <summary>
    /// With priority, the new order goes to index 0. On the next frame Update sees that the head
    /// differs from activeOrder, cancels the old actions, marks the old order Unplanned and
    /// switches over. The old order stays in the queue behind the new one.
    /// </summary>
    public void QueueOrder(Order newOrder, bool priority = false)
    {
        if(priority)
        {
            orderQueue.Insert(0, newOrder);
        }
        else
        {
            orderQueue.Add(newOrder);
        }
    }

  
    /// <summary>
    /// Removes the first queued entry that is the same object as orderToRemove. If that order is
    /// also active, its actions are cleared, except a jump in progress (see ClearActionQueue), and
    /// it is marked Cancelled. An order that is only queued is removed without any status change.
    /// </summary>
    public void CancelOrder(Order orderToRemove)
    {
        Order aOrder = null;
        for (int i = 0; i < orderQueue.Count; i++)
        {
            aOrder = orderQueue[i];
            if (aOrder == orderToRemove)
            {
                orderQueue.Remove(aOrder);
                break;
            }
        }

        if (activeOrder != null && activeOrder == orderToRemove)
        {
            ClearActionQueue();
            activeOrder.CurrentStatus = Order.Status.Cancelled;
            activeOrder = null;
        }
    }

    /// <summary>
    /// Cancels the active order, then each queued order, and finally empties the queue. This leaves
    /// activeOrder null and no planned actions apart from a jump that is still in flight.
    /// </summary>
    public void ClearOrders()
    {
        if(activeOrder != null)
        {
            CancelOrder(activeOrder);
            activeOrder = null;
        }
          
        Order order = null;;
        for (int i = 0; i<orderQueue.Count; i++)
        {
            order = orderQueue[i];
            if (order != null)
            {
                CancelOrder(order);
            }
        }
        orderQueue.Clear();
    }

    /// <summary>
    /// Cancels every queued action and empties the queue, with one exception. If the unit is
    /// mid-jump and the first action is a JumpAction, that jump is not cancelled and is put back as
    /// the only entry, so the unit can finish landing.
    /// </summary>
    public void ClearActionQueue()
    {
        JumpAction jumpToKeep = null;
        if (actionQueue.Count > 0)
        {
            if( !(unit.IsJumping && (actionQueue.First.Value is JumpAction)) )
            {
                actionQueue.First.Value.Cancel();
            }
            else if(actionQueue.First.Value is JumpAction)
            {
                jumpToKeep = (JumpAction)actionQueue.First.Value;
            }    
                

            if (actionQueue.Count > 1)
            {
                LinkedListNode<BattleAction> currentAction = actionQueue.First.Next;
                while (currentAction != null)
                {
                    currentAction.Value.Cancel();
                    currentAction = currentAction.Next;
                }
            }
        }
        actionQueue.Clear();

        if(jumpToKeep != null)
        {
            actionQueue.AddLast(jumpToKeep);
        }
    }

    /// <summary>
    /// Gives this group member a copy of a leader's actions instead of running its own planning.
    /// Moves follow the leader's path for this unit's footprint size up to the first wall tile.
    /// Jumps reuse the leader's bigger-tile path, and attacks reuse the leader's target. The
    /// previous actions are dropped without Cancel being called, and the order is marked Planned,
    /// appended to the queue and made active.
    /// </summary>
    public void CopyAndSetActionQueueForGroup(Order order, ELNERO_List<BattleAction> actions, int groupMemNum)
    {
        actionQueue.Clear();
        for (int i = 0; i < actions.Count; i++)
        {
            BattleAction action = actions[i];
            if (action is MoveAction)
            {
                MoveAction leaderMove = (MoveAction)action;
                activePath.Clear();
                copiedPath.Clear();
                // Single-tile units take the leader's smaller-tile path, and larger units take its
                // bigger-tile path.
                activePath.AddRange(unit.IsSingleTileFootprint ? leaderMove.SmallerTilePath : leaderMove.BiggerTilePath);

                //follow the copied path only up to the first wall
                for (int p = 0; p < activePath.Count; p++)
                {
                    TileItemContainer container = Singleton<TileMap>.Instance.GetContainerAtBaseLoc(Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(activePath[p]));
                    if (container.ContainsBuilding() && container.GetBuildingItem().IsWall)
                    {
                        break;
                    }
                    copiedPath.Add(activePath[p]);
                }

                // If the leader's path starts on a wall, no node is copied and that move is left
                // out.
                if (copiedPath.Count < 1)
                {
                    continue;
                }

                //shift the end tile per group member so they do not all stop on the same spot
                Vector3 lastNode = copiedPath[copiedPath.Count - 1];
                // Example: if the leader's last tile is (10,10), member 2 ends at (9,10), member 3
                // at (9,9) and member 4 at (10,9). Any other member number keeps (10,10). The
                // original node's z is kept.
                Vector2 endTile = Singleton<TileMap>.Instance.GetBuildingTileLocationFromWorldPos(lastNode);
                if (groupMemNum == 2)
                {
                    endTile.x -= 1f;
                }
                else if (groupMemNum == 3)
                {
                    endTile.x -= 1f;
                    endTile.y -= 1f;
                }
                else if (groupMemNum == 4)
                {
                    endTile.y -= 1f;
                }
                Vector3 endPos = Singleton<TileMap>.Instance.GetWorldPosFromTileLoc(endTile);
                copiedPath[copiedPath.Count - 1] = new Vector3(endPos.x, endPos.y, lastNode.z);

                actionQueue.AddLast(CreateMoveAction(order, copiedPath, true));
            }
            else if (action is JumpAction)
            {
                // The copied jump always uses the leader's bigger-tile path, whatever this unit's
                // footprint is.
                actionQueue.AddLast(CreateJumpAction(order, ((JumpAction)action).BiggerTilePath));
            }
            else if (action is AttackAction)
            {
                AttackAction attack = CreateAttackAction(order);
                attack.target = ((AttackAction)action).target;
                actionQueue.AddLast(attack);
            }
        }

        order.CurrentStatus = Order.Status.Planned;
        orderQueue.Add(order);
        activeOrder = order;
    }

    public BattleAction CurrentAction
    {
        get
        {
            // Returns null when nothing is queued. Otherwise it returns the action Update is
            // running.
            return (actionQueue == null || actionQueue.Count <= 0) ? null : actionQueue.First.Value;
        }
    }

    ELNERO_List<Unit> unitsTargetingMe = new ELNERO_List<Unit>();
    public ELNERO_List<Unit> UnitsTargetingMe { get { return unitsTargetingMe; } }

    //bastion defensive unit
    public bool IsBastionDefensiveUnitWithinTargetingRangeOfTile(Vector2 targetTile, bool checkSpecificUnit = false)
    {
        // Only a unit in ranged defense mode can qualify. Every other unit gets false.
        if (!unit.IsUnitInRangedDefenseMode)
        {
            return false;
        }

        // With checkSpecificUnit false, the warband's longest range is used; otherwise this unit's
        // own range.
        int targetRange = !checkSpecificUnit? unit.ActiveWarband.WarbandMaxRange():unit.GetCombatStats().range;

        // Example: defense range 3, target range 2 → 3 + 2 + 2 = 7. The bastion's base location is
        // moved back by half its size to approximate its centre. A tile distance of 7 returns
        // true, and 8 returns false.
        int maxInbetweenUnitsToAllow = unit.UnitDefenseModeRange + targetRange + 2; //cause even standing on top of may not be in range if range is 1, so leniency must me added
        Vector2 baseLoc = unit.defenseBastion.GetTileMapBaseLoc();
        baseLoc.x -= unit.defenseBastion.TileBaseSizeX / 2;
        baseLoc.y -= unit.defenseBastion.TileBaseSizeY / 2;

        int dist = TileMapUtils.DistanceTileBased(baseLoc, targetTile);
        if (dist > maxInbetweenUnitsToAllow)
        {
            return false;
        }

        return true;

    }

    /// <summary>
    /// prevAction remembers last frame's action, so Update can tell when a different action has
    /// just become first.
    /// </summary>
    BattleAction updateAction;
    BattleAction prevAction;

    /// <summary>
    /// Read in OnDeath to remove this unit from that entity's UnitsTargetingMe list.
    /// </summary>
    ICombatEntity warbandUnitToAttack = null;
    public ICombatEntity WarbandUnitToAttack
    {
        get { return warbandUnitToAttack; }
        set { warbandUnitToAttack = value; }
    }

    /// <summary>
    /// Runs in three stages each frame. First it keeps activeOrder in step with the head of
    /// orderQueue and starts planning. Next it may inject a special ability action. Last it runs
    /// the first queued action, or runs the idle logic when nothing is queued or being planned.
    /// </summary>
    void Update()
    {
       

        // For a dead unit the idle flags are cleared and nothing else runs. OnDeath has already
        // emptied the orders.
        if (!unit.IsAlive())
        {
            if(activeOrder != null && (activeOrder.IsNeedsPlanning() || activeOrder.IsActivelyPlanning()) )
            {
                Debug.LogWarning("i died before planning NOOOOOO");
            }

            isIdling = false;
            isSearchingForTarget = false;
            return;
        }

        // Any queued order ends the idle and searching state, even before it has been planned.
        if(orderQueue.Count != 0)
        {
            isIdling = false;
            isSearchingForTarget = false;
        }

        // Order switching waits while the unit is jumping, so a jump in the air is never cancelled
        // by a new order. Queued actions, including the jump, still run further down.
        if (unit == null || !unit.IsJumping)
        {
            
                if (orderQueue.Count == 0)
                {
                    // nothing queued; an already active order may still need planning
                }
                else if (activeOrder == null)
                {
                    activeOrder = orderQueue[0]; //hasnt been set yet--setting brand new order for this unit

                }
                else if (!activeOrder.Equals(orderQueue[0]))
                {
                    // Reached when a different order is now at the head, for example after a
                    // priority QueueOrder. Each old action is cancelled and the old order is
                    // marked Unplanned so it can be planned again if it becomes the head later.
                    activeOrder.CurrentStatus = Order.Status.Unplanned;
                    LinkedListNode<BattleAction> currentAction = actionQueue.First;
                    while (currentAction != null)
                    {
                        currentAction.Value.Cancel();
                        currentAction = currentAction.Next;
                    }
                    actionQueue.Clear(); //doesnt match old planning for this unit-new order for this unit
                    activeOrder = orderQueue[0];
                }
                else if (activeOrder.IsReady() && actionQueue.Count == 0)
                {
                    // An order finishes once IsReady holds and all its actions have been used up.
                    // It is removed, and the next order becomes active in the same frame.
                    activeOrder.CurrentStatus = Order.Status.Completed;
                    orderQueue.Remove(activeOrder);
                    activeOrder = null;
                    //move on to next order, if there is one!
                    if(orderQueue.Count > 0)
                    {
                        activeOrder = orderQueue[0];
                    }
                }

                // Planning starts in the same frame the order becomes active. Both coroutines set
                // the status to Planning before their first yield, because StartCoroutine runs a
                // coroutine up to its first yield at once.
                if (activeOrder != null && activeOrder.IsNeedsPlanning())
                {
                    // Orders that carry hint actions go through the hinted planner. The others are
                    // planned straight to their target.
                    if (activeOrder.HintActions != null && activeOrder.HintActions.Count > 0)
                    {
                        StartCoroutine(DoPlanningWithHints(activeOrder));
                    }
                    else
                    {
                        StartCoroutine(DoPlanningWithoutHints(activeOrder));
                    }
                }
            
        }

      
        //check for special actions
        if(nextSpecialActionCheck < 0)
        {
            // The first check is scheduled 1 to 2 seconds ahead of the first frame.
            nextSpecialActionCheck = Time.time + UnityEngine.Random.Range(minTimeBetweenSAChecks, maxTimeBetweenSAChecks);
        }
        // Special abilities are not checked during replay, base building or base view states.
        if(Singleton<GameManager>.Instance.CurrentState != GameData.GameStates.tilemap_replay_video && Singleton<GameManager>.Instance.CurrentState != GameData.GameStates.tilemap_base_building && Singleton<GameManager>.Instance.CurrentState != GameData.GameStates.tilemap_view_base
            && Time.time > nextSpecialActionCheck)
        {
            bool foundUnusedSpecialAbility = false;
            for(int sa = 0; sa < unit.Abilities.Length; sa++)
            {
                if(unit.Abilities[sa].IsReady())
                {
                    foundUnusedSpecialAbility = true;
                    break;
                }
            }

            // When no ability is ready, or a special ability action is already first, the check
            // time is not moved. In that case the check repeats every frame until an injection
            // happens.
            if(foundUnusedSpecialAbility)
            {
                //add SA action for planning
                //only IF current action is not a sa action already!
                if(actionQueue.Count == 0 || !(actionQueue.First.Value is SpecialAbilityAction))
                {
                    nextSpecialActionCheck = Time.time + UnityEngine.Random.Range(minTimeBetweenSAChecks, maxTimeBetweenSAChecks);
                    SpecialAbilityAction a = GetNextUnusedSpecialAbilityAction();
                    // The action goes to the front of the queue, so it runs before the action that
                    // was current.
                    InjectAction(a);
                }
           
            }
        
        }
       

        if(actionQueue.Count > 0)
        {
            
            // While an attack animation plays, no action advances.
            if (animator != null && animator.IsPlayingAttackAnim())
            {
                return;
            }

            updateAction = actionQueue.First.Value;

            // While the FUX battle pause is on, the unit only plays idle and no action advances.
            if (Singleton<FUXManager>.Exists() && Singleton<FUXManager>.Instance.FUX_BattlePaused)
            {
                animator.PlayIdle();
                return;
            }


            // A finished action is completed and removed, and the next one is picked up in the
            // same frame.
            if(updateAction.IsComplete())
            {
                updateAction.Complete();
                actionQueue.Remove(updateAction);
                if(actionQueue.Count > 0)
                {
                    updateAction = actionQueue.First.Value;
                }
            }

            // The first time a move action runs, or after it is reset, the first node of each of
            // its paths is dropped if that path has more than one node. A path with one node is
            // left as it is.
            if(updateAction != prevAction || updateAction.IsReset)
            {
                if(updateAction is MoveAction)
                {
                    updateAction.IsReset = false;
                    if(((MoveAction)updateAction).SmallerTilePath.Count > 1)
                    {
                        ((MoveAction)updateAction).SmallerTilePath.RemoveAt(0);
                    }
                    if (((MoveAction)updateAction).BiggerTilePath.Count > 1)
                    {
                        ((MoveAction)updateAction).BiggerTilePath.RemoveAt(0);
                    }
                }
            }
            prevAction = updateAction;

            // Act only runs on frames where Think returns true.
            if (updateAction != null && updateAction.Think())
            {
                updateAction.Act();
            }
        }
        else if(!planningInProgress)
        {
            // Idle logic runs only when the action queue is empty and no planning coroutine is
            // running.
            UpdateIdleUnit();
        }
    }

    /// <summary>
    /// There is no yield before the flag reset, so StartCoroutine runs this to the end at once. The
    /// searching flag is set and cleared within the same frame.
    /// </summary>
    private IEnumerator SearchForTargetCoroutine()
    {
        unit.ActiveWarband.SearchForTarget();
        isSearchingForTarget = false;
        yield break;
    }
    /// <summary>
    /// Runs every frame the unit has no actions and is not planning. It plays the idle or work
    /// animation first. A lead unit of an idle warband then either wanders when realm units are
    /// shown or searches for targets at most once per maxSecondsBetweenTargetSearch. For other
    /// warband members, it can cancel the leader's actions when the warband's attack target has
    /// died while the leader is still hitting a live wall.
    /// </summary>
    private void UpdateIdleUnit()
    {
        if (!isIdling)
        {
          isIdling = true;
          lastTargetSearch = Time.time;
        }

        if (animator != null) { 
        // A worker with no orders faces its building and plays the attack animation as a working
        // pose, unless the building is tagged workshop.
        if (unit.HasTag("worker") && orderQueue.Count == 0)
        {
                GameData.BuildingInstance bi = Singleton<GameManager>.Instance.CurrentRealm.BuildingManager.FindBuilding(unit.Data.location);
                if (!bi.template.HasTag("workshop"))
                {
                    unit.animator.Facing = DirectionUtils.determine6WayDirection(transform.position, bi.tile.transform.position);
                    animator.PlayAttack();
                }
        }
        else{
            animator.PlayIdle();
        }
        }

        if (unit.ActiveWarband != null && unit.ActiveWarband.LeadUnit == unit
            && unit.ActiveWarband.IsWarbandIdle())
        {
                //only wander around when graphics top is active, when offscreen it's a waste of perf
                if (QualityManager.ShouldShowRealmUnits())
                {
                    // A nextWander of 0 means unscheduled. It is only set here, so the first
                    // wander comes 0 to 8 seconds after this point.
                    if (nextWander == 0f)
                    {
                        nextWander = Time.time + UnityEngine.Random.Range(0f, wanderDelay);
                    }
                    if (Time.time > nextWander)
                    {
                        bool doWander = true;
                        GameData.BuildingInstance bi = Singleton<GameManager>.Instance.CurrentRealm.BuildingManager.FindBuilding(unit.Data.location);
                        Vector2 newTargetPos;
                        // A worker picks a perimeter offset whose x and y are both below 60% of
                        // the building's size and walks to the base location minus that offset.
                        // Example: for a 5 by 5 building, only offsets with x < 3 and y < 3 are
                        // kept.
                        if (unit.HasTag("worker"))
                        {
                            newTargetPos = bi.tile.TileMapBaseLoc;
                            possiblePerims.Clear();
                            for (int i = 0; i < bi.tile.Perimeter.Count; i++)
                            {
                                Vector2 p = bi.tile.Perimeter[i];
                                if (p.x < bi.tile.TileBaseSizeX * .6f && p.y < bi.tile.TileBaseSizeY * .6f)
                                {
                                    possiblePerims.Add(p);
                                }
                            }
                            Vector2 p2 = possiblePerims[UnityEngine.Random.Range(0, possiblePerims.Count)];
                            newTargetPos -= p2;
                        }
                        else
                        {
                            // Example: unit at (50,50), building centre at (40,50), distance 10 →
                            // radius max(8, 10) = 10. A random offset of (5,0) gives (55,50),
                            // which is 15 from the centre → factor 0.75. Moving 7.5 tiles toward
                            // the centre gives 47.5, which becomes 47 after clamping.
                            int maxWanderSearchRange = (int)Mathf.Max(wanderSearchRange, (bi.tile.TileMapBaseLoc - unit.TileMapBaseLoc).magnitude); //if unit is already outside max wander range, make the search range higher so it actually adds up to something
                            // The integer Random.Range excludes its upper bound, so each offset
                            // lies between -radius and radius - 1.
                            int xdir = UnityEngine.Random.Range(-maxWanderSearchRange, maxWanderSearchRange);
                            int ydir = UnityEngine.Random.Range(-maxWanderSearchRange, maxWanderSearchRange);
                            newTargetPos = new Vector2(unit.TileMapBaseLoc.x + xdir, unit.TileMapBaseLoc.y + ydir);
                            Vector2 center = bi.tile.TileMapBaseLoc - bi.tile.Perimeter[0];
                            float distFromBldg = (center - newTargetPos).magnitude / maxWanderDistFromBldg;
                            distFromBldg = Mathf.Clamp(distFromBldg, 0, 1);
                            Vector2 dir = (center - newTargetPos).normalized;
                            newTargetPos += dir * maxWanderSearchRange * distFromBldg;
                            // Keeps the target inside the tile map and truncates it to whole tiles
                            // before the tile lookup below.
                            newTargetPos = new Vector2((int)Mathf.Clamp(newTargetPos.x, 0, Singleton<TileMap>.Instance.Tiles.GetLength(0) - 1), (int)Mathf.Clamp(newTargetPos.y, 0, Singleton<TileMap>.Instance.Tiles.GetLength(1) - 1));

                            Building b = Singleton<TileMap>.Instance.Tiles[(int)newTargetPos.x, (int)newTargetPos.y].GetBuildingItem();

                            // A wall tile blocks the wander. A tile inside another building's
                            // footprint is allowed.
                            if (b != null && b.IsWall)
                            {
                                doWander = false;
                            }
                            else if (b != null && b.Footprint != null)
                            {
                                //if bldg is not in wall, currently ok to wander inside buildings
                                doWander = true;
                            }


                            //additional check for destroyed buildings
                            //if the building has become a destroyed building, its bounds will be within its flattened wall!
                            //this checks for this situation by checking the surrounding walls based on the new destroyed center--
                            //checks all perims to see if ok to wander or not
                            if (!doWander && b != null && b.IsWall && b.Perimeter != null)
                            {
                                // Scans the wall's perimeter tiles in order. The first tile that
                                // is not a wall allows the wander and becomes the new target. If
                                // every perimeter tile is a wall, doWander stays false.
                                ELNERO_List<Vector2> perims = b.Perimeter;
                                for (int p = 0; p < perims.Count; p++)
                                {
                                    Vector2 p2 = perims[p];
                                    newTargetPos = b.TileMapBaseLoc - p2;
                                    Building b2 = Singleton<TileMap>.Instance.Tiles[(int)newTargetPos.x, (int)newTargetPos.y].GetBuildingItem();
                                    if (b2 != null && b2.IsWall)
                                    {
                                        doWander = false;
                                    }
                                    else if (b2 != null && b2.Footprint != null)
                                    {
                                        //if it's within a building footprint, currently allowed to be there
                                        doWander = true;
                                        break;
                                    }
                                    else
                                    {
                                        doWander = true;
                                        break;
                                    }
                                }
                            }


                        }

                        // The wander goes out as a move order through the warband, so it returns
                        // to this unit as an ordinary order. The next wander is scheduled whether
                        // or not one was issued.
                        if (doWander)
                        {
                            Target t = Target.CreateForWaypoint(newTargetPos);

                            Order order = GarleVel.Battle.OrderFactory.CreateMoveOrder(t, unit);
                            unit.ActiveWarband.IssueOrder(order);
                        }
                        nextWander = Time.time + UnityEngine.Random.Range(wanderDelay / 2, wanderDelay);
                    }
                }
                else
                {
                    // When realm units are not shown, the lead unit searches for targets instead
                    // of wandering, at most once per maxSecondsBetweenTargetSearch.
                    float timeSinceLastTargetSearch = Time.time - lastTargetSearch;
                    if (!isSearchingForTarget && enableTargeting && timeSinceLastTargetSearch > maxSecondsBetweenTargetSearch)
                    {
                        isSearchingForTarget = true;
                        lastTargetSearch = Time.time;
                        StartCoroutine(SearchForTargetCoroutine());
                    }
                }
            
        }else if(unit.ActiveWarband != null && unit.ActiveWarband.LeadUnit != unit 
            && unit.ActiveWarband.currentOrder is AttackOrder && ((AttackOrder)unit.ActiveWarband.currentOrder).target != null && ((AttackOrder)unit.ActiveWarband.currentOrder).target.GetEntity() != null && !((AttackOrder)unit.ActiveWarband.currentOrder).target.GetEntity().IsAlive())
        {
            // A non-lead member whose warband attack target has died checks the leader. If the
            // leader's first action is an attack on a live wall, all of the leader's actions are
            // cancelled.
            if(unit.ActiveWarband.LeadUnit != null && unit.ActiveWarband.LeadUnit.AiSystem != null
                && unit.ActiveWarband.LeadUnit.AiSystem.ActionQueue != null && unit.ActiveWarband.LeadUnit.AiSystem.ActionQueue.Count > 0
                && unit.ActiveWarband.LeadUnit.AiSystem.ActionQueue.First.Value is AttackAction)
            {
                AttackAction aa = unit.ActiveWarband.LeadUnit.AiSystem.ActionQueue.First.Value as AttackAction;
                if(aa.target != null && aa.target.GetEntity() != null && aa.target.GetEntity().IsAlive() && aa.target.GetEntity() is Building && ((Building)aa.target.GetEntity()).IsWall)
                {
                    unit.ActiveWarband.LeadUnit.AiSystem.CancelAll();
                }
            }
        }
    }
    /// <summary>
    /// Plans an order that has no hints. It marks the order Planning and optionally waits out
    /// preplanningPauseSecs. It then paths from the unit's position to the order's target on the
    /// ground or air grid. If the order is still current, the resulting actions replace
    /// actionQueue; an empty result cancels the order.
    /// </summary>
    private IEnumerator DoPlanningWithoutHints(Order order)
    {
        planningInProgress = true;
        order.CurrentStatus = Order.Status.Planning;
        if (order.preplanningPauseSecs > 0)
        {
            yield return new WaitForSeconds(order.preplanningPauseSecs);
            // After the pause, planning stops if the order was cancelled, replaced as active
            // order, or is no longer the warband's current order. The order is then set back to
            // Unplanned.
            if (order.IsCancelled() || activeOrder != order || !order.IsSame(unit.ActiveWarband.currentOrder))
            {
                planningInProgress = false;
                order.CurrentStatus = Order.Status.Unplanned;
                yield break;
            }
        }

        bool isAttack = false;
        Target targ = null;
        if (order is AttackOrder)
        {
            isAttack = true;
            targ = ((AttackOrder)order).target;
        }
        else if (order is MoveOrder)
        {
            targ = ((MoveOrder)order).target;
        }
        else
        {
            // Only attack and move orders can be planned. Any other order type throws here.
            throw new System.NotImplementedException("Unable to plan orders of type: " + order.GetType());
        }

        // Ground units path on the warband's combined ground grid, and others on the air grid.
        if (unit.isGroundItem)
        {
            yield return StartCoroutine(FindPathAndCreateActions(targ, transform.position, isAttack, order, unit.GetCombinedWarbandNodeGroundMap()));
        }
        else
        {
            yield return StartCoroutine(FindPathAndCreateActions(targ, transform.position, isAttack, order, unit.GetCombinedWarbandNodeAirMap()));
        }

        // The same validity check is repeated because the order can change during the frames spent
        // waiting for the path.
        if (order.IsCancelled() || activeOrder != order || !order.IsSame(unit.ActiveWarband.currentOrder))
        {
            planningInProgress = false;
            yield break;
        }

        // The planned actions replace the queue without Cancel being called on the old ones.
        actionQueue.Clear();
        for (int i = 0; i < planningActionQueue.Count; i++)
        {
            actionQueue.AddLast(planningActionQueue[i]);
        }
        planningActionQueue.Clear();

        planPath.Clear();
        planningInProgress = false;

        if (actionQueue.Count > 0)
        {
            order.CurrentStatus = Order.Status.Planned;
        }
        else
        {
            // An empty plan means no path was found. CancelOrder marks the order Cancelled, so
            // Update moves on to the next order.
            CancelOrder(order); // no path found, just cancel the order and move along
        }

        // The unit is only told that planning is complete when the order is still active, not
        // cancelled, and still the warband's current order.
        if (order == activeOrder && !order.IsCancelled() && order.IsSame(unit.ActiveWarband.currentOrder)) { unit.OnAIPlanningComplete(order, actionQueue); }

    }

    /// <summary>
    /// Plans an order from its hint actions. For a drawn path each hint becomes one leg, planned
    /// from where the previous leg ended. Otherwise a ground unit plans only up to the first live
    /// wall attack in the hints, or straight to the target when there is none. Legs are collected
    /// in newActionQueue and copied into actionQueue at the end.
    /// </summary>
    private IEnumerator DoPlanningWithHints(Order order)
    {
        if (order.HintActions == null || order.HintActions.Count < 1)
        {
            planningInProgress = false;
            yield break;
        }

        // The hints are copied first, so changes to order.HintActions during the yields below do
        // not affect the loop.
        hintActions.Clear();
        hintActions.AddRange(order.HintActions);

        planningInProgress = true;
        order.CurrentStatus = Order.Status.Planning;

        if (order.preplanningPauseSecs > 0)
        {
            yield return new WaitForSeconds(order.preplanningPauseSecs);
            // Unlike the plain planner, a failed check after the pause also cancels the order
            // before setting it back to Unplanned.
            if (order.IsCancelled() || activeOrder != order || !order.IsSame(unit.ActiveWarband.currentOrder))
            {
                planningInProgress = false;
                CancelOrder(order);
                order.CurrentStatus = Order.Status.Unplanned;
                yield break;
            }
        }

        bool isAttack = false;
        Target targ = null;
        if (order is AttackOrder) {
            isAttack = true;
            targ = ((AttackOrder)order).target;
        }
        else if (order is MoveOrder)
        {
            targ = ((MoveOrder)order).target;
        }
        else
        {
            throw new System.NotImplementedException("Unable to plan orders of type: " + order.GetType());
        }

        newActionQueue.Clear();

        // Drawn path: hints are handled in order, and prevNodePos carries each leg's end point
        // into the next leg.
        if (order.IsFromDrawnPath)
        {
            PathGridNode[,] pathingGrid = unit.GetCombinedWarbandNodeGroundMap();
            
            Vector3 prevNodePos = transform.position;
            AttackAction attack = null;
            for (int i = 0; i < hintActions.Count; i++)
            {
                BattleAction action = hintActions[i];
                // An attack whose target is alive becomes an attack leg. An attack on a dead
                // target falls to the else branch and becomes a move to that target's waypoint.
                if (action is AttackAction && (((AttackAction)action).target.GetEntity().IsAlive()))
                {
                    attack = (AttackAction)action;
                    // For a ground unit attacking a wall, every footprint tile of that wall gets
                    // its isWallBeingTargettedCount raised on the ground grid that is then used
                    // for pathing.
                    if (unit.isGroundItem && ((AttackAction)action).target.GetEntity() is Building && ((Building)((AttackAction)action).target.GetEntity()).IsWall)
                    {
                        //for ground unit, starting pos can be set to wall pos if only one wall left to get to the target
                        Building bldg = (Building)attack.target.GetEntity();
                        for (int oi = 0; oi < bldg.Footprint.Count; oi++)
                        {
                            Vector2 offset = bldg.Footprint[oi];
                            Vector2 tilePos = bldg.GetTileMapBaseLoc() + offset;
                            pathingGrid[(int)tilePos.x, (int)tilePos.y].isWallBeingTargettedCount++;
                        }
                    }

                    Target newTarget = attack.target;
                    // The waypoint is cleared so FindPathAndCreateActions picks the closest
                    // reachable tile to the target itself.
                    newTarget.SetWaypoint(Target.emptyVector2);
                    if (unit.isGroundItem)
                    {
                        yield return StartCoroutine(FindPathAndCreateActions(newTarget, prevNodePos, true, order, pathingGrid, true));
                    }
                    else
                    {
                        yield return StartCoroutine(FindPathAndCreateActions(newTarget, prevNodePos, true, order, unit.GetCombinedWarbandNodeAirMap(), true));
                    }
                    

                    if (order.IsCancelled() || activeOrder != order || !order.IsSame(unit.ActiveWarband.currentOrder))
                    {
                        planningInProgress = false;
                        yield break;
                    }

                    // Each planned action is tagged with the hint it came from, and wall attacks
                    // are noted for the subunit stop below.
                    bool containsWallAttack = false;
                    for (int p = 0; p < planningActionQueue.Count; p++)
                    {
                        planningActionQueue[p].FromHintAction = action;
                        if(planningActionQueue[p] is AttackAction)
                        {
                            ICombatEntity ent = ((AttackAction)planningActionQueue[p]).target.GetEntity();
                            if (ent is Building && ((Building)ent).IsWall)
                            {
                                containsWallAttack = true;
                            }
                        }
                        
                    }
                    newActionQueue.AddRange(planningActionQueue);

                    if (containsWallAttack && unit.ActiveWarband.LeadUnit != unit) //for subunits, do not plan past the leadunits actions, or they will be out of sync
                    {
                        break;
                    }

                    // The next leg starts at the end of this leg's last move that has a path; the
                    // loop runs backwards and stops at the first such move it finds, which is the
                    // latest one.
                    for (int p = planningActionQueue.Count - 1; p >= 0; p--)
                    {
                        if (planningActionQueue[p] is MoveAction && ((MoveAction)planningActionQueue[p]).BiggerTilePath != null && ((MoveAction)planningActionQueue[p]).BiggerTilePath.Count > 0)
                        {
                            MoveAction ma = (MoveAction)planningActionQueue[p];
                            prevNodePos = ma.BiggerTilePath[ma.BiggerTilePath.Count - 1];
                            break;
                        }
                    }
                }
                else
                {
                    MoveAction move = null;
                    if (action is MoveAction)
                    {
                        move = (MoveAction)action;
                    }
                    else
                    {
                        // The dead target's waypoint becomes a plain move destination.
                        move = CreateMoveAction(order, null);
                        move.target = Target.CreateForWaypoint(((AttackAction)action).target.GetWaypointLocation());
                    }

                    if (unit.isGroundItem)
                    {
                        yield return StartCoroutine(FindPathAndCreateActions(move.target, prevNodePos, false, order, pathingGrid, true));
                    }
                    else
                    {
                        yield return StartCoroutine(FindPathAndCreateActions(move.target, prevNodePos, false, order, unit.GetCombinedWarbandNodeAirMap(), true));
                    }

                    if (order.IsCancelled() || activeOrder != order || !order.IsSame(unit.ActiveWarband.currentOrder))
                    {
                        planningInProgress = false;
                        yield break;
                    }

                    bool containsWallAttack = false;
                    for (int p = 0; p < planningActionQueue.Count; p++)
                    {
                        // As in the attack branch, each action is tagged with its hint, and a wall
                        // attack found among them stops a subunit's planning.
                        planningActionQueue[p].FromHintAction = action;

                        if (planningActionQueue[p] is AttackAction)
                        {
                            ICombatEntity ent = ((AttackAction)planningActionQueue[p]).target.GetEntity();
                            if (ent is Building && ((Building)ent).IsWall)
                            {
                                containsWallAttack = true;
                            }
                        }
                    }
                    newActionQueue.AddRange(planningActionQueue);

                    if (containsWallAttack && unit.ActiveWarband.LeadUnit != unit) //for subunits, do not plan past the leadunits actions, or they will be out of sync
                    {
                        break;
                    }

                    for (int p = planningActionQueue.Count - 1; p >= 0; p--)
                    {
                        if (planningActionQueue[p] is MoveAction && ((MoveAction)planningActionQueue[p]).BiggerTilePath != null && ((MoveAction)planningActionQueue[p]).BiggerTilePath.Count > 0)
                        {
                            MoveAction ma = (MoveAction)planningActionQueue[p];
                            prevNodePos = ma.BiggerTilePath[ma.BiggerTilePath.Count - 1];
                            break;
                        }
                    }
                }
            }
        }
        else
        {

            // Without a drawn path, at most one path request is made. It goes either to the first
            // live wall attack or to the order's own target.
            int firstWallAttackIndex = -1;

            PathGridNode[,] pathingGrid = unit.GetCombinedWarbandNodeGroundMap();
            if (unit.isGroundItem)
            {
                //first check for wall attacks
                for (int i = 0; i < hintActions.Count; i++)
                {
                    BattleAction action = hintActions[i];
                    if (action is AttackAction)
                    {
                        AttackAction oldAttack = (AttackAction)action;
                        if (oldAttack.target.GetEntity() is Building)
                        {
                            Building bldg = (Building)oldAttack.target.GetEntity();
                            if (bldg.IsWall && bldg.IsAlive())
                            {
                                // Only the first live wall in the hints is used, and its footprint
                                // tiles are marked on the ground grid.
                                firstWallAttackIndex = i;

                                //set all footprint nodes to targeted
                                for (int oi = 0; oi < bldg.Footprint.Count; oi++)
                                {
                                    Vector2 offset = bldg.Footprint[oi];
                                    Vector2 tilePos = bldg.GetTileMapBaseLoc() + offset;
                                    pathingGrid[(int)tilePos.x, (int)tilePos.y].isWallBeingTargettedCount++;
                                }
                                break;
                            }
                        }
                        
                    }
                }
            }

            if (firstWallAttackIndex < 0)
            {
                // For attack orders the waypoint is cleared so the closest tile to the target is
                // chosen afresh.
                if(isAttack)
                {
                    //clear waypoint
                    targ.SetWaypoint(Target.emptyVector2);
                }

                if (unit.isGroundItem)
                {
                    yield return StartCoroutine(FindPathAndCreateActions(targ, transform.position, isAttack, order, pathingGrid, true));
                }
                else
                {
                    yield return StartCoroutine(FindPathAndCreateActions(targ, transform.position, isAttack, order, unit.GetCombinedWarbandNodeAirMap(), true));
                }

                if (order.IsCancelled() || activeOrder != order || !order.IsSame(unit.ActiveWarband.currentOrder))
                {
                    planningInProgress = false;
                    yield break;
                }

                newActionQueue.Clear();
                newActionQueue.AddRange(planningActionQueue);
            }
            else
            {
                //plan up until first attack on wall and stop!!-attack on wall will remain planned by UnitManager
                AttackAction attack = (AttackAction)hintActions[firstWallAttackIndex];
                Target newTarget = attack.target;
                newTarget.SetWaypoint(Target.emptyVector2);

                // firstWallAttackIndex is only set for ground units, so the ground grid is always
                // the right one here.
                yield return StartCoroutine(FindPathAndCreateActions(newTarget, transform.position, true, order, pathingGrid, true));

                if (order.IsCancelled() || activeOrder != order || !order.IsSame(unit.ActiveWarband.currentOrder))
                {
                    planningInProgress = false;
                    yield break;
                }

                newActionQueue.Clear();
                newActionQueue.AddRange(planningActionQueue);
            }

        }

        // A last validity check before anything replaces actionQueue.
        if (order.IsCancelled() || activeOrder != order || !order.IsSame(unit.ActiveWarband.currentOrder))
        {
            planningInProgress = false;
            yield break;
        }

        // The collected legs replace the queue without Cancel being called on the old actions.
        actionQueue.Clear();
        for (int i = 0; i < newActionQueue.Count; i++)
        {
            actionQueue.AddLast(newActionQueue[i]);
        }
        newActionQueue.Clear();

        planPath.Clear();
        planningInProgress = false;

        if (actionQueue.Count > 0)
        {
            order.CurrentStatus = Order.Status.Planned;
        }
        else
        {
            CancelOrder(order); // no path found, just cancel the order and move along
        }

        // On success the unit receives the final action queue through OnAIPlanningComplete.
        if (order == activeOrder && !order.IsCancelled()) { unit.OnAIPlanningComplete(order, actionQueue); }

    }



    /// <summary>
    /// Asks the path finder for a path from fromPos to the target and turns it into actions in
    /// planningActionQueue. On the ground, the path is split at wall tiles into moves, jumps or
    /// attacks. In the air, it becomes a single move, plus an attack when isAttack is set. If the
    /// order stops being current during any wait, planningActionQueue is emptied and the coroutine
    /// ends.
    /// </summary>
    private IEnumerator FindPathAndCreateActions(Target targ, Vector3 fromPos, bool isAttack, Order order, PathGridNode[,] pathingNodeMap, bool fromHints = false)
    {
        Vector2 targetPos = targ.GetWaypointLocation();

        if (isAttack)
        {
            // An attack with no waypoint, or on a unit, gets its tile from
            // BattleManager.FindClosestTile. That call is given the tiles the warband is about to
            // occupy and the unit's starting tile. If no tile is found, the waypoint location is
            // kept.
            if (targetPos == Target.emptyVector2 || targ.GetEntity() is Unit)
            {
                TargetTile targetWaypoint = null;

                // hitboxes are the same size as footprints...->>!Buildings and Units both are the same sizes as their footprints, so we can check ANY tile occupied for this target
                TargetTile fromWaypoint = new TargetTile();
                fromWaypoint.tileLoc = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(fromPos);
                if (unit.isGroundItem)
                {
                    targetWaypoint = Singleton<BattleManager>.Instance.FindClosestTile(unit, targ.GetEntity(), unit.GetAllWarbandToBeOccupiedGroundTiles(), fromWaypoint);
                }
                else
                {
                    targetWaypoint = Singleton<BattleManager>.Instance.FindClosestTile(unit, targ.GetEntity(), unit.GetAllWarbandToBeOccupiedAirTiles(), fromWaypoint);
                }
                
                if(targetWaypoint != null)
                    targetPos = targetWaypoint.tileLoc;
            }
        }

        if (order.IsCancelled() || activeOrder != order || !order.IsSame(unit.ActiveWarband.currentOrder))
        {
            planningActionQueue.Clear();
            planPath.Clear();
            yield break;
        }


        // Don't plan path to building if target is in building
        TileItemContainer container = Singleton<TileMap>.Instance.GetContainerAtBaseLoc(targetPos);
        // When the target tile lies inside a building's footprint, the closest perimeter tile to
        // the unit is used instead. It is also written back into the Target, so callers holding
        // the same Target see the change.
        if (container != null && container.ContainsBuilding() && container.GetBuildingItem().IsInFootprint(targetPos))
        {
            Vector2 closestTile = container.GetBuildingItem().FindClosestPerimeter(unit.GetTileMapBaseLoc());
            targ.SetWaypoint(closestTile);
            targetPos = closestTile;
        }



        bool findExactEndPos = false; // ugly, but if attack find the exact position he would end.

        if (isAttack)
        {
            findExactEndPos = true;
        }

        if (order.IsCancelled() || activeOrder != order || !order.IsSame(unit.ActiveWarband.currentOrder))
        {
            planningActionQueue.Clear();
            planPath.Clear();
            yield break;
        }
        waitingForPathCalc = true;
        // SetPath is the callback. The target tile is converted to a world position at the unit's
        // own z.
        Singleton<PathFinder2D>.Instance.InsertInQueue(unit, fromPos, Singleton<TileMap>.Instance.GetWorldPosFromTileLoc((int)targetPos.x, (int)targetPos.y, transform.position.z), SetPath, pathingNodeMap, Vector3.zero, -1, findExactEndPos);

        // Waits one frame at a time until SetPath clears the flag, checking each time that the
        // order is still current.
        while (waitingForPathCalc)
        {
            if (order.IsCancelled() || activeOrder != order || !order.IsSame(unit.ActiveWarband.currentOrder))
            {
                planningActionQueue.Clear();
                planPath.Clear();
                yield break;
            }
            yield return null;
        }


        // With no path, an attack order still gets one attack action on the target, and a move
        // order gets no actions.
        if (planPath.Count == 0)
        {
            planningActionQueue.Clear();
            planPath.Clear();

            if (isAttack)
            {
                AttackAction attack = CreateAttackAction(order);
                attack.target = Target.CreateForCombatEntity(targ.GetEntity(),targetPos);
                tempActionQueue.Add(attack);
                planningActionQueue = tempActionQueue;
            }

            yield break;
        }


        tempActionQueue.Clear();

        // The path is walked node by node. Free nodes are collected into curPath. At each new
        // wall, the collected nodes become a move followed by a jump over the wall, an attack on
        // it, or a ranged approach.
        if (unit.isGroundItem)
        {
            //split the path at walls: move up to each wall, then jump over it, attack it, or attack from range
            curPath.Clear();
            savedPlanPath.Clear();
            savedPlanPath.AddRange(planPath);

            TileItem curItem = null;
            int range = unit.GetCombatStats().range;
            // An impossible position stands for "no jump pending". Otherwise skipToThisNode holds
            // the landing node of the last jump.
            Vector3 unsetV3 = new Vector3(-999f, -999f, -999f);
            Vector3 skipToThisNode = unsetV3;

            // Example for a melee unit: free F1, F2, wall W, W, free F3 → move to F2, attack W
            // with F2's tile as waypoint, then a tail move over the remaining nodes, then a final
            // attack when isAttack is set. For a unit that jumps walls, the attack on W becomes a
            // jump F2 → W → W → F3.
            for (int spp = 0; spp < savedPlanPath.Count; spp++)
            {
                Vector3 node = savedPlanPath[spp];

                //nodes covered by a planned jump are skipped
                if (skipToThisNode != unsetV3)
                {
                    // Nodes under a planned jump are skipped until the landing node, which is then
                    // handled like any other node.
                    if (node == skipToThisNode)
                    {
                        skipToThisNode = unsetV3;
                    }
                    else
                    {
                        continue;
                    }
                }

                Vector2 tilePos = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(node);
                Building item = Singleton<TileMap>.Instance.GetBuildingTileItemAtBaseLoc(tilePos);
                // Buildings that are not walls count as free path.
                if (item != null && !item.IsWall)
                {
                    item = null;
                }

                if (item == null)
                {
                    curItem = null;
                    curPath.Add(node);

                    //whole path is free of walls: ranged attackers only need to get within range
                    if (curPath.Count == savedPlanPath.Count && isAttack && range > 1 && fromHints && tempActionQueue.Count < 1)
                    {
                        // Reached only on the last node of a fully free path, for a ranged
                        // attacker planning from hints with nothing queued yet. The unit then
                        // stops at the first node within range instead of walking the whole path.
                        yield return StartCoroutine(FindSubPathWithinRangeAndCreateActions(curPath, range, pathingNodeMap, targetPos, order, targ.GetEntity()));
                        if (order.IsCancelled() || activeOrder != order || !order.IsSame(unit.ActiveWarband.currentOrder))
                        {
                            planningActionQueue.Clear();
                            planPath.Clear();
                            savedPlanPath.Clear();
                            yield break;
                        }
                    }
                }
                else if (curItem != null && item == curItem)
                {
                    curPath.Add(node);
                }
                else if (curItem != null || curPath.Count > 0)
                {
                    // Enemy units, and any unit in base building or base view states, jump walls
                    // instead of attacking them.
                    bool jumpsWalls = unit.GetTeam() == GameData.Team.Enemy || Singleton<GameManager>.Instance.CurrentState == GameData.GameStates.tilemap_base_building || Singleton<GameManager>.Instance.CurrentState == GameData.GameStates.tilemap_view_base;
                    if (range <= 1 || jumpsWalls)
                    {
                        MoveAction move = CreateMoveAction(order, curPath, false);
                        move.target = Target.CreateForWaypoint(Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(curPath[curPath.Count - 1]));
                        tempActionQueue.Add(move);

                        if (jumpsWalls)
                        {
                            //for enemies in base, jump from the last free node over the wall nodes
                            bool useNext = false;
                            // The jump starts at the last free node, covers every following wall
                            // node, and ends on the first node that is not a wall.
                            ELNERO_List<Vector3> jumpPath = new ELNERO_List<Vector3>();
                            for (int j = 0; j < savedPlanPath.Count; j++)
                            {
                                if (!useNext && savedPlanPath[j] == curPath[curPath.Count - 1])
                                {
                                    jumpPath.Add(savedPlanPath[j]);
                                    useNext = true;
                                }
                                else if (useNext)
                                {
                                    jumpPath.Add(savedPlanPath[j]);
                                    Building b = Singleton<TileMap>.Instance.GetBuildingTileItemAtBaseLoc(Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(savedPlanPath[j]));
                                    if (b == null || !b.IsWall)
                                    {
                                        break;
                                    }
                                }
                            }
                            JumpAction jump = CreateJumpAction(order, jumpPath);
                            // The nodes covered by the jump are skipped by the check at the top of
                            // the loop.
                            skipToThisNode = jumpPath[jumpPath.Count - 1];
                            tempActionQueue.Add(jump);
                        }
                        else
                        {
                            AttackAction attack = CreateAttackAction(order);
                            attack.target = Target.CreateForCombatEntity(item, Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(curPath[curPath.Count - 1]));
                            tempActionQueue.Add(attack);
                        }

                        curItem = item;
                        curPath.Clear();
                        curPath.Add(node);
                    }
                    else
                    {
                        // A ranged unit stops within range of the wall and attacks it from there.
                        // When planning from hints, nothing past the first such wall is planned.
                        yield return StartCoroutine(FindSubPathWithinRangeAndCreateActions(curPath, range, pathingNodeMap, tilePos, order, item));
                        if (order.IsCancelled() || activeOrder != order || !order.IsSame(unit.ActiveWarband.currentOrder))
                        {
                            planningActionQueue.Clear();
                            planPath.Clear();
                            savedPlanPath.Clear();
                            yield break;
                        }

                        curItem = item;
                        curPath.Clear();
                        curPath.Add(node);
                        if (fromHints)
                        {
                            break;
                        }
                    }
                }
            }

            // Leftover nodes become a final move unless, when planning from hints, something is
            // queued whose last entry is not a jump.
            if (curPath.Count > 0 && (tempActionQueue.Count < 1 || !fromHints || tempActionQueue[tempActionQueue.Count - 1] is JumpAction))
            {
                MoveAction move = CreateMoveAction(order, curPath, false);
                move.target = Target.CreateForWaypoint(Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(curPath[curPath.Count - 1]));
                tempActionQueue.Add(move);
                curPath.Clear();
            }

            // An attack plan always ends with an attack action. One is added on the order's target
            // unless the last action is already an attack.
            if (isAttack && (tempActionQueue.Count < 1 || !(tempActionQueue[tempActionQueue.Count - 1] is AttackAction)))
            {
                AttackAction finalAttack = CreateAttackAction(order);
                finalAttack.target = Target.CreateForCombatEntity(targ.GetEntity(), targetPos);
                tempActionQueue.Add(finalAttack);
            }
        }
        else
        {
            // Air units ignore walls, so the whole path becomes one move.
            MoveAction move = CreateMoveAction(order, planPath, false);
            move.target = Target.CreateForWaypoint(Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(planPath[planPath.Count - 1]));
            tempActionQueue.Add(move);

            if (isAttack)
            {
                AttackAction attack = CreateAttackAction(order);
                attack.target = Target.CreateForCombatEntity(targ.GetEntity(),targetPos);
                tempActionQueue.Add(attack);
            }
        }

        // The result is published by reference, not copied. See the note on planningActionQueue.
        planningActionQueue = tempActionQueue;

        planPath.Clear();
        savedPlanPath.Clear();
    }
    /// <summary>
    /// Shortens mainPath so the unit stops at the first node from which it can attack, then appends
    /// a move to that node and an attack to tempActionQueue. If the node where the unit stops has a
    /// unit on it, the path is requested again and cut at the first wall it crosses; jumping units
    /// get a jump over that wall. mainPath is emptied at the end.
    /// </summary>
    private IEnumerator FindSubPathWithinRangeAndCreateActions(ELNERO_List<Vector3> mainPath, int range, PathGridNode[,] pathingNodeMap, Vector2 targetPos, Order order, ICombatEntity targ)
    {
        int farthestNodeIndex = mainPath.Count - 1;
        bool isUltimateAttack = false;
        Vector2 ultimatePos = Vector2.zero;
        // For an attack order the ultimate target is the order's own target. When the current
        // target differs from it, its tile comes from the warband's last hint attack, or failing
        // that from BattleManager.
        if (order is AttackOrder)
        {
            isUltimateAttack = true;
            if(((AttackOrder)order).target.GetEntity() != targ)
            {
                //going after non-ultimate target

                if (unit.ActiveWarband != null && unit.ActiveWarband.hintActions != null && unit.ActiveWarband.hintActions.Count > 0
                    && unit.ActiveWarband.hintActions[unit.ActiveWarband.hintActions.Count - 1] is AttackAction && ((AttackAction)unit.ActiveWarband.hintActions[unit.ActiveWarband.hintActions.Count - 1]).target.GetEntity() == ((AttackOrder)order).target.GetEntity())
                {
                    ultimatePos = ((AttackAction)unit.ActiveWarband.hintActions[unit.ActiveWarband.hintActions.Count - 1]).target.GetWaypointLocation();
                }
                else if (order != null && ((AttackOrder)order).target != null && ((AttackOrder)order).target.GetEntity() != null)
                {
                    //if lead unit didnt find it, still need to find a target tile for the real ultimate target
                    TargetTile t = Singleton<BattleManager>.Instance.FindClosestTile(unit, ((AttackOrder)order).target.GetEntity(), null, null);
                    if(t != null)
                    {
                        ultimatePos = t.tileLoc;
                    }
                }
            }
            else
            {
                ultimatePos = targetPos;
            }
        }

        bool isWithinUltimateRange = false;
        ICombatEntity newTarget = targ;
        Vector2 newTargetPos = targetPos;

        GameData.AttackType attackType = unit.GetCombatStats().attackType;
        // Scans backward from the end and keeps the earliest index that is still within range.
        // Example: 6 nodes, range 3, and only nodes 3 to 5 closer than 3 tiles → farthestNodeIndex
        // is 3 and the sub-path is nodes 0 to 3. Melee units never match, so they keep the whole
        // path.
        for (int nodeindex = mainPath.Count - 1; nodeindex >= 0; nodeindex--)
        {
            //checking ultimate (target the command icon is aiming for)

            //MELEE check is resolved elsewhere as MELEE should attack as it tries to stand closest to the ultimate target (even if it cannot reach it)
            if (isUltimateAttack && attackType != GameData.AttackType.MELEE && TileMapUtils.DistanceTileBased(ultimatePos, Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(mainPath[nodeindex])) < range)
            {
                // Being in range of the ultimate target takes over: the attack switches to that
                // target and its tile.
                farthestNodeIndex = nodeindex;
                isWithinUltimateRange = true;
                newTarget = ((AttackOrder)order).target.GetEntity();
                newTargetPos = ultimatePos;
            }
            else if (isUltimateAttack && isWithinUltimateRange != false)
            {
                //already in ultimate range-just ranged units with ultimate targed out of reach, skip closest check!
                break;
            }
            if (!isWithinUltimateRange)
            {
                //ranged attack checks
                if (attackType != GameData.AttackType.MELEE && TileMapUtils.DistanceTileBased(targetPos, Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(mainPath[nodeindex])) < range)
                {
                    farthestNodeIndex = nodeindex;
                }
                else
                {
                    break;
                }
            }
        }
        Vector3 stopPos = mainPath[farthestNodeIndex];

        // When the starting node is already in range, no move is made and the attack uses the
        // starting node.
        if (farthestNodeIndex > 0)
        {
            Vector2 endPos = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(mainPath[farthestNodeIndex]);

            newSubPath = mainPath.GetRange(0, farthestNodeIndex + 1);

            // Only the end tile is checked for units, and only then is the path requested again,
            // with the target position and range passed along.
            if (pathingNodeMap[(int)endPos.x, (int)endPos.y].occupyingTileItems != null && pathingNodeMap[(int)endPos.x, (int)endPos.y].occupyingTileItems.ContainsUnit())
            {
                //the end tile is occupied by a unit, so recheck the path to make sure a unit isnt blocking it
                //cheaper than checking every single node for occupying units when the path is first found
                waitingForPathCalc = true;
                if (order.IsCancelled() || activeOrder != order || !order.IsSame(unit.ActiveWarband.currentOrder))
                {
                    yield break;
                }

                Singleton<PathFinder2D>.Instance.InsertInQueue(unit, mainPath[0], mainPath[farthestNodeIndex], SetPath, pathingNodeMap, Singleton<TileMap>.Instance.GetWorldPosFromTileLoc(newTargetPos), range);
                
                while (waitingForPathCalc)
                {
                    if (order.IsCancelled() || activeOrder != order || !order.IsSame(unit.ActiveWarband.currentOrder))
                    {
                        planningActionQueue.Clear();
                        tempActionQueue.Clear();
                        planPath.Clear();
                        yield break;
                    }
                    yield return null;
                }

                if (planPath.Count > 0)
                {
                    //final path was found successfully, ugh, but this made us find an unexpected wall, so now need to redo the subpath creation to stop at the first wall we find!
                    newSubPath.Clear();
                    // The new path is walked up to its first wall. Nodes before it form the move,
                    // and the wall becomes the attack target.
                    for (int i = 0; i < planPath.Count; i++)
                    {
                        if (order.IsCancelled() || activeOrder != order || !order.IsSame(unit.ActiveWarband.currentOrder))
                        {
                            planningActionQueue.Clear();
                            tempActionQueue.Clear();
                            planPath.Clear();
                            yield break;
                        }
                        Vector3 node = planPath[i];
                        Vector2 tilePos = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(node);
                        Building item = Singleton<TileMap>.Instance.GetBuildingTileItemAtBaseLoc(tilePos);
                        if (item != null && item.IsWall)
                        {
                            // Units that jump walls get a move to the last free node plus a jump
                            // from that node across the wall nodes to the first free node. The
                            // attack target then stays unchanged.
                            if (unit.GetTeam() == GameData.Team.Enemy || Singleton<GameManager>.Instance.CurrentState == GameData.GameStates.tilemap_base_building || Singleton<GameManager>.Instance.CurrentState == GameData.GameStates.tilemap_view_base)
                            {
                                //for enemies in base
                                if (item != null && item.IsWall)
                                {
                                    ELNERO_List<Vector3> jumpPath = new ELNERO_List<Vector3>();
                                    if(newSubPath.Count > 0)
                                    {
                                        jumpPath.Add(newSubPath[newSubPath.Count - 1]);
                                    }
                                
                                    for (int j = i; j < planPath.Count; j++)
                                    {
                                        jumpPath.Add(planPath[j]);
                                        Building b = Singleton<TileMap>.Instance.GetBuildingTileItemAtBaseLoc(Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(planPath[j]));
                                        if (b == null || !b.IsWall)
                                        {
                                            break;
                                        }
                                    }

                                    if (newSubPath.Count > 0)
                                    {
                                        MoveAction move = CreateMoveAction(order, newSubPath, false);
                                        move.target = Target.CreateForWaypoint(Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(newSubPath[newSubPath.Count - 1]));
                                        tempActionQueue.Add(move);
                                        newSubPath.Clear();
                                    }
                                    JumpAction jump = CreateJumpAction(order, jumpPath);
                                    tempActionQueue.Add(jump);
                                    break;
                                }
                            }
                            newTarget = item;
                            break;
                        }
                        newSubPath.Add(node);
                    }
                }
            }

            if (newSubPath.Count > 0)
            {
                MoveAction move = CreateMoveAction(order, newSubPath, false);
                move.target = Target.CreateForWaypoint(Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(newSubPath[newSubPath.Count - 1]));
                tempActionQueue.Add(move);
                // stopPos is taken from the move's smaller-tile path, so the attack waypoint
                // matches where the move ends.
                stopPos = move.SmallerTilePath[move.SmallerTilePath.Count - 1];
            }
        }

        AttackAction attack = CreateAttackAction(order);
        // The attack's waypoint is the tile where the unit stops.
        attack.target = Target.CreateForCombatEntity(newTarget, Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(stopPos));
        tempActionQueue.Add(attack);

        // Empties the caller's list, since mainPath is that list itself.
        mainPath.Clear();
    }

    /// <summary>
    /// Callback from PathFinder2D. A null path only ends the wait and leaves planPath as it is, so
    /// the caller sees whatever it already held, usually nothing. In ranged defense mode, trailing
    /// wall nodes are removed before the path is stored.
    /// </summary>
    protected virtual void SetPath(ELNERO_List<Vector3> path)
    {
        if (path == null)
        {
            waitingForPathCalc = false;
            return;
        }

        path = CheckAndRemoveEndWallNodesForRangedDefensePaths(path);
        planPath.Clear();
        planPath.AddRange(path);
        if (planPath.Count > 0)
        {
            planPath[0] = new Vector3(planPath[0].x, planPath[0].y, planPath[0].z);
            planPath[planPath.Count - 1] = new Vector3(planPath[planPath.Count - 1].x, planPath[planPath.Count - 1].y, planPath[planPath.Count - 1].z);
        }

        if (unit.debugShowPath)
        {
            // Debug path display only. planPath itself is handed to the unit.
            unit.SmallerTilePath = planPath;
            unit.CreateDebugPath();
        }

        waitingForPathCalc = false;


    }


    /// <summary>
    /// In ranged defense mode, cuts a path whose last node lies too far from the defended bastion.
    /// It keeps the nodes before the first one that is out of range. Other units and empty paths
    /// are returned unchanged.
    /// </summary>
    ELNERO_List<Vector3> CheckAndRemoveInvalidPathPos(ELNERO_List<Vector3> path)
    {
        if(path == null || !unit.IsUnitInRangedDefenseMode || path.Count < 1)
        {
            return path;
        }

        int maxInbetweenUnitsToAllow = unit.UnitDefenseModeRange + 2;
        Vector2 baseLoc = unit.defenseBastion.GetTileMapBaseLoc();
        baseLoc.x -= unit.defenseBastion.TileBaseSizeX / 2;
        baseLoc.y -= unit.defenseBastion.TileBaseSizeY / 2;
        int ind = -1;

        //only trim the path when its final destination is out of range
        Vector2 targetTile = Singleton<TileMap>.Instance.GetBuildingTileLocationFromWorldPos(path[path.Count - 1]);
        int dist = TileMapUtils.DistanceTileBased(baseLoc, targetTile);
        // Example: defense range 3 → limit 5. A node at distance 7 gives 7 - 1 = 6 > 5 and is out
        // of range, while distance 6 gives 5 and stays in.
        if (dist - 1 > maxInbetweenUnitsToAllow)
        {
            for (int i = 0; i < path.Count; i++)
            {
                targetTile = Singleton<TileMap>.Instance.GetBuildingTileLocationFromWorldPos(path[i]);
                dist = TileMapUtils.DistanceTileBased(baseLoc, targetTile);

                if (dist-1 > maxInbetweenUnitsToAllow)
                {
                    ind = i;
                    break;
                }
            }
            // If the very first node is out of range, the path is emptied. If the second is, only
            // the starting node is kept. Otherwise every node from the first out-of-range one
            // onward is removed.
            if (ind == 0)
            {
                path.Clear();
            }
            else if (ind == 1)
            {
                //cant just clear--current unit pos is the final node so we wont plan a path that will move along to the next node--instead, just node shifted by a bit, hrm
                Vector3 pos = path[0];
                path.Clear();
                path.Add(pos);
            }
            else if (ind > -1)
            {
                for (int i = path.Count - 1; i >= ind; i--)
                {
                    path.RemoveAt(i);
                }
            }
        }

        return path;
    }
    /// <summary>
    /// In ranged defense mode, drops nodes from the end of the path while they sit on live walls
    /// and stops at the first node that does not. Example: A, B, W1, W2 → A, B. A wall in the
    /// middle is kept.
    /// </summary>
    ELNERO_List<Vector3> CheckAndRemoveEndWallNodesForRangedDefensePaths(ELNERO_List<Vector3> path)
    {
        if (path == null || !unit.IsUnitInRangedDefenseMode || path.Count < 1)
        {
            return path;
        }

        for (int i = path.Count - 1; i >= 0;i--)
        {
            Building wall = Singleton<TileMap>.Instance.GetBuildingTileItemAtBaseLoc(Singleton<TileMap>.Instance.GetBuildingTileLocationFromWorldPos(path[i]));
            if (wall != null && wall.IsWall && wall.IsAlive())
            {
                path.RemoveAt(i);
            }
            else
            {
                break;
            }
        }

        return path;
    }

    /// <summary>
    /// Takes a pooled move and fills it for this unit and order. The path goes into the
    /// smaller-tile or bigger-tile slot depending on isBiggerPath. A null path leaves both slots
    /// untouched.
    /// </summary>
    public MoveAction CreateMoveAction(Order order, ELNERO_List<Vector3> mainPath, bool isBiggerPath = false)
    {
        MoveAction move = GetNextUnusedMoveAction();

        move.animator = animator;
        move.unit = unit;
        move.order = order;
        if (mainPath != null)
        {
            if (isBiggerPath)
            {
                move.BiggerTilePath = mainPath;
            }
            else
            {
                move.SmallerTilePath = mainPath;
            }
        }
        // When attacking a unit that is itself moving, the expected destination is the end of that
        // unit's current move path. That path is the bigger-tile one for large units. Otherwise it
        // is the unit's current tile.
        if (order is AttackOrder && ((AttackOrder)order).target.GetEntity() is Unit)
        {
            Unit u = ((AttackOrder)order).target.GetEntity() as Unit;
            if (u.AiSystem != null && u.AiSystem.ActionQueue != null && u.AiSystem.ActionQueue.Count > 0 && u.AiSystem.ActionQueue.First.Value is MoveAction
                && ((MoveAction)u.AiSystem.ActionQueue.First.Value).SmallerTilePath != null)
            {
                ELNERO_List<Vector3> p = !u.IsSingleTileFootprint ? ((MoveAction)u.AiSystem.ActionQueue.First.Value).BiggerTilePath : ((MoveAction)u.AiSystem.ActionQueue.First.Value).SmallerTilePath;

                if (p.Count > 0)
                {
                    move.targetUnitDestination = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(p[p.Count - 1]);
                }
                else
                {
                    move.targetUnitDestination = u.GetTileMapBaseLoc();
                }
            }
            else
            {
                move.targetUnitDestination = ((AttackOrder)order).target.GetEntity().GetTileMapBaseLoc();
            }
        }
        return move;
    }
    /// <summary>
    /// The jump path always goes into the smaller-tile slot.
    /// </summary>
    public JumpAction CreateJumpAction(Order order, ELNERO_List<Vector3> jumpPath)
    {
        JumpAction jump = GetNextUnusedJumpAction();

        jump.animator = animator;
        jump.unit = unit;
        jump.order = order;
        jump.SmallerTilePath = jumpPath;
        return jump;
    }

    public AttackAction CreateAttackAction(Order order)
    {
        AttackAction attack = GetNextUnusedAttackAction();

        attack.animator = animator;
        attack.unit = unit;
        attack.order = order;
        return attack;
    }

    /// <summary>
    /// Returns the first free pooled attack and marks it in use, or creates and adds a new one when
    /// all are taken. Nothing here returns it to the pool; whatever clears IsInUse does that.
    /// </summary>
    private AttackAction GetNextUnusedAttackAction()
    {
        for (int i = 0; i < pooledAttackActions.Count; i++)
        {
            if (!pooledAttackActions[i].IsInUse)
            {
                pooledAttackActions[i].IsInUse = true;
                return pooledAttackActions[i];
            }
        }
        AttackAction newAction = new AttackAction(this);
        newAction.IsInUse = true;
        pooledAttackActions.Add(newAction);

        return newAction;
    }

    /// <summary>
    /// Same pooling rule as for attack actions, applied to moves.
    /// </summary>
    private MoveAction GetNextUnusedMoveAction()
    {
        for (int i = 0; i < pooledMoveActions.Count; i++)
        {
            if (!pooledMoveActions[i].IsInUse)
            {
                pooledMoveActions[i].IsInUse = true;
                return pooledMoveActions[i];
            }
        }
        MoveAction newAction = new MoveAction(this);
        newAction.IsInUse = true;
        pooledMoveActions.Add(newAction);

        return newAction;
    }

    /// <summary>
    /// Same pooling rule as for attack actions, applied to jumps.
    /// </summary>
    private JumpAction GetNextUnusedJumpAction()
    {
        for (int i = 0; i < pooledJumpActions.Count; i++)
        {
            if (!pooledJumpActions[i].IsInUse)
            {
                pooledJumpActions[i].IsInUse = true;
                return pooledJumpActions[i];
            }
        }
        JumpAction newAction = new JumpAction(this);
        newAction.IsInUse = true;
        pooledJumpActions.Add(newAction);

        return newAction;
    }

    /// <summary>
    /// Public so other code can draw attack orders from this unit's pool. Same first-free-or-grow
    /// rule.
    /// </summary>
    public AttackOrder GetNextUnusedAttackOrder()
    {
        for (int i = 0; i < pooledAttackOrders.Count; i++)
        {
            if (!pooledAttackOrders[i].IsInUse)
            {
                pooledAttackOrders[i].IsInUse = true;
                return pooledAttackOrders[i];
            }
        }
        AttackOrder newOrder = new AttackOrder();
        newOrder.IsInUse = true;
        pooledAttackOrders.Add(newOrder);

        return newOrder;

    }

    /// <summary>
    /// Public pool of move orders, with the same first-free-or-grow rule.
    /// </summary>
    public MoveOrder GetNextUnusedMoveOrder()
    {
        for (int i = 0; i < pooledMoveOrders.Count; i++)
        {
            if (!pooledMoveOrders[i].IsInUse)
            {
                pooledMoveOrders[i].IsInUse = true;
                return pooledMoveOrders[i];
            }
        }
        MoveOrder newOrder = new MoveOrder();
        newOrder.IsInUse = true;
        pooledMoveOrders.Add(newOrder);

        return newOrder;
    }

    /// <summary>
    /// This pool is not filled in Start, so the first request creates the action. unit is assigned
    /// only when the action is created.
    /// </summary>
    public SpecialAbilityAction GetNextUnusedSpecialAbilityAction()
    {
        for (int i = 0; i < pooledSAActions.Count; i++)
        {
            if (!pooledSAActions[i].IsInUse)
            {
                pooledSAActions[i].IsInUse = true;
                return pooledSAActions[i];
            }
        }
        SpecialAbilityAction newAction = new SpecialAbilityAction(this);
        newAction.unit = unit;
        newAction.IsInUse = true;
        pooledSAActions.Add(newAction);

        return newAction;
    }

    /// <summary>
    /// Writes the message prefixed with the unit's name, but only when plan logging is on.
    /// </summary>
    void LogPlanningStep(string message)
    {
        if (enablePlanLogging)
            Debug.Log(unit.GetName() + " | " + message);
    }

    /// <summary>
    /// Same as LogPlanningStep, switched by enableUpdateLogging instead.
    /// </summary>
    void LogUpdateStep(string message)
    {
        if (enableUpdateLogging)
            Debug.Log(unit.GetName() + " | " + message);
    }


    #region CombatEntityListener
    public void OnDeployed(ICombatEntity entity) { }
    public void OnAttackStarted(ICombatEntity entity, ICombatEntity target) { }
    public void OnHit(ICombatEntity entity, int damage, ICombatEntity aggressor) { }
    public void OnHeal(ICombatEntity entity, int healAmout) { }
    /// <summary>
    /// On death, any planning still in progress is reported as complete with the order's hint
    /// actions. The unit is removed from its attack target's UnitsTargetingMe list, and the orders
    /// are dropped. The action queue is not touched here.
    /// </summary>
    public void OnDeath(ICombatEntity entity)
    {

        if (activeOrder != null)
        {
            // The report is sent when the order is Planning or Unplanned, or when a planning
            // coroutine is still running.
            if(activeOrder.CurrentStatus == Order.Status.Planning || activeOrder.CurrentStatus == Order.Status.Unplanned || planningInProgress)
            {
                unit.OnAIPlanningComplete(activeOrder, activeOrder.HintActions);
            }
        }

        unitsTargetingMe.Clear();

        // Only an entity that is a Unit with an AI system keeps a UnitsTargetingMe list to clean
        // up.
        if (warbandUnitToAttack != null && warbandUnitToAttack is Unit && ((Unit)warbandUnitToAttack).AiSystem != null
            && ((Unit)warbandUnitToAttack).AiSystem.UnitsTargetingMe.Contains(unit))
        {
            ((Unit)warbandUnitToAttack).AiSystem.UnitsTargetingMe.Remove(unit);
        }

        activeOrder = null;
        if(orderQueue != null)
        {
            orderQueue.Clear();
        }
        
    }

    public void OnOrderReceived(ICombatEntity entity, Order order)
    {
        // An order received through the listener replaces every existing order.
        SetOrder(order);
    }

    public void OnPlanningComplete(ICombatEntity entity, Order order, ELNERO_List<BattleAction> actions) { }

    public void OnTargetDestroyed(ICombatEntity fromEntity, ICombatEntity destroyedEntity) { }
    public void ChangeCharge(ICombatEntity entity, int charge) { }
    public void OnTemporaryEffectApplied(ICombatEntity entity, TemporaryEffect effect) { }

    public void OnTemporaryEffectReverted(ICombatEntity entity, TemporaryEffect effect)
    {
    }
    #endregion

    #region ActionManager
    /// <summary>
    /// Cancels the active and queued orders, then queues newOrder alone. Planning starts on the
    /// next Update.
    /// </summary>
    public void SetOrder(Order newOrder)
    {
        ClearOrders();
        orderQueue.Add(newOrder);
    }

    /// <summary>
    /// Puts the action first, so it runs on the next Update ahead of the action that was current. A
    /// null action is ignored.
    /// </summary>
    public void InjectAction(BattleAction a)
    {
        if(a != null)
        {
            actionQueue.AddFirst(a);
        }
    }

    /// <summary>
    /// Returns the action after the current one, or null when fewer than two are queued.
    /// </summary>
    public BattleAction PeekNextAction()
    {
        if (actionQueue.Count > 1)
        {
            return actionQueue.First.Next.Value;
        }
        return null;
    }

    /// <summary>
    /// Returns the last queued action, or null when the queue is empty.
    /// </summary>
    public BattleAction PeekFinalAction()
    {
        if (actionQueue.Count > 0)
        {
            return actionQueue.Last.Value;
        }
        return null;
    }

    /// <summary>
    /// Cancels the action and removes it from the queue. Cancel is still called even if the action
    /// is not queued.
    /// </summary>
    public void CancelAction(BattleAction a)
    {
        a.Cancel();
        actionQueue.Remove(a);
    }

    /// <summary>
    /// Cancels every action before a, leaving a first. Example: A, B, C with a = C → A and B are
    /// cancelled and C runs next. If a is not queued, nothing happens.
    /// </summary>
    public void CancelUpToAction(BattleAction a)
    {
        if (!actionQueue.Contains(a))
        {
            return;
        }

        LinkedListNode<BattleAction> currentAction = actionQueue.First;
        while (currentAction != null)
        {
            if (currentAction.Value == a)
            {
                break;
            }
            currentAction = currentAction.Next;
            // The node is advanced before the previous one is removed, so removing it does not
            // break the walk.
            CancelAction(currentAction.Previous.Value);
        }
    }

    /// <summary>
    /// Cancels and removes every queued action, including the last one, which the loop handles
    /// separately because it has no next node.
    /// </summary>
    public void CancelAll()
    {
        LinkedListNode<BattleAction> currentAction = actionQueue.First;
        while (currentAction != null)
        {
            if (currentAction.Next == null)
            {
                CancelAction(currentAction.Value);
                break;
            }

            currentAction = currentAction.Next;
            CancelAction(currentAction.Previous.Value);
        }
    }

    #endregion
}
