/*
 * Fetches leaderboard pages with GET requests. AbstractLeaderboardRequest fixes the request type
 * and the typed response, while three subclasses build the query URLs for the realm, tournament
 * and friends boards. Each subclass parses its reply into LeaderboardDataArgs, which holds the
 * rank range, the page size and one LeaderboardEntry for each element of the scores list.
 */
#region

using System;
using System.Collections.Generic; 
using System.Text;
using BestHTTP;
using GameData;
using GarleVel.Utils;
using GarleVel.Player;

#endregion

public class LeaderboardDataArgs : ServerEventArgs
{
	public int startRank;
	public int endRank;
	public int pageSize;
	/// <summary>
	/// Initialized here so that scores is an empty list, not null, when the parameterless
	/// constructor is used.
	/// </summary>
	public IList<LeaderboardEntry> scores = new ELNERO_List<LeaderboardEntry>();

	public LeaderboardDataArgs()
	{
	}

	public LeaderboardDataArgs(
		int statusCode,
		Dictionary<string, object> data)
		: base(statusCode, data)
	{
		startRank = DataAccessHelper.GetInt("startRank", data);
		endRank = DataAccessHelper.GetInt("endRank", data);
		pageSize = DataAccessHelper.GetInt("pageSize", data);

		// Each element is cast to IDictionary, so an element of another type reaches
		// LeaderboardEntry as null.
		IList<object> pData = DataAccessHelper.GetList("scores", data);
		for (int i = 0; i < pData.Count; i++)
		{
			scores.Add(new LeaderboardEntry(pData[i] as IDictionary<string, object>));
		}
	}
};

public abstract class AbstractLeaderboardRequest : ServerRequest
{
	protected const string ENDPOINT = "/leaderboard/";

	protected AbstractLeaderboardRequest()
	{
		//Empty default constructor
	}

	public new LeaderboardDataArgs response
	{
		get { return internalResponse as LeaderboardDataArgs; }
	}

	public override GameRequests RequestType()
	{
		return GameRequests.REQUEST_LEADERBOARD;
	}
}

public class LeaderboardRequest : AbstractLeaderboardRequest
{
	private string realmId;
	private string homeNation;
	private int num;
	private int start;
	/// <summary>
	/// Values of 0 or less for num, start and forMatch are left out of the query string.
	/// </summary>
	private int forMatch;

	/// <summary>
	/// The nation and faction overloads each set only one of these two filters on top of the shared
	/// constructor.
	/// </summary>
	private string nation;
	private Faction faction;

	public LeaderboardRequest(
		string realmId,
		string homeNation,
		int num = 0,
		int start = 0,
		int forMatch = 0)
	{
		this.realmId = realmId;
		this.homeNation = homeNation;
		this.num = num;
		this.start = start;
		this.forMatch = forMatch;
	}

	public LeaderboardRequest(
		string realmId,
		string homeNation,
		string nation,
		int num = 0,
		int start = 0,
		int forMatch = 0) : this(realmId, homeNation, num, start, forMatch)
	{
		this.nation = nation;
	}

	public LeaderboardRequest(
		string realmId,
		string homeNation,
		Faction faction,
		int num = 0,
		int start = 0,
		int forMatch = 0) : this(realmId, homeNation, num, start, forMatch)
	{
		this.faction = faction;
	}

	public override ServerRequestArgs GetServerRequestArgs()
	{
		serverRequestArgs.httpMethod = HTTPMethods.Get;

		// The nation and faction filters exclude each other; the check runs when the args are
		// built, so the constructors themselves never throw.
		if (!string.IsNullOrEmpty(nation) && faction != Faction.NONE)
		{
			throw new ArgumentException("Can not request leaderboard with both nation and faction filters. Pick one.");
		}

		// Without a homeNation the query still needs a value, so a nation filter is rejected here,
		// and otherwise "--" is used as the home nation.
		if (string.IsNullOrEmpty(homeNation))
		{
			if (!string.IsNullOrEmpty(nation))
			{
				throw new ArgumentException("homeNation is required when using nation filters");
			}

			// The field itself is overwritten, so a later build of the same request sees "--" as
			// the home nation.
			homeNation = "--";
		}

		if (string.IsNullOrEmpty(realmId))
		{
			throw new ArgumentException("realmId is required");
		}

		// Example: realmId r1, homeNation US, num 20 and no other filters give ENDPOINT +
		// "/realm/r1?homeNation=US&num=20".
		StringBuilder endpoint = new StringBuilder(ENDPOINT + "/realm/");
		// realmId, homeNation and nation are URL-escaped; faction and the numeric values are
		// appended as they are.
		endpoint.Append(Uri.EscapeDataString(realmId));
		endpoint.Append("?homeNation=" + Uri.EscapeDataString(homeNation));
		if (num > 0)
		{
			endpoint.Append("&num=" + num);
		}

		if (start > 0)
		{
			endpoint.Append("&start=" + start);
		}

		if (!string.IsNullOrEmpty(nation))
		{
			endpoint.Append("&nation=" + Uri.EscapeDataString(nation));
		}

		if (faction != Faction.NONE)
		{
			endpoint.Append("&faction=" + faction.ToString());
		}

		if (forMatch > 0)
		{
			endpoint.Append("&forMatch=" + forMatch);
		}

		serverRequestArgs.endpoint = endpoint.ToString();

		return serverRequestArgs;
	}

	public override void SetResponse(int statusCode, Dictionary<string, object> jsonData)
	{
		internalResponse = new LeaderboardDataArgs(statusCode, jsonData);
	}

	public override void Dispose()
	{
		base.Dispose();
	}
}

public class TournamentLeaderboardRequest : AbstractLeaderboardRequest
{
	private string realmId;
	private string tournamentId;
	private int num;
	private int start;

	public TournamentLeaderboardRequest(
		string realmId,
		string tournamentId,
		int num = 0,
		int start = 0)
	{
		this.realmId = realmId;
		this.tournamentId = tournamentId;
		this.num = num;
		this.start = start;
	}

	public override ServerRequestArgs GetServerRequestArgs()
	{
		serverRequestArgs.httpMethod = HTTPMethods.Get;

		// Here realmId and tournamentId are appended without escaping or validation, and a null
		// value adds nothing after its prefix.
		StringBuilder endpoint = new StringBuilder(ENDPOINT + "/tournament/");
		endpoint.Append(realmId);
		endpoint.Append("?instance=" + tournamentId);
		if (num > 0)
		{
			endpoint.Append("&num=" + num);
		}

		if (start > 0)
		{
			endpoint.Append("&start=" + start);
		}

		serverRequestArgs.endpoint = endpoint.ToString();

		return serverRequestArgs;
	}

	public override void SetResponse(int statusCode, Dictionary<string, object> jsonData)
	{
		internalResponse = new LeaderboardDataArgs(statusCode, jsonData);
	}

	public override void Dispose()
	{
		base.Dispose();
	}
}

public class LeaderboardRequestFriends : AbstractLeaderboardRequest
{
	public LeaderboardRequestFriends()
	{
	}

	public override ServerRequestArgs GetServerRequestArgs()
	{
		// The friends board takes no parameters and is chosen by the path alone.
		serverRequestArgs.endpoint = ENDPOINT + "/friends";
		serverRequestArgs.httpMethod = HTTPMethods.Get;
		return serverRequestArgs;
	}

	public override void SetResponse(int statusCode, Dictionary<string, object> jsonData)
	{
		internalResponse = new LeaderboardDataArgs(statusCode, jsonData);
	}

	public override void Dispose()
	{
		base.Dispose();
	}
}
