// NGUI stand-in: EventDelegate, a callback or a target/method-name pair kept in lists that widgets and tweens run.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	[SerializeField] MonoBehaviour mTarget;
	[SerializeField] string mMethodName;

	public bool oneShot = false;

	[NonSerialized] Callback mCachedCallback;

	public EventDelegate() { }

	public EventDelegate(Callback call) { Set(call); }

	public EventDelegate(MonoBehaviour target, string methodName) { Set(target, methodName); }

	public MonoBehaviour target
	{
		get { return mTarget; }
		set { mTarget = value; mCachedCallback = null; }
	}

	public string methodName
	{
		get { return mMethodName; }
		set { mMethodName = value; mCachedCallback = null; }
	}

	public bool isValid
	{
		get
		{
			if (mCachedCallback != null) {
				return !(mCachedCallback.Target is UnityEngine.Object) || (UnityEngine.Object)mCachedCallback.Target != null;
			}
			return mTarget != null && !string.IsNullOrEmpty(mMethodName);
		}
	}

	void Set(Callback call)
	{
		mCachedCallback = call;
		if (call == null) {
			mTarget = null;
			mMethodName = null;
			return;
		}
		// A callback on a component keeps its target and method name, as a serialized entry would.
		mTarget = call.Target as MonoBehaviour;
		mMethodName = call.Method.Name;
	}

	public void Set(MonoBehaviour target, string methodName)
	{
		mTarget = target;
		mMethodName = methodName;
		mCachedCallback = null;
	}

	Callback GetCallback()
	{
		if (mCachedCallback != null) return mCachedCallback;
		if (mTarget == null || string.IsNullOrEmpty(mMethodName)) return null;
		MethodInfo mi = FindMethod(mTarget.GetType(), mMethodName);
		if (mi == null) {
			Debug.LogError("Could not find method '" + mMethodName + "' on " + mTarget.GetType());
			return null;
		}
		mCachedCallback = (Callback)Delegate.CreateDelegate(typeof(Callback), mTarget, mi);
		return mCachedCallback;
	}

	static MethodInfo FindMethod(Type type, string name)
	{
		for (Type t = type; t != null; t = t.BaseType) {
			// Only parameterless methods that return void are found here, while NGUI's
			// EventDelegate also binds methods that take parameters.
			MethodInfo mi = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			if (mi != null && mi.ReturnType == typeof(void)) return mi;
		}
		return null;
	}

	public bool Execute()
	{
		Callback call = GetCallback();
		if (call == null) return false;
		if (call.Target is UnityEngine.Object && (UnityEngine.Object)call.Target == null) return false;
		call();
		return true;
	}

	public override bool Equals(object obj)
	{
		if (obj == null) return !isValid;
		if (obj is Callback) {
			Callback cb = (Callback)obj;
			if (mCachedCallback != null && cb.Equals(mCachedCallback)) return true;
			return ReferenceEquals(mTarget, cb.Target) && mTarget != null && string.Equals(mMethodName, cb.Method.Name);
		}
		if (obj is EventDelegate) {
			EventDelegate del = (EventDelegate)obj;
			if (mCachedCallback != null && del.mCachedCallback != null) return mCachedCallback.Equals(del.mCachedCallback);
			return ReferenceEquals(mTarget, del.mTarget) && string.Equals(mMethodName, del.mMethodName);
		}
		return false;
	}

	public override int GetHashCode() { return mMethodName != null ? mMethodName.GetHashCode() : 0; }

	public override string ToString()
	{
		if (mTarget != null) return mTarget.GetType() + "/" + mMethodName;
		return mMethodName;
	}

	/// <summary>Runs every entry of the list; one-shot entries are removed after they run.</summary>
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		for (int i = 0; i < list.Count; ) {
			EventDelegate del = list[i];
			// Null entries are removed from the list here; NGUI's EventDelegate.Execute skips them
			// and leaves them in place.
			if (del == null) {
				list.RemoveAt(i);
				continue;
			}
			del.Execute();
			if (i >= list.Count) break;
			if (list[i] != del) continue;
			if (del.oneShot) {
				list.RemoveAt(i);
				continue;
			}
			++i;
		}
	}

	public static bool IsValid(List<EventDelegate> list)
	{
		if (list == null) return false;
		for (int i = 0; i < list.Count; ++i) {
			if (list[i] != null && list[i].isValid) return true;
		}
		return false;
	}

	public static EventDelegate Set(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return null;
		EventDelegate del = new EventDelegate(callback);
		list.Clear();
		list.Add(del);
		return del;
	}

	public static void Set(List<EventDelegate> list, EventDelegate del)
	{
		if (list == null) return;
		list.Clear();
		list.Add(del);
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback) { return Add(list, callback, false); }

	public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
	{
		if (list == null) return null;
		for (int i = 0; i < list.Count; ++i) {
			EventDelegate d = list[i];
			if (d != null && d.Equals(callback)) return d;
		}
		EventDelegate del = new EventDelegate(callback);
		del.oneShot = oneShot;
		list.Add(del);
		return del;
	}

	public static void Add(List<EventDelegate> list, EventDelegate ev) { Add(list, ev, ev.oneShot); }

	public static void Add(List<EventDelegate> list, EventDelegate ev, bool oneShot)
	{
		if (list == null) return;
		for (int i = 0; i < list.Count; ++i) {
			EventDelegate d = list[i];
			if (d != null && d.Equals(ev)) return;
		}
		// The given object itself is added and its oneShot is changed; NGUI adds a new copy for a
		// target-and-method entry and leaves the argument unchanged.
		ev.oneShot = oneShot;
		list.Add(ev);
	}

	public static bool Remove(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return false;
		for (int i = 0; i < list.Count; ++i) {
			EventDelegate d = list[i];
			if (d != null && d.Equals(callback)) {
				list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}

	public static bool Remove(List<EventDelegate> list, EventDelegate ev)
	{
		if (list == null) return false;
		for (int i = 0; i < list.Count; ++i) {
			EventDelegate d = list[i];
			if (d != null && d.Equals(ev)) {
				list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}
}
