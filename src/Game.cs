using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Timers;
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression;
using MiniJSON;
using GarleVel;
using GarleVel.Player;
using UnityEngine;

[RequireComponent(typeof(BasemapHotspot))]
public class WishingWellButton : ELNERO_MonoBehaviour
{
	public int goldPrice;

	public bool eggEnabled = true;

	public string SplashEffectName = "CoinSplash";

	public GameObject goldSpritePrototype;

	public float fallSpeed = 1.3f;

	public float startingScale = 2f;

	private bool animPlaying;

	private GoTweenConfig tweenMoveConfig;

	private BasemapHotspot _button;

	private HUDRealmBuilding _realmHud;

	private BasemapHotspot button
	{
		get
		{
			if (_button == null)
			{
				_button = GetComponent<BasemapHotspot>();
			}
			return _button;
		}
	}

	private HUDRealmBuilding realmHud
	{
		get
		{
			if (_realmHud == null)
			{
				_realmHud = Singleton<GUIManager>.Instance.gameObject.GetComponentInChildren<HUDRealmBuilding>(true);
			}
			return _realmHud;
		}
	}

	protected override void Awake()
	{
		// Hooking the click here, once the base setup has run, means Clicked is wired before any
		// input reaches the hotspot.
		base.Awake();
		button.OnClick = Clicked;
		// One config is built once and reused by every wish: it moves the sprite to local zero
		// (the well's own origin, since PlayAnimation parents the sprite to the well) and to scale
		// 1 at a linear rate, then calls CoinSplash.
		tweenMoveConfig = new GoTweenConfig().localPosition(Vector3.zero).scale(1f).setEaseType(GoEaseType.Linear)
			.onComplete(CoinSplash);
	}

	private void Clicked()
	{
		// A wish starts only in the tilemap_base_building input state, with no coin animation
		// running, with eggEnabled set and with no FUXManager present; any other case ignores the
		// click.
		if (!(Singleton<InputManager>.Instance.CurrentState != GameData.GameStates.tilemap_base_building) && !animPlaying && eggEnabled && !Singleton<FUXManager>.Exists())
		{
			StartCoroutine(PromptForWish());
		}
	}

	private IEnumerator PromptForWish()
	{
		string title = Localization.Get("egg.wishingWell.title");
		string message = Localization.Get("egg.wishingWell.text");
		// The dialog shows goldPrice in gold and runs on the BaseBuildingManager instance, and
		// this coroutine waits for the button that was pressed.
		Coroutine<PopUpDialogBox.Button> result = MonoBehaviorExt.StartCoroutine(Singleton<BaseBuildingManager>.Instance, Singleton<DialogManager>.Instance.WaitForDialog(title, message, goldPrice, GameData.ResourceCurrency.GOLD));
		yield return result.coroutine;
		// Any answer other than Cancel goes on to spend the gold.
		if (result.Value != PopUpDialogBox.Button.Cancel)
		{
			StartCoroutine(DoWish());
		}
	}

	private IEnumerator DoWish()
	{
		bool returnValue = false;
		ResourceController resources = Singleton<BaseBuildingManager>.Instance.resources;
		// The cost list has one gold entry of goldPrice, so a price of 50 asks the resource
		// controller to spend exactly 50 gold.
		ELNERO_List<GameData.ResourceCost> costs = new ELNERO_List<GameData.ResourceCost>();
		costs.Add(new GameData.ResourceCost(GameData.ResourceCurrency.GOLD, goldPrice));
		CurrencySpend reason = new CurrencySpend(GameData.ResourceCurrency.GOLD, CurrencySpend.Reason.MakeWish);
		// TrySpendResources reports through spendResult whether the spend went through; the
		// coroutine waits on it before touching the realm or the animation.
		Coroutine<bool> spendResult = MonoBehaviorExt.StartCoroutine(Singleton<BaseBuildingManager>.Instance, resources.TrySpendResources(costs, reason));
		yield return spendResult.coroutine;
		// If the spend is refused, nothing is marked dirty and no coin falls.
		if (spendResult.Value)
		{
			// The realm is marked dirty before the animation starts, so the spend is recorded even
			// though the coin is only cosmetic.
			Singleton<GameManager>.Instance.CurrentRealm.MarkDirty(this);
			returnValue = true;
			PlayAnimation();
		}
		yield return returnValue;
	}

