/*
 * Sends the caller's guild data to the server as a POST and exposes the reply through a typed
 * response property. GetServerRequestArgs fills the shared serverRequestArgs, and SetResponse
 * stores the parsed reply.
 */
#region

using System.Collections.Generic;
using BestHTTP;
using GameData;
using GarleVel.Utils;

#endregion

public class GuildUpdateRequest : ServerRequest
{
	private const string ENDPOINT = "/guild/update";

	private GuildData guildData;

	public GuildUpdateRequest(GuildData guildData)
	{
		this.guildData = guildData;
	}

	/// <summary>
	/// Hides the base response with a typed view. The as cast returns null whenever
	/// internalResponse holds any other type.
	/// </summary>
	public new GuildLookupEventArgs response
	{
		get { return internalResponse as GuildLookupEventArgs; }
	}

	public override GameRequests RequestType()
	{
		return GameRequests.GUILD_UPDATE;
	}

	public override ServerRequestArgs GetServerRequestArgs()
	{
		serverRequestArgs.endpoint = ENDPOINT;
		serverRequestArgs.httpMethod = HTTPMethods.Post;

		// The guild is encoded when the args are built, not in the constructor, so edits made to
		// the object after construction are included.
		serverRequestArgs.payload["guildData"] = guildData.Encode();

		return serverRequestArgs;
	}

	public override void SetResponse(int statusCode, Dictionary<string, object> jsonData)
	{
		internalResponse = new GuildLookupEventArgs(statusCode, jsonData);
	}
}
