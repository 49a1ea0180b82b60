/*
 * Builds and shows a store sale popup from the shop database's sale data. Init picks the default
 * or single-item layout and fills its body, price and button text; Show then waits for the
 * background image to download before the dialog appears. While the popup is up, the countdown to
 * store expiry is refreshed about once a second, and the action button either opens a shop panel
 * or just cancels, depending on the button type. Init has to run before the other steps, because
 * activeLayout and popupData are set only there.
 */
using GameData;
using System.Collections;
using UnityEngine;

public class ShopSalePopup : SpecialPopupDialogBox
{
    /// <summary>
    /// Widgets shared by both layouts; each layout has its own topGameObject, and only the active
    /// layout's one is switched on.
    /// </summary>
    [System.Serializable]
    public class SalePopupUILayout
    {
        public GameObject topGameObject;
        public ELNERO_UILabel titleLabel;
        public UIWidget backgroundImageContainer;
        public ELNERO_UILabel bannerLabel;
        public GameObject timerGo;
        public ELNERO_UILabel timeLeftLabel;
        public ELNERO_UILabel buttonLabel;
    }

    [System.Serializable]
    public class DefaultLayout : SalePopupUILayout
    {
    }

    /// <summary>
    /// Adds the body, struck-through text and price widgets; saleItem and itemIsFree are filled in
    /// at runtime by SetupSingleItemLayout and SetupPriceLabel, not in the inspector.
    /// </summary>
    [System.Serializable]
    public class SingleItemLayout : SalePopupUILayout
    {
        public ELNERO_UILabel slashedTextLabel;
        public UISprite slashSprite;
        public ELNERO_UILabel bodyTextLabel;
        public ELNERO_UILabel priceLabel;
        public UISprite crystalSprite;
        public UISprite goldSprite;
        public UISprite ironiteSprite;
        [HideInInspector]
        public IBuyableItem saleItem;
        [HideInInspector]
        public bool itemIsFree;
    }

    private const string DEFAULT_IMAGE = "default-sale.png";

    public DefaultLayout defaultLayout;
    public SingleItemLayout singleItemLayout;

    private SalePopupData popupData;
    private SalePopupUILayout activeLayout;
    /// <summary>
    /// Set at the end of SetImage even when loading fails, which ends the wait in ShowWhenReady.
    /// </summary>
    private bool imageLoaded;
    private bool hideTimer;
    private string imageFileName;
    /// <summary>
    /// Seconds gathered since the last timer refresh in Update.
    /// </summary>
    private float lastUpdate;

    public void Init() {
        StoreSaleData saleData = ResourceManager.Instance.ShopDatabase.StoreDefinition.saleData;
        if (null != saleData) {
            popupData = saleData.popupData;
            if (null != popupData) {
                // Both layouts are hidden first so only the one chosen below ends up active; an
                // unknown layout logs an error and falls back to the default.
                defaultLayout.topGameObject.SetActive(false);
                singleItemLayout.topGameObject.SetActive(false);

                switch (popupData.Layout) {
                    case SalePopupData.PopupLayout.DEFAULT:
                        activeLayout = defaultLayout;
                        break;
                    case SalePopupData.PopupLayout.SINGLE_ITEM:
                        activeLayout = singleItemLayout;
                        // Must run before SetupButtonText, since it sets itemIsFree, which picks
                        // the free wording for BUY_NOW.
                        SetupSingleItemLayout();
                        break;
                    default:
                        Debug.LogError("Unknown popup layout " + popupData.Layout);
                        activeLayout = defaultLayout;
                        break;
                }

                activeLayout.topGameObject.SetActive(true);

                SetupButtonText();

                //check for constant timer
                hideTimer = popupData.HideTimer;

                // The image file depends on the faction of the active realm.
                imageFileName = popupData.GetImageFileName(PlayerDataManager.Instance.GetActiveRealm().faction);
            } else {
                Debug.LogError("popup data is null");
            }
        } else {
            Debug.LogError("sale data is null");
        }        
    }

    private void SetupButtonText() {
        switch (popupData.ButtonType) {
            case SalePopupData.ButtonActionType.BUY_NOW:
                if (activeLayout==singleItemLayout && singleItemLayout.itemIsFree) {
                    activeLayout.buttonLabel.text = LanguageManager.TryAndGetLocString("shop.sale.popup.button.free", "Get it FREE!");
                } else {
                    activeLayout.buttonLabel.text = LanguageManager.TryAndGetLocString("shop.sale.popup.button.buy", "Buy now!");
                }
                break;
            case SalePopupData.ButtonActionType.OPEN_SHOP:
                // With no shop on sale, the button type on popupData itself is changed to NONE, so
                // ShopButtonClicked later just cancels instead of opening a shop.
                if (ResourceManager.Instance.ShopDatabase.GetShopsWithSales().Count <= 0) {
                    //no sale so hide action button and just 'Continue'
                    activeLayout.buttonLabel.text = LanguageManager.TryAndGetLocString("Continue", null);
                    popupData.ButtonType = SalePopupData.ButtonActionType.NONE;
                } else {
                    activeLayout.buttonLabel.text = LanguageManager.TryAndGetLocString("shop.sale.popup.button", "Go to SHOP!!");
                }
                break;
            case SalePopupData.ButtonActionType.NONE:
            default:
                activeLayout.buttonLabel.text = LanguageManager.TryAndGetLocString("Continue", null);
                break;
        }
    }

