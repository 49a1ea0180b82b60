using System;
using System.Collections.Generic;
using System.Reflection;
using GameData;
using UnityEngine;

namespace GameStart
{
	/// <summary>
	/// The social part of the game's prefabs: the guild, inbox, leaderboard and taunt panels of the realm HUD with the
	/// views and card prototypes they copy, the cards the inbox and the leaderboards take from the object manager, the
	/// text-entry popup and the popup over a taunt building.
	/// </summary>
	public static partial class GamePrefabs
	{
		static partial void SocialPrefabs()
		{
			EnterTextPopup enterText = EnterText();
			GuildDetailsView details = GuildDetails(MemberCard(enterText));
			GuildDialogPanel(details);
			HudPanel<GuildDetailsDialog>(3, dialog => {
				dialog.guildDetailsViewPrefab = details;
				dialog.backPanel = Child(dialog.gameObject, "BackPanel").AddComponent<UISprite>();
				// Its copy of the details a column right of the guild dialog's lists under it.
				dialog.guildViewParent = Child(dialog.gameObject, "guildViewParent");
				dialog.guildViewParent.transform.localPosition = new Vector3(100f, 0f, 0f);
			});
			GuildOptionsPanel();
			GuildUnitsPanel(details);
			DonateUnitsPanel();
			InboxPanel();
			LeaderboardPanel();
			LeaderboardInfoPanel();
			HudPanel<TauntReceiveDialog>(1, dialog => dialog.revengeButton = Tap(dialog, "Revenge", "RevengeClicked"));
			InboxCards();
			LeaderboardCard();
			GameObject cry = Asset(HUDTauntCryPopup.PrefabName());
			Wire(cry.AddComponent<HUDTauntCryPopup>());
		}

		/// <summary>
		/// A realm HUD panel prefab (a dialog, shown and hidden by the HUD): references set first (the prefabs it copies,
		/// its own views and buttons), then its other widgets, and a close button in the top right corner that hides it
		/// through the HUD. Its panel has the given depth, above the panels it opens over (its lists one above it).
		/// </summary>
		private static T HudPanel<T>(int depth, Action<T> references) where T : HUDPrefabItem
		{
			GameObject prefab = Asset(typeof(T).Name);
			prefab.SetActive(false);
			T panel = prefab.AddComponent<T>();
			references(panel);
			Wire(panel);
			panel.activateOnShow = true;
			panel.deactivateOnHide = true;
			RealmViewHUDTrigger close = Trigger(Child(prefab, "Close"), (RealmViewHUDManager.Panels)Enum.Parse(typeof(RealmViewHUDManager.Panels), PanelNames[typeof(T)]));
			close.panelAction = RealmViewHUDManager.PanelActions.Hide;
			close.transform.localPosition = new Vector3(450f, 300f, 0f);
			Above(prefab, depth);
			return panel;
		}

		private static readonly Dictionary<Type, string> PanelNames = new Dictionary<Type, string> {
			{ typeof(GuildDialog), "GuildDialog" }, { typeof(GuildDetailsDialog), "GuildDetailsDialog" },
			{ typeof(GuildOptionsDialog), "GuildOptionsDialog" }, { typeof(GuildUnitsDialog), "GuildUnitsDialog" },
			{ typeof(DonateUnitsDialog), "DonateUnitsDialog" }, { typeof(InboxDialog), "Inbox" },
			{ typeof(LeaderboardDialogue), "LeaderboardPanel" }, { typeof(LeaderboardInfoDialog), "LeaderboardInfo" },
			{ typeof(TauntReceiveDialog), "ReceiveTauntDialog" }
		};

		/// <summary>A tappable button under parent (the handler's own object by default), its onClick calling the handler.</summary>
		public static ELNERO_UIButton Tap(Component handler, string name, string method, GameObject parent = null)
		{
			return (ELNERO_UIButton)Tappable(Child(parent ?? handler.gameObject, name), (MonoBehaviour)handler, method);
		}

