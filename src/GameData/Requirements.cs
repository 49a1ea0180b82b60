/*
 * Describes what must hold before something is allowed: minimum levels for four buildings,
 * dependency ids, and conditions on numeric realm stats. Stat conditions are stored as strings
 * such as "hp>=5", parsed into a key, an operator and a value, and checked against the realm's
 * stats. The dictionary constructor reads missing levels as 0. Encode writes only non-zero levels
 * and non-empty lists.
 */
using UnityEngine;
using System.Collections.Generic;
using GarleVel.Utils;

namespace GameData
{
	/**
	 * Encapsulates a set of requirements (building, research, etc)
	 */
	[System.Serializable]
	public class Requirements : DictionaryEncodable
	{
		public int strongholdLevel;
		public int trainingCenterLevel;
		public int barracksLevel;
		public int magicAcademyLevel;
		public readonly IList<string> dependencies = new List<string>();
		public readonly IList<StatRequirement> stats = new List<StatRequirement>();

		public Requirements()
		{
		}

		public Requirements(IDictionary<string,object> data)
		{
			strongholdLevel = DataAccessHelper.GetInt("strongholdLvl", data, 0);
			trainingCenterLevel = DataAccessHelper.GetInt("trainCenterLvl", data, 0);
			barracksLevel = DataAccessHelper.GetInt("barracksLvl", data, 0);
			magicAcademyLevel = DataAccessHelper.GetInt("magicAcademyLvl", data, 0);
			if (data.ContainsKey("dependencies"))
			{
				// dependencies is readonly but can still be assigned in the constructor, so the
				// loaded list replaces the default empty one.
				dependencies = DataAccessHelper.GetStringList("dependencies", data);
			}
			if (data.ContainsKey("stats"))
			{
				IList<string> encodedStats = DataAccessHelper.GetStringList("stats", data);
				for (int i=0; i<encodedStats.Count; ++i)
				{
					stats.Add(new StatRequirement(encodedStats[i]));
				}
			}
		}
		
		public IDictionary<string,object> Encode()
		{
			IDictionary<string,object> data = new Dictionary<string,object>();
			if (strongholdLevel > 0)
			{
				data["strongholdLvl"] = strongholdLevel;
			}
			if (trainingCenterLevel > 0)
			{
				data["trainCenterLvl"] = trainingCenterLevel;
			}
			if (barracksLevel > 0)
			{
				data["barracksLvl"] = barracksLevel;
			}
			if (magicAcademyLevel > 0)
			{
				data["magicAcademyLvl"] = magicAcademyLevel;
			}
			if (this.dependencies.Count > 0)
			{
				data["dependencies"] = dependencies;
			}
			if (stats.Count > 0)
			{
				List<string> encodedStats = new List<string>();
				for (int i=0; i<stats.Count; ++i)
				{
					encodedStats.Add(stats[i].Encode());
				}
				data["stats"] = encodedStats;
			}
			return data;
		}

		/// <summary>
		/// A null realm fails. With no stat conditions every realm passes; otherwise every
		/// condition must hold.
		/// </summary>
		public bool MeetsStatRequirements(RealmInstance realm)
		{
			if (realm == null)
			{
				Debug.LogError ("realm is null");
				return false;
			}
			if (stats != null)
			{
				for (int i=0; i<stats.Count; ++i)
				{
					if (!stats[i].Check(realm))
					{
						return false;
					}
				}
			}
			return true;
		}
	}

	public class StatRequirement
	{
		/// <summary>
		/// The order of this array matters: two-character operators are tried first, so "hp&gt;=5"
		/// is matched by "&gt;=" before "&gt;" or "=" can split it wrongly.
		/// </summary>
		static public readonly string[] supportedOperators = {">=", "<=", "==", ">", "<", "="};

		public string statKey;
		public string op;
		public long value;
		
		public StatRequirement(string encoded)
		{
			// All spaces are removed, so "hp >= 5" parses the same as "hp>=5".
			encoded = encoded.Replace(" ", string.Empty).Trim();
			for (int c = 0; c < supportedOperators.Length; c++)
			{
				string validOperator = supportedOperators[c];
				if (encoded.Contains(validOperator))
				{
					// RemoveEmptyEntries makes "hp>=" yield one part, which is rejected. After any
					// parse error statKey and op stay null and value stays 0, and Check then
					// treats the requirement as failed.
					string[] valuePair = encoded.Split(new string[]{validOperator}, System.StringSplitOptions.RemoveEmptyEntries);
					if (valuePair.Length != 2)
					{
						Debug.LogError(encoded + " - Invalid stat requirement format. (Example: \"statkey>=5\")");
						return;
					}
					try
					{
						value = long.Parse(valuePair[1]);
					}
					catch
					{
						Debug.LogError(encoded + " - Invalid stat requirement format. Value must be of type long. (Example: \"statkey>=5\")");
						return;
					}
					statKey = valuePair[0];
					op = validOperator;
					return;
				}
			}
			Debug.LogError(encoded + " - Invalid stat requirement format. Supported operators: " + string.Join(",", supportedOperators) + ". (Example: \"statkey>=5\")");
		}

		/// <summary>
		/// Rebuilds the compact form, so key "hp", operator "&gt;=" and value 5 give "hp&gt;=5".
		/// </summary>
		public string Encode()
		{
			return string.Format("{0}{1}{2}", statKey, op, value);
		}

		public bool Check(RealmInstance realm)
		{
			if (string.IsNullOrEmpty(statKey) || string.IsNullOrEmpty(op))
			{
				Debug.LogError ("No stat key or comparison operator set");
				return false;
			}
			// A stat the realm does not have fails the requirement rather than counting as zero.
			if (realm.stats.ContainsKey(statKey))
			{
				long realmStatValue = realm.stats.GetLong(statKey);
				return MathHelperUtils.Compare(realmStatValue, op, value);
			}
			return false;
		}
	}
}
