// Game-server stand-in: the social side — guilds (members, roles, join requests, invites, block lists, bank, the units
// members give to each other's guild halls), chat rooms, each player's inbox (battle reports, system and player
// messages, realm rewards), the PvP, battlegrounds, friends and weekly tournament leaderboards ranked from the stored
// realms and battle reports, and the taunts attackers leave in the realms they beat.
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
	public partial class ServerState
	{
		// The game's guild error codes (GuildCreateRequest, GuildRequestToJoinRequest, GuildProcessJoinRequest, GuildInvite).
		public const int GUILD_NOT_FOUND = 2;
		public const int GUILD_ALREADY_IN_GUILD = 901;
		public const int GUILD_NAME_TAKEN = 902;
		public const int GUILD_NOT_PERMITTED = 903;
		public const int GUILD_REQUIREMENTS_NOT_MET = 904;
		public const int GUILD_NO_GUILD_HALL = 905;
		public const int GUILD_CLOSED = 906;
		public const int GUILD_ALREADY_REQUESTED = 907;
		public const int GUILD_WRONG_FACTION = 908;
		public const int GUILD_FULL = 909;
		// The chat server's "no access to this room" (ChatController shows access denied for 403 with it).
		public const int CHAT_ACCESS_DENIED = 601;

		private const int GUILD_MAX_SIZE = 50;
		private const int GUILD_NAME_MIN_LENGTH = 3;
		private const int CHAT_ROOM_KEEP = 100;

		private class Guild
		{
			public string Id;
			public string Name;
			public string Faction;
			public string Icon;
			public string Slogan;
			public string JoinRule;
			public int MinLevel;
			public int MinScore;
			public long Created;
			public string Room;
			public readonly Dictionary<string, long> Bank = new Dictionary<string, long>();
			public readonly List<GuildMember> Members = new List<GuildMember>();
			public readonly List<string> BlockList = new List<string>();
			// Join requests and invites waiting for an answer: id → (playerId, realmId).
			public readonly Dictionary<string, KeyValuePair<string, string>> JoinRequests = new Dictionary<string, KeyValuePair<string, string>>();
			public readonly Dictionary<string, KeyValuePair<string, string>> Invites = new Dictionary<string, KeyValuePair<string, string>>();
		}

		private class GuildMember
		{
			public string RealmId;
			public string PlayerId;
			public string Role;
			public long Join;
			// Units given to other members' guild halls, and received from them.
			public int Donated;
			public int Received;
		}

		private class InboxItem
		{
			public long Added;
			public JsonObject Data;
		}

		private readonly Dictionary<string, Guild> guilds = new Dictionary<string, Guild>();
		private readonly Dictionary<string, List<JsonObject>> chatRooms = new Dictionary<string, List<JsonObject>>();
		private readonly List<JsonObject> chatReports = new List<JsonObject>();
		// playerId → list name ("battles", "player", "rewards") → items; "msgs" (system messages) are for everyone.
		private readonly Dictionary<string, Dictionary<string, List<InboxItem>>> inboxes = new Dictionary<string, Dictionary<string, List<InboxItem>>>();
		private readonly List<InboxItem> systemMessages = new List<InboxItem>();
		// realmId → battlegrounds standing: points, attack stars, defence stars.
		private readonly Dictionary<string, int[]> bgStandings = new Dictionary<string, int[]>();
		private int socialSeq;

		private string NextId(string prefix)
		{
			return prefix + (++socialSeq).ToString("D6");
		}

		private static string Text(JsonNode node)
		{
			if (node == null) {
				return null;
			}
			return node.GetValueKind() == JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString();
		}

		private static int Number(JsonNode node, int fallback)
		{
			if (node == null) {
				return fallback;
			}
			if (node.GetValueKind() == JsonValueKind.String) {
				int parsed;
				return int.TryParse(node.GetValue<string>(), out parsed) ? parsed : fallback;
			}
			return node.GetValueKind() == JsonValueKind.Number ? (int)Long(node) : fallback;
		}

		private static long Long(JsonNode node)
		{
			if (node == null || node.GetValueKind() != JsonValueKind.Number) {
				return 0;
			}
			// Parsed numbers read as any type; numbers the server set itself only as the type they were set with.
			JsonValue value = node.AsValue();
			long whole;
			int small;
			double real;
			if (value.TryGetValue(out whole)) {
				return whole;
			}
			if (value.TryGetValue(out small)) {
				return small;
			}
			return value.TryGetValue(out real) ? (long)real : 0;
		}

		private static JsonObject Fail(EndpointCall call, int status, int code, string message)
		{
			call.FailureStatus = status;
			call.FailureCode = code;
			call.Failure = message;
			return null;
		}

		private JsonObject ActiveRealmOf(PlayerRecord player)
		{
			JsonObject realm;
			return player.ActiveRealm != null && realms.TryGetValue(player.ActiveRealm, out realm) ? realm : null;
		}

		private Guild GuildOfRealm(string realmId)
		{
			foreach (Guild guild in guilds.Values) {
				if (guild.Members.Exists(m => m.RealmId == realmId)) {
					return guild;
				}
			}
			return null;
		}

		private int RealmScore(string realmId)
		{
			JsonObject realm;
			return realms.TryGetValue(realmId, out realm) ? Number(realm["score"], 0) : 0;
		}

		private int GuildScore(Guild guild)
		{
			int score = 0;
			foreach (GuildMember member in guild.Members) {
				score += RealmScore(member.RealmId);
			}
			return score;
		}

		/// <summary>Guilds best first: by the members' summed score, then by age.</summary>
		private List<Guild> RankedGuilds()
		{
			List<Guild> ranked = new List<Guild>(guilds.Values);
			ranked.Sort((a, b) => {
				int byScore = GuildScore(b).CompareTo(GuildScore(a));
				return byScore != 0 ? byScore : a.Created.CompareTo(b.Created);
			});
			return ranked;
		}

		private JsonObject GuildJson(Guild guild, bool withMembers)
		{
			int highest = 0;
			JsonArray members = new JsonArray();
			foreach (GuildMember member in guild.Members) {
				JsonObject realm;
				realms.TryGetValue(member.RealmId, out realm);
				PlayerRecord owner;
				players.TryGetValue(member.PlayerId, out owner);
				int score = RealmScore(member.RealmId);
				highest = Math.Max(highest, score);
				JsonObject entry = new JsonObject {
					["rId"] = member.RealmId,
					["pId"] = member.PlayerId,
					["name"] = owner != null ? owner.Name : string.Empty,
					["join"] = member.Join,
					["role"] = member.Role,
					["stats"] = new JsonObject { ["score"] = score, ["lvl"] = realm != null ? Number(realm["level"], 1) : 1,
						["tuc"] = member.Donated, ["tur"] = member.Received }
				};
				if (realm != null && realm["ghd"] != null) {
					entry["ghd"] = realm["ghd"].DeepClone();
				}
				members.Add(entry);
			}
			JsonArray blockList = new JsonArray();
			foreach (string blocked in guild.BlockList) {
				blockList.Add(blocked);
			}
			JsonObject bank = new JsonObject();
			foreach (KeyValuePair<string, long> balance in guild.Bank) {
				bank[balance.Key] = balance.Value;
			}
			JsonObject data = new JsonObject {
				["id"] = guild.Id,
				["name"] = guild.Name,
				["faction"] = guild.Faction,
				["icon"] = guild.Icon,
				["slogan"] = guild.Slogan,
				["minLevel"] = guild.MinLevel,
				["minScore"] = guild.MinScore,
				["joinRule"] = guild.JoinRule,
				["rank"] = RankedGuilds().IndexOf(guild) + 1,
				["room"] = guild.Room,
				["maxSize"] = GUILD_MAX_SIZE,
				["stats"] = new JsonObject {
					["members"] = guild.Members.Count,
					["score"] = GuildScore(guild),
					["hrp"] = highest,
					["createdt"] = guild.Created
				},
				["bank"] = bank
			};
			if (withMembers) {
				data["members"] = members;
				data["blockList"] = blockList;
			}
			return data;
		}

		/// <summary>The guild of the player's active realm as the game reads it (for /player/secdata "guild"), or null.</summary>
		public JsonObject GuildOf(PlayerRecord player)
		{
			Guild guild = player.ActiveRealm == null ? null : GuildOfRealm(player.ActiveRealm);
			return guild == null ? null : GuildJson(guild, true);
		}

		/// <summary>Writes the posted editable fields (GuildData.Encode) onto the guild.</summary>
		private static void ApplyGuildFields(Guild guild, JsonObject posted)
		{
			guild.Icon = Text(posted["icon"]) ?? guild.Icon;
			guild.Slogan = Text(posted["slogan"]) ?? string.Empty;
			guild.JoinRule = Text(posted["joinRule"]) ?? guild.JoinRule;
			guild.MinLevel = Number(posted["minLevel"], guild.MinLevel);
			guild.MinScore = Number(posted["minScore"], guild.MinScore);
		}

		[Endpoint("POST", "/guild/create")]
		private JsonObject CreateGuild(EndpointCall call)
		{
			JsonObject posted = call.Body["guildData"] as JsonObject ?? new JsonObject();
			JsonObject realm = ActiveRealmOf(call.Player);
			if (realm == null) {
				return Fail(call, 400, 0, "The player has no active realm");
			}
			if (GuildOfRealm(call.Player.ActiveRealm) != null) {
				return Fail(call, 400, GUILD_ALREADY_IN_GUILD, "The realm is already in a guild");
			}
			string name = (Text(posted["name"]) ?? string.Empty).Trim();
			if (name.Length < GUILD_NAME_MIN_LENGTH) {
				return Fail(call, 400, GUILD_NOT_FOUND, "The guild name is too short");
			}
			foreach (Guild other in guilds.Values) {
				if (string.Equals(other.Name, name, StringComparison.OrdinalIgnoreCase)) {
					return Fail(call, 400, GUILD_NAME_TAKEN, "The guild name is taken: " + name);
				}
			}
			Guild guild = new Guild {
				Id = NextId("g"),
				Name = name,
				Faction = Text(realm["faction"]),
				JoinRule = "ALL_WELCOME",
				MinLevel = 1,
				Created = call.Now
			};
			guild.Room = "gld-" + guild.Id;
			ApplyGuildFields(guild, posted);
			guild.Members.Add(new GuildMember { RealmId = call.Player.ActiveRealm, PlayerId = call.Player.Id, Role = "LEADER", Join = call.Now });
			guilds[guild.Id] = guild;
			return new JsonObject { ["guild"] = GuildJson(guild, true) };
		}

		[Endpoint("POST", "/guild/update")]
		private JsonObject UpdateGuild(EndpointCall call)
		{
			JsonObject posted = call.Body["guildData"] as JsonObject ?? new JsonObject();
			Guild guild;
			GuildMember member;
			if (!FindMembership(call, Text(posted["id"]), out guild, out member)) {
				return null;
			}
			if (member.Role != "LEADER" && member.Role != "CO_LEADER") {
				return Fail(call, 400, GUILD_NOT_PERMITTED, "Only the leaders edit the guild");
			}
			ApplyGuildFields(guild, posted);
			return new JsonObject { ["guild"] = GuildJson(guild, true) };
		}

		/// <summary>
		/// GET /guild/list?start&amp;num[&amp;faction]: guilds from the 1-based rank start (within the faction asked); a
		/// start past the end gives the last page of num.
		/// </summary>
		[Endpoint("GET", "/guild/list")]
		private JsonObject ListGuilds(EndpointCall call)
		{
			int start = Math.Max(1, Number(JsonValue.Create(call.Query["start"]), 1));
			int num = Math.Max(1, Number(JsonValue.Create(call.Query["num"]), 20));
			string faction = call.Query["faction"];
			List<Guild> listed = RankedGuilds().FindAll(guild => faction == null || string.Equals(guild.Faction, faction, StringComparison.OrdinalIgnoreCase));
			if (start > listed.Count && listed.Count > 0) {
				start = (listed.Count - 1) / num * num + 1;
			}
			JsonArray results = new JsonArray();
			for (int i = start - 1; i < listed.Count && results.Count < num; i++) {
				JsonObject data = GuildJson(listed[i], false);
				data["rank"] = i + 1;
				results.Add(data);
			}
			return new JsonObject { ["results"] = results };
		}

		[Endpoint("GET", "/guild/*")]
		private JsonObject LookupGuild(EndpointCall call)
		{
			if (call.Path == "/guild/list") {
				return ListGuilds(call);
			}
			Guild guild;
			if (!guilds.TryGetValue(call.Path.Substring("/guild/".Length), out guild)) {
				return Fail(call, 404, GUILD_NOT_FOUND, "No such guild");
			}
			bool outstanding = false;
			foreach (KeyValuePair<string, string> request in guild.JoinRequests.Values) {
				outstanding |= request.Key == call.Player.Id;
			}
			return new JsonObject { ["guild"] = GuildJson(guild, true), ["joinReqOutstanding"] = outstanding };
		}

		/// <summary>
		/// A join request to an ALL_WELCOME guild waits for a leader's decision (G_JRQ in the leaders' inboxes); with the
		/// invite code of an invite to the player it joins at once.
		/// </summary>
		[Endpoint("POST", "/guild/join-request/new")]
		private JsonObject RequestToJoinGuild(EndpointCall call)
		{
			Guild guild;
			if (!guilds.TryGetValue(Text(call.Body["guildId"]) ?? string.Empty, out guild)) {
				return Fail(call, 404, GUILD_NOT_FOUND, "No such guild");
			}
			JsonObject realm = ActiveRealmOf(call.Player);
			string inviteId = Text(call.Body["inviteId"]);
			if (realm == null || GuildOfRealm(call.Player.ActiveRealm) != null) {
				return Fail(call, 400, GUILD_ALREADY_IN_GUILD, "The realm is already in a guild");
			}
			if (!string.Equals(Text(realm["faction"]), guild.Faction, StringComparison.OrdinalIgnoreCase)) {
				return Fail(call, 400, GUILD_WRONG_FACTION, "The guild is of another faction");
			}
			if (guild.Members.Count >= GUILD_MAX_SIZE) {
				return Fail(call, 400, GUILD_FULL, "The guild is full");
			}
			if (inviteId != null) {
				KeyValuePair<string, string> invite;
				if (!guild.Invites.TryGetValue(inviteId, out invite) || invite.Key != call.Player.Id) {
					return Fail(call, 404, GUILD_NOT_FOUND, "No such invite");
				}
				guild.Invites.Remove(inviteId);
				// The invite stands for the guild's acceptance: its leader's.
				AddMember(guild, call.Player, call.Player.ActiveRealm, players[guild.Members.Find(m => m.Role == "LEADER").PlayerId], call.Now);
				return new JsonObject();
			}
			if (guild.BlockList.Contains(call.Player.Id)) {
				return Fail(call, 400, GUILD_NOT_PERMITTED, "The player is blocked by the guild");
			}
			if (guild.JoinRule == "CLOSED") {
				return Fail(call, 400, GUILD_CLOSED, "The guild is closed");
			}
			if (guild.JoinRule != "ALL_WELCOME" || RealmScore(call.Player.ActiveRealm) < guild.MinScore) {
				return Fail(call, 400, GUILD_REQUIREMENTS_NOT_MET, "The guild takes no request from this realm");
			}
			foreach (KeyValuePair<string, string> pending in guild.JoinRequests.Values) {
				if (pending.Key == call.Player.Id) {
					return Fail(call, 400, GUILD_ALREADY_REQUESTED, "A request is already waiting");
				}
			}
			string requestId = NextId("jr");
			guild.JoinRequests[requestId] = new KeyValuePair<string, string>(call.Player.Id, call.Player.ActiveRealm);
			foreach (GuildMember leader in guild.Members) {
				if (leader.Role == "LEADER" || leader.Role == "CO_LEADER") {
					JsonObject message = GuildMessage(requestId, "G_JRQ", guild, call.Player, call.Now);
					message["rId"] = leader.PlayerId;
					AddInbox(leader.PlayerId, "player", message, call.Now);
				}
			}
			return new JsonObject();
		}

		[Endpoint("POST", "/guild/join-request/process")]
		private JsonObject ProcessJoinRequest(EndpointCall call)
		{
			Guild guild;
			GuildMember member;
			if (!FindMembership(call, Text(call.Body["guildId"]), out guild, out member)) {
				return null;
			}
			if (member.Role != "LEADER" && member.Role != "CO_LEADER") {
				return Fail(call, 400, GUILD_NOT_PERMITTED, "Only the leaders answer join requests");
			}
			string requestId = Text(call.Body["joinRequestId"]) ?? string.Empty;
			KeyValuePair<string, string> request;
			if (!guild.JoinRequests.TryGetValue(requestId, out request)) {
				return Fail(call, 404, GUILD_NOT_FOUND, "No such join request");
			}
			string decision = Text(call.Body["decision"]);
			PlayerRecord requester = players[request.Key];
			if (decision == "ACCEPT") {
				if (GuildOfRealm(request.Value) != null) {
					RemoveJoinRequest(guild, requestId);
					return Fail(call, 400, GUILD_ALREADY_IN_GUILD, "The realm joined another guild");
				}
				if (guild.Members.Count >= GUILD_MAX_SIZE) {
					return Fail(call, 400, GUILD_FULL, "The guild is full");
				}
				RemoveJoinRequest(guild, requestId);
				AddMember(guild, requester, request.Value, call.Player, call.Now);
			} else {
				RemoveJoinRequest(guild, requestId);
				bool block = decision == "REJECT_AND_BLOCK";
				if (block) {
					guild.BlockList.Add(requester.Id);
				}
				AddInbox(requester.Id, "player", GuildMessage(NextId("m"), block ? "G_JRRB" : "G_JRR", guild, call.Player, call.Now), call.Now);
			}
			return new JsonObject { ["inbox"] = InboxJson(call.Player) };
		}

		[Endpoint("POST", "/guild/invite/new")]
		private JsonObject InviteToGuild(EndpointCall call)
		{
			Guild guild;
			GuildMember member;
			if (!FindMembership(call, Text(call.Body["guildId"]), out guild, out member)) {
				return null;
			}
			PlayerRecord invited;
			JsonObject realm;
			string realmId = Text(call.Body["realmId"]) ?? string.Empty;
			if (!players.TryGetValue(Text(call.Body["playerId"]) ?? string.Empty, out invited) || !invited.RealmIds.Contains(realmId)
				|| !realms.TryGetValue(realmId, out realm)) {
				return Fail(call, 404, GUILD_NOT_FOUND, "No such player realm");
			}
			if (GuildOfRealm(realmId) != null) {
				return Fail(call, 400, GUILD_ALREADY_IN_GUILD, "The realm is already in a guild");
			}
			if (!string.Equals(Text(realm["faction"]), guild.Faction, StringComparison.OrdinalIgnoreCase)) {
				return Fail(call, 400, GUILD_WRONG_FACTION, "The realm is of another faction");
			}
			// A realm with a guild hall carries its guild-hall data ("ghd", kept by the server from the "ghu" level updates).
			if (realm["ghd"] == null) {
				return Fail(call, 400, GUILD_NO_GUILD_HALL, "The realm has no guild hall");
			}
			string inviteId = NextId("inv");
			guild.Invites[inviteId] = new KeyValuePair<string, string>(invited.Id, realmId);
			JsonObject message = GuildMessage(NextId("m"), "G_IRQ", guild, call.Player, call.Now);
			((JsonObject)message["attr"])["invCode"] = inviteId;
			AddInbox(invited.Id, "player", message, call.Now);
			return new JsonObject();
		}

		[Endpoint("POST", "/guild/member/leave")]
		private JsonObject LeaveGuild(EndpointCall call)
		{
			Guild guild;
			GuildMember member;
			if (!FindMembership(call, Text(call.Body["guildId"]), out guild, out member)) {
				return null;
			}
			if (member.RealmId != Text(call.Body["rId"])) {
				return Fail(call, 400, GUILD_NOT_PERMITTED, "A member leaves with their own realm");
			}
			guild.Members.Remove(member);
			DropAcceptances(member.PlayerId, guild);
			if (guild.Members.Count == 0) {
				guilds.Remove(guild.Id);
				return new JsonObject();
			}
			if (member.Role == "LEADER") {
				// The named successor, else the longest-serving co-leader, else the longest-serving member.
				string successorId = Text(call.Body["newLeaderId"]);
				GuildMember successor = guild.Members.Find(m => m.RealmId == successorId)
					?? guild.Members.Find(m => m.Role == "CO_LEADER") ?? guild.Members[0];
				successor.Role = "LEADER";
			}
			foreach (GuildMember other in guild.Members) {
				AddInbox(other.PlayerId, "player", GuildMessage(NextId("m"), "G_LV", guild, call.Player, call.Now), call.Now);
			}
			return new JsonObject();
		}

		[Endpoint("POST", "/guild/member/kick")]
		private JsonObject KickMember(EndpointCall call)
		{
			Guild guild;
			GuildMember member;
			if (!FindMembership(call, Text(call.Body["guildId"]), out guild, out member)) {
				return null;
			}
			GuildMember kicked = guild.Members.Find(m => m.RealmId == Text(call.Body["rId"]));
			if (kicked == null) {
				return Fail(call, 404, GUILD_NOT_FOUND, "No such member");
			}
			if (member.Role != "LEADER" && !(member.Role == "CO_LEADER" && kicked.Role == "MEMBER")) {
				return Fail(call, 400, GUILD_NOT_PERMITTED, "Not allowed to remove this member");
			}
			guild.Members.Remove(kicked);
			DropAcceptances(kicked.PlayerId, guild);
			AddInbox(kicked.PlayerId, "player", GuildMessage(NextId("m"), "G_KCK", guild, call.Player, call.Now), call.Now);
			return new JsonObject();
		}

		[Endpoint("POST", "/guild/member/role-change")]
		private JsonObject ChangeMemberRole(EndpointCall call)
		{
			Guild guild;
			GuildMember member;
			if (!FindMembership(call, Text(call.Body["guildId"]), out guild, out member)) {
				return null;
			}
			GuildMember changed = guild.Members.Find(m => m.RealmId == Text(call.Body["rId"]));
			string role = Text(call.Body["newRole"]);
			if (changed == null || (role != "LEADER" && role != "CO_LEADER" && role != "MEMBER")) {
				return Fail(call, 404, GUILD_NOT_FOUND, "No such member or role");
			}
			if (member.Role != "LEADER") {
				return Fail(call, 400, GUILD_NOT_PERMITTED, "Only the leader changes roles");
			}
			if (role == "LEADER") {
				// Handing over the lead makes the old leader a co-leader.
				member.Role = "CO_LEADER";
			}
			changed.Role = role;
			JsonObject message = GuildMessage(NextId("m"), "G_RCHG", guild, call.Player, call.Now);
			((JsonObject)message["attr"])["newRole"] = role;
			AddInbox(changed.PlayerId, "player", message, call.Now);
			return new JsonObject();
		}

		/// <summary>A message to the whole guild (G_MSG), or to one member when toPlayerId is set (P_MSG).</summary>
		[Endpoint("POST", "/guild/message")]
		private JsonObject SendGuildMessage(EndpointCall call)
		{
			Guild guild;
			GuildMember member;
			if (!FindMembership(call, Text(call.Body["guildId"]), out guild, out member)) {
				return null;
			}
			string to = Text(call.Body["toPlayerId"]);
			if (to != null && !guild.Members.Exists(m => m.PlayerId == to)) {
				return Fail(call, 404, GUILD_NOT_FOUND, "No such member");
			}
			foreach (GuildMember other in guild.Members) {
				if (to == null || other.PlayerId == to) {
					JsonObject message = GuildMessage(NextId("m"), to == null ? "G_MSG" : "P_MSG", guild, call.Player, call.Now);
					message["msg"] = Text(call.Body["message"]) ?? string.Empty;
					message["rId"] = other.PlayerId;
					AddInbox(other.PlayerId, "player", message, call.Now);
				}
			}
			return new JsonObject();
		}

		/// <summary>POST /guild/bank/donate {guildId, amount, currency}: a member pays into the guild's bank from their own balance.</summary>
		[Endpoint("POST", "/guild/bank/donate")]
		private JsonObject DonateToGuildBank(EndpointCall call)
		{
			Guild guild;
			GuildMember member;
			if (!FindMembership(call, Text(call.Body["guildId"]), out guild, out member)) {
				return null;
			}
			string currency = Text(call.Body["currency"]) ?? string.Empty;
			long amount = Long(call.Body["amount"]);
			int balance;
			if (amount <= 0 || !call.Player.Currency.TryGetValue(currency, out balance) || balance < amount) {
				return Fail(call, 400, 0, "Not enough " + currency + " to donate " + amount);
			}
			call.Player.Currency[currency] = balance - (int)amount;
			long banked;
			guild.Bank.TryGetValue(currency, out banked);
			guild.Bank[currency] = banked + amount;
			return new JsonObject { ["currency"] = currency, ["balance"] = balance - amount };
		}

		/// <summary>
		/// POST /guild/units/contribute {guildId, targetRealmId, units}: a member's units move into another member's guild
		/// hall; the answer is that hall.
		/// </summary>
		[Endpoint("POST", "/guild/units/contribute")]
		private JsonObject ContributeGuildUnits(EndpointCall call)
		{
			Guild guild;
			GuildMember member;
			if (!FindMembership(call, Text(call.Body["guildId"]), out guild, out member)) {
				return null;
			}
			string targetId = Text(call.Body["targetRealmId"]);
			GuildMember target = guild.Members.Find(m => m.RealmId == targetId);
			JsonObject realm;
			if (target == null || target == member || !realms.TryGetValue(targetId, out realm) || !(realm["ghd"] is JsonObject)) {
				return Fail(call, 404, GUILD_NOT_FOUND, "No guild hall of another member: " + targetId);
			}
			int given = ChangeGuildHallUnits(realm["ghd"].AsObject(), call.Body["units"] as JsonArray, 1);
			member.Donated += given;
			target.Received += given;
			return new JsonObject { ["realmId"] = targetId, ["guildHall"] = realm["ghd"].DeepClone() };
		}

		/// <summary>POST /guild/units/remove {guildId, units}: the member sends units away from their own guild hall.</summary>
		[Endpoint("POST", "/guild/units/remove")]
		private JsonObject RemoveGuildUnits(EndpointCall call)
		{
			Guild guild;
			GuildMember member;
			if (!FindMembership(call, Text(call.Body["guildId"]), out guild, out member)) {
				return null;
			}
			JsonObject realm;
			if (!realms.TryGetValue(member.RealmId, out realm) || !(realm["ghd"] is JsonObject)) {
				return Fail(call, 404, GUILD_NO_GUILD_HALL, "The realm has no guild hall");
			}
			ChangeGuildHallUnits(realm["ghd"].AsObject(), call.Body["units"] as JsonArray, -1);
			return new JsonObject { ["realmId"] = member.RealmId, ["guildHall"] = realm["ghd"].DeepClone() };
		}

		/// <summary>
		/// Adds (sign 1) or takes away (sign -1) the posted units ({templateId, quantity, level}) in a guild hall's
		/// "templateId.level:count" list; the number of units moved.
		/// </summary>
		private static int ChangeGuildHallUnits(JsonObject hall, JsonArray units, int sign)
		{
			Dictionary<string, int> counts = new Dictionary<string, int>();
			foreach (JsonNode entry in hall["u"] as JsonArray ?? new JsonArray()) {
				string[] parts = Text(entry).Split(':');
				counts[parts[0]] = int.Parse(parts[1]);
			}
			int moved = 0;
			foreach (JsonNode unit in units ?? new JsonArray()) {
				string key = Text(unit["templateId"]) + "." + Number(unit["level"], 1);
				int count;
				counts.TryGetValue(key, out count);
				int change = sign > 0 ? Number(unit["quantity"], 0) : -Math.Min(count, Number(unit["quantity"], 0));
				counts[key] = count + change;
				moved += Math.Abs(change);
			}
			JsonArray list = new JsonArray();
			foreach (KeyValuePair<string, int> count in counts) {
				if (count.Value > 0) {
					list.Add(count.Key + ":" + count.Value);
				}
			}
			hall["u"] = list;
			return moved;
		}

		/// <summary>
		/// The guild hall of a realm the client posts to /realm/update is the server's ("ghd": level and the units members
		/// gave): kept from the stored realm, made when the client reports a guild hall level ("ghu") for the first
		/// time, and raised to the level reported.
		/// </summary>
		public JsonObject WithGuildHall(JsonObject posted, JsonNode levelUpdate)
		{
			JsonObject stored;
			if (posted == null || !realms.TryGetValue(Text(posted["id"]) ?? string.Empty, out stored)) {
				return posted;
			}
			JsonObject hall = stored["ghd"]?.DeepClone() as JsonObject;
			int level = Number(levelUpdate, 0);
			if (hall == null && level > 0) {
				hall = new JsonObject { ["u"] = new JsonArray() };
			}
			if (hall != null) {
				hall["l"] = Math.Max(level, Number(hall["l"], 1));
				posted["ghd"] = hall;
			} else {
				posted.Remove("ghd");
			}
			return posted;
		}

		private bool FindMembership(EndpointCall call, string guildId, out Guild guild, out GuildMember member)
		{
			member = null;
			if (!guilds.TryGetValue(guildId ?? string.Empty, out guild)) {
				Fail(call, 404, GUILD_NOT_FOUND, "No such guild");
				return false;
			}
			member = guild.Members.Find(m => m.PlayerId == call.Player.Id);
			if (member == null) {
				Fail(call, 400, GUILD_NOT_PERMITTED, "Not a member of the guild");
				return false;
			}
			return true;
		}

		/// <summary>
		/// The realm joins; the player learns it from a G_JRA in the inbox, sent by the member who accepted, the guild chat
		/// from the game's notice.
		/// </summary>
		private void AddMember(Guild guild, PlayerRecord player, string realmId, PlayerRecord acceptedBy, long now)
		{
			guild.Members.Add(new GuildMember { RealmId = realmId, PlayerId = player.Id, Role = "MEMBER", Join = now });
			AddInbox(player.Id, "player", GuildMessage(NextId("m"), "G_JRA", guild, acceptedBy, now), now);
		}

		/// <summary>
		/// Once a member is out, the G_JRA of that guild goes from their inbox: the game takes any G_JRA it finds while
		/// out of a guild as its membership (PlayerDataManager.UpdateGuild).
		/// </summary>
		private void DropAcceptances(string playerId, Guild guild)
		{
			Dictionary<string, List<InboxItem>> inbox;
			List<InboxItem> items;
			if (inboxes.TryGetValue(playerId, out inbox) && inbox.TryGetValue("player", out items)) {
				items.RemoveAll(item => Text(item.Data["type"]) == "G_JRA" && Text(item.Data["gId"]) == guild.Id);
			}
		}

		private void RemoveJoinRequest(Guild guild, string requestId)
		{
			guild.JoinRequests.Remove(requestId);
			foreach (Dictionary<string, List<InboxItem>> inbox in inboxes.Values) {
				List<InboxItem> items;
				if (inbox.TryGetValue("player", out items)) {
					items.RemoveAll(item => Text(item.Data["id"]) == requestId);
				}
			}
		}

		/// <summary>A player inbox message about a guild (PlayerInboxMessage's keys), sent by the given player.</summary>
		private static JsonObject GuildMessage(string id, string type, Guild guild, PlayerRecord sender, long now)
		{
			return new JsonObject {
				["id"] = id,
				["type"] = type,
				["time"] = now,
				["sId"] = sender.Id,
				["sNm"] = sender.Name,
				["gId"] = guild.Id,
				["gNm"] = guild.Name,
				["iconId"] = guild.Icon,
				["attr"] = new JsonObject { ["gRoom"] = guild.Room }
			};
		}

		// ---------------------------------------------------------------------------------------------------------
		// Chat: rooms "global", "gld-<guild id>" (members only) and "bg-<faction>" (players of that battlegrounds faction, and
		// players not in the battlegrounds whose active realm is of that faction).

		private bool MayUseRoom(PlayerRecord player, string room)
		{
			if (room == "global") {
				return true;
			}
			if (room.StartsWith("gld-", StringComparison.Ordinal)) {
				Guild guild;
				return guilds.TryGetValue(room.Substring(4), out guild) && guild.Members.Exists(m => m.PlayerId == player.Id);
			}
			if (room.StartsWith("bg-", StringComparison.Ordinal)) {
				BgPlayer bg;
				string faction = bgPlayers.TryGetValue(player.Id, out bg) ? bg.Faction : Text(ActiveRealmOf(player)?["faction"]);
				return string.Equals(faction, room.Substring(3), StringComparison.OrdinalIgnoreCase);
			}
			return false;
		}

		/// <summary>POST /chat/messages {room, since, count, text?, attrs?}: posts the text, then answers the room's newer messages.</summary>
		[Endpoint("POST", "/chat/messages")]
		private JsonObject ChatMessages(EndpointCall call)
		{
			string room = Text(call.Body["room"]) ?? string.Empty;
			if (!MayUseRoom(call.Player, room)) {
				return Fail(call, 403, CHAT_ACCESS_DENIED, "No access to chat room " + room);
			}
			List<JsonObject> messages;
			if (!chatRooms.TryGetValue(room, out messages)) {
				messages = new List<JsonObject>();
				chatRooms[room] = messages;
			}
			string text = Text(call.Body["text"]);
			if (!string.IsNullOrEmpty(text)) {
				JsonObject realm = ActiveRealmOf(call.Player);
				Guild guild = call.Player.ActiveRealm == null ? null : GuildOfRealm(call.Player.ActiveRealm);
				// Times rise strictly within a room, so "newer than since" never loses a message of the same millisecond.
				long ts = messages.Count > 0 ? Math.Max(call.Now, Long(messages[messages.Count - 1]["ts"]) + 1) : call.Now;
				JsonObject message = new JsonObject {
					["id"] = NextId("c"),
					["senderId"] = call.Player.Id,
					["senderName"] = call.Player.Name,
					["realmId"] = call.Player.ActiveRealm,
					["level"] = realm != null ? Number(realm["level"], 1) : 1,
					["score"] = realm != null ? Number(realm["score"], 0) : 0,
					["guild"] = guild != null ? guild.Name : string.Empty,
					["text"] = text,
					["ts"] = ts
				};
				if (call.Body["attrs"] is JsonObject attrs) {
					message["attrs"] = attrs.DeepClone();
				}
				messages.Add(message);
				if (messages.Count > CHAT_ROOM_KEEP) {
					messages.RemoveAt(0);
				}
			}
			long since = Long(call.Body["since"]);
			int count = Number(call.Body["count"], 20);
			JsonArray newer = new JsonArray();
			int first = messages.FindIndex(m => Long(m["ts"]) > since);
			if (first >= 0) {
				for (int i = Math.Max(first, messages.Count - count); i < messages.Count; i++) {
					newer.Add(messages[i].DeepClone());
				}
			}
			return new JsonObject { ["room"] = room, ["messages"] = newer };
		}

		/// <summary>GET /chat/status?since&amp;rooms=a,b: how many messages each room got after since.</summary>
		[Endpoint("GET", "/chat/status")]
		private JsonObject ChatStatus(EndpointCall call)
		{
			long since;
			long.TryParse(call.Query["since"], out since);
			JsonObject counts = new JsonObject();
			foreach (string room in (call.Query["rooms"] ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries)) {
				List<JsonObject> messages;
				int count = 0;
				if (MayUseRoom(call.Player, room) && chatRooms.TryGetValue(room, out messages)) {
					count = messages.FindAll(m => Long(m["ts"]) > since).Count;
				}
				counts[room] = count;
			}
			return new JsonObject { ["rooms"] = counts };
		}

		/// <summary>POST /chat/report {room, messageId, reason}: the report is kept for the moderators.</summary>
		[Endpoint("POST", "/chat/report")]
		private JsonObject ChatReport(EndpointCall call)
		{
			string room = Text(call.Body["room"]) ?? string.Empty;
			string messageId = Text(call.Body["messageId"]);
			List<JsonObject> messages;
			if (!MayUseRoom(call.Player, room)) {
				return Fail(call, 403, CHAT_ACCESS_DENIED, "No access to chat room " + room);
			}
			JsonObject reported = chatRooms.TryGetValue(room, out messages) ? messages.Find(m => Text(m["id"]) == messageId) : null;
			if (reported == null) {
				return Fail(call, 404, 0, "No such message in " + room);
			}
			chatReports.Add(new JsonObject {
				["reporter"] = call.Player.Id,
				["room"] = room,
				["reason"] = Text(call.Body["reason"]),
				["message"] = reported.DeepClone(),
				["time"] = call.Now
			});
			return new JsonObject();
		}

		/// <summary>The chat reports received so far, oldest first.</summary>
		public IList<JsonObject> ChatReports
		{
			get { return chatReports.ConvertAll(report => (JsonObject)report.DeepClone()); }
		}

		// ---------------------------------------------------------------------------------------------------------
		// Inbox

		/// <summary>Files an item in a player's inbox list ("battles", "player" or "rewards"), as of now.</summary>
		public void AddInbox(string playerId, string list, JsonObject item, long now)
		{
			Dictionary<string, List<InboxItem>> inbox;
			if (!inboxes.TryGetValue(playerId, out inbox)) {
				inbox = new Dictionary<string, List<InboxItem>>();
				inboxes[playerId] = inbox;
			}
			List<InboxItem> items;
			if (!inbox.TryGetValue(list, out items)) {
				items = new List<InboxItem>();
				inbox[list] = items;
			}
			items.Add(new InboxItem { Added = now, Data = (JsonObject)item.DeepClone() });
		}

		/// <summary>A system message for every player ("msg" by language code), shown from start to end (-1: no end).</summary>
		public string AddSystemMessage(JsonObject textByLanguage, long start, long end)
		{
			string id = NextId("sys");
			systemMessages.Add(new InboxItem {
				Added = start,
				Data = new JsonObject { ["id"] = id, ["type"] = "MSG", ["msg"] = textByLanguage.DeepClone(), ["start"] = start, ["end"] = end }
			});
			return id;
		}

		/// <summary>A reward for one of the player's realms; "rewards" are GameReward entries ({type, qty, ...}).</summary>
		public string AddRealmReward(string playerId, string realmId, string source, JsonArray rewards, long now)
		{
			string id = NextId("rw");
			AddInbox(playerId, "rewards", new JsonObject {
				["id"] = id, ["prid"] = realmId, ["source"] = source, ["time"] = now, ["sts"] = "AVAILABLE", ["rewards"] = rewards.DeepClone()
			}, now);
			return id;
		}

		/// <summary>The player's whole inbox, and (newest) when its last item came.</summary>
		private JsonObject InboxJson(PlayerRecord player, out long newest)
		{
			newest = 0;
			JsonObject inbox = new JsonObject { ["battles"] = new JsonArray(), ["msgs"] = new JsonArray(), ["rewards"] = new JsonArray(), ["player"] = new JsonArray() };
			foreach (InboxItem item in systemMessages) {
				inbox["msgs"].AsArray().Add(item.Data.DeepClone());
				newest = Math.Max(newest, item.Added);
			}
			Dictionary<string, List<InboxItem>> own;
			if (inboxes.TryGetValue(player.Id, out own)) {
				// Newest first: the game reads a G_KCK only as the newest player message.
				foreach (KeyValuePair<string, List<InboxItem>> list in own) {
					for (int i = list.Value.Count - 1; i >= 0; i--) {
						inbox[list.Key].AsArray().Add(list.Value[i].Data.DeepClone());
						newest = Math.Max(newest, list.Value[i].Added);
					}
				}
			}
			return inbox;
		}

		private JsonObject InboxJson(PlayerRecord player)
		{
			long newest;
			return InboxJson(player, out newest);
		}

		/// <summary>
		/// GET /inbox/query/&lt;since server ms&gt;: the whole inbox (which the game takes in place of its own) when
		/// something arrived after since (0: always); nothing when not.
		/// </summary>
		[Endpoint("GET", "/inbox/query/*")]
		private JsonObject QueryInbox(EndpointCall call)
		{
			long since;
			long newest;
			long.TryParse(call.Path.Substring("/inbox/query/".Length), out since);
			JsonObject inbox = InboxJson(call.Player, out newest);
			return since > 0 && newest <= since ? new JsonObject() : new JsonObject { ["inbox"] = inbox };
		}

		[Endpoint("POST", "/inbox/delete-message")]
		private JsonObject DeleteInboxMessage(EndpointCall call)
		{
			string id = Text(call.Body["msgId"]);
			Dictionary<string, List<InboxItem>> own;
			List<InboxItem> items;
			if (id == null || !inboxes.TryGetValue(call.Player.Id, out own) || !own.TryGetValue("player", out items)
				|| items.RemoveAll(item => Text(item.Data["id"]) == id) == 0) {
				return Fail(call, 404, 0, "No such message");
			}
			return new JsonObject { ["inbox"] = InboxJson(call.Player) };
		}

		/// <summary>
		/// POST /realm/reward/claim {realmId, rewardId}: crystals go to the account, buildings to the realm's inventory (which
		/// the answer carries); the reward becomes CLAIMED.
		/// </summary>
		[Endpoint("POST", "/realm/reward/claim")]
		private JsonObject ClaimRealmReward(EndpointCall call)
		{
			string rewardId = Text(call.Body["rewardId"]);
			Dictionary<string, List<InboxItem>> own;
			List<InboxItem> items;
			InboxItem found = null;
			if (inboxes.TryGetValue(call.Player.Id, out own) && own.TryGetValue("rewards", out items)) {
				found = items.Find(item => Text(item.Data["id"]) == rewardId && Text(item.Data["prid"]) == Text(call.Body["realmId"]));
			}
			if (found == null) {
				return Fail(call, 404, 0, "No such reward for the realm");
			}
			if (Text(found.Data["sts"]) == "CLAIMED") {
				return Fail(call, 400, 0, "The reward is already claimed");
			}
			string realmId = Text(found.Data["prid"]);
			int crystals;
			call.Player.Currency.TryGetValue("CRYSTAL", out crystals);
			foreach (JsonNode reward in found.Data["rewards"].AsArray()) {
				if (Text(reward["type"]) == "CRYSTALS") {
					crystals += Number(reward["qty"], 0);
				} else if (Text(reward["type"]) == "BUILDING") {
					AddInventoryItem(realmId, Text(reward["tId"]), Number(reward["lvl"], 1), Number(reward["qty"], 1));
				}
			}
			call.Player.Currency["CRYSTAL"] = crystals;
			found.Data["sts"] = "CLAIMED";
			found.Data["ctime"] = call.Now;
			return new JsonObject { ["currency"] = "CRYSTAL", ["balance"] = crystals, ["inventory"] = RealmInventory(realmId) };
		}

		// ---------------------------------------------------------------------------------------------------------
		// Leaderboards

		/// <summary>A realm's battlegrounds result adds to its standing (points and the stars won and lost).</summary>
		public void RecordBattlegroundsResult(string realmId, int points, int attackStars, int defenseStars)
		{
			int[] standing;
			if (!bgStandings.TryGetValue(realmId, out standing)) {
				standing = new int[3];
				bgStandings[realmId] = standing;
			}
			standing[0] += points;
			standing[1] += attackStars;
			standing[2] += defenseStars;
		}

		/// <summary>
		/// One page of a ranking: from the asked 1-based start, from the last page (a start past the end), or — without
		/// a start — the page around the asking realm.
		/// </summary>
		private static JsonObject LeaderboardPage(List<JsonObject> ranked, string ownRealmId, EndpointCall call)
		{
			int num = Math.Max(1, Number(JsonValue.Create(call.Query["num"]), 20));
			int start = Number(JsonValue.Create(call.Query["start"]), 0);
			if (start <= 0) {
				int own = ranked.FindIndex(entry => Text(entry["realmId"]) == ownRealmId);
				start = Math.Max(1, own + 1 - num / 2);
			}
			if (start > ranked.Count) {
				start = Math.Max(1, ranked.Count - num + 1);
			}
			JsonArray scores = new JsonArray();
			for (int i = start - 1; i < ranked.Count && scores.Count < num; i++) {
				ranked[i]["rank"] = i + 1;
				scores.Add(ranked[i]);
			}
			return new JsonObject { ["startRank"] = start, ["endRank"] = start + scores.Count - 1, ["pageSize"] = num, ["scores"] = scores };
		}

		private JsonObject LeaderboardEntry(string realmId, JsonObject realm, long now)
		{
			PlayerRecord owner;
			players.TryGetValue(Text(realm["playerId"]) ?? string.Empty, out owner);
			Guild guild = GuildOfRealm(realmId);
			long shield = Long(realm["shieldExpiry"]);
			long lockExpiry = Long(realm["lockExpiry"]);
			return new JsonObject {
				["realmId"] = realmId,
				["playerId"] = owner != null ? owner.Id : Text(realm["playerId"]),
				["playerName"] = owner != null ? owner.Name : Text(realm["pName"]) ?? string.Empty,
				["score"] = Number(realm["score"], 0),
				["lvl"] = Number(realm["level"], 1),
				["faction"] = Text(realm["faction"]),
				["nationality"] = "--",
				["gn"] = guild != null ? guild.Name : null,
				["gi"] = guild != null ? guild.Icon : null,
				["lockInfo"] = lockExpiry + "|" + lockExpiry + "|" + shield + "|0"
			};
		}

		/// <summary>GET /leaderboard//realm/&lt;realmId&gt;?homeNation[&amp;num][&amp;start][&amp;faction]: realms by score.</summary>
		[Endpoint("GET", "/leaderboard//realm/*")]
		private JsonObject RealmLeaderboard(EndpointCall call)
		{
			string ownRealmId = Uri.UnescapeDataString(call.Path.Substring("/leaderboard//realm/".Length));
			string faction = call.Query["faction"];
			List<JsonObject> ranked = new List<JsonObject>();
			foreach (KeyValuePair<string, JsonObject> realm in realms) {
				if (faction == null || string.Equals(Text(realm.Value["faction"]), faction, StringComparison.OrdinalIgnoreCase)) {
					ranked.Add(LeaderboardEntry(realm.Key, realm.Value, call.Now));
				}
			}
			ranked.Sort((a, b) => {
				int byScore = b["score"].GetValue<int>().CompareTo(a["score"].GetValue<int>());
				return byScore != 0 ? byScore : string.CompareOrdinal(Text(a["realmId"]), Text(b["realmId"]));
			});
			return LeaderboardPage(ranked, ownRealmId, call);
		}

		/// <summary>GET /leaderboard/bg-stars/&lt;realmId&gt;?homeNation[&amp;num][&amp;start][&amp;faction]: battlegrounds realms by stars.</summary>
		[Endpoint("GET", "/leaderboard/bg-stars/*")]
		private JsonObject BattlegroundsLeaderboard(EndpointCall call)
		{
			string ownRealmId = Uri.UnescapeDataString(call.Path.Substring("/leaderboard/bg-stars/".Length));
			string faction = call.Query["faction"];
			List<JsonObject> ranked = new List<JsonObject>();
			foreach (KeyValuePair<string, int[]> standing in bgStandings) {
				JsonObject realm;
				if (!realms.TryGetValue(standing.Key, out realm)
					|| (faction != null && !string.Equals(Text(realm["faction"]), faction, StringComparison.OrdinalIgnoreCase))) {
					continue;
				}
				JsonObject entry = LeaderboardEntry(standing.Key, realm, call.Now);
				entry.Remove("lockInfo");
				entry["bgp"] = standing.Value[0];
				entry["bas"] = standing.Value[1];
				entry["bds"] = standing.Value[2];
				entry["score"] = standing.Value[1] + standing.Value[2];
				ranked.Add(entry);
			}
			ranked.Sort((a, b) => {
				int byStars = b["score"].GetValue<int>().CompareTo(a["score"].GetValue<int>());
				return byStars != 0 ? byStars : b["bgp"].GetValue<int>().CompareTo(a["bgp"].GetValue<int>());
			});
			return LeaderboardPage(ranked, ownRealmId, call);
		}

		/// <summary>
		/// GET /leaderboard//friends: the player's friends' realms by score, with their own; the stand-in knows no friends
		/// (no social network signs in), so the player's realms.
		/// </summary>
		[Endpoint("GET", "/leaderboard//friends")]
		private JsonObject FriendsLeaderboard(EndpointCall call)
		{
			List<JsonObject> ranked = new List<JsonObject>();
			foreach (KeyValuePair<string, JsonObject> realm in realms) {
				if (call.Player.RealmIds.Contains(realm.Key)) {
					ranked.Add(LeaderboardEntry(realm.Key, realm.Value, call.Now));
				}
			}
			ranked.Sort((a, b) => b["score"].GetValue<int>().CompareTo(a["score"].GetValue<int>()));
			return LeaderboardPage(ranked, call.Player.ActiveRealm, call);
		}

		// ---------------------------------------------------------------------------------------------------------
		// Weekly tournaments: each runs from Monday 00:00 UTC for a week, entries closing a day before the end. Every realm
		// takes part; its standing counts the stars of its PvP battles that week, read from the battle reports filed for
		// it: the stars it won attacking ("was") and the stars it kept defending ("wds").

		private const long WEEK_MS = 7L * 24 * 3600 * 1000;
		private const long TOURNAMENT_CUTOFF_MS = 24L * 3600 * 1000;
		// 1970-01-05, the first Monday of the Unix epoch.
		private const long FIRST_MONDAY_MS = 4L * 24 * 3600 * 1000;

		private static long WeekStart(long now)
		{
			return now - (now - FIRST_MONDAY_MS) % WEEK_MS;
		}

		private static string TournamentId(long weekStart)
		{
			return "weekly-" + DateTimeOffset.FromUnixTimeMilliseconds(weekStart).ToString("yyyy-MM-dd");
		}

		/// <summary>A week's tournament (TournamentInstance's keys): times, scoring by stars and the prizes by rank.</summary>
		private static JsonObject TournamentJson(long weekStart, long now)
		{
			JsonArray tiers = new JsonArray();
			foreach (string[] tier in new[] { new[] { "1", "500" }, new[] { "2-3", "250" }, new[] { "4-10", "100" } }) {
				tiers.Add(new JsonObject { ["p"] = tier[0], ["r"] = new JsonArray { new JsonObject { ["type"] = "CRYSTALS", ["qty"] = int.Parse(tier[1]) } } });
			}
			return new JsonObject {
				["id"] = TournamentId(weekStart),
				["t"] = "WEEKLY",
				["s"] = now >= weekStart + WEEK_MS ? "COMPLETE" : "ACTIVE",
				["start"] = weekStart,
				["cut"] = weekStart + WEEK_MS - TOURNAMENT_CUTOFF_MS,
				["end"] = weekStart + WEEK_MS,
				["v"] = "1",
				["enabled"] = true,
				["rR"] = new JsonObject { ["t"] = tiers },
				["sR"] = new JsonObject { ["scoreType"] = "STARS", ["triggers"] = new JsonArray { "PVP_BATTLES" } }
			};
		}

		/// <summary>A realm's week from its battle reports: attack stars, defence stars kept, wins and losses.</summary>
		private int[] TournamentStanding(string realmId, long weekStart)
		{
			int[] standing = new int[4];
			foreach (Dictionary<string, List<InboxItem>> inbox in inboxes.Values) {
				List<InboxItem> reports;
				if (!inbox.TryGetValue("battles", out reports)) {
					continue;
				}
				foreach (InboxItem report in reports) {
					JsonObject data = report.Data;
					long time = Long(data["time"]);
					if (Text(data["prid"]) != realmId || time < weekStart || time >= weekStart + WEEK_MS) {
						continue;
					}
					int stars = Number(data["stars"], 0);
					bool attack = Text(data["type"]) == "ATT";
					standing[attack ? 0 : 1] += attack ? stars : 3 - stars;
					standing[(attack ? stars > 0 : stars == 0) ? 2 : 3]++;
				}
			}
			return standing;
		}

		/// <summary>The week's standings of every realm, best first: stars won and kept, then score.</summary>
		private List<JsonObject> TournamentRanking(long weekStart, long now)
		{
			List<JsonObject> ranked = new List<JsonObject>();
			foreach (KeyValuePair<string, JsonObject> realm in realms) {
				int[] standing = TournamentStanding(realm.Key, weekStart);
				JsonObject entry = LeaderboardEntry(realm.Key, realm.Value, now);
				entry["was"] = standing[0];
				entry["wds"] = standing[1];
				entry["tpts"] = standing[0] + standing[1];
				ranked.Add(entry);
			}
			ranked.Sort((a, b) => {
				int byStars = b["tpts"].GetValue<int>().CompareTo(a["tpts"].GetValue<int>());
				return byStars != 0 ? byStars : b["score"].GetValue<int>().CompareTo(a["score"].GetValue<int>());
			});
			return ranked;
		}

		/// <summary>
		/// The tournaments as the game reads them (TournamentsData): last week's, this week's and next week's, and the
		/// realm's standing in this week's.
		/// </summary>
		public JsonObject TournamentsOf(string realmId, long now)
		{
			long week = WeekStart(now);
			JsonObject tournaments = new JsonObject {
				["week"] = new JsonObject {
					["prev"] = TournamentJson(week - WEEK_MS, now),
					["curr"] = TournamentJson(week, now),
					["next"] = TournamentJson(week + WEEK_MS, now)
				},
				["r"] = new JsonArray()
			};
			JsonObject realm;
			if (realmId != null && realms.TryGetValue(realmId, out realm)) {
				int[] standing = TournamentStanding(realmId, week);
				int rank = TournamentRanking(week, now).FindIndex(entry => Text(entry["realmId"]) == realmId) + 1;
				tournaments["r"].AsArray().Add(new JsonObject {
					["id"] = TournamentId(week),
					["bucket"] = Text(realm["faction"]),
					["join"] = Math.Max(week, Long(realm["createDt"])),
					["stats"] = new JsonObject { ["w"] = standing[2], ["l"] = standing[3], ["r"] = rank }
				});
			}
			return tournaments;
		}

		/// <summary>GET /tournaments/status: the tournaments of the player's active realm as "td".</summary>
		[Endpoint("GET", "/tournaments/status")]
		private JsonObject TournamentStatus(EndpointCall call)
		{
			return new JsonObject { ["td"] = TournamentsOf(call.Player.ActiveRealm, call.Now) };
		}

		/// <summary>GET /leaderboard//tournament/&lt;realmId&gt;?instance=&lt;id&gt;[&amp;num][&amp;start]: a week's standings.</summary>
		[Endpoint("GET", "/leaderboard//tournament/*")]
		private JsonObject TournamentLeaderboard(EndpointCall call)
		{
			string ownRealmId = Uri.UnescapeDataString(call.Path.Substring("/leaderboard//tournament/".Length));
			long week = WeekStart(call.Now);
			for (int back = 0; back < 2 && TournamentId(week) != call.Query["instance"]; back++) {
				week -= WEEK_MS;
			}
			if (TournamentId(week) != call.Query["instance"]) {
				return Fail(call, 404, 0, "No such tournament: " + call.Query["instance"]);
			}
			return LeaderboardPage(TournamentRanking(week, call.Now), ownRealmId, call);
		}

		// ---------------------------------------------------------------------------------------------------------
		// Taunts

		/// <summary>
		/// The taunt an attacker left after the battle (a taunt building with its message in its attributes) goes into
		/// the defender's realm: it replaces the building with its id, or is added with a new id.
		/// </summary>
		private void LeaveTaunt(string defenderRealmId, JsonObject taunt)
		{
			JsonObject realm;
			if (taunt == null || defenderRealmId == null || !realms.TryGetValue(defenderRealmId, out realm)) {
				return;
			}
			JsonArray buildings = realm["buildings"] as JsonArray ?? new JsonArray();
			string id = Text(taunt["id"]);
			int highest = 0;
			foreach (JsonNode building in buildings) {
				int number;
				if (int.TryParse(Text(building["id"]), out number)) {
					highest = Math.Max(highest, number);
				}
			}
			foreach (JsonNode unit in realm["units"] as JsonArray ?? new JsonArray()) {
				int number;
				if (int.TryParse(Text(unit["id"]), out number)) {
					highest = Math.Max(highest, number);
				}
			}
			JsonNode old = null;
			foreach (JsonNode building in buildings) {
				if (!string.IsNullOrEmpty(id) && Text(building["id"]) == id) {
					old = building;
				}
			}
			if (old != null) {
				buildings.Remove(old);
			} else {
				taunt["id"] = (highest + 1).ToString();
			}
			buildings.Add(taunt.DeepClone());
			realm["buildings"] = buildings;
		}
	}
}
