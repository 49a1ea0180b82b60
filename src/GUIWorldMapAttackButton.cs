/*
 * Keeps an attack button floating over a chosen map object and fills it in for the current world
 * map mode, which is either quest or battlegrounds. Show picks the mode-specific setup, stores the
 * target and places the button. Update then keeps it over the target each frame. Clicks go to the
 * quest map input controller in quest mode, or to the battlegrounds battle dialog in battlegrounds
 * mode. Both HUD panels are found through RealmViewHUDManager the first time they are needed and
 * then cached.
 */
using UnityEngine;
using GameData;

/// <summary>
/// Controls the attack/challenge button that floats on top of a realm.
/// </summary>
public class GUIWorldMapAttackButton : ELNERO_MonoBehaviour
{
    /// <summary>
    /// The object the button follows. It is null until Show is called, and while it is null
    /// MoveToTarget leaves the button where it is.
    /// </summary>
    private GameObject target;

    public GameObject questMode;
    public GameObject battlegroundsMode;

    public ELNERO_UILabel questFactionLabel;

    public GameObject x2Bubble;
    public ELNERO_UILabel bgFactionLabel;
    public ELNERO_UILabel bgBubbleDoubleCostLabel;
    public ELNERO_UILabel bgBubbleDoubleMultiplierLabel;

    /// <summary>
    /// Looks up the panel on first access and caches it. If the panel is not a
    /// BattlegroundsBattleDialog, the cast yields null and the lookup runs again on the next
    /// access.
    /// </summary>
    private BattlegroundsBattleDialog bgBattleDialog
    {
        get
        {
            if (_bgBattleDialog == null)
            {
                RealmViewHUDManager hudMan = Singleton<GameManager>.Instance.gameObject.GetComponentInChildren<RealmViewHUDManager>();
                _bgBattleDialog = hudMan.GetPanel(RealmViewHUDManager.Panels.BattlegroundsBattleDialog) as BattlegroundsBattleDialog;
            }
            return _bgBattleDialog;
        }
    }
    private BattlegroundsBattleDialog _bgBattleDialog;

    private WorldMapHUDManager worldHUD
    {
        get
        {
            if (_worldHUD == null)
            {
                RealmViewHUDManager hudMan = Singleton<GameManager>.Instance.gameObject.GetComponentInChildren<RealmViewHUDManager>();
                _worldHUD = hudMan.GetPanel(RealmViewHUDManager.Panels.WorldMap) as WorldMapHUDManager;
            }
            return _worldHUD;
        }
    }
    private WorldMapHUDManager _worldHUD;

    void Update()
    {
        MoveToTarget();
    }

    private void MoveToTarget()
    {
        if (target != null)
        {
            // Projects the target's world position to screen space with the tile map camera, then
            // maps that screen point back into the GUI camera's world space so the button sits
            // over the target.
            Vector3 targetPos = Singleton<ELNERO_TileMapCamera>.Instance.MainUnityCamera.WorldToScreenPoint(target.transform.position);
            transform.position = Singleton<GUIManager>.Instance.GetComponentInChildren<Camera>().ScreenToWorldPoint(targetPos);
            // Zeroes the local depth so the button stays in the GUI plane, whatever depth the
            // conversion produced.
            transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 0);
        }
    }

    /// <summary>
    /// An unknown mode logs an error and returns before the button is activated or the target is
    /// stored. The MoveToTarget call at the end places the button at once, without waiting for the
    /// next Update.
    /// </summary>
    public void Show(GameObject target)
    {
        switch (worldHUD.Mode)
        {
            case WorldMapHUDManager.WorldMapModes.Quest:
                SetupQuest();
                break;

            case WorldMapHUDManager.WorldMapModes.Battlegrounds:
                SetupBattlegrounds();
                break;

            default:
                Debug.LogErrorFormat("Unknown world map mode {0}", worldHUD.Mode.ToString());
                return;
        }

        gameObject.SetActive(true);
        this.target = target;
        MoveToTarget();
    }

    private void SetupQuest()
    {
        questMode.SetActive(true);
        battlegroundsMode.SetActive(false);

        // The faction label is filled only in the quest_map input state with a node selected.
        // Otherwise it keeps whatever text it had before.
        if (Singleton<InputManager>.Instance.CurrentState == GameData.GameStates.quest_map)
        {
            InputStateQuestMapController stateController = (InputStateQuestMapController)Singleton<InputManager>.Instance.CurrentStateController;
            QuestMapUINode node = stateController.CurrentlySelectedNode;
            
            if (node != null)
            {
                questFactionLabel.text = LanguageManager.GetFactionString(node.node.BattleInfo.EnemyFaction);
            }
        }
    }

    private void SetupBattlegrounds()
    {
        questMode.SetActive(false);
        battlegroundsMode.SetActive(true);

        bgFactionLabel.text = LanguageManager.GetFactionString(bgBattleDialog.CombatInstance.GetTargetFactionForPlayer());
        bgBubbleDoubleCostLabel.text = Singleton<BattlegroundsRules>.Instance.GeneralRules.BattleBoostCrystalCost.ToString();
        // Prefixes the rule's multiplier with "x", so a multiplier of 2 displays as "x2".
        bgBubbleDoubleMultiplierLabel.text = string.Format("x{0}", Singleton<BattlegroundsRules>.Instance.GeneralRules.BattleBoostPointMultiplier.ToString());
    }

    public void AttackClicked()
    {
        switch (worldHUD.Mode)
        {
            case WorldMapHUDManager.WorldMapModes.Quest:
                AttackQuestRealm();
                break;

            case WorldMapHUDManager.WorldMapModes.Battlegrounds:
                // Passes false for a normal fight. AttackClickedDoublePoints passes true for the
                // boosted one.
                bgBattleDialog.FightClicked(false);
                break;

            default:
                Debug.LogErrorFormat("Unknown world map mode {0}", worldHUD.Mode.ToString());
                return;
        }
    }

    private void AttackQuestRealm()
    {
        if (Singleton<InputManager>.Instance.CurrentState == GameData.GameStates.quest_map)
        {
            InputStateQuestMapController stateController = (InputStateQuestMapController)Singleton<InputManager>.Instance.CurrentStateController;
            stateController.AttackQuestRealm();
        }
    }

    /// <summary>
    /// Does nothing outside battlegrounds mode, because only that mode has a double-points fight.
    /// </summary>
    public void AttackClickedDoublePoints()
    {
        if (worldHUD.Mode != WorldMapHUDManager.WorldMapModes.Battlegrounds)
        {
            return;
        }

        bgBattleDialog.FightClicked(true);
    }

    public void Hide()
    {
        // I'm just deactivating this gameobject instead of doing via the HUD item,
        // because the inspector population/subscription requires it to be active on awake
        gameObject.SetActive(false);
    }
}