	private void PlayAnimation()
	{
		// This flag blocks further clicks until CoinSplash clears it at the end of the tween.
		animPlaying = true;
		GameObject gameObject = goldSpritePrototype;
		gameObject.transform.parent = base.transform;
		gameObject.transform.LocalPRSReset();
		gameObject.SetActive(true);
		// The HUD gold icon's position is turned into screen space through the GUI camera, then
		// back into world space through the tilemap camera, so the coin starts where the icon
		// appears on screen.
		Vector3 v = Singleton<GUIManager>.Instance.GetComponentInChildren<Camera>().WorldToScreenPoint(realmHud.goldSprite.transform.position);
		v = Singleton<ELNERO_TileMapCamera>.Instance.MainUnityCamera.ScreenToWorldPoint(v);
		// The depth left over from ScreenToWorldPoint is dropped so the coin lies on the map
		// plane.
		v.z = 0f;
		gameObject.transform.position = v;
		// The coin starts at startingScale, so with the default of 2 it shrinks by half as it
		// falls into the well.
		gameObject.transform.localScale = new Vector3(startingScale, startingScale);
		// fallSpeed is passed as the tween duration, so a larger value gives a slower fall.
		GoTween tween = new GoTween(gameObject.transform, fallSpeed, tweenMoveConfig);
		Go.addTween(tween);
	}

	public void CoinSplash(AbstractGoTween tween)
	{
		animPlaying = false;
		// The same sprite object is reused on every wish, so here it is only hidden and not
		// destroyed.
		goldSpritePrototype.SetActive(false);
		SoundManager.PlaySoundAndForget("RV_Resource_Collection_LevelUp");
		// The splash effect is fetched by the name in SplashEffectName; when nothing is returned,
		// only the sound plays.
		GameObject @object = Singleton<ObjectManager>.Instance.GetObject(SplashEffectName);
		if ((bool)@object)
		{
			@object.transform.localPosition = base.transform.position;
		}
	}
}
public class FactionSelect : ELNERO_MonoBehaviour
{
	[Serializable]
	public class StatBar
	{
		public string name;

		public UISprite barFill;

		public UILabel amountLabel;

		public int amount;
	}

	public List<ELNERO_UIButton> buttons;

	public List<StatBar> statBars;

	public ELNERO_UIButton backButton;

	private void Start()
	{
		// Each bar is scaled to amount out of 10 of its authored width: an amount of 7 on a bar
		// 200 wide gives 7 / 10 = 0.7 and a width of 140.
		for (int i = 0; i < statBars.Count; i++)
		{
			StatBar statBar = statBars[i];
			statBar.amountLabel.text = statBar.amount.ToString();
			float num = (float)statBar.amount / 10f;
			num = (float)statBar.barFill.width * num;
			statBar.barFill.width = (int)num;
		}
		// The back button shows only when an active realm exists to return to.
		if (PlayerDataManager.Instance.GetActiveRealm() == null)
		{
			backButton.gameObject.SetActive(false);
		}
		else
		{
			backButton.gameObject.SetActive(true);
		}
		// During the final faction choice of the first-time flow, the FUXManager stopwatch is
		// restarted here.
		if (Singleton<FUXManager>.Exists() && Singleton<FUXManager>.Instance.doingFinalFactionSelect)
		{
			Singleton<FUXManager>.Instance.stopWatch = Stopwatch.StartNew();
		}
	}

	public void HumanButtonClicked()
	{
		// While first-time popups exist, a choice is confirmed through a popup first; otherwise
		// the realm is created at once.
		if (Singleton<FUXPopupDialogManager>.Exists())
		{
			Singleton<FUXPopupDialogManager>.Instance.InputReceived = true;
			StartCoroutine(ConfirmFactionSelection(GameData.Faction.HUMANS));
		}
		else
		{
			CreateHumanRealm();
		}
	}

