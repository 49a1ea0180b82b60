using System.Collections.Generic;
using GameData;
using UnityEngine;

namespace GameStart
{
	/// <summary>
	/// The store's prefabs: the shop hub (MainShopPanel) and its section panel (ShopSubPanel) with the store cards, the
	/// inventory with its cards, the daily bonus prompt, the achievements panel with its card, and the summon gate.
	/// </summary>
	public static partial class GamePrefabs
	{
		/// <summary>The summon gate's building prefab (the gate template's "prefab"): tapped, it claims the daily bonus.</summary>
		public const string SUMMON_GATE_PREFAB = "SummonGate";

		// The store's realm HUD panels, in the order the scene lists them.
		private static readonly Dictionary<RealmViewHUDManager.Panels, HUDPrefabItem> storePanels = new Dictionary<RealmViewHUDManager.Panels, HUDPrefabItem>();

		/// <summary>The store's realm HUD panel prefabs by the panel each one is (Shop, ShopSubPanel, Inventory, ...).</summary>
		public static IDictionary<RealmViewHUDManager.Panels, HUDPrefabItem> StorePanels
		{
			get { return storePanels; }
		}

		static partial void StorePrefabs()
		{
			storePanels.Clear();
			storePanels[RealmViewHUDManager.Panels.Shop] = ShopPanel();
			storePanels[RealmViewHUDManager.Panels.ShopSubPanel] = ShopSubPanel();
			storePanels[RealmViewHUDManager.Panels.Inventory] = InventoryPanel();
			storePanels[RealmViewHUDManager.Panels.Achievements] = AchievementsPanel();
			SummonGate();
		}

		/// <summary>
		/// The shop hub: one button per shop section (GUIStoreTarget) in a grid, the packages button first in the
		/// packages order, the inventory button and the close button.
		/// </summary>
		private static MainShopPanel ShopPanel()
		{
			MainShopPanel shop = StorePanel<MainShopPanel>();
			GameObject buttons = Child(shop.gameObject, "Buttons");
			buttons.AddComponent<UIGrid>().sorted = true;
			foreach (Shop section in new[] { Shop.PACKAGES, Shop.CURRENCY, Shop.RESOURCES, Shop.PRODUCTIVITY, Shop.DEFENCES, Shop.SUMMON_GATES, Shop.SPECIAL_OFFERS, Shop.HALFLING }) {
				GUIStoreTarget target = StoreTarget(buttons, section);
				shop.packagesOrder.Add(target);
				if (section != Shop.PACKAGES) {
					shop.normalOrder.Add(target);
				}
			}
			StoreButton(shop.gameObject, "InventoryButton", shop, "ShowInventory");
			StoreButton(shop.gameObject, "CloseButton", shop, "Hide");
			return Wire(shop, 1);
		}

		// A shop section's button: tapped (OnClick), it loads its section into the store controller and swaps to it.
		private static GUIStoreTarget StoreTarget(GameObject parent, Shop section)
		{
			GameObject button = Child(parent, section.ToString());
			button.AddComponent<BoxCollider>();
			button.AddComponent<ELNERO_UIButton>();
			GUIStoreTarget target = button.AddComponent<GUIStoreTarget>();
			target.shop = section;
			target.subPanel = true;
			target.iconSprites.Add(Child(button, "Icon").AddComponent<UISprite>());
			target.newItemIcon = Child(button, "NewItemIcon");
			target.saleBannerGo = Child(button, "SaleBanner");
			return target;
		}

