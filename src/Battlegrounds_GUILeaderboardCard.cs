/*
 * Card for the main battlegrounds leaderboard, filled row by row by
 * Battlegrounds_LeaderboardDialogue.DisplayCards, which sets the guild name and icon, the rank
 * title and the entry the context menu uses. Create fetches the named prefab from ObjectManager
 * and resets it. Setting GuildName also moves the player name label and the rank bar between two
 * anchor layouts. SetRankingTitle fills the rank label, progress bar and medal from the points.
 */
using UnityEngine;
using GameData;

public class Battlegrounds_GUILeaderboardCard : GUILeaderboardCardBase
{
    const string CARD_NAME = "Battlegrounds_GUILeaderboardCard";

    /// <summary>
    /// Absolute anchor offsets; the INGUILD set applies while a guild name is shown. In that case
    /// the name label's top goes from -29 to -21 and its bottom from 36 to 50, and the rank bar's
    /// top goes from 65 to 51 and its bottom from 29 to 15.
    /// </summary>
    const int PROFILE_NAME_TOP_ANCHOR_DEFAULT = -29;
    const int PROFILE_NAME_TOP_ANCHOR_INGUILD = -21;

    const int PROFILE_NAME_BOTTOM_ANCHOR_DEFAULT = 36;
    const int PROFILE_NAME_BOTTOM_ANCHOR_INGUILD = 50;

    const int RANK_BAR_TOP_ANCHOR_DEFAULT = 65;
    const int RANK_BAR_TOP_ANCHOR_INGUILD = 51;
    
    const int RANK_BAR_BOTTOM_ANCHOR_DEFAULT = 29;
    const int RANK_BAR_BOTTOM_ANCHOR_INGUILD = 15; 



    public UIProgressBar rankProgressBar;
    public ELNERO_UILabel rankNameLabel;

    public UISprite playerMedalIcon;

    /// <summary>
    /// Captured in Awake and restored after MakePixelPerfect resizes the medal.
    /// </summary>
    private Vector3 medalScale;

    public UISprite guildIcon;
    public ELNERO_UILabel guildNameLabel;

    public GameData.BattlegroundsLeaderboardEntry leaderboardEntry;

    public string GuildName
    {
        get { return guildNameLabel.text; }
        set        
        {
            UIWidget rankBar = rankProgressBar.GetComponent<UIWidget>();
            // A null or empty value clears and hides the guild label and restores the default
            // offsets; any other value applies the guild offsets, then shows and fills the label.
            if (string.IsNullOrEmpty(value))
            {
                guildNameLabel.text = string.Empty;
                nameLabel.topAnchor.absolute = PROFILE_NAME_TOP_ANCHOR_DEFAULT;
                nameLabel.bottomAnchor.absolute = PROFILE_NAME_BOTTOM_ANCHOR_DEFAULT;
                rankBar.topAnchor.absolute = RANK_BAR_TOP_ANCHOR_DEFAULT;
                rankBar.bottomAnchor.absolute = RANK_BAR_BOTTOM_ANCHOR_DEFAULT;
                guildNameLabel.gameObject.SetActive(false);
            }
            else
            {
                nameLabel.topAnchor.absolute = PROFILE_NAME_TOP_ANCHOR_INGUILD;
                nameLabel.bottomAnchor.absolute = PROFILE_NAME_BOTTOM_ANCHOR_INGUILD;
                rankBar.topAnchor.absolute = RANK_BAR_TOP_ANCHOR_INGUILD;
                rankBar.bottomAnchor.absolute = RANK_BAR_BOTTOM_ANCHOR_INGUILD;
                guildNameLabel.gameObject.SetActive(true);
                guildNameLabel.text = value;
            }
        }
    }

    public string GuildIcon
    {
        get { return guildIcon.spriteName; }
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
        medalScale = playerMedalIcon.transform.localScale;
    }

    public static Battlegrounds_GUILeaderboardCard Create()
    {
        GameObject resultObject = Singleton<ObjectManager>.Instance.GetObject(CARD_NAME);
        if (resultObject == null)
            Debug.LogError("Error creating " + CARD_NAME + ": Prefab not found in ObjectManager");

        Battlegrounds_GUILeaderboardCard card = resultObject.GetComponent<Battlegrounds_GUILeaderboardCard>();
        if (card == null)
            Debug.LogError("Battlegrounds_GUILeaderboardCard script not found on prefab");

        card.Reset();
        return card;
    }

    public void SetRankingTitle(int points)
    {
        BattlegroundsRules.RankDefinition thisRank = Singleton<BattlegroundsRules>.Instance.GetRank(points);

        //No rank to set
        if (thisRank == null)
        {
            // With no rank, the medal sprite and scale are left untouched.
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
                // With 150 points, this rank at 100 and the next at 200, the bar is set to 0.5;
                // with no next rank it is set to full.
                rankProgressBar.value = (float)(points - thisRank.points) / (float)(nextRank.points - thisRank.points);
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
        // leaderboardEntry is the score row DisplayCards stored on this card, and the card's
        // button anchors the menu.
        Singleton<ContextMenuDisplay>.Instance.ShowOnLeaderboard(contextMenuButton.gameObject, leaderboardEntry);
    }
}
