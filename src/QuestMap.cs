/*
 * Switches a scene between a tile-map view and a quest map. The quest map is a 6-by-4 grid of
 * background tiles inside a ring of half-scale border tiles, with quest icons and connecting lines
 * on top, and it has two modes, quest and battlegrounds (a hex grid). OnEnable and OnDisable drive
 * ShowQuestMap, which builds the background, icons and lines, then hands the camera and input
 * over; hiding releases icons and lines and gives control back to the tile map. Update streams
 * background textures by asking each tile whether it meets the camera bounds at a zoom-chosen
 * resolution. Backgrounds are built once and then only toggled, while icons and lines are rebuilt
 * on every show.
 */
using System;
using System.Collections.Generic;
using GameData;
using System.IO;
using UnityEngine;
using Vectrosity;
using Stopwatch = System.Diagnostics.Stopwatch;

#region QuestMap

/// <summary>
/// Singleton that owns the quest map's background tiles, icons and lines, and moves camera and
/// input between the quest map and the tile map.
/// </summary>
public class QuestMap : Singleton<QuestMap> {
	/// <summary>
	/// Number of center background tiles across; with mapHeight it sets the 24 center tiles and the
	/// size of the border ring.
	/// </summary>
	public const int mapWidth = 6;
	public const int mapHeight = 4;

	/// <summary>
	/// Outer extents of every placed tile in positions found by UpdateMapBounds; they only grow
	/// from the starting zero, so they always contain the origin.
	/// </summary>
	private float baseMapUnitPosTop;
	private float baseMapUnitPosRight;
	private float baseMapUnitPosBot;
	private float baseMapUnitPosLeft;

	/// <summary>
	/// Extents of the center tiles alone, copied from the base bounds before the border ring is
	/// added.
	/// </summary>
	private float mapBoundsWithoutBorderTop;
	private float mapBoundsWithoutBorderRight;
	private float mapBoundsWithoutBorderBot;
	private float mapBoundsWithoutBorderLeft;

	public float BaseMapUnitPosTop { get { return baseMapUnitPosTop; } }
	public float BaseMapUnitPosRight { get { return baseMapUnitPosRight; } }
	public float BaseMapUnitPosBot { get { return baseMapUnitPosBot; } }
	public float BaseMapUnitPosLeft { get { return baseMapUnitPosLeft; } }

	public float MapBoundsWithoutBorderTop { get { return mapBoundsWithoutBorderTop; } }
	public float MapBoundsWithoutBorderRight { get { return mapBoundsWithoutBorderRight; } }
	public float MapBoundsWithoutBorderBot { get { return mapBoundsWithoutBorderBot; } }
	public float MapBoundsWithoutBorderLeft { get { return mapBoundsWithoutBorderLeft; } }

	private string lineLayerName = "iTouchTileMapLayer";
	private int lineLayer;
	public QuestMapTile editModeTilePrototype;
	public QuestMapTile tilePrototpye;
	public QuestMapBorderTile borderPrototype;
	public Transform backgroundLayer;
	public Transform iconLayer;
	public Material lineMaterial;
	public GameObject mapEffects;
	public bool showBounds = true;
    public bool keepTexturesLoaded = true;
    public QUESTMAP_MODES questMapMode;
    private RealmViewHUDManager hudManager;
    [HideInInspector]
    public QuestNodeTemplate lastQuest;

	private IQuestMapTile[] backgroundTiles;
    private bool isConfigured;
	private QuestMapState mapState;

	public QuestMapState MapState { get { return mapState; } }

	/// <summary>
	/// Every line made by CreateLine, kept so the lines can be shown, hidden or removed together.
	/// </summary>
	private ELNERO_List<VectorLine> lines = new ELNERO_List<VectorLine>(10);
	/// <summary>
	/// Icons gathered from iconLayer after setup; RemoveIcons returns them to ObjectManager and
	/// nulls this array.
	/// </summary>
	private QuestMapUINode[] icons;

	private float lineWidth;
	/// <summary>
	/// Set in Start; InitQuestMap builds icons only once this is true, so the first OnEnable, which
	/// comes before Start, shows only the background.
	/// </summary>
	private bool hasStarted = false;
	private bool inEditMode = false;

    public bool InEditMode { get { return inEditMode; } }
    /// <summary>
    /// Texture resolution level used on the previous frame; when Update picks a different level,
    /// textures of this one are cleared.
    /// </summary>
    private int lastLevel = 512;
    private Transform lineTransform;
    private LineManager mLineManager;

