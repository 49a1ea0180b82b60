/*
 * Builds medal sprite names from a rank, e.g. rank 3 gives "medal_3".
 */
using System;

namespace GameData
{
	public static class MedalIconMappings
	{
        public static readonly string defaultIcon = string.Empty;

        public static String GetSprite(int rank)
        {
			return String.Format("medal_{0}", rank);
		}
	}
}
