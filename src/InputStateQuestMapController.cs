/*
 * Handles taps on quest map nodes. A press raycasts for a node, keeps any HUDImageButton it hit,
 * and presses either the node or a battle node's attack button. A release over the same node calls
 * NodeClicked, which fills the info or battle panel and moves the camera. A release of a battle
 * node's attack button calls AttackQuestRealm, which starts the quest or reports that no units are
 * available. The Click and ClickAttackReplacer events, filtered by ClickNode, let listeners
 * observe or replace these actions, and DisableTapInputExceptAttackButton limits input to the
 * attack button.
 */
using System;
using UnityEngine;

using System.Collections;
using System.Collections.Generic;
using GameData;

using GarleVel.Utils;
using GarleVel.Realm;

/// <summary>
/// InputController for quest map
/// </summary>
public class InputStateQuestMapController : InputStateTileMapController
{
	
    public bool showClickRay;

    private RealmViewHUDManager hudManager;
    private QuestSelectionHUDPrefabItem questSelectionHud;
    private QuestInfoHUDPrefabItem infoHud;
    private QuestBattleHUDPrefabItem battleHud;
    private WorldMapHUDManager worldMapHud;
    
    private bool isTransitioning;
    /// <summary>
    /// The panel recorded by TransitionFinished as shown, or None after a hide; HideInfoPanel and
    /// ShowPanelAfterMultiplayerHasClosed act on it.
    /// </summary>
    private RealmViewHUDManager.Panels panelShowing;
    private float originalSpringStrength;
    
    private QuestMapUINode selectedNode;
    private HUDImageButton hudButton;

    public float minDelayBetweenClickOrders = 0.4f;
    protected float lastClickOrderTime = -1;
    
    /// <summary>
    /// When set, the Click and ClickAttackReplacer events fire only for this node; when null, they
    /// fire for any node.
    /// </summary>
    public GameData.QuestNodeTemplate ClickNode;
    
    public event EventHandler<EventArgs> Click;
    public event EventHandler<EventArgs> ClickAttackReplacer;
    
    public QuestMapUINode CurrentlySelectedNode
    {
        get 
        {
            return selectedNode;
        }
    }

