/*
 * Tutorial score card that shows one rank's title, its medal, and the points needed for one, two
 * and three stars; Highlight switches between the normal background and the user background.
 */
using UnityEngine;
using GameData;

/// <summary>
/// Used to show the player whats up with scores, via histrionic graphics
/// </summary>
public class BattlegroundsGUITutorialScoreCard : ELNERO_MonoBehaviour
{
    public UISprite rankIcon;
    public ELNERO_UILabel rankTitleLabel;
    public ELNERO_UILabel pointsLabel1;
    public ELNERO_UILabel pointsLabel2;
    public ELNERO_UILabel pointsLabel3;
    public UISprite backgroundSprite;
    public UISprite userBackgroundSprite;
    public int rankIconHeight = 66;

    public bool Highlight
    {
        set
        {
            backgroundSprite.gameObject.SetActive(!value);
            userBackgroundSprite.gameObject.SetActive(value);
        }
    }

    public void SetRank(BattlegroundsRules.RankDefinition rank)
    {
        pointsLabel1.text = TextForPoints(rank.PointsForStars(1));
        pointsLabel2.text = TextForPoints(rank.PointsForStars(2));
        pointsLabel3.text = TextForPoints(rank.PointsForStars(3));
        rankTitleLabel.text = rank.Title;

        rankIcon.spriteName = MedalIconMappings.GetSprite(rank.rank);
        // MakePixelPerfect gives the sprite its native size, so aspectRatio comes from the art.
        // The height is then fixed and the width follows: an aspect of 1.5 at height 66 gives
        // width 99.
        rankIcon.MakePixelPerfect();
        float aspect = rankIcon.aspectRatio;
        rankIcon.height = rankIconHeight;
        rankIcon.width = Mathf.RoundToInt(rankIconHeight * aspect);
    }

    private string TextForPoints(int points)
    {
        string singular = Localization.Get("battlegrounds.point.text");
        string plural = Localization.Get("battlegrounds.points.text");
        string format = "{0} {1}";

        // Only exactly 1 uses the singular text; 0 and every other count use the plural.
        return string.Format(format, points, points == 1 ? singular : plural);
    }
}
