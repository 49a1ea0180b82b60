/*
 * Builds the POST to /realm/update that uploads a realm's state and turns the server's reply into
 * RealmUpdateEventArgs. The realm is sent either as a plain encoded dictionary or as
 * gzip-compressed JSON in base64, chosen by the Tweakables server setting, and the choice travels
 * to the server in the "cmp" flag. The request also carries the pending purchase fulfillments
 * recorded for this realm, a pause flag and the client session expiry. Parsing the reply replaces
 * the account's pending fulfillments whenever the server returns a "fulfillments" list.
 */
using System;
using System.IO;
using System.Collections.Generic;
using BestHTTP;
using GameData;
using MiniJSON;
using GarleVel.Player;
using GarleVel.Realm;
using GarleVel.Utils;
using UnityEngine;
using ICSharpCode.SharpZipLib.GZip;

public class RealmUpdateEventArgs : ServerEventArgs
{
	public string realmId;
	public AttributeMap prefs = new AttributeMap();
	public AttributeMap stats = new AttributeMap();

	public RealmUpdateEventArgs()
	{
	}

	/// <summary>
	/// Each key is optional: absent keys leave realmId null and prefs and stats as the empty maps
	/// created by the field initializers.
	/// </summary>
	public RealmUpdateEventArgs( int statusCode, Dictionary<string,object> data ) : base( statusCode, data )
	{
		if ( data.ContainsKey( "realmId" ) ) {
			this.realmId = DataAccessHelper.GetString( "realmId", data );
		}

		if ( data.ContainsKey( "settings" ) ) {
			this.prefs = new AttributeMap( data["settings"] as IDictionary<string, object> );
		}

		if ( data.ContainsKey( "stats" ) ) {
			this.stats = new AttributeMap( data["stats"] as IDictionary<string, object> );
		}

		// When "fulfillments" is a list, the account's pending list is replaced by it wholesale,
		// so an empty list clears it; when the key holds something else, the account is left
		// untouched.
		if ( data.ContainsKey( "fulfillments" ) ) {
			List<object> fullfillArry = data["fulfillments"] as List<object>;
			List<VirtualGoodFulfillment> newFulfillList = new List<VirtualGoodFulfillment>();
			if(fullfillArry != null)
			{
				for(int i = 0; i < fullfillArry.Count; ++i)
				{
					Dictionary<string, object>  fullfillObject = fullfillArry[i] as Dictionary<string, object>;
					if(fullfillObject != null)
					{
						VirtualGoodFulfillment fullfill = new VirtualGoodFulfillment(fullfillObject);
						newFulfillList.Add(fullfill);
					}
					else
					{
						// An entry that is not a dictionary is logged and skipped, so the
						// remaining valid entries are still stored.
						Debug.LogError("Not a valid fulfillment object data");
					}
				}

				PlayerDataManager.Instance.GetAccount().SetPendingFulfillments(newFulfillList);
			}
		}
	}
}
	
public class RealmUpdater : ServerRequest
{
	private const string ENDPOINT = "/realm/update";
	
	private Realm realm;
	/// <summary>
	/// Set only by the constructor; when true the payload gains "pause": true.
	/// </summary>
	private bool fromAppPause;

	public RealmUpdater( Realm realm, bool fromAppPause = false )
	{
		this.realm = realm;
		this.fromAppPause = fromAppPause;
	}

	public RealmUpdateEventArgs response {
		get { return internalResponse as RealmUpdateEventArgs; }
	}

	public override GameRequests RequestType()
	{
		return GameRequests.UPDATE_REALM;
	}

