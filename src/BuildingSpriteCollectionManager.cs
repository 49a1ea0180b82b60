using UnityEngine;
using System.Linq;

/// <summary>
/// Swaps out the sprite collections assigned to a building according to its level.
/// </summary>
[RequireComponent(typeof(Building))]
public class BuildingSpriteCollectionManager : ELNERO_MonoBehaviour {
	/// <summary>
	/// Candidate collection names are checked for indices 0 to levels-1, so a value larger than
	/// CollectionsByLevel.Length throws when no format is set.
	/// </summary>
	public int levels = 10;												// The number of levels minus one to check against for replacing sprite collections.
	public string[] CollectionsByLevel;									// The sprite collections to use at each building level.
	public string[] AdditionalAcceptedCollections = new string[0];		// If there are other collections we want to allow for being swapped out, put them here.
	public string CollectionNameFormat;									// Instead of having to manually enter each collection name, specify a decontstructed name here for automatic replacements.

	private Building _bldg;
	
	private ELNERO_List<tk2dBaseSprite> mySprites = new ELNERO_List<tk2dBaseSprite>();
	private ELNERO_List<tk2dSpriteAnimationFrame> myFrames = new ELNERO_List<tk2dSpriteAnimationFrame>();
	
	
	public Building building {
		get {
			if (_bldg == null) {
				_bldg = GetComponent<Building>();
			}
			return _bldg;
		}
	}
	
	/// <summary>
	/// Updates the sprite collections. This will swap out (replace) any that are in the 'Collections By Level' field
	/// or the 'Additional Accepted Collections' field.
	/// ** This updates any sprite collection that is also assigned to an EnableByLevel or StorageAnimator **
	/// ** This function assumes your sprite names are the same across sprite collections **
	/// </summary>
	public void RefreshSpriteCollections(bool upgrading = false) {
		// Level is 1-based in data and 0-based for the collection lookup; a level of 0 gives index
		// -1.
		if (building.Data == null) {
			return;
		}
		int level = building.Data.level - 1;
		tk2dBaseSprite[] tk2dSprites = GetComponentsInChildren<tk2dBaseSprite>(true);
		string collectionName = GetCollectionName(level);
		for (int i = 0; i < tk2dSprites.Length; i++) {
			tk2dBaseSprite sprite = tk2dSprites[i];
			// Only sprites whose collection matches a known level, an accepted extra or a
			// transient collection are swapped, and any matched sprite is cached so it still
			// matches after its collection changes.
			if (ShouldReplace(sprite)) {
				string executableName, actualFrame;
				AssetManager.DemodifySpriteName(sprite.GetCurrentSpriteDef().name, out executableName, out actualFrame);
				string modifiedName = AssetManager.ModifySpriteName(collectionName, actualFrame);
			
				// Assigning here replaces all subscribers on every sprite, so only
				// OnSpriteChangeCompleteEvent is ever called back.
				onSpriteChangeCompleteDelegate = new AssetManager.OnSetSpriteCompleteEventDelegate(OnSpriteChangeCompleteEvent);

                AssetManager.SetSpriteCompleteArgs args = new AssetManager.SetSpriteCompleteArgs();
                args.building = building;
                args.sprite = sprite;

                AssetManager.Instance.SetSprite(
				    sprite,
				    modifiedName, 
					onSpriteChangeCompleteDelegate,
				    args
				);

				// We assume that if the sprite is 0x0 units large, it wasn't designed to be swapped out and we instead hide it.
				// This is the case for things like FenceSegmented, etc. and it makes it so if we ever need to upgrade the sprite we won't be inheiriting useless sprites from other collections.
				Bounds boundingBox = sprite.GetUntrimmedBounds();
				tk2dSpriteAnimator anim = sprite.GetComponent<tk2dSpriteAnimator>();
				// Hiding needs the object, the renderer and the animator all turned off, so the
				// sprite stays hidden even if one of them is turned back on elsewhere.
				if (boundingBox.extents.sqrMagnitude < 0.01f) {
					sprite.gameObject.SetActive(false);
					sprite.GetComponent<Renderer>().enabled = false;
					if (anim) {
						anim.enabled = false;
					}
				}
				else {
					sprite.gameObject.SetActive(true);
					sprite.GetComponent<Renderer>().enabled = true;
					if (anim) {
						anim.enabled = true;
					}
				}
				// In the case of we're swapping out the sprite collection for a tk2dSprite with an animation,
				// we switch to the matching clip of the new animation library.
				if (anim) {
					bool wasPlaying = anim.Playing;
					anim.Stop();
					var library = anim.Library;
					// The clip is matched by index, so the clip order must be the same in every
					// level's animation library; a missing clip leaves the animator stopped.
					int clipId = -1;
					for (int j = 0; j < library.clips.Length; j++) {
						if (anim.CurrentClip == library.clips[j]) {
							clipId = j;
							break;
						}
					}

					var newLibrary = AssetManager.Instance.GetAnimationVariant(library, collectionName);
					anim.Library = newLibrary;
					
					var clip = newLibrary.GetClipById(clipId);
					if (clip != null) {
						if (wasPlaying) {
							anim.Play(clip);
						}
					}
				}
			}
		}
		
		// Runs after the swaps so that level-gated children and storage animators pick up the new
		// level.
		EnableByBuildingLevel[] byLevels = GetComponentsInChildren<EnableByBuildingLevel>(true);
		for (int i = 0; i < byLevels.Length; i++) {
			EnableByBuildingLevel script = byLevels[i];
			script.Evaluate();
		}
		
		StorageBuildingAnimator[] anims = GetComponentsInChildren<StorageBuildingAnimator>(true);
		for (int i = 0; i < anims.Length; i++) {
			StorageBuildingAnimator script = anims[i];
			script.SetCollectionName(collectionName);
		}
	}

