using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SplashScreenController : ELNERO_MonoBehaviour {
	private static System.DateTime preloadStartTime;

	public SplashScreenContainer splashScreenDefault;
	public SplashScreenContainer splashScreen9You;

	private SplashScreenContainer activeSplashScreenContainer;

	private bool splashDone;
	private System.DateTime appLoadStartTime;

	// never really need to change these
	private float preloadProgressThreshold = 2.0f / 100.0f;
	private float gameLoadProgressThreshold = 40.0f / 100.0f;

	static SplashScreenController()
	{
		// Set when the type is first used so timeSinceLoadStart is valid even before Start runs;
		// Start then resets it when preload begins.
		preloadStartTime = System.DateTime.UtcNow;
	}

	public static float timeSinceLoadStart
	{
		get
		{
			return (float)(System.DateTime.UtcNow - preloadStartTime).TotalSeconds;
		}
	}

	private void Start()
	{
		SetupActiveSplashScreenContainer();

		appLoadStartTime = System.DateTime.UtcNow;

		debugLoggingEnabled = true;
		debug("DEVICE UUID: " + SystemInfo.deviceUniqueIdentifier);

		debug("Setup SceneManager");
		SceneManager.Instance.Init();
		debug("Setup GameInitializer");
		GameInitializer.Instance.Init();
		debug("Setup QualityManager");
		QualityManager.Instance.Init();

		// Preload starts before the logos run, so loading overlaps the splash display.
		GameInitializer.Instance.StartLoading(LoadPhase.Preload);
		preloadStartTime = System.DateTime.UtcNow;

		// Display the splash screen logos and then show the loading screen
		StartCoroutine(SplashScreenWait());
	}
	
	private void Update()
	{
		if (!GameInitializer.Instance.IsInitializationPaused())
		{
			// Both conditions are required: loading must be complete and the splash must have
			// faded out before the first scene is entered.
			if (GameInitializer.Instance.IsReadyToPlay() && splashDone) {
				if (!SceneManager.Instance.ActivelySwitchingScenes) {
					debug("Detected that the game is initialized.  Transition to the first scene");

					Singleton<TransitionManager>.Instance.UpdateLoadingProgress(preloadProgressThreshold + gameLoadProgressThreshold);

					System.TimeSpan loadTimeDiff = System.DateTime.UtcNow - appLoadStartTime;
					Singleton<BIManager>.Instance.ReportAppLaunch(null, loadTimeDiff.TotalSeconds);
					
					if (PlayerDataManager.Instance.IsFreshPlayer()) {
						// The next scene's progress starts at 0.42 so the bar does not jump
						// backwards.
						SceneManager.Instance.ProgressInitialValue = (preloadProgressThreshold + gameLoadProgressThreshold);

						if (Singleton<FUXManager>.Exists()) {
							Singleton<FUXManager>.Instance.Init();
						} else {
							SceneManager.Instance.TransitionFactionSelect(1);
						}
					} else {
						SceneManager.Instance.ProgressInitialValue = (preloadProgressThreshold + gameLoadProgressThreshold);
						SceneManager.Instance.TransitionGameStart();
					}

					// The post-game phase is started here because this object is destroyed by the
					// transition and cannot start it later.
					if (GameInitializer.Instance.ActivePhase != LoadPhase.PostGameInit) {
						// Either time's up or load complete. Either way, start loading the post-game stuff.
						GameInitializer.Instance.StartLoading(LoadPhase.PostGameInit);
					}

					// can't do anything after this because the scene transition will create a new Splash screen and destroy this one.
					// anything you want to do after this should be done in the Tutorial or Main loops
				}
			}
			else if (GameInitializer.Instance.ActivePhase == LoadPhase.Preload) {
				
				// update the loading screen
				float portInitAmount = GameInitializer.Instance.GetProgress() * preloadProgressThreshold;
				// For example, preload at 50% shows 0.5 * 0.02 = 0.01 on the bar.
				Singleton<TransitionManager>.Instance.UpdateLoadingProgress(portInitAmount);
				
			}
			else if (GameInitializer.Instance.ActivePhase == LoadPhase.GameInit)
			{				
				// For example, game init at 50% shows 0.02 + 0.5 * 0.4 = 0.22.
				float portInitAmount = preloadProgressThreshold + (GameInitializer.Instance.GetProgress() * gameLoadProgressThreshold);
				Singleton<TransitionManager>.Instance.UpdateLoadingProgress(portInitAmount);
			}
			else if (
				GameInitializer.Instance.IsComplete(LoadPhase.Preload) &&
				!GameInitializer.Instance.IsComplete(LoadPhase.GameInit) &&
				GameInitializer.Instance.ActivePhase == LoadPhase.None)
			{
				// Everything from the precache list has been loaded. Start loading other stuff (like things needed for FUX or GameStart).
				GameInitializer.Instance.StartLoading(LoadPhase.GameInit);
			}
			else if (
				GameInitializer.Instance.IsComplete(LoadPhase.GameInit) &&
				!GameInitializer.Instance.IsComplete(LoadPhase.PostGameInit) &&
				GameInitializer.Instance.ActivePhase == LoadPhase.None)
			{
				// Everything needed for FUX or GameStart has been loaded. Start loading other stuff (like things needed for main loop).
				GameInitializer.Instance.StartLoading(LoadPhase.PostGameInit);
			}
		}
	}

	private IEnumerator SplashScreenWait()
	{
		yield return StartCoroutine(activeSplashScreenContainer.CycleLogos());

		// once the logos are shown, pause loading while the loading screen is set up.
		GameInitializer.Instance.PauseInitialization();

		// Waits until the pause takes effect before the loading HUD replaces the logos.
		while (!GameInitializer.Instance.IsInitializationPaused())
		{
			yield return null;
		}

		Singleton<TransitionManager>.Instance.ShowLoadingHUD(
			TransitionManager.LoadHUD.GAME_INIT,
			SceneManager.Instance.GetLoadingTitle(GameScene.SplashScreen),
			SceneManager.Instance.GetLoadingTip(GameScene.SplashScreen)
		);

		activeSplashScreenContainer.FadeOut(new EventDelegate(OnFadeOut));
	}

	private void OnFadeOut()
	{
		// Preload's full share is shown once the splash is gone, before loading resumes.
		Singleton<TransitionManager>.Instance.UpdateLoadingProgress(preloadProgressThreshold);
		activeSplashScreenContainer.gameObject.SetActive(false);
		splashDone = true;

		GameInitializer.Instance.ResumeInitialization();
	}

	private void SetupActiveSplashScreenContainer()
	{
		activeSplashScreenContainer = splashScreenDefault;
		activeSplashScreenContainer.gameObject.SetActive(true);
	}
}
