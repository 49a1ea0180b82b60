using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameData;
using GameStart;
using GarleVel.Battle;
using GarleVel.Realm;
using UnityEngine;
using Xunit;
using static TestGame;

// A player's several realms (Manage Factions: a new realm of each faction in a free slot, switching the active realm), the
// realm builder's layouts, and a new device's first launch into the tutorial, through the start's scenes, panels and
// dialogs and the game-server stand-in.
public class RealmManagementTests : IDisposable
{
	private readonly GameBoot boot = new GameBoot();

	public RealmManagementTests()
	{
		EngineHost.Reset();
		PlayerPrefs.DeleteAll();
		File.Delete(DataPaths.PLAYER_IDENTITY_FILE_PATH);
		Time.captureFramerate = 30;
	}

	public void Dispose()
	{
		// FUXManager.Init turns the session watcher off until the tutorial completes; the next test starts without it.
		SessionActivityWatcher.disabled = false;
		boot.Dispose();
	}

	[Fact]
	public void ManageFactionsListsTheRealmsMakesADwarfAndATeguRealmAndPlaysTheFirstAgain()
	{
		boot.Start();
		Player.Home(boot);
		string firstRealm = PlayerDataManager.Instance.GetActiveRealm().id;

		ManageFactionDialog dialog = OpenManageFactions();
		Assert.Equal(new[] { ManageFactionSlotButton.SlotStatus.REALM, ManageFactionSlotButton.SlotStatus.AVAILABLE, ManageFactionSlotButton.SlotStatus.AVAILABLE },
			dialog.slotButtons.ConvertAll(b => b.Status));
		foreach ((int slot, string faction) in new[] { (2, "DWARVES"), (3, "TEGU") }) {
			Tap(dialog.slotButtons[slot - 1]);
			Tap(dialog.info.newRealmInfoBox.transform.Find("NewRealmButton"));
			Assert.True(EngineHost.RunUntil(GameBoot.AtFactionPick, 30f));
			PickFaction(faction == "DWARVES" ? "DwarfButton" : "TeguButton");
			Assert.True(EngineHost.RunUntil(() => GameBoot.AtHomeRealm() && PlayerDataManager.Instance.GetActiveRealm().data.slot == slot, 30f));

			Realm created = PlayerDataManager.Instance.GetActiveRealm();
			Assert.Same(created, GameManager.Instance.CurrentRealm);
			Assert.Equal((faction, slot), ((string)boot.Server.State.GetRealm(created.id)["faction"], (int)boot.Server.State.GetRealm(created.id)["slot"]));
			Assert.Equal(created.id, ServerPlayer().ActiveRealm);
			dialog = OpenManageFactions();
		}

		Tap(dialog.slotButtons[0]);
		Tap(dialog.info.playRealmInfoBox.transform.Find("PlayButton"));
		Assert.True(EngineHost.RunUntil(() => GameBoot.AtHomeRealm() && GameManager.Instance.CurrentRealm.id == firstRealm, 30f));
		Assert.Equal(firstRealm, ServerPlayer().ActiveRealm);
		Assert.Equal(3, PlayerDataManager.Instance.RealmCount());
	}

	[Fact]
	public void NewRealmInAnOccupiedSlotIsRefusedAndAsksForARestart()
	{
		boot.Start();
		Player.Home(boot);
		Realm home = PlayerDataManager.Instance.GetActiveRealm();

		SceneManager.Instance.TransitionFactionSelect(home.data.slot);
		Assert.True(EngineHost.RunUntil(GameBoot.AtFactionPick, 30f));
		PickFaction("HumanButton");
		GameRestartDialog restart = ErrorSystemManager.Instance.restartDialog;
		Assert.True(EngineHost.RunUntil(() => restart.gameObject.activeSelf, 10f));

		Assert.Equal(1, PlayerDataManager.Instance.RealmCount());
		Assert.Same(home, PlayerDataManager.Instance.GetActiveRealm());
	}

