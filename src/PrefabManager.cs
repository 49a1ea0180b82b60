/*
 * In Awake, instantiates each prefab in childPrefabs in order, or adds a null entry when
 * delayCreate is set. Either way, createdObjects stays index-aligned with childPrefabs.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class PrefabManager<T> : ELNERO_MonoBehaviour where T : Component
{
	protected bool delayCreate;
	public List<T> childPrefabs = new List<T>();
	protected List<T> createdObjects = new List<T>();

	protected override void Awake()
	{
		base.Awake();
		
		createdObjects.Clear();
		
        for(int i = 0, len = childPrefabs.Count; i < len; ++i)
        {
            AddChild(childPrefabs[i]);
        }
	}
	
    void AddChild(T prefab)
    {
        T child = null;
		
		if(!delayCreate)
		{
			child = InstantiatePrefab(prefab);
		}
		
		createdObjects.Add(child);
    }
}