	public void DwarfButtonClicked()
	{
		if (Singleton<FUXPopupDialogManager>.Exists())
		{
			Singleton<FUXPopupDialogManager>.Instance.InputReceived = true;
			StartCoroutine(ConfirmFactionSelection(GameData.Faction.DWARVES));
		}
		else
		{
			CreateDwarfRealm();
		}
	}

	public void TeguButtonClicked()
	{
		if (Singleton<FUXPopupDialogManager>.Exists())
		{
			Singleton<FUXPopupDialogManager>.Instance.InputReceived = true;
			StartCoroutine(ConfirmFactionSelection(GameData.Faction.TEGU));
		}
		else
		{
			CreateTeguRealm();
		}
	}

	public void BackButtonClicked()
	{
		SceneManager.Instance.TransitionToHomeRealm();
	}

	private IEnumerator ConfirmFactionSelection(GameData.Faction faction)
	{
		if (!Singleton<FUXPopupDialogManager>.Exists())
		{
			yield break;
		}
		string dialogText = string.Empty;
		// The "new realm" text is used when there is no first-time flow, when it is complete, or
		// when it is past its first section; only at section 0 of an unfinished flow does the
		// "start game as" text appear.
		dialogText = ((!Singleton<FUXManager>.Exists() || Singleton<FUXManager>.Instance.IsComplete || Singleton<FUXManager>.Instance.SectionIndex > 0) ? string.Format(Localization.Get("fux.newrealm"), Localization.Get("faction." + faction)) : string.Format(Localization.Get("fux.startgameas"), Localization.Get("faction." + faction)));
		Coroutine<FUXPopupDialogBox.Button> result = MonoBehaviorExt.StartCoroutine(this, Singleton<FUXPopupDialogManager>.Instance.WaitForDialogWithButtons(Localization.Get("fux.confirmfaction"), dialogText, Localization.Get("popup.yes"), Localization.Get("popup.no")));
		yield return result.coroutine;
		// Button1 is the "yes" button from the call above.
		if (result.Value == FUXPopupDialogBox.Button.Button1)
		{
			// Mid-tutorial, the pick is stored in FUXManager, saved to player prefs and used to
			// move to the next stage, and no realm is created here.
			if (Singleton<FUXManager>.Exists() && !Singleton<FUXManager>.Instance.IsComplete && !Singleton<FUXManager>.Instance.doingFinalFactionSelect)
			{
				if (Singleton<FUXManager>.Exists() && !Singleton<FUXManager>.Instance.doingFinalFactionSelect)
				{
					Singleton<FUXManager>.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.FactionPicked, false, false, Localization.Get("faction." + faction), null, null);
				}
				Singleton<FUXManager>.Instance.FUXFaction = faction;
				Singleton<FUXManager>.Instance.SaveCurrentFUXInfoToPlayerPrefs();
				Singleton<FUXManager>.Instance.TransitionToNextStage();
			}
			else if (Singleton<FUXManager>.Exists() && Singleton<FUXManager>.Instance.doingFinalFactionSelect && Singleton<FUXEndDialogManager>.Exists())
			{
				Singleton<FUXManager>.Instance.FUXFaction = faction;
				Singleton<FUXManager>.Instance.SaveCurrentFUXInfoToPlayerPrefs();
				Singleton<FUXEndDialogManager>.Instance.ShowEnterName();
			}
			else
			{
				if (Singleton<FUXManager>.Exists() && !Singleton<FUXManager>.Instance.IsComplete)
				{
					Singleton<FUXManager>.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.StartChooseFaction, false, false, null, null, null);
				}
				// Only the three listed factions create a realm; any other value does nothing
				// here.
				switch (faction)
				{
				case GameData.Faction.HUMANS:
					CreateHumanRealm();
					break;
				case GameData.Faction.DWARVES:
					CreateDwarfRealm();
					break;
				case GameData.Faction.TEGU:
					CreateTeguRealm();
					break;
				}
			}
			yield return true;
		}
		else
		{
			// On "no" the popup is hidden, and the buttons stay usable so another faction can be
			// picked.
			Singleton<FUXPopupDialogManager>.Instance.HideFUXPopupDialog();
			yield return false;
		}
	}

	private void CreateDwarfRealm()
	{
		StartCoroutine(CreateNewRealm(GameData.Faction.DWARVES));
	}

	private void CreateHumanRealm()
	{
		StartCoroutine(CreateNewRealm(GameData.Faction.HUMANS));
	}

	private void CreateTeguRealm()
	{
		StartCoroutine(CreateNewRealm(GameData.Faction.TEGU));
	}

	private void setGUIEnabled(bool enabled)
	{
		for (int i = 0; i < buttons.Count; i++)
		{
			buttons[i].isEnabled = enabled;
		}
	}

	private IEnumerator CreateNewRealm(GameData.Faction faction)
	{
		// Buttons are disabled for the whole request, so a second click cannot send a second
		// creation request; on failure they stay disabled behind the restart dialog.
		setGUIEnabled(false);
		int slot = SceneManager.Instance.newRealmSlotNumber;
		using (CreateRealmRequest realmCreation = new CreateRealmRequest(faction, slot))
		{
			realmCreation.SendToServer();
			// The request is polled once per frame until it finishes; the using block disposes it
			// when the coroutine ends.
			while (!realmCreation.IsComplete)
			{
				yield return null;
			}
			// Success needs a non-null response that reports success, and the Tweakables
			// forceRealmCreationFail switch can still force the failure path.
			bool success = realmCreation.response != null && realmCreation.response.success;
			if (success && !Singleton<Tweakables>.Instance.Errors.forceRealmCreationFail)
			{
				// The event is fired and the realm is added, made active, given its identifier in
				// the account and set up for achievements, all before TransitionToHomeRealm loads
				// it.
				Dispatcher.FireEvent(this, new NewRealmCreatedEventArg(faction, slot, realmCreation.response.realm));
				PlayerDataManager.Instance.AddRealm(realmCreation.response.realm);
				PlayerDataManager.Instance.SetActiveRealm(realmCreation.response.realm);
				PlayerDataManager.Instance.GetAccount().realmIdentifiers.Add(realmCreation.response.realm.id, realmCreation.response.realm.data.identifier.Clone());
				PlayerDataManager.Instance.AchievementProcessor.SetupInitialAchievementStatsForRealm(realmCreation.response.realm);
				PlayerDataManager.Instance.AchievementProcessor.EvaluateAchievements();
				SceneManager.Instance.TransitionToHomeRealm();
			}
			else
			{
				UnityEngine.Debug.LogError("Failed to create new realm: " + realmCreation.error);
				string title = LanguageManager.TryAndGetLocString("errdialog.createrealm.fail.title", "Realm creation failed");
				string message = LanguageManager.TryAndGetLocString("errdialog.createrealm.fail.msg", "There was an error creating the new realm. Please restart and try again. Sorry!");
				string button = LanguageManager.TryAndGetLocString("errdialog.restart.button", "Restart");
				Singleton<ErrorSystemManager>.Instance.ShowRestartDialog(title, message, button);
			}
		}
	}
}
public class GameConfig
{
	public const string LOCALYTICS_APP_KEY_DEV = "YOUR_LOCALYTICS_APP_KEY_DEV";

