using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using GarleVel;
using GarleVel.Utils;

/// <summary>
/// Singleton context menu shared by chat messages, leaderboard rows and guild members; only one
/// target is shown at a time.
/// </summary>
public class ContextMenuDisplay : Singleton<ContextMenuDisplay>
{
    private const int PADDING = 40;

    /// <summary>
    /// Showing and Hiding last while the scale tween runs; OnTweenFinished moves them on to Visible
    /// or Hidden.
    /// </summary>
    public enum MenuState
    {
        Hidden,
        Showing,
        Hiding,
        Visible,
    }

    public enum Context
    {
        Chat,
        Leaderboard,
        Guild,
    }

    private class ContextualData
    {
        public string playerId;
        public string realmId;
        public string playerName;
        public string guildName;
        public string chatMessageId;
    }

    public ELNERO_UIButton viewButton;
    public UIPopupList reportPopup;
    public UISprite reportSprite;
    public ELNERO_UIButton inviteButton;
    public UISprite guildCrestSprite;
    public UISprite background;
    public UITable buttonTable;
    public TweenScale tween;

    private GameObject target;
    private MenuState menuState = MenuState.Hidden;
    private Context context;
    private ContextualData contextualData;

    /// <summary>
    /// The first ReportMessage call only sets this flag and sends nothing, so a report needs a
    /// second call.
    /// </summary>
    private bool reportInitialized;
    private bool wasReportPopupOpen;
    /// <summary>
    /// Message ids reported with a success response; UserCanReport refuses them for the rest of
    /// this component's life.
    /// </summary>
    private HashSet<string> reportedMessageIds = new HashSet<string>();

    private const string REPORT_SUCCESS_TITLE_KEY = "chat.report.success.title";
    private const string REPORT_FAILED_TITLE_KEY = "chat.report.failed.title";
    private const string REPORT_SUCCESS_MESSAGE_KEY = "chat.report.success.message";
    private const string REPORT_FAILED_MESSAGE_KEY = "chat.report.failed.message";

    private ELNERO_UIButton.UIButtonStyle _buttonStyle;

    /// <summary>
    /// Looked up lazily and cached; while the lookup returns null it is retried on every call.
    /// </summary>
    private ELNERO_UIButton.UIButtonStyle GetButtonStyle()
    {
        if (_buttonStyle == null)
        {
            _buttonStyle = LabelTextStyles.Instance.GetButtonStyle("button.orange");
        }
        return _buttonStyle;
    }

    // Use the same colors for the popup as the regular button style
    private Color reportButtonActiveColor
    {
        get
        {
            ELNERO_UIButton.UIButtonStyle style = GetButtonStyle();
            // Falls back to red and white when the orange button style cannot be found.
            return style == null ? Color.red : style.normalColor;
        }
    }

    private Color reportButtonInactiveColor
    {
        get
        {
            ELNERO_UIButton.UIButtonStyle style = GetButtonStyle();
            return style == null ? Color.white : style.disabledColor;
        }
    }

    private void Start()
    {
        EventDelegate.Set(tween.onFinished, OnTweenFinished);
        buttonTable.onReposition = ResizeMenu;

        // Assume we're showing chat, we have to call it manually here
        // because UI elements are initialized in the same tick as
        // `Hide` is (potentially but not necessarily) called.
        RefreshButtonContext();
        // contextualData is still null here, so this call changes no button state.
        SetButtonState(true);
    }

    /// <summary>
    /// Follows the target each frame and hides the menu once the target scrolls out of its panel.
    /// </summary>
    private void Update()
    {
        // Listen to changes in the target's position and move the context menu along accordingly.
        if (target != null && menuState != MenuState.Hidden)
        {
            if (IsTargetVisible())
            {
                MoveToTarget();
            }
            else
            {
                Hide();
            }
        }

        // Disable clicking on the buttons when the popup is showing to avoid
        // weird interactions (needed this on mobile)
        if (reportPopup != null && (reportPopup.isOpen != wasReportPopupOpen))
        {
            SetButtonState(!reportPopup.isOpen);
            wasReportPopupOpen = reportPopup.isOpen;
        }
    }

