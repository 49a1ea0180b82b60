/*
 * Base item template with an id, a default name and description, and a tag list. Once the language
 * manager is ready, the name and description are localised with a key built from a subclass prefix
 * and the id. They fall back to the stored text when no translation exists. Tag queries test
 * membership in the list, which AddTag creates on first use.
 */
using GameData;
using GarleVel.Utils;
using System.Collections.Generic;

namespace GameData
{
	[System.Serializable]
	public class RealmItemTemplate : DictionaryEncodable
	{
		public string id;

		private string mName;
		private string mDescription;

		protected IList<string> tags;

		public RealmItemTemplate()
		{
		}
		
		public RealmItemTemplate(IDictionary<string,object> data)
		{
			id = DataAccessHelper.GetString("id", data);
			mName = DataAccessHelper.GetString("name", data, string.Empty);
			mDescription = DataAccessHelper.GetString("description", data, string.Empty);
		}

		public virtual IDictionary<string,object> Encode()
		{
			IDictionary<string,object> map = new Dictionary<string,object>();
			map.Add("id", id);
			map.Add("name", mName);
			map.Add("description", mDescription);
			return map;
		}

		public bool ShouldIgnore { get { return HasTag("ignore"); } }

		protected virtual string GetLangKeyPrefix()
		{
			return string.Empty;
		}

		public string name 
		{
			get
			{
				if (LanguageManager.Instance.IsInitialized)
				{
					// For id "x", the base empty prefix gives the key ".x.name", and a subclass
					// returning "te" gives "te.x.name".
					string key = string.Format("{0}.{1}.name", GetLangKeyPrefix(), id);
					string res = Localization.Get(key);
					// A result equal to the key itself is treated as a missing translation, so the
					// stored name is returned instead.
					return key.Equals(res) ? mName : res;
				}
				else
				{
					return mName;
				}
			}
		}

		public string description 
		{ 
			get
			{
				if (LanguageManager.Instance.IsInitialized)
				{
					string key = string.Format("{0}.{1}.desc", GetLangKeyPrefix(), id);
					string res = Localization.Get(key);
					return key.Equals(res) ? mDescription : res;
				}
				else
				{
					return mDescription;
				}
			}
		}

		public bool HasTag(string tag)
		{
			return tags != null && tags.Contains(tag);
		}

		/// <summary>
		/// An empty argument list returns true, even when this template has no tags.
		/// </summary>
		public bool HasAllTags(params string []tags)
		{
			for (int i = 0, count=tags.Length; i < count; ++i)
			{
				string tag = tags[i];
				if (!HasTag(tag))
				{
					return false;
				}
			}
			return true;
		}

		public bool HasAllTags(IList<string> tags)
		{
			for (int i = 0, count=tags.Count; i < count; ++i)
			{
				string tag = tags[i];
				if (!HasTag(tag))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// An empty argument list returns false.
		/// </summary>
		public bool HasAnyTag(params string []tags)
		{
			for (int i = 0, count=tags.Length; i < count; ++i)
			{
				string tag = tags[i];
				if (HasTag(tag))
				{
					return true;
				}
			}
			return false;
		}

		public IEnumerable<string> GetTags()
		{
			return tags;
		}

		public void AddTag(string tag)
		{
			if (tags == null) 
			{
				tags = new ELNERO_List<string>();
			}
			// Checking before adding keeps the list free of duplicates.
			if (!tags.Contains(tag))
			{
				tags.Add(tag);
			}
		}
		
		public void RemoveTag(string tag)
		{
			if (tags != null)
			{
				tags.Remove(tag);
			}
		}
		
		/// <summary>
		/// Negative or out-of-range indexes return null. The tag list must already exist.
		/// </summary>
		public string GetTag(int index)
		{
			if (index >= 0 && index < tags.Count)
			{
				return tags[index];
			}
			return null;
		}
		
		public int NumTags()
		{
			return tags != null ? tags.Count : 0;
		}
	}
}
