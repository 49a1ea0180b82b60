/*
 * Fills a reusable inventory card from a realm inventory item and handles taps on it. SetItemData
 * resets the card, stores the item and, for building items, looks up the building template and
 * fills the labels, sprite, build-limit badge, rental-time badges and banner, then applies the
 * enabled or disabled style. Clicked flips the card to its front first; a later tap on the front
 * either plays the disabled-layer tween or starts a coroutine that asks the realm's
 * InventoryManager to begin using the item. On success it hides the inventory UI. The itemData and
 * buildingTemplate fields are shared by all these steps: SetItemData sets them and Reset clears
 * them.
 */
using UnityEngine;

using GarleVel.Realm;
using GarleVel.Utils;
using System.Collections;

// This class defines an inventory card.
// It's a 3D flippable card with 2D sprites on each side.
public class GUIInventoryItem : FlippableCard
{	
    // Sprites to update on the card
    public ELNERO_UILabel itemNameLabel;
    public ELNERO_UILabel itemDescriptionLabel;
    public ELNERO_UILabel itemSubHeaderLabel;
    public UIBuildingSprite buildingSprite;

    // Front contains rental time badge/label on top   
    public GameObject frontRentalTimeGo;
    public ELNERO_UILabel frontRentalTimeLabel;

    // Back contains rental time label
    public GameObject backRentalTimeGo;
    public ELNERO_UILabel backRentalTimeLabel;

    public ELNERO_UILabel quantityLabel;
    public GameObject buildLimitGo;
    public ELNERO_UILabel buildLimitLabel;
    public ELNERO_UILabel disabledReasonLabel;

    public GameObject disabledLayer;

    public GameObject levelStarContainer;
    public System.Collections.Generic.List<UISprite> levelStars;

	public GameObject fancyBanner;
	public ELNERO_UILabel fancyLabel;

    // item information reference
    GameData.RealmInventoryItem itemData = null;
    GameData.BuildingTemplate buildingTemplate = null;

    // Find parent HUD
    RealmViewHUDManager _parent = null;
    /// <summary>
    /// The ancestor search runs on first use and the result is cached; while no RealmViewHUDManager
    /// is found, the field stays null and each access searches again.
    /// </summary>
    RealmViewHUDManager HUDManager
    {
        get
        {
            if (_parent == null)
            {
                _parent = gameObject.GetComponentInParents<RealmViewHUDManager>();
            }
            return _parent;
        }
    }

    /// <summary>
    /// Like Description, SubHeader and DisabledReason, a missing label makes the getter return an
    /// empty string and the setter do nothing.
    /// </summary>
    private string Name
    {
        get => (itemNameLabel != null) ? itemNameLabel.text : string.Empty;
        set
        {
            if (itemNameLabel != null)
            {
                itemNameLabel.text = value;
            }
        }
    }

    private string Description
    {
        get => (itemDescriptionLabel != null) ? itemDescriptionLabel.text : string.Empty;
        set
        {
            if (itemDescriptionLabel != null)
            {
                itemDescriptionLabel.text = value;
            }
        }
    }

    private string SubHeader
    {
        get => (itemSubHeaderLabel != null) ? itemSubHeaderLabel.text : string.Empty;
        set
        {
            if (itemSubHeaderLabel != null)
            {
                itemSubHeaderLabel.text = value;
            }
        }
    }

    /// <summary>
    /// Write-only, for example 3 is shown as "3".
    /// </summary>
    private int Quantity
    {
        set
        {
            if (quantityLabel != null)
            {
                quantityLabel.text = value.ToString();
            }
        }
    }

    private string DisabledReason
    {
        get => (disabledReasonLabel != null) ? disabledReasonLabel.text : string.Empty;
        set
        {
            if (disabledReasonLabel != null)
            {
                disabledReasonLabel.text = value;
            }
        }
    }

    //  When disabled, show disabled reason label instead of starting item usage
    bool mIsDisabled = false;
    /// <summary>
    /// The setter only stores the flag and rewinds the disabled layer's TweenAlpha, so the next
    /// disabled tap in Clicked plays it from the start. The enabled or disabled look comes from
    /// SetEnabled's style swapper.
    /// </summary>
    public bool IsDisabled
    {
        get => mIsDisabled;
        set
        {
            mIsDisabled = value;

            if (disabledLayer != null)
            {
                var disabledTween = disabledLayer.gameObject.GetComponent<TweenAlpha>();
                if (disabledTween != null)
                {
                    disabledTween.ResetToBeginning();
                }
            }
        }
    }

