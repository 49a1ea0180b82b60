/*
 * Drives a slide-in chat panel with global, faction and guild tabs, on top of a ChatController
 * taken from the same GameObject. Awake subscribes to the controller's MessageArrived event and
 * finds the message grid and scroll view from the prototype row's parent. Start reopens the tab
 * saved under the "lastChatTab" PlayerPrefs key. Each tab switch saves the draft typed for the old
 * tab, restores the new tab's draft and calls SetRoom, which points the controller at a room id
 * and rebuilds the rows through UpdateMessages. ToggleChat slides the panel in or out and starts
 * or stops the controller's listening to match.
 */
using UnityEngine;
using MiniJSON;
using System.Collections.Generic;

public class ChatUIController : ELNERO_MonoBehaviour
{
	#region Public Methods

	/// <summary>
	/// Values are stored as ints under "lastChatTab", so reordering the members changes which tab
	/// Start restores from a saved value.
	/// </summary>
	public enum RoomType
	{
		GLOBAL,
		FACTION,
		GUILD
	}

	/// <summary>
	/// Faction room ids are "bg-" plus the lowercased faction enum name, e.g. HUMANS gives
	/// "bg-humans".
	/// </summary>
	private const string factionBGRoomFormatString = "bg-{0}";

	public UIWidget chatUIRoot;

	public ELNERO_UIButton globalTab;
	public ELNERO_UIButton factionTab;
	public ELNERO_UIButton guildTab;

	public UISprite factionSprite;
	public ELNERO_UILabel factionLabel;

	public UISprite guildSprite;

	public ELNERO_UILabel entryBox;
	public ELNERO_UIButton sendButton;

	public UISprite backPlane;

	public ELNERO_UIButton facebookInviteButton;
	public ELNERO_UIButton smsInviteButton;

	public GameObject newMessageIndicator;

	public GameObject chatUIParent;

	public ChatMessageUI messagePrototype;
	
	public WaitIndicatorSpinner waitIndicator;

	/// <summary>
	/// Half-transparent black tint put on the guild icon while the player is not in a guild.
	/// </summary>
	public static readonly Color disabledGuildColor = new Color( 0.0f, 0.0f, 0.0f, 0.5f );

	/// <summary>
	/// Comes from the battleground account data; every caller here swaps in the active realm's
	/// faction when PlayerBGRealmId is empty.
	/// </summary>
	private GameData.Faction PlayerFaction
	{
		get
		{
			return PlayerDataManager.Instance.GetAccount().bgFaction;
		}
	}

	private string PlayerBGRealmId
	{
		get
		{
			return PlayerDataManager.Instance.GetAccount().bgRealmId;
		}
	}

	private TweenPosition toggleTween;
	private ChatController controller;
	/// <summary>
	/// True from the start of a ToggleChat slide until its tween finishes or the component is
	/// disabled; while true, ToggleChat ignores calls.
	/// </summary>
	private bool tweening;

	/// <summary>
	/// Per-tab drafts of unsent text, written by SaveEnteredText just before a tab switch and
	/// copied back into the entry box by the ChangeTo methods.
	/// </summary>
	private string currentGlobalEntry = string.Empty;
	private string currentFactionEntry = string.Empty;
	private string currentGuildEntry = string.Empty;

	private Transform gridTransform;
	private UIGrid grid;

	private UIScrollView scrollView;

	/// <summary>
	/// Starts as GLOBAL, the first enum value, so the first SaveEnteredText call from Start files
	/// the entry box's text as the global draft.
	/// </summary>
	[HideInInspector]
	public RoomType currentRoomType;

	/// <summary>
	/// Cache of instantiated message rows, matched to messages by id; rows are hidden rather than
	/// destroyed and shown again when their message appears in the current room.
	/// </summary>
	private List<ChatMessageUI> messageUIs = new List<ChatMessageUI>();

	void Update()
	{
		// Mirrors the controller's flag every frame, so this overrides any SetActive made
		// elsewhere by the next frame.
		newMessageIndicator.gameObject.SetActive( controller.hasNewMessages );
	}
	
	private void Start()
	{
		// A stored value outside the three members falls to the default branch, which logs a
		// warning and opens the global room.
		RoomType roomType = ( RoomType )PlayerPrefs.GetInt( "lastChatTab", ( int )RoomType.GLOBAL );

		switch( roomType )
		{
			case RoomType.GLOBAL:
				ChangeToGlobalRoom();
				break;

			case RoomType.FACTION:
				ChangeToFactionRoom();
				break;

			case RoomType.GUILD:
				ChangeToGuildRoom();
				break;

			default:
				Debug.LogWarningFormat( "Unknown last room {0}", roomType.ToString() );
				ChangeToGlobalRoom();

				break;
		}
	}

