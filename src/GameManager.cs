/*
 * Runs each state change as a coroutine. A ChangeGameState overload stores the target state and
 * realm, given as either an id or an object, in fields, then starts changegamestate. That
 * coroutine resolves the realm through the main LevelDataLoader, swaps currentState and
 * previousState, runs exit work for the old state and clears AssetManager. It then runs a
 * per-state sequence of InputManager, GUIManager, factory priming and tile map loading, reporting
 * progress along the way. Finally it notifies OnChangedState and unloads unused assets before
 * reporting completion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GameData;
using GarleVel.Realm;
using Vectrosity;

/// <summary>
/// Drives every screen change: resolves the target realm, records old and new states, tears down
/// the previous state, prepares input, GUI, factories and the tile map for the new state and
/// reports progress from 0 to 1.
/// </summary>
public class GameManager : Singleton<GameManager>
{

  /// <summary>
  /// Both start as none. TransitionOutOfState has no case for none, so the first transition does no
  /// teardown.
  /// </summary>
  private GameData.GameStates currentState = GameData.GameStates.none;
  private GameData.GameStates previousState = GameData.GameStates.none;

  private LevelDataLoader[] levelDataLoaders;
  /// <summary>
  /// The child LevelDataLoader flagged isMainDataLoader. It is used for realm lookup and for
  /// creating basemaps, buildings, units and spells, so it must be found in SingletonAwake before
  /// any state change that needs a realm.
  /// </summary>
  private LevelDataLoader mainDataLoader;

  private string currentHomeRealmId;

  /// <summary>
  /// Assigned only by changegamestate, which sets it on every transition. It becomes null when no
  /// realm was given or the id lookup returned none.
  /// </summary>
  private Realm _currentRealm;

  public delegate void ChangedStateDelegate(GameData.GameStates state);
  /// <summary>
  /// Raised once per transition after the per-state setup, even when a tilemap case skipped its
  /// work because the realm or a manager was null.
  /// </summary>
  public ChangedStateDelegate OnChangedState;

  public delegate void ChangeStateProgressUpdateDelegate(float progress);
  /// <summary>
  /// Receives 0 at the start, intermediate values from the chosen state's case, then 0.95 and
  /// finally 1.
  /// </summary>
  public ChangeStateProgressUpdateDelegate OnChangeStateProgress;

  /// <summary>
  /// One instance reused for every end-of-frame wait in this class.
  /// </summary>
  WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();

  public GameStates CurrentState
  {
    get
    {
      return currentState;
    }
  }

  public string CurrentHomeRealmId
  {
    get
    {
      return currentHomeRealmId;
    }

    set
    {
      currentHomeRealmId = value;
    }
  }

  public Realm CurrentRealm
  {
    get
    {
      return _currentRealm;
    }

    private set
    {
      if (value != _currentRealm)
      {
        _currentRealm = value;
      }
    }
  }

  /// <summary>
  /// GetComponentsInChildren with true includes inactive children. InitSingleton is called only on
  /// singletons whose object is inactive itself or in the hierarchy.
  /// </summary>
  protected override void SingletonAwake()
  {
    FindLevelDataLoaders();

    SingletonBase[] singletonInits = GetComponentsInChildren<SingletonBase>(true);

    foreach (SingletonBase singletonInit in singletonInits)
    {
      if (!singletonInit.gameObject.activeSelf || !singletonInit.gameObject.activeInHierarchy)
      {
        singletonInit.InitSingleton();
      }
    }
  }

  public void Start()
  {

  }

  /// <summary>
  /// Only active children are searched here. If several are flagged as main, the last one in
  /// component order wins; if none is flagged, mainDataLoader stays null.
  /// </summary>
  private void FindLevelDataLoaders()
  {
    LevelDataLoader[] childLdr = gameObject.GetComponentsInChildren<LevelDataLoader>();

    for (int i = 0; i < childLdr.Length; ++i)
    {
      if (childLdr[i] != null && childLdr[i].isMainDataLoader)
      {
        mainDataLoader = childLdr[i];
      }
    }
  }

  /// <summary>
  /// Clearing targetRealm makes changegamestate look the realm up by id. A null id leaves
  /// CurrentRealm null, so every tilemap case skips its setup.
  /// </summary>
  public void ChangeGameState(GameStates newstate, string realmid)
  {
    newState = newstate;
    targetRealm = null;
    targetRealmId = realmid;

    StartCoroutine(changegamestate());
  }

  /// <summary>
  /// Clearing the id makes changegamestate use the given realm object directly.
  /// </summary>
  public void ChangeGameState(GameStates newstate, Realm realm)
  {
    newState = newstate;
    targetRealm = realm;
    targetRealmId = null;

    StartCoroutine(changegamestate());
  }

  /// <summary>
  /// Pending-transition fields written by the ChangeGameState overloads and read by the coroutine.
  /// A second call made while the realm lookup is still yielding replaces newState before the
  /// coroutine reads it.
  /// </summary>
  private GameStates newState;
  private string targetRealmId;
  private Realm targetRealm;
  public IEnumerator changegamestate()
  {
    UpdateProgress(0);

    Realm realm = null;

    // The id lookup runs as a nested coroutine, and its result is read once it finishes. A realm
    // object, when given, always takes precedence over the id.
    if (targetRealm == null && targetRealmId != null)
    {
      Coroutine<GarleVel.Realm.Realm> result = this.StartCoroutine<GarleVel.Realm.Realm>(mainDataLoader.LookupRealmById(targetRealmId));
      yield return result.coroutine;

      realm = result.Value;
    }
    else if (targetRealm != null)
    {
      realm = targetRealm;
    }

    CurrentRealm = realm;

    // The old state must be recorded before TransitionOutOfState, which switches on previousState.
    previousState = currentState;
    currentState = newState;

    // Teardown runs before the new state is loaded, so the previous state's exit code cannot undo
    // the new state's setup.
    TransitionOutOfState();

    // AssetManager is cleared on every transition, whatever the target state.
    AssetManager.Instance.Clear();

    IEnumerator primeFactories = null;

    // Each tilemap case requires a realm, an InputManager and a GUIManager; if any is missing, it
    // does nothing. in_menu does not need a realm, and quest_map checks for neither the realm nor
    // the managers.
    switch (newState)
    {
      case GameStates.in_menu:

        if (Singleton<InputManager>.Instance != null)
        {
          Singleton<InputManager>.Instance.ChangeGameState(newState, false);
        }

        yield return waitForEndOfFrame;

        if (Singleton<GUIManager>.Instance != null)
        {
          Singleton<GUIManager>.Instance.ChangeGameState(newState);
        }

        break;
      case GameStates.tilemap_battle_attack:
        if (realm != null && (Singleton<InputManager>.Instance != null) && (Singleton<GUIManager>.Instance != null))
        {
          Singleton<BaseBuildingManager>.Instance.InitForBattle();
          UpdateProgress(0.1f);

          Singleton<InputManager>.Instance.ChangeGameState(newState, false);

          yield return null;

          UpdateProgress(0.2f);

          Singleton<GUIManager>.Instance.ChangeGameState(newState);

          UpdateProgress(0.3f);

          // Stepping the enumerator by hand and yielding each Current runs the priming inside this
          // coroutine, so progress is not updated until priming ends.
          primeFactories = Singleton<GameDataLoader>.Instance.MyBuildingFactory.PrimeFactoryForRealm(realm.data);
          while (primeFactories.MoveNext())
          {
            yield return primeFactories.Current;
          }

          UpdateProgress(0.4f);

          primeFactories = Singleton<GameDataLoader>.Instance.MyUnitFactory.PrimeUnitFactoryForRealm(realm);
          while (primeFactories.MoveNext())
          {
            yield return primeFactories.Current;
          }

          UpdateProgress(0.5f);

          // Primes for the player's active realm as well as the target realm, because
          // LoadTileMapData always creates player units and spells from the active realm.
          primeFactories = Singleton<GameDataLoader>.Instance.MyUnitFactory.PrimeUnitFactoryForRealm(PlayerDataManager.Instance.GetActiveRealm());
          while (primeFactories.MoveNext())
          {
            yield return primeFactories.Current;
          }

          UpdateProgress(0.6f);

          IEnumerator mapLoader = LoadTileMapData(realm);
          while (mapLoader.MoveNext())
          {
            yield return mapLoader.Current;
          }

          yield return null;

          UpdateProgress(0.8f);

          Singleton<GUIBattleState>.Instance.Init();

          UpdateProgress(0.9f);
        }
        break;
      case GameStates.tilemap_battle_defend:
        if (realm != null && (Singleton<InputManager>.Instance != null) && (Singleton<GUIManager>.Instance != null))
        {
          Singleton<InputManager>.Instance.ChangeGameState(newState, false);

          yield return waitForEndOfFrame;

          UpdateProgress(0.1f);

          Singleton<GUIManager>.Instance.ChangeGameState(newState);

          UpdateProgress(0.2f);

          primeFactories = Singleton<GameDataLoader>.Instance.MyBuildingFactory.PrimeFactoryForRealm(realm.data);
          while (primeFactories.MoveNext())
          {
            yield return primeFactories.Current;
          }

          UpdateProgress(0.3f);

          primeFactories = Singleton<GameDataLoader>.Instance.MyUnitFactory.PrimeUnitFactoryForRealm(realm);
          while (primeFactories.MoveNext())
          {
            yield return primeFactories.Current;
          }

          UpdateProgress(0.4f);

          primeFactories = Singleton<GameDataLoader>.Instance.MyUnitFactory.PrimeUnitFactoryForRealm(PlayerDataManager.Instance.GetActiveRealm());
          while (primeFactories.MoveNext())
          {
            yield return primeFactories.Current;
          }

          UpdateProgress(0.5f);

          IEnumerator mapLoader = LoadTileMapData(realm);
          while (mapLoader.MoveNext())
          {
            yield return mapLoader.Current;
          }

          yield return null;

          UpdateProgress(0.8f);

          Singleton<GUIBattleState>.Instance.Init();

          UpdateProgress(0.9f);
        }
        break;
      case GameStates.tilemap_base_building:
        if (realm != null && (Singleton<InputManager>.Instance != null) && (Singleton<GUIManager>.Instance != null))
        {
          // The report runs as a separate coroutine and is not awaited, so loading continues at
          // once.
          if (realm.data.AreBuildLimitsExceeded())
          {
            this.StartCoroutine(ReportRealmAbuse(RealmAbuseRequest.AbuseType.BuildingLimitsExceeded));
          }

          TaskPerformanceLog loggedTask = LoadPerformanceLogger.StartTask("GameManager - InputManager state change");
          Singleton<InputManager>.Instance.ChangeGameState(newState, false);
          LoadPerformanceLogger.StopTask(loggedTask);

          yield return null;

          UpdateProgress(0.1f);

          loggedTask = LoadPerformanceLogger.StartTask("GameManager - GUIManager state change");
          Singleton<GUIManager>.Instance.ChangeGameState(newState);
          LoadPerformanceLogger.StopTask(loggedTask);

          UpdateProgress(0.2f);

          loggedTask = LoadPerformanceLogger.StartTask("GameManager - Prime Building Factory");
          primeFactories = Singleton<GameDataLoader>.Instance.MyBuildingFactory.PrimeFactoryForRealm(realm.data);
          while (primeFactories.MoveNext())
          {
            yield return primeFactories.Current;
          }
          UpdateProgress(0.4f);
          LoadPerformanceLogger.StopTask(loggedTask);


          loggedTask = LoadPerformanceLogger.StartTask("GameManager - Prime Unit Factory");
          primeFactories = Singleton<GameDataLoader>.Instance.MyUnitFactory.PrimeUnitFactoryForRealm(realm);
          while (primeFactories.MoveNext())
          {
            yield return primeFactories.Current;
          }
          UpdateProgress(0.6f);
          LoadPerformanceLogger.StopTask(loggedTask);

          loggedTask = LoadPerformanceLogger.StartTask("GameManager - LoadTileMapData total");
          IEnumerator mapLoader = LoadTileMapData(realm);
          while (mapLoader.MoveNext())
          {
            yield return mapLoader.Current;
          }
          LoadPerformanceLogger.StopTask(loggedTask);

          yield return null;

          UpdateProgress(0.8f);

          loggedTask = LoadPerformanceLogger.StartTask("GameManager - BaseBuildingManager init");
          Singleton<BaseBuildingManager>.Instance.Init();
          LoadPerformanceLogger.StopTask(loggedTask);

          UpdateProgress(0.9f);
          // Only the base-building state prompts for a review, and only after its load has
          // finished.
          Singleton<AppReviewManager>.Instance.PromptForReview();
        }
        break;
      case GameStates.tilemap_view_base:
        if (realm != null && (Singleton<InputManager>.Instance != null) && (Singleton<GUIManager>.Instance != null))
        {
          Singleton<InputManager>.Instance.ChangeGameState(newState, false);

          yield return waitForEndOfFrame;

          UpdateProgress(0.2f);

          Singleton<GUIManager>.Instance.ChangeGameState(newState);

          UpdateProgress(0.4f);

          primeFactories = Singleton<GameDataLoader>.Instance.MyBuildingFactory.PrimeFactoryForRealm(realm.data);
          while (primeFactories.MoveNext())
          {
            yield return primeFactories.Current;
          }
          UpdateProgress(0.5f);

          primeFactories = Singleton<GameDataLoader>.Instance.MyUnitFactory.PrimeUnitFactoryForRealm(realm);
          while (primeFactories.MoveNext())
          {
            yield return primeFactories.Current;
          }
          UpdateProgress(0.6f);

          IEnumerator mapLoader = LoadTileMapData(realm);
          while (mapLoader.MoveNext())
          {
            yield return mapLoader.Current;
          }
          UpdateProgress(0.9f);
        }
        break;

      case GameStates.tilemap_replay_video:
        if (realm != null && (Singleton<InputManager>.Instance != null) && (Singleton<GUIManager>.Instance != null))
        {
          Singleton<InputManager>.Instance.ChangeGameState(newState, false);

          yield return waitForEndOfFrame;

          UpdateProgress(0.1f);

          Singleton<GUIManager>.Instance.ChangeGameState(newState);

          UpdateProgress(0.2f);

          primeFactories = Singleton<GameDataLoader>.Instance.MyBuildingFactory.PrimeFactoryForRealm(realm.data);
          while (primeFactories.MoveNext())
          {
            yield return primeFactories.Current;
          }

          UpdateProgress(0.3f);

          primeFactories = Singleton<GameDataLoader>.Instance.MyUnitFactory.PrimeUnitFactoryForRealm(realm);
          while (primeFactories.MoveNext())
          {
            yield return primeFactories.Current;
          }

          UpdateProgress(0.4f);

          primeFactories = Singleton<GameDataLoader>.Instance.MyUnitFactory.PrimeUnitFactoryForRealm(PlayerDataManager.Instance.GetActiveRealm());
          while (primeFactories.MoveNext())
          {
            yield return primeFactories.Current;
          }

          UpdateProgress(0.5f);

          IEnumerator mapLoader = LoadTileMapData(realm);
          while (mapLoader.MoveNext())
          {
            yield return mapLoader.Current;
          }
          UpdateProgress(0.9f);
        }
        break;
      // The quest map hides the TileMap object after loading. Leaving quest_map reactivates it in
      // TransitionOutOfState.
      case GameStates.quest_map:
        yield return waitForEndOfFrame;

        Singleton<InputManager>.Instance.ChangeGameState(newState, false);

        yield return waitForEndOfFrame;

        Singleton<GUIManager>.Instance.ChangeGameState(newState);

        yield return waitForEndOfFrame;

        LoadQuestMapData(realm);

        Singleton<TileMap>.Instance.gameObject.SetActive(false);

        break;
    }

    if (OnChangedState != null)
    {
      OnChangedState(newState);
    }

    UpdateProgress(0.95f); // If everything succeeds, we're at 95% because GC.Collect will have to finish.
    // Runs for every state, after subscribers have been notified of the new state.
    Resources.UnloadUnusedAssets();
    System.GC.Collect();

    UpdateProgress(1f);

    yield return false;
  }

  /// <summary>
  /// Skips the call when nothing is subscribed.
  /// </summary>
  private void UpdateProgress(float progress)
  {
    if (OnChangeStateProgress != null)
    {
      OnChangeStateProgress(progress);
    }
  }

  /// <summary>
  /// Only base building and the quest map have exit work; every other listed state, and none, falls
  /// through without action.
  /// </summary>
  private void TransitionOutOfState()
  {
    switch (previousState)
    {
      case GameStates.in_menu:
        break;
      case GameStates.tilemap_battle_attack:
        break;
      case GameStates.tilemap_battle_defend:
        break;
      case GameStates.tilemap_base_building:
        Singleton<BaseBuildingManager>.Instance.ExitState();
        break;
      case GameStates.tilemap_view_base:
        break;
      case GameStates.tilemap_replay_video:
        break;
      case GameStates.quest_map:
        Singleton<TileMap>.Instance.gameObject.SetActive(true);
        break;
    }
  }

  private void UnloadTileMapData()
  {
    if (Singleton<TileMap>.Instance != null)
    {
      TileMap tm = Singleton<TileMap>.Instance;
      tm.ClearBasemap();
      tm.ClearTileItems();
    }
  }

  public bool IsInRealmBuilderMode { set { m_isInRealmBuilderMode = value; } get { return m_isInRealmBuilderMode; } }
  private bool m_isInRealmBuilderMode = false;

  /// <summary>
  /// Clears pools, the pathfinder, battle data and the tile map before building the new basemaps.
  /// Tile attributes are then copied from the baseMap into TileMap before InitTileMap, and the
  /// pathfinder is set up from that map afterwards.
  /// </summary>
  IEnumerator LoadTileMapData(Realm realm)
  {
    TaskPerformanceLog loggedTask = LoadPerformanceLogger.StartTask("LoadTileMapData - ObjectManager ResetPools");
    if (Singleton<ObjectManager>.Instance != null)
    {
      Singleton<ObjectManager>.Instance.ResetPools();
    }
    LoadPerformanceLogger.StopTask(loggedTask);


    loggedTask = LoadPerformanceLogger.StartTask("LoadTileMapData - Clear Pathfinder");
    if (Singleton<PathFinder2D>.Instance != null)
    {
      Singleton<PathFinder2D>.Instance.ClearAll();
    }
    LoadPerformanceLogger.StopTask(loggedTask);

    loggedTask = LoadPerformanceLogger.StartTask("LoadTileMapData - Clear BattleManager");
    if (BattleManager.Exists())
    {
      Singleton<BattleManager>.Instance.ClearOutBattleData();
    }
    LoadPerformanceLogger.StopTask(loggedTask);

    loggedTask = LoadPerformanceLogger.StartTask("LoadTileMapData - Unload Tilemap data");
    UnloadTileMapData();
    LoadPerformanceLogger.StopTask(loggedTask);

    loggedTask = LoadPerformanceLogger.StartTask("LoadTileMapData - Unload unused assets");
    Resources.UnloadUnusedAssets();
    LoadPerformanceLogger.StopTask(loggedTask);

    loggedTask = LoadPerformanceLogger.StartTask("LoadTileMapData - Create basemaps");
    IEnumerator bmLoader = mainDataLoader.CreateBasemapsForRealm(realm);
    while (bmLoader.MoveNext())
    {
      yield return bmLoader.Current;
    }
    LoadPerformanceLogger.StopTask(loggedTask);

    loggedTask = LoadPerformanceLogger.StartTask("LoadTileMapData - InitTilemap");

    TileMap tm = Singleton<TileMap>.Instance;
    if (tm != null && tm.baseMap != null)
    {
      // These grid sizes must be set before InitTileMap so the map is built with the realm's
      // dimensions. Without a baseMap, the tile map is not reinitialized.
      GameData.RealmTileMapAttributes rta = tm.baseMap.data.attributes;

      tm.tilePixelSizeWidth = rta.tilePixelSizeWidth;
      tm.tilePixelSizeHeight = rta.tilePixelSizeHeight;

      tm.tileNumberX = rta.tileNumberX;
      tm.tileNumberY = rta.tileNumberY;

      tm.buildingGridSnapSize = rta.buildingGridSnapSize;
      tm.baseGridUnitSizeWidth = rta.baseGridUnitSizeWidth;
      tm.baseGridUnitSizeHeight = rta.baseGridUnitSizeHeight;

      tm.InitTileMap();
    }
    LoadPerformanceLogger.StopTask(loggedTask);


    loggedTask = LoadPerformanceLogger.StartTask("LoadTileMapData - Set camera mode");
    if (Singleton<ELNERO_TileMapCamera>.Instance != null)
    {
      Singleton<ELNERO_TileMapCamera>.Instance.SetCameraModeTileMap(true);
    }
    LoadPerformanceLogger.StopTask(loggedTask);


    loggedTask = LoadPerformanceLogger.StartTask("LoadTileMapData - Setup pathfinder");
    if (Singleton<PathFinder2D>.Instance != null)
    {
      Singleton<PathFinder2D>.Instance.InitFromTileMap();
    }
    LoadPerformanceLogger.StopTask(loggedTask);

    // Buildings are created while their parent is inactive, so their Unity callbacks wait until
    // the parent is reactivated.
    Transform buildingTransform = tm.ParentBuildings;

    // The hide of the building parent here allows us to set up alot of buildings rapidly since they won't attempt to call any Unity functions.
    // When we reactivate it at the end, it will effectively call Awake() and Start() on the buildings contained within.
    if (buildingTransform != null)
    {
      buildingTransform.gameObject.SetActive(false);
    }

    // For a realm other than the player's, both enemy buildings and enemy units are created. For
    // the player's own realm only buildings are made here, since player units are created below in
    // both cases.
    if (!PlayerDataManager.Instance.IsActiveRealm(realm))
    {
      loggedTask = LoadPerformanceLogger.StartTask("LoadTileMapData - Setup enemy realm - buildings");
      mainDataLoader.CreateBuildingsForRealm(realm, Team.Enemy);
      LoadPerformanceLogger.StopTask(loggedTask);

      loggedTask = LoadPerformanceLogger.StartTask("LoadTileMapData - Setup enemy realm - unload assets and clear factory");
      Singleton<GameDataLoader>.Instance.MyBuildingFactory.ClearFactory();
      // We only need to unload assets here because this realm will have all necessary assets retained
      // from the players realm.
      Resources.UnloadUnusedAssets();
      LoadPerformanceLogger.StopTask(loggedTask);

      loggedTask = LoadPerformanceLogger.StartTask("LoadTileMapData - Setup enemy realm - units");
      mainDataLoader.CreateUnitsForRealm(realm, Team.Enemy);
      LoadPerformanceLogger.StopTask(loggedTask);

    }
    else
    {
      loggedTask = LoadPerformanceLogger.StartTask("LoadTileMapData - Setup realm - buildings");
      mainDataLoader.CreateBuildingsForRealm(realm, Team.Player);
      LoadPerformanceLogger.StopTask(loggedTask);

      loggedTask = LoadPerformanceLogger.StartTask("LoadTileMapData - Setup realm - unload assets and clear factory");
      // The building factory is cleared once the buildings exist, then unused assets are unloaded.
      Singleton<GameDataLoader>.Instance.MyBuildingFactory.ClearFactory();
      Resources.UnloadUnusedAssets();
      LoadPerformanceLogger.StopTask(loggedTask);
    }

    if (tm != null && buildingTransform != null)
    {
      // Show all created buildings.
      buildingTransform.gameObject.SetActive(true);
    }

    loggedTask = LoadPerformanceLogger.StartTask("LoadTileMapData - Create player units");
    // Player units and spells always come from the active realm, even when the tile map shows
    // another realm.
    mainDataLoader.CreateUnitsForRealm(PlayerDataManager.Instance.GetActiveRealm(), Team.Player);
    LoadPerformanceLogger.StopTask(loggedTask);

    loggedTask = LoadPerformanceLogger.StartTask("LoadTileMapData - Create Spells");
    mainDataLoader.CreateSpellsForRealm(PlayerDataManager.Instance.GetActiveRealm());
    LoadPerformanceLogger.StopTask(loggedTask);

    loggedTask = LoadPerformanceLogger.StartTask("LoadTileMapData - Calculate deployment");
    // Deployment is calculated last, once every building and unit is placed.
    Singleton<TileMap>.Instance.CalculateValidDeployment();
    LoadPerformanceLogger.StopTask(loggedTask);

    Resources.UnloadUnusedAssets();
  }

  private void LoadQuestMapData(Realm realm)
  {
    if (Singleton<QuestMap>.Exists())
    {
      Singleton<QuestMap>.Instance.gameObject.SetActive(true);
    }

    if (Singleton<ELNERO_TileMapCamera>.Instance != null)
    {
      Singleton<ELNERO_TileMapCamera>.Instance.SetCameraModeTileMap(false);
    }
  }

  /// <summary>
  /// Polls the request once per frame until IsComplete, then leaves the using block, which disposes
  /// the request.
  /// </summary>
  private IEnumerator ReportRealmAbuse(RealmAbuseRequest.AbuseType type)
  {
    // Report the abuse to the server
    using (RealmAbuseRequest request = new RealmAbuseRequest(type))
    {
        request.SendToServer();

        // Wait until the network request is complete
        while (!request.IsComplete)
        {
            yield return null;
        }
    }
  }
}
