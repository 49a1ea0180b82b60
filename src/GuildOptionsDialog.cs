/*
 * Shows the guild options panel for the local player, enabling only the buttons configured for
 * that player's guild role, and carries out each option. Show caches the guild and the player's
 * member record, and the click handlers read those cached values, so Show must run before any
 * handler. Most options set a list mode and the guild id on the shared guild details panel and
 * then transition to it. Leaving goes through a confirmation popup. A leader of a guild with more
 * than two members is sent to successor selection. Everyone else leaves through a coroutine that
 * notifies chat and sends the request, and on success clears local guild data and refreshes the
 * guild views.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class GuildOptionsDialog : HUDPrefabItem
{
    [System.Serializable]
    public class ButtonLayout
    {
        /// <summary>
        /// Role this layout applies to; GetButtonsForRole returns the first layout whose role
        /// matches.
        /// </summary>
        public GameData.GuildMemberRole memberRole;
        public List<ELNERO_UIButton> buttons;
    }

    public List<ButtonLayout> buttonLayouts;
    public UITable buttonTable;
    
    private GameData.GuildData guild;
    private GameData.GuildMemberData member;

    #region Overrides

    public override void Show()
    {
        base.Show();

        guild = PlayerDataManager.Instance.Guild;
        // The member record found by account id supplies the role that decides which buttons are
        // shown below.
        member = guild.GetMember(PlayerDataManager.Instance.GetAccount().id);

        // Passing true includes inactive buttons, so every button is hidden first and none left
        // from a previous role stays visible.
        ELNERO_UIButton[] buttons = buttonTable.GetComponentsInChildren<ELNERO_UIButton>(true);
        foreach (ELNERO_UIButton b in buttons)
        {
            b.gameObject.SetActive(false);
        }

        List<ELNERO_UIButton> visibleButtons = GetButtonsForRole(member.role);
        for (int i = 0; i < visibleButtons.Count; i++)
        {
            visibleButtons[i].gameObject.SetActive(true);
        }

        // Repositions after the visibility changes so the table layout matches the new set of
        // active buttons.
        buttonTable.Reposition();
    }

    #endregion Overrides

    private List<ELNERO_UIButton> GetButtonsForRole(GameData.GuildMemberRole role)
    {
        for (int i = 0; i < buttonLayouts.Count; i++)
        {
            if (buttonLayouts[i].memberRole == role)
            {
                return buttonLayouts[i].buttons;
            }
        }

        // A role with no layout logs an error and returns an empty list, which leaves every button
        // hidden.
        Debug.LogError(string.Format("no buttons for {0}", role.ToString()));
        return new List<ELNERO_UIButton>();
    }

    #region OnClick Handlers

    // Leader or Co-leader only
    public void ChangeLeaderClicked()
    {
        GuildDetailsDialog dialog = Manager.GetPanel(RealmViewHUDManager.Panels.GuildDetailsDialog) as GuildDetailsDialog;
        if (dialog != null)
        {
            dialog.mode = GuildDetailsView.MemberListMode.CHANGE_LEADER;
            dialog.GuildId = guild.id;
            Manager.Transition(RealmViewHUDManager.Panels.GuildDetailsDialog, RealmViewHUDManager.PanelActions.Show, true);
        }
        else
        {
            Debug.LogError("Couldn't set up and show Guild Details Dialog");
        }
    }

    public void LeaveGuildClicked()
    {
        Singleton<DialogManager>.Instance.ShowDialog(LanguageManager.TryAndGetLocString("guild.options.leaveGuild.popup.title"),
            string.Format(LanguageManager.TryAndGetLocString("guild.options.leaveGuild.popup.text"), guild.name),
            LanguageManager.TryAndGetLocString("guild.options.leaveGuild.popup.stay"),
            null,
            LanguageManager.TryAndGetLocString("guild.options.leaveGuild.popup.leave"),
            ConfirmLeaveGuildClicked);
    }

    private void ConfirmLeaveGuildClicked(object sender, PopUpDialogBox.PopUpDialogEventArgs args)
    {
        // A leader with three or more members picks a successor first. A leader with exactly two
        // members, or any other role, leaves directly.
        if (member.role == GameData.GuildMemberRole.LEADER && guild.GetMemberCount() > 2)
        {
            // transfer leadership and then leave
            var dialog = Manager.GetPanel(RealmViewHUDManager.Panels.GuildDetailsDialog) as GuildDetailsDialog;
            dialog.mode = GuildDetailsView.MemberListMode.SELECT_SUCCESSOR;
            dialog.GuildId = guild.id;
            Manager.Transition(RealmViewHUDManager.Panels.GuildDetailsDialog, RealmViewHUDManager.PanelActions.Show);
        }
        else
        {
            // leave
            StartCoroutine(LeaveGuild());
        }
    }

    private IEnumerator LeaveGuild()
    {
        // The chat room is notified with the player's name before the leave request is sent.
        Singleton<ChatController>.Instance.SendGuildNotification(guild.room, ChatMessage.NotificationType.GUILD_LEAVE,
            PlayerDataManager.Instance.GetAccount().name);
        // The request is disposed when the using block ends, after the success path or the error
        // dialog has finished.
        using (GuildLeaveRequest request = new GuildLeaveRequest(guild.id, member.rId))
        {
            request.SendToServer();

            // Polls once per frame until the request completes; no timeout is applied here.
            while (!request.IsComplete)
            {
                yield return null;
            }
            // A missing response is treated as a failure.
            bool success = request.response != null && request.response.success;           
            if (success)
            {
                // The left event fires before the local guild data is cleared.
                Dispatcher.FireEvent<GuildLeftEventArgs>(this, new GuildLeftEventArgs());

                PlayerDataManager.Instance.ClearGuildData();
                Manager.Transition(RealmViewHUDManager.Panels.GuildOptionsDialog, RealmViewHUDManager.PanelActions.Hide);
                Manager.Transition(RealmViewHUDManager.Panels.GuildDialog, RealmViewHUDManager.PanelActions.Hide);
                // Hiding and then showing the guild dialog reopens it after the guild data has
                // been cleared.
                Manager.Transition(RealmViewHUDManager.Panels.GuildDialog, RealmViewHUDManager.PanelActions.Show);
                RefreshDashboard();
            }
            else
            {
                Debug.LogError("Could not leave guild: " + request.GetErrorMessage());

                var userActionResult = 
                    this.StartCoroutine<bool>(Singleton<ErrorSystemManager>.Instance.ShowAcknowledgementDialog(
                        LanguageManager.TryAndGetLocString("guild.create.fail.title"), 
                        LanguageManager.TryAndGetLocString("guild.update.fail.message"), 
                        LanguageManager.TryAndGetLocString("OK")));
                // Waits until the player acknowledges the error before the coroutine ends and the
                // request is disposed.
                yield return userActionResult.coroutine;
            }
        }
    }

    // Leader or Co-leader only
    public void BootPlayerClicked()
    {
        GuildDetailsDialog dialog = Manager.GetPanel(RealmViewHUDManager.Panels.GuildDetailsDialog) as GuildDetailsDialog;
        if (dialog != null)
        {
            dialog.mode = GuildDetailsView.MemberListMode.BOOT_MEMBER;
            dialog.GuildId = guild.id;
            Manager.Transition(RealmViewHUDManager.Panels.GuildDetailsDialog, RealmViewHUDManager.PanelActions.Show, true);
        }
        else
        {
            Debug.LogError("Couldn't set up and show Guild Details Dialog");
        }
    }

    // Everyone
    public void FacebookInviteClicked()
    {
        GarleVel.Utils.FriendInvite.InviteFriends(this, InviteSentEventArgs.InviteType.Facebook,
            string.Format(Localization.Get("inviteFriends.guildMessage"), guild.name),
            Localization.Get("inviteFriends.title"), 
            ScreenNames.GuildOptionsDialog);
    }

    // Everyone
    public void SendMessageClicked()
    {
        GuildDetailsDialog dialog = Manager.GetPanel(RealmViewHUDManager.Panels.GuildDetailsDialog) as GuildDetailsDialog;
        if (dialog != null)
        {
            dialog.mode = GuildDetailsView.MemberListMode.SEND_MESSAGE;
            dialog.GuildId = guild.id;
            Manager.Transition(RealmViewHUDManager.Panels.GuildDetailsDialog, RealmViewHUDManager.PanelActions.Show, true);
        }
        else
        {
            Debug.LogError("Couldn't set up and show Guild Details Dialog");
        }
    }

    public void RefreshDashboard()
    {
        // Searches under the GUI manager, including inactive objects. If no dashboard is found,
        // nothing is refreshed.
        BuildingSelectedDialog dash = Singleton<GUIManager>.Instance.gameObject.GetComponentInChildren<BuildingSelectedDialog>(true);
        if(dash != null)
        {
            dash.Refresh();
        }
    }

    #endregion OnClick Handlers
}
