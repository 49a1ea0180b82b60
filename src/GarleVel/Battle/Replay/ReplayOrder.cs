/*
 * Planned orders with IDs counting down from int.MaxValue - 1, one per instance.
 */
using GarleVel.Realm;

namespace GarleVel.Battle.Replay
{
	public class ReplayOrder : Order
	{
	    public ReplayOrder()
	    {
	        this.CurrentStatus = Order.Status.Planned;
	        this.ID = --idSequence;
	    }

		private static long idSequence = int.MaxValue;
	}

}
