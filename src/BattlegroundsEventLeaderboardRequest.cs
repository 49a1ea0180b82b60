/*
 * Requests one page of an event leaderboard for a realm and parses the reply into rank bounds plus
 * a list of entries. The query is built from constructor values, and paging and faction are added
 * only when set. SetResponse hands the JSON to BattlegroundsEventLeaderboardDataArgs, which turns
 * each element of "scores" into a BattlegroundsEventLeaderboardEntry. The response property
 * returns that parsed object once SetResponse has run, and null before then.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BestHTTP;
using GameData;
using GarleVel.Utils;

public class BattlegroundsEventLeaderboardDataArgs : ServerEventArgs
{
    public int startRank;
    public int endRank;
    public int pageSize;

    /// <summary>
    /// The list starts empty, so a reply without entries still yields a usable list instead of
    /// null.
    /// </summary>
    public ELNERO_List<BattlegroundsEventLeaderboardEntry> scores = new ELNERO_List<BattlegroundsEventLeaderboardEntry>();

    public BattlegroundsEventLeaderboardDataArgs() : base() { }

    public BattlegroundsEventLeaderboardDataArgs( int statusCode, Dictionary<string, object> data ) : base(statusCode, data)
    {
        startRank = DataAccessHelper.GetInt( "startRank", data );
        endRank = DataAccessHelper.GetInt( "endRank", data );
        pageSize = DataAccessHelper.GetInt( "pageSize", data );

        // Entries are added in the order the server lists them. An element that is not a
        // dictionary reaches the entry constructor as null.
        IList<object> scoreList = DataAccessHelper.GetList( "scores", data );

        for ( int i = 0; i < scoreList.Count; i++ )
        {
            scores.Add( new BattlegroundsEventLeaderboardEntry( scoreList[ i ] as IDictionary<string, object> ) );
        }
    }
}

public class BattlegroundsEventLeaderboardRequest : ServerRequest
{
    protected const string ENDPOINT = "/leaderboard/bg-event/";

    private string eventId;
    private string realmId;
    private int num;
    private int start;
    private string homeNation;
    private Faction faction;




    /// <summary>
    /// num and start default to 0. At 0 they are left out of the query, so the server's own paging
    /// applies.
    /// </summary>
    public BattlegroundsEventLeaderboardRequest( string eventId, string realmId, int num = 0, int start = 0 )
    {
        this.eventId = eventId;
        this.realmId = realmId;
        this.num = num;
        this.start = start;
    }

    /// <summary>
    /// Chains to the first constructor, then sets the faction filter.
    /// </summary>
    public BattlegroundsEventLeaderboardRequest( string eventId, string realmId, Faction faction, int num = 0, int start = 0 ) : this( eventId, realmId, num, start )
    {
        this.faction = faction;
    }

    public override ServerRequestArgs GetServerRequestArgs()
    {
        serverRequestArgs.httpMethod = HTTPMethods.Get;

        // This check runs before any URL building, so a missing realm makes GetServerRequestArgs
        // throw ArgumentException instead of producing a request.
        if ( String.IsNullOrEmpty( realmId ) )
        {
            throw new ArgumentException( "realmId is required" );
        }

        StringBuilder endpoint = new StringBuilder( ENDPOINT );

        // Both identifiers are escaped so characters such as spaces or "&" cannot split the path
        // or query. For example, eventId "spring", realmId "r1" and num 50 give
        // "/leaderboard/bg-event/spring?realmId=r1&num=50".
        endpoint.Append( Uri.EscapeDataString( eventId ) );
        endpoint.Append( "?realmId=" + Uri.EscapeDataString( realmId ) );

        if ( num > 0 )
        {
            endpoint.Append( "&num=" + num );
        }

        if ( start > 0 )
        {
            endpoint.Append( "&start=" + start );
        }

        // Faction.NONE is what the faction-less constructor leaves behind, and it means no
        // faction filter is sent.
        if ( faction != Faction.NONE )
        {
            endpoint.Append( "&faction=" + faction.ToString() );
        }

        serverRequestArgs.endpoint = endpoint.ToString();

        return serverRequestArgs;
    }

    public override void SetResponse( int statusCode, Dictionary<string, object> jsonData )
    {
        internalResponse = new BattlegroundsEventLeaderboardDataArgs( statusCode, jsonData );
    }

    public override void Dispose() { base.Dispose(); }

    public BattlegroundsEventLeaderboardDataArgs response
    {
        get
        {
            return internalResponse as BattlegroundsEventLeaderboardDataArgs;
        }
    }

    public override GameRequests RequestType() { return GameRequests.BATTLEGROUNDS_EVENT_LEADERBOARD; }
}
