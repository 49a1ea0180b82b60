/*
 * Holds the four descriptive fields of an info quest node and turns each into localized text
 * through a key prefix, e.g. region "north" looks up "info.region.north". When the language
 * manager is not ready or no translation exists, the lookup key itself is returned as the text.
 */
using System;
using GarleVel.Utils;

namespace GameData
{
    public class QuestLocationInfo
    {
        private const string P_REGION = "region";
        private const string P_POPULACE = "populace";
        private const string P_RULEDBY = "ruledBy";
        private const string P_TYPE = "type";
        
        private string region;
        private string populace;
        private string ruledby;
        private string type;

        public QuestLocationInfo(string id, AttributeMap attrs)
        {
            region = attrs.GetString(P_REGION);
            populace = attrs.GetString(P_POPULACE);
            ruledby = attrs.GetString(P_RULEDBY);
            type = attrs.GetString(P_TYPE);
        }

        public string RegionText
        {
            get 
            {
                string key = "info.region." + region;                
                return getLocalizedText(key, key); 
            }
        }

        public string PopulaceText
        {
            get
            {
                string key = "info.populace." + populace;                
                return getLocalizedText(key, key);
            }
        }

        public string RuledByText
        {
            get
            {
                string key = "info.ruler." + ruledby;                
                return getLocalizedText(key, key);
            }
        }

        public string LocationTypeText
        {
            get
            {
                string key = "info.type." + type;                
                return getLocalizedText(key, key);
            }
        }

        /// <summary>
        /// defaultValue is returned both before language initialization and when Localization.Get
        /// hands back the key unchanged; every caller passes the key itself as that default.
        /// </summary>
        private string getLocalizedText(string key, string defaultValue)
        {
            if (LanguageManager.Instance.IsInitialized)
            {                                               
                string t = Localization.Get(key);
                return key.Equals(t) ? defaultValue : t;
            }
            
            return defaultValue;
        }
    }
}