		/// <summary>
		/// A [Serializable] group of a prefab's widgets: a child of parent holding them, which is the group's container
		/// when it has one; each widget field gets an object of its own as Wire does for a component.
		/// </summary>
		private static T Group<T>(GameObject parent, string name) where T : new()
		{
			T group = new T();
			GameObject root = Child(parent, name);
			foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance)) {
				Type type = field.FieldType;
				if (field.GetValue(group) != null || !(type == typeof(GameObject) || (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract))) {
					continue;
				}
				GameObject child = field.Name == "container" ? root : Child(root, field.Name);
				field.SetValue(group, type == typeof(GameObject) ? child : Wire(child.AddComponent(type), 1));
			}
			return group;
		}

		/// <summary>A scroll view and the table or grid of its cards.</summary>
		private static T Scroller<T>(GameObject parent, string name, out UIScrollView scroller) where T : Component
		{
			scroller = ScrollView(parent, name);
			return Child(scroller.gameObject, "Cards").AddComponent<T>();
		}

		/// <summary>
		/// A list's card that a finger drags its list by, as NGUI's cards pass their drags to their scroll view: a collider
		/// of that size on the card, under its buttons (a tap on a button reaches the button).
		/// </summary>
		private static void Drags(GameObject card, float width, float height)
		{
			card.AddComponent<BoxCollider>().size = new Vector3(width, height, 1f);
			card.AddComponent<UIDragScrollView>();
		}

		/// <summary>The named looks a WidgetGroupStyleSwapper switches the object between.</summary>
		private static void Styles(GameObject target, params string[] names)
		{
			WidgetGroupStyleSwapper swapper = target.AddComponent<WidgetGroupStyleSwapper>();
			swapper.widgetStyleGroups = new List<WidgetGroupStyleSwapper.WidgetStyleGroup>();
			foreach (string name in names) {
				swapper.widgetStyleGroups.Add(new WidgetGroupStyleSwapper.WidgetStyleGroup { name = name, styles = new List<WidgetGroupStyleSwapper.WidgetStyle>() });
			}
		}

		/// <summary>
		/// The card sides a FlippableCard turns (all on one side here), on the UI layer, which the card's buttons and widgets
		/// take from it, so that a tap reaches them.
		/// </summary>
		private static T Card<T>(string name) where T : FlippableCard
		{
			T card = Asset(name).AddComponent<T>();
			card.gameObject.layer = UILayer;
			card.frontSideItems = new List<GameObject>();
			card.backSideItems = new List<GameObject>();
			card.bothSideItems = new List<GameObject>();
			card.gameObject.AddComponent<UIWidget>();
			return card;
		}

		// The popup a guild member card opens to write a message: its text input with the label it shows in, the
		// characters left, and the OK button that answers the popup.
		private static EnterTextPopup EnterText()
		{
			GameObject prefab = Asset("EnterTextPopup");
			prefab.SetActive(false);
			EnterTextPopup popup = prefab.AddComponent<EnterTextPopup>();
			popup.buttonGroup1 = Child(prefab, "ButtonGroup1");
			popup.okButton = Tap(popup, "OkButton", "Button1Clicked", popup.buttonGroup1);
			popup.cancelButton = Tap(popup, "CancelButton", "CancelClicked");
			popup.messageInput = Child(prefab, "MessageInput").AddComponent<UIInput>();
			popup.messageInput.label = popup.messageInput.gameObject.AddComponent<ELNERO_UILabel>();
			popup.messageInput.characterLimit = 140;
			Wire(popup, 1);
			popup.activateOnShow = true;
			popup.deactivateOnHide = true;
			// Where the dialog manager's dialogs have their buttons, above its back plane, on the interface's layer; the
			// two-button group's buttons in their group, hidden with it. The message's field in the middle above OK, with
			// a collider of its size, which a tap selects it by.
			popup.messageInput.gameObject.AddComponent<BoxCollider>().size = new Vector3(400f, 40f, 1f);
			popup.messageInput.label.depth = 60;
			popup.okButton.transform.localPosition = new Vector3(0f, -100f, 0f);
			popup.cancelButton.transform.localPosition = new Vector3(250f, 150f, 0f);
			popup.buttonGroup2Button1.transform.parent = popup.buttonGroup2Button2.transform.parent = popup.buttonGroup2.transform;
			Lay(new Vector3(-150f, -100f, 0f), new Vector3(300f, 0f, 0f), popup.buttonGroup2Button1.gameObject, popup.buttonGroup2Button2.gameObject);
			foreach (UIButton button in new UIButton[] { popup.okButton, popup.cancelButton, popup.buttonGroup2Button1, popup.buttonGroup2Button2 }) {
				button.GetComponent<UIWidget>().depth = 60;
			}
			NGUITools.SetLayer(prefab, UILayer);
			return popup;
		}

		// A member row of a guild's member list, with the layouts of the list's modes and their buttons.
		private static GUIGuildMemberCard MemberCard(EnterTextPopup enterText)
		{
			GameObject prefab = Asset("GUIGuildMemberCard");
			prefab.SetActive(false);
			GUIGuildMemberCard card = prefab.AddComponent<GUIGuildMemberCard>();
			card.enterTextPopupPrefab = enterText;
			card.defaultUI = Group<GUIGuildMemberCard.DefaultUI>(prefab, "Default");
			Tappable(card.defaultUI.contextMenuButton.gameObject, card, "ContextMenuClicked");
			card.selectMemberUI = Group<GUIGuildMemberCard.SelectMemberUI>(prefab, "SelectMember");
			Tap(card, "Select", "SelectClicked", card.selectMemberUI.container);
			card.donateUI = Group<GUIGuildMemberCard.DonateUI>(prefab, "Donate");
			Tap(card, "Donate", "DonateButtonClicked", card.donateUI.container);
			// Each layout's buttons at the right of the row, beside the member's name, which a finger drags the list by.
			Lay(new Vector3(100f, 0f, 0f), Vector3.zero, card.defaultUI.container, card.selectMemberUI.container, card.donateUI.container);
			Drags(prefab, 100f, 100f);
			Wire(card, 1);
			NGUITools.SetLayer(prefab, UILayer);
			return card;
		}

		// The details of a guild with its member list, which the guild dialogs copy into themselves.
		private static GuildDetailsView GuildDetails(GUIGuildMemberCard memberCard)
		{
			GameObject prefab = Asset("GuildDetailsView");
			GuildDetailsView view = prefab.AddComponent<GuildDetailsView>();
			prefab.AddComponent<UIWidget>();
			view.memberCardPrototype = memberCard;
			view.memberCardTable = Scroller<UITable>(prefab, "Members", out view.memberCardScroller);
			// The members in a column down the left, which a finger drags up and down in its window (the rows from its left
			// edge), the buttons in a row along the bottom.
			view.memberCardTable.columns = 1;
			Clip(view.memberCardScroller, -400f, -20f, 200f, 400f).movement = UIScrollView.Movement.Vertical;
			view.memberCardTable.transform.localPosition = new Vector3(-100f, 0f, 0f);
			view.statValueLabels = new List<ELNERO_UILabel>();
			foreach (string stat in new[] { "Faction", "Points", "BattlesWon", "Members", "HighestPoints" }) {
				view.statValueLabels.Add(Child(prefab, stat).AddComponent<ELNERO_UILabel>());
			}
			view.joinRequestButton = Tap(view, "JoinRequest", "JoinRequestClicked");
			view.memberButtons = Group<GuildDetailsView.MemberButtons>(prefab, "MemberButtons");
			Tappable(view.memberButtons.leaveGuildButton.gameObject, view, "LeaveGuildClicked");
			Tappable(view.memberButtons.changeLeaderButton.gameObject, view, "ChangeLeaderClicked");
			Tappable(view.memberButtons.bootMemberButton.gameObject, view, "BootPlayerClicked");
			Tappable(view.memberButtons.sendMessageButton.gameObject, view, "SendMessageClicked");
			view.abandonPostGo = Child(prefab, "AbandonPost");
			Tap(view, "Abandon", "AbandonPostClicked", view.abandonPostGo);
			Lay(new Vector3(-200f, -250f, 0f), new Vector3(100f, 0f, 0f), view.abandonPostGo, view.joinRequestButton.gameObject, view.memberButtons.leaveGuildButton.gameObject,
				view.memberButtons.changeLeaderButton.gameObject, view.memberButtons.bootMemberButton.gameObject, view.memberButtons.sendMessageButton.gameObject);
			Wire(view, 1);
			NGUITools.SetLayer(prefab, UILayer);
			return view;
		}

		// The guild dialog: tabs for the player's guild, creating or editing one, and the ranking of all guilds.
		private static void GuildDialogPanel(GuildDetailsView details)
		{
			HudPanel<GuildDialog>(1, dialog => {
				dialog.guildDetailsViewPrefab = details;
				dialog.tabTable = Child(dialog.gameObject, "Tabs").AddComponent<UITable>();
				// The tabs along the top left (the table lays them in a row), the settings button after them.
				dialog.tabTable.transform.localPosition = new Vector3(-450f, 300f, 0f);
				dialog.myGuildTab = Tap(dialog, "MyGuildTab", "ShowMyGuild", dialog.tabTable.gameObject);
				dialog.editGuildTab = Tap(dialog, "EditGuildTab", "ShowEditGuild", dialog.tabTable.gameObject);
				dialog.allGuildsTab = Tap(dialog, "AllGuildsTab", "ShowAllGuilds", dialog.tabTable.gameObject);
				dialog.settingsButton = Tap(dialog, "Settings", "SettingsButtonClicked");
				dialog.settingsButton.transform.localPosition = new Vector3(-100f, 250f, 0f);
				dialog.allGuildsView = AllGuilds(dialog);
				dialog.editGuildView = EditGuild(dialog);
			});
		}

		// The ranking of all guilds: faction filters, pages, and a card per guild that opens its details.
		private static GuildDialogAllGuildsView AllGuilds(GuildDialog dialog)
		{
			GuildDialogAllGuildsView view = Child(dialog.gameObject, "AllGuilds").AddComponent<GuildDialogAllGuildsView>();
			view.guildDialog = dialog;
			view.filterButtons = new List<GuildDialogAllGuildsView.FilterButton>();
			foreach (string filter in new[] { "Global", "Humans", "Dwarves", "Tegu" }) {
				GuildDialogAllGuildsView.FilterButton button = new GuildDialogAllGuildsView.FilterButton();
				button.faction = filter == "Global" ? Faction.ALL : (Faction)Enum.Parse(typeof(Faction), filter, true);
				button.button = Tap(view, filter, filter + "Clicked");
				button.highlight = Child(button.button.gameObject, "Highlight").AddComponent<UISprite>();
				view.filterButtons.Add(button);
			}
			view.pageButtons = Child(view.gameObject, "Pages").AddComponent<GUIPaginator>();
			foreach (string page in new[] { "first", "prev", "next", "last" }) {
				ELNERO_UIButton button = Tap(view.pageButtons, page, char.ToUpper(page[0]) + page.Substring(1) + "Clicked");
				typeof(GUIPaginator).GetField(page + "Button").SetValue(view.pageButtons, button);
			}
			Wire(view.pageButtons, 1);
			// The filters along the top after the tabs, the page buttons along the bottom, the guilds in a column on the left,
			// which a finger drags up and down in its window (a page's 20 rows, four at a time, from its left edge). A row:
			// the guild's rank, name and points, which a finger drags the list by, and its Details button at the right.
			Lay(new Vector3(0f, 250f, 0f), new Vector3(100f, 0f, 0f), view.filterButtons.ConvertAll(filter => filter.button.gameObject).ToArray());
			Lay(new Vector3(0f, -250f, 0f), new Vector3(100f, 0f, 0f), view.pageButtons.firstButton.gameObject, view.pageButtons.prevButton.gameObject,
				view.pageButtons.nextButton.gameObject, view.pageButtons.lastButton.gameObject);
			view.guildCardTable = Scroller<UITable>(view.gameObject, "Guilds", out view.guildCardScroller);
			view.guildCardTable.columns = 1;
			Clip(view.guildCardScroller, -400f, -20f, 200f, 400f).movement = UIScrollView.Movement.Vertical;
			view.guildCardTable.transform.localPosition = new Vector3(-100f, 0f, 0f);
			view.guildCardPrototype = Child(view.guildCardTable.gameObject, "GuildCard");
			GUIGuildCard card = view.guildCardPrototype.AddComponent<GUIGuildCard>();
			card.view = view;
			Tap(card, "Details", "ShowDetailsClicked").transform.localPosition = new Vector3(100f, 0f, 0f);
			Drags(view.guildCardPrototype, 100f, 100f);
			Wire(card, 1);
			Wire(view, 1);
			return view;
		}

		// The create or edit form: name, crest, join rule, requirement and slogan, each with its selector.
		private static GuildDialogEditView EditGuild(GuildDialog dialog)
		{
			GuildDialogEditView view = Child(dialog.gameObject, "EditGuild").AddComponent<GuildDialogEditView>();
			view.guildDialog = dialog;
			foreach (string field in new[] { "selectedNameInput", "selectedManifestInput" }) {
				UIInput input = Child(view.gameObject, field).AddComponent<UIInput>();
				input.label = input.gameObject.AddComponent<ELNERO_UILabel>();
				typeof(GuildDialogEditView).GetField(field).SetValue(view, input);
			}
			view.selectedNameInput.characterLimit = 20;
			view.selectedManifestInput.characterLimit = 80;
			// The name right of the selector buttons' second row, the slogan under them above the selectors' choices, each
			// with a collider of its size, which a tap selects it by.
			view.selectedNameInput.transform.localPosition = new Vector3(100f, 50f, 0f);
			view.selectedNameInput.gameObject.AddComponent<BoxCollider>().size = new Vector3(200f, 40f, 1f);
			view.selectedManifestInput.transform.localPosition = new Vector3(0f, -40f, 0f);
			view.selectedManifestInput.gameObject.AddComponent<BoxCollider>().size = new Vector3(400f, 40f, 1f);
			view.updateGuildButton = Tap(view, "UpdateGuild", "CreateGuildButtonClicked");
			view.updateGuildButton.transform.localPosition = new Vector3(300f, 50f, 0f);
			// The selector buttons in two rows of six under the tabs.
			int row = 0;
			foreach (string[] button in new[] {
				new[] { "editNameButton", "EnableNameSelector" }, new[] { "nameButton", "EnableNameSelector" }, new[] { "crestButton", "EnableCrestSelector" },
				new[] { "joinRuleButton", "EnableJoinRuleSelector" }, new[] { "levelButton", "EnableMinLevelSelector" },
				new[] { "manifestoButton", "EnableManifestoSelector" }, new[] { "joinRuleEveryoneButton", "JoinRuleAllWelcomeClicked" },
				new[] { "joinRuleInviteButton", "JoinRuleInviteOnlyClicked" }, new[] { "joinRuleClosedButton", "JoinRuleClosedClicked" } }) {
				ELNERO_UIButton tappable = Tap(view, button[0], button[1]);
				tappable.transform.localPosition = new Vector3(-300f + 100f * (row % 6), 150f - 100f * (row++ / 6), 0f);
				Styles(tappable.gameObject, "Default", "Selected", "Disabled");
				typeof(GuildDialogEditView).GetField(button[0]).SetValue(view, tappable);
			}
			view.crestSelector = Child(view.gameObject, "CrestSelector");
			view.crestButtonTable = Scroller<UIGrid>(view.crestSelector, "Crests", out view.crestButtonScroller);
			// Each selector's choices in a row below the selector buttons, in a window across the screen's middle, which a
			// finger drags sideways by a choice; the crests from the window's left edge.
			view.crestSelector.transform.localPosition = new Vector3(-300f, -180f, 0f);
			Clip(view.crestButtonScroller, 300f, 0f, 800f, 120f);
			view.crestButtonTable.transform.localPosition = new Vector3(-350f, 0f, 0f);
			view.crestButtonPrototype = Child(view.crestButtonTable.gameObject, "Crest");
			view.crestButtonPrototype.SetActive(false);
			GuildEditCrestButton crest = view.crestButtonPrototype.AddComponent<GuildEditCrestButton>();
			crest.button = Tap(crest, "Button", "Clicked");
			Drags(view.crestButtonPrototype, 200f, 100f);
			Styles(view.crestButtonPrototype, "locked", "unlocked");
			Wire(crest, 1);
			view.levelReqSelector = Child(view.gameObject, "LevelSelector");
			view.levelButtonTable = Scroller<UITable>(view.levelReqSelector, "Levels", out view.levelButtonScroller);
			view.levelReqSelector.transform.localPosition = new Vector3(-350f, -130f, 0f);
			Clip(view.levelButtonScroller, 350f, -50f, 800f, 120f);
			view.levelButtonPrototype = Child(view.levelButtonTable.gameObject, "Level");
			view.levelButtonPrototype.SetActive(false);
			GuildRequirementButton level = view.levelButtonPrototype.AddComponent<GuildRequirementButton>();
			level.button = Tap(level, "Button", "Clicked");
			Drags(view.levelButtonPrototype, 100f, 100f);
			Styles(level.button.gameObject, "Default", "Selected", "Disabled");
			Wire(level, 1);
			Wire(view, 1);
			return view;
		}

		// The guild options: the buttons each role may use (leave, message, invite friends; the leaders also hand over the
		// lead and remove members).
		private static void GuildOptionsPanel()
		{
			HudPanel<GuildOptionsDialog>(3, dialog => {
				dialog.buttonTable = Child(dialog.gameObject, "Buttons").AddComponent<UITable>();
				// The table lays the buttons in a row above the dialogs' buttons.
				dialog.buttonTable.transform.localPosition = new Vector3(-250f, 100f, 0f);
				Dictionary<string, ELNERO_UIButton> buttons = new Dictionary<string, ELNERO_UIButton>();
				foreach (string handler in new[] { "ChangeLeaderClicked", "BootPlayerClicked", "SendMessageClicked", "FacebookInviteClicked", "LeaveGuildClicked" }) {
					buttons[handler] = Tap(dialog, handler.Replace("Clicked", string.Empty), handler, dialog.buttonTable.gameObject);
				}
				List<ELNERO_UIButton> everyone = new List<ELNERO_UIButton> { buttons["SendMessageClicked"], buttons["FacebookInviteClicked"], buttons["LeaveGuildClicked"] };
				List<ELNERO_UIButton> leaders = new List<ELNERO_UIButton>(everyone) { buttons["ChangeLeaderClicked"], buttons["BootPlayerClicked"] };
				dialog.buttonLayouts = new List<GuildOptionsDialog.ButtonLayout> {
					new GuildOptionsDialog.ButtonLayout { memberRole = GuildMemberRole.LEADER, buttons = leaders },
					new GuildOptionsDialog.ButtonLayout { memberRole = GuildMemberRole.CO_LEADER, buttons = new List<ELNERO_UIButton>(leaders) },
					new GuildOptionsDialog.ButtonLayout { memberRole = GuildMemberRole.MEMBER, buttons = everyone }
				};
			});
		}

		// The guild hall's units: the units members gave the player (each removable) and the members to give units to.
		private static void GuildUnitsPanel(GuildDetailsView details)
		{
			HudPanel<GuildUnitsDialog>(3, dialog => {
				dialog.guildDetailsViewPrefab = details;
				dialog.myUnitsGo = Child(dialog.gameObject, "MyUnits");
				dialog.availableUnitsGrid = Scroller<UIGrid>(dialog.myUnitsGo, "Units", out dialog.availableUnitsScroller);
				dialog.requestUnitsButton = Tap(dialog, "RequestUnits", "RequestUnitsClicked", dialog.myUnitsGo);
				// The units in a row across the middle, the request button below them; the details as in the guild details
				// dialog.
				Clip(dialog.availableUnitsScroller, 0f, 80f, 800f, 220f);
				dialog.requestUnitsButton.transform.localPosition = new Vector3(300f, -250f, 0f);
				dialog.donateUnitsGo = Child(dialog.gameObject, "donateUnitsGo");
				dialog.donateUnitsGo.transform.localPosition = new Vector3(100f, 0f, 0f);
				dialog.tabButtons = new List<GuildUnitsDialog.TabButton>();
				foreach (string tab in new[] { "MyUnits", "DonateUnits" }) {
					GuildUnitsDialog.TabButton button = new GuildUnitsDialog.TabButton { name = tab, button = Tap(dialog, tab + "Tab", tab + "Clicked") };
					button.highlight = Child(button.button.gameObject, "Highlight").AddComponent<UISprite>();
					dialog.tabButtons.Add(button);
				}
				Lay(new Vector3(-400f, 250f, 0f), new Vector3(100f, 0f, 0f), dialog.tabButtons.ConvertAll(tab => tab.button.gameObject).ToArray());
			});
		}

		// Giving units to a member's guild hall: the player's units to pick from, the ones picked, and the members to
		// switch between.
		private static void DonateUnitsPanel()
		{
			HudPanel<DonateUnitsDialog>(5, dialog => {
				dialog.backButton = Tap(dialog, "Back", "BackButtonClicked");
				dialog.donateButton = Tap(dialog, "Donate", "DonateClicked");
				dialog.nextMemberButton = Tap(dialog, "NextMember", "NextMemberClicked");
				dialog.prevMemberButton = Tap(dialog, "PrevMember", "PreviousMemberClicked");
				dialog.availableUnitsGrid = Scroller<UIGrid>(dialog.gameObject, "Available", out dialog.availableUnitsScroller);
				dialog.donatedUnitsGrid = Scroller<UIGrid>(dialog.gameObject, "Donated", out dialog.donatedUnitsScroller);
				// The buttons in a row along the bottom, the row of units to give above the row of units given.
				Lay(new Vector3(-400f, -250f, 0f), new Vector3(200f, 0f, 0f), dialog.backButton.gameObject, dialog.donateButton.gameObject,
					dialog.prevMemberButton.gameObject, dialog.nextMemberButton.gameObject);
				Clip(dialog.availableUnitsScroller, 0f, 150f, 800f, 160f);
				Clip(dialog.donatedUnitsScroller, 0f, -30f, 800f, 160f);
			});
		}

		// The inbox: tabs for attacks, defences, messages and rewards, page buttons, and the lists the cards go in.
		private static void InboxPanel()
		{
			HudPanel<InboxDialog>(3, dialog => {
				dialog.PageButtonGo = Child(dialog.gameObject, "Pages");
				string[] pages = { "First", "Next", "Prev", "Last" };
				for (int i = 0; i < pages.Length; i++) {
					ELNERO_UIButton page = Tap(dialog, pages[i], pages[i] + "Page", dialog.PageButtonGo);
					// In a row along the bottom.
					page.transform.localPosition = new Vector3(-300f + 100f * i, -250f, 0f);
					typeof(InboxDialog).GetField(pages[i] + "PageButton").SetValue(dialog, page);
				}
				string[] tabs = { "offense", "defense", "messages", "rewards" };
				for (int i = 0; i < tabs.Length; i++) {
					string handler = "Show" + char.ToUpper(tabs[i][0]) + tabs[i].Substring(1) + "Tab";
					ELNERO_UIButton tab = Tap(dialog, tabs[i] + "Tab", handler);
					// Side by side along the top, so that a tap lands on one tab.
					tab.transform.localPosition = new Vector3(-150f + 100f * i, 250f, 0f);
					typeof(InboxDialog).GetField(tabs[i] + "TabButton").SetValue(dialog, tab);
				}
				dialog.battleHistoryContainer = Child(dialog.gameObject, "Battles");
				dialog.battleCardGrid = Scroller<UIGrid>(dialog.battleHistoryContainer, "BattleCards", out dialog.cardScroller);
				dialog.messagesContainer = Child(dialog.gameObject, "Messages");
				dialog.systemMessageTable = Scroller<UITable>(dialog.messagesContainer, "MessageCards", out dialog.systemMessageScroller);
				dialog.rewardsContainer = Child(dialog.gameObject, "Rewards");
				dialog.rewardsCardGrid = Scroller<UIGrid>(dialog.rewardsContainer, "RewardCards", out dialog.rewardsCardScroller);
				// The cards between the tabs and the page buttons, each list in its window: the battles and rewards in a row,
				// which a finger drags sideways, the messages in a column, dragged up and down.
				Clip(dialog.cardScroller, 0f, 80f, 800f, 220f);
				Clip(dialog.rewardsCardScroller, 0f, 80f, 800f, 220f);
				dialog.systemMessageTable.columns = 1;
				Clip(dialog.systemMessageScroller, 0f, 0f, 600f, 400f).movement = UIScrollView.Movement.Vertical;
			});
		}

		// The cards the inbox takes from the object manager: a message (delete; accept or reject a request), a battle
		// report (replay, view, revenge) and a gift (collect).
		private static void InboxCards()
		{
			GUIInboxMessage message = Asset("GUIInboxMessage").AddComponent<GUIInboxMessage>();
			message.gameObject.AddComponent<UIWidget>();
			Styles(message.gameObject, "Guild Message", "System Message");
			message.closeButton = Tap(message, "Delete", "Delete");
			message.approvalButtonContainer = Child(message.gameObject, "Approval");
			message.acceptButton = Tap(message, "Accept", "AcceptButtonClicked", message.approvalButtonContainer);
			message.rejectButton = Tap(message, "Reject", "RejectButtonClicked", message.approvalButtonContainer);
			// Side by side on the card, on the interface's layer.
			Lay(new Vector3(-100f, 0f, 0f), new Vector3(100f, 0f, 0f), message.acceptButton.gameObject, message.rejectButton.gameObject, message.closeButton.gameObject);
			Drags(message.gameObject, 600f, 100f);
			Wire(message, 1);
			NGUITools.SetLayer(message.gameObject, UILayer);

			GUIInboxBattleCard battle = Card<GUIInboxBattleCard>(GUIInboxBattleCard.PREFAB_NAME);
			battle.trophiesEarnedLabel = Child(battle.gameObject, "Trophies").AddComponent<ELNERO_UILabel>();
			Child(battle.trophiesEarnedLabel.gameObject, "Shadow").AddComponent<ELNERO_UILabel>();
			int corner = 0;
			foreach (string[] button in new[] { new[] { "viewButton", "ViewRealm" }, new[] { "attackButton", "AttackRealm" },
				new[] { "revengeButton", "AttackRealm" }, new[] { "replayButton", "ViewReplay" } }) {
				ELNERO_UIButton tappable = Tap(battle, button[0], button[1]);
				// One in each corner of the card.
				tappable.transform.localPosition = new Vector3(corner % 2 == 0 ? -45f : 45f, corner++ < 2 ? 45f : -45f, 0f);
				typeof(GUIInboxBattleCard).GetField(button[0]).SetValue(battle, tappable);
			}
			Drags(battle.gameObject, 180f, 180f);
			Wire(battle, 1);

			GUIGiftRewardCard gift = Card<GUIGiftRewardCard>("GUIGiftRewardCard");
			gift.collectButton = Tap(gift, "Collect", "ClaimReward");
			Drags(gift.gameObject, 180f, 180f);
			Wire(gift, 1);
			GUITournamentRewardCard tournament = Card<GUITournamentRewardCard>("GUITournamentRewardCard");
			tournament.collectButton = Tap(tournament, "Collect", "ClaimReward");
			Drags(tournament.gameObject, 180f, 180f);
			Wire(tournament, 1);
		}

		// The leaderboards: the weekly, global, national and friends tabs, the faction filters, pages, the screens shown
		// instead of a list, and the weekly tournament's time and info.
		private static void LeaderboardPanel()
		{
			HudPanel<LeaderboardDialogue>(1, dialog => {
				dialog.CardGrid = Scroller<UIGrid>(dialog.gameObject, "Cards", out dialog.ScrollingPanel);
				Clip(dialog.ScrollingPanel, 0f, 0f, 800f, 220f);
				foreach (string[] tab in new[] { new[] { "Weekly", "ShowWeekly" }, new[] { "Global", "ShowGlobal" }, new[] { "National", "ShowNational" }, new[] { "Friends", "ShowFriends" } }) {
					ELNERO_UIButton button = Tap(dialog, tab[0] + "Tab", tab[1]);
					button.gameObject.AddComponent<LeaderboardTab>().sortTarget = button.GetComponent<UISprite>();
					typeof(LeaderboardDialogue).GetField(tab[0] + "TabButton").SetValue(dialog, button);
				}
				dialog.infoScreens = Group<LeaderboardDialogue.InfoScreens>(dialog.gameObject, "InfoScreens");
				dialog.pageButtonArea = Child(dialog.gameObject, "Pages");
				foreach (string page in new[] { "First", "Next", "Prev", "Last" }) {
					typeof(LeaderboardDialogue).GetField(page + "PageButton").SetValue(dialog, Tap(dialog, page, page + "Page", dialog.pageButtonArea));
				}
				dialog.facebookConnectButton = Tap(dialog, "ConnectFacebook", "ConnectToFacebook", dialog.infoScreens.connectFacebookScreen);
				dialog.findMeButton = Tap(dialog, "FindMe", "FindMeButtonClicked", dialog.infoScreens.noCountryScreen);
				dialog.inviteFriendsArea = Child(dialog.gameObject, "InviteFriends");
				dialog.inviteFacebookButton = Tap(dialog, "InviteFacebook", "InviteFacebookFriends", dialog.inviteFriendsArea).gameObject;
				dialog.smsButton = Tap(dialog, "InviteSms", "InviteSMSFriends", dialog.inviteFriendsArea).gameObject;
				dialog.weeklyInfoButton = Tap(dialog, "WeeklyInfo", "LeaderboardInfoClicked").gameObject;
				dialog.swapWeekButton = Tap(dialog, "SwapWeek", "SwapCurrentAndPrevWeek");
				dialog.factionButtonsContainer = Child(dialog.gameObject, "Factions");
				Tap(dialog, "AllFactions", "NoFactionFilter", dialog.factionButtonsContainer);
				foreach (string faction in new[] { "human", "dwarf", "tegu" }) {
					GUIButtonToggle toggle = Wire(Child(dialog.factionButtonsContainer, faction).AddComponent<GUIButtonToggle>(), 1);
					toggle.gameObject.AddComponent<ELNERO_UIButton>();
					toggle.setActive = new[] { toggle.toggleStateObject };
					toggle.setInactive = toggle.toggleObjects = new GameObject[0];
					typeof(LeaderboardDialogue).GetField(faction + "ButtonParent").SetValue(dialog, toggle);
				}
				// The tabs and the weekly tournament's buttons along the top, the cards' row across the middle (its window
				// centred, where the game scrolls the player's card to; a finger drags the row sideways), the info
				// screens, faction filters, invites and pages below it.
				Lay(new Vector3(-400f, 250f, 0f), new Vector3(100f, 0f, 0f), dialog.WeeklyTabButton.gameObject, dialog.GlobalTabButton.gameObject,
					dialog.NationalTabButton.gameObject, dialog.FriendsTabButton.gameObject, dialog.weeklyInfoButton, dialog.swapWeekButton.gameObject);
				dialog.infoScreens.container.transform.localPosition = new Vector3(300f, -150f, 0f);
				dialog.factionButtonsContainer.transform.localPosition = new Vector3(-100f, -150f, 0f);
				Lay(Vector3.zero, new Vector3(100f, 0f, 0f), dialog.factionButtonsContainer.transform.Find("AllFactions").gameObject, dialog.humanButtonParent.gameObject,
					dialog.dwarfButtonParent.gameObject, dialog.teguButtonParent.gameObject);
				dialog.inviteFriendsArea.transform.localPosition = new Vector3(-400f, -250f, 0f);
				Lay(Vector3.zero, new Vector3(100f, 0f, 0f), dialog.inviteFacebookButton, dialog.smsButton);
				dialog.pageButtonArea.transform.localPosition = new Vector3(-100f, -250f, 0f);
				Lay(Vector3.zero, new Vector3(100f, 0f, 0f), dialog.FirstPageButton.gameObject, dialog.PrevPageButton.gameObject, dialog.NextPageButton.gameObject, dialog.LastPageButton.gameObject);
			});
		}

		// The tournament info: how the weekly tournament works, and the prizes of the running one by rank.
		private static void LeaderboardInfoPanel()
		{
			HudPanel<LeaderboardInfoDialog>(3, dialog => {
				dialog.infoTabButton = Tap(dialog, "InfoTab", "ShowInfo");
				dialog.prizesTabButton = Tap(dialog, "PrizesTab", "ShowPrizes");
				// Along the top.
				Lay(new Vector3(-400f, 250f, 0f), new Vector3(100f, 0f, 0f), dialog.infoTabButton.gameObject, dialog.prizesTabButton.gameObject, Tap(dialog, "Back", "BackButtonClicked").gameObject);
				dialog.infoTabMembers = Group<LeaderboardInfoDialog.InfoTabMembers>(dialog.gameObject, "Info");
				dialog.infoContainer = dialog.infoTabMembers.TouramentsHelpLabel.transform.parent.gameObject;
				dialog.prizeTabMembers = Group<LeaderboardInfoDialog.PrizeTabMembers>(dialog.gameObject, "Prizes");
				dialog.prizesContainer = dialog.prizeTabMembers.prizesCardGrid.transform.parent.gameObject;
				dialog.prizeTabMembers.prizeCardPrototype.SetActive(false);
				Wire(dialog.prizeTabMembers.prizeCardPrototype.AddComponent<GUILeaderboardPrizeCard>(), 1);
			});
		}

		// A row of a leaderboard: rank, player, guild, points, and the attack and context menu buttons.
		private static void LeaderboardCard()
		{
			GUILeaderboardCard card = Asset("GUILeaderboardCard").AddComponent<GUILeaderboardCard>();
			card.gameObject.AddComponent<UIWidget>();
			card.attackButton = Tap(card, "Attack", "AttackRealm");
			card.contextMenuButton = Tap(card, "ContextMenu", "ShowContextMenu");
			// One above the other, so that a tap finds each (the list lays its cards side by side).
			card.contextMenuButton.transform.localPosition = new Vector3(0f, 60f, 0f);
			card.attackButton.transform.localPosition = new Vector3(0f, -60f, 0f);
			Drags(card.gameObject, 180f, 220f);
			card.guildParent = Child(card.gameObject, "Guild");
			card.labelTable = Child(card.gameObject, "Labels").AddComponent<UITable>();
			card.guildIcon = Child(card.guildParent, "Icon").AddComponent<UISprite>();
			card.guildNameLabel = Child(card.labelTable.gameObject, "GuildName").AddComponent<ELNERO_UILabel>();
			card.rankWidget = Child(card.gameObject, "Rank").AddComponent<UIWidget>();
			Wire(card, 1);
			NGUITools.SetLayer(card.gameObject, UILayer);
		}
	}
}
