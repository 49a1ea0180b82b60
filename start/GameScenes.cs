using System.Collections.Generic;
using GameData;
using UnityEngine;

namespace GameStart
{
	/// <summary>
	/// The scenes of the game's build, in build-index order, each built the way its scene file would hold it: the root
	/// objects and the game's own components that the code looks up, with their inspector references (no art).
	/// Each part of the game adds its own scenes, realm-scene objects and realm HUD panels in GameScenes.<Part>.cs.
	/// </summary>
	public static partial class GameScenes
	{
		/// <summary>
		/// The panel depths of the realm's dialog manager, above the HUD's panels, and of the error system, above every
		/// panel and dialog of the scenes (the tutorial's among them).
		/// </summary>
		public const int DIALOG_DEPTH = 20;
		public const int ERROR_DEPTH = 50;

		static partial void EconomyScenes();
		static partial void BattleScenes();
		static partial void SocialScenes();
		static partial void StoreScenes();
		static partial void AccountScenes();
		static partial void RealmsScenes();

		// Called with the realm scene's GameManager root still inactive and its HUD built, before the scene wakes.
		static partial void EconomyRealmView(GameObject gameManager, RealmViewHUDManager hud);
		static partial void BattleRealmView(GameObject gameManager, RealmViewHUDManager hud);
		static partial void SocialRealmView(GameObject gameManager, RealmViewHUDManager hud);
		static partial void StoreRealmView(GameObject gameManager, RealmViewHUDManager hud);
		static partial void AccountRealmView(GameObject gameManager, RealmViewHUDManager hud);
		static partial void RealmsRealmView(GameObject gameManager, RealmViewHUDManager hud);

		// Called after the splash scene's objects are built: the tutorial's managers, kept across scenes.
		static partial void RealmsSplash();

		public static void Register()
		{
			EngineHost.RegisterScene("PreSpashScreen", BuildPreSplash);
			EngineHost.RegisterScene("SplashScreenView", BuildSplash);
			EngineHost.RegisterScene("CleanupScene", BuildCleanup);
			EngineHost.RegisterScene("RealmView", BuildRealmView);
			// The rest of the build's scene list, so that each scene keeps its build index whichever part builds it.
			foreach (string scene in new[] { "BattleView", "IntroMovieView", "FactionSelect", "ReplayView" }) {
				EngineHost.RegisterScene(scene, BuildCleanup);
			}
			EconomyScenes();
			BattleScenes();
			SocialScenes();
			StoreScenes();
			AccountScenes();
			RealmsScenes();
		}

		// Scene 0: only hands over to the splash scene.
		private static void BuildPreSplash()
		{
			GameObject root = Inactive("OBBDownloader");
			root.AddComponent<GoogleOBBDownloader>();
			root.SetActive(true);
		}

		// Nothing stays in the cleanup scene; loading it drops the previous scene.
		private static void BuildCleanup()
		{
		}

		private static void BuildSplash()
		{
			GameObject tweakablesObject = Inactive("Tweakables");
			Tweakables tweakables = tweakablesObject.AddComponent<Tweakables>();
			// Templates come from the game's own folder (src/GameData/Templates), not from a downloaded zip.
			tweakables.Gameplay.downloadGameContent = false;
			// The quest map opens the campaign's nodes as the player wins them, not all at once as a debug build may.
			tweakables.QuestMap.showAllQuests = false;
			tweakables.Taunts.predefinedMessageLocalizationKeys = new List<string> { "tauntDialog.message.1", "tauntDialog.message.2", "tauntDialog.message.3" };
			tweakablesObject.SetActive(true);

			BuildTransitionManager();
			BuildErrorSystem();

			Single<BIManager>("BIManager");
			Single<FacebookManager>("FacebookManager");
			Single<ELNERO_GameCenterManager>("GameCenterManager");
			Single<SocialNetworkManager>("SocialNetworkManager");
			Single<AppReviewManager>("AppReviewManager");
			Single<BattlegroundsRules>("BattlegroundsRules");
			Single<ChangeWatcher>("ChangeWatcher");
			Single<SessionActivityWatcher>("SessionActivityWatcher").heartbeatEnabled = true;

			GameObject audio = Inactive("MasterAudio");
			audio.AddComponent<MasterAudio>();
			Child(audio, "PlaylistController").AddComponent<PlaylistController>();
			audio.SetActive(true);

			GameObject splash = Inactive("SplashScreen");
			SplashScreenController controller = splash.AddComponent<SplashScreenController>();
			GameObject containerObject = Child(splash, "SplashScreenDefault");
			containerObject.SetActive(false);
			SplashScreenContainer container = containerObject.AddComponent<SplashScreenContainer>();
			container.backgroundTexture = Child(containerObject, "Background");
			container.backgroundTexture.AddComponent<UITexture>();
			GameObject logo = Child(containerObject, "Logo");
			logo.AddComponent<UITexture>();
			logo.SetActive(false);
			container.splashScreenLogos = new List<GameObject> { logo };
			controller.splashScreenDefault = container;
			splash.SetActive(true);
			RealmsSplash();
		}