    private bool disableTapInputExceptAttackButton = false;
    /// <summary>
    /// When true, presses, releases and drags that are not on a battle node's attack button are
    /// dropped, and map panning is blocked as well.
    /// </summary>
    public bool DisableTapInputExceptAttackButton
    {
        get { return disableTapInputExceptAttackButton; }
        set { disableTapInputExceptAttackButton = value; }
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
			questSelectionHud = hudManager.GetPanel(RealmViewHUDManager.Panels.PvP) as QuestSelectionHUDPrefabItem;
			infoHud = hudManager.GetPanel(RealmViewHUDManager.Panels.MapInfoPanel) as QuestInfoHUDPrefabItem;
			battleHud = hudManager.GetPanel(RealmViewHUDManager.Panels.QuestInfoPanel) as QuestBattleHUDPrefabItem;
			worldMapHud = hudManager.GetPanel(RealmViewHUDManager.Panels.WorldMap) as WorldMapHUDManager;
		}
    }

    private bool CanClickOrderBeProcessed()
    {
        return true;
    }

    /// <summary>
    /// Walks every hit and stops early only when a battle node's attack-button object was hit, so
    /// that hit wins. Otherwise the node of the last hit that has one is returned. hitGameObject is
    /// left as the last object examined, which may belong to a later hit with no node at all.
    /// </summary>
    protected QuestMapUINode SelectFromRaycast(ClickClass click, out GameObject hitGameObject)
    {
        ray = Singleton<ELNERO_TileMapCamera>.Instance.MainUnityCamera.ScreenPointToRay(click.position);
        hitGameObject = null;

        hits = Physics.RaycastAll(ray, Singleton<ELNERO_TileMapCamera>.Instance.MainUnityCamera.farClipPlane, tileItemLayerBitMask);
       
        QuestMapUINode mapNode = null;
        if (hits.Length > 0)
        {
            for (int i = 0; i < hits.Length; i++)
            {
                hitGameObject = hits[i].collider.gameObject;
                QuestMapUINode node = hitGameObject.GetComponentInParents<QuestMapUINode>();
                if (node != null)
                {
                    QuestMapBattleUINode battleNode = node as QuestMapBattleUINode;
                    if (battleNode != null)
                    {
                        if (battleNode.isAttackButton(hitGameObject))
                        {
                            mapNode = battleNode;
                            break;
                        }
                    }
                    mapNode = node;
                }
            }           
        }
        return mapNode;
    }

    /// <summary>
    /// Only MapInfoPanel and QuestInfoPanel open anything; any other value, or a missing world map
    /// HUD, does nothing.
    /// </summary>
    private void ShowPanel(RealmViewHUDManager.Panels nextPanel)
    {
		if (worldMapHud != null)
		{
			if (nextPanel == RealmViewHUDManager.Panels.MapInfoPanel)
			{
				worldMapHud.ShowInfoPanel();
	        }
	        else if (nextPanel == RealmViewHUDManager.Panels.QuestInfoPanel)
	        {
				worldMapHud.ShowQuestPanel();
	        }
		}
    }

    /// <summary>
    /// Transition callback: clears isTransitioning and records which panel is now shown, or None
    /// after a hide.
    /// </summary>
    private void TransitionFinished(object sender, RealmViewHUDManager.TransitionFinishedEventArgs e)
    {
        isTransitioning = false;
        if (e.action == RealmViewHUDManager.PanelActions.Show)
        {
            panelShowing = e.panel; 
        }
        else
        {
            panelShowing = RealmViewHUDManager.Panels.None;
        }
    }

    private void ShowPanelAfterPanelHasClosed(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Unsubscribes itself after it runs, so it shows the recorded panel once per subscription and
    /// then restores the slider's spring strength.
    /// </summary>
    private void ShowPanelAfterMultiplayerHasClosed(object sender, EventArgs e)
    {
        isTransitioning = true;
        hudManager.Transition(panelShowing, RealmViewHUDManager.PanelActions.Show, TransitionFinished);
        questSelectionHud.HUDSlider.FinishedClosing -= ShowPanelAfterMultiplayerHasClosed;
        questSelectionHud.HUDSlider.springStrength = originalSpringStrength;
    }

    private void HideInfoPanel()
    {
        // Hides only a recorded panel that the HUD manager still reports as visible, and marks a
        // transition until the callback arrives.
        if (panelShowing != RealmViewHUDManager.Panels.None && 
            hudManager.GetPanelState(panelShowing) == RealmViewHUDManager.PanelState.Visible)
        {               
            isTransitioning = true;
            hudManager.Transition(panelShowing, RealmViewHUDManager.PanelActions.Hide, TransitionFinished);
        }
    }

    /// <summary>
    /// Tutorial and transition checks run before any panel text changes. An info node fills the
    /// info panel from its node and location data, and a battle node fills the battle panel. Both
    /// then centre the camera at zoom 1, show the node's extra info, open the panel and raise Click
    /// if ClickNode allows it.
    /// </summary>
    private void NodeClicked()
    {
        QuestMapInfoUINode infoNode = selectedNode as QuestMapInfoUINode;
        if (infoNode != null)
        {
            if (infoNode.node != null)
            {
                // During the tutorial, only the allowed quest node may be selected.
                if (Singleton<FUXManager>.Exists() &&
                    Singleton<FUXManager>.Instance.FUX_CanOnlySelectQuestBattleNode != null &&
                    Singleton<FUXManager>.Instance.FUX_CanOnlySelectQuestBattleNode != infoNode.node &&
                    infoNode.node.Type == QuestNodeType.BATTLE)
                {
                    return;
                }
            }
        }
        
        // Taps made while a panel is animating are ignored, so a panel change is never requested
        // during a transition.
        if (isTransitioning)
        {
            return;
        }
        
        RealmViewHUDManager.Panels nextPanel;
        
        if (infoNode != null)
        {
            // No info panel opens while the tutorial's main dialog is active.
            if (Singleton<FUXManager>.Exists() && Singleton<FUXMainDialogManager>.Exists() &&
                Singleton<FUXMainDialogManager>.Instance.fuxMainDialog != null &&
                Singleton<FUXMainDialogManager>.Instance.fuxMainDialog.gameObject.activeInHierarchy)
            {
                return;
            }

            infoHud.title.text = infoNode.node != null ? infoNode.node.LocalizedTitle : string.Empty;
            infoHud.description.text = infoNode.node != null ? infoNode.node.LocalizedDescription : string.Empty;

            infoHud.statsBox.description.text = infoNode.LocationInfo.RuledByText;
            // The info panel's stats box must have at least three entries, since indices 0 to 2
            // are written.
            infoHud.statsBox.infoStats[0].dataLabel.text = infoNode.LocationInfo.LocationTypeText;
            infoHud.statsBox.infoStats[1].dataLabel.text = infoNode.LocationInfo.RegionText;
            infoHud.statsBox.infoStats[2].dataLabel.text = infoNode.LocationInfo.PopulaceText;

            infoHud.mapNode = selectedNode;
            infoHud.ShowDescription();
                
            nextPanel = RealmViewHUDManager.Panels.MapInfoPanel;
        }
        else
        {
            QuestMapBattleUINode battleNode = selectedNode as QuestMapBattleUINode;
            if (battleNode == null)
            {
                Debug.LogError("Unknown node type for " + selectedNode.name);
                return;
            }

            if (!battleNode.NodeState.isAvailable)
            {
                MessageDisplay.Instance.AddMessage(Localization.Get("questIconButton.locked"));
                return;
            }

            battleHud.mapNode = selectedNode;
            battleHud.title.text = battleNode.node.LocalizedTitle;
            battleHud.description.text = battleNode.node.GetLocalizedIntroDialog();
            battleHud.goldLoot.text = GarleVel.Utils.Text.FormatInteger(battleNode.BattleInfo.RewardGold, " ");
            battleHud.ironiteLoot.text = GarleVel.Utils.Text.FormatInteger(battleNode.BattleInfo.RewardIronite, " ");
            battleHud.battleLevel.text = battleNode.BattleInfo.Difficulty.ToString();
            battleHud.offeringPortrait.spriteName = battleNode.node.GetIntroCharacterSprite();
            
            // All three stars are cleared first, then the first StarsEarned are enabled; for
            // example, 2 earned stars enables indices 0 and 1. The stars array must have at least
            // StarsEarned entries.
            battleHud.stars[0].enabled = false;
            battleHud.stars[1].enabled = false;
            battleHud.stars[2].enabled = false;
            
            if (battleNode.NodeState.HasPlayerAttempted)
            {
                for (int i = 0; i < battleNode.NodeState.StarsEarned; i++)
                {
                    battleHud.stars[i].enabled = true;
                }
            }
            
            // Edit the loot to the current remaining amounts
            battleHud.ironiteLoot.text = GarleVel.Utils.Text.FormatInteger(battleNode.NodeState.IroniteRemaining, " ");
            battleHud.goldLoot.text = GarleVel.Utils.Text.FormatInteger(battleNode.NodeState.GoldRemaining, " ");
            
            nextPanel = RealmViewHUDManager.Panels.QuestInfoPanel;
        }
        Singleton<ELNERO_TileMapCamera>.Instance.MoveCameraToPositionAndZoom(selectedNode.transform.position, 1f, 
                                                                          Singleton<Tweakables>.Instance.QuestMap.centreIconTime);
        selectedNode.ShowExtraInfo();
        ShowPanel(nextPanel);
        if (Click != null)
        {
            if (ClickNode == null || ClickNode == selectedNode.node)
            {
                Click(this, EventArgs.Empty);
            }
        }
    }
    
    protected override void ClickDownTileItem(ClickClass click)
    {
        GameObject hitGameObject;
        QuestMapUINode node = SelectFromRaycast(click, out hitGameObject);
        // hudButton changes only when the raycast hits something, so a press on empty space keeps
        // the button from an earlier press.
        if (hitGameObject != null)
        {
            hudButton = hitGameObject.GetComponent<HUDImageButton>();
        }
        QuestMapBattleUINode battleNode = node as QuestMapBattleUINode;
        if (disableTapInputExceptAttackButton)
        {
            if (battleNode == null || !battleNode.isAttackButton(hitGameObject))
            {
                return;
            }
        }
        // Hides the extra info of the previous node before a different node, or nothing, becomes
        // selected.
        if (selectedNode != null && node != selectedNode)
        {
            selectedNode.HideExtraInfo();
        }

        // A press on empty space hides the quest map panels and clears the selection.
        if (node == null)
        {
            worldMapHud.HideQuestMapPanels();

            selectedNode = null;
            return;
        }
        
        // On a battle node, a press on its attack button presses that button instead of the node.
        if (battleNode != null && battleNode.isAttackButton(hitGameObject))
        {
            hudButton.OnPress(true);
        }
        
        else
        {
            node.OnPress(true);
        }
        
        selectedNode = node;
    }
    
    protected override void ClickStationaryTileItem(ClickClass click)
    {

    }
    
    protected override void ClickUpTileItem(ClickClass click)
    {
        QuestMapBattleUINode battleNode = selectedNode as QuestMapBattleUINode;
        if (disableTapInputExceptAttackButton)
        {
            // In attack-only mode, the release is handled only when the stored button is the
            // attack button of the selected battle node.
            if (hudButton == null || battleNode == null || (battleNode != null && !battleNode.isAttackButton(hudButton.gameObject)))
            {
                return;
            }
        }
        GameObject hitGameObject;
        QuestMapUINode node = SelectFromRaycast(click, out hitGameObject);
        // The node's panel opens only when the release lands on the same node that was pressed.
        if (node != null && node == selectedNode)
        {
            NodeClicked();
        }
        
        if (selectedNode != null)
        {
            selectedNode.OnPress(false);
            
            if (hudButton != null)
            {
                hudButton.OnPress(false);
                
                // The attack starts from the button stored on the press, not from what lies under
                // the release point.
                if (battleNode != null && battleNode.isAttackButton(hudButton.gameObject))
                {
                    AttackQuestRealm();
                }
            }
        }
    }
		
    public void AttackQuestRealm()
    {
        Realm activeRealm = PlayerDataManager.Instance.GetActiveRealm();
        IList<UnitInstance> unitList = activeRealm.UnitManager.GetAllAvailablePlayerUnits();

        // The quest starts only when the active realm has available player units; otherwise a
        // dialog coroutine runs on the HUD manager.
        if (unitList.Count > 0)
        {
            // A ClickAttackReplacer listener takes over the attack completely, so the scene change
            // below does not happen.
            if (ClickAttackReplacer != null)
            {
                if (ClickNode == null || ClickNode == selectedNode.node)
                {
                    ClickAttackReplacer(this, EventArgs.Empty);
                    return;
                }
            }
            if (Click != null)
            {
                if (ClickNode == null || ClickNode == selectedNode.node)
                {
                    Click(this, EventArgs.Empty);
                }
            }
            // Turns the tile map on and the quest map off, and records the selected node as the
            // last quest before starting the quest transition with its battle info.
            Singleton<TileMap>.Instance.gameObject.SetActive(true);
            Singleton<QuestMap>.Instance.gameObject.SetActive(false);
            Singleton<QuestMap>.Instance.lastQuest = selectedNode.node;
            SceneManager.Instance.TransitionToQuest(selectedNode.node.BattleInfo);
        }
        else
        {
            hudManager.StartCoroutine(Singleton<DialogManager>.Instance.WaitForDialog("questSelectionHUD.NoUnits.Title", "questSelectionHUD.NoUnits.Message", "popup.ok", true));
        }
    }
    
    protected override void ClickDragTileItem(ClickClass click)
    {
    }
	
    /// <summary>
    /// In attack-only mode the base drag is skipped, so the map does not pan; with no node
    /// selected, a drag also hides the info panel.
    /// </summary>
    public override void ClickDrag(ClickClass click)
    {
        if (disableTapInputExceptAttackButton)
        {
            return;
        }
        if (selectedNode == null) 
        {
            HideInfoPanel();
        }
        base.ClickDrag(click);
    }

}
