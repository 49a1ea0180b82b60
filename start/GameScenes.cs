using System.Collections.Generic;
using GameData;
using UnityEngine;

namespace GameStart
{
	/// <summary>
	/// The scenes of the game's build, in build-index order, each built the way its scene file would hold it: the root
	/// objects and the game's own components that the code looks up, with their inspector references (no art).
	/// </summary>
	public static class GameScenes
	{
		public static void Register()
		{
			EngineHost.RegisterScene("PreSpashScreen", BuildPreSplash);
			EngineHost.RegisterScene("SplashScreenView", BuildSplash);
			EngineHost.RegisterScene("CleanupScene", BuildCleanup);
			EngineHost.RegisterScene("RealmView", BuildRealmView);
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
			errors.restartDialog.titleLabel = Child(errors.restartDialog.gameObject, "Title").AddComponent<ELNERO_UILabel>();
			errors.restartDialog.bodyLabel = Child(errors.restartDialog.gameObject, "Body").AddComponent<ELNERO_UILabel>();
			errors.restartDialog.buttonLabel = Child(errors.restartDialog.gameObject, "Button").AddComponent<ELNERO_UILabel>();
			errors.inProgressDialog = Dialog<InProgressDialog>(root, "InProgressDialog");
			errors.purchaseFailureDialog = Dialog<PurchaseFailureDialog>(root, "PurchaseFailureDialog");
			errors.updateDialog = Dialog<GameUpdateDialog>(root, "UpdateDialog");
			errors.actionAckDialog = Dialog<ActionAckDialog>(root, "ActionAckDialog");
			errors.downloadFailedDialogue = Dialog<DownloadFailedDialog>(root, "DownloadFailedDialog");
			errors.underAttackDialog = Dialog<UnderAttackDialog>(root, "UnderAttackDialog");
			errors.bannedDialog = Dialog<PlayerBannedDialog>(root, "BannedDialog");
			root.SetActive(true);
		}

		private static T Dialog<T>(GameObject parent, string name) where T : Component
		{
			GameObject dialog = Child(parent, name);
			dialog.SetActive(false);
			return dialog.AddComponent<T>();
		}

		private static void BuildRealmView()
		{
			Single<RealmViewController>("RealmViewController");

			GameObject root = Inactive("GameManager");
			root.AddComponent<GameManager>();

			Child(root, "LevelDataLoader").AddComponent<JsonLevelDataLoader>().isMainDataLoader = true;

			GameObject input = Child(root, "InputManager");
			input.AddComponent<InputManager>();
			Child(input, "BaseBuildingInput").AddComponent<BaseBuildingInputStateController>();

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
			ObjectManager objectManager = objects.AddComponent<ObjectManager>();
			objectManager.PooledObjectPrefabSources = new List<PooledObjectSource> {
				BuildingPrefab(objects, "EmptyBuilding"),
				Prefab<HUDMinePopup>(objects, "GoldAvailablePopup"),
				Prefab<HUDMinePopup>(objects, "IroniteAvailablePopup"),
				CallToActionPrefab(objects)
			};
			Child(root, "BuildingPopupManager").AddComponent<BuildingPopupManager>();

			Child(root, "BaseBuildingManager").AddComponent<BaseBuildingManager>();
			root.SetActive(true);
		}

		/// <summary>
		/// The building prefab the templates name ("EmptyBuilding"), kept in the scene as an inactive template that
		/// ObjectManager pools copies of: a Building with its main sprite.
		/// </summary>
		private static PooledObjectSource BuildingPrefab(GameObject parent, string name)
		{
			GameObject prefab = Child(parent, name);
			prefab.SetActive(false);
			prefab.AddComponent<Building>();
			GameObject sprite = Child(prefab, TileItem.STATIC_MAINSPRITE_NAME);
			sprite.AddComponent<tk2dSprite>();
			sprite.AddComponent<ELNERO_Sprite>();
			return prefab.AddComponent<PooledObjectSource>();
		}

		// A prefab kept in the scene as an inactive template that ObjectManager pools copies of.
		private static PooledObjectSource Prefab<T>(GameObject parent, string name) where T : Component
		{
			GameObject prefab = Child(parent, name);
			prefab.SetActive(false);
			prefab.AddComponent<T>();
			return prefab.AddComponent<PooledObjectSource>();
		}

		private static PooledObjectSource CallToActionPrefab(GameObject parent)
		{
			GameObject prefab = Child(parent, "CallToActionPopup");
			prefab.SetActive(false);
			HUDCallToActionPopup popup = prefab.AddComponent<HUDCallToActionPopup>();
			popup.backgroundSprite = Child(prefab, "Background").AddComponent<UISprite>();
			popup.arrowSprite = Child(prefab, "Arrow").AddComponent<UISprite>();
			popup.textMesh = Child(prefab, "Text").AddComponent<ELNERO_UILabel>();
			return prefab.AddComponent<PooledObjectSource>();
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
