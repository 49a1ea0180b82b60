/*
 * Builds an ability definition from a loaded data dictionary. It reads an id, a cooldown and up to
 * ten numbered attributes into an attribute map. The index lookups rebuild the same numbered keys
 * to read those attributes back as text or as floats.
 */
using System.Collections;
using System.Collections.Generic;
using GarleVel.Utils;

namespace GameData
{
	public class AbilityTemplate
	{
		private const int MAX_ATTRS = 10;
		private const string KEY_COOLDOWN = "cooldown";
		protected const string KEY_PREFIX_ATTR = "attr";
		private string id;
		private int cooldown;
		private AttributeMap attrs = new AttributeMap();

		public AbilityTemplate()
		{
		}

		public AbilityTemplate(IDictionary<string,object> data)
		{
			id = DataAccessHelper.GetString("id", data);
			cooldown = DataAccessHelper.GetInt(KEY_COOLDOWN, data);
			// Keys run from "attr1" to "attr10". A key that is absent is skipped, so gaps leave no
			// entry in the map.
			for (int i = 0; i < MAX_ATTRS; ++i)
			{
				string attrKey = KEY_PREFIX_ATTR + (i + 1);
				object attrValue = null;
				if (DataAccessHelper.TryGetObject(attrKey, data, out attrValue))
				{
					attrs[attrKey] = attrValue;
				}
			}
		}

		public AttributeMap Attributes { get { return attrs; } }
		public string Id { get { return id; } }
		public int Cooldown { get { return cooldown; } }
		public Ability.AbilityType AbilityType { get { return AbilityTemplateMappings.GetAbilityType(Id); } }

		public string AttributeByIndex(int index)
		{
			// No offset is applied here, so index 1 reads "attr1". An absent key gives null from
			// this lookup and -1 from the float lookup below.
			string attrKey = KEY_PREFIX_ATTR + index;
			return attrs.GetString(attrKey, null);
		}

		public float FloatAttributeByIndex(int index)
		{
			string attrKey = KEY_PREFIX_ATTR + index;
			return attrs.GetFloat(attrKey, -1.0f);
		}
	}
}
