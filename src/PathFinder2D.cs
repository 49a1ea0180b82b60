using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GarleVel.Battle;
using GarleVel.Utils;

/// <summary>
/// the PathFinder2D singleton class. responsible for finding valid paths between tile map grid for units
/// </summary>
public class PathFinder2D : Singleton<PathFinder2D>
{
    #region General Fields

	public bool MoveDiagonal = true;                                //general flag for MoveDiagonal as this is a 2.5D ia based game
	public int  HeuristicAggression;                                //heuristic weighting
    
    private PathGridNode[,] groundMap;                              //ground based map nodes, map is based on tile map size data but represents all grid based ground map nodes
    private PathGridNode[,] airMap = new PathGridNode[1,1];         //not used currently, but represents all grid based air based map nodes

    private int openClosedListSize = 1;                             //passed to pathqueue for list size initialization

    private bool isInit;                                            //set once the ground map and pools are created

	#endregion

    #region DEBUGGING

    public bool debugShowSearchedNodes;                             //debugging flag to spawn node visuals for what nodes were explored
	public Transform debugPathNodePrefab;                           //debugging prefab used by debugShowSearchedNodes    

	public bool debugShowSearchStats;                               //debugging flag for showing total computation time and total nodes explored
	private int debugExploredNodeCount;                             //debugging counter of total nodes explored

    #endregion

    #region Cost and Queue Processing Fields

    private int movementBaseCostOneEmptyTile = 1;                   //cost for movement to an empty node
    private int movementBaseCostOneWallTile = 40;                   //cost for movement to a wall node (needs to be high else the pathfinder would prefer to go through the wall instead of around it)
    private int movementBaseCostWallAttack = 10;                    //cost for movement when wall node is set to attack (needs to be low but higher than one empty tile so empty tiles are prefered)

	private int maxSearchRounds;                                    //used, and should be zeroed out between paths, to limit frame computation time, see FindEndNode for usage

    private Dictionary<Warband, PathQueue> warbandQueues = new Dictionary<Warband, PathQueue>();    //all paths are queued when received, here
    private const int pathQueuePoolSize = 24;                                                       //queue pool size
    private ELNERO_List<PathQueue> pathQueuePool = new ELNERO_List<PathQueue>(pathQueuePoolSize);         //pool of path queues, used to avoid memory allocation and GC

    #endregion

    #region Pathfinding Node Search Fields

    private const int pathGridNodeSearchPoolSize = 500;           //node search pool size
    private ELNERO_List<PathGridNodeSearch> pathGridNodeSearchPool = new ELNERO_List<PathGridNodeSearch>(pathGridNodeSearchPoolSize);       //pool of PathGridNodeSearches, used to avoid memory allocation and GC

    #endregion

    #region Accessors

    /// <summary>
    /// gets the ground map, used for loading ground map from catchup data
    /// </summary>
    public PathGridNode[,] GroundMap
	{
		get { return groundMap; }
	}
    
    /// <summary>
    /// gets the air map, used for units that can go over walls (not used currently)
    /// </summary>
    public PathGridNode[,] AirMap
    {
        get { return airMap; }
    }

    public int OpenClosedListSize
    {
        get { return openClosedListSize; }
    }

    #endregion
    /// <summary>
    /// gets the next available path queue from the pool. if we run out the fallback is to memory allocate a new one as a fail safe.  the fail safe is ok because a memory allocation during gameplay is fine unless its super frequent
    /// </summary>
    /// <returns>The path queue from pool.</returns>
    private PathQueue GetPathQueueFromPool()
    {
        // This is a linear scan for a free queue. A queue stays unavailable until
        // ReturnPathQueueToPool runs ClearAll.
        for(int i = 0; i < pathQueuePool.Count; i++)
        {
            if(pathQueuePool[i].isInPoolUnused)
            {
                pathQueuePool[i].isInPoolUnused = false;
                return pathQueuePool[i];
            }
        }

        //fallback (failsafe) 
        pathQueuePool.Add(new PathQueue());
        return pathQueuePool[pathQueuePool.Count - 1];
    }

    /// <summary>
    /// returns a path queue to the pool
    /// </summary>
    /// <param name="q">queue.</param>
    private void ReturnPathQueueToPool(PathQueue q)
    {
        if (q == null)
        {
            return;
        }

        //reset the search nodes in the the pqueue
        if (q.sortedOpenList != null)
        {
            for (int i = 0; i < q.sortedOpenList.Count; i++)
            {
                ReturnPathGridNodeSearchToPool(q.sortedOpenList[i]);
            }
        }

        //reset the queue itself and return
        q.ClearAll(false);
    }

    /// <summary>
    /// gets a path search node from the pool
    /// </summary>
    /// <returns>The path grid node search.</returns>
    /// <param name="id">I.</param>
    /// <param name="f">F.</param>
    private PathGridNodeSearch GetPathGridNodeSearchFromPool(int id, int f)
    {
        // The pool marks nodes as free through isInPoolUnused. Reset claims the node and sets its
        // ID and F.
        for (int i = 0; i < pathGridNodeSearchPool.Count; i++)
        {
            if(pathGridNodeSearchPool[i].isInPoolUnused)
            {
                pathGridNodeSearchPool[i].Reset(id, f);
                return pathGridNodeSearchPool[i];
            }
        }

        pathGridNodeSearchPool.Add(new PathGridNodeSearch(id, f));
        return pathGridNodeSearchPool[pathGridNodeSearchPool.Count - 1];
    }

	/// <summary>
	/// gets a path node search from the pool when F is a float instead of int
	/// </summary>
	/// <returns>The path grid node search from pool.</returns>
	/// <param name="id">Identifier.</param>
	/// <param name="f">The float value.</param>
    private PathGridNodeSearch GetPathGridNodeSearchFromPool(int id, float f)
    {
        for (int i = 0; i < pathGridNodeSearchPool.Count; i++)
        {
            if (pathGridNodeSearchPool[i].isInPoolUnused)
            {
                pathGridNodeSearchPool[i].Reset(id, f);
                return pathGridNodeSearchPool[i];
            }
        }

        //fallback (failsafe) 
        pathGridNodeSearchPool.Add(new PathGridNodeSearch(id, f));
        return pathGridNodeSearchPool[pathGridNodeSearchPool.Count - 1];
    }

    /// <summary>
    /// returns the path node search to the pool
    /// </summary>
    /// <param name="ns">Ns.</param>
    private void ReturnPathGridNodeSearchToPool(PathGridNodeSearch ns)
    {
        if (ns == null)
        {
            return;
        }

        ns.ClearAll();
    }    


    #region Unity Callbacks

    /// <summary>
    /// destructor
    /// </summary>
    protected override void OnDestroy()
    {
        //clear out data
		ClearAll();

        base.OnDestroy();
    }
    
    /// <summary>
    /// core update
    /// </summary>
    public void Update()
	{
		//process any unprocessed path queues
		foreach (KeyValuePair<Warband, PathQueue> q in warbandQueues)
		{
			// Each queue is started at most once, which the isProcessingStarted flag ensures.
			// Queues stay in the dictionary after completion until they are overwritten or
			// cleared.
			if (q.Value != null &&
				!q.Value.isInPoolUnused && !q.Value.isProcessingStarted)
			{
                //let the queue value in the dictionary know we are processing
                q.Value.isProcessingStarted = true;

                //fire and store path, don't wait for it
                StartCoroutine(FindPath(q.Value));
			}
		}

	}

    #endregion

    #region Global Map Creation and Access

    /// <summary>
    /// creates the ground map from the tile map and initializes data for pooling of PathQueues
    /// </summary>
    public void InitFromTileMap()
    {
		// This runs only once, and only after a tile map exists. Later calls do nothing until
		// isInit is reset.
		if (Singleton<TileMap>.Instance == null || isInit)
			return;


		//create the ground map and set node locations in world space.
		int tileNumberX = Singleton<TileMap>.Instance.tileNumberX;
		int tileNumberY = Singleton<TileMap>.Instance.tileNumberY;
		groundMap = new PathGridNode[tileNumberX, tileNumberY];

		int i, j;
		Vector3 tileLocation;
		for (i = 0; i < tileNumberX; i++)
		{
			for (j = 0; j < tileNumberY; j++)
			{
				//get world pos for tile
				tileLocation = Singleton<TileMap>.Instance.GetWorldPosFromTileLoc(i, j, Singleton<TileMap>.Instance.LayerGroundParent.position.z);

                //create tile
                groundMap[i, j] = new PathGridNode(i, j, tileLocation.x, tileLocation.y, tileLocation.z, i * tileNumberY + j, null, null);
			}
		}

        //set queue size
        openClosedListSize = tileNumberX * tileNumberY;

        //create the pools
        int k;
        // The queue pool is filled only here. GetPathQueueFromPool grows it past 24 when all
        // queues are busy.
        for (k = 0; k < pathQueuePoolSize; k++)
        {
            pathQueuePool.Add(new PathQueue());
        }

        isInit = true;
    }