    /// <summary>
    /// Adds the LineManager component on first use and subscribes KillTheLineManager, so a scene
    /// change destroys it and the next access creates it and subscribes again.
    /// </summary>
    private LineManager lineManager
    {
        get
        {
            if(mLineManager == null)
            {
                this.mLineManager = NGUITools.AddMissingComponent<LineManager>(this.gameObject);
                lineTransform = mLineManager.transform;
                Dispatcher.Subscribe<SceneChangeStartEvent>(KillTheLineManager);
            }
            return mLineManager;
        }
    }

    /// <summary>
    /// Builds a two-point discrete line on the line layer with the width chosen in Start, registers
    /// it with the line manager, and keeps it in lines. Lines made outside quest mode start hidden,
    /// so battlegrounds mode does not show quest paths.
    /// </summary>
    private VectorLine CreateLine(Color color, params Vector3[] points)
    {
        VectorLine line = new VectorLine("QuestMapLine", points, color, null, 1, LineType.Discrete, Joins.Fill);
        // This is a static setting on VectorLine, applied on each line creation.
        VectorLine.vectorLayer3D = lineLayer;
        line.lineWidth = lineWidth;
        line.material = lineMaterial;
        line.textureScale = 1f;
        line.sortingLayerID = 0;
        line.sortingOrder = 1;
        lineManager.AddLine(line, lineTransform, 0f);

        if (questMapMode != QUESTMAP_MODES.quest) line.active = false;
        lines.Add(line);

        return line;
    }

	/// <summary>
	/// Creates the map state on the first call from the quest nodes of the active realm's faction,
	/// and refreshes it on later calls. If ResourceManager or its template database is missing,
	/// mapState stays null and callers must check it.
	/// </summary>
	private void SetupMapState()
	{
		if (mapState == null && ResourceManager.Instance != null && ResourceManager.Instance.TemplateDatabase != null)
		{
			mapState = new QuestMapState(ResourceManager.Instance.TemplateDatabase.LookupQuestNodesForFaction(PlayerDataManager.Instance.GetActiveRealm().faction));
		}
		else if (mapState != null)
		{
			mapState.UpdateState();
		}
	}

	protected override void Awake ()
	{
		base.Awake();

        // Edit mode means the editor is not in play mode; every lifecycle method below branches on
        // it.
        this.inEditMode = Application.isEditor && !Application.isPlaying;
        
		// Remove any backgrounds created at edit time
		if (Application.isPlaying && backgroundLayer != null)
		{
			// Walks children backwards, so destroying one does not shift the indices still to
			// visit.
			for (int childIndex = backgroundLayer.childCount - 1; childIndex >= 0; --childIndex)
			{
                DestroyImmediate(backgroundLayer.GetChild(childIndex).gameObject);
			}
		}
	}

	void Start()
	{
		if (inEditMode)
		{
			return;
		}

		// Set before the deactivation below: SetActive(false) runs OnDisable, so the map starts
		// hidden and this flag is already true when it is next shown.
		hasStarted = true;
		
		gameObject.SetActive(false);
		NGUITools.SetActive(mapEffects, false);

		lineLayer = LayerMask.NameToLayer(lineLayerName);
		// Retina screens get double the line width, 156 against 78.
		lineWidth = QualityManager.Instance.IsRetina ? 156 : 78;
        hudManager = GameManager.Instance.gameObject.GetComponentInChildren<RealmViewHUDManager>();
	}

	public void OnEnable()
	{
		if (inEditMode)
			ShowQuestMapEditor(true);
		else
			ShowQuestMap(true);
	}

	public void OnDisable()
	{
		if (inEditMode)
			ShowQuestMapEditor(false);
		else
			ShowQuestMap(false);
	}

	/// <summary>
	/// Picks the texture level from camera zoom: below 0.55 it uses 256, otherwise 512. For
	/// example, zooming from 1.0 to 0.5 changes the level from 512 to 256 and clears the 512
	/// textures once.
	/// </summary>
	public void Update()
	{
		int level = 512;
		float camZoom = ELNERO_TileMapCamera.Instance.MyCameraZoom;
		if (camZoom < 0.55f)
		{
			level = 256;
		}
		else if (camZoom < 1.0f)
		{
			level = 512;
		}
		else
		{
			level = 512;
		}

		if (!inEditMode)
		{
			Bounds cameraBounds = ELNERO_TileMapCamera.Instance.CameraBounds;
            if (showBounds)
                GarleVel.Utils.DebugUtils.DrawBounds(cameraBounds, Color.blue);
            
			// Each tile compares itself with the camera bounds at the chosen level;
			// backgroundTiles must already be built by ConfigureQuestMapBackground.
			for (int i = 0, imax = backgroundTiles.Length; i < imax; ++i)
			{
				IQuestMapTile tile = backgroundTiles[i];
				tile.TestIntersection(cameraBounds, level);
				if (showBounds)
				{
					tile.DrawBounds();
				}
			}

			if (level != lastLevel)
			{
				QuestMapTile.ClearTextures(lastLevel);
			}

			lastLevel = level;
		}
	}