	protected override void Awake()
	{
		base.Awake();

		// The controller must be on this same GameObject; every other method here uses it without
		// a null check.
		controller = GetComponent<ChatController>();

		controller.MessageArrived += OnNewMessage;

		bool SMSAvailable = false;

		// The SMS button is shown only when the SMS composer is available; otherwise the Facebook
		// button takes its position so no gap is left.
		if( Prime31.EtceteraAndroid.isSMSComposerAvailable() )
		{
			SMSAvailable = true;
		}

		smsInviteButton.gameObject.SetActive( SMSAvailable );

		if( !SMSAvailable )
		{
			facebookInviteButton.transform.localPosition = smsInviteButton.transform.localPosition;
		}

		// The prototype's parent is the grid, and cloned rows are parented to the same transform.
		gridTransform = messagePrototype.transform.parent;
		grid = gridTransform.gameObject.GetComponent<UIGrid>();

		scrollView = gridTransform.gameObject.GetComponentInParents<UIScrollView>();
	}

	public void ToggleChat()
	{
		if( tweening )
		{
			return;
		}

		// The panel counts as hidden while its local x is negative, so this call opens it.
		bool toggleIn = ( chatUIRoot.transform.localPosition.x < 0.0f );
		tweening = true;

		// The first call builds one tween from the current position to a point shifted right by
		// the panel width, e.g. x = -400 with width 400 targets x = 0; later calls replay that
		// tween forward to open or in reverse to close.
		if( toggleTween == null )
		{
			var targetPos = chatUIRoot.transform.localPosition;
			targetPos.x += chatUIRoot.width;

			toggleTween = TweenPosition.Begin( chatUIRoot.gameObject, Singleton<Tweakables>.Instance.UI.dialog.scaleTime, targetPos );

			toggleTween.AddOnFinished( new EventDelegate( ToggleChatFinished ) );
		}
		else
		{
			if( toggleIn )
			{
				toggleTween.PlayForward();
			}
			else
			{
				toggleTween.PlayReverse();
			}
		}

		if( backPlane != null )
		{
			backPlane.gameObject.SetActive( toggleIn );
		}

		// Opening refreshes both tabs and the rows before listening starts; closing stops
		// listening and hides any open context menu.
		if( toggleIn )
		{
			UpdateFactionTab();
			UpdateGuildTab();

			UpdateMessages();

			controller.StartListening();
		}
		else
		{
			controller.StopListening();
			Singleton<ContextMenuDisplay>.Instance.Hide();	
		}

		newMessageIndicator.SetActive(false);
	}

	/// <summary>
	/// Also called from OnDisable, so a slide cut short by disabling the object does not leave
	/// tweening stuck true.
	/// </summary>
	private void ToggleChatFinished()
	{
		tweening = false;
	}

	private void OnNewMessage( object sender, ChatController.ChatMessageEventArgs args )
	{
		UpdateMessages();
	}

	/// <summary>
	/// Hides every cached row, then for each message in the controller's current room either
	/// re-shows the row with the same id or clones the prototype for it. The id search is a nested
	/// loop over messages and rows. Afterwards it refreshes every row's time, updates the wait
	/// indicator, lays out the grid and sets the send button.
	/// </summary>
	private void UpdateMessages()
    {
        IList<ChatMessage> messages = controller.GetMessages(controller.room);

        for (int i = 0; i < messageUIs.Count; ++i)
        {
            messageUIs[i].gameObject.SetActive( false );
        }



        if (messages != null)
		{
            for (int i = 0; i < messages.Count; i++)
            {
                var found = false;
                for (int j = 0; j < messageUIs.Count; j++)
                {
                    if (messages[i].id == messageUIs[j].id)
                    {
                        found = true;

                        messageUIs[j].gameObject.SetActive( true );

                        break;
                    }
                }

                if (!found)
                {
                    // A new row is parented under the grid with its local position, rotation and
                    // scale reset before SetMessage fills it.
                    GameObject go = (GameObject)Instantiate(messagePrototype.gameObject);
                    go.transform.parent = gridTransform;

                    go.transform.LocalPRSReset();

                    ChatMessageUI cui = go.GetComponent<ChatMessageUI>();
                    cui.SetMessage(messages[i]);

                    messageUIs.Add(cui);

                    go.SetActive(true);
                }
            }
		}


		// Times are refreshed on every cached row, including rows hidden for other rooms.
		for( int i = 0; i < messageUIs.Count; ++i )
		{
			ChatMessageUI cui = messageUIs[ i ];

			cui.UpdateTime();
		}

		if( waitIndicator != null )
		{
			bool hasContent = ( messages != null ) && ( messages.Count != 0 );
			bool waitIndicatorVisible = waitIndicator.gameObject.activeInHierarchy;

			// The indicator changes only when its state disagrees with the content: it shows while
			// the room is empty and hides once messages exist, and only that change to content
			// resets the scroll view. E.g. first messages arriving while the spinner is active
			// hide it and reset the scroll.
			if( hasContent == waitIndicatorVisible )
			{
				waitIndicator.gameObject.SetActive( hasContent == false );

				if( hasContent )
				{
					scrollView.ResetPosition();
				}
			}

			// An empty room also sets repositionNow so the grid lays out again after the hidden
			// rows.
			if( hasContent == false )
			{
				grid.repositionNow = true;
			}
		}

		grid.Reposition();

		if( sendButton != null )
		{
			// Sending is allowed only when the controller is neither disabled nor banned.
			sendButton.isEnabled = ( controller.disabled == false ) && ( controller.banned == false );
		}
	}

