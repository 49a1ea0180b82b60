using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using GameData;
using GameServerStandIn;
using GameStart;
using UnityEngine;
using Xunit;
using static TestGame;

// The account jobs from the start's boot to the home realm: the settings panel (music and sound kept across a restart,
// the issue report, help, the intro movie, Facebook and Google Play sign-in refused by their stand-ins), the device link
// both ways, the CDN's bundled assets and the restart, and local notifications and analytics when the OS pauses the app.
public class AccountTests : IDisposable
{
	/// <summary>
	/// xUnit builds a new instance of this class for each test, so the constructor and Dispose
	/// bracket every test with its own boot.
	/// </summary>
	private readonly GameBoot boot = new GameBoot();
	/// <summary>
	/// The server's record of this device's account; tests compare it with what the client shows,
	/// or set its currency and stats directly.
	/// </summary>
	private readonly PlayerRecord player;

	public AccountTests()
	{
		TestGame.Start(boot);
		Player.Home(boot);
		// CheckSession gets the client's current session token and the server clock and returns
		// the matching record through the out parameter; its return value is not checked.
		boot.Server.State.CheckSession(NetworkManager.Instance.GameServer.ActiveSession.token, ServerState.NowMs(), out player);
	}

	public void Dispose()
	{
		boot.Dispose();
	}

	private static RealmViewHUDManager Hud()
	{
		// The true argument includes inactive children, so the HUD is found even while it is
		// hidden.
		return GameManager.Instance.GetComponentInChildren<RealmViewHUDManager>(true);
	}

	// The settings panel, opened by the button bar's settings button.
	private static SettingsDialog OpenSettings()
	{
		// Waits up to 10 seconds until the HUD allows transitions and none is running before
		// tapping; if that never happens, the test fails here.
		Assert.True(EngineHost.RunUntil(() => Hud().allowTransition && !Hud().isTransitionInProgress, 10f));
		Tap(Hud().GetComponentInChildren<HUDRealmBuilding>().topLeftSettingsGO.transform);
		SettingsDialog settings = (SettingsDialog)Hud().GetPanel(RealmViewHUDManager.Panels.Settings);
		Assert.Equal(RealmViewHUDManager.PanelState.Visible, Hud().GetPanelState(settings));
		return settings;
	}

	// The restart an error dialog's button makes, back to the home realm.
	private void Restart()
	{
		SceneManager.Instance.RestartGame();
		RestartsHome();
	}

