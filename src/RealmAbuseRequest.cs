/*
 * Flags the player's realm to the server by posting a numeric abuse code to /player/note. The
 * reply is wrapped without parsing extra fields.
 */
#region

using System.Collections.Generic;
using BestHTTP;
using GameData; 
using GarleVel.Utils;

#endregion

/// <summary>
/// Unlike the other reply types shown, this one has only the parsing constructor.
/// </summary>
public class RealmAbuseEventArgs : ServerEventArgs
{
	public RealmAbuseEventArgs(int statusCode, Dictionary<string, object> jsonData)
		: base(statusCode, jsonData)
	{
		
	}
}

public class RealmAbuseRequest : ServerRequest
{
	public enum AbuseType
	{
		/// <summary>
		/// The explicit values matter because the code is sent as its int; BuildingLimitsExceeded
		/// goes over as 6.
		/// </summary>
		None = 0,
		BuildingLimitsExceeded = 6
	}

	private const string ENDPOINT = "/player/note";
	public AbuseType code;

	public RealmAbuseRequest(AbuseType t)
	{
		code = t;
	}

	public new RealmAbuseEventArgs response
	{
		get { return internalResponse as RealmAbuseEventArgs; }
	}

	public override GameRequests RequestType()
	{
		return GameRequests.FLAG_REALM;
	}

	public override ServerRequestArgs GetServerRequestArgs()
	{
		serverRequestArgs.endpoint = ENDPOINT;
		serverRequestArgs.httpMethod = HTTPMethods.Post;

		serverRequestArgs.payload["type"] = (int)code;

		return serverRequestArgs;
	}

	public override void SetResponse(int statusCode, Dictionary<string, object> jsonData)
	{
		internalResponse = new RealmAbuseEventArgs(statusCode, jsonData);
	}
}
