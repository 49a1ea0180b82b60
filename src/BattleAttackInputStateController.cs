using UnityEngine;

using System;

using System.Collections;

using System.Collections.Generic;



using GameData;


using GarleVel.Battle;



using Vectrosity;



public class BattleAttackInputStateController : InputStateTileMapController {

	/// <summary>
	/// Tile position used as "no hold in progress"; it lies far outside any tilemap index, so no
	/// real tile equals it.
	/// </summary>
	static protected Vector2 nullClickForHoldPos = new Vector2(-1000, -1000);	//off the map

	/// <summary>
	/// In seconds. Taps closer together than this are dropped by CanClickOrderBeProcessed.
	/// </summary>
	protected float minDelayBetweenClickOrders = 0.2f;	//minimum time to wait after processing a click order, so that user can't send too many click orders too fast

	protected float lastClickOrderTime = -1;	//last time a click order was processed

	

	protected float maxclickForHoldSecs = 0.4f; //duration of a click before it counts as a hold

	/// <summary>
	/// -99 means no finger; real finger ids are compared against it all through this class.
	/// </summary>
	protected int clickForHoldFingerId = -99; //finger id of finger that was held down

	protected Vector2 clickForHoldPos = nullClickForHoldPos;	//last known tile position that was held

	protected Vector2 clickForHoldStartPos = nullClickForHoldPos;	//starting tile position where click started that was held

	protected float forHoldStartTime;	//time when the current hold started

	protected float clickForHoldSecs;	//how long the current hold has lasted

	protected bool clickHoldThresholdMet;	//has the current hold lasted long enough

	protected float maxclickHoldUnitForPathSecs = 0.07f;	//duration to "drag and touch & hold" down on friendly unit to start pathing drawing

	protected float justDeployedSecs = 0.5f;	//keep looking for drag-start on units that are just deployed for 0.5 seconds before highlighting pathDrawing

	protected int clickHoldUnitForPathFingerId = -99;	//unitfinger id of finger that was held down on a unit

	protected float holdUnitForPathStartTime;	//time when holding down on a unit started

	protected float clickHoldUnitForPathSecs;	//how long the finger has been held down on a unit

	protected Unit clickHoldingOnUnitForPath;	//the unit the finger is held down on

	static public int MAX_VISUAL_PATH_NODES = 100;	//max number of visual path nodes for pathfinding visualization

	protected float visualPathUnitDistance = 0.5f;	//distance from one pathpoint to another point (for line resolution while drawing)

	protected float visualPathUnitDistanceFudgeFactor = 0.01f; //account for floating point calc error

	protected Vector2 firstVisualPathNode = LinkedVisualPathNode.EMPTY_NODE;	//first pathdrawing visual path node

	protected Vector2 prevVisualPathNode = LinkedVisualPathNode.EMPTY_NODE;	//last pathdrawing visual path node, but not the current one

	protected Vector2 lastVisualPathNode = LinkedVisualPathNode.EMPTY_NODE;	//last pathdrawing visual path node, current one

	protected bool isPathSetForMove = true;	//is the channel set to move or attack?

	protected float draggingTargetReticleSize = 3; //size of the moving target reticle

	protected bool isPathForMove = true;	//is the channel set to move or attack?

	/// <summary>
	/// Every 10th drawn path position becomes a hint action; see CreateDrawPointActions.
	/// </summary>
	protected int visualPathingControlPointDistance = 10;	//step between path positions that become path actions

	private bool disableNonMapMovementInput; //for challenges - disables touch input commands for warband and map movement/zoom

	private bool disableTapToTargetInput; //another input disable. for challenges - disables touch input commands for warband to enemies and structures

	public bool DisableNonMapMovementInput {

		get { return disableNonMapMovementInput; }

		set { disableNonMapMovementInput = value; }

	}



	public bool DisableTapToTargetInput {

		get { return disableTapToTargetInput; }

		set { disableTapToTargetInput = value; }

	}



	protected Warband selectedWarbandForDrawing;	//for new pathdrawing, for challenges, dynamically assigned selected warband

	public Warband SelectedWarbandForDrawing {

		get { return selectedWarbandForDrawing; }

	}



	/// <summary>
	/// One node per tile, sized to the tilemap in Start. Each node links to the next drawn tile
	/// through nextX/nextY, and isOccupied stops a path from crossing itself.
	/// </summary>
	protected LinkedVisualPathNode[,] visualPathNodes; //blender of 2D array and pathnode linked-list to make a linked-grid

	protected Vector3 lastPathDrawPoint;	//world position of the last path drawing finger pos

	protected int currentVisualPathNodeCount = 0;	//pathnode count of the pathdrawing so far



	protected GameObject draggingTargetReticle; //dynamically assigned pathdrawing target reticle: red or green

	protected GameObject draggingTargetReticleRed; //pathdrawing target reticle for red / attack

	protected GameObject draggingTargetReticleGreen; //pathdrawing target reticle for green / move

	protected tk2dSpriteAnimator draggingTargetReticleGreenAnimator;

	protected tk2dSpriteAnimator draggingTargetReticleRedAnimator;

	protected TileItem hoveringOverEnemyTile; //the tile that the pathdrawing is over



	protected bool isVisualPathDrawing;	//are we currently drawing a path

	//for new pathdrawing, for challenges...

	public bool IsVisualPathDrawing { get { return isVisualPathDrawing; } }



	//new pathdrawing dynamically assigned materials

	public Material pathDrawingMoveMaterial; //green

	public Material pathDrawingAttackMaterial; //red



	//new pathdrawing, line drawing stuff...

	private string lineLayerName = "BasemapOnly";	//layer for three VectorLines since they're on an orthographic cam

	private int lineLayer;	//the actual layer object VectorLine will use

	private float lineWidth;	//width of the line

	private VectorLine line;	//vectrosity line

	private Color lineOnColor = new Color(1,1,1, 1);	//color of line when initially drawing

	private Color lineOffColor = new Color(1,1,1, 0);	//color of line when faded out

	private float lineFadeTime = 3;	//fade time of line when initially drawing

	private bool isLineStuffInit = false; //determines if we have initialized VectorLine stuff yet

	private bool isLineFading = false;	//a flag used to cancel the fading loop coroutine



	//special checks on OnTouch to avoid passing through certain UI layers that should not allow passthrough

	public LayerMask layerUIBitMask = 0;	//any UI layers inside this LayerMask will block pass-thru when OnTouchClicked

	private Camera GUICamera;	//the camera of GUIManager



	//at startup..

	public override void Start() {

		base.Start();

		// The grid is sized from the TileMap singleton, so this component has to start after the
		// TileMap exists.
		visualPathNodes = new LinkedVisualPathNode[Singleton<TileMap>.Instance.tileNumberX, Singleton<TileMap>.Instance.tileNumberY];

		for (int i = 0; i < visualPathNodes.GetLength(0); i++) {

			for (int j = 0; j < visualPathNodes.GetLength(1); j++) {

				visualPathNodes[i, j] = new LinkedVisualPathNode();

			}

		}

		GUICamera = Singleton<GUIManager>.Instance.GetComponentInChildren<Camera>();

	}

	

	//general button handler for too-frequent pressing

	private bool CanClickOrderBeProcessed() {

		float myTime = Time.time;

		// Time.time starts at 0 and lastClickOrderTime starts at -1, so the first tap passes once
		// 0.2s minus 1 is reached, which is always. The time is stored only when the tap passes.
		if (myTime - lastClickOrderTime >= minDelayBetweenClickOrders) {

			 lastClickOrderTime = myTime;

			 return true;

		}

		return false;

	}



	//running Update while DOWN on a tile

