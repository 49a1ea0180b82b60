/*
 * Posts the player's votes for a tile in a battlegrounds voting slot, and keeps the raw reply data
 * only when the server reports success. The constructor copies the ids out of the tile and the
 * voting slot. GetServerRequestArgs sends them with the vote count and a sequence number.
 */
using System.Collections.Generic;
using BestHTTP;
using GameData;
using GarleVel.Utils;

public class BattlegroundsVotingEventArgs : ServerEventArgs
{
    public Dictionary<string, object> data;
    public BattlegroundsVotingEventArgs() : base() { }
    public BattlegroundsVotingEventArgs( int statusCode, Dictionary<string, object> data )
        : base(statusCode, data) 
    {
        // On failure, data stays null, so callers must check success before reading it.
        if ( !success )
        {
            return;
        }

        // Keeps the same dictionary instance that was passed in.
        this.data = data;

    }
}

public class BattlegroundsVotingRequest : ServerRequest
{
    private const string ENDPOINT = "/battlegrounds/vote";

    private int    numVotes;
    private string votingInstanceId;
    private string tileId;
    /// <summary>
    /// Starts at 1 and is sent as "seq".
    /// </summary>
    private int    seq = 1;

    public BattlegroundsVotingEventArgs response
    {
        get { return internalResponse as BattlegroundsVotingEventArgs; }
    }
    
    /// <summary>
    /// votingSlot.ID and tile.id are read at construction, so neither argument may be null here.
    /// </summary>
    public BattlegroundsVotingRequest(int votesCast, BattlegroundsTileInstance tile, BattlegroundsVotingData votingSlot)
    {
        numVotes = votesCast;
        votingInstanceId = votingSlot.ID;
        tileId = tile.id;
    }
    public override GameRequests RequestType() { return GameRequests.BATTLEGROUNDS_VOTING; }

    public override ServerRequestArgs GetServerRequestArgs()
    {
        serverRequestArgs.endpoint = ENDPOINT;
        serverRequestArgs.httpMethod = HTTPMethods.Post;

        serverRequestArgs.payload[ "votes" ] = numVotes;
        serverRequestArgs.payload[ "instance" ] = votingInstanceId;
        serverRequestArgs.payload[ "tile" ] = tileId;
        serverRequestArgs.payload[ "seq" ] = seq;

        return serverRequestArgs;
    }



    public override void SetResponse( int statusCode, Dictionary<string, object> jsonData )
    {
        internalResponse = new BattlegroundsVotingEventArgs( statusCode, jsonData );
    }

    public override void Dispose() { base.Dispose(); }
}
