/*
 * Runs the main shop panel. Each time it is shown, it points a shared reference atlas at the
 * active realm's faction atlas, decides whether the packages button appears, and names the buttons
 * by their position in the chosen order list. Packages are shown only if an unbought package is
 * eligible for the realm and no fulfillment for that realm is pending. Awake hooks a grid
 * reposition to ShowFinished so the layout runs after the panel is visible. ShowInventory opens
 * the inventory panel or posts a message when it is empty.
 */
using UnityEngine;
using GameData;

public class MainShopPanel : HUDPrefabItem {
	/// <summary>
	/// Humans and Tegu share one atlas resource path, and Dwarves have their own.
	/// </summary>
	private const string DWARF_SHOP = "GUI/DwarfRealmUI";
	private const string HUMAN_SHOP = "GUI/TeguHumanRealmUI";
	private const string TEGU_SHOP = "GUI/TeguHumanRealmUI";
	public UIAtlas factionReferenceAtlas;
	
	public System.Collections.Generic.List<GUIStoreTarget> normalOrder;
	public System.Collections.Generic.List<GUIStoreTarget> packagesOrder;

	// need to change the atlas on the fly depending on the faction since all shop pages use a reference atlas
	private GameData.Faction shopFaction;

	protected override void Awake() {
		base.Awake();
		ShowFinished += RepositionGrid;
	}

	private void SetupShopAtlas() {
		GarleVel.Realm.Realm realm = PlayerDataManager.Instance.GetActiveRealm();
		Faction faction = realm.faction;
		// When the faction is unchanged, the method returns early, so both the atlas swap and the
		// sprite update are skipped.
		if ( shopFaction == faction ) {
			return;
		}
		string resPath = null;
		switch ( faction ) {
			case Faction.DWARVES:
				resPath = DWARF_SHOP;
				break;
			case Faction.HUMANS:
				resPath = HUMAN_SHOP;
				break;
			case Faction.TEGU:
				resPath = TEGU_SHOP;
				break;
			default:
				Debug.LogError("No portraits atlas for faction: " + faction);
				break;
		}
		if ( resPath != null ) {
			UIAtlas newAtlas = Resources.Load<UIAtlas>(resPath);
			if (newAtlas != null) {
				factionReferenceAtlas.replacement = newAtlas;
				// shopFaction is updated only after a successful load, so a failed load is retried
				// on the next Show.
				shopFaction = faction;
			}
			else {
				Debug.LogError("Can't load UIAtlas from: " + resPath);
			}
		}


		for ( int pi = 0; pi < packagesOrder.Count; ++pi ) {
			// Sprites use shopFaction, the faction whose atlas was last loaded, not necessarily
			// the realm's faction.
			packagesOrder[pi].SetSpriteForFaction(shopFaction);
		}
	}

    public override void Show()
    {
		GarleVel.Realm.Realm activeRealm = PlayerDataManager.Instance.GetActiveRealm();
		// Any pending building placement is ended before the shop opens.
		if ( BaseInitialBuildingPlacementStateController.Instance.PlacingNewBuilding ) {
			BaseInitialBuildingPlacementStateController.Instance.OnExit();
		}
		
		SetupShopAtlas();
		
		// Setup packaging marked sale price
		for ( int pi = 0; pi < packagesOrder.Count; ++pi ) {
			packagesOrder[pi].SetSaleMarkup();	
		}

		GameData.ShopDatabase db = Singleton<GameDataLoader>.Instance.ShopDatabase;
		
		System.Collections.Generic.IList<GameData.IBuyableItem> packageItems = db.GetItems(GameData.Shop.PACKAGES);
		bool isPackageToPurchase = false;
		if ( packageItems != null ) {
			for ( int i = 0; i < packageItems.Count; ++i ) {
				// check to see if any of the packages are eligible to be purchased
				if ( !activeRealm.HasBoughtPackage(packageItems[i].PurchaseTrackingCode) && packageItems[i].IsEligibleToPurchase( activeRealm ) ) {
					isPackageToPurchase = true;
					break;
				}
			}
		}

		// See if we have any fulfillments waiting for our current realm. If we do, then don't allow purchases in our current realm.
		System.Collections.Generic.IList<VirtualGoodFulfillment> fulfillments = PlayerDataManager.Instance.GetAccount().PendingFulfillments;
		bool cannotPurchaseBecauseFulfillmentsFoundForRealm = false;
		if (fulfillments != null)
		{
			for (int i = 0; i < fulfillments.Count; ++i)
			{
				if (fulfillments[i].realmId == activeRealm.id)
				{
					// A single pending fulfillment for this realm is enough to hide packages.
					cannotPurchaseBecauseFulfillmentsFoundForRealm = true;
					break;
				}
			}
		}
					
		bool showPackages = ( packageItems != null && packageItems.Count > 0 && isPackageToPurchase == true && cannotPurchaseBecauseFulfillmentsFoundForRealm == false);
		System.Collections.Generic.List<GUIStoreTarget> buttonOrder = showPackages ? packagesOrder :normalOrder;		
				
		// The first entry of packagesOrder is the packages button; it is toggled here whichever
		// order list is chosen.
		packagesOrder[0].gameObject.SetActive( showPackages );
		
		for ( int i = 0; i < buttonOrder.Count; ++i ) {
			// Each object's name gets its index in the chosen list as a prefix, for example "0. "
			// followed by its shop value.
			buttonOrder[i].name = string.Format("{0}. {1}", i, buttonOrder[i].shop.ToString() );	
		}
		
		if ( showPackages ) {
			// get the ELNERO_UIButton
			ELNERO_UIButton[] buttons = packagesOrder[0].GetComponents<ELNERO_UIButton>();
			for ( int b = 0; b < buttons.Length; ++b ) {
				// Only the button whose tween target is named "IconBackground" is restyled, with a
				// style key ending in the faction name, for example "button.shop.DWARVES".
				if ( buttons[b].tweenTarget != null && buttons[b].tweenTarget.name == "IconBackground" ) {
					buttons[b].SetStyle( "button.shop." + PlayerDataManager.Instance.GetActiveRealm().faction.ToString() );
					break;
				}	
			}			
		}
       	// The base Show runs last, after all buttons are configured.
       	base.Show();
    }

    public override void Hide()
    {
        base.Hide();
    }
	
	private void RepositionGrid(object sender, System.EventArgs eventArgs) {
		// The grid is found from the packages button's parents, and the reposition is requested
		// after the show finishes, so it accounts for that button being turned on or off.
		UIGrid parentGrid = packagesOrder[ 0 ].gameObject.GetComponentInParent<UIGrid>();
		if ( parentGrid != null ) {
			parentGrid.repositionNow = true;	
		}
	}
	
	public void ShowInventory() {
		GarleVel.Realm.Realm realm = PlayerDataManager.Instance.GetActiveRealm();
		int itemCount = realm.InventoryManager.ItemCount;
		// With an empty inventory, the panel stays put and a localized message is shown.
		if ( itemCount > 0 ) {
			Manager.SwapWithNoEffects( RealmViewHUDManager.Panels.Shop, RealmViewHUDManager.Panels.Inventory );	
		}
		else {
			Singleton<MessageDisplay>.Instance.AddMessage(LanguageManager.TryAndGetLocString("inventory.empty", null ));
		}

	}
	
}
