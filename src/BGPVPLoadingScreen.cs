/*
 * Fills in a pre-battle panel that shows two sides, an 'a' side and a 'd' side, in one of three
 * layouts: PVP, BG or quest. Init reads the active realm from PlayerDataManager, picks the layout
 * from which optional argument it receives, puts the two players in order, and calls InitForPVP,
 * InitForBG or InitForQuest. Each of those first hides the GameObjects that the other layouts use,
 * then fills its labels and shows its own objects, so the same component can be reused for a
 * different kind of battle. All three call UpdateFactionSprites to show one faction sprite per
 * side.
 */
using System.Collections.Generic;
using GarleVel.Realm;
using GarleVel.Utils;
using UnityEngine;

public class BGPVPLoadingScreen : ELNERO_MonoBehaviour
{
    public UISprite attackerDwarf;
    public UISprite attackerTegu;
    public UISprite attackerHuman;
    public UISprite attackerOrc;
    public UISprite defenderDwarf;
    public UISprite defenderTegu;
    public UISprite defenderHuman;
    public UISprite defenderOrc;
    public GameObject pvpAndBGHeaderGo;

    public ELNERO_UILabel attackerNameLabel;
    public ELNERO_UILabel defenderNameLabel;
    public GameObject attackerRankGo;
    public GameObject defenderRankGo;
    public ELNERO_UILabel attackerRankLabel;
    public ELNERO_UILabel defenderRankLabel;
    public UISprite attackerRankSprite;
    public UISprite defenderRankSprite;
    /// <summary>
    /// Multiplier applied to each rank medal after it is reset to its native size, so medals draw
    /// 10% larger than pixel-perfect.
    /// </summary>
    private Vector3 rankSpriteScale = new Vector3(1.1f, 1.1f, 1.1f);

    public GameObject questHeaderGo;
    public ELNERO_UILabel questTitleLabel;

    public GameObject TrophiesGo;
    public ELNERO_UILabel attackerTrophyLabel;
    public ELNERO_UILabel defenderTrophyLabel;
    public GameObject PVPWinsGo;
    public ELNERO_UILabel attackerPVPWinsLabel;
    public ELNERO_UILabel defenderPVPWinsLabel;
    public GameObject BGWinsGo;
    public ELNERO_UILabel attackerBGWinsLabel;
    public ELNERO_UILabel defenderBGWinsLabel;

    public GameObject questInfoGo;
    public ELNERO_UILabel goldAvailableLabel;
    public ELNERO_UILabel ironiteAvailableLabel;
    public List<UISprite> starSprites;

    public GameObject questFooterGo;
    public ELNERO_UILabel questDialogLabel;

