/*
 * Loads secondary player data: store, inbox, skirmish, daily bonus, tournaments, inventory and
 * guild, through GET /player/secdata; a lighter request fetches only tournaments, inventory and
 * guild for one realm from /player/secdata-lite. Each request builds a GET endpoint carrying its
 * query string and, once the reply arrives, wraps the JSON in its matching args class. The full
 * args treat the store as required, and they push daily bonus data straight into DailyBonusManager
 * instead of keeping it on the args object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using GameData;
using GarleVel.Player;
using GarleVel.Utils;
using UnityEngine;

public class SecondaryPlayerDataArgs : ServerEventArgs
{
	public InboxDataArgs inboxData;
	public StoreDefinition activeStore;
	public SkirmishInstance currentSkirmish;
	public TournamentsData tournamentsData;
	public GuildData guild;
	public ELNERO_List<RealmInventoryItem> inventory = new ELNERO_List<RealmInventoryItem>();

	public SecondaryPlayerDataArgs()
	{
	}

	public SecondaryPlayerDataArgs( int statusCode, Dictionary<string,object> data ) : base( statusCode, data )
	{
		// Inbox data is parsed from the same top-level dictionary as the other sections, not from
		// a nested key.
		inboxData = new InboxDataArgs( statusCode, data );

		if( data.ContainsKey( "store" ) )
		{
			var storeData = data["store"] as IDictionary<string, object>;
			activeStore = new StoreDefinition( storeData );
		}
		else {
			// The store is the one required section: without it construction throws, and the
			// request never gets a response object.
			throw new ArgumentException( "Missing STORE data in response" );
		}

		if( data.ContainsKey( "skirmish" ) )
		{
			var skirmishData = data["skirmish"] as IDictionary<string, object>;
			currentSkirmish = new SkirmishInstance( skirmishData );
		}

		if( data.ContainsKey( "bonus" ) )
		{
			var bonusData = data["bonus"] as IDictionary<string, object>;
			var bonusClaimData = new BonusClaimData( bonusData );
			// Bonus data is applied to the manager as a side effect of parsing and is not kept on
			// this object.
			DailyBonusManager.Instance.UpdateBonusClaimData( bonusClaimData );
		}

		if( data.ContainsKey( "tournaments" ) )
		{
			var tournamentData = data["tournaments"] as IDictionary<string, object>;
			this.tournamentsData = new TournamentsData(tournamentData);
		}

		if ( data.ContainsKey("inventory") )
		{
			var goodList = DataAccessHelper.GetList("inventory", data);
			// Each list element is cast to a dictionary; an element of another type is passed to
			// RealmInventoryItem as null.
			for (int i=0 ; i<goodList.Count; i++)
			{
				this.inventory.Add(new RealmInventoryItem(goodList[i] as IDictionary<string, object>));
			}
		}

		if (data.ContainsKey("guild")) {
			this.guild = new GuildData(data["guild"] as IDictionary<string, object>);
		}
	}
}
	
public class SecondaryPlayerDataLoadRequest : ServerRequest
{
	private const string ENDPOINT = "/player/secdata";

	public SecondaryPlayerDataLoadRequest()
	{
		
	}

	public SecondaryPlayerDataArgs response {
		get { return internalResponse as SecondaryPlayerDataArgs; }
	}

	public override GameRequests RequestType()
	{
		return GameRequests.SECONDARY_DATA_LOAD;
	}

	public override ServerRequestArgs GetServerRequestArgs()
	{
		// Building the arguments also stamps the last inbox request time, since this reply carries
		// inbox data.
		GetInboxMessagesRequest.UpdateLastInboxMessageRequestTime();

		// The platform query parameter is always GOOGLE, for example "/player/secdata?p=GOOGLE".
		serverRequestArgs.endpoint = ENDPOINT + "?p=" + GamePlatform.GOOGLE.ToString();
		serverRequestArgs.httpMethod = HTTPMethods.Get;
		return serverRequestArgs;
	}

	public override void SetResponse( int statusCode, Dictionary<string,object> jsonData )
	{
		internalResponse = new SecondaryPlayerDataArgs( statusCode, jsonData );
	}

	public override void Dispose()
	{
		base.Dispose();
	}
}
	
/// <summary>
/// Lite counterpart holding only tournaments, inventory and guild; every section is optional, so a
/// reply with none of them still parses.
/// </summary>
public class SecondaryPlayerDataArgsLite : ServerEventArgs
{
	public TournamentsData tournamentsData;
	public GuildData guild;
	public ELNERO_List<RealmInventoryItem> inventory = new ELNERO_List<RealmInventoryItem>();

	public SecondaryPlayerDataArgsLite()
	{
	}
	
	public SecondaryPlayerDataArgsLite( int statusCode, Dictionary<string,object> data ) : base( statusCode, data )
	{
		if( data.ContainsKey( "tournaments" ) )
		{
			var tournamentData = data["tournaments"] as IDictionary<string, object>;
			this.tournamentsData = new TournamentsData(tournamentData);
		}
		
		if ( data.ContainsKey("inventory") )
		{
			var goodList = DataAccessHelper.GetList("inventory", data);
			for (int i=0 ; i<goodList.Count; i++)
			{
				this.inventory.Add(new RealmInventoryItem(goodList[i] as IDictionary<string, object>));
			}
		}
		
		if (data.ContainsKey("guild")) {
			this.guild = new GuildData(data["guild"] as IDictionary<string, object>);
		}
	}
}

public class SecondaryPlayerDataLoadRequestLite : ServerRequest
{
	private const string ENDPOINT = "/player/secdata-lite";
	private string realmId;
	public SecondaryPlayerDataLoadRequestLite(string realmId)
	{
		this.realmId = realmId;
	}
	
	public SecondaryPlayerDataArgsLite response {
		get { return internalResponse as SecondaryPlayerDataArgsLite; }
	}
	
	public override GameRequests RequestType()
	{
		return GameRequests.SECONDARY_DATA_LOAD_LITE;
	}
	
	public override ServerRequestArgs GetServerRequestArgs()
	{
		// The realm id is appended as given, for example realmId "r1" gives
		// "/player/secdata-lite?realmId=r1".
		serverRequestArgs.endpoint = ENDPOINT + "?realmId=" + realmId;
		serverRequestArgs.httpMethod = HTTPMethods.Get;
		return serverRequestArgs;
	}
	
	public override void SetResponse( int statusCode, Dictionary<string,object> jsonData )
	{
		internalResponse = new SecondaryPlayerDataArgsLite( statusCode, jsonData );
	}
	
	public override void Dispose()
	{
		base.Dispose();
	}
}
