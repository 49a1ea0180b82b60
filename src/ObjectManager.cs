/*
 * Hands out game objects by prefab name, reusing pooled instances where a pool exists and loading
 * from Resources otherwise. Start builds one pool for each listed source, and nameToId maps the
 * source's name to that pool's id. Prefabs loaded later that carry a PooledObjectSource get a pool
 * on their first request. ResetPools picks a PoolMode from the game state and rebuilds every pool
 * to that mode's sizes. Release and ReturnObject send pooled objects back to their pools and
 * destroy a root that is not pooled. GetObject returns null until Start has run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Diagnostics;
using GarleVel.Utils;

public partial class ObjectManager : Singleton<ObjectManager>
{
    public const string RegexHook = "PooledObjectPrefabSources";
    public bool Logging = false;
    /// <summary>
    /// Next pool id to hand out. Ids start at 0, rise by one per pool and are never reused.
    /// </summary>
    private int NextId;

    // Object pooling related
    public List<PooledObjectSource> PooledObjectPrefabSources;
    public CodeTimingData TimingData = new CodeTimingData();
    /// <summary>
    /// A name present here is what IsPooledObject treats as pooled.
    /// </summary>
    public Dictionary<string, int> nameToId = new Dictionary<string, int>();
    public Dictionary<int, Pool> pools = new Dictionary<int, Pool>(IntComparer.Comparer);

    public enum PoolMode
    {
        RealmView,
        RealmBattle,
        Other
    }

    public PoolMode Mode { get; private set; }
    public bool Quitting { get; private set; }
    public bool HasBeenSetUp { get; private set; }
    public static bool DataDownloadComplete { get; private set; }

    void Start()
    {
        // Guards against a second setup, which would hit the duplicate-name check for every
        // source.
        if(HasBeenSetUp)
        {
            return;
        }

        // Mode is set before the pools are built because each Pool's Setup reads it. In Other mode
        // a pool only clears, so no instances are made up front.
        Mode = PoolMode.Other;
        Quitting = false;

        for (int i = 0; i < PooledObjectPrefabSources.Count; i++)
        {
            var prefab = PooledObjectPrefabSources[i];
            SetupPool(prefab);
        }
        HasBeenSetUp = true;
    }

    private void SetupPool(PooledObjectSource p)
    {
        int tmpId;
        // A second source with the same name is skipped, so the first one registered keeps the
        // name and its id.
        if(nameToId.TryGetValue(p.name, out tmpId))
        {
            UnityEngine.Debug.LogError("Duplicate name detected in object pools. One instance of " + p.name + " will not be pooled.");
            return;
        }

        // Example: with two pools already made, this source gets id 2 and NextId becomes 3.
        nameToId[p.name] = NextId;
        pools[NextId] = new Pool(p, NextId);
        NextId++;
    }

    public void ResetPools()
    {
        var currentState = Singleton<GameManager>.Instance.CurrentState;
        // Battle states use the RealmBattle sizes, base view and building use RealmView, and every
        // other state falls back to Other.
        if (currentState == GameData.GameStates.tilemap_battle_attack ||
            currentState == GameData.GameStates.tilemap_battle_defend)
        {
            Mode = PoolMode.RealmBattle;
        }
        else if (currentState == GameData.GameStates.tilemap_view_base ||
                currentState == GameData.GameStates.tilemap_base_building)
        {
            Mode = PoolMode.RealmView;
        }
        else
        {
            Mode = PoolMode.Other;
        }

        // Each pool is cleared and refilled to the initial size its source lists for the new mode.
        foreach (var pool in pools)
        {
            pool.Value.Reset();
        }
    }

    public GameObject GetObject(string prefabName)
    {
        if(!HasBeenSetUp)
        {
            UnityEngine.Debug.LogError("ObjectManager has not been set up yet. Please call again later (ie. during or after Start())");
            return null;
        }

        // A hit needs the exact name used as the pool key.
        if(IsPooledObject(prefabName))
        {
            TimingData.incrementCount("PrefabCacheHit");
            return pools[nameToId[prefabName]].Get();
        }

        GameObject obj = Resources.Load(prefabName) as GameObject;
        if (obj)
        {
            // A loaded prefab with a PooledObjectSource gets its own pool, keyed by the loaded
            // object's name and marked as a resource pool. The current Mode decides whether that
            // pool is filled at once.
            if(obj.GetComponent<PooledObjectSource>())
            {
                SetupPool(obj.GetComponent<PooledObjectSource>());
                Pool thisPool = pools[nameToId[obj.name]];
                thisPool.isResourcePool = true;
                return thisPool.Get();
            }

            // Prefabs without a source are instantiated fresh each time and never pooled.
            GameObject o = UnityEngine.Object.Instantiate(obj) as GameObject;
            o.SetActive(true);
            return o;
        }

        // Null here and also when setup has not finished, so callers must check the result.
        UnityEngine.Debug.LogError("Unable to load " + prefabName + ". Are you running the game from SplashScreenView?");
        return null;
    }

    public static void Release(GameObject go)
    {
        Release(go, false);
    }

    /// <summary>
    /// When no manager exists this falls back to plain destruction. Otherwise ReturnObject decides
    /// what is pooled and what is destroyed.
    /// </summary>
    public static void Release(GameObject go, bool destroyImmediate, bool removeParent = true)
    {
        if (Singleton<ObjectManager>.Exists())
        {
            Singleton<ObjectManager>.Instance.ReturnObject(go, destroyImmediate, removeParent);
        }
        else if (destroyImmediate)
        {
            UnityEngine.Object.DestroyImmediate(go);
        }
        else
        {
            UnityEngine.Object.Destroy(go);
        }
    }

    public void ReturnObject(GameObject go)
    {
        ReturnObject(go, false);
    }

    // Returns any objects under this object to the pool
    public void ReturnObject(GameObject go, bool destroyImmediate, bool removeParent = true)
    {
        // Passing true includes inactive children. GetComponentsInChildren also returns go's own
        // component, so a pooled go is returned here and is then spared by the destroy below.
        PooledObjectInstance[] pis = go.GetComponentsInChildren<PooledObjectInstance>(true);
        for(int i = 0; i < pis.Length; i++)
        {
            PooledObjectInstance p = pis[i];

            // Remove from parent so that deactivating the parent doesn't disable this pooled object.
            if (removeParent)
            {
                p.transform.parent = null;
            }

            // Each instance goes back to the pool matching the id it was given when it was
            // created.
            pools[p.id].Return(p.gameObject);
        }

        PooledObjectInstance poi = go.GetComponent<PooledObjectInstance>();
        // Only a root that is not pooled is destroyed. When removeParent is true its pooled
        // descendants were detached above, so they stay in their pools.
        if(!poi)
        {
            if(destroyImmediate)
            {
                DestroyImmediate(go);
            }
            else
            {
                Destroy(go);
            }
        }
    }

    /// <summary>
    /// Does nothing for unknown names. Otherwise the pool grows to min at once if it holds fewer.
    /// </summary>
    public void SetPoolMinimumSize(string objectName, int min)
    {
        if(IsPooledObject(objectName))
        {
            pools[nameToId[objectName]].SetMinimumSize(min);
        }
    }

    /// <summary>
    /// Ignored for unknown names. The new step applies the next time that pool runs empty, but a
    /// later ResetPools may overwrite it with the source's value for the mode.
    /// </summary>
    public void SetPoolIncrementSize(string objectName, int increment)
    {
        if (IsPooledObject(objectName))
        {
            pools[nameToId[objectName]].SetIncrementSize(increment);
        }
    }

    public bool IsPooledObject(string objectName)
    {
        int tmpId;
        return nameToId.TryGetValue(objectName, out tmpId);
    }

    private void log(string msg)
    {
        if(Logging)
        {
            UnityEngine.Debug.Log(msg);
        }
    }

    void OnApplicationQuit()
    {
        Quitting = true;
    }

    public tk2dSpriteCollectionData GetSpriteCollection(string collectionName)
    {
        tk2dSpriteCollectionData sprColl = null;
        // After the download, a downloaded collection wins over the bundled one of the same name.
        // Before it, only the bundled one is tried.
        if (AssetManager.Instance.DownloadFinished)
        {
            // Get the downloaded sprite collection
            sprColl = AssetManager.Instance.GetSpriteCollection(collectionName);
            if (sprColl != null)
            {
                return sprColl;
            }

            // Get the bundled sprite collection
            sprColl = tk2dSystem.LoadResourceByName<tk2dSpriteCollectionData>(collectionName);
            if (sprColl != null)
            {
                return sprColl;
            }

            // Giving up
            UnityEngine.Debug.LogWarning("Sprite collection not found: " + collectionName);
            return null;
        }

        sprColl = tk2dSystem.LoadResourceByName<tk2dSpriteCollectionData>(collectionName);
        if (sprColl != null)
        {
            return sprColl;
        }

        UnityEngine.Debug.LogWarning("Sprite collection not found - data download not complete (use AssetManager.DownloadFinished to check when done)");
        return null;
    }
}
