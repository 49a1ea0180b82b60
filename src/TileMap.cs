using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using GarleVel.Battle;
using GarleVel.Utils;

public class TileMap : Singleton<TileMap>
{
		static string parentBuildingsName = "Buildings";
		static string parentGroundUnitsName = "GroundUnits";
		static string parentAirUnitsName = "AirUnits";

	public bool loggingEnabled = true;
	public const int NumBorderTiles = 6;			// 6 tiles of border around the edge of the map
	public const int BuildingDeploymentBorder = 2; // buildings cannot be placed within the 2 hex border of another building
	public const int DeploymentMinimumVolume = 4;	// all contiguous deployment fields must be >= 4 tiles
	public const int MIN_SORTING_ORDER = -32767;
	public const int MAX_SORTING_ORDER = 32767;
	
    public int tilePixelSizeWidth;						// pixel resolution of the maps.  needed for calculating # of pixels per unit and setting scale
    public int tilePixelSizeHeight;						// pixel resolution of the maps.  needed for calculating # of pixels per unit and setting scale
	public int tileNumberX;
	public int tileNumberY;
	public Transform[] tileMapLayerTransforms;	// layering parent transforms.
	
    // Map Layers
	private BaseMap _baseMap;			// background 
    public BaseMap baseMap
	{
		get
		{
			// lazy-load this
			if(_baseMap == null)
			{
				_baseMap = LayerBasementParent.gameObject.GetComponentInChildren<BaseMap>(true);
			}
					
			return _baseMap;
		}
	}
	
    public Transform LayerBasementParent
	{
		get
		{
			if(tileMapLayerTransforms.Length > 0)
			{
				return tileMapLayerTransforms[0];
			}
			return null;
		}
	}

    public Transform LayerGroundParent
	{
		get
		{
			if(tileMapLayerTransforms.Length > 1)
			{
				return tileMapLayerTransforms[1];
			}
			return null;
		}
	}

    public Transform LayerAirParent
	{
		get
		{
			if(tileMapLayerTransforms.Length > 2)
			{
				return tileMapLayerTransforms[2];
			}
			return null;
		}
	}
	
	// Deployment Mask
	public enum DeploymentMaskState
	{
		None,
		FadeIn,
		Visible,
		FadeOut,
	}

	DeploymentMaskState _deploymentMaskState = DeploymentMaskState.None;
	public DeploymentMaskState deploymentMaskState
	{
		get
		{
			return _deploymentMaskState;
		}
	}

	DeploymentVisualizer _deploymentMask;
	public DeploymentVisualizer DeploymentMask
	{
		get
		{
			if(_deploymentMask == null)
			{
				var comps = this.gameObject.GetComponentsInChildren<DeploymentVisualizer>(true);
				if(comps != null && comps.Length > 0)
				{
					_deploymentMask = comps[0];
				}
			}

			return _deploymentMask;
		}
	}

	// parent objects for tiles
	Transform parentBuildings;		// in RealmBuilder, fix these to whatever the tile X level is.
	Transform parentGroundUnits;	// in RealmBuilder, these are *not* used
	Transform parentAirUnits;	// in RealmBuilder, these are *not* used
	
	public Transform ParentBuildings
	{
		get { return parentBuildings; }
	}

	public Transform ParentGroundUnits
	{
		get { return parentGroundUnits; }
	}

	public Transform ParentAirUnits
	{
		get { return parentAirUnits; }
	}
	
	// utility variables and properties
	float tileUnitSizeWidth;	 // width of entire tile in unity coordinates
	float tileUnitSizeHeight;	// notes on variables composition:
		//		[Width, Height]: height is diamond shape (how tall are the top 2 points / how wide is it at it's widest)
		// 		[Base Size][Unit Size] [Pixel Size]: Base = # of tiles in this prefab,	Unit = How big those tiles are in Unity units,	Pixel = How big those units are in image pixels,

	public float TileUnitSizeWidth
	{
		get
		{
			return tileUnitSizeWidth;
		}
	}
    public float TileUnitSizeHeight
	{
		get
		{
			return tileUnitSizeHeight;
		}
	}
	
	public int BuildingTilePixelSizeWidth
	{
		get
		{
			return tilePixelSizeWidth * buildingGridSnapSize;
		} 
	}

	public int BuildingTilePixelSizeHeight
	{
		get
		{
			return tilePixelSizeHeight * buildingGridSnapSize;
		}
	}

	public float BuildingTileUnitSizeWidth
	{
		get
		{
			return tileUnitSizeWidth * buildingGridSnapSize;
		}
	}

	public float BuildingTileUnitSizeHeight
	{
		get
		{
			return tileUnitSizeHeight * buildingGridSnapSize;
		}
	}

	public GUITileMapGrid tileMapGrid;
	public GUITileMapBuildingRange tileMapRange;

	public float baseGridUnitSizeWidth;		// all tile maps have a field designation that is 100 x 100 size tiles.  what is that size in Unity units.
	public float baseGridUnitSizeHeight;

    float tileMapUnitPosTopX;
	float tileMapUnitPosTopY;
	float tileMapUnitPosLeftX;
	public float TileMapUnitPosTopX
	{
		get
		{
			return tileMapUnitPosTopX;
		}
	}
	public float TileMapUnitPosTopY
	{
		get
		{
			return tileMapUnitPosTopY;
		}
	}
	public float TileMapUnitPosLeftX
	{
		get
		{
			return tileMapUnitPosLeftX;
		}
	}
	
	float baseMapUnitPosTop;			// position offset in Unity points of top of base map / right side of base map
	float baseMapUnitPosRight;
	float baseMapUnitPosBot;				// position offset in Unity points of left side of base map / bottom of base map
	float baseMapUnitPosLeft;
	public float BaseMapUnitPosTop
	{
		get
		{
			return baseMapUnitPosTop;
		}
	}
	public float BaseMapUnitPosRight
	{
		get
		{
			return baseMapUnitPosRight;
		}
	}
	public float BaseMapUnitPosBot
	{
		get
		{
			return baseMapUnitPosBot;
		}
	}
	public float BaseMapUnitPosLeft
	{
		get
		{
			return baseMapUnitPosLeft;
		}
	}
	
	int pixelsPerUnit;						// how many pixels in one unity point.
	public float PixelsPerUnit
	{
		get
		{
			return pixelsPerUnit;
		}
	}

	// container for tiles & containers on the map
	TileItemContainer[,] tiles;
	public TileItemContainer[,] Tiles
	{
		get
		{
			return tiles;
		}
	}

	int maxHoverDrawOrder;
	public int MaxHoverDrawOrder
	{
		get
		{
			return maxHoverDrawOrder;
		}
	}

	public int MinSortingOrder 
	{
		get { return MIN_SORTING_ORDER; }
	}
	public int MaxSortingOrder 
	{
		get { return MAX_SORTING_ORDER; }
	}

	//should always be > 1, anything lower will break the game
	public int buildingGridSnapSize = 2;
	
	// ORDER IS IMPORTANT! have to have the map area already set up before Start() can be called on other services
	void Start()
	{
		// Other services read tile sizes and map bounds from this object in their own Start, so
		// the grid must be built here first.
		InitTileMap();
	}

	// to wrap the InitializeVariables() stuff on its own.
	public void InitTileMap()
	{	
				// ORDER IS IMPORTANT! Must ConfigureTileMap() before IntTileMap
				// because that sets up the tiles
		ConfigureTileMap();

        if (Singleton<ELNERO_TileMapCamera>.Instance != null)
		{
			Singleton<ELNERO_TileMapCamera>.Instance.InitFromTileMap(false);
		}
		if (Singleton<InputManager>.Instance != null)
		{
			Singleton<InputManager>.Instance.InitFromTileMap();
		}

		if(DeploymentMask != null)
		{
			DeploymentMask.gameObject.SetActive(false);
			_deploymentMaskState = DeploymentMaskState.None;
		}
	}

