using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameData;
using GameStart;
using MiniJSON;
using UnityEngine;
using Xunit;

// The home realm economy after a boot against the game-server stand-in, through the game's own controllers the way the
// realm's UI calls them: ConstructionController (build, upgrade, speed up with crystals, workers), ResourceController
// and the mines' Collector (collect into storage), UnitTrainingController (train in the barracks) and
// UnitUpgradeController (research in the training hall). Timers run on the clock: a test moves a job's start back.
public class EconomyTests : System.IDisposable
{
	// A workshop (one worker per workshop) for the tests' realm: the boot's templates have none. Level 2 costs gold
	// and takes time, so the workshop can be upgraded too.
	private const string Workshop = @"{'hum_workshop': {'id':'hum_workshop','name':'Workshop','faction':'HUMANS','tags':['workshop'],'shop':'RESOURCES',
 'buildCost':[],'buildTime':0,'repairRate':0,'buildLimits':{'1':2},
 'attrsByLevel':[{'level':1,'upgradeCosts':[],'upgradeTime':0,'combatStats':{'maxHitPoints':300,'targetElevation':'None','speed':0,'minRange':0},'storageCapacity':{}},
  {'level':2,'upgradeCosts':[{'resource':'GOLD','cost':400}],'upgradeTime':60,'combatStats':{'maxHitPoints':400,'targetElevation':'None','speed':0,'minRange':0},'storageCapacity':{}}]}}";

	// A training hall, where units are upgraded, and the knight's second level of research.
	private const string TrainingHall = @"{'hum_training_hall': {'id':'hum_training_hall','name':'Training Hall','faction':'HUMANS','tags':['training_center'],
 'shop':'DEFENCES','buildCost':[{'resource':'GOLD','cost':100}],'buildTime':0,'repairRate':0,'buildLimits':{'1':1},
 'attrsByLevel':[{'level':1,'upgradeCosts':[],'upgradeTime':0,'combatStats':{'maxHitPoints':500,'targetElevation':'None','speed':0,'minRange':0},'storageCapacity':{}}]}}";
	private const string KnightResearch = @"{'hum_knight.2': {'id':'hum_knight.2','name':'Knight 2','cost':[{'resource':'GOLD','cost':300}],'researchTime':120,'type':'UNIT_LEVEL','attrs':{}}}";

	// A magic academy, where spells are upgraded, and the fireball's second level.
	private const string Academy = @"{'hum_academy': {'id':'hum_academy','name':'Academy','faction':'HUMANS','tags':['academy'],
 'shop':'DEFENCES','buildCost':[{'resource':'GOLD','cost':100}],'buildTime':0,'repairRate':0,'buildLimits':{'1':1},
 'attrsByLevel':[{'level':1,'upgradeCosts':[],'upgradeTime':0,'combatStats':{'maxHitPoints':500,'targetElevation':'None','speed':0,'minRange':0},'storageCapacity':{}}]}}";
	private const string FireballResearch = @"{'hum_fireball.2': {'id':'hum_fireball.2','name':'Fireball 2','cost':[{'resource':'GOLD','cost':200}],'researchTime':90,'type':'SPELL_LEVEL','attrs':{}}}";

	private readonly GameBoot boot = new GameBoot();
	private readonly BaseBuildingManager bbm;
	private readonly GarleVel.Realm.Realm realm;
	private readonly DialogManager dialogs;

	public EconomyTests()
	{
		TestGame.Start(boot);
		Assert.True(boot.RunToHomeRealm(90f));
		bbm = BaseBuildingManager.Instance;
		realm = PlayerDataManager.Instance.GetActiveRealm();
		// Parts of the realm scene these jobs use that the start does not build: the dialog manager and the popup
		// prefabs.
		dialogs = DialogManagerOfTheScene();
		ProgressBarPrefabs();
		AmountCollectedPrefab();
	}

	public void Dispose()
	{
		boot.Dispose();
	}

	private static ELNERO_UILabel Label()
	{
		return new GameObject("Label").AddComponent<ELNERO_UILabel>();
	}

	// The realm scene's dialog manager and its dialog prefab with the labels the questions fill in.
	private static DialogManager DialogManagerOfTheScene()
	{
		GameObject root = new GameObject("DialogManager");
		root.SetActive(false);
		DialogManager manager = root.AddComponent<DialogManager>();
		GameObject plane = new GameObject("BackPlane");
		plane.transform.parent = root.transform;
		manager.backPlane = plane.AddComponent<UISprite>();
		plane.AddComponent<BoxCollider>();
		GameObject prefab = new GameObject("PopUpDialog");
		prefab.transform.parent = root.transform;
		prefab.SetActive(false);
		PopUpDialogBox dialog = prefab.AddComponent<PopUpDialogBox>();
		dialog.activateOnShow = true;
		dialog.deactivateOnHide = true;
		dialog.titleLabel = Label();
		dialog.bodyLabel = Label();
		dialog.buttonGroup2Button1Label = Label();
		dialog.buttonGroup2Button2Label = Label();
		dialog.buttonGroup2Button1 = new GameObject("Yes").AddComponent<ELNERO_UIButton>();
		dialog.buttonGroup2Button2 = new GameObject("No").AddComponent<ELNERO_UIButton>();
		manager.dialogPrefab = dialog;
		new GameObject("LabelTextStyles").AddComponent<LabelTextStyles>();
		root.SetActive(true);
		return manager;
	}

	// The progress bar popups the construction, upgrade and research timers hang over a building, prefabs the popups
	// are pooled from: Resources.Load finds them by name.
	private static void ProgressBarPrefabs()
	{
		ProgressBarPrefab<HUDConstructionPopup>("ConstructionProgressBar");
		Portrait(ProgressBarPrefab<HUDUpgradeUnitPopup>("UpgradeUnitProgressBar"));
		Portrait(ProgressBarPrefab<HUDUpgradeSpellPopup>("UpgradeSpellProgressBar"));
	}

	private static void Portrait(HUDPortraitProgressPopupBase popup)
	{
		GameObject portrait = new GameObject("Portrait");
		portrait.transform.parent = popup.transform;
		portrait.AddComponent<MeshRenderer>();
		popup.bg = portrait.AddComponent<tk2dSprite>();
		popup.bg.Collection = new GameObject("Portraits").AddComponent<tk2dSpriteCollectionData>();
		popup.portrait = popup.border = portrait.AddComponent<ELNERO_Sprite>();
	}

	private static T ProgressBarPrefab<T>(string name) where T : HUDPopup
	{
		GameObject prefab = (GameObject)Resources.Load(name);
		GameObject fill = new GameObject("Fill");
		fill.transform.parent = prefab.transform;
		fill.AddComponent<MeshRenderer>();
		fill.AddComponent<tk2dClippedSprite>();
		HUDBuildBar bar = prefab.AddComponent<HUDBuildBar>();
		bar.BuildBar = fill.AddComponent<ELNERO_Sprite>();
		bar.TimeLabel = fill.AddComponent<ELNERO_UILabel>();
		prefab.AddComponent<PooledObjectSource>();
		return prefab.AddComponent<T>();
	}

	// The amount label a collection shows over the mine, a prefab found by name.
	private static void AmountCollectedPrefab()
	{
		GameObject amount = (GameObject)Resources.Load(Tweakables.Instance.HUDPopup.amountCollectedObject);
		amount.AddComponent<HUDResourcesCollected>().textMesh = amount.AddComponent<ELNERO_UILabel>();
	}

	private int Gold
	{
		get { return realm.data.GetStoredQuantity(ResourceCurrency.GOLD); }
	}

	private int ServerCrystals()
	{
		GameServerStandIn.PlayerRecord player;
		boot.Server.State.CheckSession(NetworkManager.Instance.GameServer.ActiveSession.token, GameServerStandIn.ServerState.NowMs(), out player);
		return player.Currency["CRYSTAL"];
	}

	private Building Find(string templateId)
	{
		return realm.BuildingManager.FindAllBuildingsByTemplateID(templateId)[0].buildingTile;
	}

	// Runs one of the controllers' request coroutines on the BaseBuildingManager, as the UI does, to its result; a
	// question the request asks on the way gets the given answer.
	private bool Run(IEnumerator request, PopUpDialogBox.Button answer = PopUpDialogBox.Button.Undefined)
	{
		bool? result = null;
		bbm.StartCoroutine(Await(request, value => result = value));
		if (answer != PopUpDialogBox.Button.Undefined) {
			Assert.True(EngineHost.RunUntil(() => dialogs.GetComponentsInChildren<PopUpDialogBox>().Length > 0, 5f), "no question asked");
			PopUpDialogBox dialog = dialogs.GetComponentsInChildren<PopUpDialogBox>()[0];
			if (answer == PopUpDialogBox.Button.Button1) {
				dialog.Button1Clicked();
			} else {
				dialog.CancelClicked();
			}
		}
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
	private Building Buy(string templateId, out bool accepted, PopUpDialogBox.Button answer = PopUpDialogBox.Button.Undefined)
	{
		BuildingInstance instance = new BuildingInstance(ResourceManager.Instance.TemplateDatabase.LookupBuilding(templateId), 1);
		instance.status = BuildingInstance.Status.Buying;
		Building tile = GameDataLoader.Instance.MyBuildingFactory.CreateBuilding(instance);
		tile.SetTeam(Team.Player);
		if (instance.template.HasTag("workshop")) {
			// The workshop prefab's worker component and its busy animation.
			GameObject visuals = new GameObject("WorkshopVisuals");
			visuals.transform.parent = tile.transform;
			visuals.AddComponent<MeshRenderer>();
			visuals.AddComponent<BuildingAnimatorWorkshopSubordinate>();
			tile.gameObject.AddComponent<WorkerBuilding>();
		}
		accepted = Run(bbm.constructor.RequestStartConstruction(instance), answer);
		if (accepted) {
			TileMap.Instance.SetTileItemLocation(tile, 10 + 6 * realm.BuildingManager.FindAllBuildings().Count, 40);
		}
		return tile;
	}

	private static void LoadTemplates(string section, string json)
	{
		ResourceManager.Instance.TemplateDatabase.LoadData(TemplateDatabase.DATA_KEY_TO_TYPE_MAP[section],
			Json.Deserialize(json.Replace('\'', '"')) as IDictionary<string, object>);
	}

	private Building AddWorkshop()
	{
		LoadTemplates("BUILDING_TEMPLATES", Workshop);
		bool accepted;
		Building workshop = Buy("hum_workshop", out accepted);
		Assert.True(accepted);
		Assert.True(EngineHost.RunUntil(() => workshop.Data.status == BuildingInstance.Status.Operating, 5f));
		return workshop;
	}

	// A job's timer runs out: it started that many seconds earlier.
	private static void Elapse(BuildingInstance building, int seconds)
	{
		building.lastActionTime = building.lastActionTime.Value.AddSeconds(-seconds);
	}

	[Fact]
	public void BuyingAWorkshopChargesItsCrystalsOnTheServerAndAddsAWorker()
	{
		int crystals = ServerCrystals();
		Assert.Equal(0, bbm.constructor.TotalWorkers);

		AddWorkshop();

		Assert.Equal(1, bbm.constructor.AvailableWorkers);
		Assert.Equal(crystals - 250, ServerCrystals());
		Assert.Equal(crystals - 250, PlayerDataManager.Instance.GetAccount().GetCrystalBalance());
	}

	[Fact]
	public void BuildingAGoldMineSpendsGoldTakesAWorkerCompletesAndReachesTheServer()
	{
		AddWorkshop();
		int gold = Gold;

		bool accepted;
		Building mine = Buy("hum_gold_mine", out accepted);

		Assert.True(accepted);
		Assert.Equal(gold - 150, Gold);
		Assert.Equal(BuildingInstance.Status.Constructing, mine.Data.status);
		Assert.Equal(0, bbm.constructor.AvailableWorkers);
		Elapse(mine.Data, 10);
		Assert.True(EngineHost.RunUntil(() => mine.Data.status == BuildingInstance.Status.Operating, 5f));
		Assert.Equal(1, bbm.constructor.AvailableWorkers);
		Assert.True(bbm.resources.IsBuildingCollecting(mine.Data));

		// The realm's next upload carries the new mine.
		WatchdogTimer uploadTimer = Object.FindObjectOfType<ChangeWatcher>().GetComponent<WatchdogTimer>();
		uploadTimer.millisecondsUntilExpiry = 100;
		uploadTimer.ResetTimer();
		Assert.True(EngineHost.RunUntil(() => boot.Server.State.GetRealm(realm.id)["buildings"].AsArray()
			.Any(b => (string)b["id"] == mine.Data.id && (string)b["tId"] == "hum_gold_mine" && (string)b["status"] == "OPERATING"), 10f));
	}

	[Fact]
	public void SpeedingUpAConstructionWithCrystalsFinishesItAtOnce()
	{
		AddWorkshop();
		bool accepted;
		Building mine = Buy("hum_gold_mine", out accepted);
		int crystals = ServerCrystals();
		int cost = bbm.constructor.GetCostToFinish(mine.Data);
		Assert.True(cost > 0);

		Assert.True(Run(bbm.constructor.RequestCompleteWorkOnBuilding(mine.Data, true)));

		Assert.Equal(BuildingInstance.Status.Operating, mine.Data.status);
		Assert.Equal(crystals - cost, ServerCrystals());
		Assert.Equal(1, bbm.constructor.AvailableWorkers);
	}

	[Fact]
	public void UpgradingTheWorkshopSpendsGoldAndRaisesItsLevelWhenTheTimerRunsOut()
	{
		Building workshop = AddWorkshop();
		int gold = Gold;

		Assert.True(Run(bbm.constructor.RequestStartUpgrading(workshop.Data)));

		Assert.Equal(gold - 400, Gold);
		Assert.Equal(BuildingInstance.Status.Upgrading, workshop.Data.status);
		Elapse(workshop.Data, 60);
		Assert.True(EngineHost.RunUntil(() => workshop.Data.status == BuildingInstance.Status.Operating, 5f));
		Assert.Equal(2, workshop.Data.level);
	}

	[Fact]
	public void AMineProducesWhileTheRealmIsLeftAndCollectingMovesItIntoTheRealmsStorage()
	{
		AddWorkshop();
		bool accepted;
		Building mine = Buy("hum_gold_mine", out accepted);
		// Its build time ran out an hour ago: the mine has produced for that hour (600 gold an hour).
		Elapse(mine.Data, 10 + 3600);
		Assert.True(EngineHost.RunUntil(() => mine.Data.status == BuildingInstance.Status.Operating, 5f));
		int produced = mine.Data.GetStoredAmount(ResourceCurrency.GOLD);
		Assert.InRange(produced, 600, 610);
		int gold = Gold;

		mine.CollectStoredResources();

		Assert.Equal(gold + produced, Gold);
		Assert.Equal(0, mine.Data.GetStoredAmount(ResourceCurrency.GOLD));
	}

	[Fact]
	public void TrainingAKnightInTheBarracksSpendsGoldAndAddsTheUnitWhenItsTimeIsUp()
	{
		Building barracks = Find("hum_barracks");
		UnitTemplate knight = ResourceManager.Instance.TemplateDatabase.LookupUnit("hum_knight");
		int gold = Gold;
		BuildQueue queue = bbm.trainer.GetBuildQueueForBuilding(barracks.Data);
		IList<UnitInstance> before = realm.UnitManager.FindUnitsByLocation(barracks.Data.id);
		int units = before.Count;

		bbm.trainer.RequestTrainUnit(barracks.Data, knight, 1);

		Assert.True(EngineHost.RunUntil(() => queue.Count == 1, 5f));
		Assert.Equal(gold - 50, Gold);
		Assert.Equal(units, realm.UnitManager.FindUnitsByLocation(barracks.Data.id).Count);
		queue.CurrentJob.StartTime = queue.CurrentJob.StartTime.AddSeconds(-20);
		Assert.True(EngineHost.RunUntil(() => queue.Count == 0, 5f));
		IList<UnitInstance> after = realm.UnitManager.FindUnitsByLocation(barracks.Data.id);
		Assert.Equal(units + 1, after.Count);
		Assert.Equal(knight, Assert.Single(after, u => !before.Contains(u)).template);
	}

	[Fact]
	public void ResearchingTheKnightsNextLevelInTheTrainingHallSpendsGoldAndCompletesWhenTheTimeIsUp()
	{
		AddWorkshop();
		LoadTemplates("BUILDING_TEMPLATES", TrainingHall);
		LoadTemplates("RESEARCH_TEMPLATES", KnightResearch);
		bool accepted;
		Building hall = Buy("hum_training_hall", out accepted);
		Assert.True(EngineHost.RunUntil(() => hall.Data.status == BuildingInstance.Status.Operating, 5f));
		UnitTemplate knight = ResourceManager.Instance.TemplateDatabase.LookupUnit("hum_knight");
		int gold = Gold;

		Assert.True(Run(bbm.unitUpgrade.RequestUnitUpgrade(knight)));

		Assert.Equal(gold - 300, Gold);
		Assert.Equal(knight, bbm.unitUpgrade.CurrentUpgrade);
		bbm.unitUpgrade.currentJob.StartTime = bbm.unitUpgrade.currentJob.StartTime.AddSeconds(-120);
		Assert.True(EngineHost.RunUntil(() => bbm.unitUpgrade.CurrentUpgrade == null, 5f));
		Assert.Contains("hum_knight.2", realm.data.completedResearch);
		Assert.Equal(2, realm.TechnologyManager.GetResearchLevel(knight));
	}

	[Fact]
	public void UpgradingTheFireballInTheAcademySpendsGoldAndCompletesWhenTheTimeIsUp()
	{
		AddWorkshop();
		LoadTemplates("BUILDING_TEMPLATES", Academy);
		LoadTemplates("RESEARCH_TEMPLATES", FireballResearch);
		bool accepted;
		Building academy = Buy("hum_academy", out accepted);
		Assert.True(EngineHost.RunUntil(() => academy.Data.status == BuildingInstance.Status.Operating, 5f));
		SpellTemplate fireball = ResourceManager.Instance.TemplateDatabase.LookupSpell("hum_fireball");
		int gold = Gold;

		Assert.True(Run(bbm.spellUpgrade.RequestSpellUpgrade(fireball)));

		Assert.Equal(gold - 200, Gold);
		Assert.Equal(fireball, bbm.spellUpgrade.CurrentUpgrade);
		SpellUpgradeJob job = (SpellUpgradeJob)academy.Data.upgradeJob;
		job.StartTime = job.StartTime.AddSeconds(-90);
		Assert.True(EngineHost.RunUntil(() => bbm.spellUpgrade.CurrentUpgrade == null, 5f));
		Assert.Contains("hum_fireball.2", realm.data.completedResearch);
		Assert.Equal(2, realm.TechnologyManager.GetResearchLevel(fireball));
	}

	[Fact]
	public void CollectingIntoFullStorageMovesOnlyWhatFitsAndLeavesTheRestInTheMine()
	{
		Building mine = Find("hum_gold_mine");
		int capacity = realm.data.GetStorageCapacity(ResourceCurrency.GOLD);
		Assert.Equal(0, realm.data.AddResource(ResourceCurrency.GOLD, capacity - 300 - Gold));
		mine.Data.AddToStore(ResourceCurrency.GOLD, 700);

		mine.CollectStoredResources();

		Assert.Equal(capacity, Gold);
		Assert.Equal(400, mine.Data.GetStoredAmount(ResourceCurrency.GOLD));
	}

	[Fact]
	public void NotEnoughGoldRefusesTheBuildingWhenTheOfferToBuyTheRestIsDeclined()
	{
		AddWorkshop();
		realm.data.SpendResource(ResourceCurrency.GOLD, Gold - 100, null);

		bool accepted;
		Building mine = Buy("hum_gold_mine", out accepted, PopUpDialogBox.Button.Cancel);

		Assert.False(accepted);
		Assert.Equal(100, Gold);
		Assert.False(realm.BuildingManager.ContainsBuilding(mine.Data.id));
		Assert.Equal(1, bbm.constructor.AvailableWorkers);
	}

	[Fact]
	public void WithTheOnlyWorkerBusyANewBuildingWaitsForAWorkerAndIsRefusedWhenNoneIsFreedUp()
	{
		AddWorkshop();
		bool accepted;
		Buy("hum_gold_mine", out accepted);
		int gold = Gold;
		int crystals = ServerCrystals();

		Building second = Buy("hum_ironite_mine", out accepted, PopUpDialogBox.Button.Cancel);

		Assert.False(accepted);
		Assert.Equal(gold, Gold);
		Assert.Equal(crystals, ServerCrystals());
		Assert.False(realm.BuildingManager.ContainsBuilding(second.Data.id));
	}

	[Fact]
	public void CancellingAConstructionRefundsHalfItsCostAndFreesTheWorker()
	{
		AddWorkshop();
		bool accepted;
		Building mine = Buy("hum_gold_mine", out accepted);
		int gold = Gold;

		Assert.True(Run(bbm.constructor.TryCancelConstruction(mine.Data), PopUpDialogBox.Button.Button1));

		Assert.Equal(gold + 75, Gold);
		Assert.False(realm.BuildingManager.ContainsBuilding(mine.Data.id));
		Assert.Equal(1, bbm.constructor.AvailableWorkers);
	}
}
