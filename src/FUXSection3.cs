/*
 * Builds the three battle-view stages of the first quest battle and stores them in stages. The
 * first stage pauses the battle GUI, makes the end of the battle advance the tutorial and turns on
 * the player deploy event. The second stage has empty texts and no-op callbacks. The third turns
 * the deploy hooks off, finds the battle end HUD and makes its continue click advance the
 * tutorial, then undoes those hooks when it completes. Callbacks record their step through
 * RecordBISection when the FUXManager exists.
 */
using GameData;

/// <summary>
/// Manages the State machine for Section 3 (Your very first quest)
/// </summary>
public class FUXSection3 : FUXSection
{
    #region Deligate references

    private static FUXStage.OnSetupDelegate questBattle_OnSetup;
    private static FUXStage.OnCompleteDelegate questBattle_OnComplete;

    private static FUXStage.OnSetupDelegate forceForwardBattle_OnSetup;
    private static FUXStage.OnCompleteDelegate forceForwardBattle_OnComplete;

    private static FUXStage.OnSetupDelegate battleSummary_OnSetup;
    private static FUXStage.OnCompleteDelegate battleSummary_OnComplete;

    private static FUXEventListener.TriggeredDelegate onBattleEnded_In;
    private static FUXEventListener.TriggeredDelegate onStoreClosed_In;

    #endregion Deligate references

