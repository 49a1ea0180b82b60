/*
 * Runs a per-second countdown on a label. StartCountdown is a coroutine the caller must start;
 * each frame it shows the rounded-up seconds left and, within each second, drops the label in and
 * then scales it. Start caches the label's transform, so the countdown must begin after Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HUDReplayCountdownTimer : ELNERO_MonoBehaviour 
{
	public ELNERO_UILabel label;
	private Transform labelTransform;
	
	public float lastLabelHoldDuration = 1f;
	
	public float dropFraction = .5f;
	public float scaleOvershoot = 3f;
	
	private void Start()
	{
		labelTransform = label.transform;
	}
	
	public IEnumerator StartCountdown(float seconds)
	{
		float timeLeft = seconds;
		
		label.gameObject.SetActive(true);
		
		while (timeLeft > 0)
		{
			timeLeft -= Time.deltaTime;
			// Rounding up shows 2.3 seconds as "3"; once time runs out the label is blanked before
			// it is hidden.
			label.text = (timeLeft > 0) ? Mathf.CeilToInt(timeLeft).ToString() : string.Empty;

			UpdateTransition(timeLeft);

			yield return null;
		}
		
		label.gameObject.SetActive(false);
	}
	
	private void UpdateTransition(float t)
	{
		// use remaining amount of fractional seconds to drive transition start
		UpdatePositionTween(1 - (t - Mathf.FloorToInt(t)));
		
		// delay/lengthen scaling accordingly
		UpdateScaleTween(Mathf.Clamp01(1 - (t - Mathf.FloorToInt(t)) - dropFraction));
	}
	
	private void UpdatePositionTween(float t)
	{
		Vector3 localPos = labelTransform.localPosition;
		
		// The drop runs over dropFraction of each second; past that, the input exceeds the ease's
		// duration.
		localPos.y = EasingUtils.Linear(400f, -400f, t, dropFraction);
		
		labelTransform.localPosition = localPos;
	}
	
	
	private void UpdateScaleTween(float t)
	{
		labelTransform.localScale = EasingUtils.BackEaseOut(t, 1, scaleOvershoot, 1 - dropFraction, 0.70158f) * Vector3.one;
	}
}
