/*
 * Holds a replayed unit in place until its recorded state is marked elapsed. The first Act snaps
 * the unit to the state's start location and plays idle once; later calls and Cancel do nothing.
 */
using GarleVel.Battle.Replay;

using UnityEngine;

namespace GarleVel.Battle.Replay
{
	public class ReplayIdleAction : BattleAction
	{
		public Unit         unit;
		public UnitAnimator animator;

		private ActionState state;
		private bool        hasClamped = false;

		public ReplayIdleAction(IActionManager m, ActionState a) : base(m)
		{
			this.state = a;
		}

		public override bool IsComplete()
		{
			return state.elapsed;
		}

		public override bool Think()
		{
			return true;
		}

		public override void Act()
		{
			if (!hasClamped)
			{
				TileMap.Instance.SetTileItemLocation(unit, state.startLocation);
				hasClamped = true;

				if (animator != null)
				{
					animator.PlayIdle();
				}
			}
		}

		public override void Cancel()
		{
		}
	}
}
