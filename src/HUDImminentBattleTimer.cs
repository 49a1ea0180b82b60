/*
 * Plays the last seconds of the pre-battle countdown, then a short battle caption, in a label that
 * drops and scales in each second. Update picks one of three cases from the GUIBattleState state
 * and the time left, and UpdateTransition turns the fractional part of the remaining time into
 * position and scale inputs.
 */
using System;
using GarleVel;
using UnityEngine;

public class HUDImminentBattleTimer : ELNERO_MonoBehaviour {

    public ELNERO_UILabel label;

    public float startCountdown = 3;
    public float lastLabelHoldDuration = 1;

    //Anim settings
    public float dropFraction = 0.5f;
    public float scaleOvershoot = 3;

    private String newLabelText;
    private String battleText;
    private Int32 currentTime;
    private Int32 lastTime;

    private Transform labelTransform;

    private void Start() {
        labelTransform = label.transform;
        battleText = Localization.Get("battlehud.realminfo.battle");
    }

    private void Update() {
        GUIBattleState.BattleState battleState = Singleton<GUIBattleState>.Instance.GetState();
        float timeLeft = Singleton<GUIBattleState>.Instance.TimeLeft();

        currentTime = Mathf.CeilToInt(timeLeft);

        // With the default startCountdown of 3, the label appears once 3 seconds or less remain.
        // It shows the rounded-up second, such as 2 for 1.4, and empty text once the time reaches
        // 0.
        if (battleState == GUIBattleState.BattleState.Prestart && timeLeft <= startCountdown) {
            label.gameObject.SetActive(true);
            if (currentTime != lastTime) {
                newLabelText = timeLeft > 0 ? currentTime.ToString() : String.Empty;
                if (label.text != newLabelText) {
                    label.text = newLabelText;
                }
                lastTime = currentTime;
            }
            UpdateTransition(timeLeft);
        }
        else if (label.gameObject.activeInHierarchy && battleState == GUIBattleState.BattleState.Started) {
            if (label.text != battleText) {
                label.text = battleText;
            }

            UpdateTransition(timeLeft);

            // RoundLength minus timeLeft is the time into the round. Once it passes
            // lastLabelHoldDuration the caption is hidden, and the activeInHierarchy check keeps
            // it hidden afterwards.
            if (Singleton<GUIBattleState>.Instance.RoundLength - timeLeft > this.lastLabelHoldDuration) {
                label.gameObject.SetActive(false);
            }
        }
        else if (label.gameObject.activeInHierarchy && timeLeft > this.startCountdown) {
            label.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Within each second the input runs from 0 to 1 as time counts down: t = 2.75 gives 0.25 and t
    /// = 2.2 gives 0.8. The scale input stays 0 until that value passes dropFraction, so with 0.5
    /// the label only grows in the second half of each second.
    /// </summary>
    private void UpdateTransition(float t) {
        //Linear
        UpdatePositionTween(1f - (t - Mathf.FloorToInt(t)));
        UpdateScaleTween(Mathf.Clamp01(1f - (t - Mathf.FloorToInt(t)) - this.dropFraction));
    }

    private void UpdatePositionTween(float t) {
        Vector3 position = labelTransform.localPosition;
        position.y = EasingUtils.Linear(400, -400, t, dropFraction);
        labelTransform.localPosition = position;
    }

    private void UpdateScaleTween(float t) {
        labelTransform.localScale = EasingUtils.BackEaseOut(t, 1, this.scaleOvershoot, 1f - this.dropFraction, 0.70158f) * Vector3.one;
    }
}
