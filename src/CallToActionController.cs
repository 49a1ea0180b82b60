/*
 * Decides, for every building in the active realm, which call-to-action label to show above it in
 * base-building mode, and attaches or removes that label through the building popup manager. Start
 * subscribes to realm, upgrade, construction and currency-balance events, and each of them reruns
 * the full pass; Stop removes those same four handlers. ShowAppropriatePopup picks a chain of
 * checks by building tag and tries them in priority order, stopping at the first that returns
 * true; if none does, the building's popup is removed. Setting Enabled also reruns the pass with
 * fade-in.
 */
using UnityEngine;
using GarleVel;
using GarleVel.Realm;
using System;
using GameData;
using GarleVel.Utils;
using System.Linq;

public class CallToActionController {

	/// <summary>
	/// Fill ratio below which barracks and guild halls show a recruit or request prompt instead of
	/// a count; for example 4 of 20 units is 0.2, which qualifies, while 5 of 20 is exactly 0.25
	/// and does not.
	/// </summary>
	public const float RECRUIT_POPUP_MAX_BARRACKS_UNITS = 0.25f;
	public const int SECONDS_REMAINING_SHOW_EXPIRY = 0;
	
	private bool enabled = true;
	public bool Enabled {
		get { return this.enabled; }
		// Setting the flag reruns the full pass with fade-in, so disabling removes labels through
		// ShowAppropriatePopup's disabled branch and enabling brings them back, as long as
		// base-building mode is active.
		set { 
			this.enabled = value; 
			
			ShowAllAppropriatePopups(true);
		}
	}

	public void Start() {
		// Handlers are only registered when the game is already in base-building mode at start;
		// Stop unsubscribes the same four event types regardless of mode.
		if (Singleton<GameManager>.Instance.CurrentState == GameData.GameStates.tilemap_base_building) {
			Dispatcher.Subscribe<RealmChangedEventArgs>(ShowAllAppropriatePopups);

			Dispatcher.Subscribe<BuildingUpgradedEventArgs>(ShowAllAppropriatePopups);
			Dispatcher.Subscribe<BuildingConstructionCompleteEventArgs>(ShowAllAppropriatePopups);
			Dispatcher.Subscribe<CurrencyBalanceChangeEventArg>(ShowAllAppropriatePopups);
		}
	}

	public void Stop() {
		Dispatcher.Unsubscribe<RealmChangedEventArgs>(ShowAllAppropriatePopups);

		Dispatcher.Unsubscribe<BuildingUpgradedEventArgs>(ShowAllAppropriatePopups);
		Dispatcher.Unsubscribe<BuildingConstructionCompleteEventArgs>(ShowAllAppropriatePopups);
		Dispatcher.Unsubscribe<CurrencyBalanceChangeEventArg>(ShowAllAppropriatePopups);
	}

	/// <summary>
	/// Adapter with the signature the dispatcher expects; refreshes triggered by events never fade
	/// in.
	/// </summary>
	private void ShowAllAppropriatePopups(object sender, EventArgs args) {
		ShowAllAppropriatePopups(false);
	}

	/// <summary>
	/// Returns without touching any popup outside base-building mode or while the realm builder is
	/// active, so labels from an earlier pass stay as they were.
	/// </summary>
	public void ShowAllAppropriatePopups(bool fadeIn = false) {
		// don't show popups unless we are in the tilemap building mode
		if (Singleton<GameManager>.Instance.CurrentState != GameData.GameStates.tilemap_base_building
            || (Singleton<GameManager>.Exists() && Singleton<GameManager>.Instance.IsInRealmBuilderMode)) {
			return;
		}
		
		// Every building is visited; one whose tags match no branch in ShowAppropriatePopup keeps
		// whatever popup it already has.
		var buildings = PlayerDataManager.Instance.GetActiveRealm().BuildingManager.FindAllBuildings();
	    
	    for (int i = 0; i < buildings.Count; i++) {
	    	ShowAppropriatePopup (buildings[i], fadeIn);
	    }
	}

