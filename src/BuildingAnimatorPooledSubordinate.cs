/*
 * Shows an effect taken from the ObjectManager pool by ObjectName. Play fetches the object,
 * parents it at this subordinate's local origin and, once per fetch cycle, registers any
 * subordinates inside it with the Root animator and starts them. Stop hands the object back only
 * when it has no DestroyParticlesWhenDone components. In that case it first unregisters and stops
 * those nested subordinates and clears the flag, so the next Play registers them again.
 */
using UnityEngine;

public class BuildingAnimatorPooledSubordinate : BuildingAnimatorSubordinate
{
	public string ObjectName = string.Empty;
	
	private bool needsToBeReturned = false;
	private GameObject obj;
	private bool checkedForAdditionalSubs = false;
	
	public BuildingAnimatorPooledSubordinate()
    {
    }
	
	public override void Play()
	{
		obj = Singleton<ObjectManager>.Instance.GetObject(ObjectName);
		DestroyParticlesWhenDone[] particles = obj.GetComponentsInChildren<DestroyParticlesWhenDone>();
		needsToBeReturned = particles == null || particles.Length == 0;
		obj.transform.parent = transform;
		obj.transform.localPosition = Vector3.zero;
		
		//We may not know what type the object is when the parent is instantiated so check for sub-subordinates here
		if (!checkedForAdditionalSubs)
		{
			BuildingAnimatorSubordinate[] extraSubs = obj.GetComponentsInChildren<BuildingAnimatorSubordinate>();
			for (int i = 0; i < extraSubs.Length; i ++)
			{
				Root.AddSubordinate(extraSubs[i]);
				extraSubs[i].gameObject.SetActive(true);
				extraSubs[i].Play();
			}
			
			checkedForAdditionalSubs = true;
		}
	}
	
	public override void Stop()
	{
		if (needsToBeReturned && obj != null)
		{
			//Also stop any sub-subordinates and remove them
			BuildingAnimatorSubordinate[] extraSubs = obj.GetComponentsInChildren<BuildingAnimatorSubordinate>();
			for (int i = 0; i < extraSubs.Length; i ++)
			{
				Root.RemoveSubordinate(extraSubs[i]);
				extraSubs[i].Stop();
			}
			checkedForAdditionalSubs = false;
			
			Singleton<ObjectManager>.Instance.ReturnObject(obj);
			obj = null;
		}
	}
}
