/*
 * Tells the server a PvP battle is starting through a POST to /pvp/start, sending the battle id,
 * both realm ids and the expected trophy loss. Units, consumables and faction come from the
 * attacker's cloned realm, while the realm type and player name come from the defender. The reply
 * is wrapped without extra parsing.
 */
using System.Collections.Generic;
using BestHTTP;
using GameData;

public class BattleStartResponseEventArgs : ServerEventArgs
{
	public BattleStartResponseEventArgs ()
	{
	}

	public BattleStartResponseEventArgs( int statusCode, Dictionary<string,object> data ) : base( statusCode, data )
	{
	}
}

public class StartBattleRequest : ServerRequest
{
	private const string ENDPOINT = "/pvp/start";
	private StartBattleEventArgs startEvent;

	public StartBattleRequest ( StartBattleEventArgs args)
	{
		this.startEvent = args;
	}

	public BattleStartResponseEventArgs response {
		get { return internalResponse as BattleStartResponseEventArgs; }
	}

	public override GameRequests RequestType ()
	{
		return GameRequests.START_BATTLE;
	}

	public override ServerRequestArgs GetServerRequestArgs ()
	{
		serverRequestArgs.endpoint = StartBattleRequest.ENDPOINT;
		serverRequestArgs.httpMethod = HTTPMethods.Post;

        serverRequestArgs.payload["id"] = startEvent.battleId;
		serverRequestArgs.payload["attackRealmId"] = startEvent.attackerRealm.id;
		serverRequestArgs.payload["defendRealmId"] = startEvent.defenderRealm.id;
		serverRequestArgs.payload["trophyLoss"] = startEvent.trophyLossCount;
		// Army data is taken from the cloned realm, not from the attacker realm itself, though the
		// attacker's id names the realm.
		serverRequestArgs.payload["units"] = startEvent.clonedRealm.EncodeRealmUnits(false);
		serverRequestArgs.payload["consumables"] = startEvent.clonedRealm.EncodeConsumables();

		// The realm type enum is sent as its integer value, unlike the faction below, which is
		// sent as its name.
		serverRequestArgs.payload["drt"] = (int)startEvent.defenderRealm.data.realmType;

		serverRequestArgs.payload["pName"] = startEvent.defenderRealm.data.playerName;

		serverRequestArgs.payload["faction"] = startEvent.clonedRealm.faction.ToString();

		if (startEvent.isBattlegroundsBattle)
		{
			// The battleground instance id is added only for battleground battles, so
			// battlegroundsData is read only in that case.
			serverRequestArgs.payload["bgInstanceId"] = startEvent.battlegroundsData.ID;
		}
		return serverRequestArgs;
	}

	public override void SetResponse( int statusCode, Dictionary<string, object> jsonData )
	{
		internalResponse = new BattleStartResponseEventArgs( statusCode, jsonData );
	}

	public override void Dispose()
	{
		base.Dispose();
	}
}