	/// <summary>
	/// Removes labels without the mode or Enabled checks used when showing them.
	/// </summary>
	public void HideAllAppropriatePopups() {
		var buildings = PlayerDataManager.Instance.GetActiveRealm().BuildingManager.FindAllBuildings();
	    
	    for (int i = 0; i < buildings.Count; i++) {
	    	HideCallToAction(buildings[i]);
	    }
	}

	/// <summary>
	/// Order of guards matters: the disabled case removes the label first, while the tutorial,
	/// mode, repair and wall guards return without touching whatever popup is already attached.
	/// </summary>
	public void ShowAppropriatePopup(BuildingInstance building, bool fadeIn = false) {
		// Don't show call to actions if we're disabled
		if (!enabled) {
			HideCallToAction(building);
			return;
		}

		// The tutorial can ask us to hide some things and some buildings
		if (Singleton<FUXManager>.Exists() && Singleton<FUXManager>.Instance.FUX_HideSpecificBuildingCallToActions != null && Singleton<FUXManager>.Instance.FUX_HideSpecificBuildingCallToActions.Count > 0) {
			// A building whose template carries any tag in the tutorial manager's list is skipped
			// entirely and keeps its current popup.
			for (int i = 0; i < Singleton<FUXManager>.Instance.FUX_HideSpecificBuildingCallToActions.Count; i++) {
				if (building.template.HasTag(Singleton<FUXManager>.Instance.FUX_HideSpecificBuildingCallToActions[i])) {
					return;
				}
			}
		}

		// don't show popups unless we are in the tilemap building mode
		if (Singleton<GameManager>.Instance.CurrentState != GameData.GameStates.tilemap_base_building
            || (Singleton<GameManager>.Exists() && Singleton<GameManager>.Instance.IsInRealmBuilderMode)) {
			return;
		}

		if (building.IsRepairing) { // don't show a popup for buildings being repaired
			return;
		}

		// never show default popups for walls
		if (building.IsWall()) {
			return;
		}

		// Each tag branch tries its checks from highest to lowest priority and the first that
		// attaches a popup wins. A building matching several tags uses only the first matching
		// branch in this chain.
		if (building.template.HasTag("stronghold")) {
			if (this.ShowUpgradePopup (building, fadeIn)) {
				return;
			}
			this.HideCallToAction (building);
		} else if (building.template.HasTag("storage")) {
			if (this.ShowStorageFullPopup(building, fadeIn)) {
				return;
			}

			this.HideCallToAction (building);
		} else if(building.template.HasAnyTag("barracks", "bastion")) {
			if(this.ShowStorageFullPopup(building, fadeIn)) {
				return;
			}

			if (this.ShowRecruitUnitsPopup(building, fadeIn)) {
				return;
			} 
			if (this.ShowCurrentStoragePopup(building, fadeIn)) {
				return;
			}
			
			this.HideCallToAction (building);
		} else if(building.template.HasTag("guild_hall")) {
			if (this.ShowGuildHallPopup(building, fadeIn)) {
				return;
			}
			
			this.HideCallToAction (building);
		} else if(building.template.HasTag("training_center")) {
			if (this.ShowUnitUpgradePopup(building, fadeIn)) {
				return;
			}

			this.HideCallToAction (building);
		} else if (building.template.HasTag("academy")) {
			if (this.ShowSpellsFullPopup(building, fadeIn)) {
				return;
			}
			if (this.ShowBuySpellPopup(building, fadeIn)) {
				return;
			}		
			if (this.ShowCurrentSpellsPopup(building, fadeIn)) {
				return;
			}

			this.HideCallToAction (building);
		} else if (building.template.HasTag("mine")) {
			if(building.IsRepairing) {
				return;
			}
			if (this.ShowResourcesAvaiablePopup(building, fadeIn)) {
				return;
			}
			// resource boost percentage popup
			if(this.ShowResourceCollectionBoostPopup(building, fadeIn)) {
				return;
			}
			
			this.HideCallToAction (building);
		} else if (building.template.HasTag("magic_building")) {
			if (this.ShowMagicBuildingChargePopup(building, fadeIn)) {
				return;
			}
			
			this.HideCallToAction (building);
		} else if (building.template.HasTag("temp_building")) {
			if (this.ShowTempBuildingTimeLeft(building, fadeIn)) {
				return;
			}									
			
			this.HideCallToAction (building);
		}
	}

