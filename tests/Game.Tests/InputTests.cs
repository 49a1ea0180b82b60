using UnityEngine;
using Xunit;

// A player's finger and keys on the game's interface: a touch queued on the frame loop goes through UICamera to the
// button under it, whose onClick runs the game's own handler; the back key closes the topmost open window.
public class InputTests
{
	private readonly Camera camera;

	public InputTests()
	{
		EngineHost.Reset();
		Time.captureFramerate = 30;
		new GameObject("Tweakables").AddComponent<Tweakables>();
		new GameObject("LabelTextStyles").AddComponent<LabelTextStyles>();
		GameObject eye = new GameObject("UICamera");
		eye.transform.position = new Vector3(0f, 0f, -10f);
		camera = eye.AddComponent<Camera>();
		camera.orthographic = true;
		eye.AddComponent<UICamera>();
	}

	// A dialog prefab as the game wires it, shown: its close button's onClick calls the dialog's Hide.
	private static ELNERO_UIButton ShowDialogWithCloseButton(string name, Vector3 closeAt)
	{
		GameObject root = new GameObject(name);
		root.SetActive(false);
		HUDPrefabItem dialog = root.AddComponent<HUDPrefabItem>();
		dialog.activateOnShow = true;
		dialog.deactivateOnHide = true;
		dialog.deselectBuildingsOnShow = false;
		GameObject close = new GameObject("Close");
		close.transform.parent = root.transform;
		close.transform.localPosition = closeAt;
		close.AddComponent<BoxCollider>();
		ELNERO_UIButton button = close.AddComponent<ELNERO_UIButton>();
		button.onClick.Add(new EventDelegate(dialog, "Hide"));
		dialog.Show();
		return button;
	}

	[Fact]
	public void TapOnADialogsCloseButtonHidesTheDialogAndTakesTheButtonOffTheBackKeyList()
	{
		ELNERO_UIButton button = ShowDialogWithCloseButton("Dialog", new Vector3(2f, 2f, 0f));
		GameObject dialog = button.transform.parent.gameObject;
		EngineHost.Step();
		Assert.Contains(button, Closable.AllOpen);

		Vector3 onButton = camera.WorldToScreenPoint(button.transform.position);
		// A finger that lands beside the button, then one that taps it.
		EngineHost.QueueTouch(0, new Vector2(onButton.x - 100f, onButton.y));
		EngineHost.QueueTouch(0, new Vector2(onButton.x, onButton.y));
		EngineHost.Step();
		EngineHost.Step();
		Assert.True(dialog.activeSelf);
		Assert.True(EngineHost.RunUntil(() => !dialog.activeSelf, 2f));

		Assert.DoesNotContain(button, Closable.AllOpen);
	}

	[Fact]
	public void BackKeyOnTheRealmHudClosesOnlyTheLastOpenedWindow()
	{
		new GameObject("HUD").AddComponent<RealmViewHUDManager>();
		GameObject first = ShowDialogWithCloseButton("Shop", Vector3.zero).transform.parent.gameObject;
		GameObject second = ShowDialogWithCloseButton("Settings", Vector3.zero).transform.parent.gameObject;

		EngineHost.QueueKey(KeyCode.Escape);
		EngineHost.Step();
		Assert.False(second.activeSelf);
		Assert.True(first.activeSelf);
		EngineHost.Step();
		Assert.True(first.activeSelf);

		EngineHost.QueueKey(KeyCode.Escape);
		EngineHost.Step();
		Assert.False(first.activeSelf);
	}
}
