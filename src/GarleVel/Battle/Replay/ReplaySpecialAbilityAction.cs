/*
 * Replays a recorded special ability. The unit, ability and target come from the state, the
 * animator from the unit's children, and the action completes once the state is marked elapsed.
 */
namespace GarleVel.Battle.Replay
{
	public class ReplaySpecialAbilityAction : SpecialAbilityAction
	{
		private SpecialAbilityActionState state;

		public ReplaySpecialAbilityAction(IActionManager m, SpecialAbilityActionState s) : base(m)
		{
			this.state   = s;
			this.unit    = state.source;
			this.ability = state.ability;
			this.target  = state.target;
			this.animator = this.unit.GetComponentInChildren<UnitAnimator>();
		}

		public override bool Think()
		{
			return true;
		}

		public override bool IsComplete()
		{
			return state.elapsed;
		}
	}
}
