// NGUI stand-in: UIPlayTween plays the tweens of a target (of one tween group) forward or back on a trigger or a Play call.
using System.Collections.Generic;
using AnimationOrTween;
using UnityEngine;

public class UIPlayTween : MonoBehaviour
{
	public GameObject tweenTarget;
	public int tweenGroup = 0;
	public Trigger trigger = Trigger.OnClick;
	public Direction playDirection = Direction.Forward;
	public bool resetOnPlay = false;
	public bool resetIfDisabled = false;
	public EnableCondition ifDisabledOnPlay = EnableCondition.DoNothing;
	public DisableCondition disableWhenFinished = DisableCondition.DoNotDisable;
	public bool includeChildren = false;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	UITweener[] mTweens;
	int mActive = 0;

	void OnClick()
	{
		if (enabled && trigger == Trigger.OnClick) Play(true);
	}

	void OnPress(bool isPressed)
	{
		if (!enabled) return;
		if (trigger == Trigger.OnPress || (trigger == Trigger.OnPressTrue && isPressed) || (trigger == Trigger.OnPressFalse && !isPressed)) {
			Play(isPressed || trigger == Trigger.OnPressFalse);
		}
	}

	/// <summary>
	/// Plays the target's tweens of this group: forward is playDirection, false plays the other way (Toggle flips each
	/// tween). A disabled target is enabled first when ifDisabledOnPlay says so, else it is skipped.
	/// </summary>
	public void Play(bool forward)
	{
		mActive = 0;
		GameObject go = (tweenTarget == null) ? gameObject : tweenTarget;
		if (!NGUITools.GetActive(go)) {
			if (ifDisabledOnPlay != EnableCondition.EnableThenPlay) return;
			NGUITools.SetActive(go, true);
		}
		mTweens = includeChildren ? go.GetComponentsInChildren<UITweener>() : go.GetComponents<UITweener>();
		if (mTweens.Length == 0) {
			if (disableWhenFinished != DisableCondition.DoNotDisable) NGUITools.SetActive(go, false);
			return;
		}
		bool activated = false;
		if (playDirection == Direction.Reverse) forward = !forward;
		for (int i = 0; i < mTweens.Length; ++i) {
			UITweener tw = mTweens[i];
			if (tw.tweenGroup != tweenGroup) continue;
			if (!activated && !NGUITools.GetActive(go)) {
				activated = true;
				NGUITools.SetActive(go, true);
			}
			++mActive;
			bool dir = forward;
			if (playDirection == Direction.Toggle) dir = tw.tweenFactor <= 0f;
			EventDelegate.Add(tw.onFinished, OnFinished, true);
			if (resetOnPlay || (resetIfDisabled && !tw.enabled)) {
				tw.Play(dir);
				tw.ResetToBeginning();
			}
			tw.Play(dir);
		}
	}

	void OnFinished()
	{
		if (--mActive != 0) return;
		UITweener cur = UITweener.current;
		if (disableWhenFinished != DisableCondition.DoNotDisable && cur != null) {
			bool forward = cur.tweenFactor >= 1f;
			if ((forward && disableWhenFinished == DisableCondition.DisableAfterForward) ||
				(!forward && disableWhenFinished == DisableCondition.DisableAfterReverse)) {
				NGUITools.SetActive(cur.gameObject, false);
			}
		}
		EventDelegate.Execute(onFinished);
	}
}
