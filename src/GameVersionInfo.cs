using UnityEngine;
using System.Collections.Generic;
using GarleVel.Utils;

[System.Serializable]
public class GameVersionInfo
{
    private string curAppVersion;
    private string minAppVersion;
    private string contentVersion;
    private string gameDataVersion;     // this comes from the staticData in MyPlayerData.properties. It allows us a specific game_data version we can enforce on the client
    private string serverVersion;
    private int contentVersionInt = -1; // will be set if needed for the ContentVersionInt

    public GameVersionInfo(string appVer, string minAppVer, string assetVersion, string gameDataVer = null)
    {
        curAppVersion = appVer;
        minAppVersion = minAppVer;
        contentVersion = assetVersion;
        gameDataVersion = gameDataVer;
    }

    /// <summary>
    /// Construct a GameVersionInfo object from a data dictionary that was given to us from the server
    /// </summary>
    /// <param name="data">A dictionary the server sent containing versioning details</param>
    public GameVersionInfo(Dictionary<string, object> data)
    {
        // Missing keys fall back to the given default strings rather than null.
        curAppVersion = DataAccessHelper.GetString("current", data, "0.0.1");
        minAppVersion = DataAccessHelper.GetString("minimum", data, "0.0.1");
        contentVersion = DataAccessHelper.GetString("content", data, "0.0.1");
        gameDataVersion = DataAccessHelper.GetString("gamedata", data, "1.0.1");
    }

    public string CurrentAppVersion
    {
        get
        {
            return curAppVersion;
        }
    }

    /// <summary>
    /// This version is set on the server
    /// </summary>
    public string MinimumAppVersion
    {
        get
        {
            return minAppVersion;
        }
    }

    public string ContentVersion
    {
        get
        {
            return contentVersion;
        }
    }

    /// <summary>
    /// For efficient content checking in if statements, constructs and returns an integer version of the content string version
    /// </summary>
    public int ContentVersionInt
    {
        get
        {
            // Computed once and cached; -1 marks it unset. ContentVersion never changes after
            // construction.
            if (contentVersionInt == -1)
            {
                // NOTE: you can not just parse the version string into an int. the versions have . in them
                contentVersionInt = 0;
                string[] ver = ContentVersion.Split('.');
                int n;
                int i = ver.Length - 1;
                int mult = 1;
                // Each part counts 1000 times the one to its right, e.g. "1.2.3" gives 1002003.
                // Parts above 999 overlap their neighbour; parts that fail to parse count as 0.
                while (i >= 0)
                {
                    if (int.TryParse(ver[i], out n))
                    {
                        contentVersionInt += mult * n;
                    }
                    i--;
                    mult *= 1000;
                }
            }
            return contentVersionInt;
        }
    }

    /// <summary>
    /// The staticData version number to require the client is using
    /// </summary>
    public string GameDataContentVersion
    {
        get
        {
            return gameDataVersion;
        }
    }

    public string ServerVersion
    {
        get
        {
            return serverVersion;
        }
        set
        {
            serverVersion = value;
        }
    }

    public bool IsGameUpdateRequired(string versionToTest)
    {
        if (GameConfig.IsCheckClientVersion())
        {
            // version < minimum = err, Current > version = err, version  < Current = ok
            int r = compareVersions(minAppVersion, versionToTest);
            return r > 0;
        }

        return false;
    }

    public bool IsNewerVersionAvailable(string versionToTest)
    {
        if (GameConfig.IsCheckClientVersion())
        {
            // version < minimum = err, Current > version = err, version  < Current = ok
            int r = compareVersions(curAppVersion, versionToTest);
            return r > 0;
        }

        return false;
    }

    // true if the gamedata version specified in the client is up to date
    public bool IsGameDataVersionUpToDate(string versionToTest)
    {
        if (string.IsNullOrEmpty(gameDataVersion))
        {
            // if the properties file doesn't have a version specified do not check
            return true;
        }


        // Up to date when the required gamedata version is at most the tested one.
        int r = compareVersions(gameDataVersion, versionToTest);
        return r <= 0;
    }

    /// <summary>
    /// Numeric part-by-part comparison, so "1.10" is above "1.9". When the shared parts match, the
    /// longer string is greater: "1.0" is above "1". int.Parse throws on a non-numeric part.
    /// </summary>
    public static int compareVersions(string v1, string v2)
    {
        string[] v1strs = v1.Split('.');
        string[] v2strs = v2.Split('.');

        int minLength = Mathf.Min(v1strs.Length, v2strs.Length);
        for (int i=0; i<minLength; i++)
        {
            int v1i = int.Parse(v1strs[i]);
            int v2i = int.Parse(v2strs[i]);

            int r = v1i.CompareTo(v2i);

            if (r != 0)
            {
                return r;
            }
        }

        return v1strs.Length.CompareTo(v2strs.Length);
    }

    public override string ToString()
    {
        return minAppVersion + " | " + curAppVersion + " | " + contentVersion + " | " + serverVersion;
    }

    public static void RunTest()
    {
        GameVersionInfo test = new GameVersionInfo("1.1.9", "1.1.2", "1.0.0");
        string testVersion = "1.0.0";
        Debug.Log("New Version? ("+testVersion+")? " + test.IsNewerVersionAvailable(testVersion));
        Debug.Log("Require update ("+testVersion+")? " + test.IsGameUpdateRequired(testVersion));
        testVersion = "1.1.9";
        Debug.Log("New Version? ("+testVersion+")? " + test.IsNewerVersionAvailable(testVersion));
        Debug.Log("Require update ("+testVersion+")? " + test.IsGameUpdateRequired(testVersion));
        testVersion = "1.1.3";
        Debug.Log("New Version? ("+testVersion+")? " + test.IsNewerVersionAvailable(testVersion));
        Debug.Log("Require update ("+testVersion+")? " + test.IsGameUpdateRequired(testVersion));
    }
}
