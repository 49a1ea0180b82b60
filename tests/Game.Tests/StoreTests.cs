using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using GameData;
using GameServerStandIn;
using GameStart;
using UnityEngine;
using Xunit;
using static TestGame;

// The store jobs from the start's home realm against the game-server stand-in: the shop hub's sections and their cards
// (the shipped goods the stand-in's store lists), buying with crystals and the shield refusal, a crystal pack through
// in-app purchase (billing answers unpaid, and the system's alert says so and its Contact Us opens the support mail,
// unless the test completes the purchase), the worker package placed from the Workers section after a relaunch, a
// building good through the inventory, the daily bonus at the summon gate, achievements, and the language choice.
public class StoreTests : System.IDisposable
{
	private readonly GameBoot boot = new GameBoot();
	private readonly PlayerRecord player;

	public StoreTests()
	{
		TestGame.Start(boot);
		Assert.True(boot.RunToHomeRealm(90f), "boot did not reach the home realm");
		boot.Server.State.CheckSession(NetworkManager.Instance.GameServer.ActiveSession.token, ServerState.NowMs(), out player);
		ClosePrompt();
	}

	// The daily bonus prompt comes up first at each launch; the player closes it.
	private static void ClosePrompt()
	{
		Assert.True(EngineHost.RunUntil(() => Hud.GetPanelState(RealmViewHUDManager.Panels.DailyBonusPrompt) == RealmViewHUDManager.PanelState.Visible, 10f));
		Tap(Hud.GetPanel(RealmViewHUDManager.Panels.DailyBonusPrompt).transform.Find("CloseButton"));
	}

	public void Dispose()
	{
		boot.Dispose();
	}

	private static RealmViewHUDManager Hud
	{
		get { return GameManager.Instance.GetComponentInChildren<RealmViewHUDManager>(); }
	}

	private static int ClientCrystals()
	{
		return PlayerDataManager.Instance.GetAccount().GetCrystalBalance();
	}

	// The cards the section panel shows now, in order.
	private static List<GUIStoreItem> Cards()
	{
		return Hud.StoreController.GetComponentsInChildren<GUIStoreItem>().ToList();
	}

	// The shop opened from the button bar, and its section of the shop's goods by that section's button.
	private static void Section(Shop shop)
	{
		Tap(Player.Open<HUDPrefabItem>(RealmViewHUDManager.Panels.Shop).GetComponentsInChildren<GUIStoreTarget>().First(target => target.shop == shop));
	}

	// Opens the shop section and taps the good's card; the buy button of the purchase's confirmation (the price: in cash,
	// the store's price; otherwise the amount of crystals, gold...).
	private static Component BuyButton(Shop shop, string id)
	{
		Section(shop);
		GUIStoreItem card = Cards().First(c => c.ItemTemplate.Id == id);
		Tap(card);
		PopUpDialogBox dialog = Dialog();
		return card.ItemTemplate.BuildCosts[0].resource == ResourceCurrency.CASH ? dialog.buttonGroup1.transform : dialog.buttonGroup3.transform;
	}

	// A purchase from the shop section by its buy button, run until it is over.
	private static void Buy(Shop shop, string id)
	{
		Tap(BuyButton(shop, id));
		EngineHost.RunUntil(() => false, 3f);
	}

	// The dialog the dialog manager shows.
	private static PopUpDialogBox Dialog()
	{
		PopUpDialogBox dialog = null;
		Assert.True(EngineHost.RunUntil(() => (dialog = DialogManager.Instance.GetComponentsInChildren<PopUpDialogBox>().FirstOrDefault()) != null, 5f));
		return dialog;
	}

	// A tap on a card that starts a building's placement, then on the placement's yes.
	private static void Place(Component card)
	{
		Tap(card);
		HUDYesNoPopup yes = Object.FindObjectsOfType<HUDYesNoPopup>().First(popup => popup.Type == HUDYesNoPopup.HUDYesNoPopupType.Yes && popup.IsShowing);
		Tap(Camera.main, yes.transform.position);
	}

