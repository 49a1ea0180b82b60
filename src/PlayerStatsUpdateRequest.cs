/*
 * Posts stat changes to /player/stats as a single key-to-value map. The changes come either from
 * one int change or from a list supplied by the caller, and the reply is wrapped as
 * PlayerAccountStatChangeEventArgs.
 */
#region

using System;
using System.Collections.Generic;
using BestHTTP;


#endregion

/** Updates stats for the active player account
 */
public class PlayerStatsUpdateRequest : ServerRequest
{
	private const string ENDPOINT = "/player/stats";

	private IList<Tuple<string, object>> statChanges = new ELNERO_List<Tuple<string, object>>();

	public PlayerStatsUpdateRequest(string statKey, int newValue)
	{
		statChanges.Add(new Tuple<string, object>(statKey, newValue));
	}

	public PlayerStatsUpdateRequest(IList<Tuple<string, object>> changes)
	{
		// The caller's list is stored by reference, so entries added to it before the args are
		// built appear in the payload.
		statChanges = changes;
	}

	public new PlayerAccountStatChangeEventArgs response
	{
		get { return internalResponse as PlayerAccountStatChangeEventArgs; }
	}

	public override GameRequests RequestType()
	{
		return GameRequests.UPDATE_PLAYER_STATS;
	}

	public override ServerRequestArgs GetServerRequestArgs()
	{
		serverRequestArgs.endpoint = ENDPOINT;
		serverRequestArgs.httpMethod = HTTPMethods.Post;

		IDictionary<string, object> stats = new Dictionary<string, object>();
		for (int i = 0; i < statChanges.Count; i++)
		{
			// Duplicate keys collapse because a later entry overwrites an earlier one; for
			// example, (gold, 5) followed by (gold, 7) sends gold: 7.
			stats[statChanges[i].First] = statChanges[i].Second;
		}
		serverRequestArgs.payload["statsMap"] = stats;
		return serverRequestArgs;
	}

	public override void SetResponse(int statusCode, Dictionary<string, object> jsonData)
	{
		internalResponse = new PlayerAccountStatChangeEventArgs(statusCode, jsonData);
	}

	public override void Dispose()
	{
		base.Dispose();
	}
}
