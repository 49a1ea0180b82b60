/*
 * Posts a request to join battlegrounds for a realm and faction, and exposes the reply as an
 * event-args object with no extra parsing. The realm id is sent as given and the faction as its
 * enum name.
 */
using System.Collections.Generic;
using BestHTTP;
using GameData;

public class BattlegroundsJoinEventArgs : ServerEventArgs
{
    public BattlegroundsJoinEventArgs() : base() { }
    public BattlegroundsJoinEventArgs( int statusCode, Dictionary<string, object> data )
        : base(statusCode, data) { }
}

public class BattlegroundsJoin : ServerRequest
{
    private const string ENDPOINT = "/battlegrounds/join";

    private string mRealmId;
    private Faction mFaction;

    public string RealmId { get { return mRealmId; } }
    public Faction Faction { get { return mFaction; } }


    public BattlegroundsJoinEventArgs response
    {
        get { return internalResponse as BattlegroundsJoinEventArgs; }
    }

    /// <summary>
    /// With the parameterless form both fields keep their defaults, so a null realmId and the
    /// default faction are what get posted.
    /// </summary>
    public BattlegroundsJoin() { }
    public BattlegroundsJoin( string realmId, Faction faction ) { mRealmId = realmId; mFaction = faction; }

    public override GameRequests RequestType() { return GameRequests.BATTLEGROUNDS_JOIN; }

    public override ServerRequestArgs GetServerRequestArgs()
    {
        serverRequestArgs.endpoint = ENDPOINT;
        serverRequestArgs.httpMethod = HTTPMethods.Post;
        var payload = new Dictionary<string, object>();

        payload["realmId"] = mRealmId;
        // Sent as the enum member name rather than its number.
        payload["faction"] = mFaction.ToString();

        serverRequestArgs.payload = payload;

        return serverRequestArgs;
    }



    public override void SetResponse( int statusCode, Dictionary<string, object> jsonData )
    {
        // Success and any data come only from the base class parsing.
        internalResponse = new BattlegroundsJoinEventArgs( statusCode, jsonData );
    }

    public override void Dispose() { base.Dispose(); }
}
