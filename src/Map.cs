/*
 * Builds a grid dungeon out of tile objects and fills it with rectangular rooms joined by
 * corridors, with caverns from a CavernBuilder, or with both on two overlapping parts of the grid.
 * CreateMap makes one Cell per grid point, each starting as a wall, and links each cell to its
 * eight neighbours. It then fills in the hidden size and offset fields of the settings and runs
 * the room and cavern generators, which change cell contents inside those areas. Last, it clears
 * cells that touch no passable cell. Rooms and corridors stay in lists for debug drawing, and the
 * regenerate flag in Update tears everything down and rebuilds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Map : MonoBehaviour {

	/// <summary>
	/// The hidden size and offset fields are filled by CreateMap or SplitMap before MakeRooms runs.
	/// Room positions are picked inside mapWidth by mapHeight, and the offset is added only when
	/// rooms are written to cells.
	/// </summary>
	[Serializable]
	public class RoomSettings {
		[HideInInspector]
		public int mapWidth;
		[HideInInspector]
		public int mapHeight;
		[HideInInspector]
		public int offsetX;
		[HideInInspector]
		public int offsetY;

		[Tooltip("Seed for dungeon, -1 generates a new one each time")]
		public int seed = -1;
		/// <summary>
		/// Placement attempts per room; a room that overlaps on every attempt is dropped without
		/// notice.
		/// </summary>
		public int maxLayoutRetries = 50;
		/// <summary>
		/// These go to the int form of UnityEngine.Random.Range, whose upper bound is exclusive:
		/// minRooms 2 and maxRooms 5 give 2 to 4 rooms, and the same holds for room widths and
		/// heights.
		/// </summary>
		public int minRooms = 2;
		public int maxRooms = 5;
		public int minRoomWidth = 2;
		public int maxRoomWidth = 5;
		public int minRoomHeight = 2;
		public int maxRoomHeight = 5;
	}

	/// <summary>
	/// The hidden fields work as in RoomSettings and are read by MakeCaverns and CavernToCells.
	/// </summary>
	[Serializable]
	public class CavernSettings {
		[HideInInspector]
		public int mapWidth;
		[HideInInspector]
		public int mapHeight;
		[HideInInspector]
		public int offsetX;
		[HideInInspector]
		public int offsetY;

		[Tooltip("Initial amount of walls. Higher makes smaller cavern(s)")]
		[Range(0,100)]
		public int initialFillPercentage = 40;
		[Tooltip("If a wall has less than this number of neighbouring walls, it will become space")]
		[Range(0,8)]
		public int wallToSpace = 2;
		[Range(0,8)]
		[Tooltip("If space has this number, or more, of neighbouring walls, it will becme a wall")]
		public int spaceToWall = 5;
		[Tooltip("Number of iterations to run, more makes fewer, smoother caverns")]
		public int generations = 5;
		[Tooltip("Are unconnected caverns removed from the map")]
		public bool removeDisconnectedCaverns = true; /* not implemented */
	}

	/// <summary>
	/// split and overlap are fractions of the side being split; SplitMap picks the two hidden flags
	/// again on every build.
	/// </summary>
	[Serializable]
	public class CavernRoomSettings {
		[Tooltip("Where the divide between room and caverns should be")]
		[Range(0f,1f)]
		public float split = 0.5f;
		[Range(0f,1f)]
		[Tooltip("Amount of overlap between rooms and caverns")]
		public float overlap = 0.2f;

		[HideInInspector]
		public bool splitVertically;
		[HideInInspector]
		public bool roomsFirst;
	}

	public enum DungeonType { Rooms, Cavern, RoomsAndCaverns }

	public GameObject tilePrototype;
	/// <summary>
	/// Stays null until CreateMap runs; null is also the signal that OnEnable and regenerate use to
	/// build a map.
	/// </summary>
	private Cell[,] map; // x,y
	public int width;
	public int height;

	public DungeonType dungeonType;

	public RoomSettings roomSettings;
	public CavernSettings cavernSettings;
	public CavernRoomSettings roomsAndCavernsSettings;

	/// <summary>
	/// Holds only rooms that were placed; ConnectRooms empties it and then replaces it.
	/// </summary>
	private List<Room> rooms = new List<Room>();
	private List<Corridor> corridors = new List<Corridor>();
	private CavernBuilder cavernBuilder;

	public bool showConnections = false;
	public bool showRooms = false;
	[Tooltip("After pressing play, use to generate a new map")]
	public bool regenerate = false;


	/// <summary>
	/// Builds only once, so disabling and re-enabling keeps the existing map.
	/// </summary>
	void OnEnable() {
		if (map == null) {
			CreateMap();
		}
	}

	private void CreateMap() {
		if (map != null) {
			Debug.LogWarning("Map already exists.");
			return;
		}
		// Cells must exist and be linked before any carving, because ConvertToCells and
		// CavernToCells index map and RemoveUnneededWalls reads neighbours.
		MakeCells();
		ConnectCells();

		switch(dungeonType) {
		case DungeonType.Rooms:
			roomSettings.mapWidth = width;
			roomSettings.mapHeight = height;
			roomSettings.offsetX = 0;
			roomSettings.offsetY = 0;
			MakeRooms();
			break;
		case DungeonType.Cavern:
			cavernSettings.mapWidth = width;
			cavernSettings.mapHeight = height;
			cavernSettings.offsetX = 0;
			cavernSettings.offsetY = 0;
			MakeCaverns();
			break;

		case DungeonType.RoomsAndCaverns:
			// CavernToCells sets contents without checking what is already there, so in the
			// overlap strip it can overwrite room and corridor cells carved just before.
			SplitMap();
			MakeRooms();
			MakeCaverns();
			break;
		default: 
			Debug.LogError("Unkown dungeon type: " +  dungeonType.ToString());
			break;
		}
		RemoveUnneededWalls();
	}

	private bool RandomBool() {
		// Even and odd draws from 0 to 999 are equally many, giving a fair coin.
		return UnityEngine.Random.Range(0,1000) % 2 == 0;
	}

	/// <summary>
	/// Example: width 40, height 30, split 0.5, overlap 0.2 splits vertically, so middleA =
	/// (int)(40*0.6) = 24 and middleB = (int)(40*0.4) = 16. The first part covers columns 0 to 23,
	/// the second covers columns 16 to 39, and they overlap on columns 16 to 23.
	/// </summary>
	private void SplitMap() {
		if (width == height) {
			roomsAndCavernsSettings.splitVertically = RandomBool();
		}
		else if (width > height) {
			roomsAndCavernsSettings.splitVertically = true;
		}
		else {
			roomsAndCavernsSettings.splitVertically = false;
		}
		roomsAndCavernsSettings.roomsFirst = RandomBool();

		int start = 0;
		int middleA = 0;
		int middleB = 0;
		if (roomsAndCavernsSettings.splitVertically) {
			start = 0;
			// middleA is where the first part ends and middleB is where the second part starts;
			// Clamp01 keeps both inside the map.
			middleA = (int)(width * Mathf.Clamp01(roomsAndCavernsSettings.split + roomsAndCavernsSettings.overlap / 2f));
			middleB = (int)(width * Mathf.Clamp01(roomsAndCavernsSettings.split - roomsAndCavernsSettings.overlap / 2f));
		}
		else {
			start = 0;
			middleA = (int)(height * Mathf.Clamp01(roomsAndCavernsSettings.split + roomsAndCavernsSettings.overlap / 2f));
			middleB = (int)(height * Mathf.Clamp01(roomsAndCavernsSettings.split - roomsAndCavernsSettings.overlap / 2f));
		}

		bool verticalSplit = roomsAndCavernsSettings.splitVertically;

		// The first part always starts at 0 and the second at middleB; roomsFirst only decides
		// which generator gets which part.
		if (roomsAndCavernsSettings.roomsFirst) {
			roomSettings.mapWidth = !verticalSplit ? width : middleA;
			roomSettings.mapHeight = !verticalSplit ? middleA : height;
			roomSettings.offsetX = !verticalSplit ? 0 : start;
			roomSettings.offsetY = !verticalSplit ? start : 0;

			cavernSettings.mapWidth = !verticalSplit ? width : width - middleB;
			cavernSettings.mapHeight = !verticalSplit ? height - middleB : height;
			cavernSettings.offsetX = !verticalSplit ? 0 : middleB;
			cavernSettings.offsetY = !verticalSplit ? middleB : 0;
		}
		else {
			cavernSettings.mapWidth = !verticalSplit ? width : middleA;
			cavernSettings.mapHeight = !verticalSplit ? middleA : height;
			cavernSettings.offsetX = !verticalSplit ? 0 : start;
			cavernSettings.offsetY = !verticalSplit ? start : 0;

			roomSettings.mapWidth = !verticalSplit ? width : width - middleB;
			roomSettings.mapHeight = !verticalSplit ? height - middleB : height;
			roomSettings.offsetX = !verticalSplit ? 0 : middleB;
			roomSettings.offsetY = !verticalSplit ? middleB : 0;
		}
	}

	void MakeCells(bool debugColor = false) {
		// Every cell starts as a wall; the generators then change only the cells inside their
		// areas.
		map = new Cell[width,height];
		float col = 1f / width;
		float row = 1f / height;
		for (int y = 0; y < height; y++) {
			for (int x = 0; x < width; x++) {
				GameObject tile = GameObject.Instantiate(tilePrototype.gameObject);
				tile.name = string.Format("Tile {0},{1}", x, y);
				tile.transform.parent = this.transform;
				tile.transform.localPosition = new Vector3(x, y);
				tile.transform.localRotation = Quaternion.identity;
				tile.transform.localScale = Vector3.one;
				Cell cell = tile.GetComponent<Cell>();
				cell.Map = this;
				cell.contents = Cell.CellType.Wall;
				map[x,y] = cell;

				if (debugColor) {
					SpriteRenderer spriteRenderer = cell.sprite;
					// Red grows with x and green with y; with width 10, column 9 gets red 0.9.
					spriteRenderer.color = new Color( x * col , y * row, 0f);
				}
			}
		}
	}

	// Sort the cell's neighbours clock-wise so index 0 is up, index 4 is down, etc.
	void ConnectCells() {
		// y+1 counts as up and x+1 as right. Neighbours off the grid stay null, so code that reads
		// neighbours has to skip nulls, as RemoveUnneededWalls does.
		Cell upleft = null;
		Cell up = null;
		Cell upright = null;
		Cell right = null;
		Cell downright = null;
		Cell down = null;
		Cell downleft = null;
		Cell left = null;
		for (int y = 0; y < height; y++) {
			for (int  x = 0; x < width; x++) {
				Cell c = map[x,y];
				// These variables live outside the loops, so they are reset for every cell;
				// otherwise an edge cell would keep neighbours from the previous cell.
				up = null;
				upright = null;
				right = null;
				downright = null;
				down = null;
				downleft = null;
				left = null;
				upleft = null;

				int yAddOne = y+1;
				int xAddOne = x+1;
				int ySubOne = y-1;
				int xSubOne = x-1;
				if (yAddOne < height) {
					up = map[x,yAddOne];
					if (xSubOne >= 0) {
						upleft = map[xSubOne,yAddOne];
					}
					if (xAddOne < width) {
						upright = map[xAddOne,yAddOne];
					}
				}
				if (xAddOne < width) {
					right = map[xAddOne,y];
				}
				if (ySubOne >= 0) {
					down = map[x,ySubOne];
					if (xSubOne >= 0) {
						downleft = map[xSubOne, ySubOne];
					}
					if (xAddOne < width) {
						downright = map[xAddOne, ySubOne];
					}
				}
				if (xSubOne >= 0) {
					left = map[xSubOne, y];
				}
				c.neighbours[0] = up;
				c.neighbours[1] = upright;
				c.neighbours[2] = right;
				c.neighbours[3] = downright;
				c.neighbours[4] = down;
				c.neighbours[5] = downleft;
				c.neighbours[6] = left;
				c.neighbours[7] = upleft;
			}
		}
	}

	void MakeRooms() {

		if (roomSettings.seed < 0) {
			// A negative seed draws a new one and logs it, so the same layout can be rebuilt by
			// entering that seed.
			UnityEngine.Random.seed = UnityEngine.Random.Range(0, int.MaxValue);
			Debug.Log("Seed: " + UnityEngine.Random.seed);
		}
		else {
			UnityEngine.Random.seed = roomSettings.seed;
		}

		int numRooms = UnityEngine.Random.Range(roomSettings.minRooms, roomSettings.maxRooms);
		List<Room> unAnchoredRooms = new List<Room>(numRooms);
		for (int i = 0; i < numRooms; i++) {
			int seed = UnityEngine.Random.Range(0, int.MaxValue);
			// These locals hide the map's width and height fields inside this loop.
			int width = UnityEngine.Random.Range(roomSettings.minRoomWidth, roomSettings.maxRoomWidth);
			int height = UnityEngine.Random.Range(roomSettings.minRoomHeight, roomSettings.maxRoomHeight);
			Room temp = new Room("Room" + i, seed, width, height, RandomColor());
			unAnchoredRooms.Add(temp);
		}

		PlaceRooms(unAnchoredRooms);
		// PlaceRooms may place none, and ConnectRooms reads rooms[0], so it runs only when at
		// least one room exists.
		if (rooms.Count > 0) {
			ConnectRooms();
			ConvertToCells();
		}
	}

	void PlaceRooms(List<Room> unanchoredRooms) {

		// Sorts by area, largest first, so the biggest rooms are tried while the most space is
		// free.
		unanchoredRooms.Sort((r1, r2) => {
			int r1a = r1.area;
			int r2a = r2.area;
			if (r1a < r2a) {
				return 1;
			}
			else if (r1a == r2a) {
				return 0;
			}
			return -1;
		});


		foreach(Room r in unanchoredRooms) {
			int retries = roomSettings.maxLayoutRetries;
			while (retries > 0) {
				// A new random centre is drawn on each try; only rooms that overlap no placed room
				// are kept.
				r.position = GetRoomPosition(r.width, r.height);
				if (!DoesRoomIntersectWithRooms(r)) {
					rooms.Add(r);
					break;
				}
				retries--;
			}
		}
	}

	// Connects all rooms as a minimum spanning tree using Prim's algorithm.
	void ConnectRooms() {
		List<Room> island = new List<Room>(); // rooms that have been connected
		// The island starts from the first placed room. Each pass moves one room from rooms into
		// the island and adds one corridor, so n rooms get n-1 corridors.
		island.Add(rooms[0]);
		rooms.Remove(rooms[0]);
		while(rooms.Count > 0) {

			Room nearestIslandRoom;
			Room nearestNewRoom = FindNearestRoom(island,out nearestIslandRoom);
			if (nearestNewRoom != null) {
				Color color = RandomColor();
				Corridor cor = new Corridor(nearestIslandRoom, nearestNewRoom, color);
				corridors.Add(cor);
				island.Add(nearestNewRoom);
				rooms.Remove(nearestNewRoom);
			}
			else {
				Debug.LogError("No nearest room but rooms list is not empty. Inconceivable!");
				break;
			}
		}
		// Puts every connected room back into rooms, in the order they joined.
		rooms = island;
	}

	/// <summary>
	/// Adds the room offset to room and corridor coordinates and turns the covered cells into Room
	/// or Corridor cells.
	/// </summary>
	private void ConvertToCells() {
		int dx = roomSettings.offsetX;
		int dy = roomSettings.offsetY;
		foreach(Room r in rooms) {
			int rx = r.X + dx;
			int ry = r.Y + dy;
			for (int y = 0; y < r.height; y++) {
				for (int x = 0; x < r.width; x++) {
					Cell cell = map[rx+x, ry+y];
					// Only non-passable cells change, so a cell keeps the first feature written to
					// it. Rooms are written before corridors, so corridors leave room cells alone.
					if (!cell.IsPassable) {
						cell.contents = Cell.CellType.Room;
						cell.feature = r;
					}
				}
			}
		}

		foreach (Corridor c in corridors) {
			foreach(Corridor.LineSegment ls in c.segments) {
				int startPointx = Mathf.FloorToInt(ls.start.x);
				int startPointy = Mathf.FloorToInt(ls.start.y);
				int endPointx = Mathf.FloorToInt(ls.end.x);
				int endPointy = Mathf.FloorToInt(ls.end.y);

				// A segment with equal start and end x is walked along y; any other segment is
				// walked along x at the start y. For example, (3,2) to (7,2) fills x 3 to 7 at y
				// 2.
				if (startPointx == endPointx) {
					// vertical segment, ignore x
					int minY = Mathf.Min(startPointy,endPointy);
					int maxY = Mathf.Max(startPointy, endPointy);
					for (int y = minY, offset = dy; y <= maxY; y++) {
						Cell cell = map[startPointx+dx, y + offset];
						if (!cell.IsPassable) {
							cell.feature = c;
							cell.contents = Cell.CellType.Corridor;
						}
					}
				}
				else {
					// horizontal segment, ignore y
					int minX = Mathf.Min(startPointx, endPointx);
					int maxX = Mathf.Max(startPointx, endPointx);
					for (int x = minX, offset = dx; x <= maxX; x++) {
						Cell cell = map[x + offset, startPointy + dy];
						if (!cell.IsPassable) {
							cell.feature = c;
							cell.contents = Cell.CellType.Corridor;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Of the rooms not yet joined, returns the one closest to any island room and, through the out
	/// parameter, the island room it is closest to.
	/// </summary>
	private Room FindNearestRoom(List<Room> island, out Room nearestIslandRoom) {
		List<Room> others = rooms.FindAll(r => { return !island.Contains(r); });

		Room res = null;
		nearestIslandRoom = null;
		float currentDistance = float.MaxValue;
		foreach(Room islandRoom in island) {
			// With one room left, it measures from that room to each island room rather than the
			// other way round.
			if (others.Count == 1) {
				nearestIslandRoom = FindNearestRoom(others[0], island, out currentDistance);
				res = others[0];
				break;
			}
			else {
				float dist;
				Room n = FindNearestRoom(islandRoom, others, out dist);
				if (n != res && dist < currentDistance) {
					res = n;
					currentDistance = dist;
					nearestIslandRoom = islandRoom;
				}
			}
		}
		return res;
	}

	/// <summary>
	/// Measures the squared distance from this room's box to each candidate's centre. The result is
	/// 0 when the centre lies inside the box, and it is not symmetric between two rooms.
	/// </summary>
	Room FindNearestRoom(Room room, List<Room> roomsToTest, out float sqrDistance) {
		Room res = null;
		sqrDistance = float.MaxValue;
		foreach(Room r in roomsToTest) {
			// skip room if it's the same as room.
			if (r == room) {
				continue;
			}
			float dist;
			dist = room.bounds.SqrDistance(r.bounds.center);
			if (dist < sqrDistance) {
				sqrDistance = dist;
				res = r;
			}
		}
		return res;
	}

	/// <summary>
	/// Returns a centre. For width 5, half is 3, so x is drawn from 4 up to mapWidth-4 and then
	/// shifted to 3.5, which puts the box's left edge at 1. For width 4, half is 2, x = 3 and the
	/// left edge is again 1.
	/// </summary>
	Vector3 GetRoomPosition(int roomWidth, int roomHeight) {
		int halfRoomWidth = Mathf.CeilToInt(roomWidth/2f);
		int halfRoomHeight = Mathf.CeilToInt(roomHeight/2f);
		float x = UnityEngine.Random.Range(halfRoomWidth+1, roomSettings.mapWidth - halfRoomWidth);
		float y = UnityEngine.Random.Range(halfRoomHeight+1, roomSettings.mapHeight - halfRoomHeight);
		// Odd sizes need a .5 centre so the box edges land on whole cells.
		if (roomWidth % 2 == 1) {
			x -= 0.5f;
		}
		if (roomHeight % 2 == 1) {
			y -= 0.5f;
		}
		return new Vector3(x, y);
	}

	/// <summary>
	/// Checks only rooms already placed and stops at the first overlap.
	/// </summary>
	bool DoesRoomIntersectWithRooms(Room newRoom) {
		foreach (Room r in rooms) {
			if (r.Intersects(newRoom)) {
				return true;
			}
		}
		return false;
	}

	void MakeCaverns() {
		// Uses a new builder sized to the cavern area only; CavernToCells adds the offset.
		cavernBuilder = new CavernBuilder(cavernSettings.mapWidth, cavernSettings.mapHeight, cavernSettings.initialFillPercentage, cavernSettings.wallToSpace, cavernSettings.spaceToWall, cavernSettings.generations);
		cavernBuilder.MakeCaverns();
		CavernToCells();
	}

	void CavernToCells() {
		if (cavernBuilder == null) {
			return;
		}
		int dx = cavernSettings.offsetX;
		int dy = cavernSettings.offsetY;
		for (int y = 0; y < cavernBuilder.MapHeight; y++) {
			for (int x = 0; x < cavernBuilder.MapWidth; x++) {
				// Cells whose builder value is not 1 become Cavern; all other cells keep their
				// contents.
				bool isCavern = cavernBuilder.Map[x,y] == 1;
				Cell cell = map[x + dx, y + dy];
				if (!isCavern) {
					cell.contents = Cell.CellType.Cavern;
				}
			}
		}
	}

	void ClearAllTags() {
		foreach (Cell c in map) {
			// Tags are set to -1 between uses so no marks carry over to the next use.
			c.tag = -1;
		}
	}
	void RemoveUnneededWalls() {
		ClearAllTags();
		
		// Marks every cell first and changes contents in a second pass, so each decision reads the
		// grid as it was before any cell was cleared.
		foreach (Cell c in map) {
			Cell neighbourThatIsPassable = Array.Find(c.neighbours , cell => cell != null && cell.IsPassable);
			if (neighbourThatIsPassable != null) {
				c.tag = 1;
			}
			else {
				c.tag = 0;
			}
		}
		foreach (Cell c in map) {
			if (c.tag == 0) {
				// This applies to any cell with no passable neighbour, whatever its own contents.
				c.contents = Cell.CellType.Nothing;
			}
		}
		ClearAllTags();
	}

	Color RandomColor() {
		return new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
	}


	void Update() {
		if (showRooms) {
			foreach (Room r in rooms) {
				r.DebugDraw();
			}
			foreach (Corridor c in corridors) {
				c.DebugDraw();
			}
		}
		if (regenerate) {
			rooms.Clear();
			corridors.Clear();
			while(transform.childCount > 0) {
				Transform child = transform.GetChild(0);
				// Destroy only takes effect later in the frame, so the child is detached first;
				// this lets childCount drop at once and the loop end.
				child.parent = null;
				Destroy(child.gameObject);
			}
			map = null;
			CreateMap();
			regenerate = false;
		}
	}


}
