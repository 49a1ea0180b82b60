using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// 
/// This class keeps track of all known panels and controllers.  
/// 
/// On initialization, it creates and makes a list of all possible panels and keeps track of
/// them.  The Transition method is used to activate any object on the HUD in `Panels`.
/// 
/// File Created: Sep 11, 2014
/// </summary>
///
public class RealmViewHUDManager : HUDPrefabManager
{
    public enum PanelActions {
        None,
        Show,
        Hide
    }

    public enum PanelState {
        Unknown,
        Hidden,
        Showing,
        Visible,
        Hiding
    }

    // NOTE: Please only make additions. The list is stored using ints in the prefab. 
    // Insertions/Deletions changes the IDs of the panels, and makes associating new and old screens incorrectly.
    public enum Panels
    {
        None,
        Shop,
        PvP,
        Friends,
        Settings,
        Factions,
        MainRealmView,
        BuildingPanel,
        Shop_Currency,
        Shop_Protection,
        Shop_Workers,
        Info,
        UpgradeBuilding,
        Warband,
        Training,
        Elders,
        UpgradeTroops,
        Spells,
        DialogBox,
        ShopSubPanel,
        WarbandManagement,
        MapInfoPanel,
        QuestInfoPanel,
        LeaderboardPanel,
        HelpPanel,
        UpgradeTroopsDialog,
        ManageFaction,
        Inbox,
        Bastion,
        Achievements,
        DailyBonusPrompt,
        BattlegroundsDashboard,
        WorldMap,
        BattlegroundsWelcome,
        BattlegroundsPickRealm,
        BattlegroundsSwitchRealm,
        BattlegroundsOverview,
        BattlegroundsVoting,
        BattlegroundsBattleDialog,
        BattlegroundsLeaderboard,
        PvPMatching,
        BattlegroundsJoin,
        BattlegroundsSelectDifficulty,
        BattlegroundsTutorial,
        BattlegroundsTileTypes,
        BattlegroundsTileDialog,
        ReceiveTauntDialog,
        RealmBuilderView,
        RealmBuilderSave,
        RealmBuilderLoad,
        UpgradeStronghold,
        SummonGateInfo,
        DeviceLinkDialog,
        LeaderboardInfo,
        Shop_Army,
        Shop_Defense,
        Shop_Decorations,
        Shop_Gamepacks,
        Shop_Halfling,
        Inventory,
        GuildDialog,
        GuildDetailsDialog,
        GuildOptionsDialog,
        GuildUnitsDialog,
        DonateUnitsDialog,
        BattlegroundsEventStats
    }

    public UISprite backDim;

    public NewItemIndicator newItemIndicatorPrototype;

    [Serializable]
    public class PanelObject {
        public Panels ID;
        public int HUDPrefabIndex;
        public PanelObject( Panels panelID, int prefabIndex ) {
            this.ID = panelID;
            this.HUDPrefabIndex = prefabIndex;
        }
    }

    public class TransitionFinishedEventArgs : EventArgs {
        public Panels panel;
        public PanelActions action;
        public TransitionFinishedEventArgs( Panels panel, PanelActions action ) {
            this.panel = panel;
            this.action = action;
        }
    }

    private event EventHandler<TransitionFinishedEventArgs> TransitionFinished;

    /// <summary>
    /// Which panels are opened when the HUD first comes up.
    /// </summary>
    public List<PanelObject> panelSetup = new List<PanelObject>();
    public List<Panels> defaultPanels = new List<Panels>();

