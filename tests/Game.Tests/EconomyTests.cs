using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using GameData;
using GameServerStandIn;
using GameStart;
using UnityEngine;
using Xunit;
using static TestGame;

// The home realm economy from the boot, as a player taps it: a shop card starts a building's placement and the yes
// button its construction; a tap on a building brings up its dashboard, whose buttons open the upgrade, training,
// troop-upgrade and spell panels, pay to finish or cancel; the panels' buttons and cards do the rest. Each job's result
// is checked on the game-server stand-in. Jobs' timers run on the device's clock: a test moves a job's start back.
public class EconomyTests : IDisposable
{
	/// <summary>
	/// Field initializers run before the constructor body, so the boot exists when TestGame.Start
	/// receives it; Dispose releases it.
	/// </summary>
	private readonly GameBoot boot = new GameBoot();
	/// <summary>
	/// Filled by OnLog. Every test asserts it empty last, so an exception logged inside a coroutine
	/// or callback also fails the test, not just one thrown by the test itself.
	/// </summary>
	private readonly List<string> errors = new List<string>();
	/// <summary>
	/// Captured once after boot; Gold, Ironite, StoredBuilding and Stored all read through it.
	/// </summary>
	private readonly GarleVel.Realm.Realm realm;
	private readonly BaseBuildingManager bbm;
	private readonly RealmViewHUDManager hud;
	/// <summary>
	/// The GUI's own camera, used to turn GUI positions such as the crest carousel into screen
	/// points; Camera.main is used for the tile map.
	/// </summary>
	private readonly Camera guiCamera;

	public EconomyTests()
	{
		TestGame.Start(boot);
		Assert.True(boot.RunToHomeRealm(90f));
		// Hooked only after the boot has run, so exceptions logged during boot are not collected
		// in errors.
		Application.logMessageReceived += OnLog;
		realm = PlayerDataManager.Instance.GetActiveRealm();
		bbm = BaseBuildingManager.Instance;
		guiCamera = GUIManager.Instance.GetComponentInChildren<Camera>();
		hud = GUIManager.Instance.GetComponentInChildren<RealmViewHUDManager>();
		// The daily bonus prompt comes up first; the player closes it.
		Assert.True(EngineHost.RunUntil(() => hud.GetPanelState(RealmViewHUDManager.Panels.DailyBonusPrompt) == RealmViewHUDManager.PanelState.Visible, 10f));
		// The close button is found by its child name; Transform.Find returns null if the prefab's
		// child is named otherwise.
		Tap(hud.GetPanel(RealmViewHUDManager.Panels.DailyBonusPrompt).transform.Find("CloseButton"));
		// Waiting out the closing transition keeps the tests' later panel-state checks and taps
		// from racing the prompt's animation.
		Assert.True(EngineHost.RunUntil(() => !hud.isTransitionInProgress, 5f));
	}

	public void Dispose()
	{
		// Unhooked before the boot is disposed, so nothing logged during teardown lands in errors.
		Application.logMessageReceived -= OnLog;
		boot.Dispose();
	}

	private void OnLog(string message, string stackTrace, LogType type)
	{
		// Only exceptions are kept: messages logged as LogType.Error do not fail a test here.
		if (type == LogType.Exception) {
			errors.Add(message + "\n" + stackTrace);
		}
	}

	private int Gold
	{
		// The device's stored quantity; the server's copy is only checked through Stored.
		get { return realm.data.GetStoredQuantity(ResourceCurrency.GOLD); }
	}

	private int Ironite
	{
		get { return realm.data.GetStoredQuantity(ResourceCurrency.IRONITE); }
	}

	private int ServerCrystals()
	{
		PlayerRecord player;
		boot.Server.State.CheckSession(NetworkManager.Instance.GameServer.ActiveSession.token, ServerState.NowMs(), out player);
		return player.Currency["CRYSTAL"];
	}