	public const string LOCALYTICS_APP_KEY_QA = "YOUR_LOCALYTICS_APP_KEY_QA";

	public const string LOCALYTICS_APP_KEY_PROD = "YOUR_LOCALYTICS_APP_KEY_PROD";

	public const string LOCALYTICS_APP_KEY_PELNOZA = "YOUR_LOCALYTICS_APP_KEY_PARTNER";

	/// <summary>
	/// Index into CDN_HOSTS, used when GAME_SERVER is unset; the default 1 picks the second entry.
	/// </summary>
	private static int cdnHostId = 1;

	private static string[] CDN_HOSTS = new string[6] { "cdn-origin.game.example", "cdn.game.example", "cdn2.game.example", "cdn3.game.example", "cdn1.altgame.example", "cdn2.altgame.example" };

	public const string GOOGLE_API_ID = "YOUR_GOOGLE_API_ID";

	public const string GameServerHost = "api.game.example";

	public const string ChatServerHost = "chat.game.example";

	public const string ServerVersionPrefix = "";

	public const int GameServerPort = 443;

	private static bool mockServerEnabled = false;

	/// <summary>
	/// 600000 ms is ten minutes.
	/// </summary>
	public static long SessionExpireBoostMs = 600000L;

	public const bool CheckInternet = true;

