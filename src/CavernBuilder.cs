using UnityEngine;

/// <summary>
/// Grows caverns with a cellular automaton: the map starts as random walls, then each generation
/// turns walls with few wall neighbours into space and space with many wall neighbours into wall.
/// Map[x, y] is 1 for a wall and 0 for space. Uses Unity's random state, so Map's seed decides it.
/// </summary>
public class CavernBuilder
{
	private int mapWidth;
	private int mapHeight;
	private int initialFillPercentage;
	private int wallToSpace;
	private int spaceToWall;
	private int generations;
	private int[,] map;

	public CavernBuilder(int mapWidth, int mapHeight, int initialFillPercentage, int wallToSpace, int spaceToWall, int generations)
	{
		this.mapWidth = mapWidth;
		this.mapHeight = mapHeight;
		this.initialFillPercentage = initialFillPercentage;
		this.wallToSpace = wallToSpace;
		this.spaceToWall = spaceToWall;
		this.generations = generations;
		this.map = new int[mapWidth, mapHeight];
	}

	public int MapWidth
	{
		get { return mapWidth; }
	}

	public int MapHeight
	{
		get { return mapHeight; }
	}

	public int[,] Map
	{
		get { return map; }
	}

	public void MakeCaverns()
	{
		for (int y = 0; y < mapHeight; y++) {
			for (int x = 0; x < mapWidth; x++) {
				map[x, y] = Random.Range(0, 100) < initialFillPercentage ? 1 : 0;
			}
		}

		for (int generation = 0; generation < generations; generation++) {
			// Every cell of a generation is decided from the previous generation.
			int[,] next = new int[mapWidth, mapHeight];
			for (int y = 0; y < mapHeight; y++) {
				for (int x = 0; x < mapWidth; x++) {
					int walls = CountWallNeighbours(x, y);
					if (map[x, y] == 1) {
						next[x, y] = walls < wallToSpace ? 0 : 1;
					}
					else {
						next[x, y] = walls >= spaceToWall ? 1 : 0;
					}
				}
			}
			map = next;
		}
	}

	/// <summary>
	/// Counts the eight surrounding cells; cells beyond the edge count as walls, so caverns close
	/// off at the border.
	/// </summary>
	private int CountWallNeighbours(int x, int y)
	{
		int walls = 0;
		for (int dy = -1; dy <= 1; dy++) {
			for (int dx = -1; dx <= 1; dx++) {
				if (dx == 0 && dy == 0) {
					continue;
				}
				int nx = x + dx;
				int ny = y + dy;
				if (nx < 0 || ny < 0 || nx >= mapWidth || ny >= mapHeight || map[nx, ny] == 1) {
					walls++;
				}
			}
		}
		return walls;
	}
}
