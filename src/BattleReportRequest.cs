/*
 * Reports the end of a battle, or a heal-and-taunt step, to the server and reads the results it
 * returns. GetServerRequestArgs builds a payload whose content depends on the battle phase. It
 * adds counts of dead units grouped by template and level, and may gzip and Base64-encode the
 * whole payload into one field. The reply is parsed into BattleReportResponseEventArgs, which
 * reads an optional battlegrounds result, inbox data and a weekly tournament rank. Building the
 * payload also reads and then updates the last inbox request time held by GetInboxMessagesRequest.
 */
using System.Collections.Generic;
using MiniJSON;
using GarleVel;
using GameData;
using GarleVel.Realm;
using GarleVel.Utils;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Diagnostics;
using UnityEngine;
using ICSharpCode.SharpZipLib.GZip;

// Manager Events

public class BattleReportResponseEventArgs : ServerEventArgs {
    public BattlegroundsCombatData combatInstance = null;
    public InboxDataArgs inbox = null;
    /// <summary>
    /// Each of these stays -1 when its key, or the whole battlegroundsResult block, is absent.
    /// </summary>
    public int pointsEarned = -1, playerPoints = -1, votesEarned = -1, voteBalance = -1, playerRank = -1, weeklyTournamentRank = -1;

    public BattleReportResponseEventArgs(){}

    public BattleReportResponseEventArgs( int statusCode, System.Collections.Generic.Dictionary<string, object> data ): base( statusCode, data ) {

        if (data.ContainsKey("battlegroundsResult")) {
            var battlegroundsResult = DataAccessHelper.GetObject<Dictionary<string, object>>("battlegroundsResult", data);

            if (battlegroundsResult != null) {
                if (battlegroundsResult.ContainsKey("instance")) {
                    var instanceData = DataAccessHelper.GetObject<Dictionary<string, object>>("instance", battlegroundsResult);
                    if (instanceData != null) {
                        // The whole battlegroundsResult dictionary is passed, not just
                        // instanceData; the nested check only decides whether to build it.
                        combatInstance = new GameData.BattlegroundsCombatData(battlegroundsResult);
                    }
                }

                pointsEarned = DataAccessHelper.GetInt("pointsEarned", battlegroundsResult, -1);
                playerPoints = DataAccessHelper.GetInt("playerPoints", battlegroundsResult, -1);
                votesEarned = DataAccessHelper.GetInt("votesEarned", battlegroundsResult, -1);
                voteBalance = DataAccessHelper.GetInt("voteBalance", battlegroundsResult, -1);
                playerRank = DataAccessHelper.GetInt("playerRank", battlegroundsResult, -1);
            }
        }

        // Inbox data and wtrank are read from the top level of the response, not from
        // battlegroundsResult.
        inbox = new InboxDataArgs(statusCode, data);
        weeklyTournamentRank = DataAccessHelper.GetInt("wtrank", data, -1);

    }
}

// Manager Request
public class BattleReportRequest : ServerRequest {
    private const string ENDPOINT = "/pvp/end";
    private BattleEndedEventArgs report;

    public BattleReportRequest(BattleEndedEventArgs args) {
        this.report = args;
    }

    public BattleReportResponseEventArgs response { get { return internalResponse as BattleReportResponseEventArgs; } }

	public override GameRequests RequestType() {
        return GameRequests.END_BATTLE;
	}

