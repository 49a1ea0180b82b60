/*
 * Holds one level of an achievement, read from a data dictionary: its level number, rewards,
 * required value, per-platform ids and a title and description. The title and description getters
 * try a localized string keyed by the achievement id and level. They fall back to the text stored
 * from data when the language system isn't initialized or has no entry for that key.
 */
using System;
using System.Collections.Generic;
using GarleVel.Utils;

namespace GameData
{
	public class AchievementLevelInfo
	{
		private const string LEVEL = "lvl";
		private const string GAMECENTER_PTS = "GCpts";
		private const string CRYSTALS = "crystals";
		private const string XP_EARNED = "xp";
		private const string REQ_VALUE = "req";
		private const string TITLE = "title";
		private const string DESCRIPTION = "desc";
		private const string GOOGLEPLAY_ID = "gplay_id";
		private const string GAMECENTER_ID = "gcenter_id";
		private const string GAMECIRCLES_ID = "gcircles_id";

		// member values
		private string achievementId;
	    public int level;
	    public int gameCenterPoints;
	    public int crystalReward;
	    public int xpReward;
	    public int requiredValue;
	    public string title
		{
			get
			{
				if (LanguageManager.Instance.IsInitialized)
				{
					// The key joins the owning achievement's id and this level, e.g. id "wins" at
					// level 2 gives "ach.wins.2.title".
					var locStringCode = string.Format("ach.{0}.{1}.title", this.achievementId, this.level);
	            	var locString = Localization.Get(locStringCode);
		            // Localization.Get returning the key unchanged means no translation exists, so
		            // the stored mTitle is returned instead.
		            return locStringCode.Equals(locString) ? this.mTitle : locString;
				}
				else
				{
					return this.mTitle;
				}
			}
			set
			{
				this.mTitle = value;
			}
		}
	    public string mTitle;
	    public string description
		{
			get
			{
				if (LanguageManager.Instance.IsInitialized)
				{
					// Same lookup as the title with a ".desc" suffix; a result equal to the key
					// falls back to mDescription.
					var locStringCode = string.Format("ach.{0}.{1}.desc", this.achievementId, this.level);
	            	var locString = Localization.Get(locStringCode);
		            return locStringCode.Equals(locString) ? this.mDescription : locString;
				}
				else
				{
					return this.mDescription;
				}
			}
			set
			{
				this.mDescription = value;
			}
		}
	    public string mDescription;
	    public string googleplayId;
	    public string gamecenterId;
	    public string gamecircleId;
		
		public AchievementLevelInfo(string achievementId, IDictionary<string, object> data)
		{
			// Kept so the title and description getters can build their localization keys later.
			this.achievementId = achievementId;
			
			// level
			this.level = DataAccessHelper.GetInt(LEVEL, data);
			// game center points
			this.gameCenterPoints = DataAccessHelper.GetInt(GAMECENTER_PTS, data);
			// crystal reward
			this.crystalReward = DataAccessHelper.GetInt(CRYSTALS, data);
			// xp reward
			this.xpReward = DataAccessHelper.GetInt(XP_EARNED, data);
			// required value
			this.requiredValue = DataAccessHelper.GetInt(REQ_VALUE, data);
			// title
			this.title = DataAccessHelper.GetString(TITLE, data);
			// description
			this.description = DataAccessHelper.GetString(DESCRIPTION, data);
			// platform achievement id
			this.googleplayId = DataAccessHelper.GetString(GOOGLEPLAY_ID, data, string.Empty);
			// The platform ids default to an empty string when their key is absent, unlike title
			// and description, which use GetString's own default.
			this.gamecenterId = DataAccessHelper.GetString(GAMECENTER_ID, data, string.Empty);
			this.gamecircleId = DataAccessHelper.GetString(GAMECIRCLES_ID, data, string.Empty);
		}

		public string ID()
		{
			// Gives the Google Play id, or an empty string when the data had no gplay_id.
			return this.googleplayId;
		}
	}
}