	// The realm's next timed upload (every 30 s of the device's clock) comes now; frames until the realm the server
	// stand-in keeps satisfies the condition.
	private bool Stored(Func<JsonObject, bool> stored)
	{
		WatchdogTimer uploads = UnityEngine.Object.FindObjectOfType<ChangeWatcher>().GetComponent<WatchdogTimer>();
		// With its expiry zeroed and the timer reset, the watchdog on the ChangeWatcher's object
		// fires on the next frame instead of after its full period.
		uploads.millisecondsUntilExpiry = 0;
		uploads.ResetTimer();
		return EngineHost.RunUntil(() => stored(boot.Server.State.GetRealm(realm.id)), 10f);
	}

	private JsonNode StoredBuilding(BuildingInstance building)
	{
		// Null when the server's realm holds no building with that id, as after a cancel; callers
		// use ?. where absence is possible.
		return boot.Server.State.GetRealm(realm.id)["buildings"].AsArray().FirstOrDefault(b => (string)b["id"] == building.id);
	}

	private Building Find(string templateId)
	{
		// The first building of that template the realm's manager lists; the starter realm already
		// holds the tower, barracks and gold mine the tests look up.
		return realm.BuildingManager.FindAllBuildingsByTemplateID(templateId)[0].buildingTile;
	}

	// A tap on the building, then one on the button of its dashboard that the test picks.
	private void Dashboard(Building building, Func<GUIDashboardButton, bool> button)
	{
		// The tap goes to the building's world position through the main camera; the dashboard
		// must then show this building's data, which catches a tap that lands on a neighbour.
		Tap(Camera.main, building.transform.position);
		BuildingSelectedDialog dashboard = GUIManager.Instance.GetComponentInChildren<BuildingSelectedDialog>();
		Assert.Same(building.Data, dashboard.Building);
		// First throws when no active button matches, which fails the test.
		Tap(dashboard.ActiveButtons.First(button));
	}

	private void Dashboard(Building building, RealmViewHUDManager.Panels panel)
	{
		// Matches the dashboard button whose RealmViewHUDTrigger targets the panel; a button
		// without that component gives null and never matches.
		Dashboard(building, b => b.GetComponent<RealmViewHUDTrigger>()?.targetPanel == panel);
		Assert.Equal(RealmViewHUDManager.PanelState.Visible, hud.GetPanelState(panel));
	}

	// A tap on the button of the question the dialog manager shows that the test picks.
	private void Answer(Func<PopUpDialogBox, Component> button)
	{
		PopUpDialogBox dialog = null;
		// The assignment inside the lambda keeps the dialog once one appears; the check runs each
		// frame for up to 5 seconds.
		Assert.True(EngineHost.RunUntil(() => (dialog = DialogManager.Instance.GetComponentInChildren<PopUpDialogBox>()) != null, 5f), "no question asked");
		Tap(button(dialog));
	}

	// The realm's first worker: a workshop bought with crystals and built at once.
	private void Workshop()
	{
		Building workshop = Place("human_workshop");
		// Waited for by status without Elapse, since the workshop finishes without its timer being
		// run out.
		Assert.True(EngineHost.RunUntil(() => workshop.Data.status == BuildingInstance.Status.Operating, 5f));
		// The tests rely on this single free worker: one building under way takes the count to
		// zero.
		Assert.Equal(1, bbm.constructor.AvailableWorkers);
	}

	// A job's timer runs out: it started that many seconds earlier.
	private static void Elapse(BuildingInstance building, int seconds)
	{
		// Moves the job's start back rather than the clock forward; Value throws when
		// lastActionTime is null, so the building must have a job running.
		building.lastActionTime = building.lastActionTime.Value.AddSeconds(-seconds);
	}

