/*
 * Shows one member row of a guild details list and handles the actions started from it. Setup
 * resets the card, stores the member, mode and view, and fills the shared fields: name, role,
 * medal, level and own-player highlight. It then shows the default, select or donate container
 * according to the mode. SelectClicked acts on the stored mode: choosing a successor, opening the
 * message popup, or asking for confirmation before a kick or leader change. Each request coroutine
 * sends the request and polls it every frame. On success it updates dialogs or events; on failure
 * it logs and shows an acknowledgement dialog.
 */
using System;
using System.Collections;using GameData;
using UnityEngine;
using GarleVel.Utils;

public class GUIGuildMemberCard : ELNERO_MonoBehaviour
{
	public UISprite bgMedalSprite;
	public ELNERO_UILabel levelLabel;
	public ELNERO_UILabel nameLabel;
	public ELNERO_UILabel roleLabel;
	public DefaultUI defaultUI;
	public SelectMemberUI selectMemberUI;
	public DonateUI donateUI;
	public UISprite currentPlayerBG;
	public UISprite defaultBG;
	public EnterTextPopup enterTextPopupPrefab;
	
	private GameData.GuildMemberData memberData;
	private GuildDetailsView.MemberListMode mode;
	private GuildDetailsView view;
	
	/// <summary>
	/// Write-only: exactly one of the two backgrounds is active.
	/// </summary>
	public bool CurrentPlayer
	{
		set
		{
			currentPlayerBG.gameObject.SetActive(value);
			defaultBG.gameObject.SetActive(!value);
		}
	}
	
	/// <summary>
	/// Each nested class groups the objects of one layout, and the class is marked serializable so
	/// Unity can store it as a field group.
	/// </summary>
	[System.Serializable]
	public class DefaultUI
	{
		public GameObject container;
		public ELNERO_UILabel pointsLabel;
		public ELNERO_UILabel unitsDonatedLabel;
		public ELNERO_UILabel unitsRecievedLabel;
		public ELNERO_UIButton contextMenuButton;
	}
	
	[System.Serializable]
	public class SelectMemberUI
	{
		public GameObject container;
		public ELNERO_UILabel pointsLabel;
	}
	
	[System.Serializable]
	public class DonateUI
	{
		public GameObject container;
		public ELNERO_UILabel unitsDonatedLabel;
		public ELNERO_UILabel unitsNeededLabel;
	}

	/// <summary>
	/// Hiding all three containers lets Setup turn on only the one its mode needs; without this, a
	/// reused card could show two layouts.
	/// </summary>
	public void Reset()
	{
		this.memberData = null;
		this.mode = GuildDetailsView.MemberListMode.DEFAULT;
		this.view = null;
		
		this.defaultUI.container.SetActive(false);
		this.selectMemberUI.container.SetActive(false);
		this.donateUI.container.SetActive(false);
	}
	
	public void Setup(GameData.GuildMemberData memberData, GuildDetailsView.MemberListMode mode, GuildDetailsView view)
	{
		Reset();
		
		this.memberData = memberData;
		this.mode = mode;
		this.view = view;
		
		this.nameLabel.text = memberData.name;
		// Compares the member's player id with the signed-in account's id.
		CurrentPlayer = memberData.pId == PlayerDataManager.Instance.GetAccount().id;
		
		// Only leaders and co-leaders get a role label; other members show blank.
		if (memberData.role == GuildMemberRole.LEADER || memberData.role == GuildMemberRole.CO_LEADER)
		{
			this.roleLabel.text = LanguageManager.TryAndGetString(memberData.role);
		}
		else
		{
			this.roleLabel.text = string.Empty;
		}

		var medalBG = GameData.MedalIconMappings.GetSprite(memberData.GetBGRank());
		this.bgMedalSprite.spriteName = medalBG;

		// Keep the current scale so MakePixelPerfect() doesn't stomp it when changing images.
		Vector3 localScale = this.bgMedalSprite.transform.localScale;
		this.bgMedalSprite.MakePixelPerfect();
		this.bgMedalSprite.transform.localScale = localScale;

		this.levelLabel.text = memberData.GetLevel().ToString();
		
		// The five selection modes share one layout; they differ only in how SelectClicked acts.
		switch(mode)
		{
		case GuildDetailsView.MemberListMode.DEFAULT:
			SetDefaultMode();
			break;
		case GuildDetailsView.MemberListMode.BOOT_MEMBER:
		case GuildDetailsView.MemberListMode.SELECT_SUCCESSOR:
		case GuildDetailsView.MemberListMode.PROMOTE_MEMBER:
		case GuildDetailsView.MemberListMode.SEND_MESSAGE:
		case GuildDetailsView.MemberListMode.CHANGE_LEADER:
			SetSelectMemberMode();
			break;
		case GuildDetailsView.MemberListMode.DONATE:
			SetDonateMode();
			break;
		default:
			Debug.LogError(string.Format("GUIGuildMemberCard: MemberListMode {0} not implemented", mode.ToString()));
			break;
		}
	}
	
