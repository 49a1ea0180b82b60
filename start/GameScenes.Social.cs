using System;
using UnityEngine;

namespace GameStart
{
	/// <summary>
	/// The social part of the realm scene: under GUIManager the chat drawer (its controller polls the room while it is
	/// open) and the context menu of chat, leaderboard and member rows; the guild, inbox, leaderboard and taunt panels
	/// of the realm HUD.
	/// </summary>
	public static partial class GameScenes
	{
		static partial void SocialRealmView(GameObject gameManager, RealmViewHUDManager hud)
		{
			foreach (Type panel in new[] { typeof(GuildDialog), typeof(GuildDetailsDialog), typeof(GuildOptionsDialog), typeof(GuildUnitsDialog),
				typeof(DonateUnitsDialog), typeof(InboxDialog), typeof(LeaderboardDialogue), typeof(LeaderboardInfoDialog), typeof(TauntReceiveDialog) }) {
				HUDPrefabItem prefab = (HUDPrefabItem)((GameObject)Resources.Load(panel.Name)).GetComponent(panel);
				RealmViewHUDTrigger close = prefab.GetComponentInChildren<RealmViewHUDTrigger>(true);
				hud.panelSetup.Add(new RealmViewHUDManager.PanelObject(close.targetPanel, hud.childPrefabs.Count));
				hud.childPrefabs.Add(prefab);
			}
			GameObject gui = gameManager.GetComponentInChildren<GUIManager>(true).gameObject;
			BuildChat(gui);
			BuildContextMenu(gui);
		}

		/// <summary>
		/// The chat drawer: off screen to the left until its handle, at the screen's left edge, slides it in; the room tabs
		/// along its top, the message list (rows copied from an inactive prototype), the entry box with its input, and
		/// the send and invite buttons along its bottom. Open, it covers the screen's left 400 units, its handle at its
		/// right edge.
		/// </summary>
		private static void BuildChat(GameObject gui)
		{
			GameObject root = Child(gui, "Chat");
			ChatController controller = root.AddComponent<ChatController>();
			controller.room = ChatController.GLOBAL_ROOM;
			ChatUIController chat = root.AddComponent<ChatUIController>();
			chat.chatUIParent = Child(root, "ChatUI");
			chat.chatUIRoot = Child(chat.chatUIParent, "Drawer").AddComponent<UIWidget>();
			chat.chatUIRoot.width = 400;
			chat.chatUIRoot.transform.localPosition = new Vector3(-chat.chatUIRoot.width, 0f, 0f);
			GameObject drawer = chat.chatUIRoot.gameObject;
			GamePrefabs.Tap(chat, "Handle", "ToggleChat", drawer).transform.localPosition = new Vector3(-72f, 0f, 0f);
			chat.globalTab = GamePrefabs.Tap(chat, "GlobalTab", "ChangeToGlobalRoom", drawer);
			chat.factionTab = GamePrefabs.Tap(chat, "FactionTab", "ChangeToFactionRoom", drawer);
			chat.guildTab = GamePrefabs.Tap(chat, "GuildTab", "ChangeToGuildRoom", drawer);
			chat.sendButton = GamePrefabs.Tap(chat, "Send", "SendMessage", drawer);
			chat.facebookInviteButton = GamePrefabs.Tap(chat, "InviteFacebook", "InviteFacebookFriends", drawer);
			chat.smsInviteButton = GamePrefabs.Tap(chat, "InviteSms", "InviteSMSFriends", drawer);
			chat.entryBox = Child(drawer, "Entry").AddComponent<ELNERO_UILabel>();
			UIInput input = chat.entryBox.gameObject.AddComponent<UIInput>();
			input.label = chat.entryBox;
			input.characterLimit = 140;
			chat.entryBox.gameObject.AddComponent<BoxCollider>();
			GamePrefabs.Lay(new Vector3(-450f, 250f, 0f), new Vector3(100f, 0f, 0f), chat.globalTab.gameObject, chat.factionTab.gameObject, chat.guildTab.gameObject);
			GamePrefabs.Lay(new Vector3(-450f, -200f, 0f), new Vector3(100f, 0f, 0f), chat.entryBox.gameObject, chat.sendButton.gameObject,
				chat.facebookInviteButton.gameObject, chat.smsInviteButton.gameObject);
			// The messages in a column between the tabs and the entry box, in a window as wide as the drawer, which a finger
			// drags up and down by a row (a row as wide as the window).
			UIScrollView messages = GamePrefabs.Clip(GamePrefabs.ScrollView(drawer, "Messages"), -312f, 25f, 400f, 360f);
			messages.movement = UIScrollView.Movement.Vertical;
			GameObject grid = Child(messages.gameObject, "Grid");
			grid.transform.localPosition = Vector3.zero;
			UIGrid column = grid.AddComponent<UIGrid>();
			column.arrangement = UIGrid.Arrangement.Vertical;
			column.cellHeight = 100f;
			GameObject row = Child(grid, "Message");
			row.SetActive(false);
			chat.messagePrototype = GamePrefabs.Card<ChatMessageUI>(row);
			row.GetComponent<UISprite>().width = 400;
			row.GetComponent<BoxCollider>().size = new Vector3(400f, 80f, 1f);
			row.AddComponent<UIDragScrollView>();
			chat.waitIndicator = Child(messages.gameObject, "Wait").AddComponent<WaitIndicatorSpinner>();
			chat.newMessageIndicator = Child(drawer, "NewMessages");
			GamePrefabs.Wire(chat, 1);
		}

