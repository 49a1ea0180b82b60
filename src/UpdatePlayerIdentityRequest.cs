/*
 * Builds a POST request that either updates or deletes a player identity, as chosen once by the
 * constructor flag. RequestType and GetServerRequestArgs both branch on that flag to pick the
 * delete or update request kind and endpoint. In either case the payload is the encoded identity.
 * SetResponse stores the reply for the response property.
 */
using System.Collections.Generic;
using BestHTTP;
using GarleVel.Player;

public class UpdatePlayerIdentityRequest : ServerRequest
{

    const string ENDPOINT_UPDATE_IDENTITY = "/player/account/identity";
    const string ENDPOINT_DELETE_IDENTITY = "/player/account/identity/delete";

    bool deleteOperation;

    public PlayerIdentity identity;

    public UpdatePlayerIdentityRequest(PlayerIdentity newIdentity, bool removeIdentity = false)
    {
        // Defaults to an update. Passing true makes the same identity a delete request.
        deleteOperation = removeIdentity;
        identity = newIdentity;
    }

    public PlayerAccountUpdateEventArgs response
    {
        get
        {
            return (internalResponse as PlayerAccountUpdateEventArgs);
        }
    }

    public override GameRequests RequestType()
    {
        if (deleteOperation)
        {
            return GameRequests.DELETE_ACCOUNT_IDENTITY;
        }
        return GameRequests.UPDATE_ACCOUNT_IDENTITY;
    }
    
    public override ServerRequestArgs GetServerRequestArgs()
    {
        if (deleteOperation)
        {
            serverRequestArgs.endpoint = ENDPOINT_DELETE_IDENTITY;
        }
        else
        {
            serverRequestArgs.endpoint = ENDPOINT_UPDATE_IDENTITY;
        }

        serverRequestArgs.httpMethod = HTTPMethods.Post;
        // Replaces the whole payload with the identity's encoding, so identity must be non-null
        // before this runs.
        serverRequestArgs.payload = identity.Encode();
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
