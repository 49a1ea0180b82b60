using System;
using UnityEngine;
using GarleVel.Utils;

public abstract class PathMoveableGroundUnit : TileItem 
{
    private static float PATH_CLOSENESS_RANGE_THRESHOLD = 0.01f;

    public bool debugShowPath;
    public Transform debugPathNodePrefab;
    public Color debugPathColor = Color.clear;

    [HideInInspector] public int tileStartPosX = -1;
    [HideInInspector] public int tileStartPosY = -1;

    protected ELNERO_List<Vector3> pathfindingProcessingPath = new ELNERO_List<Vector3>();
    public ELNERO_List<Vector3> PathfindingProcessingPath
    {
        get { return pathfindingProcessingPath; }
        set { pathfindingProcessingPath = value; }
    }

    protected ELNERO_List<Vector3> smallerTilePath = new ELNERO_List<Vector3>();
    public ELNERO_List<Vector3> SmallerTilePath
    {
        get { return smallerTilePath; }
        // Setting the small path always rebuilds the bigger path, so both stay in step;
        // CalculateBiggerPath reads the tile map singleton, which must already exist.
        set 
        { 
            smallerTilePath = value; 
            biggerTilePath = CalculateBiggerPath(smallerTilePath);
            
        }
    }

    protected ELNERO_List<Vector3> biggerTilePath = new ELNERO_List<Vector3>();
    public ELNERO_List<Vector3> BiggerTilePath
    {
        get { return biggerTilePath; }
    }

    public abstract float GetSpeed();

    private bool isMoving;
    public bool IsMoving
    {
        get { return isMoving; }
    }

    private bool isJumping;
    public bool IsJumping
    {
        get { return isJumping; }
    }

    public int unitPathingGroupId = -1;

    private Transform myTransform;
    public Transform MyTransform
    {
        get { return myTransform; }
    }

    protected float lastDistanceToTarget;

	public void OnDestroy()
	{
        pathfindingProcessingPath.Clear();
        smallerTilePath.Clear();
        biggerTilePath.Clear();
        s_tiles.Clear();
        s_badTiles.Clear();
	}

    protected override void Awake()
    {
        myTransform = transform;
        base.Awake();
    }

    public void InitTile()
    {        
        UpdateTileVars();
        base.InitTile();
    }

    public void UpdateSpriteSizes()
    {
        UpdateTileVars();

        base.UpdateSpriteSizes();      
    }

    private void UpdateTileVars()
    {
        tileBaseSizeX = TileSizeX;
        tileBaseSizeY = TileSizeY;

        // Both start positions are shifted by TileSizeX - 1, the Y one included.
        tileMapStartPosX = tileStartPosX + (TileSizeX - 1);
        tileMapStartPosY = tileStartPosY + (TileSizeX - 1);
    }

    public bool HasActivePath()
    {
        // Units with a one-tile footprint walk the small-tile path; all others walk the
        // building-tile path.
        if (((Unit)this).IsSingleTileFootprint)
        {
            return SmallerTilePath != null && SmallerTilePath.Count > 0;
        }
        else // must be three by three
        {
            return BiggerTilePath != null && BiggerTilePath.Count > 0;
        }
    }

    public void ClearActivePath()
    {
        if (SmallerTilePath != null) { SmallerTilePath.Clear(); }
        if (BiggerTilePath != null) { BiggerTilePath.Clear(); }
    }

