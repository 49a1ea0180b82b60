using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameData;
using UnityEngine;
using Xunit;

// The game's own UI, chat and map classes (issue 9) as the game's code uses them: chat polls through
// ChatController, the guild list paged by GUIPaginator, and battlegrounds outlines walked hex by hex.
public class UiTests
{
	// A game server that answers each request at once, as the test says.
	private class AnsweringServer : GameServer
	{
		public Action<ServerRequest> answer;
		public List<ServerRequestArgs> sent = new List<ServerRequestArgs>();

		public override Session ActiveSession { get { return null; } }
		public override void SetSession(Session session) { }

		public override void Send(ServerRequest request)
		{
			sent.Add(request.GetServerRequestArgs());
			answer(request);
		}
	}

	private readonly AnsweringServer server = new AnsweringServer();

	public UiTests()
	{
		EngineHost.Reset();
		typeof(NetworkManager).GetField("gameServer", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(NetworkManager.Instance, server);
	}

	private static Dictionary<string, object> Message(string id, long ts)
	{
		return new Dictionary<string, object> { { "id", id }, { "senderId", "p-" + id }, { "senderName", "Ann" }, { "realmId", "r1" }, { "level", 4 }, { "text", "hello " + id }, { "ts", ts } };
	}

	private static ChatController NewChatController()
	{
		new GameObject("session").AddComponent<SessionActivityWatcher>();
		ChatController controller = new GameObject("chat").AddComponent<ChatController>();
		controller.room = ChatController.GLOBAL_ROOM;
		return controller;
	}

	[Fact]
	public void ChatPollFilesMessagesOldestFirstAndASendAsksOnlyForNewerOnes()
	{
		long now = ServerTime.ToServerMs(DateTime.UtcNow);
		List<object>[] replies = {
			new List<object> { Message("b", now - 1000), Message("a", now - 5000) },
			new List<object> { Message("b", now - 1000), Message("c", now) }
		};
		server.answer = request => {
			Assert.Equal(ServerType.CHAT_SERVER, request.ServerTarget());
			request.SetResponse(200, new Dictionary<string, object> { { "room", "global" }, { "messages", replies[server.sent.Count - 1] } });
		};
		ChatController controller = NewChatController();

		controller.StartListening();
		Assert.True(EngineHost.RunUntil(() => controller.GetMessages("global").Count == 2, 5));
		controller.SendChatMessage("hi there");
		Assert.True(EngineHost.RunUntil(() => controller.GetMessages("global").Count == 3, 5));

		Assert.Equal(new[] { "a", "b", "c" }, controller.GetMessages("global").Select(m => m.id));
		Assert.Equal("/chat/messages", server.sent[1].endpoint);
		Assert.Equal("hi there", server.sent[1].payload["text"]);
		Assert.Equal(now - 1000, server.sent[1].payload["since"]);
	}

	[Fact]
	public void ChatRoomDeniedByTheServerShowsTheNoticeAndIsNoLongerPolled()
	{
		server.answer = request => request.SetError(new GameServer.GameServerErrorEventArgs(403, "Forbidden", new Dictionary<string, object> { { "errorType", 601 } }));
		ChatController controller = NewChatController();

		controller.StartListening();
		Assert.True(EngineHost.RunUntil(() => controller.IsRoomDisabled("global"), 5));
		controller.SendChatMessage("anyone?");

		Assert.Single(server.sent);
		Assert.Single(controller.GetMessages("global"));
		Assert.Equal(Localization.Get("chat.message.access_denied"), controller.GetMessages("global")[0].text);
	}

	[Fact]
	public void GuildListPagesForwardUntilTheServerRunsOutOfGuilds()
	{
		List<int> starts = new List<int>();
		server.answer = request => {
			string query = server.sent[server.sent.Count - 1].endpoint.Split('?')[1];
			int start = int.Parse(query.Split('&')[0].Substring("start=".Length));
			starts.Add(start);
			List<object> guilds = new List<object>();
			for (int rank = start; rank <= 45 && rank < start + 21; rank++) {
				guilds.Add(new Dictionary<string, object> { { "id", "g" + rank }, { "name", "Guild " + rank }, { "faction", "HUMANS" }, { "icon", "crest" }, { "slogan", "" }, { "joinRule", "UNDEFINED" }, { "rank", rank } });
			}
			request.SetResponse(200, new Dictionary<string, object> { { "results", guilds } });
		};

		new GameObject("Tweakables").AddComponent<Tweakables>();
		GameObject root = new GameObject("allGuilds");
		GUIPaginator paginator = new GameObject("pages").AddComponent<GUIPaginator>();
		paginator.pageNumberLabel = new GameObject("page").AddComponent<UILabel>();
		paginator.prevButton = new GameObject("prev").AddComponent<UIButton>();
		paginator.nextButton = new GameObject("next").AddComponent<UIButton>();
		GuildDialogAllGuildsView.FilterButton all = new GuildDialogAllGuildsView.FilterButton();
		all.faction = Faction.ALL;
		all.button = new GameObject("all").AddComponent<ELNERO_UIButton>();
		all.button.tweenTarget = all.button.gameObject;
		all.highlight = new GameObject("allOn").AddComponent<UISprite>();
		GuildDialogAllGuildsView view = root.AddComponent<GuildDialogAllGuildsView>();
		view.filterButtons = new List<GuildDialogAllGuildsView.FilterButton> { all };
		view.pageButtons = paginator;
		view.guildCardTable = new GameObject("table").AddComponent<UITable>();
		view.guildCardScroller = new GameObject("scroll").AddComponent<UIScrollView>();
		view.guildCardPrototype = new GameObject("card");
		view.guildCardPrototype.transform.parent = view.guildCardTable.transform;
		EngineHost.Step();

		view.Show();
		Assert.True(EngineHost.RunUntil(() => starts.Count == 1, 5));
		paginator.NextClicked();
		Assert.True(EngineHost.RunUntil(() => starts.Count == 2, 5));
		paginator.NextClicked();
		Assert.True(EngineHost.RunUntil(() => starts.Count == 3, 5));

		Assert.Equal(new[] { 1, 21, 41 }, starts);
		Assert.Equal(3, paginator.CurrentPage);
		Assert.Equal(3, paginator.LastPage);
		Assert.False(paginator.nextButton.isEnabled);
		Assert.True(paginator.prevButton.isEnabled);
	}

	[Fact]
	public void ClaimedDailyBonusOpensTheNextPeriodOnceTheServerExpiryHasPassed()
	{
		long now = ServerTime.ToServerMs(DateTime.UtcNow);
		Dictionary<string, object> bonus = new Dictionary<string, object> {
			{ "canClaim", false }, { "period", 2 }, { "lastPeriod", 2 }, { "nextPeriod", 3 }, { "missedPeriod", 1 },
			{ "numPeriods", 7 }, { "amount", 50 }, { "lastClaim", now - 90000000 }, { "expiry", now + 60000 } };
		DailyBonusManager manager = DailyBonusManager.Instance;

		manager.UpdateBonusClaimData(new BonusClaimData(bonus));
		Assert.True(manager.HasClaimed());
		bonus["expiry"] = now - 1000;
		manager.UpdateBonusClaimData(new BonusClaimData(bonus));

		Assert.False(manager.HasClaimed());
		Assert.Equal(3, manager.GetCurrentDay());
	}

	[Fact]
	public void OutlineOfTwoStackedHexesIsWalkedClockwiseFromNorth()
	{
		// 3x3 plains, humans on the middle column's top two hexes: q 1, r 0 and the hex south of it.
		BattlegroundsMapInstance map = new BattlegroundsMapInstance("0303" + "p___ph__p___" + "p___ph__p___" + "p___p___p___");
		MapBlobLabeler labeler = new MapBlobLabeler();

		labeler.LabelMap(map);
		Dictionary<int, List<HexMeshGrid.BorderHex>> edges = labeler.FindEdges();

		List<HexMeshGrid.BorderHex> outline = Assert.Single(edges).Value;
		Assert.Equal(new[] {
			HexEdge.North, HexEdge.NorthEast, HexEdge.SouthEast,
			HexEdge.NorthEast, HexEdge.SouthEast, HexEdge.South, HexEdge.SouthWest, HexEdge.NorthWest,
			HexEdge.SouthWest, HexEdge.NorthWest }, outline.Select(b => b.edge));
		Assert.Equal(new Vector2(1, 1), outline[3].hex);
	}
}
