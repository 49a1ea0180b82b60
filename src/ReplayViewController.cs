/*
 * Plays back the last recorded battle. When the game is ready, Start subscribes to the replayer's
 * completion event and runs StartReplay. StartReplay downloads the battle whose id is stored in
 * PlayerPrefs and loads it into the replayer. It then either shows an error dialog and requests
 * state none, or makes the attacker a temporary active realm and requests tilemap_replay_video.
 * OnChangedState then starts playback after a delay or returns home. CleanUp undoes the realm swap
 * and resets the replay speed before leaving or reloading the scene.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class ReplayViewController : ELNERO_MonoBehaviour
{
    private WaitForSeconds waitForStartDelaySecs;
	/// <summary>
	/// Three seconds, used as the plain wait and also as the countdown length when a timer is
	/// assigned.
	/// </summary>
	private const float START_DELAY = 3.0f;

    private const string UNMATCHED_GAME_VERSION_TITLE = "replay.version_mismatch.title";
    private const string UNMATCHED_GAME_VERSION_MESSAGE = "replay.version_mismatch.message";
    private const string UNMATCHED_GAME_VERSION_CONTINUE = "replay.version_mismatch.continue";
    private const string UNMATCHED_GAME_VERSION_ABORT = "replay.version_mismatch.abort";
    private const string REPLAY_UNAVAILABLE_TITLE = "replay.unavailable.title";
    private const string REPLAY_UNAVAILABLE_MESSAGE = "replay.unavailable.message";

	private BattleReplayer _replayer;
	/// <summary>
	/// Found under the GameManager object on first use and cached once a lookup returns non-null.
	/// </summary>
	private BattleReplayer Replayer
	{
		get
		{
			if ( _replayer == null )
				_replayer = Singleton<GameManager>.Instance.gameObject.GetComponentInChildren<BattleReplayer>();
			
			return _replayer;
		}
	}
    
    /// <summary>
    /// These stay null unless a replay loaded and passed the version check. CleanUp reads attacker
    /// and homeRealm to undo the realm swap.
    /// </summary>
    private GarleVel.Realm.Realm homeRealm = null;
    private GarleVel.Realm.Realm attacker = null;
    private GarleVel.Realm.Realm defender = null;
    
	public ReplayEndHUD ReplayEnd;
    public HUDReplayCountdownTimer CountdownTimer;
    
	private WaitForSeconds waitFor1Secs = new WaitForSeconds(1.0f);
    
	public void Start() {
        // initialized here because it has to be initialized after construction of this class
        waitForStartDelaySecs = new WaitForSeconds(START_DELAY);
		
		if ( !SceneManager.Instance.IsInitialized )
		{
			SceneManager.Instance.Init();
		}
		
		if ( GameInitializer.Instance.IsReadyToPlay() )
		{
			SoundManager.PreloadMusic( "Music/Music_Battle", false );
            
            // OnReplayComplete and CleanUp both remove this subscription, so the end screen is
            // shown at most once per Start.
            Replayer.ReplayComplete += OnReplayComplete;
            
			StartCoroutine( StartReplay() );
		}
		else
		{
			Debug.Log( "Game is not initialized, transition to splash screen" );
			SceneManager.Instance.TransitionSplashScreen();
		}
	}
    
    public void OnChangedState( GameData.GameStates state )
    {
        Singleton<GameManager>.Instance.OnChangedState -= OnChangedState;
        
        SceneManager.Instance.SceneReady(GameScene.ReplayView);
        // Only the replay state starts playback. The none state requested after an error sends the
        // player home instead.
        if (state == GameData.GameStates.tilemap_replay_video)
        {
            StartCoroutine(StartReplayDelayed());
        }
        else
        {
            StartCoroutine(TransferToHomeRealmLater());
        }
    }

    private void OnReplayComplete( object sender, System.EventArgs args )
    {
        Replayer.ReplayComplete -= OnReplayComplete;
        // Shows the end screen with the units in the battle, the stars gained and both realms.
        ReplayEnd.Show(Replayer.GetUnitsInBattle(), Replayer.StarsGained, Replayer.Attacker, Replayer.Defender);
    }

    public void TransferToHomeRealm()
    {
        CleanUp();
        SceneManager.Instance.TransitionToHomeRealm();
    }

    /// <summary>
    /// Reloads this same scene after cleanup, so a fresh Start runs StartReplay and downloads the
    /// battle again.
    /// </summary>
    public void RestartReplay()
    {
        CleanUp();
        SceneManager.Instance.TransitionToScene(GameScene.ReplayView);
    }

    private void CleanUp()
    {
        Replayer.ReplaySpeed = BattleReplayer.Speed.Normal;
        Replayer.ReplayComplete -= OnReplayComplete;
        // Removes the temporary attacker realm and reactivates the realm that was active before
        // the replay. When loading failed, both fields are null and nothing changes.
        if (attacker != null)
        {
            PlayerDataManager.Instance.DeleteRealm(attacker.id);
        }
        if (homeRealm != null)
        {
            PlayerDataManager.Instance.SetActiveRealm(homeRealm);
        }
    }

	IEnumerator StartReplay()
	{
        GameData.GameStates nextState = GameData.GameStates.tilemap_replay_video;
        
        // The download is skipped when no last_battle_id is stored or the forceReplayDownloadError
        // tweakable is set. In that case the replayer is given no data here.
        if (PlayerPrefs.HasKey("last_battle_id") && !Singleton<Tweakables>.Instance.Errors.forceReplayDownloadError) {
            using (var request = new BattleReplayRequest(PlayerPrefs.GetString("last_battle_id"))) {
                request.SendToServer();
                while (!request.IsComplete) {
                    yield return null;
                }
                bool success = request.response != null && request.response.success;
                if (!success) {
                    Debug.LogError("requesting battle replay failed: " + request.GetErrorMessage());
                } else {
                    // Compressed payloads go through Decode; uncompressed ones are read as text
                    // through Initialize.
                    if (request.response.compressed) {
                        Replayer.Decode(request.response.data);
                    } else {
                        using (var reader = new StringReader(request.response.data)) {
                            Replayer.Initialize(reader);
                        }
                    }
                    
                    // Player names come from the response rather than the replay data. They are
                    // written onto each realm and onto its name label when that label exists.
                    if (Replayer.Attacker != null)
                    {
                        Replayer.Attacker.data.playerName = request.response.attackerPlayerName;
                        if (Replayer.attackerName != null)
                        {
                            Replayer.attackerName.text = request.response.attackerPlayerName;
                        }
                    }
                    if (Replayer.Defender != null)
                    {
                        Replayer.Defender.data.playerName = request.response.defenderPlayerName;
                        if (Replayer.defenderName != null)
                        {
                            Replayer.defenderName.text = request.response.defenderPlayerName;
                        }
                    }
                }
            }
        }

        string errorTitle = null;
        string errorMessage = null;
        string errorButton = null;

        string homeRealmId = PlayerDataManager.Instance.GetActiveRealm().id;
        // In both error cases nextState becomes none and homeRealmId keeps the player's own realm
        // id. The unavailable dialog reuses the abort text from the version-mismatch set for its
        // button.
        if (!Replayer.IsInitialized)
        {
            errorTitle = Localization.Get(REPLAY_UNAVAILABLE_TITLE);
            errorMessage = Localization.Get(REPLAY_UNAVAILABLE_MESSAGE);
            errorButton = Localization.Get(UNMATCHED_GAME_VERSION_ABORT);
            nextState = GameData.GameStates.none;
        }
        else if (!IsCompatibleVersion(Replayer.replayGameVersion))
        {
            errorTitle = Localization.Get(UNMATCHED_GAME_VERSION_TITLE);
            errorMessage = Localization.Get(UNMATCHED_GAME_VERSION_MESSAGE);
            errorButton = Localization.Get(UNMATCHED_GAME_VERSION_ABORT);
            nextState = GameData.GameStates.none;
        }
        else
        {
            // Make a realm out of the battle, and show it.
            
            attacker = Replayer.Attacker;
            defender = Replayer.Defender;

            // revert the ids to make sure that there are no collisions
            attacker.data.id = string.Format("battle_attacker_{0}", Guid.NewGuid().ToString());
            defender.data.id = string.Format("battle_defender_{0}", Guid.NewGuid().ToString());

            // The active realm is saved before the attacker replaces it, so CleanUp can restore
            // it.
            homeRealm = PlayerDataManager.Instance.GetActiveRealm();

            PlayerDataManager.Instance.AddRealm(Replayer.Attacker);
            PlayerDataManager.Instance.SetActiveRealm(Replayer.Attacker);

            // GameManager is told the attacker is the home realm, while ChangeGameState below
            // receives the defender as the realm to show.
            homeRealmId = Replayer.Attacker.id;
        }

        if (!string.IsNullOrEmpty(errorTitle)) {
            var dialog = Singleton<ErrorSystemManager>.Instance.ShowAcknowledgementDialog(
                title: errorTitle,
                message: errorMessage,
                buttonTxt: errorButton
            );
            // Steps the dialog's enumerator by hand, one frame per step, so the state change is
            // requested only after the dialog ends.
            while (dialog.MoveNext()) {
                yield return null;
            }
        }

        Singleton<GameManager>.Instance.CurrentHomeRealmId = homeRealmId;
        Singleton<GameManager>.Instance.OnChangedState += OnChangedState;
        Singleton<GameManager>.Instance.ChangeGameState(nextState, Replayer.Defender);

        yield return null;
    }

    /// <summary>
    /// Rejects a replay newer than the running app or older than 1.0.13. If the network manager or
    /// its version info is missing, currentVersion stays null and is passed to compareVersions as
    /// is.
    /// </summary>
    bool IsCompatibleVersion(string replayGameVersion) {
        
        string currentVersion = null;
        if (NetworkManager.Exists()
                && NetworkManager.Instance.VersionInfo != null) {
            currentVersion = NetworkManager.Instance.VersionInfo.CurrentAppVersion;
        }

        if (GameVersionInfo.compareVersions(replayGameVersion, currentVersion) > 0) {
            Debug.LogError("Replay is newer than current version (Replay: " + replayGameVersion + ", current: " + currentVersion + ")");
            return false;
        }
        else if (GameVersionInfo.compareVersions(replayGameVersion, "1.0.13") < 0) {
            Debug.LogError("Replay is older than minimum version (Replay: " + replayGameVersion + ", minimum: 1.0.13)");
            return false;
        }

        // This expression is always true, so the method returns true whenever neither comparison
        // rejected the version.
        return !string.IsNullOrEmpty(currentVersion) || true;
    }

    private IEnumerator TransferToHomeRealmLater()
    {
        // Polls once per frame until no scene switch is active, then transitions home.
        while (SceneManager.Instance.ActivelySwitchingScenes) {
            yield return null;
        }
        TransferToHomeRealm();
    }

	private IEnumerator StartReplayDelayed()
	{
        // With a timer, waits one second and then runs the START_DELAY countdown, for four seconds
        // in all. Without a timer, it waits START_DELAY alone.
        if (CountdownTimer != null)
        {
            yield return waitFor1Secs;
            yield return StartCoroutine(CountdownTimer.StartCountdown(START_DELAY));
		}
		else
		{
            yield return waitForStartDelaySecs;
		}

		Replayer.BeginPlayback();
        
        yield break;
    }
}

/// <summary>
/// Equality is plain enum equality, and the hash is the enum's integer value, so each scene hashes
/// to its own number.
/// </summary>
class GameSceneComparer : System.Collections.Generic.IEqualityComparer<GameScene>
{
	public static readonly GameSceneComparer Comparer = new GameSceneComparer();

	#region IEqualityComparer implementation
	public bool Equals (GameScene t1, GameScene t2)
	{
		return t1 == t2;
	}

	public int GetHashCode (GameScene t)
	{
		return (int)t;
	}
	#endregion
}