	private ELNERO_List<TileItem> destroyedTilesToCleanup = new ELNERO_List<TileItem>();

#region Deployment visualizer
	/// <summary>
	/// This returns the valid deployment terrain as a set of colors. For each building footprint deemed to be
	/// a valid deployment site, it's color values will be set to 1. 
	/// </summary>
	/// <returns>The valid deployment terrain.</returns>
	[ContextMenu("Recalculate deployment area")]
	public void CalculateValidDeployment()
	{
		int rows = tiles.GetLength(0);
		int cols = tiles.GetLength(1);

		// first reset
		int x, y;
		for (x = 0; x < rows; ++x)
		{
			for (y = 0; y < cols; ++y)
			{
				tiles[x, y].SetValidDeployTile(false);
			}
		}
		
		// we are no longer identifying individual valid deploy tiles
		// but instead 'valid' fields
		
		var potentialSet = new HashSet<Vector2>(); // in contiguous fields, we only need one tile to kickoff a flood fill

        // first, look through these to determine if they are occupied or not
        int snapSize = Singleton<TileMap>.Instance.buildingGridSnapSize;
        for (var i = 0; i < rows; i++)
		{
			for (var j = 0; j < cols; j++)
			{
				var valid = true;

				if (tiles[i, j].ContainsBuilding()) // if it's already taken, using it is automatically infeasible
				{
					valid = false;
				}
				else
				{
					// The `valid &&` test in this loop condition ends the outer loop once a
					// blocking building is found, which is why the inner break is enough.
					for (var k = -BuildingDeploymentBorder; valid && k <= BuildingDeploymentBorder; k++)
					{
						var reachedX = i + k;
		
						// tiles outside of the map are ignored
						if (reachedX < 0 || reachedX >= tileNumberX)
							continue;
						
						for (var l = -BuildingDeploymentBorder; l <= BuildingDeploymentBorder; l++)
						{
							var reachedY = j + l;
							
							if (reachedY < 0 || reachedY >= tileNumberY)
								continue;
							
							if (!tiles[reachedX, reachedY].ContainsBuilding()) // not taken, ignore
								continue;
							
							// Buildings tagged as decoration do not enforce the spacing border,
							// although a tile occupied by a decoration itself is still ruled out
							// above.
							if (tiles[reachedX, reachedY].GetBuildingItem().HasTag("decoration")) // decoration tiles can be ignored, do not apply deployment border
							{
								continue;
							}
							
							valid = false; // if a single occupied tile is found within the border, it's infeasible
							break; // not strictly necessary because the outer loop will break anyway
						}
					}
				}

				tiles[i, j].SetValidDeployTile(valid);
				
				// if this tile is good for deployment and actually a starting point for the set, add it to the checklist
				if (valid && i % snapSize == 0 && j % snapSize == 0)
					potentialSet.Add(new Vector2(i, j));
			}
		}

        var valids = new ELNERO_List<Vector2>();
		var toLookAtNext = new Stack<Vector2>();

        // we grab our first unchecked element to seed the flood fill, and go through until no more elements can be found
        while (potentialSet.Count > 0)
		{
			// Takes any remaining element as the seed. Each pass of the outer loop removes one
			// whole connected field from the set, so the loop always terminates.
			var enumerator = potentialSet.GetEnumerator();
			enumerator.MoveNext(); // enumerator starts at null, need to indicate that we've entered a value
			toLookAtNext.Push(enumerator.Current);
			
			while (toLookAtNext.Count > 0)
			{
				var current = toLookAtNext.Pop(); // no need to peek, because it's guaranteed that if it was in the
				// set, it was valid at some point and THEN had its neighbors added
				valids.Add(current);
				potentialSet.Remove(current);
				
				// from here, we look for all 4 neighbors in this tile checklist, and add those to the check again list as well
				// a neighbor tile would be at pos +/- snapSize
				
				var east = new Vector2(current.x + snapSize, current.y);
				if (potentialSet.Contains(east))
					toLookAtNext.Push(east);
				
				var west = new Vector2(current.x - snapSize, current.y);
				if (potentialSet.Contains(west))
					toLookAtNext.Push(west);
				
				var north = new Vector2(current.x, current.y + snapSize);
				if (potentialSet.Contains(north))
					toLookAtNext.Push(north);
				
				var south = new Vector2(current.x, current.y - snapSize);
				if (potentialSet.Contains(south))
					toLookAtNext.Push(south);
			}

            // if minimum deployment volume is not reached, all these tiles are invalidated
            if (valids.Count < DeploymentMinimumVolume)
			{
				foreach (var valid in valids)
				{
                    // The block extends to higher indices from its seed (i % snap == 0). The snap
                    // helper used for placement extends the other way.
                    for (int h = (int)valid.x; h < valid.x + snapSize; h++)
					{
                        for (int v = (int)valid.y; v < valid.y + snapSize; v++)
						{
							//invalidate all
							tiles[h, v].SetValidDeployTile(false);
						}
					}
				}
			}

            // for rendering purposes, it's more convenient to clear it from here rather than create a new collection
            valids.Clear();
			toLookAtNext.Clear();
		}

        // ### show results ###
        // this is for showing results only; the instantiated DeploymentVisual will draw all of the cells in yellow
        // that had the IsValidDeployment flag set to true
        DeploymentVisualizer mask = DeploymentMask;
        if (mask != null)
        {
            mask.SetFromTileMap(tiles);
        }
    }


    /// <summary>
    /// Begins the deployment visualizer.  Will not restart the process if this sequence is already in effect.
    /// </summary> 
    public void BeginDeploymentVisualizer(float tweenInTime, Color targetColor)
	{
		BeginDeploymentVisualizer(tweenInTime, targetColor, null);
	}

	public void BeginDeploymentVisualizer(float tweenInTime, Color targetColor, Action onFinished)
	{
		// A running fade-in or Visible state is left alone. Starting a new fade-in from FadeOut
		// takes over, because the fade-out loop stops once the state changes.
		if(_deploymentMaskState == DeploymentMaskState.None ||
		   _deploymentMaskState == DeploymentMaskState.FadeOut)
		{
			// go ahead and start the process
			StartCoroutine(TweenInDeploymentVisualizer(tweenInTime, targetColor, onFinished));
		}
	}
	
	public void EndDeploymentVisualizer(float tweenOutTime)
	{
		EndDeploymentVisualizer(tweenOutTime, null);
	}

	/// <summary>
	/// Ends the deployment visualizer.  Will not restart the process if this sequence is already in effect.
	/// </summary>
	public void EndDeploymentVisualizer(float tweenOutTime, Action onFinished)
	{
		// just kick off the process if it's not already started.
		if(_deploymentMaskState != DeploymentMaskState.FadeOut && gameObject.activeInHierarchy)
		{
			StartCoroutine(TweenOutDeploymentVisualizer(tweenOutTime, onFinished));
		}
	}

    private IEnumerator TweenInDeploymentVisualizer(float t, Color c, Action onFinished)
    {
        float totalTime = 0;
        Color targetColor = c;
        Color startingColor = c;
        startingColor.a = 0;
        DeploymentVisualizer visualizer = DeploymentMask;
        if (visualizer != null)
        {
            // When a fade-out is interrupted, the fade-in continues from the current color so the
            // mask does not pop back to transparent.
            if (_deploymentMaskState == DeploymentMaskState.FadeOut)
            {
                startingColor = visualizer.color;
            }
            _deploymentMaskState = DeploymentMaskState.FadeIn;
            visualizer.gameObject.SetActive(true);

            // The loop exits early if another coroutine changes the state, which is how fade-in
            // and fade-out cancel each other.
            while (totalTime < t && _deploymentMaskState == DeploymentMaskState.FadeIn)
            {
                // When t is 0 or less the loop never runs and the color is never set to the
                // target. The mask stays at its previous color but still switches to Visible.
                float sampleTime = Mathf.Clamp01(totalTime / t);
                c.r = Mathf.Lerp(startingColor.r, targetColor.r, sampleTime);
                c.g = Mathf.Lerp(startingColor.g, targetColor.g, sampleTime);
                c.b = Mathf.Lerp(startingColor.b, targetColor.b, sampleTime);
                c.a = Mathf.Lerp(startingColor.a, targetColor.a, sampleTime);
                visualizer.color = c;
                totalTime += Time.deltaTime;
                yield return null;
            }
        }

        // Switches to Visible only if nothing interrupted the fade. The callback still fires
        // either way.
        if (_deploymentMaskState == DeploymentMaskState.FadeIn)
        {
            _deploymentMaskState = DeploymentMaskState.Visible;
        }

        if (onFinished != null)
        {
			onFinished ();
		}
    }