	[Fact]
	public void BuildingAMineFromTheShopSpendsGoldTakesAWorkerAndIsStoredWhenItsTimerRunsOut()
	{
		int crystals = ServerCrystals();
		Workshop();
		// The workshop's price of 250 crystals is charged on the server, not only on the device.
		Assert.Equal(crystals - 250, ServerCrystals());
		int gold = Gold;
		int xp = realm.GetXP();

		Building mine = Place("human_gold_mine");

		Assert.Equal(BuildingInstance.Status.Constructing, mine.Data.status);
		// The test expects the mine to cost 150 gold, to take 10 seconds to build (the Elapse
		// below) and to give 10 XP when it finishes.
		Assert.Equal(gold - 150, Gold);
		Assert.Equal(0, bbm.constructor.AvailableWorkers);
		Elapse(mine.Data, 10);
		Assert.True(EngineHost.RunUntil(() => mine.Data.status == BuildingInstance.Status.Operating, 5f));
		Assert.Equal(xp + 10, realm.GetXP());
		Assert.Equal(1, bbm.constructor.AvailableWorkers);
		// The status is compared in the server's string form; ?. keeps the check false rather than
		// throwing until the building arrives.
		Assert.True(Stored(r => (string)StoredBuilding(mine.Data)?["status"] == "OPERATING"));
		Assert.Equal("human_gold_mine", (string)StoredBuilding(mine.Data)["tId"]);
		Assert.Empty(errors);
	}

	[Fact]
	public void UpgradingTheMineFromItsDashboardSpendsGoldAndStoresItsSecondLevel()
	{
		Workshop();
		Building mine = Find("human_gold_mine");
		int gold = Gold;
		int xp = realm.GetXP();
		Dashboard(mine, RealmViewHUDManager.Panels.UpgradeBuilding);
		UpgradeDialog dialog = (UpgradeDialog)hud.GetPanel(RealmViewHUDManager.Panels.UpgradeBuilding);

		Tap(dialog.upgradeButton);

		Assert.Equal(BuildingInstance.Status.Upgrading, mine.Data.status);
		// The second level is expected to cost 300 gold, take 30 seconds and give 15 XP; tapping
		// the button also closes the dialog.
		Assert.Equal(gold - 300, Gold);
		Assert.False(dialog.gameObject.activeSelf);
		Elapse(mine.Data, 30);
		Assert.True(EngineHost.RunUntil(() => mine.Data.status == BuildingInstance.Status.Operating, 5f));
		Assert.Equal(xp + 15, realm.GetXP());
		// The (int?) cast gives null while lvl is absent, so the comparison stays false until the
		// level is stored.
		Assert.True(Stored(r => (int?)StoredBuilding(mine.Data)["lvl"] == 2));
		Assert.Empty(errors);
	}

	[Fact]
	public void DraggingASelectedBuildingMovesItAndTheRealmIsStoredWithItsNewPlace()
	{
		Building tower = Find("human_tower");
		Tap(Camera.main, tower.transform.position);
		Assert.True(tower.IsSelected);
		int x = tower.Data.mapTilePosX;
		Vector3 from = Camera.main.WorldToScreenPoint(tower.transform.position);
		// The target is the point eight tiles to the left of the tower's base tile, turned into a
		// screen point through its world position.
		Vector3 to = Camera.main.WorldToScreenPoint(TileMap.Instance.GetWorldPosFromTileLoc(tower.TileMapBaseLoc + new Vector2(-8f, 0f)));
		List<Vector2> drag = new List<Vector2>();
		// Eleven points, one tenth of the way apart from start to end, so the drag passes over the
		// tiles in between rather than jumping.
		for (int i = 0; i <= 10; i++) {
			drag.Add(Vector2.Lerp(from, to, i / 10f));
		}

		EngineHost.QueueTouch(0, drag.ToArray());
		// Thirty frames are stepped without a condition so that the queued touch plays out in
		// full.
		for (int i = 0; i < 30; i++) {
			EngineHost.Step();
		}

		Assert.NotEqual(x, tower.Data.mapTilePosX);
		Assert.True(Stored(r => (int?)StoredBuilding(tower.Data)["x"] == tower.Data.mapTilePosX));
		Assert.Empty(errors);
	}

