/*
 * Serves loading-screen tips from a key/value text asset and keeps only keys that start with
 * "tip.". A key may carry pipe-separated fields, name|levels|faction, where levels is a comma
 * list. GetGeneralTip first hands out the special first-player tip when there is no realm context.
 * Otherwise findTip rebuilds currentTips whenever the stronghold level or faction changes, picks
 * one tip at random and remembers it as lastTip. Ten built-in tips fill in when no loaded tip
 * matches, and the instance is created lazily and survives scene loads.
 */
using System;
using System.Collections.Generic;
using GameData;
using UnityEngine;

public class TipManager : ELNERO_MonoBehaviour
{
    private int currentStrongholdLevel = 0; // stronghold level the current tip list was built for
    private string lastTip;
    /// <summary>
    /// Holds every loaded "tip." entry under its raw key; Load clears it first, so each Load
    /// replaces the previous set.
    /// </summary>
    private Dictionary<string,string> unmappedTips_All = new Dictionary<string,string>();       //Map keys with levels to tips - mostly used for startup tips
    private ELNERO_List<string> currentTips = new ELNERO_List<string>();                       //This will just be the list of matching tips
    private GameData.Faction currentFaction = GameData.Faction.ALL;     //Current realm's faction is needed in order to filter general tips

    private static TipManager instance = null;
    /// <summary>
    /// Static, so it is shared by every instance; Init fills it only while it is empty, so the
    /// entries are never added twice.
    /// </summary>
    private static ELNERO_List<string> DEFAULT_TIPS = new ELNERO_List<string>();
    /// <summary>
    /// Key of the tip given to players with no realm context; MakeNewTipList skips it, so it never
    /// enters the random pool.
    /// </summary>
    private static string DEFAULT_FIRSTPLAYER_TIP_KEY = "tip.general.1|0|All";

    public static TipManager Instance
    {
        get
        {
            if (instance == null)
            {
                // Builds its own GameObject, keeps it across scene loads and fills the defaults
                // before handing out the instance.
                GameObject newObj = new GameObject("_TipManager");

                DontDestroyOnLoad(newObj);

                instance = newObj.AddComponent<TipManager>();

                instance.Init();
            }

            return instance;
        }
    }

    private void Init()
    {
        if (DEFAULT_TIPS.Count == 0)
        {
            DEFAULT_TIPS.Add("Build and upgrade your Bastions to bolster your realm's defenses.");
            DEFAULT_TIPS.Add("While your Summon Gate is disabled, your realm will be protected from attack.");
            DEFAULT_TIPS.Add("Your Summon Gate has to be active to attack another player's realm. This will leave your realm vulnerable.");
            DEFAULT_TIPS.Add("You can embark on quests through the single player experience without having to activate your Summon Gate.");
            DEFAULT_TIPS.Add("Upgrade your Stronghold building to unlock new buildings and upgrades.");
            DEFAULT_TIPS.Add("Defensive units will hide in Bastions ready to surprise enemies that attack your realm.");
            DEFAULT_TIPS.Add("Continue to experiment with the layout of your realm to maximize your defensive strategy.");
            DEFAULT_TIPS.Add("Summon Gates are portals that players use to instantly transport their units to other realms.");
            DEFAULT_TIPS.Add("You can begin playing as another faction or switch to an existing faction in the Manage Your Realm screen.");
            DEFAULT_TIPS.Add("At the end of a battle your healthy units are not expended. You can also heal your injured units.");
        }
    }

    public void Load(TextAsset asset)
    {
        //clear out tips first
        if (unmappedTips_All != null)
        {
            unmappedTips_All.Clear();
        }

        ByteReader reader = new ByteReader(asset);
        Dictionary<string,string> tipDict = reader.ReadDictionary();

        // Entries whose keys lack the "tip." prefix are dropped; the rest are copied unchanged.
        foreach (string key in tipDict.Keys)
        {
            if (!key.StartsWith("tip."))
            {
                continue;   //skip entry
            }

            unmappedTips_All.Add(key, tipDict[key]);
        }
    }

    private GameData.Faction extractFaction(string[] keyData)
    {
        if (keyData.Length < 3)
        {
            return GameData.Faction.ALL;
        }
        // Enum.Parse ignores case here, so "All" in a key matches Faction.ALL; an unknown name
        // throws ArgumentException.
        return (GameData.Faction)Enum.Parse(typeof(GameData.Faction), keyData[2], true);
    }

