// GoKit stand-in: AbstractGoTween, the timing shared by tweens and chains: delay, duration, iterations (ping-pong or restart), play/pause/restart/goTo/destroy and the completion handler.
using System;
using UnityEngine;

public abstract class AbstractGoTween
{
	internal enum State
	{
		Running,
		Paused,
		Complete,
		Destroyed,
	}

	// A finished tween leaves Go and is destroyed unless this is cleared.
	public bool autoRemoveOnComplete = true;

	internal State state = State.Running;
	protected float duration;
	protected float delay;
	protected int iterations = 1;
	protected GoLoopType loopType = GoLoopType.RestartFromBeginning;
	protected Action<AbstractGoTween> onCompleteHandler;

	private float elapsedDelay;
	private float totalElapsedTime;
	private bool didBegin;

	internal float DelaySeconds
	{
		get { return delay; }
	}

	// Length of all iterations, without the delay; infinite when the tween repeats for ever.
	internal float TotalDuration
	{
		get { return iterations < 0 ? float.PositiveInfinity : duration * iterations; }
	}

	public void setOnCompleteHandler(Action<AbstractGoTween> onComplete)
	{
		onCompleteHandler = onComplete;
	}

	public virtual bool isValid()
	{
		return state != State.Destroyed;
	}

	// Runs again; a finished tween starts over.
	public virtual void play()
	{
		if (state == State.Destroyed) {
			return;
		}
		if (state == State.Complete) {
			restart();
			return;
		}
		state = State.Running;
	}

	public void pause()
	{
		if (state != State.Destroyed) {
			state = State.Paused;
		}
	}

	public void rewind()
	{
		goTo(0f);
	}

	// Back to the start (delay included) and running.
	public void restart()
	{
		if (state == State.Destroyed) {
			return;
		}
		elapsedDelay = 0f;
		totalElapsedTime = 0f;
		if (didBegin) {
			ApplyAt(0f);
		}
		state = State.Running;
	}

	public void destroy()
	{
		Go.removeTween(this);
		state = State.Destroyed;
		OnDestroyed();
	}

	// Jumps to a time within the iterations (the delay counts as passed) and shows the values there.
	public void goTo(float time)
	{
		if (state == State.Destroyed) {
			return;
		}
		elapsedDelay = delay;
		Begin();
		totalElapsedTime = Mathf.Clamp(time, 0f, TotalDuration);
		ApplyAt(totalElapsedTime);
		if (state == State.Complete && totalElapsedTime < TotalDuration) {
			state = State.Paused;
		}
	}

	// Advances by deltaTime; true when the tween finished during this call.
	internal bool update(float deltaTime)
	{
		if (state != State.Running) {
			return false;
		}
		if (elapsedDelay < delay) {
			elapsedDelay += deltaTime;
			if (elapsedDelay < delay) {
				return false;
			}
			deltaTime = elapsedDelay - delay;
		}
		Begin();
		if (state != State.Running) {
			return false;
		}
		totalElapsedTime += deltaTime;
		if (totalElapsedTime >= TotalDuration) {
			totalElapsedTime = TotalDuration;
			ApplyAt(totalElapsedTime);
			state = State.Complete;
			if (onCompleteHandler != null) {
				onCompleteHandler(this);
			}
			return true;
		}
		ApplyAt(totalElapsedTime);
		return false;
	}

	private void Begin()
	{
		if (!didBegin) {
			didBegin = true;
			OnBegin();
		}
	}

	// Maps a time to the iteration's progress (0..1, backwards on odd ping-pong passes).
	private void ApplyAt(float time)
	{
		float progress;
		if (duration <= 0f) {
			progress = 1f;
		} else {
			int iteration = (int)(time / duration);
			float local = time - iteration * duration;
			if (iterations >= 0 && iteration >= iterations) {
				iteration = iterations - 1;
				local = duration;
			}
			progress = local / duration;
			if (loopType == GoLoopType.PingPong && iteration % 2 == 1) {
				progress = 1f - progress;
			}
		}
		ApplyProgress(progress, time);
	}

	internal abstract bool TargetGone { get; }

	protected abstract void OnBegin();

	protected abstract void ApplyProgress(float progress, float time);

	protected virtual void OnDestroyed()
	{
	}
}
