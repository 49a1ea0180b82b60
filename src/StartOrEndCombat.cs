/*
 * On click, starts combat when start is set and ends it otherwise, and does nothing when no
 * GUIBattleState singleton exists.
 */
using UnityEngine;

public class StartOrEndCombat : ELNERO_MonoBehaviour {
    public bool start = true;

    public void OnClick() {
        if (Singleton<GUIBattleState>.Exists()) {
            if (start) {
                Singleton<GUIBattleState>.Instance.StartCombat();
            } else {
                Singleton<GUIBattleState>.Instance.EndCombat();
            }
        }
    }
}