    /// <summary>
    /// Stages are collected in a local list and assigned to stages only after all three are built,
    /// so stages never holds a partial list.
    /// </summary>
    public override void PreloadAndVerifyFUXStages()
    {
        FUXSection3 that = this;

        ELNERO_List<FUXStage> tempStages = new ELNERO_List<FUXStage>();

        // The title and dialog are localized templates, each given the localized ORCS faction name
        // as its single format argument.
        tempStages.Add(new FUXStage(GameScene.BattleView,
                                    "74ad066a-3012-45b5-aff5-171b89b58713",
                                    true,
                                    null,
                                    null,
                                    true,
                                    true,
                                    string.Format(Localization.Get("fux.questbattle1title"), Localization.Get("faction.ORCS")),
                                    string.Format(Localization.Get("fux.questbattle1dialog"), Localization.Get("faction.ORCS")),
                                    true,
                                    false,
                                    true,
                                    false,
                                    (sender, args) =>
                                    {
                                        if (Singleton<FUXManager>.Exists()) { Singleton<FUXManager>.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.FirstQuestBattleStart, false); } 
                                        Singleton<GUIBattleState>.Instance.Pause(true);

                                        // The state change hook is one-shot: the stored delegate
                                        // unsubscribes the listener's OnChangedState from
                                        // GameManager and clears its own slot, so only the first
                                        // state change after this setup reaches it.
                                        Singleton<FUXManager>.Instance.fuxEventListener.OnChangedStateDelegate = delegate (object s, System.EventArgs a)
                                        {
                                            Singleton<GameManager>.Instance.OnChangedState -= Singleton<FUXManager>.Instance.fuxEventListener.OnChangedState;
                                            Singleton<FUXManager>.Instance.fuxEventListener.OnChangedStateDelegate = null;
                                        };
                                        Singleton<GameManager>.Instance.OnChangedState += Singleton<FUXManager>.Instance.fuxEventListener.OnChangedState;

                                        // Ending the battle is tied to TransitionToNextStageEvent
                                        // here, and the third stage's complete callback clears it.
                                        Singleton<FUXManager>.Instance.fuxEventListener.OnBattleEndedDelegate = Singleton<FUXManager>.Instance.TransitionToNextStageEvent;

                                        if (Singleton<FUXMainDialogManager>.Exists()
                                            && Singleton<FUXMainDialogManager>.Instance.topRightAnchorObj != null
                                        )
                                        {
                                            Singleton<FUXMainDialogManager>.Instance.topRightAnchorObj.SetActive(true);
                                        }

                                        // FUX_TriggerPlayerDeployEvent and the deploy delegate set
                                        // here stay in place until the third stage's setup resets
                                        // them.
                                        Singleton<FUXManager>.Instance.FUX_TriggerPlayerDeployEvent = true;

                                        Singleton<FUXManager>.Instance.fuxEventListener.OnPlayerDeployDelegate = delegate (object s, System.EventArgs a)
                                        {
                                            if (Singleton<FUXManager>.Exists()) { Singleton<FUXManager>.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.QuestBattleDeployWarband, false); } 
                                        };
                                    },
                                    (sender, args) =>
                                    {
                                        if (Singleton<FUXManager>.Exists()) { Singleton<FUXManager>.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.DefeatOrcsDialogueClicked, false); } 
                                    }));

        // The second stage uses the same scene and id as the first, with empty title and dialog
        // and no-op setup and complete callbacks.
        tempStages.Add(new FUXStage(GameScene.BattleView,
                                    "74ad066a-3012-45b5-aff5-171b89b58713",
                                    false,
                                    null,
                                    null,
                                    false,
                                    false,
                                    string.Empty,
                                    string.Empty,
                                    true,
                                    false,
                                    true,
                                    false,
                                    (sender, args) =>
                                    { },
                                    (sender, args) =>
                                    { }));

        tempStages.Add(new FUXStage(GameScene.BattleView,
                                    "74ad066a-3012-45b5-aff5-171b89b58713",
                                    false,
                                    null,
                                    null,
                                    false,
                                    false,
                                    string.Empty,
                                    string.Empty,
                                    true,
                                    false,
                                    true,
                                    false,
                                    (sender, args) =>
                                    {
                                        // On entering this stage, the deploy override, the deploy
                                        // event flag and the deploy delegate are all reset
                                        // together.
                                        Singleton<FUXManager>.Instance.FUX_OverridePlayerDeploy = false;
                                        Singleton<FUXManager>.Instance.FUX_TriggerPlayerDeployEvent = false;
                                        Singleton<FUXManager>.Instance.fuxEventListener.OnPlayerDeployDelegate = null;

                                        if (Singleton<FUXManager>.Exists()) { Singleton<FUXManager>.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.QuestBattleSummary, false); } 

                                        // Searches the GUI manager's children, inactive ones
                                        // included. The first BattleEndHUDPrefabItem found is
                                        // cached; if none is found, the cache keeps whatever it
                                        // held before.
                                        var list = Singleton<GUIManager>.Instance.gameObject.GetComponentsInChildren<BattleEndHUDPrefabItem>(true);

                                        if (list.Length > 0)
                                        {
                                            Singleton<FUXManager>.Instance.cachedBattleEndHUD = list[0];
                                        }

                                        if (Singleton<FUXMainDialogManager>.Exists()
                                            && Singleton<FUXMainDialogManager>.Instance.topRightAnchorObj != null
                                        )
                                        {
                                            Singleton<FUXMainDialogManager>.Instance.topRightAnchorObj.SetActive(false);
                                        }

                                        if (Singleton<FUXManager>.Instance.cachedBattleEndHUD != null)
                                        {
                                            // The continue click advances the tutorial; this
                                            // stage's complete callback removes the subscription,
                                            // checking the same cached HUD.
                                            Singleton<FUXManager>.Instance.cachedBattleEndHUD.OnContinueClickReplacer += Singleton<FUXManager>.Instance.TransitionToNextStageEvent;
                                        }
                                    },
                                    (sender, args) =>
                                    {
                                        // The heal button state is recorded as "Yes" or "No" along
                                        // with the completion step.
                                        if (Singleton<FUXManager>.Exists()) { Singleton<FUXManager>.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.QuestBattleComplete, false, false, null, Singleton<FUXManager>.Instance.healButtonClicked ? "Yes" : "No"); } 
                                        // Clearing OnBattleEndedDelegate ends the battle-end hook
                                        // set by the first stage.
                                        Singleton<FUXManager>.Instance.fuxEventListener.OnBattleEndedDelegate = null;

                                        if (Singleton<FUXManager>.Instance.cachedBattleEndHUD != null)
                                        {
                                            Singleton<FUXManager>.Instance.cachedBattleEndHUD.OnContinueClickReplacer -= Singleton<FUXManager>.Instance.TransitionToNextStageEvent;
                                        }
                                    }));

        stages = tempStages;
    }
}