	[Fact]
	public void PayingToFinishAConstructionSpendsCrystalsOnTheServerAndFreesTheWorker()
	{
		Workshop();
		Building mine = Place("human_gold_mine");
		int crystals = ServerCrystals();
		// The cost is read before the tap; the server's crystals must drop by exactly this amount.
		int cost = bbm.constructor.GetCostToFinish(mine.Data);
		Assert.True(cost > 0);

		Dashboard(mine, b => b is PayToFinishDashboardButton);

		Assert.True(EngineHost.RunUntil(() => mine.Data.status == BuildingInstance.Status.Operating, 5f));
		Assert.Equal(crystals - cost, ServerCrystals());
		Assert.Equal(1, bbm.constructor.AvailableWorkers);
		Assert.True(Stored(r => (string)StoredBuilding(mine.Data)?["status"] == "OPERATING"));
		Assert.Empty(errors);
	}

	[Fact]
	public void CancellingAConstructionRefundsHalfItsCostFreesTheWorkerAndTheServerNoLongerHasIt()
	{
		Workshop();
		Building mine = Place("human_gold_mine");
		Assert.True(Stored(r => StoredBuilding(mine.Data) != null));
		int gold = Gold;

		Dashboard(mine, b => b is CancelDashboardButton);
		// buttonGroup2Button1 is taken as the confirming answer to the cancel question.
		Answer(d => d.buttonGroup2Button1);

		// 75 is half of the mine's 150-gold price.
		Assert.Equal(gold + 75, Gold);
		Assert.False(realm.BuildingManager.ContainsBuilding(mine.Data.id));
		Assert.Equal(1, bbm.constructor.AvailableWorkers);
		Assert.True(Stored(r => StoredBuilding(mine.Data) == null));
		Assert.Empty(errors);
	}

	// The back key closes the panel; opened again from the building's dashboard, its close button does.
	private void ClosedByTheBackKeyAndItsCloseButton(Building building, RealmViewHUDManager.Panels panel)
	{
		// Escape is queued as a key press, and the panel must reach Hidden within 2 seconds.
		EngineHost.QueueKey(KeyCode.Escape);
		Assert.True(EngineHost.RunUntil(() => hud.GetPanelState(panel) == RealmViewHUDManager.PanelState.Hidden, 2f));
		Assert.True(EngineHost.RunUntil(() => !hud.isTransitionInProgress, 5f));
		Dashboard(building, panel);
		Tap(hud.GetPanel(panel).transform.Find("CloseButton"));
		Assert.True(EngineHost.RunUntil(() => hud.GetPanelState(panel) == RealmViewHUDManager.PanelState.Hidden, 2f));
		// Both ways of closing must leave the game at the home realm.
		Assert.True(GameBoot.AtHomeRealm());
	}

