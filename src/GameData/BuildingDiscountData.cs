/*
 * Holds one building discount parsed from a sale's data dictionary: match rules (a required
 * template id and tags) from the "rules" entry, and an attribute map from "attrs".
 * GetDiscountedCosts applies the "mod.cost" attribute to a list of resource costs and returns new
 * entries, leaving the input list's entries untouched.
 */
using System.Collections.Generic;
using GarleVel.Utils;

namespace GameData {

	/// <summary>
	/// Building discount data.
	/// </summary>
	public class BuildingDiscountData
	{
        private const string RULES = "rules";
        private const string ATTRS = "attrs";

        private const string TEMPLATE_ID = "tId";
        private const string TAGS = "tags";

        private const string ATTR_COST_MOD = "mod.cost";
        private const string ATTR_AMOUNT_MOD = "mod.amount";

        private string requiredTemplateId;
        /// <summary>
        /// Starts as an empty list so the property is non-null when the data has no "rules" entry;
        /// requiredTemplateId stays null in that case.
        /// </summary>
        private IList<string> requiredTags = new List<string>();
        private AttributeMap attrs = new AttributeMap();

        /// <summary>
        /// Initializes a new instance of the <see cref="BuildingDiscountData"/> class.
        /// </summary>
        public BuildingDiscountData()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BuildingDiscountData"/> class.
        /// </summary>
        /// <param name="data">Data.</param>
        public BuildingDiscountData(IDictionary<string, object> data)
        {
            if (data.ContainsKey(BuildingDiscountData.RULES))
            {
                var rules = data[BuildingDiscountData.RULES] as IDictionary<string, object>;
                // Passes string.Empty as the fallback for a "tId" missing inside rules, unlike the
                // null left when "rules" itself is absent.
                this.requiredTemplateId = DataAccessHelper.GetString(BuildingDiscountData.TEMPLATE_ID, rules, string.Empty);
                this.requiredTags = DataAccessHelper.GetStringList(BuildingDiscountData.TAGS, rules);
            }

            if (data.ContainsKey(BuildingDiscountData.ATTRS))
            {
                this.attrs = new AttributeMap(data[BuildingDiscountData.ATTRS] as IDictionary<string, object>);
            }
        }

        public string RequiredTemplateID
        {
            get { return this.requiredTemplateId; }
        }

        public IList<string> RequiredTags
        {
            get { return this.requiredTags; }
        }

        public AttributeMap Attrs
        {
            get { return this.attrs; }
        }

        /// <summary>
        /// Gets the discounted costs.
        /// </summary>
        /// <returns>The discounted costs.</returns>
        /// <param name="originalCost">Original cost to use as baseline for discount.</param>
        public IList<ResourceCost> GetDiscountedCosts(IList<ResourceCost> originalCost)
        {
            // Without a cost modifier there is nothing to apply, so the error is logged and the
            // caller gets back the very list it passed in, not a copy.
            if (!this.attrs.ContainsKey(BuildingDiscountData.ATTR_COST_MOD))
            {
                UnityEngine.Debug.LogError("cost modifier attribute does not exist");
                return originalCost;
            }

            // copy original cost before modifying 
            List<ResourceCost> costCopy = new List<ResourceCost>();
            for(int i = 0; i < originalCost.Count; ++i)
            {
                // Each entry is rebuilt from its resource and cost, so the modifier is written to
                // the new object and the caller's ResourceCost entries keep their values.
                ResourceCost c = new ResourceCost(originalCost[i].resource, originalCost[i].cost);
                // The same "mod.cost" string is applied to every resource, and the modified value
                // is cast to int before it is stored.
                c.cost = (int) MathHelperUtils.ApplyModifier(c.cost, this.attrs.GetString(BuildingDiscountData.ATTR_COST_MOD));
                costCopy.Add(c);
            }

            return costCopy;
        }
	}
}