		/// <summary>
		/// The battle view's taunt dialog: the preset messages (copies of the inactive option, tapped to pick one) or the
		/// player's own message with its input, and the button that leaves the taunt in the beaten realm.
		/// </summary>
		private static TauntSendDialog SendTaunt(TauntSendDialog dialog)
		{
			GameObject option = dialog.tauntOptionPrototype.gameObject;
			option.SetActive(false);
			GamePrefabs.Tappable(option);
			option.transform.parent = dialog.grid.transform.parent.parent = dialog.predefinedMessageView.transform;
			dialog.customMessageInput.transform.parent = dialog.fromLabel.transform.parent = dialog.customMessageView.transform;
			dialog.customMessageInput.label = dialog.customMessageInput.gameObject.AddComponent<ELNERO_UILabel>();
			// A collider of the field's size, which a tap selects it by.
			dialog.customMessageInput.gameObject.AddComponent<BoxCollider>().size = new Vector3(400f, 40f, 1f);
			dialog.applyTauntButton.onClick.Add(new EventDelegate(dialog, "ApplyTaunt"));
			return dialog;
		}

		/// <summary>
		/// The context menu that opens over a chat message, a leaderboard row or a guild member (inactive until then): view
		/// the realm, report the message, invite the player to the guild. Its panel is above the lists it opens over.
		/// </summary>
		private static void BuildContextMenu(GameObject gui)
		{
			GameObject root = Child(gui, "ContextMenu");
			root.SetActive(false);
			GamePrefabs.Above(root, 10);
			ContextMenuDisplay menu = root.AddComponent<ContextMenuDisplay>();
			menu.buttonTable = Child(root, "Buttons").AddComponent<UITable>();
			menu.viewButton = GamePrefabs.Tap(menu, "View", "ViewRealmClicked", menu.buttonTable.gameObject);
			menu.inviteButton = GamePrefabs.Tap(menu, "Invite", "InviteClicked", menu.buttonTable.gameObject);
			menu.reportPopup = Child(menu.buttonTable.gameObject, "Report").AddComponent<UIPopupList>();
			menu.reportPopup.onChange.Add(new EventDelegate(menu, "ReportMessage"));
			menu.background = Child(root, "Background").AddComponent<UISprite>();
			menu.background.atlas = Child(root, "Atlas").AddComponent<UIAtlas>();
			menu.background.atlas.spriteMaterial = new Material((Shader)null) { mainTexture = new Texture2D(2, 2) };
			menu.tween = root.AddComponent<TweenScale>();
			GamePrefabs.Wire(menu, 1);
		}
	}
}
