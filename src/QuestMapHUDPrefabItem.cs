/*
 * Plays a panel position tween forward to show and in reverse to hide. The callbacks passed to
 * BounceIn or BounceOut run once when the tween finishes. Hide also closes the map node's extra
 * info and, on completion, deactivates the object when deactivateOnHide is set.
 */
using UnityEngine;

public class QuestMapHUDPrefabItem : HUDPrefabItem
{
    private OnScalingFinished[] whenFinishedCallbacks;

    public TweenPosition panelTween;
    [HideInInspector]
    public QuestMapUINode mapNode;

    public override void Hide()
    {
        if (mapNode != null)
        {
            mapNode.HideExtraInfo();
        }

        BounceOut(new OnScalingFinished(OnHideFinished));
        if (Chat != null)
        {
            if (hideChatWhenVisible)
            {
                // Chat is made visible unless a FUXManager exists and is not yet complete.
                Chat.SetVisible(!Singleton<FUXManager>.Exists() || Singleton<FUXManager>.Instance.IsComplete);
            }
        }
    }

    public override void BounceIn(params OnScalingFinished[] whenFinished)
    {
        panelTween.enabled = true;

        whenFinishedCallbacks = whenFinished;
        // Added as one-shot, so onFinished runs once per play. Only the latest array of callbacks
        // is kept.
        EventDelegate.Add(panelTween.onFinished, onFinished, true);

        panelTween.PlayForward();
    }

    void onFinished()
    {
        for (int i = 0, count = whenFinishedCallbacks.Length; i < count; i++)
        {
            whenFinishedCallbacks[i]();
        }

        whenFinishedCallbacks = null;
    }

    public override void BounceOut(params OnScalingFinished[] whenFinished)
    {
        panelTween.enabled = true;

        whenFinishedCallbacks = whenFinished;
        EventDelegate.Add(panelTween.onFinished, onFinished, true);
        panelTween.PlayReverse();
    }

    public override void OnHideFinished()
    {
        if (deactivateOnHide)
        {
            NGUITools.SetActiveSelf(gameObject, false);
        }

        base.OnHideFinished();
    }
}