	[Fact]
	public void TrainingAKnightAndAnArcherInTheBarracksSpendsIroniteAndStoresTheUnitsWhenTheirTimeIsUpOrTheyArePaidFor()
	{
		Building barracks = Find("human_barracks");
		int ironite = Ironite;
		Dashboard(barracks, RealmViewHUDManager.Panels.Training);
		BuildUnitsPanel panel = (BuildUnitsPanel)hud.GetPanel(RealmViewHUDManager.Panels.Training);
		BuildQueue queue = bbm.trainer.GetBuildQueueForBuilding(barracks.Data);

		// Every card but the footman's is tapped; the count of two below shows these are the
		// knight and the archer, at 50 and 60 ironite.
		foreach (GUIUnitCard card in panel.TemplateCards.Where(c => ((UnitTemplate)c.UserData).id != "human_footman")) {
			Tap(card);
		}

		Assert.Equal(2, queue.Count);
		Assert.Equal(ironite - 50 - 60, Ironite);
		// The first unit's time is up; the Finish button pays crystals for the rest, on the server and the device.
		queue.CurrentJob.StartTime = queue.CurrentJob.StartTime.AddSeconds(-30);
		Assert.True(EngineHost.RunUntil(() => queue.Count == 1, 5f));
		int crystals = ServerCrystals();
		// Read before the tap, while one unit is still queued; the server and the device balance
		// must both drop by it.
		int cost = bbm.trainer.FinishAllCost(barracks.Data).cost;
		Assert.True(cost > 0);
		Tap(panel.FinishButton);
		Assert.True(EngineHost.RunUntil(() => queue.Count == 0, 5f));
		Assert.Equal(crystals - cost, ServerCrystals());
		Assert.Equal(crystals - cost, PlayerDataManager.Instance.GetAccount().GetCrystalBalance());
		IList<UnitInstance> units = realm.UnitManager.FindUnitsByLocation(barracks.Data.id);
		// Waits until the server holds as many units in the barracks as the device lists; the
		// starter knight plus the trained one make the two knights checked below.
		Assert.True(Stored(r => r["units"].AsArray().Count(u => (string)u["loc"] == barracks.Data.id) == units.Count));
		JsonArray stored = boot.Server.State.GetRealm(realm.id)["units"].AsArray();
		Assert.Contains(stored, u => (string)u["tId"] == "human_archer");
		Assert.Equal(2, stored.Count(u => (string)u["tId"] == "human_knight"));

		// A card's info button opens the unit's dialog; its back button brings the panel back with its cards to train.
		Tap(panel.TemplateCards[0].infoButton);
		Assert.Equal(RealmViewHUDManager.PanelState.Visible, hud.GetPanelState(RealmViewHUDManager.Panels.UpgradeTroopsDialog));
		Tap(hud.UnitInfoAndUpgradeDialog.backButton);
		Assert.NotEmpty(panel.TemplateCards);
		Tap(panel.TemplateCards[0]);
		// One tap queues one unit, so the queue, empty after the finish, counts one.
		Assert.Equal(1, queue.Count);
		Assert.Empty(errors);
	}

	[Fact]
	public void TheBarracksWarbandIsRenamedAndGivenACrestInTheTrainingPanel()
	{
		Building barracks = Find("human_barracks");
		Dashboard(barracks, RealmViewHUDManager.Panels.Training);
		WarbandConfigContainer config = ((BuildUnitsPanel)hud.GetPanel(RealmViewHUDManager.Panels.Training)).warbandConfigPanel;
		WarbandInstance warband = realm.UnitManager.GetBarracksWarband(barracks.Data.id, true);

		// A tap on the name, typing on the keyboard past the field's limit, its return key: the trimmed name is submitted.
		Tap(config.itemNameLabel);
		// The expected name below is the typed text with its leading spaces dropped and cut to 17
		// characters.
		TestGame.Type("  Iron Guard of the North Gate\n");
		Assert.Equal("Iron Guard of the", config.itemNameLabel.GetComponent<UIInput>().value);
		// The crest carousel, dragged up: the crest that stops in its middle is the warband's.
		UICenterOnChild carousel = config.crestsGrid.GetComponent<UICenterOnChild>();
		string first = warband.icon;
		Vector3 from = guiCamera.WorldToScreenPoint(carousel.centeredObject.transform.position);
		// Nine touch points 20 pixels apart, straight up from the centred crest's screen point,
		// 160 pixels in all.
		EngineHost.QueueTouch(0, Enumerable.Range(0, 9).Select(i => new Vector2(from.x, from.y + 20f * i)).ToArray());
		// The icon must both change and equal the sprite now centred, so a carousel that did not
		// move or a crest set apart from the centred one fails.
		Assert.True(EngineHost.RunUntil(() => warband.icon != first && warband.icon == carousel.centeredObject.GetComponent<UISprite>().spriteName, 5f));

		Assert.Equal("Iron Guard of the", warband.name);
		// The next change of the realm (a knight to train) takes them to the server.
		Tap(((BuildUnitsPanel)hud.GetPanel(RealmViewHUDManager.Panels.Training)).TemplateCards[0]);
		// Name and crest reach the server only with the realm's next change, which the queued
		// knight provides.
		Assert.True(Stored(r => r["warbands"].AsArray().Any(w => (string)w["name"] == "Iron Guard of the" && (string)w["icon"] == warband.icon)));
		Assert.Empty(errors);
	}

