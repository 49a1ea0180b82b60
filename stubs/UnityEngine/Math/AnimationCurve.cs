// UnityEngine stand-in: AnimationCurve, keys sorted by time, evaluated by Hermite interpolation of their tangents.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationCurve
	{
		private readonly List<Keyframe> m_Keys = new List<Keyframe>();

		public AnimationCurve(params Keyframe[] keys)
		{
			if (keys != null) {
				for (int i = 0; i < keys.Length; i++) {
					AddKey(keys[i]);
				}
			}
		}

		public AnimationCurve()
		{
		}

		public Keyframe[] keys
		{
			get { return m_Keys.ToArray(); }
			set
			{
				m_Keys.Clear();
				if (value != null) {
					for (int i = 0; i < value.Length; i++) {
						AddKey(value[i]);
					}
				}
			}
		}

		public int length { get { return m_Keys.Count; } }

		// Inserts the key in time order; a key at a time already taken is refused (-1), as in Unity.
		public int AddKey(Keyframe key)
		{
			int i = 0;
			while (i < m_Keys.Count && m_Keys[i].time < key.time) {
				i++;
			}
			if (i < m_Keys.Count && m_Keys[i].time == key.time) {
				return -1;
			}
			m_Keys.Insert(i, key);
			return i;
		}

		public int AddKey(float time, float value)
		{
			return AddKey(new Keyframe(time, value));
		}

		// Before the first key and after the last the curve holds the end value (clamp wrap mode).
		public float Evaluate(float time)
		{
			int n = m_Keys.Count;
			if (n == 0) {
				return 0f;
			}
			if (n == 1 || time <= m_Keys[0].time) {
				return m_Keys[0].value;
			}
			if (time >= m_Keys[n - 1].time) {
				return m_Keys[n - 1].value;
			}
			int i = 1;
			while (m_Keys[i].time < time) {
				i++;
			}
			Keyframe k0 = m_Keys[i - 1];
			Keyframe k1 = m_Keys[i];
			float dt = k1.time - k0.time;
			float t = (time - k0.time) / dt;
			float t2 = t * t;
			float t3 = t2 * t;
			float h00 = 2f * t3 - 3f * t2 + 1f;
			float h10 = t3 - 2f * t2 + t;
			float h01 = -2f * t3 + 3f * t2;
			float h11 = t3 - t2;
			return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
		}
	}
}
