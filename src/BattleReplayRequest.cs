/*
 * Fetches the replay of a past battle by its id with a GET and parses the reply. The event args
 * pull the replay text, its compressed flag and the attacker and defender names out of nested
 * dictionaries. A field keeps its default when its key is missing or is not a dictionary. The
 * defender's realm is parsed from the replay only on the first access to RealmSnapshot, and is
 * then cached.
 */
using MiniJSON;
using GarleVel;
using System.IO;
using GarleVel.Realm;
using GarleVel.Utils;

// Manager Events

public class BattleReplayResponseEventArgs : ServerEventArgs {
    public string battleId;
    public string data;
    public bool compressed;

    public string attackerPlayerName;
    public string defenderPlayerName;

    /// <summary>
    /// Filled lazily by RealmSnapshot.
    /// </summary>
    private Realm realmSnapshot = null;

    public BattleReplayResponseEventArgs(){}

    public BattleReplayResponseEventArgs( int statusCode, System.Collections.Generic.Dictionary<string, object> data ): base( statusCode, data ) {
        object replayObj;
        // The replay text sits under replayData.replay, and compressed defaults to false when
        // absent.
        if (data.TryGetValue("replayData", out replayObj)) {
            var replay = replayObj as System.Collections.Generic.Dictionary<string, object>;
            if (replay != null) {
                compressed = DataAccessHelper.GetBool("compressed", replay, false);
                this.data = DataAccessHelper.GetString("replay", replay);
            }
        }

        // Runs whether or not replayData was present, so the names can be set without any replay
        // text.
        GetAttackerDefenderPlayerNames(data);
    }

    public Realm RealmSnapshot {
        get {
            // A null result is not cached, so a later access parses again.
            if (realmSnapshot == null) {
                realmSnapshot = ParseRealmSnapshot();
            }
            return realmSnapshot;
        }
    }
    private void GetAttackerDefenderPlayerNames(System.Collections.Generic.Dictionary<string, object> data) {
        object summaryObj;
        if (data.TryGetValue("summary", out summaryObj)) {
            var summary = summaryObj as System.Collections.Generic.Dictionary<string, object>;
            if (summary != null) {
                object attackerObj;
                object defenderObj;
                if (summary.TryGetValue("attacker", out attackerObj)) {
                    var attacker = attackerObj as System.Collections.Generic.Dictionary<string, object>;
                    if (attacker != null) {
                        // Names are read from summary.attacker.playerName and
                        // summary.defender.playerName, with newlines stripped.
                        this.attackerPlayerName = DataAccessHelper.GetString("playerName", attacker).StripNewLines();
                    }
                }
                if (summary.TryGetValue("defender", out defenderObj)) {
                    var defender = defenderObj as System.Collections.Generic.Dictionary<string, object>;
                    if (defender != null) {
                        this.defenderPlayerName = DataAccessHelper.GetString("playerName", defender).StripNewLines();
                    }
                }
            }
        }
    }

    private Realm ParseRealmSnapshot() {
        // A compressed replay goes through ReplayData.Decode, while plain text is parsed from a
        // StringReader. Either way only the defender realm is kept.
        if (this.compressed) {
            var replayData = ReplayData.Decode(this.data);
            return replayData.defender;
        }
        using (StringReader stream = new StringReader(this.data)) {
            var replayData = ReplayData.Parse(stream);
            return replayData.defender;
        }
    }
}

// Manager Request
public class BattleReplayRequest : ServerRequest {
    private const string ENDPOINT = "/pvp/{0}/replay";
    private string battleId;
    
    public BattleReplayRequest(string bid) {
        this.battleId = bid;
    }

    public BattleReplayResponseEventArgs response { get { return internalResponse as BattleReplayResponseEventArgs; } }

	public override GameRequests RequestType() {
        return GameRequests.LOAD_REPLAY;
	}

    public override ServerRequestArgs GetServerRequestArgs() {
        // For example, a battle id of abc gives /pvp/abc/replay. The id is the only input, and no
        // payload is added.
        serverRequestArgs.endpoint = string.Format(ENDPOINT, this.battleId);
        serverRequestArgs.httpMethod = BestHTTP.HTTPMethods.Get;
        return serverRequestArgs;
    }

    public override void SetResponse(int statusCode, System.Collections.Generic.Dictionary<string, object> jsonData) {
        this.internalResponse = new BattleReplayResponseEventArgs(statusCode, jsonData);
    }

    public override void Dispose() {
        base.Dispose();
    }
}
