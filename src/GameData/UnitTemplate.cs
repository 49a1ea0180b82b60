/*
 * Loads a unit type's definition from data: shared item fields, plus a table of per-level
 * attributes keyed by level, targeting rules, prefab, sight radius, faction, storage cost and
 * display order. Each level entry parses its build costs, build time, combat stats, unlock
 * requirements, heal cost and abilities. Level lookups go through GetAttrsByLevel, which clamps
 * the level into range, so the combat, cost and time accessors all share its fallback.
 * UnitAbilityTemplate adds localized text for an ability, built from keys that combine the ability
 * type with a fixed prefix.
 */
using System;
using System.Collections.Generic;
using GarleVel.Utils;

namespace GameData
{
    [Serializable]
    public class UnitTemplate : RealmItemTemplate
    {
        public Dictionary<int, UnitLevelAttributes> unitAttrs;
        public Faction                  faction;
        public string                   prefab;
        public int                      storageCost;
        public int                      displayOrder;

        public TargetingRules           targetingRules  = TargetingRules.DEFAULT_RULES;

        public int                  sightRadius         = -1;

        public UnitTemplate() : base() {}
        
        public UnitTemplate( IDictionary<string,object> data ) : base( data )
        {
            // Entries are stored under their own level field, not their list position, so a later
            // entry with the same level replaces an earlier one.
            unitAttrs = new Dictionary<int, UnitLevelAttributes>(IntComparer.Comparer);

            IDictionary<string, object> levelAttrData;
            foreach (object attrData in data["attrsByLevel"] as List<object>)
            {
                levelAttrData = (IDictionary<string, object>)attrData;
                UnitLevelAttributes unitLevelAttrs = new UnitLevelAttributes(levelAttrData);
                unitAttrs[unitLevelAttrs.level] = unitLevelAttrs;
            }

            // Tags and targeting rules are replaced only when present; otherwise the values
            // already set stay.
            if (data.ContainsKey("tags"))
            {
                IList<string> tagsList = DataAccessHelper.GetStringList("tags", data);
                tags = new ELNERO_List<string>(tagsList);
            }

            if (data.ContainsKey("targetingRules"))
            {
                targetingRules = new TargetingRules(data["targetingRules"] as IDictionary<string, object>);
            }

            // Missing fields fall back to a prefab named EmptyUnit, a sight radius of -1, no
            // faction and a storage cost of 1.
            prefab = DataAccessHelper.GetString("prefab", data, "EmptyUnit");

            sightRadius = DataAccessHelper.GetInt("sightRadius", data, -1);

            faction = DataAccessHelper.GetEnum<Faction>("faction", data, Faction.NONE);
            storageCost = DataAccessHelper.GetInt("storageCost", data, 1);
            displayOrder = DataAccessHelper.GetInt("displayOrder", data);
        }

        /// <summary>
        /// Counts entries, which equals the highest level only when levels run from 1 to N without
        /// gaps; GetAttrsByLevel uses the same count as its upper bound.
        /// </summary>
        public int MaxLevel
        {
            get { return unitAttrs.Count; }
        }

        protected override string GetLangKeyPrefix()
        {
            return "unit";
        }

        #region Accessors
        /// <summary>
        /// Levels below 1 fall back to level 1 and levels above the entry count fall back to the
        /// last level, each with a warning. Example: with five entries, a request for level 7 logs
        /// and returns the level 5 attributes.
        /// </summary>
        public UnitLevelAttributes GetAttrsByLevel(int level)
        {
            if (level <= 0)
            {
                UnityEngine.Debug.LogWarning("Level must be > 0. Getting level 1.");
                return unitAttrs[1];
            }
            if (level > unitAttrs.Count)
            {
                UnityEngine.Debug.LogWarningFormat("Level is out of bounds: {0}. Getting level {1}.",
                    level, unitAttrs.Count);
                return unitAttrs[unitAttrs.Count];
            }
            var levelAttrs = unitAttrs[level];
            if (levelAttrs == null)
            {
                UnityEngine.Debug.LogWarningFormat("Unable to find attributes for level: {0}",
                    level);
                return levelAttrs;
            }
            return levelAttrs;
        }

