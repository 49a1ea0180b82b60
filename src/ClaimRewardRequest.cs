/*
 * Claims a realm reward by posting the realm and reward ids. It then reads the new currency
 * balance and any inventory items the reply lists.
 */
using System.Collections.Generic;
using BestHTTP;
using GarleVel.Utils;
using GameData;

public class ClaimRewardEventArgs : ServerEventArgs
{
    public ResourceCurrency currency;
    public int balance;
    public ELNERO_List<RealmInventoryItem> inventory = new ELNERO_List<RealmInventoryItem>();

    public ClaimRewardEventArgs() : base() { }
    public ClaimRewardEventArgs(int statusCode, Dictionary<string, object> data)
        : base(statusCode, data)
    {
        currency = DataAccessHelper.GetEnum<ResourceCurrency>( "currency", data );
        balance = DataAccessHelper.GetInt( "balance", data );

        // Inventory is parsed only when the key exists; an absent key leaves the list empty.
        if ( data.ContainsKey( "inventory" ) )
        {
            IList<object> inventoryList = DataAccessHelper.GetList( "inventory", data );

            for ( int i = 0; i < inventoryList.Count; i++ )
            {
                // Each element becomes a RealmInventoryItem, kept in server order.
                inventory.Add( new RealmInventoryItem( inventoryList[ i ] as IDictionary<string, object> ) );
            }
        }
    }
}

public class ClaimRewardRequest : ServerRequest
{
    private const string ENDPOINT = "/realm/reward/claim";

    private string realmId;
    private string rewardId;

    /// <summary>
    /// Leaves both ids null, and null is then what gets posted.
    /// </summary>
    public ClaimRewardRequest() 
    {
    }

    public ClaimRewardRequest(string realmId, string rewardId) 
    {
        this.realmId = realmId;
        this.rewardId = rewardId;
    }

    public ClaimRewardEventArgs response
    {
        get { return internalResponse as ClaimRewardEventArgs; }
    }
    
    public override GameRequests RequestType() { return GameRequests.CLAIM_REWARD; }

    public override ServerRequestArgs GetServerRequestArgs()
    {
        serverRequestArgs.endpoint = ENDPOINT;
        serverRequestArgs.httpMethod = HTTPMethods.Post;
        // A new dictionary replaces the payload, so the payload holds only these two keys.
        var payload = new Dictionary<string, object>();

        payload["realmId"] = this.realmId;
        payload["rewardId"] = this.rewardId;
        serverRequestArgs.payload = payload;

        return serverRequestArgs;
    }


    public override void SetResponse( int statusCode, Dictionary<string, object> jsonData )
    {
        internalResponse = new ClaimRewardEventArgs( statusCode, jsonData );
    }

    public override void Dispose() { base.Dispose(); }
}
