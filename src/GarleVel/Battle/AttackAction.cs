/*
 * Drives one unit's attack on a single target as a queued battle action. The action manager calls
 * Think each tick to decide whether the attack may proceed, and Act to face the target, pick a
 * ready damage ability and start the attack animation. Damage is dealt later by OnAttackHit, on
 * the animation's "hit" trigger, so Act only starts the swing. When the target is out of range,
 * Think either waits for a moving target to come close, polling every 0.3 seconds, or clears the
 * unit's queue and reissues a copy of an order, throttled per warband by
 * LastChaseUnitOrderReIssueTime.
 */
using UnityEngine;

namespace GarleVel.Battle
{
    //this is what controls the orders and move commands related to attacking
    public class AttackAction : BattleAction
    {
        /// <summary>
        /// Think, IsComplete and OnAttackHit all read the current entity through this each time
        /// rather than caching it.
        /// </summary>
        public Target target;
        public Unit unit;
        public UnitAnimator animator;

        /// <summary>
        /// Created lazily with capacity for all of the unit's abilities, then cleared and refilled
        /// on each Act.
        /// </summary>
        private ELNERO_List<Ability> _availableAbilities;

        /// <summary>
        /// Makes sure the animator hooks are added only once until StopListening resets this flag.
        /// </summary>
        private bool isListening;

        /// <summary>
        /// While isWaiting is true, Think is polled at most once every minDelayBetweenWaitTicks
        /// seconds; -1 in lastWaitTickTime means no wait tick has happened yet.
        /// </summary>
        private bool isWaiting = false;
        private float minDelayBetweenWaitTicks = .3f;
        private float lastWaitTickTime = -1.0f;

        /// <summary>
        /// Refreshed from the manager at the start of every Think that gets past the wait check.
        /// </summary>
        private BattleAction finalAction;

        public AttackAction(IActionManager m) : base(m)
        {
            _availableAbilities = null;
        }

        ~AttackAction() {}

        /// <summary>
        /// Set by Act; null means the hit falls back to a plain Attack.
        /// </summary>
        public Ability ability { get; private set; }

        ELNERO_List<Ability> availableAbilities
        {
            get
            {
                if(_availableAbilities == null)
                {
                    int abilityCount = 0;
                    if(unit.Abilities != null)
                    {
                        abilityCount = unit.Abilities.Length;
                    }
                    _availableAbilities = new ELNERO_List<Ability>(abilityCount);
                }
                return _availableAbilities;
            }
        }

        /// <summary>
        /// A subclass returning false means Act never adds the hooks, so OnAttackHit never runs for
        /// that action.
        /// </summary>
        protected virtual bool ShouldListen
        {
            get { return true; }
        }

        public bool IsWaiting
        {
            get { return isWaiting; }
        }

        /// <summary>
        /// The action is finished only when the target dies, however many swings have landed.
        /// </summary>
        public override bool IsComplete()
        {
            return target.GetEntity().IsAlive() == false;
        }

        AttackOrder GetOrder()
        {
            return order as AttackOrder;
        }

