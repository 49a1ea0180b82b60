/*
 * Defines a spell type: faction, UI ordering, an optional script name, a short name, and a table
 * of per-level SpellLevelAttributes keyed by level number. The constructor fills that table from
 * the "attrsByLevel" list, and callers read a level's data through GetAttributesAtLevel.
 * CreateSpellUpgradeResearchTemplates turns each level into a ResearchTemplate whose id is the
 * spell id plus the level, chained to the previous level's id.
 */
using System;
using System.Collections.Generic;
using GarleVel.Realm;
using GarleVel.Utils;
using UnityEngine;

namespace GameData
{
    [Serializable]
    public class SpellTemplate : RealmItemTemplate
    {
        #region Template Fields
        public Faction faction;
        public int displayOrder;       // orders the spells in the UI

        // optional script name for spell, leave blank to have no script attached
        // determines which script class to tie to a spell when instantiating
        // spell objects into world space
        public string scriptName;
        #endregion

        #region Fields

        private string mShortName;
        
        #endregion

        #region Nested Members

        //Level data - index by level
        public Dictionary<int, SpellLevelAttributes> spellLevelAttribs = new Dictionary<int, SpellLevelAttributes>(IntComparer.Comparer);
        #endregion

        #region Construction

        public SpellTemplate()
        {
        }

        public SpellTemplate(IDictionary<string, object> data) : base(data)
        {
            // Any exception while parsing is logged together with the data and swallowed, so the
            // template keeps whatever fields were set before the failure.
            try
            {

                faction = DataAccessHelper.GetEnum<Faction>("faction", data, Faction.NONE);
                displayOrder = DataAccessHelper.GetInt("displayOrder", data, 1);
                scriptName = DataAccessHelper.GetString("scriptName", data);
                // A null fallback lets shortName recognise a missing "shortName" entry and fall
                // back further.
                mShortName = DataAccessHelper.GetString("shortName", data, null);
                tags = DataAccessHelper.GetStringList("tags", data);

                // Each entry must be a Dictionary<string, object>. It becomes one level's
                // attributes, stored under its own "level" value, so a repeated level keeps the
                // last entry.
                List<object> attribCodes = data["attrsByLevel"] as List<object>;
                for (int i = 0; i < attribCodes.Count; ++i)
                {
                    object code = attribCodes[i];
                    SpellLevelAttributes attribs = new SpellLevelAttributes(
                            this,
                            (code as Dictionary<string, object>)
                        );
                    spellLevelAttribs[attribs.level] = attribs;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to parse spell: " + data.ToDebugString());
                Debug.LogException(e);
            }
        }

        #endregion

        #region Accessors

        public string shortName
        {
            get
            {
                // there IS a chance that something may try to access
                // this getter before localization has been set-up
                // for that reason... make sure locs are set
                if (LanguageManager.Instance.IsInitialized)
                {
                    // With the "spell" prefix the key has the form "spell.<id>.name.short".
                    string locKey = GetLangKeyPrefix() + "." + id + ".name.short";
                    string loc = Localization.Get(locKey);

                    // A result equal to the key is treated as no translation. In that case the
                    // data's short name is used, or the full name if the short name is null or
                    // empty.
                    return !locKey.Equals(loc)
                        ? loc
                        : !string.IsNullOrEmpty(mShortName)
                            ? mShortName
                            : name;
                }
                else
                {
                    // Before localization is ready the raw data value is returned, which is null
                    // when the data had no "shortName".
                    return mShortName;
                }
            }
        }

        public int MaxAttributeLevel
        {
            get
            {
                // Counts entries rather than taking the highest key, so it matches the top level
                // only when levels run from 1 upward without gaps; for example, levels 1, 2, 3
                // give 3.
                return this.spellLevelAttribs.Count;
            }
        }

        #endregion

        #region Attribute Level Methods

        public SpellLevelAttributes GetAttributesAtLevel(int level)
        {
            return !spellLevelAttribs.ContainsKey(level)
                ? null
                : spellLevelAttribs[level];
        }

        #endregion

        #region Requirement Convenience Methods

        /// <summary>
        /// Both requirement helpers read level 1, so the template needs a level 1 entry; otherwise
        /// GetAttributesAtLevel returns null and the access throws.
        /// </summary>
        public int GetRequiredStrongholdLevel()
        {
            return GetAttributesAtLevel(1).requirements.strongholdLevel;
        }

        public int GetRequiredAcademyLevel()
        {
            return GetAttributesAtLevel(1).requirements.magicAcademyLevel;
        }

        #endregion

        protected override string GetLangKeyPrefix()
        {
            return "spell";
        }

        #region Upgrade related methods

        /// <summary>
        /// Convenience method to retrieve the ResearchTemplates needed to unlock spells
        /// </summary>
        /// <returns></returns>
        public IList<ResearchTemplate> CreateSpellUpgradeResearchTemplates()
        {
            IList<ResearchTemplate> templateList = new ELNERO_List<ResearchTemplate>();

            foreach (SpellLevelAttributes a in spellLevelAttribs.Values)
            {
                ResearchTemplate template = new ResearchTemplate();
                template.researchTime = a.upgradeTime;
                template.costs        = a.upgradeCosts;
                template.id           = this.id + "." + a.level;
                template.requirements = a.requirements;

                // Level n gets a dependency on "<id>.<n-1>", the id given to the previous level's
                // research template, so the levels unlock in sequence.
                if (a.level > 1)
                {
                    // add spells last level as a dependency for this level
                    template.requirements.dependencies.Add(this.id + "." + (a.level - 1));
                }

                template.type = ResearchType.SPELL_LEVEL;
                templateList.Add(template);
            }

            return templateList;
        }
        #endregion
    }
}
