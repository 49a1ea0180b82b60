/*
 * Shows a clipped health bar whose child sprites fade out after 1.5 seconds without an update.
 * Setup hides every child and prepares a paused one-second alpha fade for each. SetBarPercentage
 * hides the object at zero or below; otherwise it shows the sprites, restarts the fade countdown
 * through RefreshVisibility and clips HealthBar to the given width. Update plays the tweens whose
 * time has come and turns the component off once the queue is empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class HUDHealthBar : ELNERO_MonoBehaviour {

    public ELNERO_Sprite HealthBar;
    private Dictionary<ELNERO_Sprite, KeyValuePair<GoTweenConfig, GoTween>> tweens = new Dictionary<ELNERO_Sprite, KeyValuePair<GoTweenConfig, GoTween>>();

	private bool setup = false; 
	
    const float delay = 1.5f;
    const float duration = 1f;

    private ELNERO_List<KeyValuePair<float, GoTween>> tweenRestartQueue = new ELNERO_List<KeyValuePair<float, GoTween>>();
    /// <summary>
    /// Kept as a field and cleared at the start of each Update, so no new list is allocated per
    /// frame.
    /// </summary>
    private ELNERO_List<KeyValuePair<float, GoTween>> toRemove = new ELNERO_List<KeyValuePair<float, GoTween>>();

    // Use this for initialization
    void Start() {
		if(!setup) {
			Setup();
		}
    }

    public void Setup() {
    	setup = true;
		var sprites = GetComponentsInChildren<ELNERO_Sprite>();

		for(int i=0; i<sprites.Length; i++) {
			ELNERO_Sprite sprite = sprites[i];
			var originalColor = sprite.color;
            originalColor.a = 1f;
            Color color = originalColor;
            color.a = 0f;
            sprite.color = color;

            // The alpha-0 target colour makes this a fade-out, and DisableRenderer turns the
            // renderer off when it finishes.
            GoTweenConfig config = new GoTweenConfig().colorProp("color", color).setEaseType(GoEaseType.QuadOut).setDelay(delay).onComplete(DisableRenderer);
            GoTween goTween = new GoTween(sprite, duration, config);
            Go.addTween(goTween);
            goTween.autoRemoveOnComplete = false;
            goTween.pause();
            KeyValuePair<GoTweenConfig, GoTween> configToTweenMap = new KeyValuePair<GoTweenConfig, GoTween>(config, goTween);
            tweens[sprite] = configToTweenMap;
            sprite.GetComponent<Renderer>().enabled = false;
		}
	}

    public void SetColor(Color color) {
        if(HealthBar != null) {
            HealthBar.color = color;
        }
    }

    public void SetBarPercentage(float percent) {
        // Zero or below deactivates the GameObject, and nothing in this method activates it again,
        // so a later call with a positive value leaves the bar hidden.
        if (percent <= 0f) {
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
        tk2dClippedSprite clipped = HealthBar.GetComponent<tk2dClippedSprite>();
        if (clipped) {
            Rect rect = clipped.ClipRect;
            rect.width = percent;
            clipped.ClipRect = rect;
        }
        else {
            Debug.LogError("No clipped sprite found");
        }
    }

    public void RefreshVisibility() {
        if (setup) {
            // Children are fetched again rather than cached, and each one is looked up in tweens,
            // so every active child sprite must already have existed when Setup ran.
            var sprites = GetComponentsInChildren<ELNERO_Sprite>();
            for (int i = 0; i < sprites.Length; i++) {
                ELNERO_Sprite sprite = sprites[i];

                var origColor = sprite.color;
                origColor.a = 1f;
                sprite.color = origColor;

                KeyValuePair<GoTweenConfig, GoTween> configToTweenMap = tweens[sprite];
                for(int j=0; j<tweenRestartQueue.Count; j++){
                    var pair = tweenRestartQueue[j];
                    if (pair.Value == configToTweenMap.Value) {
                        tweenRestartQueue.Remove(pair);
                        break;
                    }
                }
                // For example, a refresh at time 4 queues the play for 5.5; a refresh at 5
                // replaces that entry with 6.5, so the fade starts only after 1.5 seconds with no
                // refresh.
                tweenRestartQueue.Add(new KeyValuePair<float, GoTween>(Time.time + delay, configToTweenMap.Value));
                enabled = true;
            }
        }
    }

    void Update() {
        toRemove.Clear();
        
        for (int i = 0; i < tweenRestartQueue.Count; i++) {
            var pair = tweenRestartQueue[i];
            if (pair.Key < Time.time) {
                pair.Value.play();
                toRemove.Add(pair);
            }
        }
        if (toRemove.Count > 0) {
            for (int i = 0; i < toRemove.Count; i++) {
                var pair = toRemove[i];
                tweenRestartQueue.Remove(pair);
            }
        }

        if (tweenRestartQueue.Count == 0) {
            // Disabling stops Update until RefreshVisibility sets enabled again.
            enabled = false;
        }
    }

    /// <summary>
    /// Called from each tween's onComplete; it turns off the faded sprite's renderer until
    /// SetBarPercentage enables it again.
    /// </summary>
    public void DisableRenderer(AbstractGoTween tween) {
        GoTween goTween = tween as GoTween;
        (goTween.target as ELNERO_Sprite).GetComponent<Renderer>().enabled = false;
    }
}
