/*
 * Asks the server for a PvP opponent and reads back the opposing realm, with optional faction and
 * friends-only filters. Each call to GetServerRequestArgs raises a static attempt counter shared
 * by every FindMatch, and ClearPvPState resets it to 1. Realm ids already matched, held by
 * PlayerDataManager, are sent under the filter. A reply with the "f" flag set clears that list.
 */
using System.Collections.Generic;
using BestHTTP;
using GameData;
using GarleVel.Player;
using GarleVel.Realm;
using GarleVel.Utils;

public class PvPMatchDataEventArgs : ServerEventArgs
{
    public PlayerAccount opposingPlayer;
    public Realm opposingRealm;

    public PvPMatchDataEventArgs() : base() { }
    public PvPMatchDataEventArgs(int statusCode, Dictionary<string, object> data)
        : base(statusCode, data)
    {
        IDictionary<string, object> realmData;

        // opposingRealm stays null when the reply has no "realm" object.
        if ( DataAccessHelper.TryGetObject( "realm", data, out realmData ) )
        {
            RealmInstance realm = new RealmInstance( realmData, true );
            this.opposingRealm = new Realm();
            this.opposingRealm.initialize( realm );
        }

        // The flag is read regardless of success, and the stored ids are cleared only when a
        // PlayerDataManager instance exists.
        bool flush = DataAccessHelper.GetBool( "f", data, false );

        if ( flush && PlayerDataManager.Instance != null )
        {
            PlayerDataManager.Instance.ClearRealmIdsAlreadyMatched();
        }
    }
}

public class FindMatch : ServerRequest
{
    private const string ENDPOINT = "/pvp/match";
    /// <summary>
    /// This counter is static, so it counts across all instances until ClearPvPState runs. The
    /// first request sends 1 and the next sends 2.
    /// </summary>
    private static int   findMatchAttempt = 1;

    private ELNERO_List<Faction> factionList;
    private bool friendsOnly;

    public PvPMatchDataEventArgs response
    {
        get { return internalResponse as PvPMatchDataEventArgs; }
    }

    public FindMatch()
    {
    }

    public FindMatch( IList<Faction> factions, bool friendsOnly = false )
    {
        // Only one or two factions are kept. Null, an empty list, or three or more factions leave
        // factionList null, so no faction filter is sent.
        if ( factions != null && factions.Count > 0 && factions.Count < 3 )
        {
            this.factionList = new ELNERO_List<Faction>();
            this.factionList.AddRange( factions );
        }
        this.friendsOnly = friendsOnly;
    }

    public override GameRequests RequestType() { return GameRequests.FIND_MATCH; }

    public override ServerRequestArgs GetServerRequestArgs()
    {
        serverRequestArgs.endpoint = ENDPOINT;
        serverRequestArgs.httpMethod = HTTPMethods.Post;

        // The post-increment sends the current value and then advances the counter.
        serverRequestArgs.payload[ "attempt" ] = findMatchAttempt++;

        // Holds the filter posted under "filter". For example, one faction, no matched realms and
        // friendsOnly false give only "factions" and "friendsOnly".
        var endpoint = new Dictionary<string, object>();

        // add faction fields if the list exists
        if (factionList != null && factionList.Count > 0) 
        {
            endpoint["factions"] = this.factionList.ToArray();
        }

        // Matched realm ids are added only when the list is non-empty.
        if ( PlayerDataManager.Instance != null && PlayerDataManager.Instance.RealmIdsAlreadyMatched.Count > 0 )
        {
            endpoint[ "realms" ] = PlayerDataManager.Instance.RealmIdsAlreadyMatched.ToArray();
        }

        // friendsOnly is always included in the filter, and it is false by default.
        endpoint["friendsOnly"] = friendsOnly;

        serverRequestArgs.payload[ "filter" ] = endpoint;

        return serverRequestArgs;
    }

    public override void SetResponse( int statusCode, Dictionary<string, object> jsonData )
    {
        internalResponse = new PvPMatchDataEventArgs( statusCode, jsonData );
    }

    public override void Dispose() { base.Dispose(); }

    /// <summary>
    /// True exactly when the constructor kept a faction list.
    /// </summary>
    public bool UsingFiltering() { return this.factionList != null && this.factionList.Count > 0; }

    public static void ClearPvPState() { findMatchAttempt = 1; }

}
