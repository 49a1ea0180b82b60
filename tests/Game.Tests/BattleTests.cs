using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using GameData;
using GameServerStandIn;
using GameStart;
using GarleVel.Realm;
using UnityEngine;
using Xunit;

// What the battle tests do as a player: boot to the home realm, put the daily bonus prompt away, and wait for the battle
// view, its summary and the way home.
static class Player
{
	public static GameBoot Boot()
	{
		GameBoot boot = TestGame.Start(new GameBoot());
		Home(boot);
		return boot;
	}

	// The player's record on the game-server stand-in, found by the game's session.
	public static PlayerRecord Record(GameBoot boot)
	{
		PlayerRecord player;
		boot.Server.State.CheckSession(NetworkManager.Instance.GameServer.ActiveSession.token, ServerState.NowMs(), out player);
		return player;
	}

	// The home realm reached, with the daily bonus prompt it opens with put away.
	public static void Home(GameBoot boot)
	{
		Assert.True(boot.RunToHomeRealm(90f), "boot did not reach the home realm");
		RealmViewHUDManager hud = Hud;
		Assert.True(EngineHost.RunUntil(() => hud.allowTransition && !hud.isTransitionInProgress && UnityEngine.Object.FindObjectOfType<HUDDailyBonusPrompt>() != null, 10f));
		TestGame.Tap(UnityEngine.Object.FindObjectOfType<HUDDailyBonusPrompt>().transform.Find("CloseButton"));
		Assert.True(EngineHost.RunUntil(() => !hud.isTransitionInProgress && UnityEngine.Object.FindObjectOfType<HUDDailyBonusPrompt>() == null, 5f));
	}

	public static RealmViewHUDManager Hud
	{
		get { return GameManager.Instance.GetComponentInChildren<RealmViewHUDManager>(); }
	}

	public static T Panel<T>(RealmViewHUDManager.Panels panel) where T : HUDPrefabItem
	{
		return (T)Hud.GetPanel(panel);
	}

	/// <summary>A realm HUD panel opened by its button on the button bar, once the HUD takes a new panel; the panel.</summary>
	public static T Open<T>(RealmViewHUDManager.Panels id) where T : HUDPrefabItem
	{
		EngineHost.RunUntil(() => !Hud.isTransitionInProgress, 2f);
		TestGame.Tap(Hud.GetPanel(RealmViewHUDManager.Panels.MainRealmView).GetComponentsInChildren<RealmViewHUDTrigger>().First(t => t.targetPanel == id));
		return Panel<T>(id);
	}

	/// <summary>The bar's PvP button, then the world map's: the PvP matching panel.</summary>
	public static PvPHUDPrefabItem OpenMatching()
	{
		TestGame.Tap(GUIManager.Instance.GetComponentInChildren<HUDRealmBuilding>().bottomLeftPVPGO.transform);
		Assert.True(EngineHost.RunUntil(() => !Hud.isTransitionInProgress, 5f));
		TestGame.Tap(Panel<WorldMapHUDManager>(RealmViewHUDManager.Panels.WorldMap).transform.Find("PvPButton"));
		PvPHUDPrefabItem matching = Panel<PvPHUDPrefabItem>(RealmViewHUDManager.Panels.PvPMatching);
		Assert.True(EngineHost.RunUntil(() => matching.gameObject.activeInHierarchy && !Hud.isTransitionInProgress, 5f));
		return matching;
	}

	/// <summary>
	/// An army that wins: knights (or the given unit) trained in the barracks from its dashboard's training panel, their
	/// time run out, and the panel closed again.
	/// </summary>
	public static void TrainKnights(int count, string unit = "human_knight")
	{
		Building barracks = PlayerDataManager.Instance.GetActiveRealm().BuildingManager.FindAllBuildingsByTemplateID("human_barracks")[0].buildingTile;
		BuildUnitsPanel training = Dashboard<BuildUnitsPanel>(barracks, RealmViewHUDManager.Panels.Training);
		for (int i = 0; i < count; i++) {
			TestGame.Tap(training.TemplateCards.First(c => ((UnitTemplate)c.UserData).id == unit));
		}
		BuildQueue queue = BaseBuildingManager.Instance.trainer.GetBuildQueueForBuilding(barracks.Data);
		while (queue.Count > 0) {
			queue.CurrentJob.StartTime = queue.CurrentJob.StartTime.AddSeconds(-60);
			EngineHost.Step();
		}
		TestGame.Tap(training.XButton);
		Assert.True(EngineHost.RunUntil(() => !Hud.isTransitionInProgress, 5f));
	}

