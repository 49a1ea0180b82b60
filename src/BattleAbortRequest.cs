/*
 * Asks the server to skip a player-versus-player battle for one realm. The request posts that
 * realm id, and the reply is wrapped in BattleAbortRequestEventArgs, which carries only the shared
 * status fields.
 */
using MiniJSON;
using GarleVel;
using GarleVel.Realm;
using UnityEngine;

// Manager Events

public class BattleAbortRequestEventArgs : ServerEventArgs {
    public BattleAbortRequestEventArgs(){}

    public BattleAbortRequestEventArgs( int statusCode, System.Collections.Generic.Dictionary<string, object> data ): base( statusCode, data ) { }
}

// Manager Request
public class BattleAbortRequest : ServerRequest {
    private const string ENDPOINT = "/pvp/skip";
    string mRealmId;
    public BattleAbortRequest(){}
    /// <summary>
    /// targetRealmId is stored as given and sent unchanged as realmId.
    /// </summary>
    public BattleAbortRequest(string targetRealmId){
        mRealmId = targetRealmId;
    }

    /// <summary>
    /// Null until SetResponse has run, or if the stored response is of another type.
    /// </summary>
    public BattleAbortRequestEventArgs response { get { return internalResponse as BattleAbortRequestEventArgs; } }

    public override GameRequests RequestType() {
        return GameRequests.ABORT_BATTLE;
    }


    public override ServerRequestArgs GetServerRequestArgs() {
        serverRequestArgs.endpoint = ENDPOINT;
        serverRequestArgs.httpMethod = BestHTTP.HTTPMethods.Post;

        // A new dictionary replaces the inherited payload, so realmId is its only key.
        var data = new System.Collections.Generic.Dictionary<string, object>();
        data["realmId"] = mRealmId;
        serverRequestArgs.payload = data;

        return serverRequestArgs;
    }

    /// <summary>
    /// The stored type is BattleAbortRequestEventArgs, so the typed response property returns it.
    /// </summary>
    public override void SetResponse(int statusCode, System.Collections.Generic.Dictionary<string, object> jsonData) {
        internalResponse = new BattleAbortRequestEventArgs(statusCode, jsonData);
    }
    public override void Dispose() {
        base.Dispose();
    }
}
