// GoKit stand-in: GoEasing, the easing functions behind GoEaseType (progress 0..1 in, eased progress out).
using System;

internal static class GoEasing
{
	internal static float Ease(GoEaseType type, float t)
	{
		switch (type) {
		case GoEaseType.SineInOut:
			return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
		case GoEaseType.QuadOut:
			return -t * (t - 2f);
		case GoEaseType.QuadInOut:
			return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
		case GoEaseType.CircInOut:
			t *= 2f;
			if (t < 1f) {
				return -0.5f * ((float)Math.Sqrt(1f - t * t) - 1f);
			}
			t -= 2f;
			return 0.5f * ((float)Math.Sqrt(1f - t * t) + 1f);
		case GoEaseType.BounceOut:
			if (t < 1f / 2.75f) {
				return 7.5625f * t * t;
			}
			if (t < 2f / 2.75f) {
				t -= 1.5f / 2.75f;
				return 7.5625f * t * t + 0.75f;
			}
			if (t < 2.5f / 2.75f) {
				t -= 2.25f / 2.75f;
				return 7.5625f * t * t + 0.9375f;
			}
			t -= 2.625f / 2.75f;
			return 7.5625f * t * t + 0.984375f;
		default:
			// Unlisted ease types fall back to linear here; GoKit gives each its own curve.
			return t;
		}
	}
}
