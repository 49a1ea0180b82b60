using System.Collections.Generic;
using System.Linq;
using GameData;
using GameServerStandIn;
using GameStart;
using UnityEngine;
using Xunit;

// The shop jobs from the start's home realm against the game-server stand-in: the shop hub's sections and their cards
// (the shipped goods the stand-in's store lists), buying with crystals and the shield refusal, a crystal pack through
// in-app purchase (billing answers unpaid unless the test completes the purchase), the inventory, the daily bonus at the
// summon gate, achievements, and the language choice.
public class StoreTests : System.IDisposable
{
	private readonly GameBoot boot = new GameBoot();
	private readonly PlayerRecord player;
	private readonly RealmViewHUDManager hud;

	public StoreTests()
	{
		TestGame.Start(boot);
		Assert.True(boot.RunToHomeRealm(90f), "boot did not reach the home realm");
		boot.Server.State.CheckSession(NetworkManager.Instance.GameServer.ActiveSession.token, ServerState.NowMs(), out player);
		hud = GameManager.Instance.GetComponentInChildren<RealmViewHUDManager>();
		// The daily bonus manager holds the HUD's transitions while the realm comes into view.
		Assert.True(EngineHost.RunUntil(() => hud.allowTransition, 5f));
	}

	public void Dispose()
	{
		boot.Dispose();
	}

	private int ClientCrystals()
	{
		return PlayerDataManager.Instance.GetAccount().GetCrystalBalance();
	}

	// The shop hub's button of a section.
	private GUIStoreTarget Section(Shop shop)
	{
		return hud.GetPanel(RealmViewHUDManager.Panels.Shop).GetComponentsInChildren<GUIStoreTarget>(true).First(target => target.shop == shop);
	}

	// The realm HUD's shop sections and the shop each shows.
	private static readonly Dictionary<RealmViewHUDManager.Panels, Shop> Sections = new Dictionary<RealmViewHUDManager.Panels, Shop> {
		{ RealmViewHUDManager.Panels.Shop_Currency, Shop.CURRENCY }, { RealmViewHUDManager.Panels.Shop_Workers, Shop.RESOURCES },
		{ RealmViewHUDManager.Panels.Shop_Army, Shop.PRODUCTIVITY }, { RealmViewHUDManager.Panels.Shop_Defense, Shop.DEFENCES },
		{ RealmViewHUDManager.Panels.Shop_Protection, Shop.SUMMON_GATES }, { RealmViewHUDManager.Panels.Shop_Decorations, Shop.SPECIAL_OFFERS },
		{ RealmViewHUDManager.Panels.Shop_Gamepacks, Shop.PACKAGES }, { RealmViewHUDManager.Panels.Shop_Halfling, Shop.HALFLING }
	};

	// The cards the section panel shows now, in order.
	private List<GUIStoreItem> Cards()
	{
		return hud.StoreController.GetComponentsInChildren<GUIStoreItem>().ToList();
	}

	// Opens the shop section and taps its card of the good.
	private GUIStoreItem Open(RealmViewHUDManager.Panels section, string id)
	{
		EngineHost.RunUntil(() => !hud.isTransitionInProgress, 2f);
		Assert.True(hud.Transition(section, RealmViewHUDManager.PanelActions.Show));
		EngineHost.Step();
		return Cards().First(card => card.ItemTemplate.Id == id);
	}

	// Taps the good's card in its section, answers the confirmation with its first button (buy) and runs until the
	// card's purchase is over.
	private void Buy(RealmViewHUDManager.Panels section, string id)
	{
		UICamera.Click(Open(section, id).gameObject);
		Confirm();
	}

	private void Confirm()
	{
		DialogManager dialogs = Singleton<DialogManager>.Instance;
		Assert.True(EngineHost.RunUntil(() => dialogs.GetComponentsInChildren<PopUpDialogBox>().Length > 0, 5f));
		dialogs.GetComponentsInChildren<PopUpDialogBox>()[0].Button1Clicked();
		EngineHost.RunUntil(() => false, 3f);
	}

	[Fact]
	public void EveryShopSectionOpensTheCardsOfTheGoodsAndBuildingsItSells()
	{
		Faction faction = PlayerDataManager.Instance.GetActiveRealm().faction;
		foreach (KeyValuePair<RealmViewHUDManager.Panels, Shop> section in Sections) {
			Assert.True(hud.Transition(section.Key, RealmViewHUDManager.PanelActions.Show));
			EngineHost.Step();

			Assert.Equal(RealmViewHUDManager.PanelState.Visible, hud.GetPanelState(section.Key));
			Assert.Equal(ResourceManager.Instance.ShopDatabase.GetItems(section.Value, faction).Select(item => item.Id), Cards().Select(card => card.ItemTemplate.Id));
			hud.Transition(section.Key, RealmViewHUDManager.PanelActions.Hide);
			EngineHost.RunUntil(() => !hud.isTransitionInProgress, 2f);
		}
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

		Buy(RealmViewHUDManager.Panels.Shop_Protection, "shield_2d");

		Assert.Equal(before - 100, player.Currency["CRYSTAL"]);
		Assert.Equal(player.Currency["CRYSTAL"], ClientCrystals());
		Assert.InRange(PlayerDataManager.Instance.GetActiveRealm().data.shieldExpiry, System.DateTime.UtcNow.AddDays(2).AddHours(-1), System.DateTime.UtcNow.AddDays(2));
		// The other shields' cards are disabled with the reason, and a tap on one buys nothing.
		GUIStoreItem week = Open(RealmViewHUDManager.Panels.Shop_Protection, "shield_7d");
		Assert.True(week.IsDisabled);
		Assert.Equal(Localization.Get("shop.shield_active"), week.disabledReasonLabel.text);
		UICamera.Click(week.gameObject);
		EngineHost.RunUntil(() => false, 1f);
		Assert.Empty(Singleton<DialogManager>.Instance.GetComponentsInChildren<PopUpDialogBox>());
		Assert.Equal(before - 100, player.Currency["CRYSTAL"]);
	}

	[Fact]
	public void CrystalPackIsRefusedUnpaidByBillingAndOnlyACompletedPurchaseIsSettledOnce()
	{
		int before = ClientCrystals();

		Buy(RealmViewHUDManager.Panels.Shop_Currency, "crystals_500");
		Assert.Equal(before, ClientCrystals());
		Assert.Equal(before, player.Currency["CRYSTAL"]);

		// The test's own call completes the store's purchase; the same order again is refused by the server.
		for (int i = 0; i < 2; i++) {
			UICamera.Click(Open(RealmViewHUDManager.Panels.Shop_Currency, "crystals_500").gameObject);
			DialogManager dialogs = Singleton<DialogManager>.Instance;
			Assert.True(EngineHost.RunUntil(() => dialogs.GetComponentsInChildren<PopUpDialogBox>().Length > 0, 5f));
			dialogs.GetComponentsInChildren<PopUpDialogBox>()[0].Button1Clicked();
			Assert.True(EngineHost.RunUntil(() => GoogleIAB.completePendingPurchaseForTest("order-1"), 5f));
			EngineHost.RunUntil(() => false, 3f);
		}
		Assert.Equal(before + 500, player.Currency["CRYSTAL"]);
		Assert.Equal(before + 500, ClientCrystals());
		Assert.Equal(1, PlayerDataManager.Instance.GetAccount().stats.GetInt("IPC"));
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
