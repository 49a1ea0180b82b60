/*
 * Base class for an item placed in a realm, holding an id, a template and a tile. A new instance
 * gets a random GUID in 32-digit hex form, while one read from data keeps its stored id or null.
 * Encode writes only the fields that are set.
 */
using System;
using System.Collections.Generic;
using GarleVel.Utils;

namespace GameData
{
	[System.Serializable]
	public class RealmItemInstance : DictionaryEncodable
	{
		private string mId;
		
		protected RealmItemTemplate mTemplate;
		protected TileItem mTile;

		public RealmItemInstance()
		{
			mId = System.Guid.NewGuid().ToString("N");
		}

		public RealmItemInstance(IDictionary<string,object> data)
		{
			mId = DataAccessHelper.GetString("id", data, null);
		}
		
		public string id 
		{
			get { return mId; } 
			set 
			{
				mId = value;
			}
		}
		
		public string templateId { 
			get
			{
				return mTemplate.id;
			}
		}

		public TileItem tile { get { return mTile; } set { mTile = value; } }
		
		public virtual IDictionary<string,object> Encode()
		{
			IDictionary<string,object> map = new Dictionary<string,object>();
			
			if (mId != null)
			{
				map.Add("id", mId);
			}
			if (mTemplate != null)
			{
				map.Add("tId", mTemplate.id);
			}
			return map;
		}
	}
}