        /// <summary>
        /// Returns true when the unit is in range and not mid-attack, or mid-attack with an order
        /// that is not cancelled; Act does nothing while an attack is in progress. False means
        /// wait, cancel, or re-plan.
        /// </summary>
        public override bool Think()
        {
            // A unit with an attack rate of zero just returns false; the action stays queued
            // rather than being cancelled.
            if(unit.GetCombatStats().attackRate == 0.0f)
            {
                return false;
            }

            if(isWaiting)
            {
                // Example: waiting began at t=10.0; ticks at 10.1 and 10.2 return false, and at
                // 10.31 the wait clears, lastWaitTickTime becomes 10.31 and evaluation continues.
                if(lastWaitTickTime == -1.0f || ((lastWaitTickTime + minDelayBetweenWaitTicks) < UnityEngine.Time.time))
                {
                    isWaiting = false;
                    lastWaitTickTime = Time.time;
                }
                else
                {
                    return false;
                }
            }

            bool result = true;

            finalAction = manager.PeekFinalAction();
            // A dead target cancels only this action.
            if(target.GetEntity().IsAlive() == false)
            {
                manager.CancelAction(this);
                result = false;
            }
            else if(finalAction as AttackAction != null 
                    && (finalAction as AttackAction).target.GetEntity().IsAlive() == false 
                    && target.GetEntity() as Building != null 
                    && ((target.GetEntity()) as Building).IsWall == true)
            {
                // When the last queued action attacks a target that is already dead and this
                // action targets a wall, the whole queue is cleared.
                manager.CancelAll();
                result = false;
            }
            else if(unit.attackInProgress == false)
            {
                // Out of range: result stays false, and the code below decides whether to idle and
                // wait for a moving target or drop the queue and chase.
                if(unit.IsInCombatRange(target) == false) 
                {
                    result = false;
                    // This branch applies only when the target is a unit whose first queued action
                    // is a MoveAction, so its upcoming path is known.
                    if(target.GetEntity() as Unit != null 
                       && ((Unit)target.GetEntity()).AiSystem != null 
                       && (((Unit)target.GetEntity()).AiSystem).ActionQueue != null
                       && (((Unit)target.GetEntity()).AiSystem).ActionQueue.Count > 0
                       && (((Unit)target.GetEntity()).AiSystem).ActionQueue.First.Value as MoveAction != null)
                    {
                        // Multi-tile units use the larger-tile path and single-tile units the
                        // smaller one.
                        ELNERO_List<Vector3> targetmovePath = !(((Unit)target.GetEntity()).IsSingleTileFootprint)
                            ? ((((Unit)target.GetEntity()).AiSystem).ActionQueue.First.Value as MoveAction).BiggerTilePath
                            : ((((Unit)target.GetEntity()).AiSystem).ActionQueue.First.Value as MoveAction).SmallerTilePath;

                        // Normally only the first 3 points of the target's path are checked; in
                        // ranged defense mode the limit is raised to the whole path length.
                        int targetmovePath_StartCount = 3;
                        bool willAttackBeInCombatRange = false;
                        float targetSpeed = (target.GetEntity() as Unit).GetSpeed();

                        // In ranged defense mode the test is whether any path point falls within
                        // the bastion's targeting range, not the unit's own combat range.
                        if(targetSpeed > 0.0f 
                           && unit.AiSystem != null
                           && unit.IsUnitInRangedDefenseMode)
                        {
                            targetmovePath_StartCount = targetmovePath.Count;
                            int targetmovePath_Count = targetmovePath.Count;
                            for(int itorTarg = 0; itorTarg < targetmovePath_Count; ++itorTarg)
                            {
                                if(itorTarg >= targetmovePath_StartCount)
                                {
                                    break;
                                }

                                // Path points are converted with the building tile conversion
                                // here, while the normal branch below uses plain tile locations.
                                if(unit.AiSystem.IsBastionDefensiveUnitWithinTargetingRangeOfTile(TileMap.Instance.GetBuildingTileLocationFromWorldPos(targetmovePath[itorTarg]), false))
                                {
                                    // On a match the unit idles and waits instead of chasing,
                                    // expecting the target to walk into range.
                                    animator.PlayIdle();
                                    willAttackBeInCombatRange = true;
                                    isWaiting = true;
                                    lastWaitTickTime = Time.time;
                                    break;
                                }
                            }
                        }
                        else if(targetSpeed > 0.0f)
                        {
                            int targetmovePath_Count = targetmovePath.Count;
                            for(int itorTarg = 0; itorTarg < targetmovePath_Count; ++itorTarg)
                            {
                                if(itorTarg >= targetmovePath_StartCount)
                                {
                                    break;
                                }

                                // Example: with a 10-point path, only points 0, 1 and 2 are
                                // checked against the unit's combat range.
                                if(unit.WillTargetBeInCombatRange(target, TileMap.Instance.GetTileLocationFromWorldPos(targetmovePath[itorTarg])))
                                {
                                    animator.PlayIdle();
                                    willAttackBeInCombatRange = true;
                                    
                                    isWaiting = true;
                                    lastWaitTickTime = Time.time;

                                    break;
                                }
                            }
                        }
                        
                        // No predicted contact: the queue is cleared before any chase order is
                        // reissued.
                        if(willAttackBeInCombatRange == false)
                        {
                            manager.CancelAll();
                            // A lead unit in ranged defense mode whose target has left the
                            // bastion's range gets no new order, so it is left with an empty
                            // queue.
                            if(unit.AiSystem != null 
                               && unit.IsUnitInRangedDefenseMode
                               && unit.ActiveWarband.LeadUnit == unit
                               && unit.AiSystem.IsBastionDefensiveUnitWithinTargetingRangeOfTile(((Unit)target.GetEntity()).TileMapBaseLoc, true) == false)
                            {
                                //nothing
                            }
                            else if(unit.ActiveWarband.LastChaseUnitOrderReIssueTime == -1.0f 
                                    || ((unit.ActiveWarband.LastChaseUnitOrderReIssueTime + unit.ActiveWarband.MinDelayBetweenChaseUnitReIssue) < Time.time))
                            {
                                // The timestamp is set on the warband before copying, so other
                                // members of the same warband are throttled too. Reissue happens
                                // when none has been issued yet (-1) or
                                // MinDelayBetweenChaseUnitReIssue has passed.
                                unit.ActiveWarband.LastChaseUnitOrderReIssueTime = Time.time;
                                // Copies the warband's current order for its lead unit, falling
                                // back to this unit's own active order when the copy is null.
                                GarleVel.Battle.Order copyOrd = GarleVel.Battle.OrderFactory.CopyOrder(unit.ActiveWarband.currentOrder, unit.ActiveWarband.LeadUnit, false);
                                if(copyOrd == null 
                                   && unit != null 
                                   && unit.AiSystem != null 
                                   && unit.AiSystem.ActiveOrder != null)
                                {
                                    copyOrd = GarleVel.Battle.OrderFactory.CopyOrder(unit.AiSystem.ActiveOrder, unit.ActiveWarband.LeadUnit, false);
                                }
                                if(copyOrd != null)
                                {
                                    // The copy is marked as reissued and not passed down, and it
                                    // goes only to this unit's queue.
                                    copyOrd.OrderIsReIssued = true;
                                    copyOrd.DontFindNewUnitTargetsInSameWarband = true;
                                    copyOrd.DontPassOrderDownToWarbandUnits = true;
                                    unit.AddOrder(copyOrd);
                                }
                            }
                        }
                    }
                    else if(target.GetEntity() as Unit != null)
                    {
                        // The target unit is not following a move path, so it is treated by range
                        // rather than by path prediction.
                        if(unit.AiSystem != null && unit.IsUnitInRangedDefenseMode)
                        {
                            // The target is outside the bastion's targeting range, so the unit
                            // drops its queue.
                            if(unit.AiSystem.IsBastionDefensiveUnitWithinTargetingRangeOfTile(((Unit)target.GetEntity()).TileMapBaseLoc, true) == false)
                            {
                                manager.CancelAll();
                                        
                                        
                                // When the warband has a tracked attacking warband with members, a
                                // chase happens only if some living member is within bastion
                                // range. Otherwise Think returns false without reissuing anything.
                                if(unit.ActiveWarband.targetAttackingWarband != null
                                   && unit.ActiveWarband.TargetAttackingWarbandMemCount > 0)
                                {
                                    bool shouldChaseGroup = false;
                                    int targWarbandMemCount = unit.ActiveWarband.targetAttackingWarband.members.Count;
                                    for(int itor = 0; itor < targWarbandMemCount; ++itor)
                                    {
                                        Unit targWarbMem = unit.ActiveWarband.targetAttackingWarband.members[itor];
                                        if(targWarbMem.IsAlive() && unit.AiSystem.IsBastionDefensiveUnitWithinTargetingRangeOfTile(targWarbMem.GetTileMapBaseLoc(), false))
                                        {
                                            shouldChaseGroup = true;
                                            break;
                                        }
                                    }
                                    if(shouldChaseGroup == false)
                                    {
                                        return result;
                                    }
                                }

                                if(unit.ActiveWarband.LastChaseUnitOrderReIssueTime == -1.0f 
                                   || ((unit.ActiveWarband.LastChaseUnitOrderReIssueTime + unit.ActiveWarband.MinDelayBetweenChaseUnitReIssue) < Time.time))
                                {
                                    unit.ActiveWarband.LastChaseUnitOrderReIssueTime = Time.time;
                                    GarleVel.Battle.Order copyOrd = GarleVel.Battle.OrderFactory.CopyOrder(unit.ActiveWarband.currentOrder, unit.ActiveWarband.LeadUnit, false);
                                    if(copyOrd == null 
                                       && unit != null 
                                       && unit.AiSystem != null 
                                       && unit.AiSystem.ActiveOrder != null)
                                    {
                                        copyOrd = GarleVel.Battle.OrderFactory.CopyOrder(unit.AiSystem.ActiveOrder, unit.ActiveWarband.LeadUnit, false);
                                    }
                                    if(copyOrd != null)
                                    {
                                        copyOrd.OrderIsReIssued = true;
                                        // Unlike the other reissues, this copy leaves
                                        // DontFindNewUnitTargetsInSameWarband false.
                                        copyOrd.DontFindNewUnitTargetsInSameWarband = false;
                                        copyOrd.DontPassOrderDownToWarbandUnits = true;
                                        unit.AddOrder(copyOrd);
                                    }
                                }
                            }
                            else
                            {
                                // The target is within bastion range: if it is moving the unit
                                // idles and waits; if it is stationary the queue is cleared and a
                                // chase order reissued.
                                float targetSpeed = (target.GetEntity() as Unit).GetSpeed();
                                if(targetSpeed > 0.0f)
                                {
                                    animator.PlayIdle();
                                    isWaiting = true;
                                    lastWaitTickTime = Time.time;
                                }
                                else
                                {
                                    manager.CancelAll();
                                    if(unit.ActiveWarband.LastChaseUnitOrderReIssueTime == -1.0f 
                                       || ((unit.ActiveWarband.LastChaseUnitOrderReIssueTime + unit.ActiveWarband.MinDelayBetweenChaseUnitReIssue) < Time.time))
                                    {
                                        unit.ActiveWarband.LastChaseUnitOrderReIssueTime = Time.time;
                                        GarleVel.Battle.Order copyOrd = GarleVel.Battle.OrderFactory.CopyOrder(unit.ActiveWarband.currentOrder, unit.ActiveWarband.LeadUnit, false);
                                        if(copyOrd == null 
                                           && unit != null 
                                           && unit.AiSystem != null 
                                           && unit.AiSystem.ActiveOrder != null)
                                        {
                                            copyOrd = GarleVel.Battle.OrderFactory.CopyOrder(unit.AiSystem.ActiveOrder, unit.ActiveWarband.LeadUnit, false);
                                        }
                                        if(copyOrd != null)
                                        {
                                            copyOrd.OrderIsReIssued = true;
                                            copyOrd.DontFindNewUnitTargetsInSameWarband = true;
                                            copyOrd.DontPassOrderDownToWarbandUnits = true;
                                            unit.AddOrder(copyOrd);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Outside ranged defense mode a non-moving unit target out of range
                            // always leads to clearing the queue and a throttled chase reissue.
                            manager.CancelAll();
                            if(unit.ActiveWarband.LastChaseUnitOrderReIssueTime == -1.0f 
                               || ((unit.ActiveWarband.LastChaseUnitOrderReIssueTime + unit.ActiveWarband.MinDelayBetweenChaseUnitReIssue) < Time.time))
                            {
                                unit.ActiveWarband.LastChaseUnitOrderReIssueTime = Time.time;
                                GarleVel.Battle.Order copyOrd = GarleVel.Battle.OrderFactory.CopyOrder(unit.ActiveWarband.currentOrder, unit.ActiveWarband.LeadUnit, false);
                                if(copyOrd == null 
                                   && unit != null 
                                   && unit.AiSystem != null 
                                   && unit.AiSystem.ActiveOrder != null)
                                {
                                    copyOrd = GarleVel.Battle.OrderFactory.CopyOrder(unit.AiSystem.ActiveOrder, unit.ActiveWarband.LeadUnit, false);
                                }
                                if(copyOrd != null)
                                {
                                    copyOrd.OrderIsReIssued = true;
                                    copyOrd.DontFindNewUnitTargetsInSameWarband = true;
                                    copyOrd.DontPassOrderDownToWarbandUnits = true;
                                    unit.AddOrder(copyOrd);
                                }
                            }
                        }
                    }
                    else
                    {
                        // The target is not a unit, such as a building. Here the copy goes out
                        // through the warband's IssueOrder rather than to this unit alone, and
                        // only DontFindNewUnitTargetsInSameWarband is set.
                        manager.CancelAll();
                        if(unit.ActiveWarband.LastChaseUnitOrderReIssueTime == -1.0f 
                           || ((unit.ActiveWarband.LastChaseUnitOrderReIssueTime + unit.ActiveWarband.MinDelayBetweenChaseUnitReIssue) < Time.time))
                        {
                            unit.ActiveWarband.LastChaseUnitOrderReIssueTime = Time.time;
                            GarleVel.Battle.Order copyOrd = GarleVel.Battle.OrderFactory.CopyOrder(unit.ActiveWarband.currentOrder, unit.ActiveWarband.LeadUnit, false);
                            if(copyOrd == null 
                               && unit != null 
                               && unit.AiSystem != null 
                               && unit.AiSystem.ActiveOrder != null)
                            {
                                copyOrd = GarleVel.Battle.OrderFactory.CopyOrder(unit.AiSystem.ActiveOrder, unit.ActiveWarband.LeadUnit, false);
                            }
                            if(copyOrd != null)
                            {
                                copyOrd.DontFindNewUnitTargetsInSameWarband = true;
                                unit.ActiveWarband.IssueOrder(copyOrd, false);
                            }
                        }
                    }
                }
            }
            else if(order.IsCancelled())
            {
                // The attack is in progress but its order was cancelled, so this action is
                // cancelled.
                manager.CancelAction(this);
                result = false;
            }

            return result;
        }

        public override void Act()
        {
            if(unit.attackInProgress == false)
            {
                // The attack time is recorded even if PlayAttack later has no ready ability to
                // use.
                unit.lastAttackTime = Time.time;

                //face the target
                ICombatEntity tar = target.GetEntity();
                
                // For tile items the unit aims at the base location minus half the footprint; a
                // 3x3 item is aimed at base minus (1.5, 1.5).
                TileItem atar = tar as TileItem;
                if(atar != null)
                {
                    Utils.Facing dir = TileMap.Instance.GetDirection8Ways(unit.GetTileMapBaseLoc(), tar.GetTileMapBaseLoc()
                                                                          - new Vector2(atar.TileSizeX / 2.0f, atar.TileSizeY / 2.0f));
                    // A straight north or south 8-way facing is kept only when the animator has an
                    // attack animation for it; every other case ends with the GetDirection result.
                    if(dir == Utils.Facing.NORTH || dir == Utils.Facing.SOUTH)
                    {
                        if(animator.HasAttackAnimForFacing(dir))
                        {
                            animator.Facing = TileMap.Instance.GetDirection(unit.GetTileMapBaseLoc(), tar.GetTileMapBaseLoc()
                                                                            - new Vector2(atar.TileSizeX / 2.0f, atar.TileSizeY / 2.0f));
                            animator.Facing = dir;
                        }
                        else
                        {
                            animator.Facing = TileMap.Instance.GetDirection(unit.GetTileMapBaseLoc(), tar.GetTileMapBaseLoc()
                                                                            - new Vector2(atar.TileSizeX / 2.0f, atar.TileSizeY / 2.0f));
                        }
                    }
                    else
                    {
                        animator.Facing = TileMap.Instance.GetDirection(unit.GetTileMapBaseLoc(), tar.GetTileMapBaseLoc()
                                                                        - new Vector2(atar.TileSizeX / 2.0f, atar.TileSizeY / 2.0f));
                    }
                }
                else
                {
                    Utils.Facing dir = TileMap.Instance.GetDirection8Ways(unit.GetTileMapBaseLoc(), tar.GetTileMapBaseLoc());
                    if(dir == Utils.Facing.NORTH || dir == Utils.Facing.SOUTH)
                    {
                        if(animator.HasAttackAnimForFacing(dir))
                        {
                            animator.Facing = TileMap.Instance.GetDirection(unit.GetTileMapBaseLoc(), tar.GetTileMapBaseLoc());
                            animator.Facing = dir;
                        }
                        else
                        {
                            animator.Facing = TileMap.Instance.GetDirection(unit.GetTileMapBaseLoc(), tar.GetTileMapBaseLoc());
                        }
                    }
                    else
                    {
                        animator.Facing = TileMap.Instance.GetDirection(unit.GetTileMapBaseLoc(), tar.GetTileMapBaseLoc());
                    }
                }

                // Hooks are added once and stay until Cancel calls StopListening, so later swings
                // reuse the same callbacks.
                if(!isListening && ShouldListen)
                {
                    animator.listenForTrigger(OnAttackHit);
                    animator.addCallback(OnAnimComplete);
                    isListening = true;
                }

                // Ready damage abilities are gathered fresh on each swing and sorted with
                // Ability.CooldownReverseSort; the first after sorting is used.
                if(unit.Abilities != null)
                {
                    availableAbilities.Clear();

                    for(int i = 0; i < unit.Abilities.Length; ++i)
                    {
                        if(unit.Abilities[i].Type == Ability.AbilityType.Damage && unit.Abilities[i].IsReady())
                        {
                            availableAbilities.Add(unit.Abilities[i]);
                        }
                    }

                    availableAbilities.Sort(Ability.CooldownReverseSort);
                }

                // With no ready damage ability, the hit falls back to the unit's plain Attack.
                if(availableAbilities.Count > 0)
                {
                    ability = availableAbilities[0];
                }
                else
                {
                    ability = null;
                }
                
                // Only starts the animation; damage happens when the animator fires OnAttackHit.
                animator.PlayAttack();
            }
        }

        public void OnAnimComplete(string animName)
        {
        }

        /// <summary>
        /// Fires on every animation trigger, but only the "hit" event from a living attacker deals
        /// damage; a dead target cancels the action first.
        /// </summary>
        public void OnAttackHit(string animName, string eventInfo, int eventInt, float eventFloat)
        {
            if(target.GetEntity().IsAlive() == false)
            {
                manager.CancelAction(this);
                return;
            }
            if(eventInfo == "hit" && unit.IsAlive())
            {
                if (ability != null) 
                {
                    unit.UseAbility(ability, target.GetEntity());
                } 
                else 
                {
                    ((ICombatEntity)unit).Attack(target.GetEntity());
                }
            }
        }

        /// <summary>
        /// Complete marks the action done and no longer in use, and also completes any
        /// FromHintAction chain; the hooks are then removed and the ability and hint link cleared.
        /// </summary>
        public override void Cancel()
        {
            Complete();
            StopListening();
            FromHintAction = null;
            ability = null;
        }

        /// <summary>
        /// Removes both hooks and resets isListening whether or not they were added.
        /// </summary>
        private void StopListening()
        {
            animator.removeCallback(OnAnimComplete);
            animator.stopListeningForTrigger(OnAttackHit);
            isListening = false;
        }
    }
}
