/*
 * Lays the battlegrounds tile map over the quest map as a hex grid whose Q axis runs horizontally.
 * It keeps one sprite per tile that needs one, and colours and outlines tiles on a mesh grid
 * according to the view filter. CreateHexGridFromQuestMapBounds must run first: it moves the mesh
 * grid against the quest map bounds, records where hex (0,0) sits in world and pixel space, and
 * builds sprites and styles from Data. Later changes to Data or Filter go through RefreshHexes,
 * which reconciles the sprites in hexSprites, rebuilds hexMeshGridStyles and redraws borders,
 * slots and events.
 */
#region Imports

using System;
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

#endregion

[ExecuteInEditMode]
[SelectionBase]
public class AxialHexGrid : Singleton<AxialHexGrid>
{
	#region Data members

	/// <summary>
	/// Base hex size in pixels. hexWidth is twice this and hexHeight is sqrt(3)/2 of the width, so
	/// 64 gives 128 and (int)110.85 = 110. The pixel/axial conversions divide by it.
	/// </summary>
	public int hexSize = 64;

	public ELNERO_Sprite highlightHexGridSprite;

	/// <summary>
	/// Cloned with Instantiate in edit mode; in play mode sprites come from the object pool
	/// instead.
	/// </summary>
	public HexSpriteBase hexSpritePrototype;

	public HexMeshGrid meshGrid;

	public enum ViewFilter
	{
		All,
		VotingTiles,
		PlayerFaction,
		EventTiles
	}

	private WorldMapHUDManager _worldHUD;
	/// <summary>
	/// Centre of hex (0,0), set by CreateHexGridFromQuestMapBounds; every pixel/axial conversion
	/// measures from hexZeroZeroPixelPos.
	/// </summary>
	private Vector3 hexZeroZeroWorldPos;
	private Vector2 hexZeroZeroPixelPos;
	/// <summary>
	/// Set after a build so later play-mode calls to CreateHexGridFromQuestMapBounds return at
	/// once, until Reset clears it.
	/// </summary>
	private bool configured;
	/// <summary>
	/// True only in the editor outside play mode; it picks Instantiate/DestroyImmediate over
	/// pooling and skips the loading dialog and slot drawing.
	/// </summary>
	private bool inEditMode;
	/// <summary>
	/// Tile id to the single sprite shown for that tile, null until FillHexesFromData runs.
	/// Dictionary.Add throws on a repeated id, so every replacement path removes the old entry
	/// before creating a new sprite.
	/// </summary>
	private Dictionary<string, HexSpriteBase> hexSprites;
	/// <summary>
	/// World-to-pixel scale; while it is zero or less the conversions return zero vectors and
	/// play-mode grid creation is refused.
	/// </summary>
	private float pixelsPerUnit;
	private GameData.BattlegroundsInstance _data;
	private ViewFilter _viewFilter;

	/// <summary>
	/// Found once through the RealmViewHUDManager under GameManager and cached; a null cast result
	/// is looked up again on the next access.
	/// </summary>
	private WorldMapHUDManager worldHUD
	{
		get
		{
			if (_worldHUD == null)
			{
				RealmViewHUDManager hudManager = GameManager.Instance.gameObject.GetComponentInChildren<RealmViewHUDManager>();
				_worldHUD = hudManager.GetPanel(RealmViewHUDManager.Panels.WorldMap) as WorldMapHUDManager;
			}
			return _worldHUD;
		}
	}

	private MapBlobLabeler labeler = new MapBlobLabeler();

	/// <summary>
	/// Style entries for the current build; cleared at the start of each fill, refresh and voting
	/// redraw, then pushed to the mesh grid by ApplyStyles.
	/// </summary>
	ELNERO_List<HexMeshGrid.HexStyle> hexMeshGridStyles = new ELNERO_List<HexMeshGrid.HexStyle>();
	/// <summary>
	/// The six axial neighbour steps, with Q stored in x and R in z; y is unused.
	/// </summary>
	ELNERO_List<Vector3> neighbourOffsets = new ELNERO_List<Vector3>
	{
		new Vector3(1, 0, 0),
		new Vector3(1, 0, -1),
		new Vector3(0, 0, -1),
		new Vector3(-1, 0, 0),
		new Vector3(-1, 0, 1),
		new Vector3(0, 0, 1)
	};

	public GameObject filledHexes;

	public float GridZPos
	{
		get { return meshGrid.transform.position.z; }
	}

	public Vector3 HexZeroZeroWorldPos
	{
		get { return hexZeroZeroWorldPos; }
	}

	public Vector2 HexZeroZeroPixelPos
	{
		get { return hexZeroZeroPixelPos; }
	}