	[Fact]
	public void RealmsTheAccountListsButTheDeviceDoesNotHoldAreLoadedBeforeTheSlotsFill()
	{
		boot.Start();
		Player.Home(boot);
		// A realm of the account that this device has not loaded, as a session reply carrying only the active realm leaves it.
		using (CreateRealmRequest create = new CreateRealmRequest(Faction.HUMANS, 3)) {
			create.SendToServer();
			Assert.True(EngineHost.RunUntil(() => create.IsComplete, 10f));
			PlayerDataManager.Instance.GetAccount().realmIdentifiers.Add(create.response.realmId, create.response.realm.data.identifier.Clone());
		}

		ManageFactionDialog dialog = OpenManageFactions();
		Assert.True(EngineHost.RunUntil(() => dialog.slotButtons[2].Status == ManageFactionSlotButton.SlotStatus.REALM, 10f));
		Assert.Equal(2, PlayerDataManager.Instance.RealmCount());
		Assert.Equal(ManageFactionSlotButton.SlotStatus.AVAILABLE, dialog.slotButtons[1].Status);
	}

	[Fact]
	public void RealmBuilderTakesBuildingsOutSavesDragsOneBackLoadsEachLayoutAndExitsToTheLiveLayout()
	{
		boot.Start();
		Player.Home(boot);
		Dictionary<string, Vector2> live = OnMap();
		// The button bar's realm builder button, tapped again while the HUD is still busy with the prompts it opens with.
		GameObject builderButton = GUIManager.Instance.GetComponentsInChildren<Transform>(true).Single(t => t.name == "RealmBuilderButton").gameObject;
		Assert.True(TapUntil(builderButton, () => GameManager.Instance.IsInRealmBuilderMode));
		GUIRealmBuilderBar bar = GUIRealmBuilderBar.Instance;
		Tap(bar.welcomeDialog.transform.Find("OkButton"));

		// A selected building's remove button takes it out of play, to the bar as a card: the tower, then the storage.
		Building tower = Building("human_tower"), storage = Building("human_gold_storage"), mine = Building("human_gold_mine");
		Vector3 towerAt = tower.transform.position;
		Remove(tower);
		Remove(storage);
		Assert.True(bar.RealmBuilderIsTileRemoved(tower) && bar.RealmBuilderIsTileRemoved(storage));
		GUIBuildingCard towerCard = bar.GetComponentsInChildren<GUIBuildingCard>().Single(c => c.DummyBuilding.Data.templateId == "human_tower");

		// The empty slot shows its prompt from the first opening, and saving under it is refused; a typed name saves, and
		// saving over it asks first.
		Save(1, null);
		Assert.Equal(Localization.Get("realmbuilder.entername"), bar.saveDialog.saveNameLabel1.text);
		Answer();
		Assert.Empty(bar.SavedLayouts);
		Save(1, "Open");
		Assert.Single(bar.SavedLayouts);
		Save(1, "Open");
		Answer();
		Assert.False(bar.saveDialog.gameObject.activeSelf);

		// The tower's card dragged up from the bar by a finger, which lets go where the tower stood: the tower is back. With
		// the mine out, this layout goes to slot 2.
		Vector3 card = NGUITools.FindCameraForLayer(towerCard.gameObject.layer).WorldToScreenPoint(towerCard.transform.position);
		Vector3 stood = Camera.main.WorldToScreenPoint(towerAt);
		Vector2[] drag = new Vector2[12];
		for (int i = 0; i < drag.Length; i++) {
			drag[i] = Vector2.Lerp(new Vector2(card.x, card.y), new Vector2(stood.x, stood.y), Math.Min(1f, i / 10f));
		}
		EngineHost.QueueTouch(0, drag);
		for (int i = 0; i < 20; i++) {
			EngineHost.Step();
		}
		Assert.False(bar.RealmBuilderIsTileRemoved(tower));
		Remove(mine);
		Save(2, "Tower");

		Load(1);
		Assert.Equal(new[] { true, true, false }, new[] { tower, storage, mine }.Select(bar.RealmBuilderIsTileRemoved));
		Load(2);
		Assert.Equal(new[] { false, true, true }, new[] { tower, storage, mine }.Select(bar.RealmBuilderIsTileRemoved));

		Tap(bar.GetComponentInParent<RealmBuilderBarHUDPrefabItem>().exitGo.transform.Find("ExitButton"));
		Assert.True(EngineHost.RunUntil(() => !GameManager.Instance.IsInRealmBuilderMode, 5f));
		Assert.Equal(live, OnMap());
	}

