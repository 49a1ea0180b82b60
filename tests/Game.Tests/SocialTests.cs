using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using GameData;
using GameServerStandIn;
using GameStart;
using UnityEngine;
using Xunit;

// Guilds, chat, inbox and leaderboards: the game's own requests and controllers, after a boot, against the game-server
// stand-in; a second player (another device) talks to the same stand-in over HTTP.
public class SocialTests : IDisposable
{
	private readonly GameBoot boot = new GameBoot();

	public SocialTests()
	{
		TestGame.Start(boot);
		Assert.True(boot.RunToHomeRealm(90f), "boot did not reach the home realm");
	}

	public void Dispose()
	{
		boot.Dispose();
	}

	private static T Send<T>(T request) where T : ServerRequest
	{
		request.SendToServer();
		Assert.True(EngineHost.RunUntil(() => request.IsComplete, 10f));
		return request;
	}

	private static GuildData NewGuild(string name)
	{
		// What GuildDialogEditView's create form starts from.
		return new GuildData { name = name, icon = "1a", joinRule = GuildJoinRule.ALL_WELCOME, minLevel = 1, slogan = string.Empty,
			faction = PlayerDataManager.Instance.GetActiveRealm().faction };
	}

	[Fact]
	public void CreatedGuildIsListedWithThePlayerAsLeader()
	{
		GuildCreateRequest create = Send(new GuildCreateRequest(NewGuild("Iron Wolves")));
		GuildListRequest list = Send(new GuildListRequest(1, 20, Faction.ALL));

		Assert.True(create.response.success);
		GuildMemberData leader = Assert.Single(create.response.guild.members);
		Assert.Equal(PlayerDataManager.Instance.activeRealmId, leader.rId);
		Assert.Equal(GuildMemberRole.LEADER, leader.role);
		GuildData listed = Assert.Single(list.response.guilds);
		Assert.Equal(create.response.guild.id, listed.id);
		Assert.Equal("Iron Wolves", listed.name);
		Assert.Equal(1, listed.rank);
	}

	[Fact]
	public void GuildNameTakenGivesTheNameUnavailableMessage()
	{
		new OtherDevice(boot, "other-device").CreateGuild("Iron Wolves");

		GuildCreateRequest create = Send(new GuildCreateRequest(NewGuild("iron wolves")));

		Assert.Null(create.response);
		Assert.Equal(ServerState.GUILD_NAME_TAKEN, create.error.errorCode);
		Assert.Equal(Localization.Get("guild.create.nameUnavailable"), create.GetUserErrorMessage());
	}

	[Fact]
	public void JoinRequestAcceptedByTheLeaderPutsThePlayerInTheGuildUntilHeLeaves()
	{
		OtherDevice leader = new OtherDevice(boot, "other-device");
		string guildId = leader.CreateGuild("Iron Wolves");

		Assert.True(Send(new GuildRequestToJoinRequest(guildId)).response.success);
		Assert.True(Send(new GuildLookupRequest(guildId)).response.hasOutstandingJoinRequest);
		JsonNode request = leader.Call("GET", "/inbox/query/0")["inbox"]["player"].AsArray().Single(m => (string)m["type"] == "G_JRQ");
		leader.Call("POST", "/guild/join-request/process", new JsonObject { ["guildId"] = guildId, ["joinRequestId"] = (string)request["id"], ["decision"] = "ACCEPT" });
		// The game learns of the acceptance from its inbox (G_JRA).
		PlayerDataManager.Instance.UpdateInboxMessages(Send(new GetInboxMessagesRequest()).response);

		Assert.True(PlayerDataManager.Instance.IsInGuild());
		Assert.Equal(guildId, PlayerDataManager.Instance.Guild.id);
		Assert.Equal(2, Send(new GuildLookupRequest(guildId)).response.guildData.members.Count);

		Assert.True(Send(new GuildLeaveRequest(guildId, PlayerDataManager.Instance.activeRealmId)).response.success);
		// As GuildDetailsView does on success; the next inbox must not bring the membership back.
		PlayerDataManager.Instance.ClearGuildData();
		PlayerDataManager.Instance.UpdateInboxMessages(Send(new GetInboxMessagesRequest()).response);

		Assert.False(PlayerDataManager.Instance.IsInGuild());
		GuildData left = Send(new GuildLookupRequest(guildId)).response.guildData;
		Assert.Equal(leader.PlayerId, Assert.Single(left.members).pId);
	}