    /// <summary>
    /// Chooses the layout by priority: bgData wins over questInfo, and PVP is used only when both
    /// are null. If either realm is null, no branch runs and the panel keeps whatever an earlier
    /// call left on it.
    /// </summary>
    public void Init(Realm targetBattleRealm, GameData.BattlegroundsCombatData bgData = null, GameData.QuestBattleInfo questInfo = null)
    {
        Realm activeRealm = PlayerDataManager.Instance.GetActiveRealm();
        if (activeRealm != null && targetBattleRealm != null && bgData != null)
        {
            // In a BG battle the 'a' slot always holds the non-defending side. When the local
            // player's faction is the defender, the target realm fills the 'a' slot and the local
            // account fills 'd'.
            if (bgData.GetDefender() == activeRealm.faction)
            {
                // Name and BG rank come from the account, while trophies (score) and BG win totals
                // come from the realm data.
                this.InitForBG(targetBattleRealm.faction, activeRealm.faction, targetBattleRealm.data.playerName, PlayerDataManager.Instance.GetAccount().name,
                    targetBattleRealm.data.score, activeRealm.data.score, targetBattleRealm.data.bgRank, PlayerDataManager.Instance.GetAccount().bgRank,
                    string.Format("{0}", targetBattleRealm.data.GetStatTotalBGWins()), string.Format("{0}", activeRealm.data.GetStatTotalBGWins()));
            }
            else
            {
                // The local player is not the defender here, so the local account and realm take
                // the 'a' slot.
                this.InitForBG(activeRealm.faction, targetBattleRealm.faction, PlayerDataManager.Instance.GetAccount().name, targetBattleRealm.data.playerName,
                    activeRealm.data.score, targetBattleRealm.data.score, PlayerDataManager.Instance.GetAccount().bgRank, targetBattleRealm.data.bgRank,
                    string.Format("{0}", activeRealm.data.GetStatTotalBGWins()), string.Format("{0}", targetBattleRealm.data.GetStatTotalBGWins()));
            }
        }
        else if (activeRealm != null && targetBattleRealm != null && questInfo != null)
        {
            // Quest layout: the local player is always 'a', and questInfo supplies rewards, stars
            // and dialog.
            this.InitForQuest(activeRealm.faction, targetBattleRealm.faction, PlayerDataManager.Instance.GetAccount().name, targetBattleRealm.data.playerName, questInfo);
        }
        else if (activeRealm != null && targetBattleRealm != null)
        {
            // PVP fallback: the local player is 'a', and the win totals come from
            // GetStatTotalPVPWins rather than the BG totals.
            this.InitForPVP(activeRealm.faction, targetBattleRealm.faction, PlayerDataManager.Instance.GetAccount().name, targetBattleRealm.data.playerName,
                activeRealm.data.score, targetBattleRealm.data.score,
                string.Format("{0}", activeRealm.data.GetStatTotalPVPWins()), string.Format("{0}", targetBattleRealm.data.GetStatTotalPVPWins()));
        }
    }

    /// <summary>
    /// Every GameObject and label is null-checked, so a prefab may leave any of them unassigned.
    /// The eight faction sprites used by UpdateFactionSprites have no such check.
    /// </summary>
    public void InitForPVP(GameData.Faction aFaction, GameData.Faction dFaction, string aName, string dName, int aTrophy, int dTrophy, string aPVPWins, string dPVPWins)
    {
        // Objects from the BG and quest layouts are hidden first, because an earlier Init on this
        // component may have turned them on.
        if (BGWinsGo != null)
        {
            BGWinsGo.SetActive(false);
        }
        if (attackerRankGo != null)
        {
            attackerRankGo.SetActive(false);
        }
        if (defenderRankGo != null)
        {
            defenderRankGo.SetActive(false);
        }
        if (questInfoGo != null)
        {
            questInfoGo.SetActive(false);
        }
        if (questHeaderGo != null)
        {
            questHeaderGo.SetActive(false);
        }
        if (questFooterGo != null)
        {
            questFooterGo.SetActive(false);
        }

        // Trophy counts are always printed as numbers here; unlike InitForBG, there is no "-"
        // placeholder.
        UpdateFactionSprites(aFaction, dFaction);

        if (attackerNameLabel != null)
        {
            attackerNameLabel.text = aName;
        }
        if (defenderNameLabel != null)
        {
            defenderNameLabel.text = dName;
        }
        if (attackerTrophyLabel != null)
        {
            attackerTrophyLabel.text = string.Format("{0}", aTrophy);
        }
        if (defenderTrophyLabel != null)
        {
            defenderTrophyLabel.text = string.Format("{0}", dTrophy);
        }
        if (attackerPVPWinsLabel != null)
        {
            attackerPVPWinsLabel.text = aPVPWins;
        }
        if (defenderPVPWinsLabel != null)
        {
            defenderPVPWinsLabel.text = dPVPWins;
        }

        // Shown last, after every label is filled.
        if (TrophiesGo != null)
        {
            TrophiesGo.SetActive(true);
        }
        if (PVPWinsGo != null)
        {
            PVPWinsGo.SetActive(true);
        }
        if (pvpAndBGHeaderGo != null)
        {
            pvpAndBGHeaderGo.SetActive(true);
        }
    }

