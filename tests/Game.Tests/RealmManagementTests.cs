using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameData;
using GameStart;
using GarleVel.Realm;
using UnityEngine;
using Xunit;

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
		StartGame();
		Assert.True(boot.RunToHomeRealm(90f));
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
		StartGame();
		Assert.True(boot.RunToHomeRealm(90f));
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
		StartGame();
		Assert.True(boot.RunToHomeRealm(90f));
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
		StartGame();
		Assert.True(boot.RunToHomeRealm(90f));
		Dictionary<string, Vector2> live = OnMap();
		// The button bar's realm builder button, tapped again while the HUD is still busy with the prompts it opens with.
		GameObject builderButton = GUIManager.Instance.GetComponentsInChildren<Transform>(true).Single(t => t.name == "RealmBuilderButton").gameObject;
		Assert.True(TapUntil(builderButton, () => GameManager.Instance.IsInRealmBuilderMode));
		GUIRealmBuilderBar bar = GUIRealmBuilderBar.Instance;
		Tap(bar.welcomeDialog.transform.Find("OkButton"));

		// A selected building's remove button takes it out of play, to the bar as a card: the tower, then the storage.
		Building tower = Building("hum_tower"), storage = Building("hum_storage"), mine = Building("hum_gold_mine");
		Remove(tower);
		Remove(storage);
		Assert.True(bar.RealmBuilderIsTileRemoved(tower) && bar.RealmBuilderIsTileRemoved(storage));
		GUIBuildingCard towerCard = bar.GetComponentsInChildren<GUIBuildingCard>().Single(c => c.DummyBuilding.Data.templateId == "hum_tower");

		// Saving under the slot's placeholder name is refused; a typed name saves, and saving over it asks first.
		Save(1, null);
		Answer(PopUpDialogBox.Button.Button1);
		Assert.Empty(bar.SavedLayouts);
		Save(1, "Open");
		Assert.Single(bar.SavedLayouts);
		Save(1, "Open");
		Answer(PopUpDialogBox.Button.Button1);
		Assert.False(bar.saveDialog.gameObject.activeSelf);

		// The tower's card dragged up from the bar onto its old place, where the finger lets go (UICamera's drag messages,
		// then the input state's release of that finger): the tower is back. With the mine out, this layout goes to slot 2.
		Vector3 screen = Camera.main.WorldToScreenPoint(TileMap.Instance.GetWorldPosFromTileLoc(live[tower.Data.id]));
		UICamera.currentTouchID = 0;
		UICamera.currentTouch = new UICamera.MouseOrTouch { pos = screen, delta = new Vector2(0f, 100f), totalDelta = new Vector2(0f, 100f) };
		towerCard.SendMessage("OnDragStart");
		towerCard.SendMessage("OnDrag", new Vector2(0f, 100f));
		UICamera.currentTouch = null;
		BaseBuildingInputStateController input = (BaseBuildingInputStateController)InputManager.Instance.CurrentStateController;
		input.ClickUp(input.Clicks[0]);
		EngineHost.Step();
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

	[Fact]
	public void FirstLaunchPicksAFactionPlaysIntoItsAttackThenSkipsAndTakesAFreeNameIntoItsNewRealm()
	{
		// Another player, whose account the stand-in names "Player 1".
		boot.Server.State.OpenAccount("IOS", "another-device", null, GameServerStandIn.ServerState.NowMs());
		boot.StartFirstLaunch();
		Assert.True(boot.RunToFactionPick(90f));
		Assert.True(PlayerDataManager.Instance.IsFreshPlayer());
		Assert.Equal(GameScene.CreateFactionView, FUXManager.Instance.CurrentStage.gameScene);
		string playerId = PlayerDataManager.Instance.GetAccount().id;

		// The pick starts the tutorial's attack on the orc camp with the dwarf tutorial realm's army; once the battle is
		// loaded, its first dialog waits for a tap, then the next stage for a tap on the warband's card.
		PickFaction("DwarfButton");
		FUXMainDialog main = FUXMainDialogManager.Instance.fuxMainDialog;
		Assert.True(EngineHost.RunUntil(() => main.gameObject.activeSelf && GameManager.Instance.CurrentState == GameStates.tilemap_battle_attack
			&& !SceneManager.Instance.ActivelySwitchingScenes, 30f));
		Assert.Equal((1, "DWARVES"), (FUXManager.Instance.SectionIndex, PlayerPrefs.GetString("fux_faction")));
		Assert.Equal("fux_attack1_with_dwarves", SceneManager.Instance.TargetBattleRealm.id);
		Assert.Equal("fux_default_layout_dwarves", PlayerDataManager.Instance.GetActiveRealm().id);
		Tap(main.button1);
		Assert.Equal(1, FUXManager.Instance.StageIndex);
		Tap(BattleManager.Instance.PlayerTeamWarbands.Values.Single(w => w.name == "Warband").GuiWarbandButton);
		Assert.Equal(2, FUXManager.Instance.StageIndex);

		// Skipped from the battle: the name dialog. Each refused name (the server's name check finds "Player 1" taken)
		// opens it again, and no realm is made.
		Tap(FUXMainDialogManager.Instance.skipButton);
		FUXEndDialogManager end = FUXEndDialogManager.Instance;
		Tap(end.fuxDialogBox.buttonGroup2.transform.Find("Button1"));
		Assert.True(EngineHost.RunUntil(() => end.fuxDialogBox.nicknameGO.activeInHierarchy, 5f));
		foreach (string refused in new[] { " ", "Stupidface", "Player 1" }) {
			EnterName(end, refused);
			EngineHost.RunUntil(() => false, 2f);
			Assert.True(PlayerDataManager.Instance.IsFreshPlayer());
			Assert.True(end.fuxDialogBox.nicknameGO.activeInHierarchy);
		}

		EnterName(end, "Aldric");
		Assert.True(EngineHost.RunUntil(GameBoot.AtHomeRealm, 30f));
		Realm home = PlayerDataManager.Instance.GetActiveRealm();
		Assert.Equal(Faction.DWARVES, home.faction);
		Assert.Equal(playerId, (string)boot.Server.State.GetRealm(home.id)["playerId"]);
		Assert.False(FUXManager.Exists());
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

	private void StartGame()
	{
		boot.Start();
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
			UICamera.Click(button);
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

	// A tap on a button: UICamera sends it OnClick, which runs its onClick with UIButton.current set.
	private static void Tap(Component button)
	{
		UICamera.Click(button.gameObject);
		EngineHost.Step();
	}

	// Where each building of the realm stands on the tile map.
	private static Dictionary<string, Vector2> OnMap()
	{
		return TileMap.Instance.ParentBuildings.GetComponentsInChildren<Building>().ToDictionary(b => b.Data.id, b => b.TileMapBaseLoc);
	}

	// A tap on the building, then on the remove button of its dashboard.
	private static void Remove(Building building)
	{
		Vector3 screen = Camera.main.WorldToScreenPoint(building.transform.position);
		EngineHost.QueueTouch(0, new Vector2(screen.x, screen.y));
		Assert.True(EngineHost.RunUntil(() => building.IsSelected, 2f));
		Tap(GUIManager.Instance.GetComponentsInChildren<GUIDashboardButtonRealmBuilderModeOnly>().First(b => b.button.onClick[0].methodName == "RemoveSelectedBuildingsFromMap"));
	}

	private static Building Building(string templateId)
	{
		return TileMap.Instance.ParentBuildings.GetComponentsInChildren<Building>().Single(b => b.Data.templateId == templateId);
	}

	// The realm builder's Save button, a slot, its name typed in (none: the placeholder stays), then the dialog's Save.
	private static void Save(int slot, string name)
	{
		RealmBuilderSaveDialog dialog = GUIRealmBuilderBar.Instance.saveDialog;
		Tap(GUIRealmBuilderBar.Instance.GetComponentInParent<RealmBuilderBarHUDPrefabItem>().transform.Find("SaveButton"));
		Tap(dialog.transform.Find("saveBtn" + slot));
		if (name != null) {
			dialog.transform.Find("saveBtn" + slot).GetComponentInChildren<UIInput>().value = name;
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

	// The answer to the question the realm's dialog manager shows.
	private static void Answer(PopUpDialogBox.Button button)
	{
		Assert.True(EngineHost.RunUntil(() => DialogManager.Instance.GetComponentsInChildren<PopUpDialogBox>().Length > 0, 5f), "no question asked");
		PopUpDialogBox dialog = DialogManager.Instance.GetComponentsInChildren<PopUpDialogBox>()[0];
		if (button == PopUpDialogBox.Button.Button1) {
			dialog.Button1Clicked();
		} else {
			dialog.Button2Clicked();
		}
		EngineHost.Step();
	}

	// The account as the stand-in holds it.
	private GameServerStandIn.PlayerRecord ServerPlayer()
	{
		GameServerStandIn.PlayerRecord player;
		boot.Server.State.CheckSession(NetworkManager.Instance.GameServer.ActiveSession.token, GameServerStandIn.ServerState.NowMs(), out player);
		return player;
	}

	// Types the name into the nickname field and taps the dialog's OK.
	private static void EnterName(FUXEndDialogManager end, string name)
	{
		end.nicknameInput.value = name;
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