    // Called from the scroll grid to reset the item prefab for reuse
    public void Reset()
    {
        itemData = null;
        buildingTemplate = null;
        
        Name = string.Empty;
        Description = string.Empty;
        SubHeader = string.Empty;

        buildingSprite.gameObject.SetActive(false);

        frontRentalTimeGo.SetActive(false);
        backRentalTimeGo.SetActive(false);

		fancyBanner.SetActive(false);
		
        buildLimitGo.SetActive(false);
    }

    // Called from a RealmInventoryContainer
    public void SetItemData(GameData.RealmInventoryItem item)
    {
        // Reset runs before the item is stored. An unsupported type only logs an error, which
        // leaves the card blank.
        Reset();
        itemData = item;

        switch (itemData.type)
        {
            case GameData.InventoryItemType.BUILDING:
                SetBuildingItemData();
                break;
            default:
                Debug.LogError(itemData.type + " inventory item type not implemented");
                break;
        }
    }

    private void SetBuildingItemData()
    {
        // On a failed lookup or a wrong item, the method returns after logging. The card then
        // keeps the empty text from Reset, and SetEnabled is not called, so the card keeps the
        // IsDisabled value it had before.
        buildingTemplate = ResourceManager.Instance.TemplateDatabase.LookupBuilding(itemData.TemplateID);
        if (buildingTemplate == null || string.IsNullOrEmpty(itemData.TemplateID) || itemData.type != GameData.InventoryItemType.BUILDING)
        {
            UnityEngine.Debug.LogError("Item not found or this is not a Building item");
            return;
        }

        Name = buildingTemplate.ItemName;
        Description = buildingTemplate.ItemDescription;
        Quantity = itemData.quantity;

        DisabledReason = buildingTemplate.GetDisabledReason();

        SetBuildingSprite();
        SetBuildingBuildLimit();  
        SetBuildingSpecial();

        // enable or disable
        SetEnabled(itemData.quantity > 0 && buildingTemplate.ShouldEnable());
    }

    private void SetBuildingSprite()
    {
        if (buildingTemplate == null)
        {
            return;
        }

        // The sprite is picked from the template at the item's own level.
        buildingSprite.SetSprite(buildingTemplate, itemData.Level);
        buildingSprite.gameObject.SetActive(true);
    }

    private void SetBuildingLevel()
    {
        int level = 1;
        level = itemData.Level;

        SubHeader = string.Format(Localization.Get("common.level"), level);        
    }

    /// <summary>
    /// The limit depends on the active realm's stronghold level. The built count comes from the
    /// realm's build-limit map keyed by template and is 0 when there is no entry. For example, 2
    /// built with a limit of 5 shows "2/5", and a limit of 0 hides the badge.
    /// </summary>
    private void SetBuildingBuildLimit()
    {
        if (buildLimitLabel != null)
        {
            GarleVel.Realm.Realm realm = PlayerDataManager.Instance.GetActiveRealm();
            var buildLimits = realm.data.GetBuildLimits();

            GameData.RealmInstance.BuildLimit buildLimit;
            int builtCount = 0;
            int buildLimitCount = buildingTemplate.GetBuildLimit(realm.BuildingManager.GetStrongholdLevel());

            if (buildingTemplate is GameData.BuildingTemplate && buildLimits.TryGetValue(buildingTemplate, out buildLimit))
            {
                builtCount = buildLimit.built;
            }

            buildLimitLabel.text = string.Format("{0}/{1}", builtCount, buildLimitCount);
            buildLimitGo.SetActive(buildLimitCount > 0);
        }
    }

    // Show disabled layer if shouldEnable is false
    private void SetEnabled(bool enabled)
    {
        // The flag is stored before the style is applied, so Clicked sees the new state. The style
        // name is "Enabled" or "Disabled", applied by a WidgetGroupStyleSwapper on the same
        // GameObject.
        IsDisabled = !enabled;
        WidgetGroupStyleSwapper styler = GetComponent<WidgetGroupStyleSwapper>();        
        if (styler != null)
        {
            styler.Apply(enabled ? "Enabled" : "Disabled");
        }
        else
        {
            Debug.LogError("No style swapper found");
        }
    }

