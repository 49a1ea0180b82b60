/*
 * Asks the server for PvP targets in a realm by posting the realm id, home nation and player
 * level. Each element of the reply's targets list is turned into a PvpTargetData.
 */
#region

using System.Collections.Generic;
using BestHTTP;
using GameData;
using GarleVel.Utils;


#endregion

public class PvpFindTargetsDataEventArgs : ServerEventArgs
{
	/// <summary>
	/// Initialized here so that targets is an empty list, not null, after the parameterless
	/// constructor.
	/// </summary>
	public IList<PvpTargetData> targets = new ELNERO_List<PvpTargetData>();

	public PvpFindTargetsDataEventArgs()
	{
	}

	public PvpFindTargetsDataEventArgs(
		int statusCode,
		Dictionary<string, object> data)
		: base(statusCode, data)
	{
		// Each element is cast to IDictionary, so an element of another type reaches PvpTargetData
		// as null.
		IList<object> pData = DataAccessHelper.GetList("targets", data);
		for (int i = 0; i < pData.Count; i++)
		{
			targets.Add(new PvpTargetData(pData[i] as IDictionary<string, object>));
		}
	}
}

public class PvpFindTargetsRequest : ServerRequest
{
	private const string ENDPOINT = "/pvp/gettargets";

	private string realmId;
	private string homeNation;
	private int playerLevel;

	public PvpFindTargetsRequest(string realmId, string homeNation, int playerLevel)
	{
		this.realmId = realmId;
		this.homeNation = homeNation;
		this.playerLevel = playerLevel;
	}

	public new PvpFindTargetsDataEventArgs response
	{
		get { return internalResponse as PvpFindTargetsDataEventArgs; }
	}

	public override GameRequests RequestType()
	{
		return GameRequests.FIND_PVP_TARGETS;
	}

	public override ServerRequestArgs GetServerRequestArgs()
	{
		serverRequestArgs.endpoint = ENDPOINT;
		serverRequestArgs.httpMethod = HTTPMethods.Post;
		// attempt is sent as the constant 1 on every build of this request.
		serverRequestArgs.payload["attempt"] = 1;
		serverRequestArgs.payload["realmId"] = realmId;
		serverRequestArgs.payload["lvl"] = playerLevel;
		serverRequestArgs.payload["homeNation"] = homeNation;

		return serverRequestArgs;
	}

	public override void SetResponse(int statusCode, Dictionary<string, object> jsonData)
	{
		internalResponse = new PvpFindTargetsDataEventArgs(statusCode, jsonData);
	}

	public override void Dispose()
	{
		base.Dispose();
	}
}
