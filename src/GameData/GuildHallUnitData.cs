/*
 * Summarises units as rows of template id, level and quantity. One converter groups unit instances
 * that share a template and level into a single counted row. The other maps template-by-level
 * entries one to one and copies their counts. Encode writes one row as a dictionary.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GarleVel.Utils;

namespace GameData
{
	public class GuildHallUnitData
	{
		public string templateId;
		public int level;
		public int quantity;
		
		public GuildHallUnitData()
		{
		}
		
		public static IList<GuildHallUnitData> ConvertUnitInstanceList(IList<UnitInstance> units)
		{
			IList<GuildHallUnitData> all = new List<GuildHallUnitData>();

			if (units == null || units.Count == 0)
				return all;

			for (int i = 0; i < units.Count; i++)
			{
				bool existing = false;
				UnitInstance unit = units[i];
				GuildHallUnitData guildUnit = null;
				// Linear search over the rows built so far, so rows appear in the order each
				// template and level was first seen.
				for (int j = 0; j < all.Count; j++)
				{
					guildUnit = all[j];
					if (guildUnit.templateId.Equals(unit.templateId) &&
					    guildUnit.level == unit.level)
					{
						guildUnit.quantity++;
						existing = true;
						break;
					}
				}
				if (!existing)
				{
					guildUnit = new GuildHallUnitData();
					guildUnit.templateId = unit.templateId;
					guildUnit.level = unit.level;
					guildUnit.quantity = 1;
					all.Add(guildUnit);
				}
			}
			return all;
		}

		public static IList<GuildHallUnitData> ConvertUnitTemplateList(IList<UnitTemplateByLevel> units)
		{
			IList<GuildHallUnitData> all = new List<GuildHallUnitData>();
			
			if (units == null || units.Count == 0)
				return all;
			
			for (int i = 0; i < units.Count; i++)
			{
				// No merging happens here, so two entries with the same template and level produce
				// two rows.
				UnitTemplateByLevel unit = units[i];
				GuildHallUnitData guildUnit = new GuildHallUnitData();
				guildUnit.templateId = unit.template.id;
				guildUnit.level = unit.level;
				guildUnit.quantity = unit.count;
				all.Add(guildUnit);
			}
			return all;
		}

		public Dictionary<string,object> Encode()
		{
			Dictionary<string,object> dataMap = new Dictionary<string,object>();
			dataMap.Add("templateId", templateId);
			dataMap.Add("quantity", quantity);
			dataMap.Add("level", level);
			return dataMap;
		}
	}
}
