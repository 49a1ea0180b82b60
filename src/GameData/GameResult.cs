namespace GameData
{
	/// <summary>
	/// The outcome of a battle, valued as the stars it stands for when trophies are worked out: a
	/// loss has no star, a win all three.
	/// </summary>
	public enum GameResult
	{
		lose = 0,
		win = 3
	}
}
