/*
 * Runs a store screen that shows one of three shops, each with its own grid and its own pool of
 * reusable card objects. LoadShop fetches the shop's items for the active realm's faction and
 * grows or hides pooled cards to match the item count. It then fills each card, decides its
 * visibility through duplicate and package rules, shows only the matching grid and may scroll to
 * one card. Setting Shop to a new value other than NONE reloads the shop. A card picked with
 * SetCenterItem applies only to the next load, and flipping a main-shop card turns the other
 * visible main-shop cards back to their front.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GUIStoreController : ELNERO_MonoBehaviour {

    public GUIStoreItem itemPrototype; //[editable]
    public GUIStoreItem currencyItemPrototype; //[editable]
    public GUIStoreItem halflingItemPrototype; //[editable]

    public UIScrollView scrollView; //[editable]
    public UIGrid itemGrid; //[editable]
    public UIGrid currencyItemGrid; //[editable]
    public UIGrid halflingItemGrid; //[editable]

    public ELNERO_UILabel shopTitle; //[editable]
    public int tweenGroup; //[editable]

    public ELNERO_UIButton backButton; //[editable]

    private bool _crystalPurchaseModeEnabled;
    /// <summary>
    /// Set whenever crystal mode is assigned, even to the same value, and cleared only at the end
    /// of LoadShop.
    /// </summary>
    private bool _requiresRefresh;

    /// <summary>
    /// Read by the next LoadShop and reset to null at its end, so a requested center applies to one
    /// load only.
    /// </summary>
    private GameData.IBuyableItem centerItem = null;

    /// <summary>
    /// Re-entrancy guard: LoadShop returns at once if it is already running.
    /// </summary>
    private bool isUpdatingItems = false;

    //Data
    public int cacheSize = 15;
    public bool hideOnAwake = true;

    //Private
    private GameData.Shop _shop;

    //CACHED
    private List<GUIStoreItem> storeItems = new List<GUIStoreItem>(15);
    /// <summary>
    /// Each pool is indexed in step with the shop's item list during LoadShop: card i shows item i.
    /// </summary>
    private List<GUIStoreItem> currencyItems = new List<GUIStoreItem>(15);
    private List<GUIStoreItem> halflingItems = new List<GUIStoreItem>(15);

    private RealmViewHUDManager _hudManager;

    //GETTERS AND SETTERS =====================
    public bool CrystalPurchaseModeEnabled {
        get { return _crystalPurchaseModeEnabled; }
        set {
            _crystalPurchaseModeEnabled = value;
            _requiresRefresh = true;
        }
    }

    public bool RequiresRefresh {
        get { return _requiresRefresh; }
    }

    public List<GUIStoreItem> StoreItems {
        get { return storeItems; }
    }

    public GameData.Shop Shop {
        get { return _shop; }
        set {
            // LoadShop stores _shop itself, so assigning the current shop again does nothing, and
            // NONE never loads.
            if (_shop != value && value != GameData.Shop.NONE) {
                LoadShop(value);
            }
        }
    }

    private RealmViewHUDManager HUDManager {
        get {
            if (_hudManager == null)
                _hudManager = gameObject.GetComponentInParents<RealmViewHUDManager>();
            return _hudManager;
        }
    }

    //FUNCTIONS ==============================
    public void PreloadCards() {
        // Creates cacheSize inactive cards in each of the three pools so early loads reuse cards.
        for (int i = 0; i < cacheSize; i++) {
            CreateNewItem(itemGrid.transform, false);
            CreateNewCurrencyItem(currencyItemGrid.transform, false);
            CreateNewHalflingItem(halflingItemGrid.transform, false);
        }
    }

    public void SetCenterItem(GameData.IBuyableItem item) {
        centerItem = item;
    }

    public void LoadShop(GameData.Shop shop) {
        //prevents stack overflow
        if (isUpdatingItems) { return; }
        // Must be cleared at the end; the method has no other exit that resets it.
        isUpdatingItems = true;

        _shop = shop;
        GUIStoreItem centerOnCard = null;

        var realm = PlayerDataManager.Instance.GetActiveRealm();
        // With no active realm the items are queried for every faction.
        GameData.Faction faction = GameData.Faction.ALL;
        if (realm != null) {
            faction = realm.faction;
        }

        var items = Singleton<GameDataLoader>.Instance.ShopDatabase.GetItems(shop, faction);

        var itemCount = items.Count;

        // Both lookups read Shop, so they depend on _shop being assigned just above.
        var cachedCards = GetCurrentItems();
        var grid = GetCurrentGrid();

        // The creator must add to the same list as cachedCards, or the pool-growing loop below
        // never ends; each branch keeps the two paired.
        Action<Transform, bool> createFunction = CreateNewItem;
        var hasPendingPurchaseFailures = PlayerDataManager.Instance.GetAccount().HasPendingFulfillments(realm.id);

        if (shop == GameData.Shop.CURRENCY) {
            //get eligible packages count
            createFunction = CreateNewCurrencyItem;

            // Counts the cards that will be visible so the grid can be sized. Duplicate ids are
            // not excluded here.
            int visibleItemCount = 0;
            for (int i = 0; i < items.Count; i++) {
                var item = (GameData.VirtualGoodTemplate)items[i];
                if (CrystalPurchaseModeEnabled) {
                    if (item.type != GameData.VirtualGoodType.PACKAGE && item.type != GameData.VirtualGoodType.GOLD && item.type != GameData.VirtualGoodType.IRONITE) {
                        visibleItemCount++;
                    }
                } else {
                    if (item.type != GameData.VirtualGoodType.PACKAGE) {
                        visibleItemCount++;
                    } else {
                        if (!realm.HasBoughtPackage(item.PurchaseTrackingCode) && item.IsEligibleToPurchase(realm)) {
                            if (!hasPendingPurchaseFailures) {
                                visibleItemCount++;
                            }
                        }
                    }
                }
            }

            // Two rows: 9 visible gives 4 + 1 = 5 per line. From 12 up at least 7 per line: 12
            // gives max(6, 7) = 7, and 20 gives 10.
            if (visibleItemCount < 12) {
                currencyItemGrid.maxPerLine = (visibleItemCount / 2) + (visibleItemCount % 2);
            } else {
                currencyItemGrid.maxPerLine = Math.Max((visibleItemCount / 2) + (visibleItemCount % 2), 7);
            }

        } else if (shop == GameData.Shop.HALFLING) {
            createFunction = CreateNewHalflingItem;
            // Two rows over all items, duplicates included: 7 items give 3 + 1 = 4 per line.
            halflingItemGrid.maxPerLine = (itemCount / 2) + (itemCount % 2);
        }

        //remove excess cards
        for (int i = itemCount; i < cachedCards.Count; i++) {
            // Surplus cards are hidden and kept for later loads, not destroyed.
            NGUITools.SetActive(cachedCards[i].gameObject, false);
        }
        //expand card pool
        while (cachedCards.Count < itemCount) {
            // New cards are appended to the pool and created active.
            createFunction(grid.transform, true);
        }

        //load shop
        for (int i = 0; i < itemCount; i++) {
            // Data is set even on cards that the rules below will hide.
            cachedCards[i].SetItemData(items[i]);

            //check for duplicates
            bool active = true;
            // Only the first card with a given id stays visible; later duplicates are hidden.
            for (int h = 0; h < i; h++) {
                if (items[i].Id == items[h].Id) {
                    active = false;
                    break;
                }
            }

            if (items[i] is GameData.VirtualGoodTemplate) {
                GameData.VirtualGoodTemplate vgt = (GameData.VirtualGoodTemplate)items[i];
                
                //remove crystal purchase package - gold is already shown because player doesn't have enough gold.
                if (active && CrystalPurchaseModeEnabled) {
                    // In crystal mode packages, gold and ironite are hidden, leaving other
                    // currency goods.
                    if (vgt.type == GameData.VirtualGoodType.PACKAGE || vgt.type == GameData.VirtualGoodType.GOLD || vgt.type == GameData.VirtualGoodType.IRONITE) {
                        active = false;
                    }
                }
                
                //don't show the package shop if there are pending purchases
                if (active && vgt.type == GameData.VirtualGoodType.PACKAGE) {
                    if (hasPendingPurchaseFailures) {
                        active = false;
                    }
                }
                
                //remove purchased packages
                if (active && vgt.type == GameData.VirtualGoodType.PACKAGE && realm.HasBoughtPackage(vgt.PurchaseTrackingCode)) {
                    active = false;
                }
                
                //remove packages no longer eligible
                if(active && vgt.type == GameData.VirtualGoodType.PACKAGE && !vgt.IsEligibleToPurchase(realm)) {
                    active = false;
                }
            }

            // A requested center item replaces any card chosen earlier. An on-sale card is used
            // only when nothing has been chosen yet.
            if (active && centerItem != null && items[i].Id == centerItem.Id) {
                centerOnCard = cachedCards[i];
            }

            if (active && items[i].IsOnSale && centerOnCard == null) {
                centerOnCard = cachedCards[i];
            }

            NGUITools.SetActive(cachedCards[i].gameObject, active);
        }

        //Refresh the text labels
        if (shopTitle != null) {
            // Builds a localization key from the lower-cased enum name, e.g. CURRENCY gives
            // "shop.currency".
            shopTitle.text = Localization.Get(string.Format("shop.{0}", Enum.GetName(typeof(GameData.Shop), shop).ToLowerInvariant()));
        }

        //Button enabled/disabled
        if (backButton != null) {
            // In crystal mode the back button is disabled.
            backButton.isEnabled = !CrystalPurchaseModeEnabled;
        }

        //activate corresponding grid
        itemGrid.gameObject.SetActive(grid == itemGrid);
        currencyItemGrid.gameObject.SetActive(grid == currencyItemGrid);
        halflingItemGrid.gameObject.SetActive(grid == halflingItemGrid);

        // Installs a one-shot handler that resets the scroll view once the grid repositions.
        LeftAlignGrid(grid);

        if (centerOnCard != null) {

            // Replaces the handler just set by LeftAlignGrid with one that also re-centers after
            // the layout is rebuilt.
            grid.onReposition = () => {
                grid.gameObject.GetComponentInParents<UIScrollView>().ResetPosition();
                grid.onReposition = null;
                CenterOnSpecificItem(centerOnCard);
            };

            grid.repositionNow = true;

            // Centers at once as well, using the current card positions.
            CenterOnSpecificItem(centerOnCard);
        }

        centerItem = null;

        // Fired on every completed load, whether or not a card was centered.
        Dispatcher.FireEvent(this, new ScreenDisplayedEventArg(shop));

        _requiresRefresh = false;
        isUpdatingItems = false;
    }

    /// <summary>
    /// Any shop other than CURRENCY or HALFLING uses the main grid. GetCurrentItems below follows
    /// the same mapping.
    /// </summary>
    private UIGrid GetCurrentGrid() {
        switch (Shop) {
            case GameData.Shop.CURRENCY:
                return currencyItemGrid;
            case GameData.Shop.HALFLING:
                return halflingItemGrid;
        }
        return itemGrid;
    }

    private List<GUIStoreItem> GetCurrentItems() {
        switch (Shop) {
            case GameData.Shop.CURRENCY:
                return currencyItems;
            case GameData.Shop.HALFLING:
                return halflingItems;
        }
        return storeItems;
    }

    /// <summary>
    /// Only main-shop cards subscribe to Flipped; currency and halfling cards do not.
    /// </summary>
    private void CreateNewItem(Transform parent, bool active) {
        var itemNew = (GameObject)Instantiate(itemPrototype.gameObject);
        if (itemNew != null) {
            var itemComp = itemNew.GetComponent<GUIStoreItem>();
            itemComp.Flipped += ItemFlipped;
            storeItems.Add(itemComp);
            MoveItem(itemComp, parent, active);
        }
    }

    private void CreateNewCurrencyItem(Transform parent, bool active) {
        var itemNew = (GameObject)Instantiate(currencyItemPrototype.gameObject);
        if (itemNew != null) {
            var itemComp = itemNew.GetComponent<GUIStoreItem>();
            currencyItems.Add(itemComp);
            MoveItem(itemComp, parent, active);
        }
    }

    private void CreateNewHalflingItem(Transform parent, bool active) {
        var itemNew = (GameObject)Instantiate(halflingItemPrototype.gameObject);
        if (itemNew != null) {
            var itemComp = itemNew.GetComponent<GUIStoreItem>();
            halflingItems.Add(itemComp);
            MoveItem(itemComp, parent, active);
        }
    }

    /// <summary>
    /// Resets local position, rotation and scale so the grid controls placement.
    /// </summary>
    private void MoveItem(GUIStoreItem item, Transform newParent, bool active) {
        if (item != null) {
            item.transform.parent = newParent;
            item.transform.localPosition = UnityEngine.Vector3.zero;
            item.transform.localRotation = UnityEngine.Quaternion.identity;
            item.transform.localScale = UnityEngine.Vector3.one;
            item.gameObject.SetActive(active);
        }
    }

    /// <summary>
    /// The handler removes itself after running, so it fires for one reposition only.
    /// </summary>
    private void LeftAlignGrid(UIGrid grid) {
        grid.onReposition = () => {
            grid.gameObject.GetComponentInParents<UIScrollView>().ResetPosition();
            grid.onReposition = null;
        };

        grid.repositionNow = true;
    }

    /// <summary>
    /// Scans only storeItems, so it affects main-shop cards only.
    /// </summary>
    private void ItemFlipped(object sender, EventArgs args) {
        var item = sender as GUIStoreItem;
        if (item != null) {
            //Front being shown
            var itemFlipFront = (!item.ShowingFront || (item.Flip == FlippableCard.FlipState.LeavingFront));
            if (itemFlipFront) {
                //flip others back
                var itemsToUpdate = storeItems;
                for (int i = 0; i < itemsToUpdate.Count; i++) {
                    if (itemsToUpdate[i] == item)
                        continue;

                    // Hidden cards are skipped and keep whatever face they had.
                    if (!itemsToUpdate[i].ShowingFront && itemsToUpdate[i].gameObject.activeInHierarchy)
                        itemsToUpdate[i].ShowingFront = true;
                }
            }
        }
    }

    /// <summary>
    /// Counts cards active on their own object, whatever their parents' state.
    /// </summary>
    private int CountActiveCards() {
        var cachedCards = GetCurrentItems();
        int i = 0;
        for (int x = 0; x < cachedCards.Count; x++) {
            if (cachedCards[x].gameObject.activeSelf) {
                i++;
            }
        }
        return i;
    }

    public void CenterOnSpecificItem(GUIStoreItem item) {
        var cachedCards = GetCurrentItems();
        UIGrid grid = GetCurrentGrid();

        if (item != null) {
            //get active items in cached cards so that the grid layouts properly
            int activeItems = 0;
            // activeItems counts active cards up to and including the target, giving its 1-based
            // position among visible cards when it is active.
            for (int i = 0; i < cachedCards.Count; i++) {
                if (cachedCards[i].gameObject.activeSelf) {
                    activeItems++;
                }
                if (cachedCards[i] == item) {

                    //do not center the card bc cards are not onscreen
                    if (activeItems <= 2)
                        return;

                    //if the card is center of grid
                    if (grid.maxPerLine != 0 && activeItems > grid.maxPerLine && activeItems <= grid.maxPerLine + 2)
                        return;

                    //validate panel
                    if (scrollView.panel == null)
                        return;

                    // Corners 0 and 2 are opposite, so their midpoint is the panel's center in
                    // world space.
                    var cornersS = scrollView.panel.worldCorners;

                    var panelCenter = (cornersS[2] + cornersS[0]) * 0.5f;

                    var panel = scrollView.panel.cachedTransform;
                    var cardTransform = cachedCards[i].transform;
                    // Both points are converted into the panel's local space so the offset matches
                    // panel.localPosition.
                    var localCard = panel.InverseTransformPoint(cardTransform.position);
                    var localPail = panel.InverseTransformPoint(panelCenter);
                    var offset = localCard - localPail;

                    // Axes the scroll view cannot move along are zeroed so the spring moves only
                    // along scrollable directions.
                    if (!scrollView.canMoveHorizontally) {
                        offset.x = 0;
                    }
                    if (!scrollView.canMoveVertically) {
                        offset.y = 0;
                    }
                    offset.z = 0;

                    // Springs the panel toward the point that places the card at the panel's
                    // center, at strength 8.
                    SpringPanel.Begin(scrollView.panel.cachedGameObject, panel.localPosition - offset, 8f);

                    break;
                }
            }
        }
    }

}
