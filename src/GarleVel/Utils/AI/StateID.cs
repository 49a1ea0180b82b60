namespace GarleVel.Utils.AI
{
	/// <summary>
	/// Identifies a state of an FSMSystem. NullStateID is no state: GetOutputState answers it for
	/// a transition the state does not have.
	/// </summary>
	public enum StateID
	{
		NullStateID = 0
	}
}