		private static void BuildTransitionManager()
		{
			GameObject root = Inactive("TransitionManager");
			TransitionManager transition = root.AddComponent<TransitionManager>();
			GameObject cameraObject = Child(root, "TransitionCamera");
			GuiCamera(cameraObject).depth = 2f;
			transition.transitionCamera = cameraObject.AddComponent<UICamera>();
			transition.loadingHud = Child(root, "LoadingHUD");
			transition.gameTipsBox = Child(transition.loadingHud, "TipsBox");
			transition.progressBar = Child(transition.loadingHud, "ProgressBar").AddComponent<UISlider>();
			transition.loadingLabel = Child(transition.loadingHud, "LoadingLabel").AddComponent<ELNERO_UILabel>();
			transition.hintsLabel = Child(transition.gameTipsBox, "HintsLabel").AddComponent<ELNERO_UILabel>();
			transition.buildLabel = Child(transition.loadingHud, "BuildLabel").AddComponent<ELNERO_UILabel>();
			transition.blackBackground = Background(transition.loadingHud, "BlackBackground");
			transition.genericBackground = Background(transition.loadingHud, "GenericBackground");
			transition.pvpbgBackground = Background(transition.loadingHud, "PvPBGBackground");
			transition.loadingHud.SetActive(false);
			root.SetActive(true);
		}

		private static GameObject Background(GameObject parent, string name)
		{
			GameObject background = Child(parent, name);
			Child(background, "Image").AddComponent<UITexture>();
			return background;
		}

		/// <summary>
		/// The error system's dialogs in front of every scene, with their camera (tagged for InputManager, which leaves
		/// taps on them to the interface) and each button calling its dialog's handler.
		/// </summary>
		private static void BuildErrorSystem()
		{
			GameObject root = Inactive("ErrorSystemManager");
			root.layer = GamePrefabs.UILayer;
			root.transform.position = new Vector3(0f, 0f, -20f);
			GameObject cameraObject = Child(root, "ErrorSystemCamera");
			cameraObject.tag = "ErrorSystem";
			GuiCamera(cameraObject).depth = 3f;
			cameraObject.AddComponent<UICamera>();
			ErrorSystemManager errors = root.AddComponent<ErrorSystemManager>();
			errors.restartDialog = Dialog<GameRestartDialog>(root, "RestartDialog");
			ErrorButton(errors.restartDialog.buttonLabel, errors.restartDialog, "OnClick");
			errors.inProgressDialog = Dialog<InProgressDialog>(root, "InProgressDialog");
			GamePrefabs.Tappable(errors.inProgressDialog.cancelBtn.gameObject, errors, "HideInProgressDialog");
			errors.purchaseFailureDialog = Dialog<PurchaseFailureDialog>(root, "PurchaseFailureDialog");
			// On Android the dialog shows the system's alert instead of its own button, and the support mail that the
			// alert's button starts runs on the dialog's object: the object is active, its button hidden.
			ErrorButton(errors.purchaseFailureDialog.buttonLabel, errors.purchaseFailureDialog, "OnClick").SetActive(false);
			errors.purchaseFailureDialog.gameObject.SetActive(true);
			errors.updateDialog = Dialog<GameUpdateDialog>(root, "UpdateDialog");
			ErrorButton(errors.updateDialog.soloUpdateButtonLabel, errors.updateDialog, "OnUpdateClick");
			ErrorButton(errors.updateDialog.updateButtonLabel, errors.updateDialog, "OnUpdateClick").transform.localPosition += Vector3.left * 150f;
			ErrorButton(errors.updateDialog.skipButtonLabel, errors.updateDialog, "OnSkipClick").transform.localPosition += Vector3.right * 150f;
			errors.actionAckDialog = Dialog<ActionAckDialog>(root, "ActionAckDialog");
			ErrorButton(errors.actionAckDialog.buttonLabel, errors.actionAckDialog, "OnClick");
			errors.downloadFailedDialogue = Dialog<DownloadFailedDialog>(root, "DownloadFailedDialog");
			ErrorButton(errors.downloadFailedDialogue.RetryBtnLabel, errors.downloadFailedDialogue, "OnClickRetry").transform.localPosition += Vector3.left * 150f;
			ErrorButton(errors.downloadFailedDialogue.ReportBtnLabel, errors.downloadFailedDialogue, "OnClickReport").transform.localPosition += Vector3.right * 150f;
			errors.underAttackDialog = Dialog<UnderAttackDialog>(root, "UnderAttackDialog");
			GamePrefabs.Tappable(errors.underAttackDialog.button.gameObject, errors.underAttackDialog, "OnClick");
			errors.bannedDialog = Dialog<PlayerBannedDialog>(root, "BannedDialog");
			GamePrefabs.Tappable(errors.bannedDialog.ReportBtn.gameObject, errors.bannedDialog, "OnClickReport");
			// The text, colour and button styles that every scene's labels and buttons read, kept with the error system.
			LabelStyles(Child(root, "LabelTextStyles").AddComponent<LabelTextStyles>());
			// Above the dialog manager's dialogs and every panel of the scenes.
			GamePrefabs.Above(root, ERROR_DEPTH);
			root.SetActive(true);
		}

