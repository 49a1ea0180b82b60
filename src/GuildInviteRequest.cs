/*
 * Invites a player to a guild by POSTing the guild, player and realm ids. The reply is wrapped in
 * GuildInviteEventArgs, whose constructor reads nothing beyond what the base class reads.
 */
using System.Collections.Generic;
using GameData;
using GarleVel.Utils;

public class GuildInviteEventArgs : ServerEventArgs
{
	public GuildData guildData;

	public GuildInviteEventArgs(int statusCode, Dictionary<string, object> jsonData) : base(statusCode, jsonData)
	{
	}
}

public class GuildInviteRequest : ServerRequest
{
	private const string ENDPOINT = "/guild/invite/new";
	
	private string guildId;
	private string playerId;
	private string realmId;
	
	public GuildInviteRequest(string guildId, string playerId, string realmId)
	{
		this.guildId = guildId;
		this.playerId = playerId;
		this.realmId = realmId;
	}
	
	public GuildInviteEventArgs response {
		get {
			return internalResponse as GuildInviteEventArgs;
		}
	}
	
	public override GameRequests RequestType()
	{
		return GameRequests.GUILD_INVITE;
	}
	
	public override ServerRequestArgs GetServerRequestArgs()
	{
		serverRequestArgs.endpoint = ENDPOINT;
		serverRequestArgs.httpMethod = BestHTTP.HTTPMethods.Post;
		// All three ids are sent as given, since none of them is checked here.
		serverRequestArgs.payload["guildId"] = guildId;
		serverRequestArgs.payload["playerId"] = playerId;
		serverRequestArgs.payload["realmId"] = realmId;
		return serverRequestArgs;
	}
	
	public override void SetResponse(int statusCode, Dictionary<string, object> jsonData)
	{
		internalResponse = new GuildInviteEventArgs(statusCode, jsonData);
	}
}
