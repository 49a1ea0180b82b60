/*
 * Drives one card in a shop grid. SetItemData stores a buyable template and fills in the card's
 * name, description, build time, cost text and icon, banners, special labels and art, then works
 * out whether the card is disabled. The art comes from one of three places: a cached inactive
 * dummy Building for building templates and building fulfillment items, the realm's single summon
 * gate for summon-gate protection goods, or an atlas sprite or an asynchronously loaded PNG for
 * other virtual goods. OnEnable and Update re-run the cost, limit, banner and sale passes so the
 * card keeps up with resources, limits and the sale countdown. OnEnable does this only once a
 * template is set. A click flips the card to its front, starts the purchase coroutine, or plays
 * the disabled-reason tween. Hiding a banner or a cost icon also detaches its widgets from their
 * NGUI panel.
 */
using System.Collections;
using System.Collections.Generic;
using GarleVel;
using GarleVel.Realm;
using GarleVel.Utils;
using UnityEngine;



/// <summary>
/// items see more than one state,there are...
///  _locked:  at a cost or a level
/// buildingList - normal state
/// mystery system state ( possible combine with buildinglist state)
/// package state
///  event  state
/// super charged
/// </summary>
public class GUIStoreItem : FlippableCard
  {
    /// <summary>
    /// Pairs a currency with the sprite that shows it. SetCostIcon walks the list and leaves active
    /// only the entries whose currency matches the one chosen.
    /// </summary>
    [System.Serializable]
    public class CostSpriteInfo {
      public GameData.ResourceCurrency currency;
      public UISprite sprite;
    }

    /// <summary>
    /// Local x position given to the cost label when a nonzero cost is shown right-pivoted, so the
    /// text sits beside its currency icon.
    /// </summary>
    public const int COST_LABEL_X_OFFSET = 70;

    //-------------------------------------------------------------
    //
    //  Inspector variable
    //
    public List<CostSpriteInfo> costSprites = new List<CostSpriteInfo>();
    /// <summary>
    /// Fetched lazily from itemView the first time a virtual good is shown. Until then
    /// SetItemSpriteColor returns without doing anything.
    /// </summary>
    private UISprite itemSprite;
    public UISprite infoBackground;
    public GameObject itemView;
    public UIBuildingSprite buildingSprite;
    public UISprite background;
    public ELNERO_UILabel itemNameLabel;
    public ELNERO_UILabel itemDescriptionLabel;
    public ELNERO_UILabel itemDescriptionNameLabel;
    public UISprite buildTimeIcon;
    public ELNERO_UILabel buildTimeLabel;
    public ELNERO_UILabel buildCost;
    public GameObject numPurchasedArea;
    public ELNERO_UILabel numPurchasedLabel;

    public ELNERO_UILabel builtStaticLabel;
    public ELNERO_UILabel builtLabel;

    public GameObject descriptionButton;

    public UIImageButton flipImageButton;

    public ELNERO_UILabel disabledReasonLabel;

    public ELNERO_UILabel frontRentalTimeLabel;
    public ELNERO_UILabel backRentalTimeLabel;
    public ELNERO_UILabel subheaderLabel;

    public ELNERO_UILabel fancyLabel;
    public GameObject fancyBanner;

    public GameObject levelStarContainer;
    /// <summary>
    /// Becomes the local position of the PNG icon that SetIcon creates under itemView.
    /// </summary>
    public Vector3 backgroundImageOffset = Vector3.zero; // Sometimes they fit together when offset
    public List<UISprite> levelStars;

    public UISprite pinwheelSprite;

    //variant 1 present when packge present
    public GameObject packageBannerGameObject;
    public ELNERO_UILabel packageBannerLabel;

    //variant 2 present on discounted items
    public GameObject saleBannerGameObject;
    public ELNERO_UILabel saleBannerBonusLabel;  //12% bonus
    public ELNERO_UILabel saleBannerTimeleftLabel;  //10h left

    //variant 3 ( all three are the store_date_banner prefab )
    public GameObject newItemIcon; //New Item  banner

    /// <summary>
    /// Set only by SetItemData; almost every pass below reads it.
    /// </summary>
    private GameData.IBuyableItem itemTemplate;
    /// <summary>
    /// Parent of disabledReasonLabel, captured in SetItemData. IsDisabled rewinds its TweenAlpha,
    /// and OnClick plays its UIPlayTween.
    /// </summary>
    private GameObject disabledLayer;

    private RealmViewHUDManager _parent;
    private UIGrid uiGridParent;
    private bool mIsDisabled;
    private float lastUpdate;

    /// <summary>
    /// Searches up the hierarchy on first use and caches the result. If no manager is found, the
    /// field stays null and the search repeats on the next access.
    /// </summary>
    private RealmViewHUDManager HUDManager
    {
      get
      {
        if (_parent == null)
          _parent = gameObject.GetComponentInParents<RealmViewHUDManager>();

        return _parent;
      }
    }

		/// <summary>
		/// Grid that holds this card and its siblings; SetSiblingEnabled searches under it.
		/// </summary>
		private UIGrid uiGrid {
			get {
				if ( uiGridParent == null ) {
					uiGridParent = gameObject.GetComponentInParents<UIGrid>();
				}

				return uiGridParent;
			}
		}

    public GameData.IBuyableItem ItemTemplate {
      get {
        return itemTemplate;
      }
    }

    public bool IsDisabled
    {
      get { return mIsDisabled; }
      // Stores the flag, then rewinds the disabled layer's alpha tween so it can play from its
      // start again, then restyles the card through disableButton. Setting the same value again
      // still re-applies the style.
      set
      {
        mIsDisabled = value;
        if (disabledLayer != null)
        {
          TweenAlpha ta = disabledLayer.gameObject.GetComponent<TweenAlpha>();
          if (ta != null)
          {
            ta.ResetToBeginning();
          }
        }
        disableButton(mIsDisabled);
      }
    }

    private string Name {
      // Reads the name back from the label, so it is empty when no name label is assigned. The
      // setter writes both the front name label and the name label on the description side.
      get { return (itemNameLabel != null) ? itemNameLabel.text : string.Empty; }
      set {
        {
          if (itemNameLabel != null)
            itemNameLabel.text = value;
        }

        if (itemDescriptionNameLabel != null)
          itemDescriptionNameLabel.text = value;
      }
    }

    private string Description {
      get { return (itemDescriptionLabel != null) ? itemDescriptionLabel.text : string.Empty; }
      set {
        if (itemDescriptionLabel != null) {
          itemDescriptionLabel.text = value;
        }
      }
    }

    /// <summary>
    /// Written only by SetRentalBuildingLevel.
    /// </summary>
    private string SubHeader {
      get { return (subheaderLabel != null) ? subheaderLabel.text : string.Empty; }
      set {
        if (subheaderLabel != null) {
          subheaderLabel.text = value;
        }
      }
    }



    //-------------------------------------------------------------
    // package-related
    //
    private bool ShowPackageBanner
    {
      // Reports the banner as shown only when the object exists and is itself active, whatever the
      // state of its parents.
      get { return (packageBannerGameObject != null && packageBannerGameObject.activeSelf); }
      set
      {
        if (packageBannerGameObject != null)
        {
          packageBannerGameObject.SetActive(value);
          if (!value)
          {
            //process the ngui and remove widgets when not active
            //we need it to have zero panel association otherwise we get a draw call
            //per item that has a package banner (each has a sprite drawn underneath the item)
            var widgets = packageBannerGameObject.GetComponentsInChildren<UISprite>(true);
            // Includes inactive children, because the banner has just been deactivated.
            for (int i = 0; i < widgets.Length; i++)
            {
              if (widgets[i].panel != null)
              {
                widgets[i].panel.RemoveWidget(widgets[i]);
              }
            }
          }
        }
      }
    }

    private void SetBannerText()
    {
      // BannerText drives both the label and the banner's visibility: null or empty text hides the
      // banner, and any other text shows it.
      var bannerText = itemTemplate.BannerText;
      if (packageBannerLabel != null)
      {
        packageBannerLabel.text = bannerText;
      }
      ShowPackageBanner = !string.IsNullOrEmpty(bannerText);
    }

    //-------------------------------------------------------------
    //  sale-banner-specific stuff ( also powers date banner)
    //
    private bool ShowSaleBanner
    {
      get { return (saleBannerGameObject != null && saleBannerGameObject.activeSelf); }
      set
      {
        if (saleBannerGameObject != null)
        {
          saleBannerGameObject.SetActive(value);
          if (!value)
          {
            //process the ngui and remove widgets when not active
            //we need it to have zero panel association otherwise we get a draw call
            //per item that has a sale banner (just like we do for package banner)
            var widgets = saleBannerGameObject.GetComponentsInChildren<UIWidget>(true);;
            // The search above is for UIWidget rather than UISprite, so the bonus and time labels
            // are detached along with the sprites.
            for (int i = 0; i < widgets.Length; i++)
            {
              if (widgets[i].panel != null)
              {
                widgets[i].panel.RemoveWidget(widgets[i]);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// The New banner follows IsNewItem, independent of the sale. When the item is not on sale, the
    /// sale banner hides and its labels keep their old text. Otherwise the bonus text comes from
    /// SaleText, and the timer is either hidden or shows the time left until the shop database's
    /// store expiry date. Update calls this once a second while the front is shown, so the
    /// countdown keeps moving.
    /// </summary>
    void SetSaleMarkup()
    {
      // set new here
      if(newItemIcon != null)
      {
        newItemIcon.gameObject.SetActive(itemTemplate != null && itemTemplate.IsNewItem);
      }

      var isOnSale = (itemTemplate != null && itemTemplate.IsOnSale);

      ShowSaleBanner = isOnSale;
      if (!isOnSale)
      {
        return;
      }
      // From here on the two sale labels are used directly, so an item on sale needs both
      // assigned.
      saleBannerBonusLabel.text = itemTemplate.SaleText;
      //this side-steps the timer case
      if( itemTemplate.ShouldHideSaleTimer )
      {
        saleBannerTimeleftLabel.gameObject.SetActive( false );
      }
      else
      {
      // Measured against server time, not the device clock. The cast truncates toward zero, so
      // 90.7 seconds left shows as 90. A past expiry is clamped to 0 rather than shown as
      // negative.
      int secsLeft = (int)(ResourceManager.Instance.ShopDatabase.GetStoreExpiryDate() - ServerTime.ServerNow).TotalSeconds;
      if (secsLeft < 0)
      {
        secsLeft = 0;
      }
      saleBannerTimeleftLabel.text = string.Format("{0} {1}", Localization.Get("battlehud.realminfo.timeRemaining"),
                                                    TimeUtils.TimeDurationToString(secsLeft, " ", "time.none"));
      saleBannerTimeleftLabel.gameObject.SetActive( true );
      }
    }



    //-------------------------------------------------------------
    void SetCostIcon( GameData.ResourceCurrency currency )
    {
      // Only entries whose currency equals the argument stay active, and several entries with that
      // currency would all show. UNDEFINED hides every entry unless one is listed for UNDEFINED.
      // Hidden sprites are detached from their panel so they add no draw calls.
      for( int  i=0; i< costSprites.Count; ++i )
      {
        bool enable = ( costSprites[ i ].currency == currency );
        costSprites[i].sprite.gameObject.SetActive(enable);
        costSprites[i].sprite.Invalidate(true);
        if( !enable )
	      {
          if( costSprites[i].sprite.panel != null )
          {
            costSprites[i].sprite.panel.RemoveWidget( costSprites[i].sprite );
          }
        }
      }
    }

    /// <summary>
    /// Set needed NGUI data with the given template.
    /// </summary>
    /// <param name="template"></param>
    public void SetItemData(GameData.IBuyableItem template) {
      // The template is stored first because every Set pass reads itemTemplate. IsDisabled is
      // reset to false so a reused card drops any old disabled look before SetBuildLimits near the
      // end decides the real state. itemForDisplay stays null unless a Building is found, and that
      // choice decides between buildingSprite and itemView at the end.
      Building itemForDisplay = null;

      itemTemplate = template;
      if (disabledReasonLabel != null)
      {
        disabledLayer = disabledReasonLabel.transform.parent.gameObject;
      }

      IsDisabled = false;


      // HideTitle blanks both name labels rather than hiding them.
      Name = (itemTemplate.HideTitle == false) ? itemTemplate.ItemName : string.Empty;
      Description = itemTemplate.ItemDescription;
      SetBuildTime(itemTemplate.BuildTime);
      
      SetBuildCost();

      SetInfoButton();
      SetBannerText();
      SetSpecialValues();
      SetSaleMarkup();


      // Hidden by default. Only non-package currency goods with a positive CrystalValue turn it
      // back on below.
      NGUITools.SetActive(numPurchasedArea, false);

      if (template is GameData.BuildingTemplate) {
        var template1 = (GameData.BuildingTemplate)template;
        itemForDisplay = null;

        // Build-menu buildings are always shown at level 1, so a template whose id is X is cached
        // under the key "X.1".
        string buildingID = string.Format("{0}.{1}", template1.id, 1);
        
        // If we haven't created this building yet, make a new dummy one
        // to just display.
        if (!dummyBuildings.TryGetValue(buildingID, out itemForDisplay)) {
          var instance = new GameData.BuildingInstance(template1, 1);
        
          itemForDisplay = Singleton<GameDataLoader>.Instance.MyBuildingFactory.CreateBuilding(instance);
          itemForDisplay.gameObject.SetActive(false);
          dummyBuildings.Add(buildingID, itemForDisplay);
        }
      } else if (template is GameData.VirtualGoodTemplate) {
        var template1 = (GameData.VirtualGoodTemplate)template;
        // Protection goods in the summon gate shop show the realm's existing gate tile, but only
        // when exactly one building is tagged summon_gate. With zero or several, an error is
        // logged and the card falls back to itemView.
        if (template1.Shop == GameData.Shop.SUMMON_GATES && template1.type == GameData.VirtualGoodType.PROTECTION) {
          GarleVel.Realm.Realm realm = PlayerDataManager.Instance.GetActiveRealm();
          IList<GameData.BuildingInstance> summonGates = realm.BuildingManager.GetBuildingsWithTag("summon_gate");
          
          // We'll find it if the button is enabled, so let's just let the button handle the error if there's a problem
          if (summonGates.Count == 1) {
            GameData.BuildingInstance summonGateInstance = summonGates[0];

            itemForDisplay = summonGateInstance.buildingTile;
          } else {
            Debug.LogError("No summon gate found!");
          }
        } else if (template1.Shop == GameData.Shop.CURRENCY && template1.type != GameData.VirtualGoodType.PACKAGE) {
          // Non-package currency goods take their atlas sprite from SpriteId, sized pixel-perfect.
          if (itemSprite == null)
            itemSprite = itemView.GetComponent<UISprite>();
          
          itemSprite.spriteName = itemTemplate.SpriteId;
          itemSprite.MakePixelPerfect();
          
          if (template1.CrystalValue() > 0) {
            NGUITools.SetActive(numPurchasedArea, true);
            numPurchasedLabel.text = template1.CrystalValue().FormatInteger(" ");
          }
        }

        // Applies to every virtual good, including the summon gate case above.
        if (itemSprite == null)
          itemSprite = itemView.GetComponent<UISprite>();

        // Open the data-themed .png instead of a sprite if we can find the png related to this template.
        if (template1.SpriteId.EndsWith("png")) {
          // Started on the parent HUD manager rather than on this card, so the load keeps running
          // if the card is deactivated. Meanwhile the atlas sprite is hidden.
          this.gameObject.GetComponentInParents<RealmViewHUDManager>().StartCoroutine(SetIcon());
          if (itemSprite != null) {
            // Disable the sprite since it's going to be overwritten by the PNG once it loads
            itemSprite.enabled = false;
          }
        } else {
          // Make sure the sprite is enabled since it's one that's derived from Unity's textureAtlas
          if (itemSprite != null) {
            itemSprite.enabled = true;
          }
        }
      } else if (template is GameData.VirtualGoodTemplate.VirtualGoodFulfillmentItem) {
        var item = template as GameData.VirtualGoodTemplate.VirtualGoodFulfillmentItem;
        // Building fulfillment items use the item's own level in the key, so level 3 caches under
        // "id.3", separate from the build menu's "id.1". Non-building fulfillment items get no
        // dummy and fall back to itemView.
        if (item.target.type == GameData.VirtualGoodType.BUILDING) {
          GameData.BuildingTemplate template1 = item.GetBuildingTemplate();
          int template2 = item.GetBuildingLevel();

          string buildingID = string.Format( "{0}.{1}", template1.id, template2);

          itemForDisplay = null;

          // Look up if we have an entry for it in building data shared between views
          // Maybe a bit overkill, but since FulfillmentItems can be the same thing as a building level seen in the build menu, let's try looking it up
          if (!dummyBuildings.TryGetValue(buildingID, out itemForDisplay)) {

            // If no pre-existing entry for this ID, let's make a dummy building
            // and store it in our dictionary
            GameData.BuildingInstance building = new GameData.BuildingInstance(template1, template2);
            
            itemForDisplay = Singleton<GameDataLoader>.Instance.MyBuildingFactory.CreateBuilding(building);
            itemForDisplay.gameObject.SetActive(false);
            dummyBuildings.Add(buildingID, itemForDisplay);
          }
        }
      } else {
        Debug.Log("template is something weird");
      }

      // Sets the final disabled state and the built/limit labels now that the template is stored.
      SetBuildLimits();

      // If we've created a dummy building, we don't need the art
      // and can skip right to that.
      if (buildingSprite != null && itemForDisplay != null) {
        itemView.SetActive(false);
        buildingSprite.gameObject.SetActive(true);
        
        buildingSprite.SetSprite(itemForDisplay);
      } else {
        itemView.SetActive(true);
        if (buildingSprite != null) {
          buildingSprite.gameObject.SetActive(false);
        }
      }
    }

    IEnumerator SetIcon() {
      // Loads "store-art/" plus SpriteId through CachedFile and polls once per frame until IsDone.
      // A missing file or an error is logged, and no icon is created.
      string iconName = string.Format("store-art/{0}", itemTemplate.SpriteId);

      Texture2D tex = null;

      CachedFile texFile = new CachedFile(iconName);
      texFile.GetFile();
      while (!texFile.IsDone) {
        yield return null;
      }

      if (texFile.Data != null) {
        // The 4x4 size is only a starting point, because LoadImage resizes the texture to the
        // decoded PNG. If decoding fails, the error is logged, but tex is still non-null, so an
        // icon is created anyway.
        tex = new Texture2D(4, 4, TextureFormat.ARGB32, false);
        if (!tex.LoadImage(texFile.Data)) {
          Debug.LogError(string.Format("Failed to load PNG image {0} with {1} data bytes", iconName, texFile.Data.Length));
        }
      }
      else if (!string.IsNullOrEmpty(texFile.Error)) {
        Debug.LogError(texFile.Error);
      }
      else {
        Debug.LogError("no data for cached file!");
      }

      if (tex != null) {
        //Create the icon
        GameObject iconPNG = new GameObject(itemTemplate.Id);
        UITexture uiTex = iconPNG.AddComponent<UITexture>();
        uiTex.shader = Shader.Find("Unlit/Transparent Colored");
        uiTex.mainTexture = tex;
        iconPNG.layer = itemView.layer;
        iconPNG.transform.parent = itemView.transform;
        iconPNG.transform.LocalPRSReset();
        iconPNG.transform.localPosition = backgroundImageOffset;
        uiTex.depth = background.depth + 2;
        uiTex.MakePixelPerfect();
      } else {
        Debug.Log("no texture");
      }
    }

    /// <summary>
    /// Set the back of the card to what it would be if it were disabled
    /// </summary>
    public void ShowBackClick()
    {
      // Re-applies the current disabled look before flipping, so the back matches the card's
      // state.
      disableButton(IsDisabled);
      ShowBack();
    }

    /// <summary>
    /// Occurs when the background is clicked.
    /// </summary>
    private void OnClick() {
      string soundToUse;

      // There are three outcomes. If the back is showing, the card only flips to the front. If the
      // front is enabled, the click sound plays and a purchase starts. If the front is disabled,
      // the disabled style is re-applied and the disabled layer's tween plays forward. A disabled
      // card without a reason label ignores the click.
      if (!ShowingFront) {
        ShowFront();
      } else if (!IsDisabled) {
        soundToUse = Tweakables.Instance.UI.button
                               .defaultMouseDownSound;
        SoundManager.PlaySoundAndForget(soundToUse);
        FireBuySequence();
      } else if (disabledReasonLabel != null) {
        disableButton(true);
        
        UIPlayTween ytWeen = disabledLayer.GetComponent<UIPlayTween>();
        if (ytWeen != null)
          ytWeen.Play(true);
      }
    }

    private void SetBuildTime(int seconds) {
      if (buildTimeLabel != null) {
        buildTimeLabel.text = TimeUtils.TimeDurationToString(seconds, " ");
      }
    }

    private void SetInfoButton() {
      if (flipImageButton != null) {
        // The flip button shows only when the description is non-null, not blank after trimming,
        // and not the placeholder "to be defined" in any letter case; "To Be Defined" also hides
        // it.
        flipImageButton.gameObject.SetActive(itemTemplate != null &&
                                             itemTemplate.ItemDescription != null &&
                                             !string.IsNullOrEmpty(itemTemplate.ItemDescription.Trim()) &&
                                             itemTemplate.ItemDescription.ToLower() != "to be defined");
      }
    }

    
    private void disableButton(bool shouldDisable) {
      // Purely visual: mIsDisabled is left alone. There are three effects: the style swapper's
      // "Disabled" or "Enabled" group, the background button's style from GetButtonStyle, and the
      // pinwheel rotation, which runs only when enabled and the template asks for AnimatePinwheel.
      // A missing swapper is logged, and the other two effects still apply.
      WidgetGroupStyleSwapper swapper = GetComponent<WidgetGroupStyleSwapper>();
      
      if (swapper != null) {
        swapper.Apply(shouldDisable ? "Disabled" : "Enabled");
      } else {
        Debug.LogError("No style swapper found");
      }

      ELNERO_UIButton button = background.GetComponent<ELNERO_UIButton>();
      if (button != null) {
        button.SetStyle(GetButtonStyle(shouldDisable));
      }

      // animate pinwheel
      if (pinwheelSprite != null) {
        var rotater = pinwheelSprite.GetComponent<TweenRotation>();
        if (rotater != null) {
          rotater.enabled = shouldDisable ? false : itemTemplate.AnimatePinwheel;
        }
      }

    }

    private void SetItemSpriteColor(Color color) {
      // Tints itemSprite and every UISprite beneath it, inactive ones included.
      if (itemSprite == null)
        return;

      foreach (UISprite spr in itemSprite.GetComponentsInChildren<UISprite>(true))
        spr.color = color;
    }

    private void SetBuildingSpriteColor(Color color) {
      // Tints every UISprite under buildingSprite, inactive ones included.
      if (buildingSprite == null)
        return;

      foreach (UISprite spr in buildingSprite.GetComponentsInChildren<UISprite>(true))
        spr.color = color;
    }

    /// <summary>
    /// Sets the build cost label.
    /// </summary>
    private void SetBuildCost() {
      // Each cost entry becomes one line of the label, joined with "\n". The affordability colour
      // comes from HasResourcesAvailable on the whole list. costStruct ends up as the last entry,
      // and it alone decides the label's pivot and the icon shown.
      ResourceController resourceController = Singleton<BaseBuildingManager>.Instance.resources;
      IList<GameData.ResourceCost> ResourceCostList = itemTemplate.BuildCosts;
      ELNERO_IAPProduct product = null;
      
      if (itemTemplate is GameData.VirtualGoodTemplate) {
        // Only virtual goods are looked up as IAP products, so a cash cost on any other template
        // type uses the fallback format.
        product = IAPManager.Instance.GetProduct((GameData.VirtualGoodTemplate)itemTemplate);
      }

      GameData.ResourceCost costStruct = null;

      if (buildCost != null)
      {
        string costText = string.Empty;
        bool haveResources = resourceController.HasResourcesAvailable(ResourceCostList);

        if (ResourceCostList != null)
        {
          int costCount = ResourceCostList.Count;
          string[] costStrings = new string[costCount];

          for (int i = 0; i < costCount; i++)
          {
            var cost = ResourceCostList[i];
            if (cost.resource == GameData.ResourceCurrency.CASH) {
              if (product != null) {
                costStrings[i] = product.formattedPrice;
              } else {
                Debug.LogError("Could not find formatted price, using default formatting (" + Name + ")");
                // The fallback treats the cost as cents: 499 gives "$4.99" and 1250 gives
                // "$12.50".
                costStrings[i] = string.Format("${0}.{1:00}", cost.cost / 100, cost.cost % 100);
              }
            } else {
              // Zero or negative non-cash costs show the localized "shop.free" text instead of a
              // number.
              costStrings[i] = (cost.cost <= 0) ? Localization.Get("shop.free") : cost.cost.FormatInteger(" ");
            }

            costStruct = cost;
          }

          costText = string.Join("\n", costStrings);
        }

        buildCost.text = costText;

        if (haveResources) {
          buildCost.color = Tweakables.Instance.UI.canAffordColour;
        }
        else {
          buildCost.color = Tweakables.Instance.UI.cantAffordColour;
        }
        // check just the last cost because the checkResourcesAvailable just checks the last one afaik
        // we really need the cost to say which icon needs to be displayed


        // when the cost is free (costs 0) we want to place the text in the center
        // but it needs to be directly horizontal from the cost icon
        if (costStruct == null || costStruct.cost <= 0) {
          buildCost.SetPivot(UIWidget.Pivot.Center);
          buildCost.transform.LocalPRSReset();
        }
        else {
          buildCost.SetPivot(UIWidget.Pivot.Right);
          buildCost.transform.LocalPRSReset();
          // After the reset, only x is set to the fixed offset and y keeps its reset value.
          buildCost.transform.localPosition = new Vector3(COST_LABEL_X_OFFSET, buildCost.transform.localPosition.y);
        }
      }
      // Runs even without a cost label. A free or empty cost passes UNDEFINED, which hides every
      // icon unless one is listed for that currency.
      SetCostIcon(costStruct == null || costStruct.cost <= 0 ? GameData.ResourceCurrency.UNDEFINED : costStruct.resource);
    }

    private void SetBuildLimits(bool fromUpdate = false)
    {
      // fromUpdate is true only when Update sees the card turning to its front. A disabled
      // template also has its disabled-reason text fetched.
      var isEnabled = itemTemplate.ShouldEnable();
      var disabledReason = isEnabled ? null : itemTemplate.GetDisabledReason();

      // While a FUXManager exists and is incomplete, an update-time check can disable the card but
      // never re-enable it, so a card that OnEnable's FUX filter disabled stays disabled. Every
      // other call applies the template's state directly.
      if (!Singleton<FUXManager>.Exists() || Singleton<FUXManager>.Instance.IsComplete || !fromUpdate || !isEnabled)
      {
        IsDisabled = !isEnabled;
      }

      if (!isEnabled && disabledReasonLabel != null) {
        disabledReasonLabel.text = disabledReason;
      }

      if (builtLabel != null) {
        Realm realm = PlayerDataManager.Instance.GetActiveRealm();
        var buildLimits = realm.data.GetBuildLimits();

        GameData.RealmInstance.BuildLimit limit;
        int buildingCount = 0;
        // The limit depends on the realm's stronghold level.
        int limitCount = itemTemplate.GetBuildLimit(realm.BuildingManager.GetStrongholdLevel());

        

        // For building templates, the built count comes from the realm's build limits keyed by
        // template; a missing entry leaves it at 0.
        if (itemTemplate is GameData.BuildingTemplate && buildLimits.TryGetValue(itemTemplate as GameData.BuildingTemplate, out limit))
        {
          buildingCount = limit.built;
        }
        else if (itemTemplate is GameData.VirtualGoodTemplate.VirtualGoodFulfillmentItem) {
          GameData.VirtualGoodTemplate.VirtualGoodFulfillmentItem item = itemTemplate as GameData.VirtualGoodTemplate.VirtualGoodFulfillmentItem;
          if (item.target.type == GameData.VirtualGoodType.BUILDING) {
            AttributeMap attribs = item.target.attributes;
            // For building fulfillment items, the attributes replace both numbers: num=5, built=2,
            // upgraded=1 shows "3/5".
            limitCount = attribs.GetInt("num", 0);
            buildingCount = attribs.GetInt("built", 0) + attribs.GetInt("upgraded", 0);
          }
        }
        
        builtLabel.text = string.Format("{0}/{1}", buildingCount, limitCount);
        // A limit of zero or less hides both the count and its static caption.
        builtLabel.gameObject.SetActive(limitCount > 0);
        builtStaticLabel.gameObject.SetActive(limitCount > 0);
      }
    }

    ////
    /// func <summary>
    /// Apply special handling based on the template
    /// </summary>
    /// </func>
    ///
    private void SetSpecialValues()
    {
      SetRentalTime();
      SetFancyLabel();
    }

    /// <summary>
    /// Set the rental time text label on the flip-up panel
    /// </summary>
    ///
    private void SetRentalTime() {
      // Only building templates with a positive level-1 BuildingDuration set these labels;
      // otherwise they keep their previous text. The cast truncates, so 3600.9 seconds formats as
      // 3600.
      GameData.BuildingTemplate templ = itemTemplate as GameData.BuildingTemplate;
      if (templ == null) {
        return;
      }
      float duration = templ.GetAttrsByLevel(1).BuildingDuration;
      if (duration <= 0f) {
        // Not a rental building, 
        return;
      }
      if (backRentalTimeLabel != null) {
        backRentalTimeLabel.text = TimeUtils.TimeDurationToString((int)duration, " ");
      }
      if (frontRentalTimeLabel != null) {
        frontRentalTimeLabel.text = TimeUtils.TimeDurationToString((int)duration, " ");
      }
    }


    /// <summary>
    /// Set the subheader label to the building level, if applicable.
    /// </summary>
    private void SetRentalBuildingLevel() {
      GameData.BuildingTemplate template = itemTemplate as GameData.BuildingTemplate;
      
      // Only templates tagged halfling get a subheader, built from the localized "common.level"
      // format with the level as its argument.
      if (template != null && template.HasTag("halfling")) {
        SubHeader = string.Format(Localization.Get("common.level"), template.GetHalflingLevel());
      }
    }

    /// <summary>
    /// Set the fancy label-and-banner that advertises a building buff.
    /// </summary>
    private void SetFancyLabel()
    {
      GameData.BuildingTemplate template = itemTemplate as GameData.BuildingTemplate;
      // Needs both the halfling and buff_building tags and an assigned fancyLabel. The text is the
      // level-1 buff description with "!" appended. In every other case the banner is hidden if it
      // exists.
      if (template != null && template.HasTag("halfling") && template.HasTag("buff_building") && fancyLabel != null)
      {
        string limitDescription = template.GetLocalizedBuffAttribute(1);
        fancyLabel.text = string.Format("{0}!", limitDescription);
        fancyBanner.gameObject.SetActive(true);
      }
      else if (fancyBanner != null)
      {
        fancyBanner.gameObject.SetActive(false);
      }
    }

    /// <summary>
    /// Set the level stars display according to the animal's current level, if applicable.
    /// </summary>
    private void SetLevelStars()
    {
      if (levelStarContainer == null || levelStars == null) {
        return;
      }
      GameData.BuildingTemplate template = itemTemplate as GameData.BuildingTemplate;
      if (template != null && template.HasTag("halfling"))
      {
        int level = template.GetHalflingLevel();
        // The first level stars are shown and the rest hidden: level 2 with five stars shows the
        // first two. A level above the count shows them all.
        for (int i = 0; i < levelStars.Count; i++) {
          levelStars[i].gameObject.SetActive(i < level);
        }
        levelStarContainer.SetActive(true);
      }
      else
      {
        levelStarContainer.SetActive(false);
      }
    }

    protected override void OnEnable() {
      base.OnEnable();

      // Refreshes the card each time it is enabled, since resources, limits and sales may have
      // changed while it was hidden. The FUX filter runs afterwards so it overrides
      // SetBuildLimits. While FUX_ShopItemOnlyEnable is set and the FUX is incomplete, any item
      // whose Id is not in the allowed list is forced disabled with the "fux.notavailable" reason.
      if (itemTemplate != null) {
        SetBuildCost();
        SetBuildLimits();
        SetBannerText();
        SetSaleMarkup();

        // If itemonly enable and FUX hides this item, then disable the item
        if (Singleton<FUXManager>.Exists() && !Singleton<FUXManager>.Instance.IsComplete &&
            Singleton<FUXManager>.Instance.FUX_ShopItemOnlyEnable) {
          bool showShopItem = false;
          for (int i = 0; i < Singleton<FUXManager>.Instance.FUX_ShopItemOnlyEnableIds.Count; i++) {
            if (itemTemplate.Id.Equals(Singleton<FUXManager>.Instance.FUX_ShopItemOnlyEnableIds[i])) {
              showShopItem = true;
              break;
            }
          }
          if (!showShopItem) {
            IsDisabled = true;
            if (disabledReasonLabel != null) {
              disabledReasonLabel.text = Localization.Get("fux.notavailable");
            }
          }
        }
      }
    }

    protected override void Update() {
      // Captured before base.Update, which may change ShowingFront. The refresh below therefore
      // runs only on the frame when a pending flip toward the front happens.
      bool shouldFlip = (ShouldShowFront != ShowingFront);
      base.Update();
      if (shouldFlip && ShouldShowFront) {
        SetBuildLimits(true);
        SetInfoButton();
        SetBannerText();
        SetSaleMarkup();
      }
      lastUpdate += Time.deltaTime;
      var interval = 1f;
      // Frame times of 0.3 seconds give 0.3, 0.6, 0.9, 1.2, so the refresh fires at 1.2. Resetting
      // to 0 drops the overshoot.
      if (lastUpdate > interval) {
        if (ShouldShowFront) {
          SetSaleMarkup();
        }
        lastUpdate = 0;
      }
    }

		/////// more
		
		private Dictionary<string, Building> dummyBuildings = new Dictionary<string, Building>();

		private void FireBuySequence() {
			StartCoroutine(BuyItem());
		}

		private IEnumerator BuyItem() {
			// Runs the template's own InitiatePurchase coroutine and waits for its boolean result.
			// On false nothing else happens. On true, the sibling cards are restyled, and then
			// either the async panel is hidden or the shop subpanel is closed.
			Coroutine<bool> doInitiate = this.StartCoroutine<bool>(itemTemplate.InitiatePurchase());
      yield return doInitiate.coroutine;



			if (doInitiate.Value) {
				SetSiblingEnabled(false);
        if (HUDManager.isAyncPanelShowing)
          HUDManager.HideAsyncPanel(doInitiate.Value);
        else
				  HUDManager.Transition(RealmViewHUDManager.Panels.ShopSubPanel, RealmViewHUDManager.PanelActions.Hide);
			}
    }

      private void SetSiblingEnabled(bool areEnabled) {
      // Includes this card, but only active ones. The flag goes unchanged into disableButton as
      // shouldDisable, and each card's mIsDisabled stays as it was.
      GUIStoreItem[] items = uiGrid.GetComponentsInChildren<GUIStoreItem>(false);

      for (int i = 0, iMax = items.Length; i < iMax; i++) {
        items[i].disableButton(areEnabled);
      }
    }

		/// <summary>
    /// The store button style
    /// </summary>
    private string GetButtonStyle(bool shouldDisable)
    {
      // Packages and fulfillment items count as packages. A disabled card always gets
      // "button.shop.disabled", ignoring the template's style. An enabled card uses the template's
      // ShopButtonStyle when one is set; otherwise packages get "button.shop." plus the active
      // realm's faction, and everything else gets the default.
      bool isPackage = (itemTemplate is GameData.VirtualGoodTemplate && ((GameData.VirtualGoodTemplate)itemTemplate).type == GameData.VirtualGoodType.PACKAGE) ||
                       itemTemplate is GameData.VirtualGoodTemplate.VirtualGoodFulfillmentItem;

      string style = "button.shop.default";
      if (shouldDisable)
      {
        style = "button.shop.disabled";
      }
      else
      {
        if (!string.IsNullOrEmpty(itemTemplate.ShopButtonStyle))
        {
          return itemTemplate.ShopButtonStyle;
        }

        if (isPackage)
        {
          style = string.Format("button.shop.{0}", PlayerDataManager.Instance.GetActiveRealm().faction);
        }
      }

      return style;
    }
	}