		// A button of an error dialog holding its caption, below the text, calling the dialog's handler.
		private static GameObject ErrorButton(ELNERO_UILabel caption, MonoBehaviour dialog, string handler)
		{
			GameObject button = Child(dialog.gameObject, handler + "Button");
			button.transform.localPosition = new Vector3(0f, -100f, 0f);
			GamePrefabs.Tappable(button, dialog, handler);
			caption.transform.parent = button.transform;
			return button;
		}

		// A dialog of the error system, hidden until shown, with its labels, buttons and sprites.
		private static T Dialog<T>(GameObject parent, string name) where T : Component
		{
			GameObject dialog = Child(parent, name);
			dialog.SetActive(false);
			return GamePrefabs.Wire(dialog.AddComponent<T>(), 1);
		}

		private static void BuildRealmView()
		{
			Single<RealmViewController>("RealmViewController");

			GameObject root = TileMapScene<BaseBuildingInputStateController>();
			// The other input states of the realm: placing a new building (with its yes/no buttons), the quest map and the
			// battlegrounds map.
			GameObject input = root.GetComponentInChildren<InputManager>(true).gameObject;
			BaseInitialBuildingPlacementStateController placement = InputState<BaseInitialBuildingPlacementStateController>(input);
			placement.yesNoPrototype = YesNoPopup(placement.gameObject);
			InputState<InputStateQuestMapController>(input);
			InputState<InputStateBattlegroundsMapController>(input);
			Child(root, "BuildingPopupManager").AddComponent<BuildingPopupManager>();
			Child(root, "RealmUnitManager").AddComponent<RealmUnitManager>();
			RealmViewHUDManager hud = BuildRealmHud(root.GetComponentInChildren<GUIManager>(true).gameObject);
			// The quest and battlegrounds map, which hides itself on its first frame until the map is opened.
			GameObject questMap = Child(root, "QuestMap");
			questMap.AddComponent<QuestMap>();
			Child(root, "AxialHexGrid").AddComponent<AxialHexGrid>();
			EconomyRealmView(root, hud);
			BattleRealmView(root, hud);
			SocialRealmView(root, hud);
			StoreRealmView(root, hud);
			AccountRealmView(root, hud);
			RealmsRealmView(root, hud);
			// Whatever the parts hung under the interface is on its layer, as the prefabs and scene would hold it.
			NGUITools.SetLayer(hud.transform.parent.gameObject, GamePrefabs.UILayer);
			foreach (HUDPrefabItem panel in hud.childPrefabs) {
				NGUITools.SetLayer(panel.gameObject, GamePrefabs.UILayer);
			}
			root.SetActive(true);

			BuildDialogManager();
		}

		// An input state under InputManager, raycasting the tile items' layer.
		private static T InputState<T>(GameObject input) where T : InputStateTileMapController
		{
			T state = Child(input, typeof(T).Name).AddComponent<T>();
			state.tileItemLayer = 1 << GamePrefabs.TileItemLayer;
			return state;
		}

