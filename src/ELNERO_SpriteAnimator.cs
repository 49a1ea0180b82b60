/*
 * Drives a tk2dSpriteAnimator on the same GameObject and adds completion callbacks by timing each
 * clip with a coroutine. Every public Play variant first stops all coroutines, so a newer request
 * cancels a callback still pending from an older one. Clip durations are frame count over fps and
 * are cached as WaitForSeconds per name. The coroutineActive flag marks a pending callback and
 * makes Stop throw while it is set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(tk2dSprite))]
[RequireComponent(typeof(ELNERO_Sprite))]
[RequireComponent(typeof(tk2dSpriteAnimator))]
public class ELNERO_SpriteAnimator : ELNERO_MonoBehaviour {
	public delegate void AnimCompleteDelegate(string animName);
	public delegate void TriggerDelegate(string animName, string eventString, int eventInt, float eventFloat);

	private tk2dSpriteAnimator animator;
	private Dictionary<string, WaitForSeconds> animWaitFors = new Dictionary<string, WaitForSeconds>();
	private bool coroutineActive = false;

	public AnimCompleteDelegate OnAnimationComplete;
	public TriggerDelegate OnAnimationTrigger;

	protected override void Awake () {
		this.animator = this.gameObject.GetComponent<tk2dSpriteAnimator>();
		// Subscribing in Awake routes tk2d frame events from this animator to TriggerCallback.
		this.animator.AnimationEventTriggered += this.TriggerCallback;
	}

	public void SetSpriteXFlipped(bool flipped) {
		animator.Sprite.FlipX = flipped;
	}

	// NOTE: it might be be clever to check that the animation name
	// exists before trying to play them, but it slows them down themost. Probably
	// can't do both.
	public void Play(string animName) {
		// Stopping coroutines first keeps an earlier callback-based play from firing its callback
		// after this clip replaces it.
		this.StopAllPlayCoroutines ();
		animator.Play (animName);
	}

	public void PlayFrom(string animName, float startTime) {
		this.StopAllPlayCoroutines ();
		this.animator.PlayFrom (animName, startTime);
	}

	public void Play(string animName, GarleVel.Utils.Callback cb) {
		this.StopAllPlayCoroutines ();
		StartCoroutine (PlayAndCallBack (animName, cb));
	}

	public void PlaySequence(string[] animations) {
		this.StopAllPlayCoroutines ();
		StartCoroutine (PlayAndCallBack (animations, null));
	}

	public void PlaySequence(string[] animations, GarleVel.Utils.Callback cb) {
		this.StopAllPlayCoroutines ();
		StartCoroutine (PlayAndCallBack (animations, cb));
	}

	private void StopAllPlayCoroutines() {
		// This stops every coroutine on this behaviour, not only play coroutines, and clears the
		// flag because their own final reset will no longer run.
		StopAllCoroutines ();
		this.coroutineActive = false;
	}

	private WaitForSeconds FindAnimWaitFor(string animName) {
		WaitForSeconds wf = null;
		// Durations are cached per name, so later lookups reuse the first value; a missing clip
		// throws from GetAnimationDuration before anything is cached.
		if (this.animWaitFors.TryGetValue(animName, out wf)) {
			return wf;
		} else {
			float duration = GetAnimationDuration (animName);
			wf = new WaitForSeconds(duration);
			this.animWaitFors.Add (animName, wf);
			return wf;
		}
	}

	private IEnumerator PlayAndCallBack(string animName, GarleVel.Utils.Callback cb) {
		// HACK!
		if (cb != null) {
			this.coroutineActive = true;
		}
		animator.Play (animName);

		yield return this.FindAnimWaitFor (animName);
		// A supplied callback replaces OnAnimationComplete rather than running alongside it.
		if (cb != null) {
			cb.Invoke (animName);
		} else if (this.OnAnimationComplete != null) {
			this.OnAnimationComplete (animName);
		}

		this.coroutineActive = false;
	}

	private IEnumerator PlayAndCallBack(string[] animations, GarleVel.Utils.Callback cb) {
		// HACK!
		if (cb != null) {
			this.coroutineActive = true;
		}

		string animName = string.Empty;

		// Each clip is waited out in turn; for example, two clips of 6 frames at 12 fps take 0.5 s
		// each, 1 s in total.
		for (int i = 0; i < animations.Length; ++i) {
			animName = animations [i];
			animator.Play (animName);
			
			yield return this.FindAnimWaitFor (animName);
		}

		// The callback receives the whole array, while OnAnimationComplete gets only the first
		// name.
		if (cb != null) {
			cb.Invoke (animations);
		} else if (this.OnAnimationComplete != null) {
			this.OnAnimationComplete (animations[0]);
		}

		this.coroutineActive = false;
	}

	private IEnumerator PlayFromAndCallBack(string animName, float startTime, GarleVel.Utils.Callback cb) {
		// HACK!
		if (cb != null) {
			this.coroutineActive = true;
		}

		animator.PlayFrom (animName, startTime);
		float duration = GetAnimationDuration (animName);
		
		// Only the remainder is waited; for example, a 0.5 s clip started at 0.2 s waits 0.3 s,
		// with a new WaitForSeconds built each time.
		yield return new WaitForSeconds (duration - startTime);
		if (cb != null) {
			cb.Invoke (animName);
		} else if (this.OnAnimationComplete != null) {
			this.OnAnimationComplete (animName);
		}
		this.coroutineActive = false;
	}

	private IEnumerator PlayAnimSequence(string[] animations) {
		// Unlike the callback variants, this raises the flag unconditionally, so Stop throws until
		// the sequence finishes.
		this.coroutineActive = true;

		string animName = string.Empty;

		for (int i = 0; i < animations.Length; ++i) {
			animName = animations [i];
			animator.Play (animName);

			yield return this.FindAnimWaitFor(animName);
		}

		this.coroutineActive = false;
	}

	public bool IsPlaying(string animName) {
		return animator.IsPlaying (animName);
	}

	public float GetAnimationDuration(string animName) {
		tk2dSpriteAnimationClip clip = animator.GetClipByName (animName);
		if (clip != null) {
			// For example, 12 frames at 24 fps gives 12 * (1/24) = 0.5 s.
			return clip.frames.Length * (1.0f / clip.fps);
		} else {
			throw new UnityException (NGUITools.GetHierarchy (this.gameObject) + ": Unable to find animation name in sprite: " + animName);
		}
	}

	public bool HasAnimation(string animName) {
		tk2dSpriteAnimationClip clip = animator.GetClipByName (animName);
		return (clip != null);
	}

	public void Stop() {
		// A pending coroutine would still fire its callback on schedule after the clip is halted.
		if (this.coroutineActive) {
			throw new UnityException ("Cannot stop animation while coroutines are active.");
		}
		animator.Stop ();
	}

	public IList<Transform> GetAttachmentPoints() {
		var component = this.animator.GetComponent<tk2dSpriteAttachPoint>();
		// Returns null, not an empty list, when no tk2dSpriteAttachPoint is present.
		if (component) { 
			return component.attachPoints;
		}
		return null;
	}

	private void TriggerCallback(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip, int currentFrame) {
		tk2dSpriteAnimationFrame frame = clip.GetFrame (currentFrame);
		if (this.OnAnimationTrigger != null) {
			this.OnAnimationTrigger (clip.name, frame.eventInfo, frame.eventInt, frame.eventFloat);
		}
	}
}
