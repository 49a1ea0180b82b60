// Game-server stand-in: the server's memory — players found by device identity, their sessions, their realms as the
// client last sent them, the store and the battlegrounds world — and the replies built from it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
	public class PlayerRecord
	{
		public string Id;
		public string Name;
		public long CreationDate;
		public long LastSeenDate;
		public string ActiveRealm;
		public JsonArray Identities = new JsonArray();
		public List<string> RealmIds = new List<string>();
		public Dictionary<string, int> Currency = new Dictionary<string, int>();
		public JsonObject Stats = new JsonObject();
		public JsonArray Achievements = new JsonArray();
	}

	public partial class ServerState
	{
		// The game's error codes for a lost and an expired session.
		public const int SESSION_NOT_FOUND = 102;
		public const int SESSION_EXPIRED = 103;

		private const long SESSION_LENGTH_MS = 60L * 60L * 1000L;
		private const int STARTING_CRYSTALS = 500;

		public string CurrentClientVersion = "1.20.0";
		public string MinimumClientVersion = "1.0.0";
		public string ContentVersion = "1.0.0";
		public string GameDataVersion = "1.0.0";
		public string StoreId = "default";

		private readonly Dictionary<string, PlayerRecord> players = new Dictionary<string, PlayerRecord>();
		private readonly Dictionary<string, string> playerByIdentity = new Dictionary<string, string>();
		private readonly Dictionary<string, string> sessionPlayer = new Dictionary<string, string>();
		private readonly Dictionary<string, long> sessionExpiry = new Dictionary<string, long>();
		private readonly Dictionary<string, JsonObject> realms = new Dictionary<string, JsonObject>();
		private readonly JsonObject starterRealms;
		private readonly JsonArray bgFactions = new JsonArray();
		private readonly JsonArray bgCombat = new JsonArray();
		private readonly JsonArray bgVoting = new JsonArray();

		public ServerState()
		{
			ClockAheadMs = 0;
			using (Stream stream = typeof(ServerState).Assembly.GetManifestResourceStream("StarterRealms.json")) {
				JsonDocumentOptions options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip };
				starterRealms = JsonNode.Parse(stream, null, options).AsObject();
			}
		}

		/// <summary>How far the server's clock runs ahead of the machine's: a test moves it forward; a new server's is 0.</summary>
		public static long ClockAheadMs;

		public static long NowMs()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + ClockAheadMs;
		}

		/// <summary>The realm as the server holds it (a copy), or null.</summary>
		public JsonObject GetRealm(string realmId)
		{
			JsonObject realm;
			return realms.TryGetValue(realmId, out realm) ? (JsonObject)realm.DeepClone() : null;
		}

		public JsonObject Versions(string clientVersion, long now)
		{
			return new JsonObject {
				["noencrypt"] = true,
				["serverVersion"] = "stand-in",
				["version"] = new JsonObject {
					["current"] = CurrentClientVersion,
					["minimum"] = MinimumClientVersion,
					["content"] = ContentVersion,
					["gamedata"] = GameDataVersion
				}
			};
		}

		/// <summary>
		/// POST /session: the player is found by device identity (or by the player id the client kept); an unknown
		/// device gets a new account without a realm, which the client fills through the first-user experience.
		/// </summary>
		public JsonObject StartSession(JsonObject payload, long now)
		{
			JsonObject identity = payload["identity"] as JsonObject ?? new JsonObject();
			string identityKey = (string)identity["platform"] + ":" + (string)identity["id"];
			string playerId;
			PlayerRecord player = null;
			if (playerByIdentity.TryGetValue(identityKey, out playerId)) {
				player = players[playerId];
			} else if (payload["playerId"] != null && players.TryGetValue((string)payload["playerId"], out player)) {
				player.Identities.Add(identity.DeepClone());
				playerByIdentity[identityKey] = player.Id;
			} else {
				player = NewPlayer(identity, identityKey, now);
			}
			player.LastSeenDate = now;

			string token = Guid.NewGuid().ToString("N");
			long expires = now + SESSION_LENGTH_MS;
			sessionPlayer[token] = player.Id;
			sessionExpiry[token] = expires;

			JsonArray realmList = new JsonArray();
			foreach (string realmId in player.RealmIds) {
				realmList.Add(realms[realmId].DeepClone());
			}
			return new JsonObject {
				["sessionData"] = new JsonObject {
					["token"] = token,
					["expires"] = expires,
					["playerId"] = player.Id,
					["identity"] = identity.DeepClone()
				},
				["playerData"] = new JsonObject {
					["account"] = Account(player),
					["realms"] = realmList
				}
			};
		}

		public int CheckSession(string token, long now, out PlayerRecord player)
		{
			player = null;
			string playerId;
			if (string.IsNullOrEmpty(token) || !sessionPlayer.TryGetValue(token, out playerId)) {
				return SESSION_NOT_FOUND;
			}
			if (sessionExpiry[token] < now) {
				return SESSION_EXPIRED;
			}
			player = players[playerId];
			return 0;
		}

		/// <summary>Every answered request keeps the session alive for another session length.</summary>
		public void TouchSession(string token, long now)
		{
			sessionExpiry[token] = now + SESSION_LENGTH_MS;
		}

		public JsonObject SetActiveRealm(PlayerRecord player, JsonObject payload, out string failure)
		{
			string realmId = (string)payload["realmId"];
			failure = null;
			if (realmId == null || !player.RealmIds.Contains(realmId)) {
				failure = "Not one of the player's realms: " + realmId;
				return null;
			}
			player.ActiveRealm = realmId;
			return new JsonObject { ["player"] = Account(player) };
		}

		/// <summary>GET /player/secdata: the running store, the player's daily bonus, the active realm's inventory, tournaments and guild.</summary>
		public JsonObject SecondaryData(PlayerRecord player)
		{
			long now = NowMs();
			JsonObject answer = new JsonObject { ["store"] = RunningStore(now), ["bonus"] = DailyBonus(player, now), ["inventory"] = RealmInventory(player.ActiveRealm), ["tournaments"] = TournamentsOf(player.ActiveRealm, now) };
			JsonObject guild = GuildOf(player);
			if (guild != null) {
				answer["guild"] = guild;
			}
			return answer;
		}

		/// <summary>GET /player/stores/latest: the store the server runs now.</summary>
		public JsonObject LatestStore()
		{
			return new JsonObject { ["store"] = RunningStore(NowMs()) };
		}

		/// <summary>POST /player/stats {statsMap}: the posted counters replace the account's values of the same keys.</summary>
		public JsonObject UpdateStats(PlayerRecord player, JsonObject payload)
		{
			JsonObject posted = payload["statsMap"] as JsonObject;
			if (posted != null) {
				foreach (KeyValuePair<string, JsonNode> stat in posted) {
					player.Stats[stat.Key] = stat.Value?.DeepClone();
				}
			}
			return new JsonObject();
		}

		/// <summary>POST /player/achievements {achievements}: the client sends the whole list each time.</summary>
		public JsonObject UpdateAchievements(PlayerRecord player, JsonObject payload)
		{
			JsonArray posted = payload["achievements"] as JsonArray;
			if (posted != null) {
				player.Achievements = (JsonArray)posted.DeepClone();
			}
			return new JsonObject();
		}

		/// <summary>GET /battlegrounds/world: type=all sends the whole world and the player's part; type=cv only the combat and voting lists.</summary>
		public JsonObject BattlegroundsWorld(PlayerRecord player, string type)
		{
			JsonObject answer = new JsonObject { ["battlegrounds"] = new JsonObject() };
			AddBattlegroundsWorld(player, type, answer);
			return answer;
		}

		/// <summary>
		/// POST /realm/update: the posted realm replaces the stored one, if it is one of the player's, and the fulfillment
		/// records sent with it count towards its pending deliveries; with records, the answer lists the player's pending
		/// deliveries.
		/// </summary>
		public JsonObject UpdateRealm(PlayerRecord player, JsonObject realm, JsonArray fulfillment, long now, out string failure)
		{
			failure = null;
			string realmId = realm == null ? null : (string)realm["id"];
			if (realmId == null || !player.RealmIds.Contains(realmId)) {
				failure = "Not one of the player's realms: " + realmId;
				return null;
			}
			JsonObject stored = (JsonObject)realm.DeepClone();
			stored["playerId"] = player.Id;
			stored["updateDt"] = now;
			realms[realmId] = stored;
			JsonObject answer = new JsonObject { ["realmId"] = realmId };
			// The records change the deliveries the client holds: the answer gives the list it replaces them with.
			if (fulfillment != null) {
				ApplyFulfillments(realmId, fulfillment);
				answer["fulfillments"] = Fulfillments(player);
			}
			return answer;
		}

		/// <summary>POST /realm/create {id, faction, slot}: a new realm laid out from the faction's starter realm.</summary>
		public JsonObject CreateRealm(PlayerRecord player, JsonObject payload, long now, out string failure)
		{
			failure = null;
			string realmId = (string)payload["id"];
			string faction = FactionName(payload["faction"]);
			int slot = payload["slot"] != null ? payload["slot"].GetValue<int>() : 1;
			if (string.IsNullOrEmpty(realmId) || realms.ContainsKey(realmId)) {
				failure = "Realm id missing or taken: " + realmId;
				return null;
			}
			if (faction == null || !starterRealms.ContainsKey(faction)) {
				failure = "No starter realm for faction " + payload["faction"];
				return null;
			}
			foreach (string ownId in player.RealmIds) {
				if (realms[ownId]["slot"]?.GetValue<int>() == slot) {
					failure = "Slot " + slot + " is taken";
					return null;
				}
			}
			JsonObject realm = NewRealm(player, realmId, faction, slot, now);
			if (player.ActiveRealm == null) {
				player.ActiveRealm = realmId;
			}
			return new JsonObject { ["realm"] = realm.DeepClone(), ["playerIsActive"] = true, ["isAttackable"] = false };
		}

		private PlayerRecord NewPlayer(JsonObject identity, string identityKey, long now)
		{
			PlayerRecord player = new PlayerRecord {
				Id = Guid.NewGuid().ToString("N"),
				Name = "Player " + (players.Count + 1),
				CreationDate = now
			};
			player.Identities.Add(identity.DeepClone());
			player.Currency["CRYSTAL"] = STARTING_CRYSTALS;
			players[player.Id] = player;
			playerByIdentity[identityKey] = player.Id;
			return player;
		}

		private JsonObject NewRealm(PlayerRecord player, string realmId, string faction, int slot, long now)
		{
			JsonObject realm = (JsonObject)starterRealms[faction].DeepClone();
			realm["id"] = realmId;
			realm["playerId"] = player.Id;
			realm["pName"] = player.Name;
			realm["faction"] = faction;
			realm["slot"] = slot;
			realm["createDt"] = now;
			realm["updateDt"] = now;
			foreach (JsonNode building in realm["buildings"].AsArray()) {
				building["lastActionTime"] = now;
			}
			realms[realmId] = realm;
			player.RealmIds.Add(realmId);
			return realm;
		}

		private JsonObject Account(PlayerRecord player)
		{
			JsonArray identifiers = new JsonArray();
			foreach (string realmId in player.RealmIds) {
				JsonObject realm = realms[realmId];
				identifiers.Add(new JsonObject {
					["id"] = realmId,
					["playerId"] = player.Id,
					["name"] = realm["name"]?.DeepClone(),
					["faction"] = realm["faction"]?.DeepClone(),
					["slot"] = realm["slot"]?.DeepClone(),
					["score"] = realm["score"]?.DeepClone()
				});
			}
			JsonObject currency = new JsonObject();
			foreach (KeyValuePair<string, int> balance in player.Currency) {
				currency[balance.Key] = balance.Value;
			}
			JsonObject account = new JsonObject {
				["id"] = player.Id,
				["name"] = player.Name,
				["creationDate"] = player.CreationDate,
				["lastSeenDate"] = player.LastSeenDate,
				["identities"] = player.Identities.DeepClone(),
				["activeRealm"] = player.ActiveRealm,
				["realms"] = identifiers,
				["currency"] = currency,
				["prefs"] = new JsonObject(),
				["stats"] = player.Stats.DeepClone(),
				["achievements"] = player.Achievements.DeepClone(),
				["fulfillments"] = Fulfillments(player),
				["tags"] = new JsonArray()
			};
			AddBattlegroundsAccount(player, account);
			return account;
		}

		/// <summary>The client sends a faction by name ("HUMANS") or, through an enum value, by number.</summary>
		private string FactionName(JsonNode faction)
		{
			if (faction == null) {
				return null;
			}
			if (faction.GetValueKind() == JsonValueKind.String) {
				return faction.GetValue<string>().ToUpperInvariant();
			}
			// The game's Faction enum order.
			string[] byNumber = { "NONE", "ALL", "DWARVES", "HUMANS", "TEGU", "ELVES", "ORCS", "MERCS", "HALFLINGS", "ALKONS", "NATURE" };
			int number = faction.GetValue<int>();
			return number >= 0 && number < byNumber.Length ? byNumber[number] : null;
		}
	}
}
