/*
 * Asks the server to claim the player's bonus with a GET request. From the reply it reads the
 * claimed amount, the currency and new balance, and the bonus details.
 */
using System.Collections.Generic;
using BestHTTP;
using GarleVel.Utils;
using GameData;

public class BonusClaimDataArgs : ServerEventArgs
{
    public BonusClaimData bonusClaimData;
    public int amountClaimed;
    public ResourceCurrency currency;
    public int balance;

    /// <summary>
    /// This is the only constructor, so every instance is built from a status code and reply data.
    /// </summary>
    public BonusClaimDataArgs( int statusCode, Dictionary<string, object> data ) : base( statusCode, data )
    {
        currency = DataAccessHelper.GetEnum<ResourceCurrency>( "currency", data );
        balance = DataAccessHelper.GetInt( "balance", data );
        amountClaimed = DataAccessHelper.GetInt( "amount", data );

        // The indexer is used directly, so a reply without a "bonus" key throws
        // KeyNotFoundException. A value that is not a dictionary reaches BonusClaimData as null.
        IDictionary<string, object> bonusData = data[ "bonus" ] as IDictionary<string, object>;

        bonusClaimData = new BonusClaimData( bonusData );
    }
}

public class BonusClaimRequest : ServerRequest
{
    private const string ENDPOINT = "/player/bonus-claim";

    public BonusClaimRequest()
    {

    }

    public BonusClaimDataArgs response
    {
        get
        {
            return internalResponse as BonusClaimDataArgs ;
        }
    }
    
    public override GameRequests RequestType() { return GameRequests.CLAIM_BONUS; }

    public override ServerRequestArgs GetServerRequestArgs()
    {
        serverRequestArgs.endpoint = ENDPOINT;
        // No payload is set; the endpoint alone identifies the claim.
        serverRequestArgs.httpMethod = HTTPMethods.Get;

        return serverRequestArgs;
    }

    public override void SetResponse( int statusCode, Dictionary<string, object> jsonData )
    {
        internalResponse = new BonusClaimDataArgs( statusCode, jsonData );
    }

    public override void Dispose() { base.Dispose(); }
}
