/*
 * Keeps a fixed table from crest id to faction and answers which crests a faction may use. Crests
 * tied to Faction.ALL are offered to every faction, while each faction-named crest goes only to
 * its own faction. The table is read-only after static initialization and is read only by
 * GetCrestsForFaction.
 */
using System.Collections.Generic;
using GarleVel.Utils;

namespace GameData
{
	public static class CrestFactionMappings
	{
		/// <summary>
		/// The 40 numbered keys all map to Faction.ALL, and each of the three factions then has 8
		/// crests of its own.
		/// </summary>
		private static readonly Dictionary<string, Faction> crestToFaction = new Dictionary<string, Faction>()
		{
			{ "1a", Faction.ALL },
			{ "1b", Faction.ALL },
			{ "2a", Faction.ALL },
			{ "2b", Faction.ALL },
			{ "2c", Faction.ALL },
			{ "3a", Faction.ALL },
			{ "3b", Faction.ALL },
			{ "3c", Faction.ALL },
			{ "4a", Faction.ALL },
			{ "4b", Faction.ALL },
			{ "5a", Faction.ALL },
			{ "5b", Faction.ALL },
			{ "6a", Faction.ALL },
			{ "6b", Faction.ALL },
			{ "7a", Faction.ALL },
			{ "7b", Faction.ALL },
			{ "8a", Faction.ALL },
			{ "8b", Faction.ALL },
			{ "9a", Faction.ALL },
			{ "9b", Faction.ALL },
			{ "10a", Faction.ALL },
			{ "10b", Faction.ALL },
			{ "11a", Faction.ALL },
			{ "11b", Faction.ALL },
			{ "12a", Faction.ALL },
			{ "12b", Faction.ALL },
			{ "14a", Faction.ALL },
			{ "14b", Faction.ALL },
			{ "15a", Faction.ALL },
			{ "15b", Faction.ALL },
			{ "17a", Faction.ALL },
			{ "17b", Faction.ALL },
			{ "18a", Faction.ALL },
			{ "18b", Faction.ALL },
			{ "19a", Faction.ALL },
			{ "19b", Faction.ALL },
			{ "20a", Faction.ALL },
			{ "20b", Faction.ALL },
			{ "21a", Faction.ALL },
			{ "21b", Faction.ALL },
			{ "crest_dwarf_smasher", Faction.DWARVES },
			{ "crest_dwarf_archer", Faction.DWARVES },
			{ "crest_dwarf_breaker", Faction.DWARVES },
			{ "crest_dwarf_ranger", Faction.DWARVES },
			{ "crest_dwarf_bear_cavalry", Faction.DWARVES },
			{ "crest_dwarf_rune_guardian", Faction.DWARVES },
			{ "crest_dwarf_mammoth", Faction.DWARVES },
			{ "crest_dwarf_yeti", Faction.DWARVES },
			{ "crest_human_footman", Faction.HUMANS },
			{ "crest_human_automoton", Faction.HUMANS },
			{ "crest_human_knight", Faction.HUMANS },
			{ "crest_human_steam_knight", Faction.HUMANS },
			{ "crest_human_wizard", Faction.HUMANS },
			{ "crest_human_priest", Faction.HUMANS },
			{ "crest_human_siege", Faction.HUMANS },
			{ "crest_human_golum", Faction.HUMANS },
			{ "crest_tegu_warrior", Faction.TEGU },
			{ "crest_tegu_hunter", Faction.TEGU},
			{ "crest_tegu_raptor_warrior", Faction.TEGU },
			{ "crest_tegu_bog_hunter", Faction.TEGU },
			{ "crest_tegu_shaman", Faction.TEGU },
			{ "crest_tegu_thunder_lizard", Faction.TEGU },
			{ "crest_tegu_siege_beast", Faction.TEGU },
			{ "crest_tegu_shambling_mound", Faction.TEGU },			
		};
				
		/// <summary>
		/// Scans the whole table on each call and returns a new list, so callers may change the
		/// result without touching the table.
		/// </summary>
		public static ELNERO_List<string> GetCrestsForFaction(Faction faction)
		{
			ELNERO_List<string> crest = new ELNERO_List<string>();
			foreach (KeyValuePair<string, Faction> c in crestToFaction)
			{
				// For Faction.TEGU this keeps the 40 shared crests plus the 8 tegu ones, 48 in
				// all, while passing Faction.ALL itself matches only the 40 shared crests.
				if (c.Value == Faction.ALL || c.Value == faction) crest.Add(c.Key);
			}
			return crest;
		}
	}
}
