/*
 * Runs a two-tab guild panel. One tab lists the guild hall's units as cards that the player can
 * remove; the other embeds a guild details view in donate mode. Removals are only queued locally:
 * each confirmed click lowers the displayed storage and card count. The whole queue goes to the
 * server in one request when the panel hides or the donate tab opens. The processingUnitRemoval
 * flag links the two sides, because building the unit list waits for it to clear so the cards come
 * from hall data that already reflects the removal. The request button still accepts clicks while
 * disabled, so it can tell the player why requesting is unavailable.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class GuildUnitsDialog : HUDPrefabItem
{
    public enum Tab
    {
        /// <summary>
        /// Kept in the tab field so Show reopens the last selected tab; the field's default value
        /// is MY_UNITS.
        /// </summary>
        MY_UNITS = 0,
        DONATE_UNITS
    }

    [System.Serializable]
    public class TabButton
    {
        public string name;
        public ELNERO_UIButton button;
        public UISprite highlight;

        /// <summary>
        /// The selected tab's button is disabled so it can't be clicked again, and its highlight is
        /// shown.
        /// </summary>
        public void SetSelected(bool selected)
        {
            highlight.gameObject.SetActive(selected);
            button.isEnabled = !selected;
        }
    }

    public GuildDetailsView guildDetailsViewPrefab;
    public GameObject donateUnitsGo;
    public GameObject myUnitsGo;
    public UIScrollView availableUnitsScroller;
    public UIGrid availableUnitsGrid;
    public UISlider unitCapSlider;
    public UISprite guildCrestSprite;

    public List<TabButton> tabButtons;
    public ELNERO_UILabel unitCapLabel;
    public ELNERO_UIButton requestUnitsButton;

    /// <summary>
    /// Holds one entry per confirmed click, so the same template and level can appear more than
    /// once.
    /// </summary>
    private List<UnitTemplateByLevel> unitsToRemove = new List<UnitTemplateByLevel>();

    /// <summary>
    /// Only the first removal asks for confirmation. Once one removal is confirmed, this instance
    /// never resets the flag, so later removals skip the dialog.
    /// </summary>
    bool shouldConfirmUnitRemoval = true;
    /// <summary>
    /// True while the removal request is in flight; PopulateUnitsWhenReady waits for it to become
    /// false.
    /// </summary>
    private bool processingUnitRemoval = false;

    /// <summary>
    /// Local storage count that drops as removals are queued, before the server confirms them.
    /// </summary>
    private int storageUsed;

    private Tab tab;
    private GuildDetailsView _guildView;

    #region Composite Accessors

    /// <summary>
    /// Creates the details view on first access, parents it under the donate container at the local
    /// origin, and reuses it afterwards.
    /// </summary>
    private GuildDetailsView guildView
    {
        get
        {
            if (_guildView == null)
            {
                GuildDetailsView view = Object.Instantiate(guildDetailsViewPrefab) as GuildDetailsView;
                view.transform.parent = donateUnitsGo.transform;
                view.transform.LocalPRSReset();
                view.Setup(this, donateUnitsGo.transform);
                view.gameObject.SetActive(true);
                _guildView = view;
            }
            return _guildView;
        }
    }    

    #endregion Composite Accessors

    #region MonoBehaviour

    protected override void Awake()
    {
        base.Awake();

        // Setting this flag allows clicks on disabled widgets so that we can
        // provide on ingame tip or message when a user tries to click a 
        // disabled button
        requestUnitsButton.AllowDisabledClick = true;
        requestUnitsButton.DisabledClick += RequestClickedDisabled;
    }

    void OnDestroy()
    {
        // Removes the handler that Awake added.
        requestUnitsButton.DisabledClick -= RequestClickedDisabled;
    }

    private void RequestClickedDisabled(object sender, System.EventArgs evt)
    {
        var gconfig = Singleton<Tweakables>.Instance.Social;

        // The cooldown check comes first. With a 3600-second cooldown and a request 600 seconds
        // ago, the wait message shows. Otherwise a full hall shows the full message, and if
        // neither holds, no message appears.
        if ((ServerTime.ServerNow-PlayerDataManager.Instance.GetAccount().lastRequestUnitsTime).TotalSeconds < gconfig.guildRequestUnitsCooldownSeconds)
        {
            Singleton<MessageDisplay>.Instance.AddMessage(
                LanguageManager.TryAndGetLocString("guild.units.requestUnits.wait"));
        }
        else
        {
            GameData.GuildHallData ghd = PlayerDataManager.Instance.GetGuildHallData();
            if (ghd != null && ghd.GetUsedStorage() >= ghd.GetUnitCapacity())
            {
                Singleton<MessageDisplay>.Instance.AddMessage(
                    LanguageManager.TryAndGetLocString("guild.units.requestUnits.full"));
            }
        }
    }

    #endregion MonoBehaviour

    #region Overrides

    public override void Show()
    {
        base.Show();

        // Reopens the stored tab through its click handler, so the same setup runs as for a click.
        switch (tab)
        {
            case Tab.MY_UNITS:
                MyUnitsClicked();
                break;

            case Tab.DONATE_UNITS:
                DonateUnitsClicked();
                break;
        }
    }

    #endregion Overrides

    private void Reset()
    {
        // Re-evaluates from player data whether the request button is enabled each time a tab is
        // selected.
        requestUnitsButton.isEnabled = PlayerDataManager.Instance.CanRequestGuildUnits();

        donateUnitsGo.SetActive(false);
        myUnitsGo.SetActive(false);

        for (int i = 0; i < tabButtons.Count; i++)
        {
            tabButtons[i].SetSelected(false);
        }
    }

    private TabButton GetTabButton(string name)
    {
        for (int i = 0; i < tabButtons.Count; i++)
        {
            if (tabButtons[i].name == name)
            {
                return tabButtons[i];
            }
        }

        // An unknown name logs an error and returns null. Callers call SetSelected on the result
        // directly, so the names passed must match the configured tab entries.
        Debug.LogError(string.Format("No button with name {0}", name));
        return null;
    }

    #region OnClick Handlers

    public void MyUnitsClicked()
    {
        Reset();
        // The tab is marked selected before the guild check, so it appears selected even when the
        // player has no guild and nothing is populated.
        GetTabButton("MyUnits").SetSelected(true);
        tab = Tab.MY_UNITS;

        if (!PlayerDataManager.Instance.IsInGuild())
        {
            Debug.LogError("Player is not in guild");
            return;
        }

        GameData.GuildHallData ghd = PlayerDataManager.Instance.GetGuildHallData();

        if (ghd != null)
        {
            // With no hall data, storageUsed keeps its previous value.
            storageUsed = ghd.GetUsedStorage();
        }

        UpdateStatBar();

        GameData.GuildData gd = PlayerDataManager.Instance.Guild;
        guildCrestSprite.spriteName = gd.icon;

        myUnitsGo.SetActive(true);

        StartCoroutine(PopulateUnitsWhenReady());

    }

    private void UpdateStatBar()
    {
        GameData.GuildHallData ghd = PlayerDataManager.Instance.GetGuildHallData();

        if (ghd != null)
        {
            unitCapLabel.text = string.Format("{0}: {1}/{2}"
                , LanguageManager.TryAndGetLocString("guild.units.unitCapacity")
                , storageUsed
                , ghd.GetUnitCapacity());
            // The slider fill is used storage divided by capacity; for example, 12 of 40 gives
            // 0.3.
            unitCapSlider.value = (float)storageUsed / ghd.GetUnitCapacity();
        }
        else
        {
            unitCapLabel.text = string.Empty;
            unitCapSlider.value = 0.0f;
        }

        // Applies the new slider value immediately.
        unitCapSlider.ForceUpdate();
    }

    /// <summary>
    /// Waits for any pending server removal to finish, so the cards are built from updated hall
    /// data. After 10 seconds it shows a failure dialog, hides the progress dialog and populates
    /// from the current data.
    /// </summary>
    private IEnumerator PopulateUnitsWhenReady()
    {
        var title = LanguageManager.TryAndGetLocString("guild.wait.title", "Please wait");
        var msg = LanguageManager.TryAndGetLocString("guild.wait.message", "Updating guild...");
        Singleton<ErrorSystemManager>.Instance.ShowInProgressDialog(title, msg);

        // Stopwatch measures real elapsed time, so the 10-second limit does not depend on frame
        // rate.
        var stopwatch = System.Diagnostics.Stopwatch.StartNew();
        
        // When no removal is in flight the loop is skipped, and the progress dialog is hidden
        // straight away.
        while(processingUnitRemoval)
        {
            if(stopwatch.ElapsedMilliseconds > 10 * 1000)
            {
                Singleton<DialogManager>.Instance.ShowDialog(
                  "guild.fail.title",
                  "guild.fail.message",
                  "OK");
                break;
            }

            yield return null;
        }
        Singleton<ErrorSystemManager>.Instance.HideInProgressDialog();

        PopulateAvailableUnits();
    }

    /// <summary>
    /// Reuses existing cards by index and creates only the extra ones. Cards beyond the collated
    /// count are released.
    /// </summary>
    public void PopulateAvailableUnits()
    {
        GameData.GuildHallData ghd = PlayerDataManager.Instance.GetGuildHallData();
        if (ghd == null)
        {
            return;
        }

        // Passing true includes inactive cards, so existing cards are matched to groups by their
        // order in the hierarchy.
        GUIUnitCard[] cards = availableUnitsGrid.GetComponentsInChildren<GUIUnitCard>(true);
        var units = new ELNERO_List<GameData.UnitInstance>(ghd.units);
 
        // Each collated entry supplies the template, level and count for one card.
        var collatedUnits = UnitTemplateByLevel.Collate(units);
        for (int i = 0; i < collatedUnits.Count; i++)
        {
            UnitTemplateByLevel u = collatedUnits[i];

            GUIUnitCard card = null;
            // Only new cards get display flags and event handlers; reused cards keep what was set
            // when they were created.
            if (i >= cards.Length)
            {
                card = GUIUnitCard.Create("UnitCardPrototype");
                // The name carries the index, for example "3. UnitCardPrototype".
                card.name = string.Format("{0}. {1}",i,"UnitCardPrototype");
                card.gameObject.transform.parent = availableUnitsGrid.transform;
                card.transform.LocalPRSReset();
                card.ShowUnitCounter = true;
                card.ShowLevel = true;
                card.UserData = u.template;
                card.IsButton = true;
                card.SetButtonType(GUIUnitCard.ButtonType.Minus);
                card.Click += RemoveUnitClicked;
                card.InfoButtonClicked += HandleInfoButtonClicked;
            }
            else
            {
                card = cards[i];
                card.UserData = u.template;
            }

            card.SetIcon(u.template);
            card.UnitCount = u.count;
            card.Level = u.level;
        }

        // With 7 existing cards and 4 groups, cards 4 to 6 lose their handlers, are reset and are
        // released.
        for (int i = collatedUnits.Count; i < cards.Length; i++)
        {
            cards[i].InfoButtonClicked -= HandleInfoButtonClicked;
            cards[i].Click -= RemoveUnitClicked;
            cards[i].Reset();
            GUIUnitCard.Release(cards[i]);
        }

        availableUnitsGrid.Reposition();
        availableUnitsScroller.ResetPosition();
    }

    public void RemoveUnitClicked(object sender, System.EventArgs args)
    {
        GUIUnitCard card = sender as GUIUnitCard;
        // Clicks on greyed-out cards are ignored.
        if (card == null || card.GetGreyedOut())
        {
            return;
        }
        StartCoroutine(ConfirmAndRemoveUnit(card));
    }

    void HandleInfoButtonClicked(object sender, System.EventArgs e)
    {
        GUIUnitCard card = sender as GUIUnitCard;
        
        if(card != null)
        {
            if(card.UserData != null)
            {
                GameData.UnitTemplate ut = card.UserData as GameData.UnitTemplate;

                if (ut != null)
                {
                    UpgradeUnitDialog d = Manager.UnitInfoAndUpgradeDialog;
                    if (d != null)
                    {
                        d.UnitTemplate = ut;
                        d.UnitLevel = card.Level;
                        d.IsInUpgradeMode = false;
                        d.SetBackButtonTarget(RealmViewHUDManager.Panels.GuildUnitsDialog);
                        // The back target makes the unit info dialog return to this panel.
                        Manager.SwapWithNoEffects(RealmViewHUDManager.Panels.GuildUnitsDialog, RealmViewHUDManager.Panels.UpgradeTroopsDialog);
                    }
                }
            }
        }
    }

    private IEnumerator ConfirmAndRemoveUnit(GUIUnitCard card)
    {
        // If no confirmation is pending, the removal goes ahead without a dialog.
        bool deleteUnit = !shouldConfirmUnitRemoval;
        if (shouldConfirmUnitRemoval)
        {
            var removeprotectiondialogue =
                this.StartCoroutine<PopUpDialogBox.Button>(
                  Singleton<DialogManager>.Instance.WaitForDialog(
                    "buildUnitsDialog.confirmDelete.title",
                    "buildUnitsDialog.confirmDelete.msg",
                    "Yes",
                    "Cancel"));
            yield return removeprotectiondialogue.coroutine;

            // Only the first button confirms; Cancel or any other result leaves the unit in place.
            deleteUnit = (removeprotectiondialogue.Value == PopUpDialogBox.Button.Button1);
        }
        
        if(deleteUnit)
        {
            shouldConfirmUnitRemoval = false;
            // The card's template and level identify which group of units the server request
            // removes.
            UnitTemplateByLevel upgrade = new UnitTemplateByLevel(card.UserData as GameData.UnitTemplate, card.Level);
            unitsToRemove.Add(upgrade);
            // Storage drops by the template's cost for each unit; for example, 12 used with a cost
            // of 3 leaves 9.
            storageUsed -= upgrade.template.storageCost;
            UpdateStatBar();
            card.UnitCount -= 1;

            // When the last unit of a group is removed, its card is released and the grid is laid
            // out again.
            if (card.UnitCount <= 0)
            {
                card.InfoButtonClicked -= HandleInfoButtonClicked;
                card.Click -= RemoveUnitClicked;
                card.Reset();
                GUIUnitCard.Release(card);

                availableUnitsGrid.Reposition();
                availableUnitsScroller.ResetPosition();
            }
        }
    }

    public override void Hide()
    {
        base.Hide();
        // Runs on the GUI manager instead of this object, so the request continues after this
        // panel's object is deactivated.
        Singleton<GUIManager>.Instance.StartCoroutine(RemoveQueuedUnits());
    }

    private IEnumerator RemoveQueuedUnits()
    {
        if (unitsToRemove == null || unitsToRemove.Count == 0)
        {
            yield break;
        }

        processingUnitRemoval = true;
        // The queue is copied and cleared before sending, so removals queued during the request
        // collect in a fresh list instead of joining the batch in flight.
        var queuedUnits = new List<UnitTemplateByLevel>(unitsToRemove);
        unitsToRemove.Clear();

        using (GuildRemoveGuildHallUnitsRequest request
            = new GuildRemoveGuildHallUnitsRequest(PlayerDataManager.Instance.Guild.id, queuedUnits))
		{
			request.SendToServer();

			while (!request.IsComplete)
			{
				yield return null;
			}

			bool success = request.response != null && request.response.success;
			if (success)
            {
                Debug.Log("removed units from guild hall");
                // Local realm data changes only after the server confirms. On failure the batch
                // has already left the queue and is not sent again.
                PlayerDataManager.Instance.GetActiveRealm().RemoveGuildHallUnits(queuedUnits);
            }
            else
            {
                Debug.LogError("Could not delete units: " + request.GetErrorMessage());

                var userActionResult =
                    Singleton<GUIManager>.Instance.StartCoroutine<bool>(Singleton<ErrorSystemManager>.Instance.ShowAcknowledgementDialog(
                        LanguageManager.TryAndGetLocString("guild.create.fail.title"), 
                        LanguageManager.TryAndGetLocString("guild.update.fail.message"), 
                        LanguageManager.TryAndGetLocString("OK")));
                yield return userActionResult.coroutine;
            }
        }

        // Cleared after both outcomes, which lets a waiting PopulateUnitsWhenReady continue.
        processingUnitRemoval = false;
    }

    public void DonateUnitsClicked()
    {
        // Sends queued removals as the player switches away from the unit list.
        Singleton<GUIManager>.Instance.StartCoroutine(RemoveQueuedUnits());
        Reset();
        GetTabButton("DonateUnits").SetSelected(true);
        tab = Tab.DONATE_UNITS;
        donateUnitsGo.SetActive(true);

        // The first access here creates the embedded details view.
        guildView.Show(PlayerDataManager.Instance.Guild.id, GuildDetailsView.MemberListMode.DONATE);
    }

    public void RequestUnitsClicked()
    {
        GameData.GuildData gd = PlayerDataManager.Instance.Guild;
        if (gd != null)
        {
            Singleton<ChatController>.Instance.RequestGuildUnits(gd.room);
            // Disabled at once; Reset re-evaluates it from player data the next time a tab is
            // selected.
            requestUnitsButton.isEnabled = false;

            Singleton<DialogManager>.Instance.ShowDialog(
                "guild.units.requestUnits",
                "guild.requestSent",
                "OK");           
        }
    }

    #endregion OnClick Handlers
}
