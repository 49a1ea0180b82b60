/*
 * Tracks the buildings that collect gold and ironite and moves and spends the realm's stored
 * resources and the account's crystal balance. Adding a building to a per-currency list also wraps
 * it in a Collector. Update drives every Collector each frame only between StartAllCollectors and
 * StopAllCollectors, and that start also subscribes to data updates that refresh production buffs.
 * Spending goes through coroutines: TrySpendResources checks stock and storage, offers to cover
 * shortfalls with crystals through TrySpendCrystals, then charges storage. RealmData must be set
 * before the storage methods that dereference it are called.
 */
using System.Collections;
using System.Collections.Generic;
using GameData;
using UnityEngine;

public class ResourceController
{
	private RealmInstance _realmData;

	private RealmViewHUDManager _hudManager;

	/// <summary>
	/// Set by StartAllCollectors and cleared by StopAllCollectors; Update only runs collectors
	/// while it is true.
	/// </summary>
	private bool collectorsRunning;

	/// <summary>
	/// Membership here and in ironiteCollectors is what IsBuildingCollecting and RemoveCollector
	/// test; each entry is added together with a matching Collector in collectors.
	/// </summary>
	private List<BuildingInstance> goldCollectors = new List<BuildingInstance>();

	private List<BuildingInstance> ironiteCollectors = new List<BuildingInstance>();

	private List<Collector> collectors = new List<Collector>();

	/// <summary>
	/// Scratch stack reused by the list form of RemoveFromStorage to record what it has already
	/// taken, so it can put those amounts back if a later item fails.
	/// </summary>
	private Stack<ResourceCost> successfulRemovals = new Stack<ResourceCost>();

    public RealmInstance RealmData
    {
        get
        {
            return _realmData;
        }
        set
        {
            _realmData = value;
        }
    }

    public List<Collector> AllCollectors
    {
        get
        {
            return collectors;
        }
    }

	/// <summary>
	/// Looked up lazily among the GameManager's child components and cached once found; while no
	/// manager is found, each access searches again.
	/// </summary>
	private RealmViewHUDManager hudManager
	{
		get
		{
			if (_hudManager == null)
			{
				_hudManager = Singleton<GameManager>.Instance.gameObject.GetComponentInChildren<RealmViewHUDManager>();
			}
			return _hudManager;
		}
	}

    public bool AreCollectorsRunning
    {
        get
        {
            return collectorsRunning;
        }
    }

	/// <summary>
	/// A building counts as collecting if it is in either per-currency list, not by checking the
	/// Collector wrappers.
	/// </summary>
	public bool IsBuildingCollecting(BuildingInstance building)
	{
		return ironiteCollectors.Contains(building) || goldCollectors.Contains(building);
	}

	/// <summary>
	/// Each check below logs a warning and leaves both lists untouched, so a rejected building is
	/// simply not collecting; only a building that passes them all is added to goldCollectors and
	/// gets a Collector.
	/// </summary>
	public void AddGoldCollector(BuildingInstance building)
	{
		if (goldCollectors.Contains(building))
		{
			Debug.LogWarning(string.Format("Gold collector '{0}' has already been added to list. Bailing.", building.id));
			return;
		}
		if (building.status != BuildingInstance.Status.Operating)
		{
			Debug.LogWarning(string.Format("Gold collector '{0}' isn't in operating mode. Bailing.", building.id));
			return;
		}
		if (building.IsRepairing)
		{
			Debug.LogWarning(string.Format("Gold collector '{0}' is repairing. Bailing.", building.id));
			return;
		}
		if (!building.DoesProduction(ResourceCurrency.GOLD))
		{
			Debug.LogWarning(string.Format("Building '{0}' doesn't have gold production, not a valid collector. Bailing.", building.id));
			return;
		}
		if (!building.HasStorage(ResourceCurrency.GOLD))
		{
			Debug.LogWarning(string.Format("Building '{0}' doesn't have gold storage, not a valid collector. Bailing.", building.id));
			return;
		}
		goldCollectors.Add(building);
		collectors.Add(new Collector(building, ResourceCurrency.GOLD));
	}

