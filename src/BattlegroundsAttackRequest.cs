/*
 * Asks the server for an opponent realm to attack in a battlegrounds combat instance, given the
 * target faction, the difficulty and whether to buy a battle boost. The request also sends the
 * realm ids the player has already been matched against, which PlayerDataManager holds. The reply
 * can tell the client to clear that list. It also gives the opposing realm, if any, and a balance.
 */
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using GarleVel;
using GameData;
using GarleVel.Utils;

// Manager Events

public class BattlegroundsAttackEventArgs : ServerEventArgs {
    public RealmInstance opposingRealm;
    public int balance;

    public BattlegroundsAttackEventArgs(){}

    public BattlegroundsAttackEventArgs( int statusCode, System.Collections.Generic.Dictionary<string, object> data ): base( statusCode, data )
    {
        IDictionary<string, object> realmData = null;

        // opposingRealm stays null when the reply holds no realm object.
        if (DataAccessHelper.TryGetObject("realm", data, out realmData))
        {
            opposingRealm = new RealmInstance(realmData, true);
        }
        
        // clear-out cached realms we've already attacked
        if (DataAccessHelper.GetBool("f", data, false) && PlayerDataManager.Instance != null)
        {
            PlayerDataManager.Instance.ClearRealmIdsAlreadyMatched();
        }

        balance = DataAccessHelper.GetInt("balance", data);
    }
}

// Manager Request
public class BattlegroundsAttackRequest : ServerRequest {
    private const string ENDPOINT = "/battlegrounds/match";
    string mInstanceId;
    string mFaction;
    string mDifficulty;
    bool mBuyBattleBoost;

    public BattlegroundsAttackRequest() {
    }

    public BattlegroundsAttackRequest(BattlegroundsCombatData combatInstance, Faction targetFaction, BattlegroundsDifficulty difficulty, bool buyBoost)
    {
        // combatInstance must be non-null. The enums are sent by their ToString names.
        this.mInstanceId = combatInstance.ID;
        this.mFaction = targetFaction.ToString();
        this.mDifficulty = difficulty.ToString();
        this.mBuyBattleBoost = buyBoost;
    }

    public BattlegroundsAttackEventArgs response { get { return internalResponse as BattlegroundsAttackEventArgs; } }

	public override GameRequests RequestType() {
        return GameRequests.BATTLEGROUNDS_ATTACK;
	}

    public override ServerRequestArgs GetServerRequestArgs() {
        serverRequestArgs.endpoint = ENDPOINT;
        serverRequestArgs.httpMethod = BestHTTP.HTTPMethods.Post;

        Dictionary<string, object> data = new Dictionary<string, object>();
        data["instanceId"] = mInstanceId;
        data["targetFaction"] = mFaction;
        data["difficulty"] = mDifficulty;
        data["buyBattleBoost"] = mBuyBattleBoost;

        // The realms key is added only when the list is non-empty, and it is sent as an array
        // copied from that list.
        if (PlayerDataManager.Instance != null && PlayerDataManager.Instance.RealmIdsAlreadyMatched.Count > 0)
        {
            data["realms"] = PlayerDataManager.Instance.RealmIdsAlreadyMatched.ToArray();
        }

        serverRequestArgs.payload = data;
        return serverRequestArgs;
    }

    public override void SetResponse(int statusCode, Dictionary<string, object> jsonData) {
        this.internalResponse = new BattlegroundsAttackEventArgs(statusCode, jsonData);
    }

    public override void Dispose() {
        base.Dispose();
    }
}