	public bool ShowBattleButton
	{
		get
		{
			return worldHUD.attackButton.gameObject.activeInHierarchy;
		}

		set
		{
			if (value)
			{
				worldHUD.ShowAttackButton(highlightHexGridSprite.gameObject);
			}
			else
			{
				worldHUD.HideAttackButton();
			}
		}
	}

	public int hexWidth
	{
		get
		{
			return (int) (hexSize * 2.0f);
		}
	}

	public int hexHeight    // fit to: Q axis aligned horizontally
	{
		get
		{
			return (int) ((Mathf.Sqrt(3.0f) / 2) * hexWidth);
		}
	}

	#endregion

	#region Accessors

	public float PixelsPerUnit
	{
		get
		{
			return pixelsPerUnit;
		}

		set
		{
			pixelsPerUnit = value;
		}
	}

	public GameData.BattlegroundsInstance Data
	{
		get
		{
			return _data;
		}
		// The refresh only happens once sprites exist; before the first build, new data is picked
		// up by CreateHexGridFromQuestMapBounds.
		set
		{
			_data = value;
			if (hexSprites != null && hexSprites.Count > 0)
			{
				RefreshHexes();
			}
		}
	}

	public GameData.Faction PlayerFaction
	{
		get
		{
			GameData.Faction playerFaction = PlayerDataManager.Instance.GetAccount().bgFaction;
			// Player does not have a BG faction, use their realm one instead
			if (playerFaction == GameData.Faction.NONE)
			{
				playerFaction = PlayerDataManager.Instance.GetActiveRealm().faction;
			}

			return playerFaction;
		}
	}

	public ViewFilter Filter
	{
		get
		{
			return _viewFilter;
		}
		// Setting the same filter again does nothing; a real change calls RefreshHexes.
		set
		{
			if (_viewFilter != value)
			{
				_viewFilter = value;
				RefreshHexes();
			}
		}
	}
	#endregion

	#region Unity callbacks

	protected override void Awake()
	{
		base.Awake();
		inEditMode = Application.isEditor && !Application.isPlaying;
	}
	#endregion

	#region Configuration

	public void CreateHexGridFromQuestMapBounds()
	{
		// In play mode the build runs once and needs the quest map, a positive pixel scale and
		// data; edit mode skips these checks and the loading dialog.
		if (!inEditMode)
		{
			if (configured)
			{
				return; // duplicate calls are ok as if already loaded as we only need the first one, so just early exit here
			}
			else if (!Singleton<QuestMap>.Exists() || pixelsPerUnit == 0.0f || Data == null)
			{
				return; // I can not validly execute if any of these conditions are true
			}
			else
			{
				string title = LanguageManager.TryAndGetLocString("errdialog.spendingCrystal.title", "Please wait");
				string msg = LanguageManager.TryAndGetLocString("battlegrounds.errdialog.loading", "Loading Battlegrounds...");
				Singleton<ErrorSystemManager>.Instance.ShowInProgressDialog(title, msg, false);
			}
		}

		if (meshGrid != null)
		{
			// Remembered so the forced activation below can be undone.
			bool setState = meshGrid.gameObject.activeSelf;

			if (Data != null && Data.map != null)
			{
				meshGrid.rows = Data.map.mapHeight;
				meshGrid.columns = Data.map.mapWidth;
			}

			meshGrid.gameObject.SetActive(true);  // Right now, we must be active for GetHexCenter below to even work properly, so just override whatever we currently are to find where 0,0 is
			// The target for hex (0,0): meshGrid.size in from the left bound and size·sqrt(3) down
			// from the top bound.
			Vector3 borderedMapTopLeft =
				new Vector3(Singleton<QuestMap>.Instance.MapBoundsWithoutBorderLeft + meshGrid.size, Singleton<QuestMap>.Instance.MapBoundsWithoutBorderTop - (meshGrid.size * Mathf.Sqrt(3.0f)));
	
			// We determine map 0,0,0 by taking meshGrid's center point
			// Note our map 0,0,0 will always be the centre of the bottom most hexagon that's the same horizontal coordinate as our top left corner of our map bounds
			// We then calculate the distance between this point and our pixel bounds map 0,0,0 when hexSize is 64, and when we convert a world->pixel we scale that offset to our current hexSize scaling
			// Then all our spritesheet calculations can be normalised to the 64 sized hexSize regardless of our player's hardware/resolution
			Vector3 upperLeftToMapZeroRelativeToMeshGrid = borderedMapTopLeft - meshGrid.GetHexCentre(Vector2.zero);
			upperLeftToMapZeroRelativeToMeshGrid.z = meshGrid.transform.position.z;	// Keep this out of our calcs until the end!
			// Moving by the difference puts the local centre of hex (0,0) on borderedMapTopLeft
			// when the transform has no rotation or scale; z keeps the grid's own depth.
			meshGrid.transform.position = upperLeftToMapZeroRelativeToMeshGrid;

			meshGrid.gameObject.SetActive(setState);
		}

		if (meshGrid != null)
		{
			// Both origins are read after the move; the pixel origin stays zero if pixelsPerUnit
			// is not yet positive.
			hexZeroZeroWorldPos = meshGrid.transform.TransformPoint(meshGrid.GetHexCentre(Vector2.zero));
			hexZeroZeroPixelPos = ConvertWorldPosToPixel(hexZeroZeroWorldPos);
		}

		// Builds sprites only on a fresh grid, while filledHexes has no children.
		FillHexesFromData();

		configured = true;

		if (!inEditMode)
		{
			// Closes the dialog opened above; none was shown in edit mode.
			Singleton<ErrorSystemManager>.Instance.HideInProgressDialog();
		}
	}
	public Vector2 hexTileSize = new Vector2(192, 222);
	public Vector2 hexTileOffsetToCenterHex = new Vector2(64, 112);
	public Vector2 hexVisualPixelOffsetCompensationPerTile = new Vector2(0, 0.14875f);      // Offset compensation to our mesh grid to ensure the pixel calculation is within our tile and not the adjacent tile

