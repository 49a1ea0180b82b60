/*
 * Removes units from a guild hall by POSTing the guild id and an encoded unit list. Both
 * constructors convert their input to GuildHallUnitData up front. The reply is parsed as
 * GuildHallDataEventArgs, the same type the unit contribution request uses.
 */
using System.Collections.Generic;
using GameData;
using GarleVel.Utils;

public class GuildRemoveGuildHallUnitsRequest : ServerRequest
{
	private const string ENDPOINT = "/guild/units/remove";
	
	IList<GuildHallUnitData> units;
	string guildId = string.Empty;
	
	public GuildRemoveGuildHallUnitsRequest(string guildId, IList<UnitInstance> units)
	{
		this.guildId = guildId;
		// Only the converted list is kept; the caller's list itself is not stored.
		this.units = GuildHallUnitData.ConvertUnitInstanceList(units);
	}
	
	public GuildRemoveGuildHallUnitsRequest(string guildId, IList<UnitTemplateByLevel> units)
	{
		this.guildId = guildId;
		this.units = GuildHallUnitData.ConvertUnitTemplateList(units);
	}
	
	public GuildHallDataEventArgs response {
		get {
			return internalResponse as GuildHallDataEventArgs;
		}
	}
	
	public override GameRequests RequestType()
	{
		return GameRequests.GUILD_REMOVE_GUILD_HALL_UNITS;
	}
	
	public override ServerRequestArgs GetServerRequestArgs()
	{
		serverRequestArgs.endpoint = ENDPOINT;
		serverRequestArgs.httpMethod = BestHTTP.HTTPMethods.Post;
		
		serverRequestArgs.payload["guildId"] = guildId;

		// Each unit is encoded to a dictionary, so "units" holds one entry per unit in list order;
		// an empty unit list sends an empty list.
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
