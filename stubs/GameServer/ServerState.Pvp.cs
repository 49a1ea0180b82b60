// Game-server stand-in: PvP matchmaking — an opponent among the other players' realms the server holds (/pvp/match,
// which locks it for the asking realm), the target list (/pvp/gettargets), another realm looked up for an attack
// (GET /realm/<id>, ?lock=1 locks it for the asking realm), the lock a running battle holds on the defender (kept up
// by /pvp/update, released by /pvp/skip and /pvp/end) and what the battle's end leaves on the defender's realm.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
	public partial class ServerState
	{
		// The error codes /pvp/start answers with: the defender's realm is locked by another battle, or shielded.
		public const int PVP_REALM_LOCKED = 126;
		public const int PVP_REALM_SHIELDED = 127;

		// A battle's countdown, round and summary fit in the lock: 20 s, 180 s and the time to continue.
		private const long PVP_LOCK_MS = 4L * 60L * 1000L;

		// The attacking realm that holds each defender's lock.
		private readonly Dictionary<string, string> pvpLockHolders = new Dictionary<string, string>();

		/// <summary>
		/// POST /pvp/match {attempt, filter{factions, realms, friendsOnly}}: a realm of another player, of one of the
		/// factions asked for, neither shielded nor locked, not among the realms already matched; when only those are
		/// left, one of them with "f" set (the client starts its list again). The realm given (shown as it was) is locked
		/// for the asking player's active realm, as an attack's lookup locks it, until the battle ends or the player skips
		/// it. No such realm: 404.
		/// </summary>
		[Endpoint("POST", "/pvp/match")]
		private JsonObject FindPvpMatch(EndpointCall call)
		{
			JsonObject filter = call.Body["filter"] as JsonObject ?? new JsonObject();
			List<string> factions = new List<string>();
			foreach (JsonNode faction in filter["factions"] as JsonArray ?? new JsonArray()) {
				factions.Add(FactionName(faction));
			}
			List<string> matched = new List<string>();
			foreach (JsonNode id in filter["realms"] as JsonArray ?? new JsonArray()) {
				matched.Add(Text(id));
			}
			JsonObject fresh = null;
			JsonObject again = null;
			foreach (JsonObject realm in OtherPlayersRealms(call.Player)) {
				if ((factions.Count > 0 && !factions.Contains(Text(realm["faction"]))) || Long(realm["shieldExpiry"]) > call.Now
					|| Long(realm["lockExpiry"]) > call.Now) {
					continue;
				}
				if (!matched.Contains(Text(realm["id"]))) {
					fresh = fresh ?? realm;
				} else {
					again = again ?? realm;
				}
			}
			if (fresh == null && again == null) {
				return Fail(call, 404, 0, "No opponent to match");
			}
			JsonObject opponent = fresh ?? again;
			JsonObject answer = new JsonObject { ["realm"] = opponent.DeepClone(), ["f"] = fresh == null };
			LockRealm(Text(opponent["id"]), call.Player.ActiveRealm, call.Now);
			return answer;
		}

		/// <summary>
		/// POST /pvp/gettargets {realmId, lvl, homeNation}: every other player's realm that can be attacked now, higher
		/// levels first ("FH" at or above the asking level, "FL" below), with the seconds since it last changed.
		/// </summary>
		[Endpoint("POST", "/pvp/gettargets")]
		private JsonObject GetPvpTargets(EndpointCall call)
		{
			int level = Number(call.Body["lvl"], 1);
			List<JsonObject> found = new List<JsonObject>();
			foreach (JsonObject realm in OtherPlayersRealms(call.Player)) {
				if (Long(realm["shieldExpiry"]) > call.Now || Long(realm["lockExpiry"]) > call.Now) {
					continue;
				}
				PlayerRecord owner = players[Text(realm["playerId"])];
				int realmLevel = Number(realm["level"], 1);
				found.Add(new JsonObject {
					["rId"] = Text(realm["id"]),
					["pId"] = owner.Id,
					["pName"] = owner.Name,
					["f"] = Text(realm["faction"]),
					["l"] = realmLevel,
					["t"] = realmLevel >= level ? "FH" : "FL",
					["sl"] = StrongholdLevel(realm),
					["sAgo"] = (call.Now - Long(realm["updateDt"])) / 1000L
				});
			}
			found.Sort((a, b) => b["l"].GetValue<int>().CompareTo(a["l"].GetValue<int>()));
			return new JsonObject { ["targets"] = new JsonArray(found.ToArray()) };
		}

		/// <summary>
		/// GET /realm/&lt;id&gt;[/?lock=1]: the realm as the server holds it, whether its owner is one of the asking player's
		/// rivals (isAttackable) and whether that owner is playing (the stand-in keeps no presence: never). With lock=1 a
		/// realm free of lock and shield is locked for the asking player's active realm; the answer shows it as it was.
		/// </summary>
		[Endpoint("GET", "/realm/*")]
		private JsonObject LookupRealm(EndpointCall call)
		{
			string realmId = Uri.UnescapeDataString(call.Path.Substring("/realm/".Length).TrimEnd('/'));
			JsonObject realm;
			if (!realms.TryGetValue(realmId, out realm)) {
				return Fail(call, 404, 0, "No such realm: " + realmId);
			}
			JsonObject answer = new JsonObject {
				["realm"] = realm.DeepClone(),
				["isAttackable"] = Text(realm["playerId"]) != call.Player.Id,
				["playerIsActive"] = false
			};
			if (call.Query["lock"] == "1" && Long(realm["lockExpiry"]) <= call.Now && Long(realm["shieldExpiry"]) <= call.Now) {
				LockRealm(realmId, call.Player.ActiveRealm, call.Now);
			}
			return answer;
		}

		/// <summary>POST /pvp/update {battleId, units, consumables, status}: the battle runs on, so its lock does too.</summary>
		[Endpoint("POST", "/pvp/update")]
		private JsonObject UpdatePvpBattle(EndpointCall call)
		{
			BattleRecord battle;
			if (!battles.TryGetValue(Text(call.Body["battleId"]) ?? string.Empty, out battle)) {
				return Fail(call, 404, 0, "No such battle");
			}
			LockRealm(battle.DefendRealmId, battle.AttackRealmId, call.Now);
			return new JsonObject();
		}

		/// <summary>POST /pvp/skip {realmId}: the player left before the battle started; the realm's lock goes.</summary>
		[Endpoint("POST", "/pvp/skip")]
		private JsonObject SkipPvpBattle(EndpointCall call)
		{
			string realmId = Text(call.Body["realmId"]);
			string holder;
			if (realmId != null && pvpLockHolders.TryGetValue(realmId, out holder) && call.Player.RealmIds.Contains(holder)) {
				ReleaseRealm(realmId);
			}
			return new JsonObject();
		}

		/// <summary>
		/// Whether a battle of the attacking realm on the defending one may start: 0, or the error code that refuses it
		/// (the defender locked by another realm, or shielded).
		/// </summary>
		private int PvpStartRefusal(string attackRealmId, string defendRealmId, long now)
		{
			JsonObject realm;
			string holder;
			if (defendRealmId == null || !realms.TryGetValue(defendRealmId, out realm)) {
				return 0;
			}
			if (Long(realm["lockExpiry"]) > now && pvpLockHolders.TryGetValue(defendRealmId, out holder) && holder != attackRealmId) {
				return PVP_REALM_LOCKED;
			}
			return Long(realm["shieldExpiry"]) > now ? PVP_REALM_SHIELDED : 0;
		}

		/// <summary>The defender's realm is under attack by the given realm until the lock runs out.</summary>
		private void LockRealm(string realmId, string attackRealmId, long now)
		{
			JsonObject realm;
			if (realmId != null && realms.TryGetValue(realmId, out realm)) {
				realm["lockExpiry"] = now + PVP_LOCK_MS;
				pvpLockHolders[realmId] = attackRealmId;
			}
		}

		private void ReleaseRealm(string realmId)
		{
			JsonObject realm;
			if (realmId != null && realms.TryGetValue(realmId, out realm)) {
				realm["lockExpiry"] = 0L;
			}
			pvpLockHolders.Remove(realmId ?? string.Empty);
		}

		/// <summary>
		/// The end of a battle on another player's realm: the lock goes, and the defender keeps the resources the
		/// attacker left it and the shield the battle gave it.
		/// </summary>
		private void SettleDefender(string realmId, JsonObject defender)
		{
			JsonObject realm;
			if (realmId == null || !realms.TryGetValue(realmId, out realm) || Text(realm["playerId"]) == null) {
				return;
			}
			ReleaseRealm(realmId);
			if (defender["resources"] is JsonObject resources) {
				realm["resources"] = resources.DeepClone();
			}
			if (Long(defender["shieldExpiry"]) > Long(realm["shieldExpiry"])) {
				realm["shieldExpiry"] = Long(defender["shieldExpiry"]);
			}
		}

		/// <summary>The realms of every player but the asking one.</summary>
		private IEnumerable<JsonObject> OtherPlayersRealms(PlayerRecord player)
		{
			foreach (KeyValuePair<string, PlayerRecord> other in players) {
				if (other.Key == player.Id) {
					continue;
				}
				foreach (string realmId in other.Value.RealmIds) {
					yield return realms[realmId];
				}
			}
		}

		private static int StrongholdLevel(JsonObject realm)
		{
			foreach (JsonNode building in realm["buildings"] as JsonArray ?? new JsonArray()) {
				if ((Text(building["tId"]) ?? string.Empty).EndsWith("_stronghold", StringComparison.Ordinal)) {
					return Number(building["lvl"], 1);
				}
			}
			return 0;
		}
	}
}
