// UnityEngine stand-in: Instantiate, a deep clone of an object tree whose references into the cloned tree point at the clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation, Transform parent)
		{
			if (!Object.IsAlive(original)) {
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject go = original as GameObject;
			Component comp = original as Component;
			if (comp != null) {
				go = comp.gameObject;
			}
			if (go == null) {
				Object copy = original.ShallowClone();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject clone = CloneTree(go, map);
			clone.objectName = go.name + "(Clone)";
			Transform t = clone.transformComponent;
			if (parent != null) {
				t.SetParent(parent, false);
			}
			if (position.HasValue) {
				t.position = position.Value;
			}
			if (rotation.HasValue) {
				t.rotation = rotation.Value;
			}
			foreach (KeyValuePair<Object, Object> pair in map) {
				Component src = pair.Key as Component;
				if (src != null && !(src is Transform)) {
					CopyFields(src, (Component)pair.Value, map);
				}
			}
			Attach(clone);
			if (clone.activeInHierarchy) {
				Lifecycle.Activate(clone);
			}
			return comp != null ? map[comp] : clone;
		}

		// A copy of a prefab that is itself a prefab (an asset in a bundle): never active, receives no messages.
		internal static GameObject CloneAsset(GameObject prefab)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject clone = CloneTree(prefab, map);
			clone.isAsset = true;
			Scene.Unregister(clone);
			foreach (KeyValuePair<Object, Object> pair in map) {
				Component src = pair.Key as Component;
				if (src != null && !(src is Transform)) {
					CopyFields(src, (Component)pair.Value, map);
				}
			}
			return clone;
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			GameObject dst = new GameObject(src.name);
			map[src] = dst;
			dst.layer = src.layer;
			dst.tag = src.tag;
			dst.activeFlag = src.activeFlag;
			dst.hideFlags = src.hideFlags;
			Transform st = src.transformComponent;
			Transform dt = dst.transformComponent;
			dt.localPositionValue = st.localPositionValue;
			dt.localRotationValue = st.localRotationValue;
			dt.localScaleValue = st.localScaleValue;
			map[st] = dt;
			foreach (Component c in src.components) {
				if (c is Transform || c.destroyed) {
					continue;
				}
				Component copy = Lifecycle.CreateComponent(dst, c.GetType());
				Behaviour b = c as Behaviour;
				if (b != null) {
					((Behaviour)copy).enabledFlag = b.enabledFlag;
				}
				dst.components.Add(copy);
				map[c] = copy;
			}
			foreach (Transform child in st.children) {
				GameObject childCopy = CloneTree(child.gameObject, map);
				childCopy.transformComponent.parentTransform = dt;
				dt.children.Add(childCopy.transformComponent);
			}
			return dst;
		}

		static void Attach(GameObject go)
		{
			foreach (Component c in go.components.ToArray()) {
				if (c is MonoBehaviour) {
					Lifecycle.RegisterOnly((MonoBehaviour)c);
				}
			}
			foreach (Transform child in go.transformComponent.children) {
				Attach(child.gameObject);
			}
		}

		static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
		{
			Type type = src.GetType();
			if (type.Assembly == typeof(Object).Assembly) {
				for (Type t = type; t != typeof(Component) && t != typeof(Behaviour) && t != null; t = t.BaseType) {
					foreach (FieldInfo f in t.GetFields(Flags)) {
						if (!f.IsStatic && !f.IsInitOnly) {
							f.SetValue(dst, Remap(f.GetValue(src), map, 0));
						}
					}
				}
				return;
			}
			foreach (FieldInfo f in SerializedFields.Of(type)) {
				f.SetValue(dst, Remap(f.GetValue(src), map, 0));
			}
		}

		static object Remap(object value, Dictionary<Object, Object> map, int depth)
		{
			if (value == null) {
				return null;
			}
			Object o = value as Object;
			if (o != null) {
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			Type t = value.GetType();
			if (t.IsPrimitive || t.IsEnum || value is string) {
				return value;
			}
			// Past eight levels of nesting, the original value is shared rather than copied;
			// Unity's serializer copies nested data down to ten levels.
			if (depth > 7) {
				return value;
			}
			Array array = value as Array;
			if (array != null) {
				Array copy = (Array)array.Clone();
				for (int i = 0; i < copy.Length; i++) {
					copy.SetValue(Remap(array.GetValue(i), map, depth + 1), i);
				}
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				IList list = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)value) {
					list.Add(Remap(item, map, depth + 1));
				}
				return list;
			}
			if (SerializedFields.IsSerializableClass(t)) {
				object copy = Activator.CreateInstance(t, true);
				foreach (FieldInfo f in SerializedFields.Of(t)) {
					f.SetValue(copy, Remap(f.GetValue(value), map, depth + 1));
				}
				return copy;
			}
			return value;
		}
	}
}
