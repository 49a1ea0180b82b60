using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using GameData;
using GameServerStandIn;
using GameStart;
using UnityEngine;
using Xunit;

// The account jobs through the game's own classes after a boot against the game-server stand-in: the settings toggles
// (SettingsDialog → SoundManager → MasterAudio, kept in PlayerPrefs) and Google Play sign-in, local notifications when
// the app pauses (PushNotificationManager → EtceteraAndroid), analytics (BIManager → Localytics) and the device link
// (DeviceLinkDialog).
public class AccountTests : IDisposable
{
	private readonly GameBoot boot = new GameBoot();
	private readonly PlayerRecord player;

	public AccountTests()
	{
		TestGame.Start(boot);
		Assert.True(boot.RunToHomeRealm(90f), "boot did not reach the home realm");
		boot.Server.State.CheckSession(NetworkManager.Instance.GameServer.ActiveSession.token, ServerState.NowMs(), out player);
		// The labels of the error system's dialogs, as the splash scene holds them (the start builds only the restart dialog's).
		ErrorSystemManager errors = ErrorSystemManager.Instance;
		foreach (Component dialog in new Component[] { errors.inProgressDialog, errors.actionAckDialog }) {
			foreach (FieldInfo field in dialog.GetType().GetFields().Where(f => f.FieldType == typeof(ELNERO_UILabel))) {
				field.SetValue(dialog, new GameObject(field.Name).AddComponent<ELNERO_UILabel>());
			}
		}
		errors.inProgressDialog.movingWedge = new GameObject("Wedge").AddComponent<UISprite>();
	}

	public void Dispose()
	{
		boot.Dispose();
	}

	private static T Child<T>(GameObject parent, string name) where T : Component
	{
		GameObject child = new GameObject(name);
		child.transform.parent = parent.transform;
		return child.AddComponent<T>();
	}

	// A settings toggle as the dialog prefab holds it: its state object starts active (on).
	private static GUIButtonToggle Toggle(GameObject parent, string name)
	{
		GameObject toggleObject = new GameObject(name);
		toggleObject.SetActive(false);
		toggleObject.transform.parent = parent.transform;
		GUIButtonToggle toggle = toggleObject.AddComponent<GUIButtonToggle>();
		toggle.toggleStateObject = new GameObject("On");
		toggle.toggleStateObject.transform.parent = toggleObject.transform;
		toggleObject.AddComponent<BoxCollider>();
		toggleObject.SetActive(true);
		return toggle;
	}

	// The settings panel, shut as the HUD keeps it until shown; a button click flips the toggle, then calls the dialog.
	private static SettingsDialog Settings()
	{
		GameObject root = new GameObject("Settings");
		root.SetActive(false);
		SettingsDialog settings = root.AddComponent<SettingsDialog>();
		settings.musicToggle = Toggle(root, "Music");
		settings.soundToggle = Toggle(root, "Sound");
		// As the dialog's setup shows the sound manager's state: on.
		settings.musicToggle.State = GUIButtonToggle.ToggleState.Active;
		settings.soundToggle.State = GUIButtonToggle.ToggleState.Active;
		settings.googlePlayConnectedToggle = Toggle(root, "GooglePlay");
		settings.googlePlayConnectedToggle.State = GUIButtonToggle.ToggleState.Inactive;
		settings.googlePlayConnectedLabel = Child<ELNERO_UILabel>(root, "GooglePlayLabel");
		return settings;
	}

	[Fact]
	public void MusicAndSoundTogglesMuteTheMixerAndAreReadBackAtTheNextStart()
	{
		SettingsDialog settings = Settings();

		settings.musicToggle.OnClick();
		settings.ToggleMusic();
		settings.soundToggle.OnClick();
		settings.ToggleSound();

		Assert.True(MasterAudio.PlaylistsMuted);
		Assert.True(MasterAudio.MixerMuted);
		Assert.Equal(PlaylistController.PlaylistStates.Stopped, MasterAudio.OnlyPlaylistController.PlaylistState);
		// The next launch's sound step reads the choice back.
		UnityEngine.Object.DestroyImmediate(SoundManager.Instance.gameObject);
		SoundManager.Instance.Init();
		Assert.True(SoundManager.Instance.IsMusicMuted);
		Assert.True(SoundManager.Instance.IsSoundMuted);

		// Music on again restarts the realm track.
		settings.musicToggle.OnClick();
		settings.ToggleMusic();
		Assert.False(MasterAudio.PlaylistsMuted);
		Assert.Equal(PlaylistController.PlaylistStates.Playing, MasterAudio.OnlyPlaylistController.PlaylistState);
		Assert.Equal(1, PlayerPrefs.GetInt("PlayMusic"));
		Assert.Equal(0, PlayerPrefs.GetInt("PlaySounds"));
	}

