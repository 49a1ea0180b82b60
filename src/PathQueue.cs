/*
 * Holds one ground-unit pathfinding request (start and end points, result callback, unit, node
 * map, range limits) with its own open and closed arrays and a private pool of PathGridNode
 * objects. A queue built with no arguments sits idle in a pool; Reset fills in a new request
 * without reallocating anything. While the search runs, nodes come from GetPathGridNodeFromPool
 * and are also recorded as out of the pool. ClearAll then pushes every recorded node back and
 * marks the queue idle again. With deleteLists true it also drops the arrays and the pool.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PathQueue {
	
	//! Up this to account for massive maps
	private const int pathGridNodeAddInc_homerealm = 100;
	/// <summary>
	/// A battle queue's first fill is 400 nodes, and later refills add 100.
	/// </summary>
	private const int pathGridNodeAdd_battle = 400;
	private const int pathGridNodeInc_battle = 100;
	
	/////////////////////////////////////////////////////////////////////////////
	public Vector3 startPos;
	public Vector3 endPos;
	public System.Action<ELNERO_List<Vector3>> storeRef;
	public PathMoveableGroundUnit pathingUnit;
	public PathGridNode[,] nodeMap;
	/// <summary>
	/// True while idle in a pool. The parameterless constructor and ClearAll set it, and the
	/// request constructor and Reset clear it.
	/// </summary>
	public bool isInPoolUnused = true;
	public bool findExactEndPos = false;
	public int mustBeWithinRange = -1;
	public Vector3 rangeTarget;
	public bool isProcessingStarted = false;
	public bool isProcessingComplete = false;
	public ELNERO_List<PathGridNodeSearch> sortedOpenList = new ELNERO_List<PathGridNodeSearch>();
	public PathGridNode[] openList;
	public PathGridNode[] closedList;
	public PathGridNode startNode;
	public PathGridNode endNode;
	public PathGridNode currentNode;
	private Stack<PathGridNode> pathGridNodePool;
	/// <summary>
	/// Every node handed out is recorded here so that ClearAll can return it even if the search
	/// never does.
	/// </summary>
	private ELNERO_List<PathGridNode> pathGridNodes_OutOfPool;
	
	/////////////////////////////////////////////////////////////////////////////	
	public PathQueue() {
		//! When we create this PathQueue for the first time, we want to take the assumption that this is for the pool
		openList = new PathGridNode[PathFinder2D.Instance.OpenClosedListSize];
		closedList = new PathGridNode[PathFinder2D.Instance.OpenClosedListSize];
		
		pathGridNodePool = new Stack<PathGridNode>(PathFinder2D.Instance.OpenClosedListSize);
		pathGridNodes_OutOfPool = new ELNERO_List<PathGridNode>(PathFinder2D.Instance.OpenClosedListSize);
		AddMorePathGridNodesToPool(pathGridNodeAddIncrement);
		isInPoolUnused = true;
	}
	
	
	public PathQueue(PathGridNode[,] nodeMap, PathMoveableGroundUnit unit, Vector3 sPos, Vector3 ePos, System.Action<ELNERO_List<Vector3>> theRefMethod, Vector3 rangeTarget, int mustBeWithinRange=-1, bool findExactEndPos=false){
		this.startPos = sPos;
		this.endPos = ePos;
		this.storeRef = theRefMethod;
		this.pathingUnit = unit;
		this.nodeMap = nodeMap;
		this.findExactEndPos = findExactEndPos;
		this.mustBeWithinRange = mustBeWithinRange;
		this.rangeTarget = rangeTarget;
		
		
		openList = new PathGridNode[PathFinder2D.Instance.OpenClosedListSize];
		closedList = new PathGridNode[PathFinder2D.Instance.OpenClosedListSize];
		
		pathGridNodePool = new Stack<PathGridNode>(PathFinder2D.Instance.OpenClosedListSize);
		pathGridNodes_OutOfPool = new ELNERO_List<PathGridNode>(PathFinder2D.Instance.OpenClosedListSize);
		
		AddMorePathGridNodesToPool(pathGridNodeAddIncrement);
		
		isInPoolUnused= false;
	}
	
	
	/// <summary>
	/// In the two home-realm states this is always 100. Otherwise it is 400 only while both the
	/// pool and the handed-out list are empty, as in a constructor. For example, a new battle queue
	/// starts with 400 nodes, and each refill after they run out adds 100.
	/// </summary>
	private int pathGridNodeAddIncrement {
		get {
			if(Singleton<GameManager>.Exists()) {
				if(Singleton<GameManager>.Instance.CurrentState == GameData.GameStates.tilemap_base_building || Singleton<GameManager>.Instance.CurrentState == GameData.GameStates.tilemap_view_base) {
					return pathGridNodeAddInc_homerealm;
				}
			}
			//! Battle logic is in the same state no matter what, its easiest to tell if we have any nodes left to use
			if(pathGridNodePool.Count > 0 || pathGridNodes_OutOfPool.Count > 0) {
				return pathGridNodeAddInc_homerealm;
			}
			return pathGridNodeAdd_battle;
		}
	}
	
	
	/////////////////////////////////
	private void AddMorePathGridNodesToPool(int count) {
		for(int i=0; i < count; i++) {
			pathGridNodePool.Push(new PathGridNode());
		}
	}
		
	/////////////////////////////////
	~PathQueue() {
		storeRef = null;
		this.pathingUnit=null;
		this.nodeMap=null;
		
		if(openList != null) { System.Array.Clear((System.Array)openList, 0, openList.Length); }
		openList = null;
		if(closedList != null) { System.Array.Clear((System.Array)closedList, 0, closedList.Length); }
		closedList = null;
		
		if(sortedOpenList != null) { sortedOpenList.Clear(); }
		sortedOpenList=null;
		
		pathGridNodePool.Clear();
		pathGridNodes_OutOfPool.Clear();
	}
	
	
	/////////////////////////////////
	public void ClearAll(bool deleteLists=true) {
		//! Release big stuff
		storeRef = null;
		this.pathingUnit=null;
		this.nodeMap=null;
		this.findExactEndPos = false;
		this.isProcessingStarted = false;
		this.isProcessingComplete = false;
		this.isInPoolUnused = true;
		
		startNode = null;
		endNode = null;
		currentNode = null;
		
		if(openList != null) { System.Array.Clear((System.Array)openList, 0, openList.Length); }
		// With deleteLists false, the arrays are only zeroed and kept for reuse. With true, they
		// become null, and Reset does not allocate them again.
		if(deleteLists) { openList = null; }
			
		if(closedList != null) { System.Array.Clear((System.Array)closedList, 0, closedList.Length); }
		if(deleteLists) { closedList = null; }
		
		if(sortedOpenList != null) { sortedOpenList.Clear(); }
		if(deleteLists) { sortedOpenList=null; }
		
		//! Return all the pathGridNodes to the pool
		if(pathGridNodes_OutOfPool != null) {
			// Each handed-out node is wiped by ReturnPathGridNodeToPool and pushed back onto the
			// pool.
			for(int iii=0; iii < pathGridNodes_OutOfPool.Count; iii++) {
				if(pathGridNodePool != null && pathGridNodes_OutOfPool[iii] != null) {
					ReturnPathGridNodeToPool(pathGridNodes_OutOfPool[iii]);
				}
			}
			// Emptying the tracker after returning its nodes means a second ClearAll does not push
			// the same nodes again.
			pathGridNodes_OutOfPool.Clear();
		}
		
		// With deleteLists true, the nodes just returned are dropped along with the rest of the
		// pool.
		if(deleteLists) { pathGridNodePool.Clear(); }
	}
	
	
	/////////////////////////////////
	public void Reset(PathGridNode[,] nodeMap, PathMoveableGroundUnit unit, Vector3 sPos, Vector3 ePos, System.Action<ELNERO_List<Vector3>> theRefMethod, Vector3 rangeTarget, int mustBeWithinRange=-1, bool findExactEndPos=false) {
		this.startPos = sPos;
		this.endPos = ePos;
		this.storeRef = theRefMethod;
		this.pathingUnit = unit;
		this.nodeMap = nodeMap;
		this.findExactEndPos = findExactEndPos;
		this.mustBeWithinRange = mustBeWithinRange;
		this.rangeTarget = rangeTarget;
		
		// Reset keeps the existing arrays and node pool, so a pooled queue can serve a new request
		// without allocating.
		isInPoolUnused= false;
	}
	
	
	/////////////////////////////////
	public PathGridNode GetPathGridNodeFromPool() {
		// An empty pool is refilled by pathGridNodeAddIncrement, so a caller normally gets a node
		// rather than null.
		if(pathGridNodePool.Count == 0) { 
			AddMorePathGridNodesToPool(pathGridNodeAddIncrement); 
		}
		//! This will be right back in the list
		while (pathGridNodePool.Count > 0) {
			PathGridNode a;
			a = pathGridNodePool.Pop();
			// Null entries are popped and skipped. Null is returned only when the pool holds
			// nothing else.
			if (a != null) {
				a.isInPoolUnused = false;
				pathGridNodes_OutOfPool.Add(a);
				return a;
			}
		}
		//! The pool is empty
		return null;
	}
	
	/////////////////////////////////
	// Return an object, returns it to the pool for later deployment
	public void ReturnPathGridNodeToPool(PathGridNode p){
		if(p == null) { return; }
		// The node is wiped before it is pushed, so the next GetPathGridNodeFromPool caller
		// receives it clean.
		p.ClearAll();
		pathGridNodePool.Push(p); 
	}
}