	// Display "UPGRADE" on Strongholds that can be upgraded
	private bool ShowUpgradePopup(BuildingInstance building, bool fadeIn) {
		// A maxed building never gets the prompt, whatever its tag or status.
		if (building.IsMaxLevel) {
			return false;
		}

		// Get localized display text
		string text = Localization.Get("callToAction.upgrade");

		// Check for special cases
		if (building.template.HasTag("stronghold")) {
		    // Only show for Operating buildings
		    // This is a convenient point to skip various other cases, 
		    //   such as Under Construction, Repairing, Disabled, Destroyed, etc.
		    if (building.status != BuildingInstance.Status.Operating) {
		        return false;
		    }
		    
            // The prompt appears only once every other counted building type has reached its build
            // limit for the current stronghold level; any template still under its limit returns
            // false at once.
            var realm = PlayerDataManager.Instance.GetActiveRealm();
		    var level = realm.BuildingManager.GetStrongholdLevel();
		    var templates = ResourceManager.Instance.TemplateDatabase.LookupAllBuildings(realm.faction);
		    for (int i=0; i<templates.Count; ++i) {
		        var t = templates[i];
		        // Skip the Stronghold itself
		        if (t.HasTag("stronghold")) {
		            continue;
		        }
		         
		        // Terrible special case logic for excluding things that don't fit the rules
		        if (t.HasTag("workshop")) {
                    continue;
                }
                if (t.HasTag("decoration")) {
                    continue;
                }
                if (t.HasTag("summon_gate")) {
                    continue;
                }		        
		        		        
		        var instances = realm.BuildingManager.FindAllBuildingsByTemplateID(t.id);
		        // Example: if a template allows 3 at this level and 2 exist, 3 > 2 and the prompt
		        // is withheld.
		        if (t.GetBuildLimit(level) > instances.Count) {
		            return false;   // build limit not yet reached
		        }
		    }

		    CallToAction(building, text, fadeIn);
		    return true;
		}
		
		return false;
	}

	// Display "FULL" on any structure (e.g. barracks, storage) that has no space left to store more resources of any kind
	private bool ShowStorageFullPopup(BuildingInstance building, bool fadeIn) {
		string text = Localization.Get("callToAction.full");

		// Special Case: Storage showing full indicators
		if (building.template.HasTag("storage")) {
			RealmInstance realm = PlayerDataManager.Instance.GetActiveRealm().data;

			// The storage counts as full when OnlyHasStorage holds for gold and the realm's
			// available gold storage is exactly zero, or the same holds for ironite.
			bool showCallToAction = building.OnlyHasStorage(ResourceCurrency.GOLD) && realm.GetAvailableStorage(ResourceCurrency.GOLD) == 0;
			showCallToAction    |= building.OnlyHasStorage(ResourceCurrency.IRONITE) && realm.GetAvailableStorage(ResourceCurrency.IRONITE) == 0;

			if (showCallToAction && building.status == BuildingInstance.Status.Operating) {
				CallToAction(building, text, fadeIn);
				return true;
			}
		}

		if (building.template.HasAnyTag("barracks", "bastion")) {
			// Zero or negative free unit space counts as full; a building that is not operating
			// falls through to false.
			if( building.status == BuildingInstance.Status.Operating && building.AvailableUnitStorage() <= 0) {
				CallToAction(building, text, fadeIn);
				return true;
			}
		}


		return false;
	}
	
	// Display number/point used of maxunitcapacity e.g. 20/20
	private bool ShowRecruitUnitsPopup(BuildingInstance building, bool fadeIn) {
		// Excluding zero capacity first also keeps the division below from dividing by zero.
		if( building.GetUnitCapacity() == 0 || building.IsRepairing)    // gets rid of that 0/0 popup without changing any prefabs
			return false;
			
		string text = Localization.Get("callToAction.recruitUnits");

		// Multiplying by 1.0f forces float division; with integer operands 4/20 would be 0 instead
		// of 0.2.
		float percentage = 1.0f * building.StoredUnitsSize / ((1.0f * building.GetUnitCapacity()));

		if (percentage < RECRUIT_POPUP_MAX_BARRACKS_UNITS) {
			CallToAction(building, text, fadeIn);
			return true;
		}

		return false;
	}

