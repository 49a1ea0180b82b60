/*
 * Defines map features that cover an axis-aligned Bounds box, and Room, the feature that the
 * dungeon generator places and links. A Room gets only its size at construction and is centred on
 * the origin; setting position or center moves the box, and width, height, X and Y are read from
 * the box by truncating to int. Rooms keep a list of corridors and can check whether another room
 * is reachable through them with a depth-first search.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class MapFeature {
	public Color debugColor;
	protected string mId;
	protected Bounds mBounds;
	public string id { 
		get { 
			return mId;
		}
	}
	public Bounds bounds {
		get { 
			return mBounds;
		}
	}
	public abstract void DebugDraw();
}

public class Room : MapFeature {
	public int seed {
		get {
			return mSeed;
		}
	}
	public int width {
		get { 
			return (int)mBounds.size.x;
		}
	}
	public int height {
		get {
			return (int)mBounds.size.y;
		}
	}
	/// <summary>
	/// The min corner is truncated to int; when the centre is placed as in GetRoomPosition, the
	/// corner is already whole.
	/// </summary>
	public int X {
		get { 
			return (int)mBounds.min.x;
		}
	}

	public int Y {
		get {
			return (int)mBounds.min.y;
		}
	}

	public List<Corridor> corridors {
		get {
			return mCorridors;
		}
	}

	public Vector3 center {
		get { 
			return mBounds.center;
		}
		set {
			mBounds.center = value;
		}
	}

	public Vector3 position {
		get {
			return mBounds.center;
		}
		set {
			mBounds.center = value;
		}
	}

	/// <summary>
	/// Example: for a room whose X is 3 and Y is 1, cell (0,0) gives (3.5, 1.5); an index outside
	/// the room logs an error and returns null.
	/// </summary>
	public Vector3? GetCellCenter(int x, int y) {
		if (x < 0 || x >= width) {
			Debug.LogError("X out of range: " + x);
			return null;
		}
		else if ( y < 0 || y >= height) {
			Debug.LogError("Y out of range: " + y);
			return null;
		}
		return new Vector3(X + x + 0.5f, Y + y + 0.5f);
	}

	public int area {
		get { return width * height; }
	}

	private int mSeed;
	public List<Corridor> mCorridors = new List<Corridor>(1);


	public Room(string id, int seed, int width, int height, Color color) {
		mId = id;
		mSeed = seed;
		mBounds = new Bounds(Vector3.zero, new Vector3(width, height));
		debugColor = color;
	}

	public override void DebugDraw() {
		Debug.DrawLine(new Vector3(mBounds.min.x, mBounds.min.y), new Vector3(mBounds.max.x, mBounds.min.y), debugColor);
		Debug.DrawLine(new Vector3(mBounds.max.x, mBounds.min.y), new Vector3(mBounds.max.x, mBounds.max.y), debugColor);
		Debug.DrawLine(new Vector3(mBounds.max.x, mBounds.max.y), new Vector3(mBounds.min.x, mBounds.max.y), debugColor);
		Debug.DrawLine(new Vector3(mBounds.min.x, mBounds.max.y), new Vector3(mBounds.min.x, mBounds.min.y), debugColor);
	}

	public bool Intersects(Room room) {
		return room.bounds.Intersects(this.bounds);
	}

	/// <summary>
	/// Shared by every search from this room and cleared at the start of each IsConnectedTo call.
	/// </summary>
	List<Room> visitedRooms = new List<Room>();

	public bool IsDirectlyConnecetedTo(Room otherRoom) {
		foreach (Corridor c in corridors) {
			if (c.otherRoom(this) == otherRoom) {
				return true;
			}
		}
		return false;
	}

	public bool IsConnectedTo(Room otherRoom) {
		visitedRooms.Clear();
		return IsConnectedToRecursive(this, otherRoom);
	}

	/// <summary>
	/// Visits each room once, so corridor loops cannot make the search recurse forever.
	/// </summary>
	bool IsConnectedToRecursive(Room startRoom, Room otherRoom) {
		visitedRooms.Add(startRoom);
		if (startRoom.IsDirectlyConnecetedTo(otherRoom)) {
			return true;
		}

		foreach (Corridor c in startRoom.corridors) {
			Room r = c.otherRoom(startRoom);
			if (r != null && !visitedRooms.Contains(r)) {
				if (IsConnectedToRecursive(r, otherRoom)) {
					return true;
				}
			}
		}
		return false;
	}

	Room FollowCorridor(Corridor corridor) {
		return corridor.otherRoom(this);
	}
}