	// The game's own restart (as when the player comes back after a while): a new launch against the same server.
	private void Relaunch()
	{
		SceneManager.Instance.RestartGame();
		Assert.True(EngineHost.RunUntil(() => !GameManager.Exists(), 5f));
		Assert.True(boot.RunToHomeRealm(90f), "the relaunch did not reach the home realm");
		ClosePrompt();
	}

	[Fact]
	public void EveryShopSectionOfTheShopHubOpensTheCardsOfTheGoodsAndBuildingsItSells()
	{
		Faction faction = PlayerDataManager.Instance.GetActiveRealm().faction;
		HUDPrefabItem shop = Player.Open<HUDPrefabItem>(RealmViewHUDManager.Panels.Shop);
		foreach (GUIStoreTarget section in shop.GetComponentsInChildren<GUIStoreTarget>()) {
			Tap(section);

			Assert.Equal(RealmViewHUDManager.PanelState.Visible, Hud.GetPanelState(RealmViewHUDManager.Panels.ShopSubPanel));
			Assert.Equal(ResourceManager.Instance.ShopDatabase.GetItems(section.shop, faction).Select(item => item.Id), Cards().Select(card => card.ItemTemplate.Id));
			// Back to the hub.
			Tap(Hud.StoreController.backButton);
			Assert.True(shop.gameObject.activeSelf);
		}
		Assert.Equal(8, shop.GetComponentsInChildren<GUIStoreTarget>().Length);
		// The shipped goods are what the stand-in's store sells, each in its section.
		Assert.Equal(new[] { "crystals_500", "crystals_1200", "gold_fill_50" }, ResourceManager.Instance.ShopDatabase.GetItems(Shop.CURRENCY).Select(item => item.Id));
		Assert.Equal(new[] { "shield_2d", "shield_7d", "shield_1d_gold" }, ResourceManager.Instance.ShopDatabase.GetItems(Shop.SUMMON_GATES).Select(item => item.Id));
		Assert.Contains(ResourceManager.Instance.ShopDatabase.GetItems(Shop.PACKAGES), item => item.Id == "worker_pack");
		Assert.Contains(ResourceManager.Instance.ShopDatabase.GetItems(Shop.SPECIAL_OFFERS), item => item.Id == "banner_pack");
	}

	[Fact]
	public void ShieldBoughtWithCrystalsIsChargedByTheServerAndAnotherIsRefusedWhileItRuns()
	{
		int before = player.Currency["CRYSTAL"];

		Buy(Shop.SUMMON_GATES, "shield_2d");

		Assert.Equal(before - 100, player.Currency["CRYSTAL"]);
		Assert.Equal(player.Currency["CRYSTAL"], ClientCrystals());
		Assert.InRange(PlayerDataManager.Instance.GetActiveRealm().data.shieldExpiry, System.DateTime.UtcNow.AddDays(2).AddHours(-1), System.DateTime.UtcNow.AddDays(2));
		// The other shields' cards are disabled with the reason, and a tap on one buys nothing.
		Section(Shop.SUMMON_GATES);
		GUIStoreItem week = Cards().First(card => card.ItemTemplate.Id == "shield_7d");
		Assert.True(week.IsDisabled);
		Assert.Equal("Your realm's shield is already up.", week.disabledReasonLabel.text);
		Tap(week);
		EngineHost.RunUntil(() => false, 1f);
		Assert.Empty(DialogManager.Instance.GetComponentsInChildren<PopUpDialogBox>());
		Assert.Equal(before - 100, player.Currency["CRYSTAL"]);
	}

