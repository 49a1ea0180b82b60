/*
 * Trains units in barracks and bastions. Each BuildQueue wraps the job list stored on its
 * building's unitBuildQueue and treats the first entry as the current job. On each Update it turns
 * elapsed time into units, puts them in the building's storage and registers them with the realm's
 * and the scene's unit managers, then moves to the next job. UnitTrainingController keeps one
 * queue per building and starts resource spends and crystal speed-ups as coroutines on the base
 * building manager. While training is switched on, it forwards Update to every queue. Queue
 * changes are announced through four events that share one static argument object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GarleVel.Realm;
using UnityEngine;

public class BuildQueue : IEnumerable<GameData.BuildJob>
{
    public class BuildQueueEventArgs : EventArgs
    {
        public GameData.UnitTemplate template;
    }

    /// <summary>
    /// Realm captured from the base building manager at construction; each created unit is
    /// registered with its unit manager.
    /// </summary>
    private GarleVel.Realm.Realm currentRealm;

    // The actual queue of jobs
    private GameData.BuildingInstance building;
    /// <summary>
    /// Set only by SetupCurrentJob, which picks the first job in the queue, and by NextJob and the
    /// constructor, which clear it to null.
    /// </summary>
    private GameData.BuildJob currentJob;

    #region Event Handlers

    /// <summary>
    /// The handler fields are marked NonSerialized so they are left out of serialization; listeners
    /// attach through the event accessors.
    /// </summary>
    [NonSerialized]
    private EventHandler<BuildQueueEventArgs> JobCreatedHandler;
    public event EventHandler<BuildQueueEventArgs> JobCreated {
        add {
            JobCreatedHandler += value;
        }
        remove {
            JobCreatedHandler -= value;
        }
    }

    [NonSerialized]
    private EventHandler<BuildQueueEventArgs> JobUpdatedHandler;
    public event EventHandler<BuildQueueEventArgs> JobUpdated {
        add {
            JobUpdatedHandler += value;
        }
        remove {
            JobUpdatedHandler -= value;
        }
    }

    [NonSerialized]
    private EventHandler<BuildQueueEventArgs> JobDeletedHandler;
    public event EventHandler<BuildQueueEventArgs> JobDeleted {
        add {
            JobDeletedHandler += value;
        }
        remove {
            JobDeletedHandler -= value;
        }
    }

    [NonSerialized]
    private EventHandler<BuildQueueEventArgs> CurrentJobChangedHandler;
    public event EventHandler<BuildQueueEventArgs> CurrentJobChanged {
        add {
            CurrentJobChangedHandler += value;
        }
        remove {
            CurrentJobChangedHandler -= value;
        }
    }

    // One event args instance is shared by all queues and events
    private static BuildQueueEventArgs sharedEventArgs = new BuildQueueEventArgs();

    #endregion

    /// <summary>
    /// Rebuilds state from the building's stored jobs. The first stored job becomes current and
    /// keeps its own StartTime, so time that passed before construction counts on the next Update.
    /// </summary>
    public BuildQueue(GameData.BuildingInstance barracks)
    {
        this.currentRealm = Singleton<BaseBuildingManager>.Instance.CurrentRealm;
        this.building = barracks;
        this.currentJob = null;
        if (barracks.unitBuildQueue != null && barracks.unitBuildQueue.Count > 0)
            SetupCurrentJob(barracks.unitBuildQueue[0].StartTime);
    }

    /// <summary>
    /// The jobs argument is only checked for being non-empty, and the current job still comes from
    /// the building's own queue. A non-empty queue starts its first job at startTime, and an empty
    /// one expects startTime to be DateTime.MaxValue.
    /// </summary>
    public BuildQueue(
            GameData.BuildingInstance barracks,
            List<GameData.BuildJob> jobs,
            DateTime startTime) {
        this.currentRealm = Singleton<BaseBuildingManager>.Instance.CurrentRealm;
        this.building = barracks;
        if (jobs.Count > 0) {
            SetupCurrentJob(startTime);
        }
        else {
            if (startTime != DateTime.MaxValue) {
                Debug.LogWarning("No jobs in list but given a startTime");
            }
        }
    }

    #region Properties

    IEnumerator IEnumerable.GetEnumerator() {
        return queue.GetEnumerator();
    }

    /// <summary>
    /// The building's list is the only storage, so every change to the queue is made directly on
    /// the building's data.
    /// </summary>
    private IList<GameData.BuildJob> queue { get { return building.unitBuildQueue; } }

    public GameData.BuildingInstance Building { get { return building; } }

    public GameData.BuildJob CurrentJob
    {
        get { return currentJob; }
    }

    public GameData.UnitTemplate CurrentJobTemplate
    {
        get { return currentJob == null ? null : currentJob.Template; }
    }

    public bool IsWorking { get { return currentJob != null; } }

    public int Count { get { return queue.Count; } }

    /// <summary>
    /// Seconds until the next single unit, rounded up, so 4.1 seconds becomes 5.
    /// </summary>
    public int UnitRemainingTime
    {
        get { return currentJob != null ? Mathf.CeilToInt(currentJob.ItemRemainingBuildTime) : 0; }
    }

    public int CurrentJobRemainingTime
    {
        get
        {
            return (currentJob != null ? Mathf.CeilToInt(currentJob.JobRemainingBuildTime) : 0);
        }
    }

    /// <summary>
    /// Adds the current job's remaining time to the full build time of each later job, skipping
    /// index 0 because that is the current job. With 30 s left and later jobs of 60 s and 90 s, the
    /// total is 180.
    /// </summary>
    public int TotalRemainingTime
    {
        get
        {
            int seconds = CurrentJobRemainingTime;
            for (int i = 1, max = queue.Count; i < max; i++)
            {
                seconds += queue[i].TotalBuildTime;
            }
            return seconds;
        }
    }

    /// <summary>
    /// Adds up the storage space of every job, including the current one.
    /// </summary>
    public int TotalSpace
    {
        get
        {
            int space = 0;
            for (int i = 0, max = queue.Count; i < max; i++)
            {
                space += queue[i].TotalSpace;
            }
            return space;
        }
    }

    #endregion

    #region Building Popups

    /// <summary>
    /// Does nothing in realm builder mode. Otherwise it attaches the recruit progress bar and hands
    /// it this queue so the bar can read progress.
    /// </summary>
    public void AddPopupToBuilding() {
        if (Singleton<GameManager>.Exists() && Singleton<GameManager>.Instance.IsInRealmBuilderMode) {
            return;
        }

        HUDPopup popup = Singleton<BuildingPopupManager>.Instance.AttachNewPopup<HUDRecruitPopup>(building.buildingTile, "RecruitUnitProgressBar");
        if (popup != null) {
            ((HUDRecruitPopup) popup).queue = this;
        }
    }

    #endregion

    #region Job Progression

    /// <summary>
    /// Removes the first job, then fires JobDeleted while currentJob still refers to it, so the
    /// arguments carry the removed job's template. The next job, if any, becomes current starting
    /// at startTime.
    /// </summary>
    private void NextJob(DateTime startTime) {
        queue.RemoveAt(0);

        if (JobDeletedHandler != null) {
            sharedEventArgs.template = this.CurrentJobTemplate;
            JobDeletedHandler(this, sharedEventArgs);
        }
        // current <- next
        if (queue.Count > 0) {
            SetupCurrentJob(startTime);
        }
        else
            currentJob = null;
    }

    /// <summary>
    /// Needs a non-empty queue. It overwrites the job's StartTime, so callers pass the moment from
    /// which production should count.
    /// </summary>
    private void SetupCurrentJob(DateTime startTime) {
        currentJob = queue[0];
        currentJob.StartTime = startTime;

        if (CurrentJobChangedHandler != null) {
            sharedEventArgs.template = this.CurrentJobTemplate;
            CurrentJobChangedHandler(this, sharedEventArgs);
        }
    }
    #endregion

    /// <summary>
    /// The requested number is capped first by free storage and then by the job's remaining count.
    /// For example, with 10 free space, a storage cost of 3 and 5 requested, 15 exceeds 10 and the
    /// number becomes 3; with a job count of 2 it becomes 2. Each unit created is stored in the
    /// building, given the building as its location, and registered with both unit managers, and
    /// the job's count drops by one.
    /// </summary>
    private int CreateUnits(GameData.BuildJob job, GameData.BuildingInstance owner, int numberFromJob = 1) {
        GameData.UnitTemplate template = job.Template;
        int number = numberFromJob;

        int space = owner.GetUnitCapacity() - owner.StoredUnitsSize;
        int nextSize = (template.storageCost * number);
        if (nextSize > space) {
            Debug.LogWarning("Requested more units than space. Reducing number to max space.");
            number = space / template.storageCost;
        }
        if (number > job.Count) {
            Debug.LogWarning("Requested more units than in job. Reducing number to job size");
            number = job.Count;
        }
        for (int i = 0, max = number; i < max; i++) {
            GameData.UnitInstance unit = new GameData.UnitInstance(template, job.TemplateLevel);
            if (owner.AddUnitToStore(unit)) {
                unit.location = building.id;
                currentRealm.UnitManager.AddUnit(unit);
                Singleton<RealmUnitManager>.Instance.AddUnit(unit);
            }
            else {
                Debug.LogError("No room for unit " + template.name + " AFTER checking to make sure!!!");
                break;
            }
            job.Count--;
            currentJob.StartTime.AddSeconds(currentJob.ItemBuildTime);
        }

        // Marks the realm dirty once per call, after all units are added.
        Singleton<GameManager>.Instance.CurrentRealm.MarkDirty(this);

        return number;
    }

    /// <summary>
    /// Builds all remaining units of each job in turn, starting each following job at server now.
    /// It stops at the first job that cannot be fully built, for instance when storage runs short,
    /// leaves that job and later ones queued, and returns false.
    /// </summary>
    public bool CompleteAllJobs()
    {
        bool success = true;
        while (currentJob != null)
        {
            int jobCount       = currentJob.Count;
            int numfromCreate = CreateUnits(currentJob, building, currentJob.Count);
            if (numfromCreate != jobCount) {
                Debug.LogError(string.Format("Couldn't build {0} of {1}",currentJob.Count, currentJob.Template.name));
                success = false;
                break;
            }
            NextJob(ServerTime.ServerNow);
        }
        return success;
    }

    public void Update()
    {
        if (currentJob == null)
            return;

        // Work happens only once the current unit's remaining time is used up. It then catches up
        // on every unit finished since StartTime.
        if (currentJob.ItemRemainingBuildTime <= 0)
        {
            // Time per unit is the item time minus any discount, floored at 1 second. For example,
            // 25 s elapsed with a 10 s item time and a 2 s discount gives 8 s per unit: 3 units
            // are due (capped at the job count) and 1 s carries over.
            float remainingTime = currentJob.CurrentTime;
            float timePerItem = currentJob.ItemBuildTime - currentJob.GetTimeDiscount();

            if (timePerItem < 1.0f)
                timePerItem = 1.0f;

            int timesToBuild = Mathf.Min(currentJob.Count,
                                            Mathf.FloorToInt(remainingTime / timePerItem));
            float newTime = Mathf.Max(0, remainingTime - (timesToBuild * timePerItem));
            if (newTime <= 1.0f) {
                // Remove the popup if it exists, don't add it if it doesn't, as this
                // might be the last item, and can be completed in this frame
                HUDPopup barracksPopup = Singleton<BuildingPopupManager>.Instance.GetPopup<HUDRecruitPopup>(building.buildingTile);
                if (barracksPopup != null) {
                    Singleton<BuildingPopupManager>.Instance.RemovePopup(building.buildingTile);
                }
            }
            int timesBuilt = CreateUnits(currentJob, building, timesToBuild);
            if (timesBuilt != timesToBuild) {
                Debug.LogError("Couldn't complete building " 
                    + timesToBuild + " unit(s) of " + currentJob.Template.name
                    + ", completed " + timesBuilt);
                // A shortfall in building units keeps the job and the rest of the queue, so
                // building resumes once storage frees up.
                sharedEventArgs.template = currentJob.Template;
                if (JobUpdatedHandler != null) {
                    JobUpdatedHandler(this, sharedEventArgs);
                }
            }else {
                // StartTime is moved back by the leftover time, so partial progress toward the
                // next unit is kept.
                currentJob.StartTime = ServerTime.ServerNow.AddSeconds(-newTime);

                sharedEventArgs.template = currentJob.Template;
                if (JobUpdatedHandler != null) {
                    JobUpdatedHandler(this, sharedEventArgs);
                }

                // When the job runs out of units, the next job starts with the same carried-over
                // time.
                if (currentJob.Count <= 0) {
                    NextJob(ServerTime.ServerNow.AddSeconds(-newTime));
                }
            }
        }

        // If we are currently working on a job, and for some reason don't have the popup, add it!
        // The popup may need to be reinstantiated after game load, for instance.
        if (currentJob != null
            && building != null
            && Singleton<BuildingPopupManager>.Exists()
            && Singleton<BuildingPopupManager>.Instance.GetPopup<HUDRecruitPopup>(building.buildingTile) == null) {
            AddPopupToBuilding();
        }
    }

    #region Handy Array Functions

    /// <summary>
    /// Searches the jobs in order and returns the first with a matching template. Add merges into
    /// an existing job, so each template has at most one job.
    /// </summary>
    public GameData.BuildJob GetJob(GameData.UnitTemplate template)
    {
        foreach (GameData.BuildJob job in queue)
        {
            if (job.Template == template)
                return job;
        }
        return null;
    }
    
    public GameData.BuildJob this[int index] {
        get { return queue[index]; }
    }

    /// <summary>
    /// An existing job for the template grows by amount and fires JobUpdated. A new template
    /// appends a job priced at the given level; if it is the only job, it becomes current at server
    /// now and fires CurrentJobChanged, otherwise JobCreated fires.
    /// </summary>
    public void Add(GameData.UnitTemplate template, int level, int amount)
    {
        GameData.BuildJob job = GetJob(template);
        if (job != null)
        {
            job.Count += amount;

            if (JobUpdatedHandler != null) {
                sharedEventArgs.template = template;
                JobUpdatedHandler(this, sharedEventArgs);
            }
        }
        else
        {
            Singleton<BaseBuildingManager>.Instance.CurrentRealm.TechnologyManager.GetUnitLevel(template);
            List<GameData.ResourceCost> costs = template.GetAttrsByLevel(level).buildCosts;
            queue.Add(new GameData.BuildJob(template, amount, costs, building.id));
            if (Count == 1)
            {
                SetupCurrentJob(ServerTime.ServerNow);
            }
            else {
                if (JobCreatedHandler != null) {
                    sharedEventArgs.template = template;
                    JobCreatedHandler(this, sharedEventArgs);
                }
            }
        }
    }

    /// <summary>
    /// The amount is capped at the job's count. An emptied current job advances the queue through
    /// NextJob, an emptied later job is removed and fires JobDeleted, and otherwise JobUpdated
    /// fires. Returns false only when no job has the template.
    /// </summary>
    public bool Remove(GameData.UnitTemplate template, int amount = 1)
    {
        GameData.BuildJob job = GetJob(template);
        if (job != null)
        {
            if (amount > job.Count) {
                Debug.LogWarning("Removing more units than are in queue: " + template.name);
                amount = job.Count;
            }
            job.Count -= amount;
            if (job.Count <= 0)
            {
                // if job count is 0, and job is current, skip to next job
                if (currentJob == job)
                    NextJob(ServerTime.ServerNow);
                else {
                    queue.Remove(job);

                    if (JobDeletedHandler != null) {
                        sharedEventArgs.template = template;
                        JobDeletedHandler(this, sharedEventArgs);
                    }
                }
            }
            else {
                if (JobUpdatedHandler != null) {
                    sharedEventArgs.template = template;
                    JobUpdatedHandler(this, sharedEventArgs);
                }
            }
            return true;
        }
        Debug.LogError("No job for unit template: " + template.name);
        return false;
    }

    public bool Contains(GameData.UnitTemplate template)
    {
        return GetJob(template) != null;
    }

    // IEnumerable interface
    public IEnumerator<GameData.BuildJob> GetEnumerator()
    {
        return queue.GetEnumerator();
    }
    #endregion
}

public class UnitTrainingController
{
    /// <summary>
    /// Gates Update: while false, no queue advances, even though jobs stay queued.
    /// </summary>
    private bool isTraining            = false; // if true, building is training units
    /// <summary>
    /// Set while a DoTrainUnit spend is awaited and cleared when it ends.
    /// </summary>
    private bool addingUnitToQueue     = false;

    /// <summary>
    /// Keyed by building instance, with one queue per building.
    /// </summary>
    private Dictionary<GameData.BuildingInstance, BuildQueue> buildQueues = new Dictionary<GameData.BuildingInstance, BuildQueue>();

    public bool IsTraining {
        get { return isTraining; }
    }

    #region Functions
    /// <summary>
    /// Only buildings tagged barracks or bastion get a queue. Adding the same building twice keeps
    /// the existing queue and its state.
    /// </summary>
    public void AddBuilding(GameData.BuildingInstance building)
    {
        if (!building.template.HasAnyTag(new string[] { "barracks", "bastion" }))
        {
            Debug.LogError("Only bastions or barracks can train units");
            return;
        }
        if (buildQueues.ContainsKey(building))
            return;
        buildQueues[building] = new BuildQueue(building);
    }

    public void AddPopupsToBuildings() {
        foreach (BuildQueue queue in buildQueues.Values)
            queue.AddPopupToBuilding();
    }

    /// <summary>
    /// Returns null when the building has no queue.
    /// </summary>
    public BuildQueue GetBuildQueueForBuilding(GameData.BuildingInstance building)
    {
        BuildQueue queue = null;
        if (!buildQueues.TryGetValue(building, out queue))
        {

        }
        return queue;
    }

    /// <summary>
    /// Bastions are skipped unless requested. The first queue left in becomes the result whatever
    /// its time; a later queue replaces it only with strictly more remaining time, so ties keep the
    /// earlier queue. Returns null when no queue is left in.
    /// </summary>
    public BuildQueue GetLongestBuildQueue(bool includeBastions = false)
    {
        BuildQueue result = null;
        foreach (BuildQueue buildQueue in buildQueues.Values)
        {
            // We don't want bastion jobs available if we don't have defenses upgraded
            // and this also prevents the pay feature when a bastion queue is longer than a barracks queue
            // (because a bastion is about to complete a job)
            if (!includeBastions && buildQueue.Building.template.HasTag("bastion"))
                    continue;

            
            if (result == null && buildQueue.TotalRemainingTime > 0)
            {
                result = buildQueue;
            }
            else if (result == null || buildQueue.TotalRemainingTime > result.TotalRemainingTime)
            {
                result = buildQueue;
            }
        }
        return result;
    }

    /// <summary>
    /// Spends the build costs for the given level and adds one unit to the queue only if the spend
    /// succeeds. The spend reason tells barracks from bastions. The last yielded bool is the
    /// result.
    /// </summary>
    IEnumerator DoTrainUnit(BuildQueue queue, GameData.UnitTemplate template, int level)
    {

        if (addingUnitToQueue)
        {
            yield return false;
        }
        addingUnitToQueue = true;

        bool returnValue = false;

        ResourceController resources  = Singleton<BaseBuildingManager>.Instance.resources;
        List<GameData.ResourceCost> costs     = template.GetAttrsByLevel(level).buildCosts;
        bool isBarracks                       = queue.Building.template.HasTag("barracks");
        CurrencySpend.Reason reason           = (isBarracks ? 
                                                    CurrencySpend.Reason.RecruitUnitBarracks :
                                                    CurrencySpend.Reason.RecruitUnitBastion);
        CurrencySpend spendReason = new CurrencySpend(
                                        reason,
                                        "unitTmpID", template.id,
                                        "curLvl", level);
        
        Coroutine<bool> spendResult = Singleton<BaseBuildingManager>.Instance.StartCoroutine<bool>(resources.TrySpendResources(costs, spendReason, false));
        yield return spendResult.coroutine;
        if(spendResult.Value)
        {
            queue.Add(template, level,1);
            Singleton<GameManager>.Instance.CurrentRealm.MarkDirty(this);
            returnValue = true;
        }
        
        addingUnitToQueue = false;

        yield return returnValue;
    }
    
    #region Requests
    
    public void RequestTrainUnit(GameData.BuildingInstance building, GameData.UnitTemplate template, int level) {
        BuildQueue queue = null;
        if (buildQueues.TryGetValue(building, out queue))
        {
            // Checks free storage for one unit before spending; units are checked against storage
            // again when they are created.
            if (building.AvailableUnitStorage() >= template.storageCost)
            {
                Singleton<BaseBuildingManager>.Instance.StartCoroutine<bool>(DoTrainUnit(queue, template, level));
            }
            else
            {
                Debug.LogWarning("No room to build unit");
            }
        }
        else
        {
            Debug.LogError("No buildQueue found for building: " + building);
        }
    }
    
    public void RequestStopTraining(GameData.BuildingInstance building, GameData.UnitTemplate template)
    {
        BuildQueue queue = null;
        if (buildQueues.TryGetValue(building, out queue))
        {
            GameData.BuildJob job         = queue.GetJob(template);
            ResourceController resourceCon = Singleton<BaseBuildingManager>.Instance.resources;
            // The job's full BuildCost is refunded, even though only one unit is removed. Nothing
            // is refunded when no job is found.
            if (job != null)
                resourceCon.AddToStorage(job.BuildCost, false);
            queue.Remove(template);
            Singleton<GameManager>.Instance.CurrentRealm.MarkDirty(this);
        }
        else
        {
            Debug.LogError("No buildQueue found for building: " + building);
        }
    }

    /// <summary>
    /// Prices all jobs' remaining time in crystals, rounding the summed seconds up once, so 2.3 s
    /// and 4.4 s give 7 s rather than 8. Returns null for a building with no queue.
    /// </summary>
    public GameData.ResourceCost FinishAllCost(GameData.BuildingInstance building)
    {
        BuildQueue queue = null;
        if (buildQueues.TryGetValue(building, out queue))
        {
            GameData.ResourceCost resourceCost = new GameData.ResourceCost(GameData.ResourceCurrency.CRYSTAL, 0);
            float totalBuildTime = 0f;
            foreach (GameData.BuildJob job in queue)
            {
                totalBuildTime += job.JobRemainingBuildTime;
            }
            resourceCost.cost = Singleton<Tweakables>.Instance.GetCrystalsForTime(Mathf.CeilToInt(totalBuildTime));
            return resourceCost;
        }
        else
        {
            Debug.LogError("No buildQueue found for building: " + building);
            return null;
        }
    }

    /// <summary>
    /// With skipCrystalSpend, the queue completes without payment. Otherwise crystals are spent
    /// first, and completion follows only a successful spend. The realm is marked dirty at high
    /// priority only when every job completes.
    /// </summary>
    IEnumerator DoFinishAll(GameData.BuildingInstance building, bool skipCrystalSpend = false)
    {
        bool result = false;

        BuildQueue queue = null;
        if (buildQueues.TryGetValue(building, out queue))
        {
            ResourceController resCon = Singleton<BaseBuildingManager>.Instance.resources;
            GameData.ResourceCost cost = FinishAllCost(building);
            if (cost != null && cost.resource == GameData.ResourceCurrency.CRYSTAL)
            {
                if (!skipCrystalSpend) {
                    CurrencySpend reason = new CurrencySpend(
                                                CurrencySpend.Reason.SpeedUpUnitTraining,
                                                "count", queue.Count);
                    // The spend reason records how many jobs were in the queue before completion.
                    Coroutine<bool> spendResult = Singleton<BaseBuildingManager>.Instance.StartCoroutine<bool>(resCon.TrySpendCrystals(cost.cost, reason, null));
                    yield return spendResult.coroutine;
                    if(spendResult.Value)
                    {
                        Dispatcher.FireEvent(this, new AdHocCrystalSpendEvent(cost.cost, reason));
                        if(queue.CompleteAllJobs()) {
                            result = true;
                        }else {
                            Debug.LogWarning("Couldn't complete all jobs");
                        }
                    }
                }else {
                   if( queue.CompleteAllJobs()) {
                        result = true;
                    }else {
                        Debug.LogWarning("Couldn't complete all jobs");
                    }
                }
            }
            else
            {
                Debug.LogError("Can only complete units using crystal");
            }
        }
        if (result) {
            Singleton<GameManager>.Instance.CurrentRealm.MarkDirty(this, RealmChangedEventArgs.Priority.High);
        }

        yield return result;
    }

    public void RequestFinishAll(GameData.BuildingInstance building, bool skipCrystalSpend = false) {
        Singleton<BaseBuildingManager>.Instance.StartCoroutine<bool>(DoFinishAll(building, skipCrystalSpend));
    }
    #endregion
    #endregion

    public void StartTraining() {
        isTraining = true;
    }
    public void StopAllTraining()
    {
        isTraining = false;
    }
    /// <summary>
    /// Drops all queues. The jobs stay stored on the buildings, so AddBuilding rebuilds each queue
    /// from them.
    /// </summary>
    public void ClearTrainers()
    {
        buildQueues.Clear(); 
    }

    /// <summary>
    /// Each queue advances only while training is on. Queue updates change jobs but not this
    /// dictionary, which is what is being enumerated.
    /// </summary>
    public void Update()
    {
        if (isTraining)
        {
            Dictionary<GameData.BuildingInstance, BuildQueue>.Enumerator training = buildQueues.GetEnumerator();
            while (training.MoveNext())
            {
                training.Current.Value.Update();
            }
        }
    }
}