	protected override void ClickDragTileItem(ClickClass click) {



		if (!isVisualPathDrawing || selectedWarbandForDrawing == null || disableNonMapMovementInput) //if we're not drawing, quit

			return;

		

		// A touch on a blocking UI layer, or a drag after the battle ends, cancels every hold and
		// the drawing without issuing an order.
		if (Singleton<GUIBattleState>.Instance.GetState() == GUIBattleState.BattleState.Ended || IsTouchOnUILayerThatShouldNotPassThrough(click)) { //if user is not allowed to click on map, or if this touch is over a UI layer that blocks this touch

			if (IsTouchOnUILayerThatShouldNotPassThrough(click) && isVisualPathDrawing) {	//if this drag is over a UI layer that blocks this touch, and we're still pathdrawing...

				CreateReticle(HUDManager.ReticleType.Illegal, new Vector3(currWorldTouchPos.x, currWorldTouchPos.y, 0));	//create a new "illegal" reticle at the drag position

			}

			clickForHoldFingerId = -99;	//end click for hold

			clickForHoldSecs = 0;

			clickForHoldPos = nullClickForHoldPos;

			clickForHoldStartPos = nullClickForHoldPos;

			clickHoldThresholdMet = false;



			// selectedWarbandForDrawing is set back to the globally selected warband before its
			// nodes are faded, so this needs a warband to be selected.
			selectedWarbandForDrawing = SelectedWarband;

			clickHoldingOnUnitForPath = null;	//end unit hold for path

			clickHoldUnitForPathFingerId = -99;

			clickHoldUnitForPathSecs = 0;



			isVisualPathDrawing = false;	//reset all visual pathdrawing stuff

			isInputInPathDrawingMode = false;

			ClearVisualPathVars();

			selectedWarbandForDrawing.FadeOutAllVisualPathNodesInstantly();

			return;

		}

			

		// While a path is being drawn, only the finger that held the unit may extend it; other
		// fingers' drags are ignored.
		if (isInputInPathDrawingMode && clickHoldUnitForPathFingerId != click.fingerId) {	//if this isn't the same finger that held down on the unit, quit

			return;

		}



		selectedWarbandForDrawing.currentVisualPathDrawPos = currWorldTouchPos;	//always keep the warband updated with exact up-to-date drag position

				

		if (draggingTargetReticle != null) {	//visually move the target reticle to up-to-date drag position

			draggingTargetReticle.transform.position = new Vector3(currWorldTouchPos.x, currWorldTouchPos.y, -2);

		}



		// The lead of a dead warband cannot take orders, so the drawing is ended here instead of
		// at release.
		if (isVisualPathDrawing && !selectedWarbandForDrawing.IsWarbandAlive()) { //if the warband is dead, end drawing for this click

			clickForHoldFingerId = -99;	//end click for hold

			clickForHoldSecs = 0;

			clickForHoldPos = nullClickForHoldPos;

			clickForHoldStartPos = nullClickForHoldPos;

			clickHoldThresholdMet = false;



			clickHoldingOnUnitForPath = null;	//end unit hold for path

			clickHoldUnitForPathFingerId = -99;

			clickHoldUnitForPathSecs = 0;



			isVisualPathDrawing = false;	//reset all visual pathdrawing stuff

			isInputInPathDrawingMode = false;

			ClearVisualPathVars();

			selectedWarbandForDrawing.FadeOutAllVisualPathNodesInstantly();

			return;

		}



		//restart the hold timer when the drag reaches a new tile

		Vector2 gridLoc = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(currWorldTouchPos);

		

		// A drag onto a new tile restarts the move-and-hold timer with this finger, but only while
		// a hold is running (clickForHoldPos is not the off-map marker) and no menu is open.
		if (clickForHoldPos != nullClickForHoldPos && clickForHoldPos != gridLoc && Singleton<GUIBattleState>.Instance.VisibleControls() == GUIBattleState.ControlsVisible.Nothing && SelectedWarband != null && SelectedWarband.IsDeployed() && disableNonMapMovementInput == false) {

			clickForHoldPos = gridLoc;

			clickForHoldFingerId = click.fingerId;

			clickForHoldSecs = 0;

			forHoldStartTime = Time.time;

			clickHoldThresholdMet = false;

		}



		TileItem enemy = SelectEnemyFromRaycast(click);

		Building enemyBuilding = null;

		Unit enemyUnit = null;

		if (enemy is Building) {

			enemyBuilding = (Building)enemy;

		}

		if (enemy is Unit) {

			enemyUnit = (Unit)enemy;

		}

		// The hovered target, the node sprites and the reticle change only when a new targetable
		// enemy comes under the finger. On an untargetable enemy they keep their last state, and
		// the enemy only resets once the raycast finds nothing.
		if (enemy != null && ((enemyBuilding != null && enemyBuilding.IsAlive()) || (enemyUnit != null && enemyUnit.IsAlive()))) {	//if on top of enemy

			if (enemy != hoveringOverEnemyTile && BattleManager.IsTargetable(selectedWarbandForDrawing.LeadUnit, enemy)) {	

				if (hoveringOverEnemyTile != null) {

					hoveringOverEnemyTile.TweenEndGrow();

				}

				hoveringOverEnemyTile = enemy;

				hoveringOverEnemyTile.TweenGrow(false);



				isPathForMove = false;

				SetAllNodeSpritesForAttack();

				SetDraggingTargetReticleForAttack();

			}

		} else if (enemy == null && hoveringOverEnemyTile != null) { //end enemy hovering

			hoveringOverEnemyTile.TweenEndGrow();

			isPathForMove = true;

			if (hoveringOverEnemyTile is Building && !(hoveringOverEnemyTile as Building).IsAlive()) {

				(hoveringOverEnemyTile as Building).MySprite.transform.localPosition = Vector3.zero;	//reset elevation of building after unit moved away

			}

			hoveringOverEnemyTile = null;

			SetAllNodeSpritesForMove();

			SetDraggingTargetReticleForMove();

		}



		Vector2 gridLoc2 = gridLoc; 

		// gridLoc2 is a copy of gridLoc, so both tests match the same tile; the drag adds nothing
		// until it leaves the tile of the newest node.
		if (gridLoc == lastVisualPathNode || gridLoc2 == lastVisualPathNode) { //if drawpoint is still sticking around the last node...

			return;	//...nothing new

		}

		//else find out if we have a new path pointer location

		if (gridLoc.x < 0 || gridLoc.y < 0 || gridLoc.x >= visualPathNodes.GetLength(0) || gridLoc.y >= visualPathNodes.GetLength(1) || visualPathNodes[(int)gridLoc2.x, (int)gridLoc2.y].isOccupied || currentVisualPathNodeCount >= MAX_VISUAL_PATH_NODES) { //if off edge of tilemap, or node already in use, or if total visual path nodes has exceeded max...

			// Out of bounds or on an occupied tile, the path is first stepped toward the finger so
			// it runs as close to the edge or crossing as it can, then ends. At the node cap this
			// step is skipped, because AddVisualPathNode would only add past the cap.
			if (gridLoc.x < 0 || gridLoc.y < 0 || gridLoc.x >= visualPathNodes.GetLength(0) || gridLoc.y >= visualPathNodes.GetLength(1) || visualPathNodes[(int)gridLoc2.x, (int)gridLoc2.y].isOccupied) { //if we're out of bounds, or node is already in use, fill up the path nodes along the line toward the finger...

				Vector3 currPos = lastPathDrawPoint;

				// Steps are visualPathUnitDistance (0.5) long; the 0.01 fudge lets a gap of 0.495
				// still count as a step despite float error. Example: with the finger 1.3 from the
				// last point, two nodes are tried, at 0.5 and 1.0, and the loop stops with 0.3
				// left.
				while (Vector3.Distance(currWorldTouchPos, currPos) > visualPathUnitDistance - visualPathUnitDistanceFudgeFactor) {

					currPos = FindNextV3PointAlongLine(currPos, currWorldTouchPos, visualPathUnitDistance);					

					Vector2 gridLoc3 = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(currPos);

					// The loop stops at the first step that leaves the map or reaches a used tile,
					// so the path never jumps past a gap. The distance test stops a second node on
					// the same spot.
					if (gridLoc3.x >= 0 && gridLoc3.y >= 0 && gridLoc3.x < visualPathNodes.GetLength(0) && gridLoc3.y < visualPathNodes.GetLength(1) && visualPathNodes[(int)gridLoc3.x, (int)gridLoc3.y].isOccupied == false && Vector3.Distance(currPos, lastPathDrawPoint) >= (visualPathUnitDistance - visualPathUnitDistanceFudgeFactor)) {

						AddVisualPathNode(gridLoc3, currPos);

					} else {

						break;

					}

				}

			}



			if (gridLoc.x < 0 || gridLoc.y < 0 || gridLoc.x >= visualPathNodes.GetLength(0) || gridLoc.y >= visualPathNodes.GetLength(1)) {	//if out of bounds, create a new "illegal" reticle at the drag position

				CreateReticle(HUDManager.ReticleType.Illegal, new Vector3(currWorldTouchPos.x, currWorldTouchPos.y, 0));

			}



			// true keeps isInputInPathDrawingMode and the finger id, so the same finger's other
			// events stay ignored until it is lifted.
			TriggerEndPathDrawing(click, true);	//end...

			return;	//...nothing new

		}



		Vector3 currPos2 = lastPathDrawPoint;

		// With no edge or crossing in the way, the path is filled toward the finger in the same
		// 0.5 steps, so a fast swipe leaves no holes between nodes.
		while (Vector3.Distance(currWorldTouchPos, currPos2) > visualPathUnitDistance - visualPathUnitDistanceFudgeFactor) {

			currPos2 = FindNextV3PointAlongLine(currPos2, currWorldTouchPos, visualPathUnitDistance);	

			Vector2 gridLoc3 = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(currPos2);

			if (gridLoc3.x >= 0 && gridLoc3.y >= 0 && gridLoc3.x < visualPathNodes.GetLength(0) && gridLoc3.y < visualPathNodes.GetLength(1) && visualPathNodes[(int)gridLoc3.x, (int)gridLoc3.y].isOccupied == false && Vector3.Distance(currPos2, lastPathDrawPoint) >= (visualPathUnitDistance - visualPathUnitDistanceFudgeFactor)) {

				AddVisualPathNode(gridLoc3, currPos2);

			} else {

				break;

			}

		}

	}

	

	//set all of the warband's visual path node sprites to "move" sprites

