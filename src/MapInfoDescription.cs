/*
 * Fills the first three stat lines with localized names and empty values, so infoStats needs at
 * least three entries.
 */
using UnityEngine;
using System.Collections.Generic;

using GarleVel.Realm;

public class MapInfoDescription : DescriptionBox 
{
	public List<MapInfoStatLine> infoStats;
	
	public void Set()
	{
		infoStats[0].Set(Localization.Get("mapInfoStats.locationType"), string.Empty);
		infoStats[1].Set(Localization.Get("mapInfoStats.region"), string.Empty);
		infoStats[2].Set(Localization.Get("mapInfoStats.populace"), string.Empty);
	}
}
