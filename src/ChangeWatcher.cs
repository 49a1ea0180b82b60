/*
 * Pushes player and realm changes, battle events and store refreshes to the game server, and stays
 * alive across scene loads. Start builds several WatchdogTimer components and subscribes handlers
 * to Dispatcher events, and OnDestroy removes those handlers again. A low-priority change to the
 * active realm only raises a flag, which the realm throttle timer or leaving the realm view later
 * flushes; other realm changes send at once. Stat and achievement changes are queued and sent on
 * their own timers. Most server calls run as coroutines that yield one frame at a time until the
 * request reports IsComplete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using GarleVel;


using GarleVel.Realm;
using GarleVel.Player;


/// <summary>
/// Changewatcher is responsible for observing player data changes (that isn't subscribable, like the Realm) and pushing those changes to the server. 
/// It also observes events of player actions and pushes those updates as well. 
/// </summary>
public class ChangeWatcher : Singleton<ChangeWatcher>
{
    /// <summary>
    /// Read only in Start, where it becomes the realm throttle's millisecondsUntilExpiry, so 30
    /// gives 30000 ms; changing it later does not affect the running timer.
    /// </summary>
    public int uploadRateSeconds = 30; //  Try to upload realm data every {{ uploadRateSeconds }} seconds
    /// <summary>
    /// Shared by the stats timer (10 gives 10000 ms) and the achievement timer, which adds 5000 ms
    /// (10 gives 15000 ms).
    /// </summary>
    public int playerDataUploadRateSeconds = 10; //  Try to upload player data and achievements every {{ playerDataUploadRateSeconds }} seconds
    /// <summary>
    /// Becomes the periodic store timer's interval in Start: 300 gives 300000 ms.
    /// </summary>
    public int storeRefreshRateSeconds = 300; //  Request the store update every {{ storeRefreshRateSeconds }} seconds

    /// <summary>
    /// Its expiry flushes a deferred realm change. It is restarted on entering the realm view and
    /// after each realm update that the timer itself did not trigger.
    /// </summary>
    WatchdogTimer realmUpdateThrottle;

    WatchdogTimer playerAchievementUpdateTimer;
    WatchdogTimer playerStatsUpdateTimer;
    WatchdogTimer playerStoreUpdateTimer;
    /// <summary>
    /// Created on the first StoreUpdatedEventArg and reused afterwards; it counts down to the
    /// store's expiry date rather than a fixed interval.
    /// </summary>
    WatchdogTimer playerStoreExpiryTimer;

    /// <summary>
    /// Set to true by OnRealmChanged for a low-priority change to the active realm.
    /// OnRealmUpdateThrottleExpired and OnSceneChangeStart read it to decide whether to send.
    /// </summary>
    bool hasDeferredRealmUpdate;

    /// <summary>
    /// Dialog shown by OnAdHocCrystalSpend when the workshop prompt is due.
    /// </summary>
    public BuyWorkshopPopup buyWorkshopPopup;

    //  keep track of any in flight realm updates
    Dictionary<GarleVel.Realm.Realm, RealmUpdater> realmUpdaters = new Dictionary<GarleVel.Realm.Realm, RealmUpdater>();

    /// <summary>
    /// OnBattleEnded clears it. It becomes true once a battle report request completes, whether or
    /// not it succeeded, or once an end-of-battle realm update finishes.
    /// </summary>
    public bool BattleEndReportResponseReceived = false;

    /// <summary>
    /// Re-evaluated on every read, so it can change between two uses in one condition. It is null
    /// while no PlayerDataManager instance exists, because the Unity object converts to false.
    /// </summary>
    private GarleVel.Realm.Realm CurrentRealm
    {
        get
        {
            return PlayerDataManager.Instance ? PlayerDataManager.Instance.GetActiveRealm() : null;
        }
    }

    protected override void SingletonAwake()
    {
        base.SingletonAwake();

        // Keeps the watcher, its timers and its subscriptions alive through scene transitions.
        DontDestroyOnLoad(this);
    }

	/// Setup any listeners 
    void Start()
    {
        // Start runs after Awake, so the timers are built here. Each handler subscribed below has
        // a matching unsubscribe in OnDestroy.
        hasDeferredRealmUpdate = false;
        
        // AddMissingComponent returns a WatchdogTimer already on the object if one exists, while
        // the later timers use AddComponent to get new instances. The throttle must therefore be
        // created before them, or it would share the stats timer.
        realmUpdateThrottle = NGUITools.AddMissingComponent<WatchdogTimer>(gameObject);
        realmUpdateThrottle.millisecondsUntilExpiry = uploadRateSeconds * 1000;
        realmUpdateThrottle.ResetTimer();

        if (realmUpdateThrottle != null)
        {
            realmUpdateThrottle.Expired += OnRealmUpdateThrottleExpired;
        }

        playerStatsUpdateTimer = gameObject.AddComponent<WatchdogTimer>();
        playerStatsUpdateTimer.millisecondsUntilExpiry = playerDataUploadRateSeconds * 1000;
        playerStatsUpdateTimer.ResetTimer();
        playerStatsUpdateTimer.Expired += OnStatsTimerExpired;

        playerAchievementUpdateTimer = gameObject.AddComponent<WatchdogTimer>();
        // The extra 5000 ms staggers the first expiries: with 10 s, stats fire at 10000 ms and
        // achievements at 15000 ms.
        playerAchievementUpdateTimer.millisecondsUntilExpiry = playerDataUploadRateSeconds * 1000 + 5000;
        playerAchievementUpdateTimer.ResetTimer();
        playerAchievementUpdateTimer.Expired += OnAchievementTimerExpired;

        playerStoreUpdateTimer = gameObject.AddComponent<WatchdogTimer>();
        playerStoreUpdateTimer.millisecondsUntilExpiry = storeRefreshRateSeconds * 1000;
        playerStoreUpdateTimer.ResetTimer();
        playerStoreUpdateTimer.Expired += OnStoreTimerExpired;

        Dispatcher.Subscribe<RealmChangedEventArgs>(OnRealmChanged);
        Dispatcher.Subscribe<StartBattleEventArgs>(OnBattleStarted);
        Dispatcher.Subscribe<BattleCompletionEventArgs>(OnBattleEnded);
        Dispatcher.Subscribe<SceneChangeStartEvent>(OnSceneChangeStart);
        Dispatcher.Subscribe<PlayerStatsChangedEventArgs>(OnPlayerStatsChange);
        Dispatcher.Subscribe<AchievementChangeEventArg>(OnAchievementsChange);
        Dispatcher.Subscribe<BattleAbortedEventArgs>(OnBattleAborted);
        Dispatcher.Subscribe<SceneChangeEventArg>(OnSceneChanged);
        // Both purchase event types go to the same handler, which takes plain EventArgs.
        Dispatcher.Subscribe<InAppPurchaseEvent>(OnPurchaseMade);
        Dispatcher.Subscribe<VGPurchaseEvent>(OnPurchaseMade);
        Dispatcher.Subscribe<StoreUpdatedEventArg>(OnStoreUpdated);
        Dispatcher.Subscribe<NewRealmCreatedEventArg>(OnRealmCreated);
        Dispatcher.Subscribe<RealmSwitchEventArgs>(OnRealmSwitched);
        Dispatcher.Subscribe<AdHocCrystalSpendEvent>(OnAdHocCrystalSpend);
    }
    
    protected override void OnDestroy()
    {
        // Removes every handler Start added. A new subscription in Start needs a matching line
        // here.
        Dispatcher.Unsubscribe<RealmChangedEventArgs>(OnRealmChanged);
        Dispatcher.Unsubscribe<StartBattleEventArgs>(OnBattleStarted);
        Dispatcher.Unsubscribe<BattleCompletionEventArgs>(OnBattleEnded);
        Dispatcher.Unsubscribe<SceneChangeStartEvent>(OnSceneChangeStart);
        Dispatcher.Unsubscribe<PlayerStatsChangedEventArgs>(OnPlayerStatsChange);
        Dispatcher.Unsubscribe<AchievementChangeEventArg>(OnAchievementsChange);
        Dispatcher.Unsubscribe<BattleAbortedEventArgs>(OnBattleAborted);
        Dispatcher.Unsubscribe<SceneChangeEventArg>(OnSceneChanged);
        Dispatcher.Unsubscribe<InAppPurchaseEvent>(OnPurchaseMade);
        Dispatcher.Unsubscribe<VGPurchaseEvent>(OnPurchaseMade);
        Dispatcher.Unsubscribe<StoreUpdatedEventArg>(OnStoreUpdated);
        Dispatcher.Unsubscribe<NewRealmCreatedEventArg>(OnRealmCreated);
        Dispatcher.Unsubscribe<RealmSwitchEventArgs>(OnRealmSwitched);
        Dispatcher.Unsubscribe<AdHocCrystalSpendEvent>(OnAdHocCrystalSpend);

        base.OnDestroy();
    }

    void OnApplicationPause(bool paused)
    {
        // Nothing is saved before the game has finished initializing.
        if(!GameInitializer.Instance.IsReadyToPlay())
        {
            return;
        }

        if (paused) 
        {
            // when the game has been paused, save the player current realm
            GarleVel.Realm.Realm realm = PlayerDataManager.Instance ? PlayerDataManager.Instance.GetActiveRealm() : null;
            // Either the network manager or its server may be missing, and the session is null
            // until login. The realm is sent only when all three exist.
            GameServer server = NetworkManager.Instance != null ? NetworkManager.Instance.GameServer : null;
            Session serverSession = server == null ? null : server.ActiveSession;
            //  current realm will be null if the player hasn't logged in 
            if (realm != null && server != null && serverSession != null)
            {
                try
                {
                    // Only a real (non-FUX, non-replay) realm shown in the realm view is sent. The
                    // update is sent directly rather than through a coroutine and is disposed
                    // right after SendToServer.
                    if (!realm.IsFUXFakeRealm && !realm.IsReplayRealm && SceneManager.Instance.CurrentGameScene == GameScene.RealmView && !realmUpdaters.ContainsKey(realm))
                    {
                        using (RealmUpdater realmUpdater = new RealmUpdater(realm, true))
                        {
                            realmUpdater.SendToServer();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception is logged and swallowed, so pausing never throws back into
                    // Unity.
                    Debug.LogException(ex);
                }
                finally
                {
                    // Runs whether or not the send happened or threw, so the realm has no entry in
                    // realmUpdaters afterwards.
                    realmUpdaters.Remove(realm);
                }
            }
        }
    }

    void OnSceneChangeStart(object sender, SceneChangeStartEvent arg)
    {
        // when returning to the realm, reset the realm throttle 
        if(arg.nextScene == GameScene.RealmView)
        {
            // Entering the realm view restarts the throttle, so a full interval passes before the
            // timer flushes anything.
            realmUpdateThrottle.ResetTimer();
        }

        //  when leaving the realm, send a realm update 
        if(arg.currentScene != GameScene.RealmView || (CurrentRealm != null && (CurrentRealm.IsFUXFakeRealm || CurrentRealm.IsReplayRealm)))
        {
            // Only leaving the realm view while on a real realm can flush a deferred change.
            return;
        }

        if(hasDeferredRealmUpdate && CurrentRealm != null  && !realmUpdaters.ContainsKey(CurrentRealm))
        {
            // Not timer-triggered, so SendRealmUpdate restarts the throttle once it has sent.
            StartCoroutine(SendRealmUpdate(CurrentRealm));
        }
    }

	/// \brief 
	///	do a realm update on this 
    void OnRealmUpdateThrottleExpired(object sender, EventArgs e)
    {        
        // During a scene switch, outside the realm view, or on a FUX or replay realm, the expiry
        // is ignored and the timer simply restarts to poll again.
        bool ignoreEvent = SceneManager.Instance.ActivelySwitchingScenes || SceneManager.Instance.CurrentGameScene != GameScene.RealmView || (CurrentRealm != null && (CurrentRealm.IsFUXFakeRealm || CurrentRealm.IsReplayRealm));
        if(ignoreEvent) 
        {
            realmUpdateThrottle.ResetTimer();
            return;
        }
           
        if(hasDeferredRealmUpdate && CurrentRealm != null && !realmUpdaters.ContainsKey(CurrentRealm))
        {
            // Passes timerTriggered so SendRealmUpdate does not reset the throttle. The reset just
            // below does it once, so the next interval counts from this expiry.
            StartCoroutine(SendRealmUpdate(CurrentRealm, true));
        }
        realmUpdateThrottle.ResetTimer();
    }

    /// <summary>
    /// Send the realm
    /// </summary>
    void OnRealmChanged(object sender, RealmChangedEventArgs realmArgs)
    {
        // track all realm updates, but don't send them until we leave the realm
        // if our normal update timely hasn't expired

        // ignore realm changes for fake realms
        if(realmArgs.realm.IsFUXFakeRealm || realmArgs.realm.IsReplayRealm)
        {
            return;
        }

        // Changes made outside the realm view are dropped, not deferred.
        if (SceneManager.Instance.CurrentGameScene != GameScene.RealmView)
        {
            return;
        }
        
        // A low-priority change to the active realm only sets the deferred flag. Any other change
        // is sent at once, as is any change arriving before Start has created the throttle. For
        // example, a high-priority change, or a low-priority change to another realm, starts
        // SendRealmUpdate immediately.
        if(realmArgs.realm == CurrentRealm && realmArgs.priority == RealmChangedEventArgs.Priority.Low && realmUpdateThrottle != null)
        {
            hasDeferredRealmUpdate = true;
        }
        else if(!realmUpdaters.ContainsKey(realmArgs.realm))
        {
            StartCoroutine(SendRealmUpdate(realmArgs.realm));
        }
    }

    /// \brief Make a realm update request for the given realm
    IEnumerator SendRealmUpdate(GarleVel.Realm.Realm realm, bool timerTriggered = false, bool endOfBattleTriggered = false)
    {
        // Only a battle's end waits for the server to take the realm, as a battle's report does.
        using (RealmUpdater realmUpdater = new RealmUpdater(realm, endOfBattleTriggered))
        {
            // When endOfBattleTriggered is false, the loop below is skipped and nothing yields.
            // The whole coroutine then runs to its end inside the StartCoroutine call, and the
            // updater is disposed as soon as the request is sent.
            realmUpdater.SendToServer();
            // Only an end-of-battle update waits, one frame per pass, until the request reports
            // IsComplete before disposal.
            while (endOfBattleTriggered && !realmUpdater.IsComplete)
            {
                yield return null;
            }
        }
        // The OR only ever sets the flag. A normal update leaves it as it was, and an
        // end-of-battle update marks it true.
        BattleEndReportResponseReceived |= endOfBattleTriggered;
        realmUpdaters.Remove(realm);
        // A timer-triggered send leaves the reset to OnRealmUpdateThrottleExpired. Every other
        // send restarts the throttle from now.
        if(!timerTriggered)
        {
            realmUpdateThrottle.ResetTimer();
        }
        yield break;
    }

    void OnBattleAborted(object sender, BattleAbortedEventArgs args)
    {
        // Reports the skipped battle for the defender's realm id. See SendBattleAborted.
        StartCoroutine(SendBattleAborted(args));
    }

    void OnBattleStarted(object sender, StartBattleEventArgs args)
    {
        // A battle flagged DontSendToServer gets no start request.
        if(args.DontSendToServer) {
            return;
        }

        StartCoroutine(SendStartBattle(args));
    }

    void OnBattleEnded(object sender, BattleCompletionEventArgs args)
    {
        //  special arg to say that we shouldn't send this updated state to the server
        if (args.battleArgs.DontSendToServer)
        {

            // Local-only battles send no report. A quest battle on a non-FUX active realm still
            // sends the realm, and waits for it so that the response flag is set at the end.
            if (args.battleArgs.isQuestBattle && CurrentRealm != null && !realmUpdaters.ContainsKey(CurrentRealm) && !CurrentRealm.IsFUXFakeRealm)
            {
                BattleEndReportResponseReceived = false;
                StartCoroutine(SendRealmUpdate(CurrentRealm, false, true));
            }

            return;
        }
        // Cleared before the report is sent. SendBattleReport sets it again once the request
        // completes.
        BattleEndReportResponseReceived = false;
        StartCoroutine(SendBattleReport(args.battleArgs));        
    }

    IEnumerator SendStartBattle(StartBattleEventArgs args)
    {
        StartBattleRequest start = new StartBattleRequest(args);

        using (start)
        {
            start.SendToServer();

            while (!start.IsComplete)
            {
                yield return null;
            }
            // A missing response counts as failure. A dialog is shown only when an error object
            // came back; a failure with no error is just logged as "empty message".
            bool success = start.response != null;

            if (!success)
            {
                Debug.LogError("Start battle message failed: " + (start.error == null ? "empty message" : start.error.message));

                if (start.error != null)
                {
                    string errTitle;
                    string errMessage;
                    string errButton;

                    // Error codes choose the dialog text: a locked or shielded defender realm, a
                    // defender player who is active, or any other code, which gets the generic
                    // load failure.
                    if (start.error.errorCode == GameServer.Errors.DEFENDER_REALM_LOCKED ||
                        start.error.errorCode == GameServer.Errors.DEFENDER_REALM_SHIELDED)
                    {
                        errTitle = LanguageManager.TryAndGetLocString("errdialog.attack.locked.title", "Under Attack!");
                        errMessage = LanguageManager.TryAndGetLocString("errdialog.attack.locked.msg", "Someone else attacked first!");
                        errButton = LanguageManager.TryAndGetLocString("errdialog.attack.locked.button", "Return Home");
                    }
                    else if (start.error.errorCode == GameServer.Errors.PLAYER_IS_ACTIVE)
                    {
                        errTitle = LanguageManager.TryAndGetLocString("errdialog.attack.unavailable.title", "Realm Unavailable");
                        errMessage = LanguageManager.TryAndGetLocString("errdialog.attack.unavailable.msg", "The player is currently in their realm.");
                        errButton = LanguageManager.TryAndGetLocString("errdialog.attack.unavailable.button", "Return Home");
                    }
                    else
                    {
                        errTitle = LanguageManager.TryAndGetLocString("errdialog.attack.fail.title", "Unable to Load Realm!");
                        errMessage = LanguageManager.TryAndGetLocString("errdialog.attack.fail.msg", "An error occurred trying to load the player's realm.");
                        errButton = LanguageManager.TryAndGetLocString("errdialog.attack.fail.button", "OK");
                    }

                    // The dialog coroutine is stepped by hand and each of its yields passed on, so
                    // this coroutine waits for the acknowledgement before sending the player home.
                    IEnumerator waitForUserInput = Singleton<ErrorSystemManager>.Instance.ShowAcknowledgementDialog(errTitle, errMessage, errButton, true);
                    while (waitForUserInput.MoveNext())
                    {
                        yield return waitForUserInput.Current;
                    }

                    //  At this point return this player back to their own home realm.
                    SceneManager.Instance.TransitionToHomeRealm();

                    Debug.LogError(start.error.message);
                }
            }
        }
        yield break;
    }

    IEnumerator SendBattleReport(BattleEndedEventArgs args)
    {
        using (BattleReportRequest end = new BattleReportRequest(args))
        {
            end.SendToServer();

            while (!end.IsComplete)
            {
                yield return null;
            }

            // Set once the request completes, even when it failed. Results below are applied only
            // on success and only for the BATTLE_ENDED phase.
            BattleEndReportResponseReceived = true;
            bool success = end.response != null && end.response.success;

            if (!success)
            {
                Debug.LogError("Sending battle end report failed! " + end.GetErrorMessage());
            }
            else if (args.phase == BattleEventMessagePhase.BATTLE_ENDED)
            {
                GameData.RealmTournamentData realmTournamentData = TournamentsManager.Instance.RealmTournamentData;

                if (args.isPvPBattle && realmTournamentData != null)
                {
                    // A rank of 0 or below leaves the stored rank unchanged, while the win or loss
                    // count is always bumped.
                    if (end.response.weeklyTournamentRank > 0)
                    {
                        realmTournamentData.Rank = end.response.weeklyTournamentRank;
                    }

                    if (args.win)
                    {
                        realmTournamentData.Wins++;
                    }
                    else
                    {
                        realmTournamentData.Losses++;
                    }
                }

                // Plain PvP adds the stars to "p.ast". A battlegrounds battle adds them to
                // "b.ast", and also to "p.ast" unless the defender is ORCS: 3 stars against a
                // non-orc defender add 3 to both.
                if (args.isPvPBattle && !args.isBattlegroundsBattle && args.attackerRealm != null)
                {
                    args.attackerRealm.data.stats.Increment("p.ast", args.starsWon);
                }
                else if (args.isBattlegroundsBattle && args.attackerRealm != null)
                {
                    args.attackerRealm.data.stats.Increment("b.ast", args.starsWon);
                    if (args.defenderRealm.faction != GameData.Faction.ORCS)
                    {
                        args.attackerRealm.data.stats.Increment("p.ast", args.starsWon);
                    }
                }

                // Stores this battle id under "last_battle_id" in PlayerPrefs.
                PlayerPrefs.SetString("last_battle_id", args.battleId);

                if (end.response.inbox.hasNewMessages)
                {
                    PlayerDataManager.Instance.UpdateInboxMessages(end.response.inbox);
                }

                var account = PlayerDataManager.Instance.GetAccount();
                // Rank, votes and points are only ever raised from the response. A server rank of
                // 4 against a local rank of 5 leaves 5, and no promotion events fire.
                if (end.response.playerRank > account.bgRank)
                {
                    account.bgRank = end.response.playerRank;

                    var ev = new BattlegroundsMessageEventArgs(account.bgFaction, "promotion_earned", "promotion_earned",
                        DateTime.MinValue, DateTime.MaxValue, new object[] { "battlegrounds.rank." + account.bgRank });
                    Dispatcher.FireEvent<BattlegroundsMessageEventArgs>(this, ev);
                    Dispatcher.FireEvent<BGRankChangeEventArgs>(this, new BGRankChangeEventArgs(account.bgRank));
                }

                if (end.response.voteBalance > account.bgVotes)
                {
                    account.bgVotes = end.response.voteBalance;
                } 

                if (end.response.playerPoints > account.bgPoints)
                {
                    account.bgPoints = end.response.playerPoints;
                }

                // The combat update event fires only when the response has a combat instance and
                // UpdateCombat returns true.
                if (end.response.combatInstance != null &&
                    PlayerDataManager.Instance.battlegrounds.UpdateCombat(end.response.combatInstance))
                {
                    Dispatcher.FireEvent<BattlegroundsDataUpdateEventArgs>(this, new BattlegroundsDataUpdateEventArgs(BattlegroundsDataUpdateEventArgs.UpdateType.Combat));
                }
            }
        }
    }

    IEnumerator SendBattleAborted(BattleAbortedEventArgs args)
    {
        using (BattleAbortRequest req = new BattleAbortRequest(args.defenderRealm.id))
        {
            req.SendToServer();

            while (!req.IsComplete)
            {
                yield return null;
            }

            bool success = req.response != null && req.response.success;

            if (!success)
            {
                // A failed abort is only logged, at normal level.
                Debug.Log("Sending battle skipped request to server failed. " + req.GetErrorMessage());
            }
        }
        // Waits one more frame after the request is disposed before the coroutine ends.
        yield return null;
    }

    /// <summary>
    /// Dirty flag raised by every PlayerStatsChangedEventArgs and read on the stats timer's expiry.
    /// </summary>
    bool statChangesPending;
    //  when player stats change, simply mark the player as dirty.  We'll check on the player data upload timer and send stats if any are updated.
    void OnPlayerStatsChange(object sender, PlayerStatsChangedEventArgs ev)
    {
        statChangesPending = true;
    }

    void OnStatsTimerExpired(object sender, EventArgs e)
    {
        // With no pending change the timer just restarts. Otherwise UpdatePlayerStats restarts it,
        // but only after a success or an empty history.
        if (statChangesPending)
        {
            StartCoroutine(UpdatePlayerStats());
        }
        else
        {
            playerStatsUpdateTimer.ResetTimer();
        }       
    }

    IEnumerator UpdatePlayerStats()
    {
        PlayerAccount acct = PlayerDataManager.Instance.GetAccount();
        // Cleared before sending, so a stat change that arrives during the upload marks the flag
        // again for the next expiry.
        statChangesPending = false;
        if (acct.stats.GetChangeHistory().Count == 0) {
            playerStatsUpdateTimer.ResetTimer();
            yield break;
        }

        // The history is copied before filtering, so server-managed entries are dropped from the
        // upload only.
        ELNERO_List<Tuple<string, object>> statChangeHistory = new ELNERO_List<Tuple<string, object>>();
        statChangeHistory.AddRange(acct.stats.GetChangeHistory());
        // Remove server managed stat change history.
        for (int i = statChangeHistory.Count -1; i >= 0; i--) {
            if (PlayerStatKeys.IsServerManaged(statChangeHistory[i].First)) {
                statChangeHistory.RemoveAt(i);
            }
        }
        // The account history is emptied before the request is sent, and nothing puts it back if
        // the send fails.
        acct.stats.ClearChangeHistory();

        using (PlayerStatsUpdateRequest request = new PlayerStatsUpdateRequest(statChangeHistory))
        {
            request.SendToServer();
            while (!request.IsComplete) {
                yield return null;
            }
            bool success = request.response != null && request.response.success;

            if (!success)
            {
                Debug.LogError(string.Format("Failed update player stats: {0}", request.GetErrorMessage()));
                // On failure the coroutine exits without resetting the stats timer.
                Singleton<ErrorSystemManager>.Instance.ShowConnectionErrorDialog();
                yield break;
            }
            playerStatsUpdateTimer.ResetTimer();
            
        }
    }

    //  if an achievement was awarded, send it to the server
    void OnAchievementsChange(object sender, AchievementChangeEventArg ev)
    {
        // Null or empty award lists add nothing to the queue.
        if(ev.earnedAchievements != null && ev.earnedAchievements.Count > 0)
        {
            pendingAchievements.AddRange(ev.earnedAchievements);
        }
    }

    void OnAchievementTimerExpired(object sender, EventArgs e)
    {
        if  (pendingAchievements != null && pendingAchievements.Count > 0)
        {
            StartCoroutine(UpdatePlayerAchievements());
        }
        else
        {
            playerAchievementUpdateTimer.ResetTimer();
        }       

    }

    /// <summary>
    /// Sends at once instead of waiting for the timer. It does nothing when no achievement is
    /// queued, and the timer is reset only by a success.
    /// </summary>
    public void ForceAchievementUpdate()
    {
        if (pendingAchievements != null && pendingAchievements.Count > 0)
        {
            StartCoroutine(UpdatePlayerAchievements());            
        }
    }

    /// <summary>
    /// The queue only signals that a send is due. The request itself is built from the player
    /// account, not from this list.
    /// </summary>
    ELNERO_List<EarnedAchievement> pendingAchievements = new ELNERO_List<EarnedAchievement>();
    /// <summary>
    /// Cached once and reused as the 2 s pause between failed attempts.
    /// </summary>
    WaitForSeconds waitForPlayerAchievementSecs = new WaitForSeconds(2f);

    IEnumerator UpdatePlayerAchievements()
    {
        PlayerAccount acct = PlayerDataManager.Instance.GetAccount();

        int attempts = 0;
        bool success = false;

        // Cleared before sending, so achievements earned during the upload queue another flush.
        pendingAchievements.Clear();


        // Up to 3 attempts, with a 2 s wait after each failure, including the last. Three failures
        // mean about 6 s of waiting, then an error log and the connection dialog, with the timer
        // not reset.
        while (!success && attempts < 3)
        {
            using (PlayerAchievementsUpdateRequest request = new PlayerAchievementsUpdateRequest(acct))
            {
                attempts++;
                request.SendToServer();
                while (!request.IsComplete)
                {
                    yield return null;
                }
                success = request.response != null && request.response.success;
                if (!success)
                {
                    Debug.LogError(string.Format("Failed update achievements on attempt {1}: {0}", request.GetErrorMessage(), attempts));
                    yield return waitForPlayerAchievementSecs;
                }
            }
        }

        if(success)
        {
            playerAchievementUpdateTimer.ResetTimer();            
        }
        else
        {
            Debug.LogError("Failed to update achievements after " + attempts + " attempts");
            Singleton<ErrorSystemManager>.Instance.ShowConnectionErrorDialog();
            yield break;
        }
    }

    IEnumerator RequestLatestStore()
    {
        // A refresh is skipped, with the timer restarted, outside the realm view, when the game
        // server is disabled, or on a FUX or replay realm. A scene change into any other scene
        // therefore only restarts the timer.
        bool ignoreEvent = SceneManager.Instance.CurrentGameScene != GameScene.RealmView || !NetworkManager.Instance.GameServer.Enabled || (CurrentRealm != null && (CurrentRealm.IsFUXFakeRealm || CurrentRealm.IsReplayRealm));
        if (ignoreEvent)
        {
            playerStoreUpdateTimer.ResetTimer();
            yield break;
        }

        using(StoreRequest request = new StoreRequest())
        {
            request.SendToServer();
            while(!request.IsComplete)
            {
                yield return null;
            }
            bool success = request.response != null && request.response.success;
            if (!success)
            {
                Debug.LogError(string.Format("Failed to get latest store: {0}", request.GetErrorMessage()));
                Singleton<ErrorSystemManager>.Instance.ShowConnectionErrorDialog();
                // A failed request exits without restarting the periodic store timer.
                yield break;
            }

            var storeDef = request.response.activeStore;
            // A missing active store leaves the loaded definition unchanged, but the timer still
            // restarts.
            if (storeDef != null)
            {
                ResourceManager.Instance.LoadStoreDefinition(storeDef);
            }
            playerStoreUpdateTimer.ResetTimer();
        }
    }

    //  When the store timer expires or an IAP is made, request the latest store from the server
    void DoStoreUpdate()
    {
        // A refresh asked for during a scene switch is dropped and the timer restarted.
        // OnSceneChanged skips this check and calls RequestLatestStore directly.
        if(SceneManager.Instance.ActivelySwitchingScenes)
        {
            playerStoreUpdateTimer.ResetTimer();
            return;
        }

        StartCoroutine(RequestLatestStore());
    }

    void OnStoreTimerExpired(object sender, EventArgs e)
    {
        // Shared by the periodic store timer and the store expiry timer.
        DoStoreUpdate();
    }

    //  fire a requeset for a new store when a purchase is made
    void OnPurchaseMade(object sender, EventArgs arg)
    {
        // Takes plain EventArgs, so one handler serves both InAppPurchaseEvent and
        // VGPurchaseEvent.
        DoStoreUpdate();
    }

    //  when the scene has changed request a new store from the server
    void OnSceneChanged(object sender, SceneChangeEventArg arg)
    {
        StartCoroutine(RequestLatestStore());
    }

    void OnStoreUpdated(object sender, StoreUpdatedEventArg arg)
    {
        if (playerStoreExpiryTimer == null)
        {
            playerStoreExpiryTimer = gameObject.AddComponent<WatchdogTimer>();            
            playerStoreExpiryTimer.Expired += OnStoreTimerExpired;
        }

        // Sets the countdown to the time left before the store's expiry, measured on server time.
        // An expiry 90 s ahead gives 90000 ms.
        playerStoreExpiryTimer.millisecondsUntilExpiry = (int)(ResourceManager.Instance.ShopDatabase.GetStoreExpiryDate() - ServerTime.ServerNow).TotalMilliseconds;
        playerStoreExpiryTimer.ResetTimer();
    }

    void OnRealmCreated(object sender, NewRealmCreatedEventArg args)
    {
        // Loads the secondary data for the newly created realm.
        StartCoroutine(UpdateSecondaryPlayerData(args.newRealm));
    }

    void OnRealmSwitched(object sender, RealmSwitchEventArgs args)
    {
        if (PlayerDataManager.Instance != null)
        {
            // The matched realm ids are cleared before the switched-to realm's data is loaded.
            PlayerDataManager.Instance.ClearRealmIdsAlreadyMatched();
        }

        StartCoroutine(UpdateSecondaryPlayerData(args.newRealm));
    }

    void OnAdHocCrystalSpend(object sender, AdHocCrystalSpendEvent args)
    {
        // Crystal spends are ignored while a FUXManager exists.
        if(Singleton<FUXManager>.Exists()) {
            return;
        }

        if ((args.type.reason == CurrencySpend.Reason.FreeUpWorker) )
        {
            // Counts down once per worker-freeing spend, starting from the tweakable initial
            // value. With an initial value of 3, the first three spends take it to 2, 1 and 0, and
            // the fourth spend finds 0 and may show the popup.
            int reqWorkerReq = PlayerPrefs.GetInt("buyWorkshopPopup.requiredWorkerRequests", Singleton<Tweakables>.Instance.Messaging.buyWorkshopPopupInitialRequiredWorkerRequests);

            if (reqWorkerReq == 0)
            {
                int workerCount = Singleton<BaseBuildingManager>.Instance.constructor.TotalWorkers;
                GarleVel.Realm.Realm realm = PlayerDataManager.Instance.GetActiveRealm();
                GameData.Faction faction = realm.faction;
                GameData.BuildingTemplate template = ResourceManager.Instance.TemplateDatabase.LookupBuilding(faction, "workshop");
                int workshopMaxLimit = template.GetBuildLimit(realm.BuildingManager.GetStrongholdLevel());

                // The popup is shown only while the worker count is below the workshop build limit
                // for the stronghold level. At the limit the counter stays 0, so every later spend
                // checks again.
                if (workerCount < workshopMaxLimit)
                {
                    int shownCount = PlayerPrefs.GetInt("buyWorkshopPopup.shownCount", 0);
                    shownCount++;
                    PlayerPrefs.SetInt("buyWorkshopPopup.shownCount", shownCount);
                    // Each showing widens the gap by one: with an initial value of 3, the first
                    // showing sets shownCount to 1 and the counter to 4, so the next popup needs
                    // five more spends.
                    PlayerPrefs.SetInt("buyWorkshopPopup.requiredWorkerRequests", (shownCount + Singleton<Tweakables>.Instance.Messaging.buyWorkshopPopupInitialRequiredWorkerRequests));
                    Singleton<DialogManager>.Instance.ShowSpecialDialog(buyWorkshopPopup);
                }
            }
            else
            {
                PlayerPrefs.SetInt("buyWorkshopPopup.requiredWorkerRequests", (reqWorkerReq - 1));
            }
        }            
    }

    /// <summary>
    /// Public coroutine that defaults to the active realm. It skips a null realm, a FUX realm, or
    /// an id that RealmID does not treat as normal.
    /// </summary>
    public IEnumerator UpdateSecondaryPlayerData(GarleVel.Realm.Realm realm = null)
    {
        if (realm == null)
        {
            realm = PlayerDataManager.Instance.GetActiveRealm();
        }

        if (realm == null || realm.IsFUXFakeRealm || !RealmID.IsNormalRealmId(realm.id))
        {            
            yield break;
        }
        using (SecondaryPlayerDataLoadRequestLite request = new SecondaryPlayerDataLoadRequestLite(realm.id))
        {
            request.SendToServer();
            while (!request.IsComplete)
            {
                yield return null;
            }
            bool success = request.response != null && request.response.success;
            if (success)
            {
                debug("update tournament data");
                TournamentsManager.Instance.UpdateTournamentsData(request.response.tournamentsData); 
                // Inventory is replaced only when the response holds items, and the guild only
                // when one is returned. Tournament data is updated on every success.
                if (realm != null && request.response.inventory.Count > 0)
                {
                    debug("Load Realm inventory data");
                    realm.InventoryManager.LoadInventory(request.response.inventory);
                }
                if (request.response.guild != null)
                {
                    PlayerDataManager.Instance.UpdateGuild(request.response.guild);
                }
            }
            else
            {
                Debug.LogError("Failed to retrieve secondary data for player : " + request.GetErrorMessage());
                // A failed load shows the connection dialog and applies none of the response.
                Singleton<ErrorSystemManager>.Instance.ShowConnectionErrorDialog();
                yield break;
            }
        };
    }
}
