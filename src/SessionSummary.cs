/*
 * Collects counters for one play session and flattens them into a string-keyed attribute
 * dictionary through ToAttributes. The constructor seeds every currency and faction with zero,
 * which the log methods rely on, since they add to existing entries. ToAttributes writes most
 * counters as they are, turns some into yes or no text or DataBucketHelper range labels, and
 * leaves out zero currency and reputation totals. It also reads live data at call time: the
 * current stronghold level of each played realm, and the stored resources of
 * BaseBuildingManager.Instance when it exists.
 */
using System;
using System.Collections.Generic;
using GarleVel.Realm;
using GarleVel.Utils;

public class SessionSummary
{
    /// <summary>
    /// Reported only when above zero.
    /// </summary>
    public int sessionCount = 0;
    public int xpChange;
    public bool locationServicesEnabled;
    public bool pnsEnabled;

    public int levelsGained = 0;
    public int questsCompleted = 0;
    public int pvpBattlesCompleted = 0;
    public int fbFriendCount = 0;
    public int bgBattlesCompleted = 0;
    public int gcFriendCount = 0;
    public int storeOpenCount = 0;

    public bool shieldPurchased = false;
    public int shieldLevel = 0;

    public bool newRealmCreated = false;
    public string lastBuildingConstructed = null;
    public string lastBuildingUpgraded = null;
    public int numAchievementsEarned = 0;

    public int realmCount = 0;
    public int realmSwitchCount = 0;
    public int inAppPurchaseCount = 0;
    public int strongholdLevel = 0;

    public int totalReplaysViewed = 0;
    public int offenseReplaysViewed = 0;
    public int defenseReplaysViewed = 0;
    
    public Dictionary<string, int> buildingLevels = new Dictionary<string, int>();

    /// <summary>
    /// Keyed by currency through the shared comparer; all three start with every currency at 0.
    /// </summary>
    public IDictionary<GameData.ResourceCurrency, int> resourcesSpent = new Dictionary<GameData.ResourceCurrency, int>(GameData.ResourceCurrencyComparer.Comparer);
    public IDictionary<GameData.ResourceCurrency, int> resourcesEarned = new Dictionary<GameData.ResourceCurrency, int>(GameData.ResourceCurrencyComparer.Comparer);
    public IDictionary<GameData.ResourceCurrency, int> resourcesCollected = new Dictionary<GameData.ResourceCurrency, int>(GameData.ResourceCurrencyComparer.Comparer);
    public IDictionary<GameData.Faction, int> reputation = new Dictionary<GameData.Faction, int>(GameData.FactionComparer.Comparer);
    
    public IList<Realm> realmsPlayed = new ELNERO_List<Realm>();

    public SessionSummary()
    {
        // Seeding every enum value means += in logCurrencyChange and logCurrencyCollected finds an
        // existing key for any defined currency.
        foreach (GameData.ResourceCurrency currency in Enum.GetValues(typeof(GameData.ResourceCurrency)))
        {
            this.resourcesSpent[currency] = 0;
            this.resourcesEarned[currency] = 0;
            this.resourcesCollected[currency] = 0;
        }

        foreach (GameData.Faction faction in Enum.GetValues(typeof(GameData.Faction)))
        {
            this.reputation[faction] = 0;
        }
    }

