// GoKit stand-in: GoTween, animates the properties of one target over a duration with the config's ease; runs while it is in Go.
using System;
using System.Collections.Generic;

public class GoTween : AbstractGoTween
{
	public object target { get; private set; }

	private readonly List<GoTweenProperty> properties = new List<GoTweenProperty>();
	private readonly GoEaseType easeType;

	public GoTween(object target, float duration, GoTweenConfig config, Action<AbstractGoTween> onComplete = null)
	{
		this.target = target;
		this.duration = duration;
		delay = config.delay;
		iterations = config.iterations;
		loopType = config.loopType;
		easeType = config.easeType;
		onCompleteHandler = onComplete != null ? onComplete : config.onCompleteHandler;
		for (int i = 0; i < config.properties.Count; i++) {
			GoTweenProperty bound = config.properties[i].Bind(target);
			if (bound != null) {
				properties.Add(bound);
			}
		}
	}

	// Also false once a Unity object target is destroyed.
	public override bool isValid()
	{
		return base.isValid() && !TargetGone;
	}

	internal override bool TargetGone
	{
		get
		{
			UnityEngine.Object o = target as UnityEngine.Object;
			return target is UnityEngine.Object && o == null;
		}
	}

	protected override void OnBegin()
	{
		for (int i = 0; i < properties.Count; i++) {
			properties[i].Prepare();
		}
	}

	protected override void ApplyProgress(float progress, float time)
	{
		float eased = GoEasing.Ease(easeType, progress);
		for (int i = 0; i < properties.Count; i++) {
			properties[i].Apply(eased);
		}
	}
}