	private void SetDefaultMode()
	{
		this.defaultUI.container.SetActive(true);
		this.defaultUI.pointsLabel.text = Text.FormatInteger(this.memberData.GetPoints());
		this.defaultUI.unitsDonatedLabel.text = Text.FormatInteger(this.memberData.GetUnitsDonated());
		this.defaultUI.unitsRecievedLabel.text = Text.FormatInteger(this.memberData.GetUnitsReceived());
		//No context menu for the player's own realm
		this.defaultUI.contextMenuButton.gameObject.SetActive(this.memberData.rId != PlayerDataManager.Instance.GetActiveRealm().id);
	}
	
	private void SetSelectMemberMode()
	{
		this.selectMemberUI.container.SetActive(true);
		this.selectMemberUI.pointsLabel.text = Text.FormatInteger(this.memberData.GetPoints());
	}
	
	private void SetDonateMode()
	{
		this.donateUI.container.SetActive(true);
		this.donateUI.unitsDonatedLabel.text = Text.FormatInteger(this.memberData.GetUnitsDonated());
		// Units needed is free capacity, e.g. capacity 30 with 18 used shows 12; a member without a guild hall (whose
		// card the list hides) has none.
		if (this.memberData.ghd != null)
			this.donateUI.unitsNeededLabel.text = (this.memberData.ghd.GetUnitCapacity() - this.memberData.ghd.GetUsedStorage()).ToString();
	}

	/// <summary>
	/// The context menu is anchored to the menu button and targets this member.
	/// </summary>
	public void ContextMenuClicked()
	{
		Singleton<ContextMenuDisplay>.Instance.ShowOnGuildMember(this.defaultUI.contextMenuButton.gameObject, this.memberData);
	}

	/// <summary>
	/// view is null when Setup was given none or after Reset.
	/// </summary>
	public void SelectClicked()
	{
		if (view == null)
		{
			Debug.LogError("This button is currently only supported for GUIGuildMemberCards contained within a GuildSettingsView");
			return;
		}

		switch(this.mode)
		{
		// The current player leaves the guild, passing this member's realm id as the successor.
		case GuildDetailsView.MemberListMode.SELECT_SUCCESSOR:
			view.LeaveGuild(this.memberData.rId);
			break;
		case GuildDetailsView.MemberListMode.SEND_MESSAGE:
			SendMessageClicked();
			break;
		case GuildDetailsView.MemberListMode.BOOT_MEMBER:
			// The Cancel button has no handler; the confirm button calls BootMember, which starts
			// the request.
			Singleton<DialogManager>.Instance.ShowDialog(
					Localization.Get("guild.options.bootPlayer"),
					string.Format(Localization.Get("guild.options.bootPlayer.confirm"), this.memberData.name),
					Localization.Get("Cancel"),
					null,
					Localization.Get("guild.options.bootPlayer"),
					BootMember);
			break;
		case GuildDetailsView.MemberListMode.CHANGE_LEADER:
			Singleton<DialogManager>.Instance.ShowDialog(
					Localization.Get("guild.options.changeLeader"),
					string.Format(Localization.Get("guild.options.changeLeader.confirm"), this.memberData.name),
					Localization.Get("Cancel"),
					null,
					Localization.Get("guild.options.changeLeader"),
					ChangeLeader);
			break;
		default:
			Debug.LogError(string.Format("GUIGuildMemberCard: MemberListMode {0} not implemented", mode));
			break;
		}
	}
	
