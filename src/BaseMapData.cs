/*
 * Serialized map description: per-tile textures, positions and tints, pixel-based tile dimensions
 * converted to world size, grid bounds, effect prefabs, and a lookup of basement sprites in an
 * optional sprite collection.
 */
using System.Collections.Generic;

using UnityEngine;

[System.Serializable]
public class BaseMapTileData
{
	public Texture2D texture;

	public Vector3 position = Vector3.zero;

	public Vector3 scale = Vector3.one;

	public Color color = Color.white;

	public BaseMapTileData()
	{
		position = Vector3.zero;
		scale = Vector3.one;
		color = Color.white;
	}
}

public class BaseMapData : ScriptableObject
{
	public Vector2 gridSize;

	public tk2dSpriteCollectionData extraSprites;

	public Vector2 tileDimensions = new Vector2(1020f, 922f);

	public Vector2 tileSize
	{
		get
		{
			return tileDimensions / pixelsPerMeter;
		}
	}

	public float pixelsPerMeter = 64f;

	public Color deploymentVisualizerColor = new Color(1f, 1f, 1f, 0.2f);

	public Color rangeVisualizerColor = new Color(1f, 1f, 1f, 0.2f);

	public GameData.RealmTileMapAttributes attributes = new GameData.RealmTileMapAttributes();

	public List<BaseMapTileData> tiles = new List<BaseMapTileData>();

	public List<GameObject> mapEffects = new List<GameObject>();

	public Bounds mapBounds
	{
		get
		{
			// Centered at the origin with zero depth; a 4 by 3 grid of default tiles spans 63.75
			// by 43.21875.
			return new Bounds(Vector3.zero, new Vector3(gridSize.x * tileSize.x, gridSize.y * tileSize.y, 0f));
		}
	}

	/// <summary>
	/// Returns the index of the first sprite whose name ends, ignoring case, with basement_XxY or
	/// groundtile_XxY (x 2, y 3 matches names ending in basement_2x3), or -1 when none match or no
	/// collection is set.
	/// </summary>
	public int GetSpriteForBasementTile(int x, int y)
	{
		int result = -1;
		string basementName = $"basement_{x}x{y}";
		string groundTileName = $"groundtile_{x}x{y}";
		if (extraSprites != null)
		{
			tk2dSpriteDefinition[] spriteDefinitions = extraSprites.inst.spriteDefinitions;
			for (int i = 0; i < spriteDefinitions.Length; i++)
			{
				if (spriteDefinitions[i].name.EndsWith(basementName, System.StringComparison.OrdinalIgnoreCase) || spriteDefinitions[i].name.EndsWith(groundTileName, System.StringComparison.OrdinalIgnoreCase))
				{
					result = i;
					break;
				}
			}
		}
		return result;
	}
}
