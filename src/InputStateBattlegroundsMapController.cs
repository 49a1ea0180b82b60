/*
 * Handles taps on the battlegrounds hex map. Awake finds the HUD manager and Start (which runs
 * after it) pulls the world-map, voting, battle and tile panels from it. A press that lands on a
 * HUDImageButton records the finger. The release from that finger starts a normal or double fight
 * when the battle countdown is still running. Any other release is turned into a hex coordinate,
 * and the tap either skips a running replay, closes an open panel, or highlights the tile, opens
 * the matching panel and moves the camera there.
 */
using GameData;
using UnityEngine;

public class InputStateBattlegroundsMapController : InputStateTileMapController
{
    public bool showClickRay;
    protected GameData.BattlegroundsTileInstance selectedBGHexTile;
    
    private RealmViewHUDManager hudManager;
    private WorldMapHUDManager worldHUD;
    private BattlegroundsVotingDialog votingDialog;
    private BattlegroundsBattleDialog battleDialog;
    private BattlegroundsTileDialog tileDialog;
    private HUDImageButton attackButton;

    /// <summary>
    /// True between a press on an attack button and the release from the same finger; while set,
    /// drags from that finger do not close the open panel.
    /// </summary>
    private bool isClickingAttackButton;
    public string BGAttackButtonName = "AttackButton";
    public string BGDoubleAttackButtonName = "DoubleAttackButton";
    /// <summary>
    /// Holds -1 when no finger is holding an attack button.
    /// </summary>
    private int clickingAttackButtonFingerId = -1;
    private string selectedNodeDebugString;
    
    public float minDelayBetweenClickOrders = 0.4f;
    protected float lastClickOrderTime = -1;

    public string SelectedNodeDebugString
    {
        get { return selectedNodeDebugString; }
    }

    protected override void Awake()
    {	
        base.Awake();
		hudManager = GameManager.Instance.gameObject.GetComponentInChildren<RealmViewHUDManager>();
    }
	
    public override void Start()
    {
        base.Start();
		
		if (hudManager != null)
		{
			worldHUD = hudManager.GetPanel(RealmViewHUDManager.Panels.WorldMap) as WorldMapHUDManager;
            votingDialog = hudManager.GetPanel(RealmViewHUDManager.Panels.BattlegroundsVoting) as BattlegroundsVotingDialog;
            battleDialog = hudManager.GetPanel(RealmViewHUDManager.Panels.BattlegroundsBattleDialog) as BattlegroundsBattleDialog;
            tileDialog = hudManager.GetPanel(RealmViewHUDManager.Panels.BattlegroundsTileDialog) as BattlegroundsTileDialog;
		}
    }
	
	/// <summary>
	/// Rejects a null tile, the tile already selected, non-playable terrain, a tap that followed a
	/// map pan, and any touch with two or more fingers, so tapping the current tile again does
	/// nothing.
	/// </summary>
	protected virtual bool ShouldTileBeSelected(BattlegroundsTileInstance newTile) 
	{
        return newTile != null && selectedBGHexTile != newTile
                && newTile.IsTerrain(BattlegroundsTerrain.PLAYABLE) 
                && !mapJustMoved && touchCount < 2;
	}

