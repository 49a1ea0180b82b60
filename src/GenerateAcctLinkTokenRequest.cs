/*
 * Asks the server for an account link token with an argument-free GET and parses the reply into a
 * token string and an expiry value.
 */
using System.Collections.Generic;
using GarleVel.Utils;

public class GenerateAcctLinkTokenEventArgs : ServerEventArgs {
	public long expiryMS;
	public string token;

	public GenerateAcctLinkTokenEventArgs() {}

	public GenerateAcctLinkTokenEventArgs(int statusCode, Dictionary<string, object> data) : base(statusCode, data) {
		// A missing "expiry" gives 0 and a missing "token" gives null, so a null token marks a
		// reply that carried none.
		expiryMS = DataAccessHelper.GetLong("expiry", data, 0L);
		token = DataAccessHelper.GetString("token", data, null);
	}
}

/* This request doesnt require arguments */
public class GenerateAcctLinkTokenRequest : ServerRequest
{
	private const string ENDPOINT = "/player/account/link-token";
	
	public GenerateAcctLinkTokenRequest()
	{
	}
	
	public GenerateAcctLinkTokenEventArgs response {
		get {
			return internalResponse as GenerateAcctLinkTokenEventArgs;
		}
	}
	
	public override GameRequests RequestType()
	{
		return GameRequests.GENERATE_ACCT_LINK_TOKEN;
	}
	
	public override ServerRequestArgs GetServerRequestArgs()
	{
		// Only the fixed path and GET are set here; the payload stays as the base class holds it.
		serverRequestArgs.endpoint = ENDPOINT;
		serverRequestArgs.httpMethod = BestHTTP.HTTPMethods.Get;
		return serverRequestArgs;
	}
	
	public override void SetResponse(int statusCode, Dictionary<string, object> jsonData)
	{
		internalResponse = new GenerateAcctLinkTokenEventArgs(statusCode, jsonData);
	}
	
	public override void Dispose()
	{
		base.Dispose();
	}
}