	[Fact]
	public void LeaderAcceptsAJoinRequestFromTheInboxAndMessagesTheNewMember()
	{
		GuildData guild = Send(new GuildCreateRequest(NewGuild("Iron Wolves"))).response.guild;
		PlayerDataManager.Instance.UpdateGuild(guild);
		OtherDevice other = new OtherDevice(boot, "other-device");
		other.Call("POST", "/guild/join-request/new", new JsonObject { ["guildId"] = guild.id });
		PlayerDataManager.Instance.UpdateInboxMessages(Send(new GetInboxMessagesRequest()).response);
		PlayerInboxMessage request = Assert.Single(PlayerDataManager.Instance.GetInboxPlayerMessages());
		Assert.True(request.IsRequest());

		// What GUIInboxMessage.HandleJoinRequest and GUIGuildMemberCard send.
		GuildProcessJoinRequest accept = Send(new GuildProcessJoinRequest(guild.id, request.id, LeaderJoinDecision.ACCEPT));
		PlayerDataManager.Instance.UpdateInboxMessages(accept.response);
		Assert.True(Send(new GuildSendMessageRequest(guild.id, "Welcome aboard", other.PlayerId)).response.success);

		Assert.Empty(PlayerDataManager.Instance.GetInboxPlayerMessages());
		Assert.Equal(2, Send(new GuildLookupRequest(guild.id)).response.guildData.members.Count);
		JsonNode welcome = other.Call("GET", "/inbox/query/0")["inbox"]["player"][0];
		Assert.Equal("P_MSG", (string)welcome["type"]);
		Assert.Equal("Welcome aboard", (string)welcome["msg"]);
	}

	[Fact]
	public void PlayerRejectedAndBlockedByTheLeaderCannotAskAgain()
	{
		OtherDevice leader = new OtherDevice(boot, "other-device");
		string guildId = leader.CreateGuild("Iron Wolves");
		Send(new GuildRequestToJoinRequest(guildId));
		JsonNode request = leader.Call("GET", "/inbox/query/0")["inbox"]["player"][0];
		leader.Call("POST", "/guild/join-request/process", new JsonObject { ["guildId"] = guildId, ["joinRequestId"] = (string)request["id"], ["decision"] = "REJECT_AND_BLOCK" });

		GuildRequestToJoinRequest again = Send(new GuildRequestToJoinRequest(guildId));

		Assert.Equal(ServerState.GUILD_NOT_PERMITTED, again.error.errorCode);
		Assert.Equal(Localization.Get("guild.error.noPermission"), again.GetUserErrorMessage());
	}

	private static ChatController NewChatController(string room)
	{
		// A chat controller of its own, polling the given room quickly.
		GameObject chatObject = new GameObject("ChatController");
		chatObject.SetActive(false);
		ChatController chat = chatObject.AddComponent<ChatController>();
		chat.pollingPeriod = 0.2f;
		chat.room = room;
		chatObject.SetActive(true);
		return chat;
	}

	[Fact]
	public void ChatMessagePostedIsSeenByOthersAndTheirAnswerArrivesInTheNextPoll()
	{
		OtherDevice other = new OtherDevice(boot, "other-device");
		other.Chat("global", "anyone here?");
		ChatController chat = NewChatController(ChatController.GLOBAL_ROOM);

		chat.StartListening();
		Assert.True(EngineHost.RunUntil(() => chat.GetMessages("global").Count == 1, 5f));
		chat.SendChatMessage("hi there");
		Assert.True(EngineHost.RunUntil(() => chat.GetMessages("global").Count == 2, 5f));
		Assert.Equal(new[] { "anyone here?", "hi there" }, other.Chat("global", "welcome!")["messages"].AsArray().Select(m => (string)m["text"]).Take(2));
		Assert.True(EngineHost.RunUntil(() => chat.GetMessages("global").Count == 3, 5f));

		ChatMessage answer = chat.GetMessages("global")[2];
		Assert.Equal("welcome!", answer.text);
		Assert.True(Send(new ChatReportRequest("global", answer.id, "spam")).response.success);
		Assert.Equal(answer.id, (string)Assert.Single(boot.Server.State.ChatReports)["message"]["id"]);
	}

	[Fact]
	public void GuildChatRoomOfAnotherGuildIsDeniedAndShownAsAccessDenied()
	{
		string room = Send(new GuildLookupRequest(new OtherDevice(boot, "other-device").CreateGuild("Iron Wolves"))).response.guildData.room;
		ChatController chat = NewChatController(room);

		chat.StartListening();

		Assert.True(EngineHost.RunUntil(() => chat.IsRoomDisabled(room), 5f));
		Assert.Equal(Localization.Get("chat.message.access_denied"), Assert.Single(chat.GetMessages(room)).text);
	}