    public Dictionary<string, object> ToAttributes()
    {
        Dictionary<string, object> ret = new Dictionary<string, object>();

        if (this.sessionCount > 0)
        {
            ret["sessionCount"] = this.sessionCount;
        }

        // XP is reported only as a range label. pnsEnabled stays a bool, while the other flags
        // below become "yes" or "no".
        ret["xp"] = DataBucketHelper.BucketXP(this.xpChange);
        ret["pnsEnabled"] = this.pnsEnabled;
        ret["locationEnabled"] = this.locationServicesEnabled == true ? "yes" : "no";
        ret["levelsGained"] = this.levelsGained;
        ret["questsCompleted"] = this.questsCompleted;
        ret["pvpBattlesCompleted"] = this.pvpBattlesCompleted;
        ret["bgBattlesCompleted"] = this.bgBattlesCompleted;
        ret["facebookFriendCount"] = DataBucketHelper.BucketFriendCount(this.fbFriendCount);
        ret["gameCenterFriendCount"] = DataBucketHelper.BucketFriendCount(this.gcFriendCount);
        ret["storeOpen"] = this.storeOpenCount;
        ret["iapCount"] = this.inAppPurchaseCount;
        ret["shieldPurchased"] = this.shieldPurchased == true ? "yes" : "no";
        ret["shieldLevelPurchase"] = this.shieldLevel;
        ret["newRealmCreated"] = this.newRealmCreated == true ? "yes" : "no";
        ret["achievements"] = this.numAchievementsEarned;
        ret["numRealms"] = this.realmCount;
        ret["realmSwitchCount"] = this.realmSwitchCount;
        ret["strongholdLvl"] = this.strongholdLevel;
        ret["totalReplaysViewed"] = this.totalReplaysViewed;
        ret["defenseReplaysViewed"] = this.defenseReplaysViewed;
        ret["offenseReplaysViewed"] = this.offenseReplaysViewed;

        // Numbered from 1 in list order, so the first realm gives strongholdLevel1. Levels are
        // read now, not recorded when the realm was played.
        for (int i = 0; i < this.realmsPlayed.Count; i++)
        {
            ret["strongholdLevel" + (i + 1)] = this.realmsPlayed[i].BuildingManager.GetStrongholdLevel();
        }
        
        if (string.IsNullOrEmpty(this.lastBuildingConstructed) == false)
        {
            ret["lastBldgConst"] = this.lastBuildingConstructed;
        }

        if (string.IsNullOrEmpty(this.lastBuildingUpgraded) == false)
        {
            ret["lastBldgUpgrd"] = this.lastBuildingUpgraded;
        }

        // Only positive totals are written, each twice: a range label under the lowercased
        // currency name plus a suffix, and the raw number under the same key with Raw added. For
        // example, 1200 GOLD spent gives goldSpent "1k to 5k" and goldSpentRaw 1200.
        foreach (GameData.ResourceCurrency currency in this.resourcesSpent.Keys)
        {
            int val = 0;
            if (this.resourcesSpent.TryGetValue(currency, out val) == true && val > 0)
            {
                string buysKey = currency.ToString().ToLower() + "Spent";
                ret[buysKey] = DataBucketHelper.BucketCurrency(currency, val);
                ret[buysKey + "Raw"] = val;
            }
        }

        foreach (GameData.ResourceCurrency currency in this.resourcesEarned.Keys)
        {
            int val = 0;
            if (this.resourcesEarned.TryGetValue(currency, out val) == true && val > 0)
            {
                string earnsKey = currency.ToString().ToLower() + "Earned";
                ret[earnsKey] = DataBucketHelper.BucketCurrency(currency, val);
                ret[earnsKey + "Raw"] = val;
            }
        }

        foreach (GameData.ResourceCurrency currency in this.resourcesCollected.Keys)
        {
            int val = 0;
            if (this.resourcesCollected.TryGetValue(currency, out val) == true && val > 0)
            {
                string collectsKey = currency.ToString().ToLower() + "Collected";
                ret[collectsKey] = DataBucketHelper.BucketCurrency(currency, val);
                ret[collectsKey + "Raw"] = val;
            }
        }

        // Storage figures are included only when the base building manager and its resource
        // controller exist.
        if (BaseBuildingManager.Instance != null && BaseBuildingManager.Instance.resources != null)
        {
            ResourceController resources = BaseBuildingManager.Instance.resources;
            ret["ironiteStored"] = resources.AvailableIronite;
            ret["ironiteCapacity"] = resources.GetStorageCapacity(GameData.ResourceCurrency.IRONITE);
            ret["goldStored"] = resources.AvailableGold;
            ret["goldCapacity"] = resources.GetStorageCapacity(GameData.ResourceCurrency.GOLD);
        }

        // Reputation is written raw, and only when positive, under the lowercased faction name
        // plus Rep.
        foreach (GameData.Faction faction in this.reputation.Keys)
        {
            int val = 0;
            if (this.reputation.TryGetValue(faction, out val) == true && val > 0)
            {
                string j = faction.ToString().ToLower() + "Rep";
                ret[j] = val;
            }
        }

        return ret;
    }

    /// <summary>
    /// The flag picks the spent or earned total. The amount is added as given with no sign check,
    /// so a negative amount lowers the total.
    /// </summary>
    public void logCurrencyChange(GameData.ResourceCurrency currency, bool spend, int amount)
    {
        if (spend)
        {
            this.resourcesSpent[currency] += amount;
        }
        else
        {
            this.resourcesEarned[currency] += amount;
        }
    }

    /// <summary>
    /// Adds to the collected total, which is kept apart from the earned total.
    /// </summary>
    public void logCurrencyCollected(GameData.ResourceCurrency currency, int amount)
    {
        this.resourcesCollected[currency] += amount;
    }
}