    /// <summary>
    /// Init runs again on every Show, and the display coroutine runs on the DialogManager singleton
    /// instead of on this component.
    /// </summary>
    public override void Show() {
        Init();
        Singleton<DialogManager>.Instance.StartCoroutine(ShowWhenReady());
    }

    private IEnumerator ShowWhenReady() {
        // The image download starts alongside this coroutine; the labels and timer are filled
        // while it loads, and an in-progress dialog covers the wait until imageLoaded is set.
        Singleton<DialogManager>.Instance.StartCoroutine(SetImage());

        activeLayout.titleLabel.text = popupData.Title;
        activeLayout.bannerLabel.text = popupData.Banner;
        activeLayout.timerGo.SetActive(!hideTimer);
        if (!hideTimer) {
            UpdateTimer();
        }

        string title = Localization.Get("shop.sale.popup.loading.title");
        string msg = Localization.Get("shop.sale.popup.loading.text");
        Singleton<ErrorSystemManager>.Instance.ShowInProgressDialog(title, msg, false);
        while (!imageLoaded) {
            yield return null;
        }

        Singleton<ErrorSystemManager>.Instance.HideInProgressDialog();
        base.Show();
    }

    private IEnumerator SetImage() {
        string bundlePath = "store-art/store-sale-popups";
        // Example: an imageFileName of x.png gives the path store-art/store-sale-popups/x.png.
        string imagePath = string.Format("{0}/{1}", bundlePath, imageFileName);

        Texture2D tex = null;

        CachedFile texFile = new CachedFile(imagePath);
        texFile.GetFile();

        // The cached file is polled once a frame until it finishes.
        while (!texFile.IsDone) {
            yield return null;
        }

        if (null != texFile.Data) {
            // The 4x4 size is only a starting point, because LoadImage resizes the texture to the
            // decoded image.
            tex = new Texture2D(4, 4, TextureFormat.ARGB32, false);
            if (!tex.LoadImage(texFile.Data)) {
                Debug.LogError(string.Format("Failed to load PNG image {0} with {1} data bytes", imagePath, texFile.Data.Length));
            }
        } else {
            if(!string.IsNullOrEmpty(texFile.Error)) {
                Debug.LogError(string.Format("{0} - {1}", imagePath, texFile.Error));
            } else {
                Debug.LogError("no data for cached file!");
            }
        }

        if (null != tex) {
            // The texture goes on a new child of the container, with the container's layer and
            // depth and a reset local transform, and is then sized pixel-perfect to the image.
            GameObject go = new GameObject("BackgroundImage");

            UITexture uiTex = go.AddComponent<UITexture>();
            uiTex.shader = Shader.Find("Unlit/Transparent Colored");
            uiTex.mainTexture = tex;
            go.layer = activeLayout.backgroundImageContainer.gameObject.layer;
            go.transform.parent = activeLayout.backgroundImageContainer.transform;
            go.transform.LocalPRSReset();

            uiTex.depth = activeLayout.backgroundImageContainer.depth;
            uiTex.MakePixelPerfect();
        } else {
            Debug.Log("no texture");
        }

        imageLoaded = true;
    }

    /// <summary>
    /// Deltas are summed, and once the sum passes one second the timer is redrawn and the sum goes
    /// back to 0, dropping the remainder; frames of 0.4 s give refreshes at 1.2 s, 2.4 s and so on.
    /// </summary>
    private void Update() {
        lastUpdate += Time.deltaTime;
        const float updateFrequency = 1.0f;
        if (lastUpdate > updateFrequency) {
            UpdateTimer();
            lastUpdate = 0.0f;
        }
    }

    private void UpdateTimer() {
        // The time left until store expiry, truncated to whole seconds (90.7 becomes 90) and held
        // at 0 after expiry.
        int secs = (int)(ResourceManager.Instance.ShopDatabase.GetStoreExpiryDate() - ServerTime.ServerNow).TotalSeconds;
        if (secs < 0) secs = 0;
        activeLayout.timeLeftLabel.text = GarleVel.Utils.TimeUtils.TimeDurationToString(secs, " ", "time.none");
    }

    public void ShopButtonClicked() {
        // Reports button 1 and cancels the current dialog state before the chosen action runs.
        Button1Clicked();
        Singleton<DialogManager>.Instance.CancelCurrentState();

        switch (popupData.ButtonType) {
            case SalePopupData.ButtonActionType.OPEN_SHOP:
            case SalePopupData.ButtonActionType.BUY_NOW:
                Manager.Transition(ChooseShopWindow(), RealmViewHUDManager.PanelActions.Show, true);
                break;
            case SalePopupData.ButtonActionType.NONE:
            default:
                CancelClicked();
                break;
        }
    }

