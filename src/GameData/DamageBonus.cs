/*
 * Holds a tagged damage bonus and converts it to and from a dictionary, where the tag is stored
 * under the key "type" rather than "tag". createFromArray builds one bonus for each dictionary in
 * a loaded list.
 */
using GarleVel.Utils;
using System.Collections;
using System.Collections.Generic;

namespace GameData
{
	[System.Serializable]
	public class DamageBonus : DictionaryEncodable
	{
		public string tag;
		public float bonus;
		
		public DamageBonus()
		{
		}
		
		public DamageBonus(string t, float b)
		{
			this.tag = t;
			this.bonus = b;
		}
		
		public DamageBonus(IDictionary<string,object> data)
		{
			tag = DataAccessHelper.GetString("type", data);
			bonus = DataAccessHelper.GetFloat("bonus", data);
		}
		
		public IDictionary<string,object> Encode()
		{
			IDictionary<string,object> dataMap = new Dictionary<string,object>();
			
			dataMap.Add("type", tag);
			dataMap.Add("bonus", bonus);
			
			return dataMap;
		}
		
		public static List<DamageBonus> createFromArray(List<object> data)
		{
			List<DamageBonus> result = new List<DamageBonus>();
			
			// The foreach casts each element, so an element that is not a string-keyed dictionary
			// throws InvalidCastException.
			foreach (IDictionary<string,object> bonusMap in data)
			{
				result.Add (new DamageBonus(bonusMap));
			}
			
			return result;
		}
	}
}
