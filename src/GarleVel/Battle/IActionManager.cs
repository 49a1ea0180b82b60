/*
 * Declares injecting battle actions, peeking at the next and final ones, and cancelling one
 * action, everything up to an action, or all.
 */
using GarleVel.Battle;

namespace GarleVel.Battle
{      
	public interface IActionManager
	{
		void InjectAction(BattleAction a);
		BattleAction PeekNextAction();
		BattleAction PeekFinalAction();
		void CancelAction(BattleAction a);
		void CancelUpToAction(BattleAction a);
		void CancelAll();
	}
}
