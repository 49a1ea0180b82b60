// GoKit stand-in: Go, the tween runner: a hidden object (made on first use, kept across scenes) whose Update advances every added tween by Time.deltaTime, and removes finished ones unless they ask to stay.
using System.Collections.Generic;
using UnityEngine;

public class Go : MonoBehaviour
{
	private static Go instance;

	private readonly List<AbstractGoTween> tweens = new List<AbstractGoTween>();

	private static Go Runner
	{
		get
		{
			if (instance == null) {
				GameObject go = new GameObject("GoKit");
				go.hideFlags = HideFlags.HideInHierarchy;
				Object.DontDestroyOnLoad(go);
				instance = go.AddComponent<Go>();
			}
			return instance;
		}
	}

	public static GoTween to(object target, float duration, GoTweenConfig config)
	{
		GoTween tween = new GoTween(target, duration, config);
		addTween(tween);
		return tween;
	}

	public static void addTween(AbstractGoTween tween)
	{
		if (tween == null || !tween.isValid()) {
			return;
		}
		List<AbstractGoTween> list = Runner.tweens;
		if (!list.Contains(tween)) {
			list.Add(tween);
		}
	}

	public static bool removeTween(AbstractGoTween tween)
	{
		if (instance == null) {
			return false;
		}
		return instance.tweens.Remove(tween);
	}

	public static void killAllTweensWithTarget(object target)
	{
		if (instance == null) {
			return;
		}
		List<AbstractGoTween> list = new List<AbstractGoTween>(instance.tweens);
		for (int i = 0; i < list.Count; i++) {
			GoTween tween = list[i] as GoTween;
			if (tween != null && tween.target == target) {
				tween.destroy();
			}
		}
	}

	private void Update()
	{
		// Every tween advances by Time.deltaTime in Update. GoKit's per-tween update type (late,
		// fixed or time-scale-independent updates) has no counterpart in this stub.
		float deltaTime = Time.deltaTime;
		List<AbstractGoTween> list = new List<AbstractGoTween>(tweens);
		for (int i = 0; i < list.Count; i++) {
			AbstractGoTween tween = list[i];
			if (!tweens.Contains(tween)) {
				continue;
			}
			if (tween.TargetGone) {
				tween.destroy();
				continue;
			}
			if (tween.update(deltaTime) && tween.autoRemoveOnComplete) {
				tween.destroy();
			}
		}
	}
}
