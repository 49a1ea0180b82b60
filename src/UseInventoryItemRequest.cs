/*
 * Builds a POST request to use a quantity of a realm inventory item. The realm id goes in the path
 * and the encoded item and count go in the body. The reply is parsed into UseItemEventArgs.
 */
using System.Collections.Generic;
using BestHTTP;
using GameData;

public class UseInventoryItemRequest : ServerRequest
{
    const string ENDPOINT = "/realm/inventory/{0}/use";

    RealmInventoryItem item;

    int qty;

    string realmId;

    public UseInventoryItemRequest()
    {

    }

	public UseInventoryItemRequest(RealmInventoryItem item, int qty, string realmId)
    {
        this.item = item;
        this.qty = qty;
        this.realmId = realmId;
    }

    public UseItemEventArgs response
    {
        get
        {
            return  internalResponse as UseItemEventArgs;
        }
    }

    public override GameRequests RequestType()
    {
        return GameRequests.USE_INVENTORY_ITEM;
    }
    
    public override ServerRequestArgs GetServerRequestArgs()
    {
        // Example: realm id r1 gives /realm/inventory/r1/use.
        serverRequestArgs.endpoint = string.Format(ENDPOINT, realmId);
        serverRequestArgs.httpMethod = HTTPMethods.Post;
        // A fresh dictionary replaces the inherited payload instead of adding keys to it.
        Dictionary<string, object> payload = new Dictionary<string, object>();
        payload["item"] = item.Encode();
        payload["qty"] = qty;
        serverRequestArgs.payload = payload;

        return serverRequestArgs;
    }

    public override void SetResponse(int statusCode, Dictionary<string, object> jsonData)
    {
        internalResponse = new UseItemEventArgs(statusCode, jsonData);
    }

    public override void Dispose()
    {
        base.Dispose();
    }

}
