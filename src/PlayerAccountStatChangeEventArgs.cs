/*
 * Reply type for stat updates. It adds nothing beyond what the ServerEventArgs base handles.
 */
#region

using System.Collections.Generic;
using GarleVel.Player;

#endregion

public class PlayerAccountStatChangeEventArgs : ServerEventArgs
{
	public PlayerAccountStatChangeEventArgs()
	{
	}

	public PlayerAccountStatChangeEventArgs(
		int statusCode,
		Dictionary<string, object> data)
		: base(statusCode, data)
	{
	}
}
