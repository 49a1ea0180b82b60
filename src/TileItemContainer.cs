using System;



/**
 * A list of TileItems contained at a TileMap location
 */
public class TileItemContainer
{
	private Building building;
	private ELNERO_List<TileItem> units = new ELNERO_List<TileItem>();
	
	/// <summary>
	/// Holds the building plus every unit. It must be kept in step with building and units by the
	/// add and remove methods.
	/// </summary>
	private ELNERO_List<TileItem> allUnitsCombined = new ELNERO_List<TileItem>();
	
	private bool validForDeployment = false;
	
	public TileItemContainer()
	{
	}
	
	public bool ContainsBuilding() {
		return (building != null);
	}
	
	public bool ContainsMultipleItems() {
		// True for a building with at least one unit, or for two or more units.
		return ((building != null && units.Count > 0) || units.Count > 1);
	}
	
	public bool ContainsUnit() {
		return (units.Count > 0);
	}
	
	public bool ContainsPathBlockingBuilding() {
		return building != null && building.IsPathBlocking;
	}
	
	public bool Contains(TileItem item) {
		return (building == item || units.Contains(item));
	}
	
	public Building GetBuildingItem() {
		return building;
	}
	
	/// <summary>
	/// Returns the live list, so changes by callers bypass allUnitsCombined.
	/// </summary>
	public ELNERO_List<TileItem> GetUnitItems() {
		return units;
	}
	
	public ELNERO_List<TileItem> GetContents() {
		return allUnitsCombined;
	}
	
	public bool CanAddItem(TileItem tile) {
		// cannot have multiple buildings at one spot
		if (tile is Building && building != null) {
			return false;
		}
		
		// cannot have the same unit at the same spot twice
		if (units.Contains(tile)) {
			return false;
		}
		
		return true;
	}
	
	public void AddItemToContainer(TileItem item) {
		// Rejected items are ignored silently, and callers get no result.
		if (!CanAddItem(item)) {
			return;
		}
		
		// just swap in the building
		if (item is Building) {
			if (building != null) {
				allUnitsCombined.Remove(building);
			}
			
			building = item as Building;
			allUnitsCombined.Add(building);
		} else {
			units.Add(item);
			allUnitsCombined.Add(item);
		}
	}
	
	public void RemoveItem(TileItem tile) {
		// make sure each item we remove is in the list
		// as list and container could have different items,
		// esp temporarily and on debug weirdness
		if (tile is Building && building == tile) {
			allUnitsCombined.Remove(building);
			building = null;
		} else {
			units.Remove(tile);
			allUnitsCombined.Remove(tile);
		}
	}
	
	public void Clear() {
		allUnitsCombined.Clear();
		building = null;
		units.Clear();
	}
	
	public bool IsEmpty() {
		return (building == null && units.Count == 0);
	}
	
	/// <summary>
	/// The deployment flag is stored independently of contents, and Clear leaves it unchanged.
	/// </summary>
	public void SetValidDeployTile(bool valid) {
		validForDeployment = valid;
	}
	
	public bool IsValidForDeployment() {
		return validForDeployment;
	}
}
