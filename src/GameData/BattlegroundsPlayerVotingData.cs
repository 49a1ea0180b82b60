/*
 * BattlegroundsPlayerVotingData parses a single player voting data response.
 */
namespace GameData
{
	using System;
	using System.Collections.Generic;
	using GarleVel.Utils;

	/// <summary>
	/// Reads one player's vote record from a server dictionary; missing fields fall back to
	/// defaults, so id is empty, status is UNDEFINED and VotesSpent is -1 when they are absent.
	/// </summary>
	public class BattlegroundsPlayerVotingData {
		
		private string id;
		private BattlegroundsSlotData.SlotStatus status;
		private int votesSpent;
		private Dictionary<string, int> votesPerTile = new Dictionary<string, int>(); //<tile id, votes>
		private DateTime start;

		public BattlegroundsPlayerVotingData(Dictionary<string, object> data) {

			id = DataAccessHelper.GetString("id", data, string.Empty);
			status = DataAccessHelper.GetEnum<BattlegroundsSlotData.SlotStatus>("status", data, BattlegroundsSlotData.SlotStatus.UNDEFINED);
			votesSpent = DataAccessHelper.GetInt("vTot", data, -1);
			// A missing ts is read as 0 and is still passed through ServerTimeToLocalTime.
			start = ServerTime.ServerTimeToLocalTime(DataAccessHelper.GetLong("ts", data, 0L));
			var votes = DataAccessHelper.GetObject<Dictionary<string, object>>("votes", data);
	
			if (votes != null) {
				foreach(KeyValuePair<string, object> kvp in votes) {
					string tileId = kvp.Key;
					// Each vote count must be convertible to int, or Convert.ToInt32 throws and
					// construction fails.
					int tileVotes = Convert.ToInt32(kvp.Value);
					votesPerTile.Add(tileId, tileVotes);
				}
	        }
		}

		public string ID {
			get {
				return id;
			}
		}

		public BattlegroundsSlotData.SlotStatus Status {
			get {
				return status;
			}
		}
	
		public int VotesSpent {
			get {
				return votesSpent;
			}
		}

		/// <summary>
		/// Returns the stored dictionary itself, so changes made by a caller change this object's
		/// data.
		/// </summary>
		public Dictionary<string, int> VotesPerTile {
			get {
				return votesPerTile;
			}
		}

		public DateTime StartTime {
			get {
				return start;
			}
		}
	}
}
