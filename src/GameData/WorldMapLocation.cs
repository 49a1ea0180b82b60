/*
 * Holds a map location as a region and zone pair and converts it to and from a two-character code,
 * with each character mapped through BattlegroundsHelper's lookup tables.
 */
using UnityEngine;

namespace GameData
{
	public class WorldMapLocation
	{
		public const int ENCODED_LENGTH = 2;

		public WorldMapRegions region;

		public WorldMapZones zone;

		public WorldMapLocation()
		{
		}

		public WorldMapLocation(WorldMapRegions region, WorldMapZones zone)
		{
			this.region = region;
			this.zone = zone;
		}

		public WorldMapLocation(string data)
		{
			// Null or wrong-length input is logged and leaves region and zone at their defaults.
			if (string.IsNullOrEmpty(data) || data.Length != 2)
			{
				Debug.LogError(string.Format("Data ({0}) is not of length ({1})", data, 2));
				return;
			}
			char a = data[0];
			char c = data[1];
			this.region = BattlegroundsHelper.CharToRegion.BFromA(a);
			this.zone = BattlegroundsHelper.CharToZone.BFromA(c);
		}

		public string Encode()
		{
			return string.Format("{0}{1}", BattlegroundsHelper.CharToRegion.AFromB(this.region), BattlegroundsHelper.CharToZone.AFromB(this.zone));
		}
	}
}
