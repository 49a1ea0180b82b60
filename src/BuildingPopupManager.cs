using System;
using System.Collections.Generic;
using UnityEngine;
using GameData;

/// <summary>
/// Singleton manager which handles showing HUDPopups on base buildings.
/// </summary>
public class BuildingPopupManager : Singleton<BuildingPopupManager>
{
	/// <summary>
	/// Set only while Update walks the popup dictionary; while true, attach and remove are queued
	/// instead of changing the dictionary mid-enumeration.
	/// </summary>
	private bool isUpdating = false;

	private Dictionary<Building, HUDPopup> popups = new Dictionary<Building, HUDPopup>();
	/// <summary>
	/// Queued removals, applied after the update pass and always before queued additions.
	/// </summary>
	private ELNERO_List<Tuple<Building, HUDPopup>> popupsToRemove = new ELNERO_List<Tuple<Building, HUDPopup>>(5);
	private ELNERO_List<Tuple<Building, HUDPopup>> popupsToAdd = new ELNERO_List<Tuple<Building, HUDPopup>>(5);

	/// <summary>
	/// Index in this array is the priority: earlier types win over later ones. A type not listed
	/// gets -1 and can never win over a listed one.
	/// </summary>
	private static readonly Type[] PopupPriority = new Type[]
	{
		typeof(HUDSelectionPopup), 		// popups about selection
		typeof(HUDConstructionPopup),   // busy popups
		typeof(HUDRecruitPopup),
		typeof(HUDUpgradeSpellPopup),
		typeof(HUDMinePopup),           // non-busy popups
		typeof(HUDCallToActionPopup)    // call to action popups
	};

	/// <summary>
	/// Gets the priority of the popup.
	/// Lower values represent higher priority.
	/// If the popup is not found, -1 is returned - representing that this popup can not display.
	/// The value will be 0 or greater for valid popups.
	/// </summary>
	private int GetPriority(HUDPopup popup)
	{
		// Matches the exact runtime type, so a subclass of a listed type is not found and ranks as
		// -1.
		return Array.IndexOf(PopupPriority, popup.GetType());
	}

	/// <summary>
	/// Positions the popup above of the given building.
	/// </summary>
	public void RepositionPopup(Building tile, HUDPopup popup)
	{
		if (tile == null)
		{
			return;
		}
		
		// Make popup a child of the specified transform.
		Reparent(tile.transform, popup);
		
		// Used only when the building has no sprite; otherwise the popup is reparented to the
		// sprite and this offset is discarded.
		Vector3 localPosition = Vector3.zero;

		// Offset popup so that bottom is at zero.
		localPosition.y += Singleton<Tweakables>.Instance.HUDPopup.defaultFullYOffset;
				
		// Set the transform parent to be the building sprite (excluding decorators).
		// Hacky offset Y to center above the building sprite.
		if (tile.MySprite != null)
		{
			// Overrides the parent set by Reparent, so the offset is measured from the sprite
			// rather than from the building root.
			popup.transform.parent = tile.MySpriteTransform;
			localPosition = Vector3.zero;
						
			// Half the popup's tallest sprite extent lifts its centre so the bottom sits at the
			// sprite's top edge plus the tweak offset.
			localPosition.y += popup.MaxSpriteSize.y / 2.0f;
			
			// needed to put the popup above building.
			localPosition.y += tile.MySprite.GetBounds().extents.y * tile.MySprite.GetScale().y + 
								Singleton<Tweakables>.Instance.HUDPopup.additionalYOffset;
		}
		
		popup.transform.localPosition = localPosition;
	}
	
	/// <summary>
	/// Reparents the specified popup to the specified transform.
	/// </summary>
	public void Reparent(Transform t, HUDPopup popup)
	{
		popup.transform.parent = t;
	}
	
