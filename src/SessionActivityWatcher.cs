using UnityEngine;
using System.Collections;

/// <summary>
/// Implements the activity monitoring.
/// <para>
/// Inactivity:
/// 1. The SessionActivityWatcher periodically checks the active session and shows a timeout dialog when it is missing or forced to expire.
/// 2. A lack of user activity reported by the input system shows an inactivity dialog.
/// Exiting the game:
/// 1. The OnApplicationPause will be invoked when the game is paused or resumed.
/// 2. The exit time is persisted on pause; on resume the game is restarted if it was closed too long or the clock went back.
/// </para>
/// </summary>
public class SessionActivityWatcher : Singleton<SessionActivityWatcher>
{
	/// <summary>
	/// Heartbeat enable. One can disable heartbeat when we know
	/// for other means, that the client is still communicating with the backend.
	/// </summary>
	public bool heartbeatEnabled = false;
	
	/// <summary>
	/// Indicates whether the session activity watcher is disabled.
	/// This allows us to prevent various scenarios from triggering a dialog due to
	/// lack of "user activity".
	/// </summary>
	public static bool disabled;
	
	/// <value>The heartbeat freq seconds.</value>
	public int heartbeatFreqSeconds = 60;

	/// <value>The activity check freq seconds.</value>
	public int activityCheckFreqSeconds = 30;

	/// <value>The max time to allow between logins in minutes.</value>
	public float maxTimeClosedMinutes = 5f;

	/// <summary>
	/// The last time that the IOS device received a chat message on the server.
	/// </summary>
	/// <remarks>Needed to trigger a local notification</remarks>
	public System.DateTime lastChatMessage;

	private WatchdogTimer activityCheck = null;
	private WatchdogTimer heartbeat;

	/// <summary>
	/// The time diff from last server response to force a heart server update.
	/// </summary>
	private System.TimeSpan timeDiffFromLastServerResponse = new System.TimeSpan(0, 1, 0);

	/// <summary>
	/// Starts disabled so no inactivity, timeout or pause handling runs until the realm view is
	/// reached; any stale exit time is cleared so a launch never restarts from a previous run's
	/// value.
	/// </summary>
	protected override void SingletonAwake()
	{
		base.SingletonAwake();
		DontDestroyOnLoad(this);
		disabled = true;
		PlayerPrefs.DeleteKey("ExitTime");
		PlayerPrefs.Save();
	}

	void Start()
	{
		//  On fast devices an inactivity event could occur
		//  because this watchdog timer is initialized before the user has a chance to do anything.
		//  To avoid the possibility altogether we will wait until the realm view is shown to enable the user inactivity detection.
		StartCoroutine(EnableActivityWatcherWhenReady());

		// Each WatchdogTimer is a separate component on this object, so both timers share its
		// lifetime and survive scene loads through DontDestroyOnLoad.
		activityCheck = gameObject.AddComponent<WatchdogTimer>();
		// With the default of 30 seconds this is 30000 ms between session checks.
		activityCheck.millisecondsUntilExpiry = activityCheckFreqSeconds * 1000;
		activityCheck.ResetTimer();
		if (activityCheck != null) {
			activityCheck.Expired += OnActivityCheckTimerExpired;
		}
		
		heartbeat = gameObject.AddComponent<WatchdogTimer>();
		heartbeat.millisecondsUntilExpiry = heartbeatFreqSeconds * 1000;
		heartbeat.ResetTimer();
		if (heartbeat != null) {
			heartbeat.Expired += OnHeartbeat;
		}

		Dispatcher.Subscribe<GameServer.RequestFailureEventArgs>(OnServerRequestFailure);
	}
	
	/// <summary>
	/// Runs once per frame until the realm view is current and no scene switch is in progress, then
	/// enables the watcher.
	/// </summary>
	private IEnumerator EnableActivityWatcherWhenReady()
	{
		// waiting for the realm view to be active before enabling the watcher
		while (SceneManager.Instance.CurrentGameScene != GameScene.RealmView ||
		       SceneManager.Instance.ActivelySwitchingScenes) {
			yield return null;
		}

		disabled = false;
		// Poking the activity timer first means time spent loading does not count as user
		// inactivity.
		if (Singleton<InputManager>.Instance.UserActivityTimer != null) {
			Singleton<InputManager>.Instance.UserActivityTimer.Poke();
		}
		Singleton<InputManager>.Instance.loadingFinished = true;
	}

	private void OnDisable()
	{
		Dispatcher.Unsubscribe<GameServer.RequestFailureEventArgs>(OnServerRequestFailure);
	}

	/// <summary>
	/// Called when the activity check timer expired.
	/// </summary>
	/// <param name="sender">Sender.</param>
	/// <param name="args">Arguments.</param>
	private void OnActivityCheckTimerExpired(object sender, System.EventArgs args)
	{
		// A dialog is shown only once per enable: setting disabled suppresses further checks,
		// heartbeats and pause handling.
		if (!disabled &&
		    NetworkManager.Exists() &&
		    GameInitializer.Instance.IsReadyToPlay()) {
			
			GameServer server = NetworkManager.Instance.GameServer;
			Session session = server.ActiveSession;
			//  If the session is invalid, or has expired, tell the user
			if (Singleton<Tweakables>.Instance.Errors.forceSessionExpiry || session == null) {
				Singleton<ErrorSystemManager>.Instance.ShowSessionTimeoutDialog();
				disabled = true;
			}
		}
		
		// The timer is re-armed on every expiry, including when disabled, so checks resume once
		// the watcher is re-enabled.
		activityCheck.ResetTimer();
	}
	
