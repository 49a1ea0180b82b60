/*
 * Shows build progress by resizing a tiled sprite's width. Setup records the sprite's full width,
 * and SetBarPercentage sets the width to that full width times the given fraction. Setup must run
 * first, otherwise the stored width is zero.
 */
using UnityEngine;


public class HUDTiledBuildBar : HUDBuildBar
{
    /// <summary>
    /// This is the sprite's width at Setup, and it stands for a fraction of 1.
    /// </summary>
    private float fullBarWidth;

    public override void Setup()
    {
        base.Setup();

        tk2dTiledSprite sprite = BuildBar.GetComponent<tk2dTiledSprite>();
        if (sprite)
        {
            fullBarWidth = sprite.dimensions.x;
        }
        else
        {
            Debug.LogError("No tiled sprite found");
        }
    }

    public override void SetBarPercentage(float percent)
    {
        if (percent < 0)
        {
            Debug.LogError("SetBarPercentage < 0, disabling. Given: " + percent.ToString("F3"));
            // A negative fraction hides the whole bar object instead of resizing it.
            gameObject.SetActive(false);
            return;
        }

        if (percent >= 0) {
            // Every child ELNERO_Sprite renderer is switched back on before the visibility
            // refresh.
            var sprites = GetComponentsInChildren<ELNERO_Sprite>();
            foreach (ELNERO_Sprite riSprite in sprites)
            {
                riSprite.GetComponent<Renderer>().enabled = true;
            }
        }
        RefreshVisibility();
        tk2dTiledSprite sprite = BuildBar.GetComponent<tk2dTiledSprite>();
        if (sprite)
        {
            Vector2 dimensions = sprite.dimensions;
            // For example, a full width of 200 and a percent of 0.25 give 50.
            dimensions.x = fullBarWidth * percent;

            sprite.dimensions = dimensions;
        }
        else
        {
            Debug.LogError("No tiled sprite found");
        }
    }
}