	/// <summary>
	/// Keyboard debug hooks. R resets all quest progress, S marks the realm for saving, Space logs
	/// a separator. With a node selected in the quest-map input state, keys 0 to 3 record that
	/// quest's result.
	/// </summary>
	private void DebugKeyboardCommandsCheck()
	{
		bool updateNeeded = false;
		GarleVel.Realm.Realm realm = PlayerDataManager.Instance.GetActiveRealm();

		// QUEST RESET
		if (Input.GetKeyUp(KeyCode.R))
		{
			Debug.Log("Reset quest map state");

			realm.CampaignManager.ResetQuestState();
			realm.data.ResetQuestStatus();
			updateNeeded = true;
		}
		// QUEST SAVE
		else if (Input.GetKeyUp(KeyCode.S))
		{
			Debug.Log("Save map state");
			realm.MarkDirty(this);
		}
        // BLANK
        else if (Input.GetKeyUp(KeyCode.Space))
		{
			Debug.Log("------------------------------------------------------");
		}
		// Advance a quest to win, lose, etc
		else
		{
			QuestBattleInfo info = null;
            if (InputManager.IsCurrentController<InputStateQuestMapController>() &&
					((InputStateQuestMapController)Singleton<InputManager>.Instance.CurrentStateController).CurrentlySelectedNode != null)
			{
				info = ((InputStateQuestMapController)Singleton<InputManager>.Instance.CurrentStateController).CurrentlySelectedNode.node.BattleInfo;
			}

			if (info != null)
			{
				int state = -1;

				if (Input.GetKeyUp(KeyCode.Alpha0))
				{
					state = 0;
				}
				else if (Input.GetKeyUp(KeyCode.Alpha1))
				{
					state = 1;
				}
				else if (Input.GetKeyUp(KeyCode.Alpha2))
				{
					state = 2;
				}
				else if (Input.GetKeyUp(KeyCode.Alpha3))
				{
					state = 3;
				}

				if (state > -1)
				{
					// State 0 keeps the full reward and state 3 none; state 1 gives 1 - 1/3, so a
					// 300-gold reward records (int)(300 * 0.667) = 200.
					float chestMod = 1.0f - ((float)state / 3.0f);
					realm.CampaignManager.UpdateQuestState(info.QuestId, state, (int)((float)info.RewardGold * chestMod), (int)((float)info.RewardIronite * chestMod), true);
					updateNeeded = true;
				}
			}
		}

		// Any change of quest state rebuilds icons and lines from the refreshed map state, because
		// they were drawn from the old one.
		if (updateNeeded)
		{
			mapState.UpdateState();
			RemoveIcons();
			RemoveLines();
			SetupQuestMapIcons();
		}
	}

    public void HideBattlegrounds()
    {
        if (AxialHexGrid.Exists())
        {
            AxialHexGrid.Instance.ShowGrid(false);
            AxialHexGrid.Instance.ShowFilledHexes(false);
            AxialHexGrid.Instance.ShowHighlight(false);
        }
    }

    /// <summary>
    /// Switches between quest and battlegrounds mode and reconfigures camera and input. It returns
    /// early when the mode is unchanged, unless force is set, which ShowQuestMap uses to apply the
    /// current mode again on every show.
    /// </summary>
    public void ChangeQuestMapMode(QUESTMAP_MODES mode, bool force = false)
    {
        if (questMapMode == mode && !force) return;

        // Dropped first on every switch and subscribed again only in the battlegrounds branch, so
        // at most one subscription exists and quest mode never receives grid updates.
        Dispatcher.Unsubscribe<BattlegroundsDataUpdateEventArgs>(OnBattlegroundsDataUpdate);

        questMapMode = mode;
        
        switch (questMapMode)
        {
            case QUESTMAP_MODES.quest:
                HideBattlegrounds();
                if (InputManager.Exists()) {
                    InputManager.Instance.ChangeGameState(GameStates.quest_map, true);
                }

                if (iconLayer != null)
                    Singleton<QuestMap>.Instance.iconLayer.gameObject.SetActive(true);
                
                Singleton<QuestMap>.Instance.ShowQuestLines(true);
                ConfigureCamera();
                break;
            case QUESTMAP_MODES.battlegrounds:
                if (Singleton<QuestMap>.Instance.iconLayer != null)
                    Singleton<QuestMap>.Instance.iconLayer.gameObject.SetActive(false);
                
                Singleton<QuestMap>.Instance.ShowQuestLines(false);
                if (hudManager != null) 
                {
                    hudManager.Transition(RealmViewHUDManager.Panels.MapInfoPanel, RealmViewHUDManager.PanelActions.Hide);
                    hudManager.Transition(RealmViewHUDManager.Panels.QuestInfoPanel, RealmViewHUDManager.PanelActions.Hide);
                }

                if (InputManager.Exists())
                {
                    InputManager.Instance.ChangeGameState(GameStates.quest_map, true);
                }

                if (AxialHexGrid.Exists())
                {
                    // Times the hex grid build; the elapsed value is not read afterwards.
                    Stopwatch sw = Stopwatch.StartNew();
                    // The grid takes the tile map's pixel scale and the player's battlegrounds
                    // data before it is built from the quest map bounds, then shows the slots of
                    // the active faction.
                    AxialHexGrid.Instance.PixelsPerUnit = TileMap.Instance.PixelsPerUnit;
                    AxialHexGrid.Instance.Data = PlayerDataManager.Instance.battlegrounds;
                    AxialHexGrid.Instance.CreateHexGridFromQuestMapBounds();
                    AxialHexGrid.Instance.ShowSlotsForFaction(PlayerDataManager.Instance.GetActiveRealm().faction);
                    sw.Stop();

                    BattlegroundsMapInstance map = PlayerDataManager.Instance.battlegrounds.map;
                    AxialHexGrid.Instance.ShowGrid(true);
                    AxialHexGrid.Instance.ShowFilledHexes(true);

                    Dispatcher.Subscribe<BattlegroundsDataUpdateEventArgs>(OnBattlegroundsDataUpdate);

                    // The camera is configured only when the hex grid exists, so without it
                    // battlegrounds mode leaves the camera as it was.
                    this.ConfigureCamera();
                }
                break;
        }
    }