    private IEnumerator TweenOutDeploymentVisualizer(float t, Action onFinished)
    {
        DeploymentVisualizer visualizer = DeploymentMask;
        if (visualizer != null && visualizer.gameObject.activeInHierarchy)
        {
            _deploymentMaskState = DeploymentMaskState.FadeOut;
            float totalTime = 0;
            float alpha = visualizer.color.a;
			float targetAlpha = 0f;

            while (totalTime < t && _deploymentMaskState == DeploymentMaskState.FadeOut)
            {
				Color c = visualizer.color;
				c.a = Mathf.Lerp(alpha, targetAlpha, Mathf.Clamp01(totalTime / t));
                visualizer.color = c;
                totalTime += Time.deltaTime;
                yield return null;
            }

            // Deactivates the mask only if no fade-in took over during the fade-out.
            if (_deploymentMaskState == DeploymentMaskState.FadeOut)
            {
                visualizer.gameObject.SetActive(false);
                _deploymentMaskState = DeploymentMaskState.None;
            }
        }

        if (onFinished != null)
        {
			onFinished ();
		}
    }
#endregion

	/// <summary>
	/// This sets up a number of the tilemap control Variables
	/// </summary>
	public void InitializeVariables()
	{
		tileMapUnitPosTopX = transform.position.x;

		// the top left is half of the width of the base map over from the center.
		tileMapUnitPosLeftX = tileMapUnitPosTopX - (baseGridUnitSizeWidth / 2);
		
		tileMapUnitPosTopY = transform.position.y + ( baseGridUnitSizeHeight / 2 );

		// figure out how many unity points each tile is
		tileUnitSizeWidth = (float)( (float)baseGridUnitSizeWidth / (float)tileNumberX);		// size of tiles in unity points
		tileUnitSizeHeight = (float)( (float)baseGridUnitSizeHeight / (float)tileNumberY);

		// Derived from width alone. For example, 256 px tiles at 0.5 units give 512 pixels per
		// unit.
		pixelsPerUnit = (int)(tilePixelSizeWidth / tileUnitSizeWidth);
	}

	// method to build the tilemap / tile model
	private void ConfigureTileMap()
	{
		InitializeVariables();
	
		logMessage("Initializing Tile Map");
		
		// Tiles are indexed [x, y] with x < tileNumberX. CalculateValidDeployment reads the array
		// dimensions directly, so these two must stay in step.
		tiles = new TileItemContainer[tileNumberX, tileNumberY];
		for (int x = 0; x < tileNumberX; x++)
		{
			for (int y = 0; y < tileNumberY; y++)
			{
				tiles[x, y] = new TileItemContainer();
			}
		}
		
        // This value is close to MAX_SORTING_ORDER, which leaves 100 orders above hover-drawn
        // items.
        maxHoverDrawOrder = 32667;

		
		// get the correct parent transforms for the 3 levels
		if(LayerGroundParent != null)
		{
			Transform[] children = LayerGroundParent.GetComponentsInChildren<Transform>();

			for(int i = 0; i < children.Length; i++)
			{
				if(children[i] != null && children[i].name == parentBuildingsName)
				{
					parentBuildings = children[i];
				}
				else if(children[i] != null && children[i].name == parentGroundUnitsName)
				{
					parentGroundUnits = children[i];
				}
			}
		}

		if(LayerAirParent != null)
		{
			Transform[] children = LayerAirParent.GetComponentsInChildren<Transform>();
			
			for(int i = 0; i < children.Length; i++)
			{
				if(children[i] != null && children[i].name == parentAirUnitsName)
				{
					parentAirUnits = children[i];
				}
			}
		}
	}
	
	// method to actually draw / populate the tile map
	public void InitBasemap()
	{
		if(tileMapLayerTransforms != null && tileMapLayerTransforms.Length > 0)
		{

			// determine offset for map based on size of baseMap
			if(baseMap != null)
			{
				Bounds b = baseMap.data.mapBounds;
				
				baseMapUnitPosTop = b.max.y;		        // starts going left to right to the right top of the map (using the "camera TEXTURE coord method"). top coordinate is the max y value
				baseMapUnitPosBot = b.min.y;				// bottom of the map, going left to right across the top part of the bottom of diamond
                 baseMapUnitPosLeft = b.min.x;    // bottom of the map, hugging left side of map
                baseMapUnitPosRight = b.max.x;		        // top of the map, top right part of top half of diamond

			}
			else
			{
				Debug.LogError("No BaseMap object found!");
			}
			
			// now we have access to the correct dimensions, so we can initialize the camera
			if (Singleton<ELNERO_TileMapCamera>.Instance != null)
			{
				if(Singleton<ELNERO_TileMapCamera>.Instance.IsInTileMapMode)
				{
					Singleton<ELNERO_TileMapCamera>.Instance.InitFromTileMap(false);
				}
				else
				{
					Singleton<ELNERO_TileMapCamera>.Instance.InitFromQuestMap(false);
				}
			}		
		}
	}
	
	public void ClearBasemap()
	{
		baseMapUnitPosTop = 0;
		baseMapUnitPosBot = 0;
		baseMapUnitPosLeft = 0;
		baseMapUnitPosRight = 0;
	}
	
	public void ClearTileItems()
	{
		logMessage("Clearing all Tile Items");
		
		for (int i = 0; i < tiles.GetLength(0); i++)
		{
			for (int j = 0; j < tiles.GetLength(1); j++)
			{
				if(tiles[i, j] != null)
				{
					foreach(TileItem tileItem in tiles[i, j].GetContents())
					{
						if(tileItem != null)
						{
							Singleton<ObjectManager>.Instance.ReturnObject(tileItem.gameObject, true, true);
						}
					}
					
					tiles[i, j].Clear();
					tiles[i, j] = null;
				}
			}
		}
		
		foreach(TileItem tileItem in destroyedTilesToCleanup)
		{
			if(tileItem != null)
			{
				DestroyImmediate(tileItem.gameObject);
			}
		}
		
		
		destroyedTilesToCleanup.Clear();
	}

	//0, 0 is top-left corner of map
	//this is used for large buildings
    public bool SetBuildingTileItemLocation(Building tile, int baseX, int baseY)
    {
        Vector2 newLoc = SnapRegularTileLocToBuildingTileLoc(baseX, baseY);
        return SetTileItemLocation(tile, (int)newLoc.x, (int)newLoc.y);
    }

	public bool SetTileItemLocation(TileItem tile, Vector2 location)
	{
		return SetTileItemLocation(tile, (int)location.x, (int)location.y);
	}
	
