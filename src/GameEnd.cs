/*
 * Hides the battle HUD panels when a battle ends and, unless the battle never left its pre-start
 * state, shows the battle summary screen. The HUD manager is fetched in Start. RequireComponent
 * guarantees that it is on the same object.
 */
using GameData;
using UnityEngine;

[RequireComponent(typeof(BattleViewHUDManager))]
public class GameEnd : ELNERO_MonoBehaviour
{
    private BattleViewHUDManager hud;

    // Use this for initialization
    private void Start()
    {
        hud = gameObject.GetComponent<BattleViewHUDManager>();
    }

    private void OnEnable()
    {
        // Subscribed in OnEnable and unsubscribed in OnDisable, so a component that is disabled and
        // enabled again still receives battle end events.
        Dispatcher.Subscribe<BattleEndedEventArgs>(OnGameEnd);
    }

    private void OnDisable()
    {
        Dispatcher.Unsubscribe<BattleEndedEventArgs>(OnGameEnd);
    }

    [ContextMenu("endgame")]
    public void OnGameEnd(object sender, BattleEndedEventArgs results)
    {
        //turn off all the other huds
        hud.Transition(BattleViewHUDManager.Panels.CombatBars, BattleViewHUDManager.PanelActions.Hide);
        hud.Transition(BattleViewHUDManager.Panels.PlayerInfo, BattleViewHUDManager.PanelActions.Hide);
        hud.Transition(BattleViewHUDManager.Panels.RealmInfo, BattleViewHUDManager.PanelActions.Hide);
        hud.Transition(BattleViewHUDManager.Panels.RetreatButton, BattleViewHUDManager.PanelActions.Hide);
        hud.Transition(BattleViewHUDManager.Panels.RetreatDialogue, BattleViewHUDManager.PanelActions.Hide);
        hud.Transition(BattleViewHUDManager.Panels.CompletionInfoA, BattleViewHUDManager.PanelActions.Hide);
        hud.Transition(BattleViewHUDManager.Panels.CompletionInfoB, BattleViewHUDManager.PanelActions.Hide);
        if (Singleton<GUIBattleState>.Instance.GetState() != GUIBattleState.BattleState.Prestart)
        {
            hud.Transition(BattleViewHUDManager.Panels.BattleSummaryScreen, BattleViewHUDManager.PanelActions.Show);
        }
    }
}
