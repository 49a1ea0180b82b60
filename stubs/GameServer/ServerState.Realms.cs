// Game-server stand-in: a player's several realms (bulk lookup of their own realms), the nickname check and name
// suggestions of the first-user experience, and the account an earlier launch of a device left.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
	public partial class ServerState
	{
		private static readonly string[] NAME_STARTS = { "Bran", "Tor", "Ald", "Mer", "Gal", "Hel", "Dor", "Ul", "Ryn", "Kae" };
		private static readonly string[] NAME_ENDS = { "ric", "wyn", "mar", "dan", "gar", "eth", "ian", "ulf", "ora", "ek" };
		private int namesGiven;

		/// <summary>
		/// The account of a device (platform and id as the client's /session identity) as an earlier launch left it: with
		/// a home realm of the faction in slot 1, or none (null) while the first-user experience has not ended. Its id.
		/// </summary>
		public string OpenAccount(string platform, string deviceId, string faction, long now)
		{
			JsonObject identity = new JsonObject { ["id"] = deviceId, ["platform"] = platform };
			PlayerRecord player = NewPlayer(identity, platform + ":" + deviceId, now);
			if (faction != null) {
				player.ActiveRealm = (string)NewRealm(player, Guid.NewGuid().ToString("N"), faction, 1, now)["id"];
			}
			return player.Id;
		}

		/// <summary>POST /player/realms {realms: [ids]}: those of the asked realms the player owns.</summary>
		[Endpoint("POST", "/player/realms")]
		private JsonObject BulkRealms(EndpointCall call)
		{
			JsonArray found = new JsonArray();
			JsonArray asked = call.Body["realms"] as JsonArray ?? new JsonArray();
			foreach (JsonNode id in asked) {
				string realmId = (string)id;
				if (realmId != null && call.Player.RealmIds.Contains(realmId)) {
					found.Add(realms[realmId].DeepClone());
				}
			}
			return new JsonObject { ["realms"] = found };
		}

		/// <summary>
		/// GET /player/secdata-lite?realmId=: what the client reloads for the realm it switched to (all keys optional):
		/// the realm's inventory, the tournaments and the guild that realm belongs to.
		/// </summary>
		[Endpoint("GET", "/player/secdata-lite")]
		private JsonObject SecondaryDataLite(EndpointCall call)
		{
			string realmId = call.Query["realmId"];
			if (realmId == null || !call.Player.RealmIds.Contains(realmId)) {
				call.Failure = "Not one of the player's realms: " + realmId;
				call.FailureCode = 120;
				return null;
			}
			JsonObject answer = new JsonObject { ["inventory"] = RealmInventory(realmId), ["tournaments"] = TournamentsOf(realmId, call.Now) };
			Guild guild = GuildOfRealm(realmId);
			if (guild != null) {
				answer["guild"] = GuildJson(guild, true);
			}
			return answer;
		}

		/// <summary>GET /player/Name/{name}: the account of that name, or 404 when no player has it (the name is free).</summary>
		[Endpoint("GET", "/player/Name/*")]
		private JsonObject PlayerByName(EndpointCall call)
		{
			string name = Uri.UnescapeDataString(call.Path.Substring("/player/Name/".Length));
			foreach (PlayerRecord player in players.Values) {
				if (string.Equals(player.Name, name, StringComparison.OrdinalIgnoreCase)) {
					return new JsonObject { ["player"] = Account(player) };
				}
			}
			call.Failure = "No player named " + name;
			call.FailureStatus = 404;
			call.FailureCode = 111;
			return null;
		}

		/// <summary>GET /player/names?num=n&amp;faction=F: n suggested nicknames that no player has.</summary>
		[Endpoint("GET", "/player/names")]
		private JsonObject RandomNames(EndpointCall call)
		{
			int count;
			if (!int.TryParse(call.Query["num"], out count) || count < 1) {
				count = 1;
			}
			HashSet<string> taken = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (PlayerRecord player in players.Values) {
				taken.Add(player.Name);
			}
			JsonArray names = new JsonArray();
			while (names.Count < count) {
				int n = namesGiven++;
				string name = NAME_STARTS[n % NAME_STARTS.Length] + NAME_ENDS[(n / NAME_STARTS.Length) % NAME_ENDS.Length];
				if (n >= NAME_STARTS.Length * NAME_ENDS.Length) {
					name += n / (NAME_STARTS.Length * NAME_ENDS.Length);
				}
				if (!taken.Contains(name)) {
					names.Add(name);
				}
			}
			return new JsonObject { ["names"] = names };
		}
	}
}