    /// <summary>
    /// Redraws faction slots when battlegrounds data changes; subscribed only while in
    /// battlegrounds mode.
    /// </summary>
    void OnBattlegroundsDataUpdate(object sender, BattlegroundsDataUpdateEventArgs ev)
    {
        AxialHexGrid.Instance.ShowSlotsForFaction(PlayerDataManager.Instance.GetActiveRealm().faction);
    }

    private void ShowQuestLines(bool show)
    {
        for (int i = 0; i < lines.Count; ++i)
        {
            lines[i].active = show;
        }
    }

	/// <summary>
	/// Showing builds the background and icons, enables effects, applies the current mode with
	/// force, and stops base-building keyboard input. Hiding runs in reverse: icons, lines, then
	/// camera, input and background, and keyboard input comes back.
	/// </summary>
	public void ShowQuestMap(bool show)
	{
	    if (show)
	    {
            this.InitQuestMap();
            NGUITools.SetActive(mapEffects, true);
            ChangeQuestMapMode(this.questMapMode, true);
            if (Singleton<BaseBuildingManager>.Exists()) {
                Singleton<BaseBuildingManager>.Instance.ignoreKeyboard = true;
            }
		}
        else 
        {
            RemoveIcons();
            RemoveLines();
            RemoveQuestMap();
            NGUITools.SetActive(mapEffects, false);
            if (Singleton<BaseBuildingManager>.Exists()) {
                Singleton<BaseBuildingManager>.Instance.ignoreKeyboard = false;
            }
		}
	}

	/// <summary>
	/// Editor preview. It rebuilds the background without clouds from zeroed bounds, then fills a
	/// hex grid from battlegrounds.json at a fixed 64 pixels per unit. Hiding destroys the
	/// background children and resets the grid.
	/// </summary>
	public void ShowQuestMapEditor(bool show)
	{
        Debug.Log("Running in editor");
		if (show)
		{
            // Clearing this forces a full rebuild instead of only re-enabling old tiles.
            isConfigured = false;
            this.ResetMapBounds();
            this.ConfigureQuestMapBackground(false);

            Dictionary<string, object> data = BattlegroundsHelper.LoadDataFromFile("battlegrounds.json");
            if(data == null)
            {
                Debug.LogWarning("No data loaded from: battlegrounds.json");
                return;
            }

            BattlegroundsMapInstance map = new BattlegroundsMapInstance(data, null);
            BattlegroundsInstance instance = new BattlegroundsInstance();
            instance.map = map;
            BattlegroundsRules.BattlegroundsMapRules rules = new BattlegroundsRules.BattlegroundsMapRules(data);

            // Tiles are listed row by row, so index i gives column i % width and row i / width;
            // with width 10, i = 23 gives x = 3, y = 2.
            int i = 0;
            int width = instance.map.mapWidth;
            foreach(BattlegroundsTileInstance tile in instance.map)
            {
                int x = i % width;
                int y = i / width;
                tile.location = rules.GetLocation(x, y);
                ++i;
            }

            AxialHexGrid.Instance.PixelsPerUnit = 64f;
            AxialHexGrid.Instance.Data = instance;
            AxialHexGrid.Instance.Reset();
            AxialHexGrid.Instance.meshGrid.SetSize(instance.map.mapWidth, instance.map.mapHeight);
            AxialHexGrid.Instance.meshGrid.Clear();
            AxialHexGrid.Instance.CreateHexGridFromQuestMapBounds();
            AxialHexGrid.Instance.ShowGrid(true);
            AxialHexGrid.Instance.ShowHighlight(true);
            AxialHexGrid.Instance.ShowFilledHexes(true);
		}
		else
		{
			// Destroy the old background
			for (int childIndex = backgroundLayer.childCount - 1; childIndex >= 0; --childIndex)
			{
				var child = backgroundLayer.GetChild(childIndex);
				// Detached before destroying so the layer's child list no longer contains it.
				child.transform.parent = null;
                DestroyImmediate(child.gameObject);
			}

			if (AxialHexGrid.Exists())
			{
				AxialHexGrid.Instance.Reset();
			}
		}
	}