	/// <summary>
	/// Runs only from the confirm button; sender and args are not used.
	/// </summary>
	private void BootMember(object sender, PopUpDialogBox.PopUpDialogEventArgs args)
	{
		StartCoroutine(DoBootMember());
	}
	
	private void ChangeLeader(object sender, PopUpDialogBox.PopUpDialogEventArgs args)
	{
		StartCoroutine(DoChangeLeader());
	}
	
	public void SendMessageClicked()
	{
		string messageTitle = string.Format(LanguageManager.TryAndGetLocString("guild.options.sendMessage.to"), this.memberData.name);
		Singleton<DialogManager>.Instance.ShowSpecialDialog(this.enterTextPopupPrefab, LanguageManager.TryAndGetLocString("guild.options.sendMessage"), messageTitle, LanguageManager.TryAndGetLocString("guild.options.sendMessage.button"), SendMessage);
	}
	
	/// <summary>
	/// Expects the sender to be the EnterTextPopup shown by SendMessageClicked and sends its text.
	/// </summary>
	public void SendMessage(object sender, PopUpDialogBox.PopUpDialogEventArgs args)
	{
		EnterTextPopup p = sender as EnterTextPopup;
		StartCoroutine(DoSendMessage(p.GetText()));
	}
	
	/// <summary>
	/// The message is addressed by the member's player id (pId), while the kick and leader-change
	/// requests use the realm id (rId).
	/// </summary>
	private IEnumerator DoSendMessage(string text)
	{
		string guildId = PlayerDataManager.Instance.Guild.id;
			
		using (GuildSendMessageRequest request = new GuildSendMessageRequest(guildId, text, this.memberData.pId))
		{
			request.SendToServer();
			while (!request.IsComplete)
			{
				yield return null;
			}
			
			bool success = request.response != null && request.response.success;
			
			if (success)
			{
				Dispatcher.FireEvent(this, new GuildPrivateMessageSentEventArgs(this.memberData, text));
				Singleton<DialogManager>.Instance.ShowDialog("guild.options.sendMessage", "guild.options.sendMessage.sent.body", "OK");
			}
			else
			{
				Debug.LogError("Could not send message: " + request.GetErrorMessage());
				
				Coroutine<bool> userActionResult = this.StartCoroutine<bool>(
					Singleton<ErrorSystemManager>.Instance.ShowAcknowledgementDialog(
						LanguageManager.TryAndGetLocString(
							"guild.options.sendMessage"),
						LanguageManager.TryAndGetLocString("guild.options.sendMessage.fail.body"),
						LanguageManager.TryAndGetLocString("OK"),
						true));

				yield return userActionResult.coroutine;
			}
		}
	}

	private IEnumerator DoBootMember()
	{
		string guildId = PlayerDataManager.Instance.Guild.id;
		
		// The member is kicked by realm id, in the current player's guild.
		using (GuildKickMemberRequest request = new GuildKickMemberRequest(guildId, this.memberData.rId))
		{
			request.SendToServer();
			while (!request.IsComplete)
			{
				yield return null;
			}
			
			bool success = request.response != null && request.response.success;
			
			if (success)
			{
				// The guild chat notice is sent only while the chat controller is active and
				// enabled.
				if (Singleton<ChatController>.Instance.isActiveAndEnabled)
				{
					Singleton<ChatController>.Instance.SendGuildNotification(PlayerDataManager.Instance.Guild.room, ChatMessage.NotificationType.GUILD_KICK, this.memberData.name);
				}
				
				// The true argument includes inactive children in the search. When no HUD manager
				// is found, neither the event nor the panel changes happen.
				RealmViewHUDManager hudman = Singleton<GUIManager>.Instance.gameObject.GetComponentInChildren<RealmViewHUDManager>(true);
				if(hudman != null)
				{
					Dispatcher.FireEvent(this, new GuildKickedEventArgs(this.memberData));
					hudman.Transition(RealmViewHUDManager.Panels.GuildDetailsDialog, RealmViewHUDManager.PanelActions.Hide);
					hudman.Transition(RealmViewHUDManager.Panels.GuildOptionsDialog, RealmViewHUDManager.PanelActions.Hide);
					hudman.Transition(RealmViewHUDManager.Panels.GuildDialog, RealmViewHUDManager.PanelActions.Hide);
					// After the details and options panels close, the guild dialog is hidden and
					// shown again.
					hudman.Transition(RealmViewHUDManager.Panels.GuildDialog, RealmViewHUDManager.PanelActions.Show);
				}
			}
			else
			{
				Debug.LogError("Could not kick member: " + request.GetErrorMessage());
				
				Coroutine<bool> userActionResult = this.StartCoroutine<bool>(
					Singleton<ErrorSystemManager>.Instance.ShowAcknowledgementDialog(
						LanguageManager.TryAndGetLocString("guild.create.fail.title"),
						LanguageManager.TryAndGetLocString("guild.update.fail.message"),
						LanguageManager.TryAndGetLocString("OK"),
						true));

				yield return userActionResult.coroutine;
			}
		}
	}
	
