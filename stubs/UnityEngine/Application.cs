// UnityEngine stand-in: Application, the paths, platform and level loading of the standalone player that runs the game.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaCarrierDataNetwork = 1,
		ReachableViaLocalAreaNetwork = 2
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		static string dataPathValue;
		static string persistentPathValue;

		public static event LogCallback logMessageReceived;

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			LogCallback handler = logMessageReceived;
			if (handler == null) {
				return;
			}
			try {
				handler(condition, stackTrace, type);
			} catch (Exception e) {
				Console.WriteLine("logMessageReceived handler failed: " + e);
			}
		}

		public static bool isEditor
		{
			get { return false; }
		}

		public static bool isPlaying
		{
			get { return true; }
		}

		public static bool isMobilePlatform
		{
			get { return false; }
		}

		/// <summary>
		/// Fixed at LinuxPlayer in this stub, while Unity reports the platform the game actually
		/// runs on.
		/// </summary>
		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.LinuxPlayer; }
		}

		/// <summary>
		/// Always local-network reachable here, while Unity reports the current network state.
		/// </summary>
		public static NetworkReachability internetReachability
		{
			get { return NetworkReachability.ReachableViaLocalAreaNetwork; }
		}

		public static int targetFrameRate { get; set; } = -1;

		public static bool runInBackground { get; set; }

		// The game's src folder: GAME_DATA_PATH, else the folder holding src/Game.csproj above the program.
		public static string dataPath
		{
			get
			{
				if (dataPathValue == null) {
					dataPathValue = FindDataPath();
				}
				return dataPathValue;
			}
		}

		static string FindDataPath()
		{
			string env = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
			if (!string.IsNullOrEmpty(env)) {
				return env.Replace('\\', '/').TrimEnd('/');
			}
			for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent) {
				string src = Path.Combine(dir.FullName, "src");
				if (File.Exists(Path.Combine(src, "Game.csproj"))) {
					return src.Replace('\\', '/');
				}
				if (File.Exists(Path.Combine(dir.FullName, "Game.csproj"))) {
					return dir.FullName.Replace('\\', '/');
				}
			}
			return AppContext.BaseDirectory.Replace('\\', '/').TrimEnd('/');
		}

		// GAME_PERSISTENT_DATA_PATH, else a folder under the temp folder.
		public static string persistentDataPath
		{
			get
			{
				if (persistentPathValue == null) {
					string env = Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH");
					string path = !string.IsNullOrEmpty(env) ? env : Path.Combine(Path.GetTempPath(), "game-persistent-data");
					Directory.CreateDirectory(path);
					persistentPathValue = path.Replace('\\', '/').TrimEnd('/');
				}
				return persistentPathValue;
			}
		}

		public static string streamingAssetsPath
		{
			get { return dataPath + "/StreamingAssets"; }
		}

		public static string temporaryCachePath
		{
			get { return Path.GetTempPath().Replace('\\', '/').TrimEnd('/'); }
		}

		public static string loadedLevelName
		{
			get { return Scene.loadedLevelName; }
		}

		public static int loadedLevel
		{
			get { return Scene.loadedLevel; }
		}

		public static int levelCount
		{
			get { return Scene.builders.Count; }
		}

		/// <summary>
		/// Always false in this stub, even during LoadLevelAsync, while Unity reports true while a
		/// level load is in progress.
		/// </summary>
		public static bool isLoadingLevel
		{
			get { return false; }
		}

		public static void LoadLevel(string name)
		{
			Scene.RequestLoad(name);
		}

		public static void LoadLevel(int index)
		{
			Scene.RequestLoad(Scene.NameOf(index) ?? index.ToString());
		}

		public static AsyncOperation LoadLevelAsync(string levelName)
		{
			return Scene.RequestLoadAsync(levelName);
		}

		public static AsyncOperation LoadLevelAsync(int index)
		{
			return Scene.RequestLoadAsync(Scene.NameOf(index) ?? index.ToString());
		}

		/// <summary>
		/// Only logs the URL in this stub, while Unity opens it with the system's default handler.
		/// </summary>
		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL: " + url);
		}

		internal static bool quitRequested;

		public static void Quit()
		{
			if (quitRequested) {
				return;
			}
			quitRequested = true;
			Lifecycle.Broadcast("OnApplicationQuit", null);
		}
	}
}
