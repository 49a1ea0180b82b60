/*
 * Keeps a UILabel's text in step with the battle state from GUIBattleState: a localized countdown
 * caption before the start, a time-remaining caption once started, and an empty label for any
 * other state.
 */
using System;
using GarleVel;
using UnityEngine;

[RequireComponent(typeof(ELNERO_UILabel))]
public class HUDBattleStateText : ELNERO_MonoBehaviour {

    private ELNERO_UILabel label;
    private GUIBattleState.BattleState lastState;

    private void Start() {
        label = GetComponent<ELNERO_UILabel>();
    }

    private void Update() {
        GUIBattleState.BattleState state = Singleton<GUIBattleState>.Instance.GetState();
        // The label is rewritten only when the state differs from the one seen last frame, so the
        // localization lookup runs once per change rather than every frame.
        if (state != lastState) {
            string newText;
            switch (state) {
                case GUIBattleState.BattleState.Prestart: {
                    newText = Localization.Get("battlehud.realminfo.battlestartsin");
                    break;
                }
                case GUIBattleState.BattleState.Started: {
                    newText = Localization.Get("battlehud.realminfo.timeRemaining");
                    break;
                }
                default: {
                    newText = String.Empty;
                    break;
                }
            }
            label.text = newText;
            lastState = state;
        }
    }

}