	/// <summary>A tap on the building, then one on its dashboard's button that opens the panel; the panel.</summary>
	public static T Dashboard<T>(Building building, RealmViewHUDManager.Panels panel) where T : HUDPrefabItem
	{
		TestGame.Tap(Camera.main, building.transform.position);
		BuildingSelectedDialog dashboard = GUIManager.Instance.GetComponentInChildren<BuildingSelectedDialog>();
		TestGame.Tap(dashboard.ActiveButtons.First(b => b.GetComponent<RealmViewHUDTrigger>()?.targetPanel == panel));
		return Panel<T>(panel);
	}

	/// <summary>A building bought in the shop and placed; its construction's time then runs out.</summary>
	public static Building Build(string templateId)
	{
		Building building = TestGame.Place(templateId);
		building.Data.lastActionTime = building.Data.lastActionTime?.AddSeconds(-building.Data.template.BuildTime);
		Assert.True(EngineHost.RunUntil(() => building.Data.status == BuildingInstance.Status.Operating, 5f));
		return building;
	}

	/// <summary>
	/// Waits for the battle view to be up; a tap on the tile map then deploys the selected warband: on the tile nearest the
	/// middle of the screen (or the enemy's building of the given template) where the realm lets it deploy (clear of its
	/// buildings), as the battle's camera shows it and no widget of the HUD covers it.
	/// </summary>
	public static void DeployWhenTheBattleIsUp(string nearBuilding = null)
	{
		Assert.True(EngineHost.RunUntil(() => GameManager.Exists() && GameManager.Instance.CurrentState == GameStates.tilemap_battle_attack
			&& !SceneManager.Instance.ActivelySwitchingScenes, 30f));
		TileMap map = TileMap.Instance;
		Camera camera = Camera.main;
		Rect screen = new Rect(0f, 0f, Screen.width, Screen.height);
		TestGame.Tap(camera, Enumerable.Range(0, map.tileNumberX * map.tileNumberY).Select(i => new Vector2(i % map.tileNumberX, i / map.tileNumberX))
			.Where(map.IsValidWarbandPlayerDeployPosition).Select(map.GetWorldPosFromTileLoc)
			.Where(world => screen.Contains(camera.WorldToScreenPoint(world)) && UICamera.Raycast(camera.WorldToScreenPoint(world)) == null)
			.OrderBy(world => Vector2.Distance(world, nearBuilding == null ? camera.transform.position
				: UnityEngine.Object.FindObjectsOfType<Building>().First(b => b.Data.template.id == nearBuilding).transform.position)).First());
		Assert.True(GUIBattleState.Instance.IsStarted());
	}

	/// <summary>The battle summary once the battle is over (at the latest when its round's time runs out) and Continue can be tapped.</summary>
	public static BattleEndHUDPrefabItem Summary()
	{
		BattleEndHUDPrefabItem summary = (BattleEndHUDPrefabItem)UnityEngine.Object.FindObjectOfType<BattleViewHUDManager>().FindPanel(BattleViewHUDManager.Panels.BattleSummaryScreen);
		Assert.True(EngineHost.RunUntil(() => summary.gameObject.activeInHierarchy && summary.continueButton.isEnabled, GUIBattleState.Instance.RoundLength + 60f));
		return summary;
	}

	/// <summary>The summary of a battle won: a first victory explains taunts first, and OK puts that away.</summary>
	public static BattleEndHUDPrefabItem VictorySummary()
	{
		BattleEndHUDPrefabItem summary = Summary();
		TestGame.Tap(DialogManager.Instance.GetComponentInChildren<PopUpDialogBox>().buttonGroup1.transform);
		Assert.Null(DialogManager.Instance.GetComponentInChildren<PopUpDialogBox>());
		return summary;
	}