    public void Move()
    {
        ELNERO_List<Vector3> pathToUse = ((Unit)this).IsSingleTileFootprint ? SmallerTilePath : BiggerTilePath;

        if (pathToUse.Count > 0 && Singleton<TileMap>.Instance != null && GetSpeed() > 0)
        {
            isMoving = true;

            // MoveTowards never overshoots, so the unit ends each step on the path point or short
            // of it, at GetSpeed() world units per second.
            myTransform.position = Vector3.MoveTowards(myTransform.position, pathToUse[0], Time.deltaTime * GetSpeed());
            UpdateDrawOrder();

            // Only when the point is reached does the unit change tile on the map and snap exactly
            // onto the point, so rounding cannot build up across points.
            if (Vector3.Distance(myTransform.position, pathToUse[0]) < PATH_CLOSENESS_RANGE_THRESHOLD)
            {
                // if is close enough to next movement point, set this unit onto the selected tile and remove that worldPosition point from the path	
                Vector2 newLoc = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(pathToUse[0]);
                Singleton<TileMap>.Instance.SetTileItemLocation(this, (int)newLoc.x, (int)newLoc.y);
                myTransform.position = pathToUse[0];

                pathToUse.RemoveAt(0);
                if (pathToUse.Count < 1)
                {
                    isMoving = false;
                }
            }
        }
    }

    public void Move(ELNERO_List<Vector3> nodes)
	{
		if(nodes.Count > 0 && Singleton<TileMap>.Instance != null && GetSpeed() > 0)
		{			
			isMoving = true;
			
			myTransform.position = Vector3.MoveTowards(myTransform.position, nodes[0], Time.deltaTime * GetSpeed());
			UpdateDrawOrder();

			if(Vector3.Distance(myTransform.position, nodes[0]) < PATH_CLOSENESS_RANGE_THRESHOLD)
			{
				// if is close enough to next movement point, set this unit onto the selected tile and remove that worldPosition point from the path	
				Vector2 newLoc = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(nodes[0]);
				Singleton<TileMap>.Instance.SetTileItemLocation(this, (int)newLoc.x, (int)newLoc.y);
				myTransform.position = nodes[0];
				nodes.RemoveAt(0);
				if(nodes.Count < 1)
				{
					isMoving = false;
				}
			}			
		}
	}

    public void Move(ELNERO_List<Vector3> nodes, ELNERO_List<Vector3> smoothedPath)
    {
        if (smoothedPath == null || smoothedPath.Count < 1)
        {
            Move(nodes);
            return;
        }

        if (nodes != null && nodes.Count > 0 && Singleton<TileMap>.Instance != null && GetSpeed() > 0)
        {
            isMoving = true;

            myTransform.position = Vector3.MoveTowards(myTransform.position, smoothedPath[0], Time.deltaTime * GetSpeed());
            UpdateDrawOrder();

            float currentDistToTarget = Vector3.Distance(myTransform.position, nodes[0]);
            // A zero stored distance means no previous frame, so the first frame seeds it and
            // cannot count as moving away.
            if (lastDistanceToTarget == 0)
            {
                lastDistanceToTarget = currentDistToTarget;
            }

            // The unit steers toward the smoothed point but is judged against the raw node; when
            // the gap to that node starts to grow, the node has been passed, even though it never
            // came within the threshold.
            if (currentDistToTarget < PATH_CLOSENESS_RANGE_THRESHOLD ||		// if current position is close enough to target             
                currentDistToTarget > lastDistanceToTarget)                 // or current position is past target (unit will accelerate away from target as it gets too close)
            {
                // if is close enough to next movement point, set this unit onto the selected tile and remove that worldPosition point from the path	
                Vector2 newLoc = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(nodes[0]);
                Singleton<TileMap>.Instance.SetTileItemLocation(this, (int)newLoc.x, (int)newLoc.y);
                // these checks are to make sure we're in sync between the smoothed and unsmoothed paths
                if (smoothedPath != null && smoothedPath.Count > 0 && nodes[0] == smoothedPath[0])
                {
                    myTransform.position = smoothedPath[0];
                    smoothedPath.RemoveAt(0);
                }
                nodes.RemoveAt(0);

                if (nodes.Count < 1)
                {
                    isMoving = false;
                    lastDistanceToTarget = 0;
                }
                else
                {
                    // Re-seeds the distance to the new node, so the next frame's "moving away"
                    // test is against this node and not the old one.
                    lastDistanceToTarget = Vector3.Distance(myTransform.position, nodes[0]);
                }
            }
            else
            {
                lastDistanceToTarget = currentDistToTarget;
            }
        }
    }

