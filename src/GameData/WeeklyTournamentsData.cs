/*
 * Reads the previous, current and next tournament instances from keys prev, curr and next. Each is
 * built as a TournamentInstance only when its key is present. With null data, or for any missing
 * key, the matching field stays null.
 */
using System.Collections.Generic;
using GarleVel.Utils;

namespace GameData
{
	public class WeeklyTournamentsData
	{
		private const string PREVIOUS = "prev";
		private const string CURRENT = "curr";
		private const string NEXT = "next";
	
		public TournamentInstance previous;
		public TournamentInstance current;
		public TournamentInstance next;

		public WeeklyTournamentsData(IDictionary<string, object> data)
		{
			if (data == null)
			{
				return;
			}

			if (data.ContainsKey(PREVIOUS))
			{
				previous = new TournamentInstance(DataAccessHelper.GetObject<IDictionary<string, object>>(PREVIOUS, data));
			}
			
			if (data.ContainsKey(CURRENT))
			{
				current = new TournamentInstance(DataAccessHelper.GetObject<IDictionary<string, object>>(CURRENT, data));
			}
			
			if (data.ContainsKey(NEXT))
			{
				next = new TournamentInstance(DataAccessHelper.GetObject<IDictionary<string, object>>(NEXT, data));
			}
		}
	}
}
