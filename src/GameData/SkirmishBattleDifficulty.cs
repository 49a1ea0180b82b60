namespace GameData
{
	/// <summary>
	/// The difficulty recorded with a skirmish battle's status; NONE (0) until a battle sets one.
	/// </summary>
	public enum SkirmishBattleDifficulty
	{
		NONE = 0
	}
}
