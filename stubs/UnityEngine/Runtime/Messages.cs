// UnityEngine stand-in: finds and calls script messages (Awake, Update, SendMessage targets...) by reflection, public or private, in base classes too.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> cache = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();

		// The methods of that name from the most derived class that declares one (0 or 1 parameter).
		internal static MethodInfo[] Find(Type type, string name)
		{
			Dictionary<string, MethodInfo[]> byName;
			if (!cache.TryGetValue(type, out byName)) {
				byName = new Dictionary<string, MethodInfo[]>();
				cache[type] = byName;
			}
			MethodInfo[] found;
			if (byName.TryGetValue(name, out found)) {
				return found;
			}
			found = new MethodInfo[0];
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType) {
				List<MethodInfo> list = new List<MethodInfo>();
				foreach (MethodInfo m in t.GetMethods(Flags)) {
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1) {
						list.Add(m);
					}
				}
				if (list.Count > 0) {
					list.Sort((a, b) => a.GetParameters().Length.CompareTo(b.GetParameters().Length));
					found = list.ToArray();
					break;
				}
			}
			byName[name] = found;
			return found;
		}

		internal static bool Has(Component c, string name)
		{
			return Find(c.GetType(), name).Length > 0;
		}

		static MethodInfo Pick(MethodInfo[] methods, object value)
		{
			if (methods.Length == 0) {
				return null;
			}
			if (value != null) {
				foreach (MethodInfo m in methods) {
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 1 && ps[0].ParameterType.IsInstanceOfType(value)) {
						return m;
					}
				}
			}
			return methods[0];
		}

		static object Invoke(Component target, MethodInfo m, object value)
		{
			ParameterInfo[] ps = m.GetParameters();
			object[] args = null;
			if (ps.Length == 1) {
				object arg = value;
				if (arg == null && ps[0].ParameterType.IsValueType) {
					arg = Activator.CreateInstance(ps[0].ParameterType);
				}
				args = new object[] { arg };
			}
			try {
				return m.Invoke(target, args);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException ?? e, target);
			} catch (Exception e) {
				Debug.LogException(e, target);
			}
			return null;
		}

		// Calls a message on one script; a returned IEnumerator runs as a coroutine (Start, OnLevelWasLoaded...).
		internal static bool Call(MonoBehaviour target, string name, object value = null)
		{
			MethodInfo m = Pick(Find(target.GetType(), name), value);
			if (m == null) {
				return false;
			}
			// Any message whose method returns an IEnumerator is started as a coroutine here,
			// Update included. Unity runs only some messages, such as Start, as coroutines, and
			// refuses Update.
			object result = Invoke(target, m, value);
			IEnumerator routine = result as IEnumerator;
			if (routine != null && !target.destroyed) {
				target.StartCoroutine(routine);
			}
			return true;
		}

		internal static bool SendToObject(GameObject go, string name, object value)
		{
			bool received = false;
			foreach (Component c in go.components.ToArray()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.destroyed) {
					continue;
				}
				received |= Call(mb, name, value);
			}
			return received;
		}

		internal static IEnumerator CallForEnumerator(MonoBehaviour target, string name, object value)
		{
			MethodInfo m = Pick(Find(target.GetType(), name), value);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType)) {
				Debug.LogError("Coroutine '" + name + "' couldn't be started!");
				return null;
			}
			return Invoke(target, m, value) as IEnumerator;
		}
	}
}
