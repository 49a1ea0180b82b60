using System;
using System.Linq;
using System.Text.Json.Nodes;
using GameData;
using GameServerStandIn;
using GameStart;
using UnityEngine;
using Xunit;

// Guilds, chat, inbox, leaderboards and taunts from the start's boot: the realm HUD's panels opened as their triggers
// open them, their buttons tapped, against the game-server stand-in; other players are other devices on it.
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

	private static RealmViewHUDManager Hud
	{
		get { return GameManager.Instance.GetComponentInChildren<RealmViewHUDManager>(); }
	}

	private static bool Wait(Func<bool> done)
	{
		return EngineHost.RunUntil(done, 10f);
	}

	// A panel opened as its trigger opens it.
	private static T Open<T>(RealmViewHUDManager.Panels id) where T : HUDPrefabItem
	{
		Assert.True(Wait(() => Hud.Transition(id, RealmViewHUDManager.PanelActions.Show)));
		T panel = (T)Hud.GetPanel(id);
		Assert.True(Wait(() => panel.gameObject.activeInHierarchy));
		Pause();
		return panel;
	}

	// A finger on a button: its onClick runs if it is shown and enabled.
	private static void Tap(Component button)
	{
		Assert.True(button.gameObject.activeInHierarchy && ((Behaviour)button).enabled && button.GetComponent<Collider>().enabled, button.name + " cannot be tapped");
		button.SendMessage("OnClick");
		Pause();
	}

	// Two thirds of a second, the time a player takes between two taps.
	private static void Pause()
	{
		for (int frame = 0; frame < 20; frame++) {
			EngineHost.Step();
		}
	}

	private static void Type(UIInput input, string text)
	{
		EngineHost.Step();
		input.value = string.Empty;
		input.Insert(text);
	}

	// The dialog the dialog manager shows now.
	private static PopUpDialogBox Dialog()
	{
		PopUpDialogBox shown = null;
		Assert.True(Wait(() => (shown = DialogManager.Instance.GetComponentsInChildren<PopUpDialogBox>().FirstOrDefault()) != null));
		return shown;
	}

	private static T Card<T>(Component list, Func<T, bool> which) where T : Component
	{
		T found = null;
		Assert.True(Wait(() => (found = list.GetComponentsInChildren<T>().FirstOrDefault(which)) != null), "no such " + typeof(T).Name);
		return found;
	}

	private string RealmId
	{
		get { return PlayerDataManager.Instance.activeRealmId; }
	}

	private static string NameOf(OtherDevice other)
	{
		return (string)other.Realm["pName"];
	}

	private JsonNode GuildOnServer(OtherDevice asker, string guildId)
	{
		return asker.Call("GET", "/guild/" + guildId)["guild"];
	}

	// The guild dialog on the ranking; a guild's card opens its details.
	private static GuildDetailsView Details(string guildName)
	{
		GuildDialog dialog = Open<GuildDialog>(RealmViewHUDManager.Panels.GuildDialog);
		Tap(Card<GUIGuildCard>(dialog.allGuildsView.guildCardTable, c => c.nameLabel.text == guildName).GetComponentInChildren<ELNERO_UIButton>());
		GuildDetailsDialog details = (GuildDetailsDialog)Hud.GetPanel(RealmViewHUDManager.Panels.GuildDetailsDialog);
		Assert.True(Wait(() => details.gameObject.activeInHierarchy && details.GetComponentInChildren<GuildDetailsView>() != null));
		return details.GetComponentInChildren<GuildDetailsView>();
	}

	// The guild dialog on the player's own guild, once its details have come.
	private static GuildDetailsView MyGuild()
	{
		GuildDialog dialog = Open<GuildDialog>(RealmViewHUDManager.Panels.GuildDialog);
		return Card<GuildDetailsView>(dialog, v => v.memberButtons.container.activeSelf);
	}

	// The player creates a guild in the guild dialog's create tab.
	private static GuildDialog CreateGuild(string name)
	{
		GuildDialog dialog = Open<GuildDialog>(RealmViewHUDManager.Panels.GuildDialog);
		Tap(dialog.editGuildTab);
		Type(dialog.editGuildView.selectedNameInput, name);
		Tap(dialog.editGuildView.updateGuildButton);
		Assert.True(Wait(() => PlayerDataManager.Instance.IsInGuild()));
		return dialog;
	}

	// Another player asks to join the player's guild; the player accepts in the inbox's messages.
	private void Accept(OtherDevice other)
	{
		other.Call("POST", "/guild/join-request/new", new JsonObject { ["guildId"] = PlayerDataManager.Instance.Guild.id });
		InboxDialog inbox = Open<InboxDialog>(RealmViewHUDManager.Panels.Inbox);
		if (inbox.messagesTabButton.isEnabled) {
			Tap(inbox.messagesTabButton);
		}
		Tap(Card<GUIInboxMessage>(inbox.systemMessageTable, m => m.acceptButton.gameObject.activeInHierarchy).acceptButton);
		Assert.True(Wait(() => PlayerDataManager.Instance.GetInboxPlayerMessages().Count == 0));
		Hud.Transition(RealmViewHUDManager.Panels.Inbox, RealmViewHUDManager.PanelActions.Hide);
	}

	[Fact]
	public void GuildsOtherPlayersMadeAreListedAndFilteredByFaction()
	{
		new OtherDevice(boot, "other-device").CreateGuild("Iron Wolves");

		GuildDialog dialog = Open<GuildDialog>(RealmViewHUDManager.Panels.GuildDialog);
		GUIGuildCard card = Card<GUIGuildCard>(dialog.allGuildsView.guildCardTable, c => c.nameLabel.text == "Iron Wolves");
		Assert.Equal("1", card.rankLabel.text);
		Tap(dialog.allGuildsView.filterButtons[2].button);

		Assert.True(Wait(() => dialog.allGuildsView.guildCardTable.GetComponentsInChildren<GUIGuildCard>().Length == 0));
		Assert.False(dialog.allGuildsView.filterButtons[2].button.isEnabled);
	}

	[Fact]
	public void GuildIsCreatedUnderAGoodNameOnly()
	{
		GuildDialog dialog = Open<GuildDialog>(RealmViewHUDManager.Panels.GuildDialog);
		Tap(dialog.editGuildTab);
		GuildDialogEditView form = dialog.editGuildView;
		Type(form.selectedNameInput, "   ");
		Assert.False(form.updateGuildButton.isEnabled);
		Type(form.selectedNameInput, "Ox");
		Tap(form.updateGuildButton);
		Assert.True(Wait(() => ErrorSystemManager.Instance.actionAckDialog.bodyLabel.text == Localization.Get("guild.error.notEnoughChars")));
		Type(form.selectedNameInput, "Iron Wolves");
		Tap(form.updateGuildButton);

		Assert.True(Wait(() => PlayerDataManager.Instance.IsInGuild()));
		GuildDetailsView mine = dialog.GetComponentInChildren<GuildDetailsView>();
		Assert.True(Wait(() => mine.guildNameLabel.text == "Iron Wolves"));
		Assert.Equal("LEADER", (string)GuildOnServer(new OtherDevice(boot, "other-device"), PlayerDataManager.Instance.Guild.id)["members"][0]["role"]);
	}

	[Fact]
	public void LeaderChangesTheSlogan()
	{
		GuildDialog dialog = CreateGuild("Iron Wolves");

		Tap(dialog.editGuildTab);
		Type(dialog.editGuildView.selectedManifestInput, "Stand together");
		Tap(dialog.editGuildView.updateGuildButton);

		Assert.True(Wait(() => dialog.editGuildView.updatedSuccessSprite.gameObject.activeSelf));
		Assert.Equal("Stand together", PlayerDataManager.Instance.Guild.slogan);
		Assert.Equal("Stand together", (string)GuildOnServer(new OtherDevice(boot, "other-device"), PlayerDataManager.Instance.Guild.id)["slogan"]);
	}

	[Fact]
	public void LeaderAcceptsAnotherPlayersJoinRequestFromTheInbox()
	{
		CreateGuild("Iron Wolves");
		OtherDevice other = new OtherDevice(boot, "other-device");

		Accept(other);

		Assert.Equal(new[] { RealmId, (string)other.Realm["id"] }, GuildOnServer(other, PlayerDataManager.Instance.Guild.id)["members"].AsArray().Select(m => (string)m["rId"]));
		Assert.Equal("G_JRA", (string)other.Call("GET", "/inbox/query/0")["inbox"]["player"][0]["type"]);
	}

	[Fact]
	public void LeaderRemovesAMemberAndHandsTheLeadToAnother()
	{
		GuildDialog dialog = CreateGuild("Iron Wolves");
		OtherDevice kept = new OtherDevice(boot, "other-device");
		OtherDevice removed = new OtherDevice(boot, "third-device");
		Accept(kept);
		Accept(removed);
		GuildDetailsDialog list = (GuildDetailsDialog)Hud.GetPanel(RealmViewHUDManager.Panels.GuildDetailsDialog);

		Tap(MyGuild().memberButtons.bootMemberButton);
		Tap(Card<GUIGuildMemberCard>(list, c => c.nameLabel.text == NameOf(removed) && c.selectMemberUI.container.activeSelf).selectMemberUI.container.GetComponentInChildren<ELNERO_UIButton>());
		Dialog().Button2Clicked();
		Assert.True(Wait(() => !list.gameObject.activeSelf && dialog.gameObject.activeSelf));
		Tap(MyGuild().memberButtons.changeLeaderButton);
		Tap(Card<GUIGuildMemberCard>(list, c => c.nameLabel.text == NameOf(kept) && c.selectMemberUI.container.activeSelf).selectMemberUI.container.GetComponentInChildren<ELNERO_UIButton>());
		Dialog().Button2Clicked();

		Assert.True(Wait(() => PlayerDataManager.Instance.Guild.GetMember(kept.PlayerId)?.role == GuildMemberRole.LEADER));
		JsonArray members = GuildOnServer(kept, PlayerDataManager.Instance.Guild.id)["members"].AsArray();
		Assert.Equal(new[] { "CO_LEADER", "LEADER" }, members.Select(m => (string)m["role"]));
		Assert.Equal("G_KCK", (string)removed.Call("GET", "/inbox/query/0")["inbox"]["player"][0]["type"]);
	}
}
