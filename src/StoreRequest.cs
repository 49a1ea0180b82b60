/*
 * Fetches the latest store definition through a GET whose query string carries the current shop
 * id, the content bundle version and the platform, and turns the reply into a StoreDefinition.
 * Unlike the secondary data load, a missing "store" key is accepted here and leaves activeStore
 * null.
 */
using System;
using GameData;
using System.Collections.Generic;
using BestHTTP;
using GarleVel.Player;

public class StoreDataEventArgs : ServerEventArgs
{
	public StoreDefinition activeStore;

	public StoreDataEventArgs ()
	{
	}

	public StoreDataEventArgs( int statusCode, Dictionary<string,object> data ) : base( statusCode, data )
	{
		 if( data.ContainsKey( "store" ) )
		 {
			 var storeData = data["store"] as IDictionary<string, object>;
			 activeStore = new StoreDefinition( storeData );
		 }
	}
}

public class StoreRequest : ServerRequest
{
	private const string ENDPOINT = "/player/stores/latest";

	public StoreRequest()
	{

	}

	public StoreDataEventArgs response {
		get { return internalResponse as StoreDataEventArgs; }
	}

	public override GameRequests RequestType()
	{
		return GameRequests.LOAD_STORE_DATA;
	}

	public override ServerRequestArgs GetServerRequestArgs()
	{
		// Example: store id "s1", bundle version "3" and platform GOOGLE give
		// "/player/stores/latest?asid=s1&cVer=3&p=GOOGLE".
		serverRequestArgs.endpoint = String.Format("/player/stores/latest?asid={0}&cVer={1}&p={2}"
		                                           , ResourceManager.Instance.ShopDatabase.StoreId
		                                           , CurrentBundleVersion.version
		                                           , GamePlatform.GOOGLE.ToString() );

		serverRequestArgs.httpMethod = HTTPMethods.Get;
		return serverRequestArgs;
	}

	public override void SetResponse( int statusCode, Dictionary<string,object> jsonData )
	{
		internalResponse = new StoreDataEventArgs( statusCode, jsonData );
	}

	public override void Dispose()
	{
		base.Dispose();
	}
}
