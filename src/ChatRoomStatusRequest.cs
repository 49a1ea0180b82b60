/*
 * Sends no body. Both since and the room list go into the query string of a GET, and the reply
 * becomes a ChatRoomStatusArgs holding a count of new messages per room.
 */
using System;
using System.Collections.Generic;
using BestHTTP;

/// <summary>
/// Asks the chat server whether the given rooms got messages after since, without fetching them.
/// </summary>
public class ChatRoomStatusRequest : ServerRequest
{
	private const string ENDPOINT = "/chat/status";

	private DateTime since;
	private string[] rooms;

	public ChatRoomStatusRequest(DateTime since, string[] rooms)
	{
		this.since = since;
		this.rooms = rooms;
	}

	public ChatRoomStatusArgs response
	{
		get {
			return internalResponse as ChatRoomStatusArgs;
		}
	}

	public override ServerType ServerTarget()
	{
		return ServerType.CHAT_SERVER;
	}

	public override GameRequests RequestType()
	{
		return GameRequests.CHAT_ROOM_STATUS;
	}

	public override ServerRequestArgs GetServerRequestArgs()
	{
		// The rooms are joined with commas and escaped as one value, so "a" and "b" give
		// rooms=a%2Cb. rooms must not be null, or string.Join throws.
		serverRequestArgs.endpoint = string.Format("{0}?since={1}&rooms={2}", ENDPOINT,
			ServerTime.LocalTimeToServerMs(since), Uri.EscapeDataString(string.Join(",", rooms)));
		serverRequestArgs.httpMethod = HTTPMethods.Get;
		return serverRequestArgs;
	}

	public override void SetResponse(int statusCode, Dictionary<string, object> jsonData)
	{
		internalResponse = new ChatRoomStatusArgs(statusCode, jsonData);
	}

	public override void Dispose() { base.Dispose(); }
}