		/// <summary>
		/// The shop section panel (ShopSubPanel): the store controller with its three card grids in a scroll view, the
		/// card prototypes, the section title, the back button to the hub and the close button.
		/// </summary>
		private static HUDShopPrefabItem ShopSubPanel()
		{
			HUDShopPrefabItem panel = StorePanel<HUDShopPrefabItem>();
			GUIStoreController store = Child(panel.gameObject, "StoreController").AddComponent<GUIStoreController>();
			store.cacheSize = 4;
			store.itemPrototype = StoreCard("StoreItemCard");
			store.currencyItemPrototype = StoreCard("StoreCurrencyCard");
			store.halflingItemPrototype = StoreCard("StoreHalflingCard");
			store.itemGrid = ScrollGrid(store.gameObject, "Items", out store.scrollView);
			store.currencyItemGrid = Child(store.scrollView.gameObject, "CurrencyItems").AddComponent<UIGrid>();
			store.halflingItemGrid = Child(store.scrollView.gameObject, "HalflingItems").AddComponent<UIGrid>();
			store.shopTitle = Child(store.gameObject, "Title").AddComponent<ELNERO_UILabel>();
			RealmViewDirectPanelSwitch back = Child(store.gameObject, "Back").AddComponent<RealmViewDirectPanelSwitch>();
			back.fromPanel = RealmViewHUDManager.Panels.ShopSubPanel;
			back.toPanel = RealmViewHUDManager.Panels.Shop;
			store.backButton = StoreButton(back.gameObject, "BackButton", back, "Transition");
			StoreButton(panel.gameObject, "CloseButton", panel, "Hide");
			return panel;
		}

		/// <summary>
		/// A store card: the card (tapped, it buys its item) with its name, description, cost and build labels, the
		/// item's sprite view, the building sprite, the cost icons per currency, the disabled layer with its reason, and
		/// the style swapper that shows it enabled or disabled.
		/// </summary>
		private static GUIStoreItem StoreCard(string name)
		{
			GameObject prefab = Asset(name);
			prefab.AddComponent<BoxCollider>();
			GUIStoreItem card = prefab.AddComponent<GUIStoreItem>();
			card.itemView = Child(prefab, "ItemView");
			card.itemView.AddComponent<UISprite>();
			card.background = Child(prefab, "Background").AddComponent<UISprite>();
			card.background.gameObject.AddComponent<ELNERO_UIButton>();
			card.disabledReasonLabel = Child(Child(prefab, "DisabledLayer"), "DisabledReason").AddComponent<ELNERO_UILabel>();
			foreach (ResourceCurrency currency in new[] { ResourceCurrency.CRYSTAL, ResourceCurrency.GOLD, ResourceCurrency.IRONITE }) {
				GUIStoreItem.CostSpriteInfo cost = new GUIStoreItem.CostSpriteInfo();
				cost.currency = currency;
				cost.sprite = Child(prefab, currency + "Icon").AddComponent<UISprite>();
				card.costSprites.Add(cost);
			}
			StyleSwapper(prefab, card.background.gameObject);
			return Wire(card, 1);
		}

		/// <summary>
		/// The inventory panel: its cards in a grid under a scroll view, the card prototype, the back button to the shop
		/// hub and the close button.
		/// </summary>
		private static InventoryDialog InventoryPanel()
		{
			InventoryDialog inventory = StorePanel<InventoryDialog>();
			inventory.itemGrid = ScrollGrid(inventory.gameObject, "Items", out inventory.scrollView);
			inventory.inventoryItemPrototype = InventoryCard();
			RealmViewDirectPanelSwitch back = Child(inventory.gameObject, "Back").AddComponent<RealmViewDirectPanelSwitch>();
			back.fromPanel = RealmViewHUDManager.Panels.Inventory;
			back.toPanel = RealmViewHUDManager.Panels.Shop;
			StoreButton(back.gameObject, "BackButton", back, "Transition");
			StoreButton(inventory.gameObject, "CloseButton", inventory, "Hide");
			return inventory;
		}

		// An inventory card: tapped, it places its building (Clicked); its labels, badges and style swapper.
		private static GUIInventoryItem InventoryCard()
		{
			GameObject prefab = Asset("InventoryItemCard");
			prefab.AddComponent<BoxCollider>();
			GUIInventoryItem card = prefab.AddComponent<GUIInventoryItem>();
			prefab.AddComponent<ELNERO_UIButton>().onClick.Add(new EventDelegate(card, "Clicked"));
			card.disabledLayer = Child(prefab, "DisabledLayer");
			card.disabledReasonLabel = Child(card.disabledLayer, "DisabledReason").AddComponent<ELNERO_UILabel>();
			StyleSwapper(prefab, card.disabledLayer);
			return Wire(card, 1);
		}

