/*
 * Keeps an index by id of a realm's building instances alongside the realm data's own list, and
 * answers queries over it by template id, tag, status and level. The constructor indexes
 * already-loaded instances. AddBuilding takes a fresh id from the realm data and adds the building
 * to both the index and the list. RemoveBuildingById drops it from both and raises a high-priority
 * change notice, and both paths regenerate build limits. Level queries reduce tag-filtered sets to
 * their highest level, and the workshop speed discount is summed on first request and cached until
 * UpdateCachedValues clears it.
 */
using System;
using System.Collections.Generic;
using GarleVel.Utils;
using UnityEngine;

using CodeStage.AntiCheat.ObscuredTypes;

namespace GarleVel.Realm
{
    public class BuildingManager
    {
        /// <summary>
        /// Owning realm, used for its data list, its BuffBuildingManager and MarkDirty.
        /// </summary>
        Realm realm;
        /// <summary>
        /// Keyed by instance id; the same objects also sit in realm.data.buildingInstances, and Add
        /// and remove keep the two in step.
        /// </summary>
        IDictionary<string, GameData.BuildingInstance> buildings;

        /// <summary>
        /// float.MinValue marks the cached workshop discount as not yet computed;
        /// GetWorkshopSpeedDiscount replaces it with a real sum on first use.
        /// </summary>
        float workshopDiscount = float.MinValue;

        /// <summary>
        /// Realm.initialize creates its BuffBuildingManager before this constructor runs, so buff
        /// buildings found here have a manager to register with.
        /// </summary>
        public BuildingManager(Realm owner, List<GameData.BuildingInstance> buildingInstances)
        {
            realm = owner;
            buildings = new Dictionary<string, GameData.BuildingInstance>();

            for (int i = 0; i < buildingInstances.Count; i++)
            {
                GameData.BuildingInstance binst = buildingInstances[i];
                // Dictionary.Add throws ArgumentException on a repeated id, so two loaded
                // instances sharing an id stop construction.
                buildings.Add(binst.id, binst);

                if (binst.template.HasTag("buff_building"))
                {
                    realm.BuffBuildingManager.RegisterBuffBuilding(binst);
                }
            }
        }
        public void AddBuilding(GameData.BuildingInstance b)
        {
            // Any id the caller set on b is replaced by the next one issued by the realm data.
            b.id = realm.data.NextBuildingId();
            
            buildings.Add(b.id, b);
            realm.data.buildingInstances.Add(b);
            // Limits are rebuilt only after the new instance is in the data list, so they count
            // it.
            realm.data.RegenerateBuildLimits();

            if (b.template.HasTag("halfling"))
            {
                // Halfling-tagged templates get temporary-building setup on the new instance.
                b.SetupNewTemporaryBuilding();
            }

            if (b.template.HasTag("buff_building"))
            {
                realm.BuffBuildingManager.RegisterBuffBuilding(b);
            }
        }
        /// <summary>
        /// Removal goes by id, so any stored instance with the same id as b is removed, even a
        /// different object.
        /// </summary>
        public bool RemoveBuilding(GameData.BuildingInstance b)
        {
            return RemoveBuildingById(b.id);
        }
        public bool RemoveBuildingById(string id)
        {
            GameData.BuildingInstance b;
            bool result = buildings.TryGetValue(id, out b);
            // An unknown id returns false and leaves the data list, build limits and change
            // notices untouched.
            if (result)
            {
                buildings.Remove(id);
                realm.data.buildingInstances.Remove(b);
                realm.data.RegenerateBuildLimits();
                // High priority makes MarkDirty fire the realm's immediate change event rather
                // than the ordinary one.
                realm.MarkDirty(this, RealmChangedEventArgs.Priority.High);
            }
            return result;
        }
        public bool ContainsBuilding(string id)
        {
            return buildings.ContainsKey(id);
        }
        public GameData.BuildingInstance FindBuilding(string id)
        {
            // Returns null when the id is not indexed.
            GameData.BuildingInstance inst = null;
            buildings.TryGetValue(id, out inst);
            return inst;
        }
        public List<GameData.BuildingInstance> FindAllBuildings()
        {
            // A new list, so adding to or removing from it does not change the index; the
            // instances themselves are shared.
            return new List<GameData.BuildingInstance>(buildings.Values);
        }
        public List<GameData.BuildingInstance> FindAllBuildingsByTemplateID(string templateID)
        {
            List<GameData.BuildingInstance> foundBuildings = new List<GameData.BuildingInstance>();
            // Result order follows the dictionary's enumeration, which Dictionary does not define.
            foreach (var entry in buildings.Values)
            {
                if (entry.template.id == templateID)
                {
                    foundBuildings.Add(entry);
                }
            }
            return foundBuildings;
        }
        public List<GameData.BuildingInstance> FindAllBuildingsByTemplateID(string templateID, GameData.BuildingInstance.Status status)
        {
            List<GameData.BuildingInstance> foundBuildings = new List<GameData.BuildingInstance>();
            foreach (var entry in buildings.Values)
            {
                // Both the template id and the status must match; matching template with another
                // status is skipped.
                if (entry.template.id == templateID && entry.status == status)
                {
                    foundBuildings.Add(entry);
                }
            }
            return foundBuildings;
        }
        /// <summary>
        /// Returns whichever tagged building the dictionary enumerates first, or null when none
        /// carries the tag.
        /// </summary>
        public GameData.BuildingInstance FindFirstBuildingByTag(string tag)
        {
            foreach (var entry in buildings.Values)
            {
                if (entry.template.HasTag(tag))
                {
                    return entry;
                }
            }
            return null;
        }
        public List<GameData.BuildingInstance> FindAllBuildingsByTag(string tag)
        {
            List<GameData.BuildingInstance> foundBuildings = new List<GameData.BuildingInstance>();
            foreach (var entry in buildings.Values)
            {
                if (entry.template.HasTag(tag))
                {
                    foundBuildings.Add(entry);
                }
            }
            return foundBuildings;
        }
        
