/// <summary>
/// Penner easing equations: start value b, total change c, elapsed time t, duration d.
/// </summary>
public static class EasingUtils
{
	/// <summary>
	/// Without a duration, t is the fraction of the way (0 to 1).
	/// </summary>
	public static float Linear(float b, float c, float t, float d = 1f)
	{
		return c * t / d + b;
	}

	public static float EaseInQuad(float b, float c, float t, float d)
	{
		t /= d;
		return c * t * t + b;
	}

	public static float EaseOutQuad(float b, float c, float t, float d)
	{
		t /= d;
		return -c * t * (t - 2f) + b;
	}

	/// <summary>
	/// Overshoots the target by an amount set by s, then settles back onto it.
	/// </summary>
	public static float BackEaseOut(float t, float b, float c, float d, float s)
	{
		t = t / d - 1f;
		return c * (t * t * ((s + 1f) * t + s) + 1f) + b;
	}
}
