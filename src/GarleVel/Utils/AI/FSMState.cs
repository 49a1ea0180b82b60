using System.Collections.Generic;

namespace GarleVel.Utils.AI
{
	/// <summary>
	/// A state of an FSMSystem. A concrete state sets its stateID and fills map with the
	/// transitions it accepts and the state each one leads to.
	/// </summary>
	public abstract class FSMState
	{
		protected Dictionary<Transition, StateID> map = new Dictionary<Transition, StateID>();
		protected StateID stateID;

		public StateID ID { get { return stateID; } }

		/// <summary>
		/// The state the transition leads to, or NullStateID when this state does not have it.
		/// </summary>
		public StateID GetOutputState(Transition trans)
		{
			StateID target;
			if (map.TryGetValue(trans, out target)) {
				return target;
			}
			return StateID.NullStateID;
		}

		/// <summary>
		/// Called by the FSMSystem right after the machine enters this state.
		/// </summary>
		public virtual void DoBeforeEntering()
		{
		}

		/// <summary>
		/// Called by the FSMSystem right before the machine leaves this state.
		/// </summary>
		public virtual void DoBeforeLeaving()
		{
		}
	}
}