    /// <summary>
    /// Ranks below 1 are raised to 1, ORCS sides get placeholder values, and the rank medals are
    /// resized. The rank objects are turned back on at the end because the PVP and quest layouts
    /// hide them.
    /// </summary>
    public void InitForBG(GameData.Faction aFaction, GameData.Faction dFaction, string aName, string dName, int aTrophy, int dTrophy, int aRank, int dRank, string aBGWins, string dBGWins)
    {
        // BGWinsGo is not hidden here, since this layout turns it on at the end.
        if (PVPWinsGo != null)
        {
            PVPWinsGo.SetActive(false);
        }
        if (questInfoGo != null)
        {
            questInfoGo.SetActive(false);
        }
        if (questHeaderGo != null)
        {
            questHeaderGo.SetActive(false);
        }
        if (questFooterGo != null)
        {
            questFooterGo.SetActive(false);
        }
        // Faction sprites are set from the real factions before the ORCS handling below changes
        // any names.
        UpdateFactionSprites(aFaction, dFaction);

        // Clamps so GetRankById and the medal lookup never get a rank below 1. For example, a rank
        // of 0 or -3 is shown as rank 1.
        if (aRank < 1)
        {
            aRank = 1;
        }
        if (dRank < 1)
        {
            dRank = 1;
        }

        // An ORCS side is shown with the localized faction name instead of a player name, with no
        // rank and with "-" for wins. The trophy value -1 acts as a marker that the trophy label
        // turns into "-".
        if (aFaction == GameData.Faction.ORCS)
        {
            aName = Localization.Get("faction.ORCS");
            if (attackerRankGo != null)
            {
                attackerRankGo.SetActive(false);
            }
            aBGWins = "-";
            aTrophy = -1;
        }
        if (dFaction == GameData.Faction.ORCS)
        {
            dName = Localization.Get("faction.ORCS");
            if (defenderRankGo != null)
            {
                defenderRankGo.SetActive(false);
            }
            dBGWins = "-";
            dTrophy = -1;
        }

        // The rank label is set even for an ORCS side, but its rank object stays hidden in that
        // case.
        if (attackerRankLabel != null)
        {
            attackerRankLabel.text = Singleton<BattlegroundsRules>.Instance.GetRankById(aRank).Title;
        }
        if (defenderRankLabel != null)
        {
            defenderRankLabel.text = Singleton<BattlegroundsRules>.Instance.GetRankById(dRank).Title;
        }

        if (attackerRankSprite != null)
        {
            // MakePixelPerfect resets the sprite to its native size before scaling. Without this
            // reset, each call would multiply the size by 1.1 again. Example: a 45x45 sprite
            // becomes (int)49.5 = 49 by 49, because the cast truncates.
            attackerRankSprite.spriteName = GameData.MedalIconMappings.GetSprite(aRank);
            attackerRankSprite.MakePixelPerfect();
            attackerRankSprite.SetDimensions((int)(attackerRankSprite.localSize.x * rankSpriteScale.x),
                (int)(attackerRankSprite.localSize.y * rankSpriteScale.y));
            // Refreshes the anchors so widgets placed relative to the medal follow its new size.
            attackerRankSprite.UpdateAnchors();
        }
        if (defenderRankSprite != null)
        {
            defenderRankSprite.spriteName = GameData.MedalIconMappings.GetSprite(dRank);
            defenderRankSprite.MakePixelPerfect();
            defenderRankSprite.SetDimensions((int)(defenderRankSprite.localSize.x * rankSpriteScale.x),
                (int)(defenderRankSprite.localSize.y * rankSpriteScale.y));
            defenderRankSprite.UpdateAnchors();
        }

        if (attackerNameLabel != null)
        {
            attackerNameLabel.text = aName;
        }
        if (defenderNameLabel != null)
        {
            defenderNameLabel.text = dName;
        }
        // Any negative trophy value prints "-", not only the -1 set for ORCS above.
        if (attackerTrophyLabel != null)
        {
            if (aTrophy < 0)
            {
                attackerTrophyLabel.text = "-";
            }
            else
            {
                attackerTrophyLabel.text = string.Format("{0}", aTrophy);
            }
        }
        if (defenderTrophyLabel != null)
        {
            if (dTrophy < 0)
            {
                defenderTrophyLabel.text = "-";
            }
            else
            {
                defenderTrophyLabel.text = string.Format("{0}", dTrophy);
            }
        }
        // For an ORCS side these strings were replaced with "-" above; otherwise they are the win
        // totals that Init already formatted.
        if (attackerBGWinsLabel != null)
        {
            attackerBGWinsLabel.text = aBGWins;
        }
        if (defenderBGWinsLabel != null)
        {
            defenderBGWinsLabel.text = dBGWins;
        }

        if (TrophiesGo != null)
        {
            TrophiesGo.SetActive(true);
        }
        if (BGWinsGo != null)
        {
            BGWinsGo.SetActive(true);
        }
        // The faction is checked again so that an ORCS side's rank object, hidden above, stays
        // hidden.
        if (attackerRankGo != null && aFaction != GameData.Faction.ORCS)
        {
            attackerRankGo.SetActive(true);
        }
        if (defenderRankGo != null && dFaction != GameData.Faction.ORCS)
        {
            defenderRankGo.SetActive(true);
        }
        if (pvpAndBGHeaderGo != null)
        {
            pvpAndBGHeaderGo.SetActive(true);
        }
    }

