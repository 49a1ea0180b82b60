/*
 * Variant of the image button that applies customScale to the target sprite when enabled and
 * leaves out the MakePixelPerfect calls the base makes in UpdateImage and OnPress; the inherited
 * OnHover still makes that call.
 */
using UnityEngine;

public class HUDImageButtonScaleOverride : HUDImageButton
{
    public Vector3 customScale = new Vector3(1, 1, 1);

    /// <summary>
    /// Repeats the base OnEnable instead of calling it, so later changes to the base version do not
    /// reach this class; customScale is applied last, after UpdateImage has set the sprite.
    /// </summary>
    public override void OnEnable()
    {
        if (target == null)
        {
            target = GetComponentInChildren<tk2dBaseSprite>();
        }
        UpdateImage();
        tweenTarget = gameObject;

        tweenOnPress = gameObject.GetComponent<TweenScale>() != null;

        TweenScale scale = gameObject.GetComponent<TweenScale>();
        if (scale != null)
        {
            scale.from = Vector3.one;
            scale.to = Vector3.one;
        }

        Transform t = transform;
        if (tweenTarget != null)
        {
            t = tweenTarget.transform;
        }
        t.localScale = Vector3.one;

        target.scale = customScale;
    }

    protected override void UpdateImage()
    {
        if (target != null)
        {
            if (isEnabled)
            {
                // As in the base class, hover is always false, so an enabled button shows
                // normalSprite.
                bool hover = false;
                target.SetSprite(!hover ? normalSprite : hoverSprite);
            }
            else
            {
                target.SetSprite(disabledSprite);
            }
        }
    }

    public override void OnPress(bool pressed)
    {
        if (pressed)
        {
            target.SetSprite(pressedSprite);
        }
        else
        {
            UpdateImage();
        }
        if (enabled && tweenOnPress)
        {
            if (pressed)
            {
                TweenScale.Begin(tweenTarget, Singleton<Tweakables>.Instance.UI.button.pressScaleDuration, Vector3.one * Singleton<Tweakables>.Instance.UI.button.pressScaleAmount);
            }
            else
            {
                TweenScale.Begin(tweenTarget, Singleton<Tweakables>.Instance.UI.button.pressScaleDuration, Vector3.one);
            }
        }
    }
}