    protected override void ClickUpTileItem(ClickClass click)
    {
        // Only the finger that pressed the button can release it; a release from another finger
        // falls through to tile selection.
        if (isClickingAttackButton && click.fingerId == clickingAttackButtonFingerId)
        {
            isClickingAttackButton = false;
            clickingAttackButtonFingerId = -1;
            // Unpresses the button stored on the press, unless a fight request is still being
            // processed.
            if (attackButton != null)
            {
                if (battleDialog == null || !battleDialog.IsFightButtonProcessing)
                {
                    attackButton.OnPress(false);
                }
            }

            // Raycasts again at the release point, so the fight starts only if the finger is still
            // over a button when it lifts; sliding off the button cancels it.
            attackButton = HitButtonFromRaycast(click);
            if (attackButton != null)
            {
                if (battleDialog == null || !battleDialog.IsFightButtonProcessing)
                {
                    attackButton.OnPress(false);
                    if (battleDialog.CombatInstance != null && battleDialog.CombatInstance.GetSecondsLeftToBattle() > 0)
                    {
                        // The hit button's GameObject name decides the attack type: a name equal
                        // to BGDoubleAttackButtonName calls FightClicked(true), and any other
                        // button calls FightClicked(false).
                        if (attackButton.gameObject.name.Equals(BGDoubleAttackButtonName))
                        {
                            battleDialog.FightClicked(true);
                        }
                        else
                        {
                            battleDialog.FightClicked(false);
                        }
                    }
                    // Returning here keeps a release over a button from also selecting the tile
                    // beneath it, even when the countdown has run out.
                    return;
                }
            }
        }   

        // Converts the release's screen point to world space with z set to 0, then maps that point
        // onto the axial hex grid.
        Vector3 clickWorldPos = Singleton<ELNERO_TileMapCamera>.Instance.MainUnityCamera.ScreenToWorldPoint(new Vector3(click.position.x, click.position.y, 0));
        AxialHexCoord axialHexCoord = Singleton<AxialHexGrid>.Instance.GetAxialHexCoordFromWorldPos(clickWorldPos);
        
        BattlegroundsTileInstance tileInstance = Singleton<AxialHexGrid>.Instance.Data.map.GetTile(axialHexCoord);
        
        if (ShouldTileBeSelected(tileInstance) == false)
        {
            return;
        }
        
        // The checks run in order: a tap during a history replay only skips the replay, and a tap
        // with a panel open only closes it and hides the battle button, so opening a tile then
        // takes another tap.
        if (worldHUD.IsShowingHistoryReplay)
        {
            worldHUD.SkipReplay();
        }
        else
        if (worldHUD.IsAPanelShowing)
        {
            worldHUD.CloseCurrentPanel();

            Singleton<AxialHexGrid>.Instance.ShowBattleButton = false;
        }
        else
        {
            Singleton<AxialHexGrid>.Instance.HighlightTile(axialHexCoord);

            if (tileInstance != null)
            {
                Faction faction = PlayerDataManager.Instance.GetAccount().bgFaction;

                BattlegroundsCombatData combatData = Singleton<AxialHexGrid>.Instance.Data.GetCombatByTile(tileInstance);
                // Every branch below sets this to true, so the camera offset is applied whenever a
                // tile panel is opened.
                bool offsetCamera = false;
                if (combatData != null)
                {
                    battleDialog.SetData(combatData, tileInstance);                        
                    offsetCamera = true;
                    // Will be cleared if this combat isn't something we can attack
                    worldHUD.ShowBattlegroundsCombatPanel();
                    
                    // Shows the battle button only while the combat countdown is above zero and
                    // the player's battlegrounds faction takes part in the combat.
                    if (battleDialog.CombatInstance.GetSecondsLeftToBattle() > 0 && combatData.InvolvesFaction(faction))
                    {
                        Singleton<AxialHexGrid>.Instance.ShowBattleButton = true;
                    }
                    else
                    {
                        Singleton<AxialHexGrid>.Instance.ShowBattleButton = false;
                    }

                    // We want to reset the locked button processing state. This will be unlocked at the end of a battle resolution as well.
                    if (battleDialog != null)
                    {
                        // Clears the fight lock each time a combat tile is opened, so a stuck
                        // processing flag cannot keep the attack button disabled.
                        battleDialog.IsFightButtonProcessing = false;
                    }
                }
                else
                {
                    Singleton<AxialHexGrid>.Instance.ShowBattleButton = false;

                    // Without a combat, voting data for the player's faction opens the voting
                    // panel; a tile with neither opens the plain tile panel.
                    BattlegroundsVotingData votingData = Singleton<AxialHexGrid>.Instance.Data.GetVotingByTile(tileInstance, faction);
                    if (votingData != null)
                    {
                        votingDialog.SetData(tileInstance, votingData);
                        offsetCamera = true;
                        worldHUD.ShowVotingPanel();
                    }
                    else
                    {
                        tileDialog.SetData(tileInstance);   
                        offsetCamera = true;
                        worldHUD.ShowTilePanel();
                    }
                }

                Vector3 tilePos = Singleton<AxialHexGrid>.Instance.GetWorldPosFromAxialHexCoord(axialHexCoord);
                if (offsetCamera) 
                {
                    // Raises the camera target by the tweakable centering offset; for example, a
                    // tile at y 5 with an offset of 2 gives a target y of 7.
                    tilePos.y += Singleton<Tweakables>.Instance.Battlegrounds.centeringOffset;
                }

                // Zooms to 0.98 over the quest map's centreIconTime.
                Singleton<ELNERO_TileMapCamera>.Instance.MoveCameraToPositionAndZoom(tilePos, 
                                                                                  0.98f, 
                                                                                  Singleton<Tweakables>.Instance.QuestMap.centreIconTime);
            }
        }
    }

