/*
 * Fades the sprite in and then out on each enable: a coroutine waits delayStart, snaps the color
 * to fadeInStartColor and tweens to fadeInEndColor over fadeInTime; that tween's completion starts
 * a second coroutine that waits delayEnd, snaps to fadeOutStartColor and tweens to fadeOutEndColor
 * over fadeOutTime. Both steps use quad-out easing and share the cached waits and tween fields.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(ELNERO_Sprite))]
public class IceFade : ELNERO_MonoBehaviour
{
	public float fadeInTime = 2f;
	public float fadeOutTime = 2f;

	public float delayStart = 0f;
	private float lastDelayStart = 0f;
	private WaitForSeconds waitForDelayStartSecs;

	public float delayEnd = 0f;
	private float lastDelayEnd = 0f;
	private WaitForSeconds waitForDelayEndSecs;

	public Color fadeInStartColor	= new Color(0f,0f,0f,0f);
	public Color fadeInEndColor		= Color.white;

	public Color fadeOutStartColor	= Color.white;
	public Color fadeOutEndColor	= new Color(0f, 0f, 0f, 0f);

	private GoTween tween;
	private GoTweenConfig tweenConfig;
	private ELNERO_Sprite sprite;

	// WaitFors don't support property setting, so when we detect that the Inspector-
	// supplied values have changed we need to recreate our WaitForSeconds.
	private void UpdateWaitFors()
	{
		if (waitForDelayStartSecs == null || lastDelayStart != delayStart)
		{
			waitForDelayStartSecs = new WaitForSeconds(delayStart);
			lastDelayStart = delayStart;
		}

		if (waitForDelayEndSecs == null || lastDelayEnd != delayEnd)
		{
			waitForDelayEndSecs = new WaitForSeconds(delayEnd);
			lastDelayEnd = delayEnd;
		}
	}

	void OnEnable()
	{
		sprite = GetComponent<ELNERO_Sprite>();
		StartFadeIn();
	}

	IEnumerator DoFadeIn()
	{
		UpdateWaitFors();

		yield return waitForDelayStartSecs;

		Color startColor = fadeInStartColor;
		sprite.color = startColor;

		Color endColor = fadeInEndColor;
		tweenConfig = new GoTweenConfig()
			.colorProp("color", endColor)
			.setEaseType(GoEaseType.QuadOut);

		tween = new GoTween(sprite, fadeInTime, tweenConfig, StartFadeOut);
		Go.addTween(tween);
	}

	void StartFadeIn()
	{
		if (gameObject.activeInHierarchy)
		{
			StartCoroutine(DoFadeIn());
		}
	}

	void StartFadeOut(AbstractGoTween tween)
	{
		// The check avoids starting a coroutine on an inactive object, which Unity refuses; in
		// that case the fade-out never runs.
		if (gameObject.activeInHierarchy)
		{
			StartCoroutine(DoFadeOut(tween));
		}
	}

	IEnumerator DoFadeOut(AbstractGoTween tween)
	{
		// Destroys the finished fade-in tween passed in by its completion callback.
		tween.destroy();
		UpdateWaitFors();

		yield return waitForDelayEndSecs;

		Color startColor = fadeOutStartColor;
		// Snapping to the start color means a fadeOutStartColor that differs from fadeInEndColor
		// shows as a jump.
		sprite.color = startColor;

		Color endColor = fadeOutEndColor;
		tweenConfig = new GoTweenConfig()
			.colorProp("color", endColor)
			.setEaseType(GoEaseType.QuadOut);

		tween = new GoTween(sprite, fadeOutTime, tweenConfig, Done);
		Go.addTween(tween);
	}

	void Done(AbstractGoTween tween)
	{
		tween.destroy();
	}
}