	public static void ContinueHome(BattleEndHUDPrefabItem summary)
	{
		TestGame.Tap(summary.continueButton);
		Assert.True(EngineHost.RunUntil(GameBoot.AtHomeRealm, 20f));
	}
}

// PvP from the realm: the world map's PvP panel finds a match among the other players' realms the server holds, the
// battle runs from a tap on the map, the summary's Continue reports it and brings the player home.
[Collection("Engine")]
public class BattleTests
{
	[Fact]
	public void MatchFoundFromTheWorldMapIsFoughtReportedAndTheDefendersRealmLockedUntilItEnds()
	{
		using (GameBoot boot = Player.Boot()) {
			OtherDevice defender = new OtherDevice(boot, "defender-device");
			string defenderRealm = (string)defender.Realm["id"];
			Realm home = PlayerDataManager.Instance.GetActiveRealm();
			int gold = home.data.GetStoredQuantity(ResourceCurrency.GOLD);

			Player.TrainKnights(5);

			// The bar's PvP button opens the map; the map's PvP button the matching panel, all factions ticked.
			PvPHUDPrefabItem matching = Player.OpenMatching();
			Assert.Equal(GUIButtonToggle.ToggleState.Active, matching.humanButtonParent.State);
			TestGame.Tap(matching.findMatchBtn);

			// The other device's realm is the match: its cost is paid, and the battle's start locks that realm.
			Player.DeployWhenTheBattleIsUp();
			Assert.Equal(defenderRealm, BattleManager.Instance.EnemyRealm.id);
			Assert.True(home.data.GetStoredQuantity(ResourceCurrency.GOLD) < gold);
			Assert.True(EngineHost.RunUntil(() => (long)boot.Server.State.GetRealm(defenderRealm)["lockExpiry"] > ServerState.NowMs(), 5f));
			// A touch on Retreat asks once: after No, no question is left, the retreat panel is shown again (its transition
			// plays) without an exception, and the battle goes on.
			HUDPrefabItem retreatPanel = UnityEngine.Object.FindObjectOfType<BattleViewHUDManager>().FindPanel(BattleViewHUDManager.Panels.RetreatButton);
			bool shown = false;
			EventDelegate.Add(retreatPanel.transitionTween.onFinished, () => shown = true);
			List<string> exceptions = new List<string>();
			Application.LogCallback onLog = (text, stack, type) => {
				if (type == LogType.Exception) {
					exceptions.Add(text);
				}
			};
			Application.logMessageReceived += onLog;
			TestGame.Tap(UnityEngine.Object.FindObjectOfType<RetreatFromCombat>());
			TestGame.Tap(DialogManager.Instance.GetComponentInChildren<PopUpDialogBox>().buttonGroup2Button2);
			Application.logMessageReceived -= onLog;
			Assert.Null(DialogManager.Instance.GetComponentInChildren<PopUpDialogBox>());
			Assert.Empty(exceptions);
			Assert.True(shown);
			gold = home.data.GetStoredQuantity(ResourceCurrency.GOLD);
			int ironite = home.data.GetStoredQuantity(ResourceCurrency.IRONITE);

			// The knights beat the defender and take loot; the report goes to the server. Continue is enabled only once
			// the loot is counted into the realm.
			BattleEndHUDPrefabItem summary = Player.VictorySummary();
			Assert.Equal(Localization.Get("battlesummary.victory"), summary.victoryLabel.text);
			Assert.True(BattleManager.Instance.GoldLooted > 0 && BattleManager.Instance.IroniteLooted > 0);
			gold += BattleManager.Instance.GoldLooted;
			ironite += BattleManager.Instance.IroniteLooted;
			Assert.True(EngineHost.RunUntil(() => ChangeWatcher.Instance.BattleEndReportResponseReceived, 10f));
			Assert.Equal(0L, (long)boot.Server.State.GetRealm(defenderRealm)["lockExpiry"]);
			JsonNode report = Assert.Single(defender.Call("GET", "/inbox/query/0")["inbox"]["battles"].AsArray());
			Assert.Equal("DEF", (string)report["type"]);
			Assert.True((int)report["stars"] > 0);

			Player.ContinueHome(summary);
			Assert.Equal((gold, ironite), (home.data.GetStoredQuantity(ResourceCurrency.GOLD), home.data.GetStoredQuantity(ResourceCurrency.IRONITE)));
			Assert.True(EngineHost.RunUntil(() => (int)boot.Server.State.GetRealm(home.id)["resources"]["gold"] == gold
				&& (int)boot.Server.State.GetRealm(home.id)["resources"]["ironite"] == ironite, 40f));
		}
	}

