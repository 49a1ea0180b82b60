/*
 * Pairs an amount with a resource currency. It converts to and from a dictionary, a list of
 * dictionaries, and a "cost currency" string. The currency is stored by its enum name and parsed
 * back by name. FREE is a shared one-entry list holding a zero cost in the UNDEFINED currency.
 */
using UnityEngine;
using System.Collections.Generic;
using GarleVel.Utils;

namespace GameData
{
	/**
	 * Encapsulates a resource-related cost
	 */
	[System.Serializable]
	public class ResourceCost : DictionaryEncodable
	{
		public int cost;
		public ResourceCurrency resource;

		static public readonly List<ResourceCost> FREE = new List<ResourceCost>(new ResourceCost[] { new ResourceCost(ResourceCurrency.UNDEFINED, 0) });

		public ResourceCost()
		{
		}
		
		public ResourceCost(ResourceCurrency currency, int cost)
		{
			resource = currency;
			this.cost = cost;
		}
		
		public ResourceCost(IDictionary<string, object> data)
		{
			cost = DataAccessHelper.GetInt("cost", data);
			resource = DataAccessHelper.GetEnum<ResourceCurrency>("resource", data);
		}

		public IDictionary<string, object> Encode()
		{
			IDictionary<string, object> map = new Dictionary<string, object>();
			map.Add("cost", cost);
			map.Add("resource", resource.ToString());
			return map;
		}
		
		public static List<ResourceCost> CreateFromArray(IList<object> data)
		{
			List<ResourceCost> result = new List<ResourceCost>();
			foreach (IDictionary<string, object> reqMap in data)
			{
				result.Add(new ResourceCost(reqMap));
			}
			return result;
		}
		
		public static List<object> ConvertToObjectList(List<ResourceCost> costs)
		{
			List<object> result = new List<object>();
			
			foreach (ResourceCost cost in costs)
			{
				result.Add(cost.Encode());
			}
			
			return result;
		}

		public bool TryParse(string value)
		{
			bool res = true;
			try
			{
				// Split with no arguments splits on whitespace, so "100 X" gives cost 100 and
				// currency X, matched by name without regard to case.
				string[] keyValuePair = value.Split();
				if (keyValuePair.Length == 2)
				{
					res = int.TryParse(keyValuePair[0], out cost);
					// An unknown currency name throws and yields false. A bad number sets cost to
					// 0 and also yields false.
					resource = (ResourceCurrency)System.Enum.Parse(typeof(ResourceCurrency), keyValuePair[1], true);
				}
				else
				{
					res = false;
				}
			}
			catch (System.Exception)
			{
				res = false;
			}
			return res;
		}

		public override string ToString()
		{
			return string.Format("{0} {1}", cost, resource.ToString());
		}
	}
}
