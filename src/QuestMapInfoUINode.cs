/*
 * Shows an info node's title and region text in two labels that fade in when extra info is shown
 * and fade out when it is hidden. Start records each label's colour and hides the label. It then
 * builds fade-in configs toward that colour and fade-out configs toward the same colour with zero
 * alpha. Each show or hide replaces the previous tween of its kind through StartTween.
 */
using UnityEngine;
using GameData;
using System;

public class QuestMapInfoUINode : QuestMapUINode {

    public ELNERO_UILabel mainText;
    private Color mainTextColor;
    private Color mainTextClearColor;
    private GoTweenConfig mainTextTweenConfigFadeIn;
    private GoTween mainTextFadeInTween;
    private GoTweenConfig mainTextTweenConfigFadeOut;
    private GoTween mainTextFadeOutTween;

    public ELNERO_UILabel subText;
    private Color subTextColor;
    private Color subTextClearColor;
    private GoTweenConfig subTextTweenConfigFadeIn;
    private GoTween subTextFadeInTween;
    private GoTweenConfig subTextTweenConfigFadeOut;
    private GoTween subTextFadeOutTween;

    //Get the info from the node, can be assumed to be of appropriate type
    public QuestLocationInfo LocationInfo
    {
        get
        {
            // Only info nodes have location info; any other type logs an error and yields null.
            if (node.Type == QuestNodeType.INFO)
                return node.LocInfo;
            else
                Debug.LogError("Node isn't a infoNode");
            return null;
        }
    }

	/// <summary>
	/// The configs used by the show and hide methods are created here, so they exist only after
	/// Start has run.
	/// </summary>
	private void Start () {
        //get the original text colors from the labels
        mainTextColor = mainText.color;
        subTextColor = subText.color;

        //create variations with 0 alpha
        mainTextClearColor = new Color(mainTextColor.r, mainTextColor.g, mainTextColor.b, 0);
        subTextClearColor = new Color(subTextColor.r, subTextColor.g, subTextColor.b, 0);

        //set initial clear color
        mainText.color = Color.clear;
        subText.color = Color.clear;

        //go tween fade colors
        mainTextTweenConfigFadeIn = new GoTweenConfig().colorProp("color", mainTextColor).setEaseType(GoEaseType.Linear);
        subTextTweenConfigFadeIn = new GoTweenConfig().colorProp("color", subTextColor).setEaseType(GoEaseType.Linear);
        mainTextTweenConfigFadeOut = new GoTweenConfig().colorProp("color", mainTextClearColor).setEaseType(GoEaseType.Linear);
        subTextTweenConfigFadeOut = new GoTweenConfig().colorProp("color", subTextClearColor).setEaseType(GoEaseType.Linear);
    }

    private GoTween StartTween(GoTween tween, object target, float time, GoTweenConfig config)
    {
        // A still-valid tween in this slot is rewound to its start and destroyed before the new
        // one is added, so at most one tween per slot runs.
        if (tween != null && tween.isValid())
        {
            tween.goTo(0);
            Go.removeTween(tween);
            tween.destroy();
        }

        tween = new GoTween(target, time, config);
        Go.addTween(tween);
        return tween;
    }

    public override void ShowExtraInfo()
    {
        // Texts are set before fading in so the label appears with the current node's title and
        // region.
        mainText.text = node.LocalizedTitle;
        subText.text = LocationInfo.RegionText;

        float tweenTime = Singleton<Tweakables>.Instance.QuestMap.infoNodeLabelFadeTime;
        mainTextFadeInTween = StartTween(mainTextFadeInTween, mainText, tweenTime, mainTextTweenConfigFadeIn);
        subTextFadeInTween = StartTween(subTextFadeInTween, subText, tweenTime, subTextTweenConfigFadeIn);
    }

    public override void HideExtraInfo()
    {
        float tweenTime = Singleton<Tweakables>.Instance.QuestMap.infoNodeLabelFadeTime;
        mainTextFadeOutTween = StartTween(mainTextFadeOutTween, mainText, tweenTime, mainTextTweenConfigFadeOut);
        subTextFadeOutTween = StartTween(subTextFadeOutTween, subText, tweenTime, subTextTweenConfigFadeOut);
    }
} //QuestMapInfoUINode