	// 0,0 is top-left corner of map
	public bool SetTileItemLocation(TileItem tile, int baseX, int baseY)
	{
		var prevPos = tile.TileMapBaseLoc;
		// An unplaced item uses its previous location, so the moved check and the wall refresh
		// compare against where it last was.
		if (prevPos.Equals(TileItem.UNSETLOC)) prevPos = tile.TileMapPrevLoc; // draw at prev pos if previously unset (fixes popping) ...
		
		if(ValidateTileItemLocation(tile, baseX, baseY))
		{
			// Clearing the old cells first lets validation treat the item's own old cells as free
			// on the next move and keeps an item from being held in two places.
			RemoveTileItemFromLocation(tile);	// make sure to remove from any previous locations
			if (!Singleton<GameManager>.Exists() || !Singleton<GameManager>.Instance.IsInRealmBuilderMode
				|| (baseX != GUIRealmBuilderBar.RealmBuilderOutOfPlayBuildingPos.x && baseY != GUIRealmBuilderBar.RealmBuilderOutOfPlayBuildingPos.y))
			{
				// Fills cells from the base location toward lower indices. The base location is
				// the bottom-right corner of the footprint in grid terms.
				for(int i = baseX; i >= baseX - (tile.TileBaseSizeX - 1); i--)
				{
					for(int j = baseY; j >= baseY - (tile.TileBaseSizeY - 1); j--)
					{
						// add tile item to regular tiles
						tiles[i, j].AddItemToContainer(tile);
					}
				}
			}
			tile.TileMapBaseLoc = new Vector2(baseX, baseY);	// set tilemaplocation to be top left tile we're currently setting it to

			tile.SetNewPosition();
			
			// passive assumption on moving buildings, value is not TRUE for anything but BUILDING types in this method.
			tile.TileMapTempLoc = tile.TileMapBaseLoc;	// set temp to the same there so GetTransformLocForTile(TileItem tile) doesn't break
			if (TileMovedCallback != null)
            {
                if (!tile.TileMapBaseLoc.Equals(prevPos)) TileMovedCallback(this, EventArgs.Empty);
			}
			if (Singleton<PathFinder2D>.Instance != null && tile.IsPathBlocking)
			{
				// Realm Builder edits do not touch pathfinding, unless a layout is being made live
				// at an in-play position.
				if ((Singleton<GameManager>.Exists() && Singleton<GameManager>.Instance.IsInRealmBuilderMode) 
					&& !(Singleton<GUIRealmBuilderBar>.Exists() && Singleton<GUIRealmBuilderBar>.Instance.IsSettingNewLayoutLive && baseX != GUIRealmBuilderBar.RealmBuilderOutOfPlayBuildingPos.x && baseY != GUIRealmBuilderBar.RealmBuilderOutOfPlayBuildingPos.y)) {
					// skip it
				} else {
					// Buildings with a footprint block only their footprint cells, which can be
					// fewer than their full base rectangle.
					if(tile.Footprint != null)
					{
						// This is a building
						for(int i = 0; i < tile.Footprint.Count; i++)
						{
							Vector2 offset = tile.Footprint[i];
							int x = (int)(tile.TileMapBaseLoc.x - offset.x);
							int y = (int)(tile.TileMapBaseLoc.y - offset.y);
							if(x >= 0 && y >= 0 && x < Singleton<PathFinder2D>.Instance.GroundMap.GetLength(0) && y < Singleton<PathFinder2D>.Instance.GroundMap.GetLength(1))
							{
								Singleton<PathFinder2D>.Instance.AddTileItemToGroundMap(x, y, tile);
								if(Singleton<BattleManager>.Exists())
								{
									// Every warband holds its own copy of the ground map, so each
									// change is applied to the shared map and to each warband
									// copy.
									foreach(var wb in Singleton<BattleManager>.Instance.PlayerTeamWarbands.Values)
									{
										wb.AddTileItemToGroundMap(x, y, tile);
									}
									
									foreach(var wb in Singleton<BattleManager>.Instance.EnemyTeamWarbands.Values)
									{
										wb.AddTileItemToGroundMap(x, y, tile);
									}
								}
							}
						}
					}
					else
					{
						var locs = GetBasementTileLocations(tile);
						for(int i = 0; i < locs.Length; i++)
						{
							{
								if((int)locs[i].x >= 0 && (int)locs[i].y >= 0 && (int)locs[i].x < Singleton<PathFinder2D>.Instance.GroundMap.GetLength(0) && (int)locs[i].y < Singleton<PathFinder2D>.Instance.GroundMap.GetLength(1))
								{
									Singleton<PathFinder2D>.Instance.AddTileItemToGroundMap((int)locs[i].x, (int)locs[i].y, tile);
									if(Singleton<BattleManager>.Exists())
									{
										foreach(var wb in Singleton<BattleManager>.Instance.PlayerTeamWarbands.Values)
										{
											wb.AddTileItemToGroundMap((int)locs[i].x, (int)locs[i].y, tile);
										}
										
										foreach(var wb in Singleton<BattleManager>.Instance.EnemyTeamWarbands.Values)
										{
											wb.AddTileItemToGroundMap((int)locs[i].x, (int)locs[i].y, tile);
										}
									}
								}
							}
						}
					}
				}
			}

			// go ahead and compute & set the transform left point in Unity coordinates based on the tilemap's left point in Unity coordinates
			// and the tile's position in the grid
			if(Singleton<GameManager>.Exists() && Singleton<GameManager>.Instance.IsInRealmBuilderMode 
				&& baseX == GUIRealmBuilderBar.RealmBuilderOutOfPlayBuildingPos.x && baseY == GUIRealmBuilderBar.RealmBuilderOutOfPlayBuildingPos.y) {
				// if this is a real move of a building to an out of play position, then overwrite the transform, otherwise keep it where it is.
				tile.transform.localPosition = new Vector3 (GUIRealmBuilderBar.RealmBuilderOutOfPlayBuildingPos.x, GUIRealmBuilderBar.RealmBuilderOutOfPlayBuildingPos.y, -1);
			} else {
				tile.transform.localPosition = GetTransformLocForTile(tile);
			}			
			tile.UpdateDrawOrder();

			// Walls look at their neighbours, so both the old spot and the new spot are refreshed
			// after the move.
			if (tile is Building && (tile as Building).IsWall) {
				if ((!Singleton<GameManager>.Exists() || !Singleton<GameManager>.Instance.IsInRealmBuilderMode) 
				    || (Singleton<GUIRealmBuilderBar>.Exists() 
				        && baseX != GUIRealmBuilderBar.RealmBuilderOutOfPlayBuildingPos.x 
				        && baseY != GUIRealmBuilderBar.RealmBuilderOutOfPlayBuildingPos.y)
				    ) {
					UpdateWallTilesNearLocation(prevPos);
					UpdateWallTilesNearLocation(new Vector2(baseX, baseY));
				}
			}
			
			return true;
		}
		
		// can't place the tile at this location
		logMessage("Invalid location for tile (" + tile + "): " + baseX + ", " + baseY + ". Location NOT set.");
		return false;
	}

	public void UpdateWallTilesNearLocation(Vector2 position)
	{
		// Neighbours sit at the negative offsets that match the snap size of 2. Together with the
		// position itself, this covers the walls whose look depends on this cell.
		Building neighbor1 = GetBuildingTileItemAtBaseLoc(position + new Vector2(0, -2));
		if (neighbor1 && neighbor1.IsAlive() && neighbor1.IsWall)
		{
			neighbor1.UpdateWallVisual();
		}
		
		Building neighbor2 = GetBuildingTileItemAtBaseLoc(position + new Vector2(-2, 0));
		if (neighbor2 && neighbor2.IsAlive() && neighbor2.IsWall)
		{
			neighbor2.UpdateWallVisual();
		}
		
		Building neighbor3 = GetBuildingTileItemAtBaseLoc(position);
		if (neighbor3 && neighbor3.IsAlive() && neighbor3.IsWall)
		{
			neighbor3.UpdateWallVisual();
		}
	}
	
	public bool IsTileFootprintInLocation(TileItem tile, int x, int y)
	{
		if(tile.Footprint == null)
		{
			return false;
		}

		x = (int)tile.TileMapBaseLoc.x - x;
		
		y = (int)tile.TileMapBaseLoc.y - y;
		
		if(tile.Footprint.Contains(new Vector2(x, y)))
		{
			return true;
		}
		
		return false;
	}
	
	public Vector2[] GetBasementTileLocations(TileItem tile)
	{
		Vector2[] tilebasement = new Vector2[tile.TileBaseSizeX * tile.TileBaseSizeY];
		
		Vector2 tileBasePos = tile.TileMapBaseLoc;
		// An item with an unset location (-1) falls back to its start position, so pathing can be
		// cleared for items that were never placed.
		if(tileBasePos.x == -1 || tileBasePos.y == -1) {
			tileBasePos.x = tile.TileMapStartPosX;
			tileBasePos.y = tile.TileMapStartPosY;
		}

		int index = 0;
		for(int x = (int)tileBasePos.x; x >= (int)(tileBasePos.x - (tile.TileBaseSizeX - 1)); x--)
		{
			for(int y = (int)tileBasePos.y; y >= (int) (tileBasePos.y - (tile.TileBaseSizeY - 1)); y--)
			{
				tilebasement[index] = new Vector2(x, y);
				index++;
			}
		}
		
		return tilebasement;
	}
	
