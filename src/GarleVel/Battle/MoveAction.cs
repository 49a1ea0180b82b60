namespace GarleVel.Battle
{
	using UnityEngine;
	using System;
	using System.Collections.Generic;
	using GameData;
	using GarleVel.Utils;

	/// <summary>
	/// Moves a unit along its tile path. Think decides each tick whether to keep walking, stop,
	/// attack or re-issue a chase. Act turns the unit to face the next waypoint and steps it along
	/// the path.
	/// </summary>
	public class MoveAction : BattleAction
	{
		/// <summary>
		/// The path for single-tile units. Setting SmallerTilePath also rebuilds biggerTilePath
		/// from it when a unit is assigned, so the two stay in step.
		/// </summary>
		protected ELNERO_List<Vector3> smallerTilePath = new ELNERO_List<Vector3>();
		protected ELNERO_List<Vector3> biggerTilePath = new ELNERO_List<Vector3>();
		protected ELNERO_List<Vector3> smoothedPath = new ELNERO_List<Vector3>();
		public Target target;
		public Unit unit;
		public UnitAnimator animator;

		private float lastRangeCheckTime;
		private float maxRangeCheckTime = 0.5f;
		private Vector2 lastRangeCheck;
		private Vector2 lastRangeCheckTargetPos;
		private Unit lastRangeCheckTargetUnit;
		private ELNERO_List<Vector3> isCompleteActivePath;
		private ELNERO_List<Vector3> thinkActivePath;
		private BattleAction nextAction;

		/// <summary>
		/// A sentinel off the tile grid, so the first comparison with a real tile destination
		/// counts as a change and triggers the first chase re-issue.
		/// </summary>
		public Vector2 targetUnitDestination = new Vector3(-99f, -99f);

		public MoveAction(IActionManager m) : base(m)
		{
		}

		/// <summary>
		/// Changing the path clears the remembered target unit. The next Think then records the
		/// current attack target and its tile afresh.
		/// </summary>
		public ELNERO_List<Vector3> SmallerTilePath { 
			get { return this.smallerTilePath; } 
			set { 
				this.lastRangeCheckTargetUnit = null;
				this.smallerTilePath.Clear();
				this.smallerTilePath.AddRange(value);
				// Without a unit the bigger path is left as it was. Assign unit before setting the
				// path, or BiggerTilePath can be stale for large footprints.
				if(this.unit != null){
					this.biggerTilePath.Clear();
					this.biggerTilePath.AddRange(this.unit.CalculateBiggerPath(this.smallerTilePath));
				}
			} 
		}
		public ELNERO_List<Vector3> BiggerTilePath { 
			get { return this.biggerTilePath; } 
			set { this.biggerTilePath.Clear();
				this.biggerTilePath.AddRange(value);
			} 
		}
		public ELNERO_List<Vector3> SmoothedPath { get { return smoothedPath; } }

		public Vector2 LastRangeCheck { 
			get { return this.lastRangeCheck; } 
			set { this.lastRangeCheck = value; } 
		}

		/// <summary>
		/// True when this unit has changed tile, the tracked target has changed tile, or the unit
		/// is stopped (speed NaN or &lt;= 0) and maxRangeCheckTime has passed. For example, with
		/// the last check at 10.0s and a max of 0.5s, a stopped unit rechecks at 10.5s.
		/// </summary>
		public bool IsTimeForAnotherRangeCheck {
			get { 
				// LastRangeCheck is written from the world-position tile, but here it is compared
				// with the base-location tile. For footprints where these differ, this branch
				// stays true.
				if (LastRangeCheck != this.unit.GetTileMapBaseLoc()
				    || (this.lastRangeCheckTargetUnit != null && !this.lastRangeCheckTargetUnit.GetTileMapBaseLoc().Equals(this.lastRangeCheckTargetPos))
				    || ((float.IsNaN(unit.GetSpeed()) || unit.GetSpeed() <= 0f)
				        && this.lastRangeCheckTime + this.maxRangeCheckTime <= Time.time))
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Runs on the garbage collector's finaliser thread. It only clears this object's own lists
		/// and reference.
		/// </summary>
		~MoveAction(){ 
			// Free up some memory
			this.smallerTilePath.Clear();
			this.smallerTilePath = null;
			this.biggerTilePath.Clear();
			this.biggerTilePath = null;
			this.smoothedPath.Clear();
			this.smoothedPath = null;
			this.FromHintAction = null;
		}

		public override bool IsComplete ()
		{
			// A null unit falls back to the smaller path. The action is done once the active path
			// has no waypoints left.
			isCompleteActivePath = unit == null || unit.IsSingleTileFootprint == true ? this.SmallerTilePath : this.BiggerTilePath;
			if (isCompleteActivePath.Count == 0)
			{
				return true;
			}
			return false;
		}

		public override bool Think ()
		{
			// Think returns true to keep moving and false after it has cancelled or replaced
			// actions. Every return false path has already changed the manager's queue.
			thinkActivePath = unit == null || unit.IsSingleTileFootprint == true ? this.SmallerTilePath : this.BiggerTilePath;
			// unit is dereferenced here with no null check, even though the line above tolerates a
			// null unit.
			AttackType meleeCheck = this.unit.GetCombatStats().attackType;

			// Check if this unit is blocked by a wall.
			Building building;
			// On the last waypoint, a living wall at that tile cancels the move so the unit does
			// not walk into it.
			if (thinkActivePath.Count == 1)
			{
				building = Singleton<TileMap>.Instance.GetBuildingTileItemAtBaseLoc(Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(thinkActivePath[thinkActivePath.Count - 1]));
				if (building != null)
				{
					if (building.IsWall == true && building.IsAlive() == true)
					{
						this.manager.CancelAction(this);
						return false;
					}
				}
			}

			// Check if the target the unit is chasing is dead or not
			this.nextAction = this.manager.PeekFinalAction();
			// The final queued action is an attack on an entity that is no longer alive.
			if (this.nextAction != null && (this.nextAction as AttackAction) != null && ((AttackAction)this.nextAction).target != null && ((AttackAction)this.nextAction).target.GetEntity().IsAlive() == false)
			{
				// The target was a unit, it is out of range, and its warband still has members.
				// Keep walking.
				if ((((AttackAction)this.nextAction).target.GetEntity() as Unit) != null && unit.IsInCombatRange(((AttackOrder)this.nextAction.order).target) == false && ((((AttackAction)this.nextAction).target.GetEntity() as Unit).ActiveWarband.GetNumMembers() > 0))
				{
					return true;
				}
				// If the target is dead and the target is a unit then cancel all. Otherwise check if you are close to any buildings, and if not cancel all
				// This is so the unit can attack buildings near them.
				else if (((AttackAction)this.nextAction).target.GetEntity() as Unit != null)
				{
					this.manager.CancelAll();
					return false;
				}
				else
				{
					this.manager.CancelAction(this);
					return false;
				}
			}

			if (this.nextAction != null)
			{
				if ((this.nextAction as AttackAction) != null || (this.nextAction as JumpAction) != null)
				{
					Vector2 tempTileBaseLoc = this.unit.GetTileMapBaseLoc();
					Vector2 rangeTileLoc = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(this.unit.MyTransform.position);
					bool rangedAttackBlockedByFootprint = false;
					
					// If it is the first time through this check and the entity trying to be attacked is a unit, record it for future checks
					if (this.lastRangeCheckTargetUnit == null && (this.nextAction as AttackAction) != null && ((AttackAction)this.nextAction).target.GetEntity() as Unit != null)
					{
						this.lastRangeCheckTargetUnit = ((AttackAction)this.nextAction).target.GetEntity() as Unit;
						this.lastRangeCheckTargetPos = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(this.lastRangeCheckTargetUnit.MyTransform.position);
					}
					
					// Handle unit in combat range of target unit. Most likely this is a single footprint unit seeking the footprint units of the enemy.
					// Large footprint units are not supported and too complicated to find to any amount of efficiency so exclude them.
					// This works because the unit will stop before being in the enemy's fighting range. If it is time for a range check evaluate at this stage as well.
					if (IsTimeForAnotherRangeCheck == true && (this.nextAction as AttackAction) != null && ((AttackAction)this.nextAction).target.GetEntity() as Unit != null && ((AttackAction)this.nextAction).target.GetEntity().IsAlive())
					{
						Unit tempNextActionTargetUnit = ((AttackAction)this.nextAction).target.GetEntity() as Unit;
						this.LastRangeCheck = rangeTileLoc;
						this.lastRangeCheckTime = Time.time;
						if (this.lastRangeCheckTargetUnit != null)
						{
							this.lastRangeCheckTargetPos = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(this.lastRangeCheckTargetUnit.MyTransform.position);
						}
						// Right now this forces all units in the same warband to switch their movement to an attack move if even one unit in the warband is chasing a target and gets attacked in return.
						// If this is not desirable, several options can be used such as small delays before the rest of the warband joins or only have the units that are forced to chase join the chase.
						if (unit.IsInCombatRange(((AttackOrder)this.nextAction.order).target) == true)
						{
							// Right now it cancels all actions including this move action so no need for cancel once done, it should be taken care of by the cancel all.
							this.manager.CancelAll();
							
							AttackAction attackAction = this.unit.AiSystem.CreateAttackAction(this.nextAction.order);
							attackAction.target = ((AttackOrder)this.nextAction.order).target;
							this.manager.InjectAction(attackAction);
							return false;
						}
						// If the target unit the unit is chasing is also attacking something then get the last move order in that target unit's action queue (ignoring all the current attack actions in the queue)
						// And determine the destination tile and compare it to the lastTargetUnitDestinationUpdate.
						// If it is different update the lastTargetUnitDestinationUpdate with that destination tile and inject a new action to chase after that unit at the end of this current queue of actions.
						else if (tempNextActionTargetUnit.AiSystem != null && tempNextActionTargetUnit.AiSystem.ActionQueue != null && tempNextActionTargetUnit.AiSystem.ActionQueue.Count > 0 && tempNextActionTargetUnit.AiSystem.ActionQueue.First.Value as MoveAction != null)
						{
							ELNERO_List<Vector3> tempBackUpSmallerTilePath = tempNextActionTargetUnit.IsSingleTileFootprint == false ? ((MoveAction)tempNextActionTargetUnit.AiSystem.ActionQueue.First.Value).BiggerTilePath : ((MoveAction)tempNextActionTargetUnit.AiSystem.ActionQueue.First.Value).SmallerTilePath;
							if (tempBackUpSmallerTilePath.Count > 0 && this.targetUnitDestination != Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(tempBackUpSmallerTilePath[tempBackUpSmallerTilePath.Count - 1]))
							{
								// -1 means no chase has been re-issued yet. Otherwise warband-wide
								// throttling applies; for example, with a last issue at 4s and a
								// 2s delay, the next issue is allowed after 6s.
								if (unit.ActiveWarband.LastChaseUnitOrderReIssueTime == -1 || unit.ActiveWarband.LastChaseUnitOrderReIssueTime + unit.ActiveWarband.MinDelayBetweenChaseUnitReIssue < Time.time)
								{
									this.targetUnitDestination = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(tempBackUpSmallerTilePath[tempBackUpSmallerTilePath.Count - 1]);
									// Non-lead units only record the new destination and keep
									// walking. The lead unit re-issues the warband's order for
									// itself alone, since DontPassOrderDownToWarbandUnits is set.
									if (unit.ActiveWarband.LeadUnit == unit)
									{
										this.manager.CancelAll();
										unit.ActiveWarband.LastChaseUnitOrderReIssueTime = Time.time;
										Order newResumeOrder = OrderFactory.CopyOrder(unit.ActiveWarband.currentOrder, unit.ActiveWarband.LeadUnit, false);
										if (newResumeOrder != null)
										{
											newResumeOrder.IsFromDrawnPath = false;
											newResumeOrder.OrderIsReIssued = true;
											newResumeOrder.DontPassOrderDownToWarbandUnits = true;
											unit.AddOrder(newResumeOrder);
										}
										return false;
									}
								}
							}
						}
						// If the target unit the unit is chasing is idle then find out if they destination is different than that target and if it is then recalculate path to the destination
						else if (tempNextActionTargetUnit.AiSystem != null && tempNextActionTargetUnit.AiSystem.ActionQueue != null && (tempNextActionTargetUnit.AiSystem.ActionQueue.Count == 0 || tempNextActionTargetUnit.AiSystem.ActionQueue.First.Value as AttackAction != null))
						{
							if (this.targetUnitDestination != tempNextActionTargetUnit.GetTileMapBaseLoc())
							{
								if (unit.ActiveWarband.LastChaseUnitOrderReIssueTime == -1 || unit.ActiveWarband.LastChaseUnitOrderReIssueTime + unit.ActiveWarband.MinDelayBetweenChaseUnitReIssue < Time.time)
								{
									this.targetUnitDestination = tempNextActionTargetUnit.GetTileMapBaseLoc();
									// Only the lead unit should reissue orders
									if (unit.ActiveWarband.LeadUnit == unit)
									{
										this.manager.CancelAll();
										unit.ActiveWarband.LastChaseUnitOrderReIssueTime = Time.time;
										Order newResumeOrder = OrderFactory.CopyOrder(unit.ActiveWarband.currentOrder, unit.ActiveWarband.LeadUnit, false);
										if (newResumeOrder != null)
										{
											newResumeOrder.IsFromDrawnPath = false;
											newResumeOrder.OrderIsReIssued = true;
											newResumeOrder.DontPassOrderDownToWarbandUnits = true;
											unit.AddOrder(newResumeOrder);
										}
										return false;
									}
								}
							}
						}
					}
					
					// Handle units that are ranged units and are currently already in range of the target. This should prioritize attacking over moving into non ranged footprint tiles.
					// If the unit is in range to attack their target, but are currently in tiles where a non combat unit belonging to an allied warband is on, then the enemy unit should continue moving.
					if (IsTimeForAnotherRangeCheck == true && unit.GetCombatStats().range > 1 && meleeCheck != AttackType.MELEE && this.nextAction.order as AttackOrder != null)
					{
						if (this.nextAction as JumpAction != null || this.nextAction as AttackAction != null)
						{
							// Target is in attack range of unit
							if (unit.IsInCombatRange(((AttackOrder)this.nextAction.order).target) == true)
							{
								this.LastRangeCheck = rangeTileLoc;
								this.lastRangeCheckTime = Time.time;
								if (this.lastRangeCheckTargetUnit != null)
								{
									this.lastRangeCheckTargetPos = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(this.lastRangeCheckTargetUnit.MyTransform.position);
								}

								TileItemContainer fightingRangeStartingTileContainer = Singleton<TileMap>.Instance.GetContainerAtBaseLoc(tempTileBaseLoc);
							
								// Check if next tile the unit wants to be in after attacking does not include someone from a different warband and current warband is belongs to
								bool footprintHasAnotherNonPathingUnit = false;
								// With a single waypoint left, no occupancy test is made and the
								// attack starts straight away.
								if (thinkActivePath.Count > 1 && fightingRangeStartingTileContainer != null)
								{
									if (fightingRangeStartingTileContainer.ContainsUnit() == true)
									{
										ELNERO_List<TileItem> startingTileContainerItems = fightingRangeStartingTileContainer.GetUnitItems();
										Unit tempSiblingFootprintUnit = null;
										for (int i = 0; i < startingTileContainerItems.Count; i++)
										{
											tempSiblingFootprintUnit = (Unit)startingTileContainerItems[i];
											// A co-occupant that is not moving and is not this
											// unit blocks the attack unless it shares both the
											// pathing group (not -1) and the warband.
											if (tempSiblingFootprintUnit != unit && tempSiblingFootprintUnit.AiSystem != null && tempSiblingFootprintUnit.AiSystem.ActionQueue != null && tempSiblingFootprintUnit.AiSystem.ActionQueue.Count > 0 && !(tempSiblingFootprintUnit.AiSystem.ActionQueue.First.Value as MoveAction != null))
											{
												// If the unit footprint object does not have a unitPathingGroupId or the temp object's unit path id doesn't match the unit's path id or its recorded pathing id return
												if (tempSiblingFootprintUnit.unitPathingGroupId == -1 || tempSiblingFootprintUnit.unitPathingGroupId != unit.unitPathingGroupId || unit.ActiveWarband != tempSiblingFootprintUnit.ActiveWarband)
												{
													footprintHasAnotherNonPathingUnit = true;
													break;
												}
											}
										}
									}
								}
								
								// Next tile the unit wants to be only has a unit that is stopped and not in the track or attack path. Anticipate unit to maybe vacate later so forget about cancelling actions for now
								if (footprintHasAnotherNonPathingUnit == false)
								{
									this.manager.CancelAll();
									AttackAction attackAction = this.unit.AiSystem.CreateAttackAction(this.nextAction.order);
									attackAction.target = ((AttackOrder)this.nextAction.order).target;
									this.manager.InjectAction(attackAction);
									return false;
								}
								// In range but sharing a tile with a stationary outsider. The unit
								// keeps walking, and the two checks below are skipped for this
								// tick.
								rangedAttackBlockedByFootprint = true;
							}
						}
					}
					// Check if next tile the unit wants to be in after attacking does not include someone from a different warband and current warband is belongs to
					// This second check is for when the unit is attempting to chase and knows the next path position it wants to take. Check that hasn't someone performing another action other than pathing
					// In the path attempting to be chased
					if (rangedAttackBlockedByFootprint == false && thinkActivePath.Count > 1 && IsTimeForAnotherRangeCheck == true && unit.GetCombatStats().range > 1 && meleeCheck != AttackType.MELEE && this.nextAction.order as AttackOrder != null)
					{
						if (this.nextAction as JumpAction != null || this.nextAction as AttackAction != null)
						{
							// Tests range from the path's final tile rather than the current one.
							if (unit.IsInCombatRange(((AttackOrder)this.nextAction.order).target, (int)Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(thinkActivePath[thinkActivePath.Count - 1]).x,
								                         (int)Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(thinkActivePath[thinkActivePath.Count - 1]).y) == true)
							{
								// The path end is in range and is not a wall, so keep walking
								// there.
								if (Singleton<TileMap>.Instance.GetBuildingTileItemAtBaseLoc(Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(thinkActivePath[thinkActivePath.Count - 1])) == null || Singleton<TileMap>.Instance.GetBuildingTileItemAtBaseLoc(Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(thinkActivePath[thinkActivePath.Count - 1])).IsWall == false)
								{
									this.LastRangeCheck = rangeTileLoc;
									this.lastRangeCheckTime = Time.time;
									if (this.lastRangeCheckTargetUnit != null)
									{
										this.lastRangeCheckTargetPos = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(this.lastRangeCheckTargetUnit.MyTransform.position);
									}
									// This must return true or it will take copious amounts of time to fix this edge case.
									// It is a literal edge case as the units has attacked the guard unit in the path it is moving towards.
									// The unit the pathing unit is moving towards is no longer there, but is in the unit defending's range.
									// BUT the unit has remembered which position it was going to attack from originally and that position
									// Is not in ranged of the defending unit as they have moved, BUT it needs to move towards that position.
									// It arrives at that position, but of course its combat range has changed now since the defending unit has moved.
									// We need to either cancel the action and everything else to find a new target or have it continue the move action.
									return true;
								}
							}
						}
					}
					
					// 01 This will stop units that need to get into attack range faster from attacking the enemy because they can stop
					// This is the code that actually stops the player from initiating attacks that take a lot of walking to get within range.
					if (rangedAttackBlockedByFootprint == false && IsTimeForAnotherRangeCheck == true && unit.GetCombatStats().range > 1 && this.nextAction as AttackAction != null && unit.IsInCombatRange(((AttackAction)this.nextAction).target) == true)
					{
						this.LastRangeCheck = rangeTileLoc;
						this.lastRangeCheckTime = Time.time;
						if (this.lastRangeCheckTargetUnit != null)
						{
							this.lastRangeCheckTargetPos = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(this.lastRangeCheckTargetUnit.MyTransform.position);
						}

						TileItemContainer fightingRangeStartingTileContainer = Singleton<TileMap>.Instance.GetContainerAtBaseLoc(tempTileBaseLoc);
						
						// Check if next tile the unit wants to be in after attacking does not include someone from a different warband and current warband is belongs to
						bool footprintHasAnotherNonPathingUnit = false;
						if (fightingRangeStartingTileContainer != null)
						{
							if (fightingRangeStartingTileContainer.ContainsUnit() == true)
							{
								ELNERO_List<TileItem> startingTileContainerItems = fightingRangeStartingTileContainer.GetUnitItems();
								Unit tempSiblingFootprintUnit = null;
								for (int i = 0; i < startingTileContainerItems.Count; i++)
								{
									tempSiblingFootprintUnit = (Unit)startingTileContainerItems[i];
									// Unlike the branch above, this loop does not skip this unit
									// itself, so a unit whose own first action is not a move
									// counts as blocking.
									if (tempSiblingFootprintUnit.AiSystem != null && tempSiblingFootprintUnit.AiSystem.ActionQueue != null && tempSiblingFootprintUnit.AiSystem.ActionQueue.Count > 0 && !(tempSiblingFootprintUnit.AiSystem.ActionQueue.First.Value as MoveAction != null))
									{
										// If the unit footprint object does not have a unitPathingGroupId or the temp object's unit path id doesn't match the unit's path id or its recorded pathing id return
										if (tempSiblingFootprintUnit.unitPathingGroupId == -1 || tempSiblingFootprintUnit.unitPathingGroupId != unit.unitPathingGroupId || unit.ActiveWarband != tempSiblingFootprintUnit.ActiveWarband)
										{
											footprintHasAnotherNonPathingUnit = true;
											break;
										}
									}
								}
							}
						}
						// Next tile the unit wants to be only has a unit that is stopped and not in the track or attack path. Anticipate unit to maybe vacate later so forget about cancelling actions for now
						if (footprintHasAnotherNonPathingUnit == false)
						{
							this.manager.CancelUpToAction(this.nextAction);
							return false;
						}
					}
				}
			}

			// Sometimes action cancellation code can leave the next action null. This gives the pathing one more chance to finish
			this.nextAction = this.manager.PeekNextAction();
			if (this.nextAction != null)
			{
				if (this.nextAction as AttackAction != null || this.nextAction as JumpAction != null)
				{
					Vector2 tempTileBaseLoc = this.unit.GetTileMapBaseLoc();
					Vector2 rangeTileLoc = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(this.unit.MyTransform.position);

					if (IsTimeForAnotherRangeCheck == true && unit.GetCombatStats().range > 1 && meleeCheck != AttackType.MELEE && this.nextAction.order as AttackOrder != null)
					{
						// For an AttackAction, this only runs when the order's target differs from
						// the action's current target. A JumpAction always qualifies.
						if (this.nextAction as JumpAction != null || ((AttackOrder)this.nextAction.order).target.GetEntity() != ((AttackAction)this.nextAction).target.GetEntity())
						{
							if (unit.IsInCombatRange(((AttackOrder)this.nextAction.order).target) == true)
							{
								this.LastRangeCheck = rangeTileLoc;
								this.lastRangeCheckTime = Time.time;
								if (this.lastRangeCheckTargetUnit != null)
								{
									this.lastRangeCheckTargetPos = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(this.lastRangeCheckTargetUnit.MyTransform.position);
								}
								TileItemContainer fightingRangeStartingTileContainer = Singleton<TileMap>.Instance.GetContainerAtBaseLoc(tempTileBaseLoc);
								
								// Check if next tile the unit wants to be in after attacking does not include someone from a different warband and current warband is belongs to
								bool footprintHasAnotherNonPathingUnit = false;
								if (thinkActivePath.Count > 1 && fightingRangeStartingTileContainer != null)
								{
									if (fightingRangeStartingTileContainer.ContainsUnit() == true)
									{
										ELNERO_List<TileItem> startingTileContainerItems = fightingRangeStartingTileContainer.GetUnitItems();
										Unit tempSiblingFootprintUnit = null;
										for (int i = 0; i < startingTileContainerItems.Count; i++)
										{
											tempSiblingFootprintUnit = (Unit)startingTileContainerItems[i];
											if (tempSiblingFootprintUnit.AiSystem != null && tempSiblingFootprintUnit.AiSystem.ActionQueue != null && tempSiblingFootprintUnit.AiSystem.ActionQueue.Count > 0 && !(tempSiblingFootprintUnit.AiSystem.ActionQueue.First.Value as MoveAction != null))
											{
												// If the unit footprint object does not have a unitPathingGroupId or the temp object's unit path id doesn't match the unit's path id or its recorded pathing id return
												if (tempSiblingFootprintUnit.unitPathingGroupId == -1 || tempSiblingFootprintUnit.unitPathingGroupId != unit.unitPathingGroupId || unit.ActiveWarband != tempSiblingFootprintUnit.ActiveWarband)
												{
													footprintHasAnotherNonPathingUnit = true;
													break;
												}
											}
										}
									}
								}
								
								// Next tile the unit wants to be only has a unit that is stopped and not in the track or attack path. Anticipate unit to maybe vacate later so forget about cancelling actions for now
								if (footprintHasAnotherNonPathingUnit == false)
								{
									this.manager.CancelAll();
									AttackAction attackAction = this.unit.AiSystem.CreateAttackAction(this.nextAction.order);
									attackAction.target = ((AttackOrder)this.nextAction.order).target;
									this.manager.InjectAction(attackAction);
									return false;
								}
								// In range but blocked by a stationary outsider. Keep moving
								// without running the later checks this tick.
								return true;
							}
						}
					}
					if (thinkActivePath.Count > 1 && IsTimeForAnotherRangeCheck == true && unit.GetCombatStats().range > 1 && meleeCheck != AttackType.MELEE && this.nextAction.order as AttackOrder != null)
					{
						if (this.nextAction as JumpAction != null || ((AttackOrder)this.nextAction.order).target.GetEntity() != ((AttackAction)this.nextAction).target.GetEntity())
						{
							if (unit.IsInCombatRange(((AttackOrder)this.nextAction.order).target, (int)Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(thinkActivePath[thinkActivePath.Count - 1]).x,
								                         (int)Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(thinkActivePath[thinkActivePath.Count - 1]).y) == true)
							{
								if (Singleton<TileMap>.Instance.GetBuildingTileItemAtBaseLoc(Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(thinkActivePath[thinkActivePath.Count - 1])) == null || Singleton<TileMap>.Instance.GetBuildingTileItemAtBaseLoc(Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(thinkActivePath[thinkActivePath.Count - 1])).IsWall == false)
								{
									this.LastRangeCheck = rangeTileLoc;
									this.lastRangeCheckTime = Time.time;
									if (this.lastRangeCheckTargetUnit != null)
									{
										this.lastRangeCheckTargetPos = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(this.lastRangeCheckTargetUnit.MyTransform.position);
									}
									// This must return true or it will take copious amounts of time to fix this edge case.
									// It is a literal edge case as the units has attacked the guard unit in the path it is moving towards.
									// The unit the pathing unit is moving towards is no longer there, but is in the unit defending's range.
									// BUT the unit has remembered which position it was going to attack from originally and that position
									// Is not in ranged of the defending unit as they have moved, BUT it needs to move towards that position.
									// It arrives at that position, but of course its combat range has changed now since the defending unit has moved.
									// We need to either cancel the action and everything else to find a new target or have it continue the move action.
									return true;
								}
							}
						}
					}
					
					// 02 This will stop units that need to get into attack range faster from attacking the enemy because they can stop
					// This is the code that actually stops the player from initiating attacks that take a lot of walking to get within range.
					if (IsTimeForAnotherRangeCheck == true && unit.GetCombatStats().range > 1 && this.nextAction as AttackAction != null && unit.IsInCombatRange(((AttackAction)this.nextAction).target) == true)
					{
						this.LastRangeCheck = rangeTileLoc;
						this.lastRangeCheckTime = Time.time;
						if (this.lastRangeCheckTargetUnit != null)
						{
							this.lastRangeCheckTargetPos = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(this.lastRangeCheckTargetUnit.MyTransform.position);
						}
						TileItemContainer fightingRangeStartingTileContainer = Singleton<TileMap>.Instance.GetContainerAtBaseLoc(tempTileBaseLoc);
						
						// Check if next tile the unit wants to be in after attacking does not include someone from a different warband and current warband is belongs to
						bool footprintHasAnotherNonPathingUnit = false;
						if (fightingRangeStartingTileContainer != null)
						{
							if (fightingRangeStartingTileContainer.ContainsUnit() == true)
							{
								ELNERO_List<TileItem> startingTileContainerItems = fightingRangeStartingTileContainer.GetUnitItems();
								Unit tempSiblingFootprintUnit = null;
								for (int i = 0; i < startingTileContainerItems.Count; i++)
								{
									tempSiblingFootprintUnit = (Unit)startingTileContainerItems[i];
									if (tempSiblingFootprintUnit.AiSystem != null && tempSiblingFootprintUnit.AiSystem.ActionQueue != null && tempSiblingFootprintUnit.AiSystem.ActionQueue.Count > 0 && !(tempSiblingFootprintUnit.AiSystem.ActionQueue.First.Value as MoveAction != null))
									{
										// If the unit footprint object does not have a unitPathingGroupId or the temp object's unit path id doesn't match the unit's path id or its recorded pathing id return
										if (tempSiblingFootprintUnit.unitPathingGroupId == -1 || tempSiblingFootprintUnit.unitPathingGroupId != unit.unitPathingGroupId || unit.ActiveWarband != tempSiblingFootprintUnit.ActiveWarband)
										{
											footprintHasAnotherNonPathingUnit = true;
											break;
										}
									}
								}
							}
						}
						// Next tile the unit wants to be only has a unit that is stopped and not in the track or attack path. Anticipate unit to maybe vacate later so forget about cancelling actions for now
						if (footprintHasAnotherNonPathingUnit == false)
						{
							this.manager.CancelUpToAction(this.nextAction);
							return false;
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// The tile of the first waypoint of the path last used by Act. Before Act runs, or once
		/// the path is empty, it returns (MinValue, MinValue).
		/// </summary>
		public Vector2 CurrentTarget
		{
			get
			{
				Vector2 safeDefault = new Vector2(Single.MinValue, Single.MinValue);
				ELNERO_List<Vector3> goalActivePath = this.actActivePath;
				
				if (goalActivePath != null && goalActivePath.Count > 0)
				{
					safeDefault = Singleton<TileMap>.Instance.GetBuildingTileLocationFromWorldPos(goalActivePath[0]);
				}
				
				return safeDefault;
			}
		}

		private ELNERO_List<Vector3> actActivePath;
		/// <summary>
		/// Caches the active path for CurrentTarget, sets the facing, then plays the walk and
		/// moves, or plays idle when speed is zero or NaN.
		/// </summary>
		public override void Act()
		{
			this.actActivePath = this.unit == null || this.unit.IsSingleTileFootprint == true ? this.SmallerTilePath : this.BiggerTilePath;
			if (this.actActivePath.Count > 0)
			{
				// unit is dereferenced even when it is null, so a null unit throws whenever the
				// path is not empty.
				Vector2 tempTileMapBaseLoc = this.unit == null || this.unit.IsSingleTileFootprint == true ? Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(this.unit.MyTransform.position) : Singleton<TileMap>.Instance.GetBuildingTileLocationFromWorldPos(this.unit.MyTransform.position);
				Vector2 futureTileMapBaseLoc = this.unit == null || this.unit.IsSingleTileFootprint == true ? Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(this.actActivePath[0]) : Singleton<TileMap>.Instance.GetBuildingTileLocationFromWorldPos(this.actActivePath[0]);
				Facing chosenNorthSouthfacing = Singleton<TileMap>.Instance.GetDirection8Ways(this.unit.GetTileMapBaseLoc(), Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(this.actActivePath[0]));
				// A pure north or south heading uses the dedicated walk animation when the
				// animator has one. Otherwise the facing is derived from a diagonal.
				if (chosenNorthSouthfacing == Facing.NORTH || chosenNorthSouthfacing == Facing.SOUTH)
				{
					if(this.animator.HasWalkAnimForFacing(chosenNorthSouthfacing))
					{
						// This value is overwritten on the next line. Only the 8-way facing takes
						// effect.
						this.animator.Facing = Singleton<TileMap>.Instance.GetDirection(this.unit.GetTileMapBaseLoc(), Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(this.actActivePath[0]));
						this.animator.Facing = chosenNorthSouthfacing;	
					}
					else
					{
						if (tempTileMapBaseLoc != futureTileMapBaseLoc)
						{
							int waypointNumToCompareAgainst = 0;
							Facing tempFacing = DirectionUtils.DetermineDirection(unit.MyTransform.position, this.actActivePath[waypointNumToCompareAgainst]);
							if (DirectionUtils.determine8WayDirection(this.unit.MyTransform.position, this.actActivePath[waypointNumToCompareAgainst]) == Facing.NORTH || DirectionUtils.determine8WayDirection(this.unit.MyTransform.position, this.actActivePath[waypointNumToCompareAgainst]) == Facing.SOUTH)
							{
								// Step size in tiles: 1 for single-tile units, the building grid
								// snap for large footprints.
								int bigFootprintSnap = this.unit == null || this.unit.IsSingleTileFootprint == true ? 1 : Singleton<TileMap>.Instance.buildingGridSnapSize;
								
								// Determine the exact last direction we were NNE, SSW, EEN+...
								for (int i = 0; i< this.actActivePath.Count; i++)
								{
									futureTileMapBaseLoc = this.unit == null || this.unit.IsSingleTileFootprint == true ? Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(this.actActivePath[i]) : Singleton<TileMap>.Instance.GetBuildingTileLocationFromWorldPos(this.actActivePath[i]);
									// Skips waypoints lying on the exact diagonal from the current
									// tile. With a snap of 1, waypoint i is on the diagonal at
									// (x+1+i, y+1+i) or (x-1-i, y-1-i).
									if ((tempTileMapBaseLoc.x + bigFootprintSnap + (bigFootprintSnap * i)) == futureTileMapBaseLoc.x && (tempTileMapBaseLoc.y + bigFootprintSnap + (bigFootprintSnap * i)) == futureTileMapBaseLoc.y
									    || (tempTileMapBaseLoc.x - bigFootprintSnap - (bigFootprintSnap * i)) == futureTileMapBaseLoc.x && (tempTileMapBaseLoc.y - bigFootprintSnap - (bigFootprintSnap * i)) == futureTileMapBaseLoc.y)
									{
										continue;
									}
									waypointNumToCompareAgainst = i;
									break;
								}
								
								if (waypointNumToCompareAgainst > 0)
								{
									// Compare first waypoint with the waypoint that's different
									tempFacing = DirectionUtils.DetermineDirection(this.actActivePath[waypointNumToCompareAgainst - 1], this.actActivePath[waypointNumToCompareAgainst]);
									if (waypointNumToCompareAgainst > 1)
									{
										tempFacing = DirectionUtils.DetermineDirection(this.actActivePath[waypointNumToCompareAgainst - 2], this.actActivePath[waypointNumToCompareAgainst]);
									}
									// Fix incorrect east west walk direction
									if (tempFacing == Facing.EAST || tempFacing == Facing.WEST)
									{
										tempFacing = DirectionUtils.DetermineDirection(this.unit.MyTransform.position, this.actActivePath[waypointNumToCompareAgainst]);
									}
								}
							}
							
							// Set the unit's walk direction
							this.animator.Facing = tempFacing;
						}
					}
				}
				else
				{
					// Facing is updated only when the next waypoint is on a different tile, so it
					// does not flicker within a tile.
					if (tempTileMapBaseLoc != futureTileMapBaseLoc)
					{
						int waypointNumToCompareAgainst = 0;
						Facing tempFacing = DirectionUtils.DetermineDirection(unit.MyTransform.position, this.actActivePath[waypointNumToCompareAgainst]);
						if (DirectionUtils.determine8WayDirection(this.unit.MyTransform.position, this.actActivePath[waypointNumToCompareAgainst]) == Facing.NORTH || DirectionUtils.determine8WayDirection(this.unit.MyTransform.position, this.actActivePath[waypointNumToCompareAgainst]) == Facing.SOUTH)
						{
							int bigFootprintSnap = this.unit == null || this.unit.IsSingleTileFootprint == true ? 1 : Singleton<TileMap>.Instance.buildingGridSnapSize;
							
							// Determine the exact last direction we were NNE, SSW, EEN+...
							for (int i = 0; i< this.actActivePath.Count; i++)
							{
								futureTileMapBaseLoc = this.unit == null || this.unit.IsSingleTileFootprint == true ? Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(this.actActivePath[i]) : Singleton<TileMap>.Instance.GetBuildingTileLocationFromWorldPos(this.actActivePath[i]);
								if ((tempTileMapBaseLoc.x + bigFootprintSnap + (bigFootprintSnap * i)) == futureTileMapBaseLoc.x && (tempTileMapBaseLoc.y + bigFootprintSnap + (bigFootprintSnap * i)) == futureTileMapBaseLoc.y
								    || (tempTileMapBaseLoc.x - bigFootprintSnap - (bigFootprintSnap * i)) == futureTileMapBaseLoc.x && (tempTileMapBaseLoc.y - bigFootprintSnap - (bigFootprintSnap * i)) == futureTileMapBaseLoc.y)
								{
									continue;
								}
								waypointNumToCompareAgainst = i;
								break;
							}
							
							if (waypointNumToCompareAgainst > 0)
							{
								// Compare first waypoint with the waypoint that's different
								tempFacing = DirectionUtils.DetermineDirection(this.actActivePath[waypointNumToCompareAgainst - 1], this.actActivePath[waypointNumToCompareAgainst]);
								if (waypointNumToCompareAgainst > 1)
								{
									tempFacing = DirectionUtils.DetermineDirection(this.actActivePath[waypointNumToCompareAgainst - 2], this.actActivePath[waypointNumToCompareAgainst]);
								}
								// Fix incorrect east west walk direction
								if (tempFacing == Facing.EAST || tempFacing == Facing.WEST)
								{
									tempFacing = DirectionUtils.DetermineDirection(this.unit.MyTransform.position, this.actActivePath[waypointNumToCompareAgainst]);
								}
							}
						}
						
						// Set the unit's walk direction
						this.animator.Facing = tempFacing;
					}
				}
				
				if (this.unit != null && !float.IsNaN(this.unit.GetSpeed()) && this.unit.GetSpeed() > 0)
				{
                    this.animator.PlayWalk();
					this.unit.Move(actActivePath);
				}
				else
				{
					this.animator.PlayIdle();
				}
			}
		}

		public override void Cancel ()
		{
			// Completes first, then empties both paths. IsComplete therefore reports true even
			// before the manager removes the action.
			Complete();
			this.SmallerTilePath.Clear();
			this.BiggerTilePath.Clear();
			this.animator.PlayIdle();
            this.FromHintAction = null;
		}
	}


}
