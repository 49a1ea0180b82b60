/*
 * Posts the id of one inbox message for deletion and parses the reply as InboxDataArgs.
 */
using System.Collections.Generic;
using BestHTTP;

public class DeleteInboxMessageRequest : ServerRequest
{
    private const string ENDPOINT = "/inbox/delete-message";

    private string messageId;
    
    public DeleteInboxMessageRequest( string messageId )
    {
        this.messageId = messageId;
    }

    public InboxDataArgs response
    {
        get { return internalResponse as InboxDataArgs; }
    }

    public override GameRequests RequestType() { return GameRequests.INBOX_DELETE; }

    public override ServerRequestArgs GetServerRequestArgs()
    {
        serverRequestArgs.endpoint = ENDPOINT;
        serverRequestArgs.httpMethod = HTTPMethods.Post;
        // Sent under "msgId"; a null id is posted as is.
        serverRequestArgs.payload["msgId"] = this.messageId;

        return serverRequestArgs;
    }

    public override void SetResponse( int statusCode, Dictionary<string, object> jsonData )
    {
        internalResponse = new InboxDataArgs( statusCode, jsonData );
    }
}
