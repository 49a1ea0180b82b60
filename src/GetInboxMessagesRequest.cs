/*
 * Queries the player's inbox and splits the reply into battle, system, realm reward and player
 * message lists. GetInboxMessagesRequest keeps one static timestamp shared by all instances.
 * GetServerRequestArgs puts that timestamp in the path and then stamps it with the current server
 * time. A later request built with newMessagesOnly therefore asks only for messages since the
 * previous request. A request built without that flag resets the timestamp to 0 first, which asks
 * for everything.
 */
using System;
using System.Collections.Generic;
using GameData;
using GarleVel.Utils;

public class InboxDataArgs : ServerEventArgs {
	/// <summary>
	/// The lists start empty and stay empty when the reply has no "inbox" key.
	/// </summary>
	public IList<SystemInboxMessage> systemMessages = new ELNERO_List<SystemInboxMessage>();
	public IList<BattleInboxMessage> battleMessages = new ELNERO_List<BattleInboxMessage>();
	public IList<PlayerRealmReward> realmRewards = new ELNERO_List<PlayerRealmReward>();
	public IList<PlayerInboxMessage> playerMessages = new ELNERO_List<PlayerInboxMessage>();
	public bool hasNewMessages;

	public InboxDataArgs(){}
	
	public InboxDataArgs(int statusCode, Dictionary<string, object> data) : base(statusCode, data) {
		if(data.ContainsKey("inbox")) {
			IDictionary<string, object> inboxData = data["inbox"] as IDictionary<string, object>;

			// This is set whenever an "inbox" object is present, even if every list inside it is
			// empty.
			hasNewMessages = true;
			IList<object> battleList = DataAccessHelper.GetList("battles", inboxData);
			for(int i = 0; i < battleList.Count; ++i)
			{
				battleMessages.Add(new BattleInboxMessage(battleList[i] as IDictionary<string, object>));
			}
			
			IList<object> systemList = DataAccessHelper.GetList("msgs", inboxData);
			for(int i = 0; i < systemList.Count; ++i)
			{
				systemMessages.Add(new SystemInboxMessage(systemList[i] as IDictionary<string, object>));
			}						

			IList<object> rewardList = DataAccessHelper.GetList("rewards", inboxData);
			for(int i = 0; i < rewardList.Count; ++i)
			{
				realmRewards.Add(new PlayerRealmReward(rewardList[i] as IDictionary<string, object>));
			}

			IList<object> playerList = DataAccessHelper.GetList("player", inboxData);
			for(int i = 0; i < playerList.Count; ++i)
			{
				// A player message whose parse throws is dropped silently, and the remaining
				// entries still load.
				try{
					playerMessages.Add(new PlayerInboxMessage(playerList[i] as IDictionary<string, object>));
				} catch(Exception) {
				}
			}	
		}
	}
}

public class GetInboxMessagesRequest : ServerRequest
{

	private const string ENDPOINT = "/inbox/query/{0}";
	
	private bool getNewMessagesOnly;
	/// <summary>
	/// Shared across instances; 0 means there was no earlier request, so the query covers all
	/// messages.
	/// </summary>
	private static long lastInboxMessageRequestTime;
	
	static GetInboxMessagesRequest()
	{
	}
	public GetInboxMessagesRequest(bool newMessagesOnly = false)
	{
		getNewMessagesOnly = newMessagesOnly;
	}

	public static long GetLastInboxMessageRequestTime()
	{
		return lastInboxMessageRequestTime;
	}
	
	public static void UpdateLastInboxMessageRequestTime()
	{
		// Converts the current UTC time to server milliseconds through ServerTime.
		lastInboxMessageRequestTime = ServerTime.LocalTimeToServerMs(DateTime.UtcNow);
	}
	
	public InboxDataArgs response {
		get {
			return internalResponse as InboxDataArgs;
		}
	}
	
	public override GameRequests RequestType()
	{
		return GameRequests.GET_INBOX_MESSAGES;
	}
	
	public override ServerRequestArgs GetServerRequestArgs()
	{
		// Ensure we're getting all battles rather than just battles since last req
		// Server uses lastInboxMessageRequestTime to determine msgs to return
		if (!getNewMessagesOnly)
			lastInboxMessageRequestTime = 0;
		
		// For example, with a stamp of 0 the path is "/inbox/query/0".
		serverRequestArgs.endpoint = string.Format(ENDPOINT, lastInboxMessageRequestTime);
		serverRequestArgs.httpMethod = BestHTTP.HTTPMethods.Get;
		// The stamp is taken after the path is built, so this request still uses the previous
		// time; each call to GetServerRequestArgs moves the stamp forward.
		UpdateLastInboxMessageRequestTime();
		return serverRequestArgs;
	}

	public override void SetResponse(int statusCode, Dictionary<string, object> jsonData)
	{
		internalResponse = new InboxDataArgs(statusCode, jsonData);
	}
	
	public override void Dispose() {
		base.Dispose();
	}
}