	[Fact]
	public void GooglePlaySignInThatFailsLeavesTheToggleOffAndStopsTheLaunchSignIn()
	{
		SettingsDialog settings = Settings();
		ErrorSystemManager errors = ErrorSystemManager.Instance;

		settings.ToggleGooglePlayBtn();
		Assert.True(errors.inProgressDialog.gameObject.activeSelf);
		Assert.False(settings.googlePlayConnectedToggle.GetComponent<Collider>().enabled);
		Assert.True(EngineHost.RunUntil(() => !errors.inProgressDialog.gameObject.activeSelf, 5f));

		Assert.True(settings.googlePlayConnectedToggle.GetComponent<Collider>().enabled);
		Assert.Equal(GUIButtonToggle.ToggleState.Inactive, settings.googlePlayConnectedToggle.State);
		// The game manager takes the failure as "don't ask again at launch".
		Assert.Equal(1, PlayerPrefs.GetInt("gc_disabled"));
	}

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
		GameObject manager = PushNotificationManager.Instance.gameObject;
		PlayerDataManager.Instance.GetActiveRealm().data.shieldExpiry = DateTime.UtcNow.AddHours(2);
		int reminders = Scheduled().Count;

		manager.SendMessage("OnApplicationPause", true);

		// At the expiry and five minutes before it.
		Assert.Contains(Scheduled(), n => Math.Abs(n.secondsFromNow - 7200) <= 2);
		Assert.Contains(Scheduled(), n => Math.Abs(n.secondsFromNow - 6900) <= 2);
		List<int> stored = PlayerPrefs.GetString("notificationIdList").Split(',').Select(int.Parse).ToList();
		Assert.Equal(Scheduled().Select(n => n.id).OrderBy(id => id), stored.OrderBy(id => id));

		manager.SendMessage("OnApplicationPause", false);

