/*
 * Turns game events into analytics events. StartSession subscribes one handler per event type on
 * the Dispatcher. Each handler builds an attribute dictionary, usually starting from
 * AddCorePlayerAttributes, and passes it to tagEvent, which flattens the values to strings and
 * sends them to Localytics when biEnabled is set. Many handlers also add to a shared
 * SessionSummary. That summary is sent as one event on app pause or RecordGameRestart, and a pause
 * also replaces it with a new one. Unity log errors and exceptions are routed into the same
 * GameError event. StartSession must run before the handlers or ReportAppLaunch, because it
 * creates the subscriptions and summaryEvent; OnDisable removes the same set of subscriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameData;
using MiniJSON;
using UnityEngine;
using GarleVel.Player;
using GarleVel.Realm;

/// <summary>
/// A single persistent instance reached through Singleton&lt;BIManager&gt;. Game code talks to it
/// by firing Dispatcher events, and calls its public methods directly only for launch, restart,
/// player id, friend counts and device reports.
/// </summary>
public class BIManager : Singleton<BIManager> {

	#region Event Types

    // Account events
    private const string EVT_APP_START = "LaunchApp";
	/// <summary>
	/// The string values are the event names the analytics service receives. Changing a value
	/// changes the name under which that event is reported; changing a constant's identifier does
	/// not.
	/// </summary>
	private const string EVT_REQUEST_FAILURE = "ServerError";
	private const string EVT_SESSION_SUMMARY = "SessionSummary";
	private const string EVT_INAPP_PURCHASE = "InAppPurchase";
	private const string EVT_VG_PURCHASE = "VirtualGoodPurchase";
	private const string EVT_LOGIN = "Login";
	private const string EVT_REALM_CREATED = "RealmCreation";
	private const string EVT_BLDG_COMPLETE = "BuildingComplete";
	private const string EVT_BLDG_UPGRADED = "BuildingUpgraded";
	private const string EVT_UNIT_UPGRADED = "UnitUpgraded";
	private const string EVT_SPELL_PURCHASE = "SpellPurchase";
	private const string EVT_SPELL_UPGRADED = "SpellUpgraded";
	private const string EVT_ACHIEVEMENT_EARNED = "AchievementEarned";
	private const string EVT_QUEST_BATTLE = "QuestBattleSummary";
	private const string EVT_PVP_BATTLE = "PvPBattleSummary";
	private const string EVT_FUX_STEP = "FirstUserXP";
	private const string EVT_APP_LAUNCH = "AppInitialized";
	private const string EVT_SCENE_LOAD = "Loading";
	private const string EVT_CRYSTAL_SPEND_MILESTONE = "CrystalSpend";
	private const string EVT_PVP_REALM_SKIP = "PvpRealmSkip";
	private const string EVT_CRYSTAL_USE = "CrystalUse";
	private const string EVT_CRYSTAL_EARN = "CrystalEarn";
	private const string EVT_CRYSTAL_BALANCE = "CrystalBalance";
	private const string EVT_GAME_ERROR = "GameError";
	private const string EVT_INVITE_SENT = "InviteSent";
	private const string EVT_IRONITE_SPENT = "IroniteSpent";
	private const string EVT_GOLD_SPENT = "GoldSpent";
	private const string EVT_XP_EARNED = "XPEarned";
	private const string EVT_BG_BATTLE = "BGBattleSummary";
	private const string EVT_CHAT_PANEL_OPENED = "ChatPanelOpened";
	private const string EVT_CHAT_PANEL_CLOSED = "ChatPanelClosed";
	private const string EVT_CHAT_MESSAGE_POSTED = "ChatMessagePosted";
	private const string EVT_CHAT_MESSAGE_REPORTED = "ChatMessageReported";
	private const string EVT_BG_FIGHT_TRIGGERED = "BGFightTriggered";
	private const string EVT_BG_VOTE_CAST = "BGVoteCast";
	private const string EVT_BG_SWITCH_FACTION = "BGSwitchFaction";
	private const string EVT_BG_SELECT_FACTION = "BGSelectFaction";
	private const string EVT_BG_CHANGE_DIFFICULTY = "BGChangeDifficulty";
	private const string EVT_VIEW_REPLAY = "ViewReplay";
	private const string EVT_CLAIM_REWARD = "ClaimReward";
	private const string EVT_GUILD_SUMMARY = "GuildStatus";
	private const string EVT_GUILD_CREATE = "GuildCreate";
	private const string EVT_GUILD_JOIN_REQ_HANDLED = "GuildHandleJoinRequest";
	private const string EVT_GUILD_LEAVE = "GuildLeave";
	private const string EVT_GUILD_KICK = "GuildKick";
	private const string EVT_GUILD_PRIVATE_MESSAGE = "GuildPrivateMessage";
	private const string EVT_GUILD_DONATE_UNITS = "GuildDonateUnits";
	private const string EVT_GUILD_REQUEST_UNITS = "GuildRequestUnits";
	/// <summary>
	/// Sent only by SendDeviceUnsupportedEvent, which game code calls directly rather than through
	/// a Dispatcher event.
	/// </summary>
	private const string EVT_UNSUPPORTED_DEVICE	= "UnsupportedDevice";

    #endregion

    #region Member fields
    /// <summary>
    /// Filled in SingletonAwake with five entries. OnSceneChange tags a screen and a load event
    /// only for scenes found here; any other scene is silently ignored.
    /// </summary>
    private Dictionary<GameScene,ScreenNames> scenesToScreenTags; // Maps scenes to screen type bi argument

    /// <summary>
    /// Null until StartSession runs, so most handlers check for null before touching it.
    /// OnApplicationPause replaces it with a fresh instance after each flush, so any count always
    /// covers only the current foreground stretch.
    /// </summary>
    private SessionSummary summaryEvent;

    /// <summary>
    /// Gates only the Localytics calls. logEvent, session-summary counting and the Facebook calls
    /// in OnInAppPurchase and OnRealmLevelUp still run when it is false.
    /// </summary>
    private bool biEnabled = true;

    #endregion
    #region Error logging utilities
    /// <summary>
    /// Shared by every caller. It is passed straight to tagEvent for the LaunchApp event, so it
    /// must stay unmodified or later launches would carry stale keys.
    /// </summary>
    private static  Dictionary<string, object>  emptyDictionary =
        new Dictionary<string, object> ();
    private static List<string>             emptyList =
        new List<string> ();
    /// <summary>
    /// One pooled args object reused by every LogClientError call. A subscriber that keeps a
    /// reference past the call will see the next call's type and message.
    /// </summary>
    private static GameClientErrorEventArgs ClientError =
        new GameClientErrorEventArgs (GameClientErrorEventArgs.ErrorType.Undefined, string.Empty);
    /// <summary>
    /// Static entry point that needs no instance reference. It reaches OnGameClientError only
    /// through the Dispatcher, so nothing is reported until StartSession has subscribed.
    /// </summary>
    public  static void                     LogClientError (   object sender,
        GameClientErrorEventArgs.ErrorType error,
        string                           msg)
    {
        // re-use our pooled args package and fire the client error event
        ClientError.type    = error;
        ClientError.message = msg;
        Dispatcher.FireEvent (sender, ClientError);
    }
    #endregion
	#region Init
	/// <summary>
	/// Runs once when the singleton wakes. DontDestroyOnLoad keeps this object, its subscriptions
	/// and the running session summary alive across scene loads. The log hook is attached here
	/// rather than in StartSession, so errors logged before a session starts are still reported.
	/// </summary>
	protected override void SingletonAwake() {
		DontDestroyOnLoad (this);

		// Built with GameSceneComparer.Comparer rather than the default equality comparer for the
		// enum key.
		scenesToScreenTags = new Dictionary<GameScene,ScreenNames>(GameSceneComparer.Comparer);
		scenesToScreenTags[GameScene.BattleView] = ScreenNames.BattleView;
		scenesToScreenTags[GameScene.CreateFactionView] = ScreenNames.SelectFaction;
		scenesToScreenTags[GameScene.IntroMovieView] = ScreenNames.IntroMovie;
		scenesToScreenTags[GameScene.RealmView] = ScreenNames.RealmView;
		scenesToScreenTags[GameScene.SplashScreen] = ScreenNames.SplashScreen;

		// Catch exceptions and report as game client errors
		Application.logMessageReceived += HandleExceptions;
	}
	/// <summary>
	/// Receives every Unity log message but only acts on Exception and Error types; warnings and
	/// plain logs are dropped. The data string is "type:condition:stackTrace", for example
	/// "Exception:&lt;message&gt;:&lt;stack&gt;". It calls OnGameClientError directly instead of
	/// going through the Dispatcher, so it works even before StartSession. It builds fresh args
	/// rather than the pooled ClientError.
	/// </summary>
	private void HandleExceptions (string condition, string stackTrace, LogType type) {
		if (type == LogType.Exception || type == LogType.Error) {
			var errorType = type == LogType.Exception ? GameClientErrorEventArgs.ErrorType.ClientException :
				GameClientErrorEventArgs.ErrorType.ClientError;
			var data = string.Format ("{0}:{1}:{2}", type, condition, stackTrace);
			var args = new GameClientErrorEventArgs (errorType, data);
			// AddCorePlayerAttributes reports its own failures with LogWarning, which the type
			// filter above ignores. A failing attribute lookup inside this error report therefore
			// does not re-enter this handler.
			OnGameClientError (this, args);
		}
	}
	/// <summary>
	/// Detaches the log hook registered in SingletonAwake before the base singleton teardown runs.
	/// Game-event subscriptions are removed separately in OnDisable.
	/// </summary>
	protected override void OnDestroy () {
		Application.logMessageReceived -= HandleExceptions;
		base.OnDestroy ();
	}
    public void Init() {
        // do nothing but we'll start listening for events in StartSession
    }

    /// <summary>
    /// Opens a Localytics session when enabled and creates a new SessionSummary, which discards any
    /// counts gathered before. It then subscribes every handler and ends by tagging LaunchApp.
    /// </summary>
    public void StartSession()
    {
        debug ("Start BI Session");
		if (biEnabled) {
			Localytics.OpenSession ();
		}
		// Created before the subscriptions below, so no handler can be called while summaryEvent
		// is still null from this method.
		summaryEvent = new SessionSummary();

        debug ("Subscribe to Game Events");
		// Subscribe to all game events
		Dispatcher.Subscribe<GameServer.RequestFailureEventArgs> (OnGameServerRequestFail);
		Dispatcher.Subscribe<SceneChangeEventArg> (OnSceneChange);
		Dispatcher.Subscribe<ScreenDisplayedEventArg> (OnScreenDisplayed);
		Dispatcher.Subscribe<InAppPurchaseEvent> (OnInAppPurchase);
		Dispatcher.Subscribe<VGPurchaseEvent> (OnVirtualGoodPurchased);
		Dispatcher.Subscribe<LoginCompleteEventArg> (OnLoginComplete);
		Dispatcher.Subscribe<NewRealmCreatedEventArg> (OnNewRealmCreated);
		Dispatcher.Subscribe<XPGainedEventArgs> (OnXPGain);
		Dispatcher.Subscribe<RealmLevelUpEventArgs> (OnRealmLevelUp);
		Dispatcher.Subscribe<CurrencyBalanceChangeEventArg> (onCurrencyChange);
		Dispatcher.Subscribe<BuildingUpgradedEventArgs> (OnBuildingUpgrade);
		Dispatcher.Subscribe<MultipleBuildingUpgradedEventArgs> (OnMultipleBuildingsUpgraded);
		Dispatcher.Subscribe<BuildingConstructionCompleteEventArgs> (OnBuildingConstruction);
		Dispatcher.Subscribe<ReputationChangeEventArg> (onRepChange);
		Dispatcher.Subscribe<AchievementChangeEventArg> (OnAchievementChange);
		Dispatcher.Subscribe<UnitUpgradedEventArgs> (OnUnitUpgrade);
		Dispatcher.Subscribe<SpellPurchasedEventArgs> (OnSpellPurchased);
		Dispatcher.Subscribe<SpellUpgradedEventArgs> (OnSpellUpgrade);
		Dispatcher.Subscribe<FUXStepCompleteEventArgs> (OnFuxStepComplete);
        Dispatcher.Subscribe<AdHocCrystalSpendEvent> (OnAdHocCrystalSpend);
		Dispatcher.Subscribe<BattleCompletionEventArgs> (OnBattleEnd);
		Dispatcher.Subscribe<RealmSwitchEventArgs> (OnRealmSwitch);
		Dispatcher.Subscribe<AchievementClaimedEventArg> (OnAchievementClaimed);
		Dispatcher.Subscribe<DailyBonusClaimedEventArgs>(OnDailyBonusClaim);
		Dispatcher.Subscribe<InviteSentEventArgs>(OnInviteSent);
		Dispatcher.Subscribe<GameClientErrorEventArgs>(OnGameClientError);
		Dispatcher.Subscribe<ChatMessageReportedEventArgs>(OnChatMessageReported);
		Dispatcher.Subscribe<ChatMessagePostedEventArgs>(OnChatMessagePosted);
		Dispatcher.Subscribe<BGVotePlacedEventArgs>(OnBGVotePlaced);
		Dispatcher.Subscribe<BGBattleTriggeredEventArgs>(OnBGBattleTriggered);
		Dispatcher.Subscribe<BGSelectFactionEventArgs>(OnBGFactionSelect);
		Dispatcher.Subscribe<BGDifficultyChangedEventArgs>(OnBGDifficultyChanged);
		Dispatcher.Subscribe<ViewReplayEventArgs>(OnViewReplay);
		Dispatcher.Subscribe<BattleAbortedEventArgs>(OnBattleAborted);
		Dispatcher.Subscribe<RewardClaimedEventArgs>(OnRewardClaimed);

		// Start of session event
        tagEvent (EVT_APP_START, emptyDictionary);
    }
    /// <summary>
    /// Unity calls this when the component is disabled or destroyed. The list must mirror the
    /// subscriptions in StartSession one for one, or a handler would keep firing on a disabled
    /// instance. The log hook is not removed here; that happens in OnDestroy.
    /// </summary>
    private void OnDisable() {
        Dispatcher.Unsubscribe<GameServer.RequestFailureEventArgs> (OnGameServerRequestFail);
        Dispatcher.Unsubscribe<SceneChangeEventArg> (OnSceneChange);
        Dispatcher.Unsubscribe<ScreenDisplayedEventArg> (OnScreenDisplayed);
        Dispatcher.Unsubscribe<InAppPurchaseEvent> (OnInAppPurchase);
        Dispatcher.Unsubscribe<VGPurchaseEvent> (OnVirtualGoodPurchased);
        Dispatcher.Unsubscribe<LoginCompleteEventArg> (OnLoginComplete);
        Dispatcher.Unsubscribe<NewRealmCreatedEventArg> (OnNewRealmCreated);
        Dispatcher.Unsubscribe<XPGainedEventArgs> (OnXPGain);
		Dispatcher.Unsubscribe<RealmLevelUpEventArgs> (OnRealmLevelUp);
        Dispatcher.Unsubscribe<CurrencyBalanceChangeEventArg> (onCurrencyChange);
        Dispatcher.Unsubscribe<BuildingUpgradedEventArgs> (OnBuildingUpgrade);
        Dispatcher.Unsubscribe<MultipleBuildingUpgradedEventArgs> (OnMultipleBuildingsUpgraded);
        Dispatcher.Unsubscribe<BuildingConstructionCompleteEventArgs> (OnBuildingConstruction);
        Dispatcher.Unsubscribe<ReputationChangeEventArg> (onRepChange);
        Dispatcher.Unsubscribe<AchievementChangeEventArg> (OnAchievementChange);
        Dispatcher.Unsubscribe<UnitUpgradedEventArgs> (OnUnitUpgrade);
        Dispatcher.Unsubscribe<SpellPurchasedEventArgs> (OnSpellPurchased);
        Dispatcher.Unsubscribe<SpellUpgradedEventArgs> (OnSpellUpgrade);
        Dispatcher.Unsubscribe<FUXStepCompleteEventArgs> (OnFuxStepComplete);
        Dispatcher.Unsubscribe<AdHocCrystalSpendEvent> (OnAdHocCrystalSpend);
        Dispatcher.Unsubscribe<BattleCompletionEventArgs> (OnBattleEnd);
        Dispatcher.Unsubscribe<RealmSwitchEventArgs> (OnRealmSwitch);
        Dispatcher.Unsubscribe<AchievementClaimedEventArg> (OnAchievementClaimed);
        Dispatcher.Unsubscribe<DailyBonusClaimedEventArgs>(OnDailyBonusClaim);
        Dispatcher.Unsubscribe<InviteSentEventArgs>(OnInviteSent);
        Dispatcher.Unsubscribe<GameClientErrorEventArgs>(OnGameClientError);
        Dispatcher.Unsubscribe<ChatMessageReportedEventArgs>(OnChatMessageReported);
        Dispatcher.Unsubscribe<ChatMessagePostedEventArgs>(OnChatMessagePosted);
        Dispatcher.Unsubscribe<BGVotePlacedEventArgs>(OnBGVotePlaced);
        Dispatcher.Unsubscribe<BGBattleTriggeredEventArgs>(OnBGBattleTriggered);
        Dispatcher.Unsubscribe<BGSelectFactionEventArgs>(OnBGFactionSelect);
        Dispatcher.Unsubscribe<BGDifficultyChangedEventArgs>(OnBGDifficultyChanged);
        Dispatcher.Unsubscribe<ViewReplayEventArgs>(OnViewReplay);
        Dispatcher.Unsubscribe<BattleAbortedEventArgs>(OnBattleAborted);
        Dispatcher.Unsubscribe<RewardClaimedEventArgs>(OnRewardClaimed);
    }
	#endregion
    #region Public interface

	/// <summary>
	/// Sets the Localytics customer id so later events are tied to this player; it does nothing
	/// when BI is disabled.
	/// </summary>
	public void SetPlayerId(string playerId) {
		if (biEnabled) {
			Localytics.CustomerId = playerId;
		}
	}

    /// <summary>
    /// Ignored before StartSession, since there is no summary yet. Platforms other than Facebook
    /// and GameCenter are ignored as well.
    /// </summary>
    public void SetFriendCount(GamePlatform platform, int count) {
        if (summaryEvent != null) {
            if (platform == GamePlatform.Facebook) {
                summaryEvent.fbFriendCount = count;
            }
            else if (platform == GamePlatform.GameCenter) {
                summaryEvent.gcFriendCount = count;
            }
        }
    }

    /// <summary>
    /// Only tags the milestone event. It neither checks nor sets the "milestone.c500" stat;
    /// onCurrencyChange does that around its own call.
    /// </summary>
    public void RecordCrystalSpend500Milestone() {
        var attrs = new Dictionary<string, object>();
        AddCorePlayerAttributes (attrs);
        attrs ["milestone"] = "500 Crystals";
        tagEvent (EVT_CRYSTAL_SPEND_MILESTONE, attrs);
    }

    /// <summary>
    /// Skips tracking while a FUXManager exists and reports the FUX incomplete. If no FUXManager
    /// exists, tracking proceeds normally.
    /// </summary>
    private void OnSceneChange(object sender, SceneChangeEventArg ev) {
        // Ignore scene-based screen changes during the FUX
        if (Singleton<FUXManager>.Exists() && !Singleton<FUXManager>.Instance.IsComplete) {
            debug ("Don't track load events during FUX: {0}", ev.scene);
            return;
        }

        var scene = ScreenNames.Undefined;
        // TryGetValue leaves scene as Undefined and the body is skipped for scenes missing from
        // scenesToScreenTags.
        if (scenesToScreenTags.TryGetValue (ev.scene, out scene)) {
            tagScreen (scene);

            // Also include a scene load event so we can track the loading time
            var attrs = new Dictionary<string, object>();
            AddCorePlayerAttributes (attrs);
            attrs["screen"] = ev.scene.ToString();
            // Load time is floored to whole seconds before bucketing; for example, 3.9 s becomes
            // 3, and the raw value sent is also 3.
            attrs["loadTime"] = DataBucketHelper.BucketTime ((int) Math.Floor(ev.loadTime));
            attrs["loadTimeRaw"] = (int) Math.Floor(ev.loadTime);
            tagEvent (EVT_SCENE_LOAD, attrs);
        }
    }

    /// <summary>
    /// Tags every displayed screen without filtering. Only the three store screens below count
    /// toward storeOpenCount.
    /// </summary>
    private void OnScreenDisplayed(object sender, ScreenDisplayedEventArg ev) {
        tagScreen (ev.screen);

        // Session tracking -- track store visits
        if (summaryEvent != null) {
            if (ev.screen == ScreenNames.StoreTreasure ||
                ev.screen == ScreenNames.StoreHub ||
                ev.screen == ScreenNames.StoreProtection) {
                summaryEvent.storeOpenCount++;
            }
        }
    }

    /// <summary>
    /// Counts every switch event and records the new realm in realmsPlayed. It does nothing before
    /// StartSession.
    /// </summary>
    private void OnRealmSwitch(object sender, RealmSwitchEventArgs ev) {
        // Track number of realms played in session
        if (summaryEvent != null) {
            summaryEvent.realmSwitchCount++;
            summaryEvent.realmsPlayed.Add(ev.newRealm);
        }
    }

    /// <summary>
    /// Sends no core player attributes, only step timing and skip flags.
    /// </summary>
    private void OnFuxStepComplete(object sender, FUXStepCompleteEventArgs ev) {
        // Use raw string names for this so we don't have to update the enum if we add/modify stages
        var attrs = new Dictionary<string, object> ();
        attrs ["step"] = ev.step.ToString();
        attrs ["runTime"] = DataBucketHelper.BucketTime ((int) Math.Floor(ev.durationSeconds));
        attrs ["runTimeRaw"] = (int) Math.Floor(ev.durationSeconds);
        // Booleans are sent as "yes"/"no" strings, the same convention as the compWithCrystal
        // fields elsewhere.
        attrs ["skipped"] = ev.skipped ? "yes" : "no";
        attrs ["movieSkipped"] = ev.skippedMovie ? "yes" : "no";

        tagEvent (EVT_FUX_STEP, attrs);
    }

    /// <summary>
    /// Adds oldValue minus newValue to the faction's running entry; for example, old 10 and new 7
    /// adds 3.
    /// </summary>
    private void onRepChange(object sender, ReputationChangeEventArg ev) {
        summaryEvent.reputation [ev.faction] +=
            ev.oldValue - ev.newValue;
    }

    /// <summary>
    /// Chooses a branch by the type of the sender. RealmInstance senders carry gold and ironite
    /// changes for one of the player's realms. PlayerAccount senders are only handled for crystals
    /// on the current account. Anything else, including account events for non-crystal currencies,
    /// falls to the final else and is only logged to the console.
    /// </summary>
    private void onCurrencyChange(object sender, CurrencyBalanceChangeEventArg ev) {
        // Process based on sender type
        if (sender is RealmInstance) {
            var realm = sender as RealmInstance;
            // Changes in realms that are not the player's own, or whose reason is DoNotTrack, are
            // ignored entirely.
            if (PlayerDataManager.Instance.IsPlayerRealm(realm.id) && ev.reason.reason != CurrencySpend.Reason.DoNotTrack) {
                // The summary receives the magnitude plus the IsSpend flag, so direction comes
                // from the flag and not from the sign of Diff.
                summaryEvent.logCurrencyChange (ev.currency, ev.IsSpend(), Mathf.Abs(ev.Diff()));

                // Track currency spent
                if ((ev.currency == ResourceCurrency.GOLD ||
                     ev.currency == ResourceCurrency.IRONITE)) {
                    if (ev.IsSpend()) {
                        var attrs = new Dictionary<string, object> ();
                        AddCorePlayerAttributes(attrs);
                        // Each amount is sent twice: bucketed for grouping and raw for exact
                        // values. Both balances are the realm's totals before and after the
                        // change.
                        attrs ["amount"] = DataBucketHelper.BucketCurrency (ev.currency, Mathf.Abs(ev.Diff()));
                        attrs ["amountRaw"] = Mathf.Abs(ev.Diff());
                        attrs ["postBalance"] = DataBucketHelper.BucketCurrency (ev.currency, ev.newBalance);
                        attrs ["postBalanceRaw"] = ev.newBalance;
                        attrs ["preBalance"] = DataBucketHelper.BucketCurrency (ev.currency, ev.prevBalance);
                        attrs ["preBalanceRaw"] = ev.prevBalance;
                        attrs ["reason"] = ev.reason.ToString();
                        string evt = (ev.currency == ResourceCurrency.GOLD ? EVT_GOLD_SPENT : EVT_IRONITE_SPENT);
                        tagEvent (evt, attrs);
                    }
                    // Track currency collected from mines
                    else if (ev.reason.reason == CurrencySpend.Reason.CollectedFromMine) {
                        // Only gains whose reason is CollectedFromMine reach this line, and Diff
                        // is passed without Mathf.Abs here.
                        summaryEvent.logCurrencyCollected(ev.currency, ev.Diff());
                    }
                }
            }
        }
        else if (sender is PlayerAccount && ev.currency == GameData.ResourceCurrency.CRYSTAL) {
            var account = sender as PlayerAccount;
            if (account.id.Equals (PlayerDataManager.Instance.GetAccount().id)) {
                summaryEvent.logCurrencyChange (ev.currency, ev.IsSpend(), Mathf.Abs(ev.Diff()));

                // Track when all crystals have been spent
                if (ev.IsSpend()) {
                    // The milestone fires at most once per account. It needs the stored
                    // "crystal.spent" total to be 500 or more and "milestone.c500" to not yet
                    // equal 1. For example, a total of 510 with no flag tags the event; a second
                    // spend finds the flag and skips.
                    int crystalsSpent = account.stats.GetInt("crystal.spent", 0);
                    bool mileStoneRecorded = account.stats.GetInt("milestone.c500", 0) == 1;
                    if (crystalsSpent >= 500 && !mileStoneRecorded) {
                        RecordCrystalSpend500Milestone();
                        // The flag is set locally before the server update. Later spends in this
                        // run skip the milestone even if the server request below fails.
                        account.stats["milestone.c500"] = 1;
						StartCoroutine(UpdatePlayerStat(account, "milestone.c500", 1));
                    }
                }
            }
        }
        else {
            Debug.Log ("Unknown sender of currency event: " + sender);
        }
    }

    /// <summary>
    /// Coroutine started from onCurrencyChange. It sends the stat update, yields one frame at a
    /// time until the request completes, and disposes the request when the using block exits. A
    /// failure is only logged; the local stat already set by the caller is not rolled back.
    /// </summary>
    private IEnumerator UpdatePlayerStat(PlayerAccount acct, string statKey, int newValue) {
        using (var request = new PlayerStatsUpdateRequest(statKey, newValue)) {
            request.SendToServer();
            while (!request.IsComplete) {
                yield return null;
            }
            bool success = (request.response != null && request.response.success);
            if (!success) {
                Debug.Log ("Failed to update player stats: " + request.GetErrorMessage());
            }
        }
    }

    /// <summary>
    /// Carries only the core attributes, which include the crystal balance when an account is
    /// present.
    /// </summary>
    private void RecordCrystalBalance(){
        var attrs = new Dictionary<string, object>();
        AddCorePlayerAttributes (attrs);
        tagEvent (EVT_CRYSTAL_BALANCE, attrs);
    }

    /// <summary>
    /// Does nothing when the player has no guild. Member-specific fields are added only when the
    /// current account is found in the guild, and guild-hall fields only when that member has hall
    /// data. Dates use ToShortDateString, so their format follows the device's current culture.
    /// </summary>
    private void RecordGuildSummary() {
        GuildData data = PlayerDataManager.Instance.Guild;
        if( data != null ) {
            var attrs = new Dictionary<string, object>();
            
            AddCorePlayerAttributes( attrs );
            
            attrs ["createDate"]    = data.GetCreationDate().ToShortDateString();
            attrs ["totalBattlesWon"]   = data.GetBattlesWon();
            attrs ["totalPoints"]       = data.GetPoints();
            attrs ["joinRule"]          = data.joinRule.ToString();
            attrs ["icon"]              = data.icon;
            attrs ["maxSize"]           = data.maxSize;
            attrs ["minLevel"]          = data.minLevel;
            attrs ["slogan"]            = data.slogan;
            
            GuildMemberData member      = data.GetMember( PlayerDataManager.Instance.GetAccount().id );
            
            if( member != null ) {
                attrs ["unitsDonated"]  = member.GetUnitsDonated();
                attrs ["unitsReceived"] = member.GetUnitsReceived();
                attrs ["pointsContributed"] = member.GetPoints();
                attrs ["joinDate"]          = member.join.ToShortDateString();
                GuildHallData ghd = member.ghd;
                
                if( ghd != null ) {
                    attrs["guildHallLevel"]  = ghd.level;
                    
                    if( ghd.units != null ) {
                        attrs["guildHallNumUnits"]= ghd.units.Count;
                    }
                }
            }
            
            tagEvent( EVT_GUILD_SUMMARY, attrs);
        }
    }

    /// <summary>
    /// Unity calls this with true on entering the background and false on returning. On pause it
    /// fills the final totals, sends the summary and a crystal balance event, starts a fresh
    /// summary, then sends the guild summary. On resume it bumps the "SCT" account stat and copies
    /// it into the new summary's sessionCount.
    /// </summary>
    private void OnApplicationPause(bool pausedOrExited) {
        // Save session as we go into or out of the background
        if (summaryEvent != null) {
            // Add final counts just before the event
            if (pausedOrExited) {
                debug ("App paused/ended, flushing session summary");

                // Realm and building totals are read only when PlayerDataManager exists. Otherwise
                // the summary is sent with whatever values it already holds.
                if (PlayerDataManager.Exists()) {
                    summaryEvent.realmCount = PlayerDataManager.Instance.RealmCount();
                    summaryEvent.strongholdLevel = PlayerDataManager.Instance.GetActiveRealm().BuildingManager.GetStrongholdLevel();
                    summaryEvent.buildingLevels = PlayerDataManager.Instance.GetActiveRealm().BuildingManager.GetBuildingLevels(false);
                }
                tagEvent(EVT_SESSION_SUMMARY, summaryEvent.ToAttributes());
                RecordCrystalBalance();

                // Reset session summary
                summaryEvent = new SessionSummary();

                RecordGuildSummary();
            }
            // Reset
            else {
                var acct = PlayerDataManager.Instance.GetAccount();

                // Track sessions
                acct.stats.Increment("SCT", 1);
                summaryEvent.sessionCount = acct.stats.GetInt("SCT");
                // Announces the stat change so other listeners can react to the updated "SCT"
                // value.
                Dispatcher.FireEvent(this, new PlayerStatsChangedEventArgs(acct));
            }
        }
    }

    /// <summary>
    /// Sent for both success and failure. failReason is present only when the event carries a
    /// non-empty error reason.
    /// </summary>
    private void OnLoginComplete(object sender, LoginCompleteEventArg ev) {
        var attrs = new Dictionary<string, object> ();
        AddCorePlayerAttributes (attrs);
        attrs ["result"] = ev.success ? "success" : "fail";
        attrs ["platform"] = ev.platform.ToString();
        if (!string.IsNullOrEmpty(ev.errorReason)) {
            attrs ["failReason"] = ev.errorReason;
        }

        tagEvent (EVT_LOGIN, attrs);
    }

    /// <summary>
    /// Sends the summary, crystal balance and guild summary like a pause does, but does not replace
    /// summaryEvent and does not refresh stronghold or building levels. Counters keep accumulating
    /// afterwards.
    /// </summary>
    public void RecordGameRestart() {
        // Reset session summary
        if (summaryEvent != null) {
            if (PlayerDataManager.Exists())
            {
                summaryEvent.realmCount = PlayerDataManager.Instance.RealmCount();
            }
            tagEvent(EVT_SESSION_SUMMARY, summaryEvent.ToAttributes());
            RecordCrystalBalance();
            RecordGuildSummary();
        }
    }

    /// <summary>
    /// Calls logEvent and Localytics.TagEvent itself instead of tagEvent, so it can pass the
    /// purchase value as the revenue argument. The summary count and the Facebook purchase log run
    /// outside the biEnabled check.
    /// </summary>
    private void OnInAppPurchase(object sender, InAppPurchaseEvent ev) {
        if (biEnabled) {
            var attrs = new Dictionary<string, object> ();
            AddCorePlayerAttributes (attrs);
            attrs ["itemid"] = ev.productId;
            attrs ["storeid"] = ev.storeId;
            attrs ["cashValue"] = ev.cashValueUSD;
            // Crystals awarded are reported only for successful transactions; any other status
            // reports 0.
            attrs ["currencyAwarded"] = ev.status == TxStatus.Success ? ev.crystalsPurchased : 0;
            attrs ["result"] = ev.status.ToString ();
            if (summaryEvent != null) {
                attrs ["sessionCount"] = summaryEvent.sessionCount;
            }
            if (!string.IsNullOrEmpty (ev.errorMessage)) {
                attrs ["errorMessage"] = ev.errorMessage;
            }

            // firstPurchase is "yes" only when the account's "IPC" stat is exactly 1 at the moment
            // this event is handled.
            attrs ["firstPurchase"] = PlayerDataManager.Instance.GetAccount ().stats.GetInt ("IPC", 0) == 1 ? "yes" : "no";
            attrs ["currency"] = ev.currencyCode;

            logEvent (EVT_INAPP_PURCHASE, attrs);

            // Flatten attribute object types to send to localytics
            var flat = new Dictionary<string, string> ();
            foreach (KeyValuePair<string,object> item in attrs) {
                flat [item.Key] = item.Value.ToString ();
            }

            // Revenue is cashValueUSD on success and 0 otherwise, so failed or cancelled purchases
            // add no revenue.
            Localytics.TagEvent (EVT_INAPP_PURCHASE, flat, ev.status == TxStatus.Success ? ev.cashValueUSD : 0);

            // Track crystals earned from purchases
            if (ev.status == TxStatus.Success) {
                // A successful purchase also produces a CrystalEarn event with the InAppPurchase
                // source.
                recordCrystalEarnEvent (ev.crystalsPurchased, CrystalAwardSource.InAppPurchase);
            }
        }

        // Log in-app event for facebook integration
        if (Singleton<FacebookManager>.Exists() && ev.status == TxStatus.Success)
        {
            // Logged to Facebook only when a FacebookManager exists and the purchase succeeded.
            // The amount is cashValueUSD divided by 100, so a value of 499 is logged as 4.99 USD.
            var attrs = new Dictionary<string, object>();
            attrs["fb_num_items"] = 1;
            attrs["tinyrealms_productid"] = ev.productId;
            attrs["tinyrealms_productname"] = ev.productName;
            debug("Log purchase event with Facebook API");
            FB.AppEvents.LogPurchase(ev.cashValueUSD/100f, "USD", attrs);
        }

        // Record event in session summary
        if (summaryEvent != null) {
            // Counts every purchase event whatever its status, and regardless of biEnabled.
            summaryEvent.inAppPurchaseCount++;
        }
    }

    /// <summary>
    /// Sends one AchievementEarned event per earned achievement, so a change with three earned
    /// entries sends three events and adds 3 to the summary.
    /// </summary>
    private void OnAchievementChange(object sender, AchievementChangeEventArg ev) {
        if (ev.earnedAchievements != null) {

            if (summaryEvent != null) {
                summaryEvent.numAchievementsEarned += ev.earnedAchievements.Count;
            }

            for (int i = 0; i < ev.earnedAchievements.Count; i++) {
                var earnedAchieve = ev.earnedAchievements [i];
                var attrs = new Dictionary<string, object>();
                AddCorePlayerAttributes (attrs);
                attrs ["type"] = earnedAchieve.type.type.ToString ();
                attrs ["level"] = earnedAchieve.level;
                tagEvent (EVT_ACHIEVEMENT_EARNED, attrs);
            }
        }
    }

    /// <summary>
    /// Shared by purchases, achievement claims, daily bonuses and rewards. Crystals go out both
    /// bucketed and raw, and the source enum is sent as its name.
    /// </summary>
    private void recordCrystalEarnEvent(int crystals, CrystalAwardSource source) {
        var attrs = new Dictionary<string, object>();
        AddCorePlayerAttributes(attrs);
        attrs ["crystalsEarned"] = DataBucketHelper.BucketCrystals (crystals);
        attrs ["crystalsEarnedRaw"] = crystals;
        attrs ["source"] = source.ToString();
        tagEvent (EVT_CRYSTAL_EARN, attrs);
    }
    /// <summary>
    /// Missing metadata is sent as the literal "{}". Otherwise the metadata is serialized to JSON,
    /// because tagEvent would flatten a dictionary with ToString.
    /// </summary>
    private void recordCrystalSpendEvent(int crystals, CurrencySpend reason) {
        var attrs = new Dictionary<string, object>();
        AddCorePlayerAttributes(attrs);
        attrs ["crystalsSpent"] = DataBucketHelper.BucketCrystals (crystals);
        attrs ["crystalsSpentRaw"] = crystals;
        attrs ["reason"] = reason.reason.ToString ();
        if (reason.metaData == null) {
            attrs["reasonMetaData"] = "{}";
        }
        else {
            attrs["reasonMetaData"] = MiniJSON.Json.Serialize(reason.metaData);
        }
        tagEvent (EVT_CRYSTAL_USE, attrs);
    }

    /// <summary>
    /// Reports crystals only when the claim awarded more than zero; a null event is ignored.
    /// </summary>
    private void OnAchievementClaimed(object sender, AchievementClaimedEventArg ev) {
        if (biEnabled) {
            if (ev != null && ev.crystalsEarned > 0) {
                recordCrystalEarnEvent(ev.crystalsEarned, CrystalAwardSource.Achievement);
            }
        }
    }

    /// <summary>
    /// Same rule as achievement claims: only awards above zero are reported, and only when BI is
    /// enabled.
    /// </summary>
    private void OnDailyBonusClaim(object sender, DailyBonusClaimedEventArgs ev)
    {
        if (biEnabled && ev != null && ev.crystalsAwarded > 0) {
            recordCrystalEarnEvent (ev.crystalsAwarded, CrystalAwardSource.DailyBonus);
        }
    }

    /// <summary>
    /// Protection purchases mark the session as having bought a shield and record its level,
    /// defaulting to 1 when the item has no "level" attribute. Every purchase then sends a
    /// VirtualGoodPurchase event and a CrystalUse event for the same cost.
    /// </summary>
    private void OnVirtualGoodPurchased(object sender, VGPurchaseEvent ev) {
        // Maintain shield level stats
        if (summaryEvent != null && ev.item.type == VirtualGoodType.PROTECTION) {
            summaryEvent.shieldPurchased = true;
            summaryEvent.shieldLevel = ev.item.attributes.GetInt("level", 1);
        }

        var attrs = new Dictionary<string, object> ();
        AddCorePlayerAttributes (attrs);
        attrs ["itemid"] = ev.item.id;
        attrs ["storeid"] = ev.storeId;
        attrs ["type"] = ev.item.type.ToString();
        attrs ["crystalCost"] = DataBucketHelper.BucketCrystals(ev.crystalCost);
        attrs ["crystalCostRaw"] = ev.crystalCost;
        tagEvent (EVT_VG_PURCHASE, attrs);

        // Log crystal spend for vg purchases
        var reason = new CurrencySpend(MapVirtualGoodToReason(ev.item.type));
        recordCrystalSpendEvent (ev.crystalCost, reason);
    }

    /// <summary>
    /// Public and static so other code can map a good type to a spend reason the same way. Any type
    /// not listed here maps to Undefined.
    /// </summary>
    public static CurrencySpend.Reason MapVirtualGoodToReason(VirtualGoodType type) {
        var reason = CurrencySpend.Reason.Undefined;
        if (type == VirtualGoodType.PROTECTION) {
            reason = CurrencySpend.Reason.Protection;
        }
        else if (type == VirtualGoodType.GOLD) {
            reason = CurrencySpend.Reason.Gold;
        }
        else if (type == VirtualGoodType.IRONITE) {
            reason = CurrencySpend.Reason.Ironite;
        }
        else if (type == VirtualGoodType.WORKSHOP) {
            reason = CurrencySpend.Reason.Workshop;
        }
        else if (type == VirtualGoodType.ADVISOR) {
            reason = CurrencySpend.Reason.Advisor;
        }
        else if (type == VirtualGoodType.PACKAGE) {
            reason = CurrencySpend.Reason.VGPackage;
        }
        return reason;
    }

	/// <summary>
	/// Marks the session as having created a realm, then sends the faction, the slot used and the
	/// new realm id.
	/// </summary>
	private void OnNewRealmCreated(object sender, NewRealmCreatedEventArg ev) {
        if (summaryEvent != null) {
            summaryEvent.newRealmCreated = true;
        }

        var attrs = new Dictionary<string, object> ();
        AddCorePlayerAttributes (attrs);
        attrs ["faction"] = ev.realmFaction.ToString ();
        attrs ["slot"] = ev.slotUsed;
        attrs ["newRealmId"] = ev.newRealm.id;
        tagEvent (EVT_REALM_CREATED, attrs);
	}

	/// <summary>
	/// Sends no Localytics event; it only counts levels in the summary and, when a FacebookManager
	/// exists, logs the Facebook level-achieved event with the new level.
	/// </summary>
	private void OnRealmLevelUp(object sender, RealmLevelUpEventArgs ev) {
        if (summaryEvent != null) {
            summaryEvent.levelsGained++;
        }
        // Log level achieved event to facebook
        if (Singleton<FacebookManager>.Exists())
        {
            var attrs = new Dictionary<string, object>();
            attrs["fb_level"] = ev.newLevel;
            debug("Log player level up event with Facebook API");
            FB.AppEvents.LogEvent("fb_mobile_level_achieved", null, attrs);
        }
    }

	/// <summary>
	/// Adds the XP to the session total and sends the amount and its source unbucketed.
	/// </summary>
	private void OnXPGain(object sender, XPGainedEventArgs ev) {
        if (summaryEvent != null) {
            summaryEvent.xpChange += ev.xp;
        }
        var attrs = new Dictionary<string, object>();
        AddCorePlayerAttributes (attrs);
        attrs ["amount"] = ev.xp;
        attrs ["source"] = ev.source.ToString();
        tagEvent (EVT_XP_EARNED, attrs);
    }

	/// <summary>
	/// Records the upgraded template id both in the summary and in the event. Cost fields are added
	/// only when the template returns upgrade costs for the new level, and only the first cost
	/// entry is reported.
	/// </summary>
	private void OnBuildingUpgrade(object spender, BuildingUpgradedEventArgs ev) {
        if (summaryEvent != null) {
            summaryEvent.lastBuildingUpgraded = ev.template.id;
        }

        var attrs = new Dictionary<string, object>();
        AddCorePlayerAttributes (attrs);
        attrs ["buildingId"] = ev.template.id;

        // Currency
        var tmp2 = ev.template.GetUpgradeCosts(ev.newLevel);
        if (tmp2 != null) {
            attrs ["upgradeCurrency"] = tmp2[0].resource;
            attrs ["upgradeAmount"] = tmp2[0].cost;
        }

		attrs ["compWithCrystal"] = ev.completedWithCrystals ? "yes" : "no";
		attrs ["level"] = ev.newLevel; // N.B. Upgrade events are tagged after the level change, so this is current level
        // Only the template's first tag is reported.
        attrs ["tag"] = ev.template.GetTag (0);

        tagEvent (EVT_BLDG_UPGRADED, attrs);
    }

    private void OnMultipleBuildingsUpgraded(object sender, MultipleBuildingUpgradedEventArgs ev) {
    }

	/// <summary>
	/// Skipped entirely during an incomplete FUX, like scene loads. Build cost reports only the
	/// first BuildCosts entry.
	/// </summary>
	private void OnBuildingConstruction(object sender, BuildingConstructionCompleteEventArgs ev) {
        // Ignore construction complete events during the FUX
        if (Singleton<FUXManager>.Exists() && !Singleton<FUXManager>.Instance.IsComplete) {
            debug ("Don't track build complete events during FUX: {0}", ev.bldg.templateId);
            return;
        }
        // Track building constructions in session summary
        if (summaryEvent != null) {
            summaryEvent.lastBuildingConstructed = ev.bldg.template.id;
        }

        var attrs = new Dictionary<string, object>();
        AddCorePlayerAttributes (attrs);
        attrs ["buildingId"] = ev.bldg.template.id;
        attrs ["buildCurrency"] = ev.bldg.template.BuildCosts[0].resource;
        attrs ["buildAmount"] = ev.bldg.template.BuildCosts[0].cost;
        attrs ["buildTime"] = ev.bldg.template.BuildTime;
        attrs ["compWithCrystal"] = ev.completedWithCrystals ? "yes" : "no";
        attrs ["level"] = ev.bldg.level;
        attrs ["tag"] = ev.bldg.template.GetTag (0);

        tagEvent (EVT_BLDG_COMPLETE, attrs);

        // If workshop building, also fire a virtual good purchased event (b/c a player doesn't actually purchase a workshop via the store)
        if (ev.bldg.template.HasAnyTag("workshop","halfling")) {
            // A new dictionary is used, so the extra virtual-good event does not inherit the
            // build-cost fields set above.
            attrs = new Dictionary<string, object> ();
            AddCorePlayerAttributes (attrs);
            attrs ["itemid"] = ev.bldg.template.id;
            attrs ["storeid"] = ResourceManager.Instance.ShopDatabase.StoreId;
            // Stored as the enum value; tagEvent turns it into its name with ToString, matching
            // the type string sent by OnVirtualGoodPurchased.
            attrs ["type"] = VirtualGoodType.WORKSHOP;
            tagEvent (EVT_VG_PURCHASE, attrs);
        }
	}

	/// <summary>
	/// Sends the upgraded unit's template id, its new level and whether crystals finished the
	/// upgrade.
	/// </summary>
	private void OnUnitUpgrade(object sender, UnitUpgradedEventArgs ev) {
        var attrs = new Dictionary<string, object>();
        AddCorePlayerAttributes (attrs);
        attrs ["unitId"] = ev.template.id;
        attrs ["level"] = ev.newLevel;
        attrs ["compWithCrystal"] = ev.completedWithCrystals ? "yes" : "no";
        tagEvent (EVT_UNIT_UPGRADED, attrs);
    }

    /// <summary>
    /// Same shape as the spell upgrade event, but takes the id from the purchased spell rather than
    /// from a template.
    /// </summary>
    private void OnSpellPurchased(object sender, SpellPurchasedEventArgs ev) {
        var attrs = new Dictionary<string, object>();
        AddCorePlayerAttributes (attrs);
        attrs ["spellId"] = ev.spell.id;
        attrs ["level"] = ev.level;
        attrs ["compWithCrystal"] = ev.completedWithCrystals ? "yes" : "no";
        tagEvent (EVT_SPELL_PURCHASE, attrs);
    }

    private void OnSpellUpgrade(object sender, SpellUpgradedEventArgs ev) {
        var attrs = new Dictionary<string, object>();
        AddCorePlayerAttributes (attrs);
        attrs ["spellId"] = ev.template.id;
        attrs ["level"] = ev.newLevel;
        attrs ["compWithCrystal"] = ev.completedWithCrystals ? "yes" : "no";
        tagEvent (EVT_SPELL_UPGRADED, attrs);
    }

    /// <summary>
    /// Forwards ad-hoc spends, whose spend reason arrives ready-made in the event, to the shared
    /// CrystalUse path.
    /// </summary>
    private void OnAdHocCrystalSpend(object sender, AdHocCrystalSpendEvent ev) {
        recordCrystalSpendEvent (ev.numCrystalsSpent, ev.type);
    }

    /// <summary>
    /// Loot is sent only as buckets here, with no raw values; realm level is cast to int.
    /// </summary>
    private void ReportRealmSkip(RealmInstance skippedRealm, int goldLoot, int ironiteLoot, int winTrophies  ) {
        var attrs = new Dictionary<string, object> ();
        AddCorePlayerAttributes (attrs);
        attrs ["targetLevel"] = (int)skippedRealm.level;
        attrs ["lootGold"] = DataBucketHelper.BucketCurrency (ResourceCurrency.GOLD, goldLoot);
        attrs ["lootIronite"] = DataBucketHelper.BucketCurrency (ResourceCurrency.IRONITE, ironiteLoot);
        attrs ["winTrophies"] = winTrophies;
        tagEvent (EVT_PVP_REALM_SKIP, attrs);
    }

    private void OnBattleStart(object sender, StartBattleEventArgs ev) {
    }

    /// <summary>
    /// Returns early for events whose phase is BATTLE_ENDED. The remaining events are sent as one
    /// of three event types: quest, battlegrounds, or PvP by default. Everything runs inside a try,
    /// so a missing field drops this event instead of throwing back into the Dispatcher.
    /// </summary>
    private void OnBattleEnd(object sender, BattleCompletionEventArgs ev) {
        // Ignore phased in battle events, these events don't have all the data we need.
        if (ev.battleArgs.phase == BattleEventMessagePhase.BATTLE_ENDED) {
            return;
        }

        try {
            var attrs = new Dictionary<string, object> ();
            AddCorePlayerAttributes (attrs);

			// Totals are read once and reused both as their own attributes and in the crystal cost
			// below.
			int healCost = ev.battleArgs.GetTotalHealCost();
			int recruitCost = ev.battleArgs.GetTotalRecruitCost();
			int recruitTime = ev.battleArgs.GetTotalRecruitTime();
			int spellCost = ev.battleArgs.GetTotalSpellCost();

            attrs ["strongholdDestroyed"] = ev.battleArgs.strongholdDestroyed ? "yes" : "no";
            attrs ["spellsUsed"] = ev.battleArgs.spellsUsed;
            attrs ["xpEarned"] = DataBucketHelper.BucketXP (ev.battleArgs.xpEarned);
            attrs ["xpEarnedRaw"] = ev.battleArgs.xpEarned;
            attrs ["duration"] = ev.battleArgs.battleDurationSeconds;
            attrs ["unitsDestroyed"] = ev.battleArgs.numEnemyUnitsDestroyed;
            attrs ["bldgsDestroyed"] = ev.battleArgs.numEnemyBuildingsDestroyed;
			attrs ["attackingFaction"] = ev.battleArgs.attackerRealm.faction;
            attrs ["targetFaction"] = ev.battleArgs.enemyFaction.ToString();
            attrs ["healCount"] = ev.numUnitsHealed;
            attrs ["deadCount"] = ev.battleArgs.deadPlayerUnits.Count;
            attrs ["stars"] = ev.battleArgs.starsWon;
            attrs ["winner"] = ev.battleArgs.win ? "attacker" : "defender";
            attrs ["goldLooted"] = DataBucketHelper.BucketCurrency (ResourceCurrency.GOLD, ev.battleArgs.goldLooted);
            attrs ["goldLootedRaw"] = ev.battleArgs.goldLooted;
            attrs ["ironiteLooted"] = DataBucketHelper.BucketCurrency (ResourceCurrency.IRONITE, ev.battleArgs.ironiteLooted);
            attrs ["ironiteLootedRaw"] = ev.battleArgs.ironiteLooted;
            attrs ["damagePct"] = DataBucketHelper.BucketDamagePct(ev.battleArgs.percentDamage);
            attrs ["damagePctRaw"] = ev.battleArgs.percentDamage;
            attrs ["recruitUsed"] = ev.rerecruitUsed;
            attrs ["spells"] = EncodeUsedSpells(ev.battleArgs);

			attrs["healAllCost"] = healCost;
			attrs["recruitAllCost"] = recruitCost;
			attrs["recruitAllTime"] = recruitTime;
			attrs["spellCost"] = spellCost;

			var tweaks = Tweakables.Instance;
			// Adds the crystal price of the summed heal, recruit and spell resources to the
			// crystal price of the recruit time. For example, costs of 100, 200 and 50 price 350
			// resources, plus the price of recruitTime seconds.
			attrs["crystalBattleCost"] = tweaks.GetCrystalsForResource(healCost + recruitCost + spellCost) +
										 tweaks.GetCrystalsForTime(recruitTime);

            string evt = null; // determined by battle type

            // Quests
            if (ev.battleArgs.isQuestBattle) {
                evt = EVT_QUEST_BATTLE;
                attrs ["questId"] = ev.battleArgs.questInfo.QuestId;
                attrs ["questNum"] = ResourceManager.Instance.questRealmDatabase.GetQuestRealmSequenceId(ev.battleArgs.questInfo.QuestRealmId);
				var status = ev.battleArgs.attackerRealm.CampaignManager.LookupQuestStatus (ev.battleArgs.questInfo.QuestId);
                // "first" when the quest status lookup has zero or one entries, "retry" when it
                // has more.
                attrs ["attempt"] = status.Count <= 1 ? "first" : "retry";

                if (summaryEvent != null) {
                    summaryEvent.questsCompleted++;
                }
            }
            // BG Battlegrounds
            else if (ev.battleArgs.isBattlegroundsBattle) {
                evt = EVT_BG_BATTLE;

                AddCoreBGPlayerAttributes (attrs);
                // Serialized to a JSON string because tagEvent flattens values with ToString, and
                // a Dictionary's ToString gives only its type name.
                attrs["defenderInfo"] = MiniJSON.Json.Serialize(EncodeDefenderInfo(ev.battleArgs.defenderRealm));

                if (summaryEvent != null) {
                    summaryEvent.bgBattlesCompleted++;
                }
            }
            // PVP - default case, includes "target" battles now
            else {
                evt = EVT_PVP_BATTLE;
                attrs ["trophiesEarned"] = ev.battleArgs.trophyCount;

                // Comparison stats -- real values and whether or not at a disadvantage or not
                attrs ["attackerLevel"] = (int)ev.battleArgs.attackerRealm.data.level;
                attrs ["defenderLevel"] = (int)ev.battleArgs.defenderRealm.data.level;
                // Comparison from the attacker's side; for example, attacker level 12 against
                // defender level 15 gives "lower".
                attrs ["levelDiff"] = GetComparisonTerm((int)ev.battleArgs.attackerRealm.data.level,
                                                        (int)ev.battleArgs.defenderRealm.data.level);
                attrs ["attackerRank"] = (int)ev.battleArgs.attackerRealm.data.identifier.score;
                attrs ["defenderRank"] = (int)ev.battleArgs.defenderRealm.data.identifier.score;
                attrs ["rankDiff"] = GetComparisonTerm((int)ev.battleArgs.attackerRealm.data.identifier.score,
                                                       (int)ev.battleArgs.defenderRealm.data.identifier.score);
				attrs ["trigger"] = ev.battleArgs.trigger.ToString ();
                attrs ["tauntType"] = ev.tauntType.ToString ();

                // Free-text taunts are included only when the taunt type is CUSTOM.
                if (ev.tauntType == TauntSendDialog.TauntType.CUSTOM) {
                    attrs["customTaunt"] = ev.customTaunt;
                }

                if (summaryEvent != null) {
                    summaryEvent.pvpBattlesCompleted++;
                }

                attrs["defenderInfo"] = MiniJSON.Json.Serialize(EncodeDefenderInfo(ev.battleArgs.defenderRealm));
            }

            // One of the three branches above always sets evt, so it is never null here.
            tagEvent (evt, attrs);
        }
        catch (Exception ex) {
            // These calls go through Unity's log, so HandleExceptions also turns this failure into
            // GameError events.
            Debug.LogError ("Failed to log end of battle event");
            Debug.LogException (ex);
        }
    }

    /// <summary>
    /// Detailed fields are added only for REAL_PLAYER realms; any other defender yields just
    /// realPlayer = false. Guild-hall fields are skipped when the realm has no hall data or no hall
    /// units.
    /// </summary>
    private Dictionary<string,object> EncodeDefenderInfo(Realm defenderRealm) {
        var result = new Dictionary<string,object>();

        if (defenderRealm.data.realmType == RealmInstance.RealmType.REAL_PLAYER) {
            result["realPlayer"] = true;
            result["strongholdLvl"] = defenderRealm.BuildingManager.GetStrongholdLevel();
            result["playerId"] = defenderRealm.data.identifier.playerId;
            result["realmId"] = defenderRealm.data.identifier.id;
            result["ironBalance"] = defenderRealm.data.TotalIronite;
            result["goldBalance"] = defenderRealm.data.TotalGold;
            result["level"] = (int)defenderRealm.data.level;
            result["guildId"] = defenderRealm.data.GuildId;

            var ghd = defenderRealm.data.guildHallData;
            if (ghd != null) {
                result["guildHallLevel"] = ghd.level;
                if (ghd.units != null) {
                    result["guildHallNumUnits"] = ghd.units.Count;
                }
            }
        }
        else {
            result["realPlayer"] = false;
        }

        return result;
    }

    /// <summary>
    /// Returns one {id, level} dictionary per used spell, in the order they appear in usedSpells;
    /// an empty list gives an empty result.
    /// </summary>
    private List<Dictionary<string,object>> EncodeUsedSpells(BattleEndedEventArgs ev) {
        var spells = new List<Dictionary<string, object>> (ev.usedSpells.Count);
        for (int i = 0; i < ev.usedSpells.Count; i++) {
            var selected = ev.usedSpells[i].Data;
            spells.Add(new Dictionary<string,object>{
                    {"id", selected.templateId},
                    {"level", selected.level},
                });
        }
        return spells;
    }

    /// <summary>
    /// numTargets is included only when the count is positive, so zero-target invites omit the key.
    /// </summary>
    private void OnInviteSent(object sender, InviteSentEventArgs ev) {
        var attrs = new Dictionary<string, object> ();
        AddCorePlayerAttributes (attrs);
        attrs ["type"] = ev.type.ToString();
        attrs ["screen"] = ev.screenName.ToString();
        if (ev.targetCount > 0) {
            attrs ["numTargets"] = ev.targetCount;
        }
        tagEvent (EVT_INVITE_SENT, attrs);
    }

    /// <summary>
    /// Sends the report reason and the room id together with the room's type label.
    /// </summary>
    private void OnChatMessageReported(object sender, ChatMessageReportedEventArgs ev) {
        var attrs = new Dictionary<string, object> ();
        AddCorePlayerAttributes (attrs);
        attrs ["reason"] = ev.reason;
        attrs ["room"] = ev.room;
        attrs ["type"] = GetChatRoomTypeString(ev.room);
        tagEvent (EVT_CHAT_MESSAGE_REPORTED, attrs);
    }

    /// <summary>
    /// Sends the room id and its type label only, not the message content.
    /// </summary>
    private void OnChatMessagePosted(object sender, ChatMessagePostedEventArgs ev) {
        var attrs = new Dictionary<string, object> ();
        AddCorePlayerAttributes (attrs);
        attrs ["room"] = ev.room;
        attrs ["type"] = GetChatRoomTypeString(ev.room);
        tagEvent (EVT_CHAT_MESSAGE_POSTED, attrs);
    }

    // Utility method to simplify chat room parsing
    private string GetChatRoomTypeString(string chatRoom) {
        // Exact match for "global", then prefix checks; for example, "gld-42" gives "GUILD" and
        // "bg-7" gives "FACTION". Any other room returns an empty string.
        if (chatRoom == "global") {
            return "GLOBAL";
        }
        else if (chatRoom.StartsWith("bg-")) {
            return "FACTION";
        }
        else if (chatRoom.StartsWith("gld-")) {
            return "GUILD";
        }
        else {
            return string.Empty;
        }
    }

    /// <summary>
    /// Battlegrounds events combine the core player attributes with the battlegrounds attributes
    /// before adding their own fields.
    /// </summary>
    private void OnBGVotePlaced(object sender, BGVotePlacedEventArgs ev) {
        var attrs = new Dictionary<string, object> ();
        AddCorePlayerAttributes (attrs);
        AddCoreBGPlayerAttributes (attrs);
        attrs ["votes"] = ev.votes;
        tagEvent (EVT_BG_VOTE_CAST, attrs);
    }

    /// <summary>
    /// Sends only the core and battlegrounds attributes, with no event-specific fields.
    /// </summary>
    private void OnBGBattleTriggered(object sender, BGBattleTriggeredEventArgs ev) {
        var attrs = new Dictionary<string, object> ();
        AddCorePlayerAttributes (attrs);
        AddCoreBGPlayerAttributes (attrs);
        tagEvent (EVT_BG_FIGHT_TRIGGERED, attrs);
    }

    /// <summary>
    /// The selected faction choice is sent as its enum name.
    /// </summary>
    private void OnBGFactionSelect(object sender, BGSelectFactionEventArgs ev) {
        var attrs = new Dictionary<string, object> ();
        AddCorePlayerAttributes (attrs);
        AddCoreBGPlayerAttributes (attrs);
        attrs ["choice"] = ev.choice.ToString();
        tagEvent (EVT_BG_SELECT_FACTION, attrs);
    }

    /// <summary>
    /// Both difficulties are sent as enum names, so a change reads as oldDiff followed by newDiff.
    /// </summary>
    private void OnBGDifficultyChanged(object sender, BGDifficultyChangedEventArgs ev) {
        var attrs = new Dictionary<string, object> ();
        AddCorePlayerAttributes (attrs);
        AddCoreBGPlayerAttributes (attrs);
        attrs ["newDiff"] = ev.newDiff.ToString();
        attrs ["oldDiff"] = ev.prevDiff.ToString();
        tagEvent (EVT_BG_CHANGE_DIFFICULTY, attrs);
    }
    
    /// <summary>
    /// Sends the device model reported by Unity's SystemInfo along with the core attributes.
    /// </summary>
    public void SendDeviceUnsupportedEvent() {
        var attrs = new Dictionary<string, object>();
        AddCorePlayerAttributes(attrs);
        attrs["model"] = SystemInfo.deviceModel;
        tagEvent(EVT_UNSUPPORTED_DEVICE, attrs);
    }

    /// <summary>
    /// Any replay type other than Offense is counted as a defense view in the summary.
    /// </summary>
    private void OnViewReplay(object sender, ViewReplayEventArgs ev) {
        if (summaryEvent != null) {
            summaryEvent.totalReplaysViewed++;
            if (ev.type == ViewReplayEventArgs.ReplayType.Offense) {
                summaryEvent.offenseReplaysViewed++;
            }
            else {
                summaryEvent.defenseReplaysViewed++;
            }
        }

        var attrs = new Dictionary<string, object> ();
        AddCorePlayerAttributes (attrs);
        attrs ["battleId"] = ev.battleId;
        attrs ["opposingRealm"] = ev.opposingRealmId;
        attrs ["bgBattle"] = ev.bgBattle ? "yes" : "no";
        attrs ["pvpBattle"] = ev.pvpBattle ? "yes" : "no";
        attrs ["type"] = ev.type.ToString ();
        attrs ["stars"] = ev.stars;
        // && binds tighter than ||, so this reads as (Defense and 0 stars) or (Offense and more
        // than 0 stars). For example, a Defense replay with 2 stars gives false.
        attrs ["win"] = ((ev.type == ViewReplayEventArgs.ReplayType.Defense) && (ev.stars == 0) ||
						 (ev.type == ViewReplayEventArgs.ReplayType.Offense) && (ev.stars > 0));

        tagEvent (EVT_VIEW_REPLAY, attrs);
    }

    /// <summary>
    /// Reports a skipped realm only while a BattleManager exists. The trophy value comes from
    /// ScoringEngine with a constant 3, the defender's level in both level positions and the
    /// target-attack flag. Loot totals come from the BattleManager.
    /// </summary>
    private void OnBattleAborted( object sender, BattleAbortedEventArgs args ) {
        if( Singleton<BattleManager>.Exists() ) {
            int trophiesEarned = ScoringEngine.CalculateTrophyScore( 3, (int)args.defenderRealm.data.level, (int)args.defenderRealm.data.level, Singleton<BattleManager>.Instance.IsTargetAttack);
            ReportRealmSkip( args.defenderRealm.data, Singleton<BattleManager>.Instance.GetLootableTotal(ResourceCurrency.GOLD ), Singleton<BattleManager>.Instance.GetLootableTotal(ResourceCurrency.IRONITE ), trophiesEarned  );
        }
    }

    /// <summary>
    /// Sends every claim. A claim with crystals also sends a CrystalEarn event; sources other than
    /// weekly tournament and battlegrounds go out as Undefined.
    /// </summary>
    private void OnRewardClaimed( object sender, RewardClaimedEventArgs args ) {
        var attrs = new Dictionary<string, object>();
        AddCorePlayerAttributes (attrs);
        attrs ["claimedTime"] = args.reward.claimedTime;
        attrs ["id"] = args.reward.id;
        attrs ["source"] = args.reward.source.ToString();
        tagEvent (EVT_CLAIM_REWARD, attrs);

        // Track crystals earned from tournament rewards
        if (args.reward.GetRewardCrystals() > 0) {
            var source = CrystalAwardSource.Undefined;
            if (args.reward.source == RewardSource.WEEKLY_TOURNAMENT) {
                source = CrystalAwardSource.TournamentReward;
            }
            else if (args.reward.source == RewardSource.BATTLEGROUNDS) {
                source = CrystalAwardSource.BGReward;
            }
            recordCrystalEarnEvent(args.reward.GetRewardCrystals(), source);
        }
    }

	/// <summary>
	/// Three-way comparison returned as a word; for example, (5, 5) gives "same".
	/// </summary>
	private string GetComparisonTerm(int value1, int value2){
		if(value1 > value2)
			return "higher";
		else if(value1 < value2)
			return "lower";
		else{
			return "same";
		}
	}

	/// <summary>
	/// Sends only the core attributes under GuildCreate.
	/// </summary>
	private void OnGuildCreate( object sender, GuildCreatedEventArgs args ) {
		var attrs = new Dictionary<string, object>();
		AddCorePlayerAttributes (attrs);
		tagEvent (EVT_GUILD_CREATE, attrs);
	}

	/// <summary>
	/// Sends the decision name and the requesting player's id.
	/// </summary>
	private void OnGuildHandleJoinRequest( object sender, GuildJoinRequestHandledEventArgs args ) {
		var attrs = new Dictionary<string, object>();
		AddCorePlayerAttributes (attrs);
		attrs ["decision"] = args.decision.ToString ();
		attrs ["requesterPlayerId"] = args.requesterPlayerId;
		tagEvent (EVT_GUILD_JOIN_REQ_HANDLED, attrs);
	}

	private void OnGuildLeave( object sender, GuildLeftEventArgs args ) {
		var attrs = new Dictionary<string, object>();
		AddCorePlayerAttributes (attrs);
		tagEvent (EVT_GUILD_LEAVE, attrs);
	}

	/// <summary>
	/// Identifies the kicked member by both player id and realm id.
	/// </summary>
	private void OnGuildKick( object sender, GuildKickedEventArgs args ) {
		var attrs = new Dictionary<string, object>();
		AddCorePlayerAttributes (attrs);
		attrs ["receiverPlayerId"] = args.receiver.pId;
		attrs ["receiverRealmId"] = args.receiver.rId;
		tagEvent (EVT_GUILD_KICK, attrs);
	}

	/// <summary>
	/// Includes the full message text along with the receiver ids.
	/// </summary>
	private void OnGuildPrivateMessage( object sender, GuildPrivateMessageSentEventArgs args ) {
		var attrs = new Dictionary<string, object>();
		AddCorePlayerAttributes (attrs);
		attrs ["receiverPlayerId"] = args.receiver.pId;
		attrs ["receiverRealmId"] = args.receiver.rId;
		attrs ["message"] = args.message;
		tagEvent (EVT_GUILD_PRIVATE_MESSAGE, attrs);
	}

	/// <summary>
	/// Reports how many units were donated and to whom, not which units.
	/// </summary>
	private void OnGuildDonateUnits( object sender, GuildUnitsDonatedEventArgs args ) {
		var attrs = new Dictionary<string, object>();
		AddCorePlayerAttributes (attrs);
		attrs ["receiverPlayerId"] = args.receiver.pId;
		attrs ["receiverRealmId"] = args.receiver.rId;
		attrs ["numUnits"] = args.units.Count;
		tagEvent (EVT_GUILD_DONATE_UNITS, attrs);
	}

    #endregion

    #region  Utility methods
    /// <summary>
    /// Only failures whose event sets sendToBI are reported; the others are ignored here.
    /// </summary>
    private void OnGameServerRequestFail(object sender, GameServer.RequestFailureEventArgs ev) {
        if (ev.sendToBI) {
            var attrs = new Dictionary<string, object>();
            AddCorePlayerAttributes (attrs);

            // Add error code info
            attrs ["statusCode"] = ev.StatusCode;
            attrs ["errorCode"] = ev.ErrorCode;
            attrs ["requestType"] = ev.RequestType.ToString ();
            tagEvent (EVT_REQUEST_FAILURE, attrs);
        }
    }

    /// <summary>
    /// Reached both through the Dispatcher, including LogClientError, and directly from
    /// HandleExceptions.
    /// </summary>
    private void OnGameClientError(object sender, GameClientErrorEventArgs ev) {
		var attrs = new Dictionary<string, object>();
        AddCorePlayerAttributes(attrs);
        attrs["type"] = ev.type.ToString();
        attrs["message"] = ev.message;
        tagEvent(EVT_GAME_ERROR, attrs);
	}

	/// <summary>
	/// Requires StartSession to have run, because sessionCount and locationServicesEnabled are
	/// written to summaryEvent without a null check. The session counter is bumped only when an
	/// account exists; the launch event is sent either way.
	/// </summary>
	public void ReportAppLaunch(string mechanism, double loadTimeSeconds) {

        // Count sessions
        var acct = PlayerDataManager.Instance.GetAccount();
        if (acct != null) {
            acct.stats.Increment("SCT", 1);
            summaryEvent.sessionCount = acct.stats.GetInt("SCT");
            Dispatcher.FireEvent(this, new PlayerStatsChangedEventArgs(acct));
        }

        var attrs = new Dictionary<string, object>();
        AddCorePlayerAttributes (attrs);
        // A null or empty mechanism is replaced with a fixed placeholder string.
        attrs ["mechanism"] = !string.IsNullOrEmpty(mechanism) ? mechanism : "UKNOWN";
        attrs ["loadTime"] = DataBucketHelper.BucketTime ((int)Math.Floor(loadTimeSeconds));
        attrs ["loadTimeRaw"] = (int)Math.Floor(loadTimeSeconds);

        // Add load times for completed steps
        var times = GameInitializer.Instance.CompletedStepLoadTimes ();
        foreach (var step in times.Keys) {
            // Adds one key per completed step, named "<step> Time", with only the bucketed time.
            // For example, a step "Login" that took 2.7 s adds "Login Time" bucketed from 2.
            attrs [step + " Time"] = DataBucketHelper.BucketTime ((int)Math.Floor(times[step]));
        }
        tagEvent (EVT_APP_LAUNCH, attrs);

        // Record Location Server status
        summaryEvent.locationServicesEnabled = Input.location.isEnabledByUser;
    }

    // Standard attributes to include with every event
    private void AddCorePlayerAttributes(Dictionary<string,object> attrs) {
        // The whole body is wrapped in a try. On an exception it logs a warning and returns with
        // whatever keys were added before the failure, and the caller still sends the event with
        // those partial attributes.
        try {
            // Player and realm information
            if (PlayerDataManager.Exists() && PlayerDataManager.Instance != null) {
                var acct = PlayerDataManager.Instance.GetAccount();
                var realm = PlayerDataManager.Instance.GetActiveRealm();
                if (acct != null) {
                    attrs ["crystalBalanceRaw"] = acct.GetCrystalBalance();
                    attrs ["crystalBalance"] = DataBucketHelper.BucketCrystals (acct.GetCrystalBalance());
                    if (acct.prefs != null) {
                        // "staff" is added only for positive values of the pref; otherwise the key
                        // is absent rather than "no".
                        var staff = acct.prefs.GetInt("staff", 0);
                        if (staff > 0) {
                            attrs ["staff"] = "yes";
                        }
                    }
                    attrs ["isBGPlayer"] = acct.bgFaction == Faction.NONE ? "no" : "yes";
                    if (acct.Tags != null && acct.Tags.Count > 0) {
                        // Tags are sent as a JSON array string and only when the account has at
                        // least one.
                        attrs ["tags"] = MiniJSON.Json.Serialize(acct.Tags);
                    }
                }
                if (realm != null) {
                    // Balances come from the active realm's resource table, sent raw and bucketed
                    // like the other currency fields.
                    attrs ["ironiteBalanceRaw"] = realm.data.resources [ResourceCurrency.IRONITE];
                    attrs ["ironiteBalance"] = DataBucketHelper.BucketCurrency (ResourceCurrency.IRONITE, realm.data.resources [ResourceCurrency.IRONITE]);
                    attrs ["goldBalanceRaw"] = realm.data.resources [ResourceCurrency.GOLD];
                    attrs ["goldBalance"] = DataBucketHelper.BucketCurrency (ResourceCurrency.GOLD, realm.data.resources [ResourceCurrency.GOLD]);
                    attrs ["realmLevel"] = (int) realm.data.level;
                    if (realm.BuildingManager != null) {
                        attrs ["strongholdLevel"] = realm.BuildingManager.GetStrongholdLevel();
                    }
                    // Marks whether the active realm is the account's battlegrounds realm.
                    attrs ["isBGRealm"] = realm.id.Equals (acct.bgRealmId) ? "yes" : "no";
                    attrs ["realmId"] = realm.id;
					attrs ["realmFaction"] = realm.faction.ToString();
					attrs ["workshops"] = realm.BuildingManager.FindAllBuildingsByTag ("workshop").Count;
                }

                // Content versions
                if (NetworkManager.Exists()) {
                    // Version fields are added only when a NetworkManager exists and has version
                    // info.
                    var versions = NetworkManager.Instance.VersionInfo;
                    if (versions != null) {
                        attrs ["verContent"] = versions.ContentVersion;
                        attrs ["verTemplates"] = versions.GameDataContentVersion;
                        attrs ["verServer"] = versions.ServerVersion;
                    }
                }
                if (Singleton<BattlegroundsRules>.Exists()) {
                    attrs["verBgRules"] = Singleton<BattlegroundsRules>.Instance.version;
                }

                // Store
                if (ResourceManager.Instance.ShopDatabase != null) {
                    attrs ["storeId"] = ResourceManager.Instance.ShopDatabase.StoreId;
                }

                // Guild
                if( PlayerDataManager.Instance.IsInGuild() ) {
                    // Guild fields are added only when the player is in a guild. The member role
                    // is added only when the current account is found among its members.
                    GuildData   g   = PlayerDataManager.Instance.Guild;
                    attrs["guildId"]= g.id;
                    attrs["guildName"]=g.name;
                    attrs["guildMembers"]=g.GetMemberCount().ToString();
                    
                    GuildMemberData m   = g.GetMember(acct.id);
                    
                    if( m != null ) {
                        attrs["guildMemberRole"] = m.role.ToString();
                    }
                }
			}
		}
		catch (Exception ex) {
            Debug.LogWarning ("Unexpected error found in BI: " + ex.Message);
		}
	}

    // Battleground player info
    private void AddCoreBGPlayerAttributes(Dictionary<string,object> attrs) {
        // Same guard as the core attributes, but failures go to LogError, so HandleExceptions also
        // reports them as a GameError. battles is wins plus losses; for example, 7 and 3 give 10.
        try {
            if (PlayerDataManager.Exists() && PlayerDataManager.Instance != null) {
                var acct = PlayerDataManager.Instance.GetAccount();
                if (acct != null) {
                    attrs ["faction"] = acct.bgFaction.ToString();
                    attrs ["rank"] = acct.bgRank;
                    attrs ["difficulty"] = acct.bgDifficulty.ToString();
                    attrs ["points"] = DataBucketHelper.BucketXP(acct.bgPoints);
                    attrs ["pointsRaw"] = acct.bgPoints;
                    var games = acct.bgWins + acct.bgLosses;
                    attrs ["battles"] = games;
                }
            }
        }
        catch (Exception ex) {
            Debug.LogError ("Unexpected error found in BI: " + ex.Message);
        }
    }
    #endregion

    #region Analytic service specific methods
    /// <summary>
    /// Every event goes through here except in-app purchases. logEvent runs first regardless of
    /// biEnabled. Null values are dropped and every other value becomes its ToString text, sent
    /// with a revenue of 0.
    /// </summary>
    private void tagEvent(string eventName, Dictionary <string,object> attrs) {
        logEvent (eventName, attrs);

        if (biEnabled) {
            var flat = new Dictionary<string, string> ();
            foreach (KeyValuePair<string,object> item in attrs) {
                if (item.Value != null) {
                    flat [item.Key] = item.Value.ToString ();
                }
            }
            Localytics.TagEvent (eventName, flat, 0);
        }
    }
    /// <summary>
    /// Sends the enum name as the screen name, so renaming a ScreenNames member changes the
    /// reported screen.
    /// </summary>
    private void tagScreen(ScreenNames screen) {
        if (biEnabled) {
            Localytics.TagScreen (screen.ToString());
        }
    }
    /// <summary>
    /// Called by tagEvent and OnInAppPurchase for every event, before the Localytics send.
    /// </summary>
    private void logEvent(string eventName, Dictionary <string,object> attrs) {
        try {
        }
        catch(Exception ex){
            Debug.LogError("Problem logging event: " + ex.Message);
        }
    }
    #endregion
}
