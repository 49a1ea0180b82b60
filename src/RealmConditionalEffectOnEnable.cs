/*
 * Spawns realm-specific effects each time this object is enabled. It first returns the previous
 * effects to the ObjectManager pool. Then, for every tag of the GameManager's current realm, it
 * gathers the matching objects and parents them here with a reset local transform.
 * RealmConditionalInstantiate holds the serialized tag-to-prefab and tag-to-pool-name lists.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class RealmConditionalEffectOnEnable : ELNERO_MonoBehaviour
{	
	public RealmConditionalInstantiate Effects;
	private ELNERO_List<GameObject> currentEffects = new ELNERO_List<GameObject>();
		
	public void OnEnable()
	{
		// Every previous effect goes through ReturnObject, including those created by Instantiate
		// rather than taken from the pool.
		foreach(GameObject go in this.currentEffects)
		{
			Singleton<ObjectManager>.Instance.ReturnObject(go);
		}
		
		this.currentEffects.Clear();
		
		// Without a GameManager or a current realm, the list stays empty and nothing is spawned.
		if (Singleton<GameManager>.Instance != null && Singleton<GameManager>.Instance.CurrentRealm != null)
		{
			foreach (string s in Singleton<GameManager>.Instance.CurrentRealm.Tags())
			{
				this.currentEffects.AddRange(this.Effects.GetObjects(s));
			}
		}
		
		foreach (GameObject go in this.currentEffects)
		{
			go.transform.parent = this.transform;
			go.transform.LocalPRSReset();
		}
	}
}


[Serializable]
public class RealmConditionalInstantiate
{
	public List<RealmConditionalObject> objects = new List<RealmConditionalObject>();
	public List<RealmConditionalPooledObject> pooledObjects = new List<RealmConditionalPooledObject>();
	
	/// <summary>
	/// Several entries can match one tag. Instantiated prefabs come first in the result, then
	/// pooled objects.
	/// </summary>
	public List<GameObject> GetObjects(string tag)
	{
		List<GameObject> effects = new List<GameObject>();
		
		foreach(RealmConditionalObject rco in this.objects)
		{
			if(rco.Tag == tag)
			{
				effects.Add(GameObject.Instantiate(rco.Prefab) as GameObject);
			}
		}
		
		foreach(RealmConditionalPooledObject rcpo in this.pooledObjects)
		{
			if(rcpo.Tag == tag)
			{
				effects.Add(Singleton<ObjectManager>.Instance.GetObject(rcpo.PooledObjectName));
			}
		}
		
		return effects;
	}
}

[Serializable]
public class RealmConditionalObject
{
	public string Tag;
	public GameObject Prefab;
}

[Serializable]
public class RealmConditionalPooledObject
{
	public string Tag;
	public string PooledObjectName;
}