    private ELNERO_List<int> extractLevels(string[] keyData)
    {
        ELNERO_List<int> levels = new ELNERO_List<int>();
        if (keyData.Length < 2)
        {
            return levels;
        }

        // For "tip.a|3,5" the levels field is "3,5", which gives [3, 5]; a non-numeric or empty
        // entry makes Convert.ToInt32 throw FormatException.
        string levelsStr = keyData[1];
        string[] levelsSplit = levelsStr.Split(',');
        if (levelsSplit.Length == 0)
        {
            return levels;
        }

        for (int i = 0; i < levelsSplit.Length; i++)
        {
            levels.Add(Convert.ToInt32(levelsSplit[i]));
        }

        return levels;
    }

    private string findTip(int strongholdlevel = 0, GameData.Faction playerFaction = GameData.Faction.ALL)
    {
        //-----------------------------------------------------------------------------
        // If given new level or faction to base the tips off of, rebuild the tip list
        //-----------------------------------------------------------------------------
        System.Random random = new System.Random();

        ELNERO_List<string> tmp = currentTips;
        // Rebuilds only when the list is empty or the level or faction differs from the ones it
        // was built for; otherwise the cached list is reused, so an empty match set is rebuilt on
        // every call.
        if (currentTips.Count < 1 || currentStrongholdLevel != strongholdlevel || currentFaction != playerFaction)
        {
            //-----------------------------
            // Find new tips to populate with
            //-----------------------------
            MakeNewTipList(strongholdlevel, playerFaction);
            tmp = currentTips;
        }
        
        //------------------------
        // If default tips are used, use them
        //------------------------
        if (tmp == null || tmp.Count < 1)
        {
            // Falls back to the built-in tips when nothing matched, including before Load has run.
            tmp = DEFAULT_TIPS;
        }

        //------------------------
        // Randomly select tip and cache as last tip
        //------------------------
        string tip = string.Empty;
        // random.Next excludes its upper bound, so every index from 0 to Count-1 can be picked.
        if (tmp.Count > 1)
        {
            tip = tmp[random.Next(0, tmp.Count)];
        }
        else if (tmp.Count > 0)
        {
            tip = tmp[0];
        }

        // Cached so GetLastTip can return the same tip, as the loading screen does on its first
        // display.
        lastTip = tip;

        //------------------------
        // Return tip for caller to do whatever
        //------------------------
        return tip;
    }

    private void MakeNewTipList(int strongholdlevel = 0, GameData.Faction playerFaction = GameData.Faction.ALL)
    {
        currentStrongholdLevel = strongholdlevel;
        currentFaction = playerFaction;

        currentTips.Clear();
        GameData.Faction checkfaction; ELNERO_List<int> levels = null;        
        foreach (string key in unmappedTips_All.Keys)
        {
            //skip the startup tips
            if (key.Equals(DEFAULT_FIRSTPLAYER_TIP_KEY))
            {
                continue;
            }

            levels = null;
            // A key with one field has no level or faction limit; a key with two fields limits
            // level only and counts as faction ALL.
            string[] splitKeys = key.Split('|');
            if (splitKeys != null && splitKeys.Length >= 2)
            {
                levels = extractLevels(splitKeys);
            }

            if (splitKeys != null && splitKeys.Length >= 3)
            {
                checkfaction = extractFaction(splitKeys);
            }
            else
            {
                checkfaction = GameData.Faction.ALL;
            }

            //-----------------------------------
            // If there are no levels to restrict to . . add the tip
            //-----------------------------------
            if (levels == null || levels.Count == 0 || levels.Contains(strongholdlevel))
            {
                if (checkfaction == GameData.Faction.ALL || checkfaction == playerFaction)
                {
                    currentTips.Add(unmappedTips_All[key]);
                }
            }
            
        }
    }

    public string GetGeneralTip(int strongholdlevel = 0, GameData.Faction playerFaction = GameData.Faction.ALL)
    {
        //if there's no active realm, there's no level or faction, use the first player tips
        if ((strongholdlevel == 0 && playerFaction == GameData.Faction.ALL)
            || (PlayerDataManager.Exists() && string.IsNullOrEmpty(PlayerDataManager.Instance.activeRealmId)))
        {
            // The first-player tip is returned only while lastTip is empty, so it appears once;
            // later calls, or an asset without that key, fall through to a random tip.
            if (string.IsNullOrEmpty(lastTip) && unmappedTips_All.ContainsKey(DEFAULT_FIRSTPLAYER_TIP_KEY))
            {
                lastTip = unmappedTips_All[DEFAULT_FIRSTPLAYER_TIP_KEY];
                return lastTip;
            }
        }

        return findTip(strongholdlevel, playerFaction);
    }

    /// <summary>
    /// Null until a tip has been chosen.
    /// </summary>
    public string GetLastTip()
    {
        return lastTip;
    }
}
