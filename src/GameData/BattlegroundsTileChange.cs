using System;
using System.Collections.Generic;

namespace GameData
{
	/// <summary>
	/// A single bit about the history of changes to tiles.
	/// Loaded as the result of the /x/battlegrounds/recent_changes api call.
	/// </summary>
	public class BattlegroundsTileChange : IComparable<BattlegroundsTileChange>, IComparer<BattlegroundsTileChange>
	{
		public string tileId;
		public Faction from;
		public Faction to;
		public DateTime when;

		public BattlegroundsTileChange() {}

		public BattlegroundsTileChange(string tile, Faction changingFrom, Faction changingTo, DateTime whenHappened)
		{
			tileId = tile;
			from = changingFrom;
			to = changingTo;
			when = whenHappened;
		}
		
		public int Compare(BattlegroundsTileChange x, BattlegroundsTileChange y)
		{
			// Lets one instance act as a comparer for List.Sort; a null x throws.
			return x.CompareTo(y);
		}

		/// <summary>
		/// Orders changes by time only, earliest first; changes at the same moment compare equal,
		/// so their sorted order is not fixed.
		/// </summary>
		public int CompareTo(BattlegroundsTileChange other)
		{
			return when.CompareTo(other.when);
		}
	}
}