	private static GUIGiftRewardCard RewardCard(PlayerRealmReward reward)
	{
		// The labels the in-progress and acknowledgement dialogs carry in the scene (the start leaves them out).
		ErrorSystemManager errors = ErrorSystemManager.Instance;
		errors.inProgressDialog.titleLabel = new GameObject("Title").AddComponent<ELNERO_UILabel>();
		errors.inProgressDialog.bodyLabel = new GameObject("Body").AddComponent<ELNERO_UILabel>();
		errors.inProgressDialog.movingWedge = new GameObject("Wedge").AddComponent<UISprite>();
		errors.actionAckDialog.titleLabel = new GameObject("Title").AddComponent<ELNERO_UILabel>();
		errors.actionAckDialog.bodyLabel = new GameObject("Body").AddComponent<ELNERO_UILabel>();
		errors.actionAckDialog.buttonLabel = new GameObject("Button").AddComponent<ELNERO_UILabel>();
		GUIGiftRewardCard card = new GameObject("GUIGiftRewardCard").AddComponent<GUIGiftRewardCard>();
		card.collectButton = new GameObject("Collect").AddComponent<ELNERO_UIButton>();
		card.collectButtonLabel = new GameObject("CollectLabel").AddComponent<ELNERO_UILabel>();
		typeof(GUIGiftRewardCard).GetField("reward", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(card, reward);
		return card;
	}

	[Fact]
	public void InboxBringsDefenceReportSystemMessageAndAClaimableReward()
	{
		string playerId = PlayerDataManager.Instance.GetAccount().id;
		string realmId = PlayerDataManager.Instance.activeRealmId;
		long now = ServerState.NowMs();
		ServerState server = boot.Server.State;
		// A defence report as the server files it after another player's attack.
		server.AddInbox(playerId, "battles", new JsonObject { ["id"] = "b1", ["type"] = "DEF", ["bid"] = "battle-1", ["time"] = now, ["prid"] = realmId,
			["rid"] = "r-att", ["olvl"] = 4, ["oscore"] = 300, ["pname"] = "Ann", ["pctd"] = 55, ["tpts"] = -12, ["loot"] = new JsonObject { ["GOLD"] = 400 } }, now);
		server.AddSystemMessage(new JsonObject { ["en"] = "Maintenance tonight" }, now - 1000, -1);
		server.AddRealmReward(playerId, realmId, "WEEKLY_TOURNAMENT", new JsonArray { new JsonObject { ["type"] = "CRYSTALS", ["qty"] = 25 } }, now);

		PlayerDataManager.Instance.UpdateInboxMessages(Send(new GetInboxMessagesRequest()).response);

		BattleInboxMessage report = Assert.Single(PlayerDataManager.Instance.GetInboxBattleMessages(realmId));
		Assert.True(report.IsDefenceMsg());
		Assert.Equal(400, report.loot[ResourceCurrency.GOLD]);
		Assert.Contains(PlayerDataManager.Instance.GetInboxSystemMessages(), m => m.GetMessage() == "Maintenance tonight");
		PlayerRealmReward reward = Assert.Single(PlayerDataManager.Instance.GetRealmRewards(realmId));

		int crystals = PlayerDataManager.Instance.GetAccount().GetCrystalBalance();
		RewardCard(reward).ClaimReward();
		Assert.True(EngineHost.RunUntil(() => reward.HasBeenClaimed(), 5f));
		Assert.Equal(crystals + 25, PlayerDataManager.Instance.GetAccount().GetCrystalBalance());
	}

	[Fact]
	public void ClaimedRewardCannotBeClaimedAgain()
	{
		string realmId = PlayerDataManager.Instance.activeRealmId;
		boot.Server.State.AddRealmReward(PlayerDataManager.Instance.GetAccount().id, realmId, "WEEKLY_TOURNAMENT",
			new JsonArray { new JsonObject { ["type"] = "CRYSTALS", ["qty"] = 25 } }, ServerState.NowMs());
		PlayerDataManager.Instance.UpdateInboxMessages(Send(new GetInboxMessagesRequest()).response);
		PlayerRealmReward reward = PlayerDataManager.Instance.GetRealmRewards(realmId)[0];
		Assert.True(Send(new ClaimRewardRequest(realmId, reward.id)).response.success);
		int crystals = PlayerDataManager.Instance.GetAccount().GetCrystalBalance();

		GUIGiftRewardCard card = RewardCard(reward);
		card.ClaimReward();

		// The failed claim tells the player, gives the button back and leaves the balance alone.
		Assert.True(EngineHost.RunUntil(() => ErrorSystemManager.Instance.actionAckDialog.IsVisible(), 5f));
		Assert.True(card.collectButton.isEnabled);
		Assert.False(reward.HasBeenClaimed());
		Assert.Equal(crystals, PlayerDataManager.Instance.GetAccount().GetCrystalBalance());
	}

	[Fact]
	public void LeaderboardsRankRealmsByScoreAndBattlegroundsStars()
	{
		OtherDevice other = new OtherDevice(boot, "other-device");
		other.Realm["score"] = 120;
		other.Call("POST", "/realm/update", new JsonObject { ["realm"] = other.Realm.DeepClone() });
		string realmId = PlayerDataManager.Instance.activeRealmId;
		boot.Server.State.RecordBattlegroundsResult(realmId, 40, 3, 1);

		LeaderboardDataArgs pvp = Send(new LeaderboardRequest(realmId, PlayerDataManager.Instance.GetAccount().country, 21)).response;
		BattlegroundsLeaderboardDataArgs bg = Send(new BattlegroundsLeaderboardRequest(realmId, 21)).response;

		Assert.Equal(1, pvp.startRank);
		Assert.Equal(new[] { (string)other.Realm["id"], realmId }, pvp.scores.Select(e => e.realmId));
		Assert.Equal(new[] { 1, 2 }, pvp.scores.Select(e => e.playerRank));
		Assert.Equal(120, pvp.scores[0].score);
		BattlegroundsLeaderboardEntry mine = Assert.Single(bg.scores);
		Assert.Equal(realmId, mine.realmId);
		Assert.Equal(4, mine.bgTotalStars);
	}
}
