/*
 * Contract for an item sold in a shop: display texts and sprite, build time, costs and a build
 * limit per stronghold level, shop and order, faction, enable state with a reason, purchase start,
 * product id, sale flags and UI style values.
 */
using System.Collections.Generic;

using GarleVel.Realm;

namespace GameData
{
    public interface IBuyableItem
    {
        string Id { get; }
        string ItemName { get; }
        string ItemDescription { get; }
        string BannerText { get; }

        int BuildTime { get; }
        IList<ResourceCost> BuildCosts { get; }

        string SpriteId { get; }

        Shop Shop { get; }
        int ShopOrder { get; }

        Faction Faction { get; }
        int GetBuildLimit(int strongholdLevel);

        bool ShouldEnable();
        string GetDisabledReason();

        /// <summary>
        /// Starting a purchase returns a non-generic IEnumerator that the caller steps through.
        /// </summary>
        System.Collections.IEnumerator InitiatePurchase();
        string GetProductId();

        bool IsOnSale { get; }
        string SaleText { get; }
        bool ShouldHideSaleTimer { get; }
        bool IsNewItem { get; }

        bool IsEligibleToPurchase(Realm realm);

        // some UI values
        bool AnimatePinwheel { get; }
        bool HideTitle { get; }
        string ShopButtonStyle { get; }
        string PurchaseTrackingCode { get; }
    }
}