		/// <summary>
		/// The yes/no button the placement state clones twice over the building being placed: its yes and no art layers,
		/// each with a collider on the tile items' layer.
		/// </summary>
		private static HUDYesNoPopup YesNoPopup(GameObject parent)
		{
			GameObject prototype = Child(parent, "YesNoPopup");
			prototype.SetActive(false);
			HUDYesNoPopup popup = prototype.AddComponent<HUDYesNoPopup>();
			popup.yesLayer = Child(prototype, "Yes");
			popup.noLayer = Child(prototype, "No");
			foreach (GameObject layer in new[] { popup.yesLayer, popup.noLayer }) {
				layer.layer = GamePrefabs.TileItemLayer;
				layer.AddComponent<tk2dSprite>();
				layer.AddComponent<BoxCollider>();
			}
			return popup;
		}

		/// <summary>
		/// What the realm and battle scenes share: GameManager, inactive until the caller has added its own parts, with
		/// the level loader, input with the scene's input state, GUI, the data loader and its factories, the tile map
		/// with its layers, its camera, the path finder, the object pools and the base-building manager.
		/// </summary>
		private static GameObject TileMapScene<TInputState>() where TInputState : InputStateController
		{
			GameObject root = Inactive("GameManager");
			root.AddComponent<GameManager>();

			Child(root, "LevelDataLoader").AddComponent<JsonLevelDataLoader>().isMainDataLoader = true;

			GameObject input = Child(root, "InputManager");
			input.AddComponent<InputManager>().layerUIBitMask = 1 << GamePrefabs.UILayer;
			TInputState state = Child(input, typeof(TInputState).Name).AddComponent<TInputState>();
			InputStateTileMapController tileMapState = state as InputStateTileMapController;
			if (tileMapState != null) {
				tileMapState.tileItemLayer = 1 << GamePrefabs.TileItemLayer;
			}

			// The interface: GUIManager with its camera, which draws the UI layer and turns taps on it into clicks.
			GameObject gui = Child(root, "GUIManager");
			gui.layer = GamePrefabs.UILayer;
			gui.AddComponent<GUIManager>();
			GameObject guiCamera = Child(gui, "GUICamera");
			GuiCamera(guiCamera).depth = 1f;
			guiCamera.AddComponent<UICamera>();
			// The messages the game shows over the interface (a refusal, a hint), each a label that fades out.
			Child(gui, "MessageDisplay").AddComponent<MessageDisplay>().MessagePrefab = GamePrefabs.MESSAGE_PREFAB;

			GameObject loaders = Child(root, "GameDataLoader");
			loaders.AddComponent<GameDataLoader>();
			Child(loaders, "BuildingFactory").AddComponent<BuildingFactoryTk2d>();
			Child(loaders, "UnitFactory").AddComponent<UnitFactoryTk2d>();

			GameObject tileMapObject = Child(root, "TileMap");
			TileMap tileMap = tileMapObject.AddComponent<TileMap>();
			// Its inspector's size, the realms' 92 x 92 tiles: the battle input sizes its path drawing grid from it at Start.
			tileMap.tileNumberX = tileMap.tileNumberY = 92;
			// The grid and the range ring laid under a selected building, hidden until then.
			GameObject grid = Child(tileMapObject, "TileMapGrid");
			grid.SetActive(false);
			tileMap.tileMapGrid = grid.AddComponent<GUITileMapGrid>();
			tileMap.tileMapGrid.sprite = GamePrefabs.Sprite(grid, "Grid");
			GameObject range = Child(tileMapObject, "TileMapRange");
			range.SetActive(false);
			tileMap.tileMapRange = range.AddComponent<GUITileMapBuildingRange>();
			tileMap.tileMapRange.RangeObject = GamePrefabs.Sprite(range, "Range").gameObject;
			tileMap.tileMapRange.MinRangeObject = GamePrefabs.Sprite(range, "MinRange").gameObject;
			// The deployment mask: where units may land and where buildings stand (the map hides it once it is set up).
			Child(tileMapObject, "DeploymentMask").AddComponent<DeploymentVisualizer>();
			Transform basemapLayer = Child(tileMapObject, "BasemapLayer").transform;
			GameObject groundLayer = Child(tileMapObject, "GroundLayer");
			Child(groundLayer, "Buildings");
			Child(groundLayer, "GroundUnits");
			GameObject airLayer = Child(tileMapObject, "AirLayer");
			Child(airLayer, "AirUnits");
			tileMap.tileMapLayerTransforms = new Transform[] { basemapLayer, groundLayer.transform, airLayer.transform };

			GameObject cameraObject = Child(root, "TileMapCamera");
			cameraObject.tag = "MainCamera";
			// In front of the map, so its rays meet what lies on the map's plane.
			cameraObject.transform.localPosition = new Vector3(0f, 0f, -10f);
			cameraObject.AddComponent<Camera>();
			cameraObject.AddComponent<tk2dCamera>();
			cameraObject.AddComponent<ELNERO_TileMapCamera>();

			Child(root, "PathFinder").AddComponent<PathFinder2D>();

			GameObject objects = Child(root, "ObjectManager");
			objects.AddComponent<ObjectManager>().PooledObjectPrefabSources = GamePrefabs.ScenePools(objects);

			Child(root, "BaseBuildingManager").AddComponent<BaseBuildingManager>();
			return root;
		}

