/*
 * Looks up a player account with a GET, either by platform identity or by name. The reply is
 * parsed into a PlayerAccount together with that account's realm ids.
 */
#region

using System.Collections.Generic;
using BestHTTP; 
using GameData;
using GarleVel.Utils;
using GarleVel.Player;

#endregion

public class PlayerAccountDataEventArgs : ServerEventArgs
{
	public PlayerAccount account;
	public IList<string> realmIds = new ELNERO_List<string>();

	public PlayerAccountDataEventArgs()
	{
	}

	public PlayerAccountDataEventArgs(
		int statusCode,
		Dictionary<string, object> data)
		: base(statusCode, data)
	{
		// Without a player key, account stays null and realmIds keeps its empty initial list.
		if (data.ContainsKey("player"))
		{
			IDictionary<string, object> pData = data["player"] as IDictionary<string, object>;
			account = new PlayerAccount(pData);

			// realmIds is replaced by the list that PlayerRealmIds returns rather than filled from
			// it.
			realmIds = account.PlayerRealmIds;
		}
	}
}

/// <summary>
/// Request to retrieve player data associated with the 
/// account identifier.
/// </summary>
public class PlayerAccountLookupRequest : ServerRequest
{
	private const string ENDPOINT_FMT = "/player/{0}{1}{2}";

	public PlayerIdentity id;
	private string name;

	public PlayerAccountLookupRequest(PlayerIdentity args)
	{
		id = args;
	}

	public PlayerAccountLookupRequest(string name)
	{
		// A name lookup uses a fresh identity whose platform is Name. The name is kept in its own
		// field because id.id is not used on that path.
		id = new PlayerIdentity();
		id.platform = GamePlatform.Name;
		this.name = name;
	}

	public new PlayerAccountDataEventArgs response
	{
		get { return internalResponse as PlayerAccountDataEventArgs; }
	}

	public override GameRequests RequestType()
	{
		return GameRequests.LOOKUP_ACCOUNT;
	}

	public override ServerRequestArgs GetServerRequestArgs()
	{
		// Endpoint cases: platform None gives /player/{id.id}; platform Name gives
		// /player/Name/{name}; any other platform P gives /player/P/{id.id}. For example, platform
		// Name with the name Bob yields /player/Name/Bob.
		bool hasId = (id.platform != GamePlatform.None);
		bool byName = (id.platform == GamePlatform.Name);
		serverRequestArgs.endpoint = string.Format(ENDPOINT_FMT,
		                                           hasId ? id.platform.ToString() : id.id,
		                                           hasId ? "/" : string.Empty,
		                                           hasId ? (byName ? name : id.id) : string.Empty);
		serverRequestArgs.httpMethod = HTTPMethods.Get;

		return serverRequestArgs;
	}

	public override void SetResponse(int statusCode, Dictionary<string, object> jsonData)
	{
		internalResponse = new PlayerAccountDataEventArgs(statusCode, jsonData);
	}

	public override void Dispose()
	{
		base.Dispose();
	}
}
