/*
 * Removes a member from a guild by POSTing the guild id and the member's realm id; the reply
 * carries nothing beyond the base event args.
 */
using System.Collections.Generic;
using GarleVel.Utils;
using BestHTTP;
using GameData;

public class GuildKickMemberEventArgs : ServerEventArgs {
	public GuildKickMemberEventArgs(int statusCode, Dictionary<string, object> jsonData) : base(statusCode, jsonData) {}
}

public class GuildKickMemberRequest : ServerRequest {
	private const string ENDPOINT = "/guild/member/kick";
	
	private string guildId;
	private string realmId;
	
	public GuildKickMemberRequest(string guildId, string realmId) {
		this.guildId = guildId;
		this.realmId = realmId;
	}
	
	public GuildKickMemberEventArgs response {
		get {
			return internalResponse as GuildKickMemberEventArgs;
		}
	}
	
	public override GameRequests RequestType() {
		return GameRequests.GUILD_KICK_MEMBER;
	}
	
	public override ServerRequestArgs GetServerRequestArgs() {
		serverRequestArgs.endpoint = ENDPOINT;
		serverRequestArgs.httpMethod = BestHTTP.HTTPMethods.Post;
		serverRequestArgs.payload["guildId"] = guildId;
		// The realm id goes out under the short key "rId", as it does in the leave and role change
		// requests.
		serverRequestArgs.payload["rId"] = realmId;
		return serverRequestArgs;
	}
	
	public override void SetResponse(int statusCode, Dictionary<string, object> jsonData) {
		internalResponse = new GuildKickMemberEventArgs(statusCode, jsonData);
	}
}