		/// <summary>
		/// An orthographic camera drawing the UI layer, one unit a screen pixel, looking at the interface from in front.
		/// </summary>
		private static Camera GuiCamera(GameObject cameraObject)
		{
			cameraObject.transform.localPosition = new Vector3(0f, 0f, -100f);
			Camera camera = cameraObject.AddComponent<Camera>();
			camera.orthographic = true;
			camera.orthographicSize = Screen.height / 2f;
			camera.cullingMask = 1 << GamePrefabs.UILayer;
			return camera;
		}

		/// <summary>
		/// The realm HUD under GUIManager: the button bar (MainRealmView) and the building dashboard (BuildingPanel),
		/// shown from the start, and the panels the world map opens: the map itself and the battlegrounds pick-realm,
		/// voting and battle dialogs.
		/// </summary>
		private static RealmViewHUDManager BuildRealmHud(GameObject gui)
		{
			GameObject root = Child(gui, "RealmViewHUD");
			root.SetActive(false);
			RealmViewHUDManager hud = root.AddComponent<RealmViewHUDManager>();
			Panel<HUDPrefabItem>(hud, RealmViewHUDManager.Panels.MainRealmView, ButtonBar, "MainRealmView");
			Panel<HUDPrefabItem>(hud, RealmViewHUDManager.Panels.BuildingPanel, Dashboard, "BuildingPanel");
			hud.defaultPanels.Add(RealmViewHUDManager.Panels.MainRealmView);
			hud.defaultPanels.Add(RealmViewHUDManager.Panels.BuildingPanel);
			Panel<WorldMapHUDManager>(hud, RealmViewHUDManager.Panels.WorldMap, WorldMap);
			Panel<BattlegroundsPickRealmDialog>(hud, RealmViewHUDManager.Panels.BattlegroundsPickRealm, pick => GamePrefabs.Tappable(pick.playAsButton.gameObject, pick, "PlayAsClicked"));
			Panel<BattlegroundsVotingDialog>(hud, RealmViewHUDManager.Panels.BattlegroundsVoting, VotingDialog);
			Panel(hud, RealmViewHUDManager.Panels.BattlegroundsBattleDialog, typeof(BattlegroundsBattleDialog));
			root.SetActive(true);
			return hud;
		}

