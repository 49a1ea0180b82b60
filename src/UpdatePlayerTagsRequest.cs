/*
 * Builds a POST request that sends player tags, given either as a list or as one tag wrapped in a
 * new list. The reply is stored as a PlayerAccountUpdateEventArgs.
 */
using System.Collections.Generic;
using BestHTTP;


public class UpdatePlayerTagsRequest : ServerRequest
{

    const string ENDPOINT = "/player/tag";
    List<string> tags;

    public UpdatePlayerTagsRequest(List<string> tags)
    {
        // Keeps the caller's list itself, so changes made to it before the request is built show
        // up in the payload.
        this.tags = tags;
    }

    public UpdatePlayerTagsRequest(string newTag)
    {
        tags = new List<string>();
        tags.Add(newTag);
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
        return GameRequests.UPDATE_PLAYER_TAGS;
    }
    
    public override ServerRequestArgs GetServerRequestArgs()
    {
        serverRequestArgs.endpoint = ENDPOINT;
        serverRequestArgs.httpMethod = HTTPMethods.Post;
        // The list goes into the payload as is, not joined into a string.
        serverRequestArgs.payload["tags"] = tags;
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