	[Fact]
	public void CrystalPackIsRefusedUnpaidByBillingAndOnlyACompletedPurchaseIsSettledOnce()
	{
		int before = ClientCrystals();
		// The card and the confirmation's buy button show the store's price of the pack.
		Section(Shop.CURRENCY);
		GUIStoreItem pack = Cards().First(card => card.ItemTemplate.Id == "crystals_500");
		Assert.Equal("$ 4.99", pack.buildCost.text);
		Tap(pack);
		Assert.Equal("$ 4.99", Dialog().buttonGroup1Button1Label.text);
		Tap(Dialog().cancelButton);

		// Refused, the purchase's failure comes up as the system's alert; the player presses its button, Contact Us (the
		// stand-in answers an alert with its first button), and the support mail opens with the purchase in it.
		int alerts = Prime31.EtceteraAndroid.alerts.Count;
		List<string> opened = new List<string>();
		Application.LogCallback log = (text, stack, type) => opened.Add(text);
		Application.logMessageReceived += log;
		Buy(Shop.CURRENCY, "crystals_500");
		Application.logMessageReceived -= log;
		Prime31.EtceteraAndroid.Alert alert = Assert.Single(Prime31.EtceteraAndroid.alerts.Skip(alerts));
		Assert.Equal("Purchase failed", alert.title);
		Assert.Equal("Your purchase could not be completed. You were not charged.", alert.message);
		string mail = System.Uri.UnescapeDataString(Assert.Single(opened, text => text.StartsWith("Application.OpenURL: mailto:")));
		Assert.StartsWith("Application.OpenURL: mailto:support@studio.example?subject=", mail);
		Assert.Contains("Purchase Error - Player: " + PlayerDataManager.Instance.GetAccount().name + "&body=", mail);
		// The body's player dump holds the refused purchase in its details.
		int dump = mail.IndexOf("Do Not Delete This<br/>") + "Do Not Delete This<br/>".Length;
		JsonNode purchase = JsonNode.Parse(mail.Substring(dump, mail.IndexOf("<br/>", dump) - dump))["details"]["purchase"];
		Assert.Equal("crystals_500", (string)purchase["item"]["productId"]);
		Assert.Equal("Failure", (string)purchase["status"]);
		Assert.Equal(before, ClientCrystals());
		Assert.Equal(before, player.Currency["CRYSTAL"]);

		// The test's own call completes the store's purchase; the same order again is refused by the server.
		for (int i = 0; i < 2; i++) {
			Tap(BuyButton(Shop.CURRENCY, "crystals_500"), 0);
			Assert.True(EngineHost.RunUntil(() => GoogleIAB.completePendingPurchaseForTest("order-1"), 5f));
			EngineHost.RunUntil(() => false, 3f);
		}
		Assert.Equal(before + 500, player.Currency["CRYSTAL"]);
		Assert.Equal(before + 500, ClientCrystals());
		Assert.Equal(1, PlayerDataManager.Instance.GetAccount().stats.GetInt("IPC"));
	}

	[Fact]
	public void WorkerPackageBoughtWithCrystalsWaitsInTheWorkersSectionAcrossARelaunchAndItsPlacedWorkshopEndsTheDelivery()
	{
		int before = player.Currency["CRYSTAL"];
		Buy(Shop.PACKAGES, "worker_pack");
		Assert.Equal(before - 250, player.Currency["CRYSTAL"]);
		// The server's pending fulfillment leaves the workshop to place, as the game says.
		Assert.Single(PlayerDataManager.Instance.GetAccount().PendingFulfillments);
		Tap(Dialog().buttonGroup1.transform);

		// The server keeps the delivery: after a relaunch the workshop still waits in the Workers section, its last card,
		// beyond the list's window.
		Relaunch();
		Section(Shop.RESOURCES);
		GUIStoreItem workshop = Cards().First(card => card.ItemTemplate is VirtualGoodTemplate.VirtualGoodFulfillmentItem);
		Assert.Equal("human_workshop", workshop.ItemTemplate.Id);
		DragIntoWindow(workshop);
		Place(workshop);

		Assert.True(EngineHost.RunUntil(() => BaseBuildingManager.Instance.constructor.TotalWorkers == 1, 5f));
		Assert.Single(PlayerDataManager.Instance.GetActiveRealm().BuildingManager.FindAllBuildingsByTemplateID("human_workshop"));
		Assert.Equal(before - 250, player.Currency["CRYSTAL"]);
		// The realm's upload tells the server the workshop is placed: the delivery is done, on the server and in the account.
		Assert.True(EngineHost.RunUntil(() => boot.Server.State.Fulfillments(player).Count == 0 && PlayerDataManager.Instance.GetAccount().PendingFulfillments.Count == 0, 10f));
	}

