/*
 * Drives the main realm HUD. On start it picks the faction worker icon, sets the tournament rank
 * badge and the sale banner, subscribes to store updates, and initialises every label beneath it.
 * Its public methods move from the main realm view to the world map, in battlegrounds or quest
 * mode, or to the realm builder view. Each one first collects resource clumps and, when the HUD
 * manager exists, fires a screen-displayed event. The HUD manager is found in Awake and the world
 * map panel in Start; either may be null and is then skipped.
 */
using System;
using UnityEngine;
using GarleVel.Realm;

public class HUDRealmBuilding : ELNERO_MonoBehaviour
{
	public GameObject bottomLeftAnchorGO;
	public GameObject bottomRightAnchorGO;
	public GameObject topLeftAnchorGO;
	public GameObject topRightAnchorGO;
	// For the top left anchor.
	public GameObject topLeftXPGO;
	public GameObject topLeftXPInfoGO;
	public GameObject topLeftAchieveGO;
	public GameObject topLeftSettingsGO;
	public GameObject topLeftBuildersGO;
	public GameObject topLeftProtectionGO;
	public GameObject bottomLeftBGGO;
	public GameObject bottomLeftQuestGO;
	public GameObject bottomLeftPVPGO;
	public GameObject bottomRightShopGO;
	public GameObject bottomRightLeaderGO;
	public GameObject bottomRightInboxGO;
	public UISprite workerHeadSprite;
	public UISprite goldSprite;
	public GameObject saleBannerGo;
	public UISprite leaderboardTop10Icon;
	public ELNERO_UILabel leaderboardTop10Label;
	
	private RealmViewHUDManager hudManager;
	private WorldMapHUDManager worldMapHud;
	
	protected override void Awake()
	{
		base.Awake();
		
		hudManager = GameManager.Instance.gameObject.GetComponentInChildren<RealmViewHUDManager>();
	}
	
	private void Start()
	{
		if(hudManager != null)
		{
			// The as cast yields null if the WorldMap panel is not a WorldMapHUDManager.
			worldMapHud = hudManager.GetPanel(RealmViewHUDManager.Panels.WorldMap) as WorldMapHUDManager;
		}
		
		Realm realm = PlayerDataManager.Instance.GetActiveRealm();
		if(realm != null)
		{
			// Factions not listed leave the worker sprite unchanged.
			switch(realm.faction)
			{
			case GameData.Faction.DWARVES:
				workerHeadSprite.spriteName = "icon_dwarf_worker";
				workerHeadSprite.gameObject.SetActive(true);
				// Resizes to the chosen sprite's native size, since each faction icon can differ.
				workerHeadSprite.MakePixelPerfect();
				break;
			case GameData.Faction.HUMANS:
				workerHeadSprite.spriteName = "icon_human_worker";
				workerHeadSprite.gameObject.SetActive(true);
				workerHeadSprite.MakePixelPerfect();
				break;
			case GameData.Faction.TEGU:
				workerHeadSprite.spriteName = "icon_tegu_worker";
				workerHeadSprite.gameObject.SetActive(true);
				workerHeadSprite.MakePixelPerfect();
				break;
			}
		}
		
		UpdateTournamentPlacementIndicator();
		UpdateSaleBanner();
		
		// Matched by the Unsubscribe in OnDestroy, so a destroyed HUD is not called back.
		Dispatcher.Subscribe<StoreUpdatedEventArg>(StoreUpdated);
		
		// Inactive labels are included, so hidden parts of the HUD are initialised too.
		ELNERO_UILabel[] allLabels = this.GetComponentsInChildren<ELNERO_UILabel>(true);
		foreach(ELNERO_UILabel l in allLabels)
		{
			l.InitELNERO_UILabel();
		}
	}

	private void UpdateTournamentPlacementIndicator()
	{
		if(leaderboardTop10Icon != null)
		{
			// The badge is shown only within the top 25. For example, rank 2 gives green with 3,
			// rank 7 gives green with 10, and rank 18 gives yellow with 25.
			if(TournamentsManager.Instance.IsRealmInTop(25))
			{
				leaderboardTop10Icon.gameObject.SetActive(true);
				
				int r = TournamentsManager.Instance.CurrentRank;
				
				if(r > 10)
				{
					leaderboardTop10Icon.spriteName = "YellowCircle";
				}
				else
				{
					leaderboardTop10Icon.spriteName = "GreenCircle";
				}
				
				if(r <= 3)
				{
					// The same localized string is used for every band; its placeholder receives
					// the band size.
					leaderboardTop10Label.text = string.Format(LanguageManager.TryAndGetLocString("realmBuildingHUD.leaderboard.top10", null), 3);
				}
				else if(r <= 10)
				{
					leaderboardTop10Label.text = string.Format(LanguageManager.TryAndGetLocString("realmBuildingHUD.leaderboard.top10", null), 10);
				}
				else
				{
					leaderboardTop10Label.text = string.Format(LanguageManager.TryAndGetLocString("realmBuildingHUD.leaderboard.top10", null), 25);
				}
			}
			else
			{
				leaderboardTop10Icon.gameObject.SetActive(false);
			}
		}
	}
	
