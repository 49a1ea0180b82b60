/*
 * Holds a guild hall's level and its stored units, kept on disk as compact "template.level:count"
 * strings. Decoding expands each string into that many unit instances with sequential ids, and
 * encoding groups the units back by template and level. The storage checks add up each unit's
 * storage cost and compare the total with the capacity of the faction's guild hall building at
 * this level.
 */
using UnityEngine;
using System.Collections.Generic;
using GarleVel.Utils;
using System;

namespace GameData
{
	public class GuildHallData : DictionaryEncodable
	{
		public int level;
		public List<UnitInstance> units = new List<UnitInstance>();

		public GuildHallData()
		{
		}

		/// <summary>
		/// startingUnitId is passed by reference through every string, so ids keep rising across
		/// all entries. The counter is incremented before use, so a start of 1 gives the first unit
		/// the id "2".
		/// </summary>
		public GuildHallData(IDictionary<string,object> data, int startingUnitId)
		{
			level = DataAccessHelper.GetInt ("l", data, 0);

			IList<string> unitsData = DataAccessHelper.GetStringList ("u", data);
			foreach (string encoded in unitsData)
			{
				units.AddRange(getUnitsFromString (encoded, ref startingUnitId));
			}
		}

		private List<UnitInstance> getUnitsFromString(string data, ref int maxUnitId)
		{
			List<UnitInstance> unitsList = new List<UnitInstance>();
			// A string such as "abc.3:2" gives two level-3 units of template "abc". Any other
			// shape is skipped silently, while a non-numeric level or count throws from int.Parse.
			string[] levelSplit = data.Split(new char[]{'.'});
			if (levelSplit.Length == 2)
			{
				string templateId = levelSplit[0];
				string[] countSplit = levelSplit[1].Split(new char[]{':'});
				if (countSplit.Length == 2)
				{
					int level = int.Parse(countSplit[0]);
					int quantity = int.Parse(countSplit[1]);
					for (int i=0; i<quantity; ++i)
					{
						UnitInstance unit = new UnitInstance();
						unit.id = string.Empty + ++maxUnitId;
						unit.template = ResourceManager.Instance.TemplateDatabase.LookupUnit(templateId);
						unit.level = level;
						unitsList.Add(unit);
					}
				}
			}
			return unitsList;
		}

		public IDictionary<string,object> Encode()
		{
			var collection = new Dictionary<string,object>();
			var encodedStrings = new List<string>();

			collection.Add("l", level);

			AttributeMap unitMap = new AttributeMap();
			for (int i=0; i<units.Count; ++i)
			{
				// The attribute map counts each "templateId.level" key, so three level-2 units of
				// one template encode as "templateId.2:3".
				string key = units[i].templateId + "." + units[i].level;
				unitMap.Increment(key, 1);
			}
			IDictionary<string,object> unitData = unitMap.Encode ();
			foreach (string key in unitData.Keys)
			{
				encodedStrings.Add (key + ":" + unitData[key]);
			}
			
			collection.Add("u", encodedStrings);
			
			

			return collection;
		}

		/**
		 * Returns the amount of storage in this Hall currently used.
		 */
		public int GetUsedStorage()
		{
			int storageUsed = 0;
			for (int i = 0; i < units.Count; ++i)
			{
				UnitInstance unit = units[i];
				storageUsed += unit.storageCost;
			}
			return storageUsed;
		}

		/**
		 * Returns the total capacity (storage) of this Hall.  It determines this by looking for the proper BuildingTemplate and
		 * retrieving the data it has at the appropriate building level
		 */
		public int GetUnitCapacity()
		{
			BuildingTemplate bTemplate = ResourceManager.Instance.TemplateDatabase.LookupBuilding(PlayerDataManager.Instance.GetActiveRealm().faction, "guild_hall");
			return bTemplate.GetAttrsByLevel(this.level).storage.Units;
		}
		
		/**
		 * Determines if the Hall is full.
		 */
		public bool IsFull()
		{
			int capacity = GetUnitCapacity();
			return GetUsedStorage() >= capacity;
		}

		public void RemoveUnit(UnitInstance unit)
		{
			if (units == null)
			{
				return;
			}
			for (int i=0; i<units.Count; ++i)
			{
				UnitInstance u = units[i];
				// Removes the first unit whose template and level match, which need not be the
				// same object that was passed in.
				if (u.templateId == unit.templateId && u.level == unit.level)
				{
					this.units.RemoveAt(i);
					break;
				}
			}
		}
	}
}
