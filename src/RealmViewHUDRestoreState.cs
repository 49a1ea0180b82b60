/*
 * On click, asks the RealmViewHUDManager found under the GameManager singleton to restore its
 * state, looking the manager up once and reusing it.
 */
using UnityEngine;

public class RealmViewHUDRestoreState : MonoBehaviour {
    private RealmViewHUDManager hudManager;

    private void Start() {
        SetupHudManager();
    }

    private void SetupHudManager() {
        if (null == hudManager) {
            hudManager = Singleton<GameManager>.Instance.gameObject.GetComponentInChildren<RealmViewHUDManager>();
        }
    }

    private void OnClick() {
        SetupHudManager();
        hudManager.RestoreState();
    }
}
