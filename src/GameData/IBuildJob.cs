namespace GameData
{
	/// <summary>
	/// A timed production job of a building (unit training, research, upgrades).
	/// </summary>
	public interface IBuildJob
	{
	}
}