    #region Transition and State
    private WaitForSeconds waitForShowBurndownSecs;
    /// <summary>
    /// If false, any calls to Transition will fail.  This is useful for
    /// other classes using transitions.  For instance, character selection
    /// will auto-transition to the main realm screen, but we want the presentation
    /// to show off the character first!
    /// 
    /// NOTE: This will not prevent transitions from within a coroutine in the HUDPrefabItem
    ///       classes.  I recommend you just create your own boolean in those classes and settings
    ///       that instead.
    /// NOTE: This will not block any of the Immediate transition calls.
    /// </summary>
    [HideInInspector] 
    public bool allowTransition = true;
    public float showBurndownSecs = 0.5F;
    private int showCount = 0;
    private Dictionary<HUDPrefabItem, PanelState> panelStates = new Dictionary<HUDPrefabItem, PanelState>();
    public PanelState GetPanelState(Panels panel)
    {
        Panels originalRequestedPanel = panel;
        bool forceToHiddenIfPanelsDontMatch = true;
        // Shop sections have no panels of their own; they all map to ShopSubPanel.
        if (IsShopPanel(panel))
        {
            panel = Panels.ShopSubPanel;
            switch (originalRequestedPanel)
            {
                case Panels.Shop_Currency:
                    forceToHiddenIfPanelsDontMatch = (this.StoreController.Shop == GameData.Shop.CURRENCY);
                    break;
                case Panels.Shop_Protection:
                    forceToHiddenIfPanelsDontMatch = (this.StoreController.Shop == GameData.Shop.SUMMON_GATES);
                    break;
                case Panels.Shop_Workers:
                    forceToHiddenIfPanelsDontMatch = (this.StoreController.Shop == GameData.Shop.RESOURCES);
                    break;
                case Panels.Shop_Army:
                    forceToHiddenIfPanelsDontMatch = (this.StoreController.Shop == GameData.Shop.PRODUCTIVITY);
                    break;
                case Panels.Shop_Decorations:
                    forceToHiddenIfPanelsDontMatch = (this.StoreController.Shop == GameData.Shop.SPECIAL_OFFERS);
                    break;
                case Panels.Shop_Defense:
                    forceToHiddenIfPanelsDontMatch = (this.StoreController.Shop == GameData.Shop.DEFENCES);
                    break;
                case Panels.Shop_Gamepacks:
                    forceToHiddenIfPanelsDontMatch = (this.StoreController.Shop == GameData.Shop.PACKAGES);
                    break;
                case Panels.Shop_Halfling:
                    forceToHiddenIfPanelsDontMatch = (this.StoreController.Shop == GameData.Shop.HALFLING);
                    break;
            }
        }
        HUDPrefabItem panelType = this.GetPanel(panel);
        PanelState state = GetPanelState(panelType);
        // For a shop section, the shared ShopSubPanel's state is returned only when the store has
        // that section loaded. Otherwise the section reports Hidden even while the sub-panel is
        // visible.
        return forceToHiddenIfPanelsDontMatch ? state : PanelState.Hidden;
    }
    public PanelState GetPanelState(HUDPrefabItem panel)
    {
        PanelState curState = PanelState.Unknown;
        if (panel != null)
        {
            this.panelStates.TryGetValue(panel, out curState);
        }
        return curState;
    }
    public bool isTransitionInProgress
    {
        // Any positive showCount counts as in progress; setting the property to true does nothing,
        // and only false has an effect, which zeroes the count.
        get { return showCount > 0; }
        private set {
            if (!value)
            {
                showCount = 0;   
            }
        }
    }

    WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();

    ///
    /// This class keeps track of all known panels and controllers.  
    /// 
    /// On initialization, it creates and makes a list of all possible panels and keeps track of
    /// them.
    ///
    public void Start()
    {
        // This is cached once, so changing showBurndownSecs after Start has no effect on the lock
        // length.
        this.waitForShowBurndownSecs = new WaitForSeconds(showBurndownSecs);
        base.Start();
    }
	
    /// <summary>
    /// Update this instance.
    /// </summary>
    private void Update()
    {
        // Escape, which is also the Android back button, closes whichever Closable is topmost.
        if (Input.GetKeyDown(KeyCode.Escape))
            Closable.CloseTopmost();
    }

    private void OnEnable()
    {
        this.ResetBurndown();
    }

    private void OnDisable()
    {
        this.ResetPanels();
        this.ResetBurndown();
    }

    /// <summary>
    /// This leaves exactly the default panels active and the dim off. panelStates is not touched,
    /// so tracked states can go stale.
    /// </summary>
    public void ResetPanels()
    {
        // First, deactivate all panels
        for (int i = 0, count = this.createdObjects.Count; i < count; i++)
        {
            if (this.createdObjects[i] != null)
                this.createdObjects[i].gameObject.SetActive(false);
        }
        
        // Then activate any default panels
        for (int i = 0, count = this.panelSetup.Count; i < count; i++)
        {
            if (this.defaultPanels.Contains(this.panelSetup[i].ID))
            {
                // This assumes every default panel's index is within createdObjects; a missing
                // object is just skipped.
                HUDPrefabItem item = this.createdObjects[this.panelSetup[i].HUDPrefabIndex];
                if (item != null)
                    item.gameObject.SetActive(true);
            }
        }

        this.setBackDim(false);
    }

    #region State
    ELNERO_List<HUDPrefabItem> savedState = new ELNERO_List<HUDPrefabItem>(5);
    /// <summary>
    /// This records the panels that are active at this moment. A second save before a restore
    /// overwrites the first one.
    /// </summary>
    public void SaveState()
    {
        this.savedState.Clear();
        for (int i = 0, count = this.createdObjects.Count; i < count; i++)
        {
            if (this.createdObjects[i] != null && this.createdObjects[i].gameObject.activeInHierarchy)
            {
                this.savedState.Add(this.createdObjects[i]);
            }
        }
    }
    public void RestoreState()
    {
        // Without a saved layout this does nothing, rather than hiding everything.
        if (this.savedState.Count == 0)
            return;

        for (int i = 0, count = this.createdObjects.Count; i < count; i++)
        {
            if (this.createdObjects[i] != null)
            {
                this.createdObjects[i].gameObject.SetActive(false);
            }
        }

        this.setBackDim(false);

        for (int i = 0, count = this.savedState.Count; i < count; i++)
        {
            this.savedState[i].gameObject.SetActive(true);
        }

        this.savedState.Clear();
    }
    #endregion

