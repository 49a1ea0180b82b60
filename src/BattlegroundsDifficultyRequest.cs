/*
 * Posts the player's chosen battlegrounds difficulty and wraps the server's reply in an event-args
 * type that adds nothing to the base parsing. The difficulty comes from the constructor and is
 * sent as its enum name under "difficulty".
 */
using System.Collections.Generic;
using BestHTTP;
using GameData;

public class BattlegroundsDifficultyEventArgs : ServerEventArgs
{
    public BattlegroundsDifficultyEventArgs() : base() { }
    public BattlegroundsDifficultyEventArgs( int statusCode, Dictionary<string, object> data )
        : base(statusCode, data) { }
}

public class BattlegroundsDifficultyRequest : ServerRequest
{
    private const string ENDPOINT = "/battlegrounds/player/difficulty";

    private GameData.BattlegroundsDifficulty mDiff;

    public GameData.BattlegroundsDifficulty Difficulty { get { return mDiff; } }


    public BattlegroundsDifficultyEventArgs response
    {
        get { return internalResponse as BattlegroundsDifficultyEventArgs; }
    }

    /// <summary>
    /// The parameterless form leaves mDiff at its default enum value, and that default is what gets
    /// posted.
    /// </summary>
    public BattlegroundsDifficultyRequest() { }
    public BattlegroundsDifficultyRequest( GameData.BattlegroundsDifficulty diff ) { mDiff = diff; }

    public override GameRequests RequestType() { return GameRequests.BATTLEGROUNDS_DIFFICULTY; }

    public override ServerRequestArgs GetServerRequestArgs()
    {
        serverRequestArgs.endpoint = ENDPOINT;
        serverRequestArgs.httpMethod = HTTPMethods.Post;
        var payload = new Dictionary<string, object>();

        // ToString gives the enum member name, so the server receives text rather than the numeric
        // value.
        payload["difficulty"] = mDiff.ToString();

        serverRequestArgs.payload = payload;

        return serverRequestArgs;
    }



    public override void SetResponse( int statusCode, Dictionary<string, object> jsonData )
    {
        // Only the base class reads the reply; no difficulty-specific fields are parsed.
        internalResponse = new BattlegroundsDifficultyEventArgs( statusCode, jsonData );
    }

    public override void Dispose() { base.Dispose(); }
}