    /// <summary>
    /// Show the context menu relative to a given gameobject.
    /// The parent for the context menu is calculated based on the target,
    /// as is its relative position. Here we just need to provide the
    /// necessary data.
    /// </summary>
    public void ShowOnChatMessage(GameObject target, ChatMessage msgData)
    {
        ContextualData contextualData = new ContextualData();
        contextualData.realmId = msgData.realmId;
        contextualData.playerName = msgData.senderName;
        contextualData.playerId = msgData.senderId;
        contextualData.guildName = msgData.guildName;
        contextualData.chatMessageId = msgData.id;

        ShowOnTarget(target, Context.Chat, contextualData);
    }

    public void ShowOnLeaderboard(GameObject target, GameData.LeaderboardEntry lbData)
    {
        ContextualData contextualData = new ContextualData();
        contextualData.realmId = lbData.realmId;
        contextualData.playerName = lbData.playerName;
        contextualData.playerId = lbData.playerId;
        contextualData.guildName = lbData.guildName;

        ShowOnTarget(target, Context.Leaderboard, contextualData);
    }

    public void ShowOnLeaderboard(GameObject target, GameData.BattlegroundsLeaderboardEntry lbData)
    {
        ContextualData contextualData = new ContextualData();
        contextualData.realmId = lbData.realmId;
        contextualData.playerName = lbData.playerName;
        contextualData.playerId = lbData.playerId;
        contextualData.guildName = lbData.guildName;

        ShowOnTarget(target, Context.Leaderboard, contextualData);
    }

    public void ShowOnLeaderboard(GameObject target, GameData.BattlegroundsEventLeaderboardEntry lbData)
    {
        ContextualData contextualData = new ContextualData();
        contextualData.realmId = lbData.realmId;
        contextualData.playerName = lbData.playerName;
        contextualData.playerId = lbData.playerId;
        contextualData.guildName = lbData.guildName;

        ShowOnTarget(target, Context.Leaderboard, contextualData);
    }

    public void ShowOnGuildMember(GameObject target, GameData.GuildMemberData memberData)
    {
        ContextualData contextualData = new ContextualData();
        contextualData.realmId = memberData.rId;
        contextualData.playerName = memberData.name;
        contextualData.playerId = memberData.pId;

        ShowOnTarget(target, Context.Guild, contextualData);
    }

    /// <summary>
    /// Try to show the context menu if it's currently hidden.
    /// </summary>
    private void ShowOnTarget(GameObject target, Context context, ContextualData contextualData)
    {
        // Can't do anything while we're animating or if the target is not visible.
        if (menuState == MenuState.Showing || menuState == MenuState.Hiding || !IsVisible(target))
        {
            return;
        }

        // If the target is invalid, or we are already on this target, hide the menu.
        if (target == null || contextualData == null || this.target == target)
        {
            Hide();
            return;
        }

        this.target = target;
        this.context = context;
        this.contextualData = contextualData;

        // Attach the context menu to the target and animate it.
        menuState = MenuState.Showing;
        // The object has to be active before the tween and the buttons can be updated.
        gameObject.SetActive(true);
        RefreshButtonContext();
        SetButtonState(true);
        MoveToTarget();
        // Each show starts at the first keyframe after PlayForward, so Hide always reverses the
        // full animation.
        tween.PlayForward();
        // Always reset the tween so it can go backwards from the beginning.
        tween.ResetToBeginning();
        tween.enabled = true;
    }

    /// <summary>
    /// Play the hide animation of the context menu.
    /// </summary>
    public void Hide()
    {
        // Hide is safe to call repeatedly; only the first call while Showing or Visible starts the
        // reverse tween.
        if (menuState == MenuState.Hiding || menuState == MenuState.Hidden)
        {
            return;
        }

        menuState = MenuState.Hiding;
        tween.PlayReverse();
    }

