/*
 * Runs one spell upgrade at a time for the building held in the building field, keeping the
 * running job on that building's upgradeJob. RequestSpellUpgrade checks, in order, that a building
 * is set, that no job is running, that research is available and that the building is operating.
 * It then spends the costs and creates the job, marks the realm dirty, shows a progress popup and
 * schedules a notification. Update completes the job once its remaining time drops below zero, and
 * otherwise re-attaches the popup. Early completion for crystals and cancellation with a half
 * refund are both confirmed by dialog, and both end in Cleanup, which removes the popup and clears
 * the job.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GarleVel.Realm;
using UnityEngine;

public class SpellUpgradeController
{
    /// <summary>
    /// Cached technology manager, filled from the active realm on first access and kept afterwards,
    /// so it stays bound to the realm that was active at that moment.
    /// </summary>
    TechnologyManager mTechMgr;
    private TechnologyManager techMgr
    {
        get{
            if (mTechMgr == null) {
                mTechMgr = PlayerDataManager.Instance.GetActiveRealm().TechnologyManager;
            }
            return mTechMgr;
        }
    }

    GameData.BuildingInstance building; //Magic Academy

    GameData.ResearchTemplate CurrentResearch {
        get { return CurrentJob == null ? null : CurrentJob.Research; }
    }

    /// <summary>
    /// The job is read from and written to the building rather than a field, so it lives with the
    /// building's data. The cast yields null if the building holds another kind of upgrade job, and
    /// setting does nothing when no building is set.
    /// </summary>
    GameData.SpellUpgradeJob CurrentJob {
        get { return building == null ? null : (building.upgradeJob as GameData.SpellUpgradeJob); }
        set { if (building != null) building.upgradeJob = value; }
    }

    public GameData.SpellTemplate CurrentUpgrade {
        get { return CurrentJob == null ? null : CurrentJob.Template; }
    }

    public float RemainingUpgradeTime {
        get { return CurrentJob == null ? 0f : CurrentJob.RemainingTime; }
    }

    /// <summary>
    /// Remaining seconds are rounded up before pricing, so 12.2 seconds left is priced as 13
    /// seconds. The cost is zero when no job runs.
    /// </summary>
    public int CrystalCostToCompleteUpgrade {
        get {
            if (CurrentJob != null)
                return Singleton<Tweakables>.Instance.GetCrystalsForTime(Mathf.CeilToInt(CurrentJob.RemainingTime));
            return 0;
        }
    }

    /// <summary>
    /// A second call logs a warning but still replaces the earlier building, and from then on any
    /// job stored on the old building is no longer reachable.
    /// </summary>
    public void AddBuilding(GameData.BuildingInstance b) {
        if (building != null) {
            Debug.LogWarning("Magic academy already added: " + building.id + ", replacing with " + b.id);
        }
        building = b;
    }

    /// <summary>
    /// Checks run in order: the building is operating, the tech manager allows the next level, and
    /// the building level reaches the academy level the next level needs. For example, a
    /// requirement of 3 passes with level 3 or higher.
    /// </summary>
    public bool AreUpgradeRequirementsMet(GameData.SpellTemplate spell) {
        if (!CanStartUpgrade())
            return false;

        if (!techMgr.CanUpgradeToNextLevel<GameData.SpellTemplate>(spell))
            return false;

        int requiredAcademyLevel = GetBuildingLevelForTemplate(spell);
        bool correctAcademyLevel = building != null && building.level >= requiredAcademyLevel;
        return correctAcademyLevel;
    }

    public bool CanStartUpgrade() {
        // Don't allow magic academy upgrades if it's not operational
        return building.status == GameData.BuildingInstance.Status.Operating;
    }

    /// <summary>
    /// The academy level comes from the tech manager's requirements for the spell's next level, not
    /// its current one.
    /// </summary>
    public int GetBuildingLevelForTemplate(GameData.SpellTemplate spell) {
        GameData.Requirements req = techMgr.GetNextLevelUpgradeRequirements(spell);
        return req.magicAcademyLevel;
    }

    public bool CanMakeSpell(GameData.SpellTemplate spell) {
        if (building == null) {
            Debug.LogError("CanMakeSpell: No magic building set.");
            return false;
        }

        // The decision rests on the building level alone and is made by the tech manager.
        return techMgr.CanMagicAcademyMakeSpell(building.level, spell);
    }
    
    /// <summary>
    /// The last yielded bool is the result. Each guard logs its failure, yields false and then ends
    /// the iterator.
    /// </summary>
    public IEnumerator RequestSpellUpgrade(GameData.SpellTemplate spell) {
        if (building == null) {
            Debug.LogError("No training hall");
            yield return false;
            yield break;
        }

        // A job that is still running blocks a new request until it completes or is cancelled.
        if (CurrentUpgrade != null) {
            Debug.LogError("Currently upgrading: " + CurrentUpgrade.id);
            yield return false;
            yield break;
        }
        
        if (!techMgr.IsResearchAvailable(spell)) {
            Debug.LogError("No research available for: " + spell.id);
            yield return false;
            yield break;
        }
        
        if (building.status != GameData.BuildingInstance.Status.Operating) {
            Debug.LogError("Building isn't operating. Can't upgrade.");
            yield return false;
            yield break;
        }
        
        List<GameData.ResourceCost> cost = techMgr.GetNextLevelUpgradeCosts(spell);

        BaseBuildingManager bbm = Singleton<BaseBuildingManager>.Instance;

        //Spend the resources
        CurrencySpend reason = new CurrencySpend(
                                    CurrencySpend.Reason.UpgradeSpell,
                                    "spellTmpID", spell.id,
                                    "curLvl", techMgr.GetResearchLevel(spell));

        // The spend runs as its own coroutine on the building manager. This iterator waits on it
        // and only then reads its Value.
        Coroutine<bool> resourceResult = bbm.StartCoroutine<bool>(bbm.resources.TrySpendResources(cost, reason, false));
        yield return resourceResult.coroutine;

        if (!resourceResult.Value) {
            Debug.LogWarning("Can't spend the resources to start the upgrade");
            yield return false;
            yield break;
        }

        // The job is created only after the spend succeeds, so a failed spend leaves no job and no
        // popup behind.
        CurrentJob = new GameData.SpellUpgradeJob(spell, building.id);

        PlayerDataManager.Instance.GetActiveRealm().MarkDirty(this, RealmChangedEventArgs.Priority.High);

        AddPopupToBuilding();

        // The notification is scheduled only when the push notification manager exists; the
        // upgrade still starts without it.
        if (PushNotificationManager.Exists()) {
            //A spell could take quite a while to make
            PushNotificationManager.Instance.ScheduleSpellUpgradeNotification(spell, CurrentResearch);
        }

        yield return true;
    }

    public void CancelCurrentUpgrade() {
        Singleton<BaseBuildingManager>.Instance.StartCoroutine(TryCancelUpgrade());
    }

    /// <summary>
    /// The player confirms through a dialog. Only the first button refunds costs and clears the
    /// job; any other answer leaves the job running.
    /// </summary>
    public IEnumerator TryCancelUpgrade() {
        if (CurrentJob == null) {
            Debug.LogError("No unit upgrade in progress.");
            yield return false;
            yield break;
        }

        BaseBuildingManager bbm = Singleton<BaseBuildingManager>.Instance;
        Coroutine<PopUpDialogBox.Button> result = bbm.StartCoroutine<PopUpDialogBox.Button>(
                Singleton<DialogManager>.Instance.WaitForDialog(
                            Localization.Get("upgradeSpellsPopup.refund.title"),
                            Localization.Get("upgradeSpellsPopup.refund.body"),
                            Localization.Get("popup.yes"),
                            Localization.Get("popup.no"),
                            true));
        yield return result.coroutine;
        
        // Refund if the user clicked 'Yes' (Button1)
        if (result.Value == PopUpDialogBox.Button.Button1)
        {
            // Return half of each research cost to the resource manager
            List<GameData.ResourceCost> originalCosts = CurrentResearch.costs;
            // Each cost is halved with integer division, so a cost of 75 refunds 37.
            ELNERO_List<GameData.ResourceCost> refunds = new ELNERO_List<GameData.ResourceCost>(originalCosts.Count);
            for(int i = 0, max = originalCosts.Count; i < max; i++) {
                var cost = originalCosts[i];
                refunds.Add(new GameData.ResourceCost(cost.resource, (cost.cost/2)));
            }
            bbm.resources.AddToStorage(refunds, false);
            Cleanup();
            yield return true;
        }

        yield return false;
    }

    public void Update()
    {
        if (building == null || CurrentJob == null)
            return;

        // Completion needs remaining time below zero, so a job at exactly zero waits for a later
        // call. Until then, each call re-attaches the progress popup.
        if (CurrentJob.RemainingTime < 0) {
            CompleteUpgrade();
        }
        else {
            AddPopupToBuilding();
        }
    }

    /// <summary>
    /// The research is completed in the tech manager first, so the level read for the event is
    /// already the new one. The flag records whether crystals forced completion. A job with no
    /// research is simply dropped.
    /// </summary>
    void CompleteUpgrade(bool forceCompleteWithCrystals = false) {
        if (CurrentResearch == null) {
            Debug.LogWarning("Current spell research is null! Removing job.");
            Cleanup();
            return;
        }

        techMgr.CompleteResearch(CurrentResearch);

        GameData.SpellTemplate tmpl = CurrentJob.Template;
        if (tmpl != null) { //A pretty safe check, since we're setting upgrade.Template through deserialization
            Dispatcher.FireEvent(this, new SpellUpgradedEventArgs(
                                        tmpl,
                                        techMgr.GetResearchLevel(tmpl),
                                        forceCompleteWithCrystals));
        }

        Cleanup();
        PlayerDataManager.Instance.GetActiveRealm().MarkDirty(this);
    }
    
    public void RequestCompleteUpgrade()
    {
        Singleton<BaseBuildingManager>.Instance.StartCoroutine<bool>(TryCompleteUpgrade());
    }

    /// <summary>
    /// The crystal price is read before the dialog opens, so the number shown is the one spent. The
    /// "nxtLvl" value is the current level plus one, read before completion raises it.
    /// </summary>
    public IEnumerator TryCompleteUpgrade() {
        int crystalsCost = CrystalCostToCompleteUpgrade;

        BaseBuildingManager bbm = Singleton<BaseBuildingManager>.Instance;
        string titleText = Localization.Get("popup.resources.areYouSure.title");
        string bodyText = string.Format(
                            Localization.Get("popup.resources.areYouSure.body"),
                            crystalsCost);
        Coroutine<PopUpDialogBox.Button> areYouSure = bbm.StartCoroutine<PopUpDialogBox.Button>(
                Singleton<DialogManager>.Instance.WaitForDialog(
                            titleText, bodyText,
                            Localization.Get("popup.yes"),
                            Localization.Get("popup.no"),
                            false));
        yield return areYouSure.coroutine;

        if (areYouSure.Value == PopUpDialogBox.Button.Button1) {
            CurrencySpend reason = new CurrencySpend(
                                        CurrencySpend.Reason.SpeedUpSpellUpgrade,
                                        "spellTmpID", CurrentUpgrade.id,
                                        "nxtLvl", (techMgr.GetResearchLevel(CurrentUpgrade) + 1));
            Coroutine<bool> result = bbm.StartCoroutine<bool>(bbm.resources.TrySpendCrystals(crystalsCost, reason, null));
            yield return result.coroutine;

            if (result.Value) {
                Dispatcher.FireEvent(this, new AdHocCrystalSpendEvent(crystalsCost, reason));
                CompleteUpgrade(true);
                yield return true;
            }
        }

        yield return false;
    }

    /// <summary>
    /// Removing the popup needs building to be set. Clearing the job goes through CurrentJob's
    /// setter into the building.
    /// </summary>
    void Cleanup() {
        RemovePopupFromBuilding();
        CurrentJob = null;
    }

    #region Building Popups

    void AddPopupToBuilding () {
        // Attaches the upgrade progress bar to the building's tile; Update calls this on every
        // call while a job runs.
        Singleton<BuildingPopupManager>.Instance.AttachNewPopup<HUDUpgradeSpellPopup> (building.buildingTile, "UpgradeSpellProgressBar");
    }

    void RemovePopupFromBuilding () {
        HUDPopup popup = Singleton<BuildingPopupManager>.Instance.GetPopup<HUDUpgradeSpellPopup> (building.buildingTile);
        if (popup != null) {
            popup.IsShowing = false;
            Singleton<BuildingPopupManager>.Instance.RemovePopup (building.buildingTile);
        }
    }

    #endregion
}