    protected override void ClickDownTileItem(ClickClass click)
    {
        // Stores any button under the press; the drag handler reads this field to decide whether a
        // drag may close the panel.
        attackButton = HitButtonFromRaycast(click);
        if (attackButton != null)
        {
            // Presses are ignored while a fight request is processing, so a second attack cannot
            // start before the first one resolves.
            if (battleDialog == null || !battleDialog.IsFightButtonProcessing)
            {
                isClickingAttackButton = true;
                clickingAttackButtonFingerId = click.fingerId;
                attackButton.OnPress(true);
            }
        }
    }
    
    protected override void ClickStationaryTileItem(ClickClass click)
    {

    }
    
    protected override void ClickDragTileItem(ClickClass click)
    {
        // We want to close it at the end of all this presses so we don't have to deselect and then reselect again.
        if (worldHUD.IsAPanelShowing && attackButton == null)
        {
            if (!isClickingAttackButton || click.fingerId != clickingAttackButtonFingerId)
            {
                worldHUD.CloseCurrentPanel();
                Singleton<AxialHexGrid>.Instance.ShowBattleButton = false;
            }
        }
    }

    /// <summary>
    /// Returns the first raycast hit on the tile-item layers that carries a HUDImageButton, or null
    /// if none does. Hits are checked in the order Physics.RaycastAll returns them, which is not
    /// sorted by distance. The method also overwrites the base class's ray and hits fields.
    /// </summary>
    protected HUDImageButton HitButtonFromRaycast(ClickClass click)
    {
        ray = Singleton<ELNERO_TileMapCamera>.Instance.MainUnityCamera.ScreenPointToRay(click.position);
        GameObject hitGameObject = null;

        hits = Physics.RaycastAll(ray, Singleton<ELNERO_TileMapCamera>.Instance.MainUnityCamera.farClipPlane, tileItemLayerBitMask);
       
        HUDImageButton button = null;
        if (hits.Length > 0)
        {
            for (int i = 0; i < hits.Length; i++)
            {
                hitGameObject = hits[i].collider.gameObject;
                button = hitGameObject.GetComponent<HUDImageButton>();
                if (button != null)
                {
                    return button;
                }
            }           
        }
        return null;
    }

    /// <summary>
    /// Builds a text dump for SelectedNodeDebugString: the tile first, then its combat if there is
    /// one, and otherwise one line for each faction's voting entry on that tile.
    /// </summary>
    private void ShowDebugString(BattlegroundsTileInstance tileData)
    {
        BattlegroundsCombatData combatData = Singleton<AxialHexGrid>.Instance.Data.GetCombatByTile(tileData);
        ELNERO_List<BattlegroundsVotingData> tileVotingData = Singleton<AxialHexGrid>.Instance.Data.GetVotingByTileForAnyFaction(tileData);
        selectedNodeDebugString = tileData.ToString();
        if (combatData != null)
        {
            selectedNodeDebugString += "\n" + combatData.ToString();
        }
        else if (tileVotingData != null && tileVotingData.Count > 0)
        {
            for (int i = 0; i < tileVotingData.Count; i++)
            {
                selectedNodeDebugString += "\n" + tileVotingData[i].ToStringForTile(tileData);
            }
        }
    }
}
