/*
 * Shows a quest label at full opacity and then fades it out. ResetLabel sets alpha to 1 and starts
 * a coroutine that waits a tweakable delay, then eases alpha down over a tweakable duration.
 * SetAlpha cancels any running fade first, so a manual alpha is not overwritten.
 */
using UnityEngine;

[ExecuteInEditMode]
public class HUDQuestLabel : ELNERO_MonoBehaviour
{
	public ELNERO_UILabel label;

	WaitForSeconds waitForQuestLabelFadeSecs;
	
	Coroutine<bool> fadeOutCoroutine;
	
	private void Start()
	{
		// Built once and reused by every fade, so ResetLabel relies on Start having run.
		waitForQuestLabelFadeSecs = new WaitForSeconds(Singleton<Tweakables>.Instance.QuestMap.singlePlayerLabelFadeStart);
	}
	
	public void ResetLabel()
	{
		SetAlpha(1.0f);
		
		fadeOutCoroutine = this.StartCoroutine<bool>(FadeOutAfterTime());
	}
	
	public void SetAlpha(float newAlpha)
	{
		if (fadeOutCoroutine != null)
		{
			fadeOutCoroutine.Cancel();
			fadeOutCoroutine = null;
		}
		
		Color c = label.color;
		c.a = newAlpha;
		label.color = c;
	}
	
	private System.Collections.IEnumerator FadeOutAfterTime()
	{
		yield return waitForQuestLabelFadeSecs;
		
		float time = 0.0f;
		Color currentColor = label.color;
		float duration = Singleton<Tweakables>.Instance.QuestMap.singlePlayerLabelFadeTime;
		while (time < duration)
		{
			time += Time.deltaTime;
			currentColor.a = EasingUtils.Linear(1.0f, -1.0f, time, duration);
			label.color = currentColor;
			yield return null;
		}
		
		fadeOutCoroutine = null;
	}
}
