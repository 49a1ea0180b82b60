/*
 * Turns touches on the tile map into building selection, dragging, placing, rotating and wall
 * painting. A press records which finger holds the selection and the offset between the touch and
 * the item. A hold selects a building, a drag moves the selection through temporary locations, and
 * a release either selects, places or deselects. Wall painting starts when a single wall is
 * selected in realm builder mode and more copies of it are in the inventory: ghost walls are shown
 * beside it, and pressing or dragging over them places real walls, each new wall becoming the next
 * anchor. The selection list, touch finger id and drag flags are shared by every handler, so the
 * order of press, drag and release calls matters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class BaseBuildingInputStateController : InputStateTileMapController
{ 
    /// <summary>
    /// Backing field for IsWallPaintingOn. The setter must write it before calling
    /// SetupAllWallPaintingWalls, because GetClickedTileWallPaintingPlane returns -1 while painting
    /// reads as off.
    /// </summary>
    private bool _IsWallPaintingOn = false;
    public bool IsWallPaintingOn
    {
        get { return _IsWallPaintingOn; }
        set
        {
            // Turning on takes the first selected item as the anchor wall and lays ghost walls
            // around it. Turning off refreshes wall tiles around the old anchor, clears the anchor
            // and the drag-painting flag, and hides every ghost wall.
            if (value == true)
            {
                _IsWallPaintingOn = value;

                if (selectedTileItems.Count > 0)
                {
                    wallPaintingBuilding = selectedTileItems[0] as Building;
                    wallPaintingBuilding.TweenEndFade();
                }
                SetupAllWallPaintingWalls(wallPaintingBuilding);
            }
            else
            {
                _IsWallPaintingOn = value;

                if (wallPaintingBuilding != null)
                {
                    Singleton<TileMap>.Instance.UpdateWallTilesNearLocation(wallPaintingBuilding.GetTileMapBaseLoc());
                }

                wallPaintingBuilding = null;
                isCurrentlyWallDragPainting = false;

                if (Singleton<GUIRealmBuilderBar>.Exists())
                {
                    Singleton<GUIRealmBuilderBar>.Instance.HideAllWallPaintingWalls();
                }
            } 
        }
    }
    /// <summary>
    /// True while the current touch is laying walls by dragging. Set by StartWallDragPainting, read
    /// by ClickDragTileItem, and cleared on release or whenever painting is turned off.
    /// </summary>
    bool isCurrentlyWallDragPainting = false;
    /// <summary>
    /// Anchor wall for painting. Ghost walls and valid painting cells are measured from its base
    /// location, and it changes to each newly placed wall.
    /// </summary>
    Building wallPaintingBuilding = null;

    /// <summary>
    /// Tries the four cells one building cell (2 tiles) above, below, right and left of the
    /// anchor's building-grid location. Any cell that GetClickedTileWallPaintingPlane rejects gets
    /// no ghost wall.
    /// </summary>
    protected void SetupAllWallPaintingWalls(Building selectedWall)
    {
        if (selectedWall == null)
        {
            return;
        }

        if (Singleton<GUIRealmBuilderBar>.Exists())
        {
            Vector2 loc = Singleton<TileMap>.Instance.GetBuildingTileLocationFromWorldPos(Singleton<TileMap>.Instance.GetWorldPosFromTileLoc(selectedWall.GetTileMapBaseLoc()));

            // Hides the previous ghosts first so a new anchor does not leave the old ring of
            // ghosts on screen.
            Singleton<GUIRealmBuilderBar>.Instance.HideAllWallPaintingWalls();

            Vector2 testTile = new Vector2(loc.x, loc.y + 2);
            SetupSingleWallPaintingWall(testTile, selectedWall);

            testTile = new Vector2(loc.x, loc.y - 2);
            SetupSingleWallPaintingWall(testTile, selectedWall);

            testTile = new Vector2(loc.x + 2, loc.y);
            SetupSingleWallPaintingWall(testTile, selectedWall);

            testTile = new Vector2(loc.x - 2, loc.y);
            SetupSingleWallPaintingWall(testTile, selectedWall);
        }
    }

    protected void SetupSingleWallPaintingWall(Vector2 testTile, Building selectedWall)
    {
        // Only free, valid cells next to the anchor get a ghost. Each one is a spare wall taken
        // from the builder bar and styled to match the selected wall.
        if (GetClickedTileWallPaintingPlane(testTile) != -1)
        {   
            Building paintedWall = Singleton<GUIRealmBuilderBar>.Instance.GetUnunsedPaintingWall(selectedWall);
            if (paintedWall != null)
            {
                if (paintedWall.MySprite != null && paintedWall.MySprite.SpriteObj != null && paintedWall.MySprite.SpriteObj is tk2dBaseSprite)
                {
                    tk2dBaseSprite selectedSprite = selectedWall.MySprite.SpriteObj as tk2dBaseSprite;
                    tk2dBaseSprite clonedSprite = paintedWall.MySprite.SpriteObj as tk2dBaseSprite;

                    // The ghost takes the selected wall's level before its sprite sizes are
                    // recomputed, so it is sized for that level.
                    paintedWall.Data.level = selectedWall.Data.level;
                    paintedWall.UpdateSpriteSizes();

                    // switch to single frame
                    tk2dSpriteAnimator animator = clonedSprite.GetComponent<tk2dSpriteAnimator>();
                    if (animator != null && animator.GetClipByName("single") != null)
                    {
                        animator.Play(animator.GetClipByName("single"));
                    }

                    // The selected wall's sprite is applied after the "single" clip starts, so the
                    // ghost shows the wall's own frame rather than the clip's.
                    clonedSprite.SetSprite(selectedSprite.Collection, selectedSprite.spriteId);
                }

                paintedWall.transform.localPosition = Singleton<TileMap>.Instance.GetTransformLocForTileAtLoc(paintedWall, testTile);

                if (paintedWall.MySprite != null)
                {
                    // Sorting order is recomputed from the new world position. Without it the
                    // ghost keeps the draw order of wherever it was before.
                    paintedWall.MySprite.SortingOrder = TileItem.CalculateDrawOrder(paintedWall.transform.position, GameData.DrawOrderings.MAIN_SPRITES, true);
                }
            }
        }
    }

    /// <summary>
    /// Returns 0 for a cell in the anchor's column, 1 for a cell in its row, and -1 otherwise. Only
    /// cells at most one building cell away count. For example, with the anchor at building
    /// location (10,10), (10,12) gives 0, (12,10) gives 1, and (12,12) gives -1.
    /// </summary>
    protected int GetClickedTileWallPaintingPlane(Vector2 clickedTile)
    {
        if (!IsWallPaintingOn || wallPaintingBuilding == null || !IsOnTileMap(clickedTile))
        {
            return -1;
        }

        // see if this tile is already taken, if so return -1 and make sure we are a valid location
        if (Singleton<TileMap>.Instance.GetContainerAtBaseLoc(clickedTile).ContainsBuilding() || !Singleton<TileMap>.Instance.IsValidBuildingPosition(clickedTile))
        {
            return -1;
        }

        // Both locations are converted tile to world to building grid, so the comparison happens
        // on the same grid.
        Vector2 wallPaintingBaseLoc = Singleton<TileMap>.Instance.GetBuildingTileLocationFromWorldPos(Singleton<TileMap>.Instance.GetWorldPosFromTileLoc(wallPaintingBuilding.GetTileMapBaseLoc()));
        Vector2 clickedBaseLoc = Singleton<TileMap>.Instance.GetBuildingTileLocationFromWorldPos(Singleton<TileMap>.Instance.GetWorldPosFromTileLoc(clickedTile));

        // clicked tile in X line with painting wall [0]
        if (wallPaintingBaseLoc.x == clickedBaseLoc.x && clickedBaseLoc.y <= wallPaintingBaseLoc.y + 2 && clickedBaseLoc.y >= wallPaintingBaseLoc.y - 2)
        {
            return 0;
        }

        // clicked tile in Y line with painting wall [1] 
        if (wallPaintingBaseLoc.y == clickedBaseLoc.y && clickedBaseLoc.x <= wallPaintingBaseLoc.x + 2 && clickedBaseLoc.x >= wallPaintingBaseLoc.x - 2)
        {
            return 1;
        }

        return -1;
    }

    #region Click Down

    /// <summary>
    /// A press on an already selected building (found by grid containment or by a raycast that
    /// skips ghost walls) begins a possible drag of the selection. If no selected building was
    /// pressed and painting is on, the press may start laying walls instead.
    /// </summary>
    protected override void ClickDownTileItem(ClickClass click)
    {
        Vector2 clickGridLoc = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(currWorldTouchPos);

        Building touchedBuilding = SelectFromRaycast(click, null, true);

        bool anyBuildings = false;

        for (int i = 0; i < selectedTileItems.Count; i++)
        {

            if (selectedTileItems[i] is Building)
            {

                if (Singleton<TileMap>.Instance.IsTempLocWithinTileItem(selectedTileItems[i], clickGridLoc) || touchedBuilding == selectedTileItems[i])
                {
                    ClickDownSelectTileItem(click, clickGridLoc);
                    anyBuildings = true;

                    break;
                }
            }
            
        }

        if (IsWallPaintingOn && anyBuildings == false)
        {
            // This second raycast includes ghost walls, because pressing a ghost is how a painted
            // wall is chosen.
            touchedBuilding = SelectFromRaycast(click, null, false); 
            int tempPlane = GetClickedTileWallPaintingPlane(clickGridLoc);
            // Nothing hit, but the pressed cell is next to the anchor: paint there directly.
            if (touchedBuilding == null && tempPlane != -1)
            {
                StartWallDragPainting(click, tempPlane, clickGridLoc); 
            }
            else if (touchedBuilding != null && touchedBuilding.gameObject.GetComponent<WallPaintingWall>() != null)
            {
                // A ghost wall was hit. Its own position decides the cell, so a press slightly off
                // the ghost's tile still paints where the ghost stands.
                clickGridLoc = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(touchedBuilding.transform.position);

                tempPlane = GetClickedTileWallPaintingPlane(clickGridLoc);

                StartWallDragPainting(click, tempPlane, clickGridLoc); 
            } 
        }
    }
     
    /// <summary>
    /// Stores the grab offset and the finger id so that ClickDragTileItem will move the selection
    /// for this finger only. Does nothing without a selection.
    /// </summary>
    protected void ClickDownSelectTileItem(ClickClass click, Vector2 gridLoc)
    {
        if (AreTilesSelected() == false)
        {
            return;
        }

        TileItem newTile = selectedTileItems[0];
        UpdateDragTileDelta(newTile, gridLoc);
        tileJustSelected = true;
        sameTileReselected = true;
        touchedTileFingerId = click.fingerId;
    }

    #endregion

    #region Raycasts 


    /// <summary>
    /// Convenience overload for callers that do not need the popup that was hit.
    /// </summary>
    protected Building SelectFromRaycast(ClickClass click, Building findBuilding = null, bool ignoreWallPaintingWalls = false)
    {
        HUDPopup popupClicked = null; 
        return SelectFromRaycast(click, out popupClicked, findBuilding, ignoreWallPaintingWalls);
    }

    /// <summary>
    /// Places a real wall from the inventory at the building cell of startLoc and makes it the only
    /// selection. Plane -1 means the cell is not next to the anchor, so nothing happens.
    /// </summary>
    protected void StartWallDragPainting(ClickClass click, int plane, Vector2 startLoc)
    {
        if (plane == -1)
        {
            return;
        }

        isCurrentlyWallDragPainting = true;
        isTileItemDragging = true;

        if (Singleton<GUIRealmBuilderBar>.Exists())
        {
            Building realWall = Singleton<GUIRealmBuilderBar>.Instance.PlaceRealWallFromWallPainting(wallPaintingBuilding, Singleton<TileMap>.Instance.GetBuildingTileLocationFromWorldPos(Singleton<TileMap>.Instance.GetWorldPosFromTileLoc(startLoc)));

            if (realWall != null)
            {
                // DeselectBuildings(true) drops the old selection without running PlaceBuildings.
                // Deselecting a wall also turns painting off, which clears
                // isCurrentlyWallDragPainting.
                DeselectBuildings(true);
                SelectBuilding(realWall);
                // Set again because the deselect above cleared it. SelectBuilding on the new wall
                // can turn painting back on with that wall as the anchor, so the drag continues
                // from it.
                isCurrentlyWallDragPainting = true;
                touchedTileFingerId = click.fingerId;
            }
        }
    }

    /// <summary>
    /// Casts a ray through the click against the tile item layers and looks at every hit whose
    /// collider has a parent. A hit on findBuilding, or on a building whose popup is clickable,
    /// returns at once. Otherwise the building with the highest sorting order wins, and
    /// popupClicked reports the last popup seen among hits that have a building.
    /// </summary>
    protected Building SelectFromRaycast(ClickClass click, out HUDPopup popupClicked, Building findBuilding = null, bool ignoreWallPaintingWalls = false)
    {
        popupClicked = null;

        ray = Singleton<ELNERO_TileMapCamera>.Instance.MainUnityCamera.ScreenPointToRay(click.position);
        hits = Physics.RaycastAll(ray, Singleton<ELNERO_TileMapCamera>.Instance.MainUnityCamera.farClipPlane, tileItemLayerBitMask);

        Building highestSortOrderBuilding = null;
        if (hits.Length > 0)
        {
            for (int i = 0; i < hits.Length; i++)
            {
                GameObject clickedObj = hits[i].collider.gameObject;
                if (clickedObj.transform.parent != null)
                {
                    Building clicked = clickedObj.GetComponentInParents<Building>();


                    // Ghost walls are skipped only when the caller asks for it.
                    if (clicked != null && ignoreWallPaintingWalls == true && clicked.GetComponent<WallPaintingWall>() != null)
                    {
                        continue;
                    }

                    // A popup is looked up only when the hit belongs to a building.
                    HUDPopup hudPopup = clicked == null ? null : clickedObj.GetComponentInParents<HUDPopup>();
                    if (hudPopup != null)
                    {
                        popupClicked = hudPopup;
                    }

                    if (findBuilding != null && clicked == findBuilding)
                    {
                        return clicked;
                    }

                    if (hudPopup != null && hudPopup.IsClickable)
                    {
                        return clicked;
                    }

                    if (clicked != null)
                    {
                        // Hits with clickable popups have already returned above, so in practice
                        // only hits without a popup get ranked here.
                        if (hudPopup == null || hudPopup.IsClickable)
                        {
                            // get draw order of what this building would be
                            int thisBuildingOrder = (clicked.IsSelected) ?
                                TileItem.CalculateDrawOrder(clicked.transform.position, clicked.MainSpriteDrawOrdering, false) + clicked.MainSpriteOffset :
                                clicked.MySprite.SortingOrder;
                            // Selected buildings are ranked by their recomputed draw order plus
                            // offset, and others by their sprite's current sorting order. For
                            // example, an unselected building at 120 loses to a selected one
                            // computed at 115 with offset 10, which gives 125.
                            int hiBuildingOrder = -1;

                            if (highestSortOrderBuilding != null && !highestSortOrderBuilding.IsSelected)
                            {
                                hiBuildingOrder = highestSortOrderBuilding.MySprite.SortingOrder;
                            }
                            else if (highestSortOrderBuilding != null)
                            {
                                hiBuildingOrder = TileItem.CalculateDrawOrder(highestSortOrderBuilding.transform.position, highestSortOrderBuilding.MainSpriteDrawOrdering, false) +
                                highestSortOrderBuilding.MainSpriteOffset;
                            }

                            // The comparison is strict, so at equal order the building from the
                            // earlier hit stays. RaycastAll does not guarantee hit order.
                            if (highestSortOrderBuilding == null || thisBuildingOrder > hiBuildingOrder)
                            {
                                highestSortOrderBuilding = clicked;
                            }
                        }
                    }
                }

            }
        }
        return highestSortOrderBuilding;
    }

    /// <summary>
    /// Finds the building covering gridLoc. A selected building covering the tile wins over the
    /// map's entry, because while dragging a selected building's temporary location can differ from
    /// where the map stores it.
    /// </summary>
    protected virtual Building GetActiveBuildingAtBaseLoc(Vector2 gridLoc)
    {
       
        Building testingBuilding = Singleton<TileMap>.Instance.GetBuildingTileItemAtBaseLoc(gridLoc);
        if (testingBuilding != null)
        {
            // The map's building is dropped if it is inactive or if its temporary location no
            // longer covers the tile.
            if (testingBuilding.gameObject.activeInHierarchy == false || Singleton<TileMap>.Instance.IsTempLocWithinTileItem(testingBuilding, gridLoc) == false)
            {
                testingBuilding = null;
            }
        }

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

        return testingBuilding;
    }
    
    #endregion

    #region Stationary

    /// <summary>
    /// Holding a finger on an unselected building counts toward selecting it. The grid lookup is
    /// tried first, and the raycast is used only if it finds nothing.
    /// </summary>
    protected override void ClickStationaryTileItem(ClickClass click)
    {
        Vector2 clickGridLoc = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(currWorldTouchPos);
        Building testingBuilding = GetActiveBuildingAtBaseLoc(clickGridLoc);

        if (testingBuilding == null)
        {
            testingBuilding = SelectFromRaycast(click, null, true);
        }

        if (testingBuilding != null)
        {
            bool testingBuildingSelected = false;
            for (int i = 0; i < selectedTileItems.Count; i++)
            {
                if (selectedTileItems[i] == testingBuilding)
                {
                    testingBuildingSelected = true;
                    break;
                }
            }

            if (!testingBuildingSelected)
            {
                // as long as no one else is holding the building select, this is a valid selecting click
                if (clickHoldFingerId == -1 || clickHoldFingerId == click.fingerId)
                {
                    ClickStationarySelectTileItem(click, testingBuilding, clickGridLoc);
                }
            }
        }
    }

    /// <summary>
    /// Adds this frame's time to the hold timer and selects once the limit is reached. For example,
    /// with a 0.5 second limit at 60 frames per second, selection happens after about 30 stationary
    /// frames.
    /// </summary>
    protected void ClickStationarySelectTileItem(ClickClass click, Building newTile, Vector2 gridLoc)
    {
        clickHoldSelectSecs += Time.deltaTime;
        clickHoldFingerId = click.fingerId;

        if (clickHoldSelectSecs >= maxclickHoldSelectSecs)
        {
            clickHoldSelectSecs = 0;
            SelectNewBuildingTileItem(newTile, click.fingerId, gridLoc);
        }
    }
    #endregion

    #region Drag

    /// <summary>
    /// Moves the selection, or lays painted walls, while the finger that pressed the selection
    /// drags and the map itself is not being dragged.
    /// </summary>
    protected override void ClickDragTileItem(ClickClass click)
    {
        if (Singleton<FUXManager>.Exists() && Singleton<FUXManager>.Instance.FUX_DisableBuildingDragging == true)
        {
            return;
        }

        if (touchedTileFingerId == click.fingerId && AreTilesSelected() && isMapDragging == false)
        {
            Vector2 clickGridLoc = Singleton<TileMap>.Instance.GetBuildingTileLocationFromWorldPos(currWorldTouchPos);
             
            // On the first drag frame the finger must be over a selected building. If not, the
            // drag does not start.
            if (!isTileItemDragging)
            {
                Building testingBuilding = GetActiveBuildingAtBaseLoc(clickGridLoc);

                if (testingBuilding == null || !selectedTileItems.Contains(testingBuilding))
                {
                    testingBuilding = SelectFromRaycast(click);
                }
                if (testingBuilding == null || !selectedTileItems.Contains(testingBuilding))
                {
                    return;
                }

                // Magic and halfling effects are removed while moving. PlaceBuildings adds them
                // back, but only for the first selected item.
                if (testingBuilding is Building && testingBuilding.HasTag("magic_building"))
                {
                    testingBuilding.RemoveMagicBuildingEffect();
                }

                if (testingBuilding is Building && testingBuilding.HasTag("halfling"))
                { 
                    testingBuilding.RemoveHalflingBuildingEffect();
                }
            }
     
            // When drag painting, each cell dragged over that lies next to the current anchor gets
            // a real wall, and that wall becomes the next anchor. Dragging in a line therefore
            // lays a run of walls.
            if (isCurrentlyWallDragPainting)
            {
                int tempPlane = GetClickedTileWallPaintingPlane(clickGridLoc);
                if (tempPlane != -1 && Singleton<GUIRealmBuilderBar>.Exists())
                {
                    Building realWall = Singleton<GUIRealmBuilderBar>.Instance.PlaceRealWallFromWallPainting(wallPaintingBuilding, Singleton<TileMap>.Instance.GetBuildingTileLocationFromWorldPos(Singleton<TileMap>.Instance.GetWorldPosFromTileLoc(clickGridLoc)));

                    if (realWall != null)
                    {
                        DeselectBuildings(true);
                        SelectBuilding(realWall);
                        isCurrentlyWallDragPainting = true;
                        touchedTileFingerId = click.fingerId;
                    }
                }
            }
            else
            { 
                DailyBonusManager.Instance.CollectAllClumps(true);   // if we drag, cancel any currently slidining clumps and add their bonuses

                isTileItemDragging = true;
                // Removing the grab offset turns the finger position into the target base location
                // of the first selected item.
                clickGridLoc -= draggingTileDeltaFromBase; // correct

                clickGridLoc = Singleton<TileMap>.Instance.EnsureWorldPosWithinBuildingBounds(clickGridLoc, selectedTileItems[0]);

                // Moving the selection ends painting, since the ghosts surround the wall's old
                // position.
                if (IsWallPaintingOn)
                {
                    IsWallPaintingOn = false;
                }

                // Only the first item is moved to the finger. The others are shifted by the delta
                // it actually moved after bounds clamping and the move call. For example, if the
                // first item goes from (10,10) to (14,12), the delta is (4,2), so an item at
                // (12,10) goes to (16,12).
                if (clickGridLoc != selectedTileItems[0].TileMapTempLoc)
                {
                    Vector2 oldLoc = selectedTileItems[0].TileMapTempLoc;
                    
                    // Wall tiles are refreshed at both the old and the new location so
                    // neighbouring walls reconnect.
                    Singleton<TileMap>.Instance.UpdateWallTilesNearLocation(selectedTileItems[0].TileMapTempLoc);
                    Singleton<TileMap>.Instance.MoveBuildingTileToLocationWithoutSetting(selectedTileItems[0] as Building, (int)clickGridLoc.x, (int)clickGridLoc.y);
                    Singleton<TileMap>.Instance.UpdateWallTilesNearLocation(selectedTileItems[0].TileMapTempLoc);
                    
                    Vector2 finalDelta = selectedTileItems[0].TileMapTempLoc - oldLoc;

                    for(int i=1; i < selectedTileItems.Count; i++)
                    {
                        TileItem newTile = selectedTileItems[i];
                        Vector2 newLoc = newTile.TileMapTempLoc + finalDelta;
                        Singleton<TileMap>.Instance.UpdateWallTilesNearLocation(newTile.TileMapTempLoc);
                        Singleton<TileMap>.Instance.MoveBuildingTileToLocationWithoutSetting(newTile as Building, (int)newLoc.x, (int)newLoc.y); 
                        Singleton<TileMap>.Instance.UpdateWallTilesNearLocation(newTile.TileMapTempLoc); 
                    }

                    // One invalid item marks the whole selection invalid. Walls also redraw their
                    // visual when invalid.
                    if (IsValidLocation())
                    {
                        for (int i = 0; i < selectedTileItems.Count; i++)
                        {
                            selectedTileItems[i].SetStaticValid();
                        }
                    }
                    else
                    {
                        for (int i = 0; i < selectedTileItems.Count; i++)
                        {
                            selectedTileItems[i].SetStaticInvalid();

                            Building b = selectedTileItems[i] as Building;
                            if (b && b.IsWall)
                            {
                                b.UpdateWallVisual();
                            }
                        }
                    }
                    // tileJustMoved stops ShouldTileBeSelected from treating the release as a
                    // selecting tap.
                    tileJustMoved = true;
                }
            }
        }
    }


    /// <summary>
    /// False with nothing selected. Otherwise every selected item must validate at its temporary
    /// location.
    /// </summary>
    protected bool IsValidLocation()
    {
        if (AreTilesSelected() == false)
        {
            return false;
        }

        for (int i = 0; i < selectedTileItems.Count; i++)
        {
            TileItem tileItem = selectedTileItems[i];
            if (Singleton<TileMap>.Instance.ValidateTileItemLocation(tileItem, (int)tileItem.TileMapTempLoc.x, (int)tileItem.TileMapTempLoc.y) == false)
            {
                return false;
            }
        }

        return true;
    }

    #endregion

    #region Click Up
    
    /// <summary>
    /// A tap selects only a building that is not already selected, when neither the map nor a tile
    /// moved during the gesture and fewer than two touches are down.
    /// </summary>
    protected virtual bool ShouldTileBeSelected(Building newTile)
    {
        return (newTile != null && selectedTileItems.Contains(newTile) == false && !mapJustMoved && !tileJustMoved && touchCount < 2);
    }

    /// <summary>
    /// Ends drag painting, sends off-map taps to base map hotspots, then decides between selecting
    /// a new building, placing a dragged selection, deselecting on an empty tap, or just ending a
    /// drag. Draw order and neighbouring wall tiles of the selection are refreshed at the end.
    /// </summary>
    protected override void ClickUpTileItem(ClickClass click)
    {
        Vector2 clickGridLoc = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(currWorldTouchPos);

        if (isCurrentlyWallDragPainting)
        {
            if (wallPaintingBuilding != null)
            {
                Singleton<TileMap>.Instance.UpdateWallTilesNearLocation(wallPaintingBuilding.GetTileMapBaseLoc());
            }
            isCurrentlyWallDragPainting = false;
            isTileItemDragging = false;
        }

        if (IsOnTileMap(clickGridLoc) == false)
        {
            ClickBasemapHotspot(click);
            return;
        }

        HUDPopup popupClicked = null;

        Building touchedTile = null;

        Building testingBuilding = GetActiveBuildingAtBaseLoc(clickGridLoc);
        Building clickedBuilding = SelectFromRaycast(click, out popupClicked);

        if (popupClicked != null)
        {
            // only show the mini build info popup when the user actually clicked a building and not inside the realm builder
            if (!Singleton<GameManager>.Exists() || !Singleton<GameManager>.Instance.IsInRealmBuilderMode)
            {
                popupClicked.Clicked();
            }
        }

        // A raycast hit that is already selected is preferred, unless it is a ghost wall during
        // painting. Otherwise the grid lookup is used.
        if(clickedBuilding != null && selectedTileItems.Contains(clickedBuilding) && (IsWallPaintingOn == false || clickedBuilding.GetComponent<WallPaintingWall>() == null))
        {
            touchedTile = clickedBuilding;
        }
        else
        {
            touchedTile = testingBuilding;
        }

        if (clickedBuilding != null)
        {
            // A ghost wall hit during painting never becomes the touched tile here.
            bool exitWallpainting = IsWallPaintingOn && clickedBuilding.GetComponent<WallPaintingWall>() != null;
            if(!exitWallpainting)
            {
                if (testingBuilding == null)
                {
                    touchedTile = clickedBuilding;
                }
                else if (testingBuilding != clickedBuilding && Singleton<BuildingPopupManager>.Instance.IsPopupShowing(clickedBuilding))
                {
                    touchedTile = clickedBuilding;
                }
            }
        }

        if (ShouldTileBeSelected(touchedTile))
        {
            // ignore touches that closes popup dialogs or anything like that
            if (popupClicked == null || popupClicked.ClickSelectsBuilding)
            {
                // Clearing the hold state means a later hold starts counting from zero with no
                // finger owning it.
                clickHoldSelectSecs = 0;
                clickHoldFingerId = -1;
                SelectNewBuildingTileItem(touchedTile, click.fingerId, clickGridLoc);
                return;
            }
        }

        if (AreTilesSelected())
        {
            bool isTileValidLocation = IsValidLocation();

            // A valid drag is placed. An invalid drag only has its drag flag cleared, which leaves
            // the items at their temporary locations marked invalid.
            if (isTileItemDragging && isTileValidLocation)
            {
                PlaceBuildings();
            }
            else if (testingBuilding == null && clickedBuilding == null && mapJustMoved == false)
            {
                bool insideTileItem = false;
                for (int i = 0; i < selectedTileItems.Count; i++)
                {
                    if (Singleton<TileMap>.Instance.IsTempLocWithinTileItem(selectedTileItems[i], clickGridLoc))
                    {
                        insideTileItem = true;
                        break;
                    }
                }
                 
                if (insideTileItem == false)
                {
                    if (!Singleton<FUXManager>.Exists() || Singleton<FUXManager>.Instance.FUX_DisableBuildingSelection == false)
                    {
                        DeselectBuildings();
                    }
                }
            }
            else if (isTileItemDragging)
            {
                isTileItemDragging = false;
            }

            for (int i = 0; i < selectedTileItems.Count; i++)
            {
                selectedTileItems[i].UpdateDrawOrder();
                Singleton<TileMap>.Instance.UpdateWallTilesNearLocation(selectedTileItems[i].TileMapBaseLoc);
            }

        }
    }

    private bool IsOnTileMap(Vector2 gridLoc)
    {
        return Singleton<TileMap>.Instance.IsTilePosWithinTileMap((int)gridLoc.x, (int)gridLoc.y);
    }

    /// <summary>
    /// Invokes the first hotspot found on a hit collider's own game object. Parents are not
    /// searched here.
    /// </summary>
    private void ClickBasemapHotspot(ClickClass click)
    {
        ray = Singleton<ELNERO_TileMapCamera>.Instance.MainUnityCamera.ScreenPointToRay(click.position);
        hits = Physics.RaycastAll(ray, Singleton<ELNERO_TileMapCamera>.Instance.MainUnityCamera.farClipPlane, tileItemLayerBitMask);

        BasemapHotspot tile = null;
        if (hits.Length > 0)
        {
            for (int i = 0; i < hits.Length; i++)
            {
                GameObject clickedObj = hits[i].collider.gameObject;
                tile = clickedObj.GetComponent<BasemapHotspot>();
                if (tile != null)
                {
                    break;
                }
            }
        }

        if (tile != null && tile.OnClick != null)
        {
            tile.OnClick.Invoke();
        }
    }

    /// <summary>
    /// Replaces the current selection with newTile, which places the old one through
    /// DeselectBuildings, unless tutorial restrictions block selection or allow only a different
    /// building.
    /// </summary>
    private void SelectNewBuildingTileItem(Building newTile, int clickFingerId, Vector2 clickGridLoc)
    {
        if (Singleton<FUXManager>.Exists() && Singleton<FUXManager>.Instance.FUX_DisableBuildingSelection == true)
        {
            return;
        }

        if (Singleton<FUXManager>.Exists() && Singleton<FUXManager>.Instance.FUX_CanOnlySelectBuilding != null && Singleton<FUXManager>.Instance.FUX_CanOnlySelectBuilding != newTile)
        {
            return;
        }

        if (AreTilesSelected() && selectedTileItems.Contains(newTile) == false)
        {
            DeselectBuildings();
        }

        touchedTileFingerId = clickFingerId;
        UpdateDragTileDelta(newTile, clickGridLoc);
        // tileJustSelected takes SelectBuilding's result, so it stays false when the building
        // refuses selection.
        tileJustSelected = SelectBuilding(newTile); 
    }
     
    /// <summary>
    /// Both the tap and the item's temporary location are snapped to the building grid before
    /// subtracting. For example, if the tap snaps to (12,8) and the item to (10,8), the offset is
    /// (2,0), and dragging keeps the item that far from the finger.
    /// </summary>
    protected void UpdateDragTileDelta(TileItem item, Vector2 clickGridLoc)
    {
        draggingTileDeltaFromBase = Singleton<TileMap>.Instance.SnapRegularTileLocToBuildingTileLoc((int)clickGridLoc.x, (int)clickGridLoc.y) - Singleton<TileMap>.Instance.SnapRegularTileLocToBuildingTileLoc((int)item.TileMapTempLoc.x, (int)item.TileMapTempLoc.y);
    }

    void PlayBuildingPlacementSound(Building building, float delay)
    {
        string buildingType = "RV_Structure_Place";
        string soundFile = string.Empty;

        // The stronghold tag is checked before the wall tag. Any other building, or a specific
        // group missing from MasterAudio, uses the generic placement sound.
        if (building.HasTag("stronghold"))
        {
            soundFile = "RV_Structure_Place_Stronghold";
        }
        else if (building.HasTag("wall"))
        {
            soundFile = "RV_Structure_Place_Wall";
        }

        if (soundFile == string.Empty || MasterAudio.GrabGroup(soundFile, false) == null)
        {
            soundFile = buildingType;
        }

        SoundManager.PlaySoundAndForget(soundFile, delaySoundTime: delay);
    }

    /// <summary>
    /// Commits the selection's temporary locations to the map when all of them are valid, and
    /// otherwise sends every item back to its base location. Drag state and the finger id are reset
    /// either way. The deployment mask is shown when any item's temporary location differed from
    /// its base.
    /// </summary>
    public void PlaceBuildings()
    {
        // Read before the reset below, since placement sounds play only after a drag.
        bool wasDragging = isTileItemDragging;

        touchedTileFingerId = -1;
        draggingTileDeltaFromBase = Vector2.zero;
        isTileItemDragging = false;
        bool tileitemPlaced = false;

        if (IsValidLocation())
        {
            // Every item is removed from the map before any is set, so an item moving into a cell
            // another selected item has just left does not collide with it. Rotations and shifted
            // groups rely on this.
            for (int i = 0; i < selectedTileItems.Count; i++)
            {
                TileItem tileItem = selectedTileItems[i];
                if (tileItem.TileMapBaseLoc != tileItem.TileMapTempLoc)
                {
                    tileitemPlaced = true;
                }
                Singleton<TileMap>.Instance.RemoveTileItemFromLocation(tileItem);
            }

            for (int i = 0; i < selectedTileItems.Count; i++)
            {
                TileItem tileItem = selectedTileItems[i];
                Singleton<TileMap>.Instance.SetTileItemLocation(tileItem, (int)tileItem.TileMapTempLoc.x, (int)tileItem.TileMapTempLoc.y);
            }


            if (wasDragging)
            {
                float delay = 0;

                for (int i = 0; i < selectedTileItems.Count; i++)
                {
                    TileItem newTile = selectedTileItems[i];
                    Building building = newTile as Building;
                    
                    if(building != null)
                    {
                        PlayBuildingPlacementSound(building, delay);
                    }
                    // The delay grows for every item, building or not, so sounds are staggered 0.1
                    // s apart in selection order.
                    delay += 0.1f;
                }
            }

            if (selectedTileItems.Count > 0 && selectedTileItems[0] is Building && (selectedTileItems[0] as Building).HasTag("magic_building"))
            {
                (selectedTileItems[0] as Building).AddMagicBuildingEffect();
            }


            if (selectedTileItems.Count > 0 && selectedTileItems[0] is Building && (selectedTileItems[0] as Building).HasTag("halfling"))
            {
                (selectedTileItems[0] as Building).AddHalfingBuildingEffect();
            }

            // always check to see if you need to turn your wall painting on
            if (Singleton<GameManager>.Exists() && Singleton<GameManager>.Instance.IsInRealmBuilderMode && selectedTileItems.Count == 1 && selectedTileItems[0] is Building && selectedTileItems[0].IsWall &&
                Singleton<GUIRealmBuilderBar>.Exists() && Singleton<GUIRealmBuilderBar>.Instance.IsThereBuildingInInventory((selectedTileItems[0] as Building).Data.templateId, (selectedTileItems[0] as Building).Data.level))
            {
                IsWallPaintingOn = true;
            }
            else if (IsWallPaintingOn)
            {
                IsWallPaintingOn = false;
            }
        }
        else
        {
            for (int i = 0; i < selectedTileItems.Count; i++)
            {
                TileItem tileItem = selectedTileItems[i];
                if (tileItem.TileMapBaseLoc != tileItem.TileMapTempLoc)
                {
                    tileitemPlaced = true;
                }

                // An item whose base location is the builder bar's out-of-play position has no map
                // location to go back to, so in realm builder mode it returns to the bar instead.
                if (Singleton<GameManager>.Exists() && Singleton<GameManager>.Instance.IsInRealmBuilderMode && Singleton<GUIRealmBuilderBar>.Exists() && tileItem.TileMapBaseLoc == GUIRealmBuilderBar.RealmBuilderOutOfPlayBuildingPos)  
                {
                    Singleton<GUIRealmBuilderBar>.Instance.RemoveBuildingFromMap(tileItem, true);  // put it to where it was on the left panel of realm builder
                }  
                else
                {
                    Singleton<TileMap>.Instance.SetTileItemLocation(tileItem, (int)tileItem.TileMapBaseLoc.x, (int)tileItem.TileMapBaseLoc.y);
                }
            }

            if (IsWallPaintingOn)
            {
                IsWallPaintingOn = false;
            }
        }

        if (tileitemPlaced)
        {
            ShowDeploymentMask();
        }
    }

    /// <summary>
    /// Places the selection first unless told not to, then deselects items one at a time.
    /// DeselectBuilding removes each Building from the list, which is what empties it.
    /// </summary>
    public void DeselectBuildings(bool dontPlaceSelectedBuildings = false)
    {
        if (AreTilesSelected())
        {
            if (!dontPlaceSelectedBuildings)
            {
                PlaceBuildings();
            }

            while (selectedTileItems.Count > 0)
            {
                TileItem selected = selectedTileItems[0];
                Building tile = selected as Building;
                if (tile)
                {
                    DeselectBuilding(tile);
                }
            }
        }
    }
     
    /// <summary>
    /// Adds a building to the selection and starts its tweens, validity tint, selection state and
    /// popup. Returns false for null, repairing, refused or already selected buildings.
    /// </summary>
    public bool SelectBuilding(Building bldg, bool isSelectingMultiple = false)
    {
        if (bldg == null || bldg.Data.IsRepairing || !bldg.PreSelect())
        {
            return false;
        }

        // added for mobile return.
        bldg.TweenGrow();
        // The tweens run before the duplicate check, so reselecting a selected building replays
        // them and still returns false.
        bldg.TweenFade();

        if (selectedTileItems.Contains(bldg))
        {
            return false;
        }

        selectedTileItems.Add(bldg);

        // Validity is checked at the base location because a newly selected building has not been
        // moved yet.
        if (Singleton<TileMap>.Instance.ValidateTileItemLocation(bldg, (int)bldg.TileMapBaseLoc.x, (int)bldg.TileMapBaseLoc.y))
        {
            bldg.SetStaticValid();
        }
        else
        {
            bldg.SetStaticInvalid();
        }

        bldg.Select(isSelectingMultiple);

        // Only a single selection shows a popup. Adding a second building removes the first one's
        // popup.
        if (selectedTileItems.Count == 1)
        {
            bldg.ShowSelectionPopup();
        }
        else
        {
            (selectedTileItems[0] as Building).RemoveSelectionPopup();
        }

        // Selecting a wall refreshes neighbouring wall tiles and switches painting on or off.
        // Painting turns on only for a single selected wall with more copies in the inventory.
        if(bldg.IsWall)
        {
            Singleton<TileMap>.Instance.UpdateWallTilesNearLocation(bldg.TileMapBaseLoc);

            // always check to see if you need to turn your wall painting on
            if (Singleton<GameManager>.Exists() && Singleton<GameManager>.Instance.IsInRealmBuilderMode && selectedTileItems.Count == 1 && selectedTileItems[0] is Building && selectedTileItems[0].IsWall &&
                Singleton<GUIRealmBuilderBar>.Exists() && Singleton<GUIRealmBuilderBar>.Instance.IsThereBuildingInInventory((selectedTileItems[0] as Building).Data.templateId, (selectedTileItems[0] as Building).Data.level))
            {
                IsWallPaintingOn = true;
            }
            else if(IsWallPaintingOn)
            {
                IsWallPaintingOn = false;
            }
        }
        return true;
    }

    /// <summary>
    /// Selects a building picked from a builder card so the pressing finger can keep dragging it
    /// straight away. Unlike SelectBuilding it does not check repairs, validates at the temporary
    /// location, never shows a popup, and sets the finger id and grab offset.
    /// </summary>
    public bool SelectBuildingForRealmBuilderModeFromBuildingCard(Building bldg, int clickFingerId, Vector2 clickGridLoc)
    {
        if (bldg == null || !bldg.PreSelect())
        {
            return false;
        }

        if (selectedTileItems.Contains(bldg))
        {
            return false;
        }

        selectedTileItems.Add(bldg);

        if (Singleton<TileMap>.Instance.ValidateTileItemLocation(bldg, (int)bldg.TileMapTempLoc.x, (int)bldg.TileMapTempLoc.y))
        {
            bldg.SetStaticValid();
        }
        else
        {
            bldg.SetStaticInvalid();
        }

        bldg.Select(false, true, true);
        SoundManager.PlaySoundAndForget("RV_Structure_Select_Wall");
        (selectedTileItems[0] as Building).RemoveSelectionPopup();
        touchedTileFingerId = clickFingerId;

        UpdateDragTileDelta(bldg, clickGridLoc);
 

        if (bldg.IsWall)
        {
            Singleton<TileMap>.Instance.UpdateWallTilesNearLocation(bldg.TileMapBaseLoc);
        }
        return true;
    }


    /// <summary>
    /// Undoes SelectBuilding for one building. Deselecting any building while painting is on turns
    /// painting off.
    /// </summary>
    public void DeselectBuilding(Building bldg)
    {
        if (bldg == null || !selectedTileItems.Contains(bldg))
        {
            return;
        }

        selectedTileItems.Remove(bldg);
        bldg.SetStaticNormal();
        bldg.Deselect();
        bldg.RemoveSelectionPopup();

        // added for mobile version
        bldg.TweenEndGrow();
        bldg.TweenEndFade();

        if (bldg.IsWall)
        {
            Singleton<TileMap>.Instance.UpdateWallTilesNearLocation(bldg.TileMapBaseLoc);
        }

        if (IsWallPaintingOn)
        {
            IsWallPaintingOn = false;
        }
    }

    /// <summary>
    /// Walks outward from the start in steps of one building cell (2 tiles) along the row and
    /// selects each connected wall. The start wall is reached back from its neighbours, so a lone
    /// wall selects nothing. Each visited cell is recorded so it is checked only once.
    /// </summary>
    public void SelectRowOfWalls(TileItem start)
    {
        // Any current selection is placed and cleared before the walk starts.
        DeselectBuildings(); 

        Stack<Vector2> locsToVisit = new Stack<Vector2>();
        locsToVisit.Push(start.TileMapBaseLoc + new Vector2(2,0));
        locsToVisit.Push(start.TileMapBaseLoc + new Vector2(-2, 0));
        HashSet<Vector2> visited = new HashSet<Vector2>();

        bool first = true;
        while (locsToVisit.Count > 0)
        {
            Vector2 loc = locsToVisit.Pop();
            Building testingBuilding = GetActiveBuildingAtBaseLoc(loc);

            // The walk spreads only through walls. An empty cell or a non-wall building stops that
            // direction.
            if (testingBuilding && testingBuilding.IsWall)
            {
                if (!selectedTileItems.Contains(testingBuilding) && visited.Add(loc))
                {
                    if (first)
                    {
                        // The first wall is selected as a single selection, and the rest are added
                        // with isSelectingMultiple set.
                        SelectBuilding(testingBuilding);
                        first = false;
                    }
                    else
                    {
                        SelectBuilding(testingBuilding, true);
                    }

                    locsToVisit.Push(loc + new Vector2(2, 0));
                    locsToVisit.Push(loc + new Vector2(-2, 0));
                }
            }
        }
    }

    /// <summary>
    /// Does the same walk as SelectRowOfWalls, but steps 2 tiles up and down instead of sideways.
    /// </summary>
    public void SelectColumnOfWalls(TileItem start)
    {
        DeselectBuildings();

        Stack<Vector2> locsToVisit = new Stack<Vector2>();
        locsToVisit.Push(start.TileMapBaseLoc + new Vector2(0, 2));
        locsToVisit.Push(start.TileMapBaseLoc + new Vector2(0, -2));
        HashSet<Vector2> visited = new HashSet<Vector2>();

        bool first = true;
        while (locsToVisit.Count > 0)
        {
            Vector2 loc = locsToVisit.Pop();
            Building testingBuilding = GetActiveBuildingAtBaseLoc(loc);

            if (testingBuilding && testingBuilding.IsWall)
            {
                if (!selectedTileItems.Contains(testingBuilding) && visited.Add(loc))
                {
                    if (first)
                    {
                        SelectBuilding(testingBuilding);
                        first = false;
                    }
                    else
                    {
                        SelectBuilding(testingBuilding, true);
                    }

                    locsToVisit.Push(loc + new Vector2(0, 2));
                    locsToVisit.Push(loc + new Vector2(0, -2));
                }
            }

        }
    }

    /// <summary>
    /// Null is never selected. Otherwise this checks list membership.
    /// </summary>
    public bool IsTileItemSelected(TileItem tileItem)
    {
        if (tileItem == null)
        {
            return false;
        }

        return selectedTileItems.Contains(tileItem);        
    }

    /// <summary>
    /// Rotates every selected item's temporary location 90 degrees counter-clockwise about the
    /// pivot's temporary location. For example, pivot (10,10) and item (12,10) give a relative
    /// (2,0), which rotates to (0,2), so the item moves to (10,12). The pivot itself stays put.
    /// </summary>
    public void RotateSelectedTiles(TileItem pivot)
    {
        if (selectedTileItems.Contains(pivot) == false)
        {
            return;
        }

        Vector2 pivotTempLoc = pivot.TileMapTempLoc;
        Quaternion ninetyDeg = Quaternion.AngleAxis(90, new Vector3(0, 0, 1));

        for (int i = 0; i < selectedTileItems.Count; i++)
        {
            TileItem tileItem = selectedTileItems[i];
            (tileItem as Building).IsDragging = true;
            Vector2 relativentLoc = tileItem.TileMapTempLoc - pivotTempLoc;
            relativentLoc = ninetyDeg * relativentLoc;
            Vector2 newLoc = pivotTempLoc + relativentLoc;
            Vector2 prevLoc = tileItem.TileMapTempLoc;

            // Rounding removes the small float error the quaternion leaves, such as 1.9999 instead
            // of 2.
            Singleton<TileMap>.Instance.MoveBuildingTileToLocationWithoutSetting(tileItem as Building, Mathf.RoundToInt(newLoc.x), Mathf.RoundToInt(newLoc.y));
            Singleton<TileMap>.Instance.UpdateWallTilesNearLocation(prevLoc);
            Singleton<TileMap>.Instance.UpdateWallTilesNearLocation(tileItem.TileMapTempLoc);
        }

        bool isTileValidLocation = IsValidLocation();

        for (int i = 0; i < selectedTileItems.Count; i++)
        {
            (selectedTileItems[i] as Building).UpdateWallVisual();
            Singleton<TileMap>.Instance.UpdateWallTilesNearLocation(selectedTileItems[i].TileMapTempLoc);
            if (!isTileValidLocation)
            {
                selectedTileItems[i].SetStaticInvalid();
            }
            else
            {
                selectedTileItems[i].SetStaticValid();
            }
        }
        
        // A valid rotation is committed at once. An invalid one is left as a pending drag, so a
        // later release or placement decides it.
        if (isTileValidLocation)
        {
            PlaceBuildings();
        }
        else
        {
            isTileItemDragging = true;
            tileJustMoved = true;
        }
    }
    #endregion
}
