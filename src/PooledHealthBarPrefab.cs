/*
 * This is the pooled bar object itself. The first time it enters the scene from the pool, it
 * builds a paused fade-out tween for each child sprite. SetPercentage tints the bar by
 * DisplayBarType, clips it to the given fraction, makes every sprite opaque again and restarts the
 * fades. Each fade waits TweenStartDelay and then takes alpha to 0 over TweenDuration; the owning
 * components use those two constants to time the bar's return. When the bar goes back to the pool,
 * its tweens are removed from Go.
 */
using System.Collections.Generic;
using UnityEngine;

public class PooledHealthBarPrefab : ELNERO_MonoBehaviour
{
    /// <summary>
    /// Pairs one child sprite with the tween that fades it out.
    /// </summary>
    public class SpriteInfo
    {
        public tk2dBaseSprite sprite;
        public GoTweenConfig config;
        public GoTween tween;
    }
    public const float TweenStartDelay = 1.5f;
    public const float TweenDuration = 1.0f;

    public tk2dClippedSprite BarSprite;
    
    private GoTweenConfig goTweenConfig;
    private GoTween goTween;
    
    [HideInInspector]
    public BarType DisplayBarType = BarType.Building;
    
    public List<SpriteInfo> sprites = new List<SpriteInfo>();
    
    Color healthBarColourPlayer = Color.green;
    Color healthBarColourPlayerHurt = Color.red;
    Color healthBarColourEnemy = new Color32(178, 0, 255, 255);
    Color healthBarBuilding = new Color32(178, 0, 255, 255);
    Color chargeBarColourBuilding = new Color32(0, 140, 255, 255);

    void OnEnterSceneFromPool() {
        // Runs only while the list is empty, so tweens built on the first trip out of the pool are
        // reused on later trips.
        if (sprites.Count == 0)
        {
            foreach (var sprite in GetComponentsInChildren<tk2dBaseSprite>())
            {
                var si = new SpriteInfo();
                si.sprite = sprite;
                var c = si.sprite.color;
                // The fade's target is the sprite's own colour with alpha 0.
                c.a = 0f;
                
                si.config = new GoTweenConfig().colorProp("color", c, false)
                    .setDelay(TweenStartDelay);
                si.tween = new GoTween(si.sprite, TweenDuration, si.config);
                // Keeping the tween after it completes and pausing it lets SetPercentage re-add
                // and restart it each time the bar is shown.
                si.tween.autoRemoveOnComplete = false;
                si.tween.pause();
                
                sprites.Add(si);
            }
        }    
    }
    
    public void SetPercentage(float f) {
        
        f = Mathf.Clamp(f, 0, 1);
        
        switch (DisplayBarType) {
            case BarType.PlayerUnit: // Player unit
            // A player unit's bar is green above half health and red at exactly half or below.
            if (f > 0.5f) {
                BarSprite.color = healthBarColourPlayer;
            } else {
                BarSprite.color = healthBarColourPlayerHurt;
            }
            break;
            case BarType.EnemyUnit: // Enemy unit
            BarSprite.color = healthBarColourEnemy;
            break;
            case BarType.BuildingCharge: // Building charge meter
            BarSprite.color = chargeBarColourBuilding;
            break;
            default: // Default / Building health
            BarSprite.color = healthBarBuilding;
            break;
        }
            
        var r = BarSprite.ClipRect;
        // ClipRect is in normalised units, so a width of f shows that fraction of the bar sprite.
        // For example, 0.75 shows three quarters.
        r.width = f;
        BarSprite.ClipRect = r;
        
        for (int i = 0; i < sprites.Count; ++i) {
            var c = sprites[i].sprite.color;
            // Restores full alpha so a bar that has already faded is visible again before the
            // delayed fade restarts.
            c.a = 1f;
            sprites[i].sprite.color = c;
            
            // Re-adding the tween is needed because OnReturnedToObjectPool removed it from Go.
            Go.addTween(sprites[i].tween);
            sprites[i].tween.restart();
        }
    }
    
    void OnReturnedToObjectPool() {
        for (int i = 0; i < sprites.Count; ++i) {
            // Stops the fades from running while the object sits in the pool.
            Go.removeTween(sprites[i].tween);
        }
    }
    
    [System.Serializable]
    public enum BarType
    {
        PlayerUnit,
        EnemyUnit,
        Building,
        BuildingCharge,
    }
}
