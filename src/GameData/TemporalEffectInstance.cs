/*
 * One active temporal effect: the template it applies and an expiry stored as a long. Loading
 * resolves the template id through the template database and throws ArgumentException when no
 * template is found. Encode writes the expiry and the template id.
 */
using System;
using System.Collections.Generic;
using GarleVel.Utils;

namespace GameData
{
	public class TemporalEffectInstance
	{
		private const string TEMPLATE_ID = "tId";
		private const string EXPIRES = "exp";
		
		private TemporalEffectTemplate mTemplate;
		private long mExpires;

		public TemporalEffectInstance()
		{
		}

		public TemporalEffectInstance(IDictionary<string,object> data)
		{
			string templateId = DataAccessHelper.GetString(TEMPLATE_ID, data);
			mTemplate = ResourceManager.Instance.TemplateDatabase.LookupEffect(templateId);
			// The check reads the template property, which returns the field assigned on the line
			// above.
			if (template == null)
			{
				throw new ArgumentException("Unable to find effect template: " + templateId);
			}
			mExpires = DataAccessHelper.GetLong(EXPIRES, data);
		}

		public long expires { get { return mExpires; } set { mExpires = value; }}
		public TemporalEffectTemplate template { get { return mTemplate; } set { mTemplate = value; }}
		
		public IDictionary<string,object> Encode()
		{
			IDictionary<string,object> map = new Dictionary<string,object>();
			
			map.Add(EXPIRES, this.expires);
			if (mTemplate != null)
			{
				map.Add(TEMPLATE_ID, mTemplate.id);
			}
			return map;
		}
	}
}
