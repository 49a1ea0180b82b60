/*
 * The three strings given to the constructor go unchanged into the body of a POST to the chat
 * server. The reply is not parsed: SetResponse keeps a plain ServerEventArgs with the status code
 * and raw JSON, and callers read it back through response.
 */
using System.Collections.Generic;
using BestHTTP;

/// <summary>
/// Reports one message of a chat room to the chat server's moderators, with the reason picked by
/// the player.
/// </summary>
public class ChatReportRequest : ServerRequest
{
	private const string ENDPOINT = "/chat/report";

	private string room;
	private string messageId;
	private string reason;

	public ChatReportRequest(string room, string messageId, string reason)
	{
		this.room = room;
		this.messageId = messageId;
		this.reason = reason;
	}

	public ServerEventArgs response
	{
		get {
			return internalResponse;
		}
	}

	public override ServerType ServerTarget()
	{
		return ServerType.CHAT_SERVER;
	}

	public override GameRequests RequestType()
	{
		return GameRequests.CHAT_REPORT;
	}

	public override ServerRequestArgs GetServerRequestArgs()
	{
		serverRequestArgs.endpoint = ENDPOINT;
		serverRequestArgs.httpMethod = HTTPMethods.Post;
		serverRequestArgs.payload["room"] = room;
		serverRequestArgs.payload["messageId"] = messageId;
		serverRequestArgs.payload["reason"] = reason;
		return serverRequestArgs;
	}

	public override void SetResponse(int statusCode, Dictionary<string, object> jsonData)
	{
		// Unlike ChatRequest and ChatRoomStatusRequest, no subclass of ServerEventArgs is built
		// here, so the status code and JSON are the only result.
		internalResponse = new ServerEventArgs(statusCode, jsonData);
	}

	public override void Dispose() { base.Dispose(); }
}
