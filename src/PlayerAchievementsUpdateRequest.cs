/*
 * Posts the achievements of a player account to /player/achievements. Each CompletedAchievement
 * returned by AllAchievements is encoded into a list, and the reply is wrapped in
 * PlayerAccountAchievementChangeEventArgs.
 */
#region

using System.Collections.Generic;
using BestHTTP;
using GarleVel.Player; 

#endregion

/** Grants an achievements for the active player account
 */
public class PlayerAchievementsUpdateRequest : ServerRequest
{
	private const string ENDPOINT = "/player/achievements";

	private PlayerAccount account;

	public PlayerAchievementsUpdateRequest(PlayerAccount acct)
	{
		account = acct;
	}

	public new PlayerAccountAchievementChangeEventArgs response
	{
		get { return internalResponse as PlayerAccountAchievementChangeEventArgs; }
	}

	public override GameRequests RequestType()
	{
		return GameRequests.UPDATE_PLAYER_ACHIEVEMENTS;
	}

	public override ServerRequestArgs GetServerRequestArgs()
	{
		serverRequestArgs.endpoint = ENDPOINT;
		serverRequestArgs.httpMethod = HTTPMethods.Post;

		List<IDictionary<string, object>> achievements = new List<IDictionary<string, object>>();

		// The whole list from AllAchievements is sent. It is read when the args are built, so
		// achievements added after construction are included.
		IList<CompletedAchievement> playerAchievements = account.AllAchievements();
		for (int i = 0; i < playerAchievements.Count; i++)
		{
			achievements.Add(playerAchievements[i].Encode());
		}

		serverRequestArgs.payload["achievements"] = achievements;
		return serverRequestArgs;
	}

	public override void SetResponse(int statusCode, Dictionary<string, object> jsonData)
	{
		internalResponse = new PlayerAccountAchievementChangeEventArgs(statusCode, jsonData);
	}

	public override void Dispose()
	{
		base.Dispose();
	}
}