	[Fact]
	public void BuildingGiftClaimedInTheInboxIsPlacedFromTheInventoryAndABuildingGoodUpgradesItOnBothSides()
	{
		string realmId = PlayerDataManager.Instance.GetActiveRealm().id;
		JsonArray banner = new JsonArray { new JsonObject { ["type"] = "BUILDING", ["tId"] = "human_banner", ["lvl"] = 1, ["qty"] = 1 } };
		boot.Server.State.AddRealmReward(player.Id, realmId, "GIFT", banner, ServerState.NowMs());

		// The inbox fetches the gift that came and lists it when shown again; its collect button claims it, and the claim's
		// answer brings the realm's inventory, which the shop's inventory button opens.
		InboxDialog inbox = Player.Open<InboxDialog>(RealmViewHUDManager.Panels.Inbox);
		Assert.True(EngineHost.RunUntil(() => PlayerDataManager.Instance.GetRealmRewards(realmId).Count == 1, 5f));
		Tap(inbox.transform.Find("Close"));
		Player.Open<HUDPrefabItem>(RealmViewHUDManager.Panels.Inbox);
		Tap(inbox.rewardsTabButton);
		GUIGiftRewardCard gift = null;
		Assert.True(EngineHost.RunUntil(() => (gift = inbox.rewardsCardGrid.GetComponentInChildren<GUIGiftRewardCard>()) != null, 5f));
		Tap(gift.collectButton);
		Assert.True(EngineHost.RunUntil(() => PlayerDataManager.Instance.GetActiveRealm().InventoryManager.ItemCount == 1, 5f));
		Tap(inbox.transform.Find("Close"));
		HUDPrefabItem shop = Player.Open<HUDPrefabItem>(RealmViewHUDManager.Panels.Shop);
		Tap(shop.transform.Find("InventoryButton"));
		EngineHost.Step();
		GUIInventoryItem card = Hud.GetPanel(RealmViewHUDManager.Panels.Inventory).GetComponentsInChildren<GUIInventoryItem>().Single();
		Assert.Equal("1", card.quantityLabel.text);
		Assert.False(shop.gameObject.activeSelf);

		// Tapped, the card starts the banner's placement; the placement's yes uses the item and sets the banner down.
		Place(card);

		Assert.True(EngineHost.RunUntil(() => boot.Server.State.RealmInventory(realmId).Count == 0
			&& PlayerDataManager.Instance.GetActiveRealm().BuildingManager.FindAllBuildingsByTemplateID("human_banner").Count == 1, 10f));
		Assert.Equal(0, PlayerDataManager.Instance.GetActiveRealm().InventoryManager.ItemCount);
		Assert.True(EngineHost.RunUntil(() => StoredBanners(realmId).Count() == 1, 10f));

		// The banners good raises the realm's banners to its level, in the game and in the server's realm.
		int before = player.Currency["CRYSTAL"];
		Buy(Shop.SPECIAL_OFFERS, "banner_pack");

		Assert.Equal(before - 50, player.Currency["CRYSTAL"]);
		Assert.Equal(2, PlayerDataManager.Instance.GetActiveRealm().BuildingManager.FindAllBuildingsByTemplateID("human_banner").Single().level);
		Assert.Equal(2, (int)StoredBanners(realmId).Single()["lvl"]);
		Assert.Empty(boot.Server.State.RealmInventory(realmId));
	}

	// The banners of the realm the server keeps.
	private IEnumerable<JsonNode> StoredBanners(string realmId)
	{
		return boot.Server.State.GetRealm(realmId)["buildings"].AsArray().Where(b => (string)b["tId"] == "human_banner");
	}