	private void OnHeartbeat(object sender, System.EventArgs e)
	{
		GameServer server = NetworkManager.Instance.GameServer;
		// A heartbeat is sent only in realm or battle view and only when the server has been
		// silent longer than one minute; any other request that gets a response within that minute
		// makes the heartbeat unnecessary.
		if (!disabled && heartbeatEnabled &&
		    (SceneManager.Instance.CurrentGameScene == GameScene.RealmView ||
		     SceneManager.Instance.CurrentGameScene == GameScene.BattleView) &&
		    server != null &&
		    (System.DateTime.Now - server.LastResponseTime) > timeDiffFromLastServerResponse) {
			
			// The timer is not reset here; GetNewInboxMessages resets it after the request
			// completes, so heartbeats never overlap.
			StartCoroutine(GetNewInboxMessages());
		} else {
			heartbeat.ResetTimer();
		}
	}
	
	private IEnumerator GetNewInboxMessages()
	{
		// The inbox request doubles as the heartbeat and is disposed once its response has been
		// handled.
		using (GetInboxMessagesRequest inboxRequest = new GetInboxMessagesRequest(true)) {
			inboxRequest.SendToServer();
			while (!inboxRequest.IsComplete) {
				yield return null;
			}
			
			bool success = inboxRequest.response != null && inboxRequest.response.success;
			
			if (success) {
				PlayerDataManager.Instance.UpdateInboxMessages(inboxRequest.response);
			} else {
				Debug.Log(string.Format("heartbeat failure: {0}", inboxRequest.GetErrorMessage()));
			}
		}
		
		// Reached on success or failure, so a failed heartbeat still schedules the next one.
		heartbeat.ResetTimer();
	}

	/// <summary>
	/// Notifies the no user activity detected.
	/// </summary>
	public void NotifyNoUserActivityDetected()
	{
		if (disabled)
			return;
		
		// These assumptions work now because an inactivity event in a battle
		// will not reset the game state to IntroMovieView which in turn resets the
		// SessionActivityWatcher to disabled and requires the player to log in.  This would be bad.
		// resolving code warning causes the same problem.  Don't do it.
		if (SceneManager.Instance.CurrentGameScene == GameScene.IntroMovieView ||
		    SceneManager.Instance.CurrentGameScene == GameScene.BattleView) {
			// Inactivity is ignored in the intro and battle views so a battle is never interrupted
			// by a reset to the login flow.
			return;
		}

		Debug.Log("A lack of user activity has been detected.");
		Singleton<ErrorSystemManager>.Instance.ShowInactivityDialog();
		disabled = true;
	}
	
	private void OnApplicationPause(bool paused)
	{
		if (disabled)
			return;
		
		if (GameInitializer.Instance.IsReadyToPlay()) {
			if (paused) {
				// When the app is being paused write the current exit time to PlayerPrefs
				// so that it will persist between sessions
				long exitTimeStamp = System.DateTime.UtcNow.Ticks;
				// Ticks are stored as a string, which PlayerPrefs can persist without loss.
				PlayerPrefs.SetString("ExitTime", exitTimeStamp.ToString());
				PlayerPrefs.Save();
			} else {
				// When the app is being resumed check the persisted exit time
				// and if it is at least maxTimeClosedMinutes reset the entire app
				string exitTime = PlayerPrefs.GetString("ExitTime");
				if (!string.IsNullOrEmpty(exitTime)) {
					// The key is removed before evaluation so one exit time is used for only one
					// resume.
					PlayerPrefs.DeleteKey("ExitTime");
					PlayerPrefs.Save();
					long exitTicks = 0;
					if (long.TryParse(exitTime, out exitTicks)) {
						System.DateTime prevExit = new System.DateTime(exitTicks, System.DateTimeKind.Utc);
						System.DateTime nowDate = System.DateTime.UtcNow;
						System.TimeSpan diff = nowDate - prevExit;
						// A 5 second tolerance absorbs small clock corrections; for example,
						// resuming 10 seconds before the stored exit gives -10 and restarts.
						if (diff.TotalSeconds < -5) {
							// If the current time is less than the prev exit time restart the game
							// This is an attempt to prevent the client clock from manipulation to work around the max login time.
							Debug.Log("Restarting the game because device went back in time");
							SceneManager.Instance.RestartGame();
						}
						// With the default of 5 minutes, a diff of 5.0 minutes or more restarts. A
						// clock rollback has a negative diff, so it can never restart a second
						// time here.
						if (diff.TotalMinutes >= this.maxTimeClosedMinutes) {
							Debug.Log("Restarting the game after player returns after being inactive for > " + this.maxTimeClosedMinutes + " mins");
							SceneManager.Instance.RestartGame();
						}
					}
				} else {
					// if the exit time is not present the app was terminated or crashed so we should restart
					SceneManager.Instance.RestartGame();
				}
			}
		}
	}
	
	/// <summary>
	/// Only the three recognised failure kinds show a dialog; any other failure is ignored here.
	/// </summary>
	private void OnServerRequestFailure(object sender, GameServer.RequestFailureEventArgs ev)
	{
		if (ev.IsSessionExpiryError()) {
			Singleton<ErrorSystemManager>.Instance.ShowSessionTimeoutDialog();
		} else if (ev.IsSessionNotFoundError()) {
			Singleton<ErrorSystemManager>.Instance.ShowSessionLostDialog();
		} else if (ev.IsServerInMaintenanceError()) {
			Singleton<ErrorSystemManager>.Instance.ShowServerMaintenanceModeDialog();
		}
	}
}
