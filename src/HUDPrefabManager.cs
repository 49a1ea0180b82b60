/*
 * Calls Initialize once on every non-null created HUD item when the manager starts.
 */
using UnityEngine;

public class HUDPrefabManager : PrefabManager<HUDPrefabItem>
{
	public void Start()
	{
		for(int i = 0; i < createdObjects.Count; i++)
		{
			if(createdObjects[i] != null)
			{
				createdObjects[i].Initialize();
			}
		}
	}
}
