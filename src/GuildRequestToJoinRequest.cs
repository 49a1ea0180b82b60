/*
 * Asks to join a guild by POST, optionally citing an invite id, and turns error codes into
 * localized messages for the player.
 */
using System.Collections.Generic;
using BestHTTP;
using GameData;
using GarleVel.Utils;

public class GuildRequestToJoinEventArgs : ServerEventArgs
{
	public GuildRequestToJoinEventArgs(int statusCode, Dictionary<string, object> jsonData) : base(statusCode, jsonData)
	{

	}
}

public class GuildRequestToJoinRequest : ServerRequest
{
	private const string ENDPOINT = "/guild/join-request/new";
	
	private string guildId;
	private string inviteId;
	
	/// <summary>
	/// inviteId defaults to null, which makes a plain join request with no invite.
	/// </summary>
	public GuildRequestToJoinRequest(string guildId, string inviteId = null)
	{
		this.guildId = guildId;
		this.inviteId = inviteId;
	}

	public GuildRequestToJoinEventArgs response {
		get {
			return internalResponse as GuildRequestToJoinEventArgs;
		}
	}
	
	public override GameRequests RequestType()
	{
		return GameRequests.GUILD_REQUEST_TO_JOIN;
	}
	
	public override ServerRequestArgs GetServerRequestArgs()
	{
		serverRequestArgs.endpoint = ENDPOINT;
		serverRequestArgs.httpMethod = BestHTTP.HTTPMethods.Post;
		serverRequestArgs.payload["guildId"] = guildId;
		// A null or empty invite id leaves the "inviteId" key out of the payload.
		if(!string.IsNullOrEmpty(inviteId)) {
			serverRequestArgs.payload["inviteId"] = inviteId;
		}
		return serverRequestArgs;
	}
	
	public override void SetResponse(int statusCode, Dictionary<string, object> jsonData)
	{
		internalResponse = new GuildRequestToJoinEventArgs(statusCode, jsonData);
	}
	
	public string GetUserErrorMessage() {
		// A null error gives the generic join failure. 903 and 904 share one message; 901, 906,
		// 908, 909 and 2 each have their own; any other code gives the generic text.
		if(error == null) {
			return Localization.Get("guild.join.fail");
		}
		
		switch(error.errorCode) {
		case 901:
			return Localization.Get("guild.error.alreadyInGuild");
		case 903:
		case 904:
			return Localization.Get("guild.error.noPermission");
		case 906:
			return Localization.Get("guild.error.closed");
		case 908:
			return Localization.Get("guild.invite.wrongfaction");
		case 909:
			return Localization.Get("guild.join.fail.full");
		case 2:
			return Localization.Get("guild.error.requestNotFound");
		default:
			return Localization.Get("guild.join.fail");
		}
	}
}
