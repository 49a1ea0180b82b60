/*
 * Pool sizes for a prefab, one entry per PoolMode, each with a starting count and a growth step.
 * Pool.Reset picks the entry for the current mode.
 */
using System.Collections.Generic;
using UnityEngine;

public class PooledObjectSource : ELNERO_MonoBehaviour
{
    public const string RegexHook = "infoForStates";
    public List<PoolInfo> infoForStates = new List<PoolInfo>();

    [System.Serializable]
    public class PoolInfo
    {
        public int InitialSize;
        public ObjectManager.PoolMode Mode = ObjectManager.PoolMode.Other;
        public int IncrementSize = 5;
    }
}
