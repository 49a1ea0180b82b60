using System.Collections.Generic;
using GameData;
using UnityEngine;

namespace GameStart
{
	/// <summary>
	/// The store's prefabs: the shop hub (MainShopPanel) and its section panel (ShopSubPanel) with the store cards, the
	/// inventory with its card, the daily bonus prompt, the achievements panel with its card, and the summon gate.
	/// </summary>
	public static partial class GamePrefabs
	{
		/// <summary>The summon gate's building prefab (the gate template's "prefab"): tapped, it claims the daily bonus.</summary>
		public const string SUMMON_GATE_PREFAB = "SummonGate";

		static partial void StorePrefabs()
		{
			GameObject gate = BuildingPrefab(Asset(SUMMON_GATE_PREFAB), Asset(CLIPS).GetComponent<tk2dSpriteAnimation>());
			SummonGateController controller = Wire(gate.AddComponent<SummonGateController>(), 1);
			controller.DailyBonusClickEffect.SetActive(false);
			controller.shieldBroken.SetActive(false);
			// A claimed bonus's crystal clump (a bundled prefab) is collected by a tap on its collider.
			Asset("DailyBonusCrystal").AddComponent<SphereCollider>();
		}

		/// <summary>
		/// The shop hub: one button per shop section (GUIStoreTarget) in a grid, the packages button first in the
		/// packages order, the inventory button and the close button.
		/// </summary>
		internal static void ShopPanel(MainShopPanel shop)
		{
			// The sections in two rows of four across the middle of the screen, under the corner buttons.
			GameObject buttons = Child(shop.gameObject, "Buttons");
			UIGrid grid = buttons.AddComponent<UIGrid>();
			grid.sorted = true;
			grid.maxPerLine = 4;
			buttons.transform.localPosition = new Vector3(-300f, 100f, 0f);
			foreach (Shop section in new[] { Shop.PACKAGES, Shop.CURRENCY, Shop.RESOURCES, Shop.PRODUCTIVITY, Shop.DEFENCES, Shop.SUMMON_GATES, Shop.SPECIAL_OFFERS, Shop.HALFLING }) {
				GameObject button = Child(buttons, section.ToString());
				Tappable(button);
				// Tapped (OnClick), it loads its section into the store controller and swaps the hub for it.
				GUIStoreTarget target = button.AddComponent<GUIStoreTarget>();
				target.shop = section;
				target.subPanel = true;
				target.iconSprites.Add(Child(button, "Icon").AddComponent<UISprite>());
				target.newItemIcon = Child(button, "NewItemIcon");
				target.saleBannerGo = Child(button, "SaleBanner");
				shop.packagesOrder.Add(target);
				if (section != Shop.PACKAGES) {
					shop.normalOrder.Add(target);
				}
			}
			// The inventory and close buttons sit in the corners, apart from the sections' grid.
			Tappable(Child(shop.gameObject, "InventoryButton"), shop, "ShowInventory").transform.localPosition = new Vector3(-450f, 330f, 0f);
			Tappable(Child(shop.gameObject, "CloseButton"), shop, "Hide").transform.localPosition = new Vector3(450f, 330f, 0f);
		}

		/// <summary>
		/// The shop section panel (ShopSubPanel): the store controller with its card prototypes, its three card grids in a
		/// scroll view, the section title, the back button to the hub and the close button.
		/// </summary>
		internal static void ShopSubPanel(HUDShopPrefabItem panel)
		{
			GUIStoreController store = Child(panel.gameObject, "StoreController").AddComponent<GUIStoreController>();
			store.cacheSize = 4;
			store.itemPrototype = StoreCard("StoreItemCard");
			store.currencyItemPrototype = StoreCard("StoreCurrencyCard");
			store.halflingItemPrototype = StoreCard("StoreHalflingCard");
			Wire(store, 2);
			// The cards in a row across the screen (the currency's in two), four in the window at a time; a drag moves them.
			Clip(store.scrollView, 0f, 50f, 800f, 500f);
			RealmViewDirectPanelSwitch back = store.backButton.gameObject.AddComponent<RealmViewDirectPanelSwitch>();
			back.fromPanel = RealmViewHUDManager.Panels.ShopSubPanel;
			back.toPanel = RealmViewHUDManager.Panels.Shop;
			store.backButton.onClick.Add(new EventDelegate(back, "Transition"));
			// The back and close buttons sit in the top corners, above the cards the grids lay out from the middle.
			store.backButton.transform.localPosition = new Vector3(-450f, 330f, 0f);
			Tappable(Child(panel.gameObject, "CloseButton"), panel, "Hide").transform.localPosition = new Vector3(450f, 330f, 0f);
		}

