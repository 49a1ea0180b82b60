using System.Collections.Generic;
using GarleVel.Utils;

/// <summary>
/// The player's daily bonus state as the server keeps it: which claim period of the cycle is
/// current, whether it can be claimed now and when it runs out. Times are UTC DateTime ticks;
/// the server sends them as server milliseconds.
/// </summary>
public class BonusClaimData
{
	public bool canClaimNow;
	public int claimAmount;
	public int claimPeriod = 1;
	public int lastClaimPeriod;
	public int missedClaimPeriod = 1;
	public int nextClaimPeriod = 1;
	public int numClaimPeriods = 1;
	public long claimExpiryTime = long.MaxValue;
	/// <summary>
	/// Zero when the player has never claimed.
	/// </summary>
	public long lastClaimTime;

	public BonusClaimData()
	{
	}

	public BonusClaimData(IDictionary<string, object> data)
	{
		canClaimNow = DataAccessHelper.GetBool("canClaim", data, false);
		claimAmount = DataAccessHelper.GetInt("amount", data, 0);
		claimPeriod = DataAccessHelper.GetInt("period", data, 1);
		lastClaimPeriod = DataAccessHelper.GetInt("lastPeriod", data, 0);
		missedClaimPeriod = DataAccessHelper.GetInt("missedPeriod", data, 1);
		nextClaimPeriod = DataAccessHelper.GetInt("nextPeriod", data, 1);
		numClaimPeriods = DataAccessHelper.GetInt("numPeriods", data, 1);
		claimExpiryTime = ServerMsToTicks(DataAccessHelper.GetLong("expiry", data, ServerTime.MaxServerMs));
		long lastClaim = DataAccessHelper.GetLong("lastClaim", data, 0);
		lastClaimTime = lastClaim == 0 ? 0 : ServerMsToTicks(lastClaim);
	}

	private static long ServerMsToTicks(long serverMs)
	{
		if (serverMs >= ServerTime.MaxServerMs) {
			return long.MaxValue;
		}
		return ServerTime.ServerTimeToLocalTime(serverMs).Ticks;
	}
}
