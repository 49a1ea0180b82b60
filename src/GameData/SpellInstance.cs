/*
 * Represents a spell owned at a particular level, pairing a SpellTemplate with a level number.
 * Every attribute lookup goes through GetAttributes, which asks the template for the
 * SpellLevelAttributes of the current level, so changing level changes all values read afterwards.
 * The dictionary constructor and Encode exchange the level under the "lvl" key.
 */
using System;
using System.Collections.Generic;
using GarleVel.Realm;
using GarleVel.Utils;
using UnityEngine;

namespace GameData
{
    [Serializable]
    public class SpellInstance : RealmItemInstance
    {
        #region Serialized Data
        private int mLevel;
        #endregion

        #region not-serialized stuff

        private float mDelay;
        #endregion

        #region Construction

        public SpellInstance()
        {
        }

        public SpellInstance(SpellTemplate template, int level)
        {
            this.template = template;
            this.level = level;
        }

        /// <summary>
        /// Runs the base constructor first, then resolves the template from the "tId" entry through
        /// the template database. "tId" must be present because it is read with the dictionary
        /// indexer.
        /// </summary>
        public SpellInstance(IDictionary<string, object> data) : base(data)
        {
            // Look up the template
            this.mTemplate = ResourceManager.Instance.TemplateDatabase.LookupSpell((string) data["tId"]);
            // Falls back to level 0 when "lvl" is absent.
            mLevel = DataAccessHelper.GetInt("lvl", data, 0);
        }

        #endregion

        #region Encoding

        public override IDictionary<string, object> Encode()
        {
            IDictionary<string, object> rtn = base.Encode();
            rtn.Add("lvl", level);
            return rtn;
        }

        #endregion

        #region Helper Methods

        public bool DoesAttributeKeyExist(string key)
        {
            return (GetAttributes().attributes.ContainsKey(key));
        }

        public SpellLevelAttributes GetAttributes()
        {
            // Returns null when the template has no entry for the current level, so the attribute
            // helpers and delay then fail with a NullReferenceException.
            return (template.GetAttributesAtLevel(level));
        }

        public int GetIntAttributeByKey(string key)
        {
            return (GetAttributes().attributes.GetInt(key));
        }

        public int GetIntAttributeByKey(string key, int defaultValue)
        {
            return (GetAttributes().attributes.GetInt(key, defaultValue));
        }

        public float GetFloatAttributeByKey(string key)
        {
            return (GetAttributes().attributes.GetFloat(key));
        }

        #endregion

        #region Accessors

        public int level { get { return mLevel; } set { mLevel = value; } }
        public float delay { get { return (GetAttributes().delay); } }
        /// <summary>
        /// Unlike the helpers, an unknown level here raises a UnityException naming the level and
        /// the spell.
        /// </summary>
        public string prefabName { get { if (!template.spellLevelAttribs.ContainsKey(level)) throw new UnityException("Invalid level: " + 
                                                                                             level + " on spell " + template.name); 
                                                                    return (template.spellLevelAttribs[level].prefabName); } }
        public string hitFxName { get { if (!template.spellLevelAttribs.ContainsKey(level)) throw new UnityException("Invalid level: " + 
                                                                                             level + " on spell " + template.name); 
                                                                    return (template.spellLevelAttribs[level].hitFxName); } }

        /// <summary>
        /// Hides the base template property; the cast yields null if mTemplate holds a template
        /// that is not a SpellTemplate.
        /// </summary>
        public new SpellTemplate template { get { return (mTemplate as SpellTemplate); } set { mTemplate = value; } }

        #endregion
    }
}
