namespace GarleVel.Battle.Replay
{
	public class ReplayAttackAction : AttackAction
	{
		private AttackActionState state;

		public ReplayAttackAction(IActionManager m, AttackActionState a) : base(m)
		{
			this.state = a;
			this.target = Target.CreateForCombatEntity(a.attackTarget);
		}

		// When this action has completed its work.  It should continue to return true.
		public override bool IsComplete()
		{
			// Also completes when the target is gone or dead, so the unit stops attacking before
			// its log entry is marked elapsed.
			return this.state.elapsed || this.target == null || this.target.GetEntity() == null || !this.target.GetEntity().IsAlive();
		}

		protected override bool ShouldListen
		{
		    get
            {
                return false;
            }
		}
		
		// Prepare to perform an action.  This is where it should bid for it's chance to win the round, however if it has no
		// bid it should still return true. 
		public override bool Think()
		{
			return true;
		}
	}
}
