using UnityEngine;

// Supports NPC realm view input
public class NPCRealmViewInputStateController : InputStateTileMapController
{
    public NPCRealmViewInputStateController()
    {
    }

    protected override void ClickDownTileItem(ClickClass click)
    {
    }

    protected override void ClickDragTileItem(ClickClass click)
    {
    }

    protected override void ClickUpTileItem(ClickClass click)
    {
        // Uses currWorldTouchPos, the base class's world position for the current touch, and not
        // the click's screen position.
        Vector2 clickGridLoc = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(currWorldTouchPos);

        Building newTile = GetActiveBuildingAtBaseLoc(clickGridLoc);

        if (ShouldTileBeSelected(newTile) == true)
        {
            clickHoldSelectSecs = 0;
            clickHoldFingerId = -1;
            SelectNewBuildingTileItem(newTile, click.fingerId, clickGridLoc);
        }
        else if (AreTilesSelected())
        {
            // A tap on empty ground deselects, unless the grid cell falls within a selected
            // building or the map was just panned.
            if (newTile == null && !mapJustMoved)
            {
                bool foundSelected = false;
                for (int i = 0; i < selectedTileItems.Count; i++)
                {
                    if (Singleton<TileMap>.Instance.IsTempLocWithinTileItem(selectedTileItems[i], clickGridLoc))
                    {
                        foundSelected = true;
                        break;
                    }
                }
                if (!foundSelected)
                {
                    if (!Singleton<FUXManager>.Exists() || !Singleton<FUXManager>.Instance.FUX_DisableBuildingSelection)
                    {
                        DeselectBuildings();
                    }
                }
            }
            // Draw order and nearby walls are refreshed after any tap that leaves buildings
            // selected.
            for (int i = 0; i < selectedTileItems.Count; i++)
            {
                ((TileItem)selectedTileItems[i]).UpdateDrawOrder();
                Singleton<TileMap>.Instance.UpdateWallTilesNearLocation(selectedTileItems[i].TileMapBaseLoc);
            }
        }
    }
    
    protected override void ClickStationaryTileItem(ClickClass click)
    {
    }

    // Returns movable building tile item if the base loc of the tile unit is at the given loc,
    // or if any of the tile items being moved are within the loc. Otherwise returns null.
    protected virtual Building GetActiveBuildingAtBaseLoc(Vector2 gridLoc)
    {
        Building result = Singleton<TileMap>.Instance.GetBuildingTileItemAtBaseLoc(gridLoc);
        if (result != null)
        {
            // Do not select the building if it is not active
            if (!result.gameObject.activeInHierarchy || !Singleton<TileMap>.Instance.IsTempLocWithinTileItem(result, gridLoc))
            {
                result = null;
            }
        }
        // A selected building covering the cell wins over the building found at the base location.
        if (selectedTileItems.Count > 0)
        {
            for (int i = 0; i < selectedTileItems.Count; i++)
            {
                if (selectedTileItems[i] == null)
                {
                    continue;
                }
                
                if (selectedTileItems[i] is Building && Singleton<TileMap>.Instance.IsTempLocWithinTileItem(selectedTileItems[i], gridLoc))
                {
                    return selectedTileItems[i] as Building;
                }
            }
        }
        return result;
    }

    protected virtual bool ShouldTileBeSelected(Building newTile) 
    {
        // Already-selected buildings, multi-touch, and taps right after a map or tile move never
        // pass.
        return newTile != null && !selectedTileItems.Contains(newTile)
                && !mapJustMoved && !tileJustMoved && touchCount < 2;
    }

    private void SelectNewBuildingTileItem(Building newTile, int clickFingerId, Vector2 clickGridLoc)
    {
        // During the tutorial, building selection may be disabled entirely.
        if (Singleton<FUXManager>.Exists() && Singleton<FUXManager>.Instance.FUX_DisableBuildingSelection)
        {
            return;
        }
        
        // During the tutorial, only the allowed building may be selected.
        if (Singleton<FUXManager>.Exists() && Singleton<FUXManager>.Instance.FUX_CanOnlySelectBuilding != null &&
            Singleton<FUXManager>.Instance.FUX_CanOnlySelectBuilding != newTile)
        {
            return;
        }
        
        // Picking a new building replaces the current selection, so there is only one at a time.
        if (AreTilesSelected() && !selectedTileItems.Contains(newTile))
        {
            DeselectBuildings();
        }

        touchedTileFingerId = clickFingerId;
        tileJustSelected = SelectBuilding(newTile);
    }

    public bool SelectBuilding(Building bldg)
	{
		// return false if building doesn't exist or is repairing
		if (bldg == null || bldg.Data.IsRepairing)
		{
			return false;
		}
		
		// return false to prevent selection
		if (!bldg.PreSelect())
		{
			return false;
		}
		
		// stop the building from growing over and over
		bldg.TweenGrow(false);
		bldg.TweenFade(false);
		
		// return false if building is already selected
		if(selectedTileItems.Contains(bldg))
		{
			return false;
		}
		
		// get and load any things needed to select it
		selectedTileItems.Add(bldg);
		
		bldg.Select(false, false, false);
		if (selectedTileItems.Count == 1)			// if we just selected the 1st tile, show the popup
		{
            bldg.ShowSelectionPopup();
		}
		else				// else, we selected more than 1 tile, so remove the selection pop to clean up
		{
			((Building)selectedTileItems[0]).RemoveSelectionPopup();
		}
		
		// refresh walls if we selected a wall 
		if (bldg.IsWall)
		{
			Singleton<TileMap>.Instance.UpdateWallTilesNearLocation(bldg.TileMapBaseLoc);
		}
		
		// return true if building is selected
		return true;
	}
    
    protected bool IsValidLocation()
    {
        if (!AreTilesSelected())
        {
            return false;
        }
        
        for (int i = 0; i < selectedTileItems.Count; i++)
        {
            TileItem tileItem = (TileItem)selectedTileItems[i];
            if (!Singleton<TileMap>.Instance.ValidateTileItemLocation(tileItem, (int)tileItem.TileMapTempLoc.x, (int)tileItem.TileMapTempLoc.y))
            {
                return false;
            }
        }
        return true;
    }

    public void DeselectBuildings()
	{
		if(AreTilesSelected())
		{
			// DeselectBuilding removes the first item when it is a live Building; any other
			// entry left in place is removed directly so the loop always ends.
			while(selectedTileItems.Count > 0)
			{
				int countBefore = selectedTileItems.Count;
				TileItem item = (TileItem) selectedTileItems[0];
				if(item is Building)
				{
					DeselectBuilding(item as Building);
				}
				if (selectedTileItems.Count == countBefore)
				{
					selectedTileItems.RemoveAt(0);
				}
			}
		}
	}
    
    public void DeselectBuilding(Building bldg)
    {
        if (bldg == null || !selectedTileItems.Contains(bldg))
        {
            return;
        }
        
        selectedTileItems.Remove(bldg);
        bldg.SetStaticNormal();
        bldg.Deselect(); // tells it to remove it's own selection/hover idol
        bldg.RemoveSelectionPopup();
        bldg.TweenEndGrow();
        bldg.TweenEndFade();

        if (bldg.IsWall)
        {
            Singleton<TileMap>.Instance.UpdateWallTilesNearLocation(bldg.TileMapBaseLoc);
        }
    }
}
