/*
 * Holds one cell of the pathfinding grid: its grid index, world coordinates, ID, the tile items on
 * it, and the A* fields parent, F, G and H. Nodes are pooled. The constructor leaves
 * isInPoolUnused true, Reset fills a node and marks it in use, and ClearAll zeroes it and marks it
 * free again. IsWalkable decides whether the cell can be passed, using the blocking flag and any
 * building on the cell.
 */
using UnityEngine;

public class PathGridNode
{
	private int _x;
	private int _y;

	/// <summary>
	/// Mirrors _x and _y as a Vector2 that the x and y setters keep in sync; IsWalkable passes it
	/// to IsInFootprint.
	/// </summary>
	private Vector2 XYVector;
	
	public int x
	{
		get 
		{
			return _x;
		}

		set
		{
			_x = value;
			XYVector.x = _x;
		}
	}
	
	public int y
	{
		get 
		{
			return _y;
		}
		
		set
		{
			_y = value;
			XYVector.y = _y;
		}
	}
	
	public float xCoord;
	public float yCoord;
	public float zCoord;
	public int ID;

	public TileItemContainer occupyingTileItems;
	public int isWallBeingTargettedCount;
	
	public PathGridNode parent;
	public int F;
	public int H;
	public int G;

	public int sortedIndex = -1;

	public bool isFullyBlockingPathNode;

	public bool isInPoolUnused = true;
	
	public PathGridNode ()
	{

	}

	public PathGridNode (int indexX, int indexY, float xcoord, float ycoord, float zcoord, int idValue, TileItemContainer tileContainer, PathGridNode p = null)
	{
		x = indexX;
		y = indexY;
		xCoord = xcoord;
		yCoord = ycoord;
		zCoord = zcoord;
		ID = idValue;
		occupyingTileItems = tileContainer;
		
		parent = p;
		F = 0;
		G = 0;
		H = 0;

		// Unlike Reset, the constructor leaves the node marked as unused in the pool, so a newly
		// built node counts as free until Reset runs.
		isInPoolUnused = true;
	}

	/// <summary>
	/// Need this in addition to constructor cause it's better to pre-allocate memory and pool and reuse elements, rather than construct new ones every time this gets called.
	/// </summary>
	public void Reset(int indexX, int indexY, float xcoord, float ycoord, float zcoord, int idValue, TileItemContainer tileContainer, PathGridNode p = null)
	{
		x = indexX;
		y = indexY;
		xCoord = xcoord;
		yCoord = ycoord;
		zCoord = zcoord;
		ID = idValue;
		occupyingTileItems = tileContainer;
		
		parent = p;
		F = 0;
		G = 0;
		H = 0;

		isInPoolUnused = false;
	}

	public void ClearAll()
	{
		x = 0;
		y = 0;
		xCoord = 0;
		yCoord = 0;
		zCoord = 0;
		ID = 0;
		occupyingTileItems = null;

		parent = null;
		isWallBeingTargettedCount = 0;
		F = 0;
		G = 0;
		H = 0;

		sortedIndex = -1;

		isFullyBlockingPathNode = false;

		isInPoolUnused = true;
	}

	public bool isWall
	{
		get 
		{
			return occupyingTileItems != null && occupyingTileItems.ContainsBuilding() && occupyingTileItems.GetBuildingItem().IsWall;
		}
	}
	
	/// <summary>
	/// The checks run in order and the first match wins: the precomputed blocking flag, then an
	/// empty cell, then a wall (walkable only when wallsAreWalkable), then a building that does not
	/// block paths, then a cell outside the building's footprint. A wall with wallsAreWalkable
	/// false falls through to the later checks, so it blocks only if it is path-blocking and its
	/// footprint covers this cell.
	/// </summary>
	public bool IsWalkable(bool wallsAreWalkable=true)
	{
		if (isFullyBlockingPathNode) { return false; } // can do this now because we calculate blocked nodes earlier
		if (occupyingTileItems == null) { return true; }
		
		if (occupyingTileItems.ContainsBuilding() && occupyingTileItems.GetBuildingItem().IsWall) { if (wallsAreWalkable) { return true; } }

		if (occupyingTileItems.ContainsBuilding() && !occupyingTileItems.GetBuildingItem().IsPathBlocking) { return true; }

		if (occupyingTileItems.ContainsBuilding() && !occupyingTileItems.GetBuildingItem().IsInFootprint(XYVector)) { return true; }

		if (!occupyingTileItems.ContainsBuilding()) { return true; }
		
		return false;
	}
}
