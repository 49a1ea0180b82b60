namespace GameData
{
	using System;
	using System.Collections.Generic;
	using GarleVel.Utils;
	using UnityEngine;

	/// <summary>
	/// A faction's votes per tile, taken from a server dictionary keyed by tile id.
	/// </summary>
	public class BattlegroundsVotingData : BattlegroundsSlotData {
	
		private Faction faction;
		/// <summary>
		/// TotalVotes stays -1 when no "tiles" data was sent. PercentOfVotesAtTile then returns 0.
		/// </summary>
		private int totalVotes = -1;
		private Dictionary<string, int> votesPerTile = new Dictionary<string, int>(); // <tile id, votes>
		private Dictionary<string, int> winPercentage = new Dictionary<string, int>(); // <tile id, percentage>
	
		public BattlegroundsVotingData(Dictionary<string, object> data) : base(data)
		{
			faction = DataAccessHelper.GetEnum<Faction>("faction", data, Faction.NONE);
			var tilesVoteData = DataAccessHelper.GetObject<Dictionary<string, object>>("tiles", data);
			if (tilesVoteData != null)
			{
				totalVotes = 0;
				foreach(KeyValuePair<string, object> kvp in tilesVoteData) {
					string tileId = kvp.Key; 
					int votes = Convert.ToInt32(kvp.Value);
					// A repeated tile key would throw here. Values are converted with
					// Convert.ToInt32, so non-numeric data throws too.
					votesPerTile.Add(tileId, votes);
					totalVotes += votes;
				}
			}
			var tilesWinPercentage = DataAccessHelper.GetObject<Dictionary<string, object>>("tileWinScores", data);
			if (tilesWinPercentage != null)
			{
				foreach(KeyValuePair<string, object> kvp in tilesWinPercentage) {
					string tileId = kvp.Key; 
					int percentage = Convert.ToInt32(kvp.Value);
					winPercentage.Add(tileId, percentage);
				}
			}
		}
		
		public Faction Faction {
			get {
				return faction;
			}
		}

		/// Total votes should hopefully match the sum of individual votes at tiles. It varies if there was some rollback I believe
		public int TotalVotes {
			get {
				return totalVotes;
			}
		}
	
		public Dictionary<string, int> VotesPerTile {
			get {
				return votesPerTile;
			}
		}

		public Dictionary<string, int> WinPercentage {
			get {
				return winPercentage;
			}
		}
		public int WinPercentageAtTile(BattlegroundsTileInstance tile)
		{
			int percentage;
			if (IsTileVoting(tile) && winPercentage.TryGetValue(tile.id, out percentage)) {
				// IsTileVoting only checks votesPerTile, so a voting tile may still lack a win score.
				return percentage;
			}
			return -1;
		}
		public int VotesAtTile(BattlegroundsTileInstance tile)
		{
			if (IsTileVoting(tile)) {
				return votesPerTile[tile.id];
			}
			return 0;
		}
		public float PercentOfVotesAtTile(BattlegroundsTileInstance tile)
		{
			if (totalVotes <= 0)
			{
				return 0;
			}
			// Share of all votes, from 0 to 1. For example, 30 votes out of 120 gives 0.25.
			return (float)VotesAtTile(tile) / TotalVotes;
		}
	
		public bool IsTileVoting(BattlegroundsTileInstance tile)
		{
			return votesPerTile.ContainsKey(tile.id);
		}
		/// Received VBGV event is a patch of available data. We patch the local data with the new votes and sum them up. Total votes are calculated in case they're different from the local memory.
		/// Returns true if the voting instance was updated with new data, false otherwise
		public bool UpdateVotes(BattlegroundsVotingEventArgs votingResponse) {
			
			//parse the votingResponse object to see what has changed
			var votingData = DataAccessHelper.GetObject<Dictionary<string, object>>("votes", votingResponse.data);
			//server didn't send any relevant voting data. The event should have provided votes
			if (votingData == null)
				return false;
			
			//create a new tile id->votes dictionary to patch the new votes with
			var votesPerTile = new Dictionary<string, int>(this.votesPerTile);
			// The total starts from the counts of all known tiles and is adjusted for each
			// tile in this patch.
			var total = 0;
			foreach (int tileVotes in votesPerTile.Values)
				total += tileVotes;
			
			foreach (string tileId in votingData.Keys)
			{
				// Only tiles already known are updated. Unknown tile ids are logged and skipped.
				if (votesPerTile.ContainsKey(tileId))
				{
					var votes = DataAccessHelper.GetInt(tileId, votingData, -1);
					// Values that are missing or negative fall back to -1 and leave the old count
					// as it was.
					if (votes > -1)
					{
						total += votes - votesPerTile[tileId];
						votesPerTile[tileId] = votes;
					}
				}
				else
				{
					Debug.LogWarning(tileId + " doesn't exist in current votingInstance. Skipping.");
				}
			}
			
			//set the new, up to date data
			this.votesPerTile = votesPerTile;
			this.totalVotes = total;
			
			return true;
		}

		public string ToStringForTile(BattlegroundsTileInstance tile) {

			if (IsTileVoting(tile)) {
				return string.Format("{0} voting at {1}. {2} votes.", faction, tile.id, votesPerTile[tile.id]);
			}
		
			return "No voting happening at " + tile.id;
		}
	}
}
