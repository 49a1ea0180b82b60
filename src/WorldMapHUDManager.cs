/*
 * Runs the world map HUD: it switches the map between quest and battlegrounds modes, opens and
 * closes the map's info and dialog panels one transition at a time, and can replay recent
 * battlegrounds tile changes before live updates begin. Panel requests enter through
 * ManagePanelTransition, which either swaps panels at once or queues a TransitionRequest. Update
 * hands queued requests one at a time to StartTransition, and HandleTransitionFinished clears the
 * busy flag and decides whether the exit button and map filter tab show. Show in battlegrounds
 * mode calls DoBattlegroundsReplay, whose coroutine first rewinds tile owners and then steps them
 * forward with effects. Hide calls CleanupReplay, which cancels the coroutine and writes the final
 * owners at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WorldMapHUDManager : HUDPrefabItem
{
    public enum WorldMapModes
    {
        Quest,
        Battlegrounds
    }

    public ELNERO_UIButton exitButton;
    /// <summary>
    /// The panel most recently targeted. StartTransition and the Swap branch set it before the
    /// transition ends, so it can name a panel that is still animating or one that has just been
    /// hidden. None means no panel has been picked yet.
    /// </summary>
    private RealmViewHUDManager.Panels currentPanel;
    private BattlegroundsDashboard bgDashboardHud;
    public WorldMapModes defaultState;
    private WorldMapModes currentState;
    public BattlegroundsPassiveMessageController bgPassiveMessageController;
    /// <summary>
    /// The 3 is only the starting capacity, not a limit. Requests wait here until Update finds no
    /// transition running.
    /// </summary>
    private Queue<TransitionRequest> pendingRequests = new Queue<TransitionRequest>(3);
    /// <summary>
    /// Non-null only while a queued request is running. During a Swap, isTransitioning is true
    /// while this stays null, and ManagePanelTransition uses that to tell the two cases apart.
    /// </summary>
    private TransitionRequest currentTransition;
    private bool isTransitioning;
    public BattlegroundsManager bgManager;
    /// <summary>
    /// True from the end of the replay's start wait until the replay ends or is cleaned up. While
    /// it is true, HandleBattlegroundsDataUpdate leaves the grid data alone so live data can't
    /// overwrite the replayed owners.
    /// </summary>
    private bool isShowingHistory;
    private Coroutine<bool> historyReplayCoroutine;
    private bool replaySkipRequested;
    private ELNERO_List<HexFightEffect> replayFightEffects;
    private ELNERO_List<HexGridFightEffect> replayGridEffects;
    public bool useGridEffects;
    private ELNERO_List<GameData.BattlegroundsTileChange> replayChanges;
    /// <summary>
    /// Index of the tile change the forward pass is on. CleanupReplay resumes from this index when
    /// a replay is cut short.
    /// </summary>
    private int currentReplayItem = -1;
    /// <summary>
    /// Static, so it is shared by every instance. Once a replay ends or is cleaned up, later Shows
    /// skip the replay and start live updates directly.
    /// </summary>
    private static bool haveShownOverview;
    public UILabel debugTextLabel;
    public ELNERO_UILabel updatingMapLabel;
    private TweenAlpha labelTween;
    public GUIWorldMapAttackButton attackButton;

    private class TransitionRequest
    {
        public RealmViewHUDManager.Panels panel;
        public RealmViewHUDManager.PanelActions action;

        public TransitionRequest(RealmViewHUDManager.Panels p, RealmViewHUDManager.PanelActions a)
        {
            panel = p;
            action = a;
        }

        public override string ToString()
        {
            // Used by the warning that ManagePanelTransition logs when it drops a request.
            return string.Concat(panel, ", ", action);
        }
    }

    public RealmViewHUDManager.Panels CurrentPanel
    {
        get
        {
            return currentPanel;
        }
    }

    /// <summary>
    /// False for None and for panels that are Hiding or Hidden, so a panel in the middle of closing
    /// does not count as showing.
    /// </summary>
    public bool IsAPanelShowing
    {
        get
        {
            if (currentPanel == RealmViewHUDManager.Panels.None)
            {
                return false;
            }

            RealmViewHUDManager.PanelState panelState = Manager.GetPanelState(currentPanel);
            if (panelState == RealmViewHUDManager.PanelState.Showing || panelState == RealmViewHUDManager.PanelState.Visible)
            {
                return true;
            }

            return false;
        }
    }

    public WorldMapModes Mode
    {
        get
        {
            return currentState;
        }
    }

    public bool IsShowingHistoryReplay
    {
        get
        {
            return isShowingHistory;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        if (updatingMapLabel != null)
        {
            // Show and HistoricalReplay use this tween whenever updatingMapLabel is set.
            labelTween = updatingMapLabel.GetComponent<TweenAlpha>();
        }

        // The as-cast leaves this null if that panel is not a BattlegroundsDashboard; most later
        // uses check for null first.
        bgDashboardHud = Manager.GetPanel(RealmViewHUDManager.Panels.BattlegroundsDashboard) as BattlegroundsDashboard;
    }

    private void OnDisable()
    {
        // A map left for a battle (its scene unloaded, never hidden) stops hearing of the battlegrounds' updates.
        Dispatcher.Unsubscribe<BattlegroundsDataUpdateEventArgs>(HandleBattlegroundsDataUpdate);
        // A transition cut off by disabling may never call HandleTransitionFinished. Resetting the
        // flag lets Update start queued work again, and the queue is emptied so that stale
        // requests are not replayed when the object is enabled again.
        if (isTransitioning)
        {
            isTransitioning = false;
            pendingRequests.Clear();
        }
    }

    public void ToggleMapToQuest()
    {
        ToggleWorldMapTo(WorldMapModes.Quest, false);
    }

    public void ToggleMapToBattlegrounds()
    {
        ToggleWorldMapTo(WorldMapModes.Battlegrounds, false);
    }

    public void ShowInfoPanel()
    {
        ManagePanelTransition(RealmViewHUDManager.Panels.MapInfoPanel);
    }

    public void ShowQuestPanel()
    {
        ManagePanelTransition(RealmViewHUDManager.Panels.QuestInfoPanel);
    }

    /// <summary>
    /// Bypasses the queue: both quest panels get an immediate hide whatever state they are in.
    /// </summary>
    public void HideQuestMapPanels()
    {
        Manager.TransitionImmediately(RealmViewHUDManager.Panels.MapInfoPanel, RealmViewHUDManager.PanelActions.Hide);
        Manager.TransitionImmediately(RealmViewHUDManager.Panels.QuestInfoPanel, RealmViewHUDManager.PanelActions.Hide);
    }

    public void ShowVotingPanel()
    {
        ManagePanelTransition(RealmViewHUDManager.Panels.BattlegroundsVoting);
    }

    public void ShowBattlegroundsCombatPanel()
    {
        ManagePanelTransition(RealmViewHUDManager.Panels.BattlegroundsBattleDialog);
    }

    public void ShowTilePanel()
    {
        ManagePanelTransition(RealmViewHUDManager.Panels.BattlegroundsTileDialog);
    }

    /// <summary>
    /// Queues a hide without clearing currentPanel. A later request for the same panel then finds
    /// it Hidden under the None/Hidden rules and queues a Show.
    /// </summary>
    public void CloseCurrentPanel()
    {
        if (currentPanel != RealmViewHUDManager.Panels.None)
        {
            RequestTransition(currentPanel, RealmViewHUDManager.PanelActions.Hide);
        }
    }

    /// <summary>
    /// Routes one show request from the panel-specific buttons. Outcomes by state: the target is
    /// already current and not Hidden, so nothing happens; the current panel is Visible and the
    /// target is Hidden or Hiding, so the panels swap; both are Hidden, so the target's Show is
    /// queued; both are Visible, so only the current panel's hide is queued and the target is not
    /// shown by this call; either is Hiding, so the target's Show is queued. Any other mix, such as
    /// a current panel still Showing, matches no branch and the request is dropped.
    /// </summary>
    private void ManagePanelTransition(RealmViewHUDManager.Panels mainPanel)
    {
        if (bgPassiveMessageController != null)
        {
            bgPassiveMessageController.CloseActiveMesage();
        }

        // While busy, the new request is dropped, not queued, so a second quick tap has no effect.
        if (isTransitioning)
        {
            if (currentTransition != null)
            {
                Debug.LogWarning("Request (" + currentTransition + ") already in progress. Ignoring new request to show: " + mainPanel);
                return;
            }

            Debug.LogWarning("isTransitioning true but currentTransition is null. Swap in progress.");
            return;
        }

        RealmViewHUDManager.Panels panel = currentPanel;
        // A panel never shown yet (Unknown) counts as hidden, as Swap counts it; so does no panel open yet (None has no
        // panel, so its state is Unknown).
        RealmViewHUDManager.PanelState panelState = Manager.GetPanelState(mainPanel);
        panelState = panelState == RealmViewHUDManager.PanelState.Unknown ? RealmViewHUDManager.PanelState.Hidden : panelState;
        RealmViewHUDManager.PanelState panelState2 = panel == RealmViewHUDManager.Panels.None ? RealmViewHUDManager.PanelState.Hidden : Manager.GetPanelState(panel);
        // Example: MapInfoPanel is current and Visible and MapInfoPanel is asked for again, so
        // this returns. If it had been hidden by CloseCurrentPanel, its state would be Hidden and
        // the request would go on to the both-Hidden branch.
        if (mainPanel == panel && panelState != RealmViewHUDManager.PanelState.Hidden)
        {
            return;
        }

        if (panelState2 == RealmViewHUDManager.PanelState.Visible && (panelState == RealmViewHUDManager.PanelState.Hidden || panelState == RealmViewHUDManager.PanelState.Hiding))
        {
            // The Swap callback clears the busy flag, and Update stays idle until it does;
            // currentPanel already names the new panel.
            isTransitioning = true;
            currentPanel = mainPanel;
            Manager.Swap(panel, mainPanel, delegate(object sender, EventArgs e)
            {
                isTransitioning = false;
            });
        }
        else if (panelState == RealmViewHUDManager.PanelState.Hidden && panelState2 == RealmViewHUDManager.PanelState.Hidden)
        {
            RequestTransition(mainPanel, RealmViewHUDManager.PanelActions.Show);
        }
        else if (panelState == RealmViewHUDManager.PanelState.Visible && panelState2 == RealmViewHUDManager.PanelState.Visible)
        {
            RequestTransition(panel, RealmViewHUDManager.PanelActions.Hide);
        }
        else if (panelState == RealmViewHUDManager.PanelState.Hiding || panelState2 == RealmViewHUDManager.PanelState.Hiding)
        {
            RequestTransition(mainPanel, RealmViewHUDManager.PanelActions.Show);
        }
    }

    /// <summary>
    /// With forceReloadState false, a request for the mode already held returns at once.
    /// currentState is updated before the panels change, so Mode reports the new mode even during
    /// the switch.
    /// </summary>
    private void ToggleWorldMapTo(WorldMapModes mode, bool forceReloadState = false)
    {
        if (mode == currentState && !forceReloadState)
        {
            return;
        }

        currentState = mode;
        switch (mode)
        {
            case WorldMapModes.Quest:
                HideBattlegroundsGUI();
                ShowQuestMapPanels();
                if (Singleton<QuestMap>.Exists())
                {
                    Singleton<QuestMap>.Instance.ChangeQuestMapMode(QuestMap.QUESTMAP_MODES.quest, false);
                }

                break;
            case WorldMapModes.Battlegrounds:
                HideQuestMapPanels();
                ShowBattlegroundsPanels();
                if (Singleton<QuestMap>.Exists())
                {
                    Singleton<QuestMap>.Instance.ChangeQuestMapMode(QuestMap.QUESTMAP_MODES.battlegrounds, false);
                }

                break;
        }
    }

    /// <summary>
    /// Shows nothing itself. It gives MapInfoPanel an immediate hide unless it is already Hidden or
    /// Hiding, and gives QuestInfoPanel an immediate hide only when it is neither Showing nor
    /// Visible, so a QuestInfoPanel that is already up is left alone.
    /// </summary>
    private void ShowQuestMapPanels()
    {
        RealmViewHUDManager.PanelState panelState = Manager.GetPanelState(RealmViewHUDManager.Panels.MapInfoPanel);
        RealmViewHUDManager.PanelState panelState2 = Manager.GetPanelState(RealmViewHUDManager.Panels.QuestInfoPanel);
        switch (panelState)
        {
            case RealmViewHUDManager.PanelState.Hidden:
                break;
            case RealmViewHUDManager.PanelState.Hiding:
                break;
            default:
                Manager.TransitionImmediately(RealmViewHUDManager.Panels.MapInfoPanel, RealmViewHUDManager.PanelActions.Hide);
                break;
        }

        if (panelState2 != RealmViewHUDManager.PanelState.Showing && panelState2 != RealmViewHUDManager.PanelState.Visible)
        {
            Manager.TransitionImmediately(RealmViewHUDManager.Panels.QuestInfoPanel, RealmViewHUDManager.PanelActions.Hide);
        }
    }

    private void ShowBattlegroundsPanels()
    {
        Manager.TransitionImmediately(RealmViewHUDManager.Panels.BattlegroundsDashboard, RealmViewHUDManager.PanelActions.Show);
        Manager.TransitionImmediately(RealmViewHUDManager.Panels.BattlegroundsBattleDialog, RealmViewHUDManager.PanelActions.Hide);
        Manager.TransitionImmediately(RealmViewHUDManager.Panels.BattlegroundsVoting, RealmViewHUDManager.PanelActions.Hide);
        Manager.TransitionImmediately(RealmViewHUDManager.Panels.BattlegroundsTileDialog, RealmViewHUDManager.PanelActions.Hide);
        // An empty bgRealmId brings up the welcome panel. A realm id that differs from the active
        // realm brings up the switch-realm panel. When the two match, neither panel is shown.
        if (PlayerDataManager.Instance.GetAccount().bgRealmId.Equals(string.Empty))
        {
            Manager.TransitionImmediately(RealmViewHUDManager.Panels.BattlegroundsWelcome, RealmViewHUDManager.PanelActions.Show);
        }
        else if (!PlayerDataManager.Instance.GetAccount().bgRealmId.Equals(PlayerDataManager.Instance.GetAccount().activeRealm))
        {
            Manager.TransitionImmediately(RealmViewHUDManager.Panels.BattlegroundsSwitchRealm, RealmViewHUDManager.PanelActions.Show);
        }
    }

    /// <summary>
    /// The welcome and switch-realm panels are not touched here, and the debug label is turned off
    /// along with the dashboard and dialogs.
    /// </summary>
    private void HideBattlegroundsGUI()
    {
        debugTextLabel.gameObject.SetActive(false);
        Manager.TransitionImmediately(RealmViewHUDManager.Panels.BattlegroundsDashboard, RealmViewHUDManager.PanelActions.Hide);
        Manager.TransitionImmediately(RealmViewHUDManager.Panels.BattlegroundsBattleDialog, RealmViewHUDManager.PanelActions.Hide);
        Manager.TransitionImmediately(RealmViewHUDManager.Panels.BattlegroundsVoting, RealmViewHUDManager.PanelActions.Hide);
        Manager.TransitionImmediately(RealmViewHUDManager.Panels.BattlegroundsTileDialog, RealmViewHUDManager.PanelActions.Hide);
    }

    /// <summary>
    /// Subscribed only between StartBattlegroundsUpdates and StopBattlegroundsUpdates or OnDisable.
    /// Each update replaces the grid's data with the player's current battlegrounds data.
    /// </summary>
    private void HandleBattlegroundsDataUpdate(object sender, BattlegroundsDataUpdateEventArgs e)
    {
        if (!isShowingHistory)
        {
            Singleton<AxialHexGrid>.Instance.Data = PlayerDataManager.Instance.battlegrounds;
        }
    }

    /// <summary>
    /// The dashboard is deliberately absent: only these three dialogs keep the exit button hidden
    /// once they are visible.
    /// </summary>
    private bool IsBattlegroundsPanel(RealmViewHUDManager.Panels panel)
    {
        switch (panel)
        {
            case RealmViewHUDManager.Panels.BattlegroundsBattleDialog:
            case RealmViewHUDManager.Panels.BattlegroundsTileDialog:
            case RealmViewHUDManager.Panels.BattlegroundsVoting:
                return true;
        }

        return false;
    }

    private void RequestTransition(RealmViewHUDManager.Panels panel, RealmViewHUDManager.PanelActions action)
    {
        TransitionRequest value = new TransitionRequest(panel, action);
        pendingRequests.Enqueue(value);
    }

    /// <summary>
    /// Runs one queued request. currentPanel takes the request's panel even for a Hide, and
    /// HandleTransitionFinished clears the busy state when the manager reports completion.
    /// </summary>
    private void StartTransition()
    {
        if (pendingRequests.Count == 0)
        {
            return;
        }

        isTransitioning = true;
        currentTransition = pendingRequests.Dequeue();
        currentPanel = currentTransition.panel;
        Manager.TransitionImmediately(currentTransition.panel, currentTransition.action, HandleTransitionFinished);
        // When the last queued request is a Show, the exit button and filter tab are hidden as the
        // panel starts to appear, without waiting for it to finish.
        if (currentTransition != null && currentTransition.panel != RealmViewHUDManager.Panels.None && pendingRequests.Count == 0 && currentTransition.action == RealmViewHUDManager.PanelActions.Show)
        {
            if (exitButton != null)
            {
                exitButton.gameObject.SetActive(false);
            }

            if (bgDashboardHud != null)
            {
                bgDashboardHud.ShowMapFilterTab(false);
            }

            return;
        }
    }

    /// <summary>
    /// Three outcomes. A battlegrounds dialog that ends Visible with nothing queued keeps the exit
    /// button and filter tab hidden. Otherwise, while the FUX flag is off, only the exit button is
    /// hidden. Otherwise both come back. For example, showing MapInfoPanel hides the exit button in
    /// StartTransition, and it is restored here because MapInfoPanel is not a battlegrounds panel.
    /// </summary>
    private void HandleTransitionFinished(object sender, RealmViewHUDManager.TransitionFinishedEventArgs e)
    {
        currentTransition = null;
        isTransitioning = false;
        if (currentPanel != RealmViewHUDManager.Panels.None && IsBattlegroundsPanel(currentPanel) && pendingRequests.Count == 0 && Manager.GetPanelState(currentPanel) == RealmViewHUDManager.PanelState.Visible)
        {
            if (exitButton != null)
            {
                exitButton.gameObject.SetActive(false);
            }

            if (bgDashboardHud != null)
            {
                bgDashboardHud.ShowMapFilterTab(false);
            }

            return;
        }

        // The filter tab is left as it was in this branch; only the exit button is forced off.
        if (Singleton<FUXManager>.Exists() && !Singleton<FUXManager>.Instance.FUX_ShowQuestSelectionHUDAboveMap)
        {
            if (exitButton != null)
            {
                exitButton.gameObject.SetActive(false);
            }

            return;
        }

        if (exitButton != null)
        {
            exitButton.gameObject.SetActive(true);
        }

        if (bgDashboardHud != null)
        {
            bgDashboardHud.ShowMapFilterTab(true);
        }
    }

    private void Update()
    {
        // Queued transitions never overlap: a new one starts only on a frame where the previous
        // one has cleared isTransitioning.
        if (!isTransitioning && pendingRequests.Count > 0)
        {
            StartTransition();
        }
    }

    public override void Show()
    {
        base.Show();
        // Resets the updating label to fully opaque, inactive and not tweening. HistoricalReplay
        // later shows it and fades it out.
        if (updatingMapLabel != null)
        {
            labelTween.enabled = false;
            updatingMapLabel.alpha = 1f;
            updatingMapLabel.gameObject.SetActive(false);
        }

        // Sets the map mode field directly before activating the map. ToggleWorldMapTo below may
        // return without calling ChangeQuestMapMode.
        if (defaultState == WorldMapModes.Battlegrounds)
        {
            Singleton<QuestMap>.Instance.questMapMode = QuestMap.QUESTMAP_MODES.battlegrounds;
        }
        else if (defaultState == WorldMapModes.Quest)
        {
            Singleton<QuestMap>.Instance.questMapMode = QuestMap.QUESTMAP_MODES.quest;
        }

        Singleton<QuestMap>.Instance.gameObject.SetActive(true);
        Singleton<InputManager>.Instance.ChangeGameState(GameData.GameStates.quest_map, false);
        // This early return skips the mode toggle, the filter tab, the replay and the live
        // updates, leaving only the exit button hidden.
        if (Singleton<FUXManager>.Exists() && !Singleton<FUXManager>.Instance.FUX_ShowQuestSelectionHUDAboveMap)
        {
            if (exitButton != null)
            {
                exitButton.gameObject.SetActive(false);
            }

            return;
        }

        // currentState starts as Quest and Hide resets it to Quest. So when defaultState is Quest
        // this returns without changing panels, and when it is Battlegrounds the full
        // battlegrounds setup runs.
        ToggleWorldMapTo(defaultState);
        if (exitButton != null)
        {
            exitButton.gameObject.SetActive(true);
        }

        if (bgDashboardHud != null)
        {
            bgDashboardHud.ShowMapFilterTab(true);
        }

        if (defaultState == WorldMapModes.Battlegrounds)
        {
            if (Application.isEditor)
            {
                PrintFactionStats();
            }

            DoBattlegroundsReplay();
        }
    }

    /// <summary>
    /// Logs the tile count of each faction in the editor only; it reads the grid data as it is
    /// before any replay rewinds it.
    /// </summary>
    private void PrintFactionStats()
    {
        List<Tuple<GameData.Faction, int>> list = Singleton<AxialHexGrid>.Instance.Data.TilesPerFaction(true);
        int i = 0;
        for (int count = list.Count; i < count; i++)
        {
            Tuple<GameData.Faction, int> tuple = list[i];
            Debug.Log(string.Format("{0} : {1}", tuple.First, tuple.Second));
        }
    }

    /// <summary>
    /// Replays changes since the later of the last login and replayMaxTime hours ago. Example: with
    /// replayMaxTime 24 and a last login three days ago, the replay starts 24 hours back. It runs
    /// only if no replay has ended in this process and more than replayMinTime hours have passed.
    /// With replayMinTime 1 and a last login 30 minutes ago, slots are shown and live updates start
    /// at once.
    /// </summary>
    private void DoBattlegroundsReplay()
    {
        DateTime lastLoginTime = PlayerDataManager.Instance.GetActiveRealm().data.lastLoggedInUpdateDt;
        DateTime dateTime = DateTime.UtcNow.AddHours(-Singleton<Tweakables>.Instance.Battlegrounds.replayMaxTime);
        if (lastLoginTime < dateTime)
        {
            lastLoginTime = dateTime;
        }

        TimeSpan timeSpan = DateTime.UtcNow - lastLoginTime;
        if (Application.isEditor)
        {
            Debug.Log(string.Format("Last seen: {0}, Hours ago: {1} (Min: {2})", lastLoginTime, timeSpan.TotalHours, Singleton<Tweakables>.Instance.Battlegrounds.replayMinTime));
        }

        if (!haveShownOverview && defaultState == WorldMapModes.Battlegrounds && timeSpan.TotalHours > (double)Singleton<Tweakables>.Instance.Battlegrounds.replayMinTime)
        {
            if (bgDashboardHud != null)
            {
                // Flips the dashboard for the replay. The coroutine's tail toggles it again if it
                // is not visible.
                bgDashboardHud.Toggle();
            }

            // If no hex grid exists, neither the replay nor the live updates start on this path.
            if (Singleton<AxialHexGrid>.Exists())
            {
                Singleton<AxialHexGrid>.Instance.ShowSlots(false);
                if (Application.isEditor && Singleton<Tweakables>.Instance.Battlegrounds.useFakeData)
                {
                    // The editor path uses generated changes, passing 20 to FAKE_TileChanges,
                    // instead of the real history.
                    replayChanges = PlayerDataManager.Instance.battlegrounds.FAKE_TileChanges(lastLoginTime, 20);
                }
                else
                {
                    replayChanges = PlayerDataManager.Instance.battlegrounds.TileChanges(lastLoginTime);
                }

                // Reset before the coroutine starts so that the forward pass and CleanupReplay
                // index from the first change.
                currentReplayItem = 0;
                historyReplayCoroutine = this.StartCoroutine<bool>(HistoricalReplay());
            }
        }
        else
        {
            Singleton<AxialHexGrid>.Instance.ShowSlots(true);
            StartBattlegroundsUpdates();
        }
    }

    private void StartBattlegroundsUpdates()
    {
        if (bgManager != null)
        {
            Dispatcher.Subscribe<BattlegroundsDataUpdateEventArgs>(HandleBattlegroundsDataUpdate);
            bgManager.StartUpdates();
        }
    }

    private void StopBattlegroundsUpdates()
    {
        if (bgManager != null)
        {
            Dispatcher.Unsubscribe<BattlegroundsDataUpdateEventArgs>(HandleBattlegroundsDataUpdate);
            bgManager.StopUpdates();
        }
    }

    /// <summary>
    /// The replay is cleaned up first so the coroutine stops and the tiles get their final owners
    /// before the effects are released and the live updates stop. The map is then reset to quest
    /// mode and deactivated.
    /// </summary>
    public override void Hide()
    {
        CleanupReplay();
        CleanupFightEffects();
        StopBattlegroundsUpdates();
        switch (currentState)
        {
            case WorldMapModes.Battlegrounds:
                HideBattlegroundsGUI();
                break;
            case WorldMapModes.Quest:
                HideQuestMapPanels();
                break;
        }

        ToggleMapToQuest();
        Singleton<QuestMap>.Instance.gameObject.SetActive(false);
        Singleton<InputManager>.Instance.ChangeGameState(GameData.GameStates.tilemap_base_building, false);
        base.Hide();
    }

    public void SkipReplay()
    {
        replaySkipRequested = true;
    }

    /// <summary>
    /// Does nothing unless the replay has passed its start wait. From currentReplayItem onward it
    /// writes each change's new owner. Example: with 10 changes and a skip at index 4, indices 4 to
    /// 9 are applied, and 4 again harmlessly, so the grid matches a full replay.
    /// </summary>
    private void CleanupReplay()
    {
        if (IsShowingHistoryReplay)
        {
            historyReplayCoroutine.Cancel();
            historyReplayCoroutine = null;
            int count = replayChanges.Count;
            GameData.BattlegroundsMapInstance map = Singleton<AxialHexGrid>.Instance.Data.map;
            while (currentReplayItem < count)
            {
                GameData.BattlegroundsTileChange battlegroundsTileChange = replayChanges[currentReplayItem];
                GameData.BattlegroundsTileInstance tileById = map.GetTileById(battlegroundsTileChange.tileId);
                if (tileById != null)
                {
                    tileById.owner = battlegroundsTileChange.to;
                }

                currentReplayItem++;
            }

            Singleton<AxialHexGrid>.Instance.RefreshHexes();
            isShowingHistory = false;
            haveShownOverview = true;
        }
    }

    /// <summary>
    /// Replays stored tile changes on the grid. It first rewinds each affected tile to its earlier
    /// owner, then steps forward through the changes, waiting fightEffectWait between steps and
    /// showing an effect for each step. It finishes by restoring the live view.
    /// </summary>
    private IEnumerator HistoricalReplay()
    {
        yield return new WaitForSeconds(Singleton<Tweakables>.Instance.Battlegrounds.startOfReplayWait);
        isShowingHistory = true;
        GameData.BattlegroundsMapInstance BGMap = Singleton<AxialHexGrid>.Instance.Data.map;
        GameData.Faction playerFaction = PlayerDataManager.Instance.GetAccount().bgFaction;
        if (useGridEffects)
        {
            if (replayGridEffects == null)
            {
                replayGridEffects = new ELNERO_List<HexGridFightEffect>(replayChanges.Count);
            }
        }
        else if (replayFightEffects == null)
        {
            replayFightEffects = new ELNERO_List<HexFightEffect>(replayChanges.Count);
        }

        // The rewind runs over the reversed list, and the last write to a tile wins. If the list
        // is oldest first and a tile went A to B then B to C, this pass writes B and then A,
        // leaving the tile with its oldest owner.
        replayChanges.Reverse();
        int count = replayChanges.Count;
        for (int num = 0; num < count; num++)
        {
            GameData.BattlegroundsTileChange battlegroundsTileChange = replayChanges[num];
            GameData.BattlegroundsTileInstance tileById = BGMap.GetTileById(battlegroundsTileChange.tileId);
            if (tileById != null)
            {
                tileById.owner = battlegroundsTileChange.from;
            }
        }

        Singleton<AxialHexGrid>.Instance.RefreshHexes();
        if (updatingMapLabel != null)
        {
            updatingMapLabel.gameObject.SetActive(true);
            labelTween.enabled = false;
        }

        // Reversed back so that the forward pass applies each change's new owner in the list's own
        // order.
        replayChanges.Reverse();
        currentReplayItem = 0;
        while (currentReplayItem < count)
        {
            GameData.BattlegroundsTileChange battlegroundsTileChange2 = replayChanges[currentReplayItem];
            GameData.BattlegroundsTileInstance tileById2 = BGMap.GetTileById(battlegroundsTileChange2.tileId);
            if (tileById2 != null)
            {
                tileById2.owner = battlegroundsTileChange2.to;
                if (useGridEffects)
                {
                    HexGridFightEffect hexGridFightEffect = new HexGridFightEffect(tileById2, 0.25f, 2.25f);
                    replayGridEffects.Add(hexGridFightEffect);
                    hexGridFightEffect.PlayEffect();
                }
                else
                {
                    HexFightEffect hexFightEffect = CreateHexFightEffect(tileById2);
                    // The taken effect is attached only when the tile passes to the player's
                    // faction, unless showAllTakenEffects is set.
                    if (battlegroundsTileChange2.to == playerFaction || Singleton<Tweakables>.Instance.Battlegrounds.showAllTakenEffects)
                    {
                        GameObject objectFX = Singleton<ObjectManager>.Instance.GetObject(GameData.BattlegroundsHelper.GetTileTakenEffectForFaction(battlegroundsTileChange2.to));
                        objectFX.transform.parent = hexFightEffect.gameObject.transform;
                        objectFX.transform.LocalPRSReset();
                        hexFightEffect.takenEffect = objectFX;
                    }

                    replayFightEffects.Add(hexFightEffect);
                    // The highlight colour comes from the tile's new owner, which was just written
                    // above.
                    hexFightEffect.PlayEffect(GameData.BattlegroundsHelper.GetHighlightColorForFaction(tileById2.owner));
                    Singleton<AxialHexGrid>.Instance.RefreshHexes();
                }
            }

            yield return new WaitForSeconds(Singleton<Tweakables>.Instance.Battlegrounds.fightEffectWait);
            // A skip is checked only after a step's wait. The break skips the increment, so
            // CleanupReplay starts again at the change that was just applied.
            if (replaySkipRequested)
            {
                break;
            }

            currentReplayItem++;
        }

        // A skip finishes the remaining changes through CleanupReplay. A full run waits
        // endOfReplayWait before marking the overview as shown.
        if (replaySkipRequested)
        {
            CleanupReplay();
            replaySkipRequested = false;
        }
        else
        {
            yield return new WaitForSeconds(Singleton<Tweakables>.Instance.Battlegrounds.endOfReplayWait);
            haveShownOverview = true;
            isShowingHistory = false;
        }

        // Both paths then show the slots, start live updates, fade the updating label, release the
        // effects and bring the dashboard back before firing the closing message event.
        Singleton<AxialHexGrid>.Instance.ShowSlots(true);
        StartBattlegroundsUpdates();
        if (updatingMapLabel != null)
        {
            labelTween.enabled = true;
            labelTween.ResetToBeginning();
            labelTween.PlayForward();
        }

        CleanupFightEffects();
        if (!bgDashboardHud.isVisible)
        {
            bgDashboardHud.Toggle();
        }

        BattlegroundsMessageEventArgs battlegroundsMessageEventArgs = new BattlegroundsMessageEventArgs(GameData.Faction.DWARVES, "come_back", "come_back", true, DateTime.MinValue, DateTime.MaxValue);
        Dispatcher.FireEvent(this, battlegroundsMessageEventArgs);
    }

    /// <summary>
    /// Takes a pooled HexFightEffect, names it after the tile id and parents it under the grid's
    /// filled hexes. The hex centre is in meshGrid's local space, so TransformPoint converts it to
    /// the world position of that tile.
    /// </summary>
    private HexFightEffect CreateHexFightEffect(GameData.BattlegroundsTileInstance tile)
    {
        HexFightEffect component = Singleton<ObjectManager>.Instance.GetObject("HexFightEffect").GetComponent<HexFightEffect>();
        HexMeshGrid meshGrid = Singleton<AxialHexGrid>.Instance.meshGrid;
        GameObject filledHexes = Singleton<AxialHexGrid>.Instance.filledHexes;
        if (component != null)
        {
            component.gameObject.SetActive(true);
            component.gameObject.name = string.Format("Effect {0}", tile.id);
            component.gameObject.transform.parent = filledHexes.transform;
            component.gameObject.transform.position = meshGrid.transform.TransformPoint(meshGrid.GetHexCentre(tile.hexGridPos));
            component.gameObject.transform.rotation = Quaternion.identity;
        }

        return component;
    }

    /// <summary>
    /// Only the list matching the current useGridEffects is emptied. Grid effects are stopped, and
    /// hex effects go back to the ObjectManager pool. The lists themselves are kept and reused by
    /// the next replay.
    /// </summary>
    private void CleanupFightEffects()
    {
        if (useGridEffects)
        {
            if (replayGridEffects == null)
            {
                return;
            }

            int i = 0;
            for (int count = replayGridEffects.Count; i < count; i++)
            {
                HexGridFightEffect hexGridFightEffect = replayGridEffects[i];
                hexGridFightEffect.StopEffect();
            }

            replayGridEffects.Clear();
        }
        else
        {
            if (replayFightEffects == null)
            {
                return;
            }

            int j = 0;
            for (int count2 = replayFightEffects.Count; j < count2; j++)
            {
                HexFightEffect hexFightEffect = replayFightEffects[j];
                Singleton<ObjectManager>.Instance.ReturnObject(hexFightEffect.gameObject);
            }

            replayFightEffects.Clear();
        }
    }

    public void CloseImmediately()
    {
        if (Manager != null)
        {
            // The main realm view is shown with the usual transition while the world map itself is
            // hidden at once.
            Manager.Transition(RealmViewHUDManager.Panels.MainRealmView, RealmViewHUDManager.PanelActions.Show);
            Manager.TransitionImmediately(RealmViewHUDManager.Panels.WorldMap, RealmViewHUDManager.PanelActions.Hide);
        }
    }

    public void ShowAttackButton(GameObject target)
    {
        attackButton.Show(target);
    }

    public void HideAttackButton()
    {
        attackButton.Hide();
    }
}
