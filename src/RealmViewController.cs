/*
 * Sets up the player's own realm scene. When the game is ready, Start makes the first stored realm
 * active if none is set and hooks GameManager's state-change and progress events. It then requests
 * tilemap_base_building for the active realm; otherwise it goes to the splash screen. Progress is
 * forwarded to SceneManager until the state change arrives, which removes both handlers, marks the
 * scene ready and plays realm music. Separately, a player name flagged in PlayerPrefs as needing
 * sync is sent to the server.
 */
using UnityEngine;
using System;
using GarleVel.Realm;
using System.Collections;

public class RealmViewController : ELNERO_MonoBehaviour {

    public event EventHandler<EventArgs> NameSet;

	public void Start()
	{
		if ( !SceneManager.Instance.IsInitialized )
		{
			SceneManager.Instance.Init();
		}
		
		if ( GameInitializer.Instance.IsReadyToPlay() )
		{
            var playerDataManager = PlayerDataManager.Instance;
            // Local dev often will start this scene without the active realm id being set. Do it here.
            if (playerDataManager.GetActiveRealm() == null) {
                Debug.Log("Active realm is null. Trying to set it...");
                // Takes whichever realm comes first in the PlayerRealms value enumeration.
                var i = playerDataManager.PlayerRealms.Values.GetEnumerator();
                i.MoveNext();
                var realm = i.Current;
                playerDataManager.SetActiveRealm(realm);
            }
                
			SoundManager.PreloadMusic( "Music/Music_Realm", false );
            
            Singleton<GameManager>.Instance.OnChangedState += OnChangedState;
            
			Singleton<GameManager>.Instance.OnChangeStateProgress += OnGameManagerProgress;
            
			Singleton<GameManager>.Instance.CurrentHomeRealmId = playerDataManager.GetActiveRealm().id;

            Singleton<GameManager>.Instance.ChangeGameState(GameData.GameStates.tilemap_base_building, playerDataManager.GetActiveRealm());
		}
		else
		{
			SceneManager.Instance.TransitionSplashScreen();
		}

        // Send a pending name change request if needed
        var shouldSendPlayerName = GameData.PlayerPrefsKeys.GetIntWithDefault("fux_playernameneedsserversync", 0);
        var playerName = GameData.PlayerPrefsKeys.GetStringWithDefault("fux_playername", string.Empty);
        if (shouldSendPlayerName == 1 && !String.IsNullOrEmpty(playerName)) {
            StartCoroutine(SendPlayerNickname(playerName));
        }
	}
	
	public void OnChangedState( GameData.GameStates state )
	{
        Singleton<GameManager>.Instance.OnChangedState -= OnChangedState;
        Singleton<GameManager>.Instance.OnChangeStateProgress -= OnGameManagerProgress;
        SceneManager.Instance.SceneReady(GameScene.RealmView);
		SoundManager.PlayMusic("Music/Music_Realm", true);
	}
	
	private void OnGameManagerProgress( float progress )
	{
		SceneManager.Instance.ReportSceneSetupProgress(GameScene.RealmView, progress);
	}

    /// <summary>
    /// Checks completion once per frame. On success it clears the sync flag and raises NameSet; on
    /// a timeout or error it shows a connection error if the error manager exists. The using block
    /// disposes the request when the coroutine leaves it.
    /// </summary>
    private IEnumerator SendPlayerNickname( string nickname ) {
        using (var nameRequest = new UpdatePlayerNameRequest(nickname)) {
            nameRequest.SendToServer();
            while (!nameRequest.IsComplete) {
                yield return null;
            }
            if (!nameRequest.DidTimeout && nameRequest.error == null) {
                SetPlayerNameSyncPlayerPref();
                // Copying the event to a local before the null check avoids calling a handler list
                // that changed in between.
                var h = NameSet;
                if (h != null) {
                    h(this, EventArgs.Empty);
                }
            } else if (Singleton<ErrorSystemManager>.Exists()) {
                Singleton<ErrorSystemManager>.Instance.ShowConnectionErrorDialog();
            }
        }
    }

    private void SetPlayerNameSyncPlayerPref() {
        // Writing 0 stops the next Start from sending the name again.
        PlayerPrefs.SetInt("fux_playernameneedsserversync", 0);
    }
}
