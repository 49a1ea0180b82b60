// Game-server stand-in: the store the server runs (the game's shipped goods and the day it runs for), spends and adds on
// the balances the server keeps (/player/currency), the settlement of in-app purchases of its crystal packs (the receipt
// must name the pack and the order, and an order settles once), each player's daily bonus (a cycle of claim periods of a
// day, one claim a period, a missed period starting the cycle again), the goods a purchase delivers (a package's pending
// fulfillment, kept per realm until the client's fulfillment records say all of its contents are delivered; a building
// good's upgrade of the realm's buildings), the realm's inventory (the items a claimed reward gives) and the use of its
// items, and the name and language an account's demographics update sends.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
	public partial class ServerState
	{
		// The game's error codes: a spend over the balance, a purchase the server can't validate, and a bonus claimed again
		// in its period.
		public const int INSUFFICIENT_CURRENCY_AVAILABLE = 140;
		public const int IAP_PURCHASE_VALIDATION_ERROR = 200;
		public const int ALREADY_CLAIMED_BONUS = 310;

		private const long BONUS_PERIOD_MS = 24L * 60L * 60L * 1000L;
		// Crystals a claim gives in each period of the cycle (the client's DailyBonus periods show these as minimums).
		private static readonly int[] BonusRewards = { 1, 2, 3, 4, 5, 6, 7 };

		// The store's goods: the game's shipped virtual good templates (src/GameData/Templates/store.json) in the client's
		// VirtualGoodTemplate form; cash costs are in US cents.
		private static readonly JsonArray StoreGoods = ShippedGoods();

		private static JsonArray ShippedGoods()
		{
			JsonArray goods = new JsonArray();
			using (Stream stream = typeof(ServerState).Assembly.GetManifestResourceStream("store.json")) {
				foreach (KeyValuePair<string, JsonNode> good in JsonNode.Parse(stream)["VIRTUALGOOD_TEMPLATES"].AsObject()) {
					goods.Add(good.Value.DeepClone());
				}
			}
			return goods;
		}

		private class BonusRecord
		{
			// Server ms of the last claim, 0 when the player never claimed; the period (1..n) that claim was for.
			public long LastClaim;
			public int LastPeriod;
		}

		private readonly Dictionary<string, BonusRecord> bonusRecords = new Dictionary<string, BonusRecord>();
		// Per player id: the language the account last reported.
		private readonly Dictionary<string, string> playerLanguages = new Dictionary<string, string>();
		private readonly HashSet<string> settledOrders = new HashSet<string>();
		// Per realm id: the realm's inventory in RealmInventoryItem's form ({t, q, a: {tid, lvl}}).
		private readonly Dictionary<string, JsonArray> realmInventories = new Dictionary<string, JsonArray>();
		// Per realm id: the packages bought in it whose contents are not all delivered ({id, r, ts, vg}, vg the good with
		// its contents' delivered counts in their attrs).
		private readonly Dictionary<string, JsonArray> pendingDeliveries = new Dictionary<string, JsonArray>();

		/// <summary>
		/// The store the server runs now, as /player/secdata and /player/stores/latest carry it: its goods, and a schedule
		/// of the current Pacific day (the client reads schedules in Pacific time and asks again when one ends).
		/// </summary>
		public JsonObject RunningStore(long now)
		{
			TimeZoneInfo pacific = TimeZoneInfo.FindSystemTimeZoneById("America/Los_Angeles");
			DateTime today = TimeZoneInfo.ConvertTimeFromUtc(DateTimeOffset.FromUnixTimeMilliseconds(now).UtcDateTime, pacific).Date;
			return new JsonObject {
				["id"] = StoreId,
				["enabled"] = true,
				["rules"] = new JsonObject {
					["schedule"] = new JsonObject {
						["startDate"] = today.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
						["endDate"] = today.AddDays(1).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)
					}
				},
				["inventory"] = StoreGoods.DeepClone()
			};
		}

		/// <summary>The good an "ic" names: base64 of "storeId:itemId", for a good of the store the server runs.</summary>
		private JsonObject StoreGood(string itemCode)
		{
			string[] parts;
			try {
				parts = Encoding.UTF8.GetString(Convert.FromBase64String(itemCode ?? string.Empty)).Split(':');
			} catch (FormatException) {
				return null;
			}
			if (parts.Length != 2 || parts[0] != StoreId) {
				return null;
			}
			foreach (JsonNode good in StoreGoods) {
				if ((string)good["id"] == parts[1]) {
					return good.AsObject();
				}
			}
			return null;
		}

		private int AddCrystals(PlayerRecord player, int amount)
		{
			int balance;
			player.Currency.TryGetValue("CRYSTAL", out balance);
			player.Currency["CRYSTAL"] = balance + amount;
			return balance + amount;
		}

		/// <summary>
		/// POST /player/currency {currency, amount, operation SPEND|ADD, reason, ic, rId}: the server's balance is the one
		/// that counts; a spend over it is refused. totalSpent is what this spend took (the client adds it to its stat).
		/// </summary>
		[Endpoint("POST", "/player/currency")]
		private JsonObject UpdateCurrency(EndpointCall call)
		{
			string currency = (string)call.Body["currency"] ?? string.Empty;
			int amount = call.Body["amount"] != null ? (int)call.Body["amount"] : 0;
			bool spend = (string)call.Body["operation"] == "SPEND";
			if (!ChangeBalance(call, currency, amount, spend)) {
				return null;
			}
			JsonObject answer = new JsonObject { ["currency"] = currency, ["balance"] = call.Player.Currency[currency] };
			if (currency == "CRYSTAL") {
				answer["totalSpent"] = spend ? amount : 0;
			}
			JsonObject good = spend ? StoreGood((string)call.Body["ic"]) : null;
			string realmId = (string)call.Body["rId"];
			if (good != null && realmId != null && call.Player.RealmIds.Contains(realmId)) {
				Deliver(good, realmId, call.Now, answer);
			}
			return answer;
		}

		/// <summary>
		/// Adds the amount to the player's balance of the currency or spends it from it; a negative amount or a spend over
		/// the balance is refused (the call's failure) and changes nothing.
		/// </summary>
		private bool ChangeBalance(EndpointCall call, string currency, int amount, bool spend)
		{
			int balance;
			call.Player.Currency.TryGetValue(currency, out balance);
			if (amount < 0 || (spend && amount > balance)) {
				call.Failure = "Can't " + (spend ? "spend " : "add ") + amount + " " + currency + " with a balance of " + balance;
				call.FailureCode = INSUFFICIENT_CURRENCY_AVAILABLE;
				return false;
			}
			call.Player.Currency[currency] = spend ? balance - amount : balance + amount;
			return true;
		}

		/// <summary>
		/// What the server gives for a good bought in a realm, as the client applies it: a package's contents wait as a
		/// pending fulfillment of that realm (the client places them from the shop); a building good raises the realm's
		/// buildings of its template to its level, the lowest first, as many as it counts (one at that level or above
		/// stays as it is).
		/// </summary>
		private void Deliver(JsonObject good, string realmId, long now, JsonObject answer)
		{
			string type = (string)good["type"];
			if (type == "PACKAGE") {
				JsonObject delivery = new JsonObject { ["id"] = Guid.NewGuid().ToString("N"), ["r"] = realmId, ["ts"] = now, ["vg"] = good.DeepClone() };
				if (!pendingDeliveries.ContainsKey(realmId)) {
					pendingDeliveries[realmId] = new JsonArray();
				}
				pendingDeliveries[realmId].Add(delivery);
				answer["pendingFulfillment"] = delivery.DeepClone();
			} else if (type == "BUILDING") {
				JsonNode attrs = good["attrs"];
				string templateId = (string)attrs[(string)realms[realmId]["faction"]];
				int level = attrs["level"] != null ? (int)attrs["level"] : 1;
				IEnumerable<JsonNode> similars = realms[realmId]["buildings"].AsArray().Where(b => (string)b["tId"] == templateId).OrderBy(b => (int)b["lvl"]).Take((int)attrs["num"]);
				foreach (JsonNode building in similars.Where(b => (int)b["lvl"] < level).ToList()) {
					building["lvl"] = level;
					building["status"] = "OPERATING";
				}
			}
		}

		/// <summary>
		/// The fulfillment records a realm update brings ({id, item, built | upgraded: n | used: true}, as the client's
		/// VirtualGoodFulfillment makes them): each adds to its content's delivered count in the realm's pending delivery;
		/// a delivery whose contents are all delivered (a building's num built or upgraded, another good used) is dropped.
		/// </summary>
		private void ApplyFulfillments(string realmId, JsonArray records)
		{
			JsonArray deliveries;
			if (records == null || !pendingDeliveries.TryGetValue(realmId, out deliveries)) {
				return;
			}
			foreach (JsonNode record in records) {
				JsonNode delivery = deliveries.FirstOrDefault(d => (string)d["id"] == (string)record["id"]);
				JsonNode item = delivery?["vg"]["contents"].AsArray().FirstOrDefault(c => (string)c["id"] == (string)record["item"]);
				JsonObject attrs = item?["attrs"].AsObject();
				foreach (string key in new[] { "built", "upgraded" }) {
					if (attrs != null && record[key] != null) {
						attrs[key] = Number(attrs[key], 0) + Number(record[key], 0);
					}
				}
				if (attrs != null && record["used"] != null) {
					attrs["used"] = (bool)record["used"];
				}
			}
			foreach (JsonNode done in deliveries.Where(d => d["vg"]["contents"].AsArray().All(Delivered)).ToList()) {
				deliveries.Remove(done);
			}
		}

		// A package's content delivered in full: a building's num built or upgraded, another good used.
		private static bool Delivered(JsonNode content)
		{
			JsonNode attrs = content["attrs"];
			if ((string)content["type"] == "BUILDING") {
				return Number(attrs["built"], 0) + Number(attrs["upgraded"], 0) >= Number(attrs["num"], 0);
			}
			return attrs["used"] != null && (bool)attrs["used"];
		}

		/// <summary>The pending deliveries of all of the player's realms, as the account and a realm update carry them.</summary>
		public JsonArray Fulfillments(PlayerRecord player)
		{
			JsonArray list = new JsonArray();
			foreach (string realmId in player.RealmIds) {
				if (pendingDeliveries.ContainsKey(realmId)) {
					foreach (JsonNode delivery in pendingDeliveries[realmId]) {
						list.Add(delivery.DeepClone());
					}
				}
			}
			return list;
		}

		/// <summary>Puts a quantity of a building at a level into the realm's inventory.</summary>
		private void AddInventoryItem(string realmId, string templateId, int level, int quantity)
		{
			JsonObject item = InventoryItem(realmId, templateId, level);
			if (item == null) {
				item = new JsonObject { ["t"] = "BUILDING", ["q"] = 0, ["a"] = new JsonObject { ["tid"] = templateId, ["lvl"] = level } };
				Inventory(realmId).Add(item);
			}
			item["q"] = (int)item["q"] + quantity;
		}

		private JsonArray Inventory(string realmId)
		{
			JsonArray items;
			if (!realmInventories.TryGetValue(realmId, out items)) {
				items = new JsonArray();
				realmInventories[realmId] = items;
			}
			return items;
		}

		// The realm's inventory entry of a building at a level, or null.
		private JsonObject InventoryItem(string realmId, string templateId, int level)
		{
			foreach (JsonNode item in Inventory(realmId)) {
				if ((string)item["a"]["tid"] == templateId && (int)item["a"]["lvl"] == level) {
					return item.AsObject();
				}
			}
			return null;
		}

		/// <summary>The realm's inventory as /player/secdata carries it under "inventory" (empty without a realm).</summary>
		public JsonArray RealmInventory(string realmId)
		{
			return realmId == null ? new JsonArray() : (JsonArray)Inventory(realmId).DeepClone();
		}

		/// <summary>
		/// POST /realm/inventory/{realmId}/use {item: {t, q, a: {tid, lvl}}, qty}: the realm's item is used up by qty;
		/// the answer is the inventory left.
		/// </summary>
		[Endpoint("POST", "/realm/inventory/*")]
		private JsonObject UseInventoryItem(EndpointCall call)
		{
			string[] parts = call.Path.Split('/');
			string realmId = parts.Length == 5 && parts[4] == "use" ? parts[3] : null;
			JsonNode asked = call.Body["item"]?["a"];
			int qty = call.Body["qty"] != null ? (int)call.Body["qty"] : 1;
			JsonObject item = realmId != null && call.Player.RealmIds.Contains(realmId) && asked != null
				? InventoryItem(realmId, (string)asked["tid"], asked["lvl"] != null ? (int)asked["lvl"] : 1) : null;
			if (item == null || qty < 1 || (int)item["q"] < qty) {
				call.Failure = "The realm holds no " + qty + " of that item";
				return null;
			}
			item["q"] = (int)item["q"] - qty;
			if ((int)item["q"] == 0) {
				Inventory(realmId).Remove(item);
			}
			return new JsonObject { ["inventory"] = RealmInventory(realmId) };
		}

		/// <summary>
		/// POST /purchase/GOOGLE/settle {qty, cost, currency, type, txId, receiptData, signature, ic, rId}: a cash good of
		/// this store, bought in the order the receipt names and not settled before, gives the good's own crystals.
		/// </summary>
		[Endpoint("POST", "/purchase/GOOGLE/settle")]
		private JsonObject SettlePurchase(EndpointCall call)
		{
			JsonObject good = StoreGood((string)call.Body["ic"]);
			string orderId = (string)call.Body["txId"];
			JsonObject receipt = null;
			try {
				receipt = JsonNode.Parse((string)call.Body["receiptData"] ?? string.Empty) as JsonObject;
			} catch (System.Text.Json.JsonException) {
			}
			call.FailureCode = IAP_PURCHASE_VALIDATION_ERROR;
			if (good == null || (string)good["cost"]["resource"] != "CASH") {
				call.Failure = "Not a cash good of store " + StoreId;
			} else if (string.IsNullOrEmpty(orderId) || receipt == null || (string)receipt["orderId"] != orderId || (string)receipt["productId"] != (string)good["productId"]) {
				call.Failure = "The receipt is not for this order and product";
			} else if (!settledOrders.Add(orderId)) {
				call.Failure = "Order " + orderId + " is settled already";
			}
			if (call.Failure != null) {
				return null;
			}
			int crystals = (string)good["type"] == "CRYSTAL" ? (int)good["attrs"]["amount"] : 0;
			return new JsonObject {
				["currency"] = "CRYSTAL",
				["balance"] = AddCrystals(call.Player, crystals),
				["costInUSD"] = (int)good["cost"]["cost"]
			};
		}

		/// <summary>The player's daily bonus in BonusClaimData's keys, as /player/secdata carries it under "bonus".</summary>
		public JsonObject DailyBonus(PlayerRecord player, long now)
		{
			BonusRecord record;
			if (!bonusRecords.TryGetValue(player.Id, out record)) {
				record = new BonusRecord();
				bonusRecords[player.Id] = record;
			}
			int periods = BonusRewards.Length;
			int following = record.LastPeriod % periods + 1;
			bool canClaim = record.LastClaim == 0 || now >= record.LastClaim + BONUS_PERIOD_MS;
			bool missed = record.LastClaim != 0 && now >= record.LastClaim + 2 * BONUS_PERIOD_MS;
			int period = record.LastClaim == 0 || missed ? 1 : (canClaim ? following : record.LastPeriod);
			JsonObject bonus = new JsonObject {
				["canClaim"] = canClaim,
				["amount"] = BonusRewards[period - 1],
				["period"] = period,
				["lastPeriod"] = record.LastPeriod,
				["missedPeriod"] = 1,
				["nextPeriod"] = canClaim ? period % periods + 1 : following,
				["numPeriods"] = periods,
				["lastClaim"] = record.LastClaim
			};
			// Claimed: the next period opens a day after the claim; claimable: it must be claimed before the period after.
			if (record.LastClaim != 0 && !missed) {
				bonus["expiry"] = record.LastClaim + (canClaim ? 2 : 1) * BONUS_PERIOD_MS;
			}
			return bonus;
		}

		/// <summary>GET /player/bonus-claim: the current period's crystals, once a period.</summary>
		[Endpoint("GET", "/player/bonus-claim")]
		private JsonObject ClaimBonus(EndpointCall call)
		{
			JsonObject bonus = DailyBonus(call.Player, call.Now);
			if (!(bool)bonus["canClaim"]) {
				call.Failure = "The bonus of this period is claimed already";
				call.FailureCode = ALREADY_CLAIMED_BONUS;
				return null;
			}
			BonusRecord record = bonusRecords[call.Player.Id];
			record.LastClaim = call.Now;
			record.LastPeriod = (int)bonus["period"];
			int amount = (int)bonus["amount"];
			return new JsonObject {
				["currency"] = "CRYSTAL",
				["balance"] = AddCrystals(call.Player, amount),
				["amount"] = amount,
				["bonus"] = DailyBonus(call.Player, call.Now)
			};
		}

		/// <summary>The language the player's account holds, or null.</summary>
		public string Language(PlayerRecord player)
		{
			string language;
			return playerLanguages.TryGetValue(player.Id, out language) ? language : null;
		}

		/// <summary>POST /player/account/demographics {firstName | country | lang}: the account takes the name and language.</summary>
		[Endpoint("POST", "/player/account/demographics")]
		private JsonObject UpdateDemographics(EndpointCall call)
		{
			if (call.Body["firstName"] != null) {
				call.Player.Name = (string)call.Body["firstName"];
			}
			if (call.Body["lang"] != null) {
				playerLanguages[call.Player.Id] = (string)call.Body["lang"];
			}
			return new JsonObject { ["player"] = Account(call.Player) };
		}
	}
}
