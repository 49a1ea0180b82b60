using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using GameData;
using GameServerStandIn;
using GameStart;
using UnityEngine;
using Xunit;

// The shop and account jobs through the game's own classes after a boot against the game-server stand-in: buying a
// store good with crystals (VirtualGoodTemplate, as a shop card's click starts it), a crystal pack through in-app
// purchase (IAPManager; billing answers unpaid unless the test completes the purchase), the daily bonus claim
// (DailyBonusManager) and the language choice (LanguageManager).
public class StoreTests : System.IDisposable
{
	private readonly GameBoot boot = new GameBoot();
	private readonly PlayerRecord player;
	private DialogManager dialogs;

	public StoreTests()
	{
		TestGame.Start(boot);
		Assert.True(EngineHost.RunUntil(() => Singleton<BaseBuildingManager>.Exists()
			&& Object.FindObjectsOfType<LoadStep>().Any(step => step.StepName() == "IAPSetupStep" && step.Status == StepStatus.COMPLETE), 90f));
		boot.Server.State.CheckSession(NetworkManager.Instance.GameServer.ActiveSession.token, ServerState.NowMs(), out player);
		BuildSceneDialogs();
		LoadSecondaryData();
	}

	public void Dispose()
	{
		boot.Dispose();
	}

	// The realm scene's dialog manager with its dialog prefab, as the scene holds it.
	private void BuildSceneDialogs()
	{
		GameObject root = new GameObject("DialogManager");
		root.SetActive(false);
		dialogs = root.AddComponent<DialogManager>();
		GameObject plane = new GameObject("BackPlane");
		plane.transform.parent = root.transform;
		dialogs.backPlane = plane.AddComponent<UISprite>();
		plane.AddComponent<BoxCollider>();
		GameObject prefab = new GameObject("PopUpDialog");
		prefab.transform.parent = root.transform;
		prefab.SetActive(false);
		dialogs.dialogPrefab = prefab.AddComponent<PopUpDialogBox>();
		dialogs.dialogPrefab.activateOnShow = true;
		dialogs.dialogPrefab.deactivateOnHide = true;
		dialogs.dialogPrefab.titleLabel = new GameObject("Title").AddComponent<ELNERO_UILabel>();
		dialogs.dialogPrefab.titleLabel.transform.parent = prefab.transform;
		root.SetActive(true);
	}

	// What /player/secdata carries for the store and the daily bonus, handed to the game the way its secondary-data step
	// and IAP setup step take them (the stand-in's secdata reply does not carry them yet).
	private void LoadSecondaryData()
	{
		ResourceManager.Instance.LoadStoreDefinition(new StoreDefinition(Dict(boot.Server.State.RunningStore(ServerState.NowMs()))));
		DailyBonusManager.Instance.UpdateBonusClaimData(new BonusClaimData(Dict(boot.Server.State.DailyBonus(player, ServerState.NowMs()))));
		IAPManager.Instance.Init();
		Assert.True(EngineHost.RunUntil(IAPManager.Instance.IsPurchaseProductsLoaded, 5f));
	}

	private static Dictionary<string, object> Dict(JsonObject json)
	{
		return MiniJSON.Json.Deserialize(json.ToJsonString()) as Dictionary<string, object>;
	}

	private static VirtualGoodTemplate Good(string id)
	{
		return (VirtualGoodTemplate)ResourceManager.Instance.ShopDatabase.GetItems().First(item => item.Id == id);
	}

	private int ClientCrystals()
	{
		return PlayerDataManager.Instance.GetAccount().GetCrystalBalance();
	}

	/// <summary>
	/// A shop card's buy: InitiatePurchase on the realm's building manager, the confirmation answered with its first
	/// button, and whatever the store gives in the frames after (completeStore may finish a billing purchase).
	/// </summary>
	private bool Buy(VirtualGoodTemplate good, System.Func<bool> completeStore = null)
	{
		bool? result = null;
		BaseBuildingManager owner = Singleton<BaseBuildingManager>.Instance;
		owner.StartCoroutine(BuyRoutine(owner, good, value => result = value));
		Assert.True(EngineHost.RunUntil(() => dialogs.GetComponentsInChildren<PopUpDialogBox>().Length > 0, 5f));
		dialogs.GetComponentsInChildren<PopUpDialogBox>()[0].Button1Clicked();
		bool completed = completeStore == null;
		Assert.True(EngineHost.RunUntil(() => (completed = completed || completeStore()) && result != null, 10f));
		return result.Value;
	}

	private static IEnumerator BuyRoutine(MonoBehaviour owner, VirtualGoodTemplate good, System.Action<bool> done)
	{
		Coroutine<bool> purchase = owner.StartCoroutine<bool>(good.InitiatePurchase());
		yield return purchase.coroutine;
		done(purchase.Value);
	}

	[Fact]
	public void ShieldBoughtWithCrystalsIsChargedByTheServerAndCanNotBeBoughtAgainWhileItLasts()
	{
		VirtualGoodTemplate shield = Good("shield_1d");
		int before = player.Currency["CRYSTAL"];

		Assert.True(Buy(shield));

		Assert.Equal(before - 100, player.Currency["CRYSTAL"]);
		Assert.Equal(player.Currency["CRYSTAL"], ClientCrystals());
		Assert.InRange(PlayerDataManager.Instance.GetActiveRealm().data.shieldExpiry, System.DateTime.UtcNow.AddHours(23), System.DateTime.UtcNow.AddDays(1));
		Assert.False(shield.ShouldEnable());
	}

	[Fact]
	public void CrystalPackPurchaseIsRefusedUnpaidAndGrantsNothing()
	{
		int before = ClientCrystals();

		Assert.False(Buy(Good("crystals_500")));

		Assert.Equal(before, ClientCrystals());
		Assert.Equal(before, player.Currency["CRYSTAL"]);
	}

	[Fact]
	public void CompletedCrystalPackPurchaseIsSettledOnceByTheServer()
	{
		VirtualGoodTemplate pack = Good("crystals_500");
		int before = ClientCrystals();

		Assert.True(Buy(pack, () => GoogleIAB.completePendingPurchaseForTest("order-1")));
		// The same store order again: the server's validation refuses it, so nothing more is granted.
		Assert.False(Buy(pack, () => GoogleIAB.completePendingPurchaseForTest("order-1")));

		Assert.Equal(before + 500, player.Currency["CRYSTAL"]);
		Assert.Equal(before + 500, ClientCrystals());
		Assert.Equal(1, PlayerDataManager.Instance.GetAccount().stats.GetInt("IPC"));
	}

	[Fact]
	public void DailyBonusIsClaimedOnceAPeriod()
	{
		int before = player.Currency["CRYSTAL"];
		Assert.False(DailyBonusManager.Instance.HasClaimed());

		DailyBonusManager.Instance.ClaimDailyBonus();
		Assert.True(EngineHost.RunUntil(DailyBonusManager.Instance.HasClaimed, 5f));
		using (BonusClaimRequest again = new BonusClaimRequest()) {
			again.SendToServer();
			Assert.True(EngineHost.RunUntil(() => again.IsComplete, 5f));
			Assert.Equal(GameServer.Errors.ALREADY_CLAIMED_BONUS, again.error.errorCode);
		}

		Assert.Equal(before + 1, player.Currency["CRYSTAL"]);
		Assert.InRange(DailyBonusManager.Instance.GetNextClaimTimeTicks(), System.DateTime.UtcNow.AddHours(23).Ticks, System.DateTime.UtcNow.AddDays(1).Ticks);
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