    /// <summary>
    /// Shows the equip prompt when an operating building that can store units has all of its
    /// capacity free.
    /// </summary>
    private bool ShowEquipBastionPopup(BuildingInstance building, bool fadeIn) {
        string text = Localization.Get("callToAction.equipBastion");

        if (building.status == BuildingInstance.Status.Operating) {
            if (building.CanStoreUnits && building.GetUnitCapacity() == building.AvailableUnitStorage()) {
                CallToAction(building, text, fadeIn);
                return true;
            }
        }

        return false;
    }

	private bool ShowCurrentStoragePopup(BuildingInstance building, bool fadeIn) {
		if( building.status == BuildingInstance.Status.Operating && building.template.HasAnyTag("bastion", "barracks"))  {
			int storedUnitSize = building.StoredUnitsSize;
			int unitCapacity = building.GetUnitCapacity();
			// The label is the raw stored/capacity pair, for example 12/20, not localized text.
			CallToAction(building, string.Format("{0}/{1}", storedUnitSize, unitCapacity), fadeIn);	
			return true;
		}
		
		return false;
	}
	
	/* Academy Popups */
	private bool ShowSpellsFullPopup(BuildingInstance building, bool fadeIn) {
		string text = Localization.Get ("callToAction.full");

		// Special Case: Buildings showing spell slot numbers
		var realm = PlayerDataManager.Instance.GetActiveRealm();
		if (building.template.HasTag("academy")) {
			int maxSpells = building.template.GetAvailableSpellSlots(building.level);
			// The spell count is realm-wide and is compared with this academy's slots at its
			// current level, so FULL appears when, for example, 4 spells exist and the level gives
			// 4 slots.
			int currSpells = realm.SpellManager.FindAllSpells().Count;

			if (building.status == BuildingInstance.Status.Operating && currSpells >= maxSpells) {
				this.CallToAction (building, text, fadeIn);
				
				return true;
			}
		}
		
		return false;
	}

	private bool ShowBuySpellPopup(BuildingInstance building, bool fadeIn) {
		var text = LanguageManager.TryAndGetLocString("callToAction.buySpells", "Buy Spells");
		var realm = PlayerDataManager.Instance.GetActiveRealm();

		if (building.template.HasTag("academy")) {
			// With no spells, this prompt replaces what would otherwise be a 0/N count.
			if (building.status == BuildingInstance.Status.Operating && realm.SpellManager.FindAllSpells().Count == 0) {
				CallToAction(building, text, fadeIn);

				return true;
			}
		}
		
		return false;
	}

	private bool ShowCurrentSpellsPopup(BuildingInstance building, bool fadeIn) {
		// Special Case: Buildings showing spell slot numbers
		var realm = PlayerDataManager.Instance.GetActiveRealm();
		if (building.template.HasTag("academy")) {
			int maxSpells = building.template.GetAvailableSpellSlots(building.level);
			int currSpells = realm.SpellManager.FindAllSpells().Count;

			if (building.status == BuildingInstance.Status.Operating) {		
				CallToAction(building, string.Format("{0}/{1}", currSpells, maxSpells), fadeIn);
				
				return true;
			}
		}
		
		return false;
	}
	
	
	/* Mine Popups */
	private bool ShowResourcesAvaiablePopup(BuildingInstance building, bool fadeIn) {
		if (building.status == BuildingInstance.Status.Operating && building.template.HasTag("mine")) {
			GameData.ResourceCurrency currency;
			string popup;

			// Any mine without the ironite tag is treated as a gold mine, and the popup prefab
			// name follows that choice.
			if(building.template.HasTag("ironite")) {
				currency = ResourceCurrency.IRONITE;
				popup = "IroniteAvailablePopup";
			} else {
				currency = ResourceCurrency.GOLD;
				popup = "GoldAvailablePopup";
			}

			// The collection popup is also forced when the player's production buff for that
			// currency equals exactly 1. If ReplacePopup returns null, false is returned so the
			// boost label is tried next.
			if (building.ShouldShowCollectionPopup(currency) || PlayerDataManager.Instance.GetProductionBuffForPlayer(currency) == 1) {
				var hudMinePopuup = Singleton<BuildingPopupManager>.Instance.ReplacePopup<HUDMinePopup>(building.buildingTile, popup);

				if(hudMinePopuup != null) {
					return true;				
				}
			}
		}
		
		return false;
	}
	
