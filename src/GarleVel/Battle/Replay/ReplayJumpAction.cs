/*
 * Replays a recorded jump as a straight two-point path from the recorded start tile to the landing
 * tile, plans nothing itself, and finishes once the shared JumpActionState's elapsed flag is set.
 */
namespace GarleVel.Battle.Replay {
	public class ReplayJumpAction : JumpAction {
		private JumpActionState state;

		public ReplayJumpAction(IActionManager m, JumpActionState a) : base(m) {
			this.state = a;
			this.target = Target.CreateForWaypoint(a.jumpTarget);

			var groundZ = TileMap.Instance.ParentGroundUnits.transform.position.z;
			var startLoc = TileMap.Instance.GetWorldPosFromTileLoc(a.startLocation);
			var endLoc = TileMap.Instance.GetWorldPosFromTileLoc(a.jumpTarget);
			// Both points are placed at the z of the ground-unit layer.
			startLoc.z = groundZ;
			endLoc.z = groundZ;
			SmallerTilePath.Add (startLoc);
			SmallerTilePath.Add (endLoc);
			BiggerTilePath.Add (startLoc);
			BiggerTilePath.Add (endLoc);
		}

		public override bool IsComplete() {
			return state.elapsed;
		}

		/// <summary>
		/// Nop in replay
		/// </summary>
		/// <returns><c>true</c></returns>
		public override bool Think() {
			return true;
		}
	}

}
