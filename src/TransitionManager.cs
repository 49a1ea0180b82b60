/*
 * Drives a full-screen loading overlay. On awake it builds one display style per LoadHUD value,
 * naming one of three backgrounds, an optional texture to load into it, and which of hints, title,
 * progress bar and build label appear. ShowLoadingHUD applies a style and HideLoadingHUD turns the
 * overlay off. Showing keeps the screen awake and saves the previous sleep timeout for Hide to
 * restore. A custom title reverts half a second after ClearCustomTitle, which Update checks each
 * frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GarleVel.Player;
using UnityEngine;


public class TransitionManager : Singleton<TransitionManager>
{

	private const float clearDelay = 0.5f;

	public UICamera transitionCamera;
	public GameObject loadingHud;
	public GameObject gameTipsBox;
	public UISlider progressBar;
	public ELNERO_UILabel loadingLabel;
	public ELNERO_UILabel hintsLabel;
	
	public ELNERO_UILabel buildLabel;
	
	public BGPVPLoadingScreen BGPVPScreen;

	public GameObject blackBackground;
	public GameObject genericBackground;
	public GameObject pvpbgBackground;

	/// <summary>
	/// Holds the three serialized backgrounds so ShowLoadingHUD can enable the one a style names
	/// and disable the rest; it is filled in SingletonAwake.
	/// </summary>
	private GameObject[] backgroundGOs;

	/// <summary>
	/// Set by ClearCustomTitle and cleared by Update or SetCustomTitle; while it is true, Update
	/// restores the saved title once clearTime passes.
	/// </summary>
	private bool clearing;
	private float clearTime;

	private string loadingBackgroundTextureName = "Textures/Other/GameStart_Loading_BG";

	private string bg_pvp_loadingBackgroundTexturename = "Textures/Other/bg_pvp_loading_pilars";

	public enum LoadHUD
	{
		BLACK_SCREEN,
		GENERIC,
		SCENESWITCH,
		PVP_OR_BG_BATTLE,
		GAME_INIT
	}

	/// <summary>
	/// Filled for every LoadHUD value in SingletonAwake, so the indexer lookup in ShowLoadingHUD
	/// finds a style for any of those values.
	/// </summary>
	private Dictionary<LoadHUD, LoadingHUDStyle> loadingStyles = new Dictionary<LoadHUD, LoadingHUDStyle>(LoadHUDComparer.Comparer);

	class LoadHUDComparer : IEqualityComparer<LoadHUD>
	{
		public static readonly LoadHUDComparer Comparer =
			new LoadHUDComparer();

		public bool Equals(LoadHUD t1, LoadHUD t2)
		{
			return (t1 == t2);
		}

		// if Equals() returns true for a pair of objects
		// then GetHashCode() must return the same value for these objects
		public int GetHashCode(LoadHUD t)
		{
			return (int)t;
		}
	}

	public class LoadingHUDStyle
	{
		public bool showHints;
		public bool showLoadBar;
		public bool showTitle;
		public bool showBuild;

		public GameObject background;
		public string backgroundTextureName;
	}

	/// <summary>
	/// Style objects capture the background references at awake time, so those serialized fields
	/// must already be assigned in the scene when this runs.
	/// </summary>
	protected override void SingletonAwake()
	{
		DontDestroyOnLoad(this);

		LoadingHUDStyle bs = new LoadingHUDStyle();
		bs.background = blackBackground;
		bs.showHints = false;
		bs.showLoadBar = false;
		bs.showTitle = false;
		// An empty texture name makes ShowLoadingHUD enable the black background without loading
		// anything into it.
		bs.backgroundTextureName = string.Empty;
		loadingStyles[LoadHUD.BLACK_SCREEN] = bs;

		LoadingHUDStyle generic = new LoadingHUDStyle();
		generic.background = genericBackground;
		generic.showHints = true;
		generic.showLoadBar = true;
		generic.showTitle = true;
		generic.showBuild = true;
		generic.backgroundTextureName = loadingBackgroundTextureName;
		loadingStyles[LoadHUD.GENERIC] = generic;
		
		LoadingHUDStyle sceneSwitch = new LoadingHUDStyle();
		sceneSwitch.background = genericBackground;
		sceneSwitch.showHints = true;
		sceneSwitch.showLoadBar = true;
		sceneSwitch.showTitle = true;
		sceneSwitch.showBuild = true;
		sceneSwitch.backgroundTextureName = loadingBackgroundTextureName;
		loadingStyles[LoadHUD.SCENESWITCH] = sceneSwitch;

		LoadingHUDStyle pvpRaid = new LoadingHUDStyle();
		pvpRaid.background = pvpbgBackground;
		pvpRaid.showHints = false;
		pvpRaid.showLoadBar = true;
		pvpRaid.showTitle = true;
		pvpRaid.showBuild = false;
		pvpRaid.backgroundTextureName = bg_pvp_loadingBackgroundTexturename;
		loadingStyles[LoadHUD.PVP_OR_BG_BATTLE] = pvpRaid;
		
		LoadingHUDStyle gameInit = new LoadingHUDStyle();
		gameInit.background = genericBackground;
		gameInit.showHints = true;
		gameInit.showLoadBar = true;
		gameInit.showTitle = true;
		gameInit.showBuild = true;
		gameInit.backgroundTextureName = loadingBackgroundTextureName;
		loadingStyles[LoadHUD.GAME_INIT] = gameInit;

		backgroundGOs = new GameObject[3];
		backgroundGOs[0] = blackBackground;
		backgroundGOs[1] = genericBackground;
		backgroundGOs[2] = pvpbgBackground;
	}

	public void ShowLoadingHUD( LoadHUD type, string title, string tipText, float initialProgress = 0f, GarleVel.Realm.Realm targetBattleRealm = null, GameData.BattlegroundsCombatData bgData = null, GameData.QuestBattleInfo questInfo = null)
	{
		// While the first user experience is still running, show the scene switch screen instead of the battle screen
		if (Singleton<FUXManager>.Exists() && !Singleton<FUXManager>.Instance.IsComplete && type == LoadHUD.PVP_OR_BG_BATTLE) {
			type = LoadHUD.SCENESWITCH;
		}

		var loadingStyle = loadingStyles[type];

		// Enable the loading hud
		loadingHud.SetActive( true );

		// Set the text information
		if ( loadingStyle.showHints )
		{
			gameTipsBox.SetActive( true );
			UpdateLoadingHintText( tipText );
		}
		else
		{
			gameTipsBox.SetActive( false );
		}

		// Set the text information
		if ( loadingStyle.showTitle )
		{
			loadingLabel.gameObject.SetActive( true );
			UpdateLoadingTitleText( title );
		}
		else
		{
			loadingLabel.gameObject.SetActive( false );
		}

		if ( loadingStyle.showLoadBar )
		{
			ShowLoadingBar( initialProgress );
		}
		else
		{
			HideLoadingBar();
		}
		
		if ( loadingStyle.showBuild )
		{
			ShowBuildNumber();
		}
		else
		{
			buildLabel.gameObject.SetActive( false );
		}
		
		// Enables the object the style names and disables every other entry; a style whose
		// background is not in the array leaves all three off.
		for (int i = 0; i < backgroundGOs.Length; i++) {
			GameObject go = backgroundGOs[i];
			if ( go == loadingStyle.background ) 
			{
				if (!string.IsNullOrEmpty(loadingStyle.backgroundTextureName)) {  // support no background
					UITexture loadingImageUITexture = go.GetComponentInChildren<UITexture>(true);
					if (loadingImageUITexture != null) {
						// Loads only when the texture is missing or named differently, so repeated
						// shows reuse the assigned texture; a failed load keeps whatever was
						// there.
						if (loadingImageUITexture.mainTexture == null || (!loadingImageUITexture.mainTexture.name.Equals(loadingStyle.backgroundTextureName))) {
							Texture loadingImage = Resources.Load(loadingStyle.backgroundTextureName, typeof(Texture2D)) as Texture2D;
							if (loadingImage != null) {
								loadingImageUITexture.mainTexture = loadingImage;
							}
						}
					}
				}

				go.SetActive ( true );
			}
			else
			{
				go.SetActive( false );
			}
		}

		// The battle screen is filled in only for the battle style with a target realm; the
		// first-experience substitution above has already turned such calls into SCENESWITCH while
		// that experience is incomplete.
		if(type == LoadHUD.PVP_OR_BG_BATTLE && BGPVPScreen != null && targetBattleRealm != null)
		{
			BGPVPScreen.Init(targetBattleRealm, bgData, questInfo);
		}

		transitionCamera.gameObject.SetActive( true );
		
		// Saves the timeout only when it is not already NeverSleep, so a second show while the
		// overlay is up does not overwrite the saved value, and Hide still restores the original.
		if (Screen.sleepTimeout != SleepTimeout.NeverSleep) {
			storedScreenTimeout = Screen.sleepTimeout;
		}
		Screen.sleepTimeout = SleepTimeout.NeverSleep; // avoid screen timeout/lock on device during loading
	}

	public void HideLoadingHUD()
	{
		transitionCamera.gameObject.SetActive( false );
		loadingHud.SetActive( false );
		// Restores the timeout saved by ShowLoadingHUD; without a prior show it sets the field's
		// default, NeverSleep.
		Screen.sleepTimeout = storedScreenTimeout;
	}

	// value ranges from 0 up to 1
	public void UpdateLoadingProgress( float progress )
	{
		progressBar.value = progress;
	}
	
	public float CurrentProgress()
	{
		return progressBar.value;
	}

	public void ShowLoadingBar( float initialProgress = 0f)
	{
		progressBar.gameObject.SetActive( true );
		progressBar.value = initialProgress;
		progressBar.ForceUpdate();
	}

	public void HideLoadingBar()
	{
		progressBar.value = 0f;
		progressBar.gameObject.SetActive( false );
	}

	public void UpdateLoadingHintText( string str )
	{
		hintsLabel.text = str;
	}

	public void UpdateLoadingTitleText( string str )
	{
		loadingLabel.text = str;
	}

	public void ShowBuildNumber()
	{
		StartCoroutine(ShowBuildNumberWhenReady());
	}
	
	IEnumerator ShowBuildNumberWhenReady() {
		GameVersionInfo version = null;
		// Polls once per frame until the network manager has version info, then yields once more
		// before writing the label.
		while (version == null) {
			version = NetworkManager.Instance.VersionInfo;
			yield return null;
		}
		// Placeholder {2} is an empty string, so "Server {2}{3}" prints just the server version;
		// the game-data content version fills {4}.
		buildLabel.text = string.Format( "Build {0} - Content {1} - GD {4} - Server {2}{3}", 
		                                   CurrentBundleVersion.version,
		                                   version == null ? "undefined" : version.ContentVersion,
		                                   string.Empty,
		                                   version == null ? "undefined" : version.ServerVersion,
		                                 	version == null ? "undefined" : version.GameDataContentVersion);
		buildLabel.gameObject.SetActive( true );
	}

	// support custom text for use in debug harness / scripted battle replays
	private string savedTitleText = string.Empty;
	public void SetCustomTitle(string titletext)
	{
		savedTitleText = loadingLabel.text;
		loadingLabel.text = titletext;
		// Cancels any pending clear so an earlier ClearCustomTitle does not overwrite the new
		// custom title.
		clearing = false;
	}
	
	public void ClearCustomTitle ()
	{
		clearing = true;
		// For example, if this is called at Time.time 10.0, the title reverts on the first frame
		// after 10.5.
		clearTime = Time.time + clearDelay;
	}
	
	private void Update ()
	{
		if (clearing && Time.time > clearTime) {
			loadingLabel.text = savedTitleText;
			clearing = false;
		}
	}

	/// <summary>
	/// Starts as NeverSleep and is updated only when ShowLoadingHUD finds a different timeout.
	/// </summary>
	private int storedScreenTimeout = SleepTimeout.NeverSleep;
}
