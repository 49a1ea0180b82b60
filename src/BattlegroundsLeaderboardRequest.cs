/*
 * Requests one page of the battlegrounds star leaderboard for a realm, optionally narrowed to a
 * home nation and a faction, and parses the page into rank bounds and entries. The three
 * constructors chain to one that stores realm, nation and paging. GetServerRequestArgs turns those
 * values into an escaped GET URL. SetResponse wraps the JSON in BattlegroundsLeaderboardDataArgs,
 * which is read back through the response property.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BestHTTP;
using GameData;
using GarleVel.Utils;

public class BattlegroundsLeaderboardDataArgs : ServerEventArgs
{
    public int startRank;
    public int endRank;
    public int pageSize;

    /// <summary>
    /// Declared as IList but filled with an ELNERO_List. It starts empty, so a reply with no scores
    /// still gives a list.
    /// </summary>
    public IList<BattlegroundsLeaderboardEntry> scores = new ELNERO_List<BattlegroundsLeaderboardEntry>();

    public BattlegroundsLeaderboardDataArgs() : base() { }

    public BattlegroundsLeaderboardDataArgs( int statusCode, Dictionary<string, object> data ) : base(statusCode, data)
    {
        startRank = DataAccessHelper.GetInt( "startRank", data );
        endRank = DataAccessHelper.GetInt( "endRank", data );
        pageSize = DataAccessHelper.GetInt( "pageSize", data );

        IList<object> scoreList = DataAccessHelper.GetList( "scores", data );

        // Each "scores" element becomes one BattlegroundsLeaderboardEntry, kept in server order.
        for ( int i = 0; i < scoreList.Count; i++ )
        {
            scores.Add( new BattlegroundsLeaderboardEntry( scoreList[ i ] as IDictionary<string, object> ) );
        }
    }
}

public class BattlegroundsLeaderboardRequest : ServerRequest
{
    protected const string ENDPOINT = "/leaderboard/bg-stars/";

    private string realmId;
    private int num;
    private int start;
    private string homeNation;
    private Faction faction;

    public BattlegroundsLeaderboardRequest( string realmId, string homeNation, int num = 0, int start = 0 )
    {
        this.realmId = realmId;
        this.homeNation = homeNation;
        this.num = num;
        this.start = start;
    }

    /// <summary>
    /// Without a home nation, the query carries "--" as the nation value.
    /// </summary>
    public BattlegroundsLeaderboardRequest( string realmId, int num = 0, int start = 0 ) : this( realmId, "--", num, start ) { }

    /// <summary>
    /// The faction is added as a filter only when it is not NONE; otherwise the request matches the
    /// one built without a faction.
    /// </summary>
    public BattlegroundsLeaderboardRequest( string realmId, string homeNation, GameData.Faction faction, int num = 0, int start = 0 ) : this( realmId, homeNation, num, start )
    {
        this.faction = faction;
    }

    public override ServerRequestArgs GetServerRequestArgs()
    {
        serverRequestArgs.endpoint = "/leaderboard/bg/";
        serverRequestArgs.httpMethod = HTTPMethods.Get;

        // Throws ArgumentException when realmId is null or empty, before the URL is assembled.
        if ( String.IsNullOrEmpty( realmId ) )
        {
            throw new ArgumentException( "realmId is required" );
        }
        StringBuilder endpoint = new StringBuilder( ENDPOINT );

        endpoint.Append( Uri.EscapeDataString( realmId ) );
        // homeNation is escaped too. For example, realmId "r1" from the short constructor with
        // start 20 gives "/leaderboard/bg-stars/r1?homeNation=--&start=20".
        endpoint.Append( "?homeNation=" + Uri.EscapeDataString( homeNation ) );

        // A zero or negative count or start is left out of the query.
        if ( num > 0 )
        {
            endpoint.Append( "&num=" + num );
        }

        if ( start > 0 )
        {
            endpoint.Append( "&start=" + start );
        }

        // The faction filter is added only when a faction other than NONE was supplied.
        if ( faction != Faction.NONE )
        {
            endpoint.Append( "&faction=" + faction.ToString() );
        }

        serverRequestArgs.endpoint = endpoint.ToString();

        return serverRequestArgs;
    }

    public override void SetResponse( int statusCode, Dictionary<string, object> jsonData )
    {
        internalResponse = new BattlegroundsLeaderboardDataArgs( statusCode, jsonData );
    }

    public override void Dispose() { base.Dispose(); }

    public BattlegroundsLeaderboardDataArgs response
    {
        get
        {
            return internalResponse as BattlegroundsLeaderboardDataArgs;
        }
    }

    public override GameRequests RequestType() { return GameRequests.BATTLEGROUNDS_REQUEST_LEADERBOARD; }
}