    /// <summary>
    /// Because of the childCount test, a second call without Reset leaves existing sprites alone.
    /// Each tile gets a fill sprite, a terrain-only sprite or none, and each tile is still offered
    /// to UpdateStyleForTile.
    /// </summary>
    private void FillHexesFromData()
	{
		hexMeshGridStyles.Clear();

		if (filledHexes != null && filledHexes.transform.childCount == 0 && Data != null && Data.map != null && Data.map.tileCount > 0)
		{
			hexSprites = new Dictionary<string, HexSpriteBase>(Data.map.tileCount);

			// fill from data
			foreach (var tile in Data.map)
			{
				Vector3? worldPos = GetWorldPosFromAxialHexCoord(tile.hexGridPos);
				if (worldPos != null)
				{
					if (tile.NeedsHexFillSprite)
					{
						CreateFillSpriteForTile(tile);
					}
					else if (tile.NeedsSimpleTerrainSprite)
					{
						CreateSimpleTerrainSprite(tile);
					}

					UpdateStyleForTile(tile);
				}
			}

			if (meshGrid != null)
			{
				// Styles are pushed before borders; the borders come from the labeler, not from
				// the style list.
				ApplyStyles();
				UpdateBorders();
			}
		}
	}

	/// <summary>
	/// Does nothing before the first build. Per tile: no sprite means create what is needed; a fill
	/// sprite no longer needed goes back to the pool and is replaced by a terrain sprite if one is
	/// needed; a non-fill sprite is swapped for a fill sprite when fill is needed, or dropped when
	/// neither is needed. For example, a tile that stops needing fill but still needs terrain goes
	/// from HexFill to HexFillTerrainOnly.
	/// </summary>
	public void RefreshHexes()
	{
		if (filledHexes == null || filledHexes.transform.childCount == 0 || Data == null || Data.map == null || Data.map.tileCount == 0)
		{
			return;
		}

		hexMeshGridStyles.Clear();

		// refresh from data
		foreach (var tile in Data.map)
		{
			HexSpriteBase sprite;
			if (!hexSprites.TryGetValue(tile.id, out sprite))
			{
				if (tile.NeedsHexFillSprite)
				{
					sprite = CreateFillSpriteForTile(tile);
				}
				else if (tile.NeedsSimpleTerrainSprite)
				{
					sprite = CreateSimpleTerrainSprite(tile);
				}
			}
			else if (sprite is HexFillSprite)
			{
				if (!tile.NeedsHexFillSprite)
				{
					Singleton<ObjectManager>.Instance.ReturnObject(sprite.gameObject, false, false);
					hexSprites.Remove(tile.id);
					sprite = null;

					if (tile.NeedsSimpleTerrainSprite)
					{
						sprite = CreateSimpleTerrainSprite(tile);
					}
				}
			}
			else if (tile.NeedsHexFillSprite)
			{
				// change of sprite type, so instantiate new
				Singleton<ObjectManager>.Instance.ReturnObject(sprite.gameObject, false, false);
				hexSprites.Remove(tile.id);
				sprite = null;

				sprite = CreateFillSpriteForTile(tile);
			}
			else if (!tile.NeedsSimpleTerrainSprite)
			{
				Singleton<ObjectManager>.Instance.ReturnObject(sprite.gameObject, false, false);
				hexSprites.Remove(tile.id);
				sprite = null;
			}

			// Kept or new sprites are linked to the current tile both ways and redrawn.
			if (sprite != null)
			{
				tile.sprite = sprite;
				sprite.data = tile;
				sprite.Refresh();
			}

			UpdateStyleForTile(tile);
		}

		if (meshGrid != null)
		{
			// The mesh is cleared before the new styles are pushed; borders are redrawn only when
			// at least one tile got a style.
			meshGrid.Clear();
			ApplyStyles();

			if (hexMeshGridStyles.Count > 0)
			{
				UpdateBorders();
			}
		}

		// In play mode, slot and event markers are redrawn for the player's faction after every
		// refresh.
		if (!inEditMode)
		{
			ShowSlotsForFaction(PlayerFaction);
		}
		if (!inEditMode)
		{
			ShowEventsForFaction(PlayerFaction);
		}
	}

