using System.Collections.Generic;
using GameData;
using GarleVel.Utils;

public class GuildLookupEventArgs : ServerEventArgs {
	public GuildData guildData;
	public bool hasOutstandingJoinRequest;
	
	public GuildLookupEventArgs(int statusCode, Dictionary<string, object> jsonData) : base(statusCode, jsonData) {
		// Uses the indexer directly, so a response without "guild" throws KeyNotFoundException.
		guildData = new GuildData(jsonData["guild"] as IDictionary<string, object>);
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
		// The guild id is appended to the path as is, with no escaping.
		serverRequestArgs.endpoint = ENDPOINT + guildId;
		serverRequestArgs.httpMethod = BestHTTP.HTTPMethods.Get;
		return serverRequestArgs;
	}
	
	public override void SetResponse(int statusCode, Dictionary<string, object> jsonData)
	{
		internalResponse = new GuildLookupEventArgs(statusCode, jsonData);
	}
}
