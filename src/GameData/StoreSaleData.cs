/*
 * Collects the data of a store sale from a dictionary: a list of building discounts under "bldgs",
 * an attribute map under "attrs" and popup data under "popupData". Each part is optional. A
 * missing key leaves buildingDiscounts as an empty list, attrs as an empty map and popupData as
 * null.
 */
using System.Collections.Generic;
using GarleVel.Utils;

namespace GameData {

    /// <summary>
    /// Store sale data.
    /// </summary>
    public class StoreSaleData
    {
        private const string BUILDING_DISCOUNTS = "bldgs";
        private const string ATTRS = "attrs";
        private const string POPUP_DATA = "popupData";

        public SalePopupData popupData;

        public List<BuildingDiscountData> buildingDiscounts = new List<BuildingDiscountData>();
        public AttributeMap attrs = new AttributeMap();

        /// <summary>
        /// Initializes a new instance of the <see cref="StoreSaleData"/> class.
        /// </summary>
        public StoreSaleData()
        {
            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StoreSaleData"/> class.
        /// </summary>
        /// <param name="data">Data.</param>
        public StoreSaleData(IDictionary<string, object> data)
        {
            if (data.ContainsKey(BUILDING_DISCOUNTS))
            {
                IList<object> discounts = DataAccessHelper.GetList(BUILDING_DISCOUNTS, data);
                for (int i = 0; i < discounts.Count; ++i)
                {
                    // Each list element is cast to a dictionary and parsed on its own, and the
                    // discounts keep the order of the source list.
                    BuildingDiscountData discount = new BuildingDiscountData(discounts[i] as IDictionary<string, object>);
                    buildingDiscounts.Add(discount);
                }
            }

            if (data.ContainsKey(ATTRS))
            {
                attrs = new AttributeMap(data[ATTRS] as IDictionary<string, object>);
            }

            if (data.ContainsKey(POPUP_DATA))
            {
                popupData = new SalePopupData(data[POPUP_DATA] as IDictionary<string, object>);
            }
        }
    }
}
