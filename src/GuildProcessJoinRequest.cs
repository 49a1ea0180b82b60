/*
 * Sends a guild leader's decision on a join request by POST and maps failure codes to localized
 * messages. The reply is parsed as InboxDataArgs, so any "inbox" object in it fills the same
 * message lists an inbox query would.
 */
using System.Collections.Generic;
using GarleVel.Utils;
using BestHTTP;
using GameData;

public class GuildProcessJoinRequest : ServerRequest
{
	private const string ENDPOINT = "/guild/join-request/process";
	
	private string guildId;
	private string joinRequestId;
	private LeaderJoinDecision decision;
	
	public GuildProcessJoinRequest(string guildId, string joinRequestId, LeaderJoinDecision decision)
	{
		this.guildId = guildId;
		this.joinRequestId = joinRequestId;
		this.decision = decision;
	}
	
	public InboxDataArgs response {
		get {
			return internalResponse as InboxDataArgs;
		}
	}
	
	public override GameRequests RequestType() {
		return GameRequests.GUILD_PROCESS_JOIN;
	}
	
	public override ServerRequestArgs GetServerRequestArgs()
	{
		serverRequestArgs.endpoint = ENDPOINT;
		serverRequestArgs.httpMethod = BestHTTP.HTTPMethods.Post;
		serverRequestArgs.payload["guildId"] = guildId;
		serverRequestArgs.payload["joinRequestId"] = joinRequestId;
		// The decision enum goes into the payload as is.
		serverRequestArgs.payload["decision"] = decision;
		return serverRequestArgs;
	}
	
	public override void SetResponse(int statusCode, Dictionary<string, object> jsonData) {
		internalResponse = new InboxDataArgs(statusCode, jsonData);
	}
	
	public string GetUserErrorMessage() {
		// A null error gives the generic update failure. 903 and 904 share the permission message;
		// 901, 908, 909 and 2 each have their own key; unlisted codes fall back to the generic
		// text.
		if(error == null) {
			return Localization.Get("guild.update.fail.message");
		}
		
		switch(error.errorCode) {
		case 901:
			return Localization.Get("guild.error.alreadyInGuild");
		case 903:
		case 904:
			return Localization.Get("guild.error.noPermission");
		case 908:
			return Localization.Get("guild.invite.wrongfaction");
		case 909:
			return Localization.Get("guild.join.fail.full");
		case 2:
			return Localization.Get("guild.error.requestNotFound");
		default:
			return Localization.Get("guild.update.fail.message");
		}
	}
}
