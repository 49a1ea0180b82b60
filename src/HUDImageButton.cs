/*
 * Swaps a tk2d sprite between normal, hover, pressed and disabled frames in response to NGUI hover
 * and press messages. The button counts as enabled when it has no Collider or an enabled one. If
 * the GameObject carries a TweenScale, a press also scales it to the tuned press amount and a
 * release scales it back to one.
 */
using UnityEngine;

public class HUDImageButton : MonoBehaviour
{
    public tk2dBaseSprite target;
    public int normalSprite;
    public int hoverSprite;
    public int pressedSprite;
    public int disabledSprite;

    public bool isEnabled
    {
        get
        {
            Collider col = GetComponent<Collider>();
            // No collider counts as enabled, while the setter does nothing without one, so a
            // button without a collider cannot be disabled.
            return col == null || col.enabled;
        }
        set
        {
            Collider col = GetComponent<Collider>();

            if (!col) return;

            if (col.enabled != value)
            {
                col.enabled = value;
                UpdateImage();
            }
        }
    }

    public enum ButtonState {
        Normal,
        Disabled,
        Pressed,
        Hover
    }

    protected ButtonState currentState;
    protected GameObject tweenTarget;

    protected bool tweenOnPress;

    public virtual void OnEnable()
    {
        if (target == null)
        {
            target = GetComponentInChildren<tk2dBaseSprite>();
        }
        UpdateImage();
        // tweenTarget is always this GameObject, so the null check below always passes and the
        // reset to unit scale applies to it.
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
    }

    public void SetState(ButtonState newState) {
        // currentState starts as Normal and is written only here. UpdateImage, OnHover and OnPress
        // change the sprite without updating it, so a call matching the stored state is skipped
        // even if a different frame is showing.
        if(newState != currentState) {
            switch(newState) {
                case ButtonState.Normal: {
                    target.SetSprite(normalSprite);
                    break;
                }
                case ButtonState.Disabled: {
                    target.SetSprite(disabledSprite);
                    break;
                }
                case ButtonState.Pressed: {
                    target.SetSprite(pressedSprite);
                    break;
                }
                case ButtonState.Hover: {
                    target.SetSprite(hoverSprite);
                    break;
                }
                default: {
                    throw new System.ArgumentOutOfRangeException();
                }
            }

            target.MakePixelPerfect();
            currentState = newState;
        }
    }

    protected virtual void UpdateImage()
    {
        if (target != null)
        {
            if (isEnabled)
            {
                // hover is fixed to false, so an enabled button always gets normalSprite here.
                bool hover = false;
                target.SetSprite(!hover ? normalSprite : hoverSprite);
            }
            else
            {
                target.SetSprite(disabledSprite);
            }
            target.MakePixelPerfect();
        }
    }

    public void OnHover(bool isOver)
    {
        if (isEnabled && target != null)
        {
            target.SetSprite(!isOver ? normalSprite : hoverSprite);
            target.MakePixelPerfect();
        }
    }

    public virtual void OnPress(bool pressed)
    {
        if (pressed)
        {
            target.SetSprite(pressedSprite);
            target.MakePixelPerfect();
        }
        else
        {
            // A release restores the normal or disabled frame through UpdateImage, not the hover
            // frame.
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