		/// <summary>
		/// The realm's button bar: HUDRealmBuilding with its corner anchors, the XP, worker and resource bars, and the
		/// buttons that open the other panels (the maps through HUDRealmBuilding's own handlers).
		/// </summary>
		private static void ButtonBar(HUDPrefabItem panel)
		{
			// Saved active: the HUD shows its default panels from the start.
			panel.gameObject.SetActive(true);
			panel.hideChatWhenVisible = false;
			HUDRealmBuilding bar = GamePrefabs.Wire(panel.gameObject.AddComponent<HUDRealmBuilding>(), 1);
			float x = Screen.width / 2f, y = Screen.height / 2f;
			Anchor(bar.topLeftAnchorGO, -x, y, bar.topLeftXPGO, bar.topLeftXPInfoGO, bar.topLeftAchieveGO, bar.topLeftSettingsGO, bar.topLeftBuildersGO, bar.topLeftProtectionGO);
			Anchor(bar.bottomLeftAnchorGO, -x, -y, bar.bottomLeftBGGO, bar.bottomLeftQuestGO, bar.bottomLeftPVPGO);
			Anchor(bar.bottomRightAnchorGO, x, -y, bar.bottomRightShopGO, bar.bottomRightLeaderGO, bar.bottomRightInboxGO);
			Anchor(bar.topRightAnchorGO, x, y);

			GamePrefabs.Wire(bar.topLeftXPGO.AddComponent<GUIUpdateXPBar>(), 1);
			GamePrefabs.Wire(bar.topLeftBuildersGO.AddComponent<GUIWorkersBar>(), 1);
			GamePrefabs.Trigger(bar.topLeftAchieveGO, RealmViewHUDManager.Panels.Achievements);
			GamePrefabs.Trigger(bar.topLeftSettingsGO, RealmViewHUDManager.Panels.Settings);
			GamePrefabs.Trigger(bar.topLeftBuildersGO, RealmViewHUDManager.Panels.Shop_Workers);
			GamePrefabs.Trigger(bar.topLeftProtectionGO, RealmViewHUDManager.Panels.Shop_Protection);
			GamePrefabs.Tappable(bar.bottomLeftBGGO, bar, "ShowBattlegroundsMap");
			GamePrefabs.Tappable(bar.bottomLeftQuestGO, bar, "ShowQuestMap");
			// PvP matches are sought from the world map's PvP panel.
			GamePrefabs.Tappable(bar.bottomLeftPVPGO, bar, "ShowQuestMap");
			GamePrefabs.Trigger(bar.bottomRightShopGO, RealmViewHUDManager.Panels.Shop);
			GamePrefabs.Trigger(bar.bottomRightLeaderGO, RealmViewHUDManager.Panels.LeaderboardPanel);
			GamePrefabs.Trigger(bar.bottomRightInboxGO, RealmViewHUDManager.Panels.Inbox);
			// The resource bars and the buttons down the right side.
			ResourceCurrency[] resources = { ResourceCurrency.GOLD, ResourceCurrency.IRONITE, ResourceCurrency.CRYSTAL };
			for (int i = 0; i < resources.Length; i++) {
				GameObject resourceBar = Child(bar.topRightAnchorGO, resources[i] + "Bar");
				resourceBar.transform.localPosition = new Vector3(-300f, -50f - 50f * i, 0f);
				GamePrefabs.Wire(resourceBar.AddComponent<GUIUpdateResourceBar>(), 1).resource = resources[i];
			}
			RealmViewHUDManager.Panels[] panels = { RealmViewHUDManager.Panels.GuildDialog, RealmViewHUDManager.Panels.ManageFaction };
			for (int i = 0; i < panels.Length; i++) {
				GameObject button = Child(bar.topRightAnchorGO, panels[i] + "Button");
				button.transform.localPosition = new Vector3(-50f, -250f - 90f * i, 0f);
				GamePrefabs.Trigger(button, panels[i]);
			}
			GameObject realmBuilder = Child(bar.topRightAnchorGO, "RealmBuilderButton");
			realmBuilder.transform.localPosition = new Vector3(-50f, -250f - 90f * panels.Length, 0f);
			GamePrefabs.Tappable(realmBuilder, bar, "ShowRealmBuilderView");
		}

		// The world map's "updating" label fades with a tween of its own; its exit button in the top right corner goes back
		// to the realm.
		private static void WorldMap(WorldMapHUDManager map)
		{
			map.updatingMapLabel.gameObject.AddComponent<TweenAlpha>();
			map.exitButton.transform.localPosition = new Vector3(Screen.width / 2f - 50f, Screen.height / 2f - 50f, 0f);
			GamePrefabs.Tappable(map.exitButton.gameObject, map, "CloseImmediately");
		}

		// A corner of the screen with its widgets in a row along the edge, 90 units apart.
		private static void Anchor(GameObject anchor, float x, float y, params GameObject[] row)
		{
			anchor.transform.localPosition = new Vector3(x, y, 0f);
			for (int i = 0; i < row.Length; i++) {
				row[i].transform.parent = anchor.transform;
				row[i].transform.localPosition = new Vector3(Mathf.Sign(-x) * (50f + 90f * i), Mathf.Sign(-y) * 50f, 0f);
			}
		}

