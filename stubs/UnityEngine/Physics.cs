// UnityEngine stand-in: colliders with bounds, Rigidbody, LayerMask and Physics queries (Raycast, RaycastAll, OverlapSphere); no simulation beyond trigger overlaps.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct RaycastHit
	{
		internal Collider hitCollider;

		public Collider collider
		{
			get { return hitCollider; }
		}

		public Vector3 point { get; set; }

		public Vector3 normal { get; set; }

		public float distance { get; set; }

		public Transform transform
		{
			get { return hitCollider != null ? hitCollider.transform : null; }
		}

		public Rigidbody rigidbody
		{
			get { return hitCollider != null ? hitCollider.attachedRigidbody : null; }
		}
	}

	public struct LayerMask
	{
		static readonly string[] names = new string[32];
		int mask;

		static LayerMask()
		{
			names[0] = "Default";
			names[1] = "TransparentFX";
			names[2] = "Ignore Raycast";
			names[4] = "Water";
			names[5] = "UI";
		}

		public int value
		{
			get { return mask; }
			set { mask = value; }
		}

		public static implicit operator int(LayerMask mask)
		{
			return mask.mask;
		}

		public static implicit operator LayerMask(int intVal)
		{
			LayerMask m;
			m.mask = intVal;
			return m;
		}

		// The project's own layers are not known here: a new name takes the next free user layer (8..31).
		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName)) {
				return -1;
			}
			lock (names) {
				for (int i = 0; i < 32; i++) {
					if (names[i] == layerName) {
						return i;
					}
				}
				// An unknown name takes the first unnamed slot from 8 up, is kept for later calls
				// and is returned, so GetMask also sets a bit for it. Unity instead returns -1 for
				// any name not defined in the project, and its GetMask skips such names.
				for (int i = 8; i < 32; i++) {
					if (names[i] == null) {
						names[i] = layerName;
						return i;
					}
				}
			}
			return -1;
		}

		public static string LayerToName(int layer)
		{
			return layer >= 0 && layer < 32 ? names[layer] ?? "" : "";
		}

		public static int GetMask(params string[] layerNames)
		{
			int m = 0;
			foreach (string n in layerNames) {
				int layer = NameToLayer(n);
				if (layer >= 0) {
					m |= 1 << layer;
				}
			}
			return m;
		}
	}

	public class Rigidbody : Component
	{
		public bool isKinematic { get; set; }

		public bool useGravity { get; set; } = true;

		public float mass { get; set; } = 1f;

		public float drag { get; set; }

		public Vector3 velocity { get; set; }

		public Vector3 angularVelocity { get; set; }

		public bool detectCollisions { get; set; } = true;
	}

	public class Collider : Component
	{
		bool enabledFlag = true;

		public bool enabled
		{
			get { return enabledFlag; }
			set { enabledFlag = value; }
		}

		public bool isTrigger { get; set; }

		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parentTransform) {
					Rigidbody rb = t.gameObject.GetComponent<Rigidbody>();
					if (rb != null) {
						return rb;
					}
				}
				return null;
			}
		}

		// World-space axis-aligned bounds.
		public Bounds bounds
		{
			get
			{
				Vector3 min, max;
				WorldBox(out min, out max);
				Bounds b = new Bounds(new Vector3((min.x + max.x) * 0.5f, (min.y + max.y) * 0.5f, (min.z + max.z) * 0.5f), new Vector3(0f, 0f, 0f));
				b.SetMinMax(min, max);
				return b;
			}
		}

		internal virtual void WorldBox(out Vector3 min, out Vector3 max)
		{
			Vector3 p = transform.position;
			min = p;
			max = p;
		}

		// A local box (center, size) turned into a world axis-aligned box.
		internal void BoxToWorld(Vector3 center, Vector3 size, out Vector3 min, out Vector3 max)
		{
			Transform t = transform;
			Vector3 c = t.TransformPoint(center);
			Vector3 scale = t.lossyScale;
			Vector3 e = new Vector3(Math.Abs(size.x * scale.x) * 0.5f, Math.Abs(size.y * scale.y) * 0.5f, Math.Abs(size.z * scale.z) * 0.5f);
			Quaternion q = t.rotation;
			Vector3 ax = EngineMath.Rotate(q, new Vector3(1f, 0f, 0f));
			Vector3 ay = EngineMath.Rotate(q, new Vector3(0f, 1f, 0f));
			Vector3 az = EngineMath.Rotate(q, new Vector3(0f, 0f, 1f));
			Vector3 w = new Vector3(
				Math.Abs(ax.x) * e.x + Math.Abs(ay.x) * e.y + Math.Abs(az.x) * e.z,
				Math.Abs(ax.y) * e.x + Math.Abs(ay.y) * e.y + Math.Abs(az.y) * e.z,
				Math.Abs(ax.z) * e.x + Math.Abs(ay.z) * e.y + Math.Abs(az.z) * e.z);
			min = EngineMath.Sub(c, w);
			max = EngineMath.Add(c, w);
		}

		internal virtual bool IsSphere(out Vector3 center, out float radius)
		{
			center = transform.position;
			radius = 0f;
			return false;
		}

		public Vector3 ClosestPointOnBounds(Vector3 position)
		{
			Vector3 min, max;
			WorldBox(out min, out max);
			return new Vector3(Math.Max(min.x, Math.Min(max.x, position.x)), Math.Max(min.y, Math.Min(max.y, position.y)), Math.Max(min.z, Math.Min(max.z, position.z)));
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			return PhysicsWorld.RayHit(this, ray.origin, ray.direction, maxDistance, out hitInfo);
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }

		public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);

		internal override void WorldBox(out Vector3 min, out Vector3 max)
		{
			BoxToWorld(center, size, out min, out max);
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }

		public float radius { get; set; } = 0.5f;

		internal override bool IsSphere(out Vector3 worldCenter, out float worldRadius)
		{
			Vector3 s = transform.lossyScale;
			worldCenter = transform.TransformPoint(center);
			worldRadius = Math.Abs(radius) * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
			return true;
		}

		internal override void WorldBox(out Vector3 min, out Vector3 max)
		{
			Vector3 c;
			float r;
			IsSphere(out c, out r);
			min = new Vector3(c.x - r, c.y - r, c.z - r);
			max = new Vector3(c.x + r, c.y + r, c.z + r);
		}
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }

		public bool convex { get; set; }

		internal override void WorldBox(out Vector3 min, out Vector3 max)
		{
			if (sharedMesh == null) {
				base.WorldBox(out min, out max);
				return;
			}
			Bounds b = sharedMesh.bounds;
			BoxToWorld(b.center, b.size, out min, out max);
		}
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);
		public const int AllLayers = -1;
		public const int IgnoreRaycastLayer = 1 << 2;

		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

		public static bool queriesHitTriggers { get; set; } = true;

		public static RaycastHit[] RaycastAll(Ray ray)
		{
			return RaycastAll(ray.origin, ray.direction, float.PositiveInfinity, DefaultRaycastLayers);
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance)
		{
			return RaycastAll(ray.origin, ray.direction, maxDistance, DefaultRaycastLayers);
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
		{
			return RaycastAll(ray.origin, ray.direction, maxDistance, layerMask);
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
		{
			return PhysicsWorld.RaycastAll(origin, direction, maxDistance, layerMask).ToArray();
		}

		public static bool Raycast(Ray ray)
		{
			RaycastHit hit;
			return Raycast(ray.origin, ray.direction, out hit, float.PositiveInfinity, DefaultRaycastLayers);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, DefaultRaycastLayers);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
		}

		public static bool Raycast(Ray ray, float maxDistance, int layerMask)
		{
			RaycastHit hit;
			return Raycast(ray.origin, ray.direction, out hit, maxDistance, layerMask);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
		{
			RaycastHit hit;
			return Raycast(origin, direction, out hit, maxDistance, layerMask);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			List<RaycastHit> hits = PhysicsWorld.RaycastAll(origin, direction, maxDistance, layerMask);
			hitInfo = new RaycastHit();
			if (hits.Count == 0) {
				return false;
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			hitInfo = hits[0];
			return true;
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius)
		{
			return OverlapSphere(position, radius, AllLayers);
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
		{
			return PhysicsWorld.OverlapSphere(position, radius, layerMask);
		}
	}
}
