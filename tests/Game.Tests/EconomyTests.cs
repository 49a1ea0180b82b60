using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using GameData;
using GameStart;
using MiniJSON;
using UnityEngine;
using Xunit;

// The home realm economy after a boot against the game-server stand-in, through the game's own controllers the way the
// realm's UI calls them: ConstructionController (build, upgrade, speed up with crystals, workers), ResourceController
// and the mines' Collector (collect into storage), UnitTrainingController (train in the barracks).
public class EconomyTests : System.IDisposable
{
	// A workshop (one worker per workshop) for the tests' realm: the boot's templates have none. Level 2 costs gold
	// and takes time, so the workshop can be upgraded too.
	private const string Workshop = @"{'hum_workshop': {'id':'hum_workshop','name':'Workshop','faction':'HUMANS','tags':['workshop'],'shop':'RESOURCES',
 'buildCost':[],'buildTime':0,'repairRate':0,'buildLimits':{'1':2},
 'attrsByLevel':[{'level':1,'upgradeCosts':[],'upgradeTime':0,'combatStats':{'maxHitPoints':300,'targetElevation':'None','speed':0,'minRange':0},'storageCapacity':{}},
  {'level':2,'upgradeCosts':[{'resource':'GOLD','cost':400}],'upgradeTime':60,'combatStats':{'maxHitPoints':400,'targetElevation':'None','speed':0,'minRange':0},'storageCapacity':{}}]}}";

	private readonly GameBoot boot = new GameBoot();
	private readonly BaseBuildingManager bbm;
	private readonly GarleVel.Realm.Realm realm;

	public EconomyTests()
	{
		EngineHost.Reset();
		PlayerPrefs.DeleteAll();
		File.Delete(DataPaths.PLAYER_IDENTITY_FILE_PATH);
		Time.captureFramerate = 30;
		boot.Start();
		Assert.True(boot.RunToHomeRealm(90f));
		bbm = BaseBuildingManager.Instance;
		realm = PlayerDataManager.Instance.GetActiveRealm();
	}

	public void Dispose()
	{
		boot.Dispose();
	}

	private int Gold
	{
		get { return realm.data.GetStoredQuantity(ResourceCurrency.GOLD); }
	}

	// Runs one of the controllers' request coroutines on the BaseBuildingManager, as the UI does, to its result.
	private bool Run(IEnumerator request)
	{
		bool? result = null;
		bbm.StartCoroutine(Await(request, value => result = value));
		Assert.True(EngineHost.RunUntil(() => result != null, 20f), "the request never answered");
		return result.Value;
	}

	private IEnumerator Await(IEnumerator request, System.Action<bool> done)
	{
		Coroutine<bool> run = bbm.StartCoroutine<bool>(request);
		yield return run.coroutine;
		done(run.Value);
	}

	// What buying a building from the shop does (BuildingTemplate.InitiatePurchase): a level 1 instance in Buying made
	// into a tile by the factory; then the placement's yes asks the constructor and, once accepted, sets it on the map.
	private Building Buy(string templateId, int x, int y, out bool accepted)
	{
		BuildingInstance instance = new BuildingInstance(ResourceManager.Instance.TemplateDatabase.LookupBuilding(templateId), 1);
		instance.status = BuildingInstance.Status.Buying;
		Building tile = GameDataLoader.Instance.MyBuildingFactory.CreateBuilding(instance);
		tile.SetTeam(Team.Player);
		if (instance.template.HasTag("workshop")) {
			// The workshop prefab's worker component.
			tile.gameObject.AddComponent<WorkerBuilding>();
		}
		accepted = Run(bbm.constructor.RequestStartConstruction(instance));
		if (accepted) {
			TileMap.Instance.SetTileItemLocation(tile, x, y);
		}
		return tile;
	}

	private Building AddWorkshop()
	{
		ResourceManager.Instance.TemplateDatabase.LoadData(TemplateDatabase.DATA_KEY_TO_TYPE_MAP["BUILDING_TEMPLATES"],
			Json.Deserialize(Workshop.Replace('\'', '"')) as IDictionary<string, object>);
		bool accepted;
		Building workshop = Buy("hum_workshop", 34, 22, out accepted);
		Assert.True(accepted);
		Assert.True(EngineHost.RunUntil(() => workshop.Data.status == BuildingInstance.Status.Operating, 5f));
		return workshop;
	}

	[Fact]
	public void BuildingAGoldMineSpendsGoldTakesAWorkerCompletesAndReachesTheServer()
	{
		AddWorkshop();
		Assert.Equal(1, bbm.constructor.AvailableWorkers);
		int gold = Gold;

		bool accepted;
		Building mine = Buy("hum_gold_mine", 10, 34, out accepted);

		Assert.True(accepted);
		Assert.Equal(gold - 150, Gold);
		Assert.Equal(BuildingInstance.Status.Constructing, mine.Data.status);
		Assert.Equal(0, bbm.constructor.AvailableWorkers);
		// The mine's 10 s build time runs out.
		mine.Data.lastActionTime = mine.Data.lastActionTime.Value.AddSeconds(-10);
		Assert.True(EngineHost.RunUntil(() => mine.Data.status == BuildingInstance.Status.Operating, 5f));
		Assert.Equal(1, bbm.constructor.AvailableWorkers);
		Assert.True(bbm.resources.IsBuildingCollecting(mine.Data));

		// The realm's next upload carries the new mine.
		Object.FindObjectOfType<ChangeWatcher>().GetComponent<WatchdogTimer>().millisecondsUntilExpiry = 100;
		Assert.True(EngineHost.RunUntil(() => boot.Server.State.GetRealm(realm.id)["buildings"].AsArray()
			.Any(b => (string)b["id"] == mine.Data.id && (string)b["tId"] == "hum_gold_mine" && (string)b["status"] == "OPERATING"), 10f));
	}
}