	private IEnumerator DoChangeLeader()
	{
		string guildId = PlayerDataManager.Instance.Guild.id;
		
		// Asks the server to give this member the LEADER role.
		using (GuildRoleChangeRequest request = new GuildRoleChangeRequest(guildId, this.memberData.rId, GuildMemberRole.LEADER))
		{
			request.SendToServer();
			while (!request.IsComplete)
			{
				yield return null;
			}
			
			bool success = request.response != null && request.response.success;
			
			if (success)
			{
				RealmViewHUDManager hudman = Singleton<GUIManager>.Instance.gameObject.GetComponentInChildren<RealmViewHUDManager>(true);
				if(hudman != null)
				{
					// Locally demotes the current player's own member entry to MEMBER; this
					// member's own entry is not changed here.
					PlayerDataManager.Instance.Guild.GetMember(PlayerDataManager.Instance.GetAccount().id).role = GuildMemberRole.MEMBER;
					hudman.Transition(RealmViewHUDManager.Panels.GuildDetailsDialog, RealmViewHUDManager.PanelActions.Hide);
					hudman.Transition(RealmViewHUDManager.Panels.GuildOptionsDialog, RealmViewHUDManager.PanelActions.Hide);
					hudman.Transition(RealmViewHUDManager.Panels.GuildDialog, RealmViewHUDManager.PanelActions.Hide);
					hudman.Transition(RealmViewHUDManager.Panels.GuildDialog, RealmViewHUDManager.PanelActions.Show);
				}
			}
			else
			{
				Debug.LogError("Could not change leader: " + request.GetErrorMessage());
				
				Coroutine<bool> userActionResult = this.StartCoroutine<bool>(
					Singleton<ErrorSystemManager>.Instance.ShowAcknowledgementDialog(
						LanguageManager.TryAndGetLocString("guild.create.fail.title"),
						LanguageManager.TryAndGetLocString("guild.update.fail.message"),
						LanguageManager.TryAndGetLocString("OK"),
						true));

				yield return userActionResult.coroutine;
			}
		}
	}
	
	/// <summary>
	/// From a GuildUnitsDialog list, it sets the donate dialog's back target and target member and
	/// then swaps the panels without effects. From any other list, it only shows the donate dialog.
	/// </summary>
	public void DonateButtonClicked()
	{
		RealmViewHUDManager hudman = Singleton<GUIManager>.Instance.gameObject.GetComponentInChildren<RealmViewHUDManager>(true);

		if(hudman != null)
		{
			if(this.view.Owner is GuildUnitsDialog)
			{
				DonateUnitsDialog d = hudman.GetPanel(RealmViewHUDManager.Panels.DonateUnitsDialog) as DonateUnitsDialog;
				d.BackButtonTarget = RealmViewHUDManager.Panels.GuildUnitsDialog;
				d.SetTargetMember(this.memberData);
				hudman.SwapWithNoEffects(RealmViewHUDManager.Panels.GuildUnitsDialog, RealmViewHUDManager.Panels.DonateUnitsDialog);
			}
			else
			{
				hudman.Transition(RealmViewHUDManager.Panels.DonateUnitsDialog, RealmViewHUDManager.PanelActions.Show);
			}
		}
	}
}
