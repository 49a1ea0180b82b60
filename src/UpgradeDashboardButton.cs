/*
 * Dashboard button that shows a single operating building's next upgrade cost and points its
 * RealmViewHUDTrigger at the matching upgrade panel. For a training hall with a unit upgrade
 * running, or a magic academy with a spell upgrade running, the trigger's panel is set to None and
 * a click offers a popup to finish that upgrade with crystals. Activation caches whether each
 * upgrade is running, Update compares the cache with the live state every frame to switch the
 * panel, and the purchase coroutines restore the panel after a successful completion.
 */
using System.Collections;

public class UpgradeDashboardButton : GUIDashboardButtonWithCost
{
    private const RealmViewHUDManager.Panels STRONGHOLD_PANEL = RealmViewHUDManager.Panels.UpgradeStronghold;
    private const RealmViewHUDManager.Panels DEFAULT_PANEL = RealmViewHUDManager.Panels.UpgradeBuilding;

    private GameData.BuildingInstance mBuilding=null;
    private RealmViewHUDTrigger mTrigger = null;

    /// <summary>
    /// Last seen state of the unit and spell upgrades; Update acts only when the live value differs
    /// from these.
    /// </summary>
    private bool mCachedIsUnitUpgrading = false;
    private bool mCachedIsSpellUpgrading = false;
    private bool IsTrainingHall = false;
    private bool IsMagicAcademy = false;

    /// <summary>
    /// The component lookup repeats on each access until it finds one, then the result is cached;
    /// every caller checks for null.
    /// </summary>
    private RealmViewHUDTrigger trigger {
        get {
            if( mTrigger == null )
            {
                mTrigger = GetComponent<RealmViewHUDTrigger>();
            }
            return mTrigger;
        }
    }

    /// <summary>
    /// Queried live from BaseBuildingManager on each read; a non-null CurrentUpgrade counts as
    /// upgrading.
    /// </summary>
    private bool IsUnitUpgrading
    {
        get
        {
            return Singleton<BaseBuildingManager>.Instance.unitUpgrade.CurrentUpgrade != null;
        }
    }

    private bool IsSpellUpgrading
    {
        get
        {
            return Singleton<BaseBuildingManager>.Instance.spellUpgrade.CurrentUpgrade != null;
        }
    }

    public override bool ActivateForBuilding( GameData.BuildingInstance building )
    {
        if (Singleton<GameManager>.Exists() &&
            Singleton<GameManager>.Instance.IsInRealmBuilderMode &&
            !showDuringRealmBuilder)
        {
            return false;
        }
        //if not exactly one building is selected
        if( ((InputStateTileMapController)Singleton<InputManager>.Instance.CurrentStateController).SelectedTileItems().Count != 1 )
        {
            return false;
        }
        // Both tags are recorded before the status check, so they describe the latest building
        // even when activation fails.
        IsTrainingHall = building.template.HasTag("training_center");
        IsMagicAcademy = building.template.HasTag("academy");

            // Only buildings in Operating status and below max level are accepted.
            if( building.status == GameData.BuildingInstance.Status.Operating &&
            !building.IsMaxLevel )
        {
            mBuilding = building;
            SetResourceCost();

            if( trigger != null )
            {
                // Strongholds open the stronghold upgrade panel and other buildings the default
                // one; the two checks below may override this with None.
                trigger.targetPanel = building.template.HasTag("stronghold") ? STRONGHOLD_PANEL : DEFAULT_PANEL;
            }

            mCachedIsUnitUpgrading = IsUnitUpgrading;
            if( IsTrainingHall && mCachedIsUnitUpgrading && trigger != null)
            {
                trigger.targetPanel = RealmViewHUDManager.Panels.None;
            }

            mCachedIsSpellUpgrading = IsSpellUpgrading;
            if (IsMagicAcademy && mCachedIsSpellUpgrading && trigger != null)
            {
                trigger.targetPanel = RealmViewHUDManager.Panels.None;
            }

            return true;
        }
        return false;
    }

    public override void OnClick()
    {
        // The popups start before base.OnClick, which runs in every case.
        if( IsTrainingHall && IsUnitUpgrading )
        {
            this.StartCoroutine<bool>( ShowUnitUpgradeInProgressPopup() );
        }
        if (IsMagicAcademy && IsSpellUpgrading)
        {
            this.StartCoroutine<bool>(ShowSpellUpgradeInProgressPopup());
        }
        base.OnClick();
    }

    private IEnumerator ShowUnitUpgradeInProgressPopup()
    {
        string titleText = Localization.Get("popup.traininghallupgrade.title");
        // The body text receives the crystal cost to complete the running unit upgrade.
        string bodyText = string.Format( Localization.Get("popup.traininghallupgrade.body"), GarleVel.Utils.Text.FormatInteger( Singleton<BaseBuildingManager>.Instance.unitUpgrade.CrystalCostToCompleteUpgrade, " " ) );

        Coroutine<PopUpDialogBox.Button> areYouSure = this.StartCoroutine<PopUpDialogBox.Button>( Singleton<DialogManager>.Instance.WaitForDialog( titleText, bodyText, Localization.Get("popup.yes"), Localization.Get("popup.no"), false ) );

        yield return areYouSure.coroutine;

        // Button1 is the yes button; the purchase runs on BaseBuildingManager and this coroutine
        // does not wait for it.
        if( areYouSure.Value == PopUpDialogBox.Button.Button1 )
        {
            // Complete the upgrade
            Singleton<BaseBuildingManager>.Instance.StartCoroutine( initUnitUpgradePurchase() );
            yield return true;
        }

        yield return false;
    }