	private void OnDestroy()
	{
		Dispatcher.Unsubscribe<StoreUpdatedEventArg>(StoreUpdated);
	}
	
	private void StoreUpdated(object sender, StoreUpdatedEventArg args)
	{
		UpdateSaleBanner();
	}
	
	private void UpdateSaleBanner()
	{
		GameData.ShopDatabase shopDB = ResourceManager.Instance.ShopDatabase;
		
		if(saleBannerGo != null)
		{
			// The banner needs both checks to pass; when no banner is assigned, the shop database
			// is still read but nothing changes.
			saleBannerGo.SetActive(shopDB.HasAnySales() && shopDB.GetShopsWithSales().Count > 0);
		}
	}
	
	public void ShowBattlegroundsMap()
	{
		// Collect any collectible resource clumps
		DailyBonusManager.Instance.CollectAllClumps(false);
		
		// When the account has a battlegrounds realm id that differs from the active realm, the
		// switch-realm panel is shown at once instead of the map.
		if(!PlayerDataManager.Instance.GetAccount().bgRealmId.Equals(string.Empty) &&
		   !PlayerDataManager.Instance.GetAccount().bgRealmId.Equals(PlayerDataManager.Instance.GetAccount().activeRealm) &&
		   hudManager != null)
		{
			hudManager.TransitionImmediately(RealmViewHUDManager.Panels.BattlegroundsSwitchRealm, RealmViewHUDManager.PanelActions.Show);
		}
		else
		{
			if(worldMapHud != null)
			{
				// The map's default mode is set before the show transition is requested.
				worldMapHud.defaultState = WorldMapHUDManager.WorldMapModes.Battlegrounds;
			}
			
			if(hudManager != null)
			{
				// The world map is shown before the main realm view is hidden.
				hudManager.Transition(RealmViewHUDManager.Panels.WorldMap, RealmViewHUDManager.PanelActions.Show);
				hudManager.Transition(RealmViewHUDManager.Panels.MainRealmView, RealmViewHUDManager.PanelActions.Hide);
				
				// Fire an arena screen event
				Dispatcher.FireEvent(this, new ScreenDisplayedEventArg(ScreenNames.BGMap));
			}
		}
	}
	
	public void ShowQuestMap()
	{
		// Collect any collectible resource clumps
		DailyBonusManager.Instance.CollectAllClumps(false);
		
		if(worldMapHud != null)
		{
			worldMapHud.defaultState = WorldMapHUDManager.WorldMapModes.Quest;
		}
		
		if(hudManager != null)
		{
			hudManager.Transition(RealmViewHUDManager.Panels.WorldMap, RealmViewHUDManager.PanelActions.Show);
			hudManager.Transition(RealmViewHUDManager.Panels.MainRealmView, RealmViewHUDManager.PanelActions.Hide);
			
			// Fire a Quest Map screen event
			Dispatcher.FireEvent(this, new ScreenDisplayedEventArg(ScreenNames.QuestMap));
		}
	}
	
	public void ShowRealmBuilderView()
	{
		// Collect any collectible resource clumps
		DailyBonusManager.Instance.CollectAllClumps(false);
		
		// Make sure to exit the FUX state if it was active
		BaseInitialBuildingPlacementStateController stateController = InputManager.Instance.CurrentStateController as BaseInitialBuildingPlacementStateController;
		// Only an initial placement controller is exited here; other input states are left alone.
		if (stateController != null)
		{
			stateController.OnExit();
		}
		
		if(hudManager != null)
		{
			hudManager.Transition(RealmViewHUDManager.Panels.MainRealmView, RealmViewHUDManager.PanelActions.Hide);
			hudManager.Transition(RealmViewHUDManager.Panels.RealmBuilderView, RealmViewHUDManager.PanelActions.Show);
			
			// Fire a realm builder screen event
			Dispatcher.FireEvent(this, new ScreenDisplayedEventArg(ScreenNames.RBView));
			
			// Good time to redo the GUIRealmBuilderBar's stamping objects, as it likely to be used
			if (GUIRealmBuilderBar.Exists())
			{
				GUIRealmBuilderBar.Instance.Init();
			}
		}
	}
}