	private bool ShowResourceCollectionBoostPopup(BuildingInstance building, bool fadeIn) {
		if (building.status == BuildingInstance.Status.Operating && building.template.HasTag("mine") && PlayerDataManager.Instance != null) {
			int percent = 0; 
			if(building.template.HasTag("ironite")) {
				percent = PlayerDataManager.Instance.GetPlayersBattlegroundsProductionBuffPercentage(ResourceCurrency.IRONITE);
			} else {
				percent = PlayerDataManager.Instance.GetPlayersBattlegroundsProductionBuffPercentage(ResourceCurrency.GOLD);
			}

			// The boost label is attached when the percentage is anything other than 1, or when no
			// call-to-action popup is currently on the tile; at exactly 1 with a label already
			// present this returns false and the caller removes the popup.
			if(percent != 1 || Singleton<BuildingPopupManager>.Instance.GetPopup<HUDCallToActionPopup>(building.buildingTile) == null) {
				Singleton<BuildingPopupManager>.Instance.RemovePopup(building.buildingTile);
				// The update handler lets the label hand over to the collection popup once
				// resources become ready.
				CallToAction(building, string.Format("+{0}%", percent), fadeIn, AreResourcesReadyToCollect);
				
				return true;
			}
		}
		
		return false;
	}

	private bool ShowGuildHallPopup(BuildingInstance building, bool fadeIn) {
		if (building.template.HasTag("guild_hall") && PlayerDataManager.Instance.IsInGuild()) {
			GuildHallData guildHallData = PlayerDataManager.Instance.GetGuildHallData();

			if (guildHallData != null) {
				int storedUnitSize = guildHallData.GetUsedStorage();
				int unitCapacity = guildHallData.GetUnitCapacity();

				// FULL is checked before the ratio, so a capacity of 0 with 0 stored shows FULL
				// and the division below is never reached with a zero capacity.
				if (storedUnitSize >= unitCapacity) {
					string fullText = LanguageManager.TryAndGetLocString("callToAction.full");
					CallToAction(building, fullText, fadeIn);
					return true;
				}
				
				float percentage = 1.0f * storedUnitSize / ((1.0f * unitCapacity));

				// The request prompt needs both low occupancy, for example 3 of 20 = 0.15, and the
				// player being allowed to request units; otherwise the count is shown.
				if (percentage < RECRUIT_POPUP_MAX_BARRACKS_UNITS && PlayerDataManager.Instance.CanRequestGuildUnits()) {
					string text = LanguageManager.TryAndGetLocString("callToAction.requestUnits");
					CallToAction(building, text, fadeIn);
					return true;
				}

				CallToAction(building, string.Format("{0}/{1}", storedUnitSize, unitCapacity), fadeIn);	
				return true;
			}
		}

		return false;
	}
	
	/// <summary>
	/// Runs on each status update of the boost label: it finds the currency the building produces,
	/// checking gold first, and once collection is due and no mine popup is attached it reruns
	/// ShowAppropriatePopup with fade-in, whose mine branch then shows the collection popup.
	/// </summary>
	private void AreResourcesReadyToCollect(object sender, HUDCallToActionPopup.HUDCallToActionUpdateEventArgs e) {
		BuildingInstance b = e.building.Data;
		ResourceCurrency type = ResourceCurrency.UNDEFINED;
		if (b.DoesProduction (ResourceCurrency.GOLD)) {
			type = ResourceCurrency.GOLD;
		} else if(b.DoesProduction (ResourceCurrency.IRONITE)) {
			type = ResourceCurrency.IRONITE;
		}
		
		if (type != ResourceCurrency.UNDEFINED && e.building.Data.ShouldShowCollectionPopup(type) && Singleton<BuildingPopupManager>.Instance.GetPopup<HUDMinePopup>(e.building) == null) {
			ShowAppropriatePopup(b, true); 
		}
	}

