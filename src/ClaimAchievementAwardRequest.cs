/*
 * Claims the reward for a completed achievement level and reads the resulting currency and balance
 * from the reply. The constructor sets the achievement id, level and crystal amount in public
 * fields, which are posted as "id", "level" and "reward".
 */
using System.Collections.Generic;
using BestHTTP;
using GameData;
using GarleVel.Utils;

public class ClaimAchievementAwardResponseEventArgs : ServerEventArgs
{
    public ClaimAchievementAwardResponseEventArgs() : base() { }
    public ClaimAchievementAwardResponseEventArgs( int statusCode, Dictionary<string, object> data )
        : base(statusCode, data) 
    {
        // Both values are read whether or not the call succeeded.
        currency = DataAccessHelper.GetEnum<ResourceCurrency>( "currency", data );
        balance = DataAccessHelper.GetInt( "balance", data );
    }

    public ResourceCurrency currency;
    public int balance;
}

public class ClaimAchievementAwardRequest : ServerRequest
{
    private const string ENDPOINT = "/player/achievement/claim";

    /// <summary>
    /// These fields are public and writable. A caller can change them between construction and
    /// GetServerRequestArgs, and the changed values are the ones sent.
    /// </summary>
    public string achievementId;
    public int    completedLevel;
    public int    crystalReward;

    public ClaimAchievementAwardResponseEventArgs response
    {
        get { return internalResponse as ClaimAchievementAwardResponseEventArgs; }
    }

    public ClaimAchievementAwardRequest( string achievementId, int completedLevel, int crystalReward )
    {
        this.achievementId = achievementId;
        this.completedLevel = completedLevel;
        this.crystalReward = crystalReward;
    }

    public override GameRequests RequestType() { return GameRequests.CLAIM_ACHIEVEMENT_REWARD; }

    public override ServerRequestArgs GetServerRequestArgs()
    {
        serverRequestArgs.endpoint = ENDPOINT;
        serverRequestArgs.httpMethod = HTTPMethods.Post;

        serverRequestArgs.payload[ "id" ] = this.achievementId;
        serverRequestArgs.payload[ "level" ] = this.completedLevel;
        serverRequestArgs.payload[ "reward" ] = this.crystalReward;

        return serverRequestArgs;
    }



    public override void SetResponse( int statusCode, Dictionary<string, object> jsonData )
    {
        internalResponse = new ClaimAchievementAwardResponseEventArgs( statusCode, jsonData );
    }

    public override void Dispose() { base.Dispose(); }
}
