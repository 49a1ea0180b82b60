/*
 * Sends the player's friend list to the server through a POST to /player/friends and reads back
 * the friends the server returns. Outgoing entries carry only each friend's user id and platform
 * name, while incoming entries also carry a player id. Fields missing from a returned entry fall
 * back to an empty string or GamePlatform.None.
 */
using System.Collections.Generic;
using BestHTTP;
using GarleVel.Utils;
using GarleVel.Player;

public class UpdateFriendsEventArgs : ServerEventArgs
{
	public ELNERO_List<SocialNetworkUser> friends = new ELNERO_List<SocialNetworkUser>();

	public UpdateFriendsEventArgs()
	{
	}

	public UpdateFriendsEventArgs( int statusCode, Dictionary<string,object> data ) : base( statusCode, data )
	{
		// The reply must contain "friendsData", since the indexer throws on a missing key; the
		// list inside it is read from "friends".
		var friendsData = data["friendsData"] as IDictionary<string, object>;
		var friendsList = DataAccessHelper.GetList( "friends", friendsData );

		for ( var i = 0; i < friendsList.Count; ++i )
		{
			// Each entry becomes a SocialNetworkUser; missing ids become empty strings rather than
			// null.
			var entry = friendsList[i] as IDictionary<string, object>;
			var socialUser = new SocialNetworkUser();
			socialUser.ID = DataAccessHelper.GetString( "userId", entry, string.Empty );
			socialUser.PlayerID = DataAccessHelper.GetString( "playerId", entry, string.Empty );
			socialUser.Platform = DataAccessHelper.GetEnum<GamePlatform>( "platform", entry, GamePlatform.None );
			this.friends.Add( socialUser );
		}
	}
}

public class UpdateFriendRequest : ServerRequest
{
	private const string ENDPOINT = "/player/friends";
	public IList<SocialNetworkUser> friends;

	public UpdateFriendRequest( IList<SocialNetworkUser> friends )
	{
		this.friends = friends;
	}

	public UpdateFriendsEventArgs response {
		get { return internalResponse as UpdateFriendsEventArgs; }
	}

	public override GameRequests RequestType()
	{
		return GameRequests.UPDATE_FRIENDS;
	}

	public override ServerRequestArgs GetServerRequestArgs()
	{
		serverRequestArgs.endpoint = UpdateFriendRequest.ENDPOINT;
		serverRequestArgs.httpMethod = HTTPMethods.Post;

		// Only userId and platform are sent; PlayerID is not part of the outgoing data.
		var friendsSubset = new List<object>();
		for ( var i = 0; i < friends.Count; ++i )
		{
			var friendEntry = new Dictionary<string, object>();
			friendEntry["userId"] = this.friends[i].ID;
			friendEntry["platform"] = this.friends[i].Platform.ToString();
			friendsSubset.Add(friendEntry);
		}
		serverRequestArgs.payload["friends"] = friendsSubset;

		return serverRequestArgs;
	}

	public override void SetResponse( int statusCode, Dictionary<string,object> jsonData )
	{
		internalResponse = new UpdateFriendsEventArgs( statusCode, jsonData );
	}

	public override void Dispose()
	{
		base.Dispose();
	}
}