	private void SetAllNodeSpritesForMove() {

		if (selectedWarbandForDrawing == null || selectedWarbandForDrawing.VisualPathNodes == null || selectedWarbandForDrawing.VisualPathNodes.Count < 1) {

			return;

		}		

		for (int i = 0; i < selectedWarbandForDrawing.VisualPathNodes.Count; i++) {

			selectedWarbandForDrawing.VisualPathNodes[i].SetSpriteForMove();

		}

	}

	//set all of the warband's visual path node sprites to "attack" sprites

	private void SetAllNodeSpritesForAttack() {

		if (selectedWarbandForDrawing == null || selectedWarbandForDrawing.VisualPathNodes == null || selectedWarbandForDrawing.VisualPathNodes.Count < 1) {

			return;

		}

		for (int i = 0; i < selectedWarbandForDrawing.VisualPathNodes.Count; i++) {

			selectedWarbandForDrawing.VisualPathNodes[i].SetSpriteForAttack();

		}

	}



	//set the moving target reticle to "move" sprites

	private void SetDraggingTargetReticleForMove() {

		if (draggingTargetReticleGreen == null) {

			return;

		}

		if (draggingTargetReticle != null) {

			draggingTargetReticleGreen.transform.position = draggingTargetReticle.transform.position;

			if (draggingTargetReticleGreenAnimator != null && draggingTargetReticleRedAnimator != null) {

				draggingTargetReticleGreenAnimator.SetFrame(draggingTargetReticleRedAnimator.CurrentFrame);

			}

			draggingTargetReticle.SetActive(false);

		}

		draggingTargetReticle = draggingTargetReticleGreen;

		draggingTargetReticle.SetActive(true);

		isPathSetForMove = true;

	}



	//set the moving target reticle to "attack" sprites

	private void SetDraggingTargetReticleForAttack() {

		if (draggingTargetReticleRed == null) {

			return;

		}

		if (draggingTargetReticle != null) {

			draggingTargetReticleRed.transform.position = draggingTargetReticle.transform.position;

			if (draggingTargetReticleGreenAnimator != null && draggingTargetReticleRedAnimator != null) {

				draggingTargetReticleRedAnimator.SetFrame(draggingTargetReticleGreenAnimator.CurrentFrame);

			}

			draggingTargetReticle.SetActive(false);

		}

		draggingTargetReticle = draggingTargetReticleRed;

		draggingTargetReticle.SetActive(true);

		isPathSetForMove = false;

	}



	private Vector3 FindNextV3PointAlongLine(Vector3 p1From, Vector3 p2To, float dist) {

		// Steps dist from p1From toward p2To. If the two points are equal the normalized vector is
		// zero and the point does not move.
		Vector3 p = p1From - p2To;

		return p1From - (p.normalized * dist);

	}

	

	/****************************************************************************************************/

	/***new very important pathdrawing methods

	/****************************************************************************************************/	

	//occupies the node at this tile, links it to the previous node and shows it on the warband

	private void AddVisualPathNode(Vector2 tile, Vector3 worldPos) {

		if (selectedWarbandForDrawing == null) {

			return;

		}

		Vector2 gridLoc = tile;

		if (gridLoc.x < 0 || gridLoc.y < 0 || gridLoc.x >= visualPathNodes.GetLength(0) || gridLoc.y >= visualPathNodes.GetLength(1)) { //off edge of tilemap

			return;

		}



		// A tile is used once per path; this is what ends the drawing when the path crosses
		// itself.
		if (visualPathNodes[(int)gridLoc.x, (int)gridLoc.y].isOccupied) { //don't occupy a node that's already occupied

			return;

		}

		

		visualPathNodes[(int)gridLoc.x, (int)gridLoc.y].Occupy(gridLoc, worldPos);



		// Links the previous tail to this tile. The first node has no previous tail, so nothing
		// links to it.
		if (lastVisualPathNode != LinkedVisualPathNode.EMPTY_NODE) {

			visualPathNodes[(int)lastVisualPathNode.x, (int)lastVisualPathNode.y].nextX = (int)gridLoc.x;

			visualPathNodes[(int)lastVisualPathNode.x, (int)lastVisualPathNode.y].nextY = (int)gridLoc.y;

		}



		// prevVisualPathNode keeps the tile before the tail; an order sent from an off-map release
		// uses the tail as its tile.
		prevVisualPathNode = lastVisualPathNode;

		lastVisualPathNode = gridLoc;

		lastPathDrawPoint = worldPos;

		currentVisualPathNodeCount++;

		if (currentVisualPathNodeCount == 1) {

			firstVisualPathNode = gridLoc;

		}

		

		//now that we've created our new pathnode, show an entire new visualpath node!

		if (currentVisualPathNodeCount == 1) {

			// true on the first node tells the warband a new drawing has started.
			selectedWarbandForDrawing.ShowVisualPathNodesForDrawing(new Vector3(worldPos.x, worldPos.y, -2), true, isPathForMove); //impt!

		} else {

			selectedWarbandForDrawing.ShowVisualPathNodesForDrawing(new Vector3(worldPos.x, worldPos.y, -2), false, isPathForMove); //impt!

		}

	}



	//empty all the path drawing VARS (and hide the target reticle)

	private void ClearVisualPathVars() {

		// Every node is cleared on the whole map, so the cost grows with map size on each clear.
		for (int i = 0; i < visualPathNodes.GetLength(0); i++) {

			for (int j = 0; j < visualPathNodes.GetLength(1); j++) {

				visualPathNodes[i, j].Clear();

			}

		}



		currentVisualPathNodeCount = 0;

		firstVisualPathNode = LinkedVisualPathNode.EMPTY_NODE;

		prevVisualPathNode = LinkedVisualPathNode.EMPTY_NODE;

		lastVisualPathNode = LinkedVisualPathNode.EMPTY_NODE;

		

		if (draggingTargetReticle != null) {

			draggingTargetReticle.SetActive(false);

		}

		if (hoveringOverEnemyTile != null) {

			hoveringOverEnemyTile.TweenEndGrow();

			hoveringOverEnemyTile = null;

		}

		isPathForMove = true;



		if (selectedWarbandForDrawing != null && selectedWarbandForDrawing.VisualPathNodePositions != null) {

			selectedWarbandForDrawing.VisualPathNodePositions.Clear();

		}

	}



	//end drawing, when finger is up or we're out of bounds

	private void TriggerEndPathDrawing(ClickClass click, bool keepPathDrawingInputSet = false) {

		//send the final order command to the warband

		if (firstVisualPathNode != LinkedVisualPathNode.EMPTY_NODE && currentVisualPathNodeCount > 0) {

			ProcessWarbandTouchCommand(click, true);

		}

		if (selectedWarbandForDrawing == null) {

			return;

		}

		//do a flash, if red we're an attack and if green we're a move channel

		if (isPathSetForMove && disableTapToTargetInput == false) {

			DrawLineAndFadeOut(pathDrawingMoveMaterial);

			selectedWarbandForDrawing.FadeOutAllVisualPathNodesInstantly();

		} else if (isPathSetForMove == false) {

			DrawLineAndFadeOut(pathDrawingAttackMaterial);

			selectedWarbandForDrawing.FadeOutAllVisualPathNodesInstantly();

		} else if (disableTapToTargetInput) {	//if input is disabled, only fade out the path nodes

			selectedWarbandForDrawing.FadeOutAllVisualPathNodesInstantly();

		}



		clickForHoldFingerId = -99;	//end click for hold

		clickForHoldSecs = 0;

		clickForHoldPos = nullClickForHoldPos;

		clickForHoldStartPos = nullClickForHoldPos;

		clickHoldThresholdMet = false;



		clickHoldingOnUnitForPath = null;	//end unit hold for path

		clickHoldUnitForPathSecs = 0;



		isVisualPathDrawing = false;	

		// On release the finger's drawing mode ends. An edge or crossing end passes true and keeps
		// it, so the finger cannot start a new drawing until it lifts.
		if (keepPathDrawingInputSet == false) {

			isInputInPathDrawingMode = false;

			clickHoldUnitForPathFingerId = -99;

		}

		ClearVisualPathVars();

	}

	

	//draws the path line in the color that fits the order

	public void DrawLineForOrderAndFadeOut(Order order) {

		if (order == null)

			return;



		if (order is AttackOrder) {

			DrawLineAndFadeOut(pathDrawingAttackMaterial);

		} else {

			DrawLineAndFadeOut(pathDrawingMoveMaterial);

		}



	}



	private void DrawLineAndFadeOut(Material lineMat) {

		// A spline needs two or more points; with fewer, nothing is drawn and any fade already
		// running goes on.
		if (selectedWarbandForDrawing == null || selectedWarbandForDrawing.VisualPathNodePositions == null || this.line == null || selectedWarbandForDrawing.VisualPathNodePositions.Count < 2) { //not enough drawn stuff (not 2 draw points), just quit

			return;

		}



		// Stops a running fade first, so the new line starts at full colour instead of being
		// dimmed by the old fade.
		HideLine();



		// The GUI camera is set on every draw, because the viewport may have been resized since
		// the last draw.
		VectorLine.SetCamera3D(Singleton<GUIManager>.Instance.GetComponentInChildren<Camera>());	//make sure camera is correct in case of viewport resizing

		VectorLine.vectorLayer3D = lineLayer;



		line.SetColor(lineOnColor);

		line.active = true;

		line.sortingLayerID = 0;

		line.sortingOrder  = 1;

		if (lineMat != null) {

			line.material = lineMat;

		}



		line.lineWidth = lineWidth;

		line.MakeSpline(selectedWarbandForDrawing.VisualPathNodePositions.ToArray()); //drawing is now complete

		line.Draw3D();

		// Started by name so HideLine can stop it by name; StopCoroutine with a string stops only
		// coroutines started with a string.
		StartCoroutine("FadeOutLineCoroutine");	//beginning line fadeout operation...

	}



