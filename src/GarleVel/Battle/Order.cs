/*
 * Orders carry a status, an id and flags that steer how a unit and its warband carry them out, and
 * AttackOrder and MoveOrder add a target. Setting the status to Cancelled or Completed resets the
 * hint actions, the preplanning pause and every flag. Clearing IsInUse detaches the order from a
 * warband in the battle manager that holds it as its current order. Equality and hashing rest on
 * the id alone, while IsSame compares targets so that two distinct order objects can count as the
 * same command.
 */
using System;
using GarleVel.Utils;

namespace GarleVel.Battle
{
	public abstract class Order
	{
		/// <summary>
		/// Sole basis of Equals and GetHashCode, so two orders with the same ID are equal even when
		/// their targets differ.
		/// </summary>
		private long id;
		public Status currentStatus;
		private bool isFromDrawnPath;
		private bool dontFindNewUnitTargetsInSameWarband;
		private bool dontPassOrderDownToWarbandUnits;
		private ELNERO_List<BattleAction> hintActions;
		public float preplanningPauseSecs;
		private bool isInUse = false;
		private bool orderFromPlayer = false;
		private bool orderIsReIssued = false;
		
		protected Order ()
		{
		}

		public Status CurrentStatus {
			get { return this.currentStatus; }
			set {
				this.currentStatus = value;
				
				// It is important that this code goes in the setter. Because the setters must be called only when it's a valid order
				if (this.currentStatus == Status.Cancelled
				    || this.currentStatus == Status.Completed) {
					if (this.hintActions != null) {
						this.hintActions.Clear ();
					}
					this.preplanningPauseSecs = 0;
					// Setting IsInUse to false here also unlinks this order from a warband still
					// holding it as currentOrder, so a finished or cancelled order does not linger
					// as that warband's order.
					this.IsInUse = false;
					this.OrderFromPlayer = false;
					this.OrderIsReIssued = false;
					this.IsFromDrawnPath = false;
					this.DontFindNewUnitTargetsInSameWarband = false;
					this.DontPassOrderDownToWarbandUnits = false;
				}
			} 
		}

		public bool IsFromDrawnPath { 
			get { return this.isFromDrawnPath; }
			set { this.isFromDrawnPath = value; }
		}

		public bool DontFindNewUnitTargetsInSameWarband { 
			get { return this.dontFindNewUnitTargetsInSameWarband; } 
			set { this.dontFindNewUnitTargetsInSameWarband = value; }
		}

		public bool DontPassOrderDownToWarbandUnits { 
			get { return this.dontPassOrderDownToWarbandUnits; } 
			set { this.dontPassOrderDownToWarbandUnits = value; }
		}
		
		// Affects both this unit and all others in the warband
		public ELNERO_List<BattleAction> HintActions { 
			// Returns null until the first assignment, so callers must check before reading.
			get { return this.hintActions; } 
			set {
				// The list is created lazily on first assignment and reused afterwards, so each
				// assignment replaces its contents rather than its reference.
				if (this.hintActions == null) {
					this.hintActions = new ELNERO_List<BattleAction> ();
				}
				this.hintActions.Clear ();
				this.hintActions.AddRange (value);
			} 
		}

		public bool IsInUse { 
			get { return this.isInUse; } 
			set { 
				this.isInUse = value;
				// Only acts on a change to false while a BattleManager exists. Player warbands are
				// searched before enemy ones, and the return stops at the first match, so at most
				// one warband is cleared.
				if (!isInUse && Singleton<BattleManager>.Exists ()) {
					foreach (var unitWarband in Singleton<BattleManager>.Instance.PlayerTeamWarbands) {
						if (unitWarband.Value.currentOrder == this) {
							Singleton<BattleManager>.Instance.PlayerTeamWarbands [unitWarband.Key].currentOrder = null;
							return;
						}
					}
					foreach (var unitWarband in Singleton<BattleManager>.Instance.EnemyTeamWarbands) {
						if (unitWarband.Value.currentOrder == this) {
							Singleton<BattleManager>.Instance.EnemyTeamWarbands [unitWarband.Key].currentOrder = null;
							return;
						}
					}
				}
			} 
		}

		public bool OrderFromPlayer { 
			get { return this.orderFromPlayer; } 
			set { this.orderFromPlayer = value; }
		}

		// If the order is one that was turned from attack to move, to chase after the target that the unit was attacking
		public bool OrderIsReIssued { 
			get { return this.orderIsReIssued; } 
			set { this.orderIsReIssued = value; }
		}
		
		public override bool Equals (object obj)
		{
			if (obj == null) {
				return false;
			}
			Order p = obj as Order;
			if ((object)p == null) {
				return false;
			}
			// Compares ids only, so a copied order with a new id is not equal to its source even
			// if everything else matches.
			return (this.id == p.id);
		}
		
		public bool Equals (Order p)
		{
			if ((object)p == null) {
				return false;
			}
			return (this.id == p.id);
		}
		
		// Used to determine if the order, but a new order object is issued. Useful for determining if the unit needs to pause
		// before running the same order while on a path drawn by the player
		public bool IsSame (Order p)
		{
			Order lhs = this;
			if (this as AttackOrder != null && p as AttackOrder != null) {
				// Two attacks count as the same if they hit the same entity, or if both targets
				// are units in one warband. For example, attacks on two different members of the
				// same enemy warband match.
				if (((AttackOrder)lhs).target.GetEntity () == ((AttackOrder)p).target.GetEntity () || (((AttackOrder)lhs).target.GetEntity () as Unit != null && ((AttackOrder)p).target.GetEntity () as Unit != null && ((Unit)((AttackOrder)lhs).target.GetEntity ()).ActiveWarband == ((Unit)((AttackOrder)p).target.GetEntity ()).ActiveWarband)) {
					return true;
				}
			}
			if (this as MoveOrder != null && p as MoveOrder != null) {
				// Move orders match on waypoint location. An attack order compared with a move
				// order falls through to false.
				if (((MoveOrder)lhs).target.GetWaypointLocation () == ((MoveOrder)p).target.GetWaypointLocation ()) {
					return true;
				}
			}
			return false;
		}
		
		public override int GetHashCode ()
		{
			return id.GetHashCode ();
		}
		
		public bool IsNeedsPlanning ()
		{
			return this.CurrentStatus == Status.Unplanned;
		}
		
		public bool IsActivelyPlanning ()
		{
			return this.CurrentStatus == Status.Planning;
		}
		
		public bool IsReady ()
		{
			return this.CurrentStatus == Status.Planned;
		}
		
		public bool IsCancelled ()
		{
			return this.CurrentStatus == Status.Cancelled;
		}
		
		public bool IsCompleted ()
		{
			return this.CurrentStatus == Status.Completed;
		}

		public enum Status {
			Unplanned, Planning, Planned, Completed, Cancelled
		}

		public long ID { get { return id; } set { id = value; } }
	}

	public class AttackOrder : Order
	{
		public AttackOrder(){}
		public AttackOrder (Target newTarget)
		{
			this.target = newTarget;
		}

		public Target target { get; set; }
		
		public override string ToString ()
		{
			return String.Format ("[AttackOrder: target={0}]", target);
		}
	}

	public class MoveOrder : Order
	{
		public MoveOrder(){}
		
		public MoveOrder (Target newTarget)
		{
			this.target = newTarget;
		}

		public Target target { get; set; }
		
		public override string ToString ()
		{
			return String.Format ("[MoveOrder: target={0}]", target);
		}
	}
}