	public Vector2[] GetFootprintTileLocations(TileItem tile)
	{
		Vector2[] footprint = new Vector2[tile.TileBaseSizeX * tile.TileBaseSizeY];	
		
		int index = 0;
		for(int x = (int)tile.TileMapBaseLoc.x; x >= (int)(tile.TileMapBaseLoc.x - (tile.TileBaseSizeX - 1)); x--)
		{
			for(int y = (int)tile.TileMapBaseLoc.y; y >= (int) (tile.TileMapBaseLoc.y - (tile.TileBaseSizeY - 1)); y--)
			{
				footprint[index] = new Vector2(x, y);
				index++;
			}
		}
		
		return footprint;
	}
	
    //formula to move regular tile BASE LOCATION into position that holds only building on itally
    //doesn't matter where on the map, the top left corner of each footprint should align to the grid
    //EXAMPLE: On a 6x6 grid of 1x1 tiles, every 2x2 tile section alligns on tiles 0,0 ... 0,2 ...2,0 ...2,2 ...4,0 ... 4,2 ...2,4... 4,4    (one more time, with bullet points)
    //		<0,0>  	
    //		<0,2>
    //		<2,0>
    //		<2,2>
    //		<4,0>
    //		<4,2>
    //		<2,4>
    //		<4,4>
    public Vector2 SnapRegularTileLocToBuildingTileLoc(int regTileX, int regTileY)
    {
        // The integer division already floors for non-negative input, so Mathf.Floor has no effect
        // here. Negative tile positions round toward zero instead of down.
        int newX = (int)Mathf.Floor(regTileX / buildingGridSnapSize);
        int newY = (int)Mathf.Floor(regTileY / buildingGridSnapSize);

        // Snaps to the last tile of the block, not the first. With snap size 2, tile 5 gives 5 / 2
        // = 2 and then 2 * 2 + 1 = 5, and tile 4 also gives 5. Footprints extend to lower indices
        // from this corner.
        newX = (newX * buildingGridSnapSize) + (buildingGridSnapSize - 1);
        newY = (newY * buildingGridSnapSize) + (buildingGridSnapSize - 1);

        return new Vector2(newX, newY);
    }
	
	// 0,0 is top left corner of map
	public void MoveBuildingTileToLocationWithoutSetting(Building tile, int baseX, int baseY)
	{
		// move building with mouse, just want to update temporary location and transform location
		tile.TileMapTempLoc = new Vector2(baseX, baseY);	// set tilemaplocation to be top left tile we're currently setting it to
		tile.transform.localPosition = GetTransformLocForTileTemp(tile);

		tile.UpdateDrawOrder();						// z depth needs is based on positioning in the map, need to update it.
	}
	
	public void RemoveTileItemFromLocation(TileItem tile)
	{
		// The unset marker is (-1, -1). Anything negative means there is nothing to remove.
		if(tile.TileMapBaseLoc.x < 0 || tile.TileMapBaseLoc.y < 0)		// hasn't yet had location set so nothing to remove.
		{
			return;
		}

		for(int x = (int)tile.TileMapBaseLoc.x; x >= (int)tile.TileMapBaseLoc.x - (tile.TileBaseSizeX - 1); x--)
		{
			if(x < 0)
			{
				break;		// just checked tile 0 and about to push goad a node in the array
			}
			
			for(int y = (int)tile.TileMapBaseLoc.y; y >= (int)tile.TileMapBaseLoc.y - (tile.TileBaseSizeY - 1); y--)
			{
				if(y < 0)
				{
					break;
				}
				
				tiles[x, y].RemoveItem(tile); // call remove for all of them
			}
		}

		if (Singleton<PathFinder2D>.Instance != null && tile.IsPathBlocking) {
			if((Singleton<GameManager>.Exists() && Singleton<GameManager>.Instance.IsInRealmBuilderMode) 
				&& !(Singleton<GUIRealmBuilderBar>.Exists() && Singleton<GUIRealmBuilderBar>.Instance.IsSettingNewLayoutLive && tile.TileMapBaseLoc.x != GUIRealmBuilderBar.RealmBuilderOutOfPlayBuildingPos.x && tile.TileMapBaseLoc.y != GUIRealmBuilderBar.RealmBuilderOutOfPlayBuildingPos.y)) {
				// skip it
			} else {
				if(tile.Footprint != null)
				{
					// This is a building
					for(int i = 0; i < tile.Footprint.Count; i++)
					{
						Vector2 offset = tile.Footprint[i];
						var x = (int)(tile.TileMapBaseLoc.x - offset.x);
						var y = (int)(tile.TileMapBaseLoc.y - offset.y);
						if(x >= 0 && y >= 0 && x < Singleton<PathFinder2D>.Instance.GroundMap.GetLength(0) && y < Singleton<PathFinder2D>.Instance.GroundMap.GetLength(1))
						{
							Singleton<PathFinder2D>.Instance.RemoveTileItemFromGroundMap(x, y, tile);
							if(Singleton<BattleManager>.Exists())
							{
								foreach(var wb in Singleton<BattleManager>.Instance.PlayerTeamWarbands.Values)
								{
									wb.RemoveTileItemFromGroundMap(x, y, tile);
								}
								
								foreach(var wb in Singleton<BattleManager>.Instance.EnemyTeamWarbands.Values)
								{
									wb.RemoveTileItemFromGroundMap(x, y, tile);
								}
							}
						}
					}
				}
				else
				{
					var locs = GetBasementTileLocations(tile);
					for(int i = 0; i < locs.Length; i++)
					{
						{
							if((int)locs[i].x >= 0 && (int)locs[i].y >= 0 && (int)locs[i].x < Singleton<PathFinder2D>.Instance.GroundMap.GetLength(0) && (int)locs[i].y < Singleton<PathFinder2D>.Instance.GroundMap.GetLength(1))
							{
								Singleton<PathFinder2D>.Instance.RemoveTileItemFromGroundMap((int)locs[i].x, (int)locs[i].y, tile);
								if(Singleton<BattleManager>.Exists())
								{
									foreach(var wb in Singleton<BattleManager>.Instance.PlayerTeamWarbands.Values)
									{
										wb.RemoveTileItemFromGroundMap((int)locs[i].x, (int)locs[i].y, tile);
									}
									
									foreach(var wb in Singleton<BattleManager>.Instance.EnemyTeamWarbands.Values)
									{
										wb.RemoveTileItemFromGroundMap((int)locs[i].x, (int)locs[i].y, tile);
									}
								}
							}
						}
					}
				}
			}
		}
		
		// The location is reset after the pathfinding removal, because that removal needs the old
		// location to find the cells.
		tile.TileMapBaseLoc = new Vector2(-1, -1);	// basically unsets the base loc so no error appears in the console
		if(tile is Unit) {
			if(!(tile as Unit).IsAlive()) {
				// this may not even be needed anymore, previously was needed for another hack
				destroyedTilesToCleanup.Add(tile);
			}
		} else if(tile is Building) {
			if(!(tile as Building).IsAlive()) {
				destroyedTilesToCleanup.Add(tile);
			}
		} else {
			// Only Unit and Building are supported. Any other TileItem throws here after it has
			// already been removed.
			throw new NotImplementedException();
		}
	}
	
	public bool ValidateTileItemLocation(TileItem tile, int baseX, int baseY)
	{
		if(Singleton<GameManager>.Exists() && Singleton<GameManager>.Instance.IsInRealmBuilderMode && 
			baseX == GUIRealmBuilderBar.RealmBuilderOutOfPlayBuildingPos.x && baseY == GUIRealmBuilderBar.RealmBuilderOutOfPlayBuildingPos.y) {
			// The out-of-play slot is accepted with no bounds or overlap checks.
			return true; // we're moving it to a place outside of the realm, so it's valid
		}

		// Only the base corner is bounds checked. Cells extending toward lower indices are caught
		// by the i < 0 and j < 0 tests below.
		if(baseX < 0 || baseY < 0 || baseX >= tileNumberX || baseY >= tileNumberY)
		{
			return false;
		}
		
		bool tileIsABuilding = tile is Building;
		
		for(int i = baseX; i >= baseX - (tile.TileBaseSizeX - 1); i--)
		{
			for(int j = baseY; j >= baseY - (tile.TileBaseSizeY - 1); j--)
			{
				// we check all valid positions on the map due to large footprint sizes on some buildings
                if (tileIsABuilding && !IsValidBuildingPosition(new Vector2(i, j)))
                {
                    return false;
                }
                else if(i < 0 || j < 0 || (!tiles[i, j].CanAddItem(tile) && !tiles[i, j].Contains(tile) && !(tiles[i, j].GetBuildingItem() != null && tiles[i, j].GetBuildingItem().IsSelected)))
				{
					// if the tile is a unit, and the tile block already contains a unit, but all tiles of this building don't contain building
					// return TRUE until something is provided for units
					if (tile is PathMoveableGroundUnit && i > 0 && j > 0 && !tiles[i, j].ContainsPathBlockingBuilding() && tiles[i, j].Contains(tile))
					{
						return true;
					}
					else if (tile is PathMoveableGroundUnit && i > 0 && j > 0 && tiles[i, j].ContainsPathBlockingBuilding())
					{
						Vector2[] bCoord = GetFootprintTileLocations (tiles [i, j].GetBuildingItem ());
						
						for (int k = 0; k < bCoord.Length; k++) {
							if (bCoord [k] == tile.TileMapBaseLoc)
							{
								return false;
							}
						}
						
						return true;
					}
					
					return false;
				}
			}
		}
		
		return true;
	}

