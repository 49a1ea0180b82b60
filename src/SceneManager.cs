/*
 * Runs every full scene change in the game from one persistent object: a transition request stores
 * any battle or quest data, then starts the SwitchScene coroutine. That coroutine shows a loading
 * HUD, loads an empty cleanup scene, frees unused assets, loads the target level with activation
 * held back, then waits until the new scene reports ready and game init is complete before hiding
 * the HUD. OnLevelWasLoaded sets the flag and current scene that the coroutine polls, and Update
 * feeds Unity's load progress into the first half of the loading bar. Init must run first, because
 * every lookup uses its dictionaries.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Diagnostics;
using GarleVel.Realm;


public class SceneManager : ELNERO_MonoBehaviour {
    // Singleton instance of SceneManager class
    private static SceneManager instance;
    /// <summary>
    /// Set to true only at the end of Init, so IsInitialized tells callers whether the scene
    /// dictionaries exist yet.
    /// </summary>
    private bool initialized = false;

    // AsyncOperation type handle object we will use to tell when the level is finished loading
    private AsyncOperation currentOp;

    // Boolean flag to indicate whether we have finished unloading one big level and loading another
    private bool sceneSwitchComplete;
    /// <summary>
    /// True while the cleanup scene loads, which stops Update from reporting that load's progress
    /// to the loading bar.
    /// </summary>
    private bool loadingCleanupScene;
    private IDictionary<GameScene, string> sceneToNameMappings;
    private IDictionary<GameScene, TransitionManager.LoadHUD> sceneToLoadHudMappings;
    private IDictionary<int, GameScene> idToSceneMappings;
    /// <summary>
    /// Per-scene ready flag: SwitchScene clears the target's entry and then waits until SceneReady
    /// sets it to true again.
    /// </summary>
    private IDictionary<GameScene, bool> readySceneMap;
    private GameScene currentGameScene;
    public bool Paused = false;
    /// <summary>
    /// Share of the bar already filled before the scene load begins; Update starts from this value,
    /// and it is reset to 0 after each switch.
    /// </summary>
    private float progressInitialValue = 0.0f;
    /// <summary>
    /// The loading bar is split at this point: Unity's level loading fills 0 to 0.5, and
    /// ReportSceneSetupProgress fills 0.5 to 1.
    /// </summary>
    private float sceneLoadProgressBucket = 0.5f;

    /// <summary>
    /// Cached yield instructions, reused on every wait instead of allocating a new one each time.
    /// </summary>
    private WaitForSeconds waitFor1Secs = new WaitForSeconds(1.0f);
    private WaitForSeconds waitFor0_1Secs = new WaitForSeconds(0.1f);

    /// <summary>
    /// Guard flag for SwitchScene, set for the whole coroutine and cleared only when it finishes
    /// normally.
    /// </summary>
    public bool ActivelySwitchingScenes = false;

    /// <summary>
    /// Battle context read by SwitchScene only when the target is BattleView, where it is passed on
    /// to the loading HUD.
    /// </summary>
    public Realm TargetBattleRealm = null;
    public GameData.QuestBattleInfo QuestInfo = null;
    public GameData.BattlegroundsCombatData BattlegroundsCombat = null;
    public BattleTrigger BattleTrigger;
    /// <summary>
    /// Stored by TransitionFactionSelect before the faction-select scene loads.
    /// </summary>
    public int newRealmSlotNumber = 1;
    public bool canAttackTargetRealm = false;

    // The player's own realm, the one an attack starts from.
    public Realm MyRealm
    {
        get { return PlayerDataManager.Instance.GetActiveRealm(); }
    }

    public static SceneManager Instance
    {
        get
        {
            // Created lazily on first access, so any caller that touches Instance brings the
            // manager into being.
            if (instance == null)
            {
                // If it doesn't exist, create a new game object to attach the singleton to
                var go = new GameObject("_SceneManager");
                // Keeps the manager alive through the level loads it starts itself.
                DontDestroyOnLoad(go);
                instance = go.AddComponent<SceneManager>();
            }

            return instance;
        }
    }

    public bool IsInitialized
    {
        get { return initialized; }
    }

    void OnDestroy()
    {
        // Clearing the static reference lets the next Instance access build a fresh object.
        instance = null;
    }

    public IDictionary<int, GameScene> IdToSceneMappings
    {
        get { return idToSceneMappings; }
    }

    public GameScene CurrentGameScene { get { return currentGameScene; } }

    public float ProgressInitialValue
    {
        get { return progressInitialValue;  }
        // Negative values are clamped, so setting -0.3 stores 0.
        set { progressInitialValue = Mathf.Max(value, 0.0f); }
    }

    public void Init()
    {
        debugLoggingEnabled = true;

        debug("SceneManager Init()");

        // Scene enum to Unity level name; SwitchScene and TransitionSplashScreen load levels by
        // these names.
        sceneToNameMappings = new Dictionary<GameScene, string>(GameSceneComparer.Comparer);
        sceneToNameMappings[GameScene.SplashScreen] = "SplashScreenView";
        sceneToNameMappings[GameScene.BattleView] = "BattleView";
        sceneToNameMappings[GameScene.CreateFactionView] = "FactionSelect";
        sceneToNameMappings[GameScene.IntroMovieView] = "IntroMovieView";
        sceneToNameMappings[GameScene.RealmView] = "RealmView";
        sceneToNameMappings[GameScene.CleanUp] = "CleanupScene";
        sceneToNameMappings[GameScene.ReplayView] = "ReplayView";
        sceneToNameMappings[GameScene.OtherPlayerRealmView] = "RealmMicroView";
        sceneToNameMappings[GameScene.PreSplashScreen] = "PreSpashScreen";

        // Keys are the build indices Unity passes to OnLevelWasLoaded, so they must match the
        // project's build order.
        idToSceneMappings = new Dictionary<int, GameScene>(); 
        idToSceneMappings[0] = GameScene.PreSplashScreen;
        idToSceneMappings[1] = GameScene.SplashScreen;
        idToSceneMappings[2] = GameScene.CleanUp;
        idToSceneMappings[3] = GameScene.RealmView;
        idToSceneMappings[4] = GameScene.BattleView;
        idToSceneMappings[5] = GameScene.IntroMovieView;
        idToSceneMappings[6] = GameScene.CreateFactionView;
        idToSceneMappings[7] = GameScene.ReplayView;
        idToSceneMappings[8] = GameScene.OtherPlayerRealmView;

        // Only these six scenes have a HUD entry, so SwitchScene can target only them; any other
        // scene throws KeyNotFoundException at the HUD lookup.
        sceneToLoadHudMappings = new Dictionary<GameScene, TransitionManager.LoadHUD>(GameSceneComparer.Comparer);
        sceneToLoadHudMappings[GameScene.BattleView] = TransitionManager.LoadHUD.PVP_OR_BG_BATTLE;
        sceneToLoadHudMappings[GameScene.CreateFactionView] = TransitionManager.LoadHUD.BLACK_SCREEN;
        sceneToLoadHudMappings[GameScene.IntroMovieView] = TransitionManager.LoadHUD.GENERIC;
        sceneToLoadHudMappings[GameScene.RealmView] = TransitionManager.LoadHUD.GENERIC;
        sceneToLoadHudMappings[GameScene.ReplayView] = TransitionManager.LoadHUD.SCENESWITCH;
        sceneToLoadHudMappings[GameScene.OtherPlayerRealmView] = TransitionManager.LoadHUD.SCENESWITCH;
        readySceneMap = new Dictionary<GameScene, bool>(GameSceneComparer.Comparer);

        initialized = true;
    }

    // You want to put all scene transition calls through one routine point so that you can do things right before
    //   and after a scene switch easily. For example.

    void Update()
    {
        // Only the real level load is reported here; Update stops at 0.9 because the coroutine
        // sets the bar to the bucket value itself at that point.
        if (!loadingCleanupScene && currentOp != null && currentOp.progress < 0.9f)
        {
            if (ProgressInitialValue > 0)
            {
                // Scales the gap between the starting value and the bucket by load progress: start
                // 0.2 and progress 0.6 give 0.2 + 0.3 × 0.6 = 0.38. A start above 0.5 clamps the
                // gap to 0, so the bar holds still.
                float progressBucketDiff = sceneLoadProgressBucket - progressInitialValue;
                if (progressBucketDiff < 0)
                {
                    progressBucketDiff = 0;
                }
                float loadSceneProgressRemainder = progressBucketDiff * currentOp.progress;
                Singleton<TransitionManager>.Instance.UpdateLoadingProgress(progressInitialValue + loadSceneProgressRemainder);
            }
            else
            {
                // With no starting value, progress 0.6 maps to 0.5 × 0.6 = 0.3.
                float loadSceneProgressRemainder = sceneLoadProgressBucket * currentOp.progress;
                Singleton<TransitionManager>.Instance.UpdateLoadingProgress(loadSceneProgressRemainder);
            }
        }
    }

    public string GetLoadingTitle(GameScene newScene)
    {
        switch (newScene)
        {
            case GameScene.BattleView:
                return Localization.Get("loadscreen.msg.prepare_for_battle");
            case GameScene.RealmView:
                return Localization.Get("loadscreen.msg.prepare_realm");
            default:
                return Localization.Get("loadscreen.msg.loading");
        }
    }

    public string GetLoadingTip(GameScene newScene)
    {
        // Compares against the currently loaded level, so the last tip is reused only when leaving
        // the splash view and only if it is non-empty.
        if (Application.loadedLevelName.Equals(sceneToNameMappings[GameScene.SplashScreen]))
        {
            string tip = TipManager.Instance.GetLastTip();

            if (!string.IsNullOrEmpty(tip))
            {
                return tip;
            }
        }

        // Default to our current faction and stronghold level.
        int strongholdLevel = 0;
        GameData.Faction faction = GameData.Faction.ALL;

        // Without player data or an active realm, tips are chosen for stronghold level 0 and
        // faction ALL.
        if (PlayerDataManager.Exists() && PlayerDataManager.Instance.GetActiveRealm() != null)
        {
            strongholdLevel = PlayerDataManager.Instance.GetActiveRealm().data.GetStrongholdLevel();
            faction = PlayerDataManager.Instance.GetActiveRealm().data.faction;
        }

        switch (newScene)
        {
            case GameScene.BattleView:
                // Same as defualt for now.
                return TipManager.Instance.GetGeneralTip(strongholdLevel, faction);
            case GameScene.RealmView:
                // Same as defualt for now.
                return TipManager.Instance.GetGeneralTip(strongholdLevel, faction);
            default:
                return TipManager.Instance.GetGeneralTip(strongholdLevel, faction);
        }
    }

    private IEnumerator SwitchScene(GameScene newScene)
    {
        // A second switch started while one is running stops at this throw, before it changes any
        // state.
        if (ActivelySwitchingScenes)
        {
            throw new UnityException("The SceneManager is already in the middle of a scene switch!");
        }

        ActivelySwitchingScenes = true;

        Stopwatch switchTimer = Stopwatch.StartNew();
        SoundManager.FadeOutMusic(0.2f);

        // A fresh player going to faction select gets about three seconds of staged bar steps at
        // bucket plus 0.2, 0.4 and 0.6 before the real load starts.
        if (PlayerDataManager.Instance.IsFreshPlayer() && newScene == GameScene.CreateFactionView)
        {
            yield return this.waitFor1Secs;
            Singleton<TransitionManager>.Instance.UpdateLoadingProgress(sceneLoadProgressBucket + 0.2f);
            yield return this.waitFor1Secs;
            Singleton<TransitionManager>.Instance.UpdateLoadingProgress(sceneLoadProgressBucket + 0.4f);

            yield return this.waitFor1Secs;
            Singleton<TransitionManager>.Instance.UpdateLoadingProgress(sceneLoadProgressBucket + 0.6f);
        }

        // Listeners get the old and new scene before any loading begins; currentGameScene still
        // holds the old scene here.
        Dispatcher.FireEvent<SceneChangeStartEvent>(this, new SceneChangeStartEvent(currentGameScene, newScene));

        string newSceneName = sceneToNameMappings[newScene];
        string cleanupSceneName = sceneToNameMappings[GameScene.CleanUp];

        // Cleared before loading so a SceneReady call left over from an earlier visit cannot end
        // the wait below early.
        readySceneMap[newScene] = false;

        this.debug(string.Format("Transition to {0}", newSceneName));

        // Start SceneTransition and tell it to show up
        if (newScene == GameScene.BattleView)
        {
            // Only battles pass the target realm, battleground and quest data to the HUD; every
            // other scene passes nulls.
            Singleton<TransitionManager>.Instance.ShowLoadingHUD(
                sceneToLoadHudMappings[newScene], 
                GetLoadingTitle(newScene), 
                GetLoadingTip(newScene),
                ProgressInitialValue,
                TargetBattleRealm,
                BattlegroundsCombat,
                QuestInfo
            );
        } 
        else
        {
            Singleton<TransitionManager>.Instance.ShowLoadingHUD(
                sceneToLoadHudMappings[newScene], 
                GetLoadingTitle(newScene), 
                GetLoadingTip(newScene),
                ProgressInitialValue,
                null,
                null,
                null
            );
        }

        // Wait for transition to be shown fully...
        yield return null;

        // Delete all game objects between levels
        this.debug("Load up the cleanup scene: {0}", cleanupSceneName);
        // The cleanup load resets sceneSwitchComplete, and OnLevelWasLoaded sets it to true again
        // once the empty scene is in.
        this.loadingCleanupScene = true;
        this.sceneSwitchComplete = false;
        this.currentOp = Application.LoadLevelAsync(cleanupSceneName);

        while (!this.sceneSwitchComplete)
        {
            yield return null;
        }
        loadingCleanupScene = false;
        
        this.debug("Trigger Resource Unload");
        // Runs after the cleanup scene replaces the old level, so the old scene's assets are no
        // longer referenced and can be freed.
        yield return Resources.UnloadUnusedAssets();

        this.debug("Trigger GC");
        System.GC.Collect();

        this.debug("Start loading new level: {0}", newSceneName);
        this.currentOp = Application.LoadLevelAsync(newSceneName);
        // Unity stops async progress at 0.9 while activation is held, which is why the loop below
        // exits at 0.9.
        this.currentOp.allowSceneActivation = false;

        do
        {
            yield return null;
        } while (this.currentOp.progress < 0.9f);

        this.debug(string.Format("New level ({0}) load complete", newSceneName));
        this.debug(string.Format("Activate Scene: {0}", newSceneName));

        // Loading is done, so the bar sits at the bucket; from here, scene setup reports through
        // ReportSceneSetupProgress.
        Singleton<TransitionManager>.Instance.UpdateLoadingProgress(sceneLoadProgressBucket);

        this.currentOp.allowSceneActivation = true;

        do
        {
            yield return null;
        } while (!sceneSwitchComplete);

        // Waits for the new scene's own code to call SceneReady with this scene.
        while (!readySceneMap[newScene])
        {
            yield return null;
        }

        // Also waits for PostGameInit and for Paused to be cleared, so either one can hold the HUD
        // up for as long as needed.
        while (!GameInitializer.Instance.IsComplete(LoadPhase.PostGameInit))
        {
            yield return null;           
        }        

        while(Paused)
        {
            yield return null;
        }

        // The bar fills to the end, and the 0.1 s wait lets it show before the HUD hides.
        Singleton<TransitionManager>.Instance.UpdateLoadingProgress(1.0f);
        yield return waitFor0_1Secs;

        // The camera is reset from the realm bounds only in scenes that have a tile map camera.
        if (Singleton<ELNERO_TileMapCamera>.Exists())
        {
            Singleton<ELNERO_TileMapCamera>.Instance.ReassessCamStartFromRealmBounds();
            Singleton<ELNERO_TileMapCamera>.Instance.SetCamToDefaultStart();
        }

        Singleton<TransitionManager>.Instance.HideLoadingHUD();

        // The duration is in seconds: 2500 ms elapsed gives 2.5.
        Dispatcher.FireEvent<SceneChangeEventArg>(this, new SceneChangeEventArg(newScene, switchTimer.ElapsedMilliseconds / 1000.0f));

        ActivelySwitchingScenes = false;

        // The starting value and the bar are reset so the next switch starts from zero.
        ProgressInitialValue = 0.0f;
        Singleton<TransitionManager>.Instance.UpdateLoadingProgress(0);
    }

    public void ReportSceneSetupProgress(GameScene scene, float progress)
    {
        // Maps setup progress into the upper half of the bar: progress 0.4 gives 0.5 + 0.5 × 0.4 =
        // 0.7.
        float progressRemainder = (1.0f - sceneLoadProgressBucket) * progress;
        Singleton<TransitionManager>.Instance.UpdateLoadingProgress(sceneLoadProgressBucket + progressRemainder);
    }

    public void SceneReady(GameScene scene)
    {
        readySceneMap[scene] = true;
    }
    
    /*
     * 
     *  Methods used for initiating scene transitions
     * 
     */
    public void TransitionToHomeRealm()
    {
        StartCoroutine(SwitchScene(GameScene.RealmView));
    }

    public void TransitionToBattle(Realm targetRealm, BattleTrigger trigger, GameData.BattlegroundsCombatData combatData = null)
    {
        // Setting these to null so they are clean in SceneManager.
        QuestInfo = null;
        // QuestInfo is cleared and the battleground data replaced, so the HUD never shows data
        // from an earlier battle or quest.
        BattlegroundsCombat = combatData;

        TargetBattleRealm = targetRealm;
        this.BattleTrigger = trigger;
        
        // Add this to the clientside already matched list so that we don't match again until we can find a different target.
        if (PlayerDataManager.Instance != null) 
        {
            // Dereferences targetRealm.id, so a null target realm throws here before any switch
            // starts.
            PlayerDataManager.Instance.AddRealmIdToAlreadyMatchedList(targetRealm.id);
        }

        StartCoroutine(SwitchScene(GameScene.BattleView));
    }

    public void TransitionToQuest(GameData.QuestBattleInfo info)
    {
        // Setting to null so they are clean in SceneManager.
        BattlegroundsCombat = null;

        QuestInfo = info;
        // The second argument is passed as true in this lookup; the result is checked below.
        TargetBattleRealm = ResourceManager.Instance.questRealmDatabase.LookupRealm(QuestInfo.QuestRealmId, true);

        // Check if realm was not found.
        if (TargetBattleRealm == null || Singleton<Tweakables>.Instance.Errors.forceQuestRealmFail)
        {
            // Problem loading quest realm. Restart game with error message.
            UnityEngine.Debug.LogError(string.Format("Can't find/load realm: {0}", QuestInfo.QuestRealmId));
            string title = LanguageManager.TryAndGetLocString("errdialog.questrealm.fail.title", "Quest loading failed");
            string body = LanguageManager.TryAndGetLocString("errdialog.questrealm.fail.msg", "There was an error loading the quest realm. Please restart and try again. Sorry!");
            string buttonLabel = LanguageManager.TryAndGetLocString("errdialog.restart.button", "Restart");
            Singleton<ErrorSystemManager>.Instance.ShowRestartDialog(title, body, buttonLabel, false);
            // On failure the scene does not switch, but QuestInfo and BattlegroundsCombat have
            // already been overwritten.
            return;
        }

        StartCoroutine(SwitchScene(GameScene.BattleView));
    }

    public void TransitionGameStart()
    {
        StartCoroutine(SwitchScene(GameScene.RealmView));
    }

    public void TransitionFactionSelect(int slotNumber=1)
    {
        this.newRealmSlotNumber = slotNumber;
        StartCoroutine(SwitchScene(GameScene.CreateFactionView));
    }

    public void TransitionToIntroMovie()
    {
        StartCoroutine(SwitchScene(GameScene.IntroMovieView));
    }

    public void TransitionToScene(GameScene targetScene)
    {
        StartCoroutine(this.SwitchScene(targetScene));
    }

    // Separate method here because of it's non-standard nature.
    public void RestartGame()
    {
        // Loads the restart level synchronously without SwitchScene, so there is no cleanup scene
        // or asset unload, and ActivelySwitchingScenes stays as it is.
        Singleton<TransitionManager>.Instance.ShowLoadingHUD(TransitionManager.LoadHUD.BLACK_SCREEN, string.Empty, string.Empty, 0, null, null, null);
        Application.LoadLevel("GameRestartScene");
    }

    public void TransitionSplashScreen()
    {
        this.debug("Load Splash Screen");
        // Synchronous load without the loading HUD; OnLevelWasLoaded still updates
        // currentGameScene from the new level's index.
        Application.LoadLevel(this.sceneToNameMappings[GameScene.SplashScreen]);
    }

    void OnLevelWasLoaded(int sceneId)
    {
        this.debug(string.Format("Level was loaded: {0}", sceneId));

        // Unity calls this after every level load, including the cleanup scene and any direct
        // LoadLevel call.
        this.sceneSwitchComplete = true;

        // Unknown build indices leave currentGameScene unchanged.
        if (this.idToSceneMappings.ContainsKey(sceneId))
        {
            this.currentGameScene = this.idToSceneMappings[sceneId];
        }
        else if (sceneId != 6)
        {
            UnityEngine.Debug.LogWarning(
                string.Format("sceneId {0} not in idToSceneMappings. Have you added a scene to the project and not updated the scene manager?", sceneId)
            );
        }

        // Dropping the handle stops Update from reporting progress until SwitchScene starts
        // another load.
        currentOp = null;
    }
}