	#endregion

	#region Drawing

	// hex slot data display hooks

	bool showSlotData = true;
	/// <summary>
	/// The flag gates both ShowSlotsForFaction and ShowEventsForFaction, so while it is off, later
	/// refreshes draw no markers.
	/// </summary>
	public void ShowSlots(bool show)
	{
		showSlotData = show;
		if (show)
		{
			ShowSlotsForFaction(PlayerFaction);
		}
		else
		{
			ClearSlots();
		}
	}

	void ClearSlots()
	{
		foreach (var s in hexSprites.Values)
		{
			s.ClearSlotState();
		}
	}

	// this is a wholesale rebuild, destructive to player's local vote choice and other slot state like "active", etc.  It relies on data being fresh.
	public void ShowSlotsForFaction(GameData.Faction faction)
	{
		if (!showSlotData)
		{
			return;
		}
		
		ClearSlots();

		// Under VotingTiles, faction colours and borders are wiped so only voted tiles are styled;
		// DrawSlot adds those styles and ApplyStyles below pushes them.
		if (meshGrid != null && _viewFilter == ViewFilter.VotingTiles)
		{
			hexMeshGridStyles.Clear();

			meshGrid.Clear();
			meshGrid.ClearHighlightLayers();
		}

        GameData.BattlegroundsFactionData localFactionData = null;
		if (Data == null || Data.factions == null || !Data.factions.TryGetValue(faction, out localFactionData))
		{
			return;
		}

		// show this faction's actions
		for (int i = 0, count = localFactionData.ActionSlots.Count; i < count; i++)
		{
			GameData.BattlegroundsActionSlot slot = localFactionData.ActionSlots[i];

			if (slot.State == GameData.BattlegroundsActionSlot.SlotAction.BATTLE)
			{
				DrawSlot(Data.GetCombatByInstanceId(slot.Instance));
			}
			else if (slot.State == GameData.BattlegroundsActionSlot.SlotAction.VOTING)
			{
				DrawSlot(Data.GetVotingByInstanceId(slot.Instance));
			}
		}

		// show other faction's BATTLES
		foreach (var tempFaction in Data.factions)
		{
			// localFactionData is reused as the loop variable here.
			localFactionData = tempFaction.Value;
			if (localFactionData.NPC)
				continue;
			if (localFactionData.Faction == faction)
				continue;

			for (int i = 0, count = localFactionData.ActionSlots.Count; i < count; i++)
			{
				GameData.BattlegroundsActionSlot slot = localFactionData.ActionSlots[i];

				if (slot.State == GameData.BattlegroundsActionSlot.SlotAction.BATTLE)
				{
					GameData.BattlegroundsCombatData combatData = Data.GetCombatByInstanceId(slot.Instance);
					if (combatData != null)
					{
						if (_viewFilter != ViewFilter.PlayerFaction || combatData.InvolvesFaction(PlayerFaction))
						{
							DrawSlot(combatData);
						}
					}
				}
			}			
		}

		if(_viewFilter ==  ViewFilter.VotingTiles)
		{
			ApplyStyles();
		}

	}

	/// <summary>
	/// Draws each battle of the active event, unless slot display is off.
	/// </summary>
	public void ShowEventsForFaction(GameData.Faction faction)
	{
		if (Data.activeEvent == null || Data.activeEvent.ActiveBattles == null)
			return;

		if (!showSlotData)
		{
			return;
		}

		// show battles from active event
		for (int i = 0, count = Data.activeEvent.ActiveBattles.Count; i < count; i++)
		{
			GameData.BattlegroundsCombatData combat = Data.activeEvent.ActiveBattles[i];
			DrawSlot(combat, Data.activeEvent.EventType);
		}
	}

