using UnityEngine;

using GameData;

/// <summary>
/// Base class for UI objects that show up on the quest map
/// </summary>
public class QuestMapUINode : ELNERO_MonoBehaviour
{
    /// <summary>
    /// The sprite (including sprite, not URL/asset!) to display for the node on the quest map
    /// </summary>
    public GameObject pinSprite;

    //Current nodestate
    //this should be assigned before anything else is done to the script
    private QuestNodeState mNodeState;

    // public get-sets
    public QuestNodeState NodeState
    {
        get { return mNodeState; }
        // Assigning the state rebuilds the visuals at once, so the state must be assigned before
        // other calls that read node.
        set
        {
            mNodeState = value;
            SetupFromNode();
        }
    }

    // convenience method for getting the underlying node
    public QuestNodeTemplate node
    {
        get { return mNodeState.node; }
    }

    // these methods are invoked by our parent QuestMapHUDManager so the
    // parent HUD can do handle controlling when/what extra info is shown
    public virtual void ShowExtraInfo()
    {
        // nothing by default
    }

    public virtual void HideExtraInfo()
    {
        // nothing by default
    }

    //Another version for VERY quick prototyping
    public virtual void SetupFromNode()
    {
        // Every setup starts from Reset so overrides begin from a cleared view.
        Reset();
    }

    public virtual void Reset()
    {
    }

    public virtual void OnPress(bool isPressed)
    {
        // Press scaling runs only while the component is enabled, shrinking or growing to the
        // tweak amount and back to unit scale on release.
        if (enabled)
        {
            if (isPressed)
            {
                TweenScale.Begin(pinSprite.gameObject,
                    Singleton<Tweakables>.Instance.UI.button.pressScaleDuration,
                    Vector3.one * Singleton<Tweakables>.Instance.UI.button.pressScaleAmount);
            }
            else
            {
                TweenScale.Begin(pinSprite.gameObject,
                Singleton<Tweakables>.Instance.UI.button.pressScaleDuration,
                Vector3.one);
            }
        }
    }
}