    /// <summary>
    /// Only a reverse tween that finishes clears the target and deactivates the menu.
    /// </summary>
    private void OnTweenFinished()
    {
        switch (menuState)
        {
            case MenuState.Showing:
                menuState = MenuState.Visible;
                break;
            case MenuState.Hiding:
                menuState = MenuState.Hidden;
                target = null;
                contextualData = null;
                gameObject.SetActive(false);
                break;
        }
    }

    private bool IsTargetVisible()
    {
        return IsVisible(target);
    }

    /// <summary>
    /// Counts as visible only when corners 0 and 1 of the widget both lie inside its panel's clip
    /// area. It assumes the target carries a UIWidget.
    /// </summary>
    private bool IsVisible(GameObject target)
    {
        if (target != null && target.activeInHierarchy)
        {
            UIWidget widget = target.GetComponent<UIWidget>();
            UIPanel panel = widget.panel;
            Vector3[] corners = widget.worldCorners;

            return (panel != null && panel.IsVisible(corners[0]) && panel.IsVisible(corners[1]));
        }

        return false;
    }

    /// <summary>
    /// Resize the context menu background to match the button table absolute size.
    /// </summary>
    [ContextMenu("Resize Menu")]
    public void ResizeMenu()
    {
        // Always hide the popup since we don't use it here
        Transform popup = buttonTable.transform.FindChild("Drop-down List");
        if (popup != null)
        {
            popup.gameObject.SetActive(false);
        }

        // The Bounds here are world space just because that's how NGUI wants them, when we resize the background we fix that
        Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(buttonTable.transform, false);
        float x, y, maxX, maxY, width, height;
        x = bounds.min.x;
        y = bounds.min.y;
        maxX = bounds.max.x;
        maxY = bounds.max.y;
        width = maxX - x;
        height = maxY - y;

        // Sprite type will change, dependant on overall Y size.
        if (height < background.mainTexture.height)
        {
            background.type = UISprite.Type.Simple;
        }
        else
        {
            background.type = UISprite.Type.Advanced;
        }

        // Need to SetRect() BEFORE setting any other dimensions as it utilizes bottomLeft/topRight for that.
        background.SetRect(x, y, width + PADDING, height + PADDING);
        background.transform.localPosition = Vector3.zero;
        // Centres the table on the background, whose position is reset to zero, by shifting it by
        // half its size.
        buttonTable.transform.localPosition = new Vector3(-width / 2, height / 2, 0f);
    }

    /// <summary>
    /// Place the context menu directly on top of the target.
    /// </summary>
    private void MoveToTarget()
    {
        if (target != null)
        {
            Vector3 position = target.transform.position;
            Vector3 myPosition = transform.position;

            // We don't change the Z coordinate not to interfere with other dialogs
            myPosition.y = position.y;
            myPosition.x = position.x;

            transform.position = myPosition;
        }
    }

    /// <summary>
    /// Refresh the context menu's display based on the context.
    /// </summary>
    private void RefreshButtonContext()
    {
        viewButton.gameObject.SetActive(true);
        reportPopup.gameObject.SetActive(context == Context.Chat);
        inviteButton.gameObject.SetActive((context != Context.Guild) && PlayerDataManager.Instance.IsInGuild() && !TargetIsInGuild());
        buttonTable.repositionNow = true;
    }

    /// <summary>
    /// Configure the status of buttons, if you want to prevent a button from being pressed,
    /// this it the best way.
    /// Use of isEnabled is able to reveal or hide the button's script
    /// </summary>
    /// <param name="state"></param>
    private void SetButtonState(bool state)
    {
        if (contextualData != null)
        {
            // Viewing is blocked for an empty realm id and for the player's own active realm.
            viewButton.isEnabled = state && !String.IsNullOrEmpty(contextualData.realmId) && contextualData.realmId != PlayerDataManager.Instance.GetActiveRealm().id;
            reportPopup.enabled = state && UserCanReport();
            reportSprite.color = reportPopup.enabled ? reportButtonActiveColor : reportButtonInactiveColor;
            inviteButton.isEnabled = state && PlayerDataManager.Instance.CanSendGuildInvitation() && !TargetIsCurrentPlayer() && !TargetIsInGuild()
                                           && !GuildInvite.invitedRealms.Contains(contextualData.realmId);

            GameData.GuildData currentGuild = PlayerDataManager.Instance.Guild;
            if (currentGuild != null)
            {
                guildCrestSprite.color = Color.white;
                guildCrestSprite.spriteName = currentGuild.icon;
            }
            else
            {
                guildCrestSprite.color = ChatUIController.disabledGuildColor;
            }
        }
    }