	/// <summary>
	/// Gets the popup of a specific type attached to the specified tile.
	/// Returns null if the tile/popup doesn't exist or if that is not the type.
	/// </summary>
	public HUDPopup GetPopup<T>(Building tile) where T : HUDPopup
	{
		HUDPopup popup = GetPopup(tile);
		
		if (popup is T)
		{
			return popup;
		}

		return null;		
	}
	
	/// <summary>
	/// Gets the popup attached to the specified building.
	/// Returns null if the tile/popup doesn't exist.
	/// </summary>
	public HUDPopup GetPopup(Building tile)
	{
		HUDPopup popup = null;

		if (tile == null)
		{
			return null;
		}

		// Check against popups that are queued for removal.
		// This fixes a potential problem with creating a new popup instead of using
		// one that may exist with the tile.
		if (popupsToRemove.Find(t => t.First == tile) != null)
		{
			return null;
		}

		popups.TryGetValue(tile, out popup);
		
		return popup;	
	}

	/// <summary>
	/// Takes the object from the ObjectManager; the caller must return it to the same pool if it
	/// ends up unused.
	/// </summary>
	public HUDPopup NewPopup<T>(string prefabName) where T : HUDPopup
	{
		GameObject prefab = Singleton<ObjectManager>.Instance.GetObject(prefabName);
		T loadedPopup = prefab.GetComponent<T>();
		return loadedPopup as HUDPopup;
	}
	
	/// <summary>
	/// Attaches a popup to the specified tile.
	/// Returns false if the attach failed (e.g. building already has a popup of higher priority than this one).
	/// </summary>
	public bool AttachPopup(Building tile, HUDPopup popup)
	{
		// First make sure we have the right priority to draw over the currently-attached popup.
		HUDPopup existingPopup = GetPopup(tile);
		
		if (existingPopup != null)
		{
			int existingPriority = GetPriority(existingPopup);
			int newPriority = GetPriority(popup);
			
			// Remove existing popup if it can't display.
			if (existingPriority <= -1)
			{
				RemovePopup(tile);
			}
			else
			{
				// If the new popup can't display, then just return.
				if (newPriority <= -1)
				{
					return false;
				}
				
				// Don't attach the popup if the popup being replaced has a greater priority.
				if (existingPriority < newPriority)
				{
					return false;
				}

				RemovePopup(tile);
			}
		}

		// During Update the addition is deferred; popups[tile] and Setup only take effect after
		// the current pass ends.
		if(!isUpdating)
		{
			popups[tile] = popup;

			RepositionPopup(tile, popup);
			popup.Setup(tile);
		}
		else
		{
			popupsToAdd.Add(new Tuple<Building, HUDPopup>(tile, popup));
		}

		return true;
	}
	
	/// <summary>
	/// Generates a new popup attached to the tile.
	/// </summary>
	/// <returns>The poup created.</returns>
	public HUDPopup AttachNewPopup<T>(Building tile, string prefabName) where T : HUDPopup
	{
		if (tile == null)
		{
			Debug.LogWarning("AttachNewPoup: Building tile is null");
			return null;
		}
		
		if (Singleton<GameManager>.Exists() && Singleton<GameManager>.Instance.IsInRealmBuilderMode)
		{
			return null;
		}
		
		// If the building already has a popup, and it's of the same type, just return it.
		T popup = GetPopup<T>(tile) as T;
		
		if (popup == null)
		{
			popup = NewPopup<T>(prefabName) as T;
			
			// Don't show this popup if there is a higher priority popup on the tile.
			if (!AttachPopup(tile, popup))
			{
				// A rejected popup goes straight back to the pool; it was never added to the
				// dictionary or set up.
				Singleton<ObjectManager>.Instance.ReturnObject(popup.gameObject, false);
				return null;
			}
		}
		
		// Repositioned even when an existing popup is reused, because the building sprite may have
		// moved or scaled.
		RepositionPopup(tile, popup);

		return popup;
	}
	