		/// <summary>
		/// A store card: the card (tapped, it buys its item) with its name, description, cost and build labels, the
		/// item's sprite view, the building sprite, the cost icons per currency, the disabled layer with its reason, and
		/// the style swapper that shows it enabled or disabled; a drag on it moves the cards' list.
		/// </summary>
		private static GUIStoreItem StoreCard(string name)
		{
			GUIStoreItem card = Card<GUIStoreItem>(Asset(name));
			card.itemView.AddComponent<UISprite>();
			card.background.gameObject.AddComponent<ELNERO_UIButton>();
			card.gameObject.AddComponent<UIDragScrollView>();
			card.disabledReasonLabel.transform.parent = Child(card.gameObject, "DisabledLayer").transform;
			foreach (ResourceCurrency currency in new[] { ResourceCurrency.CRYSTAL, ResourceCurrency.GOLD, ResourceCurrency.IRONITE }) {
				GUIStoreItem.CostSpriteInfo cost = new GUIStoreItem.CostSpriteInfo();
				cost.currency = currency;
				cost.sprite = Child(card.gameObject, currency + "Icon").AddComponent<UISprite>();
				card.costSprites.Add(cost);
			}
			card.flipImageButton.GetComponent<UIButton>().onClick.Add(new EventDelegate(card, "ShowBackClick"));
			StyleSwapper(card, card.background.gameObject);
			return card;
		}

		/// <summary>
		/// The inventory panel: its cards in a grid under a scroll view, the card prototype (tapped, it places its building;
		/// its labels, badges, disabled layer and style swapper), the back button to the shop hub and the close button.
		/// </summary>
		internal static void InventoryPanel(InventoryDialog inventory)
		{
			GUIInventoryItem card = inventory.inventoryItemPrototype;
			card.gameObject.SetActive(false);
			Tappable(card.gameObject, card, "Clicked");
			// The cards in two rows across the screen, four in the window at a time; a drag on a card moves them.
			card.gameObject.AddComponent<UIDragScrollView>();
			Clip(inventory.scrollView, 0f, 50f, 800f, 500f);
			card.disabledReasonLabel.transform.parent = card.disabledLayer.transform;
			StyleSwapper(card, card.disabledLayer);
			RealmViewDirectPanelSwitch back = Child(inventory.gameObject, "BackButton").AddComponent<RealmViewDirectPanelSwitch>();
			back.fromPanel = RealmViewHUDManager.Panels.Inventory;
			back.toPanel = RealmViewHUDManager.Panels.Shop;
			Tappable(back.gameObject, back, "Transition").transform.localPosition = new Vector3(-450f, 330f, 0f);
			Tappable(Child(inventory.gameObject, "CloseButton"), inventory, "Hide").transform.localPosition = new Vector3(450f, 330f, 0f);
		}

		/// <summary>
		/// The daily bonus prompt: the panel that shows its faction's bundled prompt prefab (HUDDailyBonusPrompt), and its
		/// close button.
		/// </summary>
		internal static void DailyBonusPrompt(HUDDailyBonusPrompt prompt)
		{
			prompt.DwarfPrefabName = "DailyBonusPrompt_Dwarf";
			prompt.HumanPrefabName = "DailyBonusPrompt_Human";
			prompt.TeguPrefabName = "DailyBonusPrompt_Tegu";
			Tappable(Child(prompt.gameObject, "CloseButton"), prompt, "Hide");
		}

		/// <summary>
		/// The achievements panel: the completion label, the cards in a grid under a scroll view and the card prototype
		/// (its claim button runs ClaimReward; a star tweener per level), and the close button.
		/// </summary>
		internal static void AchievementsPanel(AchievementHUD hud)
		{
			GUIAchievement card = hud.achievementPrototype;
			card.gameObject.SetActive(false);
			card.claimButton.onClick.Add(new EventDelegate(card, "ClaimReward"));
			card.starTweeners = new UITweener[] { card.star1.gameObject.AddComponent<TweenScale>(), card.star2.gameObject.AddComponent<TweenScale>(), card.star3.gameObject.AddComponent<TweenScale>() };
			// The cards in a row across the screen, four in the window at a time.
			Clip(hud.scrollView, 0f, 0f, 800f, 400f);
			Tappable(Child(hud.gameObject, "CloseButton"), hud, "Hide").transform.localPosition = new Vector3(450f, 330f, 0f);
		}

		// The card's looks when it can and can't be used: its target widget white, or greyed.
		private static void StyleSwapper(Component card, GameObject target)
		{
			WidgetGroupStyleSwapper swapper = card.gameObject.AddComponent<WidgetGroupStyleSwapper>();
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
