using GarleVel.Realm;

using UnityEngine;

namespace GarleVel.Battle.Replay
{
	public class ReplayMoveAction : MoveAction
	{
		private MoveActionState state;

		public ReplayMoveAction(IActionManager m, MoveActionState a) : base(m)
		{
			this.state = a;
			this.target = Target.CreateForWaypoint(a.moveTarget);

			// Don't bother with setting up real tile paths, just add a single
			// fake tile for each.
			Vector3 dest = TileMap.Instance.GetWorldPosFromTileLoc(a.moveTarget);
			dest.z = TileMap.Instance.ParentGroundUnits.transform.position.z;
			SmallerTilePath.Add(dest);
			BiggerTilePath.Add(dest);
		}

		// When this action has completed its work.  It should continue to return true.
		public override bool IsComplete()
		{
			return this.state.elapsed;
		}
		
		// Prepare to perform an action.  This is where it should bid for it's chance to win the round, however if it has no
		// bid it should still return true. 
		public override bool Think()
		{
			return true;
		}
	}
}
