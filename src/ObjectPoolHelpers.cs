/*
 * Defines the pool that ObjectManager keeps for each prefab: a stack of inactive clones that Get
 * pops and activates, and that Return deactivates and pushes back. An empty pool grows by
 * incrementSize. Reset rebuilds it to the initial size its source lists for the manager's current
 * PoolMode. Counters track created, sent-out and returned objects, and Clear zeroes them while
 * destroying the stored clones. Every clone gets a PooledObjectInstance stamped with the pool id,
 * which is how ReturnObject finds its pool.
 */
using System.Collections.Generic;
using UnityEngine;
using GarleVel.Utils;
using System.Collections;

// Used to force prefabs to be set up before downloaded content overwrites them.
public class PoolHelper : ELNERO_MonoBehaviour
{
    public List<PooledObjectSource> prefabs = new List<PooledObjectSource>();
    
}

public partial class ObjectManager
{
    //***************************************
    // Pool Class
    //***************************************
    public class Pool
    {
        /// <summary>
        /// Holds only inactive clones ready to hand out. Objects in use are not tracked here.
        /// </summary>
        private Stack<PooledObjectInstance> instances = new Stack<PooledObjectInstance>();
        protected PooledObjectSource prefab;
        int id;
        protected int initialSize;
        /// <summary>
        /// Default growth step, used until Reset finds a PoolInfo for the current mode or
        /// SetIncrementSize changes it.
        /// </summary>
        protected int incrementSize = 5;

        public bool isResourcePool = false;

        #region puzzle data
        /// <summary>
        /// currentSize counts clones made since the last Clear. Unlike currentStoredSize, it
        /// includes clones that are out in use.
        /// </summary>
        public int currentSize { get; protected set; }
        public int totalObjectsCreated { get; protected set; }
        public int totalObjectsSentOut { get; protected set; }
        public int totalObjectsReturned { get; protected set; }

        public int currentStoredSize { get { return instances.Count; } }
        // This number can indicate that an object is just not being returned to the pool when needed.
        public int outstandingObjects { get { return totalObjectsSentOut - totalObjectsReturned; } }

        #endregion

        // Protected constructor to force construction with the object itself 
        protected Pool()
        {

        }

        public Pool(PooledObjectSource obj, int Id)
        {
            Setup(obj, Id);
        }

        public void Setup(PooledObjectSource obj, int Id)
        {
            prefab = obj;
            id = Id;
            // In Other mode a new pool starts empty and fills on the first Get. In the realm modes
            // it is filled to its initial size right away.
            if (Singleton<ObjectManager>.Instance.Mode == PoolMode.Other)
            {
                Clear();
            }
            else
            {
                Reset();
            }
        }

        public virtual GameObject Get(bool recurring = false)
        {
            // With the default step of 5, the first Get on an empty pool makes five clones and
            // hands out one. With a step of zero nothing is made, and after the single retry below
            // Get returns null.
            if (instances.Count == 0)
            {
                for (int i = 0; i < incrementSize; i++)
                {
                    CreateInstance();
                }
            }
            
            while (instances.Count > 0)
            {
                PooledObjectInstance item = instances.Pop();
                // Skips entries whose objects were destroyed while stored, which Unity's null
                // check reports as null.
                if (item == null)
                {
                    continue;
                }
                item.InPool = false;

                item.gameObject.SetActive(true);
                // OnEnterScene runs after activation, so its first call records the live transform
                // that is restored on return.
                item.OnEnterScene();
                item.SendMessage("OnEnterSceneFromPool", SendMessageOptions.DontRequireReceiver);

                totalObjectsSentOut++;
                return item.gameObject;
            }

            // If we didn't find anything in the pool, create new and try again.
            if (!recurring)
            {
                // Only one retry: the recursive call refills the stack if it is still empty, and
                // the recurring flag stops a second level.
                return Get(true);
            }

            Debug.LogError("Error creating new instance of " + prefab.name);
            return null;
        }

        public virtual void Return(GameObject obj)
        {
            PooledObjectInstance instance = obj.GetComponent<PooledObjectInstance>();

            if (instance == null)
            {
                Debug.LogError(obj.name + " is not a pooled object!");
                return;
            }

            // Transform and particles are reset before deactivation, so the next Get starts from
            // the recorded state.
            instance.OnReturnToPool();

            // Message your children
            obj.SendMessage("OnReturnedToObjectPool", SendMessageOptions.DontRequireReceiver);

            obj.SetActive(false);
            instance.InPool = true;

            instances.Push(instance);
            totalObjectsReturned++;
        }

        public void Reset()
        {
            // Finds the entry whose Mode equals the manager's current mode. If none matches, the
            // previous initialSize and incrementSize stay.
            PooledObjectSource.PoolInfo info = prefab.infoForStates.Find(item => item.Mode == Singleton<ObjectManager>.Instance.Mode);
            
            if(info != null)
            {
                initialSize = info.InitialSize;
                incrementSize = info.IncrementSize;
            }

            // Clear destroys only stored clones. Objects out in use survive, but the counters
            // restart at zero.
            Clear();

            // Example: an entry with InitialSize 3 leaves three inactive clones in the stack and
            // currentSize at 3.
            for (int i = 0; i < initialSize; i++)
            {
                CreateInstance();
            }
        }

        public void Clear()
        {
            while (instances.Count > 0)
            {
                PooledObjectInstance instance = instances.Pop();
                if (instance != null)
                {
                    Destroy(instance.gameObject);
                }
            }

            currentSize = 0;
            totalObjectsSentOut = 0;
            totalObjectsReturned = 0;
            totalObjectsCreated = 0;
        }

        private void CreateInstance()
        {
            // Instantiating the source component clones its whole game object. The clone stays
            // inactive until Get.
            GameObject clone = GameObject.Instantiate(prefab).gameObject;
            PooledObjectInstance instance = clone.AddComponent<PooledObjectInstance>();
            // SetupParticles runs before deactivation and also gathers inactive particle systems.
            instance.SetupParticles();
            instance.id = id;
            instance.InPool = true;
            clone.SetActive(false);

            instances.Push(instance);
            currentSize++;
            totalObjectsCreated++;
        }

        public void SetMinimumSize(int min)
        {
            initialSize = min;
            // Only grows, never shrinks. With currentSize 2 and min 5, three clones are made; a
            // min of 1 just records the new initial size.
            if(currentSize < initialSize)
            {
                for (int i = currentSize; i < min; i++)
                {
                    CreateInstance();
                }
            }
        }

        public void SetIncrementSize(int increment)
        {
            incrementSize = increment;
        }

        private void log(string msg)
        {
            Singleton<ObjectManager>.Instance.log(msg);
        }
    }
}
