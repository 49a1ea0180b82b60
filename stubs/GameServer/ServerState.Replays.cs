// Game-server stand-in: PvP battle records — a battle started (/pvp/start, which locks the defender's realm), its
// report with the recorded replay (/pvp/end: kept with the results, a DEF battle report in the defender owner's inbox
// and an ATT one in the attacker's), and the replay fetched back for viewing (GET /pvp/<battleId>/replay).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
	public partial class ServerState
	{
		// BattleEventMessagePhase.BATTLE_ENDED.
		private const int PHASE_BATTLE_ENDED = 1;

		private class BattleRecord
		{
			public string Id;
			public string AttackRealmId;
			public string DefendRealmId;
			public string AttackerName;
			public string DefenderName;
			public JsonObject Results;
			public string Replay;
			public bool Compressed;
			public string BgInstanceId;
		}

		private readonly Dictionary<string, BattleRecord> battles = new Dictionary<string, BattleRecord>();

		/// <summary>POST /pvp/start {id, attackRealmId, defendRealmId, pName, ...}: the battle is on record from now.</summary>
		[Endpoint("POST", "/pvp/start")]
		private JsonObject StartPvpBattle(EndpointCall call)
		{
			string id = Text(call.Body["id"]);
			if (string.IsNullOrEmpty(id)) {
				return Fail(call, 400, 0, "No battle id");
			}
			string attackRealmId = Text(call.Body["attackRealmId"]);
			string defendRealmId = Text(call.Body["defendRealmId"]);
			int refusal = PvpStartRefusal(attackRealmId, defendRealmId, call.Now);
			if (refusal != 0) {
				return Fail(call, 400, refusal, "The defender's realm can't be attacked now");
			}
			battles[id] = new BattleRecord {
				Id = id,
				AttackRealmId = attackRealmId,
				DefendRealmId = defendRealmId,
				AttackerName = Text(call.Body["pName"]),
				BgInstanceId = Text(call.Body["bgInstanceId"])
			};
			LockRealm(defendRealmId, attackRealmId, call.Now);
			return new JsonObject();
		}

		/// <summary>
		/// POST /pvp/end: phase 1 (BATTLE_ENDED) keeps the replay and results of the battle and files the battle report
		/// for both sides; a later phase (heal and taunt) settles the summary's spend and the attacker's realm and leaves
		/// the attacker's taunt in the defender's realm.
		/// </summary>
		[Endpoint("POST", "/pvp/end")]
		private JsonObject EndPvpBattle(EndpointCall call)
		{
			JsonObject body = call.Body["cdata"] != null ? Unzip(Text(call.Body["cdata"])) : call.Body;
			string id = Text(body["battleId"]);
			BattleRecord battle;
			if (id == null || !battles.TryGetValue(id, out battle)) {
				return Fail(call, 404, 0, "No such battle");
			}
			if (Number(body["phase"], 0) != PHASE_BATTLE_ENDED) {
				return HealAndTaunt(call, battle, body);
			}
			JsonObject attacker = body["attacker"] as JsonObject ?? new JsonObject();
			JsonObject defender = body["defender"] as JsonObject ?? new JsonObject();
			JsonObject replay = body["replay"] as JsonObject ?? new JsonObject();
			battle.Replay = Text(replay["data"]);
			battle.Compressed = replay["compressed"] != null && replay["compressed"].GetValue<bool>();
			battle.Results = (body["results"] as JsonObject ?? new JsonObject()).DeepClone().AsObject();
			battle.AttackerName = Text(attacker["pName"]) ?? battle.AttackerName;
			battle.DefenderName = Text(defender["pName"]);

			SettleDefender(battle.DefendRealmId, defender);
			FileBattleReport(battle, "ATT", battle.AttackRealmId, defender, call.Now);
			FileBattleReport(battle, "DEF", battle.DefendRealmId, attacker, call.Now);
			JsonObject answer = new JsonObject();
			if (battle.BgInstanceId != null) {
				// A combat decided meanwhile takes no more results; the report stands.
				JsonObject result = BattlegroundsBattleEnded(call, battle.BgInstanceId, Number(battle.Results["stars"], 0));
				if (call.Failure == null) {
					answer["battlegroundsResult"] = result;
				}
				call.Failure = null;
			}
			return answer;
		}

		/// <summary>
		/// The heal and taunt phase: the summary's spend ({cur, amt, rsn}: the crystals that finished the recruits, which
		/// the device spent on itself only) comes off the account's balance as /player/currency spends it, and a spend over
		/// the balance refuses the whole phase; the attacker's realm, as the device holds it after the army's recovery (the
		/// ironite spent, the units healed and recruited, the spells bought), is stored as /realm/update stores it; the
		/// taunt is left in the defender's realm.
		/// </summary>
		private JsonObject HealAndTaunt(EndpointCall call, BattleRecord battle, JsonObject body)
		{
			JsonObject attacker = body["attacker"] as JsonObject;
			if (attacker != null && (Text(attacker["id"]) != battle.AttackRealmId || !call.Player.RealmIds.Contains(battle.AttackRealmId))) {
				return Fail(call, 400, 0, "Not the player's attacking realm: " + Text(attacker["id"]));
			}
			JsonObject spend = body["spend"] as JsonObject;
			if (spend != null && !ChangeBalance(call, Text(spend["cur"]) ?? string.Empty, Number(spend["amt"], 0), true)) {
				return null;
			}
			if (attacker != null) {
				string failure;
				UpdateRealm(call.Player, WithGuildHall((JsonObject)attacker.DeepClone(), null), null, call.Now, out failure);
			}
			LeaveTaunt(battle.DefendRealmId, body["taunt"] as JsonObject);
			return new JsonObject();
		}

		/// <summary>A battle report (BattleInboxMessage's keys) in the inbox of the owner of ownRealmId, if a player owns it.</summary>
		private void FileBattleReport(BattleRecord battle, string type, string ownRealmId, JsonObject opponent, long now)
		{
			JsonObject own;
			if (ownRealmId == null || !realms.TryGetValue(ownRealmId, out own) || Text(own["playerId"]) == null) {
				return;
			}
			JsonObject results = battle.Results;
			AddInbox(Text(own["playerId"]), "battles", new JsonObject {
				["id"] = battle.Id + "_" + type,
				["type"] = type,
				["bid"] = battle.Id,
				["time"] = now,
				["prid"] = ownRealmId,
				["rid"] = Text(opponent["id"]),
				["att"] = realms.ContainsKey(Text(opponent["id"]) ?? string.Empty),
				["pname"] = Text(opponent["pName"]),
				["olvl"] = Number(opponent["level"], 1),
				["oscore"] = Number(opponent["score"], 0),
				["ofact"] = Text(opponent["faction"]),
				["pctd"] = Number(results["pctDamage"], 0),
				["tpts"] = Number(results["ratingChange"], 0),
				["bpts"] = Number(results["ratingBonus"], 0),
				["stars"] = Number(results["stars"], 0),
				["loot"] = new JsonObject { ["GOLD"] = Number(results["gold"], 0), ["IRONITE"] = Number(results["ironite"], 0) },
				["bt"] = 0
			}, now);
		}

		/// <summary>GET /pvp/&lt;battleId&gt;/replay: the replay as the attacker's client recorded it, with both names.</summary>
		[Endpoint("GET", "/pvp/*")]
		private JsonObject GetPvpReplay(EndpointCall call)
		{
			string[] parts = call.Path.Split('/');
			BattleRecord battle;
			if (parts.Length != 4 || parts[3] != "replay" || !battles.TryGetValue(parts[2], out battle) || battle.Replay == null) {
				return Fail(call, 404, 0, "No such replay");
			}
			return new JsonObject {
				["replayData"] = new JsonObject { ["replay"] = battle.Replay, ["compressed"] = battle.Compressed },
				["summary"] = new JsonObject {
					["attacker"] = new JsonObject { ["playerName"] = battle.AttackerName ?? string.Empty },
					["defender"] = new JsonObject { ["playerName"] = battle.DefenderName ?? string.Empty }
				}
			};
		}

		/// <summary>A compressed report ("cmp":1): base64 of the gzipped JSON payload.</summary>
		private static JsonObject Unzip(string data)
		{
			using (GZipStream gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(data)), CompressionMode.Decompress))
			using (StreamReader reader = new StreamReader(gzip, Encoding.UTF8)) {
				return JsonNode.Parse(reader.ReadToEnd()) as JsonObject ?? new JsonObject();
			}
		}
	}
}
