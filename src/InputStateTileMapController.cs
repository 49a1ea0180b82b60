/*
 * Turns per-finger click events into map panning, pinch and scroll zooming, and tile item
 * interaction. Item-specific behaviour goes to subclasses through four abstract hooks, called from
 * ClickDown, ClickStationary, ClickDrag and ClickUp. Each handler first converts the touch to
 * world space with the main camera, and shared flags and finger ids decide which gesture owns the
 * input. Two pinch slots are filled on ClickDown and reassigned on ClickUp as fingers lift, and
 * DoPinchZoom turns the change in their screen distance into camera zoom. The last drag movement
 * is kept so that lifting the final finger can push the camera with easing. A deployment mask
 * helper shows the tile map's visualizer and removes it through a watchdog coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GarleVel.Battle;

public abstract class InputStateTileMapController : InputStateController
{
	public float maxclickHoldSelectSecs = 0.4f;
	/// <summary>
	/// Finger id of a hold gesture; -1 means none, and ClickDown, ClickDrag and ClickUp clear it
	/// when that finger presses, moves or lifts.
	/// </summary>
	protected int clickHoldFingerId = -1;
	/// <summary>
	/// Set by ClickDrag when one finger pans the map; ClickUp compares against it to end the pan
	/// and decide on an eased camera push.
	/// </summary>
	protected int mapDraggingFingerId = -1;
	/*
	* Vars for Pinching and zooming
	*/
	protected ClickClass pinchZoomClick1 = new ClickClass();
	protected ClickClass pinchZoomClick2 = new ClickClass();		

	/// <summary>
	/// The isTileItemDragging setter casts every entry to Building, so items placed here must be
	/// Buildings.
	/// </summary>
	protected ELNERO_List<TileItem> selectedTileItems = new ELNERO_List<TileItem>();
	/// <summary>
	/// Movement applied by the last successful DragMap call, used by ClickUp as the push distance.
	/// </summary>
	protected Vector3 dragDistanceDelta = Vector3.zero;
	/// <summary>
	/// How long the panning finger must rest before the stored drag is discarded, so lifting after
	/// a pause does not fling the camera.
	/// </summary>
	public float dragStationaryDelaySecs = 0.05f;
	/// <summary>
	/// Idle seconds after the last scroll tick before ProcessNoInput ends the scroll zoom.
	/// </summary>
	protected float scrollZoomTimeoutLimit = 0.1f;

	/*
	 * Vars for raycasts on tiles/items 
	 */
	public LayerMask tileItemLayer;
	/// <summary>
	/// Integer bitmask copied from tileItemLayer in Start.
	/// </summary>
	protected int tileItemLayerBitMask;
	protected Ray ray;
	protected RaycastHit[] hits;
	
	protected abstract void ClickDownTileItem (ClickClass click);
	protected abstract void ClickStationaryTileItem (ClickClass click);
	protected abstract void ClickDragTileItem (ClickClass click);
	protected abstract void ClickUpTileItem (ClickClass click);
	
	protected float clickHoldSelectSecs = 0f;
	protected bool isInputInPathDrawingMode = false;
	
	/// <summary>
	/// Counted down by DelayedDeploymentMaskRemoval and re-armed by ShowDeploymentMask while the
	/// mask is already showing.
	/// </summary>
	protected float deployMaskEndWatchdog = 0f; // Just a time out to make sure the UI map is removed, if something goes wrong with the delayed co-routine
	
	private bool _dragging = false;
	/// <summary>
	/// Setting this copies the value to IsDragging on every selected item.
	/// </summary>
	protected bool isTileItemDragging {
		
		get {
			return _dragging;
		} 
		set {
			_dragging = value;
			for(int i = 0; i < selectedTileItems.Count; ++i) {
				(selectedTileItems[i] as Building).IsDragging = value;
			}
		}
	}
	
	protected bool isMapDragging = false;

	protected bool isMapZooming = false;
	protected bool mapJustMoved = false;
	protected bool tileJustMoved = false;
	protected bool tileJustSelected = false;
	protected bool sameTileReselected = false;
	protected bool wasMultiTouching = false;
	/// <summary>
	/// Screen distance between the two pinch fingers at the last zoom step; zero means no baseline,
	/// so DoPinchZoom measures one before zooming.
	/// </summary>
	protected float pinchZoomScreenDistance = 0f;
	/// <summary>
	/// The pinch center is captured only when a zoom starts, so the whole zoom anchors on the point
	/// first under the fingers.
	/// </summary>
	protected Vector2 pinchCenterScreenPoint = Vector2.zero;
	protected Vector3 pinchCenterWorldLoc = Vector3.zero;
	protected Vector3 currWorldTouchPos = Vector3.zero;
	protected Vector3 lastWorldTouchPos = Vector3.zero;
	protected Vector3 deltaWorldTouchPos = Vector3.zero;
	protected Vector3 worldDelta;
	protected Vector2 draggingTileDeltaFromBase = Vector2.zero;
	
	
	protected int touchedTileFingerId = -1;
	protected Spell selectedSpell;

	/// <summary>
	/// Frame time of the last camera move; with dragDistanceDelta it sets the speed of the push on
	/// release.
	/// </summary>
	protected float dragTimeSecs;
	/// <summary>
	/// Accumulates while the panning finger is stationary and resets once dragStationaryDelaySecs
	/// is reached.
	/// </summary>
	protected float dragStationaryWaitedSecs;

	public GarleVel.Battle.Warband SelectedWarband { get; protected set; }

	//**------------------------------------------------------------------------------------------------------------**

	public virtual void Start ()
	{
		tileItemLayerBitMask = tileItemLayer.value;
	}

	public override void InitFromTileMap ()
	{
		// This will allow you to setup things like camera defaults or pushes from the TileMap - Unity - Resources section
	}

	public override void ClickDown (ClickClass click)
	{
		// Events are ignored when there is no click, the finger id fails the validity check, or
		// either singleton is missing.
		if (click == null || ClicksFingerIdIsValid(click.fingerId) == false || ELNERO_TileMapCamera.Instance == null || TileMap.Instance == null)
			return;
			
		// Any new touch halts inertial pushing and scripted camera moves, so the user takes direct
		// control.
		if (ELNERO_TileMapCamera.Instance.IsCamPushed == true) // You need to click to stop cam pushing, by the way
		{
			ELNERO_TileMapCamera.Instance.IsCamPushed = false;
		}
		if (ELNERO_TileMapCamera.Instance.IsMovingToPosition) {
			ELNERO_TileMapCamera.Instance.StopMovingToPosition();
		}
		
		// Pinch and zoom centering
		if (pinchZoomClick1 != null && pinchZoomClick1.fingerId == -1) {
			// Slot one is empty (id -1), so this finger becomes the first pinch finger with no
			// baseline yet.
			pinchZoomClick1 = click;
			pinchZoomScreenDistance = 0f;
		}
		else if (((pinchZoomClick1 != null && ClicksFingerIdIsValid(pinchZoomClick1.fingerId)) && (touchCount == 2 || ((pinchZoomClick2 != null) && ClicksFingerIdIsValid(pinchZoomClick2.fingerId)))))
		{
			// A further finger while slot one is valid takes slot two; slot one is refreshed from
			// clicks for its current position and the baseline is measured, e.g. fingers at
			// (100,200) and (400,600) give 500.
			pinchZoomClick2 = click;
			if (clicks[pinchZoomClick1.fingerId] != null)
			{
				pinchZoomClick1 = clicks[pinchZoomClick1.fingerId];
				pinchZoomScreenDistance = Vector2.Distance(pinchZoomClick1.position, pinchZoomClick2.position);
			}
		}
		else if (touchCount == 1)
		{
			// Fallback for a lone touch when neither branch above matched: it takes over slot one.
			pinchZoomClick1 = click;
			pinchZoomScreenDistance = 0f;
		}

		// Per-gesture flags restart with every press.
		mapJustMoved = false;
		tileJustMoved = false;
		tileJustSelected = false;
		sameTileReselected = false;
		wasMultiTouching = false;
		if (touchCount > 1) {
			wasMultiTouching = true;
		}
		
		if (click.fingerId == clickHoldFingerId) { // Is this redundant?
			clickHoldFingerId = -1;
			clickHoldSelectSecs = 0f;
		}
		
		// Last equals current and the delta is zero, so a fresh press carries no movement.
		currWorldTouchPos = ELNERO_TileMapCamera.Instance.MainUnityCamera.ScreenToWorldPoint( new Vector3(click.position.x, click.position.y, 0) );
		lastWorldTouchPos = currWorldTouchPos;
		deltaWorldTouchPos = Vector3.zero;

		// Process crystal clump tap before any other input behaviour
		bool crystalClumpsTapped = DailyBonusManager.Instance.ProcessClickForCrystalClumps(click);

		// A crystal clump tap consumes the press, and subclasses never see it.
		if (!crystalClumpsTapped)
			ClickDownTileItem (click);
	}
	
	
	public override void ClickStationary (ClickClass click)
	{
		if ( click == null || ClicksFingerIdIsValid(click.fingerId) == false || ELNERO_TileMapCamera.Instance == null || TileMap.Instance == null )
			return;
		
		// PRobably more general than I want.  The ClickDragTileItem will call this too, so no need to call here
		if ( isTileItemDragging || isMapDragging || touchCount > 1) {
			// While a drag or multi-touch is active, only the panning finger's rest matters; at
			// the default 0.05 s this takes about three to four frames at 60 fps.
			if (click.fingerId == mapDraggingFingerId) {
				dragStationaryWaitedSecs += Time.deltaTime;
				if (dragStationaryWaitedSecs >= dragStationaryDelaySecs) {
					dragTimeSecs = 0f;
					dragDistanceDelta = Vector3.zero;
					dragStationaryWaitedSecs = 0f;
				}
			}
			
			return;
		}
		
		// A plain hold resets the flags and any stored drag before the subclass hook runs.
		mapJustMoved = false;
		tileJustMoved = false;
		tileJustSelected = false;
		sameTileReselected = false;
		dragTimeSecs = 0f;
		dragDistanceDelta = Vector3.zero;
		dragStationaryWaitedSecs = 0f;
		
		currWorldTouchPos = ELNERO_TileMapCamera.Instance.MainUnityCamera.ScreenToWorldPoint( new Vector3(click.position.x, click.position.y, 0) );
		lastWorldTouchPos = currWorldTouchPos;
		deltaWorldTouchPos = Vector3.zero;
		
		ClickStationaryTileItem (click);
	}
	
	
	public override void ClickDrag (ClickClass click)
	{
		if ( click == null || ClicksFingerIdIsValid(click.fingerId) == false || ELNERO_TileMapCamera.Instance == null || TileMap.Instance == null )
			return;
		
		currWorldTouchPos = ELNERO_TileMapCamera.Instance.MainUnityCamera.ScreenToWorldPoint( new Vector3(click.position.x, click.position.y, 0) );
		// The previous position is rebuilt from position minus deltaPosition, so the difference
		// fed to DragMap is this frame's movement in world units.
		lastWorldTouchPos = ELNERO_TileMapCamera.Instance.MainUnityCamera.ScreenToWorldPoint( new Vector3(click.position.x - click.deltaPosition.x, click.position.y - click.deltaPosition.y, 0) );
		
		if (click.fingerId == clickHoldFingerId) { // Is this redundant?
			clickHoldFingerId = -1;
			clickHoldSelectSecs = 0f;
		}
		
		// The subclass runs first so it can start an item drag or path drawing, and either one
		// blocks map panning and zooming below.
		ClickDragTileItem (click);
		
		// One finger pans; two or more pinch zoom, and the first zoom frame passes true so the
		// pinch center is captured.
		if ((!isTileItemDragging && !isInputInPathDrawingMode) && touchCount == 1) {
			mapDraggingFingerId = click.fingerId;
			isMapDragging = true;
			DragMap (currWorldTouchPos, lastWorldTouchPos);
		}
		else if ((!isTileItemDragging && !isInputInPathDrawingMode) && touchCount >= 2) {
			if (isMapZooming == false) {
				isMapZooming = true;
				DoPinchZoom ( true );
			}
			else {
				DoPinchZoom ();
			}
		}
	}
	
	
	public override void ClickUp (ClickClass click)
	{
		if ( click == null || ClicksFingerIdIsValid(click.fingerId) == false || ELNERO_TileMapCamera.Instance == null || TileMap.Instance == null )
			return;
		
		currWorldTouchPos = ELNERO_TileMapCamera.Instance.MainUnityCamera.ScreenToWorldPoint( new Vector3(click.position.x, click.position.y, 0) );
		lastWorldTouchPos = currWorldTouchPos;
		deltaWorldTouchPos = Vector3.zero;
		
		ClickUpTileItem (click);
		
		// Bounce back only when a zoom that moved the map ends with fewer than two fingers down.
		if (isMapZooming && mapJustMoved && touchCount < 2) {
			DoZoomBounceBack();
		}

		// The lifted finger's slot is replaced by an empty click with id -1.
		clicks[click.fingerId] = new ClickClass();
		clicks[click.fingerId].fingerId = -1;
		mapJustMoved = false;
		tileJustMoved = false;
		tileJustSelected = false;
		sameTileReselected = false;
		if (touchCount < 2) {
			wasMultiTouching = false;
			isMapZooming = false;
		}
		
		if (click.fingerId == mapDraggingFingerId) {
			isMapDragging = false;
			mapDraggingFingerId = -1;
			
			// The camera is pushed only when the last finger lifts and a nonzero drag survived,
			// i.e. the finger was not resting long enough to clear it.
			if (touchCount == 0 &&
				dragTimeSecs > 0f &&
				dragDistanceDelta != Vector3.zero) {
				
				ELNERO_TileMapCamera.Instance.PushCameraWithEasing( dragDistanceDelta, dragTimeSecs );
			}
				
			dragTimeSecs = 0f;
			dragDistanceDelta = Vector3.zero;
			dragStationaryWaitedSecs = 0f;
		}
		
		if (click.fingerId == clickHoldFingerId) {
			clickHoldFingerId = -1;
			clickHoldSelectSecs = 0f;
		}
		
		
		// Rework paths, reset zoom distance, etc
		if (pinchZoomClick1 != null && pinchZoomClick1.fingerId == click.fingerId) {
			// The lifted finger was pinch slot one: slot two is promoted, and if two or more
			// touches remain another finger fills slot two with a fresh baseline, so the zoom
			// continues without a jump.
			pinchZoomClick1 = new ClickClass();
			pinchZoomClick1.fingerId = -1;
			pinchZoomScreenDistance = 0f;
			mapJustMoved = true;
			
			if (pinchZoomClick2 != null && ClicksFingerIdIsValid(pinchZoomClick2.fingerId)) {
				pinchZoomClick1 = pinchZoomClick2;
			}
			
			if (touchCount >= 2) {
				foreach(Touch touch in Input.touches) {
					if (touch.fingerId != pinchZoomClick1.fingerId && touch.fingerId != click.fingerId) {
						pinchZoomClick2 = new ClickClass();
						pinchZoomClick2.fingerId = touch.fingerId;
						pinchZoomClick2.position = touch.position;
						pinchZoomScreenDistance = Vector2.Distance(pinchZoomClick1.position, pinchZoomClick2.position);
						break;
					}
				}
			}
		}
		// Same for slot two, except no promotion is needed.
		if (pinchZoomClick2 != null && pinchZoomClick2.fingerId == click.fingerId) {
			pinchZoomClick2 = new ClickClass();
			pinchZoomClick2.fingerId = -1;
			pinchZoomScreenDistance = 0f;
			mapJustMoved = true;
			
			if (touchCount >= 2) {
				foreach(Touch touch in Input.touches) {
					if (touch.fingerId != pinchZoomClick1.fingerId && touch.fingerId != click.fingerId) {
						pinchZoomClick2 = new ClickClass();
						pinchZoomClick2.fingerId = touch.fingerId;
						pinchZoomClick2.position = touch.position;
						pinchZoomScreenDistance = Vector2.Distance(pinchZoomClick1.position, pinchZoomClick2.position);
						break;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Returns every click slot, counter, flag and timer to the no-touch state, including
	/// touchCount.
	/// </summary>
	public void ResetAllTouchVars () {
		
		for (int i = 0; i < clicks.Length; ++i) {
			clicks[i] = new ClickClass();
			clicks[i].fingerId = -1;
		}
		
		mapJustMoved = false;
		tileJustMoved = false;
		tileJustSelected = false;
		sameTileReselected = false;
		touchCount = 0;
		wasMultiTouching = false;
		isMapZooming = false;
		
		isMapDragging = false;
		mapDraggingFingerId = -1;
		
		touchedTileFingerId = -1;
		
		dragTimeSecs = 0f;
		dragDistanceDelta = Vector3.zero;
		dragStationaryWaitedSecs = 0f;
		
		clickHoldFingerId = -1;
		clickHoldSelectSecs = 0f;
		
		pinchZoomClick1 = new ClickClass(); // These are set on ClickDown!  So don't call from something else
		pinchZoomClick1.fingerId = -1;
		pinchZoomClick2 = new ClickClass();	
		pinchZoomClick2.fingerId = -1;
		pinchZoomScreenDistance = 0f;
	}

	public override void MouseScroll ()
	{
		if ( ELNERO_TileMapCamera.Instance == null )
			return;
		
		if (ELNERO_TileMapCamera.Instance.IsZoomEasing)
		{
			ELNERO_TileMapCamera.Instance.IsZoomEasing = false;
		}
		
		// The anchor is captured only when a scroll zoom starts, so consecutive wheel ticks zoom
		// about the same point.
		if (isMapZooming == false) {
			scrollZoomScreenPoint = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
			scrollZoomWorldLoc = ELNERO_TileMapCamera.Instance.MainUnityCamera.ScreenToWorldPoint (scrollZoomScreenPoint); // The enter point in the world
		}

		// Only the sign of the wheel axis is used; each tick zooms by zoomPerPixel.
		if (Input.GetAxis("Mouse ScrollWheel") > 0) { // Scroll Up
			ELNERO_TileMapCamera.Instance.ScrollZoom(ELNERO_TileMapCamera.Instance.zoomPerPixel, scrollZoomWorldLoc, scrollZoomScreenPoint);
		}
		else if (Input.GetAxis("Mouse ScrollWheel") < 0) { // Scroll Down
			ELNERO_TileMapCamera.Instance.ScrollZoom(ELNERO_TileMapCamera.Instance.zoomPerPixel * -1, scrollZoomWorldLoc, scrollZoomScreenPoint);
		}
		mapJustMoved = true;
		isMapZooming = true;
		// Resetting the timeout keeps ProcessNoInput from ending the zoom until scrolling pauses.
		scrollZoomTimeout = 0f;
	}

	protected float scrollZoomTimeout = 0f;
	protected Vector2 scrollZoomScreenPoint;
	protected Vector3 scrollZoomWorldLoc;

	public override void ProcessNoInput ()
	{
		// With the default 0.1 s limit, about six idle frames at 60 fps end a scroll zoom.
		if (isMapZooming && scrollZoomTimeout >= scrollZoomTimeoutLimit) {
			if (mapJustMoved && touchCount < 2) {
				DoZoomBounceBack();
			}
			isMapZooming = false;
			scrollZoomTimeout = 0f;
		}
		else if (isMapZooming){ 
			scrollZoomTimeout += Time.deltaTime;
		}
	}
	
	//----- Some common functions -----//
	protected void DragMap( Vector3 fromWorldPos, Vector3 toWorldPos ) {

		if ( ELNERO_TileMapCamera.Instance == null )
			return;
			
		// from minus to is current minus last touch; DragCam returns the movement it applied, and
		// zero is read as no movement.
		deltaWorldTouchPos = new Vector3(fromWorldPos.x - toWorldPos.x, fromWorldPos.y - toWorldPos.y, 0f);
		if (deltaWorldTouchPos != Vector3.zero) {
			deltaWorldTouchPos = ELNERO_TileMapCamera.Instance.DragCam(deltaWorldTouchPos);
			if (deltaWorldTouchPos != Vector3.zero) { // The cam actually moved something
				mapJustMoved = true;
				
				// Only the latest frame is kept, so the release push reflects the final movement
				// rather than an average.
				dragTimeSecs = Time.deltaTime;
				dragDistanceDelta = deltaWorldTouchPos;
				
			} else if (FUXManager.Exists() && FUXManager.Instance.FUX_DisableMapPanning) {
				// The map counts as moved even though the camera stayed put when FUXManager
				// disables panning.
				mapJustMoved = true;
			}
		}

	}	
	
	/// <summary>
	/// Both slots are refreshed from clicks for current positions; an invalid slot is refilled with
	/// the first or second valid click, and a new baseline makes that step zoom by zero.
	/// </summary>
	protected void DoPinchZoom ( bool isNewZoomStarting = false ) {

		if ( ELNERO_TileMapCamera.Instance == null )
			return;
		
		if (ELNERO_TileMapCamera.Instance.IsZoomEasing)
		{
			ELNERO_TileMapCamera.Instance.IsZoomEasing = false;
		}
		
		bool wasZero = false;
		if (pinchZoomClick1 == null || ClicksFingerIdIsValid(pinchZoomClick1.fingerId) == false) {
			pinchZoomClick1 = FindClickCountX(1);
			wasZero = true;
		}
		else if (pinchZoomClick1 != null && ClicksFingerIdIsValid(pinchZoomClick1.fingerId)) {
			pinchZoomClick1 = clicks[pinchZoomClick1.fingerId];
		}
		if (pinchZoomClick2 == null || ClicksFingerIdIsValid(pinchZoomClick2.fingerId) == false) {
			pinchZoomClick2 = FindClickCountX(2);
			wasZero = true;
		} 
		else if (pinchZoomClick2 != null && ClicksFingerIdIsValid(pinchZoomClick2.fingerId)) {
			pinchZoomClick2 = clicks[pinchZoomClick2.fingerId];
		}
		
		if ( wasZero || pinchZoomScreenDistance == 0f ) {
			if (pinchZoomClick1 != null && pinchZoomClick2 != null) {
				// NOTE: A pinch without a start in this run when one finger is off the screen, will mean both fingers
				//			on the screen will act as the pinch until a new pinch to zero starts
				pinchZoomScreenDistance = Vector2.Distance(pinchZoomClick1.position, pinchZoomClick2.position);
			} 
		}
		
		// Zooming needs two valid, distinct fingers.
		if (pinchZoomClick1 != null && ClicksFingerIdIsValid(pinchZoomClick1.fingerId) &&
			pinchZoomClick2 != null && ClicksFingerIdIsValid(pinchZoomClick2.fingerId) &&
			pinchZoomClick1.fingerId != pinchZoomClick2.fingerId) {
			
			float wtf = Vector2.Distance(pinchZoomClick1.position, pinchZoomClick2.position);
			if (isNewZoomStarting) {
				// The enter point in the world
				pinchCenterScreenPoint = (pinchZoomClick1.position + pinchZoomClick2.position ) / 2;
				pinchCenterWorldLoc = ELNERO_TileMapCamera.Instance.MainUnityCamera.ScreenToWorldPoint(pinchCenterScreenPoint);
			}
				
			// Only the change is sent, e.g. baseline 500 and now 520 passes 20, then 520 becomes
			// the baseline for the next frame.
			ELNERO_TileMapCamera.Instance.PinchZoom(wtf - pinchZoomScreenDistance, pinchCenterWorldLoc, pinchCenterScreenPoint);
			pinchZoomScreenDistance = wtf;
			mapJustMoved = true;
		}
	}
	
	protected void DoZoomBounceBack () {
		
		if (ELNERO_TileMapCamera.Instance != null)
			ELNERO_TileMapCamera.Instance.ZoomBounceBack();
	}
	
	/// <summary>
	/// Returns the count-th valid click in array order, e.g. count 2 with valid entries at 0 and 3
	/// returns clicks[3]; otherwise returns an empty click with id -1 instead of null.
	/// </summary>
	private ClickClass FindClickCountX ( int count ) {
		
		int foundCount = 0;
		int j;
		for (j = 0; j < clicks.Length; ++j) {
			if (clicks[j] != null && ClicksFingerIdIsValid(clicks[j].fingerId)) {
				foundCount++;
				if (foundCount == count) {
					return clicks[j];
				}
			}
		}
		// Return an empty no good id response!
		ClickClass tmp = new ClickClass();
		tmp.fingerId = -1;
		return tmp;
	}
	
	public bool AreTilesSelected() {
		return (selectedTileItems != null && selectedTileItems.Count > 0);
	}
	
	protected void ShowDeploymentMask() {
		ShowDeploymentMask (false, new TileItem[0]);
	}
	
	/// <summary>
	/// Recalculates valid deployment and appends any extra items. It starts the visualizer only if
	/// hidden or fading out, and its completion callback starts the removal coroutine; otherwise it
	/// re-arms the watchdog to extend the display.
	/// </summary>
	protected void ShowDeploymentMask(bool useTempLoc, params TileItem[] extraItems) {
		TileMap tilemap = TileMap.Instance;
		tilemap.CalculateValidDeployment();
		
		if(extraItems != null && extraItems.Length > 0) {
			for(int i = 0; i < extraItems.Length; ++i) {
				tilemap.DeploymentMask.AppendToMask(extraItems[i], useTempLoc);
			}
		}
		
		if(tilemap.deploymentMaskState == TileMap.DeploymentMaskState.None || tilemap.deploymentMaskState == TileMap.DeploymentMaskState.FadeOut) {
			tilemap.BeginDeploymentVisualizer(Singleton<Tweakables>.Instance.UI.deploymentMask.fadeInTime, 
												Singleton<Tweakables>.Instance.UI.deploymentMask.GetRealmFactionColour(GameManager.Instance.CurrentRealm.faction), 
												() => {
				StartCoroutine(DelayedDeploymentMaskRemoval());	
			});
		} else {
			deployMaskEndWatchdog = Singleton<Tweakables>.Instance.UI.deploymentMask.duration; // So we keep refreshing the watchdog timer, to stay away from it!
		}
		
		
	}
	
	/// <summary>
	/// Counts the watchdog down once per frame; repeated ShowDeploymentMask calls reset it, so the
	/// mask stays while they keep coming.
	/// </summary>
	private IEnumerator DelayedDeploymentMaskRemoval() {
		deployMaskEndWatchdog = Singleton<Tweakables>.Instance.UI.deploymentMask.duration;
		while(deployMaskEndWatchdog > 0f) {
			deployMaskEndWatchdog -= Time.deltaTime;
			yield return true;
		}

		if(TileMap.Instance.deploymentMaskState == TileMap.DeploymentMaskState.Visible) {
			// The watchdog may have ended the mask display before our end, so...
			TileMap.Instance.EndDeploymentVisualizer(Singleton<Tweakables>.Instance.UI.deploymentMask.fadeOutTime);
		}
	}

	/// <summary>
	/// Returns the live list the controller mutates, so callers see later changes.
	/// </summary>
	public ELNERO_List<TileItem> SelectedTileItems() {
		return selectedTileItems;
	}
}
