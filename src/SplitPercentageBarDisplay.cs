/*
 * Drives a bar whose sprite width and percentage label follow an integer percentage, and can
 * animate that percentage linearly with a GoKit tween.
 */
using UnityEngine;

[RequireComponent(typeof(UIWidget))]
public class SplitPercentageBarDisplay : ELNERO_MonoBehaviour {

    private const float TweenRate = 0.015f;

    public ELNERO_UILabel PercentageLabel;
    public ELNERO_UILabel ScoreLabel;

    private UISprite _sprite;

    public float MinPixels = 100;
    public float MaxPixels = 490;

    private int _percentage = 50;

    private UISprite sprite {
        get {
            if (_sprite == null) {
                _sprite = GetComponent<UISprite>();
            }
            return _sprite;
        }
    }


    public int Percentage {
        get { return _percentage; }
        set { 
            // Clamped to 0..100; the width is MinPixels plus that share of the range, so 50% with
            // the defaults gives 100 + 390 × 0.5 = 295 pixels.
            int p = Mathf.Clamp(value, 0, 100);

            _percentage = p;

            //set the sprite width based on % 
            sprite.width = (int)(MinPixels + ((MaxPixels-MinPixels)*AsFloat));

            SetLabel();
        }
    }

    private float AsFloat {
        get {
            return ((float)_percentage/100f);
        }
    }

    private void SetLabel() {
        PercentageLabel.text = Percentage + "%";
    }

    public void TweenToPercentage(int p, int startPercentage = 50) {
        Percentage = startPercentage;  //default to 50 which is the visually 3/4 point

        if (p == startPercentage) return;

        p = Mathf.Clamp(p, 0, 100);

        // The tween sets Percentage by name, so the setter runs on each step and renaming the
        // property would break the animation.
        GoTweenConfig tConfig = new GoTweenConfig()
            .intProp("Percentage", p, false)
            .setEaseType(GoEaseType.Linear);

        // Duration grows with the distance: going from 50 to 90 takes 40 × 0.015 = 0.6 seconds.
        float time = Mathf.Abs(startPercentage - p)*TweenRate;

        GoTween t = new GoTween(this, time, tConfig, null);
        Go.addTween(t);
    }

    public void SetColour(Color c) {
        sprite.color = c;
    }
}