	/// <summary>
	/// Builds or re-enables the background with clouds, builds icons once Start has run, and saves
	/// the tile-map camera position for the return trip.
	/// </summary>
	private void InitQuestMap()
	{
		this.ConfigureQuestMapBackground(true);
        if(hasStarted)
        {
            this.SetupQuestMapIcons();
        }
        
		if (ELNERO_TileMapCamera.Instance != null) 
		{
			ELNERO_TileMapCamera.Instance.SaveLastKnownCamPos();
		}
	}

	/// <summary>
	/// Places one pooled icon per visible quest node at the node's local position under iconLayer.
	/// From each available node it draws lines to the linked next nodes. Nothing is placed in
	/// battlegrounds mode or without a map state.
	/// </summary>
	private void SetupQuestMapIcons()
	{
		SetupMapState();
	    if (mapState == null)
	    {
            return;
	    }

        if (this.questMapMode == QUESTMAP_MODES.battlegrounds) {
            return;
        }

		// Lines are drawn for the camera found under GUIManager, which must be set before the
		// first line is created below.
		VectorLine.SetCamera3D(GUIManager.Instance.GetComponentInChildren<Camera>());

		ELNERO_List<QuestNodeState> visibleNodes = mapState.VisibleNodes;

		for (int i = 0, imax = visibleNodes.Count; i < imax; ++i)
		{
			QuestNodeState state = visibleNodes[i];
			QuestNodeTemplate currentNode = state.node;
			Vector3 pos = currentNode.LocalPosition;
			GameObject obj = null;

			if(currentNode.Type == QuestNodeType.INFO)
			{
				obj = ObjectManager.Instance.GetObject("QuestMapInfoPrototype");
				if (obj != null)
				{
					// Names carry node ID and position to two decimals, such as
					// InfoIcon-7-1.25--3.50.
					obj.name = "InfoIcon-" + currentNode.ID + "-" + pos.x.ToString("F2") + "-" + pos.y.ToString("F2");
					QuestMapInfoUINode icon = obj.GetComponent<QuestMapInfoUINode>();
					icon.NodeState = state;
				}
			}
			else if (currentNode.Type == QuestNodeType.BATTLE)
			{
				obj = ObjectManager.Instance.GetObject("QuestMapBattlePrototype");
				if (obj != null)
				{
					obj.name = "QuestIcon-" + currentNode.ID + "-" + pos.x.ToString("F2") + "-" + pos.y.ToString("F2");
					QuestMapBattleUINode icon = obj.GetComponent<QuestMapBattleUINode>();
					icon.NodeState = state;
				}
			}
			else
			{
				// Nodes of any other type get no icon and no lines.
				Debug.LogError("Undefined QuestMapNode type");
				continue;
			}

			// Only available nodes draw lines, and only to next nodes whose requirement is linked.
			if (state.isAvailable)
			{
				for (int j = 0, jmax = currentNode.NextNodes.Count; j < jmax; ++j)
				{
					QuestNodeTemplate nextNode = currentNode.NextNodes[j].node;
					NodeCompleteQuestRequirement requirement = currentNode.NextNodes[j].requirements;

					if (requirement.IsLinked)
					{
						DrawLine(currentNode, nextNode);
					}
				}
			}
			
			// Set up parent/child relationship in scene
			if (obj != null)
			{
				obj.transform.parent = iconLayer;
                // The pooled object's local transform is reset before positioning, so state from
                // its last use does not carry over.
                obj.transform.LocalPRSReset();
                obj.transform.localPosition = new Vector3(pos.x, pos.y, 0f);
			}
		}

		// Collects every QuestMapUINode under iconLayer, not only the ones placed in this call.
		icons = iconLayer.GetComponentsInChildren<QuestMapUINode>();
	}

