/*
 * Holds the string keys under which player statistics are stored, covering building levels, battle
 * results, looting, play activity and moderation counts. IsServerManaged marks which of those keys
 * belong to the server.
 */
using System;
using System.Collections.Generic;
namespace GarleVel {
	namespace Player {
		public static class PlayerStatKeys
		{
			public const string CRYSTALS_SPENT = "crystal.spent";
			
			public const string CRYSTAL_500_MILESTONE_RECORDED = "milestone.c500";
			
			/// <summary>
			/// Each constant's value is the key actually used. Renaming a constant leaves the key
			/// alone, but changing its string value makes the code use a different key.
			/// </summary>
			public const string INAPP_PURCHASE_COUNT = "IPC";
			
			public const string MAX_MEDICAL_BUILDING_LEVEL = "MBL";
			public const string MAX_STRONGHOLD_LEVEL = "SHL";
			public const string MAX_GOLD_MINE_LEVEL = "GML";
			public const string MAX_IRONITE_MINE_LEVEL = "IML";
			public const string MAX_DISRUPTER_LEVEL = "DRL";
			public const string MAX_CANNON_LEVEL = "CNL";
			public const string MAX_BASTIONS_BUILT = "BA";
			public const string HIGHEST_UNIT_LEVEL = "HUL";
			public const string HIGHEST_REALM_LEVEL = "ML";
			public const string NUM_UNITS_UNLOCKED = "UTU";
			
			public const string TOTAL_BATTLE_VICTORIES = "TV";
			public const string TOTAL_WINS_VS_DWARVES = "VAD";
			public const string TOTAL_WINS_VS_ORCS = "VAO";
			public const string TOTAL_WINS_VS_TEGU = "VAT";
			public const string TOTAL_WINS_VS_HUMANS = "VAH";
			
			public const string TOTAL_STARS_WON = "SW";
			public const string TOTAL_SUB_1_MIN_WINS = "SMW";
			
			public const string TOTAL_PVP_BATTLES = "TPB";
			public const string TOTAL_PVP_WINS = "TPW";

			public const string TOTAL_BG_BATTLES = "TBB";
			public const string TOTAL_BG_WINS = "TBW";
			public const string TOTAL_WEEKLY_TOURNAMENT_1ST_PLACE = "TWTP1";
			public const string TOTAL_WEEKLY_TOURNAMENT_2ND_PLACE = "TWTP23";
			
			public const string TOTAL_STRONGHOLDS_DESTROYED = "SD";
			public const string TOTAL_BASTIONS_DESTROYED = "BD";
			
			public const string TOTAL_GOLD_LOOTED = "LG";
			public const string TOTAL_IRONITE_LOOTED = "LI";
			
			public const string TOTAL_DAYS_PLAYED = "DP";
			
			public const string NUM_SPELLS_UNLOCKED = "SPU";
			
			public const string SESSION_COUNT = "SCT";

			public const string HIGHEST_BG_RANK = "BGR";
			
			public const string ABUSE_COUNT = "abuse.cnt";
			public const string BAN_COUNT = "ban.cnt";
		

			#region Server managed stats
			private static HashSet<string> serverManagedStats;
			/// <summary>
			/// Runs once before the class is first used. Only CRYSTALS_SPENT is added, so
			/// IsServerManaged returns true for that key alone. The other constants, including
			/// CRYSTAL_500_MILESTONE_RECORDED, return false.
			/// </summary>
			static PlayerStatKeys()
			{
				serverManagedStats = new HashSet<string>();
				serverManagedStats.Add(CRYSTALS_SPENT);
				
			}
			
			public static bool IsServerManaged(string statName) {
				// HashSet<string> uses ordinal, case-sensitive equality, so "Crystal.spent" would
				// not match "crystal.spent".
				return serverManagedStats.Contains(statName);
			}
			#endregion
			
		}
	    
	}	
}