		/// <summary>
		/// The building dashboard: BuildingSelectedDialog, hidden until a building is selected, with one button of each
		/// kind the code has. Each button serves the buildings its activation rules pick (the tag, or its own override)
		/// and opens its panel through a RealmViewHUDTrigger where it has one.
		/// </summary>
		private static void Dashboard(HUDPrefabItem panel)
		{
			panel.gameObject.SetActive(true);
			panel.hideChatWhenVisible = false;
			panel.deselectBuildingsOnShow = false;
			GameObject dialogObject = Child(panel.gameObject, "BuildingSelectedDialog");
			dialogObject.transform.localPosition = new Vector3(0f, 120f - Screen.height / 2f, 0f);
			dialogObject.SetActive(false);
			GamePrefabs.Wire(dialogObject.AddComponent<BuildingSelectedDialog>(), 1);

			DashboardButton<InfoDashboardButton>(dialogObject, null, RealmViewHUDManager.Panels.Info);
			DashboardButton<UpgradeDashboardButton>(dialogObject, null, RealmViewHUDManager.Panels.UpgradeBuilding);
			DashboardButton<UpgradeMultipleDashboardButton>(dialogObject, null);
			DashboardButton<UpgradeAllWallsDashboardButton>(dialogObject, null);
			DashboardButton<SelectRowOfWallsDashboardButton>(dialogObject, null);
			DashboardButton<RotateDashboardButton>(dialogObject, null);
			DashboardButton<CancelDashboardButton>(dialogObject, null);
			DashboardButton<PayToFinishDashboardButton>(dialogObject, null);
			foreach (ResourceCurrency resource in new[] { ResourceCurrency.GOLD, ResourceCurrency.IRONITE, ResourceCurrency.CRYSTAL }) {
				DashboardButton<MineDashboardButton>(dialogObject, null).resource = resource;
			}
			DashboardButton<GUIDashboardButton>(dialogObject, "barracks", RealmViewHUDManager.Panels.Training);
			DashboardButton<GUIDashboardButton>(dialogObject, "training_center", RealmViewHUDManager.Panels.UpgradeTroops);
			DashboardButton<GUIDashboardButton>(dialogObject, "academy", RealmViewHUDManager.Panels.Spells);
			DashboardButton<GUIDashboardButton>(dialogObject, "summon_gate", RealmViewHUDManager.Panels.Shop_Protection);
			DashboardButton<MagicBuildingModeButton>(dialogObject, "magic_building");
			DashboardButton<MagicChargeButton>(dialogObject, "magic_building");
			DashboardButton<BastionDashboardButton>(dialogObject, "bastion", RealmViewHUDManager.Panels.Bastion);
			DashboardButton<BastionDefenseModeButton>(dialogObject, "bastion");
			DashboardButton<GuildDialogDashboardButton>(dialogObject, "guild_hall", RealmViewHUDManager.Panels.GuildDialog);
			DashboardButton<GuildUnitsDashboardButton>(dialogObject, "guild_hall", RealmViewHUDManager.Panels.GuildUnitsDialog);
			GUIDashboardButton remove = DashboardButton<GUIDashboardButtonRealmBuilderModeOnly>(dialogObject, null);
			remove.button.onClick.Add(new EventDelegate(remove, "RemoveSelectedBuildingsFromMap"));
			GUIDashboardButton removeAll = DashboardButton<GUIDashboardButtonRealmBuilderModeOnly>(dialogObject, null);
			removeAll.button.onClick.Add(new EventDelegate(removeAll, "RemoveAllBuildingsFromMap"));
		}

		// A dashboard button: tappable, its cost icon a resource sprite, and a trigger for the panel it opens.
		private static T DashboardButton<T>(GameObject dialog, string activationTag, RealmViewHUDManager.Panels panel = RealmViewHUDManager.Panels.None) where T : GUIDashboardButton
		{
			GameObject buttonObject = Child(dialog, typeof(T).Name);
			GamePrefabs.Tappable(buttonObject).GetComponent<BoxCollider>().size = new Vector3(100f, 100f, 1f);
			T button = buttonObject.AddComponent<T>();
			GUIDashboardButtonWithCost withCost = button as GUIDashboardButtonWithCost;
			if (withCost != null) {
				withCost.costIcon = Child(buttonObject, "costIcon").AddComponent<GUIResourceSprite>();
			}
			GamePrefabs.Wire(button, 1);
			button.activationTag = activationTag ?? string.Empty;
			if (panel != RealmViewHUDManager.Panels.None) {
				GamePrefabs.Trigger(buttonObject, panel);
			}
			buttonObject.SetActive(false);
			return button;
		}

		private static HUDPrefabItem Panel(RealmViewHUDManager hud, RealmViewHUDManager.Panels id, System.Type type)
		{
			return Panel<HUDPrefabItem>(hud, id, null, null, type);
		}

		/// <summary>
		/// A panel of the realm HUD: its prefab (built once per world, see GamePrefabs.Panel) in the HUD's slot for the id.
		/// </summary>
		private static T Panel<T>(RealmViewHUDManager hud, RealmViewHUDManager.Panels id, System.Action<T> build, string name = null, System.Type type = null) where T : HUDPrefabItem
		{
			HUDPrefabItem panel = GamePrefabs.Panel(type ?? typeof(T), name, build == null ? null : (System.Action<HUDPrefabItem>)(p => build((T)p)));
			hud.panelSetup.Add(new RealmViewHUDManager.PanelObject(id, hud.childPrefabs.Count));
			hud.childPrefabs.Add(panel);
			return (T)panel;
		}

