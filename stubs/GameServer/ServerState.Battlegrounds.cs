// Game-server stand-in: the battlegrounds world (hex map, factions, combat and voting instances, each player's
// battlegrounds realm, faction, votes, difficulty and battles) and the endpoints that join, switch, vote, start a combat,
// report its result (/battlegrounds/battle/end, or /pvp/end of a battlegrounds battle) and claim a resolved combat's reward;
// the season's event (an orc invasion) and its leaderboard.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
	public partial class ServerState
	{
		// The game's error codes: a combat or voting instance that is no longer open, and a boost the player can't pay.
		public const int BG_INVALID_BATTLE = 150;
		public const int BG_INSUFFICIENT_CRYSTAL_BOOST = 151;
		public const int BG_VOTING_NOT_VALID = 701;

		private const int BG_RULES_VERSION = 1;
		private const int BG_ADJACENT_SUPPORT_MOD = 5;
		private const int BG_SWITCH_CRYSTAL_COST = 50;
		private const int BG_BOOST_CRYSTAL_COST = 10;
		private const int BG_BOOST_POINT_MULTIPLIER = 2;
		private const long BG_SLOT_LENGTH_MS = 4L * 60L * 60L * 1000L;
		private const long BG_EVENT_LENGTH_MS = 7L * 24L * 60L * 60L * 1000L;
		private static readonly string[] BgFactions = { "DWARVES", "HUMANS", "TEGU" };

		// Columns left to right, rows top to bottom: terrain, owner, special (BattlegroundsTileInstance's 4-letter code).
		private static readonly string[] BgMapRows = {
			"pdD1" + "fd__" + "ph__" + "ph__" + "mhH1" + "w___",
			"fd__" + "md__" + "po__" + "sh__" + "fh__" + "i___",
			"pd__" + "sd__" + "uoSG" + "pt__" + "ft__" + "w___",
			"w___" + "ft__" + "pt__" + "mtT1" + "pt__" + "i___"
		};
		// Region and zone letters per tile (the rules' regionMapInfo), same layout as the map.
		private static readonly string[] BgRegionRows = {
			"IN" + "IN" + "VN" + "VN" + "FN" + "FN",
			"IW" + "IW" + "MC" + "VE" + "FE" + "FE",
			"BW" + "BW" + "MC" + "UE" + "UE" + "UE",
			"BS" + "AS" + "AS" + "OS" + "OS" + "DS"
		};

		private class BgPlayer
		{
			public string RealmId;
			public string Faction;
			public string Difficulty = "EASY";
			public int Switches;
			// A boost bought at a match: its battle's points count BG_BOOST_POINT_MULTIPLIER times (the battle's end
			// says nothing of it, and a next opponent's match buys none and keeps it, as the game keeps its own flag).
			public bool Boosted;
			public readonly JsonArray Votes = new JsonArray();
			public readonly JsonArray Battles = new JsonArray();
		}

		private readonly Dictionary<string, BgPlayer> bgPlayers = new Dictionary<string, BgPlayer>();
		private string[] bgTiles;
		private int bgWidth;
		private int bgHeight;
		private int bgSeq;
		private JsonObject bgEvent;

		/// <summary>The world as the server holds it now: the map string (2 digits width, 2 height, 4 letters a tile).</summary>
		public string BattlegroundsMap
		{
			get {
				OpenBattlegrounds(NowMs());
				StringBuilder map = new StringBuilder(bgWidth.ToString("00") + bgHeight.ToString("00"));
				foreach (string tile in bgTiles) {
					map.Append(tile);
				}
				return map.ToString();
			}
		}

		/// <summary>
		/// The parts of GET /battlegrounds/world that BattlegroundsWorld leaves out: the map, the rules and the player's
		/// own battles and votes (type=all), with the combat and voting lists as they are now.
		/// </summary>
		public void AddBattlegroundsWorld(PlayerRecord player, string type, JsonObject answer)
		{
			OpenBattlegrounds(NowMs());
			ResolveBattlegrounds(NowMs());
			JsonObject world = (JsonObject)answer["battlegrounds"];
			world["combatInstances"] = bgCombat.DeepClone();
			world["votingInstances"] = bgVoting.DeepClone();
			answer["event"] = BattlegroundsEvent(player);
			if (type == "all") {
				world["map"] = BattlegroundsMap;
				world["factions"] = bgFactions.DeepClone();
				answer["rules"] = BattlegroundsRules();
				BgPlayer bg;
				bgPlayers.TryGetValue(player.Id, out bg);
				answer["playerData"] = new JsonObject {
					["battles"] = bg == null ? new JsonArray() : bg.Battles.DeepClone(), ["votes"] = bg == null ? new JsonArray() : bg.Votes.DeepClone()
				};
			}
		}

		/// <summary>The player's battlegrounds fields as the account carries them: realm, faction and difficulty in prefs, counters in stats.</summary>
		public void AddBattlegroundsAccount(PlayerRecord player, JsonObject account)
		{
			BgPlayer bg;
			if (bgPlayers.TryGetValue(player.Id, out bg)) {
				JsonObject prefs = (JsonObject)account["prefs"];
				prefs["bg.rId"] = bg.RealmId;
				prefs["bg.faction"] = bg.Faction;
				prefs["bg.diff"] = bg.Difficulty;
				JsonObject stats = (JsonObject)account["stats"];
				stats["bg.switch"] = bg.Switches;
			}
		}

		/// <summary>POST /battlegrounds/join {realmId, faction}: the player's first battlegrounds realm; a switch costs crystals.</summary>
		[Endpoint("POST", "/battlegrounds/join")]
		private JsonObject JoinBattlegrounds(EndpointCall call)
		{
			string realmId = (string)call.Body["realmId"];
			string faction = FactionName(call.Body["faction"]);
			if (bgPlayers.ContainsKey(call.Player.Id)) {
				call.Failure = "Already in the battlegrounds; switch instead";
				return null;
			}
			if (!CanPlayBattlegrounds(call, realmId, faction)) {
				return null;
			}
			bgPlayers[call.Player.Id] = new BgPlayer { RealmId = realmId, Faction = faction };
			return new JsonObject();
		}

		/// <summary>
		/// Votes a battlegrounds battle earns its attacker (the battle end's votesEarned); returns the new balance, the
		/// battle end's voteBalance.
		/// </summary>
		public int AwardBattlegroundsVotes(string playerId, int votes)
		{
			Dictionary<string, int> currency = players[playerId].Currency;
			int balance;
			currency.TryGetValue("BG_VOTES", out balance);
			currency["BG_VOTES"] = balance + votes;
			return balance + votes;
		}

		/// <summary>POST /battlegrounds/switch {realmId, faction}: another realm (and its faction) for crystals.</summary>
		[Endpoint("POST", "/battlegrounds/switch")]
		private JsonObject SwitchBattlegroundsRealm(EndpointCall call)
		{
			string realmId = (string)call.Body["realmId"];
			string faction = FactionName(call.Body["faction"]);
			BgPlayer bg;
			if (!bgPlayers.TryGetValue(call.Player.Id, out bg)) {
				call.Failure = "Not in the battlegrounds; join first";
				return null;
			}
			if (!CanPlayBattlegrounds(call, realmId, faction)) {
				return null;
			}
			int crystals;
			call.Player.Currency.TryGetValue("CRYSTAL", out crystals);
			if (crystals < BG_SWITCH_CRYSTAL_COST) {
				call.Failure = "Not enough crystals";
				return null;
			}
			call.Player.Currency["CRYSTAL"] = crystals - BG_SWITCH_CRYSTAL_COST;
			bg.RealmId = realmId;
			bg.Faction = faction;
			bg.Switches++;
			JsonObject account = Account(call.Player);
			AddBattlegroundsAccount(call.Player, account);
			return new JsonObject { ["currency"] = "CRYSTAL", ["balance"] = call.Player.Currency["CRYSTAL"], ["player"] = account };
		}

		private bool CanPlayBattlegrounds(EndpointCall call, string realmId, string faction)
		{
			if (realmId == null || !call.Player.RealmIds.Contains(realmId)) {
				call.Failure = "Not one of the player's realms: " + realmId;
			} else if (Array.IndexOf(BgFactions, faction) < 0 || (string)realms[realmId]["faction"] != faction) {
				call.Failure = "The realm can't fight for " + faction;
			}
			return call.Failure == null;
		}

		/// <summary>POST /battlegrounds/player/difficulty {difficulty}.</summary>
		[Endpoint("POST", "/battlegrounds/player/difficulty")]
		private JsonObject SetBattlegroundsDifficulty(EndpointCall call)
		{
			BgPlayer bg = BattlegroundsPlayer(call);
			if (bg != null) {
				bg.Difficulty = (string)call.Body["difficulty"];
			}
			return new JsonObject();
		}

		/// <summary>
		/// POST /battlegrounds/vote {votes, instance, tile}: the votes go from the player's balance onto a tile of their
		/// faction's open voting instance; the reply holds every tile's count.
		/// </summary>
		[Endpoint("POST", "/battlegrounds/vote")]
		private JsonObject Vote(EndpointCall call)
		{
			BgPlayer bg = BattlegroundsPlayer(call);
			if (bg == null) {
				return null;
			}
			JsonObject voting = FindSlot(bgVoting, (string)call.Body["instance"]);
			string tile = (string)call.Body["tile"];
			int votes = call.Body["votes"]?.GetValue<int>() ?? 0;
			if (voting == null || (string)voting["status"] != "IN_PROGRESS" || (string)voting["faction"] != bg.Faction
				|| voting["resolveTS"].GetValue<long>() <= call.Now) {
				call.Failure = "Voting no longer valid";
				call.FailureCode = BG_VOTING_NOT_VALID;
				return null;
			}
			JsonObject tiles = (JsonObject)voting["tiles"];
			int balance;
			call.Player.Currency.TryGetValue("BG_VOTES", out balance);
			if (tile == null || !tiles.ContainsKey(tile) || votes <= 0 || votes > balance) {
				call.Failure = "Can't cast " + votes + " votes on " + tile;
				return null;
			}
			call.Player.Currency["BG_VOTES"] = balance - votes;
			tiles[tile] = tiles[tile].GetValue<int>() + votes;
			RecordPlayerVotes(bg, (string)voting["id"], tile, votes, call.Now);
			return new JsonObject { ["votes"] = tiles.DeepClone() };
		}

		private void RecordPlayerVotes(BgPlayer bg, string instanceId, string tile, int votes, long now)
		{
			JsonObject entry = FindSlot(bg.Votes, instanceId);
			if (entry == null) {
				entry = new JsonObject { ["id"] = instanceId, ["status"] = "IN_PROGRESS", ["vTot"] = 0, ["ts"] = now, ["votes"] = new JsonObject() };
				bg.Votes.Add(entry);
			}
			JsonObject perTile = (JsonObject)entry["votes"];
			perTile[tile] = (perTile[tile]?.GetValue<int>() ?? 0) + votes;
			entry["vTot"] = entry["vTot"].GetValue<int>() + votes;
		}

		/// <summary>
		/// POST /battlegrounds/match {instanceId, targetFaction, difficulty, buyBattleBoost, realms}: an open combat of the
		/// player's faction against the target; the opponent is a battlegrounds realm of that faction not fought yet, or
		/// a non-player realm when there is none. A boost is paid in crystals here.
		/// </summary>
		[Endpoint("POST", "/battlegrounds/match")]
		private JsonObject MatchBattlegrounds(EndpointCall call)
		{
			BgPlayer bg = BattlegroundsPlayer(call);
			if (bg == null) {
				return null;
			}
			JsonObject combat = FindSlot(bgCombat, (string)call.Body["instanceId"]);
			string target = (string)call.Body["targetFaction"];
			if (combat == null || (string)combat["status"] != "IN_PROGRESS" || combat["resolveTS"].GetValue<long>() <= call.Now
				|| !SlotHasFaction(combat, bg.Faction) || !SlotHasFaction(combat, target) || target == bg.Faction) {
				call.Failure = "Combat instance no longer valid";
				call.FailureCode = BG_INVALID_BATTLE;
				return null;
			}
			int crystals;
			call.Player.Currency.TryGetValue("CRYSTAL", out crystals);
			if (call.Body["buyBattleBoost"]?.GetValue<bool>() == true) {
				if (crystals < BG_BOOST_CRYSTAL_COST) {
					call.Failure = "Not enough crystals for the boost";
					call.FailureCode = BG_INSUFFICIENT_CRYSTAL_BOOST;
					return null;
				}
				crystals -= BG_BOOST_CRYSTAL_COST;
				call.Player.Currency["CRYSTAL"] = crystals;
				bg.Boosted = true;
			}
			List<string> fought = new List<string>();
			foreach (JsonNode id in call.Body["realms"] as JsonArray ?? new JsonArray()) {
				fought.Add((string)id);
			}
			JsonObject opponent = null;
			foreach (KeyValuePair<string, BgPlayer> other in bgPlayers) {
				if (other.Key != call.Player.Id && other.Value.Faction == target && !fought.Contains(other.Value.RealmId)) {
					opponent = GetRealm(other.Value.RealmId);
					break;
				}
			}
			bool allFought = opponent == null && fought.Count > 0;
			if (opponent == null) {
				opponent = NonPlayerRealm(target, (string)combat["id"]);
			}
			return new JsonObject { ["realm"] = opponent, ["f"] = allFought, ["balance"] = crystals };
		}

		// The ranks (rules' rankDefinitions): the points a player needs for each, and what 1, 2 and 3 stars earn at it.
		private static readonly int[] BgRankPoints = { 0, 100, 300 };
		private static readonly int[][] BgRankPointsForStars = { new[] { 10, 20, 30 }, new[] { 15, 30, 45 }, new[] { 20, 40, 60 } };
		// A vote for every so many points a player earns in a combat; a resolved combat pays each point in resources.
		private const int BG_VOTE_POINT_COST = 10;
		private const int BG_GOLD_PER_POINT = 10;
		private const int BG_IRONITE_PER_POINT = 5;
		private const int BG_POINTS_PER_CRYSTAL = 10;

		/// <summary>
		/// POST /battlegrounds/battle/end {instance, stars, ...}: the result of the player's battle in a combat.
		/// </summary>
		[Endpoint("POST", "/battlegrounds/battle/end")]
		private JsonObject EndBattlegroundsBattle(EndpointCall call)
		{
			return BattlegroundsBattleEnded(call, (string)call.Body["instance"], Number(call.Body["stars"], 0));
		}

		/// <summary>
		/// A battlegrounds battle's stars count for the player's faction in the combat: points by the player's rank (times
		/// the boost's multiplier when one was bought), a win or a loss, and votes (one for every BG_VOTE_POINT_COST points);
		/// the player's own battle in that combat keeps the sums. The battle ends the boost, counted or not. The answer has
		/// the combat as it stands (its keys, and under "instance") and the player's points, votes and balance.
		/// </summary>
		private JsonObject BattlegroundsBattleEnded(EndpointCall call, string instanceId, int stars)
		{
			BgPlayer bg = BattlegroundsPlayer(call);
			bool boosted = bg != null && bg.Boosted;
			if (bg != null) {
				bg.Boosted = false;
			}
			JsonObject combat = FindSlot(bgCombat, instanceId);
			if (bg == null || combat == null || (string)combat["status"] != "IN_PROGRESS") {
				return Fail(call, 400, BG_INVALID_BATTLE, "No combat of the player's in progress: " + instanceId);
			}
			int rank = BattlegroundsRank(bg);
			int points = stars > 0 ? BgRankPointsForStars[rank - 1][Math.Min(stars, 3) - 1] : 0;
			if (boosted) {
				points *= BG_BOOST_POINT_MULTIPLIER;
			}
			foreach (JsonNode standing in combat["factionData"].AsArray()) {
				if ((string)standing["faction"] == bg.Faction) {
					standing["points"] = standing["points"].GetValue<int>() + points;
					string tally = stars > 0 ? "wins" : "losses";
					standing[tally] = standing[tally].GetValue<int>() + 1;
				}
			}
			JsonObject battle = FindSlot(bg.Battles, instanceId);
			if (battle == null) {
				battle = new JsonObject { ["id"] = instanceId, ["t"] = (string)combat["tile"], ["sts"] = "IN_PROGRESS", ["p"] = 0, ["w"] = 0, ["l"] = 0, ["ts"] = call.Now };
				bg.Battles.Add(battle);
			}
			battle["p"] = battle["p"].GetValue<int>() + points;
			string own = stars > 0 ? "w" : "l";
			battle[own] = battle[own].GetValue<int>() + 1;
			int votes = battle["p"].GetValue<int>() / BG_VOTE_POINT_COST - (battle["vTot"]?.GetValue<int>() ?? 0);
			battle["vTot"] = battle["p"].GetValue<int>() / BG_VOTE_POINT_COST;
			RecordBattlegroundsResult(bg.RealmId, points, stars, 0);
			JsonObject answer = (JsonObject)combat.DeepClone();
			answer["instance"] = combat.DeepClone();
			answer["pointsEarned"] = points;
			answer["playerPoints"] = BattlegroundsPoints(bg);
			answer["playerRank"] = BattlegroundsRank(bg);
			answer["votesEarned"] = votes;
			answer["voteBalance"] = AwardBattlegroundsVotes(call.Player.Id, votes);
			return answer;
		}

		private static int BattlegroundsPoints(BgPlayer bg)
		{
			int points = 0;
			foreach (JsonNode fought in bg.Battles) {
				points += fought["p"].GetValue<int>();
			}
			return points;
		}

		/// <summary>The highest rank (from 1) whose points the player has.</summary>
		private static int BattlegroundsRank(BgPlayer bg)
		{
			int points = BattlegroundsPoints(bg);
			int rank = 1;
			while (rank < BgRankPoints.Length && points >= BgRankPoints[rank]) {
				rank++;
			}
			return rank;
		}

		/// <summary>
		/// Combats whose time is up are decided: the attacker (the first faction) wins when its share of the points
		/// reaches its win percentage. Each faction's battle history gets its side of the combat; each player's battle in
		/// it is complete, with resources for its points to claim when the player's faction won.
		/// </summary>
		private void ResolveBattlegrounds(long now)
		{
			foreach (JsonNode slot in bgCombat) {
				if ((string)slot["status"] != "IN_PROGRESS" || slot["resolveTS"].GetValue<long>() > now) {
					continue;
				}
				JsonArray standings = slot["factionData"].AsArray();
				int attacker = standings[0]["points"].GetValue<int>();
				int total = attacker + standings[1]["points"].GetValue<int>();
				int needed = slot["winConditions"][(string)standings[0]["faction"]]["pctToWin"].GetValue<int>();
				string winner = (string)standings[total > 0 && attacker * 100 >= needed * total ? 0 : 1]["faction"];
				slot["status"] = "COMPLETE";
				slot["faction"] = winner;
				for (int side = 0; side < 2; side++) {
					JsonNode standing = standings[side];
					JsonNode faction = FindFaction((string)standing["faction"]);
					if (faction["battleHistory"] == null) {
						faction["battleHistory"] = new JsonArray();
					}
					faction["battleHistory"].AsArray().Add(new JsonObject {
						["t"] = (string)slot["tile"], ["i"] = (string)slot["id"], ["r"] = (string)standing["faction"] == winner ? "WIN" : "LOSS",
						["ct"] = side == 0 ? "ATTACK" : "DEFEND", ["p"] = standing["points"].GetValue<int>(), ["w"] = standing["wins"].GetValue<int>(),
						["l"] = standing["losses"].GetValue<int>(), ["ts"] = now
					});
				}
				foreach (BgPlayer bg in bgPlayers.Values) {
					JsonObject battle = FindSlot(bg.Battles, (string)slot["id"]);
					if (battle != null && (string)battle["sts"] == "IN_PROGRESS") {
						int points = bg.Faction == winner ? battle["p"].GetValue<int>() : 0;
						battle["sts"] = "COMPLETE";
						battle["rG"] = points * BG_GOLD_PER_POINT;
						battle["rI"] = points * BG_IRONITE_PER_POINT;
						battle["rC"] = points / BG_POINTS_PER_CRYSTAL;
					}
				}
			}
		}

		private JsonNode FindFaction(string faction)
		{
			foreach (JsonNode f in bgFactions) {
				if ((string)f["faction"] == faction) {
					return f;
				}
			}
			return null;
		}

		/// <summary>
		/// POST /battlegrounds/battle/claim {instanceId}: the crystals of the player's battle in a decided combat, once
		/// (the client adds the gold and ironite the battle shows).
		/// </summary>
		[Endpoint("POST", "/battlegrounds/battle/claim")]
		private JsonObject ClaimBattlegroundsReward(EndpointCall call)
		{
			ResolveBattlegrounds(call.Now);
			BgPlayer bg = BattlegroundsPlayer(call);
			JsonObject battle = bg == null ? null : FindSlot(bg.Battles, (string)call.Body["instanceId"]);
			if (battle == null || (string)battle["sts"] != "COMPLETE") {
				return Fail(call, 400, BG_INVALID_BATTLE, "No decided battle to claim: " + call.Body["instanceId"]);
			}
			int crystals;
			call.Player.Currency.TryGetValue("CRYSTAL", out crystals);
			int amount = battle["rC"].GetValue<int>();
			call.Player.Currency["CRYSTAL"] = crystals + amount;
			battle["sts"] = "CLAIMED";
			return new JsonObject { ["currency"] = "CRYSTAL", ["amount"] = amount, ["balance"] = crystals + amount };
		}

		/// <summary>
		/// The season's event as a player sees it: its schedule, each faction's and the player's wins and losses and the
		/// player's points (vp) in the battlegrounds' battles while it runs, and the combats the orcs take part in.
		/// </summary>
		private JsonObject BattlegroundsEvent(PlayerRecord player)
		{
			JsonObject answer = (JsonObject)bgEvent.DeepClone();
			JsonArray factions = new JsonArray();
			foreach (string faction in BgFactions) {
				int wins = 0, losses = 0;
				foreach (JsonNode combat in bgCombat) {
					foreach (JsonNode standing in combat["factionData"].AsArray()) {
						if ((string)standing["faction"] == faction) {
							wins += standing["wins"].GetValue<int>();
							losses += standing["losses"].GetValue<int>();
						}
					}
				}
				factions.Add(new JsonObject { ["faction"] = faction, ["stats"] = new JsonObject { ["wins"] = wins, ["losses"] = losses } });
			}
			JsonObject mine = new JsonObject { ["wins"] = 0, ["losses"] = 0, ["vp"] = 0 };
			BgPlayer bg;
			if (bgPlayers.TryGetValue(player.Id, out bg)) {
				foreach (JsonNode battle in bg.Battles) {
					mine["wins"] = mine["wins"].GetValue<int>() + battle["w"].GetValue<int>();
					mine["losses"] = mine["losses"].GetValue<int>() + battle["l"].GetValue<int>();
				}
				mine["vp"] = BattlegroundsPoints(bg);
			}
			JsonArray active = new JsonArray();
			JsonArray completed = new JsonArray();
			foreach (JsonNode combat in bgCombat) {
				if (SlotHasFaction((JsonObject)combat, "ORCS")) {
					((string)combat["status"] == "IN_PROGRESS" ? active : completed).Add(combat.DeepClone());
				}
			}
			answer["worldState"] = new JsonObject {
				["stats"] = new JsonObject(), ["factions"] = factions, ["playerData"] = new JsonObject { ["stats"] = mine },
				["activeBattles"] = active, ["completedBattles"] = completed
			};
			return answer;
		}

		/// <summary>
		/// GET /leaderboard/bg-event/&lt;eventId&gt;?realmId[&amp;num][&amp;start][&amp;faction]: the event's players (their
		/// battlegrounds realms) by the points their battles won while it runs.
		/// </summary>
		[Endpoint("GET", "/leaderboard/bg-event/*")]
		private JsonObject BattlegroundsEventLeaderboard(EndpointCall call)
		{
			string eventId = Uri.UnescapeDataString(call.Path.Substring("/leaderboard/bg-event/".Length));
			if (bgEvent == null || (string)bgEvent["id"] != eventId) {
				return Fail(call, 404, 0, "No such event: " + eventId);
			}
			string faction = call.Query["faction"];
			List<JsonObject> ranked = new List<JsonObject>();
			foreach (BgPlayer bg in bgPlayers.Values) {
				if (faction == null || bg.Faction == faction) {
					JsonObject entry = LeaderboardEntry(bg.RealmId, realms[bg.RealmId], call.Now);
					entry.Remove("lockInfo");
					entry["realmName"] = Text(realms[bg.RealmId]["name"]) ?? string.Empty;
					entry["faction"] = bg.Faction;
					entry["score"] = BattlegroundsPoints(bg);
					ranked.Add(entry);
				}
			}
			ranked.Sort((a, b) => b["score"].GetValue<int>().CompareTo(a["score"].GetValue<int>()));
			return LeaderboardPage(ranked, call.Query["realmId"], call);
		}

		/// <summary>A realm no player owns, laid out from a starter realm, for the faction to defend with.</summary>
		private JsonObject NonPlayerRealm(string faction, string instanceId)
		{
			foreach (KeyValuePair<string, JsonNode> starter in starterRealms) {
				JsonObject realm = (JsonObject)starter.Value.DeepClone();
				realm["id"] = "bg-" + instanceId + "-" + faction.ToLowerInvariant();
				realm["faction"] = starter.Key;
				realm["pType"] = 1;
				realm["pName"] = faction;
				return realm;
			}
			return null;
		}

		private BgPlayer BattlegroundsPlayer(EndpointCall call)
		{
			BgPlayer bg;
			if (!bgPlayers.TryGetValue(call.Player.Id, out bg)) {
				call.Failure = "Not in the battlegrounds";
			}
			return bg;
		}

		private static JsonObject FindSlot(JsonArray slots, string id)
		{
			foreach (JsonNode slot in slots) {
				if ((string)slot["id"] == id) {
					return (JsonObject)slot;
				}
			}
			return null;
		}

		private static bool SlotHasFaction(JsonObject slot, string faction)
		{
			foreach (JsonNode f in slot["factions"].AsArray()) {
				if ((string)f == faction) {
					return true;
				}
			}
			return false;
		}

		private JsonObject BattlegroundsRules()
		{
			JsonArray ranks = new JsonArray();
			for (int i = 0; i < BgRankPoints.Length; i++) {
				ranks.Add(new JsonObject {
					["rank"] = i + 1, ["points"] = BgRankPoints[i],
					["pointsForStars"] = new JsonArray(BgRankPointsForStars[i][0], BgRankPointsForStars[i][1], BgRankPointsForStars[i][2])
				});
			}
			StringBuilder regions = new StringBuilder(bgWidth.ToString("00") + bgHeight.ToString("00"));
			foreach (string row in BgRegionRows) {
				regions.Append(row);
			}
			return new JsonObject {
				["version"] = BG_RULES_VERSION,
				["mapRules"] = new JsonObject { ["regionMapInfo"] = regions.ToString() },
				["generalRules"] = new JsonObject {
					["adjacentTileSupportMod"] = BG_ADJACENT_SUPPORT_MOD,
					["factionSwitchCrystalCost"] = BG_SWITCH_CRYSTAL_COST,
					["battleBoostCrystalCost"] = BG_BOOST_CRYSTAL_COST,
					["battleBoostPointMultipler"] = BG_BOOST_POINT_MULTIPLIER,
					["baseVotePointCost"] = BG_VOTE_POINT_COST
				},
				["rankDefinitions"] = ranks
			};
		}

		/// <summary>
		/// The season opens once: the map, each faction's tile count, and for each faction one combat on the first enemy
		/// tile bordering its land and one voting instance over every enemy tile bordering it.
		/// </summary>
		private void OpenBattlegrounds(long now)
		{
			if (bgTiles != null) {
				return;
			}
			bgHeight = BgMapRows.Length;
			bgWidth = BgMapRows[0].Length / 4;
			bgTiles = new string[bgWidth * bgHeight];
			for (int i = 0; i < bgTiles.Length; i++) {
				bgTiles[i] = BgMapRows[i / bgWidth].Substring(i % bgWidth * 4, 4);
			}
			foreach (string faction in BgFactions) {
				bgFactions.Add(new JsonObject { ["faction"] = faction, ["stats"] = new JsonObject { ["tiles"] = TilesOf(faction).Count } });
			}
			bgFactions.Add(new JsonObject { ["faction"] = "ORCS", ["npc"] = true, ["stats"] = new JsonObject { ["tiles"] = TilesOf("ORCS").Count } });
			bgEvent = new JsonObject {
				["id"] = "event-" + (++bgSeq), ["type"] = "ORC_INVASION", ["status"] = "IN_PROGRESS",
				["schedule"] = new JsonObject { ["startDate"] = now, ["endDate"] = now + BG_EVENT_LENGTH_MS }, ["attrs"] = new JsonObject(),
				["rewardRules"] = new JsonObject { ["topPlayers"] = new JsonArray(), ["topFactionPlayers"] = new JsonArray(), ["topFaction"] = new JsonArray() }
			};
			foreach (string faction in BgFactions) {
				List<int> front = Frontier(faction);
				if (front.Count == 0) {
					continue;
				}
				string defender = OwnerName(bgTiles[front[0]]);
				int attackerPct = WinPercentage(front[0], faction, defender);
				bgCombat.Add(new JsonObject {
					["id"] = "combat-" + (++bgSeq), ["status"] = "IN_PROGRESS", ["startTS"] = now, ["expiryTS"] = now + BG_SLOT_LENGTH_MS,
					["resolveTS"] = now + BG_SLOT_LENGTH_MS, ["tile"] = TileId(front[0]), ["factions"] = new JsonArray(faction, defender),
					["factionData"] = new JsonArray(
						new JsonObject { ["faction"] = faction, ["points"] = 0, ["wins"] = 0, ["losses"] = 0 },
						new JsonObject { ["faction"] = defender, ["points"] = 0, ["wins"] = 0, ["losses"] = 0 }),
					["winConditions"] = new JsonObject {
						[faction] = new JsonObject { ["pctToWin"] = attackerPct },
						[defender] = new JsonObject { ["pctToWin"] = 100 - attackerPct }
					}
				});
				JsonObject tiles = new JsonObject();
				JsonObject winScores = new JsonObject();
				foreach (int index in front) {
					tiles[TileId(index)] = 0;
					winScores[TileId(index)] = WinPercentage(index, faction, OwnerName(bgTiles[index]));
				}
				bgVoting.Add(new JsonObject {
					["id"] = "voting-" + (++bgSeq), ["status"] = "IN_PROGRESS", ["faction"] = faction, ["startTS"] = now,
					["expiryTS"] = now + BG_SLOT_LENGTH_MS, ["resolveTS"] = now + BG_SLOT_LENGTH_MS, ["tiles"] = tiles, ["tileWinScores"] = winScores
				});
			}
		}

		private List<int> TilesOf(string faction)
		{
			List<int> owned = new List<int>();
			for (int i = 0; i < bgTiles.Length; i++) {
				if (OwnerName(bgTiles[i]) == faction) {
					owned.Add(i);
				}
			}
			return owned;
		}

		/// <summary>Tiles another side holds (orcs included) that touch the faction's land, in map order.</summary>
		private List<int> Frontier(string faction)
		{
			List<int> front = new List<int>();
			for (int i = 0; i < bgTiles.Length; i++) {
				string owner = OwnerName(bgTiles[i]);
				if (owner != null && owner != faction && Neighbours(i).Exists(n => OwnerName(bgTiles[n]) == faction)) {
					front.Add(i);
				}
			}
			return front;
		}

		/// <summary>What the attacker needs: half the points, plus the support of the defender's neighbouring tiles, less its own.</summary>
		private int WinPercentage(int index, string attacker, string defender)
		{
			int support = 0;
			foreach (int n in Neighbours(index)) {
				string owner = OwnerName(bgTiles[n]);
				support += owner == defender ? 1 : owner == attacker ? -1 : 0;
			}
			return Math.Clamp(50 + support * BG_ADJACENT_SUPPORT_MOD, 10, 90);
		}

		/// <summary>The map's hexes in axial coordinates (q = column, r = -row - column / 2): the six around a tile.</summary>
		private List<int> Neighbours(int index)
		{
			int q = index % bgWidth;
			int r = -(index / bgWidth) - q / 2;
			List<int> found = new List<int>();
			int[,] steps = { { 0, 1 }, { 1, 0 }, { 1, -1 }, { 0, -1 }, { -1, 0 }, { -1, 1 } };
			for (int i = 0; i < 6; i++) {
				int nq = q + steps[i, 0];
				int row = -(r + steps[i, 1]) - nq / 2;
				if (nq >= 0 && nq < bgWidth && row >= 0 && row < bgHeight) {
					found.Add(row * bgWidth + nq);
				}
			}
			return found;
		}

		private string TileId(int index)
		{
			int q = index % bgWidth;
			return q + "," + (-(index / bgWidth) - q / 2);
		}

		private static string OwnerName(string tile)
		{
			switch (tile[1]) {
				case 'd': return "DWARVES";
				case 'h': return "HUMANS";
				case 't': return "TEGU";
				case 'o': return "ORCS";
				default: return null;
			}
		}
	}
}
