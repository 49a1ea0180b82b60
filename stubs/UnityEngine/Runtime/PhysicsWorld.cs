// UnityEngine stand-in: the plain physics behind Physics queries and trigger messages (OnTriggerEnter/Stay/Exit from collider overlaps each fixed step).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class PhysicsWorld
	{
		static Dictionary<long, KeyValuePair<Collider, Collider>> touching = new Dictionary<long, KeyValuePair<Collider, Collider>>();

		internal static List<Collider> LiveColliders(int layerMask)
		{
			List<Collider> list = new List<Collider>();
			foreach (GameObject go in Scene.AllObjects()) {
				if ((layerMask & (1 << go.layer)) == 0 || !go.activeInHierarchy) {
					continue;
				}
				foreach (Component c in go.components) {
					Collider col = c as Collider;
					if (col != null && col.enabled && !col.destroyed) {
						list.Add(col);
					}
				}
			}
			return list;
		}

		internal static bool RayHit(Collider col, Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit)
		{
			hit = new RaycastHit();
			Vector3 dir = EngineMath.Normalize(direction);
			Vector3 center;
			float radius;
			float distance;
			Vector3 normal;
			if (col.IsSphere(out center, out radius)) {
				Vector3 oc = EngineMath.Sub(origin, center);
				float b = EngineMath.Dot(oc, dir);
				float c = EngineMath.Dot(oc, oc) - radius * radius;
				float disc = b * b - c;
				if (disc < 0f) {
					return false;
				}
				float sq = (float)Math.Sqrt(disc);
				distance = -b - sq;
				if (distance < 0f) {
					// A ray that starts inside a sphere hits it here at distance 0, and the box
					// test below does the same for an origin inside a box. Unity's raycasts do not
					// detect a collider that contains the ray's origin.
					distance = c <= 0f ? 0f : -b + sq;
				}
				if (distance < 0f) {
					return false;
				}
				normal = EngineMath.Normalize(EngineMath.Sub(EngineMath.Add(origin, EngineMath.Mul(dir, distance)), center));
			} else {
				Vector3 min, max;
				col.WorldBox(out min, out max);
				if (!Slab(origin, dir, min, max, out distance, out normal)) {
					return false;
				}
			}
			if (distance > maxDistance) {
				return false;
			}
			hit.hitCollider = col;
			hit.distance = distance;
			hit.point = EngineMath.Add(origin, EngineMath.Mul(dir, distance));
			hit.normal = normal;
			return true;
		}

		static bool Slab(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float distance, out Vector3 normal)
		{
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			int axisHit = 0;
			float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, mins = { min.x, min.y, min.z }, maxs = { max.x, max.y, max.z };
			for (int i = 0; i < 3; i++) {
				if (Math.Abs(ds[i]) < 1e-9f) {
					if (os[i] < mins[i] || os[i] > maxs[i]) {
						distance = 0f;
						normal = new Vector3(0f, 0f, 0f);
						return false;
					}
					continue;
				}
				float t1 = (mins[i] - os[i]) / ds[i];
				float t2 = (maxs[i] - os[i]) / ds[i];
				if (t1 > t2) {
					float tmp = t1;
					t1 = t2;
					t2 = tmp;
				}
				if (t1 > tmin) {
					tmin = t1;
					axisHit = i;
				}
				tmax = Math.Min(tmax, t2);
			}
			distance = Math.Max(0f, tmin);
			float[] n = new float[3];
			n[axisHit] = ds[axisHit] > 0 ? -1f : 1f;
			normal = new Vector3(n[0], n[1], n[2]);
			return tmax >= Math.Max(0f, tmin);
		}

		internal static List<RaycastHit> RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Collider col in LiveColliders(layerMask)) {
				if (col.isTrigger && !Physics.queriesHitTriggers) {
					continue;
				}
				RaycastHit hit;
				if (RayHit(col, origin, direction, maxDistance, out hit)) {
					hits.Add(hit);
				}
			}
			return hits;
		}

		static float SqrDistanceToBox(Vector3 p, Vector3 min, Vector3 max)
		{
			float dx = Math.Max(0f, Math.Max(min.x - p.x, p.x - max.x));
			float dy = Math.Max(0f, Math.Max(min.y - p.y, p.y - max.y));
			float dz = Math.Max(0f, Math.Max(min.z - p.z, p.z - max.z));
			return dx * dx + dy * dy + dz * dz;
		}

		static bool SphereTouches(Collider col, Vector3 center, float radius)
		{
			Vector3 c;
			float r;
			if (col.IsSphere(out c, out r)) {
				Vector3 d = EngineMath.Sub(c, center);
				return EngineMath.Dot(d, d) <= (r + radius) * (r + radius);
			}
			Vector3 min, max;
			col.WorldBox(out min, out max);
			return SqrDistanceToBox(center, min, max) <= radius * radius;
		}

		internal static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
		{
			List<Collider> found = new List<Collider>();
			// Trigger colliders are returned here even when Physics.queriesHitTriggers is false.
			// In Unity, an OverlapSphere call with default settings leaves triggers out in that
			// case.
			foreach (Collider col in LiveColliders(layerMask)) {
				if (SphereTouches(col, position, radius)) {
					found.Add(col);
				}
			}
			return found.ToArray();
		}

		static bool Overlap(Collider a, Collider b)
		{
			Vector3 c;
			float r;
			if (a.IsSphere(out c, out r)) {
				return SphereTouches(b, c, r);
			}
			if (b.IsSphere(out c, out r)) {
				return SphereTouches(a, c, r);
			}
			Vector3 amin, amax, bmin, bmax;
			a.WorldBox(out amin, out amax);
			b.WorldBox(out bmin, out bmax);
			return amin.x <= bmax.x && amax.x >= bmin.x && amin.y <= bmax.y && amax.y >= bmin.y && amin.z <= bmax.z && amax.z >= bmin.z;
		}

		static void Send(Collider target, string message, Collider other)
		{
			if (Object.IsAlive(target) && Object.IsAlive(target.gameObject)) {
				Messages.SendToObject(target.gameObject, message, other);
			}
		}

		// One fixed step: trigger pairs (one side a trigger, one side with a Rigidbody) that start, go on or stop overlapping.
		internal static void FixedStep()
		{
			// A step here only sends trigger messages. Rigidbodies are not moved, and
			// OnCollisionEnter/Stay/Exit are never sent, unlike Unity, which simulates bodies and
			// solid contacts in each fixed step.
			List<Collider> all = LiveColliders(Physics.AllLayers);
			Dictionary<long, KeyValuePair<Collider, Collider>> now = new Dictionary<long, KeyValuePair<Collider, Collider>>();
			Rigidbody[] bodies = new Rigidbody[all.Count];
			for (int i = 0; i < all.Count; i++) {
				bodies[i] = all[i].attachedRigidbody;
			}
			for (int i = 0; i < all.Count; i++) {
				for (int j = i + 1; j < all.Count; j++) {
					Collider a = all[i], b = all[j];
					if (!a.isTrigger && !b.isTrigger) {
						continue;
					}
					if ((bodies[i] == null && bodies[j] == null) || (bodies[i] != null && bodies[i] == bodies[j])) {
						continue;
					}
					if (Overlap(a, b)) {
						long key = a.instanceId < b.instanceId ? ((long)a.instanceId << 32) | (uint)b.instanceId : ((long)b.instanceId << 32) | (uint)a.instanceId;
						now[key] = new KeyValuePair<Collider, Collider>(a, b);
					}
				}
			}
			Dictionary<long, KeyValuePair<Collider, Collider>> before = touching;
			touching = now;
			foreach (KeyValuePair<long, KeyValuePair<Collider, Collider>> pair in now) {
				string message = before.ContainsKey(pair.Key) ? "OnTriggerStay" : "OnTriggerEnter";
				Send(pair.Value.Key, message, pair.Value.Value);
				Send(pair.Value.Value, message, pair.Value.Key);
			}
			HashSet<Collider> live = new HashSet<Collider>(all);
			foreach (KeyValuePair<long, KeyValuePair<Collider, Collider>> pair in before) {
				if (now.ContainsKey(pair.Key)) {
					continue;
				}
				Collider a = pair.Value.Key, b = pair.Value.Value;
				if (live.Contains(a) && live.Contains(b)) {
					Send(a, "OnTriggerExit", b);
					Send(b, "OnTriggerExit", a);
				}
			}
		}

		internal static void Reset()
		{
			touching = new Dictionary<long, KeyValuePair<Collider, Collider>>();
		}
	}
}