	public void ApplyStyles()
	{
		if (meshGrid != null)
		{
			// Hands the mesh grid the list's array together with its entry count.
			meshGrid.SetStyles(hexMeshGridStyles.ToArrayFullSize(), hexMeshGridStyles.Count);
		}
	}

	/// <summary>
	/// Makes sure each voted tile is shown by a HexFillSprite, replacing a terrain-only sprite, and
	/// links the voting data to it. Under VotingTiles each voted tile also gets a priority-1 style
	/// in a fixed colour.
	/// </summary>
	void DrawSlot(GameData.BattlegroundsVotingData votingSlot)
	{
		if (hexSprites == null)
		{
			return;
		}

        if (votingSlot == null || votingSlot.VotesPerTile.Count == 0)
		{
			return;
		}

		Color32 side = new Color32(165, 255, 153, 255);

		// For each territory, turn it highlight on
		// Assumes we only have 1 vote per tile, so don't do a CTRPC on votes, just copy them as is to our style drawing set
		foreach (var vote in votingSlot.VotesPerTile)
		{
			string votedTile = vote.Key;
			GameData.BattlegroundsTileInstance tile = Data.map.GetTileById(votedTile);

			HexSpriteBase sprite;
			if (!hexSprites.TryGetValue(votedTile, out sprite))
			{
				sprite = CreateFillSpriteForTile(tile);
			}
			else if (!(sprite is HexFillSprite))
			{
				Singleton<ObjectManager>.Instance.ReturnObject(sprite.gameObject, false, false);
				hexSprites.Remove(tile.id);
				sprite = null;

				sprite = CreateFillSpriteForTile(tile);
			}
			sprite.votingSlotData = votingSlot;

			if(_viewFilter == ViewFilter.VotingTiles)
			{
				hexMeshGridStyles.Add(new HexMeshGrid.HexStyle(tile.hexGridPos, 1, side));
			}
		}
	}

	/// <summary>
	/// Gives the battle's tile, keyed by combatSlot.Tile, a HexFillSprite in the same way and links
	/// the combat data to it; no style is added.
	/// </summary>
	void DrawSlot(GameData.BattlegroundsCombatData combatSlot, GameData.BattlegroundsEventType eventType = GameData.BattlegroundsEventType.NONE)
	{
		if (hexSprites == null)
		{
			return;
		}

		if (combatSlot == null)
		{
			return;
		}

		string tile = combatSlot.Tile;
		HexSpriteBase sprite;
		if (!hexSprites.TryGetValue(tile, out sprite))
		{
			sprite = CreateFillSpriteForTile(combatSlot.TileInstance);
		}
		else if (!(sprite is HexFillSprite))
		{
			Singleton<ObjectManager>.Instance.ReturnObject(sprite.gameObject, false, false);
			hexSprites.Remove(tile);
			sprite = null;

			sprite = CreateFillSpriteForTile(combatSlot.TileInstance);
		}
		sprite.combatSlotData = combatSlot;
	}

	#endregion

	#region Grid functions

	/// <summary>
	/// Hiding the grid also hides the highlight; showing the grid leaves the highlight as it was.
	/// </summary>
	public void ShowGrid(bool show)
	{
		if (meshGrid != null)
		{
			meshGrid.gameObject.SetActive(show);
		}

		// this is a little hacky to cover for scouting map turning grid off and on but..
		if (highlightHexGridSprite != null && !show)
		{
			highlightHexGridSprite.gameObject.SetActive(show);
		}
	}

	public void ShowHighlight(bool show)
	{
		if (highlightHexGridSprite != null)
		{
			highlightHexGridSprite.gameObject.SetActive(show);
		}
	}

	public void ShowFilledHexes(bool show)
	{
		if (filledHexes != null)
		{
			filledHexes.gameObject.SetActive(show);
		}
	}


	public void HighlightTile(AxialHexCoord c)
	{
		Vector3 tileWorldPosition = GetWorldPosFromAxialHexCoord(c);

		// Coordinates with no tile in Data hide the highlight instead of moving it.
		if (!IsAxialHexCoordWithinGrid(c))
		{
			ShowHighlight(false);
			return;
		}

		if (highlightHexGridSprite != null)
		{
			highlightHexGridSprite.gameObject.transform.position = tileWorldPosition;
			ShowHighlight(true);
		}
	}

