/*
 * Extends the item template with a duration, a scope, raw attributes and stat modifiers derived
 * from those attributes. Each attribute key ending in ".bonus" becomes a modifier: its prefix is
 * looked up in the stat name table, so "dmg.bonus" = 0.2 gives a DAMAGE modifier of 0.2.
 * Localisation keys use the "te" prefix.
 */
using System.Collections.Generic;
using GarleVel.Utils;

namespace GameData
{
	[System.Serializable]
	public class TemporalEffectTemplate : RealmItemTemplate
	{
		public float duration;
		public EffectScope scope;
		public AttributeMap attributes = new AttributeMap();
		public List<StatModifier> statModifiers = new List<StatModifier>();

		public TemporalEffectTemplate(IDictionary<string,object> data) : base(data)
		{
			this.scope = DataAccessHelper.GetEnum<EffectScope>("scope", data, EffectScope.UNDEFINED);
			this.duration = DataAccessHelper.GetFloat("duration", data);
			// The data must contain an "attrs" entry, because the indexer throws
			// KeyNotFoundException otherwise. A ".bonus" prefix missing from the stat table throws
			// the same way.
			this.attributes = new AttributeMap(data["attrs"] as IDictionary<string, object>);
			foreach (string attrKey in attributes.Keys)
			{
				if (attrKey.EndsWith(".bonus"))
				{
					string type = attrKey.Substring(0, attrKey.LastIndexOf("."));
					StatType statType = StatModifier.STAT_NAME_MAPPINGS[type];
					StatModifier statMod = new StatModifier(statType, attributes.GetFloat(attrKey), StatModifier.Source.TEMPORAL_EFFECT);
					statModifiers.Add(statMod);
				}
			}
		}
		
		public override IDictionary<string,object> Encode()
		{
			IDictionary<string,object> data = base.Encode();
			data.Add("scope", scope.ToString());
			data.Add("duration", this.duration);
			if (attributes != null)
			{
				data.Add("attrs", this.attributes.Encode());
			}
			return data;
		}
		
		protected override string GetLangKeyPrefix()
		{
			return "te";
		}
	}
}
