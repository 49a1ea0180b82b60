/*
 * Groups unit-role tags from Tags into the patterns a bastion can be filled with, and picks one at
 * random. The pick list is built on the first call and reused after that.
 */
using System;

namespace GameData
{
	public static class BastionFillPatterns
	{
		public static string[] ALL_UNITS = new string[] { Tags.MONSTER, Tags.TOUGH_GUY, Tags.SUPPORT, Tags.ADVANCED_MELEE, Tags.ADVANCED_RANGED, Tags.BASIC_RANGED, Tags.BASIC_MELEE };
		public static string[] TOUGH_MELEE = new string[] { Tags.TOUGH_GUY, Tags.ADVANCED_MELEE, Tags.BASIC_MELEE };
		public static string[] MONSTER_AND_GUARDS = new string[] { Tags.MONSTER, Tags.ADVANCED_MELEE, Tags.BASIC_MELEE };
		public static string[] TOUGH_RANGED = new string[] { Tags.ADVANCED_RANGED, Tags.BASIC_RANGED, Tags.BASIC_MELEE };
		public static string[] MELEE_SWARM = new string[] { Tags.BASIC_MELEE };
		public static string[] RANGED_SWARM = new string[] { Tags.BASIC_RANGED, Tags.BASIC_MELEE };
		public static string[] SUPPORT_AND_RANGED = new string[] { Tags.SUPPORT, Tags.ADVANCED_RANGED, Tags.BASIC_RANGED, Tags.BASIC_MELEE };
		public static string[] SUPPORT_AND_MELEE = new string[] { Tags.SUPPORT, Tags.ADVANCED_MELEE, Tags.BASIC_MELEE };

		private static ELNERO_List<string[]> definitions = null;

		public static string[] ChooseRandomPattern()
		{
			// Built once on first use; afterwards the same arrays are returned by reference, so a
			// caller that changes an element also changes the public pattern field.
			if (definitions == null)
			{
				definitions = new ELNERO_List<string[]>();
				definitions.Add(ALL_UNITS);
				definitions.Add(TOUGH_MELEE);
				definitions.Add(MONSTER_AND_GUARDS);
				definitions.Add(TOUGH_RANGED);
				definitions.Add(MELEE_SWARM);
				definitions.Add(RANGED_SWARM);
				definitions.Add(SUPPORT_AND_RANGED);
				definitions.Add(SUPPORT_AND_MELEE);
			}

			var random = new Random();
			// Next(n) returns 0 to n-1, so with eight patterns each index from 0 to 7 can be
			// chosen.
			int index = random.Next(definitions.Count);
			return definitions[index];
		}
	}
}
