/*
 * Tracks builder workers and runs building construction and upgrades. It keeps three lists: the
 * workshop components that act as workers, every building currently being worked on, and the
 * subset of those started without a worker. The Request* coroutines run the player-facing flows in
 * order: get a worker (offering to finish the shortest job for crystals when none is free), spend
 * resources, then call Start*, which sets status, registers the building and assigns a worker.
 * Update must be called every frame; it completes jobs whose timers have run out and adds missing
 * progress popups. Complete* and Cancel* release the worker through RemoveWorkersFromBuilding,
 * then refund resources or grant XP and refresh selection and realm state.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using GarleVel.Realm;

public class ConstructionController
{
    /// <summary>
    /// Workshop components that serve as workers, one worker per entry. Kept sorted with the
    /// highest level first, so AssignWorkerToBuilding hands each new job to the highest-level idle
    /// workshop.
    /// </summary>
    private List<WorkerBuilding> workshops = new List<WorkerBuilding>();
    /// <summary>
    /// Every building that is constructing or upgrading, whether or not a workshop targets it.
    /// Update walks this list, and entries are removed only through RemoveWorkersFromBuilding.
    /// </summary>
    public List<GameData.BuildingInstance> working = new List<GameData.BuildingInstance>();
    /// <summary>
    /// Subset of working started without a worker (decoration, workshop and halfling templates).
    /// These entries are left out of the busy-worker count and cannot be picked by
    /// GetCostToFreeUpWorker.
    /// </summary>
    private List<GameData.BuildingInstance> workerFreeBuildings = new List<GameData.BuildingInstance>();

    /// <summary>
    /// Sorts in descending level order. With a at level 2 and b at level 5, the result is 5 - 2 =
    /// 3, which is positive, so b (level 5) is placed first.
    /// </summary>
    private static Comparison<WorkerBuilding> BuildingLevelComparison = (a, b) => { return b.building.Data.level - a.building.Data.level; };

    public ConstructionController()
    {
    }

    /// <summary>
    /// One worker per registered workshop, so this equals the number of distinct WorkerBuilding
    /// components added.
    /// </summary>
    public int TotalWorkers
    {
        get
        {
            return this.workshops.Count;
        }
    }

    /// <summary>
    /// Example: 3 workshops, with 4 buildings in working of which 2 are worker-free, gives 3 - (4 -
    /// 2) = 1 available worker.
    /// </summary>
    public int AvailableWorkers
    {
        get
        {
            // Counts entries in working, not workshops with a target. A building started without a
            // worker is still added to working, but it is not counted here.
            return this.TotalWorkers - (this.working.Count - this.workerFreeBuildings.Count);
        }
    }

    // Registers the workshop associated with the BuildingInstance.
    public void AddWorkshop(GameData.BuildingInstance workshop)
    {
        // A tile without a WorkerBuilding component gives null and is ignored. The Contains check
        // keeps the same workshop from being counted twice when it is registered again.
        var wb = workshop.tile.GetComponent<WorkerBuilding>();
        if (wb != null && !workshops.Contains(wb))
        {
            workshops.Add(wb);
            // Sorting again after every add keeps the list in highest-level-first order.
            workshops.Sort(BuildingLevelComparison);
        }
    }

    /// <summary>
    /// Records the building as being worked on and, when a worker is used and time is left, points
    /// an idle workshop at it. It returns false only when a worker is needed and none is free. A
    /// job whose timer has already run out is still recorded in working, but no workshop is aimed
    /// at it. It counts against AvailableWorkers until Update completes it and removes it.
    /// </summary>
    public bool AssignWorkerToBuilding(GameData.BuildingInstance building, bool shouldUseWorker = true)
    {
        if (shouldUseWorker && AvailableWorkers < 1)
        {
            Debug.LogError("No available workers.");
            return false;
        }

        bool workBegan = true;
        // A remaining time of zero or less means the job is already past its end time, so no
        // workshop needs to walk to it.
        if (building.status == GameData.BuildingInstance.Status.Constructing && building.GetRemainingConstructionTime() <= 0f)
        {
            workBegan = false;
        }
        else if (building.status == GameData.BuildingInstance.Status.Upgrading && building.GetRemainingUpgradeTime() <= 0f)
        {
            workBegan = false;
        }

        working.Add(building);
        if (!shouldUseWorker)
        {
            workerFreeBuildings.Add(building);
        }
        if (workBegan && shouldUseWorker)
        {
            // Because of the sort order, the first idle workshop found is the highest-level free
            // one. If every workshop already has a target, none is retargeted, but the method
            // still returns true.
            for (int i = 0; i < workshops.Count; i++)
            {
                if (workshops[i].HasTarget() == false)
                {
                    workshops[i].SetTarget(building.tile as Building);
                    break;
                }
            }
        }

        return true;
    }

    public void RemoveWorkersFromBuilding(GameData.BuildingInstance building)
    {
        // Calling this for a building that is not in working does nothing, so completion and
        // cancel paths can call it more than once.
        if (!working.Contains(building))
        {
            return;
        }

        working.Remove(building);
        workerFreeBuildings.Remove(building);
        // AssignWorkerToBuilding sets at most one workshop target per building, so the loop stops
        // at the first match.
        for (int i = 0; i < workshops.Count; i++)
        {
            if (workshops[i].TargetInst == building)
            {
                workshops[i].ClearTarget();
                break;
            }
        }
    }

    /// <summary>
    /// Opens the matching refund dialog and then fixes the selection state. Only constructing or
    /// upgrading buildings are handled; any other status yields false at once.
    /// </summary>
    public IEnumerator TryCancelWorkOnBuilding(GameData.BuildingInstance building)
    {
        var bbm = BaseBuildingManager.Instance;
        // Status is captured up front because cancelling changes it: a cancelled upgrade goes back
        // to Operating, and a cancelled construction removes the building.
        var status = building.status;
        Coroutine<bool> result; ;

        if (building.status == GameData.BuildingInstance.Status.Constructing)
        {
            result = bbm.StartCoroutine<bool>(TryCancelConstruction(building));
        }
        else if (building.status == GameData.BuildingInstance.Status.Upgrading)
        {
            result = bbm.StartCoroutine<bool>(TryCancelUpgrading(building));
        }
        else
        {
            yield return false;
            yield break;
        }

        yield return result.coroutine;

        // A cancelled construction no longer exists, so its selection UI is told it was
        // deselected. A cancelled upgrade leaves the building in place, so it is reselected to
        // refresh its panel.
        if (result.Value)
        {
            if (status == GameData.BuildingInstance.Status.Constructing)
            {
                DeSelectedBuilding(building);
            }
            else
            {
                ReSelectBuilding(building);
            }

            yield return true;
        }

        yield return false;
    }

    /// <summary>
    /// Starts the refund dialog without waiting for it, so ReSelectBuilding runs right away, before
    /// the player answers.
    /// </summary>
    public void CancelWorkOnBuilding(GameData.BuildingInstance building)
    {
        if (building.status == GameData.BuildingInstance.Status.Constructing)
        {
            RequestCancelConstruction(building);
        }
        else if (building.status == GameData.BuildingInstance.Status.Upgrading)
        {
            RequestCancelUpgrading(building);
        }

        ReSelectBuilding(building);
    }

    /// <summary>
    /// Yields true at once when a worker is free. Otherwise it finds the worker-using job with the
    /// least time left, offers to finish it for crystals and, if the player pays, completes that
    /// job. Completing it calls RemoveWorkersFromBuilding, which frees the worker before this
    /// yields true.
    /// </summary>
    public IEnumerator RequestWorker()
    {
        if (AvailableWorkers < 1)
        {
            GameData.BuildingInstance buildingToFinish;
            int freeUpWorkerCost = GetCostToFreeUpWorker(out buildingToFinish);
            Coroutine<PopUpDialogBox.Button> result = BaseBuildingManager.Instance.StartCoroutine<PopUpDialogBox.Button>(
                DialogManager.Instance.WaitForDialog("popup.construction.noWorkers", "popup.construction.payForWorkers", freeUpWorkerCost, GameData.ResourceCurrency.CRYSTAL, true));

            yield return result.coroutine;

            // Only Button1 leads to payment; any other result falls through to yield false.
            if (result.Value == PopUpDialogBox.Button.Button1)
            {
                var reason = new CurrencySpend(CurrencySpend.Reason.FreeUpWorker,
                    "bldgTmpID", buildingToFinish.templateId,
                    "bldgInstID", buildingToFinish.id);

                Coroutine<bool> spendResult = BaseBuildingManager.Instance.StartCoroutine<bool>(resources.TrySpendCrystals(freeUpWorkerCost, reason));

                yield return spendResult.coroutine;
                if (spendResult.Value)
                {
                    // The event is fired only after the spend succeeds, and it carries the same
                    // CurrencySpend reason that was passed to TrySpendCrystals.
                    Dispatcher.FireEvent<AdHocCrystalSpendEvent>(this, new AdHocCrystalSpendEvent(freeUpWorkerCost, reason));
                    CompleteWorkOnBuilding(buildingToFinish);
                    yield return true;
                }
            }
            yield return false;
        }

        yield return true;
    }

    /// <summary>
    /// Pays crystals to finish a construction or upgrade at once. The price comes from
    /// GetCostToFinish, so it follows the time still left. skipConfirm is only recorded in the
    /// spend data here and is passed on to TrySpendCrystals inside it.
    /// </summary>
    public IEnumerator RequestCompleteWorkOnBuilding(GameData.BuildingInstance building, bool skipConfirm = false)
    {
        if (building.status != GameData.BuildingInstance.Status.Upgrading &&
            building.status != GameData.BuildingInstance.Status.Constructing)
        {
            yield return false;
        }

        var bbm = BaseBuildingManager.Instance;

        int costToComplete = GetCostToFinish(building);
        // The reason is chosen here, before CompleteWorkOnBuilding moves the building to
        // Operating.
        var spendReason = building.status == GameData.BuildingInstance.Status.Constructing
                        ? CurrencySpend.Reason.SpeedUpConstruction
                        : CurrencySpend.Reason.SpeedUpBuildingUpgrade;


        var spend = new CurrencySpend(spendReason, "bldgTmpID", building.templateId, "skipConfirm", skipConfirm);
        spend.currency = GameData.ResourceCurrency.CRYSTAL;

        Coroutine<bool> spendResult = bbm.StartCoroutine<bool>(resources.TrySpendCrystals(costToComplete, spend));

        yield return spendResult.coroutine;

        if (spendResult.Value)
        {
            Dispatcher.FireEvent<AdHocCrystalSpendEvent>(this, new AdHocCrystalSpendEvent(costToComplete, spend));
            // This passes forceCompleteWithCrystals as true, so a producing building's
            // lastActionTime is cleared instead of being backdated.
            CompleteWorkOnBuilding(building);
            ReSelectBuilding(building);
            yield return true;
        }
    }

    /// <summary>
    /// Sends the building to the matching completion path with the crystal flag set. Buildings in
    /// any other status are ignored.
    /// </summary>
    public void CompleteWorkOnBuilding(GameData.BuildingInstance building)
    {
        if (building.status == GameData.BuildingInstance.Status.Constructing)
        {
            CompleteConstruction(building, true);
        }
        else if (building.status == GameData.BuildingInstance.Status.Upgrading)
        {
            CompleteUpgrading(building, true);
        }
    }

    /// <summary>
    /// Fetched from BaseBuildingManager.Instance on first use and cached in resourceController. If
    /// that lookup gives null, it is tried again on the next access.
    /// </summary>
    private ResourceController resources
    {
        get
        {
            if (resourceController == null)
            {
                resourceController = BaseBuildingManager.Instance.resources;
            }
            return resourceController;
        }
    }

    /// <summary>
    /// Picks the job that uses a worker and has the least time left. Because the test is strict
    /// &lt;, a tie keeps the earlier entry in working. Example: jobs with 120s and 45s left pick
    /// the 45s one. If no job uses a worker, building stays null and the cost is 0.
    /// </summary>
    public int GetCostToFreeUpWorker(out GameData.BuildingInstance building)
    {
        building = null;
        float minTime = float.MaxValue;

        for (int i = 0, count = working.Count; i < count; i++)
        {
            var b = working[i];
            if (workerFreeBuildings.Contains(b))
            {
                continue;
            }
            var t = b.GetRemainingTime();
            if (t < minTime)
            {
                building = b;
                minTime = t;
            }
        }

        int cost = 0;
        if (building != null)
        {
            cost = GetCostToFinish(building);
        }
        return cost;
    }

    /// <summary>
    /// Uses the time left for the building's current status and rounds it up to whole seconds
    /// before converting it to crystals. For example, 12.2s is priced as 13s.
    /// </summary>
    public int GetCostToFinish(GameData.BuildingInstance building)
    {
        float time = building.GetRemainingTime(building.status);
        int cost = Tweakables.Instance.GetCrystalsForTime(Mathf.CeilToInt(time));

        return cost;
    }

    private ResourceController resourceController;

    /// <summary>
    /// Starts the construction request without waiting for it; the bool result is not read.
    /// </summary>
    public void ConstructBuilding(GameData.BuildingInstance building)
    {
        BaseBuildingManager.Instance.StartCoroutine<bool>(RequestStartConstruction(building));
    }

    /// <summary>
    /// Decoration, workshop and halfling templates are built without a worker. The worker request
    /// runs before the resource spend, so the player can free a worker before any build cost is
    /// taken. Any failed step yields false and stops.
    /// </summary>
    public IEnumerator RequestStartConstruction(GameData.BuildingInstance building)
    {
        var bbm = BaseBuildingManager.Instance;

        bool shouldUseWorker = true;
        if (building.template.HasTag("decoration") || building.template.HasTag("workshop") || building.template.HasTag("halfling"))
        {
            shouldUseWorker = false;
        }
            
        if (shouldUseWorker)
        {
            Coroutine<bool> workerResult = bbm.StartCoroutine<bool>(RequestWorker());
            yield return workerResult.coroutine;
            if (!workerResult.Value)
            {
                yield return false;
                yield break;
            }
        }

        var reason = new CurrencySpend(CurrencySpend.Reason.BuyBuilding,
            "bldgTmpID", building.templateId,
            "bldgInstID", building.id);
        Coroutine<bool> resourceResult = bbm.StartCoroutine<bool>(resources.TrySpendResources(building.template.BuildCosts,
            reason, false));

        yield return resourceResult.coroutine;
        if (!resourceResult.Value)
        {
            yield return false;
            yield break;
        }

        // The shouldUseWorker value from the tag check is passed on, so worker-free templates go
        // into workerFreeBuildings.
        StartConstruction(building, shouldUseWorker);
        yield return true;
    }

    // Starts the construction process.  Assumes that all costs and requirements
    // have been met, so this method assumes that the building should get a worker.
    public void StartConstruction(GameData.BuildingInstance building)
    {
        StartConstruction(building, true);
    }

    // Method called to start a construction of a new building.  Does not check
    // any cost requirements, so it is assumed that they are met before this method
    // is called.
    public void StartConstruction(GameData.BuildingInstance building, bool shouldUseWorker)
    {
        // Only a building that is being bought or is already constructing can start; any other
        // status returns without doing anything.
        if (building.status != GameData.BuildingInstance.Status.Buying &&
            building.status != GameData.BuildingInstance.Status.Constructing)
        {
            return;
        }

        // Verify that there is an available worker to use.
        if (shouldUseWorker && AvailableWorkers < 1)
        {
            // Returns without a message; RequestStartConstruction has already made sure a worker
            // is free before it gets here.
            return;
        }

        building.status = GameData.BuildingInstance.Status.Constructing;

        BuildingManager realmBuildingManager = PlayerDataManager.Instance.GetActiveRealm().BuildingManager;
        // A building is added to the realm and has its start time set to now only the first time.
        // A building already in the realm keeps its existing lastActionTime.
        if (!realmBuildingManager.ContainsBuilding(building.id))
        {
            realmBuildingManager.AddBuilding(building);
            building.lastActionTime = DateTime.UtcNow;
        }
        // The return value is not checked; the worker check above already covers the only way it
        // can fail.
        AssignWorkerToBuilding(building, shouldUseWorker);
        // Walls are marked dirty at High priority and other buildings at Low, the same rule used
        // on every completion and upgrade path.
        PlayerDataManager.Instance.GetActiveRealm().MarkDirty(this, building.IsWall() ? RealmChangedEventArgs.Priority.High : RealmChangedEventArgs.Priority.Low);

        // schedule a notification for when it is done.
        if (PushNotificationManager.Exists())
        {
            PushNotificationManager.Instance.ScheduleBuildingCompletionNotification(building.template);
        }
    }

    public void RequestCancelConstruction(GameData.BuildingInstance building)
    {
        BaseBuildingManager.Instance.StartCoroutine(TryCancelConstruction(building));
    }

    /// <summary>
    /// Asks the player to confirm with a yes/no dialog. Only Button1 cancels, with the default 50%
    /// refund, and yields true.
    /// </summary>
    public IEnumerator TryCancelConstruction(GameData.BuildingInstance building)
    {
        if (building.status != GameData.BuildingInstance.Status.Constructing)
        {
            yield return false;
        }

        var bbm = BaseBuildingManager.Instance;
        Coroutine<PopUpDialogBox.Button> result = bbm.StartCoroutine<PopUpDialogBox.Button>(
            DialogManager.Instance.WaitForDialog(Localization.Get("popup.construction.refund.title"),
            Localization.Get("popup.construction.refund.body"), Localization.Get("popup.yes"), Localization.Get("popup.no"), true));
        yield return result.coroutine;

        if (result.Value == PopUpDialogBox.Button.Button1)
        {
            CancelConstruction(building);
            yield return true;
        }
        else
        {
            yield return false;
        }
    }

    // Cancels the construction of a building, refunds a given percentage of the cost of the building,
    //  and frees up the worker assigned to it.
    // If the percentage is not given, this will default to 50%.
    private void CancelConstruction(GameData.BuildingInstance building, float refundPercentage = 0.5f)
    {
        // Out-of-range values are clamped. For example, 1.5 becomes 1 and -0.2 becomes 0.
        if (refundPercentage < 0 || refundPercentage > 1)
        {
            refundPercentage = Mathf.Clamp01(refundPercentage);
        }

        IList<GameData.ResourceCost> costs = building.template.BuildCosts;

        ResourceController resourceController = BaseBuildingManager.Instance.resources;

        foreach (var resourceCost in costs)
        {
            // The cast truncates toward zero. For example, a cost of 125 at 0.5 refunds 62.
            int refundAmount = (int)(resourceCost.cost * refundPercentage);

            if (!resourceController.CanStoreAmount(resourceCost.resource, refundAmount))
            {
                // in theory, this code will never be reached since the resource spending system has
                // already checked that the resource doesn't overflow
            }
            resourceController.AddToStorage(resourceCost.resource, refundAmount);
        }

        // RemoveWorkersFromBuilding already clears the workshop aimed at this building, so the
        // loop below finds no match once it has run.
        RemoveWorkersFromBuilding(building);
        for (int i = 0; i < workshops.Count; i++)
        {
            if (workshops[i].TargetInst == building)
            {
                workshops[i].ClearTarget();
                break;
            }
        }

        // Selection is cleared before the tile is removed from the map, its GameObject is handed
        // back to ObjectManager and the building is dropped from the realm.
        GUIManager.Instance.DeselectBuildings();
        TileMap.Instance.RemoveTileItemFromLocation(building.buildingTile);
        ObjectManager.Instance.ReturnObject(building.buildingTile.gameObject);
        PlayerDataManager.Instance.GetActiveRealm().BuildingManager.RemoveBuilding(building);
    }

    // Forces the construction of a building to instantly complete.
    public void CompleteConstruction(GameData.BuildingInstance building)
    {
        CompleteConstruction(building, false);
    }

    /// <summary>
    /// Passes deferRealmUpdate as false, so the realm is marked dirty when the work completes.
    /// </summary>
    public void CompleteConstruction(GameData.BuildingInstance building, bool forceCompleteWithCrystals)
    {
        CompleteConstruction(building, forceCompleteWithCrystals, false);
    }

    public void CompleteConstruction(GameData.BuildingInstance building, bool forceCompleteWithCrystals, bool deferRealmUpdate)
    {
        // Read before status changes. It is negative when the timer ran out earlier, for example
        // while Update was blocked by the FUXManager check.
        float remainingTime = building.GetRemainingConstructionTime();

        RemoveConstructionGraphics(building);
        building.status = GameData.BuildingInstance.Status.Operating;

        // The footprint is rebuilt and the tile placed again because the building's occupied area
        // depends on its status.
        if (building.tile != null)
        {
            building.tile.CreateFootprintAndPerimeter();
            TileMap.Instance.SetTileItemLocation(building.tile, building.tile.TileMapBaseLoc);
        }

        if (building.DoesProduction(GameData.ResourceCurrency.GOLD) || building.DoesProduction(GameData.ResourceCurrency.IRONITE))
        {
            // A gold or ironite producer that finished naturally is backdated to its real finish
            // time. For example, a remaining time of -30 sets lastActionTime to 30s ago, so
            // production already counts from then. A crystal finish or a non-producer gets null.
            if (remainingTime < 0 && !forceCompleteWithCrystals)
            {
                building.lastActionTime = DateTime.UtcNow.AddSeconds(remainingTime);
            }
            else
            {
                building.lastActionTime = null;
            }
        }
        else
        {
            building.lastActionTime = null;
        }
        BaseBuildingManager.Instance.AddBuilding(building);

        // Frees the worker here, so AvailableWorkers goes up before the completion event fires.
        RemoveWorkersFromBuilding(building);

        var realm = PlayerDataManager.Instance.GetActiveRealm();
        realm.EarnXP(building.template.buildXP, XPSource.BuildingConstruction);
        if (building.HasStorage(GameData.ResourceCurrency.GOLD) || building.HasStorage(GameData.ResourceCurrency.IRONITE))
        {
            // Storage caps are recalculated only when the new building adds gold or ironite
            // storage.
            realm.data.UpdateResourceStorageCapCaches();
        }

        var spriteCollectionManager = building.buildingTile.GetComponent<BuildingSpriteCollectionManager>();
        if (spriteCollectionManager)
        {
            spriteCollectionManager.RefreshSpriteCollections(true);
        }

        // Cached values are refreshed before the event, so CountBuildingsByType in the event
        // arguments includes this building.
        realm.BuildingManager.UpdateCachedValues();

        Dispatcher.FireEvent<BuildingConstructionCompleteEventArgs>(this, new BuildingConstructionCompleteEventArgs(building, realm.BuildingManager.CountBuildingsByType(building.template), forceCompleteWithCrystals));

        if (building.IsWall())
        {
            building.buildingTile.UpdateWallVisual();
        }

        if (building.template.HasTag("magic_building"))
        {
            building.SetupNewMagicBuilding();
        }

        // deferRealmUpdate lets a caller skip this mark and mark the realm dirty once itself.
        if (!deferRealmUpdate)
        {
            realm.MarkDirty(this, building.IsWall() ? RealmChangedEventArgs.Priority.High : RealmChangedEventArgs.Priority.Low);
        }

        PlayCompletedEffect(building);
    }

    /// <summary>
    /// Attaches the progress bar popup in its Constructing state and plays the build animation. The
    /// animation gets half the tile's base width, using integer division, so 5 gives 2.
    /// </summary>
    void AddConstructionGraphics(GameData.BuildingInstance building)
    {
        HUDPopup popup = BuildingPopupManager.Instance.AttachNewPopup<HUDConstructionPopup>(building.buildingTile, "ConstructionProgressBar");
        if (popup != null)
        {
            (popup as HUDConstructionPopup).state = GameData.BuildingInstance.Status.Constructing;
        }                    
        
        if (building != null && building.tile != null) 
        {
            building.tile.GetComponent<BuildingAnimator>().PlayUpgrade(null, building.buildingTile.TileBaseSizeX / 2);
        }
    }

    /// <summary>
    /// Removes the progress popup and returns the animator to idle. building.tile must be non-null
    /// here, because GetComponent is called on it without a check.
    /// </summary>
    void RemoveConstructionGraphics(GameData.BuildingInstance building)
    {
        BuildingPopupManager.Instance.RemovePopup<HUDConstructionPopup>(building.buildingTile);
        building.tile.GetComponent<BuildingAnimator>().PlayIdle();
    }

    /// <summary>
    /// Walks working from the end because CompleteConstruction calls RemoveWorkersFromBuilding,
    /// which removes the entry. Going backward keeps the indexes not yet visited valid.
    /// </summary>
    void UpdateUnderConstruction()
    {     
        for (int i = working.Count - 1; i >= 0; i--)
        {
            var inst = working[i];
            // skip over it if it's not constructing
            if (inst.status != GameData.BuildingInstance.Status.Constructing)
            {
                continue;
            }

            // add missing construction graphics
            if (inst != null && BuildingPopupManager.Instance.GetPopup<HUDConstructionPopup>(inst.buildingTile) == null)
            {
                AddConstructionGraphics(inst);
            }

            if (inst.GetRemainingConstructionTime() <= 0)
            {
                // While a FUXManager exists and is not complete, only buildings tagged workshop
                // complete here; the others stay past their timer until the check passes.
                if (!FUXManager.Exists() || FUXManager.Instance.IsComplete || (inst.buildingTile != null && inst.buildingTile.HasTag("workshop")))
                {
                    CompleteConstruction(inst);
                }
            }
        }
    }

    /// <summary>
    /// Starts the single-building upgrade request without waiting for it; the bool result is not
    /// read.
    /// </summary>
    public void UpgradeBuilding(GameData.BuildingInstance building)
    {
        BaseBuildingManager.Instance.StartCoroutine<bool>(RequestStartUpgrading(building));
    }

    /// <summary>
    /// The steps run in a fixed order: level requirements, then a worker, then the upgrade cost,
    /// then StartUpgrading. Any failure falls through to yield false.
    /// </summary>
    public IEnumerator RequestStartUpgrading(GameData.BuildingInstance building)
    {
        var bbm = BaseBuildingManager.Instance;

        bool areUpgradeReqsSatisfied = AreUpgradeReqsMet(building);
        if (areUpgradeReqsSatisfied)
        {
            Coroutine<bool> workerResult = bbm.StartCoroutine<bool>(RequestWorker());
            yield return workerResult.coroutine;

            if (workerResult.Value)
            {
                List<GameData.ResourceCost> upgradeCosts = building.GetUpgradeCosts();
                // nxtLvl records the level being bought, one above the current level.
                var reason = new CurrencySpend(CurrencySpend.Reason.UpgradeBuilding, "bldgTmpID", building.templateId,
                    "bldgInstID", building.id, "nxtLvl", building.level + 1);
                Coroutine<bool> resourceResult = bbm.StartCoroutine<bool>(resources.TrySpendResources(upgradeCosts, reason, false));
                yield return resourceResult.coroutine;

                if (resourceResult.Value)
                {
                    StartUpgrading(building);
                    yield return true;
                }
            }
        }
        yield return false;
    }

    public void UpgradeBuildings(ELNERO_List<GameData.BuildingInstance> buildings)
    {
        BaseBuildingManager.Instance.StartCoroutine<bool>(RequestStartUpgrading(buildings));
    }

    /// <summary>
    /// Upgrades several buildings at once for one combined payment. Buildings that fail
    /// requirements or are at max level are skipped. The costs of the rest are summed per resource:
    /// for example, A at 100 gold and B at 50 gold plus 20 ironite total 150 gold and 20 ironite.
    /// </summary>
    public IEnumerator RequestStartUpgrading(ELNERO_List<GameData.BuildingInstance> buildings)
    {
        var bbm = BaseBuildingManager.Instance;

        List<GameData.ResourceCost> costs = new List<GameData.ResourceCost>();
        List<GameData.BuildingInstance> included = new List<GameData.BuildingInstance>();
        for (int i = 0; i < buildings.Count; i++)
        {
            if (!AreUpgradeReqsMet(buildings[i]) || buildings[i].IsMaxLevel)
            {
                continue;
            }
            included.Add(buildings[i]);
            // The first eligible building's costs are copied into new ResourceCost objects.
            // Because += below changes those objects in place, copying keeps the lists returned by
            // GetUpgradeCosts unchanged.
            if (costs.Count == 0)
            {
                List<GameData.ResourceCost> c = buildings[i].GetUpgradeCosts();
                for (int ci = 0; ci < c.Count; ci++)
                {
                    costs.Add(new GameData.ResourceCost(c[ci].resource, c[ci].cost));
                }
            }
            else
            {
                List<GameData.ResourceCost> newCosts = buildings[i].GetUpgradeCosts();
                if (newCosts != null)
                {
                    for (int nc = 0; nc < newCosts.Count; nc++)
                    {
                        bool found = false;
                        for (int c = 0; c < costs.Count; c++)
                        {
                            if (costs[c].resource == newCosts[nc].resource)
                            {
                                costs[c].cost += newCosts[nc].cost;
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            costs.Add(new GameData.ResourceCost(newCosts[nc].resource, newCosts[nc].cost));
                        }
                    }
                }
            }
        }

        // Only one worker is requested for the whole batch. Each building is started and then
        // completed at once in the loop below, so the worker is assigned and released again before
        // the next building needs it.
        Coroutine<bool> workerResult = bbm.StartCoroutine<bool>(RequestWorker());
        yield return workerResult.coroutine;
        if (workerResult.Value)
        {
            var reason = new CurrencySpend(CurrencySpend.Reason.UpgradeBuilding, "numBuildings", buildings.Count);
            Coroutine<bool> resourceResult = bbm.StartCoroutine<bool>(resources.TrySpendResources(costs, reason, true));
            yield return resourceResult.coroutine;
            if (resourceResult.Value)
            {
                for (int i = 0; i < included.Count; i++)
                {
                    StartUpgrading(included[i], true);
                    // The batch flag skips the per-building effects, reselection and dirty
                    // marking. UpgradeBuildingToLevel fires one BuildingUpgradedEventArgs per
                    // building instead, and the realm is marked dirty once below.
                    CompleteUpgrading(included[i], true, true);
                }
                if (buildings != null && buildings.Count > 0)
                {
                    ReSelectBuilding(buildings[0]);
                    ResetSelectionLabel(buildings[0]);
                    var controller = InputManager.Instance.CurrentStateController as BaseBuildingInputStateController;
                    if (controller != null && controller.SelectedTileItems() != null)
                    {
                        // Walks a copy of SelectedTileItems while each selected item is deselected
                        // and reselected, so every selected building's panel is refreshed after
                        // the batch.
                        ELNERO_List<TileItem> selected = new ELNERO_List<TileItem>(controller.SelectedTileItems());
                        for (int i = 0; i < selected.Count; i++)
                        {
                            controller.DeselectBuilding((Building)selected[i]);
                            controller.SelectBuilding((Building)selected[i], false);
                        }
                    }
                }

                var realm = PlayerDataManager.Instance.GetActiveRealm();
                realm.BuildingManager.UpdateCachedValues();
                Dispatcher.FireEvent<MultipleBuildingUpgradedEventArgs>(this, new MultipleBuildingUpgradedEventArgs(buildings));
                // The whole batch marks the realm dirty once, at High priority.
                realm.MarkDirty(this, RealmChangedEventArgs.Priority.High);
                yield return true;
            }
        }
        yield return false;
    }

    /// <summary>
    /// Checks requirements and discards the required-level values.
    /// </summary>
    public bool AreUpgradeReqsMet(GameData.BuildingInstance building)
    {
        int required1;
        int required2;

        return AreUpgradeReqsMet(building, out required1, out required2);
    }

    /// <summary>
    /// Returns true when the template has no entry for the next level, for example at max level;
    /// both outputs are then -1. On a stronghold failure, requiredStrongholdLevel holds the needed
    /// level: if stronghold 4 is needed and the current level is 3, the result is false with 4 and
    /// -1. On a barracks failure, the stronghold output is reset to -1 and requiredBarracksLevel
    /// holds the needed level.
    /// </summary>
    public bool AreUpgradeReqsMet(GameData.BuildingInstance building, out int requiredStrongholdLevel, out int requiredBarracksLevel)
    {
        requiredStrongholdLevel = -1;
        requiredBarracksLevel = -1;
        bool result = true;

        int nextLevel = building.level + 1;
        if (building.template.buildLevelAttrs.ContainsKey(nextLevel))
        {
            requiredStrongholdLevel = building.template.buildLevelAttrs[nextLevel].requirements.strongholdLevel;
            if (BaseBuildingManager.Instance.GetStrongholdLevel() < requiredStrongholdLevel)
            {
                return false;
            }
            // The stronghold requirement is met, so its output is reset to -1. Only the failing
            // requirement is reported to the caller.
            requiredStrongholdLevel = -1;

            requiredBarracksLevel = building.template.buildLevelAttrs[nextLevel].requirements.barracksLevel;
            if (BaseBuildingManager.Instance.CurrentRealm.BuildingManager.GetMaxBarracksOrBastionLevel() < requiredBarracksLevel)
            {
                return false;
            }
        }
        return result;
    }

    /// <summary>
    /// Returns false when the building has no upgrade cost list.
    /// </summary>
    public bool CanAffordUpgrade(GameData.BuildingInstance building)
    {
        bool canUpgrade = false;

        List<GameData.ResourceCost> costs = building.GetUpgradeCosts();
        if (costs != null)
        {
            canUpgrade = BaseBuildingManager.Instance.resources.HasResourcesAvailable(costs);
        }
            
        return canUpgrade;
    }

    /// <summary>
    /// Sums upgrade costs the same way as the batch upgrade, skipping any tile item that is not a
    /// Building, then checks the combined total against current resources.
    /// </summary>
    public bool CanAffordUpgrade(ELNERO_List<TileItem> buildings)
    {        
        bool canUpgrade = false;

        List<GameData.ResourceCost> costs = new List<GameData.ResourceCost>();
        for (int i = 0; i < buildings.Count; i++)
        {
            if (buildings[i] is Building)
            {
                if (costs.Count == 0)
                {
                    List<GameData.ResourceCost> c = ((Building)buildings[i]).Data.GetUpgradeCosts();
                    if (c != null)
                    {
                        for (int ci = 0; ci < c.Count; ci++)
                        {
                            costs.Add(new GameData.ResourceCost(c[ci].resource, c[ci].cost));
                        }
                    }
                }
                else
                {
                    List<GameData.ResourceCost> newCosts = ((Building)buildings[i]).Data.GetUpgradeCosts();
                    if (newCosts != null)
                    {
                        for (int nc = 0; nc < newCosts.Count; nc++)
                        {
                            bool found = false;
                            for (int c = 0; c < costs.Count; c++)
                            {
                                if (costs[c].resource == newCosts[nc].resource)
                                {
                                    costs[c].cost += newCosts[nc].cost;
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                costs.Add(new GameData.ResourceCost(newCosts[nc].resource, newCosts[nc].cost));
                            }
                        }
                    }
                }
            }
        }

        if (costs != null)
        {
            canUpgrade = BaseBuildingManager.Instance.resources.HasResourcesAvailable(costs);
        }

        return canUpgrade;
    }

    // Method called to start an upgrade for a building to the next level.
    public void StartUpgrading(GameData.BuildingInstance building, bool isPartOfBatchUpgrade = false)
    {
        if (building.status != GameData.BuildingInstance.Status.Operating &&
            building.status != GameData.BuildingInstance.Status.Upgrading)
        {
            return;
        }

        // Verify that there is an available worker to use.
        if (AvailableWorkers < 1)
        {
            return;
        }

        // A building that is still collecting stops collecting before it starts upgrading.
        if (BaseBuildingManager.Instance.resources.IsBuildingCollecting(building))
        {
            BaseBuildingManager.Instance.resources.RemoveCollector(building);
        }

        // The upgrade start time is set only on the switch into Upgrading, so calling this again
        // on an upgrading building does not restart its timer.
        if (building.status != GameData.BuildingInstance.Status.Upgrading)
        {
            building.status = GameData.BuildingInstance.Status.Upgrading;
            building.lastActionTime = DateTime.UtcNow;

            if (building.tile != null)
            {
                building.tile.CreateFootprintAndPerimeter();
                TileMap.Instance.SetTileItemLocation(building.tile, building.tile.TileMapBaseLoc);
            }

            ReSelectBuilding(building);
        }

        AssignWorkerToBuilding(building);

        if (!isPartOfBatchUpgrade)
        {
            PlayerDataManager.Instance.GetActiveRealm().MarkDirty(this, building.IsWall() ? RealmChangedEventArgs.Priority.High : RealmChangedEventArgs.Priority.Low);

            if (PushNotificationManager.Exists())
            {
                // The notification names the level being reached, which is the current level plus
                // one.
                PushNotificationManager.Instance.ScheduleBuildingUpgradeNotification(building.template, building.level + 1);
            }
        }
    }

    /// <summary>
    /// Time left is read before UpgradeBuildingToLevel changes the status and level. It drives the
    /// same lastActionTime rule as construction: a producer that finished naturally is backdated by
    /// the overrun, and anything else gets null.
    /// </summary>
    private void CompleteUpgrading(GameData.BuildingInstance building, bool forceCompleteWithCrystals = false, bool isPartOfBatchUpgrade = false)
    {
        RemoveUpgradingGraphics(building);
        float remainingTime = building.GetRemainingUpgradeTime();
        UpgradeBuildingToLevel(building, building.level + 1, isPartOfBatchUpgrade);

        if (building.DoesProduction(GameData.ResourceCurrency.GOLD) || building.DoesProduction(GameData.ResourceCurrency.IRONITE))
        {
            if (remainingTime < 0 && !forceCompleteWithCrystals)
            {
                building.lastActionTime = DateTime.UtcNow.AddSeconds(remainingTime);
            }
            else
            {
                building.lastActionTime = null;
            }
        }
        else
        {
            building.lastActionTime = null;
        }
        BaseBuildingManager.Instance.AddBuilding(building);

        // Batch upgrades skip the effect, reselection, event and dirty mark here; the batch caller
        // handles those once for the whole batch.
        if (!isPartOfBatchUpgrade)
        {
            PlayCompletedEffect(building);
            ReSelectBuilding(building);

            ResetSelectionLabel(building);

            var realm = PlayerDataManager.Instance.GetActiveRealm();
            realm.BuildingManager.UpdateCachedValues();

            Dispatcher.FireEvent<BuildingUpgradedEventArgs>(this, new BuildingUpgradedEventArgs(building.template, building.level, forceCompleteWithCrystals));
            realm.MarkDirty(this, building.IsWall() ? RealmChangedEventArgs.Priority.High : RealmChangedEventArgs.Priority.Low);
        }
    }

    /// <summary>
    /// Sets a building directly to a given level, ending any construction or upgrade in progress.
    /// Graphics are removed and the worker released before the status becomes Operating. Storage
    /// caps are refreshed for gold or ironite storage, and build limits are rebuilt when the
    /// building is a stronghold.
    /// </summary>
    public void UpgradeBuildingToLevel(GameData.BuildingInstance building, int level, bool isPartOfBatch)
    {
        if (building.status == GameData.BuildingInstance.Status.Constructing)
        {
            RemoveConstructionGraphics(building);
            RemoveWorkersFromBuilding(building);
        }
        else if (building.status == GameData.BuildingInstance.Status.Upgrading)
        {
            RemoveUpgradingGraphics(building);
            RemoveWorkersFromBuilding(building);
        }

        int oldLevel = building.level;

        building.status = GameData.BuildingInstance.Status.Operating;
        building.level = level;

        if (building.tile != null)
        {
            building.tile.CreateFootprintAndPerimeter();
            TileMap.Instance.SetTileItemLocation(building.tile, building.tile.TileMapBaseLoc);
        }

        var spriteCollectionManager = building.buildingTile.GetComponent<BuildingSpriteCollectionManager>();
        if (spriteCollectionManager)
        {
            spriteCollectionManager.RefreshSpriteCollections(true);
        }

        var realm = PlayerDataManager.Instance.GetActiveRealm();
        // Grants XP for each level reached, from oldLevel + 1 up to level. For example, going from
        // level 3 to level 6 grants XP for levels 4, 5 and 6.
        for (int i = oldLevel + 1; i <= level; i++)
        {
            realm.EarnXP(building.template.GetUpgradeXPReward(i), XPSource.BuildingUpgrade);
        }
        if (building.HasStorage(GameData.ResourceCurrency.GOLD) || building.HasStorage(GameData.ResourceCurrency.IRONITE))
        {
            realm.data.UpdateResourceStorageCapCaches();
        }
        if (building.template.HasTag("stronghold"))
        {
            realm.data.RegenerateBuildLimits();
        }
        if (building.buildingTile != null)
        {
            building.buildingTile.UpdateSpriteSizes();
        }

        if (isPartOfBatch)
        {
            // In a batch, CompleteUpgrading does not fire its event, so it is fired here with the
            // crystal flag false.
            Dispatcher.FireEvent<BuildingUpgradedEventArgs>(this, new BuildingUpgradedEventArgs(building.template, building.level, false));
        }
    }

    // Gets called from UI element to cancel a current upgrade.
    public void RequestCancelUpgrading(GameData.BuildingInstance building)
    {
        BaseBuildingManager.Instance.StartCoroutine<bool>(TryCancelUpgrading(building));
    }

    /// <summary>
    /// Asks the player to confirm with a yes/no dialog. Only Button1 cancels, with the default 50%
    /// refund, and yields true.
    /// </summary>
    public IEnumerator TryCancelUpgrading(GameData.BuildingInstance building)
    {
        if (building.status != GameData.BuildingInstance.Status.Upgrading)
        {
            yield return false;
        }

        var bbm = BaseBuildingManager.Instance;
        Coroutine<PopUpDialogBox.Button> result = bbm.StartCoroutine<PopUpDialogBox.Button>(
            DialogManager.Instance.WaitForDialog(Localization.Get("popup.upgrade.refund.title"),
            Localization.Get("popup.upgrade.refund.body"), Localization.Get("popup.yes"), Localization.Get("popup.no"), true));
        yield return result.coroutine;

        if (result.Value == PopUpDialogBox.Button.Button1)
        {
            CancelUpgrading(building);
            yield return true;
        }
        else
        {
            yield return false;
        }
    }

    // Cancels the upgrading of a building, refunds a given percentage of the cost of the upgrade,
    //  and frees up the worker assigned to it.
    // If the percentage is not given, this will default to 50%.
    private void CancelUpgrading(GameData.BuildingInstance building, float refundPercentage = 0.5f)
    {
        if (refundPercentage < 0 || refundPercentage > 1)
        {
            refundPercentage = Mathf.Clamp01(refundPercentage);
        }

        List<GameData.ResourceCost> costs = building.template.buildLevelAttrs[building.level + 1].upgradeCosts;

        ResourceController resourceController = BaseBuildingManager.Instance.resources;
        foreach (var resourceCost in costs)
        {
            // The cast truncates toward zero. For example, a cost of 125 at 0.5 refunds 62.
            int refundAmount = (int)(resourceCost.cost * refundPercentage);
            if (!resourceController.CanStoreAmount(resourceCost.resource, refundAmount))
            {
                // in theory, this code will never be reached since the resource spending system has
                // already checked that the resource doesn't overflow
            }
            resourceController.AddToStorage(resourceCost.resource, refundAmount);
        }

        RemoveUpgradingGraphics(building);
     	
		building.status = GameData.BuildingInstance.Status.Operating;
        
        if (building.tile != null)
        {
            building.tile.CreateFootprintAndPerimeter();
            TileMap.Instance.SetTileItemLocation(building.tile, building.tile.TileMapBaseLoc);
        }

        // The worker is released after the status goes back to Operating. Until then the entry
        // stays in working, but UpdateUpgrading skips it because it is no longer Upgrading.
        RemoveWorkersFromBuilding(building);
        ReSelectBuilding(building);
        BaseBuildingManager.Instance.AddBuilding(building);
    }

    /// <summary>
    /// Uses the same popup type as construction, set to its Upgrading state, so one progress bar
    /// serves both kinds of work. Unlike AddConstructionGraphics, this does not check tile for
    /// null.
    /// </summary>
    void AddUpgradingGraphics(GameData.BuildingInstance building)
    {
        HUDPopup popup = BuildingPopupManager.Instance.AttachNewPopup<HUDConstructionPopup>(building.buildingTile, "ConstructionProgressBar");
        if (popup != null)
        {
            (popup as HUDConstructionPopup).state = GameData.BuildingInstance.Status.Upgrading;
        }       
        building.tile.GetComponent<BuildingAnimator>().PlayUpgrade(null, building.buildingTile.TileBaseSizeX / 2);
    }

    void RemoveUpgradingGraphics(GameData.BuildingInstance building)
    {
        BuildingPopupManager.Instance.RemovePopup<HUDConstructionPopup>(building.buildingTile);
        building.tile.GetComponent<BuildingAnimator>().PlayIdle();
    }


    /// <summary>
    /// Updates the level shown on the selection popup, if one is attached, after the level changes.
    /// </summary>
    private void ResetSelectionLabel(GameData.BuildingInstance building)
    {
        HUDPopup popup = BuildingPopupManager.Instance.GetPopup<HUDSelectionPopup>(building.buildingTile);
        if (popup != null)
        {
            (popup as HUDSelectionPopup).SetLevel(building.level);
        }
    }

    /// <summary>
    /// Walks working from the end because CompleteUpgrading releases the worker and removes the
    /// entry. Null entries are logged and counted during the loop, then all removed at once
    /// afterward.
    /// </summary>
    void UpdateUpgrading()
    {
        int removed = 0;
        for (int i = working.Count - 1; i >= 0; i--)
        {
            var inst = working[i];
            if (inst == null)
            {
                Debug.LogError("Null building found during upgrade.");
                removed++;
                continue;
            }
            else if (inst.IsRepairing || inst.status != GameData.BuildingInstance.Status.Upgrading)
            {
                continue;
            }

            // add missing upgrade graphics
            if (BuildingPopupManager.Instance.GetPopup<HUDConstructionPopup>(inst.buildingTile) == null)
            {
                AddUpgradingGraphics(inst);
            }

            if (inst.GetRemainingUpgradeTime() <= 0)
            {
                CompleteUpgrading(inst);
            }
        }

        if (removed > 0)
        {
            working.RemoveAll(b => b == null);
        }
    }

    // Updates the status and effects of any building currently having construction work done on it.
    public void Update()
    {
        UpdateUnderConstruction();
        UpdateUpgrading();
    }

    /// <summary>
    /// Only notifies the GUI deselection callback; the selection lists in BaseBuildingManager are
    /// not changed here.
    /// </summary>
    private void DeSelectedBuilding(GameData.BuildingInstance building)
    {
        if (GUIManager.Instance != null && GUIManager.Instance.OnBuildingDeselected != null)
        {
            GUIManager.Instance.OnBuildingDeselected(building.buildingTile);
        }
    }

    private void PlayCompletedEffect(GameData.BuildingInstance building)
    {
        building.buildingTile.PlayCompletedEffect();
    }

    /// <summary>
    /// Acts only when this building is selected: it fires the deselected callback and then the
    /// selected callback, so the building's UI is rebuilt. If other buildings are selected, or
    /// nothing is selected, no callback fires.
    /// </summary>
    private void ReSelectBuilding(GameData.BuildingInstance building)
    {
        if (BaseBuildingManager.Instance.selectedBuildings.Count > 0 &&
            !BaseBuildingManager.Instance.IsBuildingSelected(building))
        {
            return;
        }

        if (GUIManager.Instance != null && BaseBuildingManager.Instance.IsBuildingSelected(building))
        {
            if (GUIManager.Instance.OnBuildingDeselected != null)
            {
                GUIManager.Instance.OnBuildingDeselected(building.buildingTile);
            }
            if (GUIManager.Instance.OnBuildingSelected != null)
            {
                GUIManager.Instance.OnBuildingSelected(building.buildingTile);
            }
        }
    }

}
