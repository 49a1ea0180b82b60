/*
 * Opens a player session by posting the identity, an optional player id, the client and content
 * versions and a timestamp to /session, and it does not need an existing session. SetResponse
 * parses the reply, hands any new session to gameServer, and then stores the result as the typed
 * response.
 */
#region

using System;
using System.Collections.Generic;
using BestHTTP;
using GameData;
using GarleVel.Utils;
using GarleVel.Player;

#endregion

public class SessionEventArgs : ServerEventArgs
{
	public Session session;
	public Dictionary<string, object> playerData;
	public string rulesData;
	public string rulesHash;
	public string dailyBonusData;

	public SessionEventArgs()
	{
	}

	public SessionEventArgs(
		int statusCode,
		Dictionary<string, object> data)
		: base(statusCode, data)
	{
		// sessionData is only present on a successful reply, so session stays null without it; the
		// other fields are optional.
		if (data.ContainsKey("sessionData"))
		{
			session = new Session(data["sessionData"] as Dictionary<string, object>);
		}
		playerData = DataAccessHelper.GetObject<Dictionary<string, object>>("playerData", data);
		rulesData = DataAccessHelper.GetString("rules", data, null);
		rulesHash = DataAccessHelper.GetString("hash", data, null);
		dailyBonusData = DataAccessHelper.GetString("dailyBonusData", data, null);

		// preload the session to a time ~10s before it expires so it gets a token refresh on next request
		if (session != null)
		{
			// Worked example: with expires 500000 and serverTime 200000, the boost is 500000 -
			// 200000 - 10000 = 290000.
			GameConfig.SessionExpireBoostMs = session.expires - serverTime - 10000;
		}
	}
};

public class InitiateSessionRequest : ServerRequest
{
	private const string ENDPOINT = "/session";
	private PlayerIdentity identity;
	private string playerId;

	public InitiateSessionRequest(PlayerIdentity identity, string playerId = null)
	{
		this.identity = identity;
		this.playerId = playerId;
	}

	public new SessionEventArgs response
	{
		get { return internalResponse as SessionEventArgs; }
	}

	public override GameRequests RequestType()
	{
		return GameRequests.GET_SESSION;
	}

	public override ServerRequestArgs GetServerRequestArgs()
	{
		serverRequestArgs.endpoint = ENDPOINT;
		serverRequestArgs.httpMethod = HTTPMethods.Post;

		serverRequestArgs.payload["identity"] = identity.Encode();
		// playerId is optional; when it is null or empty, only the identity is sent.
		if (!string.IsNullOrEmpty(playerId))
		{
			serverRequestArgs.payload["playerId"] = playerId;
		}

		var payload = new Dictionary<string, object>();

		payload["client"] = CurrentBundleVersion.version;
		payload["content"] = ResourceManager.Instance.CurrentGameContentVersion;

		serverRequestArgs.payload["versions"] = payload;

		// DateTime ticks count 100 ns units since 0001-01-01, so dividing by 10000 gives
		// milliseconds since that date, not Unix epoch time.
		serverRequestArgs.payload["timestamp"] = DateTime.UtcNow.Ticks / 10000;

		return serverRequestArgs;
	}

	public override void SetResponse(int statusCode, Dictionary<string, object> jsonData)
	{
		var args = new SessionEventArgs(statusCode, jsonData);
		// Only a reply carrying sessionData reaches gameServer.SetSession; a reply without it is
		// stored but not passed on.
		if (args.session != null)
		{
			gameServer.SetSession(args.session);
		}
		internalResponse = args;
	}

	public override void Dispose()
	{
		base.Dispose();
	}

	/// <summary>
	/// Returns false so that this request can be sent before any session exists, since its own
	/// reply is what sets the session.
	/// </summary>
	public override bool RequiresSession()
	{
		return false;
	}
}
