/*
 * Lets a member leave a guild by POST and optionally names a new leader by realm id. The two
 * constructors differ only in whether they set that id.
 */
using System;
using System.Collections.Generic;
using GarleVel.Utils;
using BestHTTP;
using GameData;

public class GuildLeaveEventArgs : ServerEventArgs
{
	public GuildLeaveEventArgs(int statusCode, Dictionary<string, object> jsonData) : base(statusCode, jsonData) {}
}

public class GuildLeaveRequest : ServerRequest
{
	private const string ENDPOINT = "/guild/member/leave";
	
	private string guildId;
	private string realmId;
	private GuildMemberRole role;
	private string newLeaderId;
	
	public GuildLeaveRequest(string guildId, string realmId)
	{
		this.guildId = guildId;
		this.realmId = realmId;
	}
	
	public GuildLeaveRequest(string guildId, string realmId, string newLeaderRealmId)
	{
		this.guildId = guildId;
		this.realmId = realmId;
		// Only this constructor sets newLeaderId; the two-argument constructor leaves it null.
		this.newLeaderId = newLeaderRealmId;
	}
	
	public GuildLeaveEventArgs response {
		get {
			return internalResponse as GuildLeaveEventArgs;
		}
	}
	
	public override GameRequests RequestType() {
		return GameRequests.GUILD_LEAVE;
	}
	
	public override ServerRequestArgs GetServerRequestArgs() {
		serverRequestArgs.endpoint = ENDPOINT;
		serverRequestArgs.httpMethod = BestHTTP.HTTPMethods.Post;
		serverRequestArgs.payload["guildId"] = guildId;
		serverRequestArgs.payload["rId"] = realmId;
		// A null or empty leader id omits the "newLeaderId" key entirely instead of sending an
		// empty value.
		if(!String.IsNullOrEmpty(newLeaderId)) {
			serverRequestArgs.payload["newLeaderId"] = newLeaderId;
		}
		
		return serverRequestArgs;
	}
	
	public override void SetResponse(int statusCode, Dictionary<string, object> jsonData) {
		internalResponse = new GuildLeaveEventArgs(statusCode, jsonData);
	}
}
