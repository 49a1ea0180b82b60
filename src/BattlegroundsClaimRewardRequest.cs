/*
 * Claims the reward of a battlegrounds combat instance by posting its id, then reads which
 * currency was paid, how much, and the new balance.
 */
using System.Collections.Generic;
using MiniJSON;
using GarleVel;
using GarleVel.Utils;
using GameData;

public class BattlegroundsRewardEventArgs : ServerEventArgs {
    public ResourceCurrency currency;
    public int amount, newBalance;

    public BattlegroundsRewardEventArgs(){}

	public BattlegroundsRewardEventArgs( int statusCode, Dictionary<string, object> data ): base( statusCode, data ) {
        // currency comes from the currency key parsed into ResourceCurrency. The balance key fills
        // newBalance, not a field of the same name.
        currency = DataAccessHelper.GetEnum<ResourceCurrency>("currency", data);
        amount = DataAccessHelper.GetInt("amount", data);
        newBalance = DataAccessHelper.GetInt("balance", data);
	}
}

public class BattlegroundsClaimRewardRequest : ServerRequest {
    private const string ENDPOINT = "/battlegrounds/battle/claim";
    string mInstanceId;

    public BattlegroundsClaimRewardRequest() {
    }

    /// <summary>
    /// instanceId is stored as given; the parameterless constructor leaves it null.
    /// </summary>
    public BattlegroundsClaimRewardRequest(string instanceId)
    {
        this.mInstanceId = instanceId;
    }

    public BattlegroundsRewardEventArgs response { get { return internalResponse as BattlegroundsRewardEventArgs; } }

	public override GameRequests RequestType() {
        return GameRequests.BATTLEGROUNDS_CLAIM_REWARD;
	}

    public override ServerRequestArgs GetServerRequestArgs() {
        serverRequestArgs.endpoint = ENDPOINT;
        serverRequestArgs.httpMethod = BestHTTP.HTTPMethods.Post;

        Dictionary<string, object> data = new Dictionary<string, object>();
        // A new dictionary replaces the inherited payload, so instanceId is its only key.
        data["instanceId"] = mInstanceId;
        serverRequestArgs.payload = data;

        return serverRequestArgs;
    }

    public override void SetResponse(int statusCode, Dictionary<string, object> jsonData) {
        this.internalResponse = new BattlegroundsRewardEventArgs(statusCode, jsonData);
    }

    public override void Dispose() {
        base.Dispose();
    }
}
