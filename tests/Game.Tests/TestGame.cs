using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using GameData;
using GameStart;
using GarleVel.Battle;
using GarleVel.Realm;
using MiniJSON;
using UnityEngine;
using Xunit;

// What the tests share: the boot to a fresh game, a finger's tap, a drag that brings a list's card into its window, a
// building bought in the shop and placed, typing on the keyboard, the JSON they write with single quotes, objects under
// a parent.
static class TestGame
{
	// A fresh world with no saved player, frames at a fixed 30 a second, and the boot's start against the game-server
	// stand-in (each test then waits for the point of the boot it needs).
	public static GameBoot Start(GameBoot boot)
	{
		EngineHost.Reset();
		PlayerPrefs.DeleteAll();
		File.Delete(DataPaths.PLAYER_IDENTITY_FILE_PATH);
		Time.captureFramerate = 30;
		boot.Start();
		return boot;
	}

	// A finger on a widget of the interface: a touch at its screen point as the camera that draws its layer shows it, then
	// the frames a player takes before the next tap (two thirds of a second; none where the caller runs them). The test
	// fails when UICamera's raycast there finds another widget or nothing: a finger would not reach this one.
	public static void Tap(Component widget, int frames = 20)
	{
		Assert.True(widget.gameObject.activeInHierarchy, widget.name + " is not shown");
		Camera camera = NGUITools.FindCameraForLayer(widget.gameObject.layer);
		Assert.True(camera != null, "no camera shows " + widget.name);
		Vector3 screen = camera.WorldToScreenPoint(widget.transform.position);
		GameObject hit = UICamera.Raycast(screen);
		Assert.True(hit == widget.gameObject, "a finger on " + NGUITools.GetHierarchy(widget.gameObject) + " touches " + (hit == null ? "nothing" : NGUITools.GetHierarchy(hit)));
		Touch(screen, frames);
	}

	// A finger on the screen point of a place in the world as the camera shows it (the tile map, a building, a map tile).
	public static void Tap(Camera camera, Vector3 world)
	{
		Touch(camera.WorldToScreenPoint(world), 20);
	}

	private static void Touch(Vector3 screen, int frames)
	{
		EngineHost.QueueTouch(0, new Vector2(screen.x, screen.y));
		Frames(frames);
	}

	// A card beyond its list's window is brought into it as a player would: a finger on the window's last card drags the
	// list by the way to the card (and up off the cards, so the lift taps none), and the list comes to rest.
	public static void DragIntoWindow(Component card)
	{
		UIScrollView list = card.GetComponentInParent<UIScrollView>();
		if (list.panel.IsVisible(card.transform.position)) {
			return;
		}
		Camera camera = NGUITools.FindCameraForLayer(card.gameObject.layer);
		Vector2 from = camera.WorldToScreenPoint(list.GetComponentsInChildren<UIDragScrollView>().Select(c => c.transform.position).Where(list.panel.IsVisible).OrderBy(p => p.x).Last());
		Vector2 to = from + new Vector2(from.x - camera.WorldToScreenPoint(card.transform.position).x, 60f);
		EngineHost.QueueTouch(0, Enumerable.Range(0, 11).Select(i => Vector2.Lerp(from, to, i / 10f)).ToArray());
		Assert.True(EngineHost.RunUntil(() => list.currentMomentum == Vector3.zero && list.GetComponent<SpringPanel>()?.enabled != true && list.panel.IsVisible(card.transform.position), 5f));
	}

	// A building's card in the shop: the button bar's shop button, the section that sells it, a drag of its list to the card.
	public static GUIStoreItem ShopCard(string templateId)
	{
		RealmViewHUDManager hud = GUIManager.Instance.GetComponentInChildren<RealmViewHUDManager>();
		Tap(GUIManager.Instance.GetComponentInChildren<HUDRealmBuilding>().bottomRightShopGO.transform);
		Shop shop = ResourceManager.Instance.TemplateDatabase.LookupBuilding(templateId).shop;
		Tap(hud.GetPanel(RealmViewHUDManager.Panels.Shop).GetComponentsInChildren<GUIStoreTarget>().First(target => target.shop == shop));
		GUIStoreItem card = hud.StoreController.GetComponentsInChildren<GUIStoreItem>().First(c => c.ItemTemplate.Id == templateId);
		DragIntoWindow(card);
		return card;
	}

