/*
 * Drives game startup as three phases of load steps: Init builds the Preload, GameInit and
 * PostGameInit groups, with each step a disabled component on this object. A caller starts one
 * phase with StartLoading. Update then advances the active group one transition per frame: it
 * begins the current step once it reports ready, marks it done on COMPLETE and halts everything on
 * FAILED. When a group completes, its phase is recorded and no phase is active until the next
 * StartLoading. Steps coordinate through the State flags, which they set on success and read in
 * IsReadyToStart.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

using System;
using System.Diagnostics;

public class GameInitializer : ELNERO_MonoBehaviour
{
    private static GameInitializer instance;
    /// <summary>
    /// Created on first access as a GameObject that survives scene loads; OnDestroy clears the
    /// field, so the next access builds a fresh one.
    /// </summary>
    public static GameInitializer Instance
    {
        get
        {
            if (GameInitializer.instance == null)
            {
                GameObject go = new GameObject("_GameInitializer");
                DontDestroyOnLoad(go);
                GameInitializer.instance = go.AddComponent<GameInitializer>();
            }
            return GameInitializer.instance;
        }
    }

    /// <summary>
    /// Flags that steps set when their work is done and that other steps' IsReadyToStart checks
    /// read; all start false when Init creates them, and Reset sets State to null.
    /// </summary>
    public class InitializationState {
        public bool IsNetworkReady;
        public bool IsVersionLoaded;
        public bool IsResourceManagerReady;
        public bool IsLocalizationReady;
        public bool IsFUXReady;
        public bool IsSoundReady;
        public bool IsSessionInitialized;
        public bool IsGameContentTemplatesReady;
        public bool IsQuestRealmDataReady;
        public bool IsPlayerRealmExists;
    }

    public InitializationState State { get; private set; }
    private LoadPhase activePhase = LoadPhase.None;
    private List<LoadPhase> completedPhases = new List<LoadPhase>();
    /// <summary>
    /// Keyed by phase through LoadPhaseComparer; Init adds one group for each of the three phases.
    /// </summary>
    private Dictionary<LoadPhase, StepGroup> loadSteps = new Dictionary<LoadPhase, StepGroup>(LoadPhaseComparer.Comparer);
    /// <summary>
    /// Set when a step reports FAILED; once true, Update stops advancing any phase.
    /// </summary>
    private bool initStoppedWithError;
    /// <summary>
    /// Checked first in Update. PauseInitialization sets it directly when no incomplete group is
    /// active, and Update sets it when it finds the active group paused.
    /// </summary>
    private bool initializationPaused;

    public LoadPhase ActivePhase { get { return activePhase; } }

    /// <summary>
    /// Must run before StartLoading, since Update and the steps' readiness checks read State and
    /// loadSteps.
    /// </summary>
    public void Init()
    {
        State = new InitializationState();
        setupPreloadPhase();
        setupGameLoadPhase();
        setupSecondaryLoadPhase();
    }

    /// <summary>
    /// Removes all phases and step components and sets State to null, so Init must run again before
    /// any phase can load.
    /// </summary>
    public void Reset()
    {
        completedPhases.Clear();
        loadSteps.Clear();
        activePhase = LoadPhase.None;

        State = null;

        LoadStep[] allSteps = GetComponents<LoadStep>();
        foreach (LoadStep s in allSteps)
        {
            Destroy(s);
        }
    }


    void OnDestroy()
    {
        Reset();
        instance = null;
    }

    private void setupPreloadPhase()
    {
        LoadPhase phase = LoadPhase.Preload;
        LoadStep step = null;

        StepGroup loadStepGroup = new StepGroup(phase);
        loadSteps[phase] = loadStepGroup;

        // Steps stay disabled until Begin enables them, and Owner gives each one access to State.
        step = gameObject.AddComponent<NetworkSetupStep>();
        step.Owner = this;
        step.enabled = false;
        loadStepGroup.Add(step);

        step = gameObject.AddComponent<AssetManagerSetupStep>();
        step.Owner = this;
        step.enabled = false;
        loadStepGroup.Add(step);

        step = gameObject.AddComponent<LocalizationSetupStep>();
        step.Owner = this;
        step.enabled = false;
        loadStepGroup.Add(step);

        step = gameObject.AddComponent<ResourceManagerSetupStep>();
        step.Owner = this;
        step.enabled = false;
        loadStepGroup.Add(step);

        step = gameObject.AddComponent<BISetupStep>();
        step.Owner = this;
        step.enabled = false;
        loadStepGroup.Add(step);

        step = gameObject.AddComponent<QualityManagerSetupStep>();
        step.Owner = this;
        step.enabled = false;
        loadStepGroup.Add(step);
        
        step = gameObject.AddComponent<AppVersionCheckStep>();
        step.Owner = this;
        step.enabled = false;
        loadStepGroup.Add(step);
    }


    private void setupGameLoadPhase()
    {
        LoadPhase phase = LoadPhase.GameInit;
        LoadStep step = null;

        StepGroup group = new StepGroup(phase);
        loadSteps[phase] = group;

        step = gameObject.AddComponent<SoundSystemInitStep>();
        step.Owner = this;
        step.enabled = false;
        group.Add(step);

        step = gameObject.AddComponent<TemplateDataLoadStep>();
        step.Owner = this;
        step.enabled = false;
        group.Add(step);

		step = gameObject.AddComponent<QuestRealmDataLoadStep>();
		step.Owner = this;
		step.enabled = false;
		group.Add(step);

		step = gameObject.AddComponent<PlayerDataLoadStep>();
        step.Owner = this;
        step.enabled = false;
        group.Add(step);

        step = gameObject.AddComponent<GameCenterInitStep>();
        step.Owner = this;
        step.enabled = false;
        group.Add(step);

        step = gameObject.AddComponent<FUXInitStep>();
        step.Owner = this;
        step.enabled = false;
        group.Add(step);

		step = gameObject.AddComponent<DailyBonusSetupStep>();
		step.Owner = this;
		step.enabled = false;
		group.Add(step);
	}

    // outputs a dictionary with key = step name, value = seconds it took to complete
    public Dictionary<string, double> CompletedStepLoadTimes() {
        Dictionary<string, double> completedTimes = new Dictionary<string, double>();
        for(int i = 0; i < completedPhases.Count; i++) {
            List<LoadStep> steps = loadSteps[completedPhases[i]].completedSteps;
            for(int l = 0; l < steps.Count; l++) {
                // Keys come from StepName, so two steps with the same name keep only the later
                // time; a step that never began reports 0.
                completedTimes[steps[l].StepName()] = steps[l].StepTimeSeconds();
            }
        }

        return completedTimes;
    }

    private void setupSecondaryLoadPhase() {
        LoadPhase phase = LoadPhase.PostGameInit;
        LoadStep step = null;

        StepGroup loadStepGroup = new StepGroup(phase, true);
        loadSteps[phase] = loadStepGroup;

        step = gameObject.AddComponent<SecondaryPlayerDataLoadStep>();
        step.Owner = this;
        step.enabled = false;
        loadStepGroup.Add(step);

        step = gameObject.AddComponent<BattlegroundsLoadStep>();
        step.Owner = this;
        step.enabled = false;
        loadStepGroup.Add(step);

        step = gameObject.AddComponent<IAPSetupStep>();
        step.Owner = this;
        step.enabled = false;
        loadStepGroup.Add(step);

        step = gameObject.AddComponent<SocialNetworkingInitStep>();
        step.Owner = this;
        step.enabled = false;
        loadStepGroup.Add(step);
    }

    /// <summary>
    /// Returns null without a warning when no phase is active, and null with a warning when the
    /// active phase has no group.
    /// </summary>
    private StepGroup GetActiveGroup()
    {
        StepGroup group = null;

        if (!loadSteps.TryGetValue(activePhase, out group) && activePhase != LoadPhase.None)
        {
            UnityEngine.Debug.LogWarning(string.Format("Failed to get step group for {0}", activePhase));
        }

        return group;
    }

    /// <summary>
    /// A paused incomplete group is noticed by Update on its next frame, which then sets
    /// initializationPaused; with no group, or a finished one, the flag is set at once.
    /// </summary>
    public void PauseInitialization()
    {
        StepGroup group = GetActiveGroup();

        if (group != null && !group.IsComplete())
        {
            group.PauseLoading();
        } else
        {
            initializationPaused = true;
        }
    }

    /// <summary>
    /// Clears the flag even when no group is active, so Update runs normally again on the next
    /// frame.
    /// </summary>
    public void ResumeInitialization()
    {
        StepGroup group = GetActiveGroup();

        if (group != null)
        {
            group.ResumeLoading();
        }

        initializationPaused = false;
    }

    public bool IsInitializationPaused()
    {
        return initializationPaused;
    }

    private void Update()
    {
        if (initializationPaused)
            return;

        if (activePhase != LoadPhase.None && !initStoppedWithError)
        {
            StepGroup group = GetActiveGroup();

            // Copies a group-level pause into the initializer flag, so later frames return early
            // until ResumeInitialization.
            if (group.IsPaused())
            {
                initializationPaused = true;
                return;
            }
            else if (group.IsComplete())
            {
                // The phase is recorded before activePhase is cleared, so IsComplete reports it
                // and StartLoading can begin the next phase.
                completedPhases.Add(activePhase);
                activePhase = LoadPhase.None;
            }
            else
            {
                LoadStep step = group.GetActiveStep();
                // Only the group's active step is examined. A step that is IN_PROGRESS, or
                // NOT_STARTED but not yet ready, leaves everything unchanged for this frame.
                if (step.Status == StepStatus.COMPLETE)
                {
                    group.MarkAsComplete(step);
                }
                else if (step.Status == StepStatus.FAILED)
                {
                    UnityEngine.Debug.LogError(string.Format("Initialization Step has Failed: {0}", step.StepName()));
                    initStoppedWithError = true;
                }
                else if (step.Status == StepStatus.NOT_STARTED && step.IsReadyToStart())
                {
                    step.Begin();
                }
            }
        }
    }

    /// <summary>
    /// Throws while another phase is still active, for example when StartLoading(GameInit) is
    /// called before Preload has completed.
    /// </summary>
    public void StartLoading(LoadPhase phase)
    {
        if (activePhase == LoadPhase.None)
        {
            activePhase = phase;
        }
        else
        {
            throw new InvalidOperationException("Unable to start a new loading phase [" + phase + "] as a different phase is active: " + activePhase);
        }
    }

    public bool IsComplete(LoadPhase phase)
    {
        return (completedPhases.Contains(phase));
    }
	/// <summary>
	/// Reports the active group's progress, and 0 between phases and after the last one.
	/// </summary>
	public float GetProgress() {
		if (activePhase != LoadPhase.None) {
			return (loadSteps[activePhase].GetProgress());
		}
		return 0;
	}

    /// <summary>
    /// PostGameInit is not required, so play can begin while its steps are still running.
    /// </summary>
    public bool IsReadyToPlay()
    {
        return IsComplete(LoadPhase.Preload) && IsComplete(LoadPhase.GameInit);
    }

    public void CleanUp()
    {
    }
}

/// <summary>
/// Compares phases by value and hashes each one by its int value for the loadSteps dictionary.
/// </summary>
public class LoadPhaseComparer : IEqualityComparer<LoadPhase> {
    public static readonly LoadPhaseComparer Comparer = new LoadPhaseComparer();

    public bool Equals(LoadPhase t1, LoadPhase t2) {
        return t1 == t2;
    }

    public int GetHashCode(LoadPhase t) {
        return (int)t;
    }
}