	// A first launch's tutorial by taps, from the faction pick (the dwarves) to its first quest's battle, its dialog read;
	// the player's id.
	private string TutorialToItsQuestBattle()
	{
		boot.StartFirstLaunch();
		Assert.True(boot.RunToFactionPick(90f));
		Assert.True(PlayerDataManager.Instance.IsFreshPlayer());
		Assert.Equal(GameScene.CreateFactionView, FUXManager.Instance.CurrentStage.gameScene);
		string playerId = PlayerDataManager.Instance.GetAccount().id;

		// The pick starts the attack on the orc camp with the dwarf tutorial realm's army, its first dialog waiting for a tap.
		PickFaction("DwarfButton");
		Assert.True(EngineHost.RunUntil(() => GameManager.Exists() && GameManager.Instance.CurrentState == GameStates.tilemap_battle_attack && !SceneManager.Instance.ActivelySwitchingScenes
			&& FUXMainDialogManager.Instance.fuxMainDialog.button1.gameObject.activeInHierarchy, 30f));
		Assert.Equal(("DWARVES", "fux_attack1_with_dwarves"), (PlayerPrefs.GetString("fux_faction"), SceneManager.Instance.TargetBattleRealm.id));
		Assert.Equal("fux_default_layout_dwarves", PlayerDataManager.Instance.GetActiveRealm().id);
		NextDialog(1, 1);
		// The warband's card, then the map: it deploys where the tutorial puts it. A finger held on one of its units and
		// drawn to the stronghold sends it there; its first blow moves on to the spell.
		Tap(Warband("Warband").GuiWarbandButton);
		Stage(1, 2);
		TapTile(new Vector2(40, 40));
		Stage(1, 3);
		Building stronghold = BattleManager.Instance.GetEntitiesForTeam(Team.Enemy).OfType<Building>().Single(b => b.HasTag("stronghold"));
		Draw(Warband("Warband").LeadUnit.transform.position, stronghold.transform.position);
		Stage(1, 5, 30f);
		Tap(GUISpellBattlebar.Instance.Buttons[0]);
		Stage(1, 6);
		TapTile(new Vector2(40, 40));
		Stage(1, 7);
		Tap(Warband("Siege").GuiWarbandButton);
		Stage(1, 8);
		TapTile(new Vector2(40, 40));
		// The camp's war tower has the last word: the battle ends with the stronghold down.
		Stage(1, 10, 60f);
		Assert.False(stronghold.IsAlive());
		NextDialog(2, 0, 60f);

		// The home realm: the summon gate, three dialogs, then the buildings come back one by one.
		Assert.True(EngineHost.RunUntil(() => GameBoot.AtHomeRealm() && FUXMainDialogManager.Instance.fuxMainDialog.button1.gameObject.activeInHierarchy, 30f));
		NextDialog(2, 1);
		TapBuilding("summon_gate");
		Stage(2, 2);
		NextDialog(2, 3);
		NextDialog(2, 4);
		NextDialog(2, 5);
		Stage(2, 6, 20f);
		// Four buildings bought in the shop: the bar's shop button, the card, the yes over the building where the tutorial
		// places it, and the dashboard's pay-to-finish button.
		Realm fux = PlayerDataManager.Instance.GetActiveRealm();
		foreach (string bought in new[] { "dwarf_gold_mine", "dwarf_gold_storage", "dwarf_ironite_mine", "dwarf_ironite_storage" }) {
			int stage = FUXManager.Instance.StageIndex;
			TestGame.Tap(GUIManager.Instance.GetComponentInChildren<HUDRealmBuilding>().bottomRightShopGO.transform);
			Stage(2, stage + 1);
			GUIStoreItem card = null;
			Assert.True(EngineHost.RunUntil(() => (card = Hud.StoreController.GetComponentsInChildren<GUIStoreItem>().FirstOrDefault(c => c.ItemTemplate.Id == bought)) != null, 5f));
			TestGame.Tap(card);
			Stage(2, stage + 2);
			HUDYesNoPopup yes = UnityEngine.Object.FindObjectsOfType<HUDYesNoPopup>().First(p => p.Type == HUDYesNoPopup.HUDYesNoPopupType.Yes);
			TestGame.Tap(Camera.main, yes.yesLayer.transform.position);
			Stage(2, stage + 4);
			TapDashboardButton(b => b is PayToFinishDashboardButton, stage + 5);
			Assert.Equal(BuildingInstance.Status.Operating, fux.BuildingManager.FindAllBuildingsByTemplateID(bought).Last().status);
		}
		// The bastion: its dashboard's units button, five taps on its unit card; then the raiders' attack on the realm.
		NextDialog(2, 27);
		TapBuilding("bastion");
		Stage(2, 28);
		TapDashboardButton(b => b is BastionDashboardButton, 29);
		Recruit(30);
		Stage(2, 34, 60f);
		// The barracks: its dashboard's train button and five taps on its unit card.
		NextDialog(2, 35);
		TapBuilding("barracks");
		Stage(2, 36);
		TapDashboardButton(b => b.GetComponent<RealmViewHUDTrigger>()?.targetPanel == RealmViewHUDManager.Panels.Training, 37);
		Recruit(38);
		Stage(2, 39);
		// The quest button, the first quest's node on the map, and its attack button.
		TestGame.Tap(GUIManager.Instance.GetComponentInChildren<HUDRealmBuilding>().bottomLeftQuestGO.transform);
		Stage(2, 40);
		QuestMapBattleUINode node = UnityEngine.Object.FindObjectsOfType<QuestMapBattleUINode>().Single(n => n.node == FUXManager.Instance.FUX_CanOnlySelectQuestBattleNode);
		TestGame.Tap(Camera.main, node.transform.position);
		Stage(2, 41);
		TestGame.Tap(((WorldMapHUDManager)Hud.GetPanel(RealmViewHUDManager.Panels.WorldMap)).attackButton);

		// The first quest: its dialog.
		Stage(3, 0, 30f);
		Assert.True(EngineHost.RunUntil(() => GameManager.Exists() && GameManager.Instance.CurrentState == GameStates.tilemap_battle_attack && !SceneManager.Instance.ActivelySwitchingScenes
			&& FUXMainDialogManager.Instance.fuxMainDialog.button1.gameObject.activeInHierarchy, 30f));
		Assert.Equal("NODEv2_0", BattleManager.Instance.CurrentQuestInfo.QuestId);
		NextDialog(3, 1);
		return playerId;
	}

