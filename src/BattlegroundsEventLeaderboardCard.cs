/*
 * Leaderboard card for the event board that shows a rank title, a progress bar toward the next
 * rank, a medal, and an optional guild name and icon. Create builds it from a prefab fetched by
 * name. Its labels sit in a UITable, and every reposition of that table calls TextRepositioned,
 * which centres the table vertically. After changing the guild text, call RefreshLabelPositions so
 * the guild row is shown or hidden and a reposition is requested.
 */
using UnityEngine;
using GameData;

public class BattlegroundsEventLeaderboardCard : GUILeaderboardCardBase
{
    const string CARD_NAME = "Battlegrounds_GUIEventLeaderboardCard";

    public UIProgressBar rankProgressBar;
    public ELNERO_UILabel rankNameLabel;
    public ELNERO_UILabel guildNameLabel;
    public UISprite guildIcon;
    public GameObject guildParent;
    public UISprite playerMedalIcon;
    public UITable labelTable;

    private Vector3 medalScale;

    /// <summary>
    /// Handed to the context menu by ShowContextMenu; this card never fills it in itself.
    /// </summary>
    public GameData.BattlegroundsEventLeaderboardEntry leaderboardEntry;

    public string GuildName
    {
        get { return guildNameLabel.text; }
        set { guildNameLabel.text = value; }
    }

    public string GuildIcon
    {
        get { return guildIcon.spriteName; }
        // A null or empty name hides the icon and keeps the old sprite name; only a non-empty name
        // is assigned and shown.
        set
        {
            if (string.IsNullOrEmpty(value))
                guildIcon.gameObject.SetActive(false);
            else
            {
                guildIcon.spriteName = value;
                guildIcon.gameObject.SetActive(true);
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();
        // Captured before any MakePixelPerfect call, so SetRankingTitle can put the prefab's scale
        // back after resizing the medal.
        medalScale = playerMedalIcon.transform.localScale;
        labelTable.onReposition = TextRepositioned;
    }

    public static BattlegroundsEventLeaderboardCard Create()
    {
        GameObject resultObject = Singleton<ObjectManager>.Instance.GetObject(CARD_NAME);
        if (resultObject == null)
            Debug.LogError("Error creating " + CARD_NAME + ": Prefab not found in ObjectManager");

        BattlegroundsEventLeaderboardCard card = resultObject.GetComponent<BattlegroundsEventLeaderboardCard>();
        if (card == null)
            Debug.LogError("BattlegroundsEventLeaderboardCard script not found on prefab");

        card.Reset();
        return card;
    }

    public void SetRankingTitle(int points)
    {
        BattlegroundsRules.RankDefinition thisRank = Singleton<BattlegroundsRules>.Instance.GetRank(points);

        //No rank to set
        if (thisRank == null)
        {
            rankNameLabel.text = string.Empty;
            rankProgressBar.value = 0f;
        }
        else
        {
            BattlegroundsRules.RankDefinition nextRank = Singleton<BattlegroundsRules>.Instance.GetNextRank(thisRank);
            rankNameLabel.text = thisRank.Title;

            //Max rank, progress bar should be full
            if (nextRank != null)
            {
                // Fraction of the way from this rank's threshold to the next one: 150 points with
                // this rank at 100 and the next at 200 gives (150-100)/(200-100) = 0.5.
                rankProgressBar.value = ((float)(points - thisRank.points) / (float)(nextRank.points - thisRank.points));
            }
            else
            {
                rankProgressBar.value = 1f;
            }

            playerMedalIcon.spriteName = MedalIconMappings.GetSprite(thisRank.rank);
            playerMedalIcon.MakePixelPerfect();
            playerMedalIcon.transform.localScale = medalScale;
        }
    }

    public void ShowContextMenu()
    {
        Singleton<ContextMenuDisplay>.Instance.ShowOnLeaderboard(contextMenuButton.gameObject, leaderboardEntry);
    }

    public void RefreshLabelPositions()
    {
        guildParent.gameObject.SetActive(!string.IsNullOrEmpty(guildNameLabel.text));
        labelTable.repositionNow = true;
    }

    private void TextRepositioned()
    {
        // Bounds are measured in the table's own space. If the labels span y from -40 to 0, the
        // height is 40 and the table moves to y = 20, which centres the block on its parent's
        // origin; x is kept and z is set to 0.
        Bounds childBounds = NGUIMath.CalculateRelativeWidgetBounds(labelTable.transform, false);

        float minY = childBounds.min.y;
        float maxY = childBounds.max.y;

        float height = maxY - minY;

        labelTable.transform.localPosition = new Vector3(labelTable.transform.localPosition.x, height / 2f, 0f);
    }
}