    /// <summary>
    /// Exactly one shop on sale opens that shop's panel through the switch below; no shops, several
    /// shops or an unlisted shop open the main Shop panel.
    /// </summary>
    private RealmViewHUDManager.Panels ChooseShopWindow() {
        var shopsWithSales = ResourceManager.Instance.ShopDatabase.GetShopsWithSales();

        if (shopsWithSales.Count == 1) {
            switch (shopsWithSales[0]) {
                case Shop.CURRENCY: 
                    return RealmViewHUDManager.Panels.Shop_Currency;
                case Shop.SUMMON_GATES: 
                    return RealmViewHUDManager.Panels.Shop_Protection;
                case Shop.RESOURCES: 
                    return RealmViewHUDManager.Panels.Shop_Workers;
                case Shop.DEFENCES: 
                    return RealmViewHUDManager.Panels.Shop_Defense;
                case Shop.SPECIAL_OFFERS: 
                    return RealmViewHUDManager.Panels.Shop_Decorations;
                case Shop.PACKAGES: 
                    return RealmViewHUDManager.Panels.Shop_Gamepacks;
                case Shop.PRODUCTIVITY: 
                    return RealmViewHUDManager.Panels.Shop_Army;
                case Shop.HALFLING: 
                    return RealmViewHUDManager.Panels.Shop_Halfling;
                default:
                    return RealmViewHUDManager.Panels.Shop;
            }
        } else {
            return RealmViewHUDManager.Panels.Shop;
        }
    }

    /// <summary>
    /// Only a single sale item for the realm's faction is used; with any other count, saleItem is
    /// null, so the price stays blank.
    /// </summary>
    private void SetupSingleItemLayout() {
        var saleItems = ResourceManager.Instance.ShopDatabase.GetSaleItems(PlayerDataManager.Instance.GetActiveRealm().faction);
        if (saleItems.Count == 1) {
            singleItemLayout.saleItem = saleItems[0];
        } else {
            singleItemLayout.saleItem = null;
            Debug.LogWarning("Number of sale items = " + saleItems.Count + ". Price will be hidden and button will only open the shop.");
        }
        singleItemLayout.bodyTextLabel.text = popupData.Text01;

        var slashedText = popupData.Text02;
        singleItemLayout.slashedTextLabel.text = slashedText;
        // The slash sprite is shown only when there is struck-through text to draw it over.
        singleItemLayout.slashSprite.gameObject.SetActive(!string.IsNullOrEmpty(slashedText));

        SetupPriceLabel();
    }

    private void SetupPriceLabel() {
        // Cleared first, so the label is left empty when there is no sale item or no cost.
        singleItemLayout.priceLabel.text = string.Empty;
        if (singleItemLayout.saleItem != null) { 
            //look for formatted price (real money currency products)
            ELNERO_IAPProduct iapProduct = null;
            // A store product, and so a formatted price, is looked up only for items that are
            // VirtualGoodTemplate.
            if (singleItemLayout.saleItem is VirtualGoodTemplate) {
                iapProduct = IAPManager.Instance.GetProduct(singleItemLayout.saleItem as VirtualGoodTemplate);
            }

            //There can only be one resource cost. So get the first one.
            var costs = singleItemLayout.saleItem.BuildCosts;

            if (costs.Count > 0) {
                ResourceCost rc = costs[0];
                if (rc.resource == ResourceCurrency.CASH) {
                    if (null != iapProduct) {
                        singleItemLayout.priceLabel.text = iapProduct.formattedPrice;
                    } else {
                        //unable to find formatted price, default to our own formatting
                        Debug.LogError("Could not find formatted price, using default formatting");
                        // The cost is taken as cents: 499 becomes $4.99 and 1205 becomes $12.05.
                        singleItemLayout.priceLabel.text = string.Format("${0}.{1:00}", rc.cost / 100, rc.cost % 100);
                    }
                } else {
                    // Other currencies show the amount with space-grouped digits, and a zero
                    // amount shows nothing.
                    singleItemLayout.priceLabel.text = rc.cost > 0 ? GarleVel.Utils.Text.FormatInteger(rc.cost, " ") : string.Empty;
                }

                // All three currency icons are hidden first, then at most one is shown, for a
                // positive gold, ironite or crystal cost; other currencies show no icon.
                singleItemLayout.goldSprite.gameObject.SetActive(false);
                singleItemLayout.ironiteSprite.gameObject.SetActive(false);
                singleItemLayout.crystalSprite.gameObject.SetActive(false);
                if (rc.cost > 0) {
                    switch (rc.resource) {
                        case ResourceCurrency.GOLD:
                            singleItemLayout.goldSprite.gameObject.SetActive(true);
                            break;
                        case ResourceCurrency.IRONITE:
                            singleItemLayout.ironiteSprite.gameObject.SetActive(true);
                            break;
                        case ResourceCurrency.CRYSTAL:
                            singleItemLayout.crystalSprite.gameObject.SetActive(true);
                            break;
                        default:
                            break;
                    }
                }

                // 0 cost is ok
                singleItemLayout.itemIsFree = rc.cost == 0;
            }
        }
    }
}    