		// Back in the game: only the launch's 24/48/72 hour reminders stay.
		Assert.Equal(reminders, Scheduled().Count);
		Assert.DoesNotContain(Scheduled(), n => n.secondsFromNow < 24 * 3600);
	}

	[Fact]
	public void BuildingThatFinishesWithinFifteenMinutesGetsNoNotification()
	{
		int before = Scheduled().Count;

		PushNotificationManager.Instance.ScheduleBuildingCompletionNotification(ResourceManager.Instance.TemplateDatabase.LookupBuilding("hum_tower"));

		Assert.Equal(before, Scheduled().Count);
	}

	[Fact]
	public void PauseSendsTheSessionSummaryToAnalytics()
	{
		Localytics.events.Clear();

		Singleton<BIManager>.Instance.gameObject.SendMessage("OnApplicationPause", true);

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
			Assert.Equal(PlayerDataManager.Instance.GetAccount().stats.GetInt("crystal.spent") < 500 ? 0 : 1, Localytics.events.Count(e => e.name == "CrystalSpend"));
		}

		Assert.True(EngineHost.RunUntil(() => player.Stats["milestone.c500"] != null, 5f));
		Assert.Equal(1, (int)player.Stats["milestone.c500"]);
		Assert.Equal(1, Localytics.events.Count(e => e.name == "CrystalSpend"));
	}

	private static System.Collections.IEnumerator Spend(ResourceController resources, int amount, Action<bool> done)
	{
		Coroutine<bool> spend = BaseBuildingManager.Instance.StartCoroutine<bool>(resources.TrySpendCrystals(amount, new CurrencySpend(CurrencySpend.Reason.Undefined)));
		yield return spend.coroutine;
		done(spend.Value);
	}

	// The device link panel as its prefab holds it, with the label styles its text markup names.
	private static DeviceLinkDialog LinkDialog()
	{
		GameObject styles = new GameObject("LabelTextStyles");
		styles.SetActive(false);
		styles.AddComponent<LabelTextStyles>().UILabelColorStyles = new[] {
			new ELNERO_UILabel.UILabelColorContainer { name = "color.heading.yellow", fontColor = Color.yellow },
			new ELNERO_UILabel.UILabelColorContainer { name = "color.text.beige", fontColor = Color.white }
		};
		styles.SetActive(true);
		GameObject root = new GameObject("DeviceLink");
		root.SetActive(false);
		DeviceLinkDialog dialog = root.AddComponent<DeviceLinkDialog>();
		GameObject select = Child<Transform>(root, "Select").gameObject;
		dialog.deviceSelectObjects = new DeviceLinkDialog.DeviceSelectObjects { container = select,
			tipLabel = Child<ELNERO_UILabel>(select, "Tip"), bodyLabel = Child<ELNERO_UILabel>(select, "Body") };
		GameObject generate = Child<Transform>(root, "Generate").gameObject;
		dialog.generateCodeObjects = new DeviceLinkDialog.GenerateCodeObjects { container = generate,
			progressWheelContainer = Child<Transform>(generate, "Wheel").gameObject, movingWedge = Child<UISprite>(generate, "Wedge"),
			expireyLabel = Child<ELNERO_UILabel>(generate, "Expiry"), codeContainer = Child<Transform>(generate, "Code").gameObject,
			codeLabel = Child<ELNERO_UILabel>(generate, "CodeLabel"), bodyLabel = Child<ELNERO_UILabel>(generate, "Body"),
			tipLabel = Child<ELNERO_UILabel>(generate, "Tip") };
		GameObject enter = Child<Transform>(root, "Enter").gameObject;
		dialog.enterCodeObjects = new DeviceLinkDialog.EnterCodeObjects { container = enter,
			codeInputBox = Child<UIInput>(enter, "Input"), submitButton = Child<ELNERO_UIButton>(enter, "Submit") };
		root.SetActive(true);
		return dialog;
	}

	[Fact]
	public void CodeShownOnThisDeviceLinksTheOtherDeviceToThisAccount()
	{
		DeviceLinkDialog dialog = LinkDialog();
		dialog.Show();
		dialog.ShowGenerateCode();
		Assert.True(EngineHost.RunUntil(() => dialog.generateCodeObjects.codeContainer.activeSelf, 5f));
		string shown = dialog.generateCodeObjects.codeLabel.text;
		Assert.Matches("^[0-9A-F]{4} [0-9A-F]{4} [0-9A-F]{2}$", shown);

		new OtherDevice(boot, "other-device").Call("POST", "/player/account/remap", new JsonObject { ["linkToken"] = dialog.Raw(shown) });

		// The other device's next start opens this account.
		Assert.Equal(player.Id, new OtherDevice(boot, "other-device").PlayerId);
	}

	[Fact]
	public void CodeOfTheOtherDeviceEnteredHereMovesThisDeviceToItsAccountAfterARestart()
	{
		OtherDevice other = new OtherDevice(boot, "other-device");
		string code = (string)other.Call("GET", "/player/account/link-token")["token"];
		JsonObject thisDevice = (JsonObject)player.Identities[0].DeepClone();
		DeviceLinkDialog dialog = LinkDialog();

		dialog.ShowEnterCode();
		dialog.enterCodeObjects.codeInputBox.value = dialog.Pretty(code);
		dialog.ValidateInput();
		Assert.True(dialog.enterCodeObjects.submitButton.isEnabled);
		dialog.SubmitCode();
		Assert.True(EngineHost.RunUntil(() => ErrorSystemManager.Instance.restartDialog.gameObject.activeSelf, 5f));
		Assert.False(NetworkManager.Instance.GameServer.Enabled);

		JsonObject next = boot.Server.State.StartSession(new JsonObject { ["identity"] = thisDevice }, ServerState.NowMs());
		Assert.Equal(other.PlayerId, (string)next["sessionData"]["playerId"]);
	}

	[Fact]
	public void OwnCodeEnteredOnTheSameAccountGivesTheAlreadyLinkedMessage()
	{
		DeviceLinkDialog dialog = LinkDialog();
		GenerateAcctLinkTokenRequest own = Send(new GenerateAcctLinkTokenRequest());

		dialog.ShowEnterCode();
		dialog.enterCodeObjects.codeInputBox.value = dialog.Pretty(own.response.token);
		dialog.SubmitCode();
		Assert.True(EngineHost.RunUntil(() => ErrorSystemManager.Instance.actionAckDialog.gameObject.activeSelf, 5f));

		Assert.Equal(Localization.Get("popup.linkDevices.enterCode.alreadyLinkedError.title"), ErrorSystemManager.Instance.actionAckDialog.titleLabel.text);
		Assert.False(ErrorSystemManager.Instance.restartDialog.gameObject.activeSelf);
		Assert.Single(player.Identities);
	}
}
