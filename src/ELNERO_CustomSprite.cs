using UnityEngine;

/// <summary>
/// Requires a UISprite component as well and will set it's SpriteName depending
/// on the keys that have been set in its fields.
/// </summary>
[RequireComponent(typeof(UISprite))]
public class ELNERO_CustomSprite  : ELNERO_MonoBehaviour {
    /// <summary>
    /// Used if no platform specific keys have been set.
    /// </summary>
    public string defaultSpriteName;
    /// <summary>
    /// Key used when game center backend is being used.
    /// </summary>
    public string gameCenterSpriteName;
    /// <summary>
    /// Key used when play backend is being used.
    /// </summary>
    public string googlePlaySpriteName;
    /// <summary>
    /// Key used when amazon backend is being used.
    /// </summary>
    public string gameCirclesSpriteName;

    private UISprite sprite;

    /// <summary>
    /// The Google Play name replaces the sprite only when not empty; otherwise the sprite already
    /// on the UISprite is kept.
    /// </summary>
    private void Start() {
        sprite = GetComponent<UISprite>();
        //Should only be using GooglePlay socials. Other stores should get compiled out
        SetSprite(googlePlaySpriteName);
    }

    private void SetSprite(string spriteName) {
        if (!string.IsNullOrEmpty(spriteName)) {
            // defaultSpriteName, gameCenterSpriteName and gameCirclesSpriteName are never read
            // here.
            sprite.spriteName = spriteName;
        }
    }
}
