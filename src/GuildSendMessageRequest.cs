/*
 * Posts a message to a guild, optionally addressed to a single player, and expects a reply with
 * nothing beyond the base event args.
 */
using System.Collections.Generic;
using GarleVel.Utils;
using BestHTTP;
using GameData;

public class GuildSendMessageEventArgs : ServerEventArgs
{
	public GuildSendMessageEventArgs(int statusCode, Dictionary<string, object> jsonData) : base(statusCode, jsonData) {}
}

public class GuildSendMessageRequest : ServerRequest
{
	private const string ENDPOINT = "/guild/message";
	
	private string guildId;
	private string message;
	private string targetPlayerId;
	
	/// <summary>
	/// Leaving targetPlayerId null sends the message without any recipient key.
	/// </summary>
	public GuildSendMessageRequest(string guildId, string message, string targetPlayerId = null)
	{
		this.guildId = guildId;
		this.message = message;
		this.targetPlayerId = targetPlayerId;
	}
	
	public GuildSendMessageEventArgs response {
		get {
			return internalResponse as GuildSendMessageEventArgs;
		}
	}
	
	public override GameRequests RequestType() {
		return GameRequests.GUILD_MESSAGE;
	}
	
	public override ServerRequestArgs GetServerRequestArgs()
	{
		serverRequestArgs.endpoint = ENDPOINT;
		serverRequestArgs.httpMethod = BestHTTP.HTTPMethods.Post;
		serverRequestArgs.payload["guildId"] = guildId;
		serverRequestArgs.payload["message"] = message;
		
		if(targetPlayerId != null) {
			// The target goes out under the key "toPlayerId" rather than the field's name.
			serverRequestArgs.payload["toPlayerId"] = targetPlayerId;
		}
		
		return serverRequestArgs;
	}
	
	public override void SetResponse(int statusCode, Dictionary<string, object> jsonData) {
		internalResponse = new GuildSendMessageEventArgs(statusCode, jsonData);
	}
}