	private void HideLine() {

		StopCoroutine("FadeOutLineCoroutine");

		isLineFading = false;

		if (this.line != null) {

			this.line.SetColor(lineOffColor);

			this.line.active = false;

		}

	}



	//fading-out the line, called from DrawLineAndFadeOut (by performing a StartCoroutine-ordered method)

	private IEnumerator FadeOutLineCoroutine() {

		// isLineFading stops a second fade from running on the same line.
		if (isLineFading || this.line == null) {	//if already fading, then no need for coroutine

			yield break;

		}

		float fadeTime = 0;	//progress count-up

		isLineFading = true;	//flag to later on cancel the coroutine-based fading

		// EaseOutQuad maps the elapsed time over the 3s lineFadeTime to the lerp amount; the loop
		// ends when the colour reaches fully transparent or when HideLine clears the flag.
		while (isLineFading && this.line.color != lineOffColor) {	//fading in progress... (must not have been canceled)

			fadeTime += Time.deltaTime;

			this.line.SetColor(Color.Lerp(lineOnColor, lineOffColor, EasingUtils.EaseOutQuad(0, 1, fadeTime, lineFadeTime)));

			yield return 0;	//repeat loop in a frame

		}

		isLineFading = false;	//done fading

		this.line.active = false;

	}



	/****************************************************************************************************/

	/***END OF new very important pathdrawing methods

	/****************************************************************************************************/	

	

	//when pressed down

	protected override void ClickDownTileItem(ClickClass click) {



		// While a menu is open, a press neither starts a hold nor starts path drawing.
		if (Singleton<GUIBattleState>.Instance.VisibleControls() != GUIBattleState.ControlsVisible.Nothing || disableNonMapMovementInput) { //if other controls are visible, don't allow click down for warband actions

			return;

		}

		if (Singleton<GUIBattleState>.Instance.GetState() == GUIBattleState.BattleState.Ended) { //if not in battle, don't allow click down actions

			clickForHoldFingerId = -99;	//end ALL possible click events for hold

			clickForHoldSecs = 0;

			clickForHoldPos = nullClickForHoldPos;

			clickForHoldStartPos = nullClickForHoldPos;

			clickHoldThresholdMet = false;



			selectedWarbandForDrawing = SelectedWarband;

			clickHoldingOnUnitForPath = null;	//end unit hold for path

			clickHoldUnitForPathFingerId = -99;

			clickHoldUnitForPathSecs = 0;



			isVisualPathDrawing = false;	//reset all visual pathdrawing stuff

			isInputInPathDrawingMode = false;

			ClearVisualPathVars();

			return;

		}



		// A second finger cannot start anything while the first finger is drawing a path.
		if (isInputInPathDrawingMode && clickHoldUnitForPathFingerId != click.fingerId) { //if finger was already holding down on a friendly unit, don't do a line for this new different click

			return;

		}

		

		Vector2 gridLoc = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(currWorldTouchPos);

		

		//1) first check holding down on a friendly unit

		Unit clickedOnFriendlyUnit = GetActiveFriendlyUnitAtBaseLoc(gridLoc);

		// The tile lookup may miss a tall unit sprite drawn over a neighbouring tile, so a raycast
		// is also tried.
		if (clickedOnFriendlyUnit == null) { //the tile lookup may miss the top of a unit, so also use a raycast

			clickedOnFriendlyUnit = SelectFriendlyUnitsInAnyWarbandFromRaycast(click);

		}

		bool isHoldingOnUnit = false;

		if (clickedOnFriendlyUnit != null) { //clicked on a unit

			// A press on a unit takes over only if no other finger is holding a unit; pressing
			// again with the same finger starts over.
			if (clickHoldingOnUnitForPath == null || clickHoldUnitForPathFingerId == click.fingerId) { //if we're not already holding on a unit, or our finger already holded a unit...

				selectedWarbandForDrawing = clickedOnFriendlyUnit.ActiveWarband;

				clickHoldingOnUnitForPath = clickedOnFriendlyUnit; //keep track of the unit we're holding on

				clickHoldUnitForPathFingerId = click.fingerId;

				clickHoldUnitForPathSecs = 0;

				holdUnitForPathStartTime = Time.time;	//start count up of unit holding for pathdrawing



				ClearVisualPathVars(); //always clear existing path visual nodes and path variables when starting a new path click

				isHoldingOnUnit = true; //skip the reset below, since we want to hold on a warband even though it's not the selected one

			}

		}

		//1.5) if clicked on a space that is not a unit, disable drawing mode

		if (!isHoldingOnUnit && (clickHoldingOnUnitForPath == null || clickHoldUnitForPathFingerId == click.fingerId)) {

			selectedWarbandForDrawing = SelectedWarband;

			clickHoldingOnUnitForPath = null;	//end unit hold for path

			clickHoldUnitForPathFingerId = -99;

			clickHoldUnitForPathSecs = 0;



			isVisualPathDrawing = false;	//reset all visual pathdrawing stuff

			isInputInPathDrawingMode = false;



			ClearVisualPathVars();

		}

		



		//2) start holding down for warband movement if there's no building or enemy here

		TileItem active = GetActiveBuildingAtBaseLoc(gridLoc);

		if (active == null) {

			active = SelectEnemyFromRaycast(click);

		}

		bool isHoldStarted = false;

		if (active == null) {

			// A hold owned by another finger is left alone; the same finger may start it again.
			if (clickForHoldFingerId == -99 || clickForHoldFingerId == click.fingerId) { //don't ever start a process with occupied variables, but continue it as well...

				if (Singleton<GUIBattleState>.Instance.VisibleControls() == GUIBattleState.ControlsVisible.Nothing && SelectedWarband != null && SelectedWarband.IsDeployed() && disableNonMapMovementInput == false) {

					clickForHoldPos = gridLoc;

					clickForHoldStartPos = gridLoc;

					clickForHoldFingerId = click.fingerId;

					clickForHoldSecs = 0;

					forHoldStartTime = Time.time;

					clickHoldThresholdMet = false;

					isHoldStarted = true;

				}

			}

		}

		// Any hold owned by this finger, or by no finger, is cleared when no new hold starts.
		if (!isHoldStarted && (clickForHoldFingerId == -99 || clickForHoldFingerId == click.fingerId)) { //else end any hold of this finger

			clickForHoldFingerId = -99;	//end click for hold

			clickForHoldSecs = 0;

			clickForHoldPos = nullClickForHoldPos;

			clickForHoldStartPos = nullClickForHoldPos;

			clickHoldThresholdMet = false;

		}

	}

	//ON STATIONARY - per frame while holding still

