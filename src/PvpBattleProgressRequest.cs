/*
 * Reports the progress of a PvP battle. The request posts the battle id, the realm's encoded units
 * and consumables, and a win and stars status read from the BattleManager singleton. The reply is
 * wrapped without extra fields.
 */
#region

using System.Collections.Generic;
using BestHTTP;
using GameData;


#endregion

public class BattleUpdateResponseEventArgs : ServerEventArgs
{
	public BattleUpdateResponseEventArgs()
	{
	}

	public BattleUpdateResponseEventArgs(int statusCode, Dictionary<string, object> data)
		: base(statusCode, data)
	{
	}
}

public class PvpBattleProgressRequest : ServerRequest
{
	private const string ENDPOINT = "/pvp/update";

	private string battleId;

	private RealmInstance realm;

	public PvpBattleProgressRequest(string bId, RealmInstance r)
	{
		battleId = bId;
		realm = r;
	}

	public new BattleUpdateResponseEventArgs response
	{
		get { return internalResponse as BattleUpdateResponseEventArgs; }
	}

	public override GameRequests RequestType()
	{
		return GameRequests.UPDATE_BATTLE;
	}

	public override ServerRequestArgs GetServerRequestArgs()
	{
		serverRequestArgs.endpoint = ENDPOINT;
		serverRequestArgs.httpMethod = HTTPMethods.Post;

		serverRequestArgs.payload["battleId"] = battleId;

		// Units and consumables are encoded from the realm when the args are built, so they
		// reflect its state at send time rather than at construction.
		serverRequestArgs.payload["units"] = realm.EncodeRealmUnits(false);
		serverRequestArgs.payload["consumables"] = realm.EncodeConsumables();


		Dictionary<string, object> status = new Dictionary<string, object>();
		// With no BattleManager, win is false and stars is 0. Otherwise win is true exactly when
		// at least one star was earned; for example, 2 stars give win true and stars 2.
		status["win"] = Singleton<BattleManager>.Exists() && Singleton<BattleManager>.Instance.BattleStarCount > 0;
		status["stars"] = Singleton<BattleManager>.Exists() ? Singleton<BattleManager>.Instance.BattleStarCount : 0;

		serverRequestArgs.payload["status"] = status;


		return serverRequestArgs;
	}

	public override void SetResponse(int statusCode, Dictionary<string, object> jsonData)
	{
		internalResponse = new BattleUpdateResponseEventArgs(statusCode, jsonData);
	}

	public override void Dispose()
	{
		base.Dispose();
	}
}