	/// <summary>
	/// Puts both ends at depth -0.01 so the line sits just in front of the background plane.
	/// </summary>
	private void DrawLine(QuestNodeTemplate start, QuestNodeTemplate end)
	{
		float lineDepth = -0.010f;
		Vector3 startLocalPos = start.LocalPosition;
		startLocalPos.z = lineDepth;
		Vector3 endLocalPos = end.LocalPosition;
		endLocalPos.z = lineDepth;

		CreateLine(Color.white, startLocalPos, endLocalPos);
	}

	/// <summary>
	/// Builds the background tiles once. Later calls only re-enable the existing tiles, so
	/// showClouds and prototype changes take effect only after isConfigured is cleared.
	/// </summary>
	private void ConfigureQuestMapBackground(bool showClouds)
	{
        int i, imax;
        if (isConfigured)
        {
            for(i = 0, imax = backgroundTiles.Length; i < imax; ++i)
            {
                backgroundTiles[i].monoBehaviour.gameObject.SetActive(true);
            }
            return;
        }

		if (tilePrototpye == null)
		{
			Debug.LogError("No tilePrototype.");
			return;
		}

		if (inEditMode && editModeTilePrototype == null)
		{
			Debug.LogWarning("No edit more tilePrototype");
		}

		if (borderPrototype == null)
		{
			Debug.LogError("No borderProtoype");
			return;
		}

		// Array size: 24 center tiles, plus 2 * 8 = 16 side-column cells, plus 2 * 14 = 28 top and
		// bottom row cells, 68 in total. That matches the 44 cells on the perimeter of the
		// 14-by-10 border loop.
		int backgroundTilesLength = mapHeight * mapWidth;
		backgroundTilesLength += 2 * (mapHeight * 2);
		backgroundTilesLength += 2 * (mapWidth * 2 + 2);
		backgroundTiles = new IQuestMapTile[backgroundTilesLength];
		int backgroundIndex = 0;
		
		// The prototype tile's renderer size is the spacing unit for every tile placed below.
		Bounds bounds = tilePrototpye.tile.GetComponent<Renderer>().bounds;
		float xBounds = bounds.size.x;
		float yBounds = bounds.size.y;
		Quaternion localRotation = tilePrototpye.transform.localRotation;

        int imageIndex = 0;

		// Center tiles
		for (int yPosIndex = 0; yPosIndex < mapHeight; ++yPosIndex)
		{
			for (int xPosIndex = 0; xPosIndex < mapWidth; ++xPosIndex)
			{
				QuestMapTile tileInstance;
				
				if (inEditMode)
				{
					tileInstance = (Instantiate(editModeTilePrototype, Vector3.zero, localRotation)) as QuestMapTile;
				}
				else
				{
					tileInstance = (Instantiate(tilePrototpye, Vector3.zero, localRotation)) as QuestMapTile;
				}
				
				tileInstance.tile.GetComponent<Renderer>().sortingOrder = 0;
				tileInstance.clouds.GetComponent<Renderer>().sortingOrder = 20;

                tileInstance.name = "QuestMap" + xPosIndex.ToString() + "-" + yPosIndex.ToString();
                tileInstance.transform.parent = backgroundLayer;
                // Offsets 3 and 2 are half of mapWidth and mapHeight, plus half a tile, so the
                // grid is centered: columns 0 to 5 sit at -2.5 to 2.5 tile widths and rows 0 to 3
                // at -1.5 to 1.5 tile heights.
                var xPos = xBounds * (xPosIndex - 3 + 0.5f);
                var yPos = yBounds * (yPosIndex - 2 + 0.5f);
                tileInstance.transform.localPosition = new Vector3(xPos, yPos, 0f);
				tileInstance.gameObject.SetActive(true);
                // Bounds are copied from the tile's collider after positioning, so they are in
                // world space for the camera intersection tests.
                tileInstance.bounds = new Bounds(tileInstance.tile.GetComponent<Collider>().bounds.center, tileInstance.tile.GetComponent<Collider>().bounds.size);
                // Each center tile gets its own numbered path template under
                // persistentDataPath/QuestMaps, numbered 0 to 23 row by row. The trailing {0} is a
                // format slot.
                tileInstance.textureResourceBase = Path.Combine(Path.Combine(Application.persistentDataPath, "QuestMaps"), "questmap_" + (imageIndex++) + "_{0}");
				UpdateMapBounds(tileInstance);
				tileInstance.DisableParticles();

				if (showClouds)
				{
					// Clouds on outer edges turn on edge fog: column 0 west, the last column east,
					// row 0 south, the top row north.
					if (xPosIndex == 0)
					{
						tileInstance.useWestFoW = true;
					}
					else if (xPosIndex == mapWidth - 1)
					{
						tileInstance.useEastFoW = true;
					}

					if (yPosIndex == 0)
					{
						tileInstance.useSouthFoW = true;
					}
					else if (yPosIndex == mapHeight - 1)
					{
						tileInstance.useNorthFoW = true;
					}
				}

				backgroundTiles[backgroundIndex++] = tileInstance;
				
				NGUITools.SetActive(tileInstance.clouds, showClouds);
			}
		}

		// Captured before the border ring is added, so these extents cover the center tiles only.
		mapBoundsWithoutBorderTop = baseMapUnitPosTop;
		mapBoundsWithoutBorderRight = baseMapUnitPosRight;
		mapBoundsWithoutBorderBot = baseMapUnitPosBot;
		mapBoundsWithoutBorderLeft = baseMapUnitPosLeft;
		
		// Border
		int loopXMax = mapWidth * 2 + 2;
		int loopYMax = mapHeight * 2 + 2;
		for (int yPosIndex = 0; yPosIndex < loopYMax; ++yPosIndex)
		{
			for (int xPosIndex = 0; xPosIndex < loopXMax; ++xPosIndex)
			{
				if (yPosIndex != 0 && yPosIndex != loopYMax - 1 && xPosIndex != 0 && xPosIndex != loopXMax - 1)
				{
					continue;
				}
				
				int xIndex = xPosIndex - 4;
				int yIndex = yPosIndex - 3;
					
				QuestMapBorderTile backgroundPrototype = Instantiate(borderPrototype, Vector3.zero, localRotation) as QuestMapBorderTile;
				backgroundPrototype.clouds.GetComponent<Renderer>().sortingOrder = 1;
				backgroundPrototype.name = "QuestMapBorder" + xIndex.ToString() + "-" + yIndex.ToString();
				backgroundPrototype.transform.parent = backgroundLayer;
				
				// Same centering as the center tiles on a doubled index, then halved. For example,
				// xPosIndex 0 gives xIndex -4 and x = xBounds * -7.5 * 0.5 = -3.75 tile widths.
				float xPos = xBounds * (xIndex - 3 + 0.5f);
				float yPos = yBounds * (yIndex - 2 + 0.5f);
				xPos *= 0.5f;
				yPos *= 0.5f;
				backgroundPrototype.transform.localPosition = new Vector3(xPos, yPos, 0f);
				backgroundPrototype.gameObject.SetActive(true);
				UpdateMapBounds(backgroundPrototype);
				backgroundTiles[backgroundIndex++] = backgroundPrototype;
			}
		}

		isConfigured = true;
	}

