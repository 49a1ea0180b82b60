/*
 * Contributes units to a guild hall for a target realm by POST. It also defines
 * GuildHallDataEventArgs, which the remove-units request uses as well to parse the updated guild
 * hall.
 */
using System.Collections.Generic;
using GameData;
using GarleVel.Utils;

public class GuildHallDataEventArgs : ServerEventArgs
{
	public string realmId;
	public GuildHallData guildHall;

	public GuildHallDataEventArgs(int statusCode, Dictionary<string, object> jsonData) : base(statusCode, jsonData)
	{
		// A missing "realmId" yields an empty string.
		realmId = DataAccessHelper.GetString("realmId", jsonData, string.Empty);
		// Unlike realmId there is no default here: a reply without "guildHall" throws
		// KeyNotFoundException from the indexer.
		guildHall = new GuildHallData(jsonData["guildHall"] as IDictionary<string, object>, 1);
	}
}

public class GuildUnitContributionRequest : ServerRequest
{
	private const string ENDPOINT = "/guild/units/contribute";

	IList<GuildHallUnitData> units;
	string guildId = string.Empty;
	string targetRealmId = string.Empty;

	public GuildUnitContributionRequest(string guildId, string targetRealmId, IList<UnitInstance> units)
	{
		this.guildId = guildId;
		this.targetRealmId = targetRealmId;
		// Units are converted to GuildHallUnitData once, at construction; GetServerRequestArgs
		// encodes them again on each call.
		this.units = GuildHallUnitData.ConvertUnitInstanceList(units);
	}

	public GuildHallDataEventArgs response {
		get {
			return internalResponse as GuildHallDataEventArgs;
		}
	}
	
	public override GameRequests RequestType()
	{
		return GameRequests.GUILD_UNIT_CONTRIBUTION;
	}
	
	public override ServerRequestArgs GetServerRequestArgs()
	{
		serverRequestArgs.endpoint = ENDPOINT;
		serverRequestArgs.httpMethod = BestHTTP.HTTPMethods.Post;
		
		serverRequestArgs.payload["guildId"] = guildId;
		serverRequestArgs.payload["targetRealmId"] = targetRealmId;

		// Builds one encoded dictionary per unit, in list order, placed next to the guild and
		// target realm ids.
		List<Dictionary<string,object>> unitList = new List<Dictionary<string,object>>();
		for(int i = 0; i < units.Count; ++i) 
		{
			unitList.Add(units[i].Encode());
		}
		serverRequestArgs.payload["units"] = unitList; 
		return serverRequestArgs;
	}
	
	public override void SetResponse(int statusCode, Dictionary<string, object> jsonData)
	{
		internalResponse = new GuildHallDataEventArgs(statusCode, jsonData);
	}
}