	/// <summary>
	/// Same checks as the gold version for ironite, except that there is no repair check here.
	/// </summary>
	public void AddIroniteCollector(BuildingInstance building)
	{
		if (ironiteCollectors.Contains(building))
		{
			Debug.LogWarning(string.Format("Ironite collector '{0}' has already been added to list. Bailing.", building.id));
			return;
		}
		if (building.status != BuildingInstance.Status.Operating)
		{
			Debug.LogWarning(string.Format("Ironite collector '{0}' isn't in operating mode. Bailing.", building.id));
			return;
		}
		if (!building.DoesProduction(ResourceCurrency.IRONITE))
		{
			Debug.LogWarning(string.Format("Building '{0}' doesn't have ironite production, not a valid collector. Bailing.", building.id));
			return;
		}
		if (!building.HasStorage(ResourceCurrency.IRONITE))
		{
			Debug.LogWarning(string.Format("Building '{0}' doesn't have ironite storage, not a valid collector. Bailing.", building.id));
			return;
		}
		ironiteCollectors.Add(building);
		collectors.Add(new Collector(building, ResourceCurrency.IRONITE));
	}

    private void RemovePopupFromBuilding(BuildingInstance building)
    {
        Singleton<BuildingPopupManager>.Instance.RemovePopup(building.buildingTile);
    }

    /// <summary>
    /// With no realm, gold and ironite report 0 capacity. Crystals report int.MaxValue so the
    /// storage-capacity check in TrySpendResources can never reject them; any other currency
    /// reports 0.
    /// </summary>
    public int GetStorageCapacity(ResourceCurrency resource)
    {
        switch (resource)
        {
            case ResourceCurrency.GOLD: return RealmData == null ? 0 : RealmData.GetStorageCapacity(resource);
            case ResourceCurrency.IRONITE: return RealmData == null ? 0 : RealmData.GetStorageCapacity(resource);
            case ResourceCurrency.CRYSTAL: return int.MaxValue;
            default: return 0;
        }
    }

    /// <summary>
    /// The ironite list is checked first, so a building found there is removed only from it. A
    /// building in neither list logs a warning and returns before any Collector or popup is
    /// touched.
    /// </summary>
    public void RemoveCollector(BuildingInstance building)
    {
        if (ironiteCollectors.Contains(building))
        {
            ironiteCollectors.Remove(building);
        }
        else if (goldCollectors.Contains(building))
        {
            goldCollectors.Remove(building);
        }
        else
        {
            Debug.LogWarning(string.Format("Building {0} (id: {1}) isn't a collector", building.template.name, building.id));
            return;
        }
        // Removes only the first Collector wrapping this building; the cached count is safe
        // because the loop breaks right after RemoveAt.
        for (int i = 0, n = collectors.Count; i < n; ++i)
        {
            if (collectors[i].collector == building)
            {
                collectors.RemoveAt(i);
                break;
            }
        }
        // Clears the popup on the building's tile once it stops collecting.
        RemovePopupFromBuilding(building);
    }

	public void RemoveAllCollectors()
	{
		// Stopping first unsubscribes from data updates and clears the running flag before the
		// lists are emptied.
		if (AreCollectorsRunning)
		{
			StopAllCollectors();
		}
		goldCollectors.Clear();
		ironiteCollectors.Clear();
        collectors.Clear();
	}

    /// <summary>
    /// Any currency other than gold, ironite and crystal, such as CASH, reports 0 available.
    /// </summary>
    public int GetAvailableResource(ResourceCurrency resource)
    {
        int availableQuantity = 0;
        if (resource == ResourceCurrency.GOLD)
        {
            availableQuantity = AvailableGold;
        }
        else if (resource == ResourceCurrency.IRONITE)
        {
            availableQuantity = AvailableIronite;
        }
        else if (resource == ResourceCurrency.CRYSTAL)
        {
            availableQuantity = AvailableCrystal;
        }
        return availableQuantity;
    }