	private void RestartsHome()
	{
		// The restart counts as seen once GameRestartScene is the loaded level, within 5 seconds;
		// Player.Home then finishes the way back, as at the start of each test.
		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "GameRestartScene", 5f));
		Player.Home(boot);
	}

	[Fact]
	public void SettingsTogglesMuteMusicAndSoundForGoodAndTheIssueReportCarriesThePlayer()
	{
		SettingsDialog settings = OpenSettings();
		// One tap each mutes music and sound, as MasterAudio's playlist and mixer mute flags show.
		Tap(settings.musicToggle);
		Tap(settings.soundToggle);
		Assert.True(MasterAudio.PlaylistsMuted);
		Assert.True(MasterAudio.MixerMuted);
		Assert.Equal(Localization.Get("settingsDialog.off"), settings.musicButtonLabel.text);

		// The restart rebuilds the game, so the mute flags still being set afterwards shows they
		// were stored; the reopened panel shows music as Inactive.
		Restart();
		Assert.True(SoundManager.Instance.IsMusicMuted);
		Assert.True(SoundManager.Instance.IsSoundMuted);
		settings = OpenSettings();
		Assert.Equal(GUIButtonToggle.ToggleState.Inactive, settings.musicToggle.State);
		// Unmuting music must also set the only playlist controller playing again, not just clear
		// the flag.
		Tap(settings.musicToggle);
		Assert.False(MasterAudio.PlaylistsMuted);
		Assert.Equal(PlaylistController.PlaylistStates.Playing, MasterAudio.OnlyPlaylistController.PlaylistState);

		// The report button's link is seen as a log message starting with Application.OpenURL:
		// every message is collected while the tap and one more frame run, and the handler is
		// removed before the assertion.
		List<string> opened = new List<string>();
		Application.LogCallback log = (text, stack, type) => opened.Add(text);
		Application.logMessageReceived += log;
		Tap(settings.transform.Find("optionsContainer/ReportButton"));
		EngineHost.Step();
		Application.logMessageReceived -= log;
		// The mailto link carries the player's id in URI-escaped form, the same id as the server's
		// record.
		Assert.Contains(opened, text => text.StartsWith("Application.OpenURL: mailto:") && text.Contains(Uri.EscapeUriString(player.Id)));
	}

	[Fact]
	public void LanguagePickedInSettingsRestartsTheGameInThatLanguageAndIsKept()
	{
		SettingsDialog settings = OpenSettings();
		Tap(settings.languageSelectButton);
		Assert.True(settings.languagePickerContainer.activeSelf);
		// The picker shows each language by its own local name, as the German button's label
		// checks.
		Assert.Equal(LanguageManager.LocalLanguageName("de"), settings.languagesGrid.transform.Find("SelectLanguage de").GetComponent<GUILanguageButton>().langLabel.text);
		Tap(settings.languagesGrid.transform.Find("SelectLanguage de"));
		GameRestartDialog restart = ErrorSystemManager.Instance.restartDialog;
		// Picking German does not switch at once: a restart dialog with the restart-for-changes
		// title appears within 2 seconds.
		Assert.True(EngineHost.RunUntil(() => restart.gameObject.activeSelf, 2f));
		Assert.Equal(Localization.Get("errdialog.restartForChanges.title"), restart.titleLabel.text);

		Tap(restart.transform.Find("OnClickButton"));
		RestartsHome();
		// After the restart German holds for the client (its current language and
		// settingsDialog.on), for the server's record of the player, and for the settings button's
		// label.
		Assert.Equal("de", LanguageManager.Instance.GetCurrentLanguage());
		Assert.Equal("An", Localization.Get("settingsDialog.on"));
		Assert.Equal("de", boot.Server.State.Language(player));
		Assert.Equal(LanguageManager.LocalLanguageName("de"), OpenSettings().languageSelectButton.langLabel.text);
	}

	[Fact]
	public void HelpFromSettingsListsTheHelpEntriesAndAFingerDragsEachIntoView()
	{
		SettingsDialog settings = OpenSettings();
		Tap(settings.transform.Find("optionsContainer/HelpButton"));
		HelpDialog help = (HelpDialog)Hud().GetPanel(RealmViewHUDManager.Panels.HelpPanel);
		Assert.True(EngineHost.RunUntil(() => help.gameObject.activeInHierarchy, 2f));

		// Opening help hides the settings panel; the list holds five entries, one of them showing
		// the helpContent.0 strings.
		Assert.False(settings.gameObject.activeSelf);
		HelpContent[] rows = help.helpPanel.GetComponentsInChildren<HelpContent>();
		Assert.Equal(5, rows.Length);
		Assert.Contains(rows, row => row.header.text == Localization.Get("helpContent.0.header") && row.body.text == Localization.Get("helpContent.0.body"));
		// A finger on the middle of the list's window drags it up 300 points: each entry of the help comes into view.
		UIPanel list = help.helpPanel.GetComponentInChildren<UIScrollView>().panel;
		// finalClipRegion holds the window's centre in x and y; it is turned into a screen point
		// through the GUI camera so the finger starts there, and 21 positions 15 points apart make
		// one position a frame.
		Vector4 window = list.finalClipRegion;
		Vector3 from = GUIManager.Instance.GetComponentInChildren<Camera>().WorldToScreenPoint(list.transform.TransformPoint(new Vector3(window.x, window.y, 0f)));
		EngineHost.QueueTouch(0, Enumerable.Range(0, 21).Select(i => new Vector2(from.x, from.y + 15f * i)).ToArray());
		HashSet<string> shown = new HashSet<string>();
		// 60 frames cover the 21-frame drag and the frames after it; every entry visible on any
		// frame is recorded.
		for (int i = 0; i < 60; i++) {
			EngineHost.Step();
			shown.UnionWith(rows.Where(row => list.IsVisible(row.widget)).Select(row => row.header.text));
		}
		// Every helpContent.N.header key that exists, counting up from 0 until the first missing
		// one, must have been shown at some point; 100 only caps the count.
		Assert.Superset(new HashSet<string>(Enumerable.Range(0, 100).Select(i => "helpContent." + i + ".header").TakeWhile(Localization.Exists).Select(Localization.Get)), shown);
		// The inner realm tab swaps the pages: its panel turns on and the help list off.
		Tap(help.innerRealmTabButton);
		Assert.True(help.innerRealmPanel.activeSelf);
		Assert.False(help.helpPanel.activeSelf);
	}

	[Fact]
	public void IntroMovieFromSettingsShowsItsSubtitlesAndItsSkipButtonLeadsHome()
	{
		Tap(OpenSettings().transform.Find("optionsContainer/IntroMovieButton"));
		// Allows up to 30 seconds for the scene switch to the intro movie to finish and its
		// controller to exist.
		Assert.True(EngineHost.RunUntil(() => UnityEngine.Object.FindObjectOfType<IntroMovieViewController>() != null && !SceneManager.Instance.ActivelySwitchingScenes, 30f));
		Assert.Equal(GameScene.IntroMovieView, SceneManager.Instance.CurrentGameScene);
		IntroMovieViewController movie = UnityEngine.Object.FindObjectOfType<IntroMovieViewController>();
		// The first subtitle must appear within 5 seconds of the movie scene.
		Assert.True(EngineHost.RunUntil(() => movie.director.subtitleLabel.text == Localization.Get("intromovie.subtitle.01"), 5f));

		Tap(movie.transform.Find("SkipButton"));
		// Skipping must bring the boot back to the home realm within 30 seconds.
		Assert.True(boot.RunToHomeRealm(30f));
	}

	[Fact]
	public void SignInTogglesThatTheirServicesRefuseShowTheFailureAndTurnBackOff()
	{
		SettingsDialog settings = OpenSettings();
		ErrorSystemManager errors = ErrorSystemManager.Instance;
		Tap(settings.facebookConnectedToggle);
		Assert.True(EngineHost.RunUntil(() => errors.actionAckDialog.gameObject.activeSelf, 5f));
		Assert.Equal(Localization.Get("errdialog.fbconnect.fail.title"), errors.actionAckDialog.titleLabel.text);
		Assert.Equal(GUIButtonToggle.ToggleState.Inactive, settings.facebookConnectedToggle.State);
		Assert.True(settings.facebookConnectedToggle.GetComponent<Collider>().enabled);
		Tap(errors.actionAckDialog.transform.Find("OnClickButton"));

		Tap(settings.googlePlayConnectedToggle);
		// Google Play shows no failure dialog; once the in-progress dialog closes, one more frame
		// runs before the toggle and label are checked.
		Assert.True(EngineHost.RunUntil(() => !errors.inProgressDialog.gameObject.activeSelf, 5f));
		EngineHost.Step();
		Assert.True(settings.googlePlayConnectedToggle.GetComponent<Collider>().enabled);
		Assert.Equal(GUIButtonToggle.ToggleState.Inactive, settings.googlePlayConnectedToggle.State);
		Assert.Equal(Localization.Get("settingsDialog.connect"), settings.googlePlayConnectedLabel.text);
		// The game takes the failure as "don't ask again at launch".
		Assert.Equal(1, PlayerPrefs.GetInt("gc_disabled"));
	}

	[Fact]
	public void BundledAssetsLoadFromTheCdnAndOneItCannotHaveRestartsTheGameHome()
	{
		// Before any request, the human level-1 building collection is already loaded and the base
		// map came from a bundle.
		Assert.Equal(AssetManager.AssetState.LOADED, AssetManager.Instance.GetSpriteCollectionState("SC_buildings_human_lvl01"));
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<BaseMap>().sourceBundle);
		GameObject crystal = null;
		// The callback sets crystal; the prefab arrives within 10 seconds with its game component
		// and a tk2d sprite.
		AssetManager.Instance.GetBundledPrefabAsync("DailyBonusCrystal", (prefab, args) => crystal = prefab);
		Assert.True(EngineHost.RunUntil(() => crystal != null, 10f));
		Assert.NotNull(crystal.GetComponent<DailyBonusCrystal>());
		Assert.NotNull(crystal.GetComponent<tk2dSprite>());
		// The game is not paused before the failing request, so the pause seen after it comes from
		// that request.
		Assert.False(SceneManager.Instance.Paused);

		// The download failure's alert answers "retry", which restarts the game.
		AssetManager.Instance.GetBundledPrefabAsync("NoSuchPrefab", (prefab, args) => { });
		// Paused is true right after the call, with no frame stepped in between.
		Assert.True(SceneManager.Instance.Paused);
		RestartsHome();
	}

	[Fact]
	public void RealmUnderAttackStopsTheBootAtItsDialogAndComingBackAfterTheBattleRestartsHome()
	{
		// Another device's player starts a PvP battle against this player's active realm; the id
		// raid is used again to end it.
		OtherDevice attacker = new OtherDevice(boot, "attacker");
		attacker.Call("POST", "/pvp/start", new JsonObject { ["id"] = "raid", ["attackRealmId"] = (string)attacker.Realm["id"],
			["defendRealmId"] = PlayerDataManager.Instance.GetActiveRealm().id, ["pName"] = "Raider" });

		SceneManager.Instance.RestartGame();
		// Restarting during the battle leads to the splash screen, where the under-attack dialog
		// appears within 30 seconds.
		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "SplashScreenView", 5f));
		Assert.True(EngineHost.RunUntil(() => ErrorSystemManager.Instance.underAttackDialog.gameObject.activeSelf, 30f));
		UnderAttackDialog dialog = ErrorSystemManager.Instance.underAttackDialog;
		Assert.Equal(Localization.Get("errdialog.underAttack.title"), dialog.titleLabel.text);
		// Its button is disabled and the boot does not reach home within 2 seconds, so the player
		// cannot pass the dialog while the battle runs.
		Assert.False(dialog.button.isEnabled);
		Assert.False(EngineHost.RunUntil(GameBoot.AtHomeRealm, 2f));

		// Phase 1 ends the battle on the server; after that a pause and resume of the app lead to
		// the restart that RestartsHome waits for.
		attacker.Call("POST", "/pvp/end", new JsonObject { ["battleId"] = "raid", ["phase"] = 1 });
		// The player leaves the game for a while and comes back to it.
		EngineHost.PauseApplication(true);
		EngineHost.PauseApplication(false);
		RestartsHome();
	}

	/// <summary>
	/// Sends the request through the game's own client and steps frames until it completes, failing
	/// after 10 seconds; the same request comes back so its response can be read.
	/// </summary>
	private static T Send<T>(T request) where T : ServerRequest
	{
		request.SendToServer();
		Assert.True(EngineHost.RunUntil(() => request.IsComplete, 10f));
		return request;
	}

	private static List<Prime31.EtceteraAndroid.ScheduledNotification> Scheduled()
	{
		return Prime31.EtceteraAndroid.notifications;
	}

	[Fact]
	public void PausingWithAShieldUpSchedulesItsExpiryNotificationsAndResumingCancelsThem()
	{
		// A shield ending 7200 seconds from now, so its notifications fall at 7200 and 6900
		// seconds, give or take 2 seconds for the time the steps take.
		PlayerDataManager.Instance.GetActiveRealm().data.shieldExpiry = DateTime.UtcNow.AddHours(2);
		int reminders = Scheduled().Count;

		EngineHost.PauseApplication(true);

		// At the expiry and five minutes before it.
		Assert.Contains(Scheduled(), n => Math.Abs(n.secondsFromNow - 7200) <= 2);
		Assert.Contains(Scheduled(), n => Math.Abs(n.secondsFromNow - 6900) <= 2);
		// The scheduled ids are kept in PlayerPrefs as a comma-separated list, compared here in
		// sorted order.
		List<int> stored = PlayerPrefs.GetString("notificationIdList").Split(',').Select(int.Parse).ToList();
		Assert.Equal(Scheduled().Select(n => n.id).OrderBy(id => id), stored.OrderBy(id => id));

		EngineHost.PauseApplication(false);

		// Back in the game: only the launch's 24/48/72 hour reminders stay.
		Assert.Equal(reminders, Scheduled().Count);
		// The shield's notifications are gone and nothing is due within 24 hours.
		Assert.DoesNotContain(Scheduled(), n => n.secondsFromNow < 24 * 3600);
	}

	[Fact]
	public void BuildingThatFinishesWithinFifteenMinutesGetsNoNotification()
	{
		int before = Scheduled().Count;

		// human_tower finishes within fifteen minutes, so scheduling its completion notification
		// adds nothing.
		PushNotificationManager.Instance.ScheduleBuildingCompletionNotification(ResourceManager.Instance.TemplateDatabase.LookupBuilding("human_tower"));

		Assert.Equal(before, Scheduled().Count);
	}

	[Fact]
	public void PauseSendsTheSessionSummaryToAnalytics()
	{
		// Events from the boot are cleared so only the pause's events count.
		Localytics.events.Clear();

		EngineHost.PauseApplication(true);

		// Exactly one session summary, and at least one crystal balance event.
		Assert.Single(Localytics.events, e => e.name == "SessionSummary");
		Assert.Contains(Localytics.events, e => e.name == "CrystalBalance");
	}

	[Fact]
	public void CrystalSpendReachingFiveHundredIsRecordedOnceAndKeptInTheAccountStats()
	{
		Localytics.events.Clear();
		// Crystals bought earlier: the server's balance allows three spends of 300.
		player.Currency["CRYSTAL"] = 1000;
		ResourceController resources = BaseBuildingManager.Instance.resources;

		foreach (int amount in new[] { 300, 300, 300 }) {
			bool? spent = null;
			BaseBuildingManager.Instance.StartCoroutine(Spend(resources, amount, value => spent = value));
			Assert.True(EngineHost.RunUntil(() => spent != null, 10f));
			Assert.True(spent.Value);
			// The CrystalSpend count is 0 while the account's crystal.spent stat is below 500 and
			// 1 from then on: 300 gives 0, 600 gives 1, 900 still 1.
			Assert.Equal(PlayerDataManager.Instance.GetAccount().stats.GetInt("crystal.spent") < 500 ? 0 : 1, Localytics.events.Count(e => e.name == "CrystalSpend"));
		}

		// The c500 milestone reaches the server's stats later than the spend, so the test waits up
		// to 5 seconds for it; its value of 1 and the single event show it was recorded once.
		Assert.True(EngineHost.RunUntil(() => player.Stats["milestone.c500"] != null, 5f));
		Assert.Equal(1, (int)player.Stats["milestone.c500"]);
		Assert.Equal(1, Localytics.events.Count(e => e.name == "CrystalSpend"));
	}

	private static System.Collections.IEnumerator Spend(ResourceController resources, int amount, Action<bool> done)
	{
		// Runs TrySpendCrystals as a typed coroutine, waits for it, then hands its result to done,
		// which the test polls between frames.
		Coroutine<bool> spend = BaseBuildingManager.Instance.StartCoroutine<bool>(resources.TrySpendCrystals(amount, new CurrencySpend(CurrencySpend.Reason.Undefined)));
		yield return spend.coroutine;
		done(spend.Value);
	}

	// The device link panel, opened from the settings panel.
	private static DeviceLinkDialog OpenDeviceLink()
	{
		Tap(OpenSettings().transform.Find("optionsContainer/DeviceLinkButton"));
		DeviceLinkDialog dialog = (DeviceLinkDialog)Hud().GetPanel(RealmViewHUDManager.Panels.DeviceLinkDialog);
		// The panel counts as open when its device selection page is active in the hierarchy.
		Assert.True(EngineHost.RunUntil(() => dialog.deviceSelectObjects.container.activeInHierarchy, 2f));
		return dialog;
	}

	private static void EnterCode(DeviceLinkDialog dialog, string code)
	{
		// The page selects its code field when it opens: the code is typed with no tap on it.
		Tap(dialog.deviceSelectObjects.container.transform.Find("EnterCodeButton"));
		// Typed text goes to UIInput.selection, so the code field must be the selected input here.
		Assert.Same(dialog.enterCodeObjects.codeInputBox, UIInput.selection);
		TestGame.Type(code);
		Tap(dialog.enterCodeObjects.submitButton);
	}

	[Fact]
	public void CodeShownOnThisDeviceLinksTheOtherDeviceToThisAccount()
	{
		DeviceLinkDialog dialog = OpenDeviceLink();
		Tap(dialog.deviceSelectObjects.container.transform.Find("GenerateCodeButton"));
		Assert.True(EngineHost.RunUntil(() => dialog.generateCodeObjects.codeContainer.activeSelf, 5f));
		string shown = dialog.generateCodeObjects.codeLabel.text;
		// Uppercase hex in groups of 4, 4 and 2; the other device sends it without spaces and in
		// lower case.
		Assert.Matches("^[0-9A-F]{4} [0-9A-F]{4} [0-9A-F]{2}$", shown);

		// A second OtherDevice of the same name stands for that device starting again, which now
		// gets this player's id.
		new OtherDevice(boot, "other-device").Call("POST", "/player/account/remap", new JsonObject { ["linkToken"] = shown.Replace(" ", "").ToLowerInvariant() });

		// The other device's next start opens this account.
		Assert.Equal(player.Id, new OtherDevice(boot, "other-device").PlayerId);
	}

	[Fact]
	public void CodeIsAskedForOverTlsSoTheSessionTokenIsNotSentInTheClear()
	{
		DeviceLinkDialog dialog = OpenDeviceLink();
		// A listener in the server's place: the game's request opens its connection with a TLS handshake record.
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		// Port 0 gives the listener a free port, and GAME_SERVER points the game's next request at
		// it.
		Environment.SetEnvironmentVariable("GAME_SERVER", listener.LocalEndpoint.ToString());
		System.Threading.Tasks.Task<TcpClient> accept = listener.AcceptTcpClientAsync();
		Tap(dialog.deviceSelectObjects.container.transform.Find("GenerateCodeButton"));
		Assert.True(accept.Wait(10000));
		using (TcpClient device = accept.Result) {
			// 0x16 is the TLS record type for a handshake, the first byte a TLS client sends.
			Assert.Equal(0x16, device.GetStream().ReadByte());
		}
		listener.Stop();
	}

	[Fact]
	public void CodeOfTheOtherDeviceEnteredHereMovesThisDeviceToItsAccountAfterARestart()
	{
		OtherDevice other = new OtherDevice(boot, "other-device");
		// The other device's own link token, entered here in upper case.
		string code = (string)other.Call("GET", "/player/account/link-token")["token"];

		EnterCode(OpenDeviceLink(), code.ToUpperInvariant());
		GameRestartDialog restart = ErrorSystemManager.Instance.restartDialog;
		Assert.True(EngineHost.RunUntil(() => restart.gameObject.activeSelf, 5f));
		// While the restart dialog is up, the game server connection is disabled.
		Assert.False(NetworkManager.Instance.GameServer.Enabled);

		Tap(restart.transform.Find("OnClickButton"));
		RestartsHome();
		// After the restart this device's account is the other device's player.
		Assert.Equal(other.PlayerId, PlayerDataManager.Instance.GetAccount().id);
	}

	[Fact]
	public void CodesThatLinkNothingAreRefused()
	{
		DeviceLinkDialog dialog = OpenDeviceLink();
		ActionAckDialog ack = ErrorSystemManager.Instance.actionAckDialog;
		// A well-formed code that no account issued gets the enter-code failure dialog.
		EnterCode(dialog, "ABCD 1234 EF");
		Assert.True(EngineHost.RunUntil(() => ack.gameObject.activeSelf, 5f));
		Assert.Equal(Localization.Get("popup.linkDevices.enterCode.fail.title"), ack.titleLabel.text);
		Tap(ack.transform.Find("OnClickButton"));

		// This account's own code.
		GenerateAcctLinkTokenRequest own = Send(new GenerateAcctLinkTokenRequest());
		Tap(dialog.transform.Find("BackButton"));
		EnterCode(dialog, own.response.token);
		Assert.True(EngineHost.RunUntil(() => ack.gameObject.activeSelf, 5f));
		Assert.Equal(Localization.Get("popup.linkDevices.enterCode.alreadyLinkedError.title"), ack.titleLabel.text);

		// Neither code restarts the game or adds an identity: the server's record still has only
		// one.
		Assert.False(ErrorSystemManager.Instance.restartDialog.gameObject.activeSelf);
		Assert.Single(player.Identities);
	}
}