	/// <summary>
	/// Zeroes the base extents before a rebuild.
	/// </summary>
	private void ResetMapBounds()
	{
		baseMapUnitPosBot = baseMapUnitPosTop = baseMapUnitPosLeft = baseMapUnitPosRight = 0f;
	}

	/// <summary>
	/// Grows the base extents so that they include the tile's box around its world position, using
	/// half its bounds size each way.
	/// </summary>
	private void UpdateMapBounds(IQuestMapTile tile)
	{
		if (tile == null)
		{
			return;
		}

		float yOffset = tile.bounds.size.y * 0.5f;
		float xOffset = tile.bounds.size.x * 0.5f;

		Transform t = tile.monoBehaviour.transform;
		
		// Top
		if (t.position.y + yOffset > baseMapUnitPosTop)
		{
			baseMapUnitPosTop = t.position.y + yOffset;
		}
		
		// Bot
		if (t.position.y - yOffset < baseMapUnitPosBot)
		{
			baseMapUnitPosBot = t.position.y - yOffset;
		}

		// Left
		if (t.position.x - xOffset < baseMapUnitPosLeft)
		{
			baseMapUnitPosLeft = t.position.x - xOffset;
		}
		
		// Right
		if (t.position.x + xOffset > baseMapUnitPosRight)
		{
			baseMapUnitPosRight = t.position.x + xOffset;
		}
		
	}

	/// <summary>
	/// In quest mode the camera starts on lastQuest if one is set. Otherwise it starts on the last
	/// attempted battle node, or the starting node, and caches that node in lastQuest for later
	/// shows. Battlegrounds mode uses the camera's default start point.
	/// </summary>
	private void PositionCamera()
	{
        if (this.questMapMode == QUESTMAP_MODES.quest)
        {
            if (this.lastQuest != null)
            {
                ELNERO_TileMapCamera.Instance.SetQuestCamStartPoint(lastQuest.LocalPosition);
                ELNERO_TileMapCamera.Instance.SetQuestCamDefaultZoom();
            }
            else if (this.mapState != null)
            {
                if (mapState.LastAttempted != null && mapState.LastAttempted.node.Type == QuestNodeType.BATTLE)
                {
                    ELNERO_TileMapCamera.Instance.SetQuestCamStartPoint(mapState.LastAttempted.node.LocalPosition);
                    ELNERO_TileMapCamera.Instance.SetQuestCamDefaultZoom();
                    this.lastQuest = mapState.LastAttempted.node;
                }
                else if (mapState.StartingNode != null)
                {
                    ELNERO_TileMapCamera.Instance.SetQuestCamStartPoint(mapState.StartingNode.LocalPosition);
                    ELNERO_TileMapCamera.Instance.SetQuestCamDefaultZoom();
                    this.lastQuest = mapState.StartingNode;
                }
            }
        }
        else if (this.questMapMode == QUESTMAP_MODES.battlegrounds)
        {
            ELNERO_TileMapCamera.Instance.SetQuestCamStartPointToDefault();
        }
	}