		/// <summary>
		/// The realm's dialog manager: the back plane it fades in behind a dialog, and the dialog prefabs it copies for each
		/// question (plain, with a portrait, and the call-to-action one), in front of the HUD.
		/// </summary>
		private static void BuildDialogManager()
		{
			GameObject root = Inactive("DialogManager");
			root.layer = GamePrefabs.UILayer;
			root.transform.position = new Vector3(0f, 0f, -10f);
			DialogManager dialogs = root.AddComponent<DialogManager>();
			GameObject plane = Child(root, "BackPlane");
			dialogs.backPlane = plane.AddComponent<UISprite>();
			dialogs.backPlane.depth = 50;
			dialogs.backPlane.enabled = false;
			// Off until a dialog shows: it stops taps behind the dialog only while one is up.
			BoxCollider blocker = plane.AddComponent<BoxCollider>();
			blocker.size = new Vector3(Screen.width, Screen.height, 1f);
			blocker.enabled = false;
			dialogs.dialogPrefab = DialogPrefab<PopUpDialogBox>(root, "PopUpDialog");
			dialogs.portraitDialogPrefab = DialogPrefab<PortraitPopupDialogBox>(root, "PortraitPopUpDialog");
			dialogs.callToActionDialogPrefab = DialogPrefab<CallToActionPopupDialogBox>(root, "CallToActionPopUpDialog");
			// The portraits come from the unit portrait atlases, the faction's first.
			UIAtlas[] portraits = { Resources.Load<UIAtlas>("GUI/Human_Dwarf_Portraits"), Resources.Load<UIAtlas>("GUI/Tegu_Portraits") };
			dialogs.portraitDialogPrefab.portrait.atlas = portraits[0];
			dialogs.callToActionDialogPrefab.portrait.atlas = portraits[0];
			dialogs.callToActionDialogPrefab.portraitAtlases = portraits;
			// Above every panel of the HUD, so that the back plane takes the taps behind a dialog.
			GamePrefabs.Above(root, DIALOG_DEPTH);
			root.SetActive(true);
		}

		/// <summary>
		/// A dialog prefab: its widgets, and its buttons laid out in a row, above the back plane, each calling the
		/// dialog's handler for it.
		/// </summary>
		private static T DialogPrefab<T>(GameObject parent, string name) where T : PopUpDialogBox
		{
			GameObject prefab = Child(parent, name);
			prefab.SetActive(false);
			T dialog = GamePrefabs.Wire(prefab.AddComponent<T>(), 1);
			dialog.activateOnShow = true;
			dialog.deactivateOnHide = true;
			DialogButton(dialog.buttonGroup1, dialog.buttonGroup1Button1Label, 0f, dialog, "Button1Clicked");
			DialogButton(dialog.buttonGroup2Button1.gameObject, dialog.buttonGroup2Button1Label, -150f, dialog, "Button1Clicked").transform.parent = dialog.buttonGroup2.transform;
			DialogButton(dialog.buttonGroup2Button2.gameObject, dialog.buttonGroup2Button2Label, 150f, dialog, "Button2Clicked").transform.parent = dialog.buttonGroup2.transform;
			DialogButton(dialog.buttonGroup3, dialog.buttonGroup3Button1Label, 0f, dialog, "Button1Clicked");
			dialog.buttonGroup3ResourceSprite.transform.parent = dialog.buttonGroup3.transform;
			DialogButton(dialog.cancelButton.gameObject, null, 250f, dialog, "CancelClicked").transform.localPosition += new Vector3(0f, 250f, 0f);
			return dialog;
		}

		private static GameObject DialogButton(GameObject button, ELNERO_UILabel label, float x, PopUpDialogBox dialog, string handler)
		{
			button.transform.localPosition = new Vector3(x, -100f, 0f);
			GamePrefabs.Tappable(button, dialog, handler);
			button.GetComponent<UIWidget>().depth = 60;
			if (label != null) {
				label.transform.parent = button.transform;
			}
			return button;
		}

		private static T Single<T>(string name) where T : Component
		{
			GameObject root = Inactive(name);
			T component = root.AddComponent<T>();
			root.SetActive(true);
			return component;
		}

		// Built inactive and switched on once its fields are set, the way a loaded scene gets Awake after its data.
		private static GameObject Inactive(string name)
		{
			GameObject root = new GameObject(name);
			root.SetActive(false);
			return root;
		}

		private static GameObject Child(GameObject parent, string name)
		{
			GameObject child = new GameObject(name);
			child.transform.parent = parent.transform;
			child.layer = parent.layer;
			return child;
		}
	}
}
