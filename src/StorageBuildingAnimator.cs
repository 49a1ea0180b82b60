using UnityEngine;

using GarleVel.Realm;


/// <summary>
/// Swaps the sprite to one of resourceSprites according to how full the storage is; entry 0 is the
/// empty state.
/// </summary>
[RequireComponent(typeof(ELNERO_Sprite))]
/// This component animates a building based on its storage quantity 
public class StorageBuildingAnimator : ELNERO_MonoBehaviour {

	public GameData.ResourceCurrency storageType;
	public string[] resourceSprites;
	private Building building;
	
	private tk2dBaseSprite sprite;
	
	private int level;
	
	private int newIndex;
	private int currentIndex = -1;

	void Start () {
		sprite = GetComponent <tk2dBaseSprite>();
		building = this.gameObject.GetComponentInParents<Building>();
		if (!building.Data.HasStorage(storageType)) {
			// Destroy takes effect after this frame, so the level is still read below.
			Destroy(this);
		}
		
		level = building.Data.level;
	}
	
	void Update () {
		
		
		// Don't update if swapping.
		if (sprite == null || AssetManager.Instance.IsSwapping(sprite) || PlayerDataManager.Instance == null)
           return;
		
        GarleVel.Realm.Realm realm = PlayerDataManager.Instance.GetActiveRealm();
        if (realm == null)
           return;
		
		// if our current storage or if the realm's current storage is empty set sprite to 0;

		float percentCapacity;
		// A building that has its own storage, without the "storage" tag, uses its own fill level;
		// all others use the realm totals.
		if (building.Data.HasStorage(storageType) && !building.HasTag("storage")) { // if we are a storage building ex: gold_storage, mythium_storage (not just a building that can store resources)
			// check the building itself
			percentCapacity = (float)building.Data.GetStoredAmount(storageType)/(float)building.Data.GetStorageCapacity(storageType);
		} else { // if we just have storage
			//check the realm
			percentCapacity = (float)realm.data.GetStoredQuantity(storageType)/(float)realm.data.GetStorageCapacity(storageType);
		}
		
		int index;
		// Zero capacity gives NaN or infinity; that case, and an empty store, both map to sprite
		// 0.
		if (percentCapacity == 0 || float.IsNaN(percentCapacity) || float.IsInfinity(percentCapacity)) {
			index = 0;
		} else {
			// Any non-zero fill skips sprite 0: with 5 sprites, 50% gives (int)(4 * 0.5) + 1 = 3,
			// and 100% gives 5, clamped to 4.
			index = (int)((resourceSprites.Length-1)*percentCapacity) + 1;		
		}
		
		index = index <= resourceSprites.Length-1 ? index : resourceSprites.Length-1;
		
		// check that we don't keep swapping if we haven't updated any more resources
		if (index != currentIndex || building.Data.level != level) {
			
			// for some reason we might have not updated level
			if (building.Data.level != level) {
				level = building.Data.level;
			}
			
			currentIndex = index;
			
			string collectionName, spriteName;

			AssetManager.DemodifySpriteName(resourceSprites[index], out collectionName, out spriteName);

			// if no sprite name (empty string) then hide the sprite
			if (spriteName.Equals(string.Empty)) {
				GetComponent<Renderer>().enabled = false;

			} else { // not empty string then swap the sprite
				GetComponent<Renderer>().enabled = true;
				AssetManager.Instance.SetSprite(sprite, resourceSprites[index]);
			}
		}
	}
	
	/// <summary>
	/// Rewrites every sprite entry to point at another collection while keeping the sprite names.
	/// </summary>
	public void SetCollectionName (string collectionName) {
		for (int i=0; i < resourceSprites.Length; ++i) {
			string spriteName;
			string oldCollectionName;
			AssetManager.DemodifySpriteName(resourceSprites[i], out oldCollectionName, out spriteName);
			resourceSprites[i] = AssetManager.ModifySpriteName(collectionName, spriteName);
		}
	}
}