	/// <summary>
	/// Clearing configured lets CreateHexGridFromQuestMapBounds run fully again. Sprites go back to
	/// the pool in play mode and are destroyed in edit mode. Anything still under filledHexes is
	/// then destroyed, leaving childCount at zero, which FillHexesFromData requires before it
	/// builds again.
	/// </summary>
	public void Reset()
	{
		configured = false;
		ShowGrid(false);
		ShowHighlight(false);
		ShowFilledHexes(false);

		if (hexSprites != null)
		{
			foreach (var sprite in hexSprites.Values)
			{
				if (!inEditMode)
				{
					Singleton<ObjectManager>.Instance.ReturnObject(sprite.gameObject, false, false);
				}
				else
				{
					DestroyImmediate(sprite.gameObject);
				}
			}
			hexSprites.Clear();
		}

		for (int i = filledHexes.transform.childCount - 1; i >= 0; i--)
		{
			Transform child = filledHexes.transform.GetChild(i);
			child.parent = null;
			DestroyImmediate(child.gameObject);
		}
	}
	#endregion

	#region Coordinate Functions

	public GameData.BattlegroundsTileInstance GetTileInGrid(AxialHexCoord c)
	{
		if (Data == null)
		{
			return (null);
		}
		return (Data.map.GetTile(c));
	}

	/// <summary>
	/// A coordinate is inside the grid exactly when Data.map has a tile there, not by any geometric
	/// bound.
	/// </summary>
	public bool IsAxialHexCoordWithinGrid(AxialHexCoord c)
	{
		return (GetTileInGrid(c) != null);
	}

    /// <summary>
    /// Returns up to six tiles in neighbourOffsets order, skipping coordinates with no tile, so
    /// edge tiles give fewer.
    /// </summary>
    public ELNERO_List<GameData.BattlegroundsTileInstance> GetTileNeighbours(AxialHexCoord c)
    {
        ELNERO_List<GameData.BattlegroundsTileInstance> neighbours = new ELNERO_List<GameData.BattlegroundsTileInstance>(neighbourOffsets.Count);
        for (int i = 0; i < neighbourOffsets.Count; ++i)
        {
            GameData.BattlegroundsTileInstance t = GetTileInGrid(new AxialHexCoord(c.Q + (int) neighbourOffsets[i].x, c.R + (int) neighbourOffsets[i].z));
            if (t != null)
            {
                neighbours.Add(t);
            }
        }
        return neighbours;
    }

	/// <summary>
	/// Null gives AxialHexCoord.Invalid; otherwise the position is truncated to whole pixels.
	/// </summary>
	public AxialHexCoord PixelToAxialHexCoord(Vector2? pos)
	{
		if (pos == null)
			return (AxialHexCoord.Invalid);

		return (PixelToAxialHexCoord((int) pos.Value.x, (int) pos.Value.y));
	}

	/// <summary>
	/// Makes the pixel relative to hex (0,0), converts it to fractional axial q and r, and rounds
	/// through cube coordinates. With hexSize 64, offset (96, 55) gives q = 1.0 and r = (0.577·55 −
	/// 32)/64 ≈ −0.004, which rounds to axial (1, 0).
	/// </summary>
	public AxialHexCoord PixelToAxialHexCoord(int x, int y)
	{
		x = x - (int) hexZeroZeroPixelPos.x;
		y = y - (int) hexZeroZeroPixelPos.y;

		float q = (2.0f / 3.0f) * (float) x / (float)hexSize;
		float r = ((1.0f / 3.0f) * Mathf.Sqrt(3.0f) * (float)y - (1.0f / 3.0f) * (float)x) / (float)hexSize;

		return (RoundRealNumberCubeCoordsToNearestAxialHexCoord(q, -q - r, r));
	}

	/// <summary>
	/// The inverse layout: x = 1.5·hexSize·Q and y = sqrt(3)·hexSize·(R + Q/2), each truncated,
	/// then shifted by the truncated origin. With hexSize 64, (1, 0) gives (96, 55) and (0, 2)
	/// gives (0, 221).
	/// </summary>
	public Vector2 AxialHexCoordToPixel(AxialHexCoord c)
	{
		Vector2 ret = new Vector2((int) ((this.hexSize * 3.0f / 2.0f) * c.Q), (int) (this.hexSize * Mathf.Sqrt(3.0f) * (c.R + c.Q / 2.0f)));

		// Add in our center point offset
		ret.x += (int) hexZeroZeroPixelPos.x;
		ret.y += (int) hexZeroZeroPixelPos.y;

		// Compensate for any minor overlap errors the calculation above causes depending on which hex we're looking at
		ret.x = ret.x + (ret.x - hexZeroZeroPixelPos.x) / hexWidth * hexVisualPixelOffsetCompensationPerTile.x;
        ret.y = ret.y + (ret.y - hexZeroZeroPixelPos.y) / hexHeight * hexVisualPixelOffsetCompensationPerTile.y;

        return ret;
	}

