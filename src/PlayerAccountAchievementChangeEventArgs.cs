/*
 * Reply type for achievement updates. It adds no fields beyond the status code and data handled by
 * the ServerEventArgs base.
 */
#region

using System.Collections.Generic;
using GarleVel.Player;

#endregion

public class PlayerAccountAchievementChangeEventArgs : ServerEventArgs
{
	public PlayerAccountAchievementChangeEventArgs()
	{
	}

	public PlayerAccountAchievementChangeEventArgs(
		int statusCode,
		Dictionary<string, object> data)
		: base(statusCode, data)
	{
	}
}