	protected override void ClickStationaryTileItem(ClickClass click) {



		if (Singleton<GUIBattleState>.Instance.VisibleControls() != GUIBattleState.ControlsVisible.Nothing || selectedWarbandForDrawing == null || disableNonMapMovementInput) {

			return;

		}

		if (Singleton<GUIBattleState>.Instance.GetState() == GUIBattleState.BattleState.Ended) {	//if we are no longer in battle, do not allow...

			clickForHoldFingerId = -99;	//end ALL possible click events for hold

			clickForHoldSecs = 0;

			clickForHoldPos = nullClickForHoldPos;

			clickForHoldStartPos = nullClickForHoldPos;

			clickHoldThresholdMet = false;



			selectedWarbandForDrawing = SelectedWarband;

			clickHoldingOnUnitForPath = null;	//end unit hold for path

			clickHoldUnitForPathFingerId = -99;

			clickHoldUnitForPathSecs = 0;



			isVisualPathDrawing = false;	//reset all visual pathdrawing stuff

			isInputInPathDrawingMode = false;

			ClearVisualPathVars();

			return;

		}



		if (isInputInPathDrawingMode && clickHoldUnitForPathFingerId != click.fingerId) {	//if this isn't the same finger that held down on the unit, quit

			return;

		}



		// The unit-hold timer counts only before drawing starts; after that the same finger's
		// stationary frames drive the move-and-hold check below.
		if (clickHoldingOnUnitForPath != null && clickHoldingOnUnitForPath.IsAlive() && isVisualPathDrawing == false && clickHoldUnitForPathFingerId == click.fingerId) { //if we're holding on an alive unit AND NOT in pathdrawing state...

			ClickStationarySelectUnit(click, clickHoldingOnUnitForPath, Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(currWorldTouchPos));

		}

		//2) if we are holding for a longer hold with the same finger, count it up

		else if (clickHoldThresholdMet == false && clickForHoldPos != nullClickForHoldPos && clickForHoldFingerId == click.fingerId && Singleton<GUIBattleState>.Instance.VisibleControls() == GUIBattleState.ControlsVisible.Nothing) {

			clickForHoldSecs = Time.time - forHoldStartTime;

			clickForHoldFingerId = click.fingerId;



			if (clickForHoldSecs >= maxclickForHoldSecs) {

				Vector2 gridLoc = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(currWorldTouchPos);

				TileItem active = GetActiveBuildingAtBaseLoc(gridLoc);

				if (active == null) {

					active = SelectEnemyFromRaycast(click);

				}

				bool isHoldStarted = false;

				// A hold counts only on empty ground or on a dead building; a live building or a
				// raycast enemy restarts the timer on this tile.
				if (active == null || (active is Building && !(active as Building).IsAlive())) { //only for no target, or a dead building

					// While drawing, the hold cannot trigger on the tile where it started, so the
					// drag that begins a path is not read as move-and-hold.
					if (!isVisualPathDrawing || clickForHoldPos != clickForHoldStartPos) { //don't work for pathdrawing UNLESS this hold is on a new position other than where the hold started

						clickHoldThresholdMet = true;

						clickForHoldSecs = 0;

						//during pathdrawing, apply a reticle here

						if (isVisualPathDrawing) {

							CreateReticle(HUDManager.ReticleType.MoveAndHold, new Vector3(currWorldTouchPos.x, currWorldTouchPos.y, 0));

						}

						isHoldStarted = true;

					}

				}

				// The hold failed, so the timer restarts here; a later frame on the same tile can
				// still reach the threshold.
				if (!isHoldStarted) {

					//re-override our current click values since we can't hold after all...

					clickForHoldPos = gridLoc;

					clickForHoldStartPos = gridLoc;

					clickForHoldFingerId = click.fingerId;

					clickForHoldSecs = 0;

					forHoldStartTime = Time.time;

					clickHoldThresholdMet = false;

				}

			}

		}



		//monitor if the hovered target has been killed, if in pathdrawing mode

		if (isVisualPathDrawing && hoveringOverEnemyTile != null) {	

			if ((hoveringOverEnemyTile is Unit && !(hoveringOverEnemyTile as Unit).IsAlive())
			    || (hoveringOverEnemyTile is Building && !(hoveringOverEnemyTile as Building).IsAlive())) {

				hoveringOverEnemyTile.TweenEndGrow();

				isPathForMove = true;

				if (hoveringOverEnemyTile is Building) {

					(hoveringOverEnemyTile as Building).MySprite.transform.localPosition = Vector3.zero;	//if it's a building, set its sprite back

				}



				hoveringOverEnemyTile = null;

				SetAllNodeSpritesForMove();

				SetDraggingTargetReticleForMove();

			}

		}



		if (isVisualPathDrawing && !selectedWarbandForDrawing.IsWarbandAlive()) { //if the warband is dead, end drawing for this click

			clickForHoldFingerId = -99;	//end click for hold

			clickForHoldSecs = 0;

			clickForHoldPos = nullClickForHoldPos;

			clickForHoldStartPos = nullClickForHoldPos;

			clickHoldThresholdMet = false;



			clickHoldingOnUnitForPath = null;	//end unit hold for path

			clickHoldUnitForPathFingerId = -99;

			clickHoldUnitForPathSecs = 0;



			isVisualPathDrawing = false;	//reset all visual pathdrawing stuff

			isInputInPathDrawingMode = false;

			ClearVisualPathVars();

			selectedWarbandForDrawing.FadeOutAllVisualPathNodesInstantly();

		}

	}

	

	//for holding on unit

	protected virtual Unit GetActiveFriendlyUnitAtBaseLoc(Vector2 gridLoc) {

		TileItemContainer cont = Singleton<TileMap>.Instance.GetContainerAtBaseLoc(gridLoc);

		if (cont != null && cont.ContainsUnit()) {

			ELNERO_List<TileItem> tis = cont.GetUnitItems();

			Unit u = null;

			for (int j = 0; j < tis.Count; j++) {

				u = tis[j] as Unit;

				// The cast assumes the container's unit list holds only Units; anything else would
				// be null here and throw.
				if (u.GetTeam() == GameData.Team.Player && u.IsAlive()) {

					return u;

				}

			}

		}

		return null;

	}

	//finds an active building at this location

	protected virtual Building GetActiveBuildingAtBaseLoc(Vector2 gridLoc) {

		Building active = Singleton<TileMap>.Instance.GetBuildingTileItemAtBaseLoc(gridLoc);

		if (active != null) {

			// Inactive buildings, and buildings whose area does not include this tile, do not
			// count.
			if (active.gameObject.activeInHierarchy == false || !Singleton<TileMap>.Instance.IsTempLocWithinTileItem(active, gridLoc)) { //don't let dormant buildings work

				active = null;

			}

		}

		// A selected building covering the tile wins over the tile's own building.
		if (selectedTileItems.Count > 0) { //prefer a selected building covering this location

			for (int i = 0; i < selectedTileItems.Count; i++) {

				if (selectedTileItems[i] == null)

					continue;

				if (selectedTileItems[i] is Building && Singleton<TileMap>.Instance.IsTempLocWithinTileItem(selectedTileItems[i], gridLoc)) {

					return selectedTileItems[i] as Building;

				}

			}

		}

		return active;



	}

		

	//send an order in response to user input

