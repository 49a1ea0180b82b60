/*
 * Holds a lazily created singleton that survives scene loads and keeps the game server, the last
 * server time and the version info. Instance builds the object on first access. Init must be
 * called before GameServer returns anything but null.
 */
using UnityEngine;

public class NetworkManager : ELNERO_MonoBehaviour
{
    private static NetworkManager instance;

    public static NetworkManager Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject go = new GameObject("_NetworkManager");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<NetworkManager>();
            }
            return instance;
        }
    }

    /// <summary>
    /// Unlike Instance, this checks without creating the object.
    /// </summary>
    public static bool Exists()
    {
        return instance != null;
    }

    private GameServer gameServer;
    public GameServer GameServer { get { return gameServer; } }

    private GameVersionInfo mVersionInfo;
    private long mServerTime;

    public long serverTime
    {
        get { return mServerTime; }
        set { mServerTime = value; }
    }

    public GameVersionInfo VersionInfo
    {
        get { return mVersionInfo; }
        set { mVersionInfo = value; }
    }

    public void Init()
    {
        gameServer = new HttpGameServer();
    }

    public bool HasInternet()
    {
        // Reports only whether a network is reachable, not whether the server answers.
        return (UnityEngine.Application.internetReachability != NetworkReachability.NotReachable);
    }
}
