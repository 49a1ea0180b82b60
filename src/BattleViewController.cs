using UnityEngine;

//BattleViewController
//This class constructs all the elements necessary for battle mode to be displayed.
public class BattleViewController : MonoBehaviour 
{
	public void Start() 
	{
		// Makes sure the scene manager is set up before its state is read.
		if (!SceneManager.Instance.IsInitialized)
			SceneManager.Instance.Init();
		// If the game is not ready, the player goes back to the splash screen instead.
		if (GameInitializer.Instance.IsReadyToPlay())
		{
			//Starts battle music, on a delay if the FUX needs it.
			bool playRightAway = false;
			// The music starts right away only when the FUX manager exists and asks for it.
			if (Singleton<FUXManager>.Exists ()) {
				if (Singleton<FUXManager>.Instance.FUX_StartBattleMusicRightAway) {
					playRightAway = true;
				}
			}
			SoundManager.PreloadMusic("Music/Music_Battle", playRightAway);
			
			//Grab the home realm Id so the client can indicate which is the player's and which is the enemy's realm
			Singleton<GameManager>.Instance.CurrentHomeRealmId = PlayerDataManager.Instance.GetActiveRealm().id;
			Singleton<BattleManager>.Instance.CurrentQuestInfo = SceneManager.Instance.QuestInfo;
			Singleton<BattleManager>.Instance.BattleTrigger = SceneManager.Instance.BattleTrigger;
			Singleton<BattleManager>.Instance.BattlegroundsCombatData = SceneManager.Instance.BattlegroundsCombat;
			// The scene data is copied onto the battle manager before the state change that uses
			// it.
			Singleton<GameManager>.Instance.ChangeGameState(GameData.GameStates.tilemap_battle_attack,SceneManager.Instance.TargetBattleRealm);
			// Handlers are added after the state change call, so a change finished inside that
			// call is missed.
			Singleton<GameManager>.Instance.OnChangedState += OnChangedState;
			Singleton<GameManager>.Instance.OnChangeStateProgress += OnGameManagerProgress;
		} else {
			Debug.Log("Game is not initialized, transition to splash screen");
			SceneManager.Instance.TransitionSplashScreen();
		}
	}
	
	public void OnChangedState(GameData.GameStates state)
	{
		// Unsubscribes so the scene is reported ready only once.
		Singleton<GameManager>.Instance.OnChangedState -= OnChangedState;
		Singleton<GameManager>.Instance.OnChangeStateProgress -= OnGameManagerProgress;
		
		SceneManager.Instance.SceneReady(GameScene.BattleView);
		
	}
	
	private void OnGameManagerProgress(float progress)
	{
		// Passes setup progress on to the scene manager for the battle scene.
		SceneManager.Instance.ReportSceneSetupProgress(GameScene.BattleView, progress);
	}
}
