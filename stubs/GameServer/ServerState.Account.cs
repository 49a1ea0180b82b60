// Game-server stand-in: the account jobs — an achievement level's reward claimed once after the client reported the level
// earned (/player/achievements), and the device link: a short-lived code one device asks for and another device enters to
// move its identities onto the code's account (/player/account/link-token, /player/account/remap).
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
	public partial class ServerState
	{
		// The game's error codes: bad request data, and a device already linked to the account it asks for.
		public const int BAD_REQUEST_DATA = 2;
		public const int ACCOUNT_ALREADY_LINKED = 129;

		private const long LINK_TOKEN_LENGTH_MS = 10L * 60L * 1000L;

		private class LinkToken
		{
			public string PlayerId;
			public long Expiry;
		}

		private readonly Dictionary<string, LinkToken> linkTokens = new Dictionary<string, LinkToken>();

		/// <summary>
		/// POST /player/achievement/claim {id, level, reward}: the level must be one the account's reported achievements
		/// hold as earned and not yet claimed; it is marked claimed and the reward goes on the crystal balance.
		/// </summary>
		[Endpoint("POST", "/player/achievement/claim")]
		private JsonObject ClaimAchievement(EndpointCall call)
		{
			string id = call.Body["id"]?.ToString();
			string level = call.Body["level"]?.ToString();
			int reward = call.Body["reward"] != null ? call.Body["reward"].GetValue<int>() : -1;
			JsonObject levels = null;
			foreach (JsonNode achievement in call.Player.Achievements) {
				if (achievement?["id"]?.ToString() == id) {
					levels = achievement["lvls"] as JsonObject;
				}
			}
			if (id == null || level == null || reward < 0 || levels == null || !levels.ContainsKey(level)) {
				return Fail(call, 400, BAD_REQUEST_DATA, "Achievement " + id + " level " + level + " is not earned");
			}
			if (levels[level].GetValue<bool>()) {
				return Fail(call, 400, BAD_REQUEST_DATA, "Achievement " + id + " level " + level + " is already claimed");
			}
			levels[level] = true;
			int balance;
			call.Player.Currency.TryGetValue("CRYSTAL", out balance);
			call.Player.Currency["CRYSTAL"] = balance + reward;
			return new JsonObject { ["currency"] = "CRYSTAL", ["balance"] = balance + reward };
		}

		/// <summary>GET /player/account/link-token: a new code for this account (replacing its earlier one) and its expiry.</summary>
		[Endpoint("GET", "/player/account/link-token")]
		private JsonObject NewLinkToken(EndpointCall call)
		{
			foreach (KeyValuePair<string, LinkToken> old in new List<KeyValuePair<string, LinkToken>>(linkTokens)) {
				if (old.Value.PlayerId == call.Player.Id || old.Value.Expiry < call.Now) {
					linkTokens.Remove(old.Key);
				}
			}
			string token = Guid.NewGuid().ToString("N").Substring(0, 10);
			LinkToken link = new LinkToken { PlayerId = call.Player.Id, Expiry = call.Now + LINK_TOKEN_LENGTH_MS };
			linkTokens[token] = link;
			return new JsonObject { ["token"] = token, ["expiry"] = link.Expiry };
		}

		/// <summary>
		/// POST /player/account/remap {linkToken} or {moveFromAccountId, moveToAccountId}: the calling account's device
		/// identities move to the other account, so the devices' next session opens that account. A code is used once.
		/// </summary>
		[Endpoint("POST", "/player/account/remap")]
		private JsonObject RemapAccount(EndpointCall call)
		{
			string targetId;
			string token = call.Body["linkToken"]?.ToString();
			if (token != null) {
				LinkToken link;
				if (!linkTokens.TryGetValue(token, out link) || link.Expiry < call.Now) {
					return Fail(call, 404, BAD_REQUEST_DATA, "Unknown or expired link code");
				}
				targetId = link.PlayerId;
				if (targetId != call.Player.Id) {
					linkTokens.Remove(token);
				}
			} else {
				if (call.Body["moveFromAccountId"]?.ToString() != call.Player.Id) {
					return Fail(call, 400, BAD_REQUEST_DATA, "Only the calling account can be moved");
				}
				targetId = call.Body["moveToAccountId"]?.ToString();
			}
			PlayerRecord target;
			if (targetId == null || !players.TryGetValue(targetId, out target)) {
				return Fail(call, 404, BAD_REQUEST_DATA, "No account " + targetId);
			}
			if (target == call.Player) {
				return Fail(call, 400, ACCOUNT_ALREADY_LINKED, "This device is already linked to that account");
			}
			foreach (JsonNode identity in call.Player.Identities) {
				playerByIdentity[(string)identity["platform"] + ":" + (string)identity["id"]] = target.Id;
				target.Identities.Add(identity.DeepClone());
			}
			call.Player.Identities.Clear();
			return new JsonObject();
		}
	}
}
