/*
 * Defines a basemap template and the tile map attributes it carries, which basemap instances use
 * as defaults for any value they leave unset. The template reads those attributes from a nested
 * dictionary under "BasemapTileMapAttributes". The attributes class reads and writes a flat
 * dictionary of position, sorting layer, sprite names, color channels and scale.
 */
using System.Collections.Generic;

namespace GameData
{
	[System.Serializable]
	public class BasemapTemplate : RealmItemTemplate
	{
		public BasemapTileMapAttributes basemapTileMapAttrs;
		
		public BasemapTemplate() : base()
		{
			return;
		}
		
		public BasemapTemplate(IDictionary<string, object> data) : base(data)
		{
			// The nested dictionary is read with the indexer, so the key has to be present; the as
			// cast gives null when its value is not a dictionary.
			this.basemapTileMapAttrs = new BasemapTileMapAttributes(data["BasemapTileMapAttributes"] as IDictionary<string, object>);
		}

		protected override string GetLangKeyPrefix()
		{
			return "bm";
		}
	}

	[System.Serializable]
	public class BasemapTileMapAttributes : GarleVel.Utils.DictionaryEncodable
	{
		public float worldPosX;
		public float worldPosY;
		public float worldPosZ;
		public int sortingLayer;
		/// <summary>
		/// These initial values, 255 per color channel and 1 per scale axis, hold only for the
		/// parameterless constructor; the dictionary constructor overwrites every field.
		/// </summary>
		public string mainSpriteCollectionName = "SC_basemap_16_12";
		public string mainSpriteName = "basemap_16_12";
		public float mainSpriteColorR = 255f;
		public float mainSpriteColorG = 255f;
		public float mainSpriteColorB = 255f;
		public float mainSpriteColorA = 255f;
		public float mainSpriteScaleX = 1f;
		public float mainSpriteScaleY = 1f;
		public float mainSpriteScaleZ = 1f;

		public BasemapTileMapAttributes() : base()
		{
		}
		
		public BasemapTileMapAttributes(IDictionary<string, object> data) : base()
		{
			// Each key maps to one field and matches the keys Encode writes, so encoded attributes
			// read back into the same fields.
			this.worldPosX = GarleVel.Utils.DataAccessHelper.GetFloat("worldPosX", data);
			this.worldPosY = GarleVel.Utils.DataAccessHelper.GetFloat("worldPosY", data);
			this.worldPosZ = GarleVel.Utils.DataAccessHelper.GetFloat("worldPosZ", data);
			this.sortingLayer = GarleVel.Utils.DataAccessHelper.GetInt("sortingLayer", data);
			this.mainSpriteCollectionName = GarleVel.Utils.DataAccessHelper.GetString("mainSpriteCollectionName", data);
			this.mainSpriteName = GarleVel.Utils.DataAccessHelper.GetString("mainSpriteName", data);
			this.mainSpriteColorR = GarleVel.Utils.DataAccessHelper.GetFloat("mainSpriteColorR", data);
			this.mainSpriteColorG = GarleVel.Utils.DataAccessHelper.GetFloat("mainSpriteColorG", data);
			this.mainSpriteColorB = GarleVel.Utils.DataAccessHelper.GetFloat("mainSpriteColorB", data);
			this.mainSpriteColorA = GarleVel.Utils.DataAccessHelper.GetFloat("mainSpriteColorA", data);
			this.mainSpriteScaleX = GarleVel.Utils.DataAccessHelper.GetFloat("mainSpriteScaleX", data);
			this.mainSpriteScaleY = GarleVel.Utils.DataAccessHelper.GetFloat("mainSpriteScaleY", data);
			this.mainSpriteScaleZ = GarleVel.Utils.DataAccessHelper.GetFloat("mainSpriteScaleZ", data);
		}

		/// <summary>
		/// Unlike BasemapInstance.Encode, this also writes the sprite collection and sprite names.
		/// </summary>
		public IDictionary<string, object> Encode()
		{
			IDictionary<string,object> dictionary = new Dictionary<string, object>();
			
			dictionary.Add("worldPosX", this.worldPosX);
			dictionary.Add("worldPosY", this.worldPosY);
			dictionary.Add("worldPosZ", this.worldPosZ);
			dictionary.Add("sortingLayer", this.sortingLayer);
			dictionary.Add("mainSpriteCollectionName", this.mainSpriteCollectionName);
			dictionary.Add("mainSpriteName", this.mainSpriteName);
			dictionary.Add("mainSpriteColorR", this.mainSpriteColorR);
			dictionary.Add("mainSpriteColorG", this.mainSpriteColorG);
			dictionary.Add("mainSpriteColorB", this.mainSpriteColorB);
			dictionary.Add("mainSpriteColorA", this.mainSpriteColorA);
			dictionary.Add("mainSpriteScaleX", this.mainSpriteScaleX);
			dictionary.Add("mainSpriteScaleY", this.mainSpriteScaleY);
			dictionary.Add("mainSpriteScaleZ", this.mainSpriteScaleZ);
			
			return dictionary;
		}
	}
}
