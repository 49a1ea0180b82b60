// HTML engine stand-in: HtEngine keeps the default font face and the registered device; HtLogger is the logger base class the game's loggers derive from.
namespace HTMLEngine
{
	public static class HtEngine
	{
		public static string DefaultFontFace { get; set; }

		public static HTMLEngine.NGUI.NGUIDevice Device { get; private set; }

		public static void RegisterDevice(HTMLEngine.NGUI.NGUIDevice device)
		{
			Device = device;
		}
	}

	public abstract class HtLogger
	{
		public abstract void Log(HtLogLevel level, string message);
	}

	// Only named by the game's logger, which never looks at a level.
	public enum HtLogLevel { }
}
