using System;
using System.Collections.Generic;
using BestHTTP;

/// <summary>
/// Posts a message to a chat room (a message with no text only polls) and gets back up to count
/// messages of the room newer than since.
/// </summary>
public class ChatRequest : ServerRequest
{
	private const string ENDPOINT = "/chat/messages";

	private string room;
	private ChatMessage message;
	private DateTime since;
	private int count;

	public ChatRequest(string room, ChatMessage message, DateTime since, int count)
	{
		this.room = room;
		this.message = message;
		this.since = since;
		this.count = count;
	}

	public ChatRequestArgs response
	{
		get {
			return internalResponse as ChatRequestArgs;
		}
	}

	public override ServerType ServerTarget()
	{
		return ServerType.CHAT_SERVER;
	}

	public override GameRequests RequestType()
	{
		return GameRequests.CHAT_MESSAGE;
	}

	public override ServerRequestArgs GetServerRequestArgs()
	{
		serverRequestArgs.endpoint = ENDPOINT;
		serverRequestArgs.httpMethod = HTTPMethods.Post;

		serverRequestArgs.payload["room"] = room;
		// MinValue means the room is empty here, so everything the server keeps is asked for.
		serverRequestArgs.payload["since"] = since == DateTime.MinValue ? 0L : ServerTime.LocalTimeToServerMs(since);
		serverRequestArgs.payload["count"] = count;

		if (message != null && string.IsNullOrEmpty(message.text) == false) {
			serverRequestArgs.payload["text"] = message.text;
			if (message.attrs != null && message.attrs.Keys.Count > 0) {
				serverRequestArgs.payload["attrs"] = message.attrs.Encode();
			}
		}

		return serverRequestArgs;
	}

	public override void SetResponse(int statusCode, Dictionary<string, object> jsonData)
	{
		internalResponse = new ChatRequestArgs(statusCode, jsonData);
	}

	public override void Dispose() { base.Dispose(); }
}
