// UnityEngine stand-in: component creation, activation (Awake/OnEnable/OnDisable), the per-frame message passes and end-of-frame destruction.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class Lifecycle
	{
		internal static GameObject constructingFor;
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> invokeOwners = new List<MonoBehaviour>();
		static readonly List<Object> pendingDestroy = new List<Object>();
		static readonly List<KeyValuePair<Object, float>> delayedDestroy = new List<KeyValuePair<Object, float>>();

		internal static Component CreateComponent(GameObject go, Type type)
		{
			GameObject previous = constructingFor;
			constructingFor = go;
			try {
				return (Component)Activator.CreateInstance(type, true);
			} catch (System.Reflection.TargetInvocationException e) {
				throw e.InnerException ?? e;
			} finally {
				constructingFor = previous;
			}
		}

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract) {
				Debug.LogError("AddComponent asking for invalid type " + type);
				return null;
			}
			if (type == typeof(Transform)) {
				return go.transform;
			}
			foreach (object attr in type.GetCustomAttributes(typeof(RequireComponent), true)) {
				RequireComponent req = (RequireComponent)attr;
				foreach (Type t in new Type[] { req.m_Type0, req.m_Type1, req.m_Type2 }) {
					if (t != null && go.GetComponent(t) == null) {
						AddComponent(go, t);
					}
				}
			}
			Component c = CreateComponent(go, type);
			if (!type.Assembly.Equals(typeof(Object).Assembly)) {
				SerializedFields.ApplyDefaults(c);
			}
			// A mesh collider added to an object takes the mesh of the object's mesh filter, as Unity's does.
			MeshCollider meshCollider = c as MeshCollider;
			if (meshCollider != null && go.GetComponent<MeshFilter>() != null) {
				meshCollider.sharedMesh = go.GetComponent<MeshFilter>().sharedMesh;
			}
			go.components.Add(c);
			Attach(c);
			return c;
		}

		// Registers a new component and runs Awake/OnEnable when its object is active.
		internal static void Attach(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null) {
				return;
			}
			behaviours.Add(mb);
			if (c.owner.activeInHierarchy) {
				Wake(mb);
			}
		}

		internal static void RegisterOnly(MonoBehaviour mb)
		{
			behaviours.Add(mb);
		}

		static void Wake(MonoBehaviour mb)
		{
			if (!mb.awoken) {
				mb.awoken = true;
				Messages.Call(mb, "Awake");
			}
			if (mb.enabledFlag && !mb.destroyed && mb.owner.activeInHierarchy) {
				Enable(mb);
			}
		}

		static void Enable(MonoBehaviour mb)
		{
			if (!mb.started && !mb.startQueued) {
				mb.startQueued = true;
				pendingStart.Add(mb);
			}
			Messages.Call(mb, "OnEnable");
		}

		internal static void Activate(GameObject go)
		{
			if (!go.activeInHierarchy) {
				return;
			}
			foreach (Component c in go.components.ToArray()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !mb.destroyed && go.activeInHierarchy) {
					Wake(mb);
				}
			}
			foreach (Transform child in go.transformComponent.children.ToArray()) {
				if (child.gameObject.activeFlag) {
					Activate(child.gameObject);
				}
			}
		}

		internal static void Deactivate(GameObject go)
		{
			foreach (Component c in go.components.ToArray()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.destroyed) {
					continue;
				}
				CoroutineRunner.StopAll(mb);
				if (mb.awoken && mb.enabledFlag) {
					Messages.Call(mb, "OnDisable");
				}
			}
			foreach (Transform child in go.transformComponent.children.ToArray()) {
				if (child.gameObject.activeFlag) {
					Deactivate(child.gameObject);
				}
			}
		}

		internal static void EnabledChanged(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || mb.owner == null || !mb.owner.activeInHierarchy) {
				return;
			}
			if (!mb.awoken) {
				Wake(mb);
			} else if (mb.enabledFlag) {
				Enable(mb);
			} else {
				Messages.Call(mb, "OnDisable");
			}
		}

		internal static void TrackInvokes(MonoBehaviour mb)
		{
			if (!invokeOwners.Contains(mb)) {
				invokeOwners.Add(mb);
			}
		}

		// ---- frame passes ----

		internal static void RunStarts()
		{
			while (pendingStart.Count > 0) {
				MonoBehaviour[] batch = pendingStart.ToArray();
				pendingStart.Clear();
				foreach (MonoBehaviour mb in batch) {
					mb.startQueued = false;
					if (!mb.started && !mb.destroyed && mb.enabledFlag && mb.owner.activeInHierarchy) {
						mb.started = true;
						Messages.Call(mb, "Start");
					}
				}
			}
		}

		internal static void RunMessage(string name)
		{
			behaviours.RemoveAll(b => b.destroyed);
			foreach (MonoBehaviour mb in behaviours.ToArray()) {
				if (mb.started && !mb.destroyed && mb.enabledFlag && Messages.Has(mb, name) && mb.owner.activeInHierarchy) {
					Messages.Call(mb, name);
				}
			}
		}

		// Sends a message to every live script of active objects (OnLevelWasLoaded, OnApplicationPause/Quit).
		internal static void Broadcast(string name, object value)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray()) {
				if (!mb.destroyed && mb.awoken && Messages.Has(mb, name) && mb.owner.activeInHierarchy) {
					Messages.Call(mb, name, value);
				}
			}
		}

		internal static void RunInvokes()
		{
			foreach (MonoBehaviour mb in invokeOwners.ToArray()) {
				if (mb.destroyed || mb.invokes.Count == 0) {
					invokeOwners.Remove(mb);
					continue;
				}
				foreach (InvokeTimer timer in mb.invokes.ToArray()) {
					if (timer.due > Time.time || !mb.invokes.Contains(timer)) {
						continue;
					}
					if (timer.repeat > 0f) {
						timer.due += timer.repeat;
					} else {
						mb.invokes.Remove(timer);
					}
					if (!Messages.Call(mb, timer.methodName)) {
						Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + timer.methodName + " couldn't be called.");
					}
				}
			}
		}

		// ---- destruction ----

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			if (delay > 0f) {
				delayedDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
				return;
			}
			GameObject go = obj as GameObject;
			if (go != null) {
				go.destroyScheduled = true;
			}
			pendingDestroy.Add(obj);
		}

		internal static void ProcessDestroys()
		{
			for (int i = delayedDestroy.Count - 1; i >= 0; i--) {
				if (delayedDestroy[i].Value <= Time.time) {
					pendingDestroy.Add(delayedDestroy[i].Key);
					delayedDestroy.RemoveAt(i);
				}
			}
			while (pendingDestroy.Count > 0) {
				Object[] batch = pendingDestroy.ToArray();
				pendingDestroy.Clear();
				foreach (Object o in batch) {
					if (Object.IsAlive(o)) {
						DestroyNow(o);
					}
				}
			}
		}

		internal static void DestroyNow(Object obj)
		{
			GameObject go = obj as GameObject;
			if (go != null) {
				if (go.activeInHierarchy) {
					Deactivate(go);
				}
				DestroyTree(go);
				Transform parent = go.transformComponent.parentTransform;
				if (parent != null) {
					parent.children.Remove(go.transformComponent);
					go.transformComponent.parentTransform = null;
				}
				return;
			}
			Component c = obj as Component;
			if (c != null) {
				if (c is Transform) {
					Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
					return;
				}
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null) {
					CoroutineRunner.StopAll(mb);
					mb.invokes.Clear();
					if (mb.awoken && mb.enabledFlag && mb.owner.activeInHierarchy) {
						Messages.Call(mb, "OnDisable");
					}
					if (mb.awoken) {
						Messages.Call(mb, "OnDestroy");
					}
				}
				c.owner.components.Remove(c);
				c.destroyed = true;
				return;
			}
			obj.destroyed = true;
		}

		static void DestroyTree(GameObject go)
		{
			foreach (Component c in go.components.ToArray()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !mb.destroyed) {
					CoroutineRunner.StopAll(mb);
					mb.invokes.Clear();
					if (mb.awoken) {
						Messages.Call(mb, "OnDestroy");
					}
				}
			}
			foreach (Transform child in go.transformComponent.children.ToArray()) {
				DestroyTree(child.gameObject);
			}
			foreach (Component c in go.components) {
				c.destroyed = true;
			}
			go.destroyed = true;
			Scene.Unregister(go);
		}

		internal static void Reset()
		{
			behaviours.Clear();
			pendingStart.Clear();
			invokeOwners.Clear();
			pendingDestroy.Clear();
			delayedDestroy.Clear();
		}
	}
}
