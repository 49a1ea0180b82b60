/*
 * Posts a debug match rating to /debug/matching/rate. The matched realm id, the match type and two
 * BattlegroundsDifficulty values are sent as strings, and the reply carries no extra fields.
 */
#region

using System.Collections.Generic;
using BestHTTP;
using GameData;
using GarleVel.Utils;


#endregion

public class RateMatchRequestEventArgs : ServerEventArgs
{
	public RateMatchRequestEventArgs()
	{
	}

	public RateMatchRequestEventArgs(int statusCode, Dictionary<string, object> data)
		: base(statusCode, data)
	{
	}
}

public class RateMatchRequest : ServerRequest
{
	private const string ENDPOINT = "/debug/matching/rate";

	public enum MatchType
	{
		UNDEFINED,
		PVP,
		BG
	}

	private string mRealmId;
	private MatchType type;
	private BattlegroundsDifficulty rating;
	private BattlegroundsDifficulty bgDiff;

	/// <summary>
	/// The parameterless constructor leaves the realm id null and type at UNDEFINED, and these
	/// values are still sent if the request is built.
	/// </summary>
	public RateMatchRequest()
	{
	}


	public RateMatchRequest(string targetRealmId, MatchType type, BattlegroundsDifficulty rating, BattlegroundsDifficulty bgDiff)
	{
		mRealmId = targetRealmId;
		this.rating = rating;
		this.type = type;
		this.bgDiff = bgDiff;
	}

	public new RateMatchRequestEventArgs response
	{
		get { return internalResponse as RateMatchRequestEventArgs; }
	}

	public override GameRequests RequestType()
	{
		return GameRequests.DEBUG_RATE_MATCH;
	}

	public override ServerRequestArgs GetServerRequestArgs()
	{
		serverRequestArgs.endpoint = ENDPOINT;
		serverRequestArgs.httpMethod = HTTPMethods.Post;


		// A new dictionary replaces serverRequestArgs.payload instead of adding keys to it, so any
		// entries put there earlier are not sent.
		Dictionary<string, object> payload = new Dictionary<string, object>();

		payload["matchedRealmId"] = mRealmId;
		// Enums are sent as their member names; for example, MatchType.PVP is sent as "PVP".
		payload["rating"] = rating.ToString();
		payload["matchType"] = type.ToString();
		payload["bgMatchDiff"] = bgDiff.ToString();

		serverRequestArgs.payload = payload;

		return serverRequestArgs;
	}

	public override void SetResponse(int statusCode, Dictionary<string, object> jsonData)
	{
		internalResponse = new RateMatchRequestEventArgs(statusCode, jsonData);
	}

	public override void Dispose()
	{
		base.Dispose();
	}
}