		/// <summary>
		/// The achievements panel: the completion label, the cards in a grid under a scroll view and the card prototype
		/// (its claim button runs ClaimReward; a star tweener per level), and the close button.
		/// </summary>
		private static AchievementHUD AchievementsPanel()
		{
			AchievementHUD hud = StorePanel<AchievementHUD>();
			hud.itemGrid = ScrollGrid(hud.gameObject, "Cards", out hud.scrollView);
			GameObject prefab = Asset("AchievementCard");
			GUIAchievement card = prefab.AddComponent<GUIAchievement>();
			card.claimButton = StoreButton(prefab, "ClaimButton", card, "ClaimReward");
			Wire(card, 1);
			card.starTweeners = new UITweener[] { card.star1.gameObject.AddComponent<TweenScale>(), card.star2.gameObject.AddComponent<TweenScale>(), card.star3.gameObject.AddComponent<TweenScale>() };
			hud.achievementPrototype = card;
			StoreButton(hud.gameObject, "CloseButton", hud, "Hide");
			return Wire(hud, 1);
		}

		/// <summary>
		/// The summon gate building: a building that claims the daily bonus when tapped (SummonGateController with its
		/// click effect and shield art), and the pooled bar it shows the bonus days on.
		/// </summary>
		private static void SummonGate()
		{
			GameObject gate = Entity<Building>(Asset(SUMMON_GATE_PREFAB), Asset(CLIPS).GetComponent<tk2dSpriteAnimation>());
			gate.AddComponent<BuildingController>();
			SummonGateController controller = Wire(gate.AddComponent<SummonGateController>(), 1);
			controller.DailyBonusClickEffect.SetActive(false);
			controller.shieldBroken.SetActive(false);

			GameObject bar = Asset("SummonGateBonusBar");
			bar.AddComponent<HUDSummonGateBonusPopup>();
			HUDBuildBar buildBar = bar.AddComponent<HUDBuildBar>();
			GameObject fill = Child(bar, "Fill");
			fill.AddComponent<MeshRenderer>();
			fill.AddComponent<tk2dClippedSprite>();
			buildBar.BuildBar = fill.AddComponent<ELNERO_Sprite>();
			buildBar.TimeLabel = Child(bar, "Days").AddComponent<ELNERO_UILabel>();
			bar.AddComponent<PooledObjectSource>();
		}

		// A realm HUD panel of the store, inactive until shown and switched off again when hidden.
		private static T StorePanel<T>() where T : HUDPrefabItem
		{
			GameObject prefab = Asset(typeof(T).Name);
			prefab.SetActive(false);
			T panel = prefab.AddComponent<T>();
			panel.activateOnShow = true;
			panel.deactivateOnHide = true;
			return panel;
		}

		// A grid of cards under a clipped scroll view (the panel the grid's cards scroll in).
		private static UIGrid ScrollGrid(GameObject parent, string name, out UIScrollView scrollView)
		{
			GameObject view = Child(parent, "ScrollView");
			view.AddComponent<UIPanel>();
			scrollView = view.AddComponent<UIScrollView>();
			return Child(view, name).AddComponent<UIGrid>();
		}

		// A tappable button: its collider, and the button whose onClick runs the handler the prefab wires it to.
		private static ELNERO_UIButton StoreButton(GameObject parent, string name, MonoBehaviour target, string handler)
		{
			GameObject button = Child(parent, name);
			button.AddComponent<BoxCollider>();
			ELNERO_UIButton uiButton = button.AddComponent<ELNERO_UIButton>();
			uiButton.onClick.Add(new EventDelegate(target, handler));
			return uiButton;
		}

		// The card's looks when it can and can't be used: its target widget white, or greyed.
		private static void StyleSwapper(GameObject card, GameObject target)
		{
			WidgetGroupStyleSwapper swapper = card.AddComponent<WidgetGroupStyleSwapper>();
			foreach (string style in new[] { "Enabled", "Disabled" }) {
				WidgetGroupStyleSwapper.WidgetStyle look = new WidgetGroupStyleSwapper.WidgetStyle();
				look.target = target;
				look.useCustomColor = true;
				look.customColor = style == "Enabled" ? Color.white : Color.grey;
				WidgetGroupStyleSwapper.WidgetStyleGroup group = new WidgetGroupStyleSwapper.WidgetStyleGroup();
				group.name = style;
				group.styles = new List<WidgetGroupStyleSwapper.WidgetStyle> { look };
				swapper.widgetStyleGroups.Add(group);
			}
		}
	}
}