	public Vector3 GetTransformLocForTile(TileItem tile)
	{
		if(tile.TileMapBaseLoc.x < 0 || tile.TileMapBaseLoc.y < 0)
		{
			return new Vector3(-1, -1, -1);
		}
		
		// Grid to world uses the same diamond projection as GetWorldPosFromTileLoc. Each +1 in x
		// moves half a tile right and half a tile down, and each +1 in y moves half a tile left
		// and half a tile down.
		float worldX = tileMapUnitPosTopX + ( (tile.TileMapBaseLoc.x - tile.TileMapBaseLoc.y) * (tileUnitSizeWidth / 2) );
		float worldY = tileMapUnitPosTopY - ( tileUnitSizeHeight + ( (tile.TileMapBaseLoc.x + tile.TileMapBaseLoc.y) * (tileUnitSizeHeight / 2) ) );
		
        // The world Y is raised by half the item's full base height, so items taller than one tile
        // line up with their footprint instead of with a single tile.
        return new Vector3(worldX, worldY + (tile.BaseTilesFullUnitSizeHeight / 2), tile.transform.localPosition.z);
	}
	
	public Vector3 GetTransformLocForTileTemp(TileItem tile)
	{
		if(tile.TileMapTempLoc.x < 0 || tile.TileMapTempLoc.y < 0)
		{
			// for Realm Builder need to handle case where we want to have it in the Out of Play position... need to return it to normal instead of invalid in this case.

			if(!Singleton<GameManager>.Exists() || !Singleton<GameManager>.Instance.IsInRealmBuilderMode || tile == null || 
				tile.TileMapBaseLoc != GUIRealmBuilderBar.RealmBuilderOutOfPlayBuildingPos) {
				return new Vector3(-1, -1, -1);	
			}
		}

		float worldX = tileMapUnitPosTopX + ( (tile.TileMapTempLoc.x - tile.TileMapTempLoc.y) * (tileUnitSizeWidth / 2) );
		float worldY = tileMapUnitPosTopY - (tileUnitSizeHeight + ( (tile.TileMapTempLoc.x + tile.TileMapTempLoc.y) * (tileUnitSizeHeight / 2) ) );
		
        return new Vector3(worldX, worldY + (tile.BaseTilesFullUnitSizeHeight / 2), tile.transform.localPosition.z);
	}
	
	public Vector3 GetTransformLocForTileAtLoc(TileItem tile, Vector2 loc)
	{
		if(loc.x < 0 || loc.y < 0)
		{
			return new Vector3(-1, -1, -1);
		}
		
		float worldX = tileMapUnitPosTopX + ( (loc.x - loc.y) * (tileUnitSizeWidth / 2) );
		float worldY = tileMapUnitPosTopY - ( tileUnitSizeHeight + ( (loc.x + loc.y) * (tileUnitSizeHeight / 2) ) );
		
        return new Vector3(worldX, worldY + (tile.BaseTilesFullUnitSizeHeight / 2), tile.transform.localPosition.z);
	}

    public Vector2 GetBuildingTileLocationFromWorldPos(Vector3 worldPos)
    {
		Vector2 tileLoc = GetTileLocationFromWorldPos(worldPos);
        return SnapRegularTileLocToBuildingTileLoc((int)tileLoc.x, (int)tileLoc.y);
    }

	public void GetAllSmallerTilesWithinBuildingTileWorldPos(Vector3 worldPos, ref ELNERO_List<Vector2> tiles)
	{
		if(tiles == null)
			return;
		
		Vector2 tileLoc = GetTileLocationFromWorldPos(worldPos);
		{ // snap to building tile
			tileLoc = SnapRegularTileLocToBuildingTileLoc((int)tileLoc.x, (int)tileLoc.y);
		}
		tiles.Clear();

		int count = 0;
		for(int x = (int)tileLoc.x; x >= (int)tileLoc.x - (buildingGridSnapSize - 1); x--)
		{
			for(int y = (int)tileLoc.y; y >= (int)tileLoc.y - (buildingGridSnapSize - 1); y--)
			{
				tiles.Add(new Vector2(x, y));
				count++;
			}
		}
	}

	public Vector2 GetTileLocationFromWorldPos(Vector3 worldPos)
	{
		// Inverse of the isometric projection: the first term measures steps down from the top
		// corner and the second measures steps right. X is their average and Y is half their
		// difference. For example, a point one half-tile right and one half-tile down gives (1 +
		// 1) / 2 = 1 for X and (1 - 1) / 2 = 0 for Y.
		float tileLocX = ( ( (worldPos.y - tileMapUnitPosTopY) / (-tileUnitSizeHeight / 2) ) + ( (worldPos.x - tileMapUnitPosTopX) / (tileUnitSizeWidth / 2) ) ) / 2;
		float tileLocY = ( ( (worldPos.y - tileMapUnitPosTopY) / (-tileUnitSizeHeight / 2) ) - ( (worldPos.x - tileMapUnitPosTopX) / (tileUnitSizeWidth / 2) ) ) / 2;
		
		// The cast to int truncates toward zero, so positions just above or left of the top corner
		// map to 0 instead of -1. Bounds checks that rely on negative results do not see them.
		return new Vector2((int)tileLocX, (int)tileLocY);
	}
	
	public bool IsWorldPosWithinTileMap(Vector3 worldPos)
	{
		Vector2 tileLoc = GetTileLocationFromWorldPos(worldPos);
		
		return IsTilePosWithinTileMap((int)tileLoc.x, (int)tileLoc.y);
	}
	
	public bool IsTilePosWithinTileMap(int tileX, int tileY)
	{
		if(tileX < 0 || tileY < 0 || tileX > (tileNumberX - 1) || tileY > (tileNumberY - 1))
		{
			return false;
		}
		
		return true;
	}
	
	// method that returns a world position given the map coordinates
	public Vector3 GetWorldPosFromTileLoc(Vector2 tileLoc)
	{
		return GetWorldPosFromTileLoc((int)tileLoc.x, (int)tileLoc.y, 0);
	}
	public Vector3 GetWorldPosFromTileLoc(int tileX, int tileY, float zCoord = 0)
	{
		float worldX = tileMapUnitPosTopX + ( (tileX - tileY) * (tileUnitSizeWidth / 2) );
		float worldY = tileMapUnitPosTopY - (tileUnitSizeHeight + ( (tileX + tileY) * (tileUnitSizeHeight / 2) ) );
		return new Vector3(worldX, worldY + (tileUnitSizeHeight / 2), zCoord);
	}
    public Vector3 GetWorldBuildingTilePosFromRegularTileWorldLoc(Vector3 regTileWorldLoc)
    {
        Vector2 regTileLoc = GetTileLocationFromWorldPos(regTileWorldLoc);
        Vector2 buildingTileLoc = SnapRegularTileLocToBuildingTileLoc((int)regTileLoc.x, (int)regTileLoc.y);
        Vector3 worldPos = GetWorldPosFromTileLoc((int)buildingTileLoc.x, (int)buildingTileLoc.y, regTileWorldLoc.z);
        // Raises the result by (snap - 1) half-tiles, so it sits over the building block and not
        // over its bottom tile. With snap size 2 that is one half-tile height.
        worldPos.y += (buildingGridSnapSize - 1) * (TileUnitSizeHeight / 2);
        return worldPos;
    }
	