	/// <summary>
	/// Empty text is ignored and text is sent only when the controller is not disabled; the box is
	/// cleared in every case, and the UIInput value is cleared with the label so the two agree.
	/// </summary>
	public void SendMessage()
	{
		if( entryBox != null )
		{
			string text = entryBox.text;

			if( string.IsNullOrEmpty( text ) == false )
			{
				if( controller.disabled == false )
				{
					controller.SendChatMessage( text );
				}
			}

			entryBox.text = string.Empty;
			entryBox.gameObject.GetComponent<UIInput>().value = string.Empty;
		}
	}

	/// <summary>
	/// In a guild the tab shows the guild icon in white; otherwise it is dimmed and a placeholder
	/// message is injected into the "gld-none" room. Either way, an open guild tab is pointed at
	/// the matching room again.
	/// </summary>
	private void UpdateGuildTab()
	{
		bool inGuild = PlayerDataManager.Instance.IsInGuild();

		if( inGuild )
		{
			guildSprite.spriteName = PlayerDataManager.Instance.Guild.icon;
			guildSprite.color = Color.white;

			// If the guild room was timed out, and the player is active we want to refresh the state
			if( currentRoomType == RoomType.GUILD )
			{
				SetRoom( PlayerDataManager.Instance.Guild.room );
			}
		}
		else
		{
			guildSprite.color = disabledGuildColor;
			
			controller.InjectNoGuildMessage( "gld-none" );
			
			if( currentRoomType == RoomType.GUILD )
			{
				SetRoom( "gld-none" );
			}
		}
	}

	private void UpdateFactionTab()
	{
		GameData.Faction faction = PlayerFaction;
		string spriteName = string.Empty;

		// The player's faction data is dependant on them entering a BG, which only occurs once they've reached max gearscore
		// To allow players to still access BG Faction chat, we need to use their current realm's faction
		if( PlayerBGRealmId.Equals( string.Empty ) )
		{
			faction = PlayerDataManager.Instance.GetActiveRealm().faction;
		}

		// Any faction other than the three listed hides the faction tab and returns early, leaving
		// the sprite and label as they were.
		switch( faction )
		{
			case GameData.Faction.DWARVES:
				spriteName = "Chat_IconDwarf";
				break;

			case GameData.Faction.HUMANS:
				spriteName = "Chat_IconHuman";
				break;

			case GameData.Faction.TEGU:
				spriteName = "Chat_IconTegu";
				break;

			default:
				factionTab.gameObject.SetActive( false );
				return;
		}

		factionTab.gameObject.SetActive( true );
		factionSprite.spriteName = spriteName;
		// The label key is "faction." plus the enum name, e.g. "faction.TEGU".
		factionLabel.text = Localization.Get( "faction." + faction.ToString() );
	}

	/// <summary>
	/// SaveEnteredText has to run before currentRoomType is overwritten, or the draft would be
	/// saved under the new tab. The other two ChangeTo methods follow the same order.
	/// </summary>
	public void ChangeToFactionRoom()
	{
		factionTab.isEnabled = false;
		globalTab.isEnabled = true;
		guildTab.isEnabled = true;

		SaveEnteredText();

		entryBox.text = currentFactionEntry;
		entryBox.gameObject.GetComponent<UIInput>().value = currentFactionEntry;

		currentRoomType = RoomType.FACTION;
		PlayerPrefs.SetInt( "lastChatTab", ( int )currentRoomType );

		// Without a BG realm the tab shows the active realm's faction, so that faction's room is joined
		GameData.Faction faction = PlayerFaction;
		if( PlayerBGRealmId.Equals( string.Empty ) )
		{
			faction = PlayerDataManager.Instance.GetActiveRealm().faction;
		}

		// E.g. with no BG realm and an active realm of DWARVES, the room id becomes "bg-dwarves".
		SetRoom( string.Format( factionBGRoomFormatString, faction.ToString().ToLowerInvariant() ) );
	}