    /// <summary>
    /// Inserts the path in queue, all paths are inserted into a queue and processed by coroutines started in Update
    /// </summary>
    /// <param name="unit">Unit.</param>
    /// <param name="startPos">Start position.</param>
    /// <param name="endPos">End position.</param>
    /// <param name="listMethod">List method.</param>
    /// <param name="nodeMap">Node map, null for defaults - ground or air.</param>
    public void InsertInQueue(PathMoveableGroundUnit unit, Vector3 startPos, Vector3 endPos, System.Action<ELNERO_List<Vector3>> listMethod, PathGridNode[,] nodeMap, Vector3 rangeTarget, int mustBeWithinRange = -1, bool findExactEndPos = false)
    {
        //if start or end positions are not valid, don't bother
		if ((Singleton<TileMap>.Instance != null) &&
			(!Singleton<TileMap>.Instance.IsWorldPosWithinTileMap(startPos) ||
				!Singleton<TileMap>.Instance.IsWorldPosWithinTileMap(endPos)))
        {
			// An out-of-map start or end still completes the callback with an empty path, so
			// callers never wait forever.
			if (listMethod != null)
				listMethod(new ELNERO_List<Vector3>());

			return;
        }

        //queue up the process find path for this pathing unit
        PathQueue queue = null;

        //determine which node map to use ground or air, use passed in map if provided
        if (nodeMap == null)
        {
            // The ground map is chosen from the unit's flag unless the caller passes an explicit
            // map.
            if (unit.isGroundItem)
            {
                queue = GetPathQueueFromPool();
                queue.Reset(groundMap, unit, startPos, endPos, listMethod, rangeTarget, mustBeWithinRange, findExactEndPos);
            }
            else
            {
                queue = GetPathQueueFromPool();
                queue.Reset(airMap, unit, startPos, endPos, listMethod, rangeTarget, mustBeWithinRange, findExactEndPos);
            }
        }
        else
        {
            queue = GetPathQueueFromPool();
            queue.Reset(nodeMap, unit, startPos, endPos, listMethod, rangeTarget, mustBeWithinRange, findExactEndPos);
        }

		Warband w = ((Unit)unit).ActiveWarband;

		// Only one pending queue is kept per warband. A new request replaces the previous one
		// unless the previous one is an unfinished lead-unit path and the new one is for a
		// different unit.
		if (warbandQueues.ContainsKey (w) == false) 
		{
			warbandQueues.Add (w, queue);
		} 
		else 
		{
			//if existing path queue and... 
			//the lead unit in the warband is processing, and...
			//the new queue is not for the lead unit, and...
			//the queue is not complete...
			if (warbandQueues [w] != null && 
                warbandQueues [w].pathingUnit == w.LeadUnit &&
				warbandQueues [w].pathingUnit != unit &&
				warbandQueues [w].isProcessingComplete == false)
            {
                //we don't want this path, since we're already processing a path for the lead unit
                ReturnPathQueueToPool(queue);
                return;
			}
            //else overwrite the queue with this new one
            else
            {
                // A replaced queue that has not started is returned to the pool here. If its
                // coroutine has already started, that coroutine still finishes and returns the queue itself.
                PathQueue replaced = warbandQueues[w];
                if (replaced != null && replaced != queue &&
                    !replaced.isInPoolUnused && !replaced.isProcessingStarted &&
                    replaced.pathingUnit != null && ((Unit)replaced.pathingUnit).ActiveWarband == w)
                {
                    ReturnPathQueueToPool(replaced);
                }
                warbandQueues[w] = queue;
            }
        }
    }

    /// <summary>
    /// Adds a tile item ref to ground map, stamps it out onto its respective occupying nodes reference for fast lookup. for fast lookup, if you want an item anywhere on the map, doing "groundMap[x,z].occupyingTileItems.AddItemToContainer(item);" is much faster then looping over all items searching for it
    /// </summary>
    /// <param name="gridX">Grid x.</param>
    /// <param name="gridY">Grid y.</param>
    /// <param name="tile">Tile.</param>   
    public void AddTileItemToGroundMap(int gridX, int gridY, TileItem tile)
    {
        // The container is created lazily, so a node's occupyingTileItems stays null until
        // something is placed on it. Readers check for null throughout.
        if (groundMap[gridX, gridY].occupyingTileItems == null)
        {
            groundMap[gridX, gridY].occupyingTileItems = new TileItemContainer();
        }

        groundMap[gridX, gridY].occupyingTileItems.AddItemToContainer(tile);
    }

    /// <summary>
    /// removes item from ground map node
    /// </summary>
    /// <param name="gridX">Grid x.</param>
    /// <param name="gridY">Grid y.</param>
    /// <param name="tile">Tile.</param>
    public void RemoveTileItemFromGroundMap(int gridX, int gridY, TileItem tile)
    {
        if (groundMap[gridX, gridY].occupyingTileItems == null)
        {
            return;
        }
		groundMap[gridX, gridY].occupyingTileItems.RemoveItem(tile);
    }

    /// <summary>
    /// Adds a tile item ref to air map, stamps it out onto its respective occupying nodes reference for fast lookup. for fast lookup, if you want an item anywhere on the map, doing "airMap[x,z].occupyingTileItems.AddItemToContainer(item);" is much faster then looping over all items searching for it
    /// </summary>
    /// <param name="gridX">Grid x.</param>
    /// <param name="gridY">Grid y.</param>
    /// <param name="tile">Tile.</param>   
    public void AddTileItemToAirMap(int gridX, int gridY, TileItem tile)
    {
        if (airMap[gridX, gridY].occupyingTileItems == null)
        {
            airMap[gridX, gridY].occupyingTileItems = new TileItemContainer();
        }

        airMap[gridX, gridY].occupyingTileItems.AddItemToContainer(tile);
    }

    /// <summary>
    /// removes item from air map node
    /// </summary>
    /// <param name="gridX">Grid x.</param>
    /// <param name="gridY">Grid y.</param>
    /// <param name="tile">Tile.</param>
    public void RemoveTileItemFromAirMap(int gridX, int gridY, TileItem tile)
    {
        if (airMap[gridX, gridY].occupyingTileItems == null)
        {
            return;
        }
		airMap[gridX, gridY].occupyingTileItems.RemoveItem(tile);
    }

    /// <summary>
    /// reset all maps and data structures used here
    /// </summary>
    public void ClearAll()
    {
        // Coroutines are stopped first so that no running search touches queues or maps while they
        // are being cleared.
        StopAllCoroutines();

        //reset managed pools that back the queues
		foreach (PathQueue q in warbandQueues.Values)
		{
			if (q != null)
				ReturnPathQueueToPool(q);
		}
		warbandQueues.Clear();

		// Array.Clear nulls the node references but keeps the array, and isInit is not reset, so
		// InitFromTileMap will not rebuild the map afterwards.
		if (groundMap != null)
			System.Array.Clear (groundMap, 0, groundMap.Length);
		
		if (airMap != null)
			System.Array.Clear (airMap, 0, airMap.Length);

        if(pathQueuePool != null)
        {
            // Pools are emptied and not refilled here. Later requests fall back to allocating new
            // queues and search nodes.
            pathQueuePool.Clear();
        }

        if(pathGridNodeSearchPool != null)
        {
            pathGridNodeSearchPool.Clear();
        }
    }

    #endregion

    #region Path Finding Control

