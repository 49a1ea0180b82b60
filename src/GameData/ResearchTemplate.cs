/*
 * Research templates extend the shared item template with costs, a duration, a type, an attribute
 * map, optional requirements and stat modifiers. The modifiers are not stored separately. The data
 * constructor derives them from attribute keys ending in ".bonus", and Encode writes only the
 * attributes, so the modifiers are rebuilt on each load.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using GarleVel.Utils;

namespace GameData 
{
	[System.Serializable]
	public class ResearchTemplate : RealmItemTemplate
	{
		public List<ResourceCost> costs = new List<ResourceCost>();
		public int researchTime;
		public ResearchType type;
		public AttributeMap attributes = new AttributeMap();
		public Requirements requirements = new Requirements();
		public List<StatModifier> statModifiers = new List<StatModifier>();
		
		public ResearchTemplate() : base() {}
		
		public ResearchTemplate(IDictionary<string, object> data) : base((IDictionary<string, object>) data)
		{
			// "cost" is required and read as a list; Encode writes it back under the same key.
			this.costs = ResourceCost.CreateFromArray(data["cost"] as List<object>);

			researchTime = DataAccessHelper.GetInt("researchTime", data);
			type = DataAccessHelper.GetEnum<ResearchType>("type", data);

			// "attrs" is required here, since the indexer throws when the key is missing.
			attributes = new AttributeMap(data["attrs"] as IDictionary<string, object>);

			//The requirements field is optional
			if(data.ContainsKey("requirements"))
				requirements = new Requirements(data["requirements"] as IDictionary<string, object>);

			//Parse out the stat modifiers
			foreach(string key in attributes.Keys) 
			{
				// For a key "x.y.bonus" the tag is "x.y", the text before the last dot, and it
				// must be a key of STAT_NAME_MAPPINGS.
				if(key.EndsWith(".bonus")) 
				{
					//Get the modifier variables
					string modifierTag = key.Substring(0, key.LastIndexOf("."));
					// An unknown tag aborts construction with an ArgumentException naming both the
					// tag and the full key.
					if(!StatModifier.STAT_NAME_MAPPINGS.ContainsKey(modifierTag))
						throw new System.ArgumentException("Unknown bonus type: " + modifierTag + " / " + key);

					StatType stat = StatModifier.STAT_NAME_MAPPINGS[modifierTag];
					// The attribute's float value becomes the modifier amount, marked as coming
					// from research.
					StatModifier statMod = new StatModifier(stat, attributes.GetFloat(key), StatModifier.Source.RESEARCH);

					this.statModifiers.Add(statMod);
				}
			}

		}


		public override IDictionary<string, object> Encode()
		{
			IDictionary<string, object> dict = base.Encode();
			dict["cost"] = ResourceCost.ConvertToObjectList(this.costs);
			
			dict["researchTime"] = this.researchTime;
			dict["type"] = this.type.ToString();
			if(this.attributes != null)
				dict["attrs"] = attributes.Encode();
			// requirements starts as an empty object, so it is written unless it has been set to
			// null.
			if(this.requirements != null)
				dict["requirements"] = this.requirements.Encode();
			return dict;
		}

		protected override string GetLangKeyPrefix()
		{
			return "rsrch";
		}
	}

}