	public Vector2 EnsureWorldPosWithinBuildingBounds(Vector2 gridLoc, TileItem tile)
	{
		if(tile == null)
		{
			return gridLoc;
		}

		if(Singleton<GameManager>.Exists() && Singleton<GameManager>.Instance.IsInRealmBuilderMode 
			&& tile != null && tile.TileMapBaseLoc == GUIRealmBuilderBar.RealmBuilderOutOfPlayBuildingPos) {
			return gridLoc;
		}

		// Keeps the whole footprint inside the border. The lower bound adds the size because the
		// footprint extends toward lower indices from the base location.
		gridLoc.x = Mathf.Clamp(gridLoc.x, tile.TileBaseSizeX + (TileMap.NumBorderTiles - 1), tileNumberX - (TileMap.NumBorderTiles) - 1);
		gridLoc.y = Mathf.Clamp(gridLoc.y, tile.TileBaseSizeY + (TileMap.NumBorderTiles - 1), tileNumberY - (TileMap.NumBorderTiles) - 1);
		
		return gridLoc;
	}
	
	public TileItemContainer GetContainerAtBaseLoc(Vector2 gridLoc)
	{
		if((int)gridLoc.x >= tileNumberX || (int)gridLoc.y >= tileNumberY || (int)gridLoc.x < 0 || (int)gridLoc.y < 0)
		{
			return null;
		}
		
		return tiles[(int)gridLoc.x, (int)gridLoc.y];
	}
	
	// if there's more than one footprint occupying a single baseloc, returns only one of them
	public Building GetBuildingTileItemAtBaseLoc(Vector2 gridLoc)
	{
		if((int)gridLoc.x >= tileNumberX || (int)gridLoc.y >= tileNumberY || (int)gridLoc.x < 0 || (int)gridLoc.y < 0)
		{
			return null;
		}
		
		if(tiles[(int)gridLoc.x, (int)gridLoc.y].ContainsBuilding())
		{
			return tiles[(int)gridLoc.x, (int)gridLoc.y].GetBuildingItem();
		}
		
		return null;
	}
	
	public bool IsTempLocWithinTileItem(TileItem tile, Vector2 gridLoc)
	{
		if(tile == null || (int)gridLoc.x >= tileNumberX || (int)gridLoc.y >= tileNumberY || (int)gridLoc.x < 0 || (int)gridLoc.y < 0)
		{
			return false;
		}
		
		for(int i = (int)tile.TileMapTempLoc.x; i >= (int)tile.TileMapTempLoc.x - (tile.TileBaseSizeX - 1); i--)
		{
			for(int j = (int)tile.TileMapTempLoc.y; j >= (int)tile.TileMapTempLoc.y - (tile.TileBaseSizeY - 1); j--)
			{
				if(gridLoc.x == i && gridLoc.y == j)
				{
					return true;
				}	
			}
		}
		
		return false;
	}
	
	// method for pathfinding to determine which tile's facing something
	public Facing GetDirection(Vector2 sourceTile, Vector2 targetTile)
	{
		if(sourceTile.x == targetTile.x && sourceTile.y == targetTile.y)
		{
			return Facing.NONE;
		}
		
		return DirectionUtils.DetermineDirection(GetWorldPosFromTileLoc(sourceTile), GetWorldPosFromTileLoc(targetTile));
	}

	// method for pathfinding to determine which tile's facing something
	public Facing GetDirection16Ways(Vector2 sourceTile, Vector2 targetTile)
	{
		if(sourceTile.x == targetTile.x && sourceTile.y == targetTile.y)
		{
			return Facing.NONE;
		}
		
		return DirectionUtils.determine16WayDirection(GetWorldPosFromTileLoc(sourceTile), GetWorldPosFromTileLoc(targetTile));
	}
	
	// method for pathfinding to determine which tile's facing something
	public Facing GetDirection8Ways(Vector2 sourceTile, Vector2 targetTile)
	{
		if(sourceTile.x == targetTile.x && sourceTile.y == targetTile.y)
		{
			return Facing.NONE;
		}
		
		return DirectionUtils.determine8WayDirection(GetWorldPosFromTileLoc(sourceTile), GetWorldPosFromTileLoc(targetTile));
	}

	// method for pathfinding to determine which tile's facing something
	public Facing GetDirection6Ways(Vector2 sourceTile, Vector2 targetTile)
	{
		if(sourceTile.x == targetTile.x && sourceTile.y == targetTile.y)
		{
			return Facing.NONE;
		}

		return DirectionUtils.determine6WayDirection(GetWorldPosFromTileLoc(sourceTile), GetWorldPosFromTileLoc(targetTile));
	}

	// method for pathfinding to determine which tile's facing something
	public Facing GetDirection4Ways(Vector2 sourceTile, Vector2 targetTile)
	{
		if(sourceTile.x == targetTile.x && sourceTile.y == targetTile.y)
		{
			return Facing.NONE;
		}

		return DirectionUtils.determine4WayDirection(GetWorldPosFromTileLoc(sourceTile), GetWorldPosFromTileLoc(targetTile));
	}

	[Flags]
	public enum CombatEntitySearchOptions
	{
		None = 0,
		Friendly = 1 << 0,
		Enemy = 1 << 1,
		InWarband = 1 << 2,
		
		Unit = 1 << 3,
		Building = 1 << 4,
		
		NotWall = 1 << 5,
	}
	
	public static bool IsSet(CombatEntitySearchOptions options, CombatEntitySearchOptions mask)
	{
		return (options & mask) == mask;
	}
	
	// example tile-based search - these are currently only being used by Building logic
	// static radius (no equipment adjustments)
	public ELNERO_List<ICombatEntity> FindEntitiesInRadiusTileBased(ICombatEntity searcher, Vector2 centerTile, int radius, CombatEntitySearchOptions options = CombatEntitySearchOptions.None, bool searchFromAllSmallerTiles = false)
	{
		bool friendly = IsSet(options, CombatEntitySearchOptions.Friendly);
		bool enemy = IsSet(options, CombatEntitySearchOptions.Enemy);
		bool inWarband = IsSet(options, CombatEntitySearchOptions.InWarband);
		bool unit = IsSet(options, CombatEntitySearchOptions.Unit);
		bool building = IsSet(options, CombatEntitySearchOptions.Building);
		bool notWall = IsSet(options, CombatEntitySearchOptions.NotWall);
		
		var combatEntities = new ELNERO_List<ICombatEntity>();
		
		ELNERO_List<Vector2> searchFromTiles = null;
		if(searchFromAllSmallerTiles)
		{
			searchFromTiles = new ELNERO_List<Vector2>();
			// this only works for centers of Building tiles (top-left hex of the tile footprint)
			TileMap.Instance.GetAllSmallerTilesWithinBuildingTileWorldPos(TileMap.Instance.GetWorldPosFromTileLoc(centerTile), ref searchFromTiles);
		}
		else
		{
			searchFromTiles = new ELNERO_List<Vector2>(1);
			searchFromTiles.Add(centerTile);
		}

		for(int k = 0; k < searchFromTiles.Count; k++)
		{
			centerTile = searchFromTiles[k];
			// The loop bound is inclusive, so the scanned square covers from center - radius to
			// center + radius on both axes.
			for(int i = (int)centerTile.x - radius; i <= (int)centerTile.x + radius; ++i)
			{
				for(int j = (int)centerTile.y - radius; j <= (int)centerTile.y + radius; ++j)
				{
					var testTile = new Vector2(i, j);

					var container = GetContainerAtBaseLoc(testTile);
					if(container != null && !container.IsEmpty()) // if the tile contains something, validate whether we should use it or not
					{
						TileItem tile = null;
						for(int l = 0; l < container.GetContents().Count; l++)
						{
							tile = container.GetContents()[l];
							if(tile == null || !tile.gameObject.activeSelf) // non-functional state (object pooling) - do not count it!
								continue;
							
							// Friendly means targets the searcher cannot attack. Setting both
							// Friendly and Enemy filters out everything.
							if(friendly && searcher.CanTarget(tile))
								continue;
							
							if(enemy && !searcher.CanTarget(tile))
								continue;
							
							// Compares the references returned by GetWarbands, so matching
							// contents held in different collections do not count as the same
							// warband.
							if(inWarband && !(tile is ICombatEntity && searcher.GetWarbands() == ((ICombatEntity)tile).GetWarbands()))
								continue;
							
							if(unit && !(tile is Unit))
								continue;
							
							if(building && !(tile is Building))
								continue;
							
							if(notWall && tile is Building && (tile as Building).IsWall)
								continue;
							
							// handle the footprints
							if(tile.Footprint != null && tile.Footprint.Count > 0) // if the building has a footprint, check them all to see if we're in the footprint maybe
							{
								// A multi-tile building is listed in every tile it covers, so the
								// duplicate check stops repeated footprint work for the same
								// building.
								if(combatEntities.Contains(tile as ICombatEntity)) // don't add it twice
									continue;
								
								foreach(var t in tile.Footprint)
								{
									// Footprint offsets are subtracted from the base location,
									// which matches footprints that extend toward lower indices.
									var tLoc = tile.TileMapBaseLoc - t;
									
									var tDst = TileMapUtils.DistanceTileBased(centerTile, tLoc);
									
									if(tDst <= radius) // yup, we're within the distance from one of the tiles the footprint is in
									{
										combatEntities.Add(tile as ICombatEntity);
										break;
									}
								}
								
							}
							// if it doesn't have a footprint...
							else // tile doesn't have a footprint
							{
								var dst = TileMapUtils.DistanceTileBased(centerTile, testTile);
								
								if(dst > radius)
									continue;
								
								if(!combatEntities.Contains(tile as ICombatEntity)) // don't add it twice
									combatEntities.Add(tile as ICombatEntity);
							}
						}
					}
				}
			}
		}
		
		return combatEntities;
	}

