// GoKit stand-in: GoTweenChain, plays appended tweens one after another (each with its own delay, ease and completion handler).
using System.Collections.Generic;

public class GoTweenChain : AbstractGoTween
{
	private readonly List<AbstractGoTween> tweens = new List<AbstractGoTween>();
	private readonly List<float> consumed = new List<float>();

	public GoTweenChain(GoTweenCollectionConfig config)
	{
	}

	public GoTweenChain append(AbstractGoTween tween)
	{
		Go.removeTween(tween);
		tweens.Add(tween);
		consumed.Add(0f);
		duration += Length(tween);
		return this;
	}

	// Starts the chain; the chain runs in Go.
	public override void play()
	{
		base.play();
		Go.addTween(this);
	}

	internal override bool TargetGone
	{
		get { return false; }
	}

	private static float Length(AbstractGoTween tween)
	{
		return tween.DelaySeconds + tween.TotalDuration;
	}

	protected override void OnBegin()
	{
	}

	// Drives each appended tween up to the chain's time; a tween that is passed is run to its end.
	protected override void ApplyProgress(float progress, float time)
	{
		float start = 0f;
		for (int i = 0; i < tweens.Count; i++) {
			float length = Length(tweens[i]);
			float target = time - start;
			if (target > consumed[i]) {
				if (target >= length) {
					target = length;
					tweens[i].update(length + 1f);
				} else {
					tweens[i].update(target - consumed[i]);
				}
				consumed[i] = target;
			}
			start += length;
			if (time < start) {
				break;
			}
		}
	}

	protected override void OnDestroyed()
	{
		for (int i = 0; i < tweens.Count; i++) {
			tweens[i].destroy();
		}
	}
}
