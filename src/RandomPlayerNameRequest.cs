/*
 * Requests a batch of random player names for a faction with a GET. The query carries the count
 * and the faction, and the names list is read from the reply.
 */
#region

using System.Collections.Generic;
using BestHTTP;
using GameData;
using GarleVel.Utils;
#endregion

public class RandomPlayerNameResponseEventArgs : ServerEventArgs
{
	public IList<string> randomNames;
	
	public RandomPlayerNameResponseEventArgs() { }

	public RandomPlayerNameResponseEventArgs(int statusCode, Dictionary<string, object> data)
	:base(statusCode, data)
	{
		// randomNames is set only by this constructor; the parameterless one leaves it null.
		randomNames = DataAccessHelper.GetStringList("names", data);
	}
}

public class RandomPlayerNameRequest : ServerRequest
{
	private const string ENDPOINT = "/player/names";

	private int mNum;
	private Faction mFaction;

	public RandomPlayerNameRequest(int number, Faction faction)
	{
		mNum = number;
		mFaction = faction;
	}

	public int Num
	{
		get
		{
			return mNum;
		}
	}

	public Faction Faction
	{
		get
		{
			return mFaction;
		}
	}

	public new RandomPlayerNameResponseEventArgs response
	{
		get { return internalResponse as RandomPlayerNameResponseEventArgs; }
	}

	public override GameRequests RequestType()
	{
		return GameRequests.PLAYER_RANDOM_NAMES;
	}

	public override ServerRequestArgs GetServerRequestArgs()
	{
		serverRequestArgs.httpMethod = HTTPMethods.Get;
		// Example: a number of 5 and a faction named X give /player/names?num=5&faction=X. The
		// count is not range-checked here.
		serverRequestArgs.endpoint = string.Format("{0}?num={1}&faction={2}", ENDPOINT, mNum, mFaction.ToString());

		return serverRequestArgs;
	}

	public override void SetResponse(int statusCode, Dictionary<string, object> jsonData)
	{
		internalResponse = new RandomPlayerNameResponseEventArgs(statusCode, jsonData);
	}

	public override void Dispose()
	{
		base.Dispose();
	}
}