    #region Transition Checking
    /// <summary>
    /// Determines whether a panel is a shop panel or not.
    /// </summary>
    /// <param name="id">The panel to compare.</param>
    /// <returns>A boolean value determining if a panel is a shop panel or not.</returns>
    private bool IsShopPanel(Panels id)
    {
        switch (id)
        {
            case Panels.Shop_Currency:
                return true;
            case Panels.Shop_Protection:
                return true;
            case Panels.Shop_Workers:
                return true;
            case Panels.Shop_Army:
                return true;
            case Panels.Shop_Decorations:
                return true;
            case Panels.Shop_Defense:
                return true;
            case Panels.Shop_Gamepacks:
                return true;
            case Panels.Shop_Halfling:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Processes a transition to a shop panel if the requested transition is for a shop panel.
    /// </summary>
    /// <param name="requestedPanel">The panel to transition to if it is a shop panel.</param>
    /// <param name="action">The transition action to perform on the requested shop panel.</param>
    /// <param name="transitionFinishedHandler">The event to fire if the transition completes.</param>
    /// <returns>A boolean value to determine if the transition succeeded or not.</returns>
    private bool TransitionShopPanel(Panels requestedPanel, PanelActions action, EventHandler<TransitionFinishedEventArgs> transitionFinishedHandler)
    {
        GameData.Shop shop = GameData.Shop.NONE;

        switch (requestedPanel)
        {
            case Panels.Shop_Currency:
                shop = GameData.Shop.CURRENCY;
                break;
            case Panels.Shop_Protection:
                shop = GameData.Shop.SUMMON_GATES;
                break;
            case Panels.Shop_Workers:
                shop = GameData.Shop.RESOURCES;
                break;
            case Panels.Shop_Army:
                shop = GameData.Shop.PRODUCTIVITY;
                break;
            case Panels.Shop_Decorations:
                shop = GameData.Shop.SPECIAL_OFFERS;
                break;
            case Panels.Shop_Defense:
                shop = GameData.Shop.DEFENCES;
                break;
            case Panels.Shop_Gamepacks:
                shop = GameData.Shop.PACKAGES;
                break;
            case Panels.Shop_Halfling:
                shop = GameData.Shop.HALFLING;
                break;
            default:
                Debug.LogError(string.Format("{0} is not a shop panel. Please check RealmViewHUDManager.Panels", requestedPanel.ToString()));
                return false;
        }

        // The store reloads only on Show, and only when it is flagged for refresh or holds a
        // different section. A Hide never changes the loaded section.
        if ((this.StoreController.RequiresRefresh && action == PanelActions.Show) || (this.StoreController.Shop != shop && action == PanelActions.Show))
        {
            StoreController.LoadShop(shop);
        }

        // This goes through the public Transition, so allowTransition and the async cancel are
        // checked a second time, and the background is never dimmed for shop sections.
        return Transition(Panels.ShopSubPanel, action, transitionFinishedHandler);
    }

    /// <summary>
    /// Processes a transition for the ares defined, and if the requested panel
    /// is already the active panel.
    /// </summary>
    /// <param name="requestedPanel">Requested panel Id.</param>
    /// <param name="action">Show, Hide, or None for no action.</param>
    /// <param name="dimBackground">If true, sets backdim enabled.</param>
    /// <param name="transitionFinishedHandler">Delegate method to call after transition completed.</param>
    private bool TransitionPanel(Panels requestedPanel, PanelActions action, bool dimBackground, EventHandler<TransitionFinishedEventArgs> transitionFinishedHandler, bool ignoreBurndown=false)
    {
        return this.TransitionPanel(new Panels[] {requestedPanel}, action, dimBackground, transitionFinishedHandler, ignoreBurndown);
    }

    private bool TransitionPanel(Panels[] requestedPanels, PanelActions action, bool dimBackground, EventHandler<TransitionFinishedEventArgs> transitionFinishedHandler, bool ignoreBurndown=false) {
        // Show requests that arrive within showBurndownSecs of an earlier show are dropped and
        // return false. Hide requests and ignoreBurndown calls always go through.
        if (!ignoreBurndown && action == PanelActions.Show && isTransitionInProgress) {
            return false;
        }

        for (int i = 0, count = requestedPanels.Length; i < count; i++) {
            Panels panelType = requestedPanels[i];
            var panel = GetPanel(panelType);
            if (panel != null) {
                PanelActions curAction = action;
                switch (curAction) {
                    case PanelActions.Show:
                        ShowPanel(panel, panelType, transitionFinishedHandler);
                        // Only panels listed in BIPanelMap report a screen view, and the report
                        // happens on each Show request, before the show animation finishes.
                        if (BIPanelMap.ContainsKey(panelType))
                            Dispatcher.FireEvent(this, new ScreenDisplayedEventArg(BIPanelMap[panelType]));
                        if (dimBackground) {
                            setBackDim(true);
                        }
                        break;
                    case PanelActions.Hide:
                        HidePanel(panel, panelType, transitionFinishedHandler);
                        // Hiding any panel removes the dim, even if another dimmed panel is still
                        // showing.
                        setBackDim(false);
                        break;
                    default:
                        break;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Processes a transition for the panel given using its associated HUDPrefabItem
    /// </summary>
    /// <param name="requestedPanel">The panel to transition to.</param>
    /// <param name="panel">HUDPrefabItem for given panel.</param>
    /// <param name="transitionFinishedHandler">Delegate method to call after transition completes.</param>
    private void ShowPanel(HUDPrefabItem panel, Panels requestedPanel, EventHandler<TransitionFinishedEventArgs> transitionFinishedHandler)
    {
        this.panelStates[panel] = PanelState.Showing;
        this.StartShowBurndown();
        // This is removed again by ShowTransitionFinished. It is added on every Show, so repeated
        // shows before the first one finishes stack copies that each remove themselves once.
        panel.ShowFinished += ShowTransitionFinished;

        if (transitionFinishedHandler != null)
        {
            // This one-shot wrapper removes itself after the first ShowFinished, so the caller's
            // handler runs once per Show request.
            HUDPrefabItem.ShowFinishedEventHandler tempHandler = null;
            tempHandler = new HUDPrefabItem.ShowFinishedEventHandler(delegate(object sender, EventArgs e) {
                transitionFinishedHandler(panel, new TransitionFinishedEventArgs(requestedPanel, RealmViewHUDManager.PanelActions.Show));
                panel.ShowFinished -= tempHandler;
            });
            panel.ShowFinished += tempHandler;
        }
        
        panel.Show();
    }

    /// <summary>
    /// Processes a transition for the panel given using its associated HUDPrefabItem
    /// </summary>
    /// <param name="requestedPanel">The panel to transition to.</param>
    /// <param name="panel">HUDPrefabItem for given panel.</param>
    /// <param name="transitionFinishedHandler">Delegate method to call after transition completes.</param>
    private void HidePanel(HUDPrefabItem panel, Panels requestedPanel, EventHandler<TransitionFinishedEventArgs> transitionFinishedHandler)
    {
        // The state moves to Hidden only when HideFinished or Deactivated fires; until then it
        // stays Hiding.
        this.panelStates[panel] = PanelState.Hiding;
        
        if (transitionFinishedHandler != null)
        {
            HUDPrefabItem.HideFinishedEventHandler tempHandler = null;
            tempHandler = new HUDPrefabItem.HideFinishedEventHandler(delegate(object sender, EventArgs e) {
                transitionFinishedHandler(panel, new TransitionFinishedEventArgs(requestedPanel, RealmViewHUDManager.PanelActions.Hide));
                panel.HideFinished -= tempHandler;
            });
            panel.HideFinished += tempHandler;
        }
        panel.Hide();
    }
    #endregion
    #region Public interface
#region Transitions
    public virtual bool Transition(Panels requestedPanel, PanelActions action, bool dimBackground, EventHandler<TransitionFinishedEventArgs> transitionFinishedHandler)
    {
        if (!allowTransition)
            return false;

        // Any transition that passes allowTransition while a ShowPanelWaitForResult is waiting
        // ends that wait with a false result, including a transition for the awaited panel itself.
        if (isAsyncTransitionInProgress)
        {
            isAsyncPanelHideRequested = true;
            asyncPanelResult = false;
        }
            
        if (IsShopPanel(requestedPanel))
            return TransitionShopPanel(requestedPanel, action, transitionFinishedHandler);
        
        else if (requestedPanel == Panels.Shop && action == PanelActions.Show && !IAPManager.Instance.IsPurchaseProductsLoaded())
        {
        	IAPManager.Instance.ReloadPurchaseProducts();
        }
        
        return TransitionPanel(requestedPanel, action, dimBackground, transitionFinishedHandler);
    }

    /// <summary>
    /// Skip checks and transition to the panel specified immediately.
    /// </summary>
    /// <param name="requestedPanel">Requested panel.</param>
    /// <param name="action">Action.</param>
    public bool TransitionImmediately(Panels requestedPanel, PanelActions action, EventHandler<TransitionFinishedEventArgs> transitionFinishedDelegate)
    {
        return this.TransitionPanel(requestedPanel, action, false, transitionFinishedDelegate, true);
    }

    /// <summary>
    /// Skip checks and transition to the panel specified immediately.
    /// </summary>
    /// <param name="requestedPanel">Requested panel.</param>
    /// <param name="action">Action.</param>
    public bool TransitionImmediately(Panels requestedPanel, PanelActions action)
    {
        return this.TransitionPanel(requestedPanel, action, false, null, true);
    }

    /// <summary>
    /// Skip checks and transition to the panel specified immediately.
    /// </summary>
    /// <param name="requestedPanel">Requested panel.</param>
    /// <param name="action">Action.</param>
    public bool Transition(Panels[] requestPanels, PanelActions action)
    {
        return this.TransitionPanel(requestPanels, action, false, null);
    }

    /// <summary>
    /// Interface for transitioning from one screen to a new screen.
    /// </summary>
    /// <param name="requestedPanel">Requested panel ID</param>
    /// <param name="action">Show, Hide.  Do nothing if None.</param>
    public bool Transition(Panels requestedPanel, PanelActions action)
    {
        return Transition(requestedPanel, action, false, null);
    }

    /// <summary>
    /// Interface for transitioning from one screen to a new screen.
    /// Defaults to no effects..
    /// </summary>
    /// <param name="requestedPanel">Requested panel ID</param>
    /// <param name="requestedAction">Show, Hide.  Do nothing if None.</param>
    /// <param name="dimBackground">If set to <c>true</c> dim background.</param>
    public bool Transition(Panels requestedPanel, PanelActions action, bool dimBackground)
    {
        return Transition(requestedPanel, action, dimBackground, null);
    }

    /// <summary>
    /// Interface for transitioning from one screen to a new screen.
    /// Defaults to no effects.
    /// </summary>
    /// <param name="requestedPanel">Requested panel ID</param>
    /// <param name="requestAction">Show, Hide.  Do nothing if None.</param>
    /// <param name="transitionFinishedDelegate">The Delegate to call when the transition is over.</param>
    public bool Transition(Panels requestPanel, PanelActions action, EventHandler<TransitionFinishedEventArgs> transitionFinishedDelegate)
    {
        return Transition(requestPanel, action, false, transitionFinishedDelegate);
    }
    #endregion

    #region Misc. Interfaces.
    private bool isAsyncTransitionInProgress;
    private bool isAsyncPanelHideRequested;
    private bool asyncPanelResult;
    private Panels asyncPanel;

    /// <summary>
    /// This coroutine shows a panel on its own and waits until HideAsyncPanel or another Transition
    /// ends the wait. Its final yielded value is the result. The current layout is saved and then
    /// reset to the defaults, so it can be restored afterwards.
    /// </summary>
    public virtual IEnumerator ShowPanelWaitForResult(Panels requestedPanel, bool dimBackground = false)
    {
        bool needsTransition = false;
        // If the panel is already Visible, the layout is neither saved nor restored, and the panel
        // stays shown after the wait ends.
        if (GetPanelState(requestedPanel) != PanelState.Visible) {
            needsTransition = true;
            SaveState();
            ResetPanels();
            Transition(requestedPanel, PanelActions.Show, dimBackground);
        }

        // The hide flag is cleared only after the Transition above, so the Show made here does not
        // cancel its own wait.
        isAsyncPanelHideRequested = false;
        isAsyncTransitionInProgress = true;
        // We show the panel and let the regular scripting handle it.
        asyncPanel = requestedPanel;
        while (!isAsyncPanelHideRequested)
        {
            yield return null;
        } 
        isAsyncTransitionInProgress = false;
        asyncPanel = Panels.None;

        if (needsTransition) {
            // The dim flag is inverted on Hide, but that flag only matters for Show. RestoreState
            // then clears the dim anyway.
            Transition(requestedPanel, PanelActions.Hide, !dimBackground);
            RestoreState();
        }
        yield return asyncPanelResult;
    }

    /// <summary>
    /// Calls made outside ShowPanelWaitForResult only log an error and leave the result unchanged.
    /// </summary>
    public void HideAsyncPanel(bool result) {
        if (isAsyncTransitionInProgress)
        {
            asyncPanelResult = result;
            isAsyncPanelHideRequested = true;
        }
        else
        {
            Debug.LogError("You must call ShowPanelWaitForResult before called HideAsyncPanel");
        }
    }
    public bool isAyncPanelShowing
    {
        get
        {
            return this.isAsyncTransitionInProgress;
        }
    }
    public Panels AsyncPanel
    {
        get
        {
            return this.asyncPanel;
        }
    }

    public bool AsyncPanelResult
    {
        get { return this.asyncPanelResult; }
        set { this.asyncPanelResult = value; }
    }

    /// <summary>
    /// Swap the specified fromPanel and toPanel.
    /// </summary>
    /// <param name="fromPanel">Panel to remove.</param>
    /// <param name="toPanel">Panel to add.</param>
    /// <param name="onShowFinished">Delegate to run after the swap is complete.</param>
    public virtual void Swap(Panels fromPanel, Panels toPanel, HUDPrefabItem.ShowFinishedEventHandler onShowFinished = null)
    {
        PanelState fromState = this.GetPanelState(fromPanel);
        PanelState toState = this.GetPanelState(toPanel);

        bool isVisible = (fromState == PanelState.Visible);
        bool isHiddenOrUnknown = (toState == PanelState.Hidden || toState == PanelState.Unknown);
        // This needs the from panel Visible and the to panel Hidden or Unknown. For shop sections,
        // states come from the section-aware GetPanelState overload.
        if (!isVisible || !isHiddenOrUnknown) {
            Debug.LogWarning(string.Format("fromPanel ({0}) isn't visible ({1}) and/or toPanel ({2}) isn't hidden/unknown ({3}). Bailing.", fromPanel, fromState, toPanel, toState));
            return;
        }

        HUDPrefabItem from = this.GetPanel(fromPanel);
        HUDPrefabItem to = this.GetPanel(toPanel);

        if (from != null) {
            if (to != null) {
                // Each handler is held in a local so it can remove itself, even when a second Swap
                // starts before the first finishes.
                HUDPrefabItem.HideFinishedEventHandler hideHandler = null;
                hideHandler = delegate(object sender, EventArgs e) {
                    from.HideFinished -= hideHandler;
                    if (onShowFinished != null) {
                        HUDPrefabItem.ShowFinishedEventHandler showHandler = null;
                        showHandler = delegate(object sender2, EventArgs e2) {
                            to.ShowFinished -= showHandler;
                            onShowFinished(sender2, EventArgs.Empty);
                        };
                        this.showFinishedDelegate = showHandler;
                        to.ShowFinished += showHandler;
                    }
                    // The to panel shows only after from's HideFinished fires. These direct Show
                    // and Hide calls skip the panelStates updates and the burndown used by
                    // Transition.
                    to.Show();
                };
                this.hideFinishedDelegate = hideHandler;
                from.HideFinished += hideHandler;
            }
            from.Hide();
        } else if (to != null) {
            to.Show();
        }
    }

    HUDPrefabItem.HideFinishedEventHandler hideFinishedDelegate;
    HUDPrefabItem.ShowFinishedEventHandler showFinishedDelegate;
    public virtual void SwapWithNoEffects(Panels fromPanel, Panels toPanel)
    {
        HUDPrefabItem from = this.GetPanel(fromPanel);
        HUDPrefabItem to = this.GetPanel(toPanel);

        if (from != null && to != null) {
            // The tween and bounce are turned off only for this synchronous Show call. They are
            // restored right after, so later shows animate again.
            bool oldUseBounce = to.useBounce;
            UITweener oldTransitionTween = to.transitionTween;
            to.useBounce = false;
            to.transitionTween = null;
            to.Show();
            // The coroutine runs on the to panel so the delayed hide is tied to the panel that
            // stays active; the hide happens at end of frame, after the new panel has appeared.
            to.StartCoroutine(DelayHide(from));
            to.useBounce = oldUseBounce;
            to.transitionTween = oldTransitionTween;
        }
    }
    #endregion
#endregion

    #region Implementation Details
    // Use this for initialization
    protected override void Awake()
    {
        // Forcing delayCreate to false before base.Awake makes the base create panels up front, so
        // the controller lookups below can find their components.
        this.delayCreate = false;
        base.Awake();

        // HACK: Duplicate from below
        if (this.delayCreate == false && Application.isPlaying)
        {
            // We are going to find each controller and store it for later use.
            this.FindChildController<GUIStoreController>();
            this.FindChildController<UpgradeUnitDialog>();
        }

        // Setup the screens to be visible on start
        for (int i = 0, count = this.panelSetup.Count; i < count; i++)
        {
            if (this.defaultPanels.Contains(this.panelSetup[i].ID))
            {
                HUDPrefabItem item = this.createdObjects[this.panelSetup[i].HUDPrefabIndex];
                if (item == null)
                {
                    item = this.InstantiatePrefab(this.childPrefabs[this.panelSetup[i].HUDPrefabIndex]);
                    item.Initialize();
                    this.createdObjects[this.panelSetup[i].HUDPrefabIndex] = item;
                    item.gameObject.SetActive(true);
                }
            }
        }

        // Hook up the events
        for (int i = 0; i < this.createdObjects.Count; i++)
        {
            HUDPrefabItem item = this.createdObjects[i];
            if (item != null)
            {
                item.HideFinished += OnPanelHideFinished;
                item.ShowFinished += OnPanelShowFinished;
                item.Deactivated += OnPanelDeactivated;
            }
        }
    }

    private void setBackDim(bool enabled)
    {
        if (this.backDim == null)
            return;

        this.backDim.gameObject.SetActive(enabled);
    }

    #region Cache Controllers
    Dictionary<Type, ELNERO_MonoBehaviour> _foundControllers = new Dictionary<Type, ELNERO_MonoBehaviour>();
    /// <summary>
    /// Results are cached by type. A failed lookup is not cached, so it searches again on the next
    /// call.
    /// </summary>
    private T GetController<T>() where T : ELNERO_MonoBehaviour
    {
        if (this._foundControllers.ContainsKey(typeof(T)))
        {
            return this._foundControllers[typeof(T)] as T;
        }

        this.FindChildController<T>();

        if (this._foundControllers.ContainsKey(typeof(T)))
        {
            return this._foundControllers[typeof(T)] as T;
        }
        return null;
    }
    /// <summary>
    /// Only the first created panel holding exactly one component of this type is used; a panel
    /// with two or more is skipped. Because Dictionary.Add throws on a duplicate key, callers must
    /// check the cache first.
    /// </summary>
    private void FindChildController<T>() where T : ELNERO_MonoBehaviour
    {
        for (int i = 0, count = this.createdObjects.Count; i < count; i++)
        {
            HUDPrefabItem item = this.createdObjects[i];
            if (item != null)
            {
                T[] controllers = item.gameObject.GetComponentsInChildren<T>(true);
                if (controllers != null && controllers.Length == 1)
                {
                    this._foundControllers.Add(typeof(T), controllers[0] as ELNERO_MonoBehaviour);
                    break;
                }
            }
        }
    }

    /// <summary> Gets the StoreController. </summary>
    public GUIStoreController StoreController
    {
        get
        {
            // With delayed creation, the owning panel is built first so the controller search has
            // something to find.
            if (this.delayCreate)
                this.GetPanel(Panels.ShopSubPanel);
                
            return this.GetController<GUIStoreController>();
        }
    }


    /// <summary> Gets the UnitInfoAndUpgradeDialog. </summary>
    public UpgradeUnitDialog UnitInfoAndUpgradeDialog
    {
        get
        {
            if (this.delayCreate)
                this.GetPanel(Panels.UpgradeTroopsDialog);

            return this.GetController<UpgradeUnitDialog>();
        }
    }

    #endregion

    #region Interface methods
    /// <summary>
    /// This creates the panel lazily on first request, and the new panel stays inactive until it is
    /// shown. It returns null for an unknown ID or a negative prefab index. Only the first
    /// panelSetup entry for an ID is used.
    /// </summary>
    public HUDPrefabItem GetPanel(Panels requestedPanel)
    {
        HUDPrefabItem item = null;
        for (int i = 0, count = this.panelSetup.Count; i < count; i++)
        {
            PanelObject panel = this.panelSetup[i];
            if (panel.ID == requestedPanel && panel.HUDPrefabIndex >= 0)
            {
                item = this.createdObjects[panel.HUDPrefabIndex];
                if (item == null)
                {
                    item = this.InstantiatePrefab(this.childPrefabs[panel.HUDPrefabIndex]);
                    item.Initialize();
                    item.HideFinished += OnPanelHideFinished;
                    item.ShowFinished += OnPanelShowFinished;
                    item.Deactivated += OnPanelDeactivated;
                    this.createdObjects[panel.HUDPrefabIndex] = item;
                }
                break;
            }
        }
        return item;
    }

    IEnumerator DelayHide(HUDPrefabItem toHide)
    {
        // Each effect setting is saved and disabled so the hide is instant and does not toggle
        // chat visibility. Afterwards the settings are restored.
        bool useBounce = toHide.useBounce;
        bool hideChat = toHide.hideChatWhenVisible;
        UITweener tween = toHide.transitionTween;
        toHide.useBounce = false;
        toHide.hideChatWhenVisible = false;
        toHide.transitionTween = null;

        yield return waitForEndOfFrame;

        toHide.Hide();

        toHide.useBounce = useBounce;
        toHide.hideChatWhenVisible = hideChat;
        toHide.transitionTween = tween;
    }

    // Occurs when the transition is complete and the panel is active
    void ShowTransitionFinished(object sender, EventArgs e)
    {
        HUDPrefabItem item = sender as HUDPrefabItem;
        if (item != null)
            item.ShowFinished -= ShowTransitionFinished;
    }

    void OnPanelShowFinished(object sender, EventArgs arg)
    {
        HUDPrefabItem item = sender as HUDPrefabItem;
        if (item != null)
            this.panelStates[item] = PanelState.Visible;            
    }

    // Occurs when the hide transition of the HUDPrefabItem is complete.
    void OnPanelHideFinished(object sender, EventArgs arg)
    {
        HUDPrefabItem item = sender as HUDPrefabItem;
        if (item != null)
            this.panelStates[item] = PanelState.Hidden;        
    }

    // Occurs after the HUDPrefabItem is fully deactivated.
    void OnPanelDeactivated(object sender, EventArgs arg)
    {
        HUDPrefabItem item = sender as HUDPrefabItem;
        if (item != null)
            this.panelStates[item] = PanelState.Hidden;
    }

    IEnumerator DoShowBurnDown()
    {
        yield return waitForShowBurndownSecs;
        
        this.isTransitionInProgress = false;
    }

    /// <summary>
    /// Only one burndown runs at a time. While it is pending, further shows do not extend it, so
    /// the Show lock lasts showBurndownSecs from the first show, not from the latest one.
    /// </summary>
    void StartShowBurndown()
    {
        if (this.isTransitionInProgress)
            return;

        this.showCount++;
        
        base.StartCoroutine(DoShowBurnDown());
    }

    void ResetBurndown()
    {
        // StopCoroutine by name only stops coroutines that were started by name, while
        // StartShowBurndown passes an IEnumerator. The next line still clears showCount, which
        // releases the Show lock either way.
        base.StopCoroutine("DoShowBurnDown");
        this.isTransitionInProgress = false;
    }
    #endregion

    #region Invoke when inactive
    /// <summary>
    /// This holds the single pending idle action; it is cleared once the action runs.
    /// </summary>
    private IEnumerator pendingAction = null;
    
    /// <summary>
    /// This returns false and drops the action if one is already waiting. A null action is accepted
    /// and just clears the slot.
    /// </summary>
    public bool CallWhenInactive(Action action)
    {
        bool success = false;
        if (pendingAction == null)
        {
            pendingAction = InvokeWhenInactive(action);
            StartCoroutine(pendingAction);
            success = true;
        }
        return success;
    }

    /// <summary>
    /// Any selected building or any active panel counts as activity. MainRealmView and
    /// BuildingPanel do not count, since they are the normal idle screen.
    /// </summary>
    private bool ArePanelsActive() {
        if (BaseBuildingManager.Instance.AreBuildingsSelected) {
            return true;
        }

        for (int i = 0; i < panelSetup.Count; i++) {
            PanelObject panel = panelSetup[i];
            if (panel != null && panel.HUDPrefabIndex >= 0 && panel.ID != Panels.MainRealmView && panel.ID != Panels.BuildingPanel && createdObjects[panel.HUDPrefabIndex] != null && createdObjects[panel.HUDPrefabIndex].gameObject.activeInHierarchy) {
                return true;
            }
        }
        return false;
    }

    private IEnumerator InvokeWhenInactive(Action action)
    {
        if (action != null)
        {
            float inactivityStartTime = Time.time;
            // The action runs after 2 seconds with no active panels and no touch or key press.
            // Each of those resets the timer; for example, a tap at 1.5s pushes the run to 3.5s at
            // the earliest.
            while (Time.time - inactivityStartTime < 2f) 
            { 
                yield return null; 

                if (ArePanelsActive()) {
                    inactivityStartTime = Time.time;
                    continue;
                }

                if (Input.touchCount > 0 || Input.anyKeyDown)
                    inactivityStartTime = Time.time;
            }
            action();
        }
        pendingAction = null;
    }
    #endregion
    #endregion
    #endregion

    #region Legacy support
    /// <summary>
    /// This maps panels to screen-view names. Both upgrade panels report the same screen, and
    /// panels not listed send no report.
    /// </summary>
    private Dictionary<Panels, ScreenNames> BIPanelMap = new Dictionary<Panels, ScreenNames>
    {
        {Panels.Shop, ScreenNames.StoreHub},
        {Panels.PvP, ScreenNames.QuestMap},
        {Panels.Friends, ScreenNames.FriendsScreen},
        {Panels.Settings, ScreenNames.Settings},

        {Panels.Info, ScreenNames.BuildingInfo},
        {Panels.UpgradeBuilding, ScreenNames.UpgradeBuilding},
        {Panels.UpgradeStronghold, ScreenNames.UpgradeBuilding},
        {Panels.Warband, ScreenNames.ManageWarbands},
        {Panels.Training, ScreenNames.ManageBarracks},
        {Panels.Elders, ScreenNames.ManageElders},
        {Panels.UpgradeTroops, ScreenNames.UpgradeUnits},
        {Panels.Spells, ScreenNames.ManageSpells},
        {Panels.MapInfoPanel, ScreenNames.QuestMapLocationInfo},
        {Panels.QuestInfoPanel, ScreenNames.QuestMapQuestInfo},
        {Panels.HelpPanel, ScreenNames.HelpScreen},
        {Panels.ManageFaction, ScreenNames.ManageFactions},
        {Panels.Bastion, ScreenNames.ManageBasion}
    };
    #endregion
}
