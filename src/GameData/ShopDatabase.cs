/*
 * Keeps the buyable items of each shop in lists sorted by ShopOrder, with one list per Shop value
 * except NONE, together with the current store definition. Faction-filtered lookups also add
 * pending purchase fulfillments for the player's active realm, read from PlayerDataManager, so
 * those calls need an account and an active realm to be loaded. Sale checks read the store
 * definition. Building discounts apply only when its tags contain "sale". The expiry date comes
 * either from a per-player timestamp plus a duration or from the definition's end date.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using GameData;
using GarleVel.Player;
using GarleVel.Utils;

namespace GameData 
{
	public class ShopDatabase
	{
        /// <summary>
        /// Initial capacity of each shop's list.
        /// </summary>
        private const int EXPECTED_ITEM_COUNT = 32;
		private StoreDefinition storeDefinition;

		/// <summary>
		/// Field initializers run before this body, so shopItems already exists here. Every Shop
		/// value except NONE gets an empty list, which is why Add and GetItems can index it
		/// directly.
		/// </summary>
		public ShopDatabase()
		{
			Shop[] values = (Shop[])Enum.GetValues(typeof(Shop));
			for(int i=0; i<values.Length; i++)
			{
                if (values[i] != Shop.NONE)
                {
                    this.shopItems.Add(values[i], new List<IBuyableItem>(EXPECTED_ITEM_COUNT));
                }
			}
		}

		Dictionary<Shop, List<IBuyableItem>> shopItems = new Dictionary<Shop, List<IBuyableItem> >(ShopComparer.Comparer);

		/// <summary>
		/// Returned for a shop that has no list, such as NONE.
		/// </summary>
		readonly List<IBuyableItem> Empty = new List<IBuyableItem>();

		public StoreDefinition StoreDefinition
		{
			get { return this.storeDefinition; }
			set { this.storeDefinition = value; }
		}
		public string StoreId
		{
			get { return (storeDefinition != null) ? storeDefinition.id : null; }
		}

		/// <summary>
		/// Items with Shop.NONE are dropped. The list is re-sorted after each insert so it stays
		/// ordered by ShopOrder. List.Sort is not stable, so items with equal ShopOrder may change
		/// places.
		/// </summary>
		public void Add(IBuyableItem item)
		{
			if(item.Shop != Shop.NONE)
			{
				this.shopItems[item.Shop].Add(item);
				this.shopItems[item.Shop].Sort(ItemComparer.Comparer);
			}
		}

        /// <summary>
        /// Returns the stored list itself, not a copy.
        /// </summary>
        public IList<IBuyableItem> GetItems(Shop shop)
        {
			if(!this.shopItems.ContainsKey(shop))
				return Empty;
			return this.shopItems[shop];
        }

		/// <summary>
		/// Gets the shop items.  Filter is based on the faction parameter
		/// - shop items can have the following value for faction ...
		/// -- Faction.ALL = items will show up in both horde and invaders
		/// -- Faction.HORDE = items will show up ONLY in horde
		/// -- Faction.INVADERS = items will show up ONLY in invaders
		/// </summary>
		/// <returns>The shop items.</returns>
		/// <param name="faction">Faction.</param>
		public IList<IBuyableItem> GetItems(Shop shop, Faction faction)
		{
			IList<IBuyableItem> rawlist = GetItems(shop);
			// Faction ALL returns that list unchanged, without the pending fulfillment items added
			// below.
			if(faction == Faction.ALL)
				return rawlist;
			
			List<IBuyableItem> list = new List<IBuyableItem>();
			for(int i=0; i<rawlist.Count; i++)
			{
				IBuyableItem item = rawlist[i];
				// Items marked ALL show up for either faction.
				if(item.Faction == faction || item.Faction == Faction.ALL)
					list.Add(item);
			}

            // Add CRYSTALS and/or GOLD from pending fulfillments
            PlayerDataManager manager = PlayerDataManager.Instance;
            PlayerAccount playerAccount = manager.GetAccount();
            IList<VirtualGoodFulfillment> pendingFulfillments = playerAccount.PendingFulfillments;
            string realmId = manager.GetActiveRealm().id;
            if (pendingFulfillments != null)
            {
                for (int i = 0; i < pendingFulfillments.Count; i++)
                {
                    VirtualGoodFulfillment vgFulfillment = pendingFulfillments[i];
                    if (vgFulfillment.realmId == realmId)
                    {
                        IList<VirtualGoodTemplate.VirtualGoodFulfillmentItem> shopItems = vgFulfillment.GetShopItems();
                        if (shopItems != null)
                        {
                            for (int j = 0; j < shopItems.Count; j++)
                            {
                                VirtualGoodTemplate.VirtualGoodFulfillmentItem shopItem = shopItems[j];
                                // Pending items are matched by shop only, not by faction.
                                if (shopItem.Shop == shop && shopItem.HasPendingItems())
                                {
                                    list.Add(shopItem);
                                }
                            }
                        }
                        else
                        {
                            // A fulfillment without shop items is logged and skipped.
                            UnityEngine.Debug.LogError("pending fulfillment has no id");
                        }
                    }
                }
            }

			// Pending items are sorted in among the regular ones by ShopOrder.
			list.Sort(ItemComparer.Comparer);
			return list;
		}

		/// <summary>
		/// Empties each list but keeps the keys, so Add still works afterwards.
		/// </summary>
		public void Clear()
		{
			foreach (KeyValuePair<Shop, List<IBuyableItem>> item in this.shopItems)
			{
				item.Value.Clear();
			}
		}

		class ItemComparer : IComparer<IBuyableItem>
		{
			public static readonly ShopDatabase.ItemComparer Comparer = new ItemComparer();

			public int Compare(IBuyableItem o1, IBuyableItem o2) 
			{
				// Sorts by ascending ShopOrder. For example, orders 5 and 2 give 1, placing the
				// second item first.
				if (o1.ShopOrder > o2.ShopOrder)
				{
					return 1; 
				}
				else if (o1.ShopOrder < o2.ShopOrder) 
				{
					return -1; 
				}
				else
				{
					return 0; 
				}
			}
		}

		/// <summary>
		/// Concatenates every shop's list into a new list, in the dictionary's iteration order.
		/// </summary>
		public IList<IBuyableItem> GetItems()
		{
			List<IBuyableItem> list = new List<IBuyableItem>();

			foreach (KeyValuePair<Shop, List<IBuyableItem>> item in this.shopItems)
			{
				list.AddRange (item.Value);
			}
			
			return list;
		}

		public string[] GetProductIdentifiers()
		{
			ELNERO_List<string> list = new ELNERO_List<string>();

			IList<IBuyableItem> items = GetItems();
			for(int i=0; i<items.Count; i++)
			{
				string productIdentifier = items[i].GetProductId();
				// Items with a null or empty product id are left out.
				if(!string.IsNullOrEmpty(productIdentifier))
					list.Add(productIdentifier);
			}

			return list.ToArray();
		}

		public VirtualGoodTemplate LookupByProductID(string productIdentifier)
		{
			IList<IBuyableItem> items = GetItems();
			for(int i=0; i<items.Count; i++)
			{
				// Only VirtualGoodTemplate items can match. productIdentifier must be non-null
				// because Equals is called on it.
				if(items[i] is VirtualGoodTemplate && productIdentifier.Equals(items[i].GetProductId()))
					return (VirtualGoodTemplate)items[i];
			}
			return null;
		}


		public bool IsOnSale(BuildingTemplate template)
		{
			return GetDiscount (template) != null;
		}

		public BuildingDiscountData GetDiscount(BuildingTemplate template)
		{
			// Discounts are considered only when the store has the "sale" tag and sale data.
			if(HasAnySales() && storeDefinition.saleData != null)
			{
				List<BuildingDiscountData> discounts = storeDefinition.saleData.buildingDiscounts;
				for(int i=0; i<discounts.Count; i++)
				{
					// first check the template id
					if(discounts[i].RequiredTemplateID == template.id)
						return discounts[i];
					
					// next check the tags
					if(discounts[i].RequiredTags != null)
					{
						// Discounts are checked in order, and the first one matching by template
						// id or by all of its required tags wins.
						if(template.HasAllTags(discounts[i].RequiredTags))
							return discounts[i];
					}
				}
			}
			return null;
		}

		public bool ContainsSale(Shop shop, Faction faction)
		{
			return ContainsSale(GetItems(shop, faction));
		}

		bool ContainsSale(IList<IBuyableItem> items)
		{
			for(int i=0; i<items.Count; i++)
			{
				if(items[i].IsOnSale)
					return true;
			}
			return false;
		}

		public bool HasAnySales()
		{
			return HasTag("sale");
		}

		public bool HasTag(string tag)
		{
			return (this.storeDefinition != null && this.storeDefinition.tags != null && this.storeDefinition.tags.Contains(tag));
		}

		public DateTime GetStoreExpiryDate()
		{
			// Requires a store definition. With a duration of 3600, the expiry is one hour after
			// the player's stored timestamp for this store. A duration of 0 or less uses
			// rules.endDate.
			if (this.storeDefinition.duration > 0)
			{
				PlayerAccount playerAccount = PlayerDataManager.Instance.GetAccount();
				return playerAccount.GetStoreTimestamp(this.StoreId).AddSeconds(this.storeDefinition.duration);
			}
			return this.storeDefinition.rules.endDate;
		}

		public IList<Shop> GetShopsWithSales()
		{
			IList<IBuyableItem> items = GetItems();
			ELNERO_List<Shop> shops = new ELNERO_List<Shop>();
			for(int i=0; i<items.Count; i++)
			{
				// Each shop appears once, in the order its first sale item is met.
				if( items[i].IsOnSale && !shops.Contains(items[i].Shop) )
					shops.Add(items[i].Shop);
			}
			return shops;
		}

		public IList<IBuyableItem> GetSaleItems(Faction faction=Faction.ALL)
		{
			// Reads every shop's stored items, so pending fulfillment items are not included. The
			// default of ALL keeps every sale item.
			IList<IBuyableItem> items = GetItems();
			ELNERO_List<IBuyableItem> list = new ELNERO_List<IBuyableItem>();
			for(int i=0; i<items.Count; i++)
			{
				if(items[i].IsOnSale)
				{
					// add sale item if it matches the faction, or the faction is ALL, or if the item faction is ALL
					if(faction == Faction.ALL || items[i].Faction == Faction.ALL || faction == items[i].Faction)
						list.Add(items[i]);
				}
			}
			return list;
		}
	}
}