	public const bool CheckClientVersion = true;

	public const bool MATEnabled = true;

	public const bool EncryptIssueEmailData = true;

	public const string CustomerServiceEmailAddress = "support@game.example";

	public const string LocalyticsAppKey = "YOUR_LOCALYTICS_APP_KEY_PROD";

	public const string MATAdvertiserID = "YOUR_MAT_ADVERTISER_ID";

	public const string MATConversionKey = "YOUR_MAT_CONVERSION_KEY";

	public const string iOSAppId = "YOUR_IOS_APP_ID";

	public const string AppleAppStoreURL = "https://itunes.apple.com/app/idYOUR_IOS_APP_ID";

	public const string SMSInviteURL = "http://invite.game.example/sms";

	public const string FBInviteURL = "http://invite.game.example/fb";

	public const string GameServerAuthSecretKey = "YOUR_GAME_SERVER_AUTH_SECRET_KEY";

	public const bool GameServerSessionSignatureEnabled = false;

	public const double FacebookDataCacheDurationHours = 24.0;

	public const string MinimumReplayVersion = "1.0.13";

	public const GamePlatform Platform = GamePlatform.GOOGLE;

	public static int CdnHostID
	{
		get
		{
			return cdnHostId;
		}
		set
		{
			// Negative values are ignored and the previous host index is kept.
			if (value >= 0)
			{
				cdnHostId = value;
			}
		}
	}

	public static string CDNHost
	{
		get
		{
			// When GAME_SERVER is set, its whole "host:port" text is used as the CDN host.
			return ServerSetting ?? CDN_HOSTS[CdnHostID];
		}
	}

	public const string ContentPackZipPassword = "YOUR_CONTENT_PACK_ZIP_PASSWORD";

	public static bool IsUsingMockServer()
	{
		return mockServerEnabled;
	}

	public static bool IsCheckClientVersion()
	{
		return true;
	}

	public static bool IsAppTrackingEnabled()
	{
		return true;
	}

	public static bool CanEncryptIssueEmailData()
	{
		return true;
	}

	public static string GetGameServerHost(ServerType serverType)
	{
		switch (serverType)
		{
		case ServerType.GAME_SERVER:
		case ServerType.BATTLEGROUNDS_SERVER:
			return ServerSetting != null ? new System.Uri("http://" + ServerSetting).Host : GameServerHost;
		case ServerType.CHAT_SERVER:
			return ServerSetting != null ? new System.Uri("http://" + ServerSetting).Host : ChatServerHost;
		default:
			return null;
		}
	}

	// The servers' host and port in one setting: the environment variable GAME_SERVER ("host:port") points the game,
	// chat and CDN hosts there; unset keeps the hosts and port above.
	private static string ServerSetting
	{
		get
		{
			string setting = System.Environment.GetEnvironmentVariable("GAME_SERVER");
			return string.IsNullOrEmpty(setting) ? null : setting;
		}
	}

	public static int GetGameServerPort()
	{
		return ServerSetting != null ? new System.Uri("https://" + ServerSetting).Port : GameServerPort;
	}

	public static string GetNetworkTestURL()
	{
		// No scheme is added here, so the result is a host and path such as
		// "cdn.game.example/ping.txt".
		return CDNHost + "/ping.txt";
	}
}
