/*
 * Base class for one battlegrounds slot that reads an id, a status and three server timestamps
 * from a dictionary. Each timestamp is turned into a DateTime by ServerTime. Missing fields become
 * an empty id, UNDEFINED and timestamp 0. RemainingTime measures from the current UTC clock to the
 * resolution time and turns negative once that time has passed.
 */
using System.Collections.Generic;
using System;
using GarleVel.Utils;

namespace GameData
{
	public abstract class BattlegroundsSlotData
	{
		private string id;
		public string ID { get { return id; } }
	
		public enum SlotStatus
		{
			UNDEFINED,
			IN_PROGRESS,
			RESOLVING,
			COMPLETE,
			CLAIMED,
		}
		private SlotStatus status;
		public SlotStatus Status { get { return status; } }
		
		private DateTime start;
		public DateTime StartTime { get { return start; } }
		private DateTime expiry;
		public DateTime ExpiryTime { get { return expiry; } }
		private DateTime resolution;
		public DateTime ResolutionTime { get { return resolution; } }
		public TimeSpan RemainingTime { get { return ResolutionTime - DateTime.UtcNow; } }
		
		public BattlegroundsSlotData(Dictionary<string, object> data)
		{
			id = DataAccessHelper.GetString("id", data, string.Empty);
			status = DataAccessHelper.GetEnum<SlotStatus>("status", data, SlotStatus.UNDEFINED);
			start = ServerTime.ServerTimeToLocalTime(DataAccessHelper.GetLong("startTS", data, 0));
			expiry = ServerTime.ServerTimeToLocalTime(DataAccessHelper.GetLong("expiryTS", data, 0));
			resolution = ServerTime.ServerTimeToLocalTime(DataAccessHelper.GetLong("resolveTS", data, 0));
		}
	}
}