    private void SetBuildingSpecial()
    {
        SetBuildingRentalTime();
		SetFancyLabel();
    }

    /// <summary>
    /// The duration is read from the level-1 attributes. A duration of zero or less leaves both
    /// badges hidden, as Reset left them. The float is truncated, so 90.7 becomes 90 before
    /// formatting, and both faces get the same text.
    /// </summary>
    private void SetBuildingRentalTime()
    {
        // Assume that rental time / duration is the same for all levels.
        if (buildingTemplate == null)
        {
            return;
        }

        var currentLevel = 1;
        float duration = buildingTemplate.GetAttrsByLevel(currentLevel).BuildingDuration; 
        if (duration <= 0)
        {
            return;
        }

        if (backRentalTimeLabel != null)
        {
            backRentalTimeLabel.text = TimeUtils.TimeDurationToString((int)duration);
            backRentalTimeGo.SetActive(true);
        }

        if (frontRentalTimeLabel != null)
        {          
            frontRentalTimeLabel.text = TimeUtils.TimeDurationToString((int)duration);
            frontRentalTimeGo.SetActive(true);
        }
    }

	private void SetFancyLabel()
	{
		// The banner is shown only for templates tagged both "halfling" and "buff_building", and
		// only when fancyLabel exists. The text is the localized buff value with "!" appended, for
		// example "+10%" becomes "+10%!".
		if (buildingTemplate != null
		    && buildingTemplate.HasTag("halfling")
			&& buildingTemplate.HasTag("buff_building")
			&& fancyLabel != null)
		{
            var buffVal = buildingTemplate.GetLocalizedBuffAttribute();
			fancyLabel.text = string.Format("{0}!", buffVal);
			fancyBanner.gameObject.SetActive(true);
		}
		else if (fancyBanner != null)
		{
			fancyBanner.gameObject.SetActive(false);
		}
	}

    // Clicked the card -> un/flip
    public void Clicked()
    {
        // A tap on the back only flips the card, so using the item always takes a tap while the
        // front is showing.
        if (ShowingFront == false)
        {
            FlipOver();
            return;
        }

        // Front is showing, so show disabled layer or close panel and start item usage
        if (IsDisabled)
        { 
            // On a disabled card, the disabled layer's UIPlayTween plays forward and the item is
            // not used.
            if (disabledReasonLabel != null)
            {
                UIPlayTween tween = disabledLayer.GetComponent<UIPlayTween>();
                if (tween != null)
                {
                    tween.Play(true);
                }    
            }
            return;
        }

        // Use the item
        switch (itemData.type)
        {
            case GameData.InventoryItemType.BUILDING:
                StartCoroutine(UseBuildingItem());
                break;
            default:
                Debug.LogError(itemData.type + " inventory item type not implemented");
                break;
        }
    }

    /// <summary>
    /// Waits for InitiateItemUsage to finish and reads its bool result. A false result leaves the
    /// UI as it is. On true, an open async panel is hidden and given the result; otherwise the
    /// Inventory panel is hidden through a HUD transition.
    /// </summary>
    private IEnumerator UseBuildingItem()
    {
        if (itemData.type != GameData.InventoryItemType.BUILDING)
        {
            Debug.LogError("This is not a Building item");
            yield break;
        }

        InventoryManager inventory = PlayerDataManager.Instance.GetActiveRealm().InventoryManager;

        Coroutine<bool> useItem = this.StartCoroutine<bool>(inventory.InitiateItemUsage(itemData));
        yield return useItem.coroutine;

        if (useItem.Value)
        {
            if (HUDManager.isAyncPanelShowing) HUDManager.HideAsyncPanel(useItem.Value);
            else HUDManager.Transition(RealmViewHUDManager.Panels.Inventory, RealmViewHUDManager.PanelActions.Hide);
        }
    }

    private void SetBuildingLevelStars()
    {
        if (levelStarContainer == null || levelStars == null)
        {
            return;
        }

        if (buildingTemplate != null && buildingTemplate.HasTag("halfling"))
        {
            var level = buildingTemplate.GetHalflingLevel();
            for (int i = 0; i < levelStars.Count; i++)
            {
                levelStars[i].gameObject.SetActive(i < level);
            }
            levelStarContainer.SetActive(true);
        }
        else
        {
            levelStarContainer.SetActive(false);
        }
    }
}
