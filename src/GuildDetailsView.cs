/*
 * Shows one guild's details and member cards, filled from a server lookup that runs as a coroutine
 * on the owning HUD item. Setup must run first, because Show starts that coroutine on the owner.
 * The mode chosen in Show decides which header appears, which member cards are visible and whether
 * the join button and member buttons are set up. The member action handlers reopen the owner's
 * GuildDetailsDialog in another mode for the same guild. The leave flow clears the player's guild
 * data and rebuilds the guild panels.
 */
using GameData;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GuildDetailsView : ELNERO_MonoBehaviour
{
    /// <summary>
    /// DEFAULT shows guild info and the join or member buttons. BOOT_MEMBER, SEND_MESSAGE and
    /// CHANGE_LEADER share the select-member header. SELECT_SUCCESSOR and DONATE have their own
    /// headers.
    /// </summary>
    public enum MemberListMode
    {
        DEFAULT,
        BOOT_MEMBER,
        SELECT_SUCCESSOR,
        PROMOTE_MEMBER,
        SEND_MESSAGE,
        CHANGE_LEADER,
        DONATE
    }

    [System.Serializable]
    public class MemberButtons
    {
        public GameObject container;
        public ELNERO_UIButton leaveGuildButton;
        public ELNERO_UIButton changeLeaderButton;
        public ELNERO_UIButton bootMemberButton;
        public ELNERO_UIButton sendMessageButton;

        public void SetVisible(bool visible)
        {
            container.SetActive(visible);
        }

        /// <summary>
        /// Every role sees the leave and send-message buttons. Only a leader sees the boot and
        /// change-leader buttons.
        /// </summary>
        public void SetRole(GuildMemberRole role)
        {
            leaveGuildButton.gameObject.SetActive(true);          
            sendMessageButton.gameObject.SetActive(true);
            bootMemberButton.gameObject.SetActive(role == GuildMemberRole.LEADER);
            changeLeaderButton.gameObject.SetActive(role == GuildMemberRole.LEADER);
        }
    }

    public MemberListMode mode;
    public GUIGuildMemberCard memberCardPrototype;
    public UITable memberCardTable;
    public UIScrollView memberCardScroller;
    public ELNERO_UILabel guildNameLabel;
    public ELNERO_UILabel guildSloganLabel;
    public UISprite guildCrestSprite;
    public List<ELNERO_UILabel> statValueLabels;
    public ELNERO_UIButton joinRequestButton;
    public ELNERO_UILabel joinRequestButtonLabel;
    public MemberButtons memberButtons;
    public GameObject loadingAnim;

    public GameObject guildInfoGo;
    public GameObject abandonPostGo;
    public GameObject selectMemberHeaderGo;
    public GameObject donateHeaderGo;
    public GameObject noResultsHeaderGo;
    public ELNERO_UILabel noResultsLabel;

    private HUDPrefabItem owner;
    private GameData.GuildData guild;
    private bool hasOutstandingJoinRequest;

    public HUDPrefabItem Owner
    {
        get
        {
            return owner;
        }
    }
    
    /// <summary>
    /// Anchors this view's widget to the container and sets the member scroller's panel depth one
    /// above the owner's nearest panel, so owner depth 5 gives the scroller depth 6 and the cards
    /// draw over the dialog.
    /// </summary>
    public void Setup(HUDPrefabItem owner, Transform container)
    {
        this.owner = owner;

        UIWidget panel = GetComponent<UIWidget>();
        if (panel != null)
        {
            panel.SetAnchor(container);
        }

        UIPanel myPanel = NGUITools.FindInParents<UIPanel>(owner.transform);

        //Panels parented to this one (direct or indirect) will have their depths offset by this amout
        if (myPanel != null)
        {
            UIPanel panelScroll = memberCardScroller.GetComponent<UIPanel>();
            panelScroll.depth = myPanel.depth + 1;
        }
    }
    
    /// <summary>
    /// Clears the shown guild and mode, hides every section and shows the loading animation, so
    /// nothing from an earlier guild stays visible while the next lookup runs.
    /// </summary>
    public void Reset()
    {
        guild = null;
        mode = MemberListMode.DEFAULT;

        guildInfoGo.SetActive(false);
        abandonPostGo.SetActive(false);
        selectMemberHeaderGo.SetActive(false);        
        donateHeaderGo.SetActive(false);
        noResultsHeaderGo.SetActive(false);

        memberCardScroller.gameObject.SetActive(false);
        loadingAnim.SetActive(true);        
        joinRequestButton.gameObject.SetActive(false);

        memberButtons.SetVisible(false);
    }

    public void Show(string guildId, MemberListMode mode = MemberListMode.DEFAULT)
    {
        Reset();
        // The mode is set after Reset because Reset puts it back to DEFAULT.
        this.mode = mode;

        // The coroutine runs on the owner, so owner must already be set by Setup.
        owner.StartCoroutine(DoGuildLookup(guildId));
    }
    
    private IEnumerator DoGuildLookup(string guildId)
    {
        using (GuildLookupRequest request = new GuildLookupRequest(guildId))
        {
            request.SendToServer();
            // Polls once per frame until the request finishes.
            while (!request.IsComplete)
            {
                yield return null;
            }
            bool success = (request.response != null && request.response.success);

            if (success)
            {
                loadingAnim.SetActive(false);
                memberCardScroller.gameObject.SetActive(true);

                // The player's own guild data is checked first, because this lookup may reveal
                // that the player was removed from this guild.
                TryRefreshPlayerGuild(request.response.guildData);

                // Stored before SetGuildData, because SetDefaultMode reads it to choose the join
                // button text.
                hasOutstandingJoinRequest = request.response.hasOutstandingJoinRequest;
                SetGuildData(request.response.guildData);
            }
            else
            {
                Debug.LogError("Could not get guild: " + request.GetErrorMessage());
                // On failure the loading animation stays visible, and the coroutine waits until
                // the player acknowledges the error dialog.
                Coroutine<bool> userActionResult = this.StartCoroutine<bool>(Singleton<ErrorSystemManager>.Instance.ShowAcknowledgementDialog(
                        LanguageManager.TryAndGetLocString("guild.fail.title"), LanguageManager.TryAndGetLocString("guild.fail.message"), LanguageManager.TryAndGetLocString("OK"), true));
                yield return userActionResult.coroutine; ;
            }
        }
    }

    /// <summary>
    /// Determine if we just got booted out of our guild, and clear the guild data if so
    /// </summary>
    private void TryRefreshPlayerGuild(GuildData guild)
    {
        // Nothing to compare against
        if (guild == null || PlayerDataManager.Instance.Guild == null)
        {
            return;
        }
        // same guild, so see if the player still exists in the guild member's
        if (guild.id == PlayerDataManager.Instance.Guild.id)
        {
            // Looks the player up by account id in the freshly fetched member list. Null means the
            // player is no longer listed.
            if (guild.GetMember(PlayerDataManager.Instance.GetAccount().id) == null)
            {
                // We were booted from the guild
                PlayerDataManager.Instance.ClearGuildData();
                // Resets the owner's HUD panels and refreshes the dashboard so nothing still shows
                // the old membership.
                owner.Manager.ResetPanels();
                RefreshDashboard();
                Singleton<DialogManager>.Instance.ShowDialog("guild.details", "guild.fail.title", "OK");
            }
            else
            {
                // We were promoted or something, update guild data
                PlayerDataManager.Instance.UpdateGuild(guild);
            }
        }
    }

    /// <summary>
    /// A null guild stops here, leaving the scroller shown but with no cards. Each handled mode
    /// ends in DisplayCards, and PROMOTE_MEMBER reaches the error log instead.
    /// </summary>
    private void SetGuildData(GuildData guild)
    {
        this.guild = guild;

        if (guild == null)
        {
            return;
        }

        switch (mode)
        {            
            case MemberListMode.DEFAULT:
                SetDefaultMode();
                break;

            case MemberListMode.SELECT_SUCCESSOR:
                SetSelectSuccessorMode();
                break;

            case MemberListMode.BOOT_MEMBER:
            case MemberListMode.SEND_MESSAGE:
            case MemberListMode.CHANGE_LEADER:
                SetDefaultSelectMemberMode();
                break;

            case MemberListMode.DONATE:
                SetDonateMode();
                break;

            default:
                Debug.LogError(string.Format("GuildDetailsView: MemberListMode {0} not implemented", mode.ToString()));
                break;
        }
    }

    private void SetDefaultMode()
    {
        guildInfoGo.SetActive(true);
        guildNameLabel.text = guild.name;
        guildSloganLabel.text = guild.slogan;
        guildCrestSprite.spriteName = guild.icon;
        // The stat labels are filled by index in this order: faction, points, battles won, member
        // count and highest member points, so the list needs at least five labels.
        statValueLabels[0].text = LanguageManager.GetFactionString(guild.faction);
        statValueLabels[1].text = GarleVel.Utils.Text.FormatInteger(guild.GetPoints(), " ");
        statValueLabels[2].text = GarleVel.Utils.Text.FormatInteger(guild.GetBattlesWon(), " ");
        statValueLabels[3].text = GarleVel.Utils.Text.FormatInteger(guild.GetMemberCount(), " ");
        statValueLabels[4].text = GarleVel.Utils.Text.FormatInteger(guild.GetHighestMemberPoints(), " ");

        bool playerInGuild = PlayerDataManager.Instance.IsInGuild();

        // The join button is shown only to a player who is in no guild. The branches below still
        // set its label and enabled state either way.
        joinRequestButton.gameObject.SetActive(!playerInGuild);
        // Member buttons appear only when viewing the player's own guild inside a GuildDialog
        // owner. In that case no join label is set.
        if (playerInGuild &&
            guild.id == PlayerDataManager.Instance.Guild.id &&
            owner != null && owner is GuildDialog)
        {
            memberButtons.SetVisible(true);
            memberButtons.SetRole(guild.GetMember(PlayerDataManager.Instance.GetAccount().id).role);
        }

        else if (guild.faction != PlayerDataManager.Instance.GetActiveRealm().faction)
        {
            joinRequestButtonLabel.text = string.Format(Localization.Get("guild.factionOnly"), LanguageManager.GetFactionString(guild.faction));
            joinRequestButton.isEnabled = false;
        }
        else if (!guild.MeetsRequirements(PlayerDataManager.Instance.GetActiveRealm()))
        {
            joinRequestButtonLabel.text = guild.GetLocalizedRequirement();
            joinRequestButton.isEnabled = false;
        }
        else if (hasOutstandingJoinRequest)
        {
            joinRequestButtonLabel.text = Localization.Get("guild.requestSent");
            joinRequestButton.isEnabled = false;
        }
        else if (guild.IsFull())
        {
            joinRequestButtonLabel.text = Localization.Get("guild.full");
            joinRequestButton.isEnabled = false;
        }
        else if (guild.joinRule == GuildJoinRule.ALL_WELCOME)
        {
            joinRequestButtonLabel.text = Localization.Get("guild.requestJoin");
            joinRequestButton.isEnabled = true;
        }
        else // any other join rule: show it and keep the button disabled
        {
            joinRequestButtonLabel.text = LanguageManager.TryAndGetString(guild.joinRule, Localization.Get("guild.requestJoin"));
            joinRequestButton.isEnabled = false;
        }
        DisplayCards();
    }


    private void SetSelectSuccessorMode()
    {
        abandonPostGo.SetActive(true);
        DisplayCards();
    }

    private void SetDefaultSelectMemberMode()
    {
        selectMemberHeaderGo.SetActive(true);

        DisplayCards();
    }

    private void SetDonateMode()
    {
        donateHeaderGo.SetActive(true);

        DisplayCards();
    }

    private void ResetCards()
    {
        // Passing true includes inactive cards, so every pooled card is reset and hidden,
        // including ones hidden in an earlier pass.
        GUIGuildMemberCard[] allCards = memberCardTable.GetComponentsInChildren<GUIGuildMemberCard>(true);
        for (int i = 0; i < allCards.Length; ++i)
        {
            allCards[i].Reset();
            allCards[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Reuses the pooled cards under the table and creates new ones only when there are more
    /// members than cards. With 3 members and 2 pooled cards, one card is instantiated. Surplus
    /// pooled cards stay hidden from ResetCards.
    /// </summary>
    public void DisplayCards()
    {
        ResetCards();

        if (guild.members == null)
        {
            return;
        }

        ELNERO_List<GUIGuildMemberCard> allCards = new ELNERO_List<GUIGuildMemberCard>();
        allCards.AddRange(memberCardTable.GetComponentsInChildren<GUIGuildMemberCard>(true));

        int idx = 0;
        for (int i = 0; i < guild.members.Count; ++i)
        {
            if (i >= allCards.Count)
            {
                GUIGuildMemberCard card = (GUIGuildMemberCard)Instantiate(memberCardPrototype);
                card.transform.parent = memberCardTable.transform;
                card.transform.LocalPRSReset();
                allCards.Add(card);
            }
            
            allCards[i].Setup(guild.members[i], mode, this);

            // Outside DEFAULT, the player's own card follows the Tweakables setting. This branch
            // is checked before the donate check, so in DONATE mode the own card also follows the
            // setting rather than the donation capacity.
            if (mode != MemberListMode.DEFAULT && guild.members[i].pId == PlayerDataManager.Instance.GetAccount().id)
            {
                allCards[i].gameObject.SetActive(Singleton<Tweakables>.Instance.Social.includeSelfInGuildMemberLists);
            }
            else if (mode == MemberListMode.DONATE)
            {
                // In donate mode a member is shown only if it has donation data that is not full.
                allCards[i].gameObject.SetActive(guild.members[i].ghd != null && !guild.members[i].ghd.IsFull());
            }
            else
            {
                allCards[i].gameObject.SetActive(true);
            }

            // idx counts visible cards. It drives the no-results header, which uses different text
            // in donate mode.
            if (allCards[i].gameObject.activeSelf)
            {
                idx++;
            }
        }

        if (idx == 0)
        {
            noResultsHeaderGo.SetActive(true);
            noResultsLabel.text = (mode != MemberListMode.DONATE) ? Localization.Get("guild.memberlist.noresults") : Localization.Get("guild.memberlist.noresults.donate");
        }
        
        // Lays the table out again after the visibility changes, then resets the scroll position.
        memberCardTable.Reposition();
        memberCardScroller.ResetPosition();
    }

    public void JoinRequestClicked()
    {
        StartCoroutine(DoJoinRequest());
    }

    /// <summary>
    /// Disables the button while the request is pending. On success, or on the tolerated error
    /// code, it stays disabled with the request-sent label. Any other failure restores the label,
    /// re-enables the button and shows the user error message.
    /// </summary>
    private IEnumerator DoJoinRequest()
    {
        joinRequestButton.isEnabled = false;
        using (GuildRequestToJoinRequest request = new GuildRequestToJoinRequest(guild.id))
        {
            request.SendToServer();
            while (!request.IsComplete)
            {
                yield return null;
            }
            bool success = (request.response != null && request.response.success);

            // Or we're already spammed them with a request (server gives an error, but this is ok)
            if (success || (request.error != null && request.error.errorCode == 907))
            {
                joinRequestButtonLabel.text = Localization.Get("guild.requestSent");
            }
            else
            {
                Debug.LogError("Could not join guild: " + request.GetErrorMessage());
                joinRequestButtonLabel.text = Localization.Get("guild.requestJoin");
                joinRequestButton.isEnabled = true;
                Singleton<DialogManager>.Instance.ShowDialog("guild.requestJoin", request.GetUserErrorMessage(), "OK");
            }
        }
    }

    public void AbandonPostClicked()
    {
        LeaveGuild();
    }

    /// <summary>
    /// newLeaderId stays null when no successor is named.
    /// </summary>
    public void LeaveGuild(string newLeaderId = null)
    {
        StartCoroutine(DoLeaveGuild(newLeaderId));
    }

    private IEnumerator DoLeaveGuild(string newLeaderId = null)
    {
        // The chat notification goes out before the server request, whatever the request's
        // outcome.
        Singleton<ChatController>.Instance.SendGuildNotification(guild.room, ChatMessage.NotificationType.GUILD_LEAVE, PlayerDataManager.Instance.GetAccount().name);

        using (GuildLeaveRequest request = new GuildLeaveRequest(guild.id, PlayerDataManager.Instance.GetActiveRealm().id, newLeaderId))
        {
            request.SendToServer();
            while (!request.IsComplete)
            {
                yield return null;
            }

            bool success = (request.response != null && request.response.success);
            if (success)
            {
                // Fire event so the chat box can react accordingly
                Dispatcher.FireEvent(this, new GuildLeftEventArgs());
                PlayerDataManager.Instance.ClearGuildData();
                // Hides the details and options dialogs. GuildDialog is hidden and then shown
                // again so it rebuilds for a player with no guild.
                owner.Manager.Transition(RealmViewHUDManager.Panels.GuildDetailsDialog, RealmViewHUDManager.PanelActions.Hide);
                owner.Manager.Transition(RealmViewHUDManager.Panels.GuildOptionsDialog, RealmViewHUDManager.PanelActions.Hide);
                owner.Manager.Transition(RealmViewHUDManager.Panels.GuildDialog, RealmViewHUDManager.PanelActions.Hide); //refresh our panel
                owner.Manager.Transition(RealmViewHUDManager.Panels.GuildDialog, RealmViewHUDManager.PanelActions.Show);

                RefreshDashboard();
            }
            else
            {
                Debug.LogError("Could not leave guild: " + request.GetErrorMessage());
                Coroutine<bool> userActionResult = this.StartCoroutine<bool>(Singleton<ErrorSystemManager>.Instance.ShowAcknowledgementDialog(
                        LanguageManager.TryAndGetLocString("guild.create.fail.title"), LanguageManager.TryAndGetLocString("guild.update.fail.message"), LanguageManager.TryAndGetLocString("OK"), true));
                yield return userActionResult.coroutine; ;
            }
        }
    }

    public void RefreshDashboard()
    {
        // Passing true finds the building dialog even when it is inactive.
        BuildingSelectedDialog bld = Singleton<GUIManager>.Instance.gameObject.GetComponentInChildren<BuildingSelectedDialog>(true);
        if (bld != null)
        {
            bld.Refresh();
        }
    }
    
    /// <summary>
    /// Sets mode and GuildId on the dialog before the transition, because the dialog's Show reads
    /// both to open this guild's member list in send-message mode.
    /// </summary>
    public void SendMessageClicked()
    {
        Singleton<ContextMenuDisplay>.Instance.Hide();
        GuildDetailsDialog dialog = owner.Manager.GetPanel(RealmViewHUDManager.Panels.GuildDetailsDialog) as GuildDetailsDialog;
        if (dialog != null)
        {
            dialog.mode = MemberListMode.SEND_MESSAGE;
            dialog.GuildId = guild.id;
            owner.Manager.Transition(RealmViewHUDManager.Panels.GuildDetailsDialog, RealmViewHUDManager.PanelActions.Show, true);
       }
       else 
       {
            Debug.LogError("Couldn't set up and show Guild Details Dialog");
       }
    }

    public void LeaveGuildClicked()
    {
        Singleton<ContextMenuDisplay>.Instance.Hide();

        // The confirmation dialog's stay button has no callback. Only the leave button calls
        // ConfirmLeaveGuildClicked.
        if (!PlayerDataManager.Instance.IsInGuild())
        {
            Debug.Log("Player not in guild"); ;
            return;
        }

        // Add a warning
        Singleton<DialogManager>.Instance.ShowDialog(
            LanguageManager.TryAndGetLocString("guild.options.leaveGuild.popup.title"),
            string.Format(LanguageManager.TryAndGetLocString("guild.options.leaveGuild.popup.text"), guild.name),
            LanguageManager.TryAndGetLocString("guild.options.leaveGuild.popup.stay"), 
            null,
            LanguageManager.TryAndGetLocString("guild.options.leaveGuild.popup.leave"),
            ConfirmLeaveGuildClicked,
            null,
            null,
            false);
    }

    private void ConfirmLeaveGuildClicked(object sender, PopUpDialogBox.PopUpDialogEventArgs args)
    {
        GuildMemberData currentMember = PlayerDataManager.Instance.Guild.GetMember(PlayerDataManager.Instance.GetAccount().id);
        if (currentMember == null)
        {
            Debug.Log("Could not get member data");
            return;
        }

        // The role comes from the player's stored guild, but the member count comes from the
        // displayed guild. A leader of a 3-member guild is sent to pick a successor, while a
        // leader of a 2-member guild leaves directly.
        if (currentMember.role == GuildMemberRole.LEADER && guild.GetMemberCount() > 2)
        {
            GuildDetailsDialog dialog = owner.Manager.GetPanel(RealmViewHUDManager.Panels.GuildDetailsDialog) as GuildDetailsDialog;
            dialog.mode = MemberListMode.SELECT_SUCCESSOR;
            dialog.GuildId = guild.id;
            owner.Manager.Transition(RealmViewHUDManager.Panels.GuildDetailsDialog, RealmViewHUDManager.PanelActions.Show);
        }
        else
        {
            LeaveGuild(); // No new leader is picked here.
        }
    }

    public void ChangeLeaderClicked()
    {
        Singleton<ContextMenuDisplay>.Instance.Hide();
        // Same pattern as SendMessageClicked, opening the member list in change-leader mode.
        GuildDetailsDialog dialog = owner.Manager.GetPanel(RealmViewHUDManager.Panels.GuildDetailsDialog) as GuildDetailsDialog;
        if (dialog != null)
        {
            dialog.mode = MemberListMode.CHANGE_LEADER;
            dialog.GuildId = guild.id;
            owner.Manager.Transition(RealmViewHUDManager.Panels.GuildDetailsDialog, RealmViewHUDManager.PanelActions.Show, true);
        }
        else
        {
            Debug.LogError("Couldn't set up and show Guild Details Dialog");
        }
    }

    public void BootPlayerClicked()
    {
        Singleton<ContextMenuDisplay>.Instance.Hide();
        // Same pattern again, opening the member list in boot-member mode.
        GuildDetailsDialog dialog = owner.Manager.GetPanel(RealmViewHUDManager.Panels.GuildDetailsDialog) as GuildDetailsDialog;
        if (dialog != null)
        {
            dialog.mode = MemberListMode.BOOT_MEMBER;
            dialog.GuildId = guild.id;
            owner.Manager.Transition(RealmViewHUDManager.Panels.GuildDetailsDialog, RealmViewHUDManager.PanelActions.Show, true);
        }
        else
        {
            Debug.LogError("Couldn't set up and show Guild Details Dialog");
        }
    }
}
