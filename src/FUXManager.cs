/*
 * Runs a first-play tutorial as an ordered list of sections, each holding stages, and walks the
 * player through them one stage at a time. The singleton gathers its sections from child objects
 * on awake. PreloadAndVerifyFUXStages either ends the tutorial at once or restores the faction and
 * completion flag from PlayerPrefs, and Init then loads the current section. Each stage change
 * completes the old stage, saves progress, and then either starts a scene transition, with setup
 * finished later in OnLevelWasLoaded, or sets up the mask, main dialog, arrow and stage in place.
 * Choosing a faction rewrites placeholder realm ids in the stages, and a server-fed buffer
 * supplies random player names.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Diagnostics;
using GameData;
using GarleVel.Battle;
using GarleVel.Realm;
using GarleVel;

public class FUXManager : Singleton<FUXManager>
{
    /// <summary>
    /// Placeholder realm ids that stages are authored with;
    /// UpdateStageListWithCorrectFactionRealmIds swaps them for the chosen faction's ids. Each one
    /// equals the DWARVES entry of its dictionary below, so for dwarves the swap leaves the id
    /// unchanged.
    /// </summary>
    public const string FIRSTATTACK_DEFAULT_REALMID = "fux_attack1_with_dwarves";
    public const string HOMEREALM_DEFAULT_REALMID = "fux_default_layout_dwarves";
    public const string FIRST_QUESTBATTLE_DEFAULT_REALMID = "74ad066a-3012-45b5-aff5-171b89b58713";

    /// <summary>
    /// Defaults to true; while it stays true, PreloadAndVerifyFUXStages goes straight to
    /// ProcessCompleteFUX, which destroys this manager.
    /// </summary>
    public bool IgnoreFUX = true;

    /// <summary>
    /// Filled once in SingletonAwake from child FUXSection components, in hierarchy order;
    /// sectionIndex indexes into it.
    /// </summary>
    private ELNERO_List<FUXSection> sections = new ELNERO_List<FUXSection>();
    /// <summary>
    /// Holds a reference to the current section's own Stages list, assigned in LoadSection and
    /// LoadFUXInfoFromPlayerPrefs, so it is not a separate copy.
    /// </summary>
    private ELNERO_List<FUXStage> stages = new ELNERO_List<FUXStage>();
    private int sectionIndex;
    private int stageIndex;
    private FUXSection currentSection;
    private FUXStage currentStage;

    [HideInInspector]
    public int defaultStartCrystals = 150;

    /// <summary>
    /// When fuxFaction has no entry here (for example Faction.NONE), TryGetValue yields null, and
    /// the null checks in UpdateStageListWithCorrectFactionRealmIds then skip the replacement.
    /// </summary>
    private IDictionary<Faction, string> firstAttack_realmIds = new Dictionary<Faction, string>()
    {
        {Faction.DWARVES, "fux_attack1_with_dwarves"},
        {Faction.HUMANS, "fux_attack1_with_humans"},
        {Faction.TEGU, "fux_attack1_with_tegu"},
    };

    private IDictionary<Faction, string> homeRealm_realmIds = new Dictionary<Faction, string>()
    {
        {Faction.DWARVES, "fux_default_layout_dwarves"},
        {Faction.HUMANS, "fux_default_layout_humans"},
        {Faction.TEGU, "fux_default_layout_tegu"},
    };

    /// <summary>
    /// Changed only when the faction lookup succeeds, so it keeps its last value for a faction
    /// without an entry.
    /// </summary>
    private string homeRealm_realmId = "fux_default_layout_dwarves";

    private IDictionary<Faction, string> firstQuest_realmIds = new Dictionary<Faction, string>()
    {
        {Faction.DWARVES, "74ad066a-3012-45b5-aff5-171b89b58713"},
        {Faction.HUMANS, "89eb164b-e4e5-4552-b7b7-33c678a9dc9c"},
        {Faction.TEGU, "5808706c-13a8-450f-b26e-7c899fb5498c"},
    };
    
    public const string human_barracks2id = "28";
    public const string dwarf_barracks2id = "19";
    public const string tegu_barracks2id = "19";

    public delegate void TriggeredDelegate(object sender, EventArgs args);
    [HideInInspector]
    public FUXEventListener fuxEventListener = new FUXEventListener();

    public GameObject battleSoundPrefab;
    public GameObject pathDrawFullScreenMaskPrefab;
    public GameObject battleManagerPrefab;
    [HideInInspector]
    public BattleManager battleManager;
    [HideInInspector]
    public bool doingFinalFactionSelect;
    
    [HideInInspector]
    public bool FUX_DisableMapPanning;
    [HideInInspector]
    public bool FUX_DisableMapZooming;
    [HideInInspector]
    public bool FUX_DisableBuildingSelection;
    [HideInInspector]
    public bool FUX_DisableBuildingDragging;
    [HideInInspector]
    public bool FUX_TileMapCamStartAtZero;

    [HideInInspector]
    public bool FUX_ShowBattlePlayerName;
    [HideInInspector]
    public bool FUX_ShowBattleLoot;
    [HideInInspector]
    public bool FUX_ShowBattleTimer;
    [HideInInspector]
    public bool FUX_ShowNextBattleBtn;
    [HideInInspector]
    public bool FUX_ShowBattleTrophy;
    [HideInInspector]
    public bool FUX_ShowBattleDeployPrompt;
    [HideInInspector]
    public bool FUX_OverridePlayerDeploy;
    [HideInInspector]
    public Vector2 FUX_OverridePlayerDeployLoc;
    [HideInInspector]
    public bool FUX_TriggerPlayerDeployEvent;
    
    [HideInInspector]
    public TileItem FUX_itemTargeted;
    [HideInInspector]
    public bool FUX_TriggerItemTargetedEvent;
    [HideInInspector]
    public bool FUX_BattlePaused;
    [HideInInspector]
    public bool FUX_EndBattle_HideAllButStars;
    [HideInInspector]
    public Building FUX_CanOnlySelectBuilding;
    [HideInInspector]
    public bool FUX_PlayingBattleInRealmView;
    [HideInInspector]
    public QuestNodeTemplate FUX_CanOnlySelectQuestBattleNode;
    [HideInInspector]
    public bool FUX_DontReenableUnitCards;

    [HideInInspector]
    public bool FUX_ShowBattleSpells;
    [HideInInspector]
    public bool FUX_OverrideSpellDeploy;
    [HideInInspector]
    public Vector2 FUX_OverrideSpellDeployLoc;
    [HideInInspector]
    public bool FUX_TriggerSpellDeployEvent;

    [HideInInspector]
    public bool FUX_ShopItemOnlyEnable;
    [HideInInspector]
    public bool FUX_OverridePurchasePlacement;
    [HideInInspector]
    public Vector2 FUX_OverridePurchasePlacementLoc;
    [HideInInspector]
    public Building FUX_LastPurchasedBuilding;

    [HideInInspector]
    public float FUX_CachedMinCamStartZoom;
    [HideInInspector]
    public float FUX_CachedMaxCamStartZoom;

//counting heals for tutorial
    [HideInInspector]
	public bool healButtonClicked = false;
    
    //To allow standard process like transitions to occur before the FUX buttons start up
    [HideInInspector]
    public bool FUX_StartBattleMusicRightAway = true;
    [HideInInspector]
    public bool FUX_SelectFirstWarbandInBattle = true;
    [HideInInspector]
    public bool FUX_MoveBattleDamage = true;
    [HideInInspector]
    public bool FUX_ShowSelectedBuildingHUD = true;
    [HideInInspector]
    public ELNERO_List<string> FUX_HideSpecificBuildingCallToActions = new ELNERO_List<string>();
    [HideInInspector]
    public bool FUX_ShowQuestSelectionHUDAboveMap = true;
    [HideInInspector]
    public bool FUX_ShowWarbandCreateButton = true;
    [HideInInspector]
    public ELNERO_List<string> FUX_ShopItemOnlyEnableIds = new ELNERO_List<string>();

    [HideInInspector]
    public int FirstQuestStarsEarned;
    [HideInInspector]
    public int FirstQuestGoldEarned;
    [HideInInspector]
    public int FirstQuestIroniteEarned;

    //Cached game references
    [HideInInspector]
    public UIPanel keepTrackOfLastPanelParent;
    /// <summary>
    /// Set while TransitionToNextStageCoroutine is waiting. TransitionToNextStageAfterDelay ignores
    /// every call while it is set, and TransitionToNextStage clears it.
    /// </summary>
    [HideInInspector]
    public bool transitionCurrentlyDelayed;
    [HideInInspector]
    public BuildingSelectedDialog cachedBuildingSelectedDialog;
    [HideInInspector]
    public HUDRealmBuilding cachedHUDRealmBuilding;
    [HideInInspector]
    public RealmViewHUDManager cachedRealmViewHUD;
    [HideInInspector]
    public BuildUnitsPanel cachedHUDBuildUnitsPanel;
    [HideInInspector]
    public UpgradeUnitDialog cachedUpgradeUnitDialog;
    [HideInInspector]
    public BattleEndHUDPrefabItem cachedBattleEndHUD;
    [HideInInspector]
    public GameObject keepTrackOfLastArrowParent;

    /// <summary>
    /// Times the span between BI reports. RecordBISection stops it, reports the elapsed seconds and
    /// starts a fresh one.
    /// </summary>
    [HideInInspector]
    public Stopwatch stopWatch;
    /// <summary>
    /// Last step reported without a skip; a skipped report sends this step in place of the one
    /// passed in.
    /// </summary>
    private FUXStepCompleteEventArgs.Step lastFuxBIStep;

    /// <summary>
    /// Armed by LoadStage just before a scene transition and consumed once by OnLevelWasLoaded, so
    /// stage setup runs only after the target scene has loaded.
    /// </summary>
    private bool onLevelLoadedTriggerOn = false;
    /// <summary>
    /// The prefab and the live instance of the current stage's special mask.
    /// SetupNewStageFullScreenMask removes the instance when the next stage is set up.
    /// </summary>
    private GameObject currentSpecialFUXFullScreenMaskPrefab;
    private GameObject currentSpecialFUXFullScreenMask;

    private Faction fuxFaction = Faction.NONE;
    private bool isComplete = false;
    private string currentFUXRealmId = null;


    /// <summary>
    /// Marks a name request in flight; nameRequestCount counts every request and sets the batch
    /// size.
    /// </summary>
    private bool sendingNameRequest = false;
    private int nameRequestCount;

    public ELNERO_List<FUXStage> Stages
    {
        get
        {
            // Returns the live list, so a caller sees it change when LoadSection switches
            // sections.
            return this.stages;
        }
    }

    public int SectionCount
    {
        get
        {
            return this.sections.Count;
        }
    }

    public int SectionIndex
    {
        get
        {
            return this.sectionIndex;
        }
    }

    public int StageIndex
    {
        get
        {
            return this.stageIndex;
        }
    }

    public FUXSection CurrentSection
    {
        get
        {
            return this.currentSection;
        }
    }

    public FUXStage CurrentStage
    {
        get
        {
            return this.currentStage;
        }
    }

    public string HomeRealm_realmId
    {
        get
        {
            return this.homeRealm_realmId;
        }
    }

    /// <summary>
    /// Checks the first-quest ids of every faction, not only the current fuxFaction's.
    /// </summary>
    public bool IsFirstQuest(string realmId)
    {
        return firstQuest_realmIds.Values.Contains(realmId);
    }
    
    /// <summary>
    /// DontDestroyOnLoad keeps the manager and its child sections alive through the scene
    /// transitions that LoadStage starts. Passing true also collects sections on inactive children.
    /// </summary>
    protected override void SingletonAwake()
    {
        DontDestroyOnLoad(gameObject);

        sections.AddRange(gameObject.GetComponentsInChildren<FUXSection>(true));
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Drops the listener's subscriptions so the destroyed manager no longer receives its
        // events.
        fuxEventListener.Unsubscribe();
    }

    public GameObject CurrentSpecialFUXFullScreenMask
    {
        get
        {
            return this.currentSpecialFUXFullScreenMask;
        }
    }

    public Faction FUXFaction
    {
        get
        {
            return this.fuxFaction;
        }

        set
        {
            // Assigning a faction at once rewrites stage realm ids. Only ids still equal to a
            // placeholder are matched, so a stage already switched to another faction's id keeps
            // it on a later change.
            this.fuxFaction = value;
            UpdateStageListWithCorrectFactionRealmIds();
        }
    }
    
    public bool IsComplete
    {
        get
        {
            // A player who is not fresh counts as complete unless Tweakables asks for a new player
            // ID. In every other case the stored flag decides.
            if (PlayerDataManager.Exists() && !PlayerDataManager.Instance.IsFreshPlayer())
            {
                if (!Tweakables.Exists() || !Tweakables.Instance.Server.generateNewPlayerID)
                {
                    return true;
                }
            }

            return this.isComplete;
        }
    }

    public string CurrentFUXRealmId
    {
        get
        {
            return this.currentFUXRealmId;
        }
    }

    public void PreloadAndVerifyFUXStages()
    {
        // When the tutorial is complete or ignored, the manager marks it complete and destroys
        // itself, so nothing below runs and Init must not be relied on afterwards.
        if (IsComplete || IgnoreFUX)
        {
            ProcessCompleteFUX();
            return;
        }

        for (int i = 0; i < sections.Count; i++)
        {
            sections[i].PreloadAndVerifyFUXStages();
        }

        // Runs after each section has preloaded its stages, because it reads sections[0] and
        // rewrites realm ids across all of them.
        LoadFUXInfoFromPlayerPrefs();
        
        // Timing for the first BI step starts here.
        stopWatch = Stopwatch.StartNew();
    }
    
    /// <summary>
    /// A delay of zero or less issues the order in the same frame. A null warband or order makes
    /// the coroutine end without doing anything.
    /// </summary>
    public IEnumerator IssueOrderAfterDelay(float delay, Order order, Warband wband)
    {
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        if (wband != null && order != null)
        {
            wband.IssueOrder(order, false);
        }
    }

    /// <summary>
    /// Shifts the draw depth of every UIWidget under parent, inactive ones included, by amount; a
    /// negative amount lowers them. A null parent is ignored.
    /// </summary>
    public void IncreaseDepthOfAllChildren(GameObject parent, int amount)
    {
        if (parent == null)
        {
            return;
        }

        var uiWidgets = parent.GetComponentsInChildren<UIWidget>(true);

        foreach (UIWidget widget in uiWidgets)
        {
            widget.depth += amount;
        }
    }

    /// <summary>
    /// Writes the three tutorial keys back to the starting values that
    /// SaveCurrentFUXInfoToPlayerPrefs and LoadFUXInfoFromPlayerPrefs fall back to.
    /// </summary>
    private void ResetFUXPlayerPrefs()
    {
        PlayerPrefs.SetInt("fux_sectionindex", 0);
        PlayerPrefs.SetString("fux_faction", Faction.NONE.ToString());
        PlayerPrefs.SetInt("fux_iscomplete", 0);
    }
    
    public void Init()
    {
        // The session activity watcher stays off for the whole tutorial; ProcessCompleteFUX turns
        // it back on.
        SessionActivityWatcher.disabled = true;

        // currentSection is set by LoadFUXInfoFromPlayerPrefs, so Init does nothing unless
        // PreloadAndVerifyFUXStages took its loading path first.
        if (currentSection != null)
        {
            LoadSection(currentSection);
        }
    }

    /// <summary>
    /// Only shows a confirmation dialog; no tutorial state changes here.
    /// </summary>
    public void SkipTutorial()
    {
        if (FUXEndDialogManager.Exists())
        {
            FUXEndDialogManager.Instance.ShowConfirmSkipTutorial();
        }
    }

    public void FinishFUX(bool skipped)
    {
        if (FUXEndDialogManager.Exists())
        {
            // Picks the end dialog by progress: for example, sectionIndex 2 asks to confirm the
            // faction, while sectionIndex 0 or 1 asks for a name.
            if (sectionIndex > 1)
            {
                FUXEndDialogManager.Instance.ShowConfirmFaction();
            }
            else
            {
                FUXEndDialogManager.Instance.ShowEnterName();
            }
        }
    }
    
    public void ProcessCompleteFUX()
    {
        // The flag is set and saved before the teardown, so a later launch reads fux_iscomplete as
        // 1.
        isComplete = true;
        SaveCurrentFUXInfoToPlayerPrefs();
        SessionActivityWatcher.disabled = false;

        // Re-enables the camera parallax and hides the quest map, then stops the BI timer.
        if (ELNERO_TileMapCamera.Exists())
        {
            TrueParallax trueParallax = ELNERO_TileMapCamera.Instance.gameObject.GetComponent<TrueParallax>();

            if (trueParallax != null)
            {
                trueParallax.enabled = true;
            }
        }

        if (QuestMap.Exists())
        {
            QuestMap.Instance.gameObject.SetActive(false);
        }

        if (stopWatch != null)
        {
            stopWatch.Stop();
        }

        if (FUXMainDialogManager.Exists())
        {
            Destroy(FUXMainDialogManager.Instance.gameObject);
        }

        // The manager destroys itself here, so callers should not use the instance after this
        // call.
        Destroy(gameObject);
    }

    /// <summary>
    /// A null section is ignored. currentStage still points to the previous section's last stage,
    /// so TransitionToStage(0) completes that stage before the first new one starts.
    /// </summary>
    public void LoadSection(FUXSection section)
    {
        if (section == null)
        {
            return;
        }

        this.currentSection = section;
        this.stages = currentSection.Stages;
        stageIndex = 0;

        TransitionToStage(stageIndex);
    }

    public void RecordBISection(FUXStepCompleteEventArgs.Step fuxBIStep, bool isSkipped = false, bool isFactionReselect = false, string factionPicked = null, string healAllClicked = null, string factionConfirmYesNo = null)
    {
        // Do not send BI when going to the reselect invisible tutorial task.
        if (isFactionReselect)
        {
            return;
        }
            
        // A call that arrives before any timer exists starts one, so the report below still has a
        // stopwatch to read.
        if (stopWatch == null)
        {
            stopWatch = Stopwatch.StartNew();
        }

        // A faction-reselect call returns before this line without stopping the timer, so its time
        // is counted into the next reported step.
        stopWatch.Stop();

        if (isSkipped)
        {
            fuxBIStep = lastFuxBIStep;
        }

        // Elapsed time is sent as whole seconds through integer division: for example, 2500 ms is
        // reported as 2.
        Dispatcher.FireEvent<FUXStepCompleteEventArgs>(
            this,
            new FUXStepCompleteEventArgs(fuxBIStep, stopWatch.ElapsedMilliseconds / 1000, isSkipped, false, factionPicked, healAllClicked, factionConfirmYesNo)
        );

        if (!isSkipped)
        {
            lastFuxBIStep = fuxBIStep;
        }

        // Restarting here makes each report measure only the time since the previous one.
        stopWatch = Stopwatch.StartNew();
    }
    
    public void TransitionToNextStage()
    {
        // Worked case: with 3 stages and stageIndex 2, the section is done and control moves to
        // the next section, or to FinishFUX after the last one. An empty stage list gives Count -
        // 1 = -1, so it also moves on.
        if (this.stageIndex >= this.stages.Count - 1)
        {
            if (this.sectionIndex >= this.sections.Count - 1)
            {
                FinishFUX(false);
                return;
            }

            this.sectionIndex++;
            transitionCurrentlyDelayed = false;
            LoadSection(sections[sectionIndex]);
        }
        else
        {
            transitionCurrentlyDelayed = false;
            TransitionToStage(this.stageIndex + 1);
        }
        
    }

    /// <summary>
    /// Has the (object, EventArgs) shape of TriggeredDelegate, so it can be subscribed as a handler
    /// that advances the tutorial.
    /// </summary>
    public void TransitionToNextStageEvent(object sender, EventArgs args)
    {
        TransitionToNextStage();
    }

    public void TransitionToNextStageAfterDelay(float delay)
    {
        // Worked case: a delay of 0 with nothing pending advances now, while a delay of 2 starts a
        // coroutine that advances after 2 seconds. Any call made while a delayed transition is
        // pending is dropped, even one with a delay of 0.
        if (delay <= 0f && !transitionCurrentlyDelayed)
        {
            TransitionToNextStage();
        }
        else if (!transitionCurrentlyDelayed)
        {
            this.transitionCurrentlyDelayed = true;
            StartCoroutine(TransitionToNextStageCoroutine(delay));
        }
    }
    
    private IEnumerator TransitionToNextStageCoroutine(float delay)
    {
        yield return new WaitForSeconds(delay);
        TransitionToNextStage();
        yield return null;
    }

    public void TransitionToStage(int index)
    {
        // Past the end of the list, the tutorial finishes only if this is the last section;
        // otherwise the call just returns.
        if (index >= this.stages.Count)
        {
            if (sectionIndex >= sections.Count - 1)
            {
                FinishFUX(false);
            }
            return;
        }

        if (currentStage != null)
        {
            // The outgoing stage is completed before currentStage moves on, so its OnComplete
            // still sees itself as current.
            currentStage.OnComplete(this, null);
        }
        
        this.stageIndex = index;
        this.currentStage = this.stages[this.stageIndex];

        // Progress is saved before LoadStage, which may start a scene transition.
        SaveCurrentFUXInfoToPlayerPrefs();
        LoadStage(currentStage);
    }

    public void LoadStage(FUXStage stage)
    {
        if (stage == null)
        {
            return;
        }

        // A scene transition is needed only when the stage names a scene and either that scene or
        // the realm differs from the current one. A stage with GameScene.Undefined is always set
        // up in place, at once.
        if ((SceneManager.Instance.CurrentGameScene != stage.gameScene ||currentFUXRealmId != stage.realmId) && stage.gameScene != GameScene.Undefined)
        {
            // Recording the realm before the transition lets a later stage in the same scene and
            // realm skip the reload and set up directly.
            currentFUXRealmId = stage.realmId;

            switch (stage.gameScene)
            {
            case GameScene.CreateFactionView:
                {
                    onLevelLoadedTriggerOn = true;
                    // Transition to the faction select auto-selects won't matter here since we are FUX
                    SceneManager.Instance.TransitionFactionSelect(1);
                }
                break;
            case GameScene.BattleView:
                {
                    // A realm found in the FUX realm database starts a scripted battle directly.
                    // Otherwise the realm id is treated as a quest realm id and matched to a quest
                    // node.
                    Realm realm = ResourceManager.Instance.fuxRealmDatabase.LookupRealm(stage.realmId);
                    if (realm != null)
                    {
                        onLevelLoadedTriggerOn = true;
                        SceneManager.Instance.TransitionToBattle(realm, BattleTrigger.FUX, null);
                    }
                    else
                    {
                        onLevelLoadedTriggerOn = true;

                        // hook up quest node for battle info
                        QuestBattleInfo battleInfo = null;
                        // The node currently selected on the quest map wins. Only without one are
                        // all quest nodes scanned for the first whose QuestRealmId equals the
                        // stage's realmId; with no match, battleInfo stays null.
                        if (InputManager.Exists() && InputManager.Instance.CurrentStateController != null && InputManager.Instance.CurrentStateController is InputStateQuestMapController && ((InputStateQuestMapController)InputManager.Instance.CurrentStateController).CurrentlySelectedNode != null)
                        {
                            battleInfo = ((InputStateQuestMapController)InputManager.Instance.CurrentStateController).CurrentlySelectedNode.node.BattleInfo;
                        }
                        else
                        {
                            // look up battle info
                            IList<QuestNodeTemplate> questNodes = ResourceManager.Instance.TemplateDatabase.LookupAllQuestNodes();
                            for (int i = 0; i < questNodes.Count; i++)
                            {
                                if (questNodes[i] != null && questNodes[i].BattleInfo != null)
                                {
                                    if (string.Equals(questNodes[i].BattleInfo.QuestRealmId, stage.realmId))
                                    {
                                        battleInfo = ResourceManager.Instance.TemplateDatabase.LookupQuestNode(questNodes[i].ID).BattleInfo;
                                        break;
                                    }
                                }
                            }
                        }

                        SceneManager.Instance.TransitionToQuest(battleInfo);
                    }
                }
                break;
            case GameScene.RealmView:
                {
                    onLevelLoadedTriggerOn = true;
                    SceneManager.Instance.TransitionToHomeRealm();
                }
                break;
            }
        }
        else
        {
            if (currentStage != null)
            {
                SetupNewStageOnceLoaded();
            }
        }
    }
    
    /// <summary>
    /// Unity calls this after a scene load with the scene's build index. It proceeds only when a
    /// transition armed the flag and the index maps to the current stage's scene; otherwise the
    /// flag stays armed for the next load.
    /// </summary>
    public void OnLevelWasLoaded(int level)
    {
        if (!onLevelLoadedTriggerOn || SceneManager.Instance.IdToSceneMappings == null || SceneManager.Instance.IdToSceneMappings.Count < level || SceneManager.Instance.IdToSceneMappings[level] != currentStage.gameScene)
        {
            return;
        }

        onLevelLoadedTriggerOn = false;
        SetupNewStageOnceLoaded();
    }
    
    public void SetupNewStageOnceLoaded()
    {
        // order of method calls is important due to some logic overlap
        SetupNewStageFullScreenMask();
        // Runs after the mask step and before the arrow step, following the order stated above.
        SetupNewStageMainDialog();
        SetupPointyArrow();

        if (currentStage != null)
        {
            // The stage's own setup runs last, after the mask, dialog and arrow are in their stage
            // state.
            currentStage.OnSetup(this, null);
        }
    }

    private void SetupPointyArrow()
    {
        if (FUXMainDialogManager.Exists())
        {
            // The pointy arrow is hidden at the start of every stage setup.
            FUXMainDialogManager.Instance.HidePointyArrow();
        }
        
        if (currentStage == null)
        {
            return;
        }
    }

    private void SetupNewStageMainDialog()
    {
        if (currentStage == null)
        {
            return;
        }

        // The dialog is hidden for stages that don't use it. The second branch also needs an
        // existing fuxMainDialog, so without one nothing changes.
        if (!currentStage.useMainDialog && FUXMainDialogManager.Exists())
        {
            FUXMainDialogManager.Instance.HideFUXMainDialog();
        }
        else if (currentStage.useMainDialog && FUXMainDialogManager.Exists() && FUXMainDialogManager.Instance.fuxMainDialog != null)
        {
            FUXMainDialogManager.Instance.fuxMainDialog.title.text = currentStage.mainDialogTitle;
            FUXMainDialogManager.Instance.fuxMainDialog.text.text = currentStage.mainDialogText;

            // The tap-to-continue text and button1 are shown or hidden together.
            if (currentStage.showMainDialogTapToContinue)
            {
                FUXMainDialogManager.Instance.fuxMainDialog.text2.gameObject.SetActive(true);
                FUXMainDialogManager.Instance.fuxMainDialog.button1.gameObject.SetActive(true);
            }
            else
            {
                FUXMainDialogManager.Instance.fuxMainDialog.text2.gameObject.SetActive(false);
                FUXMainDialogManager.Instance.fuxMainDialog.button1.gameObject.SetActive(false);
            }

            // The position flags are checked in a fixed order: bottom, then center, then right,
            // and otherwise the top position. Only the first flag that is set, and whose needed
            // transforms exist, is used.
            if (currentStage.useDialogBottomPos && FUXMainDialogManager.Instance.fuxMainDialog.panelWidget != null)
            {
                FUXMainDialogManager.Instance.fuxMainDialog.leftAnchor.side = UIAnchor.Side.BottomLeft;
                FUXMainDialogManager.Instance.fuxMainDialog.panelWidget.transform.localPosition = FUXMainDialogManager.Instance.fuxMainDialog.panelBotPos;
            }
            else if (currentStage.useDialogCenterPos && FUXMainDialogManager.Instance.fuxMainDialog.panelWidget != null && FUXMainDialogManager.Instance.fuxMainDialog.panelWidget.transform.parent != null)
            {
                FUXMainDialogManager.Instance.fuxMainDialog.leftAnchor.side = UIAnchor.Side.BottomLeft;
                // Negating the parent's local position places the panel at the parent's own
                // origin: for example, a parent at (100, -50) gives a panel position of (-100,
                // 50).
                FUXMainDialogManager.Instance.fuxMainDialog.panelWidget.transform.localPosition = new Vector3(-1 * FUXMainDialogManager.Instance.fuxMainDialog.panelWidget.transform.parent.localPosition.x, -1 * FUXMainDialogManager.Instance.fuxMainDialog.panelWidget.transform.parent.localPosition.y, 0);
            }
            else if (currentStage.useDialogRightPos && FUXMainDialogManager.Instance.fuxMainDialog.panelWidget != null && FUXMainDialogManager.Instance.fuxMainDialog.panelWidget.transform.parent != null)
            {
                FUXMainDialogManager.Instance.fuxMainDialog.leftAnchor.side = UIAnchor.Side.BottomRight;
                FUXMainDialogManager.Instance.fuxMainDialog.panelWidget.transform.localPosition = FUXMainDialogManager.Instance.fuxMainDialog.panelBotRightPos;
            }
            else if (FUXMainDialogManager.Instance.fuxMainDialog.panelWidget != null)
            {
                FUXMainDialogManager.Instance.fuxMainDialog.leftAnchor.side = UIAnchor.Side.BottomLeft;
                FUXMainDialogManager.Instance.fuxMainDialog.panelWidget.transform.localPosition = FUXMainDialogManager.Instance.fuxMainDialog.panelTopPos;
            }

            // Hiding the dialog first lets ShowFUXMainDialog show it again from a hidden state
            // instead of acting on one already shown.
            if (currentStage.reloadMainDialog)
            {
                FUXMainDialogManager.Instance.HideFUXMainDialog();
            }
            FUXMainDialogManager.Instance.ShowFUXMainDialog();
        }
    }

    /// <summary>
    /// A special mask from the previous stage is removed whenever a new stage is set up. With a
    /// tween it is played out; without one it is destroyed at once.
    /// </summary>
    private void SetupNewStageFullScreenMask()
    {
        if (currentSpecialFUXFullScreenMask != null && currentSpecialFUXFullScreenMaskPrefab != null)
        {
            UITweener tweener = currentSpecialFUXFullScreenMask.GetComponent<UITweener>();

            if (tweener != null)
            {
                // With a tweener, the old mask is played forward but not destroyed here, and the
                // fields keep referencing it until a new special mask replaces them.
                tweener.enabled = true;
                tweener.PlayForward();
            }
            else
            {
                currentSpecialFUXFullScreenMask.gameObject.SetActive(false);
                Destroy(currentSpecialFUXFullScreenMask);
            }
        }
        
        // The check comes after the cleanup above, so the previous stage's mask is removed even
        // when no stage follows.
        if (currentStage == null)
        {
            return;
        }

        // The shared default mask is switched off for stages that don't use it. For stages that
        // do, its darkened area is set to the stage's defaultFullScreenPoint before it is shown.
        if (!currentStage.useDefaultFullScreenGameObj && FUXMainDialogManager.Exists() && FUXMainDialogManager.Instance.defaultFullScreenMask != null)
        {
            FUXMainDialogManager.Instance.defaultFullScreenMask.gameObject.SetActive(false);
        }
        else if (currentStage.useDefaultFullScreenGameObj && FUXMainDialogManager.Exists() && FUXMainDialogManager.Instance.defaultFullScreenMask != null)
        {
            FUXMainDialogManager.Instance.defaultFullScreenMask.SetDefaultDarkenedBG(currentStage.defaultFullScreenPoint);
            FUXMainDialogManager.Instance.defaultFullScreenMask.gameObject.SetActive(true);
        }

        if (currentStage.specialFullScreenPrefab != null)
        {
            currentSpecialFUXFullScreenMaskPrefab = currentStage.specialFullScreenPrefab;
            // The new mask is created at the origin with this manager's rotation, then parented
            // under the dialog manager's transform.
            currentSpecialFUXFullScreenMask = (GameObject)Instantiate(currentSpecialFUXFullScreenMaskPrefab, new Vector3(0, 0, 0), transform.rotation);
            //Important that we always position the FUX objects above the main dialog
            if (currentSpecialFUXFullScreenMask != null)
            {
                if (FUXMainDialogManager.Exists())
                {
                    currentSpecialFUXFullScreenMask.transform.parent = FUXMainDialogManager.Instance.transform;
                }
                currentSpecialFUXFullScreenMask.SetActive(true);
            }

            FUXFullScreenMask spawnedMask = currentSpecialFUXFullScreenMask.GetComponent<FUXFullScreenMask>();
            if (spawnedMask != null)
            {
                // The special mask uses the same defaultFullScreenPoint field as the default mask
                // for its darkened area.
                spawnedMask.SetCustomDarkenedBG(currentStage.defaultFullScreenPoint);
                spawnedMask.gameObject.SetActive(true);
            }
        }
    }

    public void SaveCurrentFUXInfoToPlayerPrefs()
    {
        // Each key is written only when its stored value differs, and missing keys are compared
        // against the same defaults used in LoadFUXInfoFromPlayerPrefs.
        if (sectionIndex != PlayerPrefsKeys.GetIntWithDefault("fux_sectionindex", 0))
        {
            PlayerPrefs.SetInt("fux_sectionindex", sectionIndex);
        }

        // The faction is stored as its enum name and read back with Enum.Parse, so the stored
        // string must stay a valid Faction name.
        if (fuxFaction != (Faction)Enum.Parse(typeof(Faction), PlayerPrefsKeys.GetStringWithDefault("fux_faction", Faction.NONE.ToString())))
        {
            PlayerPrefs.SetString("fux_faction", fuxFaction.ToString());
        }

        int isCompleteInt = PlayerPrefsKeys.GetIntWithDefault("fux_iscomplete", 0);
        if ((isComplete == true && isCompleteInt != 1) || (isComplete == false && isCompleteInt != 0))
        {
            PlayerPrefs.SetInt("fux_iscomplete", (isComplete == false ? 0 : 1));
        }
    }

    private void LoadFUXInfoFromPlayerPrefs()
    {
        // The saved section index is not read; the tutorial always resumes at the first section
        // and its first stage, and only the faction and completion flag are restored.
        sectionIndex = 0;
        if (sections.Count > sectionIndex && sectionIndex >= 0)
        {
            this.currentSection = sections[sectionIndex];
        }
        else
        {
            this.sectionIndex = 0;
            this.currentSection = sections[sectionIndex];
        }

        this.stageIndex = 0;
        this.fuxFaction = (Faction)Enum.Parse(typeof(Faction), PlayerPrefsKeys.GetStringWithDefault("fux_faction", Faction.NONE.ToString()));

        int isCompleteInt = PlayerPrefsKeys.GetIntWithDefault("fux_iscomplete", 0);
        // The stored completion flag is applied only when Tweakables doesn't ask for a new player
        // ID; otherwise isComplete keeps its current value.
        if (!Tweakables.Exists() || !Tweakables.Instance.Server.generateNewPlayerID)
        {
            this.isComplete = (isCompleteInt == 1 ? true : false);
        }
        // The realm ids are rewritten before stages is reassigned, and the rewrite covers every
        // section, so the stages assigned below already carry the faction's ids.
        UpdateStageListWithCorrectFactionRealmIds();
        
        if (this.currentSection != null)
        {
            this.stages = this.currentSection.Stages;
        }
    }

    private void UpdateStageListWithCorrectFactionRealmIds()
    {
        string selectedFaction_firstAttack_realmId = string.Empty;
        // The three lookups run once for the current faction. Each missing entry leaves a null,
        // which the checks below treat as no replacement.
        firstAttack_realmIds.TryGetValue(fuxFaction, out selectedFaction_firstAttack_realmId);

        string selectedFaction_homeRealm_realmId = string.Empty;
        if (homeRealm_realmIds.TryGetValue(fuxFaction, out selectedFaction_homeRealm_realmId))
        {
            homeRealm_realmId = selectedFaction_homeRealm_realmId;
        }

        string selectedFaction_firstQuest_realmId = string.Empty;
        firstQuest_realmIds.TryGetValue(fuxFaction, out selectedFaction_firstQuest_realmId);

        for (int i = 0; i < sections.Count; i++)
        {
            FUXSection section = sections[i];
            // Worked case with fuxFaction HUMANS: a stage holding FIRSTATTACK_DEFAULT_REALMID
            // becomes "fux_attack1_with_humans". The else-if chain changes each id at most once
            // per pass.
            for (int j = 0; j < section.Stages.Count; j++)
            {
                if (section.Stages[j].realmId != null && 
                    section.Stages[j].realmId.Equals(FIRSTATTACK_DEFAULT_REALMID) && 
                    selectedFaction_firstAttack_realmId != null)
                {
                    section.Stages[j].realmId = selectedFaction_firstAttack_realmId;
                }
                else if (section.Stages[j].realmId != null &&
                    section.Stages[j].realmId.Equals(HOMEREALM_DEFAULT_REALMID) &&
                    selectedFaction_homeRealm_realmId != null)
                {
                    section.Stages[j].realmId = selectedFaction_homeRealm_realmId;
                }
                else if (section.Stages[j].realmId != null &&
                    section.Stages[j].realmId.Equals(FIRST_QUESTBATTLE_DEFAULT_REALMID) &&
                    selectedFaction_firstQuest_realmId != null)
                {
                    section.Stages[j].realmId = selectedFaction_firstQuest_realmId;
                }
            }
        }

        // Repeats the rewrite on the list currently held in stages. When that list belongs to a
        // section, the first pass has already replaced its placeholders, so this pass finds none.
        for (int i = 0; i < stages.Count; i++)
        {
            if (stages[i].realmId != null && 
                stages[i].realmId.Equals(FIRSTATTACK_DEFAULT_REALMID) && 
                selectedFaction_firstAttack_realmId != null)
            {
                stages[i].realmId = selectedFaction_firstAttack_realmId;
            }
            else if (stages[i].realmId != null &&
                    stages[i].realmId.Equals(HOMEREALM_DEFAULT_REALMID) &&
                    selectedFaction_homeRealm_realmId != null)
            {
                stages[i].realmId = selectedFaction_homeRealm_realmId;
            }
            else if (stages[i].realmId != null &&
                    stages[i].realmId.Equals(FIRST_QUESTBATTLE_DEFAULT_REALMID) &&
                    selectedFaction_firstQuest_realmId != null)
            {
                stages[i].realmId = selectedFaction_firstQuest_realmId;
            }
        }

        //Set the Home Realm since it needs to flow through the FUX selected factions
        if (ResourceManager.Instance.fuxRealmDatabase != null)
        {
            // The player's FUX home realm is set from the faction's home realm id, which was
            // updated above.
            PlayerDataManager.Instance.playerFUXRealm = ResourceManager.Instance.fuxRealmDatabase.LookupRealm(homeRealm_realmId);
        }
    }

    /// <summary>
    /// These three handlers forward deploy and targeting events to fuxEventListener and do nothing
    /// when it is null.
    /// </summary>
    public void OnPlayerDeploy(object sender, EventArgs args)
    {
        if (fuxEventListener != null)
        {
            fuxEventListener.OnPlayerDeploy(sender, args);
        }
    }

    public void OnSpellDeploy(object sender, EventArgs args)
    {
        if (fuxEventListener != null)
        {
            fuxEventListener.OnSpellDeploy(sender, args);
        }
    }
    
    public void OnItemTargeted(object sender, EventArgs args)
    {
        if (fuxEventListener != null)
        {
            fuxEventListener.OnItemTargeted(sender, args);
        }
    }

    /// <summary>
    /// Buffer of names from the server; randomNamesIndex is the next unread entry, and newNames is
    /// scratch space used when merging a new batch.
    /// </summary>
    private IList<string> randomNames;
    private int randomNamesIndex;
    private ELNERO_List<string> newNames = new ELNERO_List<string>();
    private int nameRequestNum = 10;
    /// <summary>
    /// An empty or used-up buffer starts a request and returns an empty string this time. Otherwise
    /// a refill is requested once the index reaches 70% of the buffer: with 15 names, (int)(15 *
    /// 0.7f) is 10, so from index 10 on more names are fetched while the current one is still
    /// returned.
    /// </summary>
    public string GetNextRandomName()
    {
        if (randomNames == null || randomNames.Count < 1 || randomNamesIndex > randomNames.Count - 1)
        {
            GetNewRandomNames();
            return string.Empty;
        }
        else if (randomNamesIndex >= (int)(randomNames.Count * 0.7f))
        {
            GetNewRandomNames();
        }

        return randomNames[randomNamesIndex++];
    } 

    public void GetNewRandomNames()
    {
        this.StartCoroutine<bool>(RequestRandomNamesFromServer());
    }

    private IEnumerator RequestRandomNamesFromServer()
    {
        if (sendingNameRequest)
        {
            yield return false;
        }

        sendingNameRequest = true;
        nameRequestCount += 1;
        bool serverUpdateResult = false;

        // The batch size grows with the request count: 10 for the first two requests, 20 from the
        // third and 40 from the fifth onward, because the count is never reset.
        if (nameRequestCount == 3) //have to excpect about 3 swaps
        {
            nameRequestNum = 20;
        }
        else if (nameRequestCount == 5)
        {
            nameRequestNum = 40;
        }

        // The using block disposes the request once its response has been read or the request has
        // failed.
        using (var switchRequest = new RandomPlayerNameRequest(nameRequestNum, fuxFaction))
        {
            switchRequest.SendToServer();
            // Yields one frame at a time until the server reply arrives.
            while (!switchRequest.IsComplete)
            {
                yield return null;
            }
            bool success = switchRequest.response != null && switchRequest.response.success;
            if (success)
            {
                // Unread names stay in front and the new batch is appended, with the index reset
                // to 0. For example, 10 names with index 7 leave 3 unread, which become 13 with a
                // batch of 10.
                if (randomNames != null && randomNames.Count > 0)
                {
                    newNames.Clear();
                    for (int i = randomNamesIndex; i < randomNames.Count; i++)
                    {
                        newNames.Add(randomNames[i]);
                    }

                    newNames.AddRange(switchRequest.response.randomNames);
                    randomNames = new ELNERO_List<string>(newNames);
                    randomNamesIndex = 0;
                }
                else
                {
                    randomNames = switchRequest.response.randomNames;
                    randomNamesIndex = 0;
                }

                serverUpdateResult = true;
            }
            else
            {
                // A failed request logs the error, clears the in-flight flag and leaves the buffer
                // unchanged.
                UnityEngine.Debug.LogError("Failed to get player random names: errCode=" + switchRequest.GetErrorMessage());
                sendingNameRequest = false;
                yield return false;
            }
        }

        sendingNameRequest = false;
        yield return serverUpdateResult;
    }
}
