/*
 * Drives the realm HUD's social panels end to end with engine frames and taps, and checks what
 * they show and what `boot.Server` records. The constructor only launches the game, and each test
 * then calls Home to reach a realm whose HUD takes panels. The helpers chain: Open waits for a
 * panel, Card waits for a matching child, and Tap, Type and Close act on them. Other players are
 * OtherDevice objects that call the server's routes and read its JSON directly. Assertions check
 * both the client's view (PlayerDataManager, labels, button states) and the server's state.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using GameData;
using GameServerStandIn;
using GameStart;
using UnityEngine;
using Xunit;
using static TestGame;

// Guilds, chat, inbox, leaderboards and taunts from the start's boot: the realm HUD's panels opened as their triggers
// open them, their buttons tapped, against the game-server stand-in; other players are other devices on it.
public class SocialTests : IDisposable
{
	/// <summary>
	/// xUnit builds a new instance for every test, so each test gets its own boot, and Dispose ends
	/// it.
	/// </summary>
	private readonly GameBoot boot = new GameBoot();

	// The game's device launches; each test then runs it to the home realm.
	public SocialTests()
	{
		// The game is only launched here. Reaching the realm is left to each test's Home call,
		// which comes after any server state the test prepares.
		TestGame.Start(boot);
	}

	// The home realm, once its HUD takes panels (after the daily bonus prompt, which the player closes).
	private void Home()
	{
		// The boot gets a longer limit than Wait's ten seconds, because it covers login and
		// loading the realm scene.
		Assert.True(boot.RunToHomeRealm(90f), "boot did not reach the home realm");
		// Both conditions must hold, so that Hide runs only once the prompt is fully shown and no
		// HUD transition is running.
		Assert.True(Wait(() => Hud.GetPanelState(RealmViewHUDManager.Panels.DailyBonusPrompt) == RealmViewHUDManager.PanelState.Visible && !Hud.isTransitionInProgress));
		// The prompt is hidden through its panel rather than by a tap.
		Hud.GetPanel(RealmViewHUDManager.Panels.DailyBonusPrompt).Hide();
		// Gives the hide a moment to settle before the test's first tap.
		Pause();
	}

	public void Dispose()
	{
		boot.Dispose();
	}

	/// <summary>
	/// The HUD is looked up on every access rather than cached, so it follows whatever
	/// GameManager.Instance is at the time, including after the game restarts in the taunt test.
	/// </summary>
	private static RealmViewHUDManager Hud
	{
		get { return GameManager.Instance.GetComponentInChildren<RealmViewHUDManager>(); }
	}

	/// <summary>
	/// Runs engine frames until done returns true or the ten-second limit passes. Every caller
	/// asserts on the result, so a timeout fails the test at the step that waited.
	/// </summary>
	private static bool Wait(Func<bool> done)
	{
		return EngineHost.RunUntil(done, 10f);
	}

	// A panel opened by its button on the realm's button bar.
	private static T Open<T>(RealmViewHUDManager.Panels id) where T : HUDPrefabItem
	{
		// Player.Open only starts the opening. The panel counts as open once it is active in the
		// hierarchy, and the pause then leaves time before the next tap.
		T panel = Player.Open<T>(id);
		Assert.True(Wait(() => panel.gameObject.activeInHierarchy));
		Pause();
		return panel;
	}

	// Two thirds of a second, the time a player takes between two taps.
	private static void Pause()
	{
		// The pause is counted in frames, not seconds, so it lasts the same number of frames
		// however fast the engine runs.
		TestGame.Frames(20);
	}

	// The dialog the dialog manager shows now.
	private static PopUpDialogBox Dialog()
	{
		PopUpDialogBox shown = null;
		// The predicate stores the box it found, so the box returned is the one that satisfied the
		// wait. If several boxes are shown, the first in hierarchy order wins.
		Assert.True(Wait(() => (shown = DialogManager.Instance.GetComponentsInChildren<PopUpDialogBox>().FirstOrDefault()) != null));
		return shown;
	}

	private static T Card<T>(Component list, Func<T, bool> which) where T : Component
	{
		T found = null;
		// Searches the list's descendants again on every frame, because cards arrive from the
		// server after the panel opens. GetComponentsInChildren skips inactive objects by default,
		// so a hidden card never matches.
		Assert.True(Wait(() => (found = list.GetComponentsInChildren<T>().FirstOrDefault(which)) != null), "no such " + typeof(T).Name);
		return found;
	}

	private string RealmId
	{
		// This is whichever realm is active at the moment. After JoinBattlegrounds it is the
		// battlegrounds realm, which is what the guild hall test relies on when it reads the
		// server's copy.
		get { return PlayerDataManager.Instance.activeRealmId; }
	}

	private static string NameOf(OtherDevice other)
	{
		// The name is read from the other device's realm JSON, which is the name the game's labels
		// show for that player.
		return (string)other.Realm["pName"];
	}

	private JsonNode GuildOnServer(OtherDevice asker, string guildId)
	{
		// Reads the guild as the server holds it, not from the client's cache. Any device can ask,
		// which is why some tests build a new OtherDevice just for this read.
		return asker.Call("GET", "/guild/" + guildId)["guild"];
	}

	// The guild dialog on the ranking; a guild's card opens its details.
	private static GuildDetailsView Details(string guildName)
	{
		GuildDialog dialog = Open<GuildDialog>(RealmViewHUDManager.Panels.GuildDialog);
		// The card is found by its name label in the all-guilds table, and a tap on its button
		// asks for that guild's details.
		Tap(Card<GUIGuildCard>(dialog.allGuildsView.guildCardTable, c => c.nameLabel.text == guildName).GetComponentInChildren<ELNERO_UIButton>());
		GuildDetailsDialog details = (GuildDetailsDialog)Hud.GetPanel(RealmViewHUDManager.Panels.GuildDetailsDialog);
		// The view is fetched only after this wait, because it is added to the details dialog only
		// once the guild's data has arrived.
		Assert.True(Wait(() => details.gameObject.activeInHierarchy && details.GetComponentInChildren<GuildDetailsView>() != null));
		return details.GetComponentInChildren<GuildDetailsView>();
	}

	// The guild dialog on the player's own guild, once its details have come.
	private static GuildDetailsView MyGuild()
	{
		GuildDialog dialog = Open<GuildDialog>(RealmViewHUDManager.Panels.GuildDialog);
		// Only the view with its member buttons shown matches, which separates the player's own
		// guild from a details view of another guild.
		return Card<GuildDetailsView>(dialog, v => v.memberButtons.container.activeSelf);
	}

	// The button of a member's card in a member list, in the layout the list shows (select, or give units).
	private static ELNERO_UIButton MemberButton(Component list, OtherDevice member)
	{
		// A card is taken only when one of its two layouts is active, so a member's card is not
		// picked before the list has settled into a layout.
		GUIGuildMemberCard card = Card<GUIGuildMemberCard>(list, c => c.nameLabel.text == NameOf(member) && (c.selectMemberUI.container.activeSelf || c.donateUI.container.activeSelf));
		// The select layout's button wins when that layout is active; otherwise the donate
		// layout's button is used.
		return (card.selectMemberUI.container.activeSelf ? card.selectMemberUI.container : card.donateUI.container).GetComponentInChildren<ELNERO_UIButton>();
	}

	// The player creates a guild in the guild dialog's create tab.
	private static GuildDialog CreateGuild(string name)
	{
		GuildDialog dialog = Open<GuildDialog>(RealmViewHUDManager.Panels.GuildDialog);
		// The name field must be tapped before typing, since Type goes to whichever field was last
		// tapped.
		Tap(dialog.editGuildTab);
		Tap(dialog.editGuildView.selectedNameInput);
		Type(name);
		Tap(dialog.editGuildView.updateGuildButton);
		// The wait ends when the client knows it is in a guild. The dialog is returned still open,
		// so callers either close it or keep working in it.
		Assert.True(Wait(() => PlayerDataManager.Instance.IsInGuild()));
		return dialog;
	}

	// Another player asks to join the player's guild; the player accepts in the inbox's messages.
	private void Accept(OtherDevice other)
	{
		// The other device posts its request straight to the server, using the guild id from the
		// player's client.
		other.Call("POST", "/guild/join-request/new", new JsonObject { ["guildId"] = PlayerDataManager.Instance.Guild.id });
		InboxDialog inbox = Open<InboxDialog>(RealmViewHUDManager.Panels.Inbox);
		// A tab's button is disabled while its tab is shown, as the faction filter and weekly tab
		// assertions in this file check. The tap is therefore made only when the messages tab is
		// not already up.
		if (inbox.messagesTabButton.isEnabled) {
			Tap(inbox.messagesTabButton);
		}
		// The join request is the message whose accept button is visible; plain system messages
		// have no such button.
		GUIInboxMessage request = Card<GUIInboxMessage>(inbox.systemMessageTable, m => m.acceptButton.gameObject.activeInHierarchy);
		// The request's card reads in words that name the guild, not as its text key.
		Assert.Contains(PlayerDataManager.Instance.Guild.name, request.messageLabel.text);
		Tap(request.acceptButton);
		// The wait ends only when the server lists the other player among the members, so the
		// acceptance has reached the server and not just the UI.
		Assert.True(Wait(() => GuildOnServer(other, PlayerDataManager.Instance.Guild.id)["members"].AsArray().Any(m => (string)m["pId"] == other.PlayerId)));
		// The inbox is closed so the next Open starts from a closed panel.
		Close(inbox);
	}

	// Another player's realm with a guild hall, as their client posts it once the hall is built.
	private static void BuildGuildHall(OtherDevice other)
	{
		// The clone leaves other.Realm unchanged; only the copy posted to the server gains the
		// operating level 1 hall.
		JsonObject realm = (JsonObject)other.Realm.DeepClone();
		realm["buildings"].AsArray().Add(new JsonObject { ["id"] = "90", ["tId"] = "human_guild_hall", ["lvl"] = 1, ["x"] = 30, ["y"] = 16, ["status"] = "OPERATING" });
		other.Call("POST", "/realm/update", new JsonObject { ["realm"] = realm, ["ghu"] = 1 });
	}

	// The bar's battlegrounds button, Battle Now and Play As: the active realm is the player's battlegrounds realm. The
	// world map's exit goes back to it.
	private void JoinBattlegrounds()
	{
		TestGame.Tap(GUIManager.Instance.GetComponentInChildren<HUDRealmBuilding>().bottomLeftBGGO.transform);
		HUDPrefabItem welcome = Hud.GetPanel(RealmViewHUDManager.Panels.BattlegroundsWelcome);
		// Battle Now is tapped only once the welcome panel is shown and no HUD transition is
		// running.
		Assert.True(Wait(() => welcome.gameObject.activeInHierarchy && !Hud.isTransitionInProgress));
		Tap(welcome.transform.Find("BattleNow"));
		BattlegroundsPickRealmDialog pick = (BattlegroundsPickRealmDialog)Hud.GetPanel(RealmViewHUDManager.Panels.BattlegroundsPickRealm);
		// Card is used on the pick dialog so the tap waits for the Play As button to become
		// active.
		Tap(Card<ELNERO_UIButton>(pick, b => b == pick.playAsButton));
		// The switch is complete when the account's battlegrounds realm is the active realm and
		// the HUD has finished its transition.
		Assert.True(Wait(() => PlayerDataManager.Instance.GetAccount().bgRealmId == RealmId && !Hud.isTransitionInProgress));
		Tap(((WorldMapHUDManager)Hud.GetPanel(RealmViewHUDManager.Panels.WorldMap)).exitButton);
	}

	// The player asks to join another player's guild from its details, and the leader answers the request.
	private static void AskToJoin(OtherDevice leader, string guildName, string decision)
	{
		GuildDetailsView details = Details(guildName);
		// The label change to the localized request-sent text confirms the server took the request
		// before the panel is closed.
		Tap(details.joinRequestButton);
		Assert.True(Wait(() => details.joinRequestButtonLabel.text == Localization.Get("guild.requestSent")));
		Close(details.Owner);
		// Single requires exactly one join request in the leader's first inbox page, so each test
		// may call this only once per leader. The decisions used are ACCEPT, REJECT and
		// REJECT_AND_BLOCK.
		JsonNode request = leader.Call("GET", "/inbox/query/0")["inbox"]["player"].AsArray().Single(m => (string)m["type"] == "G_JRQ");
		leader.Call("POST", "/guild/join-request/process", new JsonObject { ["guildId"] = (string)request["gId"], ["joinRequestId"] = (string)request["id"], ["decision"] = decision });
	}

	// The player joins another player's guild: the acceptance comes with the inbox, left open.
	private static InboxDialog Join(OtherDevice leader, string guildName)
	{
		AskToJoin(leader, guildName, "ACCEPT");
		// The inbox is opened before waiting, because the client learns it is in the guild along
		// with the inbox. It is returned open so the caller can read the acceptance's card.
		InboxDialog inbox = Open<InboxDialog>(RealmViewHUDManager.Panels.Inbox);
		Assert.True(Wait(() => PlayerDataManager.Instance.IsInGuild()));
		return inbox;
	}

	// A panel's close button.
	private static void Close(HUDPrefabItem panel)
	{
		// Transform.Find looks for a direct child named Close. A panel whose button has another
		// name, like the shop's CloseButton, is closed by its own tap instead.
		Tap(panel.transform.Find("Close"));
	}

	// Another player's PvP attack on the player's realm as their client reports it: the battle started, then its end
	// with the stars won.
	private void Attack(OtherDevice attacker, int stars)
	{
		// A fresh 32-digit hex id per attack, so several attacks never share a battle.
		string battleId = Guid.NewGuid().ToString("N");
		attacker.Call("POST", "/pvp/start", new JsonObject { ["id"] = battleId, ["attackRealmId"] = (string)attacker.Realm["id"], ["defendRealmId"] = RealmId, ["pName"] = NameOf(attacker) });
		// The loot is 400 gold at any star count, and the defence report later shows it as -400.
		// With two stars the win flag is true and pctDamage is 60; with three stars it is 90.
		JsonObject results = new JsonObject { ["gold"] = 400, ["ironite"] = 0, ["win"] = stars > 0, ["stars"] = stars, ["pctDamage"] = 30 * stars, ["ratingChange"] = 10 };
		// Only the defender's id is sent, while the attacker's full realm is cloned into the
		// report.
		attacker.Call("POST", "/pvp/end", new JsonObject { ["phase"] = 1, ["battleId"] = battleId, ["attacker"] = attacker.Realm.DeepClone(), ["defender"] = new JsonObject { ["id"] = RealmId }, ["results"] = results });
	}

	// The chat drawer slid in by its handle.
	private static ChatUIController OpenChat()
	{
		ChatUIController chat = GameManager.Instance.GetComponentInChildren<ChatUIController>();
		Tap(chat.chatUIRoot.transform.Find("Handle"));
		// Asserted without a wait: the controller must already be listening when the tap returns.
		Assert.True(Singleton<ChatController>.Instance.listening);
		return chat;
	}

	private static string[] ChatRoom(OtherDevice reader, string room)
	{
		// Reads the room as another player's device sees it and returns the message texts in the
		// order the server gives them.
		return reader.Chat(room, null)["messages"].AsArray().Select(m => (string)m["text"]).ToArray();
	}

	[Fact]
	public void GuildsOtherPlayersMadeAreListedAndFilteredByFaction()
	{
		Home();
		// This is the only guild on the server, so it ranks 1 in the list.
		new OtherDevice(boot, "other-device").CreateGuild("Iron Wolves");

		GuildDialog dialog = Open<GuildDialog>(RealmViewHUDManager.Panels.GuildDialog);
		GUIGuildCard card = Card<GUIGuildCard>(dialog.allGuildsView.guildCardTable, c => c.nameLabel.text == "Iron Wolves");
		Assert.Equal("1", card.rankLabel.text);
		// The third faction filter hides this guild. The list empties, and the filter's button
		// becomes disabled as the selected one.
		Tap(dialog.allGuildsView.filterButtons[2].button);

		Assert.True(Wait(() => dialog.allGuildsView.guildCardTable.GetComponentsInChildren<GUIGuildCard>().Length == 0));
		Assert.False(dialog.allGuildsView.filterButtons[2].button.isEnabled);
	}

	[Fact]
	public void GuildIsCreatedUnderAGoodNameOnly()
	{
		Home();
		// Another device takes the name first, so that the lower-case attempt below can only be
		// refused as already taken, whatever the case.
		new OtherDevice(boot, "other-device").CreateGuild("Stone Bears");
		GuildDialog dialog = Open<GuildDialog>(RealmViewHUDManager.Panels.GuildDialog);
		Tap(dialog.editGuildTab);
		GuildDialogEditView form = dialog.editGuildView;
		Tap(form.selectedNameInput);
		// A name of spaces only never enables the create button, so nothing is sent.
		Type("   ");
		Assert.False(form.updateGuildButton.isEnabled);
		// Each refusal is a pair of typed name and expected error text key. Here "Ox" is too short
		// and "stone bears" is already taken. Each pair waits for the acknowledgement dialog's
		// body to show its localized text.
		foreach (string[] refused in new[] { new[] { "Ox", "guild.error.notEnoughChars" }, new[] { "stone bears", "guild.create.nameUnavailable" } }) {
			Tap(form.selectedNameInput);
			Type(refused[0]);
			Tap(form.updateGuildButton);
			Assert.True(Wait(() => ErrorSystemManager.Instance.actionAckDialog.bodyLabel.text == Localization.Get(refused[1])));
		}
		Tap(form.selectedNameInput);
		Type("Iron Wolves");
		Tap(form.updateGuildButton);

		Assert.True(Wait(() => PlayerDataManager.Instance.IsInGuild()));
		GuildDetailsView mine = dialog.GetComponentInChildren<GuildDetailsView>();
		Assert.True(Wait(() => mine.guildNameLabel.text == "Iron Wolves"));
		// The creator is the guild's first member on the server, with the LEADER role. The device
		// here shares its id with the one that made Stone Bears and is used only to read.
		Assert.Equal("LEADER", (string)GuildOnServer(new OtherDevice(boot, "other-device"), PlayerDataManager.Instance.Guild.id)["members"][0]["role"]);
	}

	[Fact]
	public void LeaderChangesTheSlogan()
	{
		Home();
		GuildDialog dialog = CreateGuild("Iron Wolves");

		// After the guild exists, the edit tab edits it rather than creating a new one.
		Tap(dialog.editGuildTab);
		Tap(dialog.editGuildView.selectedManifestInput);
		Type("Stand together");
		Tap(dialog.editGuildView.updateGuildButton);

		// The success sprite is taken as the sign that the update round trip finished. The
		// client's cached guild and the server's copy must then agree.
		Assert.True(Wait(() => dialog.editGuildView.updatedSuccessSprite.gameObject.activeSelf));
		Assert.Equal("Stand together", PlayerDataManager.Instance.Guild.slogan);
		Assert.Equal("Stand together", (string)GuildOnServer(new OtherDevice(boot, "other-device"), PlayerDataManager.Instance.Guild.id)["slogan"]);
	}

	[Fact]
	public void LeaderRemovesAMemberAndHandsTheLeadToAnother()
	{
		Home();
		GuildDialog dialog = CreateGuild("Iron Wolves");
		OtherDevice kept = new OtherDevice(boot, "other-device");
		OtherDevice removed = new OtherDevice(boot, "third-device");
		Accept(kept);
		Accept(removed);
		// The details panel is the one that lists members for the boot, leader and message
		// buttons.
		HUDPrefabItem list = Hud.GetPanel(RealmViewHUDManager.Panels.GuildDetailsDialog);

		Tap(MyGuild().memberButtons.bootMemberButton);
		Tap(MemberButton(list, removed));
		Tap(Dialog().buttonGroup2Button2);
		// Once the removal is confirmed, the member list closes and the guild dialog is shown
		// again, before the next action.
		Assert.True(Wait(() => !list.gameObject.activeSelf && dialog.gameObject.activeSelf));
		Tap(MyGuild().memberButtons.changeLeaderButton);
		Tap(MemberButton(list, kept));
		Tap(Dialog().buttonGroup2Button2);

		Assert.True(Wait(() => PlayerDataManager.Instance.Guild.GetMember(kept.PlayerId)?.role == GuildMemberRole.LEADER));
		JsonArray members = GuildOnServer(kept, PlayerDataManager.Instance.Guild.id)["members"].AsArray();
		// Afterwards the server has two members: the player, now CO_LEADER, and the new LEADER.
		// The removed member is gone.
		Assert.Equal(new[] { "CO_LEADER", "LEADER" }, members.Select(m => (string)m["role"]));
		// The removed player's first inbox message tells them of the removal.
		Assert.Equal("G_KCK", (string)removed.Call("GET", "/inbox/query/0")["inbox"]["player"][0]["type"]);
	}

	[Fact]
	public void LeaderInvitesAPlayerWhoseMessageIsInTheChat()
	{
		Home();
		// The guild dialog is closed because the chat drawer is needed next.
		Close(CreateGuild("Iron Wolves"));
		OtherDevice other = new OtherDevice(boot, "other-device");
		BuildGuildHall(other);
		other.Chat("global", "looking for a guild");

		// A tap on the other player's chat row brings up the context menu with its invite button.
		Tap(Card<ChatMessageUI>(OpenChat(), row => row.messageLabel.text == "looking for a guild"));
		Tap(ContextMenuDisplay.Instance.inviteButton);

		JsonNode invite = null;
		Assert.True(Wait(() => (invite = other.Call("GET", "/inbox/query/0")["inbox"]["player"].AsArray().FirstOrDefault(m => (string)m["type"] == "G_IRQ")) != null));
		// The other device joins with the invite's code. The member count is 2 right after that
		// call, so no separate acceptance by the leader is needed.
		other.Call("POST", "/guild/join-request/new", new JsonObject { ["guildId"] = (string)invite["gId"], ["inviteId"] = (string)invite["attr"]["invCode"] });
		Assert.Equal(2, GuildOnServer(other, PlayerDataManager.Instance.Guild.id)["members"].AsArray().Count);
	}

	[Fact]
	public void MemberWritesToAnotherMember()
	{
		Home();
		CreateGuild("Iron Wolves");
		OtherDevice other = new OtherDevice(boot, "other-device");
		Accept(other);

		Tap(MyGuild().memberButtons.sendMessageButton);
		Tap(MemberButton(Hud.GetPanel(RealmViewHUDManager.Panels.GuildDetailsDialog), other));
		EnterTextPopup popup = (EnterTextPopup)Dialog();
		// The OK button stays disabled until text is typed.
		Assert.False(popup.okButton.isEnabled);
		// The popup selects its field when it shows.
		Type("Welcome aboard");
		Tap(popup.okButton);

		JsonNode message = null;
		Assert.True(Wait(() => (message = other.Call("GET", "/inbox/query/0")["inbox"]["player"].AsArray().FirstOrDefault(m => (string)m["type"] == "P_MSG")) != null));
		Assert.Equal("Welcome aboard", (string)message["msg"]);

		// The other player leaves before the next message: its failure is reported as a guild message's.
		Tap(Dialog().buttonGroup1.transform);
		// The player's member list still shows the other player, who has already left on the
		// server, so the second message must fail.
		other.Call("POST", "/guild/member/leave", new JsonObject { ["guildId"] = PlayerDataManager.Instance.Guild.id, ["rId"] = (string)other.Realm["id"] });
		Tap(MemberButton(Hud.GetPanel(RealmViewHUDManager.Panels.GuildDetailsDialog), other));
		popup = (EnterTextPopup)Dialog();
		Type("Still there?");
		Tap(popup.okButton);
		Assert.True(Wait(() => ErrorSystemManager.Instance.actionAckDialog.bodyLabel.text == Localization.Get("guild.options.sendMessage.fail.body")));
		// The failure is also reported as a ServerError analytics event tagged with the guild
		// message request type.
		Assert.Contains(Localytics.events, e => e.name == "ServerError" && e.attributes["requestType"] == "GUILD_MESSAGE");
	}

	[Fact]
	public void PlayerJoinsAnotherPlayersGuildAndLeavesIt()
	{
		Home();
		OtherDevice leader = new OtherDevice(boot, "other-device");
		string guildId = leader.CreateGuild("Iron Wolves");

		InboxDialog inbox = Join(leader, "Iron Wolves");
		Assert.Equal(guildId, PlayerDataManager.Instance.Guild.id);
		// The acceptance's card names the leader who accepted the request.
		Tap(inbox.messagesTabButton);
		// The leader's name appears in the acceptance card that mentions the guild.
		Assert.Contains(NameOf(leader), Card<GUIInboxMessage>(inbox.systemMessageTable, m => m.messageLabel.text.Contains("Iron Wolves")).messageLabel.text);
		Close(inbox);
		Tap(MyGuild().memberButtons.leaveGuildButton);
		Tap(Dialog().buttonGroup2Button2);

		Assert.True(Wait(() => !PlayerDataManager.Instance.IsInGuild()));
		// After the player leaves, the server's guild has one member left, the leader.
		Assert.Equal(leader.PlayerId, (string)GuildOnServer(leader, guildId)["members"].AsArray().Single()["pId"]);
	}

	[Fact]
	public void GuildHallInTheBattlegroundsRealmGetsTheUnitsThePlayerAsksForAndThePlayerGivesSome()
	{
		Home();
		OtherDevice donor = new OtherDevice(boot, "other-device");
		// The donor gets a hall in their own realm on the server, presumably so they can receive
		// units later; the test itself needs only the donor as a guild member.
		BuildGuildHall(donor);
		// A guild hall is built in the battlegrounds realm only.
		Assert.True(ShopCard("human_guild_hall").IsDisabled);
		// The shop was opened by ShopCard. It closes with its CloseButton child, which the Close
		// helper would not find.
		TestGame.Tap(Hud.GetPanel(RealmViewHUDManager.Panels.ShopSubPanel).transform.Find("CloseButton"));
		JoinBattlegrounds();
		Building workshop = Place("human_workshop");
		// The hall is placed only after the workshop is operating.
		Assert.True(Wait(() => workshop.Data.status == BuildingInstance.Status.Operating));
		Building hall = Place("human_guild_hall");
		// Its building time has passed; the realm's upload then makes the server keep a guild hall for it.
		hall.Data.lastActionTime = hall.Data.lastActionTime.Value.AddSeconds(-30);
		// The server's realm gains its guild hall data once the client uploads the finished hall.
		Assert.True(Wait(() => boot.Server.State.GetRealm(RealmId)["ghd"] != null));
		Close(CreateGuild("Iron Wolves"));
		Accept(donor);

		TestGame.Tap(Camera.main, hall.transform.position);
		Tap(GUIManager.Instance.GetComponentInChildren<BuildingSelectedDialog>().ActiveButtons.First(b => b is GuildUnitsDashboardButton));
		GuildUnitsDialog units = (GuildUnitsDialog)Hud.GetPanel(RealmViewHUDManager.Panels.GuildUnitsDialog);
		Tap(units.requestUnitsButton);
		Tap(Dialog().buttonGroup1.transform);
		string guildId = PlayerDataManager.Instance.Guild.id;
		// Asking for units posts a REQUEST_UNITS message to the guild's room, which the donor
		// reads.
		Assert.Contains("REQUEST_UNITS", ChatRoom(donor, PlayerDataManager.Instance.Guild.room));
		JsonArray knight = new JsonArray { new JsonObject { ["templateId"] = "human_knight", ["quantity"] = 1, ["level"] = 1 } };
		donor.Call("POST", "/guild/units/contribute", new JsonObject { ["guildId"] = guildId, ["targetRealmId"] = RealmId, ["units"] = knight });
		Tap(units.tabButtons[1].button);
		// After the request, the request button stays disabled.
		Assert.False(units.requestUnitsButton.isEnabled);
		// On this tab, the donor's card shows the give-units layout.
		Tap(MemberButton(units, donor));
		DonateUnitsDialog donate = (DonateUnitsDialog)Hud.GetPanel(RealmViewHUDManager.Panels.DonateUnitsDialog);
		Tap(Card<GUIUnitCard>(donate.availableUnitsGrid, c => c.UnitCount > 0));
		// The cap label counts picked units against the hall's cap, so one picked knight reads 1/.
		Assert.StartsWith("1/", donate.unitCapLabel.text);
		// Back and to the member again: the units picked before are put back, and the hall's cap counts none of them.
		Tap(donate.backButton);
		Tap(MemberButton(units, donor));
		Assert.StartsWith("0/", donate.unitCapLabel.text);
		Tap(Card<GUIUnitCard>(donate.availableUnitsGrid, c => c.UnitCount > 0));
		Tap(donate.donateButton);

		// The donor is the guild's second member on the server. The knight appears first in their
		// hall's units as template, level and count.
		Assert.True(Wait(() => (string)GuildOnServer(donor, guildId)["members"][1]["ghd"]?["u"]?[0] == "human_knight.1:1"));
		// The player's realm on the server also holds the knight the donor contributed.
		Assert.Equal("human_knight.1:1", (string)boot.Server.State.GetRealm(RealmId)["ghd"]["u"][0]);
	}

	[Fact]
	public void ChatShowsOtherPlayersMessagesAndSendsThePlayersOwnButNoEmptyOne()
	{
		Home();
		OtherDevice other = new OtherDevice(boot, "other-device");
		other.Chat("global", "anyone here?");

		ChatUIController chat = OpenChat();
		Card<ChatMessageUI>(chat, row => row.messageLabel.text == "anyone here?");
		// Send is tapped with an empty entry box first, and the wait below for exactly two
		// messages in the room shows nothing was sent.
		Tap(chat.sendButton);
		Tap(chat.entryBox);
		Type("hi there");
		Tap(chat.sendButton);
		Assert.True(Wait(() => ChatRoom(other, "global").Length == 2));
		other.Chat("global", "welcome!");

		Assert.Equal(new[] { "anyone here?", "hi there" }, ChatRoom(other, "global").Take(2));
		// Incoming messages are waited for up to fifteen seconds rather than Wait's ten.
		Assert.True(EngineHost.RunUntil(() => chat.GetComponentsInChildren<ChatMessageUI>().Any(row => row.messageLabel.text == "welcome!"), 15f));
		// Not in the battlegrounds yet, the player's faction tab is their realm's faction's room.
		other.Chat("bg-humans", "for the humans");
		Tap(chat.factionTab);
		Assert.True(EngineHost.RunUntil(() => chat.GetComponentsInChildren<ChatMessageUI>().Any(row => row.messageLabel.text == "for the humans"), 15f));
	}

	[Fact]
	public void GuildRoomIsOpenToTheGuildsMembersOnly()
	{
		Home();
		ChatUIController chat = OpenChat();
		Tap(chat.guildTab);
		// With no guild yet, the guild tab disables sending.
		Assert.True(Wait(() => !chat.sendButton.isEnabled));
		// A second tap on the handle closes the drawer again so the guild can be created.
		Tap(chat.chatUIRoot.transform.Find("Handle"));
		Close(CreateGuild("Iron Wolves"));
		OtherDevice other = new OtherDevice(boot, "other-device");
		Accept(other);

		OpenChat();
		Tap(chat.entryBox);
		Type("guild meeting");
		Tap(chat.sendButton);

		// The guild's message reaches the guild's room and not the global one.
		Assert.True(Wait(() => ChatRoom(other, PlayerDataManager.Instance.Guild.room).Contains("guild meeting")));
		Assert.DoesNotContain("guild meeting", ChatRoom(other, "global"));
	}

	[Fact]
	public void InboxBringsADefenceReportASystemMessageAndAGiftToCollect()
	{
		Home();
		OtherDevice attacker = new OtherDevice(boot, "other-device");
		Attack(attacker, 2);
		// The system message is dated a second in the past, so it is already due when the inbox
		// opens.
		boot.Server.State.AddSystemMessage(new JsonObject { ["en"] = "Maintenance tonight" }, ServerState.NowMs() - 1000, -1);
		JsonArray crystals = new JsonArray { new JsonObject { ["type"] = "CRYSTALS", ["qty"] = 25 } };
		boot.Server.State.AddRealmReward(PlayerDataManager.Instance.GetAccount().id, RealmId, "GIFT", crystals, ServerState.NowMs());
		attacker.CreateGuild("Iron Wolves");
		// The rejection adds a message from the guild to the player's inbox.
		AskToJoin(attacker, "Iron Wolves", "REJECT");
		// The balance is read before collecting, so the gift's 25 crystals can be checked as a
		// difference.
		int balance = PlayerDataManager.Instance.GetAccount().GetCrystalBalance();

		InboxDialog inbox = Open<InboxDialog>(RealmViewHUDManager.Panels.Inbox);
		GUIInboxBattleCard report = Card<GUIInboxBattleCard>(inbox.battleCardGrid, c => c.profileNameLabel.text == NameOf(attacker));
		Assert.Equal("-400", report.goldLabel.text);
		Tap(inbox.messagesTabButton);
		Card<GUIInboxMessage>(inbox.systemMessageTable, m => m.messageLabel.text == "Maintenance tonight");
		// Dismisses the first message that shows a close button.
		Tap(Card<GUIInboxMessage>(inbox.systemMessageTable, m => m.closeButton.gameObject.activeSelf).closeButton);
		// The rewards tab lists the rewards the game had when the inbox opened.
		Close(inbox);
		// The returned panel is not kept; the test goes on using the earlier inbox reference.
		Open<InboxDialog>(RealmViewHUDManager.Panels.Inbox);
		Tap(inbox.rewardsTabButton);
		// Shown again after another tab, the rewards tab lists the gift once.
		Card<GUIGiftRewardCard>(inbox.rewardsCardGrid, c => true);
		Tap(inbox.messagesTabButton);
		Tap(inbox.rewardsTabButton);
		Card<GUIGiftRewardCard>(inbox.rewardsCardGrid, c => true);
		Assert.Single(inbox.rewardsCardGrid.GetComponentsInChildren<GUIGiftRewardCard>());
		Tap(Card<GUIGiftRewardCard>(inbox.rewardsCardGrid, c => true).collectButton);

		// Collecting the gift adds 25 crystals. Afterwards the inbox's player messages are empty.
		Assert.True(Wait(() => PlayerDataManager.Instance.GetAccount().GetCrystalBalance() == balance + 25));
		Assert.Empty(PlayerDataManager.Instance.GetInboxPlayerMessages());
	}

	[Fact]
	public void LeaderboardRanksTheRealmsTheNationalTabWantsACountryAndAnotherPlayersCardAttacksTheirRealm()
	{
		Home();
		OtherDevice other = new OtherDevice(boot, "other-device");
		// A score of 120 puts the other realm above the player's on the global board.
		other.Realm["score"] = 120;
		other.Call("POST", "/realm/update", new JsonObject { ["realm"] = other.Realm.DeepClone() });

		LeaderboardDialogue board = Open<LeaderboardDialogue>(RealmViewHUDManager.Panels.LeaderboardPanel);
		Tap(board.NationalTabButton);
		// With no country set, the national tab shows its no-country screen and hides the page
		// buttons.
		Assert.True(board.infoScreens.noCountryScreen.activeInHierarchy);
		Assert.False(board.pageButtonArea.activeSelf);
		Tap(board.GlobalTabButton);
		GUILeaderboardCard first = Card<GUILeaderboardCard>(board.CardGrid, c => c.rankLabel.text == "1");
		GUILeaderboardCard second = Card<GUILeaderboardCard>(board.CardGrid, c => c.rankLabel.text == "2");
		Assert.Equal(new[] { NameOf(other), PlayerDataManager.Instance.GetAccount().name }, new[] { first.PlayerName, second.PlayerName });

		// The other player's Attack: the lookup locks their realm, and it is fought in the battle view.
		TestGame.Tap(first.attackButton);
		Player.DeployWhenTheBattleIsUp();
		Assert.Equal((BattleTrigger.Leaderboard, (string)other.Realm["id"]), (BattleManager.Instance.BattleTrigger, BattleManager.Instance.EnemyRealm.id));
		// The realm is locked on the server beyond the current time.
		Assert.True((long)boot.Server.State.GetRealm((string)other.Realm["id"])["lockExpiry"] > ServerState.NowMs());
	}

	[Fact]
	public void WeeklyTournamentRanksThisWeeksBattlesAndItsInfoShowsThePrizes()
	{
		Home();
		Attack(new OtherDevice(boot, "other-device"), 3);

		LeaderboardDialogue board = Open<LeaderboardDialogue>(RealmViewHUDManager.Panels.LeaderboardPanel);
		// A disabled weekly tab button means the weekly tab is the one shown when the board opens.
		Assert.False(board.WeeklyTabButton.isEnabled);
		GUILeaderboardCard first = Card<GUILeaderboardCard>(board.CardGrid, c => c.rankLabel.text == "1");
		// The three-star attack earns the attacker three offence points and first place.
		Assert.Equal("3", first.OffensePointsLabel.text);
		Tap(board.weeklyInfoButton.GetComponent<ELNERO_UIButton>());
		LeaderboardInfoDialog info = (LeaderboardInfoDialog)Hud.GetPanel(RealmViewHUDManager.Panels.LeaderboardInfo);

		Assert.True(Wait(() => info.gameObject.activeInHierarchy));
		// One prize card per bracket: first place, second to third, and fourth to tenth.
		Assert.Equal(new[] { "1", "2-3", "4-10" }, info.GetComponentsInChildren<GUILeaderboardPrizeCard>().Select(c => c.positionLabel.text));
	}

	[Fact]
	public void TauntLeftAfterAThreeStarWinIsShownOnTheDefendersDevice()
	{
		Home();
		OtherDevice defender = new OtherDevice(boot, "defender-device");
		// Fourteen more knights from the barracks' training panel, their time run out.
		Building barracks = PlayerDataManager.Instance.GetActiveRealm().BuildingManager.FindAllBuildingsByTemplateID("human_barracks")[0].buildingTile;
		TestGame.Tap(Camera.main, barracks.transform.position);
		Tap(GUIManager.Instance.GetComponentInChildren<BuildingSelectedDialog>().ActiveButtons.First(b => b.GetComponent<RealmViewHUDTrigger>()?.targetPanel == RealmViewHUDManager.Panels.Training));
		for (int knight = 0; knight < 14; knight++) {
			// Each tap on the first template card queues one knight, 14 taps in all.
			Tap(((BuildUnitsPanel)Hud.GetPanel(RealmViewHUDManager.Panels.Training)).TemplateCards[0]);
		}
		BuildQueue queue = BaseBuildingManager.Instance.trainer.GetBuildQueueForBuilding(barracks.Data);
		// The current job's start is moved ten minutes back, so the training time has run out. The
		// wait then lets the queue empty.
		queue.CurrentJob.StartTime = queue.CurrentJob.StartTime.AddSeconds(-600);
		Assert.True(Wait(() => queue.Count == 0));
		// They take the other player's realm, all of it: three stars, and the summary's taunt button (after its tutorial).
		TestGame.Tap(Player.OpenMatching().findMatchBtn);
		Player.DeployWhenTheBattleIsUp();
		BattleEndHUDPrefabItem summary = Player.Summary();
		// Dismisses the taunt tutorial that comes before the summary's taunt button.
		Tap(Dialog().buttonGroup1.transform);
		Tap(summary.tauntButton);
		TauntSendDialog send = (TauntSendDialog)UnityEngine.Object.FindObjectOfType<BattleViewHUDManager>().FindPanel(BattleViewHUDManager.Panels.SendTauntDialog);
		string taunt = Localization.Get("tauntDialog.message.2");
		// The taunt option is matched by its localized text, which is later compared with what the
		// defender sees.
		Tap(Card<GUIPredefinedTauntOption>(send.grid, o => o.messageLabel.text == taunt));
		Tap(send.applyTauntButton);
		Tap(summary.continueButton);
		Assert.True(EngineHost.RunUntil(GameBoot.AtHomeRealm, 20f));
		string attacker = PlayerDataManager.Instance.GetAccount().name;
		string attackerRealm = RealmId;

		// The game launched again on the defender's device (its id given to the login as the Tweakables' player UUID).
		Tweakables launched = Tweakables.Instance;
		SceneManager.Instance.RestartGame();
		// Both conditions are needed. Until the restart replaces Tweakables, Instance is still the
		// old object, and in between it can be null.
		Assert.True(Wait(() => Tweakables.Instance != launched && Tweakables.Instance != null));
		// The id is set before Home, so the login that follows uses the defender's device.
		Tweakables.Instance.Server.specifyPlayerUUID = "defender-device";
		Home();
		Assert.Equal((string)defender.Realm["id"], RealmId);
		// The defender first gets the tutorial on receiving taunts, and it is dismissed before the
		// taunt building is tapped.
		Assert.Equal(Localization.Get("tauntDialog.tutorial.receiving"), Dialog().bodyText);
		Tap(Dialog().buttonGroup1.transform);
		Pause();
		TestGame.Tap(Camera.main, TileMap.Instance.ParentBuildings.GetComponentsInChildren<Building>().Single(b => b.Data.template.HasTag("taunt_building")).transform.position);

		TauntReceiveDialog dialog = (TauntReceiveDialog)Hud.GetPanel(RealmViewHUDManager.Panels.ReceiveTauntDialog);
		Assert.True(Wait(() => dialog.gameObject.activeInHierarchy));
		Assert.Equal(taunt, dialog.messageLabel.text);
		// The title names the attacking player.
		Assert.Contains(attacker, dialog.titleLabel.text);

		// Revenge: the finger reaches the dialog's own button, the one the attack disables while it looks the realm up, and
		// it attacks the taunter's realm.
		Tap(dialog.revengeButton);
		// The battle is up once the game is in the attack state and no scene switch is running.
		// The limit is thirty seconds, since looking up the realm and loading the scene both come
		// first.
		Assert.True(EngineHost.RunUntil(() => GameManager.Exists() && GameManager.Instance.CurrentState == GameStates.tilemap_battle_attack
			&& !SceneManager.Instance.ActivelySwitchingScenes, 30f));
		Assert.Equal((attackerRealm, BattleTrigger.Revenge), (BattleManager.Instance.EnemyRealm.id, BattleManager.Instance.BattleTrigger));
	}

	[Fact]
	public void GuildListPagesForwardWhileTheServerHasMoreGuilds()
	{
		Home();
		// There are 22 guilds, two more than the first page's 20 cards, so a second page exists.
		for (int guild = 1; guild <= 22; guild++) {
			new OtherDevice(boot, "device-" + guild).CreateGuild("Guild " + guild);
		}

		GuildDialog dialog = Open<GuildDialog>(RealmViewHUDManager.Panels.GuildDialog);
		GUIPaginator pages = dialog.allGuildsView.pageButtons;
		Assert.True(Wait(() => dialog.allGuildsView.guildCardTable.GetComponentsInChildren<GUIGuildCard>().Length == 20));
		// A finger drags the list up by its third row; the sixth, below the list's window until then, comes up and stops
		// there, and its Details opens that guild.
		GUIGuildCard[] rows = dialog.allGuildsView.guildCardTable.GetComponentsInChildren<GUIGuildCard>();
		Vector3 from = NGUITools.FindCameraForLayer(rows[2].gameObject.layer).WorldToScreenPoint(rows[2].transform.position);
		// Sixteen touch points, each 20 px higher in screen y than the last, drag the list up 300
		// px in all from the third row.
		EngineHost.QueueTouch(0, Enumerable.Range(0, 16).Select(i => new Vector2(from.x, from.y + 20f * i)).ToArray());
		// Sixty frames let the dragged list come to rest before the tap.
		Frames(60);
		Tap(rows[5].GetComponentInChildren<ELNERO_UIButton>());
		GuildDetailsDialog details = (GuildDetailsDialog)Hud.GetPanel(RealmViewHUDManager.Panels.GuildDetailsDialog);
		// The details must name the same guild as the tapped card.
		Assert.True(Wait(() => details.GetComponentInChildren<GuildDetailsView>()?.guildNameLabel.text == rows[5].nameLabel.text));
		Close(details);
		Tap(pages.nextButton);

		Assert.True(Wait(() => dialog.allGuildsView.guildCardTable.GetComponentsInChildren<GUIGuildCard>().Length == 2));
		// The second page holds only the remaining two guilds, ranked 21 and 22.
		Assert.Equal(new[] { "21", "22" }, dialog.allGuildsView.guildCardTable.GetComponentsInChildren<GUIGuildCard>().Select(c => c.rankLabel.text));
		// On the last page, next is disabled and previous is enabled.
		Assert.False(pages.nextButton.isEnabled);
		Assert.True(pages.prevButton.isEnabled);
	}

	[Fact]
	public void PlayerRefusedAndBlockedCannotAskAgain()
	{
		Home();
		OtherDevice leader = new OtherDevice(boot, "other-device");
		leader.CreateGuild("Iron Wolves");
		AskToJoin(leader, "Iron Wolves", "REJECT_AND_BLOCK");

		// A blocked player's new request is refused, and the refusal dialog shows the
		// no-permission text.
		Tap(Details("Iron Wolves").joinRequestButton);

		Assert.Equal(Localization.Get("guild.error.noPermission"), Dialog().bodyText);
	}

	[Fact]
	public void GuildRoomOfAGuildThePlayerWasRemovedFromIsDeniedAndNoLongerPolled()
	{
		Home();
		OtherDevice leader = new OtherDevice(boot, "other-device");
		leader.CreateGuild("Iron Wolves");
		Close(Join(leader, "Iron Wolves"));
		ChatUIController chat = OpenChat();
		Tap(chat.guildTab);
		// The leader removes the player on the server while the player's guild room is open.
		leader.Call("POST", "/guild/member/kick", new JsonObject { ["guildId"] = PlayerDataManager.Instance.Guild.id, ["rId"] = RealmId });

		Assert.True(EngineHost.RunUntil(() => chat.GetComponentsInChildren<ChatMessageUI>().Any(row => row.messageLabel.text == Localization.Get("chat.message.access_denied")), 15f));
		// The client still holds its guild, so the room's id can be read after the removal. That
		// room is marked disabled, and sending is turned off.
		Assert.True(Singleton<ChatController>.Instance.IsRoomDisabled(PlayerDataManager.Instance.Guild.room));
		Assert.False(chat.sendButton.isEnabled);
	}


}