	// A building bought by its shop card and placed by the yes button over the place the game gives it.
	public static Building Place(string templateId)
	{
		Tap(ShopCard(templateId));
		BaseInitialBuildingPlacementStateController placement = BaseInitialBuildingPlacementStateController.Instance;
		Assert.True(EngineHost.RunUntil(() => InputManager.Instance.CurrentStateController == placement, 2f));
		Building building = (Building)placement.SelectedTileItems()[0];
		Tap(Camera.main, UnityEngine.Object.FindObjectsOfType<HUDYesNoPopup>().First(p => p.Type == HUDYesNoPopup.HUDYesNoPopupType.Yes).yesLayer.transform.position);
		return building;
	}

	// The game's frames run one after another, at the fixed frame rate.
	public static void Frames(int count)
	{
		for (int frame = 0; frame < count; frame++) {
			EngineHost.Step();
		}
	}

	// Typing on the keyboard into the field that is selected (a tap on a field selects it; the game selects some itself):
	// the field's own text erased first, then the text, "\n" its return key; then the frames until the next key.
	public static void Type(string text)
	{
		UIInput field = UIInput.selection;
		Assert.True(field != null, "no field is selected to type " + text + " into");
		field.Insert(new string('\b', field.value.Length) + text);
		Frames(5);
	}

	public static IDictionary<string, object> Parse(string json)
	{
		return Json.Deserialize(json.Replace('\'', '"')) as IDictionary<string, object>;
	}

	public static GameObject Child(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go;
	}
}

/// <summary>Another player's device: its own session with the same stand-in.</summary>
public class OtherDevice
{
	private readonly HttpClient http = new HttpClient();
	private readonly string url;
	private readonly string token;
	public readonly string PlayerId;
	public readonly JsonObject Realm;

	public OtherDevice(GameBoot boot, string deviceId)
	{
		url = "http://" + boot.Server.HostAndPort + "/game";
		JsonNode session = Call("POST", "/session", new JsonObject { ["identity"] = new JsonObject { ["id"] = deviceId, ["platform"] = "IOS" } });
		token = (string)session["sessionData"]["token"];
		PlayerId = (string)session["sessionData"]["playerId"];
		JsonArray realms = session["playerData"]["realms"].AsArray();
		// A new device's account has no realm until its tutorial ends with one.
		JsonObject create = new JsonObject { ["id"] = System.Guid.NewGuid().ToString("N"), ["faction"] = "HUMANS", ["slot"] = 1 };
		Realm = realms.Count > 0 ? realms[0].AsObject() : Call("POST", "/realm/create", create)["realm"].AsObject();
	}

	public JsonNode Call(string method, string path, JsonObject body = null)
	{
		HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), url + path);
		if (token != null) {
			message.Headers.Add("stoken", token);
		}
		if (body != null) {
			message.Content = new StringContent(body.ToJsonString(), Encoding.UTF8);
		}
		return JsonNode.Parse(http.Send(message).Content.ReadAsStringAsync().Result);
	}

	/// <summary>This player's guild, made with the create form's defaults; its id.</summary>
	public string CreateGuild(string name)
	{
		JsonObject guild = new JsonObject { ["name"] = name, ["icon"] = "2b", ["joinRule"] = "ALL_WELCOME", ["minLevel"] = 1, ["slogan"] = "" };
		return (string)Call("POST", "/guild/create", new JsonObject { ["guildData"] = guild })["guild"]["id"];
	}

	public JsonNode Chat(string room, string text)
	{
		return Call("POST", "/chat/messages", new JsonObject { ["room"] = room, ["since"] = 0, ["count"] = 20, ["text"] = text });
	}
}