    public bool UserCanReport()
    {
        ChatController ctrl = Singleton<ChatController>.Instance;
        // Callers must make sure contextualData is set, because it is read here without a null
        // check.
        bool ret = (ctrl != null && ctrl.listening && !ctrl.banned && target != null && !reportedMessageIds.Contains(contextualData.chatMessageId));

        return ret;
    }


    public bool TargetIsCurrentPlayer()
    {
        return (contextualData != null && contextualData.playerId == PlayerDataManager.Instance.GetAccount().id);
    }

    public bool TargetIsInGuild()
    {
        return (contextualData != null && !String.IsNullOrEmpty(contextualData.guildName));
    }

    public void ViewRealmClicked()
    {
        Matchmaking.ViewNPCRealm(contextualData.realmId, contextualData.playerName, false /*hardlyEver*/, this);
    }

    public void InviteClicked()
    {
        // Assumes the player has a guild, which SetButtonState requires before enabling the invite
        // button.
        StartCoroutine(GuildInvite.DoSendInvite(PlayerDataManager.Instance.Guild.id, contextualData.playerId, contextualData.realmId, inviteButton));
    }

    public void ReportMessage()
    {
        if (reportInitialized)
        {
            // Disable all buttons while we're trying to report the message to avoid multiple reports
            // Also prevents the user from clicking other UI while our popup is open.
            SetButtonState(false);
            StartCoroutine(ReportMessageAsync());
        }
        else
        {
            reportInitialized = true;
        }
    }

    private IEnumerator ReportMessageAsync()
    {
        if (target != null && UserCanReport())
        {
            ChatController controller = Singleton<ChatController>.Instance;
            string reason = string.Empty;
            if (UIPopupList.current != null)
            {
                reason = UIPopupList.current.isLocalized ? Localization.Get(UIPopupList.current.value) : UIPopupList.current.value;
            }
            // The event is fired before sending, so listeners hear about the report whatever the
            // server replies.
            using (ChatReportRequest report = new ChatReportRequest(controller.room, contextualData.chatMessageId, reason))
            {
                Dispatcher.FireEvent(controller, new ChatMessageReportedEventArgs(controller.room, reason));

                report.SendToServer();

                // Polls once per frame until the request completes; there is no timeout.
                while (!report.IsComplete)
                {
                    yield return null;
                }

                bool failed = report.response == null || !report.response.success;

                if (failed)
                {
                    Debug.LogError("chat report failed: " + report.GetErrorMessage());
                }
                else
                {
                    Debug.Log("Chat report response: " + report.GetErrorMessage());
                    // Only successful reports are remembered, so a failed one can be sent again.
                    reportedMessageIds.Add(contextualData.chatMessageId);
                }

                Coroutine<PopUpDialogBox.Button> userMessage = this.StartCoroutine<PopUpDialogBox.Button>(Singleton<DialogManager>.Instance.WaitForDialog(
                                                                              failed ? ContextMenuDisplay.REPORT_FAILED_TITLE_KEY : ContextMenuDisplay.REPORT_SUCCESS_TITLE_KEY,
                                                                              failed ? ContextMenuDisplay.REPORT_FAILED_MESSAGE_KEY : ContextMenuDisplay.REPORT_SUCCESS_MESSAGE_KEY,
                                                                              "OK",
                                                                              true));
                yield return userMessage.coroutine;
            }
        }
        // Runs on every path, including when nothing was sent, so the buttons never stay disabled.
        SetButtonState(true);
    }
}