        public int GetStrongholdLevel()
        {
            // The stronghold template is looked up for this realm's faction, and instances are
            // matched on its id.
            GameData.BuildingTemplate bTmplt = ResourceManager.Instance.TemplateDatabase.LookupBuilding(realm.faction, "stronghold");
            List<GameData.BuildingInstance> strongholds = FindAllBuildingsByTemplateID(bTmplt.id);
            // Exactly one stronghold is required; zero or two both throw, e.g. two instances give
            // a message ending in 2.
            if (strongholds.Count == 1)
            {
                return strongholds[0].level;
            }
            else
            {
                throw new System.Exception("This realm has a weird number of Strongholds: " + strongholds.Count);
            }
        }
        private int getHighestBuildingLevel(IEnumerable<GameData.BuildingInstance> instances)
        {
            // Starting at 0 means an empty set yields 0 and levels below 0 never raise the result.
            int highest = 0;
            foreach (GameData.BuildingInstance binst in instances)
            {
                if (binst.level > highest)
                {
                    highest = binst.level;
                }
            }
            return highest;
        }
        public Dictionary<string, int> GetBuildingLevels(bool includeWalls)
        {
            var dict = new Dictionary<string, int>();
            
            foreach(var kvp in buildings)
            {
                var binst = kvp.Value;

                if(binst.template.HasTag("wall") && !includeWalls)
                    continue;

                // Keyed by templateId, so several instances of one template leave only the level
                // of the last one enumerated.
                dict[binst.templateId] = binst.level;
            }

            return dict;
        }
        public int GetMaxBarracksLevel()
        {
            return getHighestBuildingLevel(GetBuildingsWithTag("barracks"));
        }
        public int GetMaxBastionLevel()
        {
            return getHighestBuildingLevel(GetBuildingsWithTag("bastion"));
        }
        public int GetMaxBarracksOrBastionLevel()
        {
            // Example: best barracks level 3 and best bastion level 5 give 5; CheckRequirements
            // uses this for its barracks requirement.
            return Math.Max(GetMaxBarracksLevel(), GetMaxBastionLevel());
        }
        public int GetMaxTrainingCenterLevel()
        {
            return getHighestBuildingLevel(GetBuildingsWithTag("training_center"));
        }
        public int GetMaxAcademyLevel()
        {
            return getHighestBuildingLevel(GetBuildingsWithTag("academy"));
        }
        public int GetMaxGoldMineLevel()
        {
            return getHighestBuildingLevel(
                GetMatchingBuildings(
                    delegate(GameData.BuildingInstance b)
                    {
                        // Both tags must be present, so a mine tagged only "ironite" is excluded.
                        return b.template.HasTag("mine") && b.template.HasTag("gold");
                    }
                )
            );
        }
        public int GetMaxIroniteMineLevel()
        {
            return getHighestBuildingLevel(GetMatchingBuildings(delegate (GameData.BuildingInstance b)
                {
                    return b.template.HasTag("mine") && b.template.HasTag("ironite");
                }));
        }
        public int GetMaxHealingBuildingLevel()
        {
            return getHighestBuildingLevel(GetBuildingsWithTag("healing"));
        }
        public int GetMaxDisrupterLevel()
        {
            // Matches on the "mortar" tag.
            return getHighestBuildingLevel(GetBuildingsWithTag("mortar"));
        }

