/*
 * Reports the outcome of a battlegrounds battle and reads back points, votes, rank and the updated
 * combat instance. The constructor copies every battle figure into fields. GetServerRequestArgs
 * posts them under short keys, together with an optional location.
 * BattlegroundsAttackResultEventArgs reads each figure from the top level of the reply, using -1
 * for any that is missing.
 */
using System.Collections.Generic;
using MiniJSON;
using GarleVel;
using GameData;
using GarleVel.Utils;

// Manager Events

public class BattlegroundsAttackResultEventArgs : ServerEventArgs {
    public BattlegroundsCombatData combatInstance = null;
    /// <summary>
    /// -1 marks a value the reply did not include.
    /// </summary>
    public int pointsEarned = -1, playerPoints = -1, votesEarned = -1, voteBalance = -1, playerRank = -1 ;

    public BattlegroundsAttackResultEventArgs(){}

    public BattlegroundsAttackResultEventArgs( int statusCode, System.Collections.Generic.Dictionary<string, object> data ): base( statusCode, data ) {
        if (data.ContainsKey("instance")) {
            var instanceData = DataAccessHelper.GetObject<Dictionary<string, object>>("instance", data);
            if (instanceData != null) {
                // The whole reply dictionary is passed, not instanceData; the check on instance
                // only decides whether to build it.
                combatInstance = new BattlegroundsCombatData(data);
            }
        }

        pointsEarned = DataAccessHelper.GetInt("pointsEarned", data, -1);
        playerPoints = DataAccessHelper.GetInt("playerPoints", data, -1);
        votesEarned = DataAccessHelper.GetInt("votesEarned", data, -1);
        voteBalance = DataAccessHelper.GetInt("voteBalance", data, -1);
        playerRank = DataAccessHelper.GetInt("playerRank", data, -1);
    }
}

// Manager Request
public class BattlegroundsAttackResultRequest : ServerRequest {
    private const string ENDPOINT = "/battlegrounds/battle/end";
    string mInstanceId;
    string mWinningFaction;
    string mDifficulty;
    /// <summary>
    /// These are copied from the constructor. With the parameterless constructor they all keep
    /// their defaults, zero or null.
    /// </summary>
    int mStars;
    int mAttRdr;
    int mDefRdr;
    int mAttRor;
    int mDefRor;
    int mNumSpells;
    int mDuration;
    int mDmgPct;

    public BattlegroundsAttackResultRequest() {
    }

    /// <summary>
    /// combatInstance must be non-null. The faction and difficulty enums are stored as their
    /// ToString names.
    /// </summary>
    public BattlegroundsAttackResultRequest(BattlegroundsCombatData combatInstance, Faction winningFaction, BattlegroundsDifficulty difficulty, int stars, int attRdr, int defRdr, int attRor, int defRor, int numSpellsUsed, int battleDurationSeconds, int damagePct)
    {
        this.mInstanceId = combatInstance.ID;
        this.mWinningFaction = winningFaction.ToString();
        this.mDifficulty = difficulty.ToString();
        this.mStars = stars;
        this.mAttRdr = attRdr;
        this.mDefRdr = defRdr;
        this.mAttRor = attRor;
        this.mDefRor = defRor;
        this.mNumSpells = numSpellsUsed;
        this.mDuration = battleDurationSeconds;
        this.mDmgPct = damagePct;
    }

    public BattlegroundsAttackResultEventArgs response { get { return internalResponse as BattlegroundsAttackResultEventArgs; } }

	public override GameRequests RequestType() {
        return GameRequests.BATTLEGROUNDS_ATTACK_RESULT;
	}

    public override ServerRequestArgs GetServerRequestArgs() {
        serverRequestArgs.endpoint = ENDPOINT;
        serverRequestArgs.httpMethod = BestHTTP.HTTPMethods.Post;

        Dictionary<string, object> data = new Dictionary<string, object>();
        // The instance id goes under the key instance, unlike the instanceId key used by the match
        // and claim requests.
        data["instance"] = mInstanceId;
        data["winningFaction"] = mWinningFaction;
        data["difficulty"] = mDifficulty;
        // The constructor's ints are sent unchanged. pctDamage carries damagePct, and duration is
        // in seconds.
        data["stars"] = mStars;
        data["attRdr"] = mAttRdr;
        data["defRdr"] = mDefRdr;
        data["attRor"] = mAttRor;
        data["defRor"] = mDefRor;
        data["pctDamage"] = mDmgPct;
        data["numSpells"] = mNumSpells;
        data["duration"] = mDuration;

        // Location is optional and sent as First,Second. GeoLocManager.Instance itself is not
        // null-checked.
        if (GeoLocManager.Instance.CurrentLocation != null)
        {
            data["geo"] = GeoLocManager.Instance.CurrentLocation.First + "," +
                          GeoLocManager.Instance.CurrentLocation.Second;
        }

        serverRequestArgs.payload = data;
        return serverRequestArgs;
    }

    public override void SetResponse(int statusCode, Dictionary<string, object> jsonData) {
        this.internalResponse = new BattlegroundsAttackResultEventArgs(statusCode, jsonData);
    }

    public override void Dispose() {
        base.Dispose();
    }
}
