/*
 * Reads one guild member's record from a dictionary, including an optional role, stats map and
 * guild hall, and exposes counters read from the stats map.
 */
using GameData;
using GarleVel.Utils;
using System;
using System.Collections.Generic;

namespace GameData
{
	public class GuildMemberData
	{
		public string rId;
		public string pId;
		public string name;
		public DateTime join;
		public GuildMemberRole role;
		public AttributeMap stats;
		public GuildHallData ghd;


		public GuildMemberData()
		{	
		}
		
		public GuildMemberData(IDictionary<string,object> data)
		{
			rId = DataAccessHelper.GetString("rId", data);
			pId = DataAccessHelper.GetString("pId", data);
			name = DataAccessHelper.GetString("name", data, string.Empty);
			// A missing join value falls back to 0 before it is converted to a server time.
			join = ServerTime.ParseServerTime(DataAccessHelper.GetLong("join", data, 0));
			if (data.ContainsKey("role"))
			{
				role = DataAccessHelper.GetEnum<GuildMemberRole>("role", data);
			}
			if (data.ContainsKey("stats"))
			{
				stats = new AttributeMap(data["stats"] as IDictionary<string, object>);
			}
			if (data.ContainsKey("ghd"))
			{
				// The unit id counter starts at 1, so units decoded here get ids from "2" upward.
				ghd = new GuildHallData(data["ghd"] as IDictionary<string, object>, 1);
			}
		}

		public int GetPoints()
		{
			// These getters need stats to be set, which the dictionary constructor does only when
			// the data holds "stats". A missing counter reads as 0.
			return stats.GetInt("score", 0);
		}

		public int GetUnitsDonated()
		{
			return stats.GetInt("tuc", 0);
		}

		public int GetUnitsReceived()
		{
			return stats.GetInt("tur", 0);
		}

		public int GetLevel()
		{
			return stats.GetInt("lvl", 0);
		}

		public int GetBGRank()

		{
			return stats.GetInt("bgr", 0);
		}
	}
}
