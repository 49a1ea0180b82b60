/*
 * When clicked, asks the player to confirm a retreat, with dialog text chosen from the battle's
 * star count and state. Confirming ends combat; declining shows the retreat button panel again.
 */
using System.Collections;

public class RetreatFromCombat : ELNERO_MonoBehaviour {
    private BattleViewHUDManager hudManager;

    protected override void Awake() {
        base.Awake();

        hudManager = gameObject.GetComponentInParents<BattleViewHUDManager>();
    }

    public IEnumerator RetreatButtonPress() {
        string body = "battleHud.realminfo.retreat.bodydefeat";

        // More than zero stars gives the win text; zero stars while the battle is still in
        // Prestart gives the not-started text; any other case keeps the defeat text.
        if (Singleton<BattleManager>.Instance.BattleStarCount > 0) {
            body = "battleHud.realminfo.retreat.bodywin";
        } else if (Singleton<BattleManager>.Instance.BattleStarCount == 0 && Singleton<GUIBattleState>.Instance.GetState() == GUIBattleState.BattleState.Prestart) {
            body = "battleHud.realminfo.retreat.notstarted";
        }

        // The dialog coroutine runs on the BaseBuildingManager singleton, and yielding its
        // coroutine waits until the player picks a button.
        Coroutine<PopUpDialogBox.Button> result = Singleton<BaseBuildingManager>.Instance.StartCoroutine<PopUpDialogBox.Button>(Singleton<DialogManager>.Instance.WaitForDialog("battleHud.realminfo.retreat.title", body, "popup.yes", "popup.no", true));
        yield return result.coroutine;

        if (result.Value == PopUpDialogBox.Button.Button1) {
            Singleton<GUIBattleState>.Instance.EndCombat();
            // The yielded bool reports the choice to callers that iterate RetreatButtonPress
            // themselves; OnClick ignores it.
            yield return true;
        } else {
            hudManager.Transition(BattleViewHUDManager.Panels.RetreatButton, BattleViewHUDManager.PanelActions.Show);
            yield return false;
        }
    }

    public void OnClick() {
        StartCoroutine(RetreatButtonPress());
    }
}
