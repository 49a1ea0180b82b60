using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameData;
using GameStart;
using MiniJSON;
using UnityEngine;
using Xunit;

// The realm model's rules on the player's starter realm, as the boot loads it from the game-server stand-in with the
// shipped templates: its data round trip, storage and spending, and the loot a PvP attacker can take.
public class RealmTests : IDisposable
{
	private readonly GameBoot boot = new GameBoot();
	private readonly RealmInstance realm;

	public RealmTests()
	{
		TestGame.Start(boot);
		Assert.True(boot.RunToHomeRealm(90f));
		realm = PlayerDataManager.Instance.GetActiveRealm().data;
	}

	public void Dispose()
	{
		boot.Dispose();
	}

	[Fact]
	public void RealmEncodedForTheServerDecodesBackToTheSameData()
	{
		string sent = Json.Serialize(realm.Encode());

		RealmInstance decoded = new RealmInstance((IDictionary<string, object>)Json.Deserialize(sent), true);

		Assert.Equal(realm.buildingInstances.Count, decoded.buildingInstances.Count);
		Assert.Equal(Json.Serialize(Canonical(Json.Deserialize(sent))), Json.Serialize(Canonical(Json.Deserialize(Json.Serialize(decoded.Encode())))));
	}

	/// <summary>
	/// Orders dictionary keys, so two documents holding the same data serialize alike.
	/// </summary>
	static object Canonical(object value)
	{
		IDictionary<string, object> dict = value as IDictionary<string, object>;
		IList list = value as IList;
		if (dict != null) {
			SortedDictionary<string, object> sorted = new SortedDictionary<string, object>(StringComparer.Ordinal);
			foreach (KeyValuePair<string, object> kvp in dict) {
				sorted[kvp.Key] = Canonical(kvp.Value);
			}
			return sorted;
		}
		if (list != null && !(value is string)) {
			List<object> items = new List<object>();
			foreach (object item in list) {
				items.Add(Canonical(item));
			}
			return items;
		}
		return value;
	}

	[Fact]
	public void ResourcesRespectStorageCapacityAndSpending()
	{
		BuildingInstance storage = realm.buildingInstances.First(b => b.template.HasTag("storage"));
		int capacity = realm.GetStorageCapacity(ResourceCurrency.GOLD);
		// A storage still under construction adds no capacity yet.
		storage.status = BuildingInstance.Status.Constructing;
		realm.UpdateResourceStorageCapCaches();
		Assert.Equal(capacity - storage.GetStorageCapacity(ResourceCurrency.GOLD), realm.GetStorageCapacity(ResourceCurrency.GOLD));
		storage.status = BuildingInstance.Status.Operating;
		realm.UpdateResourceStorageCapCaches();

		List<CurrencyBalanceChangeEventArg> events = new List<CurrencyBalanceChangeEventArg>();
		Dispatcher.Event<CurrencyBalanceChangeEventArg>.Handler handler = (sender, e) => { if (sender == realm) events.Add(e); };
		Dispatcher.Subscribe<CurrencyBalanceChangeEventArg>(handler);
		try {
			int room = realm.GetAvailableStorage(ResourceCurrency.GOLD);
			// Only what fits is added; the rest is handed back.
			Assert.Equal(500, realm.AddResource(ResourceCurrency.GOLD, room + 500, null));
			Assert.Equal(0, realm.GetAvailableStorage(ResourceCurrency.GOLD));
			Assert.False(realm.CanSpendResource(ResourceCurrency.GOLD, capacity + 1));

			realm.SpendResource(ResourceCurrency.GOLD, capacity + 500, new CurrencySpend(CurrencySpend.Reason.BuyBuilding));
			Assert.Equal(0, realm.GetStoredQuantity(ResourceCurrency.GOLD));
			Assert.Equal(2, events.Count);
			Assert.Equal(capacity, events[1].prevBalance);
			Assert.True(events[1].IsSpend());
		} finally {
			Dispatcher.Unsubscribe<CurrencyBalanceChangeEventArg>(handler);
		}
	}

	[Fact]
	public void PvpLootFollowsTheLootingRules()
	{
		BuildingInstance mine = realm.buildingInstances.First(b => b.DoesProduction(ResourceCurrency.GOLD));
		// An hour of mining uncollected, and gold in the stronghold and storage.
		mine.lastActionTime = DateTime.UtcNow.AddHours(-1);
		realm.AddResource(ResourceCurrency.GOLD, 1000, null);
		int mined = Mathf.Min(mine.GetUncollectedResource(ResourceCurrency.GOLD), mine.GetStorageCapacity(ResourceCurrency.GOLD));
		int stock = realm.GetStoredQuantity(ResourceCurrency.GOLD);
		Assert.True(mined > 0 && stock > 0);
		realm.lastLoggedInUpdateDt = DateTime.MinValue;

		// Outside real PvP everything stored is lootable.
		Assert.Equal(stock + mined, realm.GetAvailableLoot(ResourceCurrency.GOLD, null, false));
		// Stronghold level 1: a fifth of the stock, half of what the mine holds.
		int loot = stock / 5 + mined / 2;
		Assert.InRange(realm.GetAvailableLoot(ResourceCurrency.GOLD, null, true), loot - 1, loot + 1);

		// An owner away longer than the zombie threshold leaves only a tenth of that.
		realm.lastLoggedInUpdateDt = DateTime.UtcNow.AddDays(-30);
		Assert.InRange(realm.GetAvailableLoot(ResourceCurrency.GOLD, null, true), loot / 10 - 1, loot / 10 + 1);
	}
}
