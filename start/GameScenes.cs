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

		public static void Register()
		{
			EngineHost.RegisterScene("PreSpashScreen", BuildPreSplash);
			EngineHost.RegisterScene("SplashScreenView", BuildSplash);
			EngineHost.RegisterScene("CleanupScene", BuildCleanup);
			EngineHost.RegisterScene("RealmView", BuildRealmView);
			// The rest of the build's scene list, so that each scene keeps its build index whichever part builds it.
			foreach (string scene in new[] { "BattleView", "IntroMovieView", "FactionSelect", "ReplayView", "RealmMicroView" }) {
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
			tweakablesObject.SetActive(true);

			BuildTransitionManager();
			BuildErrorSystem();

			Single<BIManager>("BIManager");
			Single<FacebookManager>("FacebookManager");
			Single<ELNERO_GameCenterManager>("GameCenterManager");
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
		}

		private static void BuildTransitionManager()
		{
			GameObject root = Inactive("TransitionManager");
			TransitionManager transition = root.AddComponent<TransitionManager>();
			GameObject cameraObject = Child(root, "TransitionCamera");
			cameraObject.AddComponent<Camera>();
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

		private static void BuildErrorSystem()
		{
			GameObject root = Inactive("ErrorSystemManager");
			ErrorSystemManager errors = root.AddComponent<ErrorSystemManager>();
			errors.restartDialog = Dialog<GameRestartDialog>(root, "RestartDialog");
			errors.inProgressDialog = Dialog<InProgressDialog>(root, "InProgressDialog");
			errors.purchaseFailureDialog = Dialog<PurchaseFailureDialog>(root, "PurchaseFailureDialog");
			errors.updateDialog = Dialog<GameUpdateDialog>(root, "UpdateDialog");
			errors.actionAckDialog = Dialog<ActionAckDialog>(root, "ActionAckDialog");
			errors.downloadFailedDialogue = Dialog<DownloadFailedDialog>(root, "DownloadFailedDialog");
			errors.underAttackDialog = Dialog<UnderAttackDialog>(root, "UnderAttackDialog");
			errors.bannedDialog = Dialog<PlayerBannedDialog>(root, "BannedDialog");
			root.SetActive(true);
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
			Child(root, "BuildingPopupManager").AddComponent<BuildingPopupManager>();
			Child(root, "RealmUnitManager").AddComponent<RealmUnitManager>();
			RealmViewHUDManager hud = BuildRealmHud(root);
			// The quest and battlegrounds map, hidden behind the realm until the map is opened; GameManager registers it.
			GameObject questMap = Child(root, "QuestMap");
			questMap.SetActive(false);
			questMap.AddComponent<QuestMap>();
			Child(root, "AxialHexGrid").AddComponent<AxialHexGrid>();
			EconomyRealmView(root, hud);
			BattleRealmView(root, hud);
			SocialRealmView(root, hud);
			StoreRealmView(root, hud);
			AccountRealmView(root, hud);
			RealmsRealmView(root, hud);
			root.SetActive(true);

			BuildDialogManager();
		}

		/// <summary>
		/// What the realm and battle scenes share: GameManager, inactive until the caller has added its own parts, with
		/// the level loader, input with the scene's input state, GUI, the data loader and its factories, the tile map
		/// with its layers, its camera, the path finder, the object pools, the base-building manager and the label styles.
		/// </summary>
		private static GameObject TileMapScene<TInputState>() where TInputState : InputStateController
		{
			GameObject root = Inactive("GameManager");
			root.AddComponent<GameManager>();

			Child(root, "LevelDataLoader").AddComponent<JsonLevelDataLoader>().isMainDataLoader = true;

			GameObject input = Child(root, "InputManager");
			input.AddComponent<InputManager>();
			Child(input, typeof(TInputState).Name).AddComponent<TInputState>();

			GameObject gui = Child(root, "GUIManager");
			gui.AddComponent<GUIManager>();
			Child(gui, "GUICamera").AddComponent<Camera>();

			GameObject loaders = Child(root, "GameDataLoader");
			loaders.AddComponent<GameDataLoader>();
			Child(loaders, "BuildingFactory").AddComponent<BuildingFactoryTk2d>();
			Child(loaders, "UnitFactory").AddComponent<UnitFactoryTk2d>();

			GameObject tileMapObject = Child(root, "TileMap");
			TileMap tileMap = tileMapObject.AddComponent<TileMap>();
			Transform basemapLayer = Child(tileMapObject, "BasemapLayer").transform;
			GameObject groundLayer = Child(tileMapObject, "GroundLayer");
			Child(groundLayer, "Buildings");
			Child(groundLayer, "GroundUnits");
			GameObject airLayer = Child(tileMapObject, "AirLayer");
			Child(airLayer, "AirUnits");
			tileMap.tileMapLayerTransforms = new Transform[] { basemapLayer, groundLayer.transform, airLayer.transform };

			GameObject cameraObject = Child(root, "TileMapCamera");
			cameraObject.tag = "MainCamera";
			cameraObject.AddComponent<Camera>();
			cameraObject.AddComponent<tk2dCamera>();
			cameraObject.AddComponent<ELNERO_TileMapCamera>();

			Child(root, "PathFinder").AddComponent<PathFinder2D>();

			GameObject objects = Child(root, "ObjectManager");
			objects.AddComponent<ObjectManager>().PooledObjectPrefabSources = GamePrefabs.ScenePools(objects);

			Child(root, "BaseBuildingManager").AddComponent<BaseBuildingManager>();
			Child(root, "LabelTextStyles").AddComponent<LabelTextStyles>();
			return root;
		}

		/// <summary>
		/// The realm HUD under the GUI manager (the UI root) with the panels the world map opens: the map itself and the battlegrounds
		/// pick-realm, voting and battle dialogs.
		/// </summary>
		private static RealmViewHUDManager BuildRealmHud(GameObject gameManager)
		{
			GameObject root = Child(gameManager.transform.Find("GUIManager").gameObject, "RealmViewHUD");
			root.SetActive(false);
			RealmViewHUDManager hud = root.AddComponent<RealmViewHUDManager>();
			Panel(hud, RealmViewHUDManager.Panels.WorldMap, typeof(WorldMapHUDManager));
			Panel(hud, RealmViewHUDManager.Panels.BattlegroundsPickRealm, typeof(BattlegroundsPickRealmDialog));
			Panel(hud, RealmViewHUDManager.Panels.BattlegroundsVoting, typeof(BattlegroundsVotingDialog));
			Panel(hud, RealmViewHUDManager.Panels.BattlegroundsBattleDialog, typeof(BattlegroundsBattleDialog));
			root.SetActive(true);
			return hud;
		}

		private static void Panel(RealmViewHUDManager hud, RealmViewHUDManager.Panels id, System.Type type)
		{
			hud.panelSetup.Add(new RealmViewHUDManager.PanelObject(id, hud.childPrefabs.Count));
			hud.childPrefabs.Add(GamePrefabs.Panel(type));
		}

		/// <summary>
		/// The realm's dialog manager: the back plane it fades in behind a dialog, and the dialog prefabs it copies for each
		/// question (plain, with a portrait, and the call-to-action one).
		/// </summary>
		private static void BuildDialogManager()
		{
			GameObject root = Inactive("DialogManager");
			DialogManager dialogs = root.AddComponent<DialogManager>();
			GameObject plane = Child(root, "BackPlane");
			dialogs.backPlane = plane.AddComponent<UISprite>();
			plane.AddComponent<BoxCollider>();
			dialogs.dialogPrefab = DialogPrefab<PopUpDialogBox>(root, "PopUpDialog");
			dialogs.portraitDialogPrefab = DialogPrefab<PortraitPopupDialogBox>(root, "PortraitPopUpDialog");
			dialogs.callToActionDialogPrefab = DialogPrefab<CallToActionPopupDialogBox>(root, "CallToActionPopUpDialog");
			root.SetActive(true);
		}

		private static T DialogPrefab<T>(GameObject parent, string name) where T : PopUpDialogBox
		{
			GameObject prefab = Child(parent, name);
			prefab.SetActive(false);
			T dialog = GamePrefabs.Wire(prefab.AddComponent<T>(), 1);
			dialog.activateOnShow = true;
			dialog.deactivateOnHide = true;
			return dialog;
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
			return child;
		}
	}
}
