/*
 * Looks up one guild by id with a GET. It reports the guild data and whether the reply flags an
 * outstanding join request.
 */
using System.Collections.Generic;
using GameData;
using GarleVel.Utils;

public class GuildLookupEventArgs : ServerEventArgs {
	public GuildData guildData;
	public bool hasOutstandingJoinRequest;
	
	public GuildLookupEventArgs(int statusCode, Dictionary<string, object> jsonData) : base(statusCode, jsonData) {
		// A response without "guild" leaves guildData null.
		object guildObj;
		guildData = jsonData.TryGetValue("guild", out guildObj) ? new GuildData(guildObj as IDictionary<string, object>) : null;
		// Defaults to false when "joinReqOutstanding" is absent.
		hasOutstandingJoinRequest = DataAccessHelper.GetBool("joinReqOutstanding", jsonData, false);
	}
}

public class GuildLookupRequest : ServerRequest
{
	private const string ENDPOINT = "/guild/";
	
	private string guildId;
	
	public GuildLookupRequest(string guildId)
	{
		this.guildId = guildId;
	}
	
	public GuildLookupEventArgs response {
		get {
			return internalResponse as GuildLookupEventArgs;
		}
	}
	
	public override GameRequests RequestType()
	{
		return GameRequests.GUILD_LOOKUP;
	}
	
	public override ServerRequestArgs GetServerRequestArgs()
	{
		// The id is appended as is, so "/guild/" plus "abc" gives "/guild/abc".
		serverRequestArgs.endpoint = ENDPOINT + guildId;
		serverRequestArgs.httpMethod = BestHTTP.HTTPMethods.Get;
		return serverRequestArgs;
	}
	
	public override void SetResponse(int statusCode, Dictionary<string, object> jsonData)
	{
		internalResponse = new GuildLookupEventArgs(statusCode, jsonData);
	}
}