	public void ChangeToGlobalRoom()
	{
		factionTab.isEnabled = true;
		globalTab.isEnabled = false;
		guildTab.isEnabled = true;

		SaveEnteredText();

		entryBox.text = currentGlobalEntry;
		entryBox.gameObject.GetComponent<UIInput>().value = currentGlobalEntry;

		currentRoomType = RoomType.GLOBAL;
		PlayerPrefs.SetInt( "lastChatTab", ( int )currentRoomType );

		SetRoom( "global" );
	}

	public void ChangeToGuildRoom()
	{
		factionTab.isEnabled = true;
		globalTab.isEnabled = true;
		guildTab.isEnabled = false;

		SaveEnteredText();

		entryBox.text = currentGuildEntry;
		entryBox.gameObject.GetComponent<UIInput>().value = currentGuildEntry;

		currentRoomType = RoomType.GUILD;
		PlayerPrefs.SetInt( "lastChatTab", ( int )currentRoomType );

		// Without a guild the tab opens the "gld-none" room that UpdateGuildTab fills with the
		// placeholder message.
		if( PlayerDataManager.Instance.IsInGuild() )
		{
			SetRoom( PlayerDataManager.Instance.Guild.room );
		}
		else
		{
			SetRoom( "gld-none" );
		}
	}

	/// <summary>
	/// Writes the entry box's text into the draft of whichever tab currentRoomType names; the three
	/// members cover every case.
	/// </summary>
	private void SaveEnteredText()
	{
		if( currentRoomType == RoomType.GLOBAL )
		{
			currentGlobalEntry = entryBox.text;
		}
		else if( currentRoomType == RoomType.FACTION )
		{
			currentFactionEntry = entryBox.text;
		}
		else if( currentRoomType == RoomType.GUILD )
		{
			currentGuildEntry = entryBox.text;
		}
	}

	/// <summary>
	/// The scroll view is reset both before and after UpdateMessages, so it is back at its start
	/// once the new room's rows have been laid out.
	/// </summary>
	private void SetRoom( string room )
	{
		controller.room = room;
		scrollView.ResetPosition();
		UpdateMessages();
		scrollView.ResetPosition();
	}

	#endregion

	#region Social Recruitment

	public void InviteSMSFriends()
	{
		string message = GetInviteMessage();

		// The SMS invite passes a null title, where the Facebook invite passes a localized one.
		GarleVel.Utils.FriendInvite.InviteFriends( this, InviteSentEventArgs.InviteType.SMS, message, null, ScreenNames.Chat );
	}

	public void InviteFacebookFriends()
	{
		string title = Localization.Get( "recruitFriends.title" );
		string message = GetInviteMessage();

		GarleVel.Utils.FriendInvite.InviteFriends( this, InviteSentEventArgs.InviteType.Facebook, message, title, ScreenNames.Chat );
	}

	/// <summary>
	/// Fills the localized invite template with the faction's name and hashtag, using the same
	/// BG-or-active-realm faction choice as the faction tab.
	/// </summary>
	private string GetInviteMessage()
	{
		GameData.Faction faction = PlayerFaction;

		// The player's faction data is dependant on them entering a BG, which only occurs once they've reached max gearscore
		// To allow players to still access BG Faction chat, we need to use their current realm's faction
		if( PlayerBGRealmId.Equals( string.Empty ) )
		{
			faction = PlayerDataManager.Instance.GetActiveRealm().faction;
		}

		string message = string.Format( Localization.Get( "recruitFriends.message" ),
										LanguageManager.GetFactionString( faction ),
										LanguageManager.GetFactionHashtag( faction ) );

		return message;
	}

	#endregion

	#region External UI Methods

	private void OnDisable()
	{
		ToggleChatFinished();
	}

	/// <summary>
	/// Only activates or deactivates the parent object; the slide state and the controller's
	/// listening are left unchanged.
	/// </summary>
	public void SetVisible( bool visible )
	{
		chatUIParent.SetActive( visible );
	}

	#endregion
}