	[Fact]
	public void ResearchingTheKnightsSecondLevelInTheTrainingHallSpendsGoldAndIsStoredWhenItsTimeIsUp()
	{
		Workshop();
		Building hall = Place("human_training_hall");
		Elapse(hall.Data, 30);
		Assert.True(EngineHost.RunUntil(() => hall.Data.status == BuildingInstance.Status.Operating, 5f));
		UnitTemplate knight = ResourceManager.Instance.TemplateDatabase.LookupUnit("human_knight");
		int gold = Gold;
		Dashboard(hall, RealmViewHUDManager.Panels.UpgradeTroops);
		UpgradeUnitsPanel panel = (UpgradeUnitsPanel)hud.GetPanel(RealmViewHUDManager.Panels.UpgradeTroops);

		// The knight's card is matched by reference: its UserData is the template looked up above.
		Tap(panel.templatesGrid.GetComponentsInChildren<GUIUnitCard>().First(c => c.UserData == knight));
		Tap(hud.UnitInfoAndUpgradeDialog.initUpgradeButton);

		Assert.Equal(knight, bbm.unitUpgrade.CurrentUpgrade);
		Assert.Equal(gold - 300, Gold);
		Assert.Equal(RealmViewHUDManager.PanelState.Visible, hud.GetPanelState(RealmViewHUDManager.Panels.UpgradeTroops));
		// Moving the research's start back 120 seconds ends it.
		bbm.unitUpgrade.currentJob.StartTime = bbm.unitUpgrade.currentJob.StartTime.AddSeconds(-120);
		Assert.True(EngineHost.RunUntil(() => bbm.unitUpgrade.CurrentUpgrade == null, 5f));
		Assert.Equal(2, realm.TechnologyManager.GetUnitLevel(knight));
		// Completed research is stored as the template id and level joined by a dot, as in
		// human_knight.2.
		Assert.True(Stored(r => r["technology"]["completedResearch"].AsArray().Any(id => (string)id == "human_knight.2")));
		ClosedByTheBackKeyAndItsCloseButton(hall, RealmViewHUDManager.Panels.UpgradeTroops);
		Assert.Empty(errors);
	}

	[Fact]
	public void UpgradingTheFireballInTheAcademySpendsGoldAndIsStoredWhenItsTimeIsUp()
	{
		Workshop();
		Building academy = Place("human_academy");
		Elapse(academy.Data, 30);
		Assert.True(EngineHost.RunUntil(() => academy.Data.status == BuildingInstance.Status.Operating, 5f));
		SpellTemplate fireball = ResourceManager.Instance.TemplateDatabase.LookupSpell("human_fireball");
		int gold = Gold;
		Dashboard(academy, RealmViewHUDManager.Panels.Spells);
		GUISpellCard card = ((HUDSpellsPrefabItem)hud.GetPanel(RealmViewHUDManager.Panels.Spells)).spellsGrid.GetComponentInChildren<GUISpellCard>();

		// The card turns over to its upgrade side.
		Tap(card.flipImageButtonFront);
		// The card flips with an animation; the upgrade button is tapped only once the front is no
		// longer showing.
		Assert.True(EngineHost.RunUntil(() => !card.ShowingFront, 5f));
		Tap(card.upgradeButton);

		Assert.Equal(fireball, bbm.spellUpgrade.CurrentUpgrade);
		Assert.Equal(gold - 200, Gold);
		// The academy's upgradeJob is the spell job here; moving its start back 90 seconds ends
		// it.
		SpellUpgradeJob job = (SpellUpgradeJob)academy.Data.upgradeJob;
		job.StartTime = job.StartTime.AddSeconds(-90);
		Assert.True(EngineHost.RunUntil(() => bbm.spellUpgrade.CurrentUpgrade == null, 5f));
		Assert.Equal(2, realm.TechnologyManager.GetResearchLevel(fireball));
		Assert.True(Stored(r => r["technology"]["completedResearch"].AsArray().Any(id => (string)id == "human_fireball.2")));
		ClosedByTheBackKeyAndItsCloseButton(academy, RealmViewHUDManager.Panels.Spells);
		Assert.Empty(errors);
	}