    public void Jump(float jumpStartTime, float totalJumpTime, ELNERO_List<Vector3> jumpPath)
    {
        // A jump needs exactly three points: start, control and landing of a quadratic Bezier.
        // Before its start time the call does nothing.
        if (jumpStartTime > Time.time || totalJumpTime < 0 || jumpPath == null || jumpPath.Count != 3) { return; }

        // Elapsed share of the jump; with start 10 s, length 2 s and time now 11 s this is 0.5. A
        // total time of 0 passes the guard and divides by zero.
        float timePercentage = ((Time.time - jumpStartTime) / totalJumpTime);

        isMoving = true;
        isJumping = true;

        // prevent going back to the beginning before jump has completed
        if (timePercentage < (1 - PATH_CLOSENESS_RANGE_THRESHOLD))
        {
            myTransform.position = MathHelperUtils.QuadraticBezierCurve(jumpPath[0], jumpPath[1], jumpPath[2], timePercentage);
        }
        UpdateDrawOrder();

        // The jump ends when the unit is at the landing point or when time runs out, whichever
        // comes first; the landing tile is taken from the last point.
        if (Vector3.Distance(myTransform.position, jumpPath[2]) < PATH_CLOSENESS_RANGE_THRESHOLD || timePercentage >= (1 - PATH_CLOSENESS_RANGE_THRESHOLD))
        {
            // if is close enough to next movement point, set this unit onto the selected tile and remove that worldPosition point from the path	
            Vector2 newLoc = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(jumpPath[2]);
            Singleton<TileMap>.Instance.SetTileItemLocation(this, (int)newLoc.x, (int)newLoc.y);

            jumpPath.Clear();
            isMoving = false;
            isJumping = false;

            UpdateDrawOrder();
        }
    }

    /// <summary>
    /// ...set animation to trigger for landing if you need to.
    /// </summary>
    public void FinishJumping(ELNERO_List<Vector3> jumpPath)
    {
        if (jumpPath == null || jumpPath.Count < 1) { return; }

        Vector2 newLoc = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(jumpPath[jumpPath.Count - 1]);
        Singleton<TileMap>.Instance.SetTileItemLocation(this, (int)newLoc.x, (int)newLoc.y);

        jumpPath.Clear();
        isMoving = false;
        isJumping = false;

        UpdateDrawOrder();
    }
	
	public Facing GetDirectionToNextNode()
    {
        ELNERO_List<Vector3> pathToUse = ((Unit)this).IsSingleTileFootprint ? SmallerTilePath : BiggerTilePath;

		if (pathToUse.Count > 0) 
		{
			return DirectionUtils.DetermineDirection(myTransform.position, pathToUse[0]);
		}
		return Facing.NONE;
	}
	
	protected virtual void SetList(ELNERO_List<Vector3> newPath)
	{
		if(newPath == null) { return; }
		
		SmallerTilePath.Clear();
		BiggerTilePath.Clear();
		
		if(newPath.Count > 0)
		{
			// Writes each endpoint back as a copy of itself, so the stored values do not change.
			newPath[0] = new Vector3(newPath[0].x, newPath[0].y, newPath[0].z);
			newPath[newPath.Count-1] = new Vector3(newPath[newPath.Count-1].x, newPath[newPath.Count-1].y, newPath[newPath.Count-1].z);

            SmallerTilePath = newPath;

            if (debugShowPath) { CreateDebugPath(); }
		}
	}

