/*
 * Whenever the GameManager reports a change into the configured State, this waits `delay` seconds
 * and then replays every UITweener on this object from its start. It subscribes in Awake, and on
 * destroy it unsubscribes only if the manager still exists.
 */
using UnityEngine;

public class PlayNGUITweenOnStateChange : ELNERO_MonoBehaviour
{
    public GameData.GameStates State;
    public float delay = 0.5f;

    protected override void Awake() {
        Singleton<GameManager>.Instance.OnChangedState += OnStateChanged;
    }
    void OnDestroy() {
        if (Singleton<GameManager>.Exists()) {
            Singleton<GameManager>.Instance.OnChangedState -= OnStateChanged;
        }
    }
    public void OnStateChanged(GameData.GameStates state) {
        if (state == State) {
            Invoke("play", delay);
        }
    }
    void play() {
        var tweens = GetComponents<UITweener>();
        foreach (var t in tweens) {
            t.PlayForward();
            // Playing, resetting and then playing again makes a tween that has already finished
            // run from its beginning again.
            t.ResetToBeginning();
            t.PlayForward();
        }
    }
}
