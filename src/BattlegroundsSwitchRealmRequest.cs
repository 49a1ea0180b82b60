/*
 * Posts a move to another battlegrounds realm and faction, then reads the resulting currency,
 * balance and, when present, the player's account from the reply. The request writes its fields
 * into the payload the base class provides. SetResponse parses the JSON into
 * BattlegroundsSwitchRealmResponseEventArgs, which is available through response.
 */
using System.Collections.Generic;
using BestHTTP;
using GameData;
using GarleVel.Player;
using GarleVel.Utils;

public class BattlegroundsSwitchRealmResponseEventArgs : ServerEventArgs
{
    public BattlegroundsSwitchRealmResponseEventArgs() : base() { }
    public BattlegroundsSwitchRealmResponseEventArgs( int statusCode, Dictionary<string, object> data )
        : base(statusCode, data) 
    {
        // currency and balance are read from the reply whether or not the call succeeded.
        currency = DataAccessHelper.GetEnum<ResourceCurrency>( "currency", data );
        balance = DataAccessHelper.GetInt( "balance", data );

        // player stays null when the reply has no "player" key. A value that is not a Dictionary
        // reaches PlayerAccount as null.
        if ( data.ContainsKey( "player" ) )
        {
            player = new PlayerAccount( data[ "player" ] as Dictionary<string, object> );
        }
    }

    public PlayerAccount player;
    public ResourceCurrency currency;
    public int balance;
}

public class BattlegroundsSwitchRealmRequest : ServerRequest
{
    private const string ENDPOINT = "/battlegrounds/switch";

    private string mRealmId;
    private Faction mFaction;

    public string RealmId { get { return mRealmId; } }
    public Faction Faction { get { return mFaction; } }


    public BattlegroundsSwitchRealmResponseEventArgs response
    {
        get { return internalResponse as BattlegroundsSwitchRealmResponseEventArgs; }
    }

    public BattlegroundsSwitchRealmRequest( string realmId, Faction faction ) { mRealmId = realmId; mFaction = faction; }

    public override GameRequests RequestType() { return GameRequests.BATTLEGROUNDS_SWITCHREALM; }

    public override ServerRequestArgs GetServerRequestArgs()
    {
        serverRequestArgs.endpoint = ENDPOINT;
        serverRequestArgs.httpMethod = HTTPMethods.Post;

        // Keys are set on the existing payload rather than on a new dictionary, so only these two
        // entries are assigned here.
        serverRequestArgs.payload[ "realmId" ] = mRealmId;
        serverRequestArgs.payload[ "faction" ] = mFaction.ToString();

        return serverRequestArgs;
    }



    public override void SetResponse( int statusCode, Dictionary<string, object> jsonData )
    {
        internalResponse = new BattlegroundsSwitchRealmResponseEventArgs( statusCode, jsonData );
    }

    public override void Dispose() { base.Dispose(); }

}
