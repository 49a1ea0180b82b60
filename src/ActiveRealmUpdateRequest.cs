/*
 * Builds a POST request that sets the account's active realm. The constructor stores the realm id,
 * GetServerRequestArgs puts it in the payload under "realmId", and SetResponse wraps the server's
 * reply so the response property can read it back.
 */
using System.Collections.Generic;
using BestHTTP;

public class ActiveRealmUpdateRequest : ServerRequest
{
    const string ENDPOINT = "/player/account/active-realm";
    string realmId;

    public ActiveRealmUpdateRequest(string realmId)
    {
        this.realmId = realmId;
    }

    public PlayerAccountUpdateEventArgs response
    {
        get
        {
            // Null if the stored response is not a PlayerAccountUpdateEventArgs.
            return (internalResponse as PlayerAccountUpdateEventArgs);
        }
    }

    public override GameRequests RequestType()
    {
        return GameRequests.UPDATE_ACCOUNT_ACTIVE_REALM;
    }

    public override ServerRequestArgs GetServerRequestArgs()
    {
        serverRequestArgs.endpoint = ENDPOINT;
        serverRequestArgs.httpMethod = HTTPMethods.Post;
        // Sets one key on the inherited payload instead of assigning a new dictionary.
        serverRequestArgs.payload["realmId"] = realmId;
        return serverRequestArgs;
    }

    public override void SetResponse(int statusCode, Dictionary<string, object> jsonData)
    {
        internalResponse = new PlayerAccountUpdateEventArgs(statusCode, jsonData);
    }

    public override void Dispose()
    {
        base.Dispose();
    }

}
