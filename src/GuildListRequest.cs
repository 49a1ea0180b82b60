/*
 * Pages through guilds with a GET whose query string carries a start index, a count and an
 * optional faction filter. The reply's "results" list is parsed into GuildData objects.
 */
using System.Collections.Generic;
using GameData;
using GarleVel.Utils;


public class GuildListEventArgs : ServerEventArgs
{
	public IList<GuildData> guilds = new List<GuildData>();	

	public GuildListEventArgs(int statusCode, Dictionary<string, object> jsonData) : base(statusCode, jsonData)
	{
		IList<object> guildsData = DataAccessHelper.GetList("results", jsonData);
		for (int i = 0; i < guildsData.Count; i++)
		{
			// Each entry is cast with as, so an entry that is not a dictionary reaches GuildData
			// as null.
			Dictionary<string, object> guildData = guildsData[i] as Dictionary<string, object>;
			GuildData guild = new GuildData(guildData);
			guilds.Add(guild);
		}
	}
}

public class GuildListRequest : ServerRequest
{
	private const string ENDPOINT = "/guild/list";
	
	private int start;
	private int num;
	private Faction faction;
	
	public GuildListRequest(int start, int num, Faction faction)
	{
		this.start = start;
		this.num = num;
		this.faction = faction;
	}
	
	public GuildListEventArgs response {
		get {
			return internalResponse as GuildListEventArgs;
		}
	}
	
	public override GameRequests RequestType()
	{
		return GameRequests.GUILD_LIST;
	}
	
	public override ServerRequestArgs GetServerRequestArgs()
	{
		// Faction.ALL and the zero value both drop the filter. For example, start 0 and num 20
		// with ALL give "/guild/list?start=0&num=20". Any other faction appends "&faction="
		// followed by the enum name.
		if (faction != Faction.ALL && faction != 0) {
			serverRequestArgs.endpoint = string.Format ("{0}?start={1}&num={2}&faction={3}", ENDPOINT, start, num, faction);
		} else {
			serverRequestArgs.endpoint = string.Format ("{0}?start={1}&num={2}", ENDPOINT, start, num);
		}
		serverRequestArgs.httpMethod = BestHTTP.HTTPMethods.Get;

		return serverRequestArgs;
	}
	
	public override void SetResponse(int statusCode, Dictionary<string, object> jsonData)
	{
		internalResponse = new GuildListEventArgs(statusCode, jsonData);
	}
}
