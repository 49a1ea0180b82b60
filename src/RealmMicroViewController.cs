/*
 * Drives the view of another player's realm ahead of an attack. Start makes sure SceneManager is
 * initialized; if the game is not ready it goes to the splash screen. Otherwise it repairs the
 * target's buildings when its shield has expired, preloads realm music and runs StartView.
 * StartView subscribes OnChangedState and asks GameManager for tilemap_view_base with the target
 * realm. OnChangedState then either fills the HUD with loot, trophy and attack data or returns
 * home once no scene switch is active.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RealmMicroViewController : ELNERO_MonoBehaviour
{
    private NPCRealmViewHUDController _hud;
    /// <summary>
    /// Finds the HUD under the GameManager object on first use and caches it. A null result is
    /// looked up again on the next access.
    /// </summary>
    public NPCRealmViewHUDController HUD
    {
        get
        {
            if (_hud == null)
            {
                _hud = Singleton<GameManager>.Instance.gameObject.GetComponentInChildren<NPCRealmViewHUDController>();
            }
            return _hud;
        }
    }

	public void Start()
	{
		if ( !SceneManager.Instance.IsInitialized )
		{
			SceneManager.Instance.Init();
		}
		
		if ( GameInitializer.Instance.IsReadyToPlay() )
		{
            GarleVel.Realm.Realm targetBattleRealm = SceneManager.Instance.TargetBattleRealm;
            if (targetBattleRealm != null)
            {
                // An expiry at or before the current UTC time means the shield is over, so every
                // building is repaired before the view is built.
                if (targetBattleRealm.data.shieldExpiry <= System.DateTime.UtcNow)
                {
                    targetBattleRealm.data.RepairAllBuildings();
                }
            }
            
            SoundManager.PreloadMusic( "Music/Music_Realm", false );
            
			StartCoroutine( StartView() );
		}
		else
		{
			Debug.Log( "Game is not initialized, transition to splash screen" );
			SceneManager.Instance.TransitionSplashScreen();
		}
	}
    
    public void OnChangedState( GameData.GameStates state )
    {
        // Unsubscribing first means the handler reacts only to the first state change after
        // StartView subscribed it.
        Singleton<GameManager>.Instance.OnChangedState -= OnChangedState;
        
        SceneManager.Instance.SceneReady(GameScene.OtherPlayerRealmView);
        if (state == GameData.GameStates.tilemap_view_base)
        {
            NPCRealmViewHUDController hud = HUD;
            GarleVel.Realm.Realm targetRealm = SceneManager.Instance.TargetBattleRealm;
            GameData.RealmInstance targetRealmData = targetRealm.data;
            
            GarleVel.Realm.Realm homeRealm = PlayerDataManager.Instance.GetActiveRealm();
            GameData.RealmInstance homeRealmData = homeRealm.data;
            
            // Collector storage for gold and ironite is refreshed before the GetAvailableLoot
            // calls below, so those calls see the updated storage.
            targetRealmData.UpdateCollectorStorage(GameData.ResourceCurrency.GOLD);
            targetRealmData.UpdateCollectorStorage(GameData.ResourceCurrency.IRONITE);
            
            // The win value uses 3 as the first argument and the loss value uses 0. The loss value
            // is the negation of its result.
            int winScore = ScoringEngine.CalculateTrophyScore(3, (int)homeRealmData.level, (int)targetRealmData.level, false);
            int loseScore = -ScoringEngine.CalculateTrophyScore(0, (int)homeRealmData.level, (int)targetRealmData.level, false);
            
            int goldLoot = targetRealmData.GetAvailableLoot(GameData.ResourceCurrency.GOLD, homeRealm, true);
            int ironiteLoot = targetRealmData.GetAvailableLoot(GameData.ResourceCurrency.IRONITE, homeRealm, true);
            
            hud.PlayerName = targetRealmData.playerName;
            hud.PlayerLevel = (int)targetRealmData.level;
            hud.GoldLoot = goldLoot;
            hud.IroniteLoot = ironiteLoot;
            hud.WinTrophies = winScore;
            hud.LossTrophies = loseScore;
            // Attack is allowed only when the home realm can pay the PvP match cost for the
            // current battle trigger and SceneManager also permits attacking this target.
            hud.CanAttack = homeRealmData.CanSpendResources(Singleton<Tweakables>.Instance.GetPvPMatchCost(homeRealm, SceneManager.Instance.BattleTrigger)) && 
				SceneManager.Instance.canAttackTargetRealm;
            
            List<GameData.BuildingInstance> taunts = targetRealm.BuildingManager.FindAllBuildingsByTag("taunt_building");
            
            // Each building tagged taunt_building gets its own popup, set to the display-attacker
            // mode.
            foreach (GameData.BuildingInstance taunt in taunts)
            {
                HUDTauntCryPopup newPopup = Singleton<BuildingPopupManager>.Instance.AttachNewPopup<HUDTauntCryPopup>(taunt.buildingTile, HUDTauntCryPopup.PrefabName()) as HUDTauntCryPopup;
                newPopup.Mode = HUDTauntCryPopup.PopupMode.DISPLAY_ATTACKER;
            }
        }
        else
        {
            // Any state other than tilemap_view_base sends the player back to the home realm.
            StartCoroutine(TransferToHomeRealmLater());
        }
    }

    public void TransferToHomeRealm()
    {
        CleanUp();
        SceneManager.Instance.TransitionToHomeRealm();
    }

    IEnumerator StartView()
	{
        GameData.GameStates nextState = GameData.GameStates.tilemap_view_base;

        Singleton<GameManager>.Instance.CurrentHomeRealmId = PlayerDataManager.Instance.GetActiveRealm().id;
        
        Singleton<GameManager>.Instance.OnChangedState += OnChangedState;
        // The handler is attached before ChangeGameState, so a state change raised during that
        // call is still received.
        Singleton<GameManager>.Instance.ChangeGameState(nextState, SceneManager.Instance.TargetBattleRealm);
		yield return null;
	}

    private void CleanUp()
    {
    }

    private IEnumerator TransferToHomeRealmLater()
    {
        // Polls once per frame until SceneManager reports no switch in progress, and only then
        // starts the home-realm transition.
        while (SceneManager.Instance.ActivelySwitchingScenes) {
            yield return null;
        }
        TransferToHomeRealm();
    }
}