    private void SetQuestCamStartPosFromTile(BattlegroundsTileInstance tile)
    {
        AxialHexCoord coord = tile.hexGridPos;
        Vector3 pos = AxialHexGrid.Instance.GetWorldPosFromAxialHexCoord(coord);
        ELNERO_TileMapCamera.Instance.SetQuestCamStartPoint(pos);
    }

	/// <summary>
	/// Positions the camera before switching it to quest-map mode. TileMap is turned off
	/// afterwards, and RemoveQuestMap turns it back on.
	/// </summary>
	private void ConfigureCamera()
	{
        if (ELNERO_TileMapCamera.Instance != null)
        {
            this.PositionCamera();
            ELNERO_TileMapCamera.Instance.InitFromQuestMap(true);
            ELNERO_TileMapCamera.Instance.SetCameraModeTileMap(false);
            ELNERO_TileMapCamera.Instance.IsCamPushed = false;
            ELNERO_TileMapCamera.Instance.IsZoomEasing = false;
        }

        if (InputManager.Instance != null)
        {
            InputManager.Instance.InitFromTileMap();
        }
        
        TileMap.Instance.gameObject.SetActive(false);
    }

	private void RemoveLines()
	{
		if (lines == null) return;

        for (int lineIndex = 0, lineMax = lines.Count; lineIndex < lineMax; ++lineIndex)
        {
            VectorLine line = lines[lineIndex];
            lineManager.RemoveLine(line);
        }
        // A new list is assigned instead of clearing the old one.
        lines = new ELNERO_List<VectorLine>(10);
	}

	private void RemoveIcons()
	{
		if (icons == null) return;

        for(int i = 0, imax = icons.Length; i < imax; ++i)
        {
            ObjectManager.Release(icons[i].gameObject, false, false);
        }
        icons = null;
	}

	/// <summary>
	/// Saves the quest camera position, restores the tile-map camera and input, hides the hex grid,
	/// and re-enables the tile map. Background tiles are only deactivated, so the next show reuses
	/// them.
	/// </summary>
	private void RemoveQuestMap()
	{
        if (ELNERO_TileMapCamera.Exists())
        {
            ELNERO_TileMapCamera.Instance.SaveLastKnownQuestCamPos();
            ELNERO_TileMapCamera.Instance.InitFromTileMap(true);
            ELNERO_TileMapCamera.Instance.SetCameraModeTileMap(true);
            ELNERO_TileMapCamera.Instance.IsCamPushed = false;
            ELNERO_TileMapCamera.Instance.IsZoomEasing = false;
        }
        
		if (InputManager.Exists()) 
		{
			InputManager.Instance.InitFromTileMap();
		}
        
		if (AxialHexGrid.Exists())
		{
            AxialHexGrid.Instance.ShowGrid(false);
		}

        if (TileMap.Exists())
            TileMap.Instance.gameObject.SetActive(true);

		if (backgroundTiles != null)
        {
            for (int i = 0, imax = backgroundTiles.Length; i < imax; ++i)
            {
                backgroundTiles[i].monoBehaviour.gameObject.SetActive(false);
            }
        }

        QuestMapTile.ClearBuffers();
	}

    /// <summary>
    /// Runs on scene change; destroying the component and nulling the field lets the lineManager
    /// getter build a fresh one.
    /// </summary>
    void KillTheLineManager(object sender, SceneChangeStartEvent args)
    {
        if(mLineManager != null)
        {
            Destroy(mLineManager);
            mLineManager = null;
        }
    }

    /// <summary>
    /// Unsubscribes the scene-change handler that the lineManager getter added, and the battlegrounds one of a map left
    /// in battlegrounds mode.
    /// </summary>
    protected override void OnDestroy()
    {
        Dispatcher.Unsubscribe<SceneChangeStartEvent>(KillTheLineManager);
        Dispatcher.Unsubscribe<BattlegroundsDataUpdateEventArgs>(OnBattlegroundsDataUpdate);

        base.OnDestroy();
    }

	// Public enum so we can use it in the Editor
	public enum QUESTMAP_MODES {quest, battlegrounds};
}

#endregion
