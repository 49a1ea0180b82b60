using System.Collections.Generic;
using UnityEngine;

namespace GarleVel.Utils.AI
{
	/// <summary>
	/// Finite state machine that keeps a list of states and moves between them only through
	/// transitions defined by the current state. State IDs are unique within the list.
	/// </summary>
	public class FSMSystem 
	{
		private List<FSMState> states;

		// The only way one can change the state of the FSM is by performing a transition
		// Don't change the CurrentState directly
		private StateID currentStateID;
		public StateID CurrentStateID { get { return currentStateID; } }
		private FSMState currentState;
		public FSMState CurrentState { get { return currentState; } }

		public FSMSystem()
		{
			this.states = new List<FSMState>();
		}
		
		public List<FSMState> GetStates()
		{
			return states;
		}

		/// <summary>
		/// This method places new states inside the FSM,
		/// or prints an ERROR message if the state was already inside the List.
		/// First state added is also the initial state.
		/// </summary>
		/// <param name="s"></param>
		public void AddState(FSMState s)
		{
			// Check for Null reference before adding
			if (s == null)
			{
				Debug.LogError("FSM ERROR: Null reference is not allowed");
				return;
			}
			
			// First State inserted is also the Initial state,
			//   the state the machine is in when the simulation begins
			if (states.Count == 0)
			{
				states.Add(s);
				currentState = s;
				currentStateID = s.ID;
				return;
			}

			// Add the state to the List if it's not inside it
			foreach (FSMState state in states)
			{
				// Duplicate IDs are rejected, so a lookup by ID finds at most one state.
				if (state.ID == s.ID)
				{
					Debug.LogError("FSM ERROR: Impossible to add state " + s.ID.ToString() +
						" because state has already been added");
					return;
				}
			}
			states.Add(s);
		}
	
		/// <summary>
		/// This method delete a state from the FSM List if it exists, 
		///   or prints an ERROR message if the state was not on the List.
		/// </summary>
		/// <param name="id"></param>
		public void DeleteState(StateID id)
		{
			// Check for NullState before deleting
			if (id == StateID.NullStateID)
			{
				Debug.LogError("FSM ERROR: NullStateID is not allowed for a real state");
				return;
			}

			// Search the List and delete the state if it's inside it
			foreach (FSMState state in states)
			{
				if (state.ID == id)
				{
					// Returning right after the removal keeps the foreach from touching the
					// modified list. Deleting the current state does not change currentState.
					states.Remove(state);
					return;
				}
			}
			Debug.LogError("FSM ERROR: Impossible to delete state " + id.ToString() +
				". It was not on the list of states");
		}

		/// <summary>
		/// This method tries to change the state the FSM is in based on
		/// the current state and the transition passed. If current state
		///  doesn't have a target state for the transition passed, 
		/// an ERROR message is printed.
		/// </summary>
		/// <param name="trans"></param>
		public void PerformTransition(Transition trans)
		{
			// Check for NullTransition before changing the current state
			if (trans == Transition.NullTransition)
			{
				Debug.LogError("FSM ERROR: NullTransition is not allowed for a real transition");
				return;
			}

			// Check if the currentState has the transition passed as argument
			StateID id = currentState.GetOutputState(trans);
			if ( id == StateID.NullStateID)
			{
				Debug.LogError("FSM ERROR: State " + currentStateID.ToString() + 
					" does not have a target state " +  " for transition " + trans.ToString() );
				return;
			}
			
			// Update the currentStateID and currentState
			foreach (FSMState state in states)
			{
				if (state.ID == id)
				{
					currentStateID = id;

					// Do the post processing state before ending
					currentState.DoBeforeLeaving();

					currentState = state;
					
					// Reset the state to its desired condition before it can reason or act
					currentState.DoBeforeEntering();
					return;
				}
			}
			Debug.LogError("FSM ERROR: Impossible to perform transition " + trans.ToString() +
				" because target state " + id.ToString() + " is not on the list of states");
		} //PerformTransition()
	} //class FSMSystem
}
