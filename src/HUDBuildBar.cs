/*
 * Drives a build-progress bar whose child sprites fade out after a spell without updates. Setup
 * makes every child transparent, hides its renderer and parks a paused fade tween for each one.
 * SetBarPercentage shows the sprites, clips BuildBar to the given width and calls
 * RefreshVisibility, which makes them opaque and schedules each tween to play delay seconds later.
 * Update plays the tweens that are due and switches the component off once none are queued, and
 * DisableRenderer hides each sprite when its fade completes.
 */
using System.Collections.Generic;
using UnityEngine;

public class HUDBuildBar : ELNERO_MonoBehaviour {

    public ELNERO_Sprite BuildBar;
    public ELNERO_UILabel TimeLabel;
    private Dictionary<ELNERO_Sprite, KeyValuePair<GoTweenConfig, GoTween>> tweens = new Dictionary<ELNERO_Sprite, KeyValuePair<GoTweenConfig, GoTween>>();

    private bool setup = false;
    private ELNERO_Sprite[] sprites;

    const float delay = 8f;
    const float duration = 2f;

    /// <summary>
    /// Pairs of play time and tween; each tween appears at most once because RefreshVisibility
    /// removes an existing entry before adding a new one.
    /// </summary>
    private List<KeyValuePair<float, GoTween>> tweenRestartQueue = new List<KeyValuePair<float, GoTween>>();

    // Use this for initialization
    void Start() {
        // Setup is public, so a caller may run it before Start; the flag stops a second run from
        // creating duplicate tweens.
        if (!setup) {
            Setup();
        }
    }

    public virtual void Setup() {
        setup = true;
        int sortingLayer = Singleton<TileMap>.Instance.MaxHoverDrawOrder;
        sprites = GetComponentsInChildren<ELNERO_Sprite>();

        for (int i = 0; i < sprites.Length; i++) {
            ELNERO_Sprite sprite = sprites[i];
            sprite.SortingOrder = sortingLayer;

            Color originalColor = sprite.color;
            originalColor.a = 1f;
            Color color = originalColor;
            color.a = 0f;
            sprite.color = color;

            GoTweenConfig config = new GoTweenConfig().colorProp("color", color).setEaseType(GoEaseType.QuadOut).setDelay(delay).onComplete(DisableRenderer);
            GoTween goTween = new GoTween(sprite, duration, config);
            Go.addTween(goTween);

            // The tween's target colour has alpha 0, so playing it fades the sprite out; it is
            // kept after completion and paused so it can be replayed on every refresh.
            goTween.autoRemoveOnComplete = false;
            goTween.pause();

            KeyValuePair<GoTweenConfig, GoTween> configToTweenMap = new KeyValuePair<GoTweenConfig, GoTween>(config, goTween);
            tweens[sprite] = configToTweenMap;

            sprite.GetComponent<Renderer>().enabled = false;
        }

        // Placed one above the other child sprites so the fill draws on top of them.
        BuildBar.SortingOrder = sortingLayer + 1;
    }

    public virtual void SetBarPercentage(float percent) {
        // Any negative value hides the whole bar, while zero still shows it with an empty clip
        // width.
        if (percent < 0f) {
            gameObject.SetActive(false);
            return;
        }
        if (percent >= 0f) {
            ELNERO_Sprite[] sprites = GetComponentsInChildren<ELNERO_Sprite>();
            for (int i = 0; i < sprites.Length; i++) {
                ELNERO_Sprite sprite = sprites[i];
                sprite.GetComponent<Renderer>().enabled = true;
            }
        }

        RefreshVisibility();

        // references and null check removed here as they cause a GetComponent execution
        // doing it here seems much safer
        tk2dClippedSprite clipped = BuildBar.GetComponent<tk2dClippedSprite>();
        if (clipped) {
            Rect rect = clipped.ClipRect;
            // The value goes straight into the clip width, so callers pass it on the clip rect's
            // own scale.
            rect.width = percent;
            clipped.ClipRect = rect;
        }
        else {
            Debug.LogError("No clipped sprite found");
        }
    }

    public void RefreshVisibility() {
        if (!setup) {
            return;
        }
        for (int i = 0; i < sprites.Length; i++) {
            ELNERO_Sprite sprite = sprites[i];

            Color color = sprite.color;
            color.a = 1f;
            sprite.color = color;

            KeyValuePair<GoTweenConfig, GoTween> configToTweenMap = tweens[sprite];
            for (int j = 0; j < tweenRestartQueue.Count; j++) {
                KeyValuePair<float, GoTween> pair = tweenRestartQueue[j];
                if (pair.Value == configToTweenMap.Value) {
                    tweenRestartQueue.Remove(pair);
                    break;
                }
            }
            // For example, a refresh at time 10 queues the play for 18; another refresh at 15
            // replaces that entry with 23, so the fade starts only after 8 seconds with no
            // refresh.
            tweenRestartQueue.Add(new KeyValuePair<float, GoTween>(Time.time + delay, configToTweenMap.Value));
            enabled = true;
        }
    }

    void Update() {
        List<KeyValuePair<float, GoTween>> toRemove = new List<KeyValuePair<float, GoTween>>();
        for (int i = 0; i < tweenRestartQueue.Count; i++) {
            KeyValuePair<float, GoTween> pair = tweenRestartQueue[i];
            if (pair.Key < Time.time) {
                pair.Value.play();
                toRemove.Add(pair);
            }
        }
        if (toRemove.Count > 0) {
            for (int i = 0; i < toRemove.Count; i++) {
                tweenRestartQueue.Remove(toRemove[i]);
            }
        }

        // With an empty queue the component disables itself, so Update stops running until
        // RefreshVisibility sets enabled again.
        if (tweenRestartQueue.Count == 0) {
            enabled = false;
        }
    }

    public void DisableRenderer(AbstractGoTween tween) {
        GoTween goTween = tween as GoTween;
        (goTween.target as ELNERO_Sprite).GetComponent<Renderer>().enabled = false;
    }

}