	// the volume is guaranteed to find everything within the radius, but the way it currently works it's not symmetrical necessarily
	public ELNERO_List<ICombatEntity> FindEntitiesInRadiusWorldBased(ICombatEntity searcher, Vector2 centerTile, int radius, LayerMask radiusSearchLayers, CombatEntitySearchOptions options)
	{
		bool friendly = IsSet(options, CombatEntitySearchOptions.Friendly);
		bool enemy = IsSet(options, CombatEntitySearchOptions.Enemy);
		bool inWarband = IsSet(options, CombatEntitySearchOptions.InWarband);
		bool unit = IsSet(options, CombatEntitySearchOptions.Unit);
		bool building = IsSet(options, CombatEntitySearchOptions.Building);
		bool notWall = IsSet(options, CombatEntitySearchOptions.NotWall);
		
		// This is integer division, so the fraction is dropped before the value is stored as a
		// float. A radius of 3 with snap size 2 gives 1, not 1.5.
		float worldRadius = radius / buildingGridSnapSize; // snap size reflects world radius 
		ELNERO_List<ICombatEntity> entities = new ELNERO_List<ICombatEntity>();
		
		Collider[] possibleColliders = Physics.OverlapSphere(GetWorldPosFromTileLoc(centerTile), worldRadius, radiusSearchLayers);
		
		foreach(Collider col in possibleColliders)
		{
			// This assumes each collider sits on a child of the TileItem object. A collider with
			// no parent throws here.
			TileItem tile = col.transform.parent.gameObject.GetComponent<TileItem>();
			
			if(tile != null)
			{
				if(!tile.gameObject.activeSelf) // non-functional state (object pooling) - do not count it!
					continue;
				
				if(friendly && searcher.CanTarget(tile))
					continue;
				
				if(enemy && !searcher.CanTarget(tile))
					continue;
				
				if(inWarband && !(tile is ICombatEntity && searcher.GetWarbands() == ((ICombatEntity)tile).GetWarbands()))
					continue;
				
				if(unit && !(tile is Unit))
					continue;
				
				if(building && !(tile is Building))
					continue;
				
				if(notWall && tile is Building && (tile as Building).IsWall)
					continue;

				if(tile.Footprint != null && tile.Footprint.Count > 0) // if the building has a footprint, check them all to see if we're in the footprint maybe
				{
					if(entities.Contains(tile as ICombatEntity)) // don't add it twice
						continue;
							
					foreach(var t in tile.Footprint)
					{
						var tLoc = tile.TileMapBaseLoc - t;
						
						// The distance is truncated to int before the comparison, so entities up
						// to almost one unit beyond worldRadius still pass.
						var tDst = (int)TileMapUtils.DistanceWorldBased(GetWorldPosFromTileLoc(centerTile), GetWorldPosFromTileLoc(tLoc));
						
						if(tDst <= worldRadius)
						{
							entities.Add(tile as ICombatEntity);
							break;
						}
					}
				}
				else // the tile location does not have a footprint - just get the distance from the center of this tile
				{
					var tLoc = tile.TileMapBaseLoc;
					
					var tDst = (int)TileMapUtils.DistanceWorldBased(GetWorldPosFromTileLoc(centerTile), GetWorldPosFromTileLoc(tLoc));
					
					if(tDst <= worldRadius && !entities.Contains(tile as ICombatEntity)) // don't add it twice
						entities.Add(tile as ICombatEntity);
				}
			}
		}

		return entities;
	}
	
	public bool IsValidBuildingPosition(Vector2 loc)
	{
		var x = (int)loc.x;
		var y = (int)loc.y;
		
		// The upper bound is inclusive (<=), so x can equal tileNumberX - NumBorderTiles, one cell
		// more than the lower border allows.
		var validX = x >= NumBorderTiles && x <= tileNumberX - NumBorderTiles;
		var validY = y >= NumBorderTiles && y <= tileNumberY - NumBorderTiles;
		
		return validX && validY;
	}
	
    public bool IsValidWarbandPlayerDeployPosition(Vector2 loc)
    {
        return loc.x >= 0 && loc.x < tileNumberX && loc.y >= 0 && loc.y < tileNumberY
            && tiles[(int)loc.x, (int)loc.y].IsValidForDeployment();
    }

    public bool IsValidWarbandEnemyDeployPosition(Vector2 loc, Warband wb = null)
    {
        if(wb != null && wb.LeadUnit != null && wb.LeadUnit.IsUnitInRangedDefenseMode)
        {
            int defenseRange = wb.LeadUnit.UnitDefenseModeRange;
            Vector2 defenseLoc = wb.LeadUnit.defenseBastion.GetTileMapBaseLoc();
            if(defenseLoc.x < 0 || defenseLoc.y < 0)
            {
                defenseLoc = wb.LeadUnit.defenseBastion.TileMapPrevLoc;
            }
            // Moves the bastion location back by half its size, using integer division, to
            // approximate its center before measuring the range.
            defenseLoc.x -= wb.LeadUnit.defenseBastion.TileBaseSizeX/2;
            defenseLoc.y -= wb.LeadUnit.defenseBastion.TileBaseSizeY/2;
            int dstFrom = TileMapUtils.DistanceTileBased(defenseLoc, loc);

			// A one-tile allowance: a range of 3 accepts a distance of up to 4.
			if(dstFrom - 1 > defenseRange)
            {
                return false;
            }
        }

        if(loc.x >= 0 && loc.x < tileNumberX && loc.y >= 0 && loc.y < tileNumberY)
        {
            Building b = Singleton<TileMap>.Instance.GetBuildingTileItemAtBaseLoc(loc);
            if (b != null && b.Footprint != null && b.IsAlive()) {
                // Measures from the start position when the building is unplaced (-1, -1), to
                // match how the basement locations are computed.
                Vector2 originLoc = (b.TileMapBaseLoc == new Vector2(-1, -1)) ? new Vector2(b.TileMapStartPosX, b.TileMapStartPosY) : b.TileMapBaseLoc;
                for (int i = 0; i < b.Footprint.Count; i++)
                {
                    Vector2 loc2 = originLoc - b.Footprint[i];
                    if (loc2 == loc)
                    {
                        return false;
                    }
                }
            }

            return true;
        }
        
        return false;
    }

    public event System.EventHandler<EventArgs> TileMovedCallback;

    private void logMessage(string msg)
	{
		if(loggingEnabled)
		{
			Debug.Log(msg);
		}
	}
}
