/*
 * Holds a point given as a screen position, a tile map tile position or both. Each position has a
 * flag saying whether it is used, and there is a circle size.
 */
using UnityEngine;

public class FUXScreenPoint  
{
	public bool useScreenPos = true;
	public Vector2 screenPos;
	
	public bool useTileMapTilePos;
	public Vector2 tileMapTilePos;
	
	public Vector2 circleSize;

	public FUXScreenPoint(bool useScreenP, Vector2 screenP, bool useTileMapTileP, Vector2 tileMapTileP,
		Vector2 circlesize)
	{
		useScreenPos = useScreenP;
		screenPos = screenP;
		useTileMapTilePos = useTileMapTileP;
		tileMapTilePos = tileMapTileP;
		circleSize = circlesize;
	}
}