	[Fact]
	public void FirstLaunchPlaysTheWholeTutorialByTapsThenTakesAFreeNameIntoItsNewRealm()
	{
		// Another player, whose account the stand-in names "Player 1".
		boot.Server.State.OpenAccount("IOS", "another-device", null, GameServerStandIn.ServerState.NowMs());
		string playerId = TutorialToItsQuestBattle();
		// Each warband's card and a tap on the map, until the battle's summary.
		int y = 40;
		foreach (Warband warband in BattleManager.Instance.PlayerTeamWarbands.Values.ToList()) {
			Tap(warband.GuiWarbandButton);
			TapTile(new Vector2(36, y += 8));
			Pause();
		}
		Stage(3, 2, 300f);
		BattleEndHUDPrefabItem summary = (BattleEndHUDPrefabItem)UnityEngine.Object.FindObjectOfType<BattleViewHUDManager>().FindPanel(BattleViewHUDManager.Panels.BattleSummaryScreen);
		Assert.True(EngineHost.RunUntil(() => summary.gameObject.activeInHierarchy && summary.continueButton.isEnabled, 60f));
		// The loot the summary shows (its tally spaces the thousands).
		(int gold, int ironite) shown = (int.Parse(summary.goldLootLabel_pve.text.Replace(" ", "")), int.Parse(summary.ironiteLootLabel_pve.text.Replace(" ", "")));
		TestGame.Tap(summary.continueButton);

		// Home again: the protection button, the farewell, then the faction confirmed and the name entered.
		Stage(4, 0, 60f);
		Assert.True(EngineHost.RunUntil(() => GameBoot.AtHomeRealm() && FUXMainDialogManager.Instance.fuxMainDialog.button1.gameObject.activeInHierarchy, 30f));
		NextDialog(4, 1);
		TestGame.Tap(GUIManager.Instance.GetComponentInChildren<HUDRealmBuilding>().topLeftProtectionGO.GetComponentInChildren<ELNERO_UIButton>());
		Stage(4, 2);
		NextDialog(4, 3);
		FUXEndDialogManager end = FUXEndDialogManager.Instance;
		Assert.True(EngineHost.RunUntil(() => end.fuxDialogBox.buttonGroup2.activeInHierarchy, 5f));
		Tap(end.fuxDialogBox.buttonGroup2.transform.Find("Button1"));
		Assert.True(EngineHost.RunUntil(() => end.fuxDialogBox.nicknameGO.activeInHierarchy, 5f));

		// Each refused name (empty, profane, and "Player 1", which the server's name check finds taken) opens the name
		// dialog again, and no realm is made.
		foreach (string refused in new[] { " ", "Stupidface", "Player 1" }) {
			EnterName(end, refused);
			Answer();
			Assert.True(PlayerDataManager.Instance.IsFreshPlayer());
			Assert.True(end.fuxDialogBox.nicknameGO.activeInHierarchy);
		}

		EnterName(end, "Aldric");
		Assert.True(EngineHost.RunUntil(() => !FUXManager.Exists() && GameBoot.AtHomeRealm() && GameManager.Instance.CurrentRealm == PlayerDataManager.Instance.GetActiveRealm(), 30f));
		Realm home = PlayerDataManager.Instance.GetActiveRealm();
		Assert.Equal(Faction.DWARVES, home.faction);
		Assert.Equal(playerId, (string)boot.Server.State.GetRealm(home.id)["playerId"]);
		// The starter realm's 1000 gold and 1000 ironite and the quest's loot the summary showed, on the device and the
		// server; the quest keeps what its reward has left, none below zero.
		(int, int) expected = (1000 + shown.gold, 1000 + shown.ironite);
		Assert.Equal(expected, (home.data.GetStoredQuantity(ResourceCurrency.GOLD), home.data.GetStoredQuantity(ResourceCurrency.IRONITE)));
		Assert.True(EngineHost.RunUntil(() => ((int)boot.Server.State.GetRealm(home.id)["resources"]["gold"], (int)boot.Server.State.GetRealm(home.id)["resources"]["ironite"]).Equals(expected), 10f));
		QuestStatus quest = home.CampaignManager.LookupQuestStatus("NODEv2_0");
		Assert.True(quest.GoldRemaining >= 0 && quest.IroniteRemaining >= 0, "quest left " + quest.GoldRemaining + " gold, " + quest.IroniteRemaining + " ironite");
		Assert.Equal(quest.GoldRemaining + "|" + quest.IroniteRemaining, string.Join("|", ((string)boot.Server.State.GetRealm(home.id)["campaign"]["quests"]["NODEv2_0"]).Split('|')[1..3]));
		Assert.False(FUXManager.Exists());
		// The name box went with the tutorial: no closing dialog is left over the home realm.
		Assert.True(end == null && !FUXEndDialogManager.Exists() && UnityEngine.Object.FindObjectOfType<FUXPopupDialogBox>() == null);
		Assert.Equal(1, PlayerPrefs.GetInt("fux_iscomplete"));
		EngineHost.RunUntil(() => false, 2f);
		Assert.Equal("Aldric", ServerAccount().name);

		// A later launch (the game restarted) goes straight to the new home realm.
		SceneManager.Instance.RestartGame();
		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "SplashScreenView", 10f));
		Assert.True(boot.RunToHomeRealm(90f));
		Assert.Equal(home.id, PlayerDataManager.Instance.GetActiveRealm().id);
		Assert.False(FUXManager.Exists());
	}

	// The tutorial skipped in its quest's battle: the realm is made, and the next battle's end comes to its summary.
	[Fact]
	public void TutorialSkippedInItsQuestBattleLeavesTheNextBattleItsSummary()
	{
		TutorialToItsQuestBattle();
		// The skip button, yes to the skip and to the faction, then a name.
		Tap(FUXMainDialogManager.Instance.skipButton);
		FUXEndDialogManager end = FUXEndDialogManager.Instance;
		Assert.True(EngineHost.RunUntil(() => end.fuxDialogBox.buttonGroup2.activeInHierarchy, 5f));
		Tap(end.fuxDialogBox.buttonGroup2.transform.Find("Button1"));
		Pause();
		Assert.True(EngineHost.RunUntil(() => end.fuxDialogBox.buttonGroup2.activeInHierarchy, 5f));
		Tap(end.fuxDialogBox.buttonGroup2.transform.Find("Button1"));
		Assert.True(EngineHost.RunUntil(() => end.fuxDialogBox.nicknameGO.activeInHierarchy, 5f));
		EnterName(end, "Aldric");
		Assert.True(EngineHost.RunUntil(() => !FUXManager.Exists(), 30f));
		Player.Home(boot);

		// The first quest again from the quest map, and a retreat.
		TestGame.Tap(GUIManager.Instance.GetComponentInChildren<HUDRealmBuilding>().bottomLeftQuestGO.transform);
		QuestMapBattleUINode node = null;
		Assert.True(EngineHost.RunUntil(() => (node = UnityEngine.Object.FindObjectsOfType<QuestMapBattleUINode>().FirstOrDefault(n => n.node.ID == "NODEv2_0")) != null, 10f));
		TestGame.Tap(Camera.main, node.transform.position);
		TestGame.Tap(((WorldMapHUDManager)Hud.GetPanel(RealmViewHUDManager.Panels.WorldMap)).attackButton);
		Player.DeployWhenTheBattleIsUp();
		TestGame.Tap(UnityEngine.Object.FindObjectOfType<RetreatFromCombat>());
		TestGame.Tap(DialogManager.Instance.GetComponentInChildren<PopUpDialogBox>().buttonGroup2Button1);
		BattleEndHUDPrefabItem summary = (BattleEndHUDPrefabItem)UnityEngine.Object.FindObjectOfType<BattleViewHUDManager>().FindPanel(BattleViewHUDManager.Panels.BattleSummaryScreen);
		Assert.True(EngineHost.RunUntil(() => summary.gameObject.activeInHierarchy && summary.continueButton.isEnabled, 20f));
	}

	// Frames until the tutorial is at the stage, then the second a player takes to read it.
	private static void Stage(int section, int stage, float seconds = 10f)
	{
		Assert.True(EngineHost.RunUntil(() => FUXManager.Instance.SectionIndex == section && FUXManager.Instance.StageIndex == stage, seconds),
			"tutorial at " + FUXManager.Instance.SectionIndex + "/" + FUXManager.Instance.StageIndex + ", not " + section + "/" + stage);
		Pause();
	}

	private static void Pause()
	{
		for (int i = 0; i < 30; i++) {
			EngineHost.Step();
		}
	}

	// The tap on the tutorial's dialog that moves it on to the stage.
	private static void NextDialog(int section, int stage, float seconds = 10f)
	{
		Tap(FUXMainDialogManager.Instance.fuxMainDialog.button1);
		Stage(section, stage, seconds);
	}

	private static Warband Warband(string name)
	{
		return BattleManager.Instance.PlayerTeamWarbands.Values.Single(w => w.name == name);
	}

	private static RealmViewHUDManager Hud
	{
		get { return GUIManager.Instance.GetComponentInChildren<RealmViewHUDManager>(); }
	}

	private static void TapTile(Vector2 tile)
	{
		TestGame.Tap(Camera.main, TileMap.Instance.GetWorldPosFromTileLoc(tile));
	}

	// The first building of the tutorial realm with the tag.
	private static void TapBuilding(string tag)
	{
		TestGame.Tap(Camera.main, PlayerDataManager.Instance.GetActiveRealm().BuildingManager.FindFirstBuildingByTag(tag).buildingTile.transform.position);
	}

	// The selected building's dashboard button once the tutorial's arrow points at it.
	private static void TapDashboardButton(Func<GUIDashboardButton, bool> pick, int stage)
	{
		GUIDashboardButton button = null;
		Assert.True(EngineHost.RunUntil(() => (button = FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons.FirstOrDefault(pick)) != null
			&& button.button.isEnabled && FUXMainDialogManager.Instance.pointyArrow.activeSelf, 5f));
		TestGame.Tap(button);
		Stage(2, stage);
	}

	// Five taps on the training panel's unit card, which the tutorial leaves alone in the panel.
	private static void Recruit(int stage)
	{
		GUIUnitCard card = FUXManager.Instance.cachedHUDBuildUnitsPanel.TemplateCards[0];
		for (int i = 0; i < 5; i++) {
			TestGame.Tap(card);
		}
		Stage(2, stage);
	}

	// A finger held on the first place, then drawn to the second, and lifted there.
	private static void Draw(Vector3 from, Vector3 to)
	{
		List<Vector2> path = new List<Vector2>();
		for (int i = 0; i <= 21; i++) {
			Vector3 screen = Camera.main.WorldToScreenPoint(Vector3.Lerp(from, to, Math.Min(1f, Math.Max(0, i - 5) / 15f)));
			path.Add(new Vector2(screen.x, screen.y));
		}
		EngineHost.QueueTouch(0, path.ToArray());
		for (int i = 0; i < 25; i++) {
			EngineHost.Step();
		}
	}

	// The button bar's Manage Factions button, tapped until the HUD shows the panel.
	private static ManageFactionDialog OpenManageFactions()
	{
		RealmViewHUDTrigger button = GUIManager.Instance.GetComponentsInChildren<RealmViewHUDTrigger>(true).Single(t => t.targetPanel == RealmViewHUDManager.Panels.ManageFaction);
		Assert.True(TapUntil(button.gameObject, () => GUIManager.Instance.GetComponentInChildren<ManageFactionDialog>() != null));
		return GUIManager.Instance.GetComponentInChildren<ManageFactionDialog>();
	}

	// Taps the button, then again after the two thirds of a second a player waits, until the tap has its effect.
	private static bool TapUntil(GameObject button, Func<bool> done)
	{
		for (int tries = 0; tries < 10 && !done(); tries++) {
			Tap(button.transform);
			EngineHost.RunUntil(done, 0.7f);
		}
		return done();
	}

	// A faction button of the faction screen, then Yes in the popup that asks to confirm it.
	private static void PickFaction(string button)
	{
		Tap(UnityEngine.Object.FindObjectOfType<FactionSelect>().transform.Find(button));
		Tap(FUXPopupDialogManager.Instance.fuxDialogBox.buttonGroup2.transform.Find("Button1"));
	}

	// Where each building of the realm stands on the tile map.
	private static Dictionary<string, Vector2> OnMap()
	{
		return TileMap.Instance.ParentBuildings.GetComponentsInChildren<Building>().ToDictionary(b => b.Data.id, b => b.TileMapBaseLoc);
	}

	// A tap on the building, then on the remove button of its dashboard.
	private static void Remove(Building building)
	{
		Tap(Camera.main, building.transform.position);
		Assert.True(EngineHost.RunUntil(() => building.IsSelected, 2f));
		Tap(GUIManager.Instance.GetComponentsInChildren<GUIDashboardButtonRealmBuilderModeOnly>().First(b => b.button.onClick[0].methodName == "RemoveSelectedBuildingsFromMap"));
	}

	private static Building Building(string templateId)
	{
		return TileMap.Instance.ParentBuildings.GetComponentsInChildren<Building>().Single(b => b.Data.templateId == templateId);
	}

	// The realm builder's Save button, a slot, its name typed in after a tap on its field (none: the placeholder stays),
	// then the dialog's Save.
	private static void Save(int slot, string name)
	{
		RealmBuilderSaveDialog dialog = GUIRealmBuilderBar.Instance.saveDialog;
		Tap(GUIRealmBuilderBar.Instance.GetComponentInParent<RealmBuilderBarHUDPrefabItem>().transform.Find("SaveButton"));
		Tap(dialog.transform.Find("saveBtn" + slot));
		if (name != null) {
			Tap(dialog.transform.Find("saveBtn" + slot).GetComponentInChildren<UIInput>());
			TestGame.Type(name);
		}
		Tap(dialog.mainSaveButton);
	}

	private static void Load(int slot)
	{
		RealmBuilderLoadDialog dialog = GUIRealmBuilderBar.Instance.loadDialog;
		Tap(GUIRealmBuilderBar.Instance.GetComponentInParent<RealmBuilderBarHUDPrefabItem>().transform.Find("LoadButton"));
		Tap(dialog.transform.Find("loadBtn" + slot));
		Tap(dialog.mainLoadButton);
		Assert.True(EngineHost.RunUntil(() => !dialog.gameObject.activeSelf, 2f));
	}

	// The first answer (OK, or Yes) to the question the realm's dialog manager shows.
	private static void Answer()
	{
		Assert.True(EngineHost.RunUntil(() => DialogManager.Instance.GetComponentsInChildren<PopUpDialogBox>().Length > 0, 5f), "no question asked");
		PopUpDialogBox dialog = DialogManager.Instance.GetComponentsInChildren<PopUpDialogBox>()[0];
		Tap(dialog.buttonGroup2.activeInHierarchy ? dialog.buttonGroup2Button1.transform : dialog.buttonGroup1.transform);
	}

	// The account as the stand-in holds it.
	private GameServerStandIn.PlayerRecord ServerPlayer()
	{
		GameServerStandIn.PlayerRecord player;
		boot.Server.State.CheckSession(NetworkManager.Instance.GameServer.ActiveSession.token, GameServerStandIn.ServerState.NowMs(), out player);
		return player;
	}

	// A tap on the nickname field, the name typed into it, then the dialog's OK.
	private static void EnterName(FUXEndDialogManager end, string name)
	{
		Tap(end.nicknameInput);
		TestGame.Type(name);
		Tap(end.fuxDialogBox.buttonGroup1.transform.Find("Button1"));
	}

	// The account as the server holds it, read with the game's own account lookup.
	private static GarleVel.Player.PlayerAccount ServerAccount()
	{
		using (PlayerAccountLookupRequest lookup = new PlayerAccountLookupRequest(PlayerDataManager.Instance.GetAccount().name)) {
			lookup.SendToServer();
			Assert.True(EngineHost.RunUntil(() => lookup.IsComplete, 10f));
			Assert.NotNull(lookup.response.account);
			return lookup.response.account;
		}
	}
}
