/*
 * Runs a single unit upgrade at one training hall. The job lives on the hall's BuildingInstance as
 * upgradeJob, so every job read and write goes through the building, and AddBuilding must come
 * first. RequestUnitUpgrade checks the hall, tech and resources, spends them in a coroutine and
 * starts a TrainJob; Update then completes it once its time runs out. TryCancelUpgrade refunds
 * half the costs and TryCompleteUpgrade finishes early for crystals, and these endings clear the
 * job and progress popup through Cleanup.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameData;
using GarleVel.Realm;
using UnityEngine;

public class UnitUpgradeController
{
    /// <summary>
    /// Set only by AddBuilding; while it is null, every job query reads as no job and job writes
    /// are dropped.
    /// </summary>
    private BuildingInstance building = null;

    public TrainJob currentJob
    {
        get
        {
            if (building == null)
            {
                return null;
            }
            else
            {
                // The as cast yields null if the building holds a job of another type, which reads
                // as no upgrade in progress.
                return building.upgradeJob as TrainJob;
            }
        }

        private set
        {
            if (building != null)
            {
                building.upgradeJob = value;
            }
        }
    }

    public UnitTemplate CurrentUpgrade
    {
        get
        {
            if (currentJob == null)
            {
                return null;
            }

            return currentJob.Template;
        }
    }

    public float RemainingUpgradeTime
    {
        get
        {
            if (currentJob == null)
            {
                return 0;
            }

            return currentJob.RemainingTime;
        }
    }

    public int CrystalCostToCompleteUpgrade
    {
        get
        {
            if (currentJob == null)
            {
                // Done
                return 0;
            }

            // Partial seconds round up before pricing, so 12.2 seconds left is priced as 13.
            int secondsRemaining = Mathf.CeilToInt(currentJob.RemainingTime);
            return Singleton<Tweakables>.Instance.GetCrystalsForTime(secondsRemaining);
        }
    }

    public void AddBuilding(BuildingInstance b)
    {
        // A different hall is logged but still replaces the current one; adding the same id again
        // is silent.
        if (building != null && building.id != b.id)
        {
            Debug.LogError("Training hall already added: " + building.id);
        }

        building = b;
    }



    /// <summary>
    /// Runs as a coroutine whose yielded bools report the outcome; each failed check logs and
    /// yields false.
    /// </summary>
    public IEnumerator RequestUnitUpgrade(UnitTemplate unit)
    {
        if (building == null)
        {
            Debug.LogError("No training hall");
            yield return false;
        }

        if (this.CurrentUpgrade != null)
        {
            Debug.LogError("A unit is currently upgrading: " + CurrentUpgrade.id);
            yield return false;
        }

        // Tech check
        if (!techMgr.CanTrainUnit(unit))
        {
            Debug.LogError("Can't upgrade unit: " + unit.id);
            yield return false;
        }

        // Check to see if building is finished
        if (building.status != BuildingInstance.Status.Operating)
        {
            Debug.LogError("Training hall isn't operating. Can't upgrade unit.");
            yield return false;
        }

        // Spend the resources to start the upgrade
        List<ResourceCost> cost = techMgr.GetNextLevelUpgradeCosts<UnitTemplate>(unit);

        BaseBuildingManager bbm = Singleton<BaseBuildingManager>.Instance;

        // The spend record carries the unit id and its current research level.
        CurrencySpend reason = new CurrencySpend(CurrencySpend.Reason.UpgradeUnit,
            "unitTmpID", unit.id,
            "curLvl", techMgr.GetResearchLevel(unit));
        // Spending runs as a typed coroutine on the base building manager; waiting on its
        // coroutine first ensures Value holds the result before it is read.
        Coroutine<bool> resourceResult = bbm.StartCoroutine<bool>(bbm.resources.TrySpendResources(cost, reason, false));
        yield return resourceResult.coroutine;

        if (resourceResult.Value == false)
        {
            Debug.LogWarning("Can't spend the resources to start the upgrade");
            yield return false;
        }

        // Start the upgrade process
        currentJob = new TrainJob(unit, building.id);
        PlayerDataManager.Instance.GetActiveRealm().MarkDirty(this, RealmChangedEventArgs.Priority.High);

        AddPopupToBuilding();

        // currentResearch comes from the job just stored, so the notification must follow the
        // assignment.
        if (PushNotificationManager.Exists())
            PushNotificationManager.Instance.ScheduleUnitUpgradeNotification(unit, currentResearch);

        yield return true;
    }

    public void CancelCurrentUpgrade()
    {
        // Starts the confirmation flow without waiting for or reading its result.
        Singleton<BaseBuildingManager>.Instance.StartCoroutine(TryCancelUpgrade());
    }

    // Don't use this unless you are the unit upgrade popup
    public IEnumerator TryCancelUpgrade()
    {
        if (currentJob == null)
        {
            Debug.LogError("No unit upgrade in progress.");
            yield return false;
        }

        BaseBuildingManager bbm = Singleton<BaseBuildingManager>.Instance;
        Coroutine<PopUpDialogBox.Button> result = bbm.StartCoroutine<PopUpDialogBox.Button>(
            Singleton<DialogManager>.Instance.WaitForDialog(
                Localization.Get("upgradeUnitsPopup.refund.title"),
                Localization.Get("upgradeUnitsPopup.refund.body"),
                Localization.Get("popup.yes"),
                Localization.Get("popup.no"), true));

        yield return result.coroutine;

        // Button1 is the first label passed, the yes option.
        if (result.Value == PopUpDialogBox.Button.Button1)
        {
            // Refund 1/2 of resources
            List<ResourceCost> originalCosts = currentResearch.costs;
            ELNERO_List<ResourceCost> refunds = new ELNERO_List<ResourceCost>(originalCosts.Count);
            for (int i = 0, max = originalCosts.Count; i < max; i++)
            {
                ResourceCost cost = originalCosts[i];
                // Integer division halves each cost rounding down, so a cost of 25 refunds 12; the
                // refund is based on the research item's costs.
                refunds.Add(new ResourceCost(cost.resource, cost.cost / 2));
            }
            bbm.resources.AddToStorage(refunds);

            // Cleanup must follow the refund, because clearing the job also makes currentResearch
            // null.
            Cleanup();

            yield return true;
        }

        yield return false;
    }

    public void Update()
    {
        if (building == null || currentJob == null)
        {
            return;
        }

        // Completion needs remaining time strictly below zero; otherwise the popup is attached
        // again on each call.
        if (currentJob.RemainingTime < 0)
        {
            CompleteUpgrade();   // Done!
        }
        else
        {
            // Expected popup is already attached, but just in case...
            AddPopupToBuilding();
        }
    }


    /// <summary>
    /// Completes the upgrade
    /// </summary>
    private void CompleteUpgrade(bool forceCompleteWithCrystals = false)
    {
        // Finish the upgrade
        bool success = techMgr.CompleteResearch(currentResearch);

        // On success the upgraded template and its new level go out in a UnitUpgradedEventArgs,
        // noting whether crystals forced completion, before the job is cleared and the realm
        // marked dirty.
        if (success)
        {
            UnitTemplate t = techMgr.GetUnitTemplateForResearchItem(currentResearch);
            if (t != null)
            {
                Dispatcher.FireEvent(this, new UnitUpgradedEventArgs(t, techMgr.GetUnitLevel(t), forceCompleteWithCrystals));
            }

            Cleanup();

            PlayerDataManager.Instance.GetActiveRealm().MarkDirty(this, RealmChangedEventArgs.Priority.High);
        }
        else
        {
            // On failure the job stays unless its research is null, so later Update calls try
            // again.
            Debug.LogError("Couldn't complete research: " + currentResearch);

            // Check for some classes of problems
            if (currentResearch == null)
            {
                Debug.LogError("Current research is null. Cleaning up.");
                Cleanup();
            }
        }
    }


    public IEnumerator TryCompleteUpgrade()
    {
        // A job with no research item is cleared outright and the realm marked dirty.
        if (currentResearch == null)
        {
            Debug.LogError("Current research is null. Cancelling RequestCompleteUpgrade");
            Cleanup();  // Bad data has been observed. Just clear it out.
            PlayerDataManager.Instance.GetActiveRealm().MarkDirty(this, RealmChangedEventArgs.Priority.High);
            yield return false;
        }
        else if (techMgr.IsResearched(currentResearch.id))
        {
            // Disastrous error condition!
            string errorMsg = string.Format("Research already completed. Crystals not spent. Research: {0}. Player UUID: {1}",
                currentResearch.id, PlayerDataManager.Instance.GetAccount().id);
            // The research is already done, so the job is cleared without spending crystals and
            // the error is reported.
            BIManager.LogClientError(this, GameClientErrorEventArgs.ErrorType.UnitUpgradeError, errorMsg);
            Debug.LogError(errorMsg);
            Cleanup();
            PlayerDataManager.Instance.GetActiveRealm().MarkDirty(this, RealmChangedEventArgs.Priority.High);
            yield return false;
        }
        else
        {
            // Calculate the crystal cost and spend them.
            int crystalsCost = CrystalCostToCompleteUpgrade;

            BaseBuildingManager bbm = Singleton<BaseBuildingManager>.Instance;

            // Are you sure?
            string titleText = Localization.Get("popup.resources.areYouSure.title");
            // The price is fixed before the dialog opens, so the amount shown is the amount
            // charged even if time passes while it is open.
            string bodyText = string.Format(Localization.Get("popup.resources.areYouSure.body"), crystalsCost);

            Coroutine<PopUpDialogBox.Button> areYouSure = bbm.StartCoroutine<PopUpDialogBox.Button>(
                Singleton<DialogManager>.Instance.WaitForDialog(titleText, bodyText,
                    Localization.Get("popup.yes"), Localization.Get("popup.no"), false));

            yield return areYouSure.coroutine;

            if (areYouSure.Value == PopUpDialogBox.Button.Button1)
            {
                // Spend crystals...
                CurrencySpend reason = new CurrencySpend(CurrencySpend.Reason.SpeedUpUnitUpgrade,
                    "unitTmpID", CurrentUpgrade.id,
                    "nxtLvl", techMgr.GetResearchLevel(CurrentUpgrade) + 1);
                // The spend reason records the next level, one above the current research level;
                // after a successful spend the crystal event fires before completion.
                Coroutine<bool> result = bbm.StartCoroutine<bool>(bbm.resources.TrySpendCrystals(crystalsCost, reason));
                yield return result.coroutine;

                if (result.Value == true)
                {
                    Dispatcher.FireEvent(this, new AdHocCrystalSpendEvent(crystalsCost, reason));
                    CompleteUpgrade(forceCompleteWithCrystals: true);
                    yield return true;
                }
            }
            // A declined dialog or a failed spend leaves the job running.
            yield return false;
        }
    }

    private void Cleanup()
    {
        // Clearing through the setter empties the building's upgradeJob; Cleanup does not mark the
        // realm dirty, so callers that need a save do it themselves.
        currentJob = null;
        RemovePopupFromBuilding();
    }

    // Popup Management ============================================

    private void AddPopupToBuilding()
    {
        if (building != null)
        {
            // Attaches the progress popup to the hall's tile under the given name.
            Singleton<BuildingPopupManager>.Instance.AttachNewPopup<HUDUpgradeUnitPopup>(building.buildingTile, "UpgradeUnitProgressBar");
        }
        else
        {
            Debug.LogError("Building not set!");
        }
    }

    private void RemovePopupFromBuilding()
    {
        if (building == null)
        {
            Debug.LogError("Building not set!");
            return;
        }

        HUDPopup popup = Singleton<BuildingPopupManager>.Instance.GetPopup<HUDUpgradeUnitPopup>(building.buildingTile);

        if (popup != null)
        {
            // The popup is hidden before it is removed from the tile.
            popup.IsShowing = false;
            Singleton<BuildingPopupManager>.Instance.RemovePopup(building.buildingTile);
        }
    }

    // Research Item Utility ===================================================

    private TechnologyManager techMgr
    {
        get
        {
            // Fetched from the active realm on first use and then kept for the life of this
            // controller.
            if (mTechMgr == null)
            {
                mTechMgr = PlayerDataManager.Instance.GetActiveRealm().TechnologyManager;
            }

            return mTechMgr;
        }
    }

    private TechnologyManager mTechMgr = null;

    private GameData.ResearchTemplate currentResearch
    {
        get
        {
            // The research item always derives from the current job, so it is null whenever no job
            // is present.
            return currentJob == null ? null : currentJob.Research;
        }
    }

}