    /// <summary>
    /// Shows the quest header, info and footer with the rewards still available and the stars
    /// earned. It reads quest progress from the active realm's CampaignManager, so the active realm
    /// must not be null.
    /// </summary>
    public void InitForQuest(GameData.Faction aFaction, GameData.Faction dFaction, string aName, string dName, GameData.QuestBattleInfo questInfo)
    {
        // Turn off irrelevant info
        if (TrophiesGo != null)
        {
            TrophiesGo.SetActive(false);
        }
        if (PVPWinsGo != null)
        {
            PVPWinsGo.SetActive(false);
        }
        if (BGWinsGo != null)
        {
            BGWinsGo.SetActive(false);
        }
        if (attackerRankGo != null)
        {
            attackerRankGo.SetActive(false);
        }
        if (defenderRankGo != null)
        {
            defenderRankGo.SetActive(false);
        }
        if (pvpAndBGHeaderGo != null)
        {
            pvpAndBGHeaderGo.SetActive(false);
        }
        // Every star is hidden first so a reused panel does not keep stars from an earlier quest.
        // starSprites has no null check and must be assigned.
        for (int idx = 0; idx < starSprites.Count; idx++)
        {
            starSprites[idx].gameObject.SetActive(false);
        }

        // The 'd' name is replaced by the localized faction name for the four known factions. Any
        // other faction keeps the dName that was passed in. aName is never replaced.
        UpdateFactionSprites(aFaction, dFaction);

        // Get data needed
        switch (dFaction)
        {
            case GameData.Faction.ORCS: dName = Localization.Get("faction.ORCS"); break;
            case GameData.Faction.DWARVES: dName = Localization.Get("faction.DWARVES"); break;
            case GameData.Faction.HUMANS: dName = Localization.Get("faction.HUMANS"); break;
            case GameData.Faction.TEGU: dName = Localization.Get("faction.TEGU"); break;
        }
        // Progress for this quest is looked up by QuestId in the active realm's campaign data.
        var renowned = PlayerDataManager.Instance.GetActiveRealm().CampaignManager;
        var status = renowned.LookupQuestStatus(questInfo.QuestId);
        string questName = questInfo.Node.LocalizedTitle;
        // When no status is found, the quest's full RewardGold and RewardIronite are shown and
        // zero stars.
        string goldAvailable = GarleVel.Utils.Text.FormatInteger(status != null ? status.GoldRemaining : questInfo.RewardGold, " ");
        string ironiteAvailable = GarleVel.Utils.Text.FormatInteger(status != null ? status.IroniteRemaining : questInfo.RewardIronite, " ");
        int starsEarned = status != null ? status.StarsEarned : 0;
        string questDialog = questInfo.QuestIntroDialog.GetLocalizedText();

        // Enable relevant info
        if (questInfoGo != null)
        {
            questInfoGo.SetActive(true);
        }
        if (questHeaderGo != null)
        {
            questHeaderGo.SetActive(true);
        }
        if (questFooterGo != null)
        {
            questFooterGo.SetActive(true);
        }

        // Populate relevant info
        if (attackerNameLabel != null)
        {
            attackerNameLabel.text = aName;
        }
        if (defenderNameLabel != null)
        {
            defenderNameLabel.text = dName;
        }
        if (questTitleLabel != null)
        {
            questTitleLabel.text = questName;
        }
        if (goldAvailableLabel != null)
        {
            goldAvailableLabel.text = goldAvailable;
        }
        if (ironiteAvailableLabel != null)
        {
            ironiteAvailableLabel.text = ironiteAvailable;
        }
        if (questDialogLabel != null)
        {
            questDialogLabel.text = questDialog;
        }
        // Turns on one star per star earned, stopping when the sprites run out. For example, 5
        // stars earned with 3 sprites shows 3. Zero or a negative count shows none.
        for (int idx = 0; idx < starsEarned; idx++)
        {
            if (idx >= starSprites.Count)
            {
                break;
            }
            starSprites[idx].gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// For each side, exactly one of the four sprites is left active for a known faction. Any other
    /// faction value hides all four. None of the eight fields is null-checked.
    /// </summary>
    private void UpdateFactionSprites(GameData.Faction aFaction, GameData.Faction dFaction)
    {
        switch (aFaction)
        {
            case GameData.Faction.DWARVES:
                attackerDwarf.gameObject.SetActive(true);
                attackerTegu.gameObject.SetActive(false);
                attackerHuman.gameObject.SetActive(false);
                attackerOrc.gameObject.SetActive(false);
                break;
            case GameData.Faction.TEGU:
                attackerDwarf.gameObject.SetActive(false);
                attackerTegu.gameObject.SetActive(true);
                attackerHuman.gameObject.SetActive(false);
                attackerOrc.gameObject.SetActive(false);
                break;
            case GameData.Faction.HUMANS:
                attackerDwarf.gameObject.SetActive(false);
                attackerTegu.gameObject.SetActive(false);
                attackerHuman.gameObject.SetActive(true);
                attackerOrc.gameObject.SetActive(false);
                break;
            case GameData.Faction.ORCS:
                attackerDwarf.gameObject.SetActive(false);
                attackerTegu.gameObject.SetActive(false);
                attackerHuman.gameObject.SetActive(false);
                attackerOrc.gameObject.SetActive(true);
                break;
            default:
                attackerDwarf.gameObject.SetActive(false);
                attackerTegu.gameObject.SetActive(false);
                attackerHuman.gameObject.SetActive(false);
                attackerOrc.gameObject.SetActive(false);
                break;
        }
        switch (dFaction)
        {
            case GameData.Faction.DWARVES:
                defenderDwarf.gameObject.SetActive(true);
                defenderTegu.gameObject.SetActive(false);
                defenderHuman.gameObject.SetActive(false);
                defenderOrc.gameObject.SetActive(false);
                break;
            case GameData.Faction.TEGU:
                defenderDwarf.gameObject.SetActive(false);
                defenderTegu.gameObject.SetActive(true);
                defenderHuman.gameObject.SetActive(false);
                defenderOrc.gameObject.SetActive(false);
                break;
            case GameData.Faction.HUMANS:
                defenderDwarf.gameObject.SetActive(false);
                defenderTegu.gameObject.SetActive(false);
                defenderHuman.gameObject.SetActive(true);
                defenderOrc.gameObject.SetActive(false);
                break;
            case GameData.Faction.ORCS:
                defenderDwarf.gameObject.SetActive(false);
                defenderTegu.gameObject.SetActive(false);
                defenderHuman.gameObject.SetActive(false);
                defenderOrc.gameObject.SetActive(true);
                break;
            default:
                defenderDwarf.gameObject.SetActive(false);
                defenderTegu.gameObject.SetActive(false);
                defenderHuman.gameObject.SetActive(false);
                defenderOrc.gameObject.SetActive(false);
                break;
        }
    }
}
