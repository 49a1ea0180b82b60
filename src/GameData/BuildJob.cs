/*
 * Specializes the build job for units. It names the "build.unit" type that encoded jobs must
 * carry, resolves unit templates by id, and takes build time from the unit's attributes at the
 * researched level. It also reports the storage the queued units take up.
 */
using System;
using System.Collections.Generic;
using GarleVel.Realm;

namespace GameData
{
    [Serializable]
    public class BuildJob : AbstractBuildJob<UnitTemplate>
    {
        public BuildJob(UnitTemplate template, int number, List<ResourceCost> buildCost, string buildingId) 
            : base(template, number, buildCost, buildingId)
        {
        }

        public BuildJob(IDictionary<string, object> data, string buildingId) : base(data, buildingId)
        {

        }

        public int TotalSpace
        {
            get
            {
                // A job whose data failed to decode has no template, so it takes no space;
                // otherwise storage cost times count, e.g. 2 per unit for 5 units is 10.
                if (this.Template == null)
                {
                    return 0;
                }

                return this.Template.storageCost * this.Count;
            }
        }

        protected override string TypeValue
        {
            get { return "build.unit"; }
        }

        protected override int LookupBuildTime()
        {
            return mTemplate.GetAttrsByLevel(mTemplateLevel).buildTime;
        }

        protected override UnitTemplate LookupTemplateFromID(string templateId)
        {
            return ResourceManager.Instance.TemplateDatabase.LookupUnit(templateId);
        }
    }
}
