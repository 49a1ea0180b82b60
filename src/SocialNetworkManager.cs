/*
 * Merges the friend lists held by the Facebook and Game Center managers into one list and looks up
 * a friend by game player ID. GetFriends builds a new list on every call, HasFriends checks both
 * sources without building one, and GetFriendByPlayerID searches GetFriends' result after a
 * special case for the logged-in account.
 */
using UnityEngine;
using System.Collections.Generic;
using GarleVel.Player;

public class SocialNetworkManager : Singleton< SocialNetworkManager >
{
    protected override void SingletonAwake()
    {
        DontDestroyOnLoad( this );
    }

    public void Init()
    {
    }

    public IList< SocialNetworkUser > GetFriends()
    {
        // A new list per call, filled with Facebook friends first and then Game Center friends.
        ELNERO_List< SocialNetworkUser > friends = new ELNERO_List< SocialNetworkUser >();

        if ( FacebookManager.Exists() == true )
        {
            friends.AddRange( FacebookManager.Instance.friends );
        }
        // Game Center friends are added only while that manager reports social features enabled.
        if ( ELNERO_GameCenterManager.Exists() == true && ELNERO_GameCenterManager.Instance.SocialEnabled == true )
        {
            friends.AddRange( ELNERO_GameCenterManager.Instance.friends );
        }

        return friends;
    }

    public bool HasFriends()
    {
        // True when either manager exists and holds a non-null, non-empty friend list; unlike
        // GetFriends, the Game Center half does not consult SocialEnabled.
        bool hasFriends = ( FacebookManager.Exists() == true && FacebookManager.Instance.friends != null && FacebookManager.Instance.friends.Count > 0 );
        hasFriends |= ( ELNERO_GameCenterManager.Exists() == true && ELNERO_GameCenterManager.Instance.friends != null && ELNERO_GameCenterManager.Instance.friends.Count > 0 );

        return hasFriends;
    }

    public SocialNetworkUser GetFriendByPlayerID( string playerId )
    {
        // QA Hack. Find Facebook logged-in user because Facebook list does not properly
        // set reference to self
        if ( playerId == PlayerDataManager.Instance.GetAccount().id && FacebookManager.Exists() == true )
        {
            return FacebookManager.Instance.loggedInUser;
        }

        // The cast relies on GetFriends always building a ELNERO_List; returning another IList
        // type would make it null here.
        ELNERO_List< SocialNetworkUser > friends = GetFriends() as ELNERO_List< SocialNetworkUser >;
        // Matches on the server-assigned player ID, not the social network's own ID.
        SocialNetworkUser friend = friends.Find( ( SocialNetworkUser f ) => { return f.PlayerID == playerId; } );

        return friend;
    }
}
