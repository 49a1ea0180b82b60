// UnityEngine stand-in: Time, the frame clock kept by the frame loop (real time, or a fixed step when captureFramerate > 0).
namespace UnityEngine
{
	public static class Time
	{
		internal static float timeValue;
		internal static float unscaledTimeValue;
		internal static float deltaTimeValue;
		internal static float unscaledDeltaTimeValue;
		internal static float fixedTimeValue;
		internal static int frameCountValue;
		internal static bool inFixedStep;
		static float scale = 1f;

		public static float time
		{
			get { return inFixedStep ? fixedTimeValue : timeValue; }
		}

		public static float deltaTime
		{
			get { return inFixedStep ? fixedDeltaTime : deltaTimeValue; }
		}

		public static float unscaledTime
		{
			get { return unscaledTimeValue; }
		}

		public static float unscaledDeltaTime
		{
			get { return unscaledDeltaTimeValue; }
		}

		public static float smoothDeltaTime
		{
			// There is no smoothing here: this is the last frame's scaled deltaTime, where Unity
			// averages it over recent frames.
			get { return deltaTimeValue; }
		}

		public static float fixedTime
		{
			get { return fixedTimeValue; }
		}

		public static float fixedDeltaTime { get; set; } = 0.02f;

		public static float maximumDeltaTime { get; set; } = 1f / 3f;

		public static float timeSinceLevelLoad
		{
			get { return timeValue - EngineHost.levelLoadTime; }
		}

		public static float realtimeSinceStartup
		{
			get { return (float)EngineHost.clock.Elapsed.TotalSeconds; }
		}

		public static int frameCount
		{
			get { return frameCountValue; }
		}

		public static float timeScale
		{
			get { return scale; }
			set { scale = value < 0f ? 0f : value; }
		}

		public static int captureFramerate { get; set; }
	}
}
