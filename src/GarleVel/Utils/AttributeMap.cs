/*
 * Wraps a string-keyed object dictionary with typed getters, integer counters, nested-map
 * extraction and an optional log of writes. Typed reads are passed to DataAccessHelper together
 * with the wrapped dictionary. Writes through the indexer, Increment and Decrement go through
 * trackChange, which appends a (key, value) pair only while trackingChanges is true, and the log
 * is kept until ClearChangeHistory. Encode hands back the wrapped dictionary itself, so edits made
 * through it are not logged.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace GarleVel.Utils {

	/// <summary>
	/// Attribute map is a wrapper for collections.generic.dictionary<string,object> which include behaviour to
	/// get sub-dictionaries and specific accessors.
	/// </summary>
	[Serializable]
	public class AttributeMap : DictionaryEncodable {

		/// <summary>
		/// Only writes made while this is true are logged; switching it on does not record earlier
		/// writes.
		/// </summary>
		public bool trackingChanges = false;
		Dictionary<string,object> dataMap = new Dictionary<string, object>() {};
		/// <summary>
		/// Keeps every logged write in call order, including repeated writes to the same key.
		/// </summary>
		ELNERO_List<Tuple<string,object>> changeHistory = new ELNERO_List<Tuple<string,object>>();
		
		public AttributeMap() { }
		
		/// <summary>
		/// Copies the top-level entries into a new dictionary, so later key changes here do not
		/// touch the source, though nested values are still shared.
		/// </summary>
		public AttributeMap(IDictionary<string,object> data) {
			this.dataMap = new Dictionary<string,object>();
			foreach (string k in data.Keys) {
				dataMap.Add(k, data[k]);
			}
		}
		
		public AttributeMap(LitJson.JsonData data) {
			dataMap = new Dictionary<string, object>();
			foreach(string key in data.Keys) {
				dataMap.Add(key, data[key]);
			}
		}
		
		public ICollection<string> Keys {
			get { return dataMap.Keys; }
		}
		
		public bool ContainsKey(string key) {
			return dataMap.ContainsKey(key);
		}

		public bool TryGetValue(string key, out object obj) {
			return dataMap.TryGetValue(key, out obj);
		}

		#region Data extraction methods
		public float GetFloat(string key) {
			return DataAccessHelper.GetFloat(key, dataMap);
		}

		public string GetString(string key) {
			return DataAccessHelper.GetString(key, dataMap);
		}
		
		public int GetInt(string key) {
			return DataAccessHelper.GetInt(key, dataMap);
		}

		public long GetLong(string key) {
			return DataAccessHelper.GetLong(key, dataMap);
		}

		public bool GetBool(string key) {
			return DataAccessHelper.GetBool(key, dataMap);
		}
		
		public float GetFloat(string key, float defaultValue) {
			return DataAccessHelper.GetFloat(key, dataMap, defaultValue);
		}
		
		public string GetString(string key, string defaultValue) {
			return DataAccessHelper.GetString(key, dataMap, defaultValue);
		}
		
		public int GetInt(string key, int defaultValue) {
			return DataAccessHelper.GetInt(key, dataMap, defaultValue);
		}
		
		public long GetLong(string key, long defaultValue) {
			return DataAccessHelper.GetLong(key, dataMap, defaultValue);
		}
		
		public bool GetBool(string key, bool defaultValue) {
			return DataAccessHelper.GetBool(key, dataMap, defaultValue);
		}

		public T getEnum<T>(string key, T defaultValue) {
			return DataAccessHelper.GetEnum(key, dataMap, defaultValue);
		}

		public IList<string> GetStringList(String key) {
			return DataAccessHelper.GetStringList(key, dataMap);
		}
		#endregion

		public IDictionary<string,object> Encode() {
			
			return dataMap;
		}
		
		/// <summary>
		/// Increments the value at key by val.
		/// </summary>
		public void Increment(string key, int val = 1) {
			// Passes 0 as the default and always stores a boxed int, whatever type was there
			// before. E.g. a stored 5 with val 3 becomes 8 and logs (key, 8).
			int newValue = GetInt (key, 0) + val;
			dataMap [key] = newValue;	
			trackChange(key, newValue);
		}

		/// <summary>
		/// Decrements the value at key by val.
		/// </summary>
		public void Decrement(string key, int val = 1) {

			int newValue = GetInt (key, 0) - val;
			dataMap [key] = newValue;	
			trackChange(key, newValue);
		}	
		
		public object this[string key] {
			// A missing key throws KeyNotFoundException, unlike GetInt and the other getters with
			// defaults.
			get { return dataMap[key]; }
			set {
				// Adds the key or overwrites it, and logs the write either way.
				dataMap[key] = value;
				trackChange(key, value);
			}
		}
		
		// this should fail and return an empty attributemap of the key is not present or the value is not a IDictionary<string,object> or JSON object
		public AttributeMap GetSubMap(string key) {
			object subMap;
			// When the key is missing, subMap is null, so both type checks fail and an empty map
			// is returned.
			if (dataMap.TryGetValue(key, out subMap) && subMap is IDictionary<string,object>) {
				// The returned map is a copy with tracking off, so writes to it never reach this
				// map or its log.
				return new AttributeMap(subMap as IDictionary<string,object>);
			}
			else if (subMap is LitJson.JsonData && ((LitJson.JsonData)subMap).IsObject) {
				return new AttributeMap((LitJson.JsonData)subMap);
			}
			else {
				return new AttributeMap();
			}
		}
		
		private void trackChange(String key, object value) {
			if (trackingChanges) {
				changeHistory.Add(new Tuple<string, object>(key, value));
			}
		}
		
		public void ClearChangeHistory() {
			changeHistory.Clear();
		}
		
		/// <summary>
		/// Returns the live list rather than a copy, so it changes when later writes are logged.
		/// </summary>
		public ELNERO_List<Tuple<string, object>> GetChangeHistory() {
			return changeHistory;
		}

		public override string ToString ()
		{
			var sb = new StringBuilder();
			sb.Append("{");
			
			foreach(var kvp in dataMap) {
				sb.AppendFormat("{0}:{1}, ",kvp.Key,kvp.Value.ToString());
			}
			
			if (dataMap.Count > 0) {
				// Drops the trailing ", " after the last entry, so two entries print as {a:1,
				// b:2}; an empty map prints {}.
				sb.Remove(sb.Length-2,2);
			}
			sb.Append("}");
			return sb.ToString();
		}
	}

}
