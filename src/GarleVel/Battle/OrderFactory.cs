/*
 * Builds move and attack orders for a unit by taking an unused order object from that unit's AI
 * system, setting its status to Unplanned, giving it a target and stamping it with a fresh ID. The
 * copying overloads also carry over the player, drawn-path and warband flags. They copy hint
 * actions into a new list only when asked to and the source has some. CopyOrder picks the overload
 * by the order's runtime type.
 */
using UnityEngine;

namespace GarleVel.Battle
{
	
	public class OrderFactory
	{		
		
		/// <summary>
		/// Shared by every order type, so move and attack orders draw IDs from one ascending
		/// sequence.
		/// </summary>
		private static long idSequence = 0;
	
		public OrderFactory () {}
		
		// ------
		// MOVE ORDER
		// ------
		
		public static MoveOrder CreateMoveOrder (Target newTarget, Unit forUnit)
		{
			// The order object comes from the unit's AI system, so forUnit and its AiSystem have
			// to be non-null.
			MoveOrder newOrder = forUnit.AiSystem.GetNextUnusedMoveOrder();
			
			newOrder.CurrentStatus = Order.Status.Unplanned;
			newOrder.target = newTarget;
			newOrder.ID = GenerateOrderID();
			return newOrder;
		}
		
		public static MoveOrder CreateMoveOrder (MoveOrder orderToCopy, Unit forUnit, bool includeHints = false)
		{
			MoveOrder newOrder = forUnit.AiSystem.GetNextUnusedMoveOrder();
			
			newOrder.CurrentStatus = Order.Status.Unplanned;
			newOrder.target = orderToCopy.target;
			newOrder.ID = GenerateOrderID();
			// When includeHints is false or the source list is null or empty, HintActions is left
			// untouched here.
			if (includeHints && orderToCopy.HintActions != null && orderToCopy.HintActions.Count > 0)
			{
				// Make a copy of the hint actions
				newOrder.HintActions = new ELNERO_List<BattleAction>(orderToCopy.HintActions);
			}
			newOrder.OrderFromPlayer = orderToCopy.OrderFromPlayer;
			newOrder.IsFromDrawnPath = orderToCopy.IsFromDrawnPath;
			newOrder.DontFindNewUnitTargetsInSameWarband = orderToCopy.DontFindNewUnitTargetsInSameWarband;
			newOrder.DontPassOrderDownToWarbandUnits = orderToCopy.DontPassOrderDownToWarbandUnits;
			
			return newOrder;
		}
		
		// ------
		// ATTACK ORDER
		// ------
		
		public static AttackOrder CreateAttackOrder (Target newTarget, Unit forUnit)
		{
			AttackOrder newOrder = forUnit.AiSystem.GetNextUnusedAttackOrder();
			
			newOrder.CurrentStatus = Order.Status.Unplanned;
			newOrder.target = newTarget;
			newOrder.ID = GenerateOrderID();
			// The attacker is added only when the target is a Unit with an AI system and is not
			// already listed. Repeated orders against the same unit therefore never duplicate the
			// entry, and copied attack orders do not register at all.
			if (newTarget != null && newTarget.GetEntity() != null && newTarget.GetEntity() is Unit && 
				((Unit)newTarget.GetEntity()).AiSystem != null && !((Unit)newTarget.GetEntity()).AiSystem.UnitsTargetingMe.Contains(forUnit) )
			{
				((Unit)newTarget.GetEntity()).AiSystem.UnitsTargetingMe.Add(forUnit);
			}

			return newOrder;
		}
		
		public static AttackOrder CreateAttackOrder (AttackOrder orderToCopy, Unit forUnit, bool includeHints = false)
		{
			AttackOrder newOrder = forUnit.AiSystem.GetNextUnusedAttackOrder();
			
			newOrder.CurrentStatus = Order.Status.Unplanned;
			newOrder.target = orderToCopy.target;
			newOrder.ID = GenerateOrderID();
			
			if (includeHints && orderToCopy.HintActions != null && orderToCopy.HintActions.Count > 0)
			{
				// Make a copy of the hint actions
				newOrder.HintActions = new ELNERO_List<BattleAction>(orderToCopy.HintActions);
			}
			newOrder.OrderFromPlayer = orderToCopy.OrderFromPlayer;
			newOrder.IsFromDrawnPath = orderToCopy.IsFromDrawnPath;
			newOrder.DontFindNewUnitTargetsInSameWarband = orderToCopy.DontFindNewUnitTargetsInSameWarband;
			newOrder.DontPassOrderDownToWarbandUnits = orderToCopy.DontPassOrderDownToWarbandUnits;
			
			return newOrder;
		}
		
		// ------
		// OTHER ORDER
		// ------
		
		public static Order CopyOrder (Order orderToCopy, Unit forUnit, bool includeHints = false)
		{
			if (orderToCopy == null) 
			{
				return null;
			}
			// A null order yields null; any type other than MoveOrder or AttackOrder throws.
			if (orderToCopy is MoveOrder)
			{
				return CreateMoveOrder((MoveOrder)orderToCopy, forUnit, includeHints);
			}
			if (orderToCopy is AttackOrder)
			{
				return CreateAttackOrder((AttackOrder)orderToCopy, forUnit, includeHints);
			}
			
			throw new System.NotImplementedException("Unable to copy order of type: " + orderToCopy.GetType());
		}
		
		private static long GenerateOrderID()
		{
			// Post-increment returns the current value before raising it, so the first ID is 0 and
			// the next is 1.
			return idSequence++;
		}
		
	}

	
}
