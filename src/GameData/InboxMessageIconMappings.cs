/*
 * Picks an inbox message icon sprite for an id, trying a faction-qualified key before the plain id
 * and falling back to the default icon.
 */
using System.Collections.Generic;

namespace GameData
{
    public static class InboxMessageIconMappings
    {
		private const string DEFAULT_ICON = "TinyRealms_MessageIcon";
		
		private static readonly Dictionary<string, string> iconIdToSpriteName = new Dictionary<string, string>()
		{
			{ "default", DEFAULT_ICON },
			{ "battlegrounds", "Battlegrounds_MessageIcon" },
			{ "DWARVES.leader", "Dwarf_FactionLeader_MessageIcon" },
			{ "DWARVES.commander", "Dwarf_RealmCommander_MessageIcon" },
			{ "DWARVES.worker", "Dwarf_Worker_MessageIcon" },
			
			{ "HUMANS.leader", "Human_FactionLeader_MessageIcon" },
			{ "HUMANS.commander", "Human_RealmCommander_MessageIcon" },
			{ "HUMANS.worker", "Human_Worker_MessageIcon" },
			
			{ "TEGU.leader", "Tegu_FactionLeader_MessageIcon" },
			{ "TEGU.commander", "Tegu_RealmCommander_MessageIcon" },
			{ "TEGU.worker", "Tegu_Worker_MessageIcon" },
		};
		
		/// <summary>
		/// The faction key is the enum name, a dot and the id: "worker" with Faction.TEGU tries
		/// "TEGU.worker", while "battlegrounds" with any faction misses that key and then matches
		/// the plain one.
		/// </summary>
		public static string GetSprite(string id, Faction faction = Faction.NONE)
		{
			// Also keeps a null id away from TryGetValue, which would throw on it.
			if (string.IsNullOrEmpty(id))
			{
				return DEFAULT_ICON;
			}
			
			// Check with faction in front if the id is possibly faction-dependent
			string sprite;
			if (faction != Faction.NONE)
			{
				string factionId = string.Format("{0}.{1}", faction, id);
				if (iconIdToSpriteName.TryGetValue(factionId, out sprite))
				{
					return sprite;
				}
			}
			
			// Check just the id
			if (iconIdToSpriteName.TryGetValue(id, out sprite))
			{
				return sprite;
			}
		 
			return DEFAULT_ICON;
		}
	}
}