    /// <summary>
    /// Turns a path over small tiles into one over building-sized tiles. A diagonal step is kept
    /// only when the building tile moves diagonally the same way; otherwise it is skipped so the
    /// path does not cut a building corner. Later steps inside the same building tile are always
    /// skipped.
    /// </summary>
    public ELNERO_List<Vector3> CalculateBiggerPath(ELNERO_List<Vector3> smallPath)
    {
        ELNERO_List<Vector3> bigPath = new ELNERO_List<Vector3>();
        if (smallPath.Count < 1) { return bigPath; }

        Vector2 prevTilePos = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(smallPath[0]);
        Vector2 curTilePos;
        Vector3 curWorldPos;
        // A position no real tile has, so the first point never counts as the same building tile
        // as the one before.
        Vector2 twoTilesAgoPos = new Vector2(-99, -99);
        Vector2 curBaseTilePos;

        // condTwoTilesAgo1 guards the SW and NE checks, condTwoTilesAgo2 the NW and SE ones. A
        // skip clears both, so the step after a skip is added without being checked again.
        bool condTwoTilesAgo1 = true;
        bool condTwoTilesAgo2 = true;

        int pathIndex = 0;

        foreach (Vector3 v in smallPath)
        {
            ++pathIndex;

            curTilePos = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(v);
            curWorldPos = Singleton<TileMap>.Instance.GetWorldBuildingTilePosFromRegularTileWorldLoc(v);

            // IF the current normal tile falls within the CURRENTLY in working on building footprint, can just continue on lol
            curBaseTilePos = Singleton<TileMap>.Instance.GetBuildingTileLocationFromWorldPos(v);
            if (twoTilesAgoPos == curBaseTilePos)
            {
                condTwoTilesAgo1 = false;
                condTwoTilesAgo2 = false;
                prevTilePos = curTilePos;       // still need to do this before continue!
                continue;
            }

            if (curTilePos.x - prevTilePos.x == 1 && prevTilePos.y - curTilePos.y == 1)                                 // NW direction
            {
                // moving north-west...but make sure this tile's base doesn't skip around a building in the way. E.g. go north if needed
                if (condTwoTilesAgo2 && pathIndex < smallPath.Count && curWorldPos != Singleton<TileMap>.Instance.GetWorldBuildingTilePosFromRegularTileWorldLoc(smallPath[smallPath.Count - 1]))
                {
                    if (curBaseTilePos.x - twoTilesAgoPos.x != 1 || twoTilesAgoPos.y - curBaseTilePos.y != 1)
                    {
                        condTwoTilesAgo1 = false;
                        condTwoTilesAgo2 = false;
                        prevTilePos = curTilePos;
                        twoTilesAgoPos = curBaseTilePos;
                        continue;
                    }
                }
                bigPath.Add(curWorldPos);
                condTwoTilesAgo2 = true;
            }
            else if (prevTilePos.x - curTilePos.x == 1 && curTilePos.y - prevTilePos.y == 1)                            // SE direction
            {
                // moving south-east...but make sure this tile's base doesn't skip around a building in the way. E.g. go east if needed
                if (condTwoTilesAgo2 && pathIndex < smallPath.Count && curWorldPos != Singleton<TileMap>.Instance.GetWorldBuildingTilePosFromRegularTileWorldLoc(smallPath[smallPath.Count - 1]))
                {
                    if (twoTilesAgoPos.x - curBaseTilePos.x != 1 || curBaseTilePos.y - twoTilesAgoPos.y != 1)
                    {
                        condTwoTilesAgo1 = false;
                        condTwoTilesAgo2 = false;
                        prevTilePos = curTilePos;
                        twoTilesAgoPos = curBaseTilePos;
                        continue;
                    }
                }
                bigPath.Add(curWorldPos);
                condTwoTilesAgo2 = true;
            }
            else if (prevTilePos.x - curTilePos.x == 1 && prevTilePos.y - curTilePos.y == 1)                            // SW direction
            {
                // moving south-west...but make sure this tile's base doesn't skip around a building in the way. E.g. go south if needed
                if (condTwoTilesAgo1 && pathIndex < smallPath.Count && curWorldPos != Singleton<TileMap>.Instance.GetWorldBuildingTilePosFromRegularTileWorldLoc(smallPath[smallPath.Count - 1]))
                {
                    if (twoTilesAgoPos.x - curBaseTilePos.x != 1 || twoTilesAgoPos.y - curBaseTilePos.y != 1)
                    {
                        condTwoTilesAgo1 = false;
                        condTwoTilesAgo2 = false;
                        prevTilePos = curTilePos;
                        twoTilesAgoPos = curBaseTilePos;
                        continue;
                    }
                }
                bigPath.Add(curWorldPos);
                condTwoTilesAgo1 = true;
            }
            else if (curTilePos.x - prevTilePos.x == 1 && curTilePos.y - prevTilePos.y == 1)                            // NE direction
            {
                // moving north-east...but make sure this tile's base doesn't skip around a building in the way. E.g. go west if needed
                if (condTwoTilesAgo1 && pathIndex < smallPath.Count && curWorldPos != Singleton<TileMap>.Instance.GetWorldBuildingTilePosFromRegularTileWorldLoc(smallPath[smallPath.Count - 1]))
                {
                    if (curBaseTilePos.x - twoTilesAgoPos.x != 1 || curBaseTilePos.y - twoTilesAgoPos.y != 1)
                    {
                        condTwoTilesAgo1 = false;
                        condTwoTilesAgo2 = false;
                        prevTilePos = curTilePos;
                        twoTilesAgoPos = curBaseTilePos;
                        continue;
                    }
                }
                bigPath.Add(curWorldPos);
                condTwoTilesAgo1 = true;
            }
            else
            {
                bigPath.Add(curWorldPos);
                condTwoTilesAgo1 = false;
                condTwoTilesAgo2 = false;
            }

            prevTilePos = curTilePos;
            twoTilesAgoPos = curBaseTilePos;
        }

        // If the path ends on a building that is not a wall, the last point is moved onto a small
        // tile of that building tile that lies outside its footprint, so the unit stops beside the
        // building and not inside it.
        if (bigPath.Count > 0)
        {
            Vector3 lastBigPathLoc = bigPath[bigPath.Count - 1];

            Building bld = Singleton<TileMap>.Instance.GetBuildingTileItemAtBaseLoc(Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(lastBigPathLoc));                   // the last item in the bigPath so we can see if its a building
            if (bld != null && !bld.IsWall && bld.Footprint != null)                                                        // could be a wall or a bed, which don't require offshoot. Or, could not even be a building at all
            {
                Singleton<TileMap>.Instance.GetAllSmallerTilesWithinBuildingTileWorldPos(lastBigPathLoc, ref s_tiles);         // to account for footprints in my excel sheet that I...realized after...are actually in a different orientation like I expected
                s_badTiles.Clear();
                for (int i = 0; i < bld.Footprint.Count; i++)
                {
                    // Footprint offsets are subtracted from the base location to get map tiles.
                    Vector2 relativeSmallTile = bld.TileMapBaseLoc - bld.Footprint[i];
                    if (s_tiles.Contains(relativeSmallTile))                                                           // IF is within the footprint, store, so we can pop them from the list since we know they're not valid
                    {
                        s_badTiles.Add(relativeSmallTile);
                    }
                }

                if (s_badTiles.Count > 0)
                {
                    for(int i = 0; i < s_badTiles.Count; i++)
                    {
                        s_tiles.Remove(s_badTiles[i]);
                    }

                    float nextX = -1;
                    float nextY = -1;
                    bool isColumn = false;              // is in the same column as the next one, verticle
                    bool isRow = false;                 // is in the same row as the next one, horizontal
                    // Finds whether two tiles that follow each other in the list share a column or
                    // a row; a shared column moves the last point's X, a shared row its Y, in both
                    // cases to the first tile still free.
                    for (int i = 0; i < s_tiles.Count; i++)
                    {
                        if (nextX == s_tiles[i].x)
                        {
                            isColumn = true;
                            break;
                        }
                        else if (nextY == s_tiles[i].y)
                        {
                            isRow = true;
                            break;
                        }
                        else
                        {
                            nextX = s_tiles[i].x;
                            nextY = s_tiles[i].y;
                        }
                    }
                    
                    if (isColumn && s_tiles.Count > 0)
                    {
                        bigPath[bigPath.Count - 1] = new Vector3(Singleton<TileMap>.Instance.GetWorldPosFromTileLoc(s_tiles[0]).x, lastBigPathLoc.y, lastBigPathLoc.z); 
                    }
                    else if (isRow && s_tiles.Count > 0)
                    {
                        bigPath[bigPath.Count - 1] = new Vector3(lastBigPathLoc.x, Singleton<TileMap>.Instance.GetWorldPosFromTileLoc(s_tiles[0]).y, lastBigPathLoc.z); 
                    }
                }
            }
        }

        return bigPath;
    }
	
