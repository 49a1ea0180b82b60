// GoKit stand-in: GoTweenProperty, one animated value of a tween (a named colour/Vector3/float/int member of the target, or a Transform's local position, scale, rotation or shake): takes its start value when the tween begins and sets the eased value each update.
using System;
using System.Reflection;
using UnityEngine;

internal class GoTweenProperty
{
	internal enum Kind
	{
		Color,
		Vector3,
		Float,
		Int,
		LocalPosition,
		Scale,
		Rotation,
		Shake,
	}

	private readonly Kind kind;
	private readonly string memberName;
	private readonly object endValue;
	private readonly bool isRelative;

	private object target;
	private Transform transform;
	private PropertyInfo property;
	private FieldInfo field;

	private object startValue;
	private object finalValue;

	internal GoTweenProperty(Kind kind, string memberName, object endValue, bool isRelative)
	{
		this.kind = kind;
		this.memberName = memberName;
		this.endValue = endValue;
		this.isRelative = isRelative;
	}

	// A copy of this property aimed at one target, or null (logged) when the target has no such member.
	internal GoTweenProperty Bind(object newTarget)
	{
		GoTweenProperty bound = new GoTweenProperty(kind, memberName, endValue, isRelative);
		bound.target = newTarget;
		if (memberName == null) {
			bound.transform = newTarget as Transform;
			if (bound.transform == null) {
				Debug.LogError("GoKit: a " + kind + " tween needs a Transform target, not " + (newTarget == null ? "null" : newTarget.GetType().Name));
				return null;
			}
			return bound;
		}
		for (Type t = newTarget == null ? null : newTarget.GetType(); t != null && bound.property == null && bound.field == null; t = t.BaseType) {
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			PropertyInfo p = t.GetProperty(memberName, flags);
			if (p != null && p.CanRead && p.CanWrite) {
				bound.property = p;
			} else {
				bound.field = t.GetField(memberName, flags);
			}
		}
		if (bound.property == null && bound.field == null) {
			Debug.LogError("GoKit: " + (newTarget == null ? "null" : newTarget.GetType().Name) + " has no property " + memberName + " to tween");
			return null;
		}
		return bound;
	}

	internal bool TargetGone
	{
		get
		{
			UnityEngine.Object o = target as UnityEngine.Object;
			return target is UnityEngine.Object && o == null;
		}
	}

	// Takes the start value from the target and works out the end value.
	internal void Prepare()
	{
		switch (kind) {
		case Kind.LocalPosition:
			startValue = transform.localPosition;
			finalValue = isRelative ? (Vector3)startValue + (Vector3)endValue : endValue;
			break;
		case Kind.Scale:
			startValue = transform.localScale;
			finalValue = isRelative ? (Vector3)startValue + (Vector3)endValue : endValue;
			break;
		case Kind.Rotation:
			startValue = transform.rotation;
			finalValue = isRelative ? (Quaternion)startValue * (Quaternion)endValue : endValue;
			break;
		case Kind.Shake:
			startValue = transform.position;
			finalValue = startValue;
			break;
		default:
			startValue = property != null ? property.GetValue(target, null) : field.GetValue(target);
			finalValue = isRelative ? Add(startValue, endValue) : endValue;
			break;
		}
	}

	// Sets the value at eased progress t (0 = start, 1 = end).
	internal void Apply(float t)
	{
		if (TargetGone) {
			return;
		}
		switch (kind) {
		case Kind.LocalPosition:
			transform.localPosition = Vector3.LerpUnclamped((Vector3)startValue, (Vector3)finalValue, t);
			return;
		case Kind.Scale:
			transform.localScale = Vector3.LerpUnclamped((Vector3)startValue, (Vector3)finalValue, t);
			return;
		case Kind.Rotation:
			transform.rotation = Quaternion.SlerpUnclamped((Quaternion)startValue, (Quaternion)finalValue, t);
			return;
		case Kind.Shake:
			Shake(t);
			return;
		}
		object value;
		switch (kind) {
		case Kind.Color:
			Color c0 = (Color)startValue;
			Color c1 = (Color)finalValue;
			value = c0 + (c1 - c0) * t;
			break;
		case Kind.Vector3:
			value = Vector3.LerpUnclamped((Vector3)startValue, (Vector3)finalValue, t);
			break;
		case Kind.Float:
			float f0 = (float)startValue;
			value = f0 + ((float)finalValue - f0) * t;
			break;
		default:
			int i0 = (int)startValue;
			value = Mathf.RoundToInt(i0 + ((int)finalValue - i0) * t);
			break;
		}
		if (property != null) {
			property.SetValue(target, value, null);
		} else {
			field.SetValue(target, value);
		}
	}

	// Random offsets up to the magnitude, fading out as the tween ends; at the end the position is restored.
	private void Shake(float t)
	{
		Vector3 origin = (Vector3)startValue;
		if (t >= 1f) {
			transform.position = origin;
			return;
		}
		Vector3 magnitude = (Vector3)endValue * (1f - t);
		Vector3 offset = new Vector3(UnityEngine.Random.Range(-1f, 1f) * magnitude.x, UnityEngine.Random.Range(-1f, 1f) * magnitude.y, UnityEngine.Random.Range(-1f, 1f) * magnitude.z);
		transform.position = origin + offset;
	}

	private object Add(object a, object b)
	{
		switch (kind) {
		case Kind.Color:
			return (Color)a + (Color)b;
		case Kind.Vector3:
			return (Vector3)a + (Vector3)b;
		case Kind.Float:
			return (float)a + (float)b;
		default:
			return (int)a + (int)b;
		}
	}
}