	[Fact]
	public void DailyBonusPromptOpensAtTheStartAndATapOnTheSummonGateClaimsItOnceForTheServersCrystals()
	{
		// The prompt came up at the start (the constructor closed it).
		Building gate = TileMap.Instance.ParentBuildings.GetComponentsInChildren<Building>().First(b => b.Data.template.HasTag("summon_gate"));
		int before = player.Currency["CRYSTAL"];

		Tap(Camera.main, gate.transform.position);
		Assert.True(EngineHost.RunUntil(() => DailyBonusManager.Instance.HasClaimed() && DailyBonusManager.Instance.ClaimInProgress(), 5f));

		Assert.Equal(before + 1, player.Currency["CRYSTAL"]);
		Assert.Equal(player.Currency["CRYSTAL"], ClientCrystals());
		Assert.True(gate.GetComponent<SummonGateController>().DailyBonusClickEffect.activeSelf);
		// The gate's next tap selects it; the server refuses a second claim in the period.
		Tap(Camera.main, gate.transform.position);
		Assert.True(gate.IsSelected);
		using (BonusClaimRequest again = new BonusClaimRequest()) {
			again.SendToServer();
			Assert.True(EngineHost.RunUntil(() => again.IsComplete, 5f));
			Assert.Equal(GameServer.Errors.ALREADY_CLAIMED_BONUS, again.error.errorCode);
		}
		Assert.Equal(before + 1, player.Currency["CRYSTAL"]);
	}

	[Fact]
	public void AchievementEarnedByTheCountedStatsIsClaimedOnceFromItsCardForItsCrystals()
	{
		// The session count the game keeps reaches the server with each launch's stats upload; by the third launch the
		// count the launch reads from the server earns the achievement.
		for (int session = 1; session <= 2; session++) {
			Assert.True(EngineHost.RunUntil(() => (int?)player.Stats["SCT"] == session, 30f));
			Relaunch();
		}
		int before = player.Currency["CRYSTAL"];
		HUDPrefabItem panel = Player.Open<HUDPrefabItem>(RealmViewHUDManager.Panels.Achievements);
		GUIAchievement card = null;
		// Shown, the panel sends the earned level to the server; its card offers the claim.
		Assert.True(EngineHost.RunUntil(() => player.Achievements.Count > 0
			&& (card = panel.GetComponentsInChildren<GUIAchievement>().FirstOrDefault(c => c.template != null && c.template.id == "sessions")) != null, 5f));
		Assert.True(card.claimButton.isEnabled);

		Tap(card.claimButton);
		Assert.True(EngineHost.RunUntil(() => PlayerDataManager.Instance.GetAccount().ClaimedAchievement(card.template, 1), 5f));

		Assert.Equal(before + 5, player.Currency["CRYSTAL"]);
		Assert.Equal(before + 5, ClientCrystals());
		Assert.True(card.star1.gameObject.activeSelf);
		// The card moves on to level 2, not yet earned; the server refuses level 1 again.
		Assert.False(card.claimButton.isEnabled);
		using (ClaimAchievementAwardRequest again = new ClaimAchievementAwardRequest("sessions", 1, 5)) {
			again.SendToServer();
			Assert.True(EngineHost.RunUntil(() => again.IsComplete, 5f));
			Assert.Null(again.response);
		}
		Assert.Equal(before + 5, player.Currency["CRYSTAL"]);
	}

	[Fact]
	public void LanguageChoiceIsKeptOnTheDeviceAndInTheAccountAndOnlyShippedLanguagesAreTaken()
	{
		LanguageManager.Instance.SwitchLanguage("en");
		Assert.True(EngineHost.RunUntil(() => boot.Server.State.Language(player) == "en", 5f));

		Assert.Throws<System.ArgumentException>(() => LanguageManager.Instance.SwitchLanguage("fr"));
		Assert.Equal("en", LanguageManager.Instance.GetCurrentLanguage());
		Assert.Equal("en", PlayerPrefs.GetString("cws_defaultLanguage"));
	}
}