	/// <summary>
	/// Scratch lists reused on every call so building the bigger path does not allocate; as a
	/// result two calls must not run at the same time.
	/// </summary>
	private ELNERO_List<Vector2> s_tiles = new ELNERO_List<Vector2>();
	private ELNERO_List<Vector2> s_badTiles = new ELNERO_List<Vector2>();

    /// <summary>
    /// Meant for creating good visuals. The path that doesn't specify move nodes are for when the unit is ready to take the path.
    /// 
    /// This basically takes stuff like (0,0),(1,1),(2,2),(3,3) and turns it into (0,0),(3,3). You would hand it the regular path,
    /// and it would give you the smoothed path which you would then show to the player.
    /// </summary>
    /// <returns>The smoothed path.</returns>
    /// <param name="fullList">Full list.</param>
    public ELNERO_List<Vector3> CreateSmoothedPath(ELNERO_List<Vector3> fullList)
    {
        if (fullList == null) { return null; }

        ELNERO_List<Vector3> path = new ELNERO_List<Vector3>();

        float pathPreviousX = 0;
        float pathPreviousY = 0;

        Vector2 lastTilePos = new Vector2(-999, -999);
        bool lastLocationWasSkip = false;

        for (int i = 0; i < fullList.Count; i++)
        {
            Vector2 curTilePos = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(fullList[i]);

            // A point is kept at the ends and wherever the step direction changes, unless the
            // point before was kept. When a point is kept, the raw point just before it is added
            // too, so every corner stays on the path.
            if (i == 0 ||
                i == fullList.Count - 1 ||
                ((!lastLocationWasSkip && (curTilePos.x - lastTilePos.x != pathPreviousX || curTilePos.y - lastTilePos.y != pathPreviousY)) ))
            {
                // IF this is the beginning or end of the path, need to add it
                if (i > 0 && path[path.Count - 1] != fullList[i - 1]) { path.Add(fullList[i - 1]); }        // only need to do this to the position of the furthest back skipped item
                path.Add(fullList[i]);
                pathPreviousX = (curTilePos.x - lastTilePos.x);
                pathPreviousY = (curTilePos.y - lastTilePos.y);
                lastLocationWasSkip = true;
            }
            else { lastLocationWasSkip = false; }

            lastTilePos = curTilePos;
        }

        return path;
    }
	
	public void CreateDebugPath()
	{
        ELNERO_List<Vector3> pathToUse = ((Unit)this).IsSingleTileFootprint ? SmallerTilePath : BiggerTilePath;

        foreach (Vector3 v in pathToUse)
        {
            // Takes one pooled marker per path point; the markers are not handed back here.
            GameObject go = Singleton<ObjectManager>.Instance.GetObject(debugPathNodePrefab.name);
            go.transform.position = v;
            tk2dSprite tk2d = go.GetComponent<tk2dSprite>();

            if (tk2d != null)
            {
                if (debugPathColor != Color.clear) { tk2d.color = debugPathColor; }
                else { tk2d.color = Color.white; }
            }
        }
	}

    /// <summary>
    /// Since we want to prevent this guy from being drawn on the coliseum somewhere
    /// </summary>
    public override void CreateFootprintAndPerimeter()
    {
    }
	
	public override void SetStaticValid() {}

    public override void SetStaticInvalid() {}

    public override void SetStaticNormal() {}

    public override void SetNewPosition()
	{
	}
	
	public override void PostUpdateDrawOrder() {}
	
	protected override bool OffsetsFromBottom() { return false; }
}
