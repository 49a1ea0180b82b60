/*
 * Updates account demographics through a POST whose whole payload is the paramData dictionary, and
 * parses the updated player account from the reply. Subclasses such as UpdatePlayerCountryRequest
 * fill paramData in their constructors, and the base class sends it unchanged.
 */
using System.Collections.Generic;
using BestHTTP;
using GarleVel.Player;

public class PlayerAccountUpdateEventArgs : ServerEventArgs
{
	public PlayerAccount account;

	public PlayerAccountUpdateEventArgs()
	{
	}

	public PlayerAccountUpdateEventArgs( int statusCode, Dictionary<string,object> data ) : base( statusCode, data )
	{
		// The account stays null when the reply has no "player" key.
		if ( data.ContainsKey( "player" ) ) {
			IDictionary<string,object> accountInfo = data["player"] as IDictionary<string,object>;
			account = new PlayerAccount( accountInfo );
		}
	}
}

public class UpdatePlayerDemoDataRequest : ServerRequest
{
	protected const string ENDPOINT = "/player/account/demographics";
	/// <summary>
	/// Created by the field initializer before any subclass constructor runs, so subclasses can
	/// write keys into it right away.
	/// </summary>
	protected IDictionary<string,object> paramData = new Dictionary<string, object>();

    public UpdatePlayerDemoDataRequest(){}

	public PlayerAccountUpdateEventArgs response {
		get { return internalResponse as PlayerAccountUpdateEventArgs; }
	}

	public override GameRequests RequestType()
	{
		return GameRequests.UPDATE_ACCOUNT_DEMOGRAPHICS;
	}

	public override ServerRequestArgs GetServerRequestArgs()
	{
		serverRequestArgs.endpoint = ENDPOINT;
		serverRequestArgs.httpMethod = HTTPMethods.Post;
		// The payload is replaced by paramData itself, so anything already in the payload is
		// dropped and only the keys set in paramData are sent.
		serverRequestArgs.payload = paramData;
		return serverRequestArgs;
	}

	public override void SetResponse( int statusCode, Dictionary<string,object> jsonData )
	{
		internalResponse = new PlayerAccountUpdateEventArgs( statusCode, jsonData );
	}

	public override void Dispose()
	{
		base.Dispose();
	}
}

public class UpdatePlayerCountryRequest : UpdatePlayerDemoDataRequest
{
    public UpdatePlayerCountryRequest(string countryCode)
    {
        // Sends the country code under "country", for example "US" gives the payload {"country":
        // "US"}.
        paramData["country"] = countryCode;
    }
}