	[Fact]
	public void AfterARetreatTheSummaryHealsRecruitsAndBuysBackTheSpellForIroniteAndFinishesTheRecruitsForCrystals()
	{
		using (GameBoot boot = Player.Boot()) {
			new OtherDevice(boot, "defender-device");
			Realm home = PlayerDataManager.Instance.GetActiveRealm();
			Player.TrainKnights(2);
			// A fireball bought at an academy, built by the worker of a workshop.
			Player.Build("human_workshop");
			HUDSpellsPrefabItem academy = Player.Dashboard<HUDSpellsPrefabItem>(Player.Build("human_academy"), RealmViewHUDManager.Panels.Spells);
			TestGame.Tap(academy.spellsGrid.GetComponentInChildren<GUISpellCard>().buyButton);
			Assert.Single(home.SpellManager.FindAllSpells());
			TestGame.Tap(academy.transform.Find("CloseButton"));

			// The fireball cast, then the retreat once a knight has fallen and another is wounded.
			TestGame.Tap(Player.OpenMatching().findMatchBtn);
			Player.DeployWhenTheBattleIsUp();
			TestGame.Tap(GUISpellBattlebar.Instance.Buttons[0]);
			TestGame.Tap(Camera.main, Camera.main.transform.position);
			IList<UnitInstance> knights = home.UnitManager.GetAllUnits();
			Assert.True(EngineHost.RunUntil(() => knights.Any(u => u.IsDead()) && knights.Any(u => u.IsInjured() && !u.IsDead()), 60f));
			UnitInstance dead = knights.First(u => u.IsDead());
			UnitInstance wounded = knights.First(u => u.IsInjured() && !u.IsDead());
			TestGame.Tap(UnityEngine.Object.FindObjectOfType<RetreatFromCombat>());
			TestGame.Tap(DialogManager.Instance.GetComponentInChildren<PopUpDialogBox>().buttonGroup2Button1);
			BattleEndHUDPrefabItem summary = Player.Summary();
			Assert.DoesNotContain(wounded, home.UnitManager.GetAllUnits());
			Assert.Empty(home.SpellManager.FindAllSpells());

			// Each card by its touch, paid in ironite: the wounded knight healed back into the realm, the fallen one queued in
			// the barracks, the fireball back.
			Assert.False(summary.finishNowButton.gameObject.activeInHierarchy);
			int ironite = home.data.GetStoredQuantity(ResourceCurrency.IRONITE);
			GUIUnitCard[] cards = { summary.healUnitArea.GetComponentInChildren<GUIUnitCard>(), summary.deadUnitArea.GetComponentInChildren<GUIUnitCard>(),
				summary.buySpellArea.GetComponentInChildren<GUIUnitCard>() };
			int[] costs = cards.Select(c => c.HealCostAmount).ToArray();
			Assert.True(costs[0] > 0);
			Assert.Equal(new[] { 50 * knights.Count(u => u.IsDead()), 100 }, costs.Skip(1));
			foreach (GUIUnitCard card in cards) {
				TestGame.DragIntoWindow(card);
				TestGame.Tap(card);
			}
			// The spent ironite is counted down while Continue waits.
			Assert.True(EngineHost.RunUntil(() => summary.continueButton.isEnabled, 10f));
			Assert.Equal(ironite - costs.Sum(), home.data.GetStoredQuantity(ResourceCurrency.IRONITE));
			Assert.Equal((0, true), (wounded.damageTaken, home.UnitManager.GetAllUnits().Contains(wounded)));
			IList<BuildJob> queue = home.BuildingManager.FindBuilding(dead.location).unitBuildQueue;
			Assert.Equal(dead.template, Assert.Single(queue).Template);
			Assert.Single(home.SpellManager.FindAllSpells());

			// Finish now, for crystals: the fallen knight back in the realm at once.
			int crystals = PlayerDataManager.Instance.GetAccount().GetCrystalBalance();
			int cost = int.Parse(summary.finishNowCostLabel.text);
			Assert.True(cost > 0);
			TestGame.Tap(summary.finishNowButton);
			TestGame.Tap(DialogManager.Instance.GetComponentInChildren<PopUpDialogBox>().buttonGroup2Button1);
			Assert.Empty(queue);
			Assert.Contains(dead, home.UnitManager.GetAllUnits());
			Assert.Equal(crystals - cost, PlayerDataManager.Instance.GetAccount().GetCrystalBalance());

			// The report and the realm's upload bring the server to the device's crystals and ironite.
			Player.ContinueHome(summary);
			Func<(int, int)> device = () => (PlayerDataManager.Instance.GetAccount().GetCrystalBalance(), home.data.GetStoredQuantity(ResourceCurrency.IRONITE));
			Func<(int, int)> server = () => (Player.Record(boot).Currency["CRYSTAL"], (int)boot.Server.State.GetRealm(home.id)["resources"]["ironite"]);
			EngineHost.RunUntil(() => server() == device(), 40f);
			Assert.Equal(device(), server());
		}
	}

