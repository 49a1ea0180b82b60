/*
 * Creates a guild by POSTing the encoded GuildData and reads the created guild back from the
 * reply. GetUserErrorMessage maps the request's error code to a localized message for the player.
 */
using GameData;
using System.Collections.Generic;
using GarleVel.Utils;

public class GuildCreateEventArgs : ServerEventArgs {
	public GuildData guild;

	public GuildCreateEventArgs(int statusCode, Dictionary<string, object> jsonData) : base(statusCode, jsonData) {
		// Parsed from the reply's "guild" object; how a missing object is handled is left to
		// DataAccessHelper and GuildData.
		guild = new GuildData(DataAccessHelper.GetObject<IDictionary<string,object>>("guild", jsonData));
	}
}

public class GuildCreateRequest : ServerRequest {
	private const string ENDPOINT = "/guild/create";

	private GuildData guildData;
	
	public GuildCreateRequest(GuildData guildData) {
		this.guildData = guildData;
	}
	
	public GuildCreateEventArgs response {
		get {
			return internalResponse as GuildCreateEventArgs;
		}
	}
	
	public override GameRequests RequestType() {
		return GameRequests.GUILD_CREATE;
	}

	public override ServerRequestArgs GetServerRequestArgs() {
		serverRequestArgs.endpoint = ENDPOINT;
		serverRequestArgs.httpMethod = BestHTTP.HTTPMethods.Post;
		
		// guildData must be non-null here, since Encode is called on it.
		serverRequestArgs.payload["guildData"] = guildData.Encode();
		return serverRequestArgs;
	}
	
	public override void SetResponse(int statusCode, Dictionary<string, object> jsonData) {
		internalResponse = new GuildCreateEventArgs(statusCode, jsonData);
	}
	
	public string GetUserErrorMessage() {
		int errorCode;
		// No error object gives the generic failure text. Otherwise 902, 901 and 2 each map to
		// their own key, and any other code falls back to the same generic text.
		if(error == null) {
			return Localization.Get("guild.create.fail.message");
		}
		
		errorCode = error.errorCode;
		switch(errorCode) {
		case 902:
			return Localization.Get("guild.create.nameUnavailable");
		case 901:
			return Localization.Get("guild.error.alreadyInGuild");
		case 2:
			return Localization.Get("guild.error.notEnoughChars");
		default:
			return Localization.Get("guild.create.fail.message");
		}
	}
}
