// UnityEngine stand-in: Random, a seedable xorshift128 generator (Range: ints exclude max, floats include it).
using System;

namespace UnityEngine
{
	public static class Random
	{
		private static readonly object sync = new object();
		private static uint s0, s1, s2, s3;
		private static int currentSeed;

		static Random()
		{
			InitState(Environment.TickCount);
		}

		public static int seed
		{
			get { return currentSeed; }
			set { InitState(value); }
		}

		public static void InitState(int seed)
		{
			lock (sync) {
				currentSeed = seed;
				s0 = (uint)seed;
				s1 = s0 * 1812433253u + 1u;
				s2 = s1 * 1812433253u + 1u;
				s3 = s2 * 1812433253u + 1u;
			}
		}

		private static uint Next()
		{
			lock (sync) {
				uint t = s0 ^ (s0 << 11);
				s0 = s1;
				s1 = s2;
				s2 = s3;
				s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
				return s3;
			}
		}

		// A float in [0, 1], both ends included.
		public static float value
		{
			get { return (Next() & 0x7FFFFFu) / 8388607f; }
		}

		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		public static int Range(int min, int max)
		{
			if (min == max) {
				return min;
			}
			if (min < max) {
				return (int)(min + (long)(Next() % (ulong)((long)max - min)));
			}
			return (int)(min - (long)(Next() % (ulong)((long)min - max)));
		}
	}
}
