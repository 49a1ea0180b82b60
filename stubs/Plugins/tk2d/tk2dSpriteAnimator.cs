// 2D Toolkit stand-in: tk2dSpriteAnimator, plays clips of a tk2dSpriteAnimation on the sprite beside it: frames advance by the clip's fps and wrap mode each Update, frames flagged with an event raise AnimationEventTriggered, and a clip that ends raises AnimationCompleted.
using System;
using UnityEngine;

public class tk2dSpriteAnimator : MonoBehaviour
{
	[SerializeField]
	private tk2dSpriteAnimation library;

	[SerializeField]
	private int defaultClipId = 0;

	public bool playAutomatically = false;

	public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;

	public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip, int> AnimationEventTriggered;

	private tk2dSpriteAnimationClip currentClip;
	private bool playing;
	// Seconds since the clip's start, and the last frame step (time * fps) already shown.
	private float clipTime;
	private int lastStep;
	private int currentFrame;
	// Bumped on every Play/Stop, so a callback that starts another clip ends the current advance.
	private int playCount;

	private tk2dBaseSprite sprite;

	public tk2dSpriteAnimation Library
	{
		get { return library; }
		set { library = value; }
	}

	public tk2dSpriteAnimationClip DefaultClip
	{
		get { return library != null ? library.GetClipById(defaultClipId) : null; }
	}

	public tk2dSpriteAnimationClip CurrentClip
	{
		get { return currentClip; }
	}

	public bool Playing
	{
		get { return playing; }
	}

	public int CurrentFrame
	{
		get { return currentFrame; }
	}

	public tk2dBaseSprite Sprite
	{
		get
		{
			if (sprite == null) {
				sprite = GetComponent<tk2dBaseSprite>();
			}
			return sprite;
		}
	}

	private void Awake()
	{
		if (currentClip == null) {
			currentClip = DefaultClip;
		}
	}

	private void Start()
	{
		if (playAutomatically && !playing && DefaultClip != null) {
			Play(DefaultClip);
		}
	}

	public tk2dSpriteAnimationClip GetClipByName(string name)
	{
		return library != null ? library.GetClipByName(name) : null;
	}

	public bool IsPlaying(string name)
	{
		return playing && currentClip != null && currentClip.name == name;
	}

	public void Play(string name)
	{
		PlayFrom(name, 0f);
	}

	public void Play(tk2dSpriteAnimationClip clip)
	{
		PlayFrom(clip, 0f);
	}

	public void PlayFrom(string name, float clipStartTime)
	{
		tk2dSpriteAnimationClip clip = GetClipByName(name);
		if (clip == null) {
			Debug.LogWarning("tk2dSpriteAnimator: no clip named " + name + " on " + gameObject.name);
			return;
		}
		PlayFrom(clip, clipStartTime);
	}

	// Plays the current clip (or the default one) from the given time.
	public void PlayFrom(float clipStartTime)
	{
		PlayFrom(currentClip != null ? currentClip : DefaultClip, clipStartTime);
	}

	private void PlayFrom(tk2dSpriteAnimationClip clip, float clipStartTime)
	{
		if (clip == null) {
			return;
		}
		playCount++;
		currentClip = clip;
		playing = clip.frames.Length > 0;
		clipTime = Mathf.Max(0f, clipStartTime);
		int step = CurrentStep();
		// The starting frame shows now; its event fires with the next Update.
		lastStep = step - 1;
		if (playing) {
			int frame = FrameForStep(step);
			ShowFrame(frame >= 0 ? frame : clip.frames.Length - 1);
		}
	}

	public void Stop()
	{
		playCount++;
		playing = false;
	}

	// Shows a frame of the current clip and goes on from there, without raising its event.
	public void SetFrame(int frame)
	{
		if (currentClip == null || currentClip.frames.Length == 0) {
			return;
		}
		frame = Mathf.Clamp(frame, 0, currentClip.frames.Length - 1);
		lastStep = frame;
		clipTime = currentClip.fps > 0f ? frame / currentClip.fps : 0f;
		ShowFrame(frame);
	}

	private void Update()
	{
		if (!playing || currentClip == null || currentClip.fps <= 0f) {
			return;
		}
		clipTime += Time.deltaTime;
		int step = CurrentStep();
		int playId = playCount;
		tk2dSpriteAnimationClip clip = currentClip;
		while (lastStep < step && playId == playCount) {
			lastStep++;
			int frame = FrameForStep(lastStep);
			if (frame < 0) {
				playing = false;
				if (AnimationCompleted != null) {
					AnimationCompleted(this, clip);
				}
				return;
			}
			ShowFrame(frame);
			tk2dSpriteAnimationFrame f = clip.frames[frame];
			if (f != null && f.triggerEvent && AnimationEventTriggered != null) {
				AnimationEventTriggered(this, clip, frame);
			}
		}
	}

	private int CurrentStep()
	{
		if (currentClip == null || currentClip.fps <= 0f) {
			return 0;
		}
		// The small bias keeps an exact frame boundary (e.g. 0.5 s at 24 fps) from rounding down.
		return (int)(clipTime * currentClip.fps + 1e-4f);
	}

	// The frame shown at a given step of the clip, or -1 once a clip that does not loop is over.
	private int FrameForStep(int step)
	{
		int n = currentClip.frames.Length;
		if (n == 0) {
			return -1;
		}
		switch (currentClip.wrapMode) {
		case tk2dSpriteAnimationClip.WrapMode.Once:
			return step < n ? step : -1;
		case tk2dSpriteAnimationClip.WrapMode.Single:
			return step < 1 ? 0 : -1;
		case tk2dSpriteAnimationClip.WrapMode.LoopSection:
			if (step < n) {
				return step;
			}
			int start = Mathf.Clamp(currentClip.loopStart, 0, n - 1);
			return start + (step - n) % (n - start);
		case tk2dSpriteAnimationClip.WrapMode.PingPong:
			if (n == 1) {
				return 0;
			}
			int period = 2 * n - 2;
			int p = step % period;
			return p < n ? p : period - p;
		default:
			return step % n;
		}
	}

	private void ShowFrame(int frame)
	{
		currentFrame = frame;
		tk2dSpriteAnimationFrame f = currentClip.frames[frame];
		tk2dBaseSprite s = Sprite;
		if (f != null && f.spriteCollection != null && s != null) {
			s.SetSprite(f.spriteCollection, f.spriteId);
		}
	}
}