	/// <summary>
	/// Rounds each cube axis, then rebuilds the axis that moved most from the other two so that X +
	/// Y + Z stays zero. Ties fall through to the later branches: (0.6, −1.2, 0.6) rounds to (1,
	/// −1, 1), with x and z both off by 0.4, so z is rebuilt as 0, giving axial (1, 0).
	/// </summary>
	public AxialHexCoord RoundRealNumberCubeCoordsToNearestAxialHexCoord(float x, float y, float z)
	{
		int rx = Mathf.RoundToInt(x);
		int ry = Mathf.RoundToInt(y);
		int rz = Mathf.RoundToInt(z);

		float x_diff = Mathf.Abs(rx - x);
		float y_diff = Mathf.Abs(ry - y);
		float z_diff = Mathf.Abs(rz - z);

		if (x_diff > y_diff && x_diff > z_diff)
		{
			rx = -ry - rz;
		}
		else if (y_diff > z_diff)
		{
			ry = -rx - rz;
		}
		else
		{
			rz = -rx - ry;
		}

		CubeHexCoord realHex = new CubeHexCoord(rx, ry, rz);
		return realHex.ConvertToAxialHexCoord();
	}

	/// <summary>
	/// Drops z; both conversions return zero vectors until pixelsPerUnit is positive.
	/// </summary>
	public Vector2 ConvertWorldPosToPixel(Vector3 worldPos)
	{
		if (pixelsPerUnit <= 0)
			return Vector2.zero;

		return new Vector2(worldPos.x * pixelsPerUnit, worldPos.y * pixelsPerUnit);
	}

	/// <summary>
	/// The result is placed on the grid's z plane.
	/// </summary>
	public Vector3 ConvertPixelToWorldPos(Vector2 pixel)
	{
		if (pixelsPerUnit <= 0)
			return Vector3.zero;

		return (new Vector3(pixel.x / pixelsPerUnit, pixel.y / pixelsPerUnit, GridZPos));
	}

	public AxialHexCoord GetAxialHexCoordFromWorldPos(Vector3 worldPos)
	{
		return PixelToAxialHexCoord(ConvertWorldPosToPixel(worldPos));
	}

	/// <summary>
	/// Uses the mesh grid's own hex centre when there is a mesh grid; the pixel formulas are the
	/// fallback.
	/// </summary>
	public Vector3 GetWorldPosFromAxialHexCoord(AxialHexCoord c)
	{
		if(meshGrid != null)
		{
			return meshGrid.transform.TransformPoint(meshGrid.GetHexCentre(c));
		}

		return (ConvertPixelToWorldPos(AxialHexCoordToPixel(c)));
	}

	public GameData.BattlegroundsTileInstance GetTileFromWorldPos(Vector3 worldPos)
	{
		if (Data == null)
		{
			return null;
		}
		AxialHexCoord c = GetAxialHexCoordFromWorldPos(worldPos);
		return (Data.map.GetTile(c));
	}
	#endregion

	#region Sprite fill

	/// <summary>
	/// Takes a "HexFill" object from the pool in play mode, or clones the prototype in edit mode.
	/// It is parented, placed on the tile centre, registered and linked to the tile only when
	/// filledHexes and meshGrid both exist. Callers must first remove any earlier entry for the
	/// tile id, since Add throws on duplicates.
	/// </summary>
	HexFillSprite CreateFillSpriteForTile(GameData.BattlegroundsTileInstance tile)
	{
		HexFillSprite hex;

		if (!inEditMode)
		{
			hex = Singleton<ObjectManager>.Instance.GetObject("HexFill").GetComponent<HexFillSprite>();
		}
		else
		{
			hex = Instantiate(hexSpritePrototype) as HexFillSprite;
		}

		if (hex != null && filledHexes != null && meshGrid != null)
		{
			hex.gameObject.SetActive(true);
			hex.name = tile.id;
			hex.transform.parent = filledHexes.transform;
			hex.transform.position = meshGrid.transform.TransformPoint(meshGrid.GetHexCentre(tile.hexGridPos));
			hex.transform.rotation = Quaternion.identity;
			hexSprites.Add(tile.id, hex);
			tile.sprite = hex;
			hex.data = tile;
		}

		return hex;
	}

