/*
 * Builds an achievement definition from a data dictionary. On top of the base realm item fields it
 * reads the achievement type, the stat it tracks, display order and optional tags. It then turns
 * each entry of the levels list into an AchievementLevelInfo, stored by its level number.
 */
using System;
using System.Collections.Generic;
using GarleVel.Utils;
using GarleVel;

namespace GameData
{
	public class AchievementTemplate : RealmItemTemplate
	{
		private const string TYPE = "type";
		private const string STAT = "stat";
		private const string LEVELS = "levels";
		private const string DISPLAY_ORDER = "displayOrder";
		
	    public AchievementType type;
	    public string statKey;
	    public int displayOrder;
		public Dictionary<int, AchievementLevelInfo> achievementLevels = new Dictionary<int, AchievementLevelInfo>();

		public AchievementTemplate(IDictionary<string, object> data)
			: base(data)
		{
			// type
			this.type = DataAccessHelper.GetEnum<AchievementType>(TYPE, data, AchievementType.UNDEFINED);
			// stat
			this.statKey = DataAccessHelper.GetString(STAT, data);
			if(this.statKey != null)
			{
				// Surrounding whitespace is trimmed so the key compares exactly against stat
				// names; a missing stat stays null.
				this.statKey = this.statKey.Trim();
			}
			// display order
			this.displayOrder = DataAccessHelper.GetInt(DISPLAY_ORDER, data);
			// tags
			if(data.ContainsKey("tags"))
			{
				var tags = DataAccessHelper.GetStringList("tags", data);
				this.tags = new ELNERO_List<string>(tags);
			}
			// levels
			var levels = data[LEVELS] as List<object>;
			// Each entry's lvl value is its key, so two entries with the same level leave only the
			// later one.
			for(int i = 0; i < levels.Count; ++i)
			{
				// this.id comes from the base template and becomes part of each level's
				// localization keys.
				var level = new AchievementLevelInfo(this.id, levels[i] as IDictionary<string, object>);
				this.achievementLevels[level.level] = level;
			}
		}
	}
}
