// UnityEngine stand-in: Transform, the parent/child tree with local and world position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();
		internal Vector3 localPositionValue = new Vector3(0f, 0f, 0f);
		internal Quaternion localRotationValue = new Quaternion(0f, 0f, 0f, 1f);
		internal Vector3 localScaleValue = new Vector3(1f, 1f, 1f);

		protected Transform()
		{
		}

		public bool hasChanged { get; set; }

		public Vector3 localPosition
		{
			get { return localPositionValue; }
			set { localPositionValue = value; hasChanged = true; }
		}

		public Quaternion localRotation
		{
			get { return localRotationValue; }
			set { localRotationValue = value; hasChanged = true; }
		}

		public Vector3 localScale
		{
			get { return localScaleValue; }
			set { localScaleValue = value; hasChanged = true; }
		}

		public Vector3 localEulerAngles
		{
			get { return EngineMath.ToEuler(localRotationValue); }
			set { localRotation = EngineMath.Euler(value); }
		}

		public Vector3 position
		{
			get { return parentTransform == null ? localPositionValue : parentTransform.TransformPoint(localPositionValue); }
			set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentTransform == null ? localRotationValue : EngineMath.Mul(parentTransform.rotation, localRotationValue); }
			set { localRotation = parentTransform == null ? value : EngineMath.Mul(EngineMath.Inverse(parentTransform.rotation), value); }
		}

		public Vector3 eulerAngles
		{
			get { return EngineMath.ToEuler(rotation); }
			set { rotation = EngineMath.Euler(value); }
		}

		public Vector3 lossyScale
		{
			// This is a component-wise product of local scales up the chain, while Unity derives
			// it from the world matrix, so under rotated, non-uniformly scaled parents the two
			// differ.
			get { return parentTransform == null ? localScaleValue : EngineMath.Scale(parentTransform.lossyScale, localScaleValue); }
		}

		public Vector3 right
		{
			get { return EngineMath.Rotate(rotation, new Vector3(1f, 0f, 0f)); }
			set { rotation = FromToRotation(new Vector3(1f, 0f, 0f), value); }
		}

		public Vector3 up
		{
			get { return EngineMath.Rotate(rotation, new Vector3(0f, 1f, 0f)); }
			set { rotation = FromToRotation(new Vector3(0f, 1f, 0f), value); }
		}

		public Vector3 forward
		{
			get { return EngineMath.Rotate(rotation, new Vector3(0f, 0f, 1f)); }
			// The rotation is set through a shortest-arc turn from +Z, so the roll is not kept
			// upright, while Unity uses Quaternion.LookRotation, which keeps world up as the up
			// hint.
			set { rotation = FromToRotation(new Vector3(0f, 0f, 1f), value); }
		}

		static Quaternion FromToRotation(Vector3 from, Vector3 to)
		{
			Vector3 a = EngineMath.Normalize(from);
			Vector3 b = EngineMath.Normalize(to);
			float dot = EngineMath.Dot(a, b);
			Vector3 axis = new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
			if (EngineMath.Length(axis) < 1e-6f) {
				if (dot > 0f) {
					return EngineMath.Identity;
				}
				axis = Math.Abs(a.x) < 0.9f ? new Vector3(1f, 0f, 0f) : new Vector3(0f, 1f, 0f);
				axis = new Vector3(a.y * axis.z - a.z * axis.y, a.z * axis.x - a.x * axis.z, a.x * axis.y - a.y * axis.x);
			}
			float angle = (float)(Math.Acos(Math.Max(-1f, Math.Min(1f, dot))) * 180.0 / Math.PI);
			return EngineMath.AngleAxis(angle, axis);
		}

		// ---- hierarchy ----

		public Transform parent
		{
			get { return parentTransform; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform parent)
		{
			SetParent(parent, true);
		}

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			if (newParent == parentTransform) {
				return;
			}
			for (Transform t = newParent; t != null; t = t.parentTransform) {
				if (t == this) {
					Debug.LogError("Cannot make a transform the child of its own descendant.");
					return;
				}
			}
			GameObject go = gameObject;
			bool wasActive = go.activeInHierarchy;
			Vector3 worldPos = position;
			Quaternion worldRot = rotation;
			Vector3 worldScale = lossyScale;
			if (parentTransform != null) {
				parentTransform.children.Remove(this);
			}
			parentTransform = newParent;
			if (newParent != null) {
				newParent.children.Add(this);
			}
			if (worldPositionStays) {
				position = worldPos;
				rotation = worldRot;
				localScale = newParent == null ? worldScale : EngineMath.Divide(worldScale, newParent.lossyScale);
			}
			hasChanged = true;
			bool nowActive = go.activeInHierarchy;
			if (!wasActive && nowActive) {
				Lifecycle.Activate(go);
			} else if (wasActive && !nowActive) {
				Lifecycle.Deactivate(go);
			}
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.parentTransform != null) {
					t = t.parentTransform;
				}
				return t;
			}
		}

		public int childCount
		{
			get { return children.Count; }
		}

		public Transform GetChild(int index)
		{
			if (index < 0 || index >= children.Count) {
				throw new UnityException("Transform child out of bounds");
			}
			return children[index];
		}

		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/')) {
				Transform next = null;
				foreach (Transform child in t.children) {
					if (child.name == part) {
						next = child;
						break;
					}
				}
				if (next == null) {
					return null;
				}
				t = next;
			}
			return t;
		}

		public Transform FindChild(string name)
		{
			return Find(name);
		}

		public bool IsChildOf(Transform parent)
		{
			for (Transform t = this; t != null; t = t.parentTransform) {
				if (t == parent) {
					return true;
				}
			}
			return false;
		}

		public void DetachChildren()
		{
			foreach (Transform child in children.ToArray()) {
				child.SetParent(null, true);
			}
		}

		public int GetSiblingIndex()
		{
			// Every root gives 0 here, while in Unity a root's index is its place among the
			// scene's root objects.
			return parentTransform == null ? 0 : parentTransform.children.IndexOf(this);
		}

		public void SetSiblingIndex(int index)
		{
			// A root is left where it is here, while Unity reorders it among the scene's root
			// objects.
			if (parentTransform == null) {
				return;
			}
			List<Transform> list = parentTransform.children;
			list.Remove(this);
			list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
		}

		public void SetAsFirstSibling()
		{
			SetSiblingIndex(0);
		}

		public void SetAsLastSibling()
		{
			SetSiblingIndex(int.MaxValue);
		}

		public IEnumerator GetEnumerator()
		{
			return children.ToArray().GetEnumerator();
		}

		// ---- space conversions ----

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 local = EngineMath.Add(localPositionValue, EngineMath.Rotate(localRotationValue, EngineMath.Scale(localScaleValue, p)));
			return parentTransform == null ? local : parentTransform.TransformPoint(local);
		}

		public Vector3 TransformPoint(float x, float y, float z)
		{
			return TransformPoint(new Vector3(x, y, z));
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 inParent = parentTransform == null ? p : parentTransform.InverseTransformPoint(p);
			Vector3 rel = EngineMath.Sub(inParent, localPositionValue);
			return EngineMath.Divide(EngineMath.Rotate(EngineMath.Inverse(localRotationValue), rel), localScaleValue);
		}

		public Vector3 InverseTransformPoint(float x, float y, float z)
		{
			return InverseTransformPoint(new Vector3(x, y, z));
		}

		public Vector3 TransformDirection(Vector3 d)
		{
			return EngineMath.Rotate(rotation, d);
		}

		public Vector3 InverseTransformDirection(Vector3 d)
		{
			return EngineMath.Rotate(EngineMath.Inverse(rotation), d);
		}

		public Vector3 TransformVector(Vector3 v)
		{
			return EngineMath.Rotate(rotation, EngineMath.Scale(lossyScale, v));
		}

		public Vector3 InverseTransformVector(Vector3 v)
		{
			return EngineMath.Divide(EngineMath.Rotate(EngineMath.Inverse(rotation), v), lossyScale);
		}

		// ---- movement ----

		public void Translate(Vector3 translation)
		{
			Translate(translation, Space.Self);
		}

		public void Translate(Vector3 translation, Space relativeTo)
		{
			position = EngineMath.Add(position, relativeTo == Space.World ? translation : TransformDirection(translation));
		}

		public void Rotate(Vector3 eulerAngles)
		{
			Rotate(eulerAngles, Space.Self);
		}

		public void Rotate(Vector3 eulerAngles, Space relativeTo)
		{
			Quaternion q = EngineMath.Euler(eulerAngles);
			if (relativeTo == Space.Self) {
				localRotation = EngineMath.Mul(localRotationValue, q);
			} else {
				rotation = EngineMath.Mul(q, rotation);
			}
		}

		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);
		}

		public void Rotate(Vector3 axis, float angle)
		{
			Rotate(axis, angle, Space.Self);
		}

		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			Quaternion q = EngineMath.AngleAxis(angle, axis);
			if (relativeTo == Space.Self) {
				localRotation = EngineMath.Mul(localRotationValue, q);
			} else {
				rotation = EngineMath.Mul(q, rotation);
			}
		}

		public void LookAt(Vector3 worldPosition)
		{
			Vector3 dir = EngineMath.Sub(worldPosition, position);
			// This goes through the forward setter, so the roll differs from Unity's LookAt, which
			// turns the up axis toward world up.
			if (EngineMath.Length(dir) > 0f) {
				forward = dir;
			}
		}

		public void LookAt(Transform target)
		{
			LookAt(target.position);
		}
	}

	public enum Space
	{
		World = 0,
		Self = 1
	}
}