    /// <summary>
    /// the core pathfinding algorithm, finds an astar based path
    /// </summary>
    /// <returns>The path.</returns>
    /// <param name="queue">Queue.</param>
    public IEnumerator FindPath(PathQueue queue)
    {
		float debugTime = Time.time; //start time for the debug stats

        if (debugShowSearchStats)
        {
            debugExploredNodeCount = 0;
        }

        //reuse the unit's processing path list to avoid allocation and gc
		ELNERO_List<Vector3> returnPath = queue.pathingUnit.PathfindingProcessingPath;
        returnPath.Clear();

        //false when the end node had to be replaced by a nearby valid node
        bool endPosValid = true;

        //init the start and end nodes
        queue.startNode = SetStartNode(queue, queue.nodeMap, queue.startPos, queue.rangeTarget, queue.mustBeWithinRange);
        queue.endNode = SetEndNode(queue, queue.nodeMap, queue.endPos, queue.rangeTarget, queue.mustBeWithinRange, queue.findExactEndPos);

        if (queue.startNode != null)
        {
            //fallback in an end node not valid when units hanging around attacking walls, finds a nearby valid node
            if(queue.endNode == null)
            {
                endPosValid = false;
                FindEndNode(queue);

                //if we can't find a path to the defaults, dump out
                if (queue.endNode == null)
                {
                    // This is reset on every exit path so that the next FindEndNode call gets its
                    // full round budget.
                    maxSearchRounds = 0;
                    queue.isProcessingComplete = true;
                    // Callers get an empty list instead of null on every failure path.
                    queue.storeRef(new ELNERO_List<Vector3>());

                    if (debugShowSearchStats)
                    {
                        Debug.Log("finished pathing for " + queue.pathingUnit.name + ", no nodes found");
                    }

                    ReturnPathQueueToPool(queue);
                    yield break;
                }
            }

            //add to open list and sorted open list
            queue.openList[queue.startNode.ID] = queue.startNode;
            // The start node seeds both structures: openList is indexed by map ID, and
            // sortedOpenList is the heap that holds pooled search nodes.
            BHInsertNode(queue, GetPathGridNodeSearchFromPool(queue.startNode.ID, queue.startNode.F));

            //keep searching until we find a path or we can't find one
            bool endLoop = false;

            while (!endLoop)
            {
                //grab node
                //early out for when there are no more nodes, final result is a zero count result returned
                if (queue.sortedOpenList.Count == 0)
                {
                    queue.isProcessingComplete = true;
                    queue.storeRef(new ELNERO_List<Vector3>());

                    // A failed path redeploys a Unit only when realm units are shown. Other
                    // pathing unit types just receive the empty path.
                    if (QualityManager.ShouldShowRealmUnits ()) 
                    {
                        //no path was found, redeploy the unit
                        if (queue.pathingUnit is Unit)
						{
							Unit u = queue.pathingUnit as Unit;

							Singleton<RealmUnitManager>.Instance.RedeployAtLocation(u.Data, true);
                        }
                    }

                    ReturnPathQueueToPool(queue);
                    yield break;
                }

                //take the lowest cost node off the open list and close it
				int nsID = BHGetLowest(queue);
				// The popped ID is still present in openList at this point. It is moved to
				// closedList and then cleared from openList, so OnOpenList and OnClosedList never
				// both hold it.
				queue.currentNode = queue.openList[nsID];
				queue.closedList[queue.currentNode.ID] = queue.currentNode;
                queue.openList[nsID] = null;

                //check if until we found the end node
                if (queue.currentNode.ID == queue.endNode.ID)
                {
                    endLoop = true;
                }
                else if (MoveDiagonal)
                {
                    NeighbourCheck(queue);
                }
                else
                {
                    NonDiagonalNeighborCheck(queue);
                }
            }

            //final clean up
            //add nodes from endNode to start node
            while (queue.currentNode.parent != null)
            {
                //add the node position
                returnPath.Add(new Vector3(queue.currentNode.xCoord, queue.currentNode.yCoord, queue.currentNode.zCoord));

                //move up the chain until we hit the start node, then we are done
                queue.currentNode = queue.currentNode.parent;
            }

            //add start node
            returnPath.Add(queue.startPos);

            //reverse to create a start to end path list
            returnPath.Reverse();

            //trim redundant points near the ends of the path when the end position was valid
            if (returnPath.Count > 2)
            {
                if (endPosValid)
                {
                    // If the final point is closer to the point two back than the second-to-last
                    // hop is long, the second-to-last point is a detour and is dropped. Example:
                    // with the points A, B and End, where |A-End| < |A-B|, B is removed.
                    if (Vector3.Distance(returnPath[returnPath.Count - 1], returnPath[returnPath.Count - 3]) < Vector3.Distance(returnPath[returnPath.Count - 3], returnPath[returnPath.Count - 2]))
                    {
                        returnPath.RemoveAt(returnPath.Count - 2);
                    }
                    // If the first tile is closer to startPos than to the next point's stretch,
                    // the tile centre at index 0 is dropped so the unit does not step back to it.
                    // Because startPos was added before Reverse, index 0 equals startPos and this
                    // always compares against a distance of zero first.
                    if (Vector3.Distance(returnPath[1], queue.startPos) < Vector3.Distance(returnPath[0], returnPath[1]))
                    {
                        returnPath.RemoveAt(0);
                    }
                }
            }

            //return path list
            maxSearchRounds = 0;
            queue.isProcessingComplete = true;
            queue.storeRef(returnPath);
        }
        else
        {
            maxSearchRounds = 0;

            queue.isProcessingComplete = true;
            queue.storeRef(new ELNERO_List<Vector3>());
        }

        if (debugShowSearchStats)
        {
			Debug.Log("finished pathing for " + queue.pathingUnit.name + ", took " + (Time.time - debugTime) + " secs to explore " + debugExploredNodeCount + " nodes");
        }

        ReturnPathQueueToPool(queue);
        // This yields once after the whole search has finished. The search itself runs to
        // completion within a single frame.
        yield return null;
    }


    #endregion

    #region Path Helpers

    /// <summary>
    /// sets the start node, ignoring walkability and occupying units
    /// make sure to check the return and not null before calling this
    /// </summary>
    /// <returns>The start node.</returns>
    /// <param name="queue">Queue we are working with.</param>
    /// <param name="nodeMap">Node map, ground or air.</param>
    /// <param name="start">Start position.</param>
    /// <param name="rangeTarget">Range target.</param>
    /// <param name="mustBeWithinRange">Must be within range.</param>
    private PathGridNode SetStartNode(PathQueue queue, PathGridNode[,] nodeMap, Vector3 start, Vector3 rangeTarget, int mustBeWithinRange)
    {
		// The start tile is accepted whether or not it is walkable and whether or not a unit
		// occupies it.
		return FindClosestNode(queue, nodeMap, start, rangeTarget, mustBeWithinRange, true, true);
    }

    /// <summary>
    /// sets the end node
    /// make sure to check the return and not null before calling this
    /// </summary>
    /// <returns>The end node.</returns>
    /// <param name="queue">Queue we are working with.</param>
    /// <param name="nodeMap">Node map, ground or air.</param>
    /// <param name="end">End position.</param>
    /// <param name="rangeTarget">Range target.</param>
    /// <param name="mustBeWithinRange">Must be within range.</param>
    /// <param name="findExactEndPos">Finds exact end pos.</param>
	private PathGridNode SetEndNode(PathQueue queue, PathGridNode[,] nodeMap, Vector3 end, Vector3 rangeTarget, int mustBeWithinRange, bool findExactEndPos)
    {
		return FindClosestNode(queue, nodeMap, end, rangeTarget, mustBeWithinRange, false, findExactEndPos);
    }