	/// <summary>
	/// Replaces a popup of one type with another if the types do not match.
	/// </summary>
	public HUDPopup ReplacePopup<T>(Building tile, string newPopupPrefab) where T : HUDPopup
	{
		HUDPopup existing = GetPopup<T>(tile);
		
		if (existing != null)
		{
			return existing;
		}
		
		RemovePopup(tile);
		return AttachNewPopup<T>(tile, newPopupPrefab);
	}
	
	/// <summary>
	/// Removes the currently active popup associated with the given tile.
	/// </summary>
	public void RemovePopup(Building tile)
	{
		HUDPopup popup = GetPopup(tile);
		
		if (popup != null)
		{
			// Outside an update the popup is cleaned up and pooled at once; inside one it stays in
			// the dictionary until the pass ends.
			if(!isUpdating)
			{
				popup.CleanUp();
	
				Singleton<ObjectManager>.Instance.ReturnObject(popups[tile].gameObject, false);
				popups.Remove(tile);
			}
			else
			{
				popupsToRemove.Add(new Tuple<Building, HUDPopup>(tile, popup));
			}
		}

		// if this is a selection popup then we need to call the CTA to try and restore the CTA popup or summon gate
		if (popup is HUDSelectionPopup)
		{
			Singleton<BaseBuildingManager>.Instance.callToAction.ShowAppropriatePopup(tile.Data, false);
			DailyBonusManager.Instance.ShowSummonGatePopup();
		}
	}
	
	/// <summary>
	/// Removes the currently active popup of the given type associated with the given tile.
	/// </summary>
	public void RemovePopup<T>(Building tile) where T : HUDPopup
	{
		HUDPopup popup = GetPopup(tile);

		if(popup != null)
		{
			if(popup is T)
			{
				RemovePopup(tile);
			}
		}
	}
	
	/// <summary>
	/// Determines if there is a popup attached to the specified building.
	/// </summary>
	public bool IsPopupShowing(Building tile)
	{
		HUDPopup popup = GetPopup(tile);
		
		return (popup != null && popup.IsShowing);
	}
	
	private void Update()
	{
		// Popups are frozen while the FUX flow is incomplete; queued changes also wait until it
		// completes.
		if (Singleton<FUXManager>.Exists() && 
			!Singleton<FUXManager>.Instance.IsComplete)
		{
			return;
		}

		isUpdating = true;

		//FOREACH performance intensive - use the enumerator instead.
		Dictionary<Building, HUDPopup>.Enumerator e = popups.GetEnumerator();
		while (e.MoveNext())
		{
			Building key = e.Current.Key;
			HUDPopup value = e.Current.Value;
			value.UpdateStatus(key);
		}

		isUpdating = false;

		// Removals first, so a remove-then-add on the same tile in one frame leaves the new popup
		// in place.
		for(int i = 0, count = popupsToRemove.Count; i < count; i++)
		{
			Tuple<Building, HUDPopup> popup = popupsToRemove[i];

			Building tile = popup.First;
			HUDPopup hud = popup.Second;

			hud.CleanUp();
			Singleton<ObjectManager>.Instance.ReturnObject(hud.gameObject, false);			
			popups.Remove(tile);
		}
		popupsToRemove.Clear();

		// Applies the Setup and positioning that AttachPopup skipped while isUpdating was true.
		for(int i = 0, count = popupsToAdd.Count; i < count; i++)
		{
			Tuple<Building, HUDPopup> popup = popupsToAdd[i];

			Building tile = popup.First;
			HUDPopup hud = popup.Second;

			HUDPopup previous;
			if (popups.TryGetValue(tile, out previous) && previous != null && previous != hud)
			{
				previous.CleanUp();
				Singleton<ObjectManager>.Instance.ReturnObject(previous.gameObject, false);
			}

			popups[tile] = hud;
			RepositionPopup(tile, hud);
			hud.Setup(tile);
		}
		popupsToAdd.Clear();
	}
}
