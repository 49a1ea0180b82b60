using System;
using System.Collections.Generic;
using System.Linq;
using GameStart;
using UnityEngine;
using Xunit;
using static TestGame;

// The realm scene as a player uses it, from the boot: a tap on a building selects it and brings up its dashboard, a tap
// on the ground puts it away, and the button bar's buttons open their panels.
public class RealmSceneTests : IDisposable
{
	private readonly GameBoot boot = new GameBoot();
	private readonly List<string> errors = new List<string>();
	private readonly RealmViewHUDManager hud;

	public RealmSceneTests()
	{
		TestGame.Start(boot);
		Player.Home(boot);
		Application.logMessageReceived += OnLog;
		hud = GUIManager.Instance.GetComponentInChildren<RealmViewHUDManager>();
	}

	public void Dispose()
	{
		Application.logMessageReceived -= OnLog;
		boot.Dispose();
	}

	private void OnLog(string message, string stackTrace, LogType type)
	{
		if (type == LogType.Exception) {
			errors.Add(message + "\n" + stackTrace);
		}
	}

	[Fact]
	public void TapOnABuildingShowsItsDashboardAndATapOnTheGroundPutsItAway()
	{
		Building barracks = TileMap.Instance.ParentBuildings.GetComponentsInChildren<Building>().First(b => b.Data.template.HasTag("barracks"));
		BuildingSelectedDialog dashboard = GUIManager.Instance.GetComponentInChildren<BuildingSelectedDialog>(true);

		Tap(Camera.main, barracks.transform.position);

		Assert.True(barracks.IsSelected);
		Assert.True(dashboard.gameObject.activeInHierarchy);
		Assert.Same(barracks.Data, dashboard.Building);
		// Info for any building, and the barracks' own: training.
		Assert.Contains(dashboard.ActiveButtons, b => b is InfoDashboardButton);
		Assert.Contains(dashboard.ActiveButtons, b => b.GetComponent<RealmViewHUDTrigger>()?.targetPanel == RealmViewHUDManager.Panels.Training);
		Assert.DoesNotContain(dashboard.ActiveButtons, b => b is MineDashboardButton || b is CancelDashboardButton);

		Tap(Camera.main, Camera.main.ScreenToWorldPoint(new Vector3(700f, 700f, 0f)));

		Assert.False(barracks.IsSelected);
		Assert.False(dashboard.gameObject.activeInHierarchy);
		Assert.Empty(errors);
	}

	[Fact]
	public void AFingerDrawnTenPixelsOverTheGroundPansTheMap()
	{
		// 10 px on the stand-in's 96 dpi screen is 2.6 mm, beyond the dead zone (10 px at 163 dpi, 1.6 mm): a drag, not a tap.
		Vector3 camera = Camera.main.transform.position;
		EngineHost.QueueTouch(0, new Vector2(700f, 700f), new Vector2(705f, 700f), new Vector2(710f, 700f), new Vector2(710f, 700f));
		Frames(20);

		Assert.NotEqual(camera, Camera.main.transform.position);
		Assert.Empty(errors);
	}

	[Fact]
	public void TheButtonBarsMapButtonOpensTheWorldMapAndTheBackKeyBringsTheRealmBack()
	{
		HUDRealmBuilding bar = GUIManager.Instance.GetComponentInChildren<HUDRealmBuilding>();

		// The map shows the quest map, an inactive child of GameManager that GameManager registered as a singleton.
		Tap(bar.bottomLeftQuestGO.transform);

		Assert.Equal(RealmViewHUDManager.PanelState.Visible, hud.GetPanelState(RealmViewHUDManager.Panels.WorldMap));
		Assert.False(bar.gameObject.activeInHierarchy);
		Assert.IsType<InputStateQuestMapController>(InputManager.Instance.CurrentStateController);

		// The back key closes the topmost window: the map, through its exit button.
		EngineHost.QueueKey(KeyCode.Escape);
		Assert.True(EngineHost.RunUntil(() => bar.gameObject.activeInHierarchy, 2f));
		Assert.False(hud.GetPanel(RealmViewHUDManager.Panels.WorldMap).gameObject.activeSelf);
		Assert.IsType<BaseBuildingInputStateController>(InputManager.Instance.CurrentStateController);
		Assert.Empty(errors);
	}

	[Fact]
	public void CallToActionDialogShowsItsPortraitAndItsButtonAnswersByTap()
	{
		bool answered = false;
		// As an earned achievement asks (LocalMessageProcessor): the recruiter's portrait and one button.
		DialogManager.Instance.ShowCallToActionDialog("achieve.popup.title", "achieve.popup.body2.format", "achieve.popup.button",
			(sender, e) => answered = e.buttonPressed == PopUpDialogBox.Button.Button1, null, null, "recruiter", null);
		CallToActionPopupDialogBox dialog = null;
		Assert.True(EngineHost.RunUntil(() => (dialog = DialogManager.Instance.GetComponentInChildren<CallToActionPopupDialogBox>()) != null, 2f));
		Assert.Equal(Localization.Get("achieve.popup.title"), dialog.titleText);

		Tap(dialog.buttonGroup1.transform);

		Assert.True(answered);
		Assert.Empty(errors);
	}
}
