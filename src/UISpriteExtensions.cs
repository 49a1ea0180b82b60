/*
 * Toggles a sprite between its colour atlas and a greyscale version. The grey state is recognised
 * by the atlas type; greying fetches a GreyScaleAtlas built from the current atlas, and restoring
 * switches back to that atlas's colorAtlas.
 */
using UnityEngine;

public static class UISpriteExtensions
{
    public static bool IsGreyedOut(this UISprite sprite)
    {
        return sprite.atlas is GreyScaleAtlas;
    }

    public static void SetGreyedOut(this UISprite sprite, bool isGreyedOut)
    {
        // Returns early when the sprite is already in the requested state, so repeated calls fetch
        // no new grey atlas.
        if (isGreyedOut == IsGreyedOut(sprite))
        {
            return;
        }

        GreyScaleAtlas greyAtlas = sprite.atlas as GreyScaleAtlas;

        if (isGreyedOut)
        {
            if (greyAtlas == null)
            {
                greyAtlas = GreyScaleAtlas.Factory.GetAtlas(sprite.atlas);
                sprite.atlas = greyAtlas;
            }
        }
        else
        {
            // Replace with color version
            if (greyAtlas != null)
            {
                sprite.atlas = greyAtlas.colorAtlas;
            }
        }
    }

}
