/*
 * Deactivates its own GameObject as soon as GUIBattleState reports that the battle has started.
 */
using UnityEngine;

public class HUDDisableOnBattleStart : ELNERO_MonoBehaviour {

    void Update() {
        if (Singleton<GUIBattleState>.Instance.IsStarted()) {
            NGUITools.SetActive(gameObject, false);
        }   
    }
}