    /// <summary>
    /// finds a specified closest grid node and returns a pooled copy of it for use as the queues start/endnode
    /// returns null when no suitable node is found nearby
    /// </summary>
    /// <returns>The closest node.</returns>
    /// <param name="queue">Queue to be used.</param>
    /// <param name="nodeMap">Node map, defaults to ground.</param>
    /// <param name="worldPos">World position, start or end pos.</param>
	/// <param name="rangeTarget">Range target, source pos being attacked from.</param>
	/// <param name="mustBeWithinRange">Must be within range, # inside atk range.</param>
    /// <param name="ignoreWalkable">Ignores whether a node is walkable, gets closest reachable instead.</param>
	/// <param name="findExactEndPos">Finds exact end pos, specify to true when movement to pos and not an attack on pos.</param>
	public PathGridNode FindClosestNode(PathQueue queue, PathGridNode[,] nodeMap, Vector3 worldPos, Vector3 rangeTarget, int mustBeWithinRange, bool ignoreWalkable = false, bool findExactEndPos = false)
    {
		if (Singleton<TileMap>.Instance == null)
			return null;

		//get node
		Vector2 gridLoc = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(worldPos);
		Vector2 rangeTargetLoc = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos (rangeTarget);

		int gridLocX = (int)gridLoc.x;
		int gridLocZ = (int)gridLoc.y;

		// The tile indices are used without a bounds check. InsertInQueue rejects positions
		// outside the map before queuing.
		PathGridNode n = nodeMap [gridLocX, gridLocZ];

		//do we need to find the exact empty space to stand inside a tile in range
		//or is the enemy in the tile to attack?
		if (n.IsWalkable (true) || ignoreWalkable) 
		{
			// A move order (findExactEndPos) accepts a tile even if a unit is already standing on
			// it. An attack end needs a tile free of units.
			if (findExactEndPos ||
			    n.occupyingTileItems == null ||
			    n.occupyingTileItems.ContainsUnit () == false) 
			{
				PathGridNode result = queue.GetPathGridNodeFromPool ();
				result.Reset (gridLocX, gridLocZ, n.xCoord, n.yCoord, n.zCoord, n.ID, n.occupyingTileItems, null);
				return result;
			}
		}

		//the requested node is not usable, so search the surrounding tiles for a nearby node
		//without range, the node closest to the requested position is taken
		//with range, the node furthest from the target that is still inside the range is taken

		//set when a nearby tile holds units
		bool containsTileWithUnits = false;

        //target distance between tiles and target node
        float distanceBetweenTargetToTile = 0;

        //return value
        PathGridNode returnFromTile = null;

        //find in N n->s e->w
        for (int i = gridLocZ; i < gridLocZ + 8; i++)
        {
            for (int j = gridLocX; j < gridLocX + 8; j++)
            {
                if (i > -1 && i < nodeMap.GetLength(1) &&
                    j > -1 && j < nodeMap.GetLength(0))
                {
                    //if a wall, we can't use nodes after this in its way
                    if (!nodeMap[j, i].IsWalkable(false))
                        break;

                    //is walkable OR we want to ignore this...
                    if (nodeMap[j, i].IsWalkable(false) || ignoreWalkable)
                    {
                        //...and do not have a tile item OR don't have a unit in the tile item
                        if (findExactEndPos ||
                            nodeMap[j, i].occupyingTileItems == null ||
                            nodeMap[j, i].occupyingTileItems.ContainsUnit() == false)
                        {
                            //how close node is to target
							float tempTargetDistance = TileMapUtils.DistanceTileBased(new Vector2(j, i), rangeTargetLoc);

							//how close node is to pather (unit)
							float tempPathingDistance = TileMapUtils.DistanceTileBased(new Vector2(j, i), gridLoc);    

							//if we don't need to be within a certain range, find the closest node to travel
							if (mustBeWithinRange < 0)
							{
								// Without a range, the candidate closest to the requested tile is
								// kept. A distance of 0 means nothing has been chosen yet.
								if (distanceBetweenTargetToTile == 0 || tempPathingDistance < distanceBetweenTargetToTile)
								{
									distanceBetweenTargetToTile = tempPathingDistance;  //closest to pather
									// Each improvement takes a fresh node from the queue's pool,
									// so the earlier candidates stay claimed until the queue is
									// cleared.
									returnFromTile = queue.GetPathGridNodeFromPool();
									returnFromTile.Reset(j, i, nodeMap[j, i].xCoord, nodeMap[j, i].yCoord, nodeMap[j, i].zCoord, nodeMap[j, i].ID, nodeMap[j, i].occupyingTileItems, null);
								}
							} 
							else 
							{
								// With a range, a tile must be at most range-1 tiles from the
								// target, and the furthest such tile is kept. For example, with a
								// range of 3, tiles at distance 2 beat those at distance 1.
								if (tempTargetDistance <= mustBeWithinRange - 1)
								{
									//if we are not over the mustBeWithinRange for a range attack, find the node furthest from the target
									if (tempTargetDistance > distanceBetweenTargetToTile)
									{
										distanceBetweenTargetToTile = tempTargetDistance;
										returnFromTile = queue.GetPathGridNodeFromPool();
										returnFromTile.Reset(j, i, nodeMap[j, i].xCoord, nodeMap[j, i].yCoord, nodeMap[j, i].zCoord, nodeMap[j, i].ID, nodeMap[j, i].occupyingTileItems, null);
									}
								}
							}

                            // A usable tile skips the unit bookkeeping below. Only tiles rejected
                            // for holding a unit set containsTileWithUnits.
                            continue;
                        }
                    }

                    //if we have a unit in this tile item while we are looking for closest node in range
                    if (nodeMap[j, i].occupyingTileItems != null
                        && nodeMap[j, i].occupyingTileItems.ContainsUnit())
                    {
                        containsTileWithUnits = true;
                    }
                }
            }
        }

        //find in S n->s e->w
        for (int i = gridLocZ; i < gridLocZ + 8; i++)
        {
            for (int j = gridLocX - 1; j >= gridLocX - 7; j--)
            {
                if (i > -1 && i < nodeMap.GetLength(1) &&
                    j > -1 && j < nodeMap.GetLength(0))
                {
                    //if a wall, we can't use nodes after this in its way
                    if (!nodeMap[j, i].IsWalkable(false))
                        break;
                    
                    //is walkable OR we want to ignore this...
                    if (nodeMap[j, i].IsWalkable(false) || ignoreWalkable)
                    {
                        //...and do not have a tile item OR don't have a unit in the tile item
                        if (findExactEndPos ||
                            nodeMap[j, i].occupyingTileItems == null ||
                            nodeMap[j, i].occupyingTileItems.ContainsUnit() == false)
                        {
							//how close node is to target
							float tempTargetDistance = TileMapUtils.DistanceTileBased(new Vector2(j, i), rangeTargetLoc);

							//how close node is to pather (unit)
							float tempPathingDistance = TileMapUtils.DistanceTileBased(new Vector2(j, i), gridLoc);

							//if we don't need to be within a certain range, find the closest node to travel
							if (mustBeWithinRange < 0)
							{
								if (distanceBetweenTargetToTile == 0 || tempPathingDistance < distanceBetweenTargetToTile)
								{
									distanceBetweenTargetToTile = tempPathingDistance;  //closest to pather
									returnFromTile = queue.GetPathGridNodeFromPool();
									returnFromTile.Reset(j, i, nodeMap[j, i].xCoord, nodeMap[j, i].yCoord, nodeMap[j, i].zCoord, nodeMap[j, i].ID, nodeMap[j, i].occupyingTileItems, null);
								}
							} 
							else 
							{
								if (tempTargetDistance <= mustBeWithinRange - 1)
								{
									//if we are not over the mustBeWithinRange for a range attack, find the node furthest from the target
									if (tempTargetDistance > distanceBetweenTargetToTile)
									{
										distanceBetweenTargetToTile = tempTargetDistance;
										returnFromTile = queue.GetPathGridNodeFromPool();
										returnFromTile.Reset(j, i, nodeMap[j, i].xCoord, nodeMap[j, i].yCoord, nodeMap[j, i].zCoord, nodeMap[j, i].ID, nodeMap[j, i].occupyingTileItems, null);
									}
								}
							}

                            continue;
                        }
                    }

                    //if we have a unit in this tile item while we are looking for closest node in range
                    if (nodeMap[j, i].occupyingTileItems != null
                        && nodeMap[j, i].occupyingTileItems.ContainsUnit())
                    {
                        containsTileWithUnits = true;
                    }
                }
            }
        }

		//find in E n->s e->w
		for (int i = gridLocZ - 1; i >= gridLocZ - 7; i--)
        {
			for (int j = gridLocX; j < gridLocX + 8; j++)
            {
                if (i > -1 && i < nodeMap.GetLength(1) &&
                    j > -1 && j < nodeMap.GetLength(0))
                {
                    //if a wall, we can't use nodes after this in its way
                    if (!nodeMap[j, i].IsWalkable(false))
                        break;

                    //is walkable OR we want to ignore this...
                    if (nodeMap[j, i].IsWalkable(false) || ignoreWalkable)
                    {
                        //...and do not have a tile item OR don't have a unit in the tile item
                        if (findExactEndPos ||
                            nodeMap[j, i].occupyingTileItems == null ||
                            nodeMap[j, i].occupyingTileItems.ContainsUnit() == false)
                        {
							//how close node is to target
							float tempTargetDistance = TileMapUtils.DistanceTileBased(new Vector2(j, i), rangeTargetLoc);

							//how close node is to pather (unit)
							float tempPathingDistance = TileMapUtils.DistanceTileBased(new Vector2(j, i), gridLoc);

							//if we don't need to be within a certain range, find the closest node to travel
							if (mustBeWithinRange < 0)
							{
								if (distanceBetweenTargetToTile == 0 || tempPathingDistance < distanceBetweenTargetToTile)
								{
									distanceBetweenTargetToTile = tempPathingDistance;  //closest to pather
									returnFromTile = queue.GetPathGridNodeFromPool();
									returnFromTile.Reset(j, i, nodeMap[j, i].xCoord, nodeMap[j, i].yCoord, nodeMap[j, i].zCoord, nodeMap[j, i].ID, nodeMap[j, i].occupyingTileItems, null);
								}
							} 
							else 
							{
								if (tempTargetDistance <= mustBeWithinRange - 1)
								{
									//if we are not over the mustBeWithinRange for a range attack, find the node furthest from the target
									if (tempTargetDistance > distanceBetweenTargetToTile)
									{
										distanceBetweenTargetToTile = tempTargetDistance;
										returnFromTile = queue.GetPathGridNodeFromPool();
										returnFromTile.Reset(j, i, nodeMap[j, i].xCoord, nodeMap[j, i].yCoord, nodeMap[j, i].zCoord, nodeMap[j, i].ID, nodeMap[j, i].occupyingTileItems, null);
									}
								}
							}

                            continue;
                        }
                    }

                    //if we have a unit in this tile item while we are looking for closest node in range
                    if (nodeMap[j, i].occupyingTileItems != null
                        && nodeMap[j, i].occupyingTileItems.ContainsUnit())
                    {
                        containsTileWithUnits = true;
                    }
                }
            }
        }

		//find in W n->s e->w
		for (int i = gridLocZ - 1; i >= gridLocZ - 7; i--)
        {
			for (int j = gridLocX - 1; j >= gridLocX - 7; j--)
            {
                if (i > -1 && i < nodeMap.GetLength(1) &&
                    j > -1 && j < nodeMap.GetLength(0))
                {
                    //if a wall, we can't use nodes after this in its way
                    if (!nodeMap[j, i].IsWalkable(false))
                        break;

                    //is walkable OR we want to ignore this...
                    if (nodeMap[j, i].IsWalkable(false) || ignoreWalkable)
                    {
                        //...and do not have a tile item OR don't have a unit in the tile item
                        if (findExactEndPos ||
                            nodeMap[j, i].occupyingTileItems == null ||
                            nodeMap[j, i].occupyingTileItems.ContainsUnit() == false)
                        {
							//how close node is to target
							float tempTargetDistance = TileMapUtils.DistanceTileBased(new Vector2(j, i), rangeTargetLoc);

							//how close node is to pather (unit)
							float tempPathingDistance = TileMapUtils.DistanceTileBased(new Vector2(j, i), gridLoc);

							//if we don't need to be within a certain range, find the closest node to travel
							if (mustBeWithinRange < 0)
							{
								if (distanceBetweenTargetToTile == 0 || tempPathingDistance < distanceBetweenTargetToTile)
								{
									distanceBetweenTargetToTile = tempPathingDistance;  //closest to pather
									returnFromTile = queue.GetPathGridNodeFromPool();
									returnFromTile.Reset(j, i, nodeMap[j, i].xCoord, nodeMap[j, i].yCoord, nodeMap[j, i].zCoord, nodeMap[j, i].ID, nodeMap[j, i].occupyingTileItems, null);
								}
							} 
							else 
							{
								if (tempTargetDistance <= mustBeWithinRange - 1)
								{
									//if we are not over the mustBeWithinRange for a range attack, find the node furthest from the target
									if (tempTargetDistance > distanceBetweenTargetToTile)
									{
										distanceBetweenTargetToTile = tempTargetDistance;
										returnFromTile = queue.GetPathGridNodeFromPool();
										returnFromTile.Reset(j, i, nodeMap[j, i].xCoord, nodeMap[j, i].yCoord, nodeMap[j, i].zCoord, nodeMap[j, i].ID, nodeMap[j, i].occupyingTileItems, null);
									}
								}
							}

                            continue;
                        }
                    }

                    //if we have a unit in this tile item while we are looking for closest node in range
                    if (nodeMap[j, i].occupyingTileItems != null
                        && nodeMap[j, i].occupyingTileItems.ContainsUnit())
                    {
                        containsTileWithUnits = true;
                    }
                }
            }
        }

        //if after all attempts we found a valid node...
        if(returnFromTile != null)
        {
            return returnFromTile;
        }
        //fall back to the nearby tiles that hold units, preferring those with the fewest units
        else if (containsTileWithUnits)
        {
			PathGridNode biggestClosestTile = null;     //best tile in range
			PathGridNode lowestClosestTile = null;      //fallback tile when none is in range
			int lowestTileCount = -1;                   //unit count of the best tile

            //find in N n->s e->w
			for (int i = gridLocZ; i < gridLocZ + 8; i++)
			{
				for (int j = gridLocX; j < gridLocX + 8; j++)
				{
					if (i > -1 && i < nodeMap.GetLength(1) &&
					    j > -1 && j < nodeMap.GetLength(0))
					{
                        //if a wall, we can't use nodes after this in its way
                        if (!nodeMap[j, i].IsWalkable(false))
                            break;
                        
						//is walkable OR we want to ignore this...
						if (nodeMap[j, i].IsWalkable (false) || ignoreWalkable)
                        {
							//...and the tile holds units
							if (nodeMap [j, i].occupyingTileItems != null &&
							    nodeMap [j, i].occupyingTileItems.ContainsUnit ())
                            {
                                //only tiles with fewer units than the best so far
                                if (lowestTileCount == -1 || nodeMap [j, i].occupyingTileItems.GetUnitItems ().Count < lowestTileCount)
                                {
									//how close node is to target
									float tempTargetDistance = TileMapUtils.DistanceTileBased (new Vector2 (j, i), rangeTargetLoc);

									//if we are not over the mustBeWithinRange for a range attack, find the node furthest from the target
									if (mustBeWithinRange < 0 || (tempTargetDistance <= mustBeWithinRange - 1 && tempTargetDistance > distanceBetweenTargetToTile))
                                    {
										distanceBetweenTargetToTile = tempTargetDistance;
										lowestTileCount = nodeMap [j, i].occupyingTileItems.GetUnitItems ().Count;

										biggestClosestTile = queue.GetPathGridNodeFromPool ();
										biggestClosestTile.Reset (j, i, nodeMap [j, i].xCoord, nodeMap [j, i].yCoord, nodeMap [j, i].zCoord, nodeMap [j, i].ID, nodeMap [j, i].occupyingTileItems, null);
									}
                                    else
                                    {
										// A tile with fewer units that misses the range test is
										// remembered only as a last resort.
										lowestClosestTile = queue.GetPathGridNodeFromPool ();
										lowestClosestTile.Reset (j, i, nodeMap [j, i].xCoord, nodeMap [j, i].yCoord, nodeMap [j, i].zCoord, nodeMap [j, i].ID, nodeMap [j, i].occupyingTileItems, null);
									}
                                }
							}
						}
					}
				}
			}

            //find in S n->s e->w
			for (int i = gridLocZ; i < gridLocZ + 8; i++)
			{
				for (int j = gridLocX - 1; j >= gridLocX - 7; j--)
				{
					if (i > -1 && i < nodeMap.GetLength(1) &&
                        j > -1 && j < nodeMap.GetLength(0))
                    {
                        //if a wall, we can't use nodes after this in its way
                        if (!nodeMap[j, i].IsWalkable(false))
                            break;
                        
                        //is walkable OR we want to ignore this...
                        if (nodeMap[j, i].IsWalkable(false) || ignoreWalkable)
                        {
                            //...and the tile holds units
                            if (nodeMap[j, i].occupyingTileItems != null &&
                                nodeMap[j, i].occupyingTileItems.ContainsUnit())
                            {
                                //only tiles with fewer units than the best so far
                                if (lowestTileCount == -1 || nodeMap [j, i].occupyingTileItems.GetUnitItems ().Count < lowestTileCount)
                                {
									//how close node is to target
									float tempTargetDistance = TileMapUtils.DistanceTileBased (new Vector2 (j, i), rangeTargetLoc);

									//if we are not over the mustBeWithinRange for a range attack, find the node furthest from the target
									if (mustBeWithinRange < 0 || (tempTargetDistance <= mustBeWithinRange - 1 && tempTargetDistance > distanceBetweenTargetToTile))
                                    {
										distanceBetweenTargetToTile = tempTargetDistance;
										lowestTileCount = nodeMap [j, i].occupyingTileItems.GetUnitItems ().Count;

										biggestClosestTile = queue.GetPathGridNodeFromPool();
										biggestClosestTile.Reset(j, i, nodeMap[j, i].xCoord, nodeMap[j, i].yCoord, nodeMap[j, i].zCoord, nodeMap[j, i].ID, nodeMap[j, i].occupyingTileItems, null);
									}
                                    else
                                    {
										lowestClosestTile = queue.GetPathGridNodeFromPool ();
										lowestClosestTile.Reset (j, i, nodeMap [j, i].xCoord, nodeMap [j, i].yCoord, nodeMap [j, i].zCoord, nodeMap [j, i].ID, nodeMap [j, i].occupyingTileItems, null);
                                    }
                                }
                            }
                        }
                    }
                }
            }

			//find in E n->s e->w
			for (int i = gridLocZ - 1; i >= gridLocZ - 7; i--)
			{
				for (int j = gridLocX; j < gridLocX + 8; j++)
				{
					if (i > -1 && i < nodeMap.GetLength(1) &&
                        j > -1 && j < nodeMap.GetLength(0))
                    {
                        //if a wall, we can't use nodes after this in its way
                        if (!nodeMap[j, i].IsWalkable(false))
                            break;
                        
                        //is walkable OR we want to ignore this...
                        if (nodeMap[j, i].IsWalkable(false) || ignoreWalkable)
                        {
                            //...and the tile holds units
                            if (nodeMap[j, i].occupyingTileItems != null &&
                                nodeMap[j, i].occupyingTileItems.ContainsUnit())
                            {
                                //only tiles with fewer units than the best so far
                                if (lowestTileCount == -1 || nodeMap [j, i].occupyingTileItems.GetUnitItems ().Count < lowestTileCount)
                                {
									//how close node is to target
									float tempTargetDistance = TileMapUtils.DistanceTileBased (new Vector2 (j, i), rangeTargetLoc);

									//if we are not over the mustBeWithinRange for a range attack, find the node furthest from the target
									if (mustBeWithinRange < 0 || (tempTargetDistance <= mustBeWithinRange - 1 && tempTargetDistance > distanceBetweenTargetToTile))
                                    {
										distanceBetweenTargetToTile = tempTargetDistance;
										lowestTileCount = nodeMap [j, i].occupyingTileItems.GetUnitItems ().Count;

										biggestClosestTile = queue.GetPathGridNodeFromPool();
										biggestClosestTile.Reset(j, i, nodeMap[j, i].xCoord, nodeMap[j, i].yCoord, nodeMap[j, i].zCoord, nodeMap[j, i].ID, nodeMap[j, i].occupyingTileItems, null);
									}
                                    else
                                    {
										lowestClosestTile = queue.GetPathGridNodeFromPool ();
										lowestClosestTile.Reset (j, i, nodeMap [j, i].xCoord, nodeMap [j, i].yCoord, nodeMap [j, i].zCoord, nodeMap [j, i].ID, nodeMap [j, i].occupyingTileItems, null);
                                    }
                                }
                            }
                        }
                    }
                }
            }

			//find in W n->s e->w
			for (int i = gridLocZ - 1; i >= gridLocZ - 7; i--)
			{
				for (int j = gridLocX - 1; j >= gridLocX - 7; j--)
				{
					if (i > -1 && i < nodeMap.GetLength(1) &&
                        j > -1 && j < nodeMap.GetLength(0))
                    {
                        //if a wall, we can't use nodes after this in its way
                        if (!nodeMap[j, i].IsWalkable(false))
                            break;
                        
                        //is walkable OR we want to ignore this...
                        if (nodeMap[j, i].IsWalkable(false) || ignoreWalkable)
                        {
                            //...and the tile holds units
                            if (nodeMap[j, i].occupyingTileItems != null &&
                                nodeMap[j, i].occupyingTileItems.ContainsUnit())
                            {
                                //only tiles with fewer units than the best so far
                                if (lowestTileCount == -1 || nodeMap [j, i].occupyingTileItems.GetUnitItems ().Count < lowestTileCount)
                                {
									//how close node is to target
									float tempTargetDistance = TileMapUtils.DistanceTileBased (new Vector2 (j, i), rangeTargetLoc);

									//if we are not over the mustBeWithinRange for a range attack, find the node furthest from the target
									if (mustBeWithinRange < 0 || (tempTargetDistance <= mustBeWithinRange - 1 && tempTargetDistance > distanceBetweenTargetToTile))
                                    {
										distanceBetweenTargetToTile = tempTargetDistance;
										lowestTileCount = nodeMap [j, i].occupyingTileItems.GetUnitItems ().Count;

										biggestClosestTile = queue.GetPathGridNodeFromPool();
										biggestClosestTile.Reset(j, i, nodeMap[j, i].xCoord, nodeMap[j, i].yCoord, nodeMap[j, i].zCoord, nodeMap[j, i].ID, nodeMap[j, i].occupyingTileItems, null);
									}
                                    else
                                    {
										lowestClosestTile = queue.GetPathGridNodeFromPool ();
										lowestClosestTile.Reset (j, i, nodeMap [j, i].xCoord, nodeMap [j, i].yCoord, nodeMap [j, i].zCoord, nodeMap [j, i].ID, nodeMap [j, i].occupyingTileItems, null);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //return the best tile in range first, else the fallback tile
            if (biggestClosestTile != null)
            {
                return biggestClosestTile;
            }

            return lowestClosestTile;
        }

		return null;
    }

    #endregion

    #region Internal Path Helper

    /// <summary>
    /// finds another node to path to end for within range to node, used for attacking and such when defaults fail
    /// </summary>
    /// <param name="queue">Queue.</param>
    private void FindEndNode(PathQueue queue)
    {
		if (Singleton<TileMap>.Instance == null)
			return;

		//get node
		Vector2 endPosGridLoc = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(queue.endPos);

		int endPosGridLocX = (int)endPosGridLoc.x;
		int endPosGridLocZ = (int)endPosGridLoc.y;

		PathGridNode endPosNode = queue.nodeMap[endPosGridLocX, endPosGridLocZ];

        //grow the search square until nodes are found or the round limit is hit
        ELNERO_List<PathGridNode> nodes = new ELNERO_List<PathGridNode>();
        int searchSquareSize = 1;

        // The round limit is 10 divided by the tile width, and it is a float comparison. With a
        // tile width of 2, up to 5 rings are searched, at radius 1 through 5. maxSearchRounds is a
        // shared field, so it must be zeroed after each path or later searches start with fewer
        // rounds.
        while (nodes.Count < 1 && maxSearchRounds < 10.0f / Singleton<TileMap>.Instance.TileUnitSizeWidth)
        {
			nodes = EndNodeNeighbourCheck(queue.nodeMap, endPosGridLocX, endPosGridLocZ, searchSquareSize);
            searchSquareSize += 1;
            maxSearchRounds += 1;
        }

        //if we found nodes in this search, find the best
        if (nodes.Count > 0)
        {
            // This is a sentinel that is higher than any heuristic on a real map. The first
            // candidate always replaces it, so selectedNode is non-null when nodes is non-empty.
            int lowestCost = 99999999;
            PathGridNode tempNode;
            PathGridNode selectedNode = null;

            //we want to find the distance between the nodes we are considering
            for (int i = 0; i < nodes.Count; i++)
            {
                tempNode = nodes[i];
				// The candidate nearest the requested end by weighted Manhattan distance wins. On
				// ties the first one in ring scan order is kept.
				int tempHeuristics = GetHeuristics(endPosNode, tempNode, queue.pathingUnit);

                if (tempHeuristics < lowestCost)
                {
                    lowestCost = tempHeuristics;
                    selectedNode = tempNode;
                }
            }

            queue.endNode = queue.GetPathGridNodeFromPool();
            queue.endNode.Reset(selectedNode.x, selectedNode.y, selectedNode.xCoord, selectedNode.yCoord, selectedNode.zCoord, selectedNode.ID, selectedNode.occupyingTileItems, null);
        }
    }

    /// <summary>
    /// finds all walkable nodes on the edge of a hollow square of the given radius around the node
    /// </summary>
    /// <returns>The neighbour check.</returns>
    /// <param name="nodeMap">Node map.</param>
    /// <param name="x">The grid x coordinate.</param>
    /// <param name="z">The grid z coordinate.</param>
    /// <param name="r">Radius of search squre.</param>
	private ELNERO_List<PathGridNode> EndNodeNeighbourCheck(PathGridNode[,] nodeMap, int x, int z, int r)
    {
		ELNERO_List<PathGridNode> nodes = new ELNERO_List<PathGridNode>();

        for (int j = (z - r); j < (z + r + 1); j++)
        {
            for (int i = (x - r); i < (x + r + 1); i++)
            {
                if (j > -1 && i > -1 &&
                    j < nodeMap.GetLength(1) && i < nodeMap.GetLength(0))
                {
                    //add all nodes in the hollow square around the provided node to return list of nodes
                    if (j < z - r + 1 || j > z + r - 1 || i < x - r + 1 || i > x + r - 1)
                    {
                        // Neighbour candidates must be walkable, which excludes wall tiles from
                        // end node replacement.
                        if(nodeMap[i,j].IsWalkable(true))
                            nodes.Add(nodeMap[i, j]);
                    }
                }
            }
        }
        return nodes;
    }

    #endregion

    #region Path Finding Helpers

    /// <summary>
    /// a star search to grow the open list and select nodes from it to close and to and from with, and so on.
    /// </summary>
    /// <param name="queue">Queue.</param>
    private void NeighbourCheck(PathQueue queue)
    {
	    int pathableX = queue.currentNode.x;
	    int pathableZ = queue.currentNode.y;

	    for (int z = (pathableZ - 1); z < (pathableZ + 2); z++)
	    {
		    for (int x = (pathableX - 1); x < (pathableX + 2); x++)
		    {
			    //check for out of bounds
			    if (z > -1 && z < queue.nodeMap.GetLength(1) &&
				    x > -1 && x < queue.nodeMap.GetLength(0))
			    {
				    //make sure its not the current node
				    if (z != pathableZ || x != pathableX)
				    {
					    //make sure we are able to travel to it, and not already closed the node
					    if (queue.nodeMap[x, z].IsWalkable(true) && !OnClosedList(queue, queue.nodeMap[x, z].ID))
					    {
						    if (!OnOpenList(queue, queue.nodeMap[x, z].ID))
						    {
							    //create a new search node to add to the open list 
								PathGridNode pathableNode = queue.GetPathGridNodeFromPool();
								pathableNode.Reset(queue.nodeMap[x, z].x, queue.nodeMap[x, z].y, queue.nodeMap[x, z].xCoord, queue.nodeMap[x, z].yCoord, queue.nodeMap[x, z].zCoord, queue.nodeMap[x, z].ID, queue.nodeMap[x, z].occupyingTileItems, queue.currentNode);
							    pathableNode.H = GetHeuristics(queue.endNode, queue.nodeMap[x, z].x, queue.nodeMap[x, z].y, queue.pathingUnit);
							    pathableNode.G = GetMovementCost(queue.pathingUnit, queue.nodeMap[pathableX, pathableZ], queue.nodeMap[x, z]) + queue.currentNode.G;
							    pathableNode.F = pathableNode.H + pathableNode.G;

							    //add this to the open list specially
							    queue.openList[pathableNode.ID] = pathableNode;

                                PathGridNodeSearch n = GetPathGridNodeSearchFromPool(pathableNode.ID, pathableNode.F);
							    BHInsertNode(queue, n);

							    //just for debugging for if this is on
							    if (debugShowSearchStats)
							    {
								    debugExploredNodeCount += 1;
							    }

							    if (debugShowSearchedNodes)
							    {
								    // This spawns one debug marker per explored node. It is meant
								    // only for debugging because it allocates objects during the
								    // search.
								    Instantiate(debugPathNodePrefab, new Vector3(pathableNode.xCoord, pathableNode.yCoord, pathableNode.zCoord), transform.rotation);
							    }
						    }
						    else //if its on the open list...
						    {
							    //get the node for use later
							    PathGridNode pathableNode = GetNodeFromOpenList(queue, queue.nodeMap[x, z].ID);

							    //if currentNode.g + movement cost < items g -> update te item in the open list
							    if (queue.currentNode.G + GetMovementCost(queue.pathingUnit, queue.nodeMap[pathableX, pathableZ], queue.nodeMap[x, z]) < queue.openList[queue.nodeMap[x, z].ID].G)
							    {
								    //update the parent to the currentnode, and the g and f values for movement
								    pathableNode.parent = queue.currentNode;
								    pathableNode.G = queue.currentNode.G + GetMovementCost(queue.pathingUnit, queue.nodeMap[pathableX, pathableZ], queue.nodeMap[x, z]);
								    pathableNode.F = pathableNode.G + pathableNode.H;

								    BHSortNode(queue, pathableNode.ID, pathableNode.F);
							    }
						    }
					    }
				    }
			    }
		    }
	    }

    }

    /// <summary>
    /// an alternitive strict movement non diagonally allowed version of the path finding algorithm
    /// </summary>
    /// <param name="queue">Queue.</param>
    private void NonDiagonalNeighborCheck(PathQueue queue)
    {
		int pathableX = queue.currentNode.x;
		int pathableZ = queue.currentNode.y;

		for (int z = (pathableZ - 1); z < (pathableZ + 2); z++)
		{
			// This loop walks the 3x3 block, but diagonal neighbours are skipped below. The cost
			// filter below also differs from NeighbourCheck.
			for (int x = (pathableX - 1); x < (pathableX + 2); x++)
			{
				//check for out of bounds
				if (z > -1 && z < queue.nodeMap.GetLength(1) &&
					x > -1 && x < queue.nodeMap.GetLength(0))
				{
					//make sure its not the current node
					if ((z != pathableZ || x != pathableX) && (z == pathableZ || x == pathableX))
					{
						//make sure we are able to travel to it, and not already closed the node: travel costs high for wall nodes etc.
						if (GetMovementCost (queue.pathingUnit, queue.nodeMap [pathableX, pathableZ], queue.nodeMap [x, z]) < 14 &&

						    queue.nodeMap [x, z].IsWalkable (true) && !OnClosedList (queue, queue.nodeMap [x, z].ID)) 
						{
							if (!OnOpenList (queue, queue.nodeMap [x, z].ID)) 
							{
								//create a new search node to add to the open list 
								PathGridNode pathableNode = queue.GetPathGridNodeFromPool ();
								pathableNode.Reset (queue.nodeMap [x, z].x, queue.nodeMap [x, z].y, queue.nodeMap [x, z].xCoord, queue.nodeMap [x, z].yCoord, queue.nodeMap [x, z].zCoord, queue.nodeMap [x, z].ID, queue.nodeMap [x, z].occupyingTileItems, queue.currentNode);
								pathableNode.H = GetHeuristics (queue.endNode, queue.nodeMap [x, z].x, queue.nodeMap [x, z].y, queue.pathingUnit);
								pathableNode.G = GetMovementCost (queue.pathingUnit, queue.nodeMap [pathableX, pathableZ], queue.nodeMap [x, z]) + queue.currentNode.G;
								pathableNode.F = pathableNode.H + pathableNode.G;

								//add this to the open list specially
								queue.openList [pathableNode.ID] = pathableNode;

								PathGridNodeSearch n = GetPathGridNodeSearchFromPool (pathableNode.ID, pathableNode.F);
								BHInsertNode (queue, n);
							} 
							else //if its on the open list...
							{
								//get the node for use later
								PathGridNode pathableNode = GetNodeFromOpenList (queue, queue.nodeMap [x, z].ID);

								//if currentNode.g + movement cost < items g -> update te item in the open list
								if (queue.currentNode.G + GetMovementCost (queue.pathingUnit, queue.nodeMap [pathableX, pathableZ], queue.nodeMap [x, z]) < queue.openList [queue.nodeMap [x, z].ID].G) {
									//update the parent to the currentnode, and the g and f values for movement
									pathableNode.parent = queue.currentNode;
									pathableNode.G = queue.currentNode.G + GetMovementCost (queue.pathingUnit, queue.nodeMap [pathableX, pathableZ], queue.nodeMap [x, z]);
									pathableNode.F = pathableNode.G + pathableNode.H;

									BHSortNode (queue, pathableNode.ID, pathableNode.F);
								}
							}
						}
					}
				}
			}
		}

    }

    /// <summary>
    /// checks if a node is on the open list
    /// </summary>
    /// <returns><c>true</c>, if on open list, <c>false</c> otherwise.</returns>
    /// <param name="queue">Queue.</param>
    /// <param name="id">The search node id.</param>
    private bool OnOpenList(PathQueue queue, int id)
    {
        return (queue.openList[id] == null ? false : true);
    }
    
    /// <summary>
    /// check if a node is on the closed list
    /// </summary>
    /// <returns><c>true</c>, if on closed list, <c>false</c> otherwise.</returns>
    /// <param name="queue">Queue.</param>
    /// <param name="id">The search node id.</param>
    private bool OnClosedList(PathQueue queue, int id)
    {
        return (queue.closedList[id] == null ? false : true);
    }

    /// <summary>
    /// gets the hueristics for a valid path node weighted by HeuristicAggression
    /// </summary>
    /// <returns>The heuristics.</returns>
    /// <param name="endNode">End node.</param>
    /// <param name="x">The grid x coordinate.</param>
	/// <param name="y">The grid y coordinate.</param>
    /// <param name="pathUnit">Path unit.</param>   
    private int GetHeuristics(PathGridNode endNode, int x, int y, PathMoveableGroundUnit pathUnit)
    {
		//manhattan distance weighted by the heuristic aggression
		int aggression = HeuristicAggression;
		int clampedAggression = aggression >= 0 ? aggression : 0;
        // With aggression 2, each tile of Manhattan distance weighs 1 + 1*2 = 3, so a distance of
        // dx 3, dy 4 gives 21. Negative aggression is clamped to 0, which gives plain Manhattan
        // distance. Weighting above 0 makes the heuristic overestimate, so the search gets faster
        // but paths may not be the shortest.
        return Mathf.Abs(x - endNode.x) * (movementBaseCostOneEmptyTile + (movementBaseCostOneEmptyTile * clampedAggression)) + Mathf.Abs(y - endNode.y) * (movementBaseCostOneEmptyTile + (movementBaseCostOneEmptyTile * clampedAggression));
    }
    /// <summary>
    /// This is the same formula as the overload above but takes two nodes. It is used by
    /// FindEndNode to rank candidate end nodes.
    /// </summary>
    private int GetHeuristics(PathGridNode a, PathGridNode b, PathMoveableGroundUnit pathUnit)
    {
		//manhattan distance weighted by the heuristic aggression
		int aggression = HeuristicAggression;
		int clampedAggression = aggression >= 0 ? aggression : 0;
		return Mathf.Abs(a.x - b.x) * (movementBaseCostOneEmptyTile + (movementBaseCostOneEmptyTile * clampedAggression)) + Mathf.Abs(a.y - b.y) * (movementBaseCostOneEmptyTile + (movementBaseCostOneEmptyTile * clampedAggression));
    }

	/// <summary>
	/// gets the movement cost for traveling from a node to a node
	/// </summary>
	/// <returns>The movement cost.</returns>
	/// <param name="unit">Unit.</param>
	/// <param name="movingFromNode">Moving from node.</param>
	/// <param name="movingToNode">Moving to node.</param>
    private int GetMovementCost(PathMoveableGroundUnit unit, PathGridNode movingFromNode, PathGridNode movingToNode)
    {
        //empty node, or a wall whose building is destroyed
        if (!movingToNode.isWall ||
            (movingToNode.occupyingTileItems != null && movingToNode.occupyingTileItems.GetBuildingItem() != null && 
				!movingToNode.occupyingTileItems.GetBuildingItem().IsAlive()))
        {
            //defender movecost to tile
            if (movingToNode.occupyingTileItems != null &&
                movingToNode.occupyingTileItems.ContainsUnit())
            {
                return movementBaseCostOneEmptyTile;
            }
            //nothing
            else
            {
                return movementBaseCostOneEmptyTile;
            }
        }

        //we are moving onto a wall node, it isn't walkable and expects combat
        Building wallBuilding = movingToNode.occupyingTileItems.GetBuildingItem();
        // Integer division follows, so a template max HP of 0 would throw a division by zero in
        // the scaled branch.
        int baseMaxHP = wallBuilding.Data.template.getCombatStatsForLevel(wallBuilding.Data.level).maxHitPoints;

        //if the wall has 0 health left, we ignore it and return a low base movement cost as if it wasnt there since its broken
        if(wallBuilding.Data.damageTaken >= baseMaxHP)
        {
            return movementBaseCostOneEmptyTile;
        }
        //if the wall is alive and we are an enemy, or the base is being viewed or built, attack
		else if (((Unit)unit).GetTeam() == GameData.Team.Enemy || Singleton<GameManager>.Exists() && (
			Singleton<GameManager>.Instance.CurrentState == GameData.GameStates.tilemap_view_base || 
			Singleton<GameManager>.Instance.CurrentState == GameData.GameStates.tilemap_base_building || 
			Singleton<GameManager>.Instance.CurrentState == GameData.GameStates.tilemap_building_placement
		))
        {
            return movementBaseCostWallAttack;
        }
        //otherwise cost scales with the remaining health and is lowered for each time the wall is targetted
        else
        {
			// Cost falls with remaining wall health and drops by the wall attack cost for each
			// unit already targeting the wall. Example with a max HP of 200, 50 damage taken and 2
			// units targeting it: (40 * 150) / 200 - 10 * 2 = 30 - 20 = 10.
			int rt = ((movementBaseCostOneWallTile * (baseMaxHP - wallBuilding.Data.damageTaken)) / baseMaxHP) - (movementBaseCostWallAttack * (movingToNode.isWallBeingTargettedCount));

            //never resolve as lower then wall attack
            if (rt < movementBaseCostWallAttack)
            {
                return movementBaseCostWallAttack;
            }

            return rt;
        }
    }

    /// <summary>
    /// gets a PathGridNode from the open list
    /// </summary>
    /// <returns>The path grid node from open list.</returns>
    /// <param name="queue">Queue.</param>
    /// <param name="id">Identifier.</param>
    private PathGridNode GetNodeFromOpenList(PathQueue queue, int id)
    {
        if (queue.openList[id] == null)
            return null;
        return queue.openList[id];
    }

    /// <summary>
    /// inserts a search node into the binary heap sorted by F
    /// </summary>
    /// <param name="queue">Queue.</param>
    /// <param name="ns">Ns.</param>
    private void BHInsertNode(PathQueue queue, PathGridNodeSearch ns)
    {
        if (queue.sortedOpenList.Count == 0)
        {
            queue.sortedOpenList.Add(ns);
            queue.openList[ns.ID].sortedIndex = 0;
            return;
        }

        queue.sortedOpenList.Add(ns);

        bool sorting = true;
		int currIndex = queue.sortedOpenList.Count - 1;
		// Every move in sortedOpenList must also update the matching openList node's sortedIndex.
		// BHSortNode relies on that index to find the entry again.
		queue.openList[ns.ID].sortedIndex = currIndex;

        while (sorting)
        {
            // The parent index in a zero-based array heap is (i-1)/2. For example, index 5 has
            // parent 2, and index 1 and index 2 both have parent 0. The integer division already
            // floors this for non-negative i.
            int parent = Mathf.FloorToInt((currIndex - 1) / 2);

            //end of sort
            if (currIndex == 0)
            {
                sorting = false;
				queue.openList[queue.sortedOpenList[currIndex].ID].sortedIndex = 0;
            }
            //if new node is lower then its parent node swap places as new nodes have priority
            else if (queue.sortedOpenList[currIndex].F < queue.sortedOpenList[parent].F)
            {
                PathGridNodeSearch sortBuffer = queue.sortedOpenList[parent];
                queue.sortedOpenList[parent] = queue.sortedOpenList[currIndex];
                queue.sortedOpenList[currIndex] = sortBuffer;

				queue.openList[queue.sortedOpenList[currIndex].ID].sortedIndex = currIndex;
				queue.openList[queue.sortedOpenList[parent].ID].sortedIndex = parent;

                currIndex = parent;
            }
            //if parent is lower then new node, finished branching for working node so end while loop
            else
            {
                sorting = false;
            }
        }
    }

    /// <summary>
    /// updates the F value of a node in the heap and moves it up to its sorted place
    /// </summary>
    /// <param name="queue">Queue.</param>
    /// <param name="id">Identifier.</param>
    /// <param name="F">F value, to be resorted.</param>
    private void BHSortNode(PathQueue queue, int id, int F)
    {
        bool sorting = true;
        // The node must still be on the open list. The index is the one kept up to date by
        // BHInsertNode and BHGetLowest.
        int currIndex = queue.openList[id].sortedIndex;

        //update the F value
        queue.sortedOpenList[currIndex].F = F;

        while (sorting)
        {
            int parent = Mathf.FloorToInt((currIndex - 1) / 2);

            //end of sort
            if (currIndex == 0)
            {
                sorting = false;
                queue.openList[queue.sortedOpenList[currIndex].ID].sortedIndex = 0;
            }
            //if new node is lower then its parent node swap places as new nodes have priority
            else if (queue.sortedOpenList[currIndex].F < queue.sortedOpenList[parent].F)
            {
                PathGridNodeSearch sortBuffer = queue.sortedOpenList[parent];
                queue.sortedOpenList[parent] = queue.sortedOpenList[currIndex];
                queue.sortedOpenList[currIndex] = sortBuffer;

                queue.openList[queue.sortedOpenList[currIndex].ID].sortedIndex = currIndex;
                queue.openList[queue.sortedOpenList[parent].ID].sortedIndex = parent;

                currIndex = parent;
            }
            //if parent is lower then new node, finished branching for working node so end while loop
            else
            {
                sorting = false;
            }
        }
    }

    /// <summary>
    /// removes the lowest F node from the top of the heap and restores the heap order
    /// </summary>
    /// <returns>The lowest.</returns>
    /// <param name="queue">Queue.</param>
    private int BHGetLowest(PathQueue queue)
    {
        //with a single node there is nothing to resort
        if (queue.sortedOpenList.Count == 1)
        {
            int gl = queue.sortedOpenList[0].ID;
			ReturnPathGridNodeSearchToPool (queue.sortedOpenList [0]);
            queue.sortedOpenList.RemoveAt(0);
            return gl;
        }
        else if (queue.sortedOpenList.Count > 1)
        {
            //get lowest value node, first item in list
            int gl = queue.sortedOpenList[0].ID;
            // The search node goes back to the pool before the last element is moved into slot 0.
            // Only its ID has been read, and that is kept in gl.
            ReturnPathGridNodeSearchToPool(queue.sortedOpenList[0]);

            //swap the first one with the last one
			queue.sortedOpenList [0] = queue.sortedOpenList [queue.sortedOpenList.Count - 1];
			queue.sortedOpenList.RemoveAt (queue.sortedOpenList.Count - 1);
			// After the last element moves to the root, its openList entry must point at index 0
			// before sifting down.
			queue.openList [queue.sortedOpenList [0].ID].sortedIndex = 0;

            //sort between the first and first child
            int parent = 0;
            bool sorting = true;

            while (sorting)
            {
                int iter1 = (parent * 2) + 1; //child 1
                int iter2 = (parent * 2) + 2; //child 2
                int swap = -1; //index of the child to swap with

                if (iter1 < queue.sortedOpenList.Count)
                {
                    swap = iter1;
                }
                else
                {
                    break;
                }

                //if there is a second item, and the second item is less then the first, set swap to the second node
                if (iter2 < queue.sortedOpenList.Count && queue.sortedOpenList[iter2].F < queue.sortedOpenList[iter1].F)
                {
                    swap = iter2;
                }


                //swap them because the swap F is less then the parent F
                if (queue.sortedOpenList[parent].F > queue.sortedOpenList[swap].F)
                {
                    PathGridNodeSearch sortBuffer = queue.sortedOpenList[parent];
                    queue.sortedOpenList[parent] = queue.sortedOpenList[swap];
                    queue.sortedOpenList[swap] = sortBuffer;
                    queue.openList[queue.sortedOpenList[parent].ID].sortedIndex = parent;
                    queue.openList[queue.sortedOpenList[swap].ID].sortedIndex = swap;
                    parent = swap;
                }
                else
                {
                    break;
                }
            }
            return gl;
        }

        // This is reached only with an empty heap. FindPath checks for that first, so -1 is never
        // used as an index there.
        return -1;
    }

    #endregion
}
