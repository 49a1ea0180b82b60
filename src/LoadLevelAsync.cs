using UnityEngine;

/// <summary>
/// Marked obsolete with error set to true, so any code that still references this class fails to
/// compile.
/// </summary>
[System.ObsoleteAttribute("Not used anymore, replaced by splash screen and SceneManager", true)]
public class LoadLevelAsync : ELNERO_MonoBehaviour
{
	public UISlider progressBar;
	public ELNERO_UILabel loadingLabel;
	public ELNERO_UILabel hintsLabel;
	public GameObject hintsBox;

	public GameObject splashScreenContainer;
	public GameObject splashScreenLogo;
	public GameObject loadScreenContainer;

	public float splashBackgroundFadeTime = 0.5f;
	public float splashLogoTweenTime = 0.2f;

	public string levelToLoad;

	private AsyncOperation sync;

	/// <summary>
	/// Time.time when Preload started; the splash must stay up at least minSplashScreenDisplayTime
	/// after it.
	/// </summary>
	private float preloadStartTime;
	/// <summary>
	/// The bar is split into three bands: 0.05 for Preload, 0.9 for GameInit, 0.05 for the scene
	/// load, summing to 1.0.
	/// </summary>
	private float preloadProgressThreshold = 0.05f;
	private float gameLoadProgressThreshold = 0.9f;
	private float sceneLoadProgress = 0.05f;

	/// <summary>
	/// Set while the splash fade-out runs, so the splash branch does not start the tweens again
	/// each frame.
	/// </summary>
	private bool tweenInProgress;

	// Use this for initialization
	void Start () 
	{
		debug ("Setup GameInitializer");
		GameInitializer.Instance.Init();
		debug ("Start Initializer: Preload");
		GameInitializer.Instance.StartLoading(LoadPhase.Preload);

		// Recorded after StartLoading, so the minimum splash time counts from the start of
		// Preload.
		preloadStartTime = Time.time;
	}

	/// <summary>
	/// Update progress bar and check to see if we can start loading the level. Does any actual loading work after FAKE loading progress has completed.
	/// </summary>
	void Update ()
	{
		// we are not yet loading the level otherwise we would want the progress of this to be updated
		if (sync == null)
		{
			// see if we completed all of our initialization work
			if (GameInitializer.Instance.IsReadyToPlay())
			{
				debug("Ready to Play!");
				// Jumps to 0.95, the end of the Preload and GameInit bands; the last 0.05 is
				// filled from sync.progress.
				progressBar.value = preloadProgressThreshold + gameLoadProgressThreshold;
				sync = Application.LoadLevelAsync(levelToLoad);
			}
			else if (GameInitializer.Instance.ActivePhase == LoadPhase.Preload)
			{
				// Preload fills 0 to 0.05, so progress 0.5 shows 0.025.
				progressBar.value = GameInitializer.Instance.GetProgress() * preloadProgressThreshold;
			}
			else if (GameInitializer.Instance.ActivePhase == LoadPhase.GameInit)
			{
				// GameInit fills 0.05 to 0.95, so progress 0.5 shows 0.05 + 0.45 = 0.5.
				progressBar.value = preloadProgressThreshold + GameInitializer.Instance.GetProgress() * gameLoadProgressThreshold;
			}
			else if (GameInitializer.Instance.IsComplete(LoadPhase.Preload)
			    && GameInitializer.Instance.ActivePhase != LoadPhase.GameInit)
			{
				// don't do anything until we have shown the splash screen to the users
				float timeSinceStart = Time.time - preloadStartTime;
				// Returning early keeps the splash visible and stops a second fade while one is
				// running.
				if (timeSinceStart < Tweakables.Instance.UI.minSplashScreenDisplayTime || tweenInProgress) return;

				// Fallbacks for a tip with no active realm: stronghold level 0 and Faction.ALL.
				int playerStrongholdLevel = 0;
				GameData.Faction playerFaction = GameData.Faction.ALL;
				if (PlayerDataManager.Exists() && PlayerDataManager.Instance.GetActiveRealm () != null) {
					playerStrongholdLevel = PlayerDataManager.Instance.GetActiveRealm ().data.GetStrongholdLevel ();
					playerFaction = PlayerDataManager.Instance.GetActiveRealm ().data.faction;
				}
				hintsLabel.text = TipManager.Instance.GetGeneralTip(playerStrongholdLevel, playerFaction);

				// hide the splash screen
				TweenAlpha tweenAlpha = TweenAlpha.Begin(splashScreenContainer, splashBackgroundFadeTime, 0f);
				// GameInit only starts from OnFadeOut, after the background fade, so its progress
				// never shows while the splash is visible.
				tweenAlpha.AddOnFinished (new EventDelegate (OnFadeOut));

				TweenAlpha.Begin(splashScreenLogo, splashLogoTweenTime, 0f);
				TweenScale.Begin(splashScreenLogo, splashLogoTweenTime, Vector3.zero);

				tweenInProgress = true;
			}
		}
		else
		{
			// Unity reports scene load progress from 0 to 1, so the bar tops out at 0.95 + 0.05 =
			// 1.0.
			progressBar.value = preloadProgressThreshold + gameLoadProgressThreshold + (sync.progress * sceneLoadProgress);
		}
	}

	/// <summary>
	/// Tween finish callback: resets the bar to the start of the GameInit band and starts GameInit.
	/// </summary>
	void OnFadeOut () 
	{
		tweenInProgress = false;
		debug ("Preload phase complete, starting Game Load!");
		progressBar.value = preloadProgressThreshold;

		splashScreenContainer.SetActive (false);
		GameInitializer.Instance.StartLoading (LoadPhase.GameInit);
	}
}
