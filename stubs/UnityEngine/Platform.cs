// UnityEngine stand-in: Screen, SystemInfo, SleepTimeout and Caching describe a desktop machine; nothing is shown.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public enum DeviceType
	{
		Unknown = 0,
		Handheld = 1,
		Console = 2,
		Desktop = 3
	}

	public enum ScreenOrientation
	{
		Unknown = 0,
		Portrait = 1,
		PortraitUpsideDown = 2,
		LandscapeLeft = 3,
		LandscapeRight = 4,
		AutoRotation = 5
	}

	public static class Screen
	{
		public static int width { get; internal set; } = 1024;

		public static int height { get; internal set; } = 768;

		public static float dpi
		{
			// Always 96 in this stub, whereas Unity reports the display's real DPI, or 0 when it
			// is unknown.
			get { return 96f; }
		}

		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;

		public static bool fullScreen { get; set; }

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class SystemInfo
	{
		static string uniqueId;

		// A stable id for this machine and user, as Unity derives it on desktop.
		public static string deviceUniqueIdentifier
		{
			get
			{
				if (uniqueId == null) {
					byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
					uniqueId = Convert.ToHexString(hash).ToLowerInvariant();
				}
				return uniqueId;
			}
		}

		public static string deviceModel
		{
			get { return "PC"; }
		}

		public static string deviceName
		{
			get { return Environment.MachineName; }
		}

		public static DeviceType deviceType
		{
			get { return DeviceType.Desktop; }
		}

		public static string operatingSystem
		{
			get { return Environment.OSVersion.ToString(); }
		}

		public static int systemMemorySize
		{
			get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
		}

		public static int processorCount
		{
			get { return Environment.ProcessorCount; }
		}

		public static int graphicsMemorySize
		{
			// A fixed 1024 here; Unity reports the graphics card's memory in megabytes.
			get { return 1024; }
		}
	}

	public static class Caching
	{
		static long occupied;

		public static bool enabled
		{
			get { return true; }
		}

		public static bool ready
		{
			get { return true; }
		}

		public static long spaceOccupied
		{
			get { return occupied; }
		}

		public static long maximumAvailableDiskSpace { get; set; } = long.MaxValue;

		public static bool CleanCache()
		{
			occupied = 0;
			return true;
		}

		public static bool IsVersionCached(string url, int version)
		{
			// Always false in this stub, while Unity checks its cache for this URL and version.
			return false;
		}
	}
}
