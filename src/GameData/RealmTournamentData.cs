/*
 * Holds one realm tournament entry read from a string-keyed dictionary: id, bucket, join time and
 * an AttributeMap of stats. Rank, Wins and Losses read and write the r, w and l keys of that map,
 * so setting them changes stats directly.
 */
using System.Collections;
using System.Collections.Generic;
using GarleVel.Utils;
using UnityEngine;

namespace GameData
{
	public class RealmTournamentData 
	{
		private const string ID = "id";
		private const string BUCKET = "bucket";
		private const string STATS = "stats";
		private const string JOIN_TIME = "join";

		public string id;
		public string bucket;
		public AttributeMap stats;
		public long joinTime;

		public RealmTournamentData(IDictionary<string, object> data)
		{
			// With null data, every field keeps its default, stats included.
			if (data == null)
			{
				return;
			}

			id = DataAccessHelper.GetString(ID, data);
			bucket = DataAccessHelper.GetString(BUCKET, data);
			// An absent stats key still yields an empty map, so Wins and Losses read as 0.
			if (data.ContainsKey(STATS))
			{
				stats = new AttributeMap(data[STATS] as IDictionary<string, object>);
			}
			else
			{
				stats = new AttributeMap(new Dictionary<string, object>());
			}
			joinTime = DataAccessHelper.GetLong(JOIN_TIME, data);
		}

		public int Rank 
		{
			get {
                // Rank has no default. A missing r key logs an error and returns -1.
                if (stats.ContainsKey("r"))
                {
					return stats.GetInt("r");
				}
				else
				{
					Debug.LogError("Rank attribute not set");
					return -1;
				}
			}
			set {
				stats["r"] = value;
			}
		}

		public int Wins
		{
			get {
				return stats.GetInt("w", 0);
			}
			set {
				stats["w"] = value;
			}
		}

		public int Losses
		{
			get {
				return stats.GetInt("l", 0);
			}
			set {
				stats["l"] = value;
			}
		}
	}
}
