/*
 * Creates a realm for a faction in a given slot and parses the returned realm into a Realm. The
 * reply also says whether the player is active in the realm and whether the realm can be attacked.
 * RealmDataEventArgs is the reply type behind this request's response property.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using GameData;
using GarleVel.Realm;
using GarleVel.Utils;

public class RealmDataEventArgs : ServerEventArgs
{
    public string realmId;
    public Realm realm;
    public bool playerIsActive;
    public bool realmIsAttackable;

    public RealmDataEventArgs() : base() { }
    public RealmDataEventArgs(int statusCode, Dictionary<string, object> data)
        : base(statusCode, data)
    {
        // "realm" is read through the indexer, so a reply without it throws KeyNotFoundException.
        RealmInstance realm = new RealmInstance( data[ "realm" ] as IDictionary<string, object>, true );
        this.realm = new Realm();
        this.realm.initialize( realm );

        this.realmId = this.realm.id;
        this.playerIsActive = DataAccessHelper.GetBool( "playerIsActive", data, false );
        // playerIsActive defaults to false when the key is absent, which marks the realm instance
        // Inactive.
        realm.playerActivity = this.playerIsActive ? RealmInstance.PlayerActivity.JoinedActivePlayer : RealmInstance.PlayerActivity.Inactive;
        // The reply key is "isAttackable"; a missing key means false.
        this.realmIsAttackable = DataAccessHelper.GetBool( "isAttackable", data, false );
    }
}

public class CreateRealmRequest : ServerRequest
{
    private const string ENDPOINT = "/realm/create";

    public Faction faction;
    public int slot;

    public RealmDataEventArgs response
    {
        get { return internalResponse as RealmDataEventArgs; }
    }

    public CreateRealmRequest( Faction faction, int slot ) 
    {
        this.faction = faction;
        this.slot = slot;
    }

    public override GameRequests RequestType() { return GameRequests.CREATE_REALM; }

    public override ServerRequestArgs GetServerRequestArgs()
    {
        serverRequestArgs.endpoint = ENDPOINT;
        serverRequestArgs.httpMethod = HTTPMethods.Post;

        // A fresh id is made on each call: the GUID's 32 hex digits with hyphens removed. Building
        // the args twice therefore posts two different ids.
        serverRequestArgs.payload["id"] = Guid.NewGuid().ToString().Replace( "-", string.Empty );
        // The enum value itself goes into the payload, not its name.
        serverRequestArgs.payload["faction"] = this.faction;
        serverRequestArgs.payload["slot"] = this.slot;

        return serverRequestArgs;
    }


    public override void SetResponse( int statusCode, Dictionary<string, object> jsonData )
    {
        internalResponse = new RealmDataEventArgs( statusCode, jsonData );
    }

    public override void Dispose() { base.Dispose(); }
}
