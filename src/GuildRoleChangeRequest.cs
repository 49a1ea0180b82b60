/*
 * Changes a guild member's role by POSTing the guild id, the target realm id and the new role,
 * with an optional new leader id.
 */
using System.Collections.Generic;
using GarleVel.Utils;
using BestHTTP;
using GameData;

public class GuildRoleChangeEventArgs : ServerEventArgs
{	
	public GuildRoleChangeEventArgs(int statusCode, Dictionary<string, object> jsonData) : base(statusCode, jsonData) {}
}

public class GuildRoleChangeRequest : ServerRequest
{
	private const string ENDPOINT = "/guild/member/role-change";
	
	private string guildId;
	private string realmId;
	private GuildMemberRole role;
	private string newLeaderId;

	public GuildRoleChangeRequest(string guildId, string targetRealmId, GuildMemberRole newRole, string newLeaderRealmId = null)
	{
		this.guildId = guildId;
		this.realmId = targetRealmId;
		this.role = newRole;
		newLeaderId = newLeaderRealmId;
	}

	public GuildRoleChangeEventArgs response {
		get {
			return internalResponse as GuildRoleChangeEventArgs;
		}
	}
	
	public override GameRequests RequestType() {
		return GameRequests.GUILD_ROLE_CHANGE;
	}
	
	public override ServerRequestArgs GetServerRequestArgs()
	{
		serverRequestArgs.endpoint = ENDPOINT;
		serverRequestArgs.httpMethod = BestHTTP.HTTPMethods.Post;
		serverRequestArgs.payload["guildId"] = guildId;
		serverRequestArgs.payload["rId"] = realmId;
		// The role enum is placed in the payload as is.
		serverRequestArgs.payload["newRole"] = role;
		// Unlike the leave request, only null omits this key here; an empty string is still sent
		// as "newLeaderId".
		if(newLeaderId != null) {
			serverRequestArgs.payload["newLeaderId"] = newLeaderId;
		}
		return serverRequestArgs;
	}
	
	public override void SetResponse(int statusCode, Dictionary<string, object> jsonData) {
		internalResponse = new GuildRoleChangeEventArgs(statusCode, jsonData);
	}
}