	public override ServerRequestArgs GetServerRequestArgs()
	{
		serverRequestArgs.endpoint = RealmUpdater.ENDPOINT;
		serverRequestArgs.httpMethod = HTTPMethods.Post;

		// Stored as 1 or 0 rather than a bool, so the same value both fills "cmp" and selects the
		// branch below.
		var shouldCompressRequests = (Singleton<Tweakables>.Instance.Server.compressRealmDataToServer)? 1 : 0;

		serverRequestArgs.payload["cmp"] = shouldCompressRequests;
		if (shouldCompressRequests == 1)
		{
			// this pipeline converts encoded realm to .GZ format, then packages that in base64 encoded string to jam in payload.
			string convertLoop = Json.Serialize(realm.data.Encode());

			int jsonLength = convertLoop.Length; // get length before conversion

			// all data that is to be interpreted as a CHAR must be converted to bytes first.
			byte[] encoded = System.Text.Encoding.UTF8.GetBytes(convertLoop);
			using (var memory = new MemoryStream(encoded.Length))
			{
				using (var gzip = new GZipOutputStream(memory, encoded.Length))
				{
					// Leaves the MemoryStream open when the gzip stream is disposed, so the
					// compressed bytes can still be read after the inner using block finishes the
					// gzip output.
					gzip.IsStreamOwner = false;
					gzip.Write(encoded, 0, encoded.Length);
				}
				// GetBuffer returns the whole internal buffer, which can be longer than the data
				// written, so only the first memory.Length bytes are encoded.
				convertLoop = Convert.ToBase64String(memory.GetBuffer(), 0, (int) memory.Length);
			}
	
			serverRequestArgs.payload["crlm"] = convertLoop;

			// Both figures are character counts: the JSON text before compression and the base64
			// text after it.
			Debug.Log(string.Format("Compressed realm data from {0} to {1}", jsonLength, convertLoop.Length));
		}
		else
		{	
			// Uncompressed path: the encoded dictionary goes in directly under a different key,
			// "realm", and is left to the request layer to serialize.
			serverRequestArgs.payload["realm"] = realm.data.Encode();
		}
		
		// Sent as the strings "T" or "F", not as a bool.
		string strongholdLevelUpdate = realm.data.DoStrongholdLevelUpdate() ? "T" : "F";
		serverRequestArgs.payload["slu"] = strongholdLevelUpdate;

		// Sends the guild hall level only when an update is due; 0 means no update.
		serverRequestArgs.payload["ghu"] = realm.data.DoGuildHallLevelUpdate() ? realm.data.GetGuildHallLevel() : 0;

		var account = PlayerDataManager.Instance.GetAccount();
		if(account != null)
		{
			var fulfills = account.PendingFulfillments;
			if(fulfills != null)
			{
				List<object> fulfillsForRealm = null;
				// Pending entries can belong to several realms; only those whose realmId matches
				// this realm are gathered, and several matching entries are merged into one list.
				for(int i = 0; i < fulfills.Count; ++i)
				{
					var forRealm = fulfills[i];
					if(forRealm.realmId == realm.id)
					{
						var realmFulfillsList = forRealm.GetFulfillmentRecords();
						
						if(fulfillsForRealm == null)
						{
							fulfillsForRealm = new List<object>(realmFulfillsList);
						}
						else
						{
							fulfillsForRealm.AddRange(realmFulfillsList);
						}

						
						// The records are cleared as soon as they are copied into the payload,
						// before any response arrives, so building the arguments again will not
						// include them a second time.
						forRealm.ClearFulfillmentRecords();
					}
				}

				// The "fulfillment" key is omitted entirely when nothing matched or every matching
				// entry had no records.
				if(fulfillsForRealm != null && fulfillsForRealm.Count > 0)
				{
					serverRequestArgs.payload["fulfillment"] = fulfillsForRealm;
				}
			}
		}
		if (fromAppPause)
		{
			serverRequestArgs.payload["pause"] = true;
		}

		// send up the expires time so server can know how long the client session expires
		var session = gameServer.ActiveSession;
		// Expiry codes: the session's expiry when a session exists, -1 with no session, and -2
		// whenever SessionActivityWatcher is disabled, which overrides both; for example, a live
		// session plus a disabled watcher sends -2.
		long expires = 0;
		if (session == null)
		{
			expires = -1;
		}
		else
		{
			expires = session.expires;
		}
		if (SessionActivityWatcher.disabled)
		{
			expires = -2;
		}
		serverRequestArgs.payload["expires"] = expires;
		return serverRequestArgs;
	}

	public override void SetResponse( int statusCode, Dictionary<string,object> jsonData )
	{
		internalResponse = new RealmUpdateEventArgs( statusCode, jsonData );
	}

	public override void Dispose()
	{
		base.Dispose();
	}
}
