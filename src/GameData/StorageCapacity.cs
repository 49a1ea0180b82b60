/*
 * Holds a building's storage capacities: a unit count plus ironite and gold amounts kept in a
 * ResourceList, each defaulting to 0 when its key is missing. Encode writes the same three keys
 * through the public getters, so the values round-trip.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using GarleVel.Utils;
using UnityEngine;

namespace GameData
{
	[System.Serializable]
	public class StorageCapacity : DictionaryEncodable
	{
		private int units;
		private ResourceList storage = new ResourceList ();

		public StorageCapacity()
		{
		}

		public StorageCapacity(IDictionary<string, object> data)
		{
			units = DataAccessHelper.GetInt("units", data, 0);

			// Only ironite and gold are read from the data; Encode writes back the same two
			// resources.
			storage[ResourceCurrency.IRONITE] = DataAccessHelper.GetInt("ironite", data, 0);
			storage[ResourceCurrency.GOLD] = DataAccessHelper.GetInt("gold", data, 0);
		}

		public IDictionary<string, object> Encode()
		{
			IDictionary<string, object> map = new Dictionary<string, object>();

			map["units"] = Units;
			map["ironite"] = Ironite;
			map["gold"] = Gold;

			return map;
		}

		public int GetCapacity(ResourceCurrency resource)
		{
			int result = 0;
			// Returns 0 when there is no resource list.
			if (storage != null) {
				result = storage [resource];
			}
			return result;
		}

		public int Units
		{
			get { return units; }
		}

		public int Gold
		{
			get { return GetCapacity(ResourceCurrency.GOLD); }
		}

		public int Ironite
		{
			get { return GetCapacity(ResourceCurrency.IRONITE); }
		}
	}
}
