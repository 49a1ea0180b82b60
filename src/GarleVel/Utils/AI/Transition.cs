namespace GarleVel.Utils.AI
{
	/// <summary>
	/// Names a move between FSMSystem states. NullTransition is no transition and is refused.
	/// </summary>
	public enum Transition
	{
		NullTransition = 0
	}
}