	[Fact]
	public void AfterARetreatACardOfSeveralFallenUnitsAndThenRecruitAllQueueEachFallenUnitOnce()
	{
		using (GameBoot boot = Player.Boot()) {
			new OtherDevice(boot, "defender-device");
			Realm home = PlayerDataManager.Instance.GetActiveRealm();
			Player.TrainKnights(2, "human_footman");
			Player.TrainKnights(1);
			// Deployed beside the defender's tower, which fells them one by one: the retreat once both footmen and a knight
			// have fallen.
			TestGame.Tap(Player.OpenMatching().findMatchBtn);
			Player.DeployWhenTheBattleIsUp("human_tower");
			IList<UnitInstance> units = home.UnitManager.GetAllUnits();
			Func<string, int> fallen = id => units.Count(u => u.IsDead() && u.template.id == id);
			Assert.True(EngineHost.RunUntil(() => fallen("human_footman") == 2 && fallen("human_knight") > 0, 60f));
			TestGame.Tap(UnityEngine.Object.FindObjectOfType<RetreatFromCombat>());
			TestGame.Tap(DialogManager.Instance.GetComponentInChildren<PopUpDialogBox>().buttonGroup2Button1);
			BattleEndHUDPrefabItem summary = Player.Summary();

			// The footmen's card, then Recruit All for the rest: each fallen unit queued in the barracks once.
			GUIUnitCard footmen = summary.deadUnitArea.GetComponentsInChildren<GUIUnitCard>().Single(c => c.UnitCount == 2);
			TestGame.DragIntoWindow(footmen);
			TestGame.Tap(footmen);
			TestGame.Tap(summary.recruitButton);
			IList<BuildJob> queue = home.BuildingManager.FindAllBuildingsByTemplateID("human_barracks")[0].unitBuildQueue;
			Assert.Equal(units.Count(u => u.IsDead()), queue.Sum(j => j.Count));
		}
	}

