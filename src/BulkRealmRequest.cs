/*
 * Loads several realms in one POST by sending a list of realm ids and turning each returned realm
 * into an initialized Realm. Ids come from the constructor or from AddRealmId, and they must be
 * added before GetServerRequestArgs puts them into the payload. SetResponse then fills
 * BulkRealmDataEventArgs, and Result reports whether that reply succeeded.
 */
using System.Collections.Generic;
using BestHTTP;
using GameData;
using GarleVel.Realm;
using GarleVel.Utils;

public class BulkRealmDataEventArgs : ServerEventArgs
{
    public List <Realm> realms = new List<Realm>();

    public BulkRealmDataEventArgs() : base() { }

    public BulkRealmDataEventArgs( int statusCode, Dictionary<string, object> data ) : base( statusCode, data )
    {
        IList<object> realmList = DataAccessHelper.GetList( "realms", data );

        for ( int i = 0; i < realmList.Count; i++ )
        {
            // Each entry is wrapped in a RealmInstance with the flag true, then loaded into a new
            // Realm through initialize, keeping server order.
            var realm = new RealmInstance( realmList[ i ] as IDictionary<string, object>, true );
            var leRealm = new Realm();

            leRealm.initialize( realm );

            realms.Add( leRealm );
        }
    }
}

public class BulkRealmRequest : ServerRequest
{
    private const string ENDPOINT = "/player/realms";
    /// <summary>
    /// The list passed in is stored by reference, so ids the caller adds to it later are also
    /// included.
    /// </summary>
    private ELNERO_List <string> realmIDs;


	public BulkRealmRequest ( ELNERO_List <string> realmIDs )
	{
        this.realmIDs = realmIDs;
	}

	/// <summary>
	/// Starts with an empty list so AddRealmId can be used straight away.
	/// </summary>
	public BulkRealmRequest () : this( new ELNERO_List<string>() )
	{
	}

    public void AddRealmId( string realmId )
    {
        realmIDs.Add( realmId );
    }

    /// <summary>
    /// True once a response arrived and reports success.
    /// </summary>
    public bool Result
    {
        get { return response != null && response.success; }
    }

    public BulkRealmDataEventArgs response
    {
        get { return internalResponse as BulkRealmDataEventArgs; }
    }

    public override GameRequests RequestType() { return GameRequests.LOAD_BULK_REALMS; }

    public override ServerRequestArgs GetServerRequestArgs()
    {
        serverRequestArgs.endpoint = ENDPOINT;
        serverRequestArgs.httpMethod = HTTPMethods.Post;

        // Sent as an array under "realms"; for example, ids "a" and "b" are posted as two strings
        // in that order.
        serverRequestArgs.payload["realms"] = this.realmIDs.ToArray();

        return serverRequestArgs;
    }

    public override void SetResponse( int statusCode, Dictionary<string, object> jsonData )
    {
        internalResponse = new BulkRealmDataEventArgs( statusCode, jsonData );
    }

    public override void Dispose() { base.Dispose(); }
}
