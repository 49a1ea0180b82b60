using UnityEngine;

/// <summary>
/// One grid cell in a drawn path. nextX and nextY are -99 when no next cell is linked.
/// </summary>
public class LinkedVisualPathNode
{
	/// <summary>
	/// -99 marks an empty node. Compare against these values, not against zero.
	/// </summary>
	static public Vector2 EMPTY_NODE = new Vector2(-99, -99); // Moved this earlier to avoid uninitialized static error
	static public Vector3 EMPTY_NODEV3 = new Vector3(-99, -99, -99); // Moved this earlier to avoid uninitialized static error

	public Vector2 node;
	public Vector3 v3Node; // Need this for visual updating to lerp between points without recalculating Vector3 -> Vector2 -> Vector3
	
	public int nextX;
	public int nextY;
	public bool isOccupied;
	
	public LinkedVisualPathNode()
	{
		node = EMPTY_NODE;
		v3Node = EMPTY_NODEV3;
		nextX = -99;
		nextY = -99;
	}

	public void Occupy (Vector2 newNode, Vector3 newNodeV3) {
		isOccupied = true;
		node = newNode;
		v3Node = newNodeV3;
		nextX = -99;
		nextY = -99;
	}

	/// <summary>
	/// Restores the same state as the constructor, so nodes can be reused.
	/// </summary>
	public void Clear () {
		isOccupied = false;
		node = EMPTY_NODE;
		v3Node = EMPTY_NODEV3;
		nextX = -99;
		nextY = -99;
	}
}
