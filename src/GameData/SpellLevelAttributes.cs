/*
 * Holds the data of one level of a spell, parsed from a data dictionary: prefab and effect names,
 * range, timing, costs, targeting, free-form attributes and unlock requirements. The constructor
 * chains each level above 1 to the previous level by adding a dependency id. GetBuffedBuildCosts
 * returns the build costs after subtracting active spell-cost buffs that apply to the realm's
 * academy building.
 */
using System;
using System.Collections.Generic;
using GarleVel.Utils;
using UnityEngine;

namespace GameData
{

    [Serializable]
    public class SpellLevelAttributes
    {
        #region Fields

        private SpellTemplate template;

        #region Template Fields
        public int level;
        public string prefabName;
        public string hitFxName;
        public int range;
        public float delay;
        public float cooldown;
        public List<ResourceCost> buildCosts;
        public List<ResourceCost> upgradeCosts;
        public int upgradeTime;
        public SpellTargetingType targetingType;
        public AttributeMap attributes = new AttributeMap();
        public Requirements requirements = new Requirements();

        #endregion

        #endregion

        #region Construction

        public SpellLevelAttributes()
        {
        }

        public SpellLevelAttributes(SpellTemplate template, IDictionary<string, object> data)
        {
            this.prefabName     = DataAccessHelper.GetString("prefab", data);
            this.hitFxName      = DataAccessHelper.GetString("hitFxName", data, string.Empty);
            // A "tbd" value, in any letter case, is normalised to an empty string.
            if (hitFxName.Equals("tbd", StringComparison.OrdinalIgnoreCase))
            {
                hitFxName = string.Empty;
            }

            this.range          = DataAccessHelper.GetInt("range", data);

            if (data.ContainsKey("attrs"))
            {
                this.attributes     = new AttributeMap(data["attrs"] as IDictionary<string, object>);
            }

            // Both cost lists are read with the indexer, so "buildCosts" and "upgradeCosts" must
            // be present in the data.
            this.buildCosts     = ResourceCost.CreateFromArray(data["buildCosts"] as List<object>);
            this.upgradeCosts   = ResourceCost.CreateFromArray(data["upgradeCosts"] as List<object>);
            this.upgradeTime    = DataAccessHelper.GetInt("upgradeTime", data);
            this.level          = DataAccessHelper.GetInt("level", data);
            this.delay          = DataAccessHelper.GetFloat("delay", data);
            this.cooldown       = DataAccessHelper.GetFloat("cooldown", data);
            this.targetingType  = DataAccessHelper.GetEnum<SpellTargetingType>("targetType", data, SpellTargetingType.NONE);

            if (data.ContainsKey("requirements"))
            {
                this.requirements = new Requirements(data["requirements"] as IDictionary<string, object>);
            }

            // The dependency id is the template id, a dot and the previous level; for example,
            // level 3 of template "fire" adds "fire.2". Level 1 gets no dependency.
            if (this.level > 1)
            {
                // add spells last level as a dependency for this level
                requirements.dependencies.Add(template.id + "." + (this.level - 1));
            }
        }

        /// <summary>
        /// Returns the build costs that would be presented in-game (factors in discounts due to buildings)
        /// </summary>
        /// <returns></returns>
        public List<ResourceCost> GetBuffedBuildCosts()
        {
            // Discounts apply only with an active realm that has a building manager. Otherwise,
            // and also when no building tagged "academy" exists, the stored buildCosts list itself
            // is returned.
            if (PlayerDataManager.Exists() && PlayerDataManager.Instance.GetActiveRealm() != null
                && PlayerDataManager.Instance.GetActiveRealm().BuildingManager != null)
            {
                // get academy
                BuildingInstance academy = PlayerDataManager.Instance.GetActiveRealm().BuildingManager.FindFirstBuildingByTag("academy");

                if (academy != null)
                {
                    // make copies of the original costs
                    List<ResourceCost> buffedCosts = new List<ResourceCost>();
                    // Copies are made so the buff is written to new objects and the level's
                    // buildCosts entries are never altered.
                    for (int i = 0; i < this.buildCosts.Count; ++i)
                    {
                        ResourceCost c = new ResourceCost(buildCosts[i].resource, buildCosts[i].cost);
                        buffedCosts.Add(c);
                    }

                    ELNERO_List<GarleVel.Realm.BuffBuildingManager.BuffData> buffs = PlayerDataManager.Instance.GetActiveRealm().BuffBuildingManager.GetBuffsForBuilding(academy);

                    for (int i = 0; i < buffedCosts.Count; ++i)
                    {
                        int cost = buffedCosts[i].cost;
                        int costBuffed = 0;

                        // Each active SPELL_COST buff (end time later than the current UTC time)
                        // contributes its own truncated share of the original cost, and the shares
                        // are summed. For example, cost 1000 with buffs 0.1 and 0.25 takes off 100
                        // + 250 = 350, leaving 650; cost 15 with a 0.1 buff truncates 1.5 to 1,
                        // leaving 14.
                        for (int j = 0; j < buffs.Count; ++j)
                        {
                            if (buffs[j].BuffType == BuffBuildingType.SPELL_COST && buffs[j].BuildingEndTime > DateTime.UtcNow)
                            {
                                costBuffed += (int) (cost * buffs[j].BuffAmount);
                            }
                        }

                        buffedCosts[i].cost = cost - costBuffed;
                        // Buffs totalling the whole cost or more are clamped to a cost of 0, with
                        // a warning.
                        if (buffedCosts[i].cost <= 0)
                        {
                            Debug.LogWarning("Buffed spell cost is <= 0");
                            buffedCosts[i].cost = 0;
                        }
                    }

                    return buffedCosts;
                }
            }

            return buildCosts;
        }

        #endregion

    }
}