	protected void ProcessWarbandTouchCommand(ClickClass click, bool isFromDrawing = false) {



		if (Singleton<GUIBattleState>.Instance.GetState() == GUIBattleState.BattleState.Ended || disableNonMapMovementInput) { //do nothing if the battle has already ended OR if we're disabled like in challenges

			return;

		}



		Vector2 gridLoc = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(currWorldTouchPos); //determine where our touch arrived in tilemap space

		Vector3 reticleLoc = currWorldTouchPos;

		//for drawing - off-map locations aren't allowed, revert to last pathdraw position

		if (isFromDrawing && lastVisualPathNode != LinkedVisualPathNode.EMPTY_NODE) {

			if (gridLoc.x < 0 || gridLoc.y < 0 || gridLoc.x >= visualPathNodes.GetLength(0) || gridLoc.y >= visualPathNodes.GetLength(1)) {

				gridLoc = lastVisualPathNode;

			}

		}



		bool success = false;	//did we successfully attack something?

		bool doneSending = false;

		

		//first, get the issuing warband - if from drawing, use the warband we're drawing for - else just use the globally-selected warband

		Warband warband = SelectedWarband;



		if (isFromDrawing) {

			warband = selectedWarbandForDrawing;

		}

		

		if (warband == null) {

			return;

		}

		

		TileItemContainer cont = Singleton<TileMap>.Instance.GetContainerAtBaseLoc(gridLoc);

		TileItem enemyUnit = SelectFriendlyUnitsInAnotherWarbandFromRaycast(click, warband);

		TileItem myWarbandUnit = SelectFriendlyUnitInSelectedWarbandFromRaycast(click, warband);

		TileItem enemy = SelectEnemyFromRaycast(click);



		//ORDER 1 - attack a deployed enemy unit on the touched tile

		if (disableTapToTargetInput == false && cont != null && cont.ContainsUnit()) {

			ELNERO_List<TileItem> unitsAtLoc = cont.GetUnitItems();

			Unit enemyUnitAtLoc = null;

			for (int j = 0; j < unitsAtLoc.Count; j++) {

				enemyUnitAtLoc = unitsAtLoc[j] as Unit;

				if (enemyUnitAtLoc.GetTeam() != GameData.Team.Player && enemyUnitAtLoc.IsAlive() && enemyUnitAtLoc.ActiveWarband != null && enemyUnitAtLoc.ActiveWarband.IsDeployed()) {

					GarleVel.Battle.AttackOrder atkOrderToUnitEntity = OrderFactory.CreateAttackOrder(Target.CreateForCombatEntity(enemyUnitAtLoc), warband.LeadUnit);

					atkOrderToUnitEntity.OrderFromPlayer = true;

					// Tapping again on the target of the planned attack drops the new order, so
					// repeated taps do not reissue it and no reticle is shown.
					if (!isFromDrawing && warband.currentOrder != null && warband.currentOrder.currentStatus == Order.Status.Planned && warband.currentOrder is GarleVel.Battle.AttackOrder && atkOrderToUnitEntity.target.GetEntity() == (warband.currentOrder as GarleVel.Battle.AttackOrder).target.GetEntity()) { //same target as the planned order

						atkOrderToUnitEntity.CurrentStatus = Order.Status.Cancelled;

						return;

					}

					if (isFromDrawing) {

						CreateDrawPointActions(atkOrderToUnitEntity);

					}



					warband.IssueOrder(atkOrderToUnitEntity);

					success = true;

					doneSending = true;

					break;

				}

			}

		}



		//ORDER 1A - attack a deployed enemy unit hit by the raycast

		if (!doneSending && disableTapToTargetInput == false && enemy != null && enemy is Unit && (enemy as Unit).IsAlive() && (enemy as Unit).ActiveWarband != null && (enemy as Unit).ActiveWarband.IsDeployed()) {

			GarleVel.Battle.AttackOrder atkOrderToUnit = OrderFactory.CreateAttackOrder(Target.CreateForCombatEntity(enemy as Unit), warband.LeadUnit);

			atkOrderToUnit.OrderFromPlayer = true;

			// This check, unlike the tile one above, ignores the order's status, so any current
			// attack on the same unit blocks a repeat.
			if (!isFromDrawing && warband.currentOrder != null && warband.currentOrder is GarleVel.Battle.AttackOrder && atkOrderToUnit.target.GetEntity() == (warband.currentOrder as GarleVel.Battle.AttackOrder).target.GetEntity()) { //same target as the current order

				atkOrderToUnit.CurrentStatus = Order.Status.Cancelled;

				return;

			}

			reticleLoc = enemy.transform.position;

			if (isFromDrawing) {

				CreateDrawPointActions(atkOrderToUnit);

			}



			warband.IssueOrder(atkOrderToUnit);

			success = true;

			doneSending = true;

		}



		if (!doneSending) {

			// With tap-to-target off, only a drawn path may still attack a building.
			if (disableTapToTargetInput == false || isFromDrawing) {

				if ((enemy != null && enemy is Building && (enemy as Building).IsAlive() && BattleManager.IsTargetable(warband.LeadUnit, enemy)) || (hoveringOverEnemyTile != null && hoveringOverEnemyTile is Building && (hoveringOverEnemyTile as Building).IsAlive() && BattleManager.IsTargetable(warband.LeadUnit, hoveringOverEnemyTile))) { //attack a targetable enemy building

					

					// The building under the finger wins; the hovered building is used when the
					// release raycast finds no building.
					TileItem builtEnemy = hoveringOverEnemyTile; //the hovered building, unless the raycast found one

					if (enemy != null && enemy is Building && (enemy as Building).IsAlive() && BattleManager.IsTargetable(warband.LeadUnit, enemy)) {

						builtEnemy = enemy;

					}



					GarleVel.Battle.AttackOrder atkOrderToBuilding = OrderFactory.CreateAttackOrder(Target.CreateForCombatEntity(builtEnemy as Building), warband.LeadUnit);

					atkOrderToBuilding.OrderFromPlayer = true;

					if (!isFromDrawing && warband.currentOrder != null && warband.currentOrder is GarleVel.Battle.AttackOrder && atkOrderToBuilding.target.GetEntity() == (warband.currentOrder as GarleVel.Battle.AttackOrder).target.GetEntity()) { //same target as the current order

						atkOrderToBuilding.CurrentStatus = Order.Status.Cancelled;

						return;

					}

					reticleLoc = builtEnemy.transform.position;

					if (isFromDrawing) {

						CreateDrawPointActions(atkOrderToBuilding);

					}



					warband.IssueOrder(atkOrderToBuilding);

					success = true;

					doneSending = true;

				}

			}

		}



		//SWITCH OVER TO ANOTHER WARBAND (no order sent)

		if (isFromDrawing == false && doneSending == false && cont != null && cont.ContainsUnit()) {

			ELNERO_List<TileItem> ads = cont.GetUnitItems();

			Unit adUnit = null;

			for (int i = 0; i < ads.Count; i++) {

				adUnit = ads[i] as Unit;

				if (adUnit.GetTeam() == GameData.Team.Player && adUnit.IsAlive() && adUnit.ActiveWarband != null && adUnit.ActiveWarband != warband && adUnit.ActiveWarband.GuiWarbandButton != null) {

					//switch warbands

					Singleton<GUIWarbandBattlebar>.Instance.OnClickWarbandButton(adUnit.ActiveWarband.GuiWarbandButton);

					return;

				}

			}

		}

		// This path lies under enemyUnit but holds a friendly unit in another warband; tapping it
		// switches to that warband.
		if (isFromDrawing == false && doneSending == false && enemyUnit != null && enemyUnit is Unit && (enemyUnit as Unit).IsAlive() && (enemyUnit as Unit).ActiveWarband != null && (enemyUnit as Unit).ActiveWarband.IsDeployed()) {

			//switch warbands

			Singleton<GUIWarbandBattlebar>.Instance.OnClickWarbandButton((enemyUnit as Unit).ActiveWarband.GuiWarbandButton);

			return;

		}

			

		if (isFromDrawing == false && doneSending == false && disableTapToTargetInput == false) {

			if (cont != null && cont.ContainsBuilding() && BattleManager.IsTargetable(warband.LeadUnit, cont.GetBuildingItem())) {

				//ORDER 2 - ATTACK ON ENEMY BUILDING

				GarleVel.Battle.AttackOrder atkOrderToBuilding = OrderFactory.CreateAttackOrder(Target.CreateForCombatEntity(cont.GetBuildingItem()), warband.LeadUnit);

				atkOrderToBuilding.OrderFromPlayer = true;

				if (!isFromDrawing && warband.currentOrder != null && warband.currentOrder.currentStatus == Order.Status.Planned && warband.currentOrder is GarleVel.Battle.AttackOrder && atkOrderToBuilding.target.GetEntity() == (warband.currentOrder as GarleVel.Battle.AttackOrder).target.GetEntity()) { //same target as the planned order

					atkOrderToBuilding.CurrentStatus = Order.Status.Cancelled;

					return;

				}

				reticleLoc = cont.GetBuildingItem().transform.position;

				if (isFromDrawing) {

					CreateDrawPointActions(atkOrderToBuilding);

				}



				warband.IssueOrder(atkOrderToBuilding);

				
				success = true;

				

				doneSending = true;

			}

		}



		if (doneSending == false && disableTapToTargetInput == false) {

			//ORDER 3 - MOVE-ORDER

			if (myWarbandUnit == null || (myWarbandUnit as Unit).IsAlive() == false || isFromDrawing) {

				GarleVel.Battle.MoveOrder mvOrderToGrid = OrderFactory.CreateMoveOrder(Target.CreateForWaypoint(gridLoc), warband.LeadUnit);

				mvOrderToGrid.OrderFromPlayer = true;

				if (isFromDrawing) {

					CreateDrawPointActions(mvOrderToGrid);

				}



				warband.IssueOrder(mvOrderToGrid);

				

				doneSending = true;

			}

		}



		//create a reticle for the sent order

		if (warband.GetNumMembers() > 0) {

			// Attack shows an attack reticle; a move shows move-and-hold if a hold finished, and
			// that also turns on the warband's hold mode.
			if (success && doneSending != false) {

				CreateReticle(HUDManager.ReticleType.Attack, new Vector3(reticleLoc.x, reticleLoc.y, 0));

			} else if (doneSending) {

				if (clickHoldThresholdMet) {

					CreateReticle(HUDManager.ReticleType.MoveAndHold, new Vector3(reticleLoc.x, reticleLoc.y, 0));

					warband.EnableUnitHoldMode(false);

				} else {

					CreateReticle(HUDManager.ReticleType.Move, new Vector3(reticleLoc.x, reticleLoc.y, 0));

				}

			}

		}

	}



	//points along the drawn path - create a hint action for each control point

	private void CreateDrawPointActions(Order order) {

		if (order == null || selectedWarbandForDrawing == null || selectedWarbandForDrawing.VisualPathNodePositions == null || selectedWarbandForDrawing.VisualPathNodePositions.Count < 1) {

			return;

		}



		ELNERO_List<BattleAction> addDrawActions = new ELNERO_List<BattleAction>();



		// i keeps the index of the last sampled node, so the test after the loop knows whether the
		// final node was sampled.
		int i = 0;

		// Samples every 10th node. Example: with 25 positions, nodes 0, 10 and 20 are sampled, and
		// node 24 is added after the loop.
		for (int j = 0; j < selectedWarbandForDrawing.VisualPathNodePositions.Count; j += visualPathingControlPointDistance) {

			Vector3 pos = selectedWarbandForDrawing.VisualPathNodePositions[j];

			Vector2 posVec = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(pos);

			Building tile = Singleton<TileMap>.Instance.GetBuildingTileItemAtBaseLoc(posVec);

			//buildings don't have a path, so use the previous point that is not in a building

			if (tile != null) {

				pos = FindPrevNodeNotInBuilding(selectedWarbandForDrawing.VisualPathNodePositions, j);

			}

			i = j;

			// Only the last node of an attack path becomes an attack action; all the others are
			// moves.
			if (order is AttackOrder && (i == selectedWarbandForDrawing.VisualPathNodePositions.Count - 1)) { //final point of an attack

				AttackAction atkAction = selectedWarbandForDrawing.LeadUnit.AiSystem.CreateAttackAction(order);

				atkAction.target = Target.CreateForCombatEntity((order as AttackOrder).target.GetEntity(), Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(pos));

				addDrawActions.Add(atkAction);

			} else {

				MoveAction mvAction = selectedWarbandForDrawing.LeadUnit.AiSystem.CreateMoveAction(order, null, false);

				mvAction.target = Target.CreateForWaypoint(Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(pos));

				addDrawActions.Add(mvAction);

			}

		}

		if (i != selectedWarbandForDrawing.VisualPathNodePositions.Count - 1) { //a little bit at the end...

			

			Vector3 pos = selectedWarbandForDrawing.VisualPathNodePositions[selectedWarbandForDrawing.VisualPathNodePositions.Count - 1];

			Vector2 posVec = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(pos);

			Building tile = Singleton<TileMap>.Instance.GetBuildingTileItemAtBaseLoc(posVec);

			//buildings don't have a path, so use the previous point that is not in a building

			if (tile != null) {

				pos = FindPrevNodeNotInBuilding(selectedWarbandForDrawing.VisualPathNodePositions, selectedWarbandForDrawing.VisualPathNodePositions.Count - 1);

			}



			if (order is AttackOrder) {

				AttackAction atkAction = selectedWarbandForDrawing.LeadUnit.AiSystem.CreateAttackAction(order);

				atkAction.target = Target.CreateForCombatEntity((order as AttackOrder).target.GetEntity(), Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(pos));

				addDrawActions.Add(atkAction);

			} else {

				MoveAction mvAction = selectedWarbandForDrawing.LeadUnit.AiSystem.CreateMoveAction(order, null, false);

				mvAction.target = Target.CreateForWaypoint(Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(pos));

				addDrawActions.Add(mvAction);

			}

		}

		// The first action sits at the start of the path, on the unit itself; it is dropped when
		// another follows.
		if (addDrawActions.Count >= 2) {

			addDrawActions.RemoveAt(0);	//drop the first action, which sits at the unit's own position

		}

		order.HintActions = addDrawActions;

		order.IsFromDrawnPath = true;

	}



