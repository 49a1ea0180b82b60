/*
 * Holds a basemap's per-instance placement, sorting layer, sprite color and sprite scale, each
 * able to override the matching value in its BasemapTemplate. Every such field starts at -99,
 * which SetBasemapDataFromTemplate treats as unset and replaces with the template's tile map
 * attribute. The dictionary constructor reads stored values, resolves the template by id, then
 * fills any still-unset fields from it. Encode writes the same keys back with the template id.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using GarleVel.Utils;

namespace GameData
{
	[System.Serializable]
	public class BasemapInstance : RealmItemInstance
	{

		/// <summary>
		/// -99 is the unset marker tested in SetBasemapDataFromTemplate; a stored value equal to
		/// -99 is replaced by the template's.
		/// </summary>
		private float mWorldPosX = -99f;
		private float mWorldPosY = -99f;
		private float mWorldPosZ = -99f;
		private int mSortingLayer = -99;
		private float mMainSpriteColorR = -99f;
		private float mMainSpriteColorG = -99f;
		private float mMainSpriteColorB = -99f;
		private float mMainSpriteColorA = -99f;
		private float mMainSpriteScaleX = -99f;
		private float mMainSpriteScaleY = -99f;
		private float mMainSpriteScaleZ = -99f;


		/// <summary>
		/// Leaves the template null and every field at -99, since no template is applied.
		/// </summary>
		public BasemapInstance()
		{
			return;
		}

		public BasemapInstance(BasemapTemplate template) : base()
		{
			// Fields are still at -99 here, so every value is copied from the template.
			this.template = template;
			SetBasemapDataFromTemplate ();
		}

		public BasemapInstance(IDictionary<string, object> data) : base(data)
		{
			string templateId = DataAccessHelper.GetString("templateId", data, string.Empty);
			// The template is resolved before the fields are filled so SetBasemapDataFromTemplate
			// has something to fall back to.
			mTemplate = ResourceManager.Instance.TemplateDatabase.LookupBasemap(templateId);

			// After these reads, only a field still equal to -99 is taken from the template; any
			// other value is kept.
			mWorldPosX = DataAccessHelper.GetFloat("worldPosX", data);
			mWorldPosY = DataAccessHelper.GetFloat("worldPosY", data);
			mWorldPosZ = DataAccessHelper.GetFloat("worldPosZ", data);
			mSortingLayer = DataAccessHelper.GetInt("sortingLayer", data);
			mMainSpriteColorR = DataAccessHelper.GetFloat("mainSpriteColorR", data);
			mMainSpriteColorG = DataAccessHelper.GetFloat("mainSpriteColorG", data);
			mMainSpriteColorB = DataAccessHelper.GetFloat("mainSpriteColorB", data);
			mMainSpriteColorA = DataAccessHelper.GetFloat("mainSpriteColorA", data);
			mMainSpriteScaleX = DataAccessHelper.GetFloat("mainSpriteScaleX", data);
			mMainSpriteScaleY = DataAccessHelper.GetFloat("mainSpriteScaleY", data);
			mMainSpriteScaleZ = DataAccessHelper.GetFloat("mainSpriteScaleZ", data);
			SetBasemapDataFromTemplate ();
		}

		public float worldPosX
		{
			get 
			{ 
				return mWorldPosX;
			}
			set 
			{
                mWorldPosX = value;
			}
		}

		public float worldPosY
		{
			get 
			{ 
				return mWorldPosY;
			}
			set 
			{
                mWorldPosY = value;
			}
		}

		public float worldPosZ
		{
			get 
			{ 
				return mWorldPosZ;
			}
			set 
			{
                mWorldPosZ = value;
			}
		}

		public int sortingLayer
		{
			get 
			{ 
				return mSortingLayer;
			}
			set 
			{
                mSortingLayer = value;
			}
		}

		public float mainSpriteColorR
		{
			get 
			{ 
				return mMainSpriteColorR;
			}
			set 
			{
				mMainSpriteColorR = value;
			}
		}

		public float mainSpriteColorG
		{
			get 
			{ 
				return mMainSpriteColorG;
			}
			set 
			{
				mMainSpriteColorG = value;
			}
		}

		public float mainSpriteColorB
		{
			get 
			{ 
				return mMainSpriteColorB;
			}
			set 
			{
				mMainSpriteColorB = value;
			}
		}

		public float mainSpriteColorA
		{
			get 
			{ 
				return mMainSpriteColorA;
			}
			set 
			{
				mMainSpriteColorA = value;
			}
		}

		public float mainSpriteScaleX
		{
			get 
			{ 
				return mMainSpriteScaleX;
			}
			set 
			{
				mMainSpriteScaleX = value;
			}
		}

		public float mainSpriteScaleY
		{
			get 
			{ 
				return mMainSpriteScaleY;
			}
			set 
			{
				mMainSpriteScaleY = value;
			}
		}

		public float mainSpriteScaleZ
		{
			get 
			{ 
				return mMainSpriteScaleZ;
			}
			set 
			{
				mMainSpriteScaleZ = value;
			}
		}


		public BasemapTemplate template
		{
			// Reads as null when the stored template is not a BasemapTemplate.
			get { return mTemplate as BasemapTemplate; }
			set
			{
				mTemplate = value;
			}
		}

		public override IDictionary<string, object> Encode()
		{
			// Keys match the dictionary constructor. mTemplate.id is read, so an instance from the
			// parameterless constructor must be given a template before encoding.
			IDictionary<string, object> data = base.Encode();
			data.Add ("templateId", mTemplate.id);
			data.Add ("worldPosX", this.worldPosX);
			data.Add ("worldPosY", this.worldPosY);
			data.Add ("worldPosZ", this.worldPosZ);
			data.Add ("sortingLayer", this.sortingLayer);
			data.Add ("mainSpriteColorR", this.mainSpriteColorR);
			data.Add ("mainSpriteColorG", this.mainSpriteColorG);
			data.Add ("mainSpriteColorB", this.mainSpriteColorB);
			data.Add ("mainSpriteColorA", this.mainSpriteColorA);
			data.Add ("mainSpriteScaleX", this.mainSpriteScaleX);
			data.Add ("mainSpriteScaleY", this.mainSpriteScaleY);
			data.Add ("mainSpriteScaleZ", this.mainSpriteScaleZ);
			return data;
		}

		public string toJSONString()
		{
			return Json.Serialize(Encode());
		}

		private void SetBasemapDataFromTemplate()
		{
			// Without a template there is nothing to fall back to, so -99 values stay as they are.
			if(template == null)
			{
				return;
			}
			// Each field is checked on its own. A stored worldPosX of 3 is kept, while a worldPosY
			// of -99 becomes the template's worldPosY.
			if(worldPosX == -99f)
			{
				worldPosX = template.basemapTileMapAttrs.worldPosX;
			}
			if(worldPosY == -99f)
			{
				worldPosY = template.basemapTileMapAttrs.worldPosY;
			}
			if(worldPosZ == -99f)
			{
				worldPosZ = template.basemapTileMapAttrs.worldPosZ;
			}
			if(sortingLayer == -99)
			{
				sortingLayer = template.basemapTileMapAttrs.sortingLayer;
			}
			if(mainSpriteColorR == -99f)
			{
				mainSpriteColorR = template.basemapTileMapAttrs.mainSpriteColorR;
			}
			if(mainSpriteColorG == -99f)
			{
				mainSpriteColorG = template.basemapTileMapAttrs.mainSpriteColorG;
			}
			if(mainSpriteColorB == -99f)
			{
				mainSpriteColorB = template.basemapTileMapAttrs.mainSpriteColorB;
			}
			if(mainSpriteColorA == -99f)
			{
				mainSpriteColorA = template.basemapTileMapAttrs.mainSpriteColorA;
			}
			if(mainSpriteScaleX == -99f)
			{
				mainSpriteScaleX = template.basemapTileMapAttrs.mainSpriteScaleX;
			}
			if(mainSpriteScaleY == -99f)
			{
				mainSpriteScaleY = template.basemapTileMapAttrs.mainSpriteScaleY;
			}
			if(mainSpriteScaleZ == -99f)
			{
				mainSpriteScaleZ = template.basemapTileMapAttrs.mainSpriteScaleZ;
			}
		}
	}
}
