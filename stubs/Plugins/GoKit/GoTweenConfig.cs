// GoKit stand-in: GoTweenConfig, what a tween animates and how (properties, ease, delay, iterations, completion handler); reusable for many tweens.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoTweenConfig
{
	internal readonly List<GoTweenProperty> properties = new List<GoTweenProperty>();
	internal float delay;
	internal int iterations = 1;
	internal GoLoopType loopType = GoLoopType.RestartFromBeginning;
	internal GoEaseType easeType = GoEaseType.Linear;
	internal Action<AbstractGoTween> onCompleteHandler;

	public GoTweenConfig colorProp(string propertyName, Color endValue, bool isRelative = false)
	{
		properties.Add(new GoTweenProperty(GoTweenProperty.Kind.Color, propertyName, endValue, isRelative));
		return this;
	}

	public GoTweenConfig vector3Prop(string propertyName, Vector3 endValue, bool isRelative = false)
	{
		properties.Add(new GoTweenProperty(GoTweenProperty.Kind.Vector3, propertyName, endValue, isRelative));
		return this;
	}

	public GoTweenConfig floatProp(string propertyName, float endValue, bool isRelative = false)
	{
		properties.Add(new GoTweenProperty(GoTweenProperty.Kind.Float, propertyName, endValue, isRelative));
		return this;
	}

	public GoTweenConfig intProp(string propertyName, int endValue, bool isRelative = false)
	{
		properties.Add(new GoTweenProperty(GoTweenProperty.Kind.Int, propertyName, endValue, isRelative));
		return this;
	}

	public GoTweenConfig localPosition(Vector3 endValue, bool isRelative = false)
	{
		properties.Add(new GoTweenProperty(GoTweenProperty.Kind.LocalPosition, null, endValue, isRelative));
		return this;
	}

	public GoTweenConfig scale(float endValue, bool isRelative = false)
	{
		return scale(new Vector3(endValue, endValue, endValue), isRelative);
	}

	public GoTweenConfig scale(Vector3 endValue, bool isRelative = false)
	{
		properties.Add(new GoTweenProperty(GoTweenProperty.Kind.Scale, null, endValue, isRelative));
		return this;
	}

	public GoTweenConfig rotation(Quaternion endValue, bool isRelative = false)
	{
		properties.Add(new GoTweenProperty(GoTweenProperty.Kind.Rotation, null, endValue, isRelative));
		return this;
	}

	public GoTweenConfig shake(Vector3 shakeMagnitude, GoShakeType shakeType = GoShakeType.Position)
	{
		// The shakeType argument is ignored here, so the position is always what shakes. In GoKit,
		// these flags choose whether position, scale or rotation shakes.
		properties.Add(new GoTweenProperty(GoTweenProperty.Kind.Shake, null, shakeMagnitude, false));
		return this;
	}

	public GoTweenConfig clearProperties()
	{
		properties.Clear();
		return this;
	}

	public GoTweenConfig setEaseType(GoEaseType easeType)
	{
		this.easeType = easeType;
		return this;
	}

	public GoTweenConfig setDelay(float seconds)
	{
		delay = seconds;
		return this;
	}

	// -1 repeats for ever.
	public GoTweenConfig setIterations(int iterations)
	{
		this.iterations = iterations;
		return this;
	}

	public GoTweenConfig setIterations(int iterations, GoLoopType loopType)
	{
		this.iterations = iterations;
		this.loopType = loopType;
		return this;
	}

	public GoTweenConfig onComplete(Action<AbstractGoTween> onComplete)
	{
		onCompleteHandler = onComplete;
		return this;
	}
}