	/* Magic Building */
	private bool ShowMagicBuildingChargePopup(BuildingInstance building, bool fadeIn) {
		// A magic building that is not operating returns false, so the caller removes its label.
		if (building.status != BuildingInstance.Status.Operating) {
			return false;
		}

		// Display charge remaining or charging status

		float currentCharge = building.charge;
		float maximumCharge = building.template.GetMaximumCharge(building.level);
		// Charge becomes a whole percent of the level's maximum; for example 7 of 20 gives 35%.
		int percent = Mathf.RoundToInt(currentCharge / maximumCharge * 100f);
		string text;
		// Any value that rounds to 0, including charge under 0.5%, shows the max-charge label, and
		// exactly 100 shows FULL.
		if (percent == 0) {
			text = Localization.Get("infoDialog.stat.maxCharge");
		} else if (percent == 100) {
			text = Localization.Get("callToAction.full");
		} else {
			text = string.Format ("{0}%", percent);
		}

		CallToAction(building, text, fadeIn);

		return true;
	}
	
	/* Temporary Building Popups */
	private bool ShowTempBuildingTimeLeft(BuildingInstance building, bool fadeIn) {
		return false;
	}

	/// <summary>
	/// Update handler that rewrites the sending popup's text with the current countdown; the sender
	/// must be a HUDCallToActionPopup or the cast throws.
	/// </summary>
	private void CountDownExpiryTimer(System.Object sender, HUDCallToActionPopup.HUDCallToActionUpdateEventArgs e) {

		var popup = ((HUDCallToActionPopup) sender);
		var text = ExpiryTimeText(e.building.Data);

		popup.text = text;
	}

	private string ExpiryTimeText(BuildingInstance b) {
		// Remaining seconds are the gap between the building's removal time and server time,
		// truncated toward zero, formatted after the localized expiry label.
		return string.Format(
			"{0} {1}", 
			LanguageManager.TryAndGetLocString("callToAction.expiry"), 
			TimeUtils.TimeDurationToString(
				(int)(b.removeAtTime - ServerTime.ServerNow).TotalSeconds
			)
		);
	}

	private bool ShowUnitUpgradePopup(BuildingInstance building, bool fadeIn) {
		return false;
	}

	private void CallToAction(BuildingInstance building, string text, bool fadeIn) {
		CallToAction(building, text, fadeIn, null);
	}

	/// <summary>
	/// The popup is attached to the building's tile under the CallToActionPopup prefab name, then
	/// gets its text, visibility and optional update handler.
	/// </summary>
	private void CallToAction(BuildingInstance building, string text, bool fadeIn, EventHandler<HUDCallToActionPopup.HUDCallToActionUpdateEventArgs> updateHandler) {

	    // BuildingPopupManager isn't guaranteed to exist (e.g. if this was called from a screen other than BaseBuilder)
	    if (Singleton<BuildingPopupManager>.Instance == null) {
	        return;
	    }
		

		// A null result means no popup could be attached, and the text, handler and fade are then
		// skipped.
		var availablePopup = (HUDCallToActionPopup)Singleton<BuildingPopupManager>.Instance.AttachNewPopup<HUDCallToActionPopup>(building.buildingTile, "CallToActionPopup");

		if (availablePopup != null) {
			availablePopup.text = text;
			availablePopup.IsShowing = true;
			if (updateHandler != null) {
				availablePopup.UpdateStatusEvent += updateHandler;
			}
			if (fadeIn) {
				availablePopup.FadeIn();
			}
		}
	}

	private void HideCallToAction(BuildingInstance building) {
	    // BuildingPopupManager isn't guaranteed to exist (e.g. if this was called from a screen other than BaseBuilder)
	    if (Singleton<BuildingPopupManager>.Instance == null) {
	        return;
	    }
		

		Singleton<BuildingPopupManager>.Instance.RemovePopup(building.buildingTile);
	}
}