	/// <summary>
	/// Coroutine whose yielded bool is the outcome; callers start it through
	/// StartCoroutine&lt;bool&gt; and read Value once it finishes. When the balance is short, the
	/// player is first asked, via a dialog, whether to visit the currency shop.
	/// </summary>
	public IEnumerator TrySpendCrystals(int amount, CurrencySpend reason, VirtualGoodTemplate item = null)
	{
        if (GetAvailableResource(ResourceCurrency.CRYSTAL) < amount)
        {
            Coroutine<PopUpDialogBox.Button> dialogResult;
            // If the currency shop is already open the dialog offers only OK; otherwise it asks
            // yes or no about opening the shop.
            if (hudManager.GetPanelState(RealmViewHUDManager.Panels.Shop_Currency) == RealmViewHUDManager.PanelState.Visible)
            {
                dialogResult = Singleton<BaseBuildingManager>.Instance.StartCoroutine<PopUpDialogBox.Button>(Singleton<DialogManager>.Instance.WaitForDialog("popup.construction.needMoreCrystal", "popup.construction.needMoreCrystal", "popup.ok"));
            }
            else
            {
                dialogResult = Singleton<BaseBuildingManager>.Instance.StartCoroutine<PopUpDialogBox.Button>(Singleton<DialogManager>.Instance.WaitForDialog("popup.construction.needMoreCrystal", "popup.construction.openShop", "popup.yes", "popup.no"));
            }
            yield return dialogResult.coroutine;
            if (dialogResult.Value == PopUpDialogBox.Button.Button1)
            {
                // Crystal purchase mode is switched on only while the shop panel is shown for this
                // spend and switched off again when the panel returns.
                hudManager.StoreController.CrystalPurchaseModeEnabled = true;
                Coroutine<bool> storeResult = Singleton<BaseBuildingManager>.Instance.StartCoroutine<bool>(hudManager.ShowPanelWaitForResult(RealmViewHUDManager.Panels.Shop_Currency));
                yield return storeResult.coroutine;
                hudManager.StoreController.CrystalPurchaseModeEnabled = false;
                if (!storeResult.Value)
                {
                    yield return false;
                }
            }
            else
            {
                Debug.LogError("Purchase rejected :(");
                yield return false;
            }
        }
        // The spend reason is stamped with the crystal currency before either branch records it.
        reason.currency = ResourceCurrency.CRYSTAL;
        // While the FUX flow exists and is not complete, the balance is lowered locally by amount
        // and no server request is sent.
        if (Singleton<FUXManager>.Exists() && !Singleton<FUXManager>.Instance.IsComplete)
        {
            PlayerDataManager.Instance.GetAccount().UpdateCrystalBalance(GetAvailableResource(ResourceCurrency.CRYSTAL) - amount, reason);
            yield return true;
        }
        else
        {
            // Magic number - if this is a big purchase, block UI so player can't mess it up.
            bool blockCrystalSpend = (amount > 40);
            System.DateTime popupStartTime = System.DateTime.UtcNow;
            if (blockCrystalSpend)
            {
                string title = LanguageManager.TryAndGetLocString("errdialog.spendingCrystal.title", "Please wait");
                string msg = LanguageManager.TryAndGetLocString("errdialog.spendingCrystal.msg", "Spending crystals...");
                Singleton<ErrorSystemManager>.Instance.ShowInProgressDialog(title, msg);
            }
            // Stays false unless the server response arrives and reports success.
            bool result = false;
            using (UpdateCurrencyRequest request = new UpdateCurrencyRequest(ResourceCurrency.CRYSTAL,
                                                                             amount, CurrencyTransactionType.SPEND,
                                                                             reason, item))
            {
                request.SendToServer();
                // Polls once per frame until the request finishes; the using block disposes of it
                // afterwards.
                while (!request.IsComplete)
                {
                    yield return null;
                }
                var success = (request.response != null && request.response.success);
                if (success)
                {
                    // Keeps a running total in the account stats: the server's totalSpent is added
                    // to any existing crystal.spent value, or starts it.
                    if (PlayerDataManager.Instance.GetAccount().stats.ContainsKey("crystal.spent"))
                    {
                        PlayerDataManager.Instance.GetAccount().stats["crystal.spent"] =
                            PlayerDataManager.Instance.GetAccount().stats.GetInt("crystal.spent") + (int)request.response.totalSpent;
                    }
                    else
                    {
                        PlayerDataManager.Instance.GetAccount().stats["crystal.spent"] = (int)request.response.totalSpent;
                    }
                    // The balance is taken from the server's response rather than computed
                    // locally.
                    PlayerDataManager.Instance.GetAccount().UpdateCrystalBalance(request.response.balance, reason);
                    // A pending fulfillment is queued only when an item was bought and the server
                    // sent one.
                    if (item != null && request.response.pendingFulfillment != null)
                    {
                        PlayerDataManager.Instance.GetAccount().AddPendingFulfillment(request.response.pendingFulfillment);
                    }
                    result = true;
                }
                else
                {
                    Debug.LogError(string.Format("Failed to spend crystals: errCode={0}", request.GetErrorMessage()));
                }
            }

            if (blockCrystalSpend)
            {
                // Bit of a delay that's hopefully imperceptible, but slow enough to stop thumb/finger mashing
                var popupDiff = System.DateTime.UtcNow - popupStartTime;
                // Keeps the blocking dialog up for at least purchasePopupMinTime. For example,
                // with a minimum of 1.0 s and a request that took 0.3 s, it waits a further 0.7 s
                // before hiding the dialog.
                if (popupDiff.TotalSeconds < Singleton<Tweakables>.Instance.Server.purchasePopupMinTime)
                {
                    float secondsDiff = Singleton<Tweakables>.Instance.Server.purchasePopupMinTime - (float)popupDiff.TotalSeconds;
                    yield return new WaitForSeconds(secondsDiff);
                }
                Singleton<ErrorSystemManager>.Instance.HideInProgressDialog();
            }
            yield return result;
        }
    }

