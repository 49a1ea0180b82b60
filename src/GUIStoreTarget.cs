using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class GUIStoreTarget : ELNERO_MonoBehaviour
{
	private const string PREFIX_DWARF = "Dwarf_";
	private const string PREFIX_HUMAN = "Human_";
	private const string PREFIX_TEGU = "Tegu_";

	public GameData.Shop shop;
	/// <summary>
	/// If true then this button is used to access a shop on a sub-panel apart
	/// from the main Shop panel hierarchy.
	/// </summary>
	public bool subPanel = false;
	public List<UISprite> iconSprites;
	public GameObject saleBannerGo;
	public GameObject newItemIcon;
	public bool factionSpecificIcon = false;

	private RealmViewHUDManager _hudManager = null;

	private RealmViewHUDManager HUDManager {
		get {
			if( _hudManager == null ) {
				_hudManager = gameObject.GetComponentInParents<RealmViewHUDManager>();
			}
			return _hudManager;
		}
	}

	private void OnClick()
	{
		if( shop == GameData.Shop.NONE ) {
			// There is no shop to open, bail.
			return;
		}

		// Load target shop into shop panel.
		GUIStoreController storeController = HUDManager.StoreController;
		// The store controller sits under a HUD prefab item that is normally inactive; it is
		// switched on only for the duration of LoadShop and switched off again straight after.
		HUDPrefabItem hudPrefabItem = storeController.gameObject.GetComponentInParents<HUDPrefabItem>();
		hudPrefabItem.gameObject.SetActive( true );
		storeController.LoadShop( shop );
		hudPrefabItem.gameObject.SetActive( false );

		if( subPanel ) {
			HUDManager.SwapWithNoEffects( RealmViewHUDManager.Panels.Shop, RealmViewHUDManager.Panels.ShopSubPanel );
		} else {
			// Show the shop subpanel.
			HUDManager.Transition( RealmViewHUDManager.Panels.ShopSubPanel, RealmViewHUDManager.PanelActions.Show );
		}
	}

	/// <summary>
	/// Does nothing unless factionSpecificIcon is set; each icon name must already carry some
	/// faction prefix followed by an underscore.
	/// </summary>
	public void SetSpriteForFaction( GameData.Faction faction )
	{
		if( !factionSpecificIcon ) {
			return;
		}

		for( int i = 0; i < iconSprites.Count; i++ ) {
			UISprite currentIconSprite = iconSprites[i];
			if( !currentIconSprite.spriteName.Contains( "_" ) ) {
				Debug.LogError( "Sprite name not properly formatted to be faction-specific." );
				continue;
			}
			// Splitting on the first underscore only keeps the rest intact, so "Human_Gold_Icon"
			// yields "Gold_Icon" and becomes "Dwarf_Gold_Icon" for dwarves.
			string[] iconPrefixSplit = currentIconSprite.spriteName.Split( "_".ToCharArray(), 2 );
			string spritePrefix = iconPrefixSplit[1];
			string factionPrefix = string.Empty;

			switch( faction ) {
				case GameData.Faction.DWARVES: {
					factionPrefix = PREFIX_DWARF;
					break;
				}
				case GameData.Faction.HUMANS: {
					factionPrefix = PREFIX_HUMAN;
					break;
				}
				case GameData.Faction.TEGU: {
					factionPrefix = PREFIX_TEGU;
					break;
				}
				// An unlisted faction still rewrites the name, dropping the old prefix and leaving
				// only the part after the first underscore.
				default: {
					Debug.LogError("No sprite name prefix for " + faction );
					break;
				}
			}

			currentIconSprite.spriteName = string.Format( "{0}{1}", factionPrefix, spritePrefix );
			currentIconSprite.MarkAsChanged();
		}
	}

	/// <summary>
	/// Shows the "NEW" flag if any eligible, unbought new item exists, and the sale banner only
	/// when this shop has a sale for the player's faction.
	/// </summary>
	public void SetSaleMarkup()
	{
		GameData.ShopDatabase shopDatabase = ResourceManager.Instance.ShopDatabase;
		GarleVel.Realm.Realm localPlayerRealm = PlayerDataManager.Instance.GetActiveRealm();
		GameData.Faction localPlayerFaction = localPlayerRealm.faction;
		bool hasNewItem = false;
		IList<GameData.IBuyableItem> items = shopDatabase.GetItems( shop, localPlayerFaction );
		bool hasPendingFulfillments = PlayerDataManager.Instance.GetAccount().HasPendingFulfillments( localPlayerRealm.id );
		for( int i = 0; i < items.Count; ++i ) {
			if( items[i].IsNewItem && items[i].IsEligibleToPurchase( localPlayerRealm ) && !localPlayerRealm.HasBoughtPackage( items[i].PurchaseTrackingCode ) ) {
				// Only show "NEW" on packages or currency if this player hasn't pending purchases. This is because spree
				// is not re-showing new items after a pending fulfillment is done but since we don't know if it's
				// a package pending this lets us hide it whether or sure. Every other store has this issue now, but no
				// new items to show.
				if( shop == GameData.Shop.PACKAGES || shop == GameData.Shop.CURRENCY ) {
					// The cast assumes every item in the packages and currency shops is a
					// VirtualGoodTemplate; any other item type would throw here.
					GameData.VirtualGoodTemplate packageTemplate = (GameData.VirtualGoodTemplate)items[i];
					if( packageTemplate.type == GameData.VirtualGoodType.PACKAGE && hasPendingFulfillments ) {
						// Breaking here leaves hasNewItem false, so one new package with a pending
						// fulfillment hides the flag for the whole shop even if later items are
						// new.
						break;
					}
				}

				hasNewItem = true;
				break;
			}
		}

		newItemIcon.SetActive( hasNewItem );

		// The banner starts active in the prefab, so it must be turned off explicitly when no
		// sales exist at all.
		if( !shopDatabase.HasAnySales() && saleBannerGo != null )
		{
			// Default sale GameObject is active so disable it by default. 
			saleBannerGo.SetActive( false );
			return;
		}

		if( saleBannerGo != null ) {
			saleBannerGo.SetActive( shopDatabase.ContainsSale( shop, localPlayerFaction ) );
		}
	}
}