	[Fact]
	public void WithTheOnlyWorkerBusyANewBuildingIsRefusedWhenThePlayerWillNotPayToFreeOne()
	{
		Workshop();
		Place("human_gold_mine");
		int gold = Gold;
		int crystals = ServerCrystals();

		Building second = Place("human_ironite_mine");
		// Cancel declines the question of paying to free the busy worker.
		Answer(d => d.cancelButton);

		// The refused building stays in Buying, is never added to the realm's manager, and neither
		// gold nor the server's crystals move.
		Assert.Equal(BuildingInstance.Status.Buying, second.Data.status);
		Assert.False(realm.BuildingManager.ContainsBuilding(second.Data.id));
		Assert.Equal(gold, Gold);
		Assert.Equal(crystals, ServerCrystals());
		Assert.True(Stored(r => StoredBuilding(second.Data) == null));
		Assert.Empty(errors);
	}

	[Fact]
	public void ATapOnAMineThatHasProducedCollectsItIntoTheRealmsStorage()
	{
		Workshop();
		Building mine = Place("human_gold_mine");
		// Its build time ran out an hour ago: the mine has produced for that hour (600 gold an hour).
		Elapse(mine.Data, 10 + 3600);
		Assert.True(EngineHost.RunUntil(() => mine.Data.status == BuildingInstance.Status.Operating, 5f));
		int gold = Gold;

		Tap(Camera.main, mine.transform.position);

		Assert.InRange(Gold - gold, 600, 610);
		// The collect empties the mine's own store of gold.
		Assert.Equal(0, mine.Data.GetStoredAmount(ResourceCurrency.GOLD));
		// After the collect, the server's stored gold must equal the device's.
		Assert.True(Stored(r => (int)r["resources"]["gold"] == Gold));
		Assert.Empty(errors);
	}

	[Fact]
	public void TheBastionsDashboardOpensItsPanelWithItsBuildingsWhereADefenderIsTrained()
	{
		Workshop();
		Building bastion = Place("human_bastion");
		Elapse(bastion.Data, 30);
		Assert.True(EngineHost.RunUntil(() => bastion.Data.status == BuildingInstance.Status.Operating, 5f));
		Dashboard(bastion, RealmViewHUDManager.Panels.Bastion);
		BuildUnitsPanel panel = (BuildUnitsPanel)hud.GetPanel(RealmViewHUDManager.Panels.Bastion);
		// The bastion's panel shows its building selection instead of the warband settings that
		// the barracks shows.
		Assert.True(panel.buildingSelectionPanel.gameObject.activeInHierarchy);
		Assert.False(panel.warbandConfigPanel.gameObject.activeInHierarchy);

		Tap(panel.TemplateCards[0]);

		Assert.Equal(1, bbm.trainer.GetBuildQueueForBuilding(bastion.Data).Count);
		// The training queue is stored on the building as workQueue; ?. keeps the check false
		// until the building and its queue appear.
		Assert.True(Stored(r => StoredBuilding(bastion.Data)?["workQueue"]?.AsArray().Count == 1));
		Assert.Empty(errors);
	}
}