    /// <summary>
    /// Linear scan; true as soon as any entry is priced in crystals.
    /// </summary>
    bool containsCrystals(IList<ResourceCost> resources)
    {
        for (int i = 0; i < resources.Count; ++i)
        {
            if (resources[i].resource == ResourceCurrency.CRYSTAL)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Coroutine that spends a list of costs and yields true or false as its result. Crystal costs
    /// go straight to TrySpendCrystals, costs already in stock are charged at once, and otherwise
    /// the player is offered the shortfall for crystals. The storage-capacity popup and a cancelled
    /// purchase dialog end the coroutine without yielding a bool.
    /// </summary>
    public IEnumerator TrySpendResources(IList<ResourceCost> resources, CurrencySpend reason, bool ignoreMaxResourceCheck = false)
    {
        if (containsCrystals(resources))
        {
            // Crystals must be the only cost in the list; a mix is logged with every cost and
            // yields false.
            if (resources.Count > 1)
            {
                string msg = string.Empty;
                for (int r = 0; r < resources.Count; ++r)
                {
                    msg += resources[r].ToString() + " ";
                }
                Debug.LogError("Request to spend multiple currencies along with Crystals.  This is forbidden: " + msg);
                yield return false;
                yield break;
            }
            // The single crystal cost is spent with no item attached, and its result is passed
            // straight through.
            Coroutine<bool> buyCrystal = Singleton<BaseBuildingManager>.Instance.StartCoroutine<bool>(TrySpendCrystals(resources[0].cost, reason, null));
            yield return buyCrystal.coroutine;
            if (!buyCrystal.Value)
            {
                yield return false;
            }
            else
            {
                yield return true;
            }
            yield break;
        }

        // If we have the resources, just spend them
        if (HasResourcesAvailable(resources))
        {
            // Yields the bool from the list removal, which puts back earlier items if a later one
            // cannot be charged.
            yield return RemoveFromStorage(resources, reason);
            yield break;
        }

        // Before trying to sell anything, make sure we can actually store the stuff
        // Sometimes we want to spend resources before the delivery retrieval (vs launch) has finished.
        if (!ignoreMaxResourceCheck)
        {
            // A cost larger than total capacity could never be paid even after buying the
            // shortfall, so this tells the player which storage building to get and ends the
            // coroutine.
            for (int i = 0, n = resources.Count; i < n; ++i)
            {
                ResourceCost rnG = resources[i];
                if (rnG.cost > GetStorageCapacity(rnG.resource))
                {
                    string storageTitle = Localization.Get("popup.resources.notEnoughStorage");
                    string resourceIconName = null;
                    switch (rnG.resource)
                    {
                        case ResourceCurrency.GOLD:
                            resourceIconName = "gold";
                            break;
                        case ResourceCurrency.IRONITE:
                            resourceIconName = "ironite";
                            break;
                        default:
                            Debug.LogError("No tag for resource: " + rnG.resource);
                            break;
                    }
                    // The icon name chosen above doubles as the tag used to look up the faction's
                    // storage building for the message.
                    BuildingTemplate storageData = ResourceManager.Instance.TemplateDatabase.LookupBuilding(PlayerDataManager.Instance.GetActiveRealm().faction, "storage", resourceIconName);
                    string resourceName = LanguageManager.TryAndGetResourceString(rnG.resource, rnG.resource.ToString());
                    string msg = string.Format(Localization.Get("popup.resources.getMoreStorage"), storageData.name, resourceName.ToLowerInvariant());
                    string confirm = Localization.Get("popup.ok");
                    Coroutine<PopUpDialogBox.Button> ok = Singleton<BaseBuildingManager>.Instance.StartCoroutine<PopUpDialogBox.Button>(Singleton<DialogManager>.Instance.WaitForDialog(storageTitle, msg, confirm));
                    yield return ok.coroutine;
                    yield break;
                }
            }
        }
        // Seeded with the three currencies so ContainsKey below drops any other currency such as
        // CASH. Crystal costs have already returned earlier, so the crystal entry stays 0 here.
        Dictionary<ResourceCurrency, int> missingResources = new Dictionary<ResourceCurrency, int>(GameData.ResourceCurrencyComparer.Comparer) { 
            { ResourceCurrency.GOLD, 0 }, 
            { ResourceCurrency.IRONITE, 0 }, 
            { ResourceCurrency.CRYSTAL, 0 } 
        };
        for (int i = 0, count = resources.Count; i < count; ++i)
        {
            ResourceCost rnG = resources[i];
            if (!HasResourcesAvailable(rnG) && missingResources.ContainsKey(rnG.resource))
            {
                // The shortfall is measured against the whole available amount. For example, a
                // gold cost of 500 with 300 in storage adds 200. Two entries for the same currency
                // each add their own shortfall.
                missingResources[rnG.resource] += rnG.cost - GetAvailableResource(rnG.resource);
            }
        }

        // Despite its name this is a bit mask, not a count: bit 1 for gold, 2 for ironite, 4 for
        // crystal.
        int howManyTypesMissing = 0;
        int totalCost = 0;
        foreach (KeyValuePair<ResourceCurrency, int> pair in missingResources)
        {
            switch (pair.Key)
            {
                case ResourceCurrency.GOLD:
                    // Tweakables converts the missing quantity into its crystal price; a currency
                    // with nothing missing still goes through the conversion with 0.
                    totalCost += Singleton<Tweakables>.Instance.GetCrystalsForResource(pair.Value);
                    howManyTypesMissing |= (pair.Value > 0 ? 1 : 0);
                    break;
                case ResourceCurrency.IRONITE:
                    totalCost += Singleton<Tweakables>.Instance.GetCrystalsForResource(pair.Value);
                    howManyTypesMissing |= (pair.Value > 0 ? 1 : 0) << 1;
                    break;
                case ResourceCurrency.CRYSTAL:
                    totalCost += pair.Value;
                    howManyTypesMissing |= (pair.Value > 0 ? 1 : 0) << 2;
                    break;
            }
        }

        string title = "popup.resources.notEnoughResources";
        string message = "popup.resources.buyMissingResources";
        CurrencySpend buyCrystalsCurrencySpend = CurrencySpend.Undefined;
        // A value of exactly 1 means only gold is missing and exactly 2 means only ironite. Any
        // mix, such as 3 for both, uses the generic keys above, and the spend reason then stays
        // Undefined.
        switch (howManyTypesMissing)
        {
            case 1:
                title = Localization.Get("popup.resources.notEnoughGold");
                message = string.Format(Localization.Get("popup.resources.buyMissingGold"), missingResources[ResourceCurrency.GOLD], LanguageManager.TryAndGetResourceString(ResourceCurrency.GOLD));
                buyCrystalsCurrencySpend = new CurrencySpend(CurrencySpend.Reason.Gold, 
                                                             "missResource", missingResources[ResourceCurrency.GOLD], 
                                                             "coreReason", reason == null ? "none" : reason.reason.ToString());
                break;
            case 2:
                title = Localization.Get("popup.resources.notEnoughIronite");
                message = string.Format(Localization.Get("popup.resources.buyMissingIronite"), missingResources[ResourceCurrency.IRONITE], LanguageManager.TryAndGetResourceString(ResourceCurrency.IRONITE));
                buyCrystalsCurrencySpend = new CurrencySpend(CurrencySpend.Reason.Ironite, 
                                                             "missResource", missingResources[ResourceCurrency.IRONITE], 
                                                             "coreReason", reason == null ? "none" : reason.reason.ToString());
                break;
            default:
                title = Localization.Get(title);
                message = Localization.Get(message);
                break;
        }

        // Shows the shortfall priced in crystals at totalCost.
        Coroutine<PopUpDialogBox.Button> resourcesPopup =
            Singleton<BaseBuildingManager>.Instance.StartCoroutine<PopUpDialogBox.Button>(Singleton<DialogManager>.Instance.WaitForDialog(title, message, totalCost, ResourceCurrency.CRYSTAL));
        yield return resourcesPopup.coroutine;

        if (resourcesPopup.Value == PopUpDialogBox.Button.Cancel)
        {
            yield break;
        }

        // Buys the whole shortfall in one crystal spend, recorded under the gold or ironite reason
        // built above.
        Coroutine<bool> bought = Singleton<BaseBuildingManager>.Instance.StartCoroutine<bool>(TrySpendCrystals(totalCost, buyCrystalsCurrencySpend));
        yield return bought.coroutine;

        // If we've bought the stuff, go ahead and remove it
        if (bought.Value)
        {
            // Only the part held in storage is charged, since crystals covered the rest. For
            // example, a cost of 500 with 200 missing removes 300, which empties the 300 that was
            // stored. Results of these removals are not checked.
            for (int i = 0, count = resources.Count; i < count; ++i)
            {
                ResourceCost rnG = resources[i];
                ResourceCurrency currency = rnG.resource;
                int howMuchMissing = missingResources[currency];
                int chargeToStorage = rnG.cost - howMuchMissing;
                RemoveFromStorage(currency, chargeToStorage, buyCrystalsCurrencySpend);
            }
            yield return true;
            yield break;
        }

        yield return false;
    }

    /// <summary>
    /// Wraps the single cost in a one-item list so both overloads share the same check.
    /// </summary>
    public bool HasResourcesAvailable(ResourceCost resources)
    {
        List<ResourceCost> construCost = new List<ResourceCost>(1);
        construCost.Add(resources);
        return HasResourcesAvailable(construCost);
    }

	/// <summary>
	/// CASH entries are skipped and never make the check fail. An empty list yields true, and the
	/// loop stops at the first cost that exceeds what is available.
	/// </summary>
	public bool HasResourcesAvailable(IList<ResourceCost> resources)
	{
		bool hasEnough = true;
		for (int i = 0, count = resources.Count; i < count; ++i)
		{
			ResourceCost resource = resources[i];
			if (resource.resource != ResourceCurrency.CASH && GetAvailableResource(resource.resource) < resource.cost)
			{
				hasEnough = false;
				break;
			}
		}
		return hasEnough;
	}

    /// <summary>
    /// Read from realm storage; 0 while no realm is set. AvailableIronite works the same way.
    /// </summary>
    public int AvailableGold
    {
        get
        {
            int resourceAmount = 0;
            if (RealmData != null)
            {
                resourceAmount = RealmData.GetStoredQuantity(ResourceCurrency.GOLD);
            }
            return resourceAmount;
        }
    }

    public int AvailableIronite
    {
        get
        {
            int resourceAmount = 0;
            if (RealmData != null)
            {
                resourceAmount = RealmData.GetStoredQuantity(ResourceCurrency.IRONITE);
            }
            return resourceAmount;
        }
    }

    /// <summary>
    /// Crystals come from the player account rather than the realm, so this does not depend on
    /// RealmData.
    /// </summary>
    public int AvailableCrystal
    {
        get
        {
            return PlayerDataManager.Instance.GetAccount().GetCrystalBalance();
        }
    }

    /// <summary>
    /// Free space for the currency in realm storage; 0 while no realm is set.
    /// </summary>
    public int GetAvailableStorage(ResourceCurrency resource)
    {
		int availableStorage = 0;
		if (RealmData != null)
		{
			availableStorage = RealmData.GetAvailableStorage(resource);
		}
		return availableStorage;
    }

    /// <summary>
    /// An amount of exactly the free space counts as storable.
    /// </summary>
    public bool CanStoreAmount(ResourceCurrency resource, int amount)
    {
        int availableStorage = GetAvailableStorage(resource);
        return availableStorage >= amount;
    }

    /// <summary>
    /// A building that produces gold is emptied as gold; any other building is treated as ironite.
    /// It moves as much as free storage allows. For example, 800 stored with 500 free moves 500 and
    /// leaves 300 in the building. The amount actually added to the realm is returned, and 0 means
    /// nothing moved.
    /// </summary>
    public int MoveResourcesFromBuildingToStorage(BuildingInstance mine)
    {
        ResourceCurrency resource;
        if (mine.DoesProduction(ResourceCurrency.GOLD))
        {
            resource = ResourceCurrency.GOLD;
        }
        else
        {
            resource = ResourceCurrency.IRONITE;
        }
        int storedAmount = mine.GetStoredAmount(resource);
        if (storedAmount == 0)
        {
            return 0;
        }
        int availableResourceCapacity = GetAvailableStorage(resource);
        if (availableResourceCapacity <= 0)
        {
            return 0;
        }
        int amountToMove = Mathf.Min(storedAmount, availableResourceCapacity);
        // The building is emptied first; if that fails, nothing is added to the realm.
        bool successfulRemove = mine.RemoveFromStore(resource, amountToMove);
        if (!successfulRemove)
        {
            Debug.LogError(string.Format("Failed to remove {0} of {1} from mine {2} (id: {3}) ", amountToMove, resource, mine.template.name, mine.id));
            return 0;
        }
        CurrencySpend reason = new CurrencySpend(CurrencySpend.Reason.CollectedFromMine, "resourceAmt", amountToMove);
        // Any amount the realm reports it could not store is logged and subtracted from the
        // returned count.
        int remaining = RealmData.AddResource(resource, amountToMove, reason);
        if (remaining > 0)
        {
            Debug.LogError(string.Format("Unable to store {0} of {1}. Insufficient capacity, {2} remaining. This should be impossible.", amountToMove, resource, remaining));
        }
        // Unlike the spend path, collecting always marks the active realm dirty.
        PlayerDataManager.Instance.GetActiveRealm().MarkDirty(this);
        return (amountToMove - remaining);
    }

    /// <summary>
    /// Spends without marking the realm dirty.
    /// </summary>
    public bool RemoveFromStorage(ResourceCurrency resource, int amount, CurrencySpend reason)
    {
        return RemoveFromStorage(resource, amount, false, reason);
    }

    /// <summary>
    /// Throws for crystals, which must go through TrySpendCrystals. Spends only when the realm
    /// confirms the full amount can be spent, so a failed call changes nothing. The realm is marked
    /// dirty only when notifyServer is set.
    /// </summary>
    public bool RemoveFromStorage(ResourceCurrency resource, int amount, bool notifyServer, 
                                  CurrencySpend reason)
    {
        if (resource == ResourceCurrency.CRYSTAL)
		{
			throw new System.Exception("This method should not be used to remove Crystals...use TrySpendCrystals instead");
		}
        var available = RealmData.CanSpendResource(resource, amount);
        if (available)
        {
            RealmData.SpendResource(resource, amount, reason);
            if (notifyServer)
            {
                PlayerDataManager.Instance.GetActiveRealm().MarkDirty(this);
            }
            return true;
        }
        return false;
    }

    public bool RemoveFromStorage(ResourceCost resources, CurrencySpend reason)
    {
        return RemoveFromStorage(resources.resource, resources.cost, reason);
    }

    /// <summary>
    /// Spends the whole list without marking the realm dirty.
    /// </summary>
    public bool RemoveFromStorage(IList<ResourceCost> resources, CurrencySpend reason)
    {
        return RemoveFromStorage(resources, false, reason);
    }

    /// <summary>
    /// All-or-nothing: each cost is charged in turn without notifying, and if one fails every
    /// earlier cost is popped and added back in reverse order, then false is returned.
    /// </summary>
    public bool RemoveFromStorage(IList<ResourceCost> resources, bool notifyServer, CurrencySpend reason)
    {
        successfulRemovals.Clear();
        for (int i = 0, count = resources.Count; i < count; ++i)
        {
            ResourceCost resourceCost = resources[i];
            bool removeSuccessful = RemoveFromStorage(resourceCost.resource, resourceCost.cost, reason);
            if (!removeSuccessful)
            {
                while (successfulRemovals.Count > 0)
                {
                    ResourceCost rnG = successfulRemovals.Pop();
                    // Refunds use errorIfCantStoreAll false, so a refund is cut down to whatever
                    // space is free rather than refused.
                    AddToStorage(rnG.resource, rnG.cost, false);
                }
                return false;
            }
            successfulRemovals.Push(resourceCost);
        }
        // On success the realm is marked dirty once for the whole list instead of once per item.
        if (notifyServer)
        {
            PlayerDataManager.Instance.GetActiveRealm().MarkDirty(this);
        }
        return true;
    }

    /// <summary>
    /// With errorIfCantStoreAll set, it stops at the first cost that does not fit and returns
    /// false, and costs added before it stay added. Without it, every cost is added up to the free
    /// space and true is returned.
    /// </summary>
    public bool AddToStorage(IList<ResourceCost> resources, bool errorIfCantStoreAll = true)
    {
        for (int i = 0, count = resources.Count; i < count; ++i)
        {
            ResourceCost resourceCost = resources[i];
            bool addSuccessful = AddToStorage(resourceCost.resource, resourceCost.cost, errorIfCantStoreAll);
            if (errorIfCantStoreAll && !addSuccessful)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// If the full amount does not fit, it either returns false with nothing added, or adds only
    /// the free space. For example, 250 offered with 100 free adds 100 when errorIfCantStoreAll is
    /// false. It returns true only when the realm reports nothing left over, and it marks the realm
    /// dirty on every add.
    /// </summary>
    public bool AddToStorage(ResourceCurrency resource, int amount, bool errorIfCantStoreAll = true)
    {
        int toAdd;
        if (CanStoreAmount(resource, amount))
        {
            toAdd = amount;
        }
        else
        {
            if (errorIfCantStoreAll)
            {
                return false;
            }
            toAdd = GetAvailableStorage(resource);
        }
        // This check comes after the capacity check, so a crystal amount that does not fit with
        // errorIfCantStoreAll set returns false instead of throwing.
        if (resource == ResourceCurrency.CRYSTAL)
		{
			throw new System.Exception("This method should not be used to add Crystals");
		}
        int remaining = RealmData.AddResource(resource, toAdd, null);
        PlayerDataManager.Instance.GetActiveRealm().MarkDirty(this);
        return remaining == 0;
    }

    /// <summary>
    /// Subscribes to data updates so production buffs can refresh while collectors run; Update
    /// starts collecting once the flag is set.
    /// </summary>
    public void StartAllCollectors()
    {
        Dispatcher.Subscribe<BattlegroundsDataUpdateEventArgs>(BattlegroundsDataUpdated);
        collectorsRunning = true;
    }

    /// <summary>
    /// Must be paired with StartAllCollectors so the subscription is removed; after this, Update
    /// does nothing.
    /// </summary>
    public void StopAllCollectors()
    {
        Dispatcher.Unsubscribe<BattlegroundsDataUpdateEventArgs>(BattlegroundsDataUpdated);
        collectorsRunning = false;
    }

    void BattlegroundsDataUpdated(object sender, BattlegroundsDataUpdateEventArgs args)
    {
        // Buffs are refreshed only for updates of type All; other update types are ignored.
        if (args.type == BattlegroundsDataUpdateEventArgs.UpdateType.All)
        {
            for (int i = 0, n = collectors.Count; i < n; ++i)
            {
                collectors[i].UpdateProductionBuff();
            }
        }
    }

    /// <summary>
    /// Drives every Collector once per call while collectors are running. The count is read again
    /// on each pass rather than cached.
    /// </summary>
    public void Update()
    {
        if (collectorsRunning)
        {
            for (int i = 0; i < collectors.Count; ++i)
            {
                collectors[i].Collect();
            }
        }
    }
}
