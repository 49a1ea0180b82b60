/*
 * Holds an ordered list of priority tags for choosing targets, loaded from and encoded to a
 * dictionary. CountMatches scores an entity by how many of those tags it carries, and the first
 * tag is exposed as the main priority. DEFAULT_RULES is a shared instance with no priorities.
 */
using System.Collections;
using System.Collections.Generic;
using GarleVel.Battle;
using GarleVel.Utils;

namespace GameData
{
	[System.Serializable]
	public class TargetingRules : DictionaryEncodable
	{
		private IList<string> priorities = new List<string>();
		public static TargetingRules DEFAULT_RULES = new TargetingRules();

		public TargetingRules()
		{
		}

		public TargetingRules(IDictionary<string,object> ruleMap)
		{
			if (ruleMap.ContainsKey("priorities"))
			{
				priorities = DataAccessHelper.GetStringList ("priorities", ruleMap);
			}
		}

		public IDictionary<string,object> Encode()
		{
			IDictionary<string,object> map = new Dictionary<string,object>();
			
			map.Add("priorities", priorities);
			
			return map;
		}
		
		public int CountMatches(ICombatEntity entity)
		{
			int matchesCount = 0;
			
			// A null entity scores 0.
			if (entity != null)
			{
				for (int i=0; i<priorities.Count; ++i)
				{
					if (entity.HasTag(priorities[i]))
					{
						matchesCount++;
					}
				}
			}
			
			return matchesCount;
		}

		public int GetNumPriorities()
		{
			return priorities.Count;
		}

		public string GetPriorityTag()
		{
			// An empty list yields null.
			if (priorities != null && priorities.Count > 0)
			{
				return priorities[0];
			}
			return null;
		}
	}
}
