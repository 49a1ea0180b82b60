/*
 * Realm templates extend the shared item template with a base faction, tags and tile-map settings,
 * and convert to and from dictionaries. RealmTileMapAttributes holds the grid sizes and is read
 * from a nested dictionary under "RealmTileMapAttributes". It writes back the same seven keys it
 * reads, so its Encode output can be fed to its data constructor.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GarleVel.Utils;

namespace GameData 
{
	[System.Serializable]
	public class RealmTemplate : RealmItemTemplate, DictionaryEncodable
	{
		public Faction baseFaction;
		public RealmTileMapAttributes realmTileMapAttrs;

		public RealmTemplate() {}


		/// <summary>
		/// Constructor for generating a RealmTempalte object from generic data.
		/// </summary>
		/// <param name="data">An IDictionary containing data.</param>
		public RealmTemplate(IDictionary<string, object> data) : base(data)
		{
			baseFaction = DataAccessHelper.GetEnum<Faction>("baseFaction", data, Faction.NONE);
			// The nested map is required: the indexer throws KeyNotFoundException when
			// "RealmTileMapAttributes" is absent.
			realmTileMapAttrs = new RealmTileMapAttributes(data["RealmTileMapAttributes"] as IDictionary<string, object>);
			// Overwrites the inherited tags with the "tags" list from this data.
			tags = DataAccessHelper.GetStringList("tags", data);
		}

		public override IDictionary<string, object> Encode()
		{
			// Indexer assignment replaces whatever base.Encode stored under a key, whereas Add
			// throws if the key is already present.
			IDictionary<string, object> dict = base.Encode();
			dict["baseFaction"] = baseFaction.ToString();
			dict["tags"] = tags;
			dict.Add("RealmTileMapAttributes", realmTileMapAttrs.Encode());
			return dict;
		}

		protected override string GetLangKeyPrefix()
		{
			return "rlm";
		}

	}

	[System.Serializable]
	public class RealmTileMapAttributes : DictionaryEncodable
	{
		/// <summary>
		/// These defaults apply only to the parameterless constructor; the data constructor assigns
		/// every field from the dictionary.
		/// </summary>
		public int tilePixelSizeWidth = 32;
		public int tilePixelSizeHeight = 24;
		public int tileNumberX = 92;
		public int tileNumberY = 92;
		public int buildingGridSnapSize = 2;
		public float baseGridUnitSizeWidth = 46;
		public float baseGridUnitSizeHeight = 34.5f;

		public RealmTileMapAttributes() {}

		public RealmTileMapAttributes(IDictionary<string, object> data)
		{
			tilePixelSizeWidth = DataAccessHelper.GetInt("tilePixelSizeWidth", data);
			tilePixelSizeHeight = DataAccessHelper.GetInt("tilePixelSizeHeight", data);
			tileNumberX = DataAccessHelper.GetInt("tileNumberX", data);
			tileNumberY = DataAccessHelper.GetInt("tileNumberY", data);
			buildingGridSnapSize = DataAccessHelper.GetInt("buildingGridSnapSize", data);
			baseGridUnitSizeWidth = DataAccessHelper.GetFloat("baseGridUnitSizeWidth", data);
			baseGridUnitSizeHeight = DataAccessHelper.GetFloat("baseGridUnitSizeHeight", data);
		}

		public IDictionary<string, object> Encode()
		{
			IDictionary<string, object> dict = new Dictionary<string, object>();
			dict.Add("tilePixelSizeWidth", tilePixelSizeWidth);
			dict.Add("tilePixelSizeHeight", tilePixelSizeHeight);
			dict.Add("tileNumberX", tileNumberX);
			dict.Add("tileNumberY", tileNumberY);
			dict.Add("buildingGridSnapSize", buildingGridSnapSize);
			dict.Add("baseGridUnitSizeWidth", baseGridUnitSizeWidth);
			dict.Add("baseGridUnitSizeHeight", baseGridUnitSizeHeight);
			return dict;
		}
		/// <summary>
		/// Serializes the Encode dictionary to a JSON string with MiniJSON.
		/// </summary>
		public string toJSONString()
		{
			return MiniJSON.Json.Serialize(this.Encode());
		}

	}
}
