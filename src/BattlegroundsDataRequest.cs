/*
 * Builds the GET request for battlegrounds world data and records when a full fetch last
 * succeeded. GetServerRequestArgs puts the rules version and an update type into the query string.
 * SetResponse wraps the reply and, for a successful full fetch, stamps LastFullDataRequest with
 * the current UTC time.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using GameData;
using GarleVel.Utils;

public class BattlegroundsDataRequest : ServerRequest
{
    private const string ENDPOINT = "/battlegrounds/world";
    /// <summary>
    /// This is shared by every instance. It stays at DateTime.MinValue until a full-type request
    /// succeeds, so a reader can tell that no full fetch has completed yet.
    /// </summary>
    public  static DateTime LastFullDataRequest = DateTime.MinValue;
    private       BattlegroundsDataUpdateEventArgs mUpdateType;


    public BattlegroundsDataEventArgs response
    {
        get { return internalResponse as BattlegroundsDataEventArgs; }
    }

    public BattlegroundsDataRequest( BattlegroundsDataUpdateEventArgs updateType ) { mUpdateType = updateType; }

    public override GameRequests RequestType() { return GameRequests.BATTLEGROUNDS_DATA; }

    public override ServerRequestArgs GetServerRequestArgs()
    {
        // When no BattlegroundsRules singleton exists, the version falls back to 0, which gives
        // "/battlegrounds/world?v=0".
        int version = Singleton<BattlegroundsRules>.Instance != null ? Singleton<BattlegroundsRules>.Instance.version : 0;
        serverRequestArgs.endpoint = string.Concat( "/battlegrounds/world?v=", version );
        // Any update type other than All is sent as "cv". For example, version 7 with All gives
        // "/battlegrounds/world?v=7&type=all".
        if ( mUpdateType.type == BattlegroundsDataUpdateEventArgs.UpdateType.All )
        {
            serverRequestArgs.endpoint += "&type=all";
        }
        else
        {
            serverRequestArgs.endpoint += "&type=cv";
        }
        serverRequestArgs.httpMethod = HTTPMethods.Get;

        return serverRequestArgs;
    }



    public override void SetResponse( int statusCode, Dictionary<string, object> jsonData )
    {
        internalResponse = new BattlegroundsDataEventArgs( statusCode, jsonData );

        // Failed replies and partial updates leave the timestamp untouched.
        if ( internalResponse.success && mUpdateType.type == BattlegroundsDataUpdateEventArgs.UpdateType.All )
        {
            LastFullDataRequest = DateTime.UtcNow;
        }
    }

    public override void Dispose() { base.Dispose(); }
}