	[Fact]
	public void FindingAMatchWithEveryFactionUntickedIsRefusedAndCostsNothing()
	{
		using (GameBoot boot = Player.Boot()) {
			new OtherDevice(boot, "defender-device");
			Realm home = PlayerDataManager.Instance.GetActiveRealm();
			int gold = home.data.GetStoredQuantity(ResourceCurrency.GOLD);
			PvPHUDPrefabItem matching = Player.OpenMatching();

			// Each faction's card unticks its toggle.
			foreach (GUIButtonToggle toggle in new[] { matching.humanButtonParent, matching.dwarfButtonParent, matching.teguButtonParent }) {
				TestGame.Tap(toggle.GetComponentInChildren<GUIUnitCard>());
				Assert.Equal(GUIButtonToggle.ToggleState.Inactive, toggle.State);
			}
			TestGame.Tap(matching.findMatchBtn);
			EngineHost.RunUntil(() => false, 1f);

			Assert.True(GameBoot.AtHomeRealm());
			Assert.Equal(gold, home.data.GetStoredQuantity(ResourceCurrency.GOLD));
		}
	}

	[Fact]
	public void NextOpponentBeforeTheFirstDeployPaysForAnotherPlayersRealmAndIsRefundedWhenNoneIsLeft()
	{
		using (GameBoot boot = Player.Boot()) {
			OtherDevice first = new OtherDevice(boot, "first-defender-device");
			Realm home = PlayerDataManager.Instance.GetActiveRealm();
			TestGame.Tap(Player.OpenMatching().findMatchBtn);
			CombatBarHUDPrefabItem bar = CombatBar((string)first.Realm["id"]);
			Assert.True((long)boot.Server.State.GetRealm((string)first.Realm["id"])["lockExpiry"] > ServerState.NowMs());

			// Another player's realm is there to fight: the bar's next opponent pays its cost, shown on it, and brings it;
			// the first realm is free again.
			OtherDevice second = new OtherDevice(boot, "second-defender-device");
			int gold = home.data.GetStoredQuantity(ResourceCurrency.GOLD);
			int cost = int.Parse(bar.matchCostLabel.text);
			TestGame.Tap(bar.nextRealmButton);
			bar = CombatBar((string)second.Realm["id"]);
			Assert.Equal(gold - cost, home.data.GetStoredQuantity(ResourceCurrency.GOLD));
			Assert.Equal(0L, (long)boot.Server.State.GetRealm((string)first.Realm["id"])["lockExpiry"]);

			// Both players shield their realms: no opponent is left, the cost comes back and the battle stays, its bar shown.
			foreach (OtherDevice device in new[] { first, second }) {
				JsonNode realm = device.Realm.DeepClone();
				realm["shieldExpiry"] = ServerState.NowMs() + 3600000L;
				device.Call("POST", "/realm/update", new JsonObject { ["realm"] = realm });
			}
			gold = home.data.GetStoredQuantity(ResourceCurrency.GOLD);
			TestGame.Tap(bar.nextRealmButton);
			ActionAckDialog refusal = ErrorSystemManager.Instance.actionAckDialog;
			Assert.True(EngineHost.RunUntil(() => refusal.gameObject.activeSelf, 10f));
			Assert.Equal(gold, home.data.GetStoredQuantity(ResourceCurrency.GOLD));
			Assert.Equal((string)second.Realm["id"], BattleManager.Instance.EnemyRealm.id);
			Assert.True(bar.gameObject.activeInHierarchy);
			TestGame.Tap(ErrorSystemManager.Instance.GetComponentInChildren<Camera>(), refusal.transform.Find("OnClickButton").position);
			Assert.False(refusal.gameObject.activeSelf);
		}
	}

	// The PvP battle on the given realm up, before the first deploy, with its battle bar.
	static CombatBarHUDPrefabItem CombatBar(string realmId)
	{
		Assert.True(EngineHost.RunUntil(() => GameManager.Exists() && GameManager.Instance.CurrentState == GameStates.tilemap_battle_attack
			&& !SceneManager.Instance.ActivelySwitchingScenes && BattleManager.Instance.EnemyRealm.id == realmId, 30f));
		CombatBarHUDPrefabItem bar = (CombatBarHUDPrefabItem)UnityEngine.Object.FindObjectOfType<BattleViewHUDManager>().FindPanel(BattleViewHUDManager.Panels.CombatBars);
		Assert.True(EngineHost.RunUntil(() => bar.gameObject.activeInHierarchy, 10f));
		return bar;
	}
}