        public CombatStats getCombatStatsForLevel( int level )
        {
			return GetAttrsByLevel(level).combatStats;
        }

        public List<ResourceCost> getResourceCostsForLevel(int lvl)
        {
            return GetAttrsByLevel(lvl).buildCosts;
        }

        public int getUpgradeTimeForLevel(int lvl)
        {
            return GetAttrsByLevel(lvl).buildTime;
        }

        /// <summary>
        /// Unlock requirements are read from the level 1 entry only; if that entry had no
        /// requirements element, the default Requirements object is used.
        /// </summary>
        public int GetRequiredStrongholdLevel()
        {
            var level1Attrs = GetAttrsByLevel(1);
            return level1Attrs.requirements.strongholdLevel;
        }

        public int GetRequiredBarracksLevel()
        {
            var level1Attrs = GetAttrsByLevel(1);
            return level1Attrs.requirements.barracksLevel;
        }
        #endregion
    }

    [Serializable]
    public class UnitLevelAttributes
    {
        public int                        level;
        public int                        buildTime;
        public ResourceCost               healCost;
        public CombatStats                combatStats;
        public List<ResourceCost>         buildCosts      = new List<ResourceCost>();
        public Requirements               requirements    = new Requirements();
        public List<UnitAbilityTemplate>  abilities       = new List<UnitAbilityTemplate>(2);

        public UnitLevelAttributes() { }

        public UnitLevelAttributes(IDictionary<string,object> data)
        {
            // A missing level becomes 0, and the owning template then stores this entry under key
            // 0.
            level       = DataAccessHelper.GetInt("level", data, 0);
            buildCosts  = ResourceCost.CreateFromArray(data["buildCosts"] as List<object>);
			buildTime   = DataAccessHelper.GetInt("buildTime", data);
            combatStats = new CombatStats(data["combatStats"] as IDictionary<string, object>);
			
			// some template do not have this element
            if(data.ContainsKey("requirements"))
                requirements  = new Requirements(data["requirements"] as IDictionary<string,object>);

            healCost = new ResourceCost(data["healCost"] as IDictionary<string, object>);

            // Abilities keep their data order, so Ability1 and Ability2 below are the first and
            // second listed; either returns null when the list is shorter.
            if (data.ContainsKey("abilities"))
            {
                List<object> abilityDataList = data["abilities"] as List<object>;
                for (int i = 0; i < abilityDataList.Count; ++i)
                {
                    var ability = new UnitAbilityTemplate(abilityDataList[i] as IDictionary<string, object>);
                    abilities.Add(ability);
                }
            }
        }

        public UnitAbilityTemplate Ability1 { get { return this.abilities != null && this.abilities.Count >= 1 ? this.abilities[0] : null; } }
        public UnitAbilityTemplate Ability2 { get { return this.abilities != null && this.abilities.Count >= 2 ? this.abilities[1] : null; } }
    }

    public class UnitAbilityTemplate : AbilityTemplate
    {
        public UnitAbilityTemplate( IDictionary<string, object> data ) : base( data ) { }

        public string Description
        {
            get
            {
                var key = string.Format( "specialAbilityTemplate.{0}.desc", this.AbilityType );
                var value = Localization.Get( key );
                return value;
            }
        }

        public string CooldownLabel
        {
            get { return Localization.Get( "specialAbilityTemplate.cooldown" ); }
        }

        /// <summary>
        /// Returns an empty string when the ability has no attribute at this index, when the lookup
        /// gives nothing, or when the lookup returns the key itself, which is treated as a missing
        /// translation.
        /// </summary>
        public string AttributeNameByIndex( int index )
        {
            var attribKey = KEY_PREFIX_ATTR + index;
            if( !this.Attributes.ContainsKey( attribKey ) )
                return string.Empty;
            var key = string.Format( "specialAbilityTemplate.{0}.{1}", this.AbilityType, attribKey );
            var value = Localization.Get( key );
            if( string.IsNullOrEmpty( value ) || key == value )
                return string.Empty;
            return value;
        }
    }
}
