/*
 * Runs an input state in which one building at a time is dragged across the tile map and then
 * confirmed or cancelled with a pair of yes/no popups. SetBuilding starts each placement: it picks
 * a starting tile (continuing a line of earlier placements, a one-shot hint, or the screen
 * centre), searches for a valid spot, selects the building and attaches the popups. The touch
 * callbacks inherited from InputStateTileMapController move the building's temp location and
 * re-validate it, so the yes button stays enabled only on valid tiles. Confirming either commits
 * the building at once (no-worker mode, which can chain through a queue of same-template
 * instances) or waits on a construction request, after which a wall purchase may continue or the
 * state exits. OnExit raises ExitingState with the buildings placed in the session, then clears
 * that state and switches back to the base-building game state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using GameData;
using GarleVel.Realm;

public class BaseInitialBuildingPlacementStateController : InputStateTileMapController
{
    #region Instance
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it refers to the last controller that woke and
    /// becomes null once that one is destroyed.
    /// </summary>
    private static BaseInitialBuildingPlacementStateController instance = null;
    public static BaseInitialBuildingPlacementStateController Instance
    {
        get { return instance; }
        private set { instance = value; }
    }
    protected override void Awake()
    {
        base.Awake();
        instance = this;
    }
    private void OnDestroy()
    {
        instance = null;
    }
    #endregion

    /// <summary>
    /// Event fired when this controller wishes to exit (generally after the player has finished placing buildings).
    /// </summary>
    public event System.EventHandler<ExitStateEventArgs> ExitingState = delegate { };

    /// <summary>
    /// Tracks buildings that were placed by this instance; this will reset every time the placement mode is exited.
    /// </summary>
    private List<BuildingInstance> _placedBuildings = new List<BuildingInstance>();
    /// <summary>
    /// Drives TryToPlaceBuildingInValidLocation: 0 uses the hint or screen centre, 1 uses the last
    /// placement as a hint, more than 1 continues along the recorded direction.
    /// </summary>
    private int placementCount { get { return _placedBuildings.Count; } }

    public HUDYesNoPopup yesNoPrototype;

    /// <summary>
    /// Local offsets applied after SetPopupTransform reparents the popups: yes sits one unit to +x,
    /// no one unit to -x, both 1.5 units up.
    /// </summary>
    public Vector3 yesOffset = new Vector3(1.0f, 1.5f);
    public Vector3 noOffset = new Vector3(-1.0f, 1.5f);

    private HUDYesNoPopup yesButton = null;
    private HUDYesNoPopup noButton = null;

    private Building building = null;
    /// <summary>
    /// True from SetBuilding until PlaceBuildings commits the building; CleanUp nulls building,
    /// which also makes it false.
    /// </summary>
    public bool PlacingNewBuilding { get{ return building != null && !buildingPlaced ; } }

    private bool buildingPlaced = false;

    /// <summary>
    /// Chooses PlaceBuildingImmediately over a construction request in YesClicked; it also gates
    /// EnqueueBuilding and makes CanBuildAnother return false.
    /// </summary>
    private bool noWorker = false;
    /// <summary>
    /// True only while WaitForClickResult awaits the construction request; ClickUpTileItem keeps
    /// the yes button disabled during that time.
    /// </summary>
    private bool awaitingConstruction = false;
    /// <summary>
    /// Inventory item consumed (quantity 1) in YesClicked before placement; null skips consumption.
    /// Chained queue placements pass null, so only the first building uses it.
    /// </summary>
    private GameData.RealmInventoryItem itemUsed = null;
    /// <summary>
    /// Filled only through EnqueueBuilding in no-worker mode and drained one instance per
    /// PlaceBuildingImmediately; OnExit empties it.
    /// </summary>
    private Queue<BuildingInstance> buildingQueue = new Queue<BuildingInstance>();

    #region Tile System Overrides

    /// <summary>
    /// Checks the temp location the building has been dragged to, not its base location; requires
    /// building to be non-null, which every touch callback assumes.
    /// </summary>
    private bool IsValidLocation()
    {
        return Singleton<TileMap>.Instance.ValidateTileItemLocation(building, (int)building.TileMapTempLoc.x, (int)building.TileMapTempLoc.y) ;
    }

    /// <summary>
    /// A press on the building stores the offset between the touched tile and the building's temp
    /// location, so a drag keeps the grab point under the finger, and records the finger id so only
    /// that finger drags. An enabled popup gets OnPress(true) here; its release and click come in
    /// ClickUpTileItem.
    /// </summary>
    protected override void ClickDownTileItem(ClickClass click)
    {
        if (DidClickHitBuilding(click))
        {
            UpdateDragTileDelta(building, Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(currWorldTouchPos));
            tileJustSelected = true;
            sameTileReselected = true;
            touchedTileFingerId = click.fingerId;
        }

        yesButton.IsEnabled = IsValidLocation();

        HUDYesNoPopup yesno;
        if (DidHitPopup(click, out yesno))
        {
            if (yesno.IsEnabled)
                yesno.OnPress(true);
        }
    }

    /// <summary>
    /// Ends an active drag by re-showing the deployment mask for the building; the yes button stays
    /// disabled while a construction request is pending, and YesClicked only proceeds when that
    /// button is enabled.
    /// </summary>
    protected override void ClickUpTileItem(ClickClass click)
    {
        if (isTileItemDragging == true)
        {
            ShowDeploymentMask(true, new TileItem[] { building });
            isTileItemDragging = false;
        }

        yesButton.IsEnabled = IsValidLocation() && !awaitingConstruction;

        // Fires the click of whichever popup the touch ray hits, before both popups receive
        // OnPress(false) below.
        ProcessYesNoButtons(click);

        if (yesButton.IsEnabled)
            yesButton.OnPress(false);
        if (noButton.IsEnabled)
            noButton.OnPress(false);
    }

    protected override void ClickDragTileItem(ClickClass click)
    {
        // When the FUXManager exists and its FUX_DisableBuildingDragging flag is set, the whole
        // callback is skipped, including the yes-button refresh at the end.
        if (Singleton<FUXManager>.Exists() && Singleton<FUXManager>.Instance.FUX_DisableBuildingDragging )
        {
            return;
        }

        // Only the finger that pressed on the building drags it, and only while something is
        // selected and the map itself isn't being dragged.
        if (touchedTileFingerId == click.fingerId && AreTilesSelected() && !isMapDragging)
        {
            Vector2 tileLoc = Singleton<TileMap>.Instance.GetBuildingTileLocationFromWorldPos(currWorldTouchPos);
            // A drag must start on the building, but once isTileItemDragging is set the finger may
            // leave the footprint and the building keeps following.
            if (!isTileItemDragging && !DidClickHitBuilding(click))
                return;

            isTileItemDragging = true;

            // Subtracts the grab offset: with an offset of (2,0) and the finger over building tile
            // (10,6), the base goes to (8,6).
            tileLoc = tileLoc - draggingTileDeltaFromBase;

            tileLoc = Singleton<TileMap>.Instance.EnsureWorldPosWithinBuildingBounds(tileLoc, building);

            // Acting only when the tile changes updates the valid/invalid tint and tileJustMoved
            // once per step instead of on every drag event.
            if (tileLoc != building.TileMapTempLoc)
            {
                // Updates the temp location that IsValidLocation checks; the map is committed
                // later through SetTileItemLocation in PlaceBuildings.
                Singleton<TileMap>.Instance.MoveBuildingTileToLocationWithoutSetting(building, (int)tileLoc.x, (int)tileLoc.y);

                if (IsValidLocation() )
                {
                    building.SetStaticValid();
                }
                else
                {
                    building.SetStaticInvalid();
                }
                tileJustMoved = true;
            }
        }

        yesButton.IsEnabled = IsValidLocation();
    }

    /// <summary>
    /// Holding a finger on an unselected building adds Time.deltaTime each call and reselects it
    /// after maxclickHoldSelectSecs. Only the first holding finger counts (clickHoldFingerId -1
    /// means none yet), and the timer resets here only when the selection fires.
    /// </summary>
    protected override void ClickStationaryTileItem(ClickClass click)
    {
        if (DidClickHitBuilding(click))
        {
            if (!selectedTileItems.Contains(building))
            {
                if (clickHoldFingerId == -1 || clickHoldFingerId == click.fingerId)
                {
                    clickHoldSelectSecs += Time.deltaTime;
                    clickHoldFingerId = click.fingerId;
                    if (clickHoldSelectSecs >= maxclickHoldSelectSecs)
                    {
                        clickHoldSelectSecs = 0.0f;
                        SelectBuilding();
                    }
                }
            }
        }

        yesButton.IsEnabled = IsValidLocation();
    }

    #endregion

    /// <summary>
    /// Worker placement with no inventory item.
    /// </summary>
    public void SetBuilding(Building b)
    {
        SetBuilding(b, false);
    }

    /// <summary>
    /// Order matters: the field is assigned before TryToPlaceBuildingInValidLocation because
    /// IsValidLocation reads it, and CreatePopups runs before SetPopupTransform, which dereferences
    /// both buttons. A previous building still unplaced is destroyed by CleanUp; a placed one is
    /// left on the map.
    /// </summary>
    public void SetBuilding(Building b, bool placeWithoutWorker, RealmInventoryItem fromItem = null)
    {
        if (building != null)
        {
            CleanUp();
        }

        building = b;

        if(building.HasTag("magic_building"))
        {
            building.Data.SetupNewMagicBuilding();
        }

        buildingPlaced = false;

        noWorker = placeWithoutWorker;
        itemUsed = fromItem;
        selectedTileItems.Clear();

        TryToPlaceBuildingInValidLocation(b);

        // Resets the grab offset against the building's base location for the position just
        // chosen.
        UpdateDragTileDelta(b, building.GetTileMapBaseLoc());

        // False when SelectBuilding refuses, for example when PreSelect returns false.
        tileJustSelected = SelectBuilding();

        CreatePopups();
        SetPopupTransform(b.transform);

        yesButton.IsShowing = true;
        noButton.IsShowing = true;

        yesButton.IsEnabled = IsValidLocation();
    }

    /// <summary>
    /// Returns false for a null building, one already selected, or one whose PreSelect fails.
    /// Otherwise it selects the building and tints it by the validity of its base location, which
    /// at this point is the location chosen by TryToPlaceBuildingInValidLocation.
    /// </summary>
    public bool SelectBuilding()
    {
        if (building == null)
            return false;

        if (selectedTileItems.Contains(building))
            return false;

        if (!building.PreSelect())
            return false;

        building.Start();
        selectedTileItems.Add(building);

        if (Singleton<TileMap>.Instance.ValidateTileItemLocation(building, (int)building.TileMapBaseLoc.x, (int)building.TileMapBaseLoc.y))
        {
            building.SetStaticValid();
        }
        else
        {
            building.SetStaticInvalid();
        }

        building.Select(false, false, false);
        building.TweenGrow(false);
        building.TweenFade(false);
        return true;
    }

    /// <summary>
    /// Also runs with a null building: it then removes nothing meaningful and skips the visual
    /// reset.
    /// </summary>
    public void DeselectBuilding()
    {
        if (selectedTileItems.Contains(building))
        {
            selectedTileItems.Remove(building);
        }

        if (building != null)
        {
            building.SetStaticNormal();
            building.Deselect();
            building.TweenEndGrow();
            building.TweenEndFade();
        }
    }

    /// <summary>
    /// Validity is checked on the current building, then applied to every selected item. When
    /// valid, each item is committed at its temp location and direction is derived from the
    /// previous lastPlacement: last (5,7), now (7,7) gives Southeast. When invalid, items return to
    /// their base locations.
    /// </summary>
    public void PlaceBuildings()
    {
        if (IsValidLocation())
        {
            for (int i = 0; i < selectedTileItems.Count; i++)
            {
                Vector2 tempLoc = selectedTileItems[i].TileMapTempLoc;
                direction = GetDirection(lastPlacement, tempLoc);
                lastPlacement = tempLoc;
                Singleton<TileMap>.Instance.SetTileItemLocation(selectedTileItems[i], (int)tempLoc.x, (int)tempLoc.y);
            }
        }
        else
        {
            for (int i = 0; i < selectedTileItems.Count; i++)
            {
                Singleton<TileMap>.Instance.SetTileItemLocation(selectedTileItems[i], (int)selectedTileItems[i].TileMapBaseLoc.x, (int)selectedTileItems[i].TileMapBaseLoc.y);
            }
        }

        // Drag bookkeeping is reset so the next touch starts a fresh grab.
        buildingPlaced = true;
        touchedTileFingerId = -1;
        draggingTileDeltaFromBase = Vector2.zero;
        isTileItemDragging = false;
    }

    #region Popup management
    private void YesClicked(object sender, System.EventArgs e)
    {
        // The Click event handler cannot yield, so the confirmation runs as a coroutine.
        StartCoroutine(YesClicked());
    }
    /// <summary>
    /// Consumes the item first, if any, behind an in-progress dialog; a failed use shows an
    /// acknowledgement dialog and falls through to the exit branch. With placement allowed, yes is
    /// disabled and either the no-worker path or the construction request runs. When the yes button
    /// is disabled at that point, the else branch logs and exits, and CleanUp destroys the unplaced
    /// building.
    /// </summary>
    private IEnumerator YesClicked()
    {
        bool canPlaceBuilding = true;

        if(itemUsed != null)
        {

            Singleton<ErrorSystemManager>.Instance.ShowInProgressDialog(Localization.Get("inventory.inprogress.title"), Localization.Get("inventory.inprogress.body"), false);

            Realm realm = PlayerDataManager.Instance.GetActiveRealm();
            Coroutine<bool> tryUse = this.StartCoroutine<bool>( realm.InventoryManager.UseItem(itemUsed, 1) );
            yield return tryUse.coroutine;

            canPlaceBuilding = tryUse.Value;
            Singleton<ErrorSystemManager>.Instance.HideInProgressDialog();
            // The acknowledgement dialog is started without waiting, so OnExit below runs while it
            // is showing.
            if (!canPlaceBuilding)
                this.StartCoroutine<bool>(Singleton<ErrorSystemManager>.Instance.ShowAcknowledgementDialog(LanguageManager.TryAndGetLocString("inventory.error.useFailed.title", null) , LanguageManager.TryAndGetLocString("inventory.error.useFailed.body", null) ,LanguageManager.TryAndGetLocString("OK", null) ,true));
        }

        if( canPlaceBuilding &&  yesButton.IsEnabled)
        {
            yesButton.IsEnabled = false;
            if (noWorker)
            {
                PlaceBuildingImmediately();
            }
            else
            {
                awaitingConstruction = true;
                StartCoroutine(WaitForClickResult(building));
            }
        }
        else
        {
            Debug.LogError("Failed to place building.");
            OnExit();
        }
    }

    /// <summary>
    /// Takes the building as a parameter, so the result is applied to the building confirmed here
    /// even if the field changes meanwhile. On success it commits, records the data and either
    /// starts another purchase or exits, marking the realm dirty at high priority. On failure it
    /// re-selects if needed and shows the popups again so the player can adjust and retry.
    /// </summary>
    private IEnumerator WaitForClickResult(Building building)
    {
        Coroutine<bool> result = this.StartCoroutine<bool>(Singleton<BaseBuildingManager>.Instance.constructor.RequestStartConstruction(building.Data));
        yield return result.coroutine;
        awaitingConstruction = false;

        if (result.Value)
        {
            PlaceBuildings();
            building.UpdateSpriteSizes();
            _placedBuildings.Add(building.Data);
            // The state is not exited on this branch, so _placedBuildings keeps this building for
            // the ExitingState event raised by a later OnExit.
            if (CanBuildAnother(building.Data.template))
            {
                StartCoroutine(building.Data.template.InitiatePurchase());
            }
            else
            {
                OnExit();
            }
            PlayerDataManager.Instance.GetActiveRealm().MarkDirty(this, RealmChangedEventArgs.Priority.High);
        }
        else
        {
            // Restores selection and drag mode when the selection was emptied, so the building can
            // be moved again.
            if (selectedTileItems.Count == 0)
            {
                SelectBuilding();
                isTileItemDragging = true;
                buildingPlaced = false;
            }
            SetPopupTransform(building.transform);
            yesButton.IsShowing = true;
            noButton.IsShowing = true;
        }
    }

    private void PlaceBuildingImmediately()
    {
        // Copied to a local because SetBuilding below replaces the field.
        Building building = this.building;
        PlaceBuildings();
        building.UpdateSpriteSizes();
        BuildingManager bm = PlayerDataManager.Instance.GetActiveRealm().BuildingManager;
        // Registers the building with the realm as Operating, stamped with ServerTime.ServerNow,
        // and completes construction, unless the manager already holds its id.
        if (!bm.ContainsBuilding(building.Data.id))
        {
            building.Data.status = BuildingInstance.Status.Operating;
            building.Data.lastActionTime = ServerTime.ServerNow;
            bm.AddBuilding(building.Data);
            Singleton<BaseBuildingManager>.Instance.constructor.CompleteConstruction(building.Data, true, true);
        }
        _placedBuildings.Add(building.Data);
        // CleanUp inside SetBuilding keeps the building just committed because buildingPlaced is
        // true; the realm is marked dirty only after the last building of the chain.
        if (buildingQueue.Count > 0)
        {
            // there was more than one building, keep the placement going
            SetBuilding(Singleton<GameDataLoader>.Instance.MyBuildingFactory.CreateBuilding(buildingQueue.Dequeue()), true, null);
        }
        else
        {
            OnExit();
            PlayerDataManager.Instance.GetActiveRealm().MarkDirty(this, RealmChangedEventArgs.Priority.High);
        }
    }

    private void NoClicked(object sender, System.EventArgs e)
    {
        // Exits without placing; CleanUp destroys the building if it was never placed.
        OnExit();
    }
    #endregion

    #region Object intersections
    protected bool DidClickHitBuilding(ClickClass click)
    {
        // Three tests, in order: a building whose base sits on the touched tile, the touched tile
        // falling inside this building's temp footprint, then a physics ray through
        // click.position. Only this controller's building counts as a hit.
        Vector2 clickGridLoc = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(currWorldTouchPos);

        Building tileItem = Singleton<TileMap>.Instance.GetBuildingTileItemAtBaseLoc(clickGridLoc);

        // Another building on that tile is not a hit; the footprint and ray tests still run.
        if (tileItem == null || tileItem != building)
        {
            if (Singleton<TileMap>.Instance.IsTempLocWithinTileItem(building, clickGridLoc))
            {
                tileItem = building;
            }
        }
        else
        {
            return true;
        }

        if (tileItem == null || tileItem != building)
        {
            ray = Singleton<ELNERO_TileMapCamera>.Instance.MainUnityCamera.ScreenPointToRay(click.position);

            hits = Physics.RaycastAll(ray, Singleton<ELNERO_TileMapCamera>.Instance.MainUnityCamera.farClipPlane, tileItemLayerBitMask);
            if (hits.Length > 0)
            {
                for (int i = 0; i < hits.Length; i++)
                {
                    // Colliders on objects without a parent are skipped.
                    if (hits[i].collider.gameObject.transform.parent != null)
                    {
                        Building hitTileItem = hits[i].collider.gameObject.GetComponentInParents<Building>();
                        if (hitTileItem != null && hitTileItem == building)
                        {
                            tileItem = hitTileItem;
                            break;
                        }
                    }
                }
            }
        }

        if (tileItem == building)
        {
            return true;
        }
        else
        {
            return false;
        }
    }
    
    /// <summary>
    /// Test if the click hits either the yes or no popups. If it hits a popup we save is, otherwise it is null.
    /// This method returns whether or not it hit one of the popups.
    /// </summary>
    private bool DidHitPopup(ClickClass click, out HUDYesNoPopup yesno)
    {
        // Reuses the inherited ray and hits fields. The loop has no break, so if both popups are
        // hit, the last match in the hit array wins.
        yesno = null;
        HUDYesNoPopup temp = null;
        ray = Singleton<ELNERO_TileMapCamera>.Instance.MainUnityCamera.ScreenPointToRay(click.position);

        hits = Physics.RaycastAll(ray, Singleton<ELNERO_TileMapCamera>.Instance.MainUnityCamera.farClipPlane, tileItemLayerBitMask);
        if (hits.Length > 0)
        {
            for (int i = 0; i < hits.Length; i++)
            {
                if (hits[i].collider.gameObject.transform.parent != null)
                {
                    temp = hits[i].collider.gameObject.GetComponentInParents<HUDYesNoPopup>();
                    if (temp == yesButton || temp == noButton)
                    {
                        yesno = temp;
                    }
                }
            }
        }

        return yesno != null;
    }
    
    protected void ProcessYesNoButtons(ClickClass click)
    {
        // check for click for the popup yes or no buttons
        HUDYesNoPopup button;
        // FireClick reaches YesClicked or NoClicked through the Click subscriptions made in
        // CreatePopups.
        if (DidHitPopup(click, out button))
        {
            button.FireClick();
        }
    }

    #endregion
    #region Popup Creation/Management

    /// <summary>
    /// Builds the two popups only once per controller, cloning the prototype, subscribing the
    /// handlers and hiding them. It parks them on this controller until SetBuilding moves them to
    /// the building; touch callbacks dereference both, so this must run first.
    /// </summary>
    private void CreatePopups()
    {
        if (yesButton == null)
        {
            // create yes
            GameObject yesobj = GameObject.Instantiate(yesNoPrototype.gameObject) as GameObject;
            HUDYesNoPopup yes = yesobj.GetComponent<HUDYesNoPopup>();
            yes.Type = HUDYesNoPopup.HUDYesNoPopupType.Yes;
            yes.Click += YesClicked;
            yes.IsShowing = false;

            yesButton = yes;


            // create no
            GameObject noobj = GameObject.Instantiate(yesNoPrototype.gameObject) as GameObject;
            HUDYesNoPopup no = noobj.GetComponent<HUDYesNoPopup>();
            no.Type = HUDYesNoPopup.HUDYesNoPopupType.No;
            no.Click += NoClicked;
            no.IsShowing = false;

            noButton = no;

            SetPopupTransform(this.transform);
        }
    }
    
    private Vector2 GetCurrentScreenCentre()
    {
        // For a 1920x1080 screen this is the screen point (960,540,0), converted to a world point
        // and then to a tile location.
        Vector3 screenCentre = new Vector3(Screen.width, Screen.height) / 2.0f;
        Vector3 vec = Singleton<ELNERO_TileMapCamera>.Instance.MainUnityCamera.ScreenToWorldPoint(screenCentre);
        Vector2 gridCoords = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(vec);
        return gridCoords;
    }

    /// <summary>
    /// Writes the position into the data, the start tile fields and the base location, rebuilds the
    /// footprint, then moves the temp location and commits the building on the map.
    /// </summary>
    private void PutBuildingAtPosition(Building b, Vector2 pos)
    {
        b.Data.mapTilePosX = (int)pos.x;
        b.Data.mapTilePosY = (int)pos.y;
        b.buildingTileStartPosX = (int)pos.x;
        b.buildingTileStartPosY = (int)pos.y;
        b.TileMapBaseLoc = pos;
        b.CreateFootprintAndPerimeter();
        Singleton<TileMap>.Instance.MoveBuildingTileToLocationWithoutSetting(b, (int)pos.x, (int)pos.y);
        Singleton<TileMap>.Instance.SetTileItemLocation(b, (int)pos.x, (int)pos.y);
    }

    /// <summary>
    /// Probes a location without moving the building; the search only calls PutBuildingAtPosition
    /// once a probe succeeds.
    /// </summary>
    private bool TestBuildingPosition(Building b, Vector2 pos)
    {
        bool isValid = Singleton<TileMap>.Instance.ValidateTileItemLocation(b, (int)pos.x, (int)pos.y) ;
        return isValid;
    }

    private bool TryToPlaceBuildingInValidLocation(Building b)
    {
        TileMap tilemap = Singleton<TileMap>.Instance;

        Vector2 loc = Vector2.zero;

        // Continues a line: last placement (7,7), Southeast, base width 2 gives (9,7), then clamps
        // it to the map bounds.
        if (placementCount > 1 && direction != Direction.None)
        {
            loc = lastPlacement + OffsetForDirection(b, direction);
            loc = tilemap.EnsureWorldPosWithinBuildingBounds(loc, b);
        }
        else
        {
            // With exactly one building placed, the last placement overrides any explicit hint as
            // the starting point.
            if (placementCount == 1)
            {
                // we should use the last placement as the default for one more building...
                usePlacementHint = true;
                placementHint = lastPlacement;
            }
            if (usePlacementHint)
            {
                loc = tilemap.EnsureWorldPosWithinBuildingBounds(placementHint, b);
            }
            else
            {
                Vector2 screenCenter = GetCurrentScreenCentre();
                // While the FUXManager is incomplete and its override flag is set, its stored
                // location replaces the screen centre.
                if(Singleton<FUXManager>.Exists() && ! Singleton<FUXManager>.Instance.IsComplete && Singleton<FUXManager>.Instance.FUX_OverridePurchasePlacement)
                {
                    screenCenter = Singleton<FUXManager>.Instance.FUX_OverridePurchasePlacementLoc;
                }
                loc = tilemap.EnsureWorldPosWithinBuildingBounds(screenCenter, b);
            }
            // Cleared on both branches, so a hint from SetPlacementHint is used by one placement
            // only.
            usePlacementHint = false;   // we only use the hint once
        }

        // Moves the start onto odd coordinates: even x shifts down one and even y shifts up one,
        // so (8,6) becomes (7,7). The search below keeps that parity by stepping two tiles.
        if (((int)loc.x % 2) != 1)
        {
            loc = loc - new Vector2(1.0f, 0.0f);
        }
        if (((int)loc.y % 2) != 1)
        {
            loc = loc + new Vector2(0.0f, 1.0f);
        }

        // The building is placed at the candidate even when it is invalid, so a failed search
        // still has a sensible base location.
        PutBuildingAtPosition(b, loc);

        if (IsValidLocation())
        {
            return true;
        }

        Vector2 desiredLocation = loc;

        // Walks an outward square spiral in two-tile steps, with leg lengths 1,1,2,2,…,29,29. From
        // (7,7): (9,7), (9,5), then (7,5), (5,5), (5,7), (5,9), then (7,9) and onward, for up to
        // 870 probes.
        int max = 30;
        bool flip = true;
        for (int offset = 1; offset < max; offset++)
        {
            float dir = flip ? 2 : -2;
            for (int i = 0; i < offset; i++)
            {
                loc.x += dir;
                if (TestBuildingPosition(b, loc))
                {
                    PutBuildingAtPosition(b, loc);
                    return true;
                }
            }
            dir = flip ? -2 : 2;
            for (int i = 0; i < offset; i++)
            {
                loc.y += dir;
                if (TestBuildingPosition(b, loc))
                {
                    PutBuildingAtPosition(b, loc);
                    return true;
                }
            }
            flip = !flip;
        }

        // we can't place it anywhere, so just leave it where it goes to be placed :(
        Singleton<TileMap>.Instance.MoveBuildingTileToLocationWithoutSetting(b, (int)desiredLocation.x, (int)desiredLocation.y);

        return false;
    }

    /// <summary>
    /// Both points are snapped to the building-tile grid before subtracting, matching the
    /// building-tile locations used by ClickDragTileItem.
    /// </summary>
    protected void UpdateDragTileDelta(TileItem item, Vector2 clickGridLoc)
    {
        draggingTileDeltaFromBase = (Singleton<TileMap>.Instance.SnapRegularTileLocToBuildingTileLoc((int)clickGridLoc.x, (int)clickGridLoc.y) - Singleton<TileMap>.Instance.SnapRegularTileLocToBuildingTileLoc((int)item.TileMapTempLoc.x, (int)item.TileMapTempLoc.y));
    }
    #endregion

    private void CleanUp()
    {
        // The popups were parented under the building's transform; moving them back to this
        // controller first keeps them out of the building's destruction.
        DeselectBuilding();
        SetPopupTransform(transform);
        if (building != null)
        {
            // Committed buildings stay on the map; only an unconfirmed one is destroyed.
            if (buildingPlaced == false) Destroy(building.gameObject);
            building = null;
            yesButton.IsShowing = false;
            noButton.IsShowing = false;
        }
    }

    /// <summary>
    /// Called when the state is left from outside; unlike OnExit, it raises no ExitingState event
    /// and does not clear the session lists.
    /// </summary>
    public override void ExitState()
    {
        CleanUp();
        base.ExitState();
    }

    public void OnExit()
    {
        // ToArray takes a copy, so clearing _placedBuildings below does not empty the array the
        // listeners received.
        ExitingState(this, new ExitStateEventArgs(_placedBuildings.ToArray()));

        CleanUp();

        Singleton<InputManager>.Instance.ChangeGameState(GameStates.tilemap_base_building, false);

        _placedBuildings.Clear();
        buildingQueue.Clear();

        noWorker = false;
        itemUsed = null;
    }

    private void SetPopupTransform(Transform t)
    {
        // Both popups must exist; their offsets are applied as local positions after reparenting.
        Singleton<BuildingPopupManager>.Instance.Reparent(t, yesButton);
        yesButton.transform.localPosition = yesOffset;
        Singleton<BuildingPopupManager>.Instance.Reparent(t, noButton);
        noButton.transform.localPosition = noOffset;
    }

    #region Placement

    public class ExitStateEventArgs : System.EventArgs
    {
        public readonly BuildingInstance[] placedBuildings;
        public ExitStateEventArgs(BuildingInstance[] placedBuildings)
        {
            this.placedBuildings = placedBuildings;
        }
    }

    private enum Direction
    {
        None,
        Southeast,
        Southwest,
        Northwest,
        Northeast,
    }

    /// <summary>
    /// Not reset by OnExit, so they carry over between sessions; placementCount restarts at zero,
    /// so direction is only used after two placements in a session.
    /// </summary>
    Vector2 lastPlacement;
    Direction direction;

    Vector2 placementHint;
    bool usePlacementHint = false;

    /// <summary>
    /// Provide a hint as to where the next building should be placed. This hint will only be used once,
    /// afterwards placement logic will revert to its usual pattern.
    /// </summary>
    /// <param name="position">Tile position to use as a hint.</param>
    public void SetPlacementHint(Vector2 position)
    {
        usePlacementHint = true;
        placementHint = position;
    }

    private bool CanBuildAnother(BuildingTemplate template)
    {
        // No-worker sessions never chain purchases; otherwise only wall-tagged templates below the
        // stronghold-level limit continue, for example 10 walls against a limit of 12.
        if (noWorker)
            return false;

        Realm realm = PlayerDataManager.Instance.GetActiveRealm();
        int existingCount = realm.BuildingManager.CountBuildingsByType(template);
        int buildLimit = template.GetBuildLimit( realm.BuildingManager.GetStrongholdLevel() );

        return (existingCount < buildLimit && template.HasTag("wall"));
    }

    /// <summary>
    /// Determines the compass direction between two tile locations.
    /// </summary>
    /// <param name="a">First tile location.</param>
    /// <param name="b">Second tile location.</param>
    /// <returns>Compass direction from 'a' to 'b' (in other words, 'a' + 'direction' ~= 'b').</returns>
    private static Direction GetDirection(Vector2 a, Vector2 b)
    {
        // Only exact axis-aligned unit vectors match. (2,0) normalizes to (1,0) and gives
        // Southeast; (2,2) gives about (0.707,0.707), which sums to 1.414 and returns None. A zero
        // difference normalizes to zero and also returns None.
        Vector2 direction = (b - a).normalized;
        // don't allow long jumps
        if (Mathf.Abs(direction.x + direction.y) - 1.0f > 0.0f)
        {
            return Direction.None;
        }
        if (direction.x == 1.0f)
        {
            return Direction.Southeast;
        }
        if (direction.x == -1.0f)
        {
            return Direction.Northwest;
        }
        if (direction.y == 1.0f)
        {
            return Direction.Southwest;
        }
        if (direction.y == -1.0f)
        {
            return Direction.Northeast;
        }
        return Direction.None;
    }

    /// <summary>
    /// Get the tile offset required to move to an adjacent tile in a given direction. Note that the returned vector will be
    /// dimensions of the provided item (ie. 2x2 footprints will have 2 unit offset).
    /// </summary>
    /// <param name="item">Provides dimensions for movement.</param>
    /// <param name="dir">Direction to move.</param>
    /// <returns>Offset vector.</returns>
    private static Vector2 OffsetForDirection(TileItem item, Direction dir)
    {
        // Steps by the full base size so successive buildings sit edge to edge; None leaves the
        // offset at zero.
        Vector2 offset = new Vector2(0.0f, 0.0f);
        switch (dir)
        {
            case Direction.Southeast:
                offset.x += item.TileBaseSizeX;
                break;
            case Direction.Northwest:
                offset.x -= item.TileBaseSizeX;
                break;
            case Direction.Southwest:
                offset.y += item.TileBaseSizeY;
                break;
            case Direction.Northeast:          
                offset.y -= item.TileBaseSizeY;              
                break;
        }
        return offset;
    }

    #endregion Placement

    public void EnqueueBuilding(BuildingInstance b)
    {
        // Accepted only in no-worker mode while a building with the same template id is being
        // placed; anything else is dropped without notice.
        if (noWorker && building != null && building.Data.templateId == b.templateId)
        {
            buildingQueue.Enqueue(b);
        }
    }
}