    public event AssetManager.OnSetSpriteCompleteEventDelegate onSpriteChangeCompleteDelegate;

    /// <summary>
    /// Dead buildings replay idle and then death on their main sprite, so the corpse shows the new
    /// level's art.
    /// </summary>
    public void OnSpriteChangeCompleteEvent(object sender, AssetManager.SetSpriteCompleteArgs args)
    {
        if (args != null && args.building != null)
        {
            Building building = args.building;
		    building.UpdateSpriteSizes();

			if (args.sprite != null &&
				!building.IsAlive() && 
				building.MySprite != null && 
				building.MySprite.SpriteObj == args.sprite)
			{
				BuildingAnimator anim = building.gameObject.GetComponent<BuildingAnimator>();
				if (anim != null) {
					anim.PlayIdle();
					anim.PlayDeath(null);
				}
			}
		}
    }

	private bool ShouldReplace(tk2dBaseSprite sprite) {
		if (mySprites.Contains(sprite)) {
			return true;
		}
		if (sprite.Collection.Transient) {
			mySprites.Add(sprite);
			return true;
		}
		
		string collName = sprite.Collection.name;
		for (int i = 0; i < AdditionalAcceptedCollections.Length; i++) {
			if (AdditionalAcceptedCollections[i] == collName) {
				mySprites.Add(sprite);
				return true;
			}
		}
		// With a name format, each candidate is Format(CollectionNameFormat, i+1): a format of
		// "wall_{0}" checks wall_1 to wall_10 when levels is 10.
		for (int i = 0; i < levels; i++) {
			if (GetCollectionName(i) == collName) {
				mySprites.Add(sprite);
				return true;
			}
		}
		return false;
	}
	
	
	// Get the name of the correct sprite collection for the given level.
	private string GetCollectionName(int level) {
		// If we've specified a standard naming convention, use it!
		if (!string.IsNullOrEmpty(CollectionNameFormat)) {
			return string.Format(CollectionNameFormat, level + 1);
		}
		return CollectionsByLevel[level];
	}
	
	private bool ShouldReplace(tk2dSpriteAnimationFrame frame) {
		if (myFrames.Contains(frame)) {
			return true;
		}
		
		string collName = frame.spriteCollection.name;
		for (int i = 0; i < AdditionalAcceptedCollections.Length; i++) {
			if (AdditionalAcceptedCollections[i] == collName) {
				myFrames.Add(frame);
				return true;
			}
		}
		for (int i = 0; i < levels; i++) {
			if (GetCollectionName(i) == collName) {
				myFrames.Add(frame);
				return true;
			}
		}
		return false;
	}
	
	
	// This function returns the sprite names as they will appear after the next refresh of sprite collection data.
	public ELNERO_List<string> GetSwappableSprites() {
		tk2dBaseSprite[] tk2dSprites = GetComponentsInChildren<tk2dBaseSprite>(true);
		string collectionName = GetCollectionName(building.Data.level - 1);
		ELNERO_List<string> names = new ELNERO_List<string>();

		// Collection names containing cannon or mortar return an empty list.
		if (!string.IsNullOrEmpty(collectionName) && 
			!collectionName.Contains("cannon") && 
			!collectionName.Contains("mortar")) {
			for (int i = 0; i < tk2dSprites.Length; i++) {
				tk2dBaseSprite sprite = tk2dSprites[i];
				
				if (ShouldReplace(sprite)) {
					string actualFrame = sprite.GetCurrentSpriteDef().name;
					string modifiedName = AssetManager.ModifySpriteName(collectionName, actualFrame);
					
					if (!string.IsNullOrEmpty(actualFrame) && !names.Contains(modifiedName)) {
						names.Add(modifiedName);
					}
				}
				
				tk2dSpriteAnimator anim = sprite.GetComponent<tk2dSpriteAnimator>();
				if (anim != null) {
					var library = anim.Library;
					for (int j = 0; j < library.clips.Length; j++) {
						tk2dSpriteAnimationClip clip = library.clips[j];
						for (int k = 0; k < clip.frames.Length; k++) {
							tk2dSpriteAnimationFrame frame = clip.frames[k];
							if (ShouldReplace(frame)) {
								string actualFrame = frame.spriteCollection.inst.spriteDefinitions[frame.spriteId].name;
								string modifiedName = AssetManager.ModifySpriteName(collectionName, actualFrame);
								
								if (!string.IsNullOrEmpty(actualFrame) && !names.Contains(modifiedName)) {
									names.Add(modifiedName);
								}
							}
						}
					}
				}
				
				// Add names that are contained in storage animators.
				StorageBuildingAnimator storageAnim = sprite.GetComponent<StorageBuildingAnimator>();
				if (storageAnim) {
					for (int j = 0; j < storageAnim.resourceSprites.Length; j++) {
						string actualFrame = storageAnim.resourceSprites[j];
						// The duplicate check is on the unmodified name, but the modified name is
						// what is added.
						if (!string.IsNullOrEmpty(actualFrame) && !names.Contains(actualFrame)) {
							string modifiedName = AssetManager.ModifySpriteName(collectionName, actualFrame);
							names.Add(modifiedName);
						}
					}
				}
			}
		}
		
		return names;
	}

