/*
 * Plays this object's particle system while the active realm's stored quantity of storageType, as
 * a fraction of capacity, is above triggerPercentMin and at most triggerPercentMax, and stops it
 * otherwise or once the parent Building is no longer alive. isPlaying makes Play and Stop run only
 * on transitions. At Start the component removes itself if the building has no storage of that
 * type.
 */
using UnityEngine;

using GarleVel.Realm;

/// <summary>
/// Storage building animator subordinate.
/// Toggles particle systems on storage buildings
/// </summary>
public class StorageBuildingAnimatorSubordinate : ELNERO_MonoBehaviour {
	
	public GameData.ResourceCurrency storageType;
	
	public float triggerPercentMin;
	public float triggerPercentMax = 1f;
	
	private bool isPlaying;
	private Building building;
	
	private ELNERO_Sprite sprite;


	void Start () {
		building = gameObject.GetComponentInParents<Building>();
		if (!building.Data.HasStorage(storageType)) {
			Destroy(this);
		}
		isPlaying = false;

	}
	
	void Update () {
		
		if (building != null && !building.IsAlive()) {
			if (isPlaying) {
				isPlaying = false;
				Stop();
			}
			return;
		}
		
		
		GameData.RealmInstance realm = PlayerDataManager.Instance.GetActiveRealm().data;
		
		float percentCapacity = (float)realm.GetStoredQuantity(storageType)/(float)realm.GetStorageCapacity(storageType);
		
		// The lower bound is exclusive: with min 0.5, exactly half full stays stopped.
		if (percentCapacity > triggerPercentMin && percentCapacity <= triggerPercentMax) {
			if (!isPlaying) {
				Play();
				isPlaying = true;
			}
		} else {
			if (isPlaying) {
				Stop();
				isPlaying = false;
			}
		}
	}
	
	public void Play() {
		if (GetComponent<ParticleSystem>()) {
			GetComponent<ParticleSystem>().Play();	
		}
	}
	
	public void Stop() {
		if (GetComponent<ParticleSystem>()) {
			GetComponent<ParticleSystem>().Stop();	
		}
	}
}