	/// <summary>
	/// Same steps with the "HexFillTerrainOnly" pool object, but without checking filledHexes and
	/// meshGrid.
	/// </summary>
	HexSpriteBase CreateSimpleTerrainSprite(GameData.BattlegroundsTileInstance tile)
	{
		HexSpriteBase hex;

		if (!inEditMode)
		{
			hex = Singleton<ObjectManager>.Instance.GetObject("HexFillTerrainOnly").GetComponent<HexSpriteBase>();
		}
		else
		{
			hex = Instantiate(hexSpritePrototype);
		}

		if (hex != null)
		{
			hex.gameObject.SetActive(true);
			hex.name = tile.id;
			hex.transform.parent = filledHexes.transform;
			hex.transform.position = meshGrid.transform.TransformPoint(meshGrid.GetHexCentre(tile.hexGridPos));
			hex.transform.rotation = Quaternion.identity;
			hexSprites.Add(tile.id, hex);
			tile.sprite = hex;
			hex.data = tile;
		}

		return hex;
	}

	/// <summary>
	/// Adds a style only for tiles the filter shows. All shows tiles of the three playable factions
	/// or tiles in an event; PlayerFaction shows tiles owned by the account's faction; EventTiles
	/// shows ORCS-owned event tiles; VotingTiles shows none here.
	/// </summary>
	public void UpdateStyleForTile(GameData.BattlegroundsTileInstance tile)
	{
		if (meshGrid != null)
		{
			if (_viewFilter == ViewFilter.All && (IsPlayableFaction(tile.owner) || tile.IsInvolvedInEvent())
				|| (_viewFilter == ViewFilter.PlayerFaction && IsPlayerFaction(tile.owner))
				|| (_viewFilter == ViewFilter.EventTiles && tile.IsInvolvedInEvent() && tile.owner == GameData.Faction.ORCS))
			{
				Color col = GameData.BattlegroundsHelper.GetColorForFaction(tile);
				// Forces full opacity whatever alpha the faction colour carries.
				col.a = 1.0f;

				// Priority 2 marks HOME_1, priority 3 the listed second and third home tiles, and
				// 1 everything else; a HUMANS-owned HOME_1 tile under All is added with priority
				// 2.
				int priority = 1;
				if (tile.IsSpecial(GameData.BattlegroundsSpecialTile.HOME_1))
				{
					priority = 2;
				}
				else if (tile.IsSpecial(GameData.BattlegroundsSpecialTile.DWARF_HOME_2 |
											 GameData.BattlegroundsSpecialTile.DWARF_HOME_3 |
											 GameData.BattlegroundsSpecialTile.HUMAN_HOME_2 |
											 GameData.BattlegroundsSpecialTile.HUMAN_HOME_3 |
											 GameData.BattlegroundsSpecialTile.TEGU_HOME_2 |
											 GameData.BattlegroundsSpecialTile.TEGU_HOME_3))
				{
					priority = 3;
				}

				hexMeshGridStyles.Add(new HexMeshGrid.HexStyle(tile.hexGridPos, priority, col));
			}
		}
	}

	/// <summary>
	/// The labeler groups tiles of borderFaction and FindEdges returns one border list per group,
	/// each drawn as a white highlight layer. Under VotingTiles the old layers are only cleared.
	/// Under PlayerFaction this reads the account faction directly, without the realm fallback of
	/// the PlayerFaction property, and stays ALL when that faction is NONE.
	/// </summary>
	private void UpdateBorders()
	{
		// No point in showing individual bounds of all conquered territories if we're not our player's faction
		GameData.Faction borderFaction = GameData.Faction.ALL;
		if (_viewFilter == ViewFilter.PlayerFaction)
		{
			GameData.Faction faction = PlayerDataManager.Instance.GetAccount().bgFaction;
			if (faction != GameData.Faction.NONE)
			{
				borderFaction = faction;
			}
		}
		else if (_viewFilter == ViewFilter.EventTiles)
		{
			borderFaction = GameData.Faction.ORCS;
		}

		meshGrid.ClearHighlightLayers();

		if (_viewFilter != ViewFilter.VotingTiles)
		{
			labeler.LabelMap(Data.map, borderFaction);
			Dictionary<int, List<HexMeshGrid.BorderHex>> layers = labeler.FindEdges(_viewFilter == ViewFilter.PlayerFaction || _viewFilter == ViewFilter.EventTiles);

			foreach (var blob in layers)
			{
				meshGrid.CreateHighlightLayer(blob.Value.ToArray(), Color.white);
			}
		}
	}
	#endregion

	#region Helpers
	public static bool IsPlayableFaction(GameData.Faction faction)
	{
		// Only DWARVES, HUMANS and TEGU count as playable.
		return (faction == GameData.Faction.DWARVES ||
				faction == GameData.Faction.HUMANS ||
				faction == GameData.Faction.TEGU);
	}
	// Always false if player doesn't have a real faction
	public static bool IsPlayerFaction(GameData.Faction faction)
	{
		return (faction != GameData.Faction.NONE &&
				faction == PlayerDataManager.Instance.GetAccount().bgFaction);
	}
	#endregion
}
