using System;
using System.IO;
using UnityEngine;

namespace GameStart
{
	/// <summary>
	/// `dotnet run --project start`: boots the game from its first scene against the game-server stand-in and says when
	/// the home realm is reached (exit 0), or stops after the time limit (exit 1). This is a returning player's launch:
	/// the stand-in holds the device's account with the realm an earlier launch made. With `--first-launch` the device
	/// is new: the game goes into the tutorial, and the start says when its first screen waits for the player's tap.
	/// </summary>
	public static class Program
	{
		private const float TIMEOUT_SECONDS = 120f;

		public static int Main(string[] args)
		{
			bool firstLaunch = Array.IndexOf(args, "--first-launch") >= 0;
			// A fresh device each run: its player prefs and player.info live in their own folder, removed at the end.
			string device = null;
			if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH"))) {
				device = Path.Combine(Path.GetTempPath(), "game-device-" + Guid.NewGuid().ToString("N"));
				Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", device);
			}
			try {
				return firstLaunch ? RunFirstLaunch() : Run();
			} finally {
				if (device != null && Directory.Exists(device)) {
					Directory.Delete(device, true);
				}
			}
		}

		private static int Run()
		{
			using (GameBoot boot = new GameBoot()) {
				boot.Report = line => Console.WriteLine("[start] " + line);
				boot.Start();
				Console.WriteLine("[start] game-server stand-in on " + boot.Server.HostAndPort);
				if (boot.RunToHomeRealm(TIMEOUT_SECONDS)) {
					Console.WriteLine("[start] home realm reached: tilemap_base_building, " + TileMap.Instance.ParentBuildings.childCount + " buildings on the tile map");
					return 0;
				}
				Console.WriteLine("[start] home realm not reached after " + TIMEOUT_SECONDS + " s");
				return 1;
			}
		}

		private static int RunFirstLaunch()
		{
			using (GameBoot boot = new GameBoot()) {
				boot.Report = line => Console.WriteLine("[start] " + line);
				boot.StartFirstLaunch();
				Console.WriteLine("[start] game-server stand-in on " + boot.Server.HostAndPort + ", first launch of this device");
				if (boot.RunToFactionPick(TIMEOUT_SECONDS)) {
					string stage = FUXManager.Exists() ? "tutorial section " + FUXManager.Instance.SectionIndex + ", " : "no tutorial, ";
					Console.WriteLine("[start] waiting for the player's tap: FactionSelect (" + stage + "pick Human, Dwarf or Tegu)");
					return 0;
				}
				Console.WriteLine("[start] faction pick not reached after " + TIMEOUT_SECONDS + " s");
				return 1;
			}
		}
	}
}