	//walks back from the given index to the first node that is not inside a building footprint

	private Vector3 FindPrevNodeNotInBuilding(ELNERO_List<Vector3> nodes, int currIndexInBuilding) {

		for (int i = currIndexInBuilding; i >= 0; i--) {

			Vector3 node = nodes[i];

			Vector2 pos = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(node);

			Building b = Singleton<TileMap>.Instance.GetBuildingTileItemAtBaseLoc(pos);

			// Falls back to the first node when every node back to index 0 lies in a building.
			if (b == null || b.Footprint == null || b.Footprint.Contains(pos) == false) {

				return node;

			}

		}

		return nodes[0];

	}

				

	//when user keeps holding down on a unit, select the unit's warband and start path drawing

	protected void ClickStationarySelectUnit(ClickClass click, Unit unit, Vector2 gridLoc) {

		clickHoldUnitForPathSecs = Time.time - holdUnitForPathStartTime;

		clickHoldUnitForPathFingerId = click.fingerId;



		// Path drawing starts after a short hold (0.07s), or at once within 0.5s of the warband's
		// deploy time, so a drag that starts straight after deploying still begins a path.
		if (clickHoldUnitForPathSecs >= maxclickHoldUnitForPathSecs || (unit != null && unit.IsAlive() && unit.ActiveWarband != null && Time.time - unit.ActiveWarband.DeployedTime <= justDeployedSecs)) {

			clickHoldUnitForPathSecs = 0;

			

			if (unit != null && unit.IsAlive() && unit.ActiveWarband != null) {

				isVisualPathDrawing = true;

				isInputInPathDrawingMode = true;



				// Another warband is selected through its battlebar button; the selected one is
				// unselected and selected again so the ping plays, which is why the ping flag is
				// set before either call.
				if (unit.ActiveWarband != SelectedWarband && unit.ActiveWarband.GuiWarbandButton != null) {

					unit.ActiveWarband.ShowSelectionPingAnim = true; //play the ping (before select!)

					Singleton<GUIWarbandBattlebar>.Instance.OnClickWarbandButton(unit.ActiveWarband.GuiWarbandButton); //holding down on a nonselected warband selects it

				} else { //already selected warband

					unit.ActiveWarband.Unselect();	//unselecting before the ping

					unit.ActiveWarband.ShowSelectionPingAnim = true; //play the ping (before select!)

					unit.ActiveWarband.Select();

				}



				selectedWarbandForDrawing = unit.ActiveWarband;

				for (int i = 0; i < unit.ActiveWarband.members.Count; i++) {

					unit.ActiveWarband.members[i].TweenGrow(true);

				}



				// The first path node is the held unit's tile, so the drawn path and the later
				// hint actions begin at the unit.
				AddVisualPathNode(gridLoc, currWorldTouchPos);

				selectedWarbandForDrawing.currentVisualPathDrawPos = currWorldTouchPos; //and update warband drawing

				InitDraggingTargetReticle();

			}

		}

	}



	//creates the green and red dragging target reticles if needed and shows the green one at the touch position

	private void InitDraggingTargetReticle() {

		float reScale = 1;



		if (draggingTargetReticleGreen == null) {

			draggingTargetReticleGreen = Singleton<HUDManager>.Instance.GetReticleInstance(HUDManager.ReticleType.WarbandTargetGreen);

			DestroyWarbandReticleOnDeath reticleObj = draggingTargetReticleGreen.GetComponent<DestroyWarbandReticleOnDeath>();	//detach this reticle from any target or warband

			if (reticleObj) {reticleObj.target = null; reticleObj.warband = null;}

			draggingTargetReticleGreenAnimator = draggingTargetReticleGreen.GetComponent<tk2dSpriteAnimator>();

		}

		if (draggingTargetReticleRed == null) {

			draggingTargetReticleRed = Singleton<HUDManager>.Instance.GetReticleInstance(HUDManager.ReticleType.WarbandTargetRed);

			DestroyWarbandReticleOnDeath reticleObj = draggingTargetReticleRed.GetComponent<DestroyWarbandReticleOnDeath>();	//detach this reticle from any target or warband

			if (reticleObj) {reticleObj.target = null; reticleObj.warband = null;}

			draggingTargetReticleRedAnimator = draggingTargetReticleRed.GetComponent<tk2dSpriteAnimator>();

			draggingTargetReticleRed.SetActive(false);

		}



		draggingTargetReticleGreen.transform.localScale = new Vector3(draggingTargetReticleSize * reScale, draggingTargetReticleSize * reScale, 1);

		draggingTargetReticleRed.transform.localScale = new Vector3(draggingTargetReticleSize * reScale, draggingTargetReticleSize * reScale, 1);



		draggingTargetReticle = draggingTargetReticleGreen; //default to move

		isPathSetForMove = true;

		draggingTargetReticle.transform.position = new Vector3(currWorldTouchPos.x, currWorldTouchPos.y, -2);

		draggingTargetReticle.SetActive(true);

	}



	//when released

	protected override void ClickUpTileItem(ClickClass click) {



		// Uses BattleManager's CombatHasEnded, not the GUI battle state checked by the other
		// handlers.
		if (Singleton<BattleManager>.Instance.CombatHasEnded || disableNonMapMovementInput) {

			return;

		} 

		if (isInputInPathDrawingMode && clickHoldUnitForPathFingerId != click.fingerId) { //if another finger is holding down on a friendly unit, don't do events for this click

			return;

		}

		// Releasing the drawing finger sends the path order and ends drawing; taps are never
		// handled for it.
		if (isInputInPathDrawingMode && clickHoldUnitForPathFingerId == click.fingerId) {	//trigger pathdraw release order command

			TriggerEndPathDrawing(click);

			return;

		}



		Vector2 gridLoc = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(currWorldTouchPos);



		Vector3 reticleLoc = currWorldTouchPos;



		//1) don't allow orders to be sent too fast or when user is moving the map around

		if (CanClickOrderBeProcessed() && mapJustMoved == false && tileJustMoved == false) {

			if (Singleton<GUIBattleState>.Instance.VisibleControls() == GUIBattleState.ControlsVisible.Nothing && SelectedWarband != null) {

				

				//2) per current state's loop...

				if (SelectedWarband.IsDeployed() && Singleton<TileMap>.Instance.IsTilePosWithinTileMap((int)gridLoc.x, (int)gridLoc.y)) { //if the selected warband is already deployed, send a command

					ProcessWarbandTouchCommand(click);

				} else if (Singleton<TileMap>.Instance.IsTilePosWithinTileMap((int)gridLoc.x, (int)gridLoc.y)) { //else if we're *not* yet deployed, try to deploy here

					// A warband that is not yet deployed deploys where it is tapped. If that
					// fails, a tap on a friendly unit switches to its warband, and otherwise shows
					// an illegal reticle.
					SelectedWarband.Deploy(gridLoc, false, true);

					if (!SelectedWarband.IsDeployed()) { //deploy failed, maybe friendly units are in the way

						TileItemContainer cont = Singleton<TileMap>.Instance.GetContainerAtBaseLoc(gridLoc);

						TileItem enemyUnit = SelectFriendlyUnitsInAnotherWarbandFromRaycast(click, SelectedWarband);

						if (cont != null && cont.ContainsUnit()) {

							ELNERO_List<TileItem> ads = cont.GetUnitItems();

							Unit adUnit = null;

							for (int i = 0; i < ads.Count; i++) {

								adUnit = ads[i] as Unit;

								if (adUnit.GetTeam() == GameData.Team.Player && adUnit.IsAlive() && adUnit.ActiveWarband != null && adUnit.ActiveWarband != SelectedWarband && adUnit.ActiveWarband.GuiWarbandButton != null) {

									//switch warbands

									Singleton<GUIWarbandBattlebar>.Instance.OnClickWarbandButton(adUnit.ActiveWarband.GuiWarbandButton);

									return;

								}

							}

						}

						if (enemyUnit != null && enemyUnit is Unit && (enemyUnit as Unit).IsAlive()) {

							//switch warbands

							Singleton<GUIWarbandBattlebar>.Instance.OnClickWarbandButton((enemyUnit as Unit).ActiveWarband.GuiWarbandButton);

							return;

						}

						Singleton<MessageDisplay>.Instance.AddMessage(Localization.Get("battlehud.realminfo.cantdeploy"));

						CreateReticle(HUDManager.ReticleType.Illegal, new Vector3(reticleLoc.x, reticleLoc.y, 0));

					}



					// start combat if we are still in the prestart state 

					if (!Singleton<GUIBattleState>.Instance.IsStarted()) {

						Singleton<GUIBattleState>.Instance.StartCombat();

					}

				} else { //out of bounds on the tilemap

					if (!SelectedWarband.IsDeployed()) {

						Singleton<MessageDisplay>.Instance.AddMessage(Localization.Get("battlehud.realminfo.cantdeploy"));

					}

					CreateReticle(HUDManager.ReticleType.Illegal, new Vector3(reticleLoc.x, reticleLoc.y, 0));

				}

			} else if (Singleton<GUIBattleState>.Instance.VisibleControls() == GUIBattleState.ControlsVisible.Spells && selectedSpell != null) { //a spell is being cast...

				// The spell is aimed at the centre of the tapped tile, not the exact touch point,
				// and is spawned after its delay.
				Vector3 potentialTouch = Singleton<TileMap>.Instance.GetWorldPosFromTileLoc(gridLoc);

				if (selectedSpell.SpawnEffect(potentialTouch)) {

					float delay = selectedSpell.Data.GetAttributes().delay;

					StartCoroutine(InvokeEffect(selectedSpell, delay, potentialTouch));



					if (Singleton<GUIBattleState>.Instance.GetState() == GUIBattleState.BattleState.Prestart) {

						Singleton<GUIBattleState>.Instance.StartCombat();

					}

				}

			}

		}

	}

	

