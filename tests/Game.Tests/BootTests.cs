using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using GameStart;
using UnityEngine;
using Xunit;

// The engine's world is one per process: tests that drive it must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The whole boot: SplashScreenController's three load phases against the game-server stand-in, the scene switch and
// GameManager entering tilemap_base_building with the player's realm on the tile map.
public class BootTests
{
	[Fact]
	public void BootFromSplashReachesHomeRealmWithItsBuildingsOnTheTileMap()
	{
		EngineHost.Reset();
		PlayerPrefs.DeleteAll();
		File.Delete(DataPaths.PLAYER_IDENTITY_FILE_PATH);
		// The splash's timed waits pass in frames.
		Time.captureFramerate = 30;
		using (GameBoot boot = new GameBoot()) {
			List<string> log = new List<string>();
			boot.Report = log.Add;
			boot.Start();

			Assert.True(boot.RunToHomeRealm(90f), string.Join("\n", log));

			string realmId = PlayerDataManager.Instance.GetActiveRealm().id;
			JsonArray stored = boot.Server.State.GetRealm(realmId)["buildings"].AsArray();
			Building[] onMap = TileMap.Instance.ParentBuildings.GetComponentsInChildren<Building>();
			Assert.Equal(stored.Count, onMap.Length);
			foreach (JsonNode building in stored) {
				Assert.Contains(onMap, b => b.Data.id == (string)building["id"] && b.Data.template.id == (string)building["tId"]
					&& b.buildingTileStartPosX == (int)building["x"] && b.buildingTileStartPosY == (int)building["y"]
					&& b.TileMapBaseLoc != TileItem.UNSETLOC);
			}
			// The starter realm's knight, trained in the barracks, stands on the map as a unit of the player's team.
			JsonNode knight = Assert.Single(boot.Server.State.GetRealm(realmId)["units"].AsArray());
			Unit unit = Assert.Single(TileMap.Instance.ParentGroundUnits.GetComponentsInChildren<Unit>(true));
			Assert.Equal((string)knight["tId"], unit.Data.template.id);
			Assert.Equal(GameData.Team.Player, unit.GetTeam());
		}
	}
}