	/// <summary>
	/// Searches the given collections in order and uses the first that holds the modified name;
	/// sprites with no match stay as they are.
	/// </summary>
	public void SwapSpritesUsingCollections(tk2dSpriteCollectionData[] collections) {
		if (building.Data == null) {
			return;
		}
		int level = building.Data.level - 1;
		tk2dBaseSprite[] tk2dSprites = GetComponentsInChildren<tk2dBaseSprite>(true);
		tk2dSpriteCollectionData newColl = null;
		string collectionName = GetCollectionName(level);
		for (int i = 0; i < tk2dSprites.Length; i++) {
			tk2dBaseSprite sprite = tk2dSprites[i];
			if (ShouldReplace(sprite)) {
				string modifiedName = AssetManager.ModifySpriteName(collectionName, sprite.GetCurrentSpriteDef().name);
				int spriteId = -1;
				for (int j = 0; j < collections.Length && spriteId == -1; j++) {
					newColl = collections[j];
					spriteId = newColl.GetSpriteIdByName(modifiedName, -1);
				}
				if (spriteId == -1) {
					continue;
				}
				sprite.SetSprite(newColl, spriteId);
				
				// We assume that if the sprite is 0x0 units large, it wasn't designed to be swapped out and we instead hide it.
				// This is the case for things like FenceSegmented, etc. and it makes it so if we ever need to upgrade the sprite we won't be inheiriting useless sprites from other collections.
				Bounds boundingBox = sprite.GetUntrimmedBounds();
				tk2dSpriteAnimator anim = sprite.GetComponent<tk2dSpriteAnimator>();
				if (boundingBox.extents.sqrMagnitude < 0.01f) {
					sprite.gameObject.SetActive(false);
					sprite.GetComponent<Renderer>().enabled = false;
					if (anim) {
						anim.enabled = false;
					}
				}
				else {
					sprite.gameObject.SetActive(true);
					sprite.GetComponent<Renderer>().enabled = true;
					if (anim) {
						anim.enabled = true;
					}
				}
				// In the case of we're swapping out the sprite collection for a tk2dSprite with an animation,
				// we switch to the matching clip of the new animation library.
				if (anim) {
					bool wasPlaying = anim.Playing;
					anim.Stop();
					var library = anim.Library;
					int clipId = -1;
					for (int j = 0; j < library.clips.Length; j++) {
						if (anim.CurrentClip == library.clips[j]) {
							clipId = j;
							break;
						}
					}

					var newLibrary = AssetManager.Instance.GetAnimationVariant(library, collectionName);
					anim.Library = newLibrary;
					
					var clip = newLibrary.GetClipById(clipId);
					if (clip != null) {
						if (wasPlaying) {
							anim.Play(clip);
						}
					}
				}
			}
		}
		
		EnableByBuildingLevel[] byLevels = GetComponentsInChildren<EnableByBuildingLevel>(true);
		for (int i = 0; i < byLevels.Length; i++) {
			EnableByBuildingLevel script = byLevels[i];
			script.Evaluate();
		}
		
		StorageBuildingAnimator[] anims = GetComponentsInChildren<StorageBuildingAnimator>(true);
		for (int i = 0; i < anims.Length; i++) {
			StorageBuildingAnimator script = anims[i];
			// Storage animators take the collection name for the building's current level.
			script.SetCollectionName(collectionName);
		}
	}
}