	// Run the spell...

	private IEnumerator InvokeEffect(Spell spell, float lifetime, Vector3 position) {

		yield return new WaitForSeconds(lifetime);

		spell.Spawn(position);

	}

	

	//target any targetable enemy.

	private TileItem SelectEnemyFromRaycast(ClickClass click) {

		ray = Singleton<ELNERO_TileMapCamera>.Instance.MainUnityCamera.ScreenPointToRay(click.position);

		hits = Physics.RaycastAll(ray, Singleton<ELNERO_TileMapCamera>.Instance.MainUnityCamera.farClipPlane, tileItemLayerBitMask);

		TileItem tile = null;

		if (hits.Length > 0) {

			//keep the top-most hit

			for (int i = 0; i < hits.Length; i++) {

				if (hits[i].collider.gameObject.transform.parent != null) {

					TileItem ti = hits[i].collider.gameObject.transform.parent.GetComponent<TileItem>();

					if ((ti is Unit && (ti as Unit).GetTeam() != GameData.Team.Player) || (ti is Building && (ti as Building).GetTeam() != GameData.Team.Player)) {

						if (ti != null) {

							// A unit always beats a building. A building never replaces a unit.
							// Otherwise the higher sorting order wins.
							if (tile == null || (ti.MySprite.SortingOrder > tile.MySprite.SortingOrder) && (!(ti is Building) || !(tile is Unit)) || (ti is Unit && tile is Building)) { //units win over buildings

								tile = ti;

							}

						}

					}

				}

			}



		}

		return tile;

	}

	

	//finds a friendly unit that is not in the given warband

	private TileItem SelectFriendlyUnitsInAnotherWarbandFromRaycast(ClickClass click, Warband wband) {

		ray = Singleton<ELNERO_TileMapCamera>.Instance.MainUnityCamera.ScreenPointToRay(click.position);

		hits = Physics.RaycastAll(ray, Singleton<ELNERO_TileMapCamera>.Instance.MainUnityCamera.farClipPlane, tileItemLayerBitMask);

		TileItem tile = null;

		if (hits.Length > 0) {

			//keep the top-most hit

			for (int i = 0; i < hits.Length; i++) {

				if (hits[i].collider.gameObject.transform.parent != null) {

					TileItem ti = hits[i].collider.gameObject.transform.parent.GetComponent<TileItem>();

					if (ti is Unit && (ti as Unit).GetTeam() == GameData.Team.Player && (ti as Unit).IsAlive() && (ti as Unit).ActiveWarband != wband) {

						if (ti != null) {

							if (tile == null || (ti.MySprite.SortingOrder > tile.MySprite.SortingOrder)) {

								tile = ti;

							}

						}

					}

				}

			}

		}

		return tile;

	}

	

	//finds a friendly unit in the given warband

	private TileItem SelectFriendlyUnitInSelectedWarbandFromRaycast(ClickClass click, Warband wband) {

		ray = Singleton<ELNERO_TileMapCamera>.Instance.MainUnityCamera.ScreenPointToRay(click.position);

		hits = Physics.RaycastAll(ray, Singleton<ELNERO_TileMapCamera>.Instance.MainUnityCamera.farClipPlane, tileItemLayerBitMask);

		TileItem tile = null;

		if (hits.Length > 0) {

			//keep the top-most hit

			for (int i = 0; i < hits.Length; i++) {

				if (hits[i].collider.gameObject.transform.parent != null) {

					TileItem ti = hits[i].collider.gameObject.transform.parent.GetComponent<TileItem>();

					if (ti is Unit && (ti as Unit).GetTeam() == GameData.Team.Player && (ti as Unit).IsAlive() && (ti as Unit).ActiveWarband == wband) {

						if (ti != null) {

							if (tile == null || (ti.MySprite.SortingOrder > tile.MySprite.SortingOrder)) {

								tile = ti;

							}

						}

					}

				}

			}

		}

		return tile;

	}

	

	//finds any alive friendly unit

	private Unit SelectFriendlyUnitsInAnyWarbandFromRaycast(ClickClass click) {

		ray = Singleton<ELNERO_TileMapCamera>.Instance.MainUnityCamera.ScreenPointToRay(click.position);

		hits = Physics.RaycastAll(ray, Singleton<ELNERO_TileMapCamera>.Instance.MainUnityCamera.farClipPlane, tileItemLayerBitMask);

		TileItem tile = null;

		if (hits.Length > 0) {

			//keep the top-most hit

			for (int i = 0; i < hits.Length; i++) {

				if (hits[i].collider.gameObject.transform.parent != null) {

					TileItem ti = hits[i].collider.gameObject.transform.parent.GetComponent<TileItem>();

					if (ti is Unit && (ti as Unit).GetTeam() == GameData.Team.Player && (ti as Unit).IsAlive()) {

						if (ti != null) {

							if (tile == null || (ti.MySprite.SortingOrder > tile.MySprite.SortingOrder)) {

								tile = ti;

							}

						}

					}

				}

			}

		}

		return tile as Unit;

	}



	//when user selects a new warband

	public void SelectNewWarband(Warband wband) {

		if (SelectedWarband != null) {

			SelectedWarband.Unselect();

		}

		SelectedWarband = wband;

		if (wband != null) {

			SelectedWarband.Select();

		}

		// The line is built once, when the first warband is selected; it needs that warband's path
		// positions.
		if (!isLineStuffInit)

			InitLineStuff();

	}

	

	private void InitLineStuff() {

		if (isLineStuffInit || SelectedWarband == null) {

			return;

		}

		this.lineLayer = LayerMask.NameToLayer(lineLayerName);

		// The line width doubles on retina screens.
		lineWidth = Singleton<QualityManager>.Instance.IsRetina ? 160 : 80;

		this.line = new VectorLine("DrawnLine", SelectedWarband.VisualPathNodePositions.ToArrayFullSize(),  null, lineWidth, LineType.Continuous,  Joins.Weld);

		isLineStuffInit = true;

	}



	//when a spell is selected

	public void SelectNewSpell(Spell spell) {

		selectedSpell = spell;

	}

	

	//shows a reticle of the given type at the location

	public void CreateReticle(HUDManager.ReticleType reticleType, Vector3 location) {

		GameObject reticle = Singleton<HUDManager>.Instance.GetReticleInstance(reticleType);

		reticle.transform.position = location;

	}



	//do not allow touches that are *over* some UI layers to pass through it to the map itself

	private bool IsTouchOnUILayerThatShouldNotPassThrough(ClickClass click) {

		// Only hits on objects with GUIBlockAllTouch block the touch; other UI on these layers
		// lets it through.
		Ray ray = GUICamera.ScreenPointToRay(click.position);

		RaycastHit[] hits = Physics.RaycastAll(ray, GUICamera.farClipPlane, layerUIBitMask);

		if (hits.Length > 0) {

			//any hit that blocks all touches stops the pass-through

			for (int i = 0; i < hits.Length; i++) {

				if (hits[i].collider.gameObject != null) {

					GUIBlockAllTouch ti = hits[i].collider.gameObject.GetComponent<GUIBlockAllTouch>();

					if (ti != null) {

						return true;

					}

				}

			}

		}

		return false;

	}

}
