// UnityEngine stand-in: which script fields Unity's serializer keeps, and the values it leaves in them ("" strings, empty arrays and lists, new [Serializable] objects).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class SerializedFields
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();

		static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) {
				return false;
			}
			if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) {
				return false;
			}
			return !typeof(Delegate).IsAssignableFrom(f.FieldType);
		}

		// The serialized fields of a game type (not of the engine's own classes).
		internal static FieldInfo[] Of(Type type)
		{
			FieldInfo[] fields;
			if (cache.TryGetValue(type, out fields)) {
				return fields;
			}
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object) && t.Assembly != typeof(Object).Assembly; t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(Flags)) {
					if (IsSerialized(f)) {
						list.Add(f);
					}
				}
			}
			fields = list.ToArray();
			cache[type] = fields;
			return fields;
		}

		internal static bool IsSerializableClass(Type t)
		{
			return t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && t != typeof(string)
				&& t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericType && !t.IsArray
				&& t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
		}

		internal static void ApplyDefaults(object target)
		{
			ApplyDefaults(target, 0);
		}

		static void ApplyDefaults(object target, int depth)
		{
			// Recursion stops past depth 7 here, and DefaultFor makes no new object at depth 7.
			// That is shallower than the nesting limit of 10 in Unity's serializer.
			if (depth > 7) {
				return;
			}
			foreach (FieldInfo f in Of(target.GetType())) {
				object value = f.GetValue(target);
				Type ft = f.FieldType;
				if (value == null) {
					value = DefaultFor(ft, depth);
					if (value != null) {
						f.SetValue(target, value);
					}
				}
				// Only classes are walked into, so string fields of a [Serializable] struct stay
				// null here, where Unity gives them "".
				if (value != null && IsSerializableClass(value.GetType())) {
					ApplyDefaults(value, depth + 1);
				}
			}
		}

		static object DefaultFor(Type ft, int depth)
		{
			if (ft == typeof(string)) {
				return "";
			}
			if (ft.IsArray && ft.GetArrayRank() == 1) {
				return Array.CreateInstance(ft.GetElementType(), 0);
			}
			if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) {
				return Activator.CreateInstance(ft);
			}
			if (IsSerializableClass(ft) && depth < 7) {
				try {
					return Activator.CreateInstance(ft, true);
				} catch (Exception) {
					return null;
				}
			}
			return null;
		}
	}
}