        public int getMaxCannonLevel()
        {
            return getHighestBuildingLevel(GetBuildingsWithTag("cannon"));
        }

        public IList<GameData.BuildingInstance> GetBuildingsWithTag(string tag)
        {
            // The delegate captures tag, and every other tag query here goes through
            // GetMatchingBuildings the same way.
            return GetMatchingBuildings(delegate(GameData.BuildingInstance b)
                    {
                        return b.template.HasTag(tag);
                    });
        }
        public IList<GameData.BuildingInstance> GetMatchingBuildings(Predicate<GameData.BuildingInstance> pred)
        {
            // Filters the indexed values with the given predicate through EnumeratorUtils.FindAll.
            return EnumeratorUtils.FindAll<GameData.BuildingInstance>(buildings.Values, pred);
        }
        

        public int CountBuildingsByType(GameData.BuildingTemplate template)
        {
            int total = 0;
            foreach (GameData.BuildingInstance binst in buildings.Values)
            {
                // Compares the template's Id property, not the id field that
                // FindAllBuildingsByTemplateID uses.
                if (binst.template.Id == template.Id)
                {
                    total++;
                }
            }
            return total;
        }
        public int CountBuildingsByTag(string tag)
        {
            int total = 0;
            foreach (GameData.BuildingInstance binst in buildings.Values)
            {
                if (binst.template.HasTag(tag))
                {
                    total++;
                }
            }
            return total;
        }
        public float GetHealingDiscount()
        {
            // Discounts add with no cap, e.g. two healing buildings giving 0.1 and 0.15 yield
            // 0.25.
            float discount = 0;
            IList<GameData.BuildingInstance> healBuildings = GetBuildingsWithTag("healing");
            for (int i = 0; i < healBuildings.Count; i++)
            {
                discount += healBuildings[i].GetHealDiscount();
            }
            return discount;
        }
        public float GetWorkshopSpeedDiscount()
        {
            if (workshopDiscount == float.MinValue)
            {
                workshopDiscount = 0f;
                // Reads the realm data's list rather than the index; AddBuilding and
                // RemoveBuildingById keep both holding the same instances.
                List<GameData.BuildingInstance> buildingInstances = this.realm.data.buildingInstances;

                for (int i = 0; i < buildingInstances.Count; i++)
                {
                    if (buildingInstances[i].template.HasTag("workshop"))
                    {
                        // Speed bonuses of all workshop-tagged buildings are summed into the
                        // cache, e.g. 0.1 plus 0.15 gives 0.25.
                        workshopDiscount += buildingInstances[i].GetConstructionSpeedBonus();
                    }
                }
            }
            return workshopDiscount;
        }
        public int DiscountTimeForWorkshops(int originalTime)
        {
            int newTime = originalTime;
            float discount = GetWorkshopSpeedDiscount();
            // A zero or negative discount returns the original time unchanged.
            if (discount > 0)
            {
                float d = (float)originalTime - (discount * (float)originalTime);
                // Rounded up, e.g. 90 with discount 0.25 gives 90 - 22.5 = 67.5, which becomes 68.
                newTime = Mathf.CeilToInt(d);
            }
            return newTime;
        }
        public void UpdateCachedValues()
        {
            // Restoring the sentinel makes the next GetWorkshopSpeedDiscount call recompute from
            // current buildings.
            workshopDiscount = float.MinValue;
        }
    }

    
}
