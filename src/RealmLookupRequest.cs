/*
 * Loads a realm by id with a GET to /realm/{id}, optionally adding a lock flag, and parses the
 * reply as RealmDataEventArgs.
 */
#region

using System.Collections.Generic;
using BestHTTP;


#endregion

public class RealmLookupRequest : ServerRequest
{
	private const string ENDPOINT = "/realm/";

	public string id;

	private bool lockOnLookup;
	        
	public RealmLookupRequest(string args, bool lockOnLookup = false)
	{
		id = args;
		this.lockOnLookup = lockOnLookup;
	}

	public new RealmDataEventArgs response
	{
		get { return internalResponse as RealmDataEventArgs; }
	}

	public override GameRequests RequestType()
	{
		return GameRequests.LOAD_REALM;
	}

	public override ServerRequestArgs GetServerRequestArgs()
	{
		serverRequestArgs.endpoint = ENDPOINT + id;
		if (lockOnLookup)
		{
			// With lockOnLookup set and id r1, the endpoint becomes /realm/r1/?lock=1; the id is
			// appended without escaping.
			serverRequestArgs.endpoint += "/?lock=1";
		}

		serverRequestArgs.httpMethod = HTTPMethods.Get;

		return serverRequestArgs;
	}

	public override void SetResponse(int statusCode, Dictionary<string, object> jsonData)
	{
		internalResponse = new RealmDataEventArgs(statusCode, jsonData);
	}

	public override void Dispose()
	{
		base.Dispose();
	}
}