    public override ServerRequestArgs GetServerRequestArgs() {
        serverRequestArgs.endpoint = string.Format(ENDPOINT);
        serverRequestArgs.httpMethod = BestHTTP.HTTPMethods.Post;

        var payload = new Dictionary<string, object>();
        // phase is always sent. Phases other than BATTLE_ENDED and HEAL_AND_TAUNT send nothing
        // else apart from the cmp flag.
        payload["phase"] = report.phase;

        if (report.phase == BattleEventMessagePhase.BATTLE_ENDED) {
            payload["battleId"] = report.battleId;
            payload["attacker"] = report.attackerRealm.data.Encode();
            payload["defender"] = report.defenderRealm.data.Encode();
            payload["attDead"] = EncodeDeadUnitList(report.deadPlayerUnits);
            payload["defDead"] = EncodeDeadUnitList(report.deadEnemyUnits);
            payload["defGhDead"] = EncodeDeadGuildHallUnitList(report.deadEnemyUnits, report.defenderRealm.data);

            var replay = new Dictionary<string, object>();
            replay["data"] = report.replay;
            replay["compressed"] = report.isReplayCompressed;
            payload["replay"] = replay;

            var data = new Dictionary<string, object>();
            data["gold"] = report.goldLooted;
            data["ironite"] = report.ironiteLooted;
            data["win"] = report.win;
            data["stars"] = report.starsWon;
            data["pctDamage"] = report.percentDamage;
            data["ratingChange"] = report.trophyCount;
            data["ratingBonus"] = report.trophyBonus;
            data["numSpells"] = report.spellsUsed;
            data["duration"] = report.battleDurationSeconds;
            payload["results"] = data;

            // The previous request time is read before it is updated, so the server receives the
            // time of the last inbox fetch, not the current time.
            if (BattleManager.Instance != null && BattleManager.Instance.IsPVPBattle) {
                payload["lmt"] = GetInboxMessagesRequest.GetLastInboxMessageRequestTime();
                GetInboxMessagesRequest.UpdateLastInboxMessageRequestTime();
            }

            // GeoLocManager.Instance is used without a null check. The location is sent as
            // First,Second, for example 12,34.
            if (GeoLocManager.Instance.CurrentLocation != null) {
                payload["geo"] = GeoLocManager.Instance.CurrentLocation.First + "," +
                                 GeoLocManager.Instance.CurrentLocation.Second;
            }

            payload["v2"] = 1; // indicate that this is a v2 POST
        } else if (report.phase == BattleEventMessagePhase.HEAL_AND_TAUNT) {
            payload["battleId"] = report.battleId;
            // In this phase attacker, spend and taunt are optional, but defenderRealm is
            // dereferenced unconditionally and must be set.
            if (report.attackerRealm != null) {
                payload["attacker"] = report.attackerRealm.data.Encode();
            }
            if (report.currencySpend != null) {
                payload["spend"] = report.currencySpend.Encode();
            }
            if (report.tauntBuilding != null) {
                payload["taunt"] = report.tauntBuilding.Encode();
            }
            payload["defRid"] = report.defenderRealm.data.id;
        }

        int compressed = Tweakables.Instance.Server.compressRealmDataToServer ? 1 : 0;

        if (compressed == 1) {
            var watch = new Stopwatch();
            watch.Start();

            // serialize then compress
            string jsonPayload = Json.Serialize(payload);
            int originalSize = jsonPayload.Length;

            byte[] jsonPayloadBytes = System.Text.Encoding.UTF8.GetBytes(jsonPayload);

            using (var ms = new System.IO.MemoryStream(jsonPayloadBytes.Length))
            {
                using (GZipOutputStream outStream = new GZipOutputStream(ms, jsonPayloadBytes.Length))
                {
                    // The gzip stream is disposed at the end of its using block, which writes its
                    // trailer. Without this flag, that disposal would also close ms before it is
                    // read.
                    outStream.IsStreamOwner = false; // don't destroy MemoryStream
                    outStream.Write(jsonPayloadBytes, 0, jsonPayloadBytes.Length);
                }
                // GetBuffer can be longer than the data written, so only the first ms.Length bytes
                // are encoded.
                jsonPayload = Convert.ToBase64String(ms.GetBuffer(), 0, ((int)ms.Length));
            }

            watch.Stop();

            // clear the payload and just send the compressed data
            payload = new Dictionary<string, object>();
            payload["cdata"] = jsonPayload;

            UnityEngine.Debug.Log(string.Format("Compressed battle end data from {0} to {1} in {2} ms", originalSize, jsonPayload.Length, watch.ElapsedMilliseconds));
        }
        // Set after either branch, so cmp is 1 with only cdata, or 0 with the uncompressed fields.
        payload["cmp"] = compressed;

        serverRequestArgs.payload = payload;
        return serverRequestArgs;
    }

    /// <summary>
    /// Like EncodeDeadUnitList, but only counts units at the guild hall of the given realm.
    /// </summary>
    private Dictionary<string, string> EncodeDeadGuildHallUnitList(ELNERO_List<Unit> units, GameData.RealmInstance realmData) {
        return EncodeDeadUnitList(units, true, realmData);
    }

    /// <summary>
    /// Returns null for a null list. Otherwise it maps each unit template id to a JSON object
    /// string of level to count. For example, units A level 2, A level 2, A level 3 and B level 1
    /// give A mapped to {"2":2,"3":1} and B mapped to {"1":1}. With guildHallOnly, realmData must
    /// be non-null, and units at any other location are skipped.
    /// </summary>
    private Dictionary<string, string> EncodeDeadUnitList (ELNERO_List<Unit> units, bool guildHallOnly = false, GameData.RealmInstance realmData = null)
    {
        if (units == null)
        {
            return null;
        }
        var dictCount = new Dictionary<string, Dictionary<int, int>>();
        var encodedDict = new Dictionary<string, string>();
        Unit unit;
        int count;
        Dictionary<int, int> levelCount;
        string guildHallLocation = null;
        if (guildHallOnly) {
            guildHallLocation = realmData.GetGuildHallLocation();
        }
        for (int i = 0; i < units.Count; i++) {
            unit = units[i];
            if (guildHallOnly && unit.Data.location != guildHallLocation) {
                continue;
            }

            count = 1;
            // TryGetValue overwrites count. A known level is incremented, while a new level or
            // template starts at 1.
            if (dictCount.TryGetValue( unit.Data.templateId, out levelCount)) {
                if (levelCount.TryGetValue(unit.Data.level, out count)) {
                    count++;
                    levelCount[unit.Data.level] = count;
                } else {
                    levelCount.Add( unit.Data.level, 1 );
                }
            } else {
                levelCount = new Dictionary<int, int>();
                levelCount.Add( unit.Data.level, 1 );
                dictCount.Add( unit.Data.templateId, levelCount );
            }

        }

        foreach(var kvp in dictCount) {
            var keyCounts = kvp.Value;
            if (keyCounts != null) {
                var encodeData = Json.Serialize(keyCounts);
                encodedDict.Add( kvp.Key, encodeData );
            }
        }

        return encodedDict;
    }

    #region Response
    public override void SetResponse(int statusCode, Dictionary<string, object> jsonData) {
        this.internalResponse = new BattleReportResponseEventArgs(statusCode, jsonData);
    }

    public override void Dispose() {
        base.Dispose();
    }
    #endregion
}
