/*
 * Fetches game version data without a session and without encryption. GetServerRequestArgs builds
 * a GET path from the platform name and the client bundle version. SetResponse first turns the
 * shared game server's encryption off if the reply carries "noencrypt", then parses the reply into
 * GameVersionDataEventArgs. That constructor requires a "version" object, syncs ServerTime when
 * "serverTime" is present, and copies an optional server version and CDN id.
 */
using System;
using System.Collections.Generic;
using GarleVel.Utils;

public class GameVersionDataEventArgs : ServerEventArgs
{
	public GameVersionInfo versionInfo;

	/// <summary>
	/// Stays -1 when the reply has no "cdn" key.
	/// </summary>
	public int cdnID = -1;

	public GameVersionDataEventArgs() {}

	public GameVersionDataEventArgs(int statusCode, Dictionary<string, object> data) : base(statusCode, data) {

		if (data.ContainsKey("version")){
			versionInfo = new GameVersionInfo (data["version"] as Dictionary<string, object>);
		} else {
			// A reply without "version" fails construction here, so SetResponse throws before it
			// assigns internalResponse.
			throw new ArgumentException("No 'version' data found in response");
		}

		if (data.ContainsKey("serverTime")) {
			// This is a direct cast, so the value must already be a boxed long or it throws
			// InvalidCastException.
			serverTime = (long)data["serverTime"];
			ServerTime.Sync (serverTime);
		}
		
		//get server version if its available
		if (data.ContainsKey("serverVersion")) {
			versionInfo.ServerVersion = DataAccessHelper.GetString ("serverVersion", data, "0.0.1");
		}

		//get cdn ID if its available
		if (data.ContainsKey("cdn")) {
			cdnID = DataAccessHelper.GetInt ("cdn", data, -1);
		}
	}
}

public class GameVersionRequest : ServerRequest {

	private const string ENDPOINT = "/versions";

	public GameVersionRequest() {
		NeverEncrypted = true;
	}
	
	public GameVersionDataEventArgs response {
		get {
			return internalResponse as GameVersionDataEventArgs;
		}
	}

	public override GameRequests RequestType() {
		return GameRequests.GET_VERSION;
	}

	public override ServerRequestArgs GetServerRequestArgs() {
		// The platform is fixed to GOOGLE and upper-cased, giving "/GOOGLE/versions?client="
		// followed by the bundle version.
		serverRequestArgs.endpoint = "/" + GarleVel.Player.GamePlatform.GOOGLE.ToString().ToUpper()
			+ "/versions?client=" + CurrentBundleVersion.version;
		serverRequestArgs.httpMethod = BestHTTP.HTTPMethods.Get;
		serverRequestArgs.payload = null;
		return serverRequestArgs;
	}
	
	public override void SetResponse(int statusCode, Dictionary<string, object> jsonData) {
		// If a game version response comes back as unencrypted,
		// disable encryption
		if (jsonData.ContainsKey("noencrypt")) {
			// The flag is set on gameServer rather than on this request, and nothing here sets it
			// back to true.
			gameServer.encryption = false;
		}
		
		internalResponse = new GameVersionDataEventArgs(statusCode, jsonData);
	}
	
	public override void Dispose() {
		base.Dispose();
	}

	public override bool RequiresSession() {
		return false;
	}
}