    private IEnumerator ShowSpellUpgradeInProgressPopup()
    {
        string titleText = Localization.Get("popup.traininghallupgrade.title");
        string bodyText = string.Format(Localization.Get("popup.magicacademyupgrade.body"), GarleVel.Utils.Text.FormatInteger(Singleton<BaseBuildingManager>.Instance.spellUpgrade.CrystalCostToCompleteUpgrade, " "));

        Coroutine<PopUpDialogBox.Button> areYouSure = this.StartCoroutine<PopUpDialogBox.Button>(Singleton<DialogManager>.Instance.WaitForDialog(titleText, bodyText, Localization.Get("popup.yes"), Localization.Get("popup.no"), false));

        yield return areYouSure.coroutine;

        if( areYouSure.Value == PopUpDialogBox.Button.Button1 )
        {
            // Complete the upgrade
            Singleton<BaseBuildingManager>.Instance.StartCoroutine( initSpellUpgradePurchase() );
            yield return true;
        }

        yield return false;
    }

    private void SetResourceCost()
    {
        if( mBuilding != null && !mBuilding.IsMaxLevel )
        {
            // Only the first cost is shown; a warning is logged when there are several.
            System.Collections.Generic.List<GameData.ResourceCost> costs = mBuilding.GetUpgradeCosts();

            if( costs != null && costs.Count > 0 )
            {
                if( costs.Count > 1 )
                {
                    UnityEngine.Debug.LogWarning( "Building has more than one resource cost" );
                }

                GameData.ResourceCost cost = costs[0];

                GUIResourceSprite resIcon = costIcon as GUIResourceSprite;

                resIcon.resource = cost.resource;

                costLabel.text = GarleVel.Utils.Text.FormatIntegerByMillions( cost.cost );
            }
        }
    }

    void Update()
    {
        // The cost label colour is recomputed every frame while a building is set.
        if(mBuilding != null && Singleton<BaseBuildingManager>.Instance.constructor != null) {
            if(Singleton<BaseBuildingManager>.Instance.constructor.CanAffordUpgrade(mBuilding)) {
                costLabel.color = Singleton<Tweakables>.Instance.UI.canAffordColour;
            } else {
                costLabel.color = Singleton<Tweakables>.Instance.UI.cantAffordColour;
            }
        }

        if( IsTrainingHall )
        {
            // Acts only on a change: an upgrade that starts sets the panel to None, one that ends
            // sets it back to UpgradeBuilding. Example: the unit upgrade finishes while the hall
            // is selected, the live value turns false, the cache differs, and the trigger points
            // at UpgradeBuilding again.
            if( mCachedIsUnitUpgrading != IsUnitUpgrading )
            {
                mCachedIsUnitUpgrading = IsUnitUpgrading;

                if( mCachedIsUnitUpgrading )
                {
                    if( trigger != null )
                    {
                        trigger.targetPanel = RealmViewHUDManager.Panels.None;
                    }
                }
                else
                {
                    if( trigger != null )
                    {
                        trigger.targetPanel = RealmViewHUDManager.Panels.UpgradeBuilding;
                    }
                }
            }
        }

        // Same transition handling for spell upgrades at the magic academy.
        if (IsMagicAcademy)
            {
            if (mCachedIsSpellUpgrading != IsSpellUpgrading)
            {
                mCachedIsSpellUpgrading = IsSpellUpgrading;

                if (mCachedIsSpellUpgrading)
                {
                    if (trigger != null)
                    {
                        trigger.targetPanel = RealmViewHUDManager.Panels.None;
                    }
                }
                else
                {
                    if (trigger != null)
                    {
                        trigger.targetPanel = RealmViewHUDManager.Panels.UpgradeBuilding;
                    }
                }
            }
        }
    }

    private IEnumerator initUnitUpgradePurchase()
    {
        // Waits for TryCompleteUpgrade and restores the upgrade panel only on success; on failure
        // the trigger keeps its current panel.
        Coroutine<bool> success = Singleton<BaseBuildingManager>.Instance.StartCoroutine<bool>( Singleton<BaseBuildingManager>.Instance.unitUpgrade.TryCompleteUpgrade() );

        yield return success.coroutine;

        if( success.Value && trigger != null )
        {
            trigger.targetPanel = RealmViewHUDManager.Panels.UpgradeBuilding;
        }
    }

    private IEnumerator initSpellUpgradePurchase()
    {
        // Mirrors initUnitUpgradePurchase for the spell upgrade.
        Coroutine<bool> success = Singleton<BaseBuildingManager>.Instance.StartCoroutine<bool>(Singleton<BaseBuildingManager>.Instance.spellUpgrade.TryCompleteUpgrade());

        yield return success.coroutine;

        if (success.Value && trigger != null)
        {
            trigger.targetPanel = RealmViewHUDManager.Panels.UpgradeBuilding;
        }
    }
}
