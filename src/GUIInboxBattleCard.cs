/*
 * Fills an inbox card that summarizes one attack or defence battle, and turns its buttons into
 * replay, realm-view and attack or revenge actions. Assigning Message drives the whole setup.
 * Reset blanks the labels, stars and colours and releases pooled unit cards, SetupLabels writes
 * the battle figures and picks attack or revenge mode, and SetUnitDeathCounts adds one small card
 * per dead enemy unit entry. The revenge flag and opposingRealmId stored during setup are read
 * later by ViewRealm and AttackRealm, so those actions expect Message to have been assigned first.
 */
using UnityEngine;
using System;
using System.Globalization;
using GarleVel.Utils;


public class GUIInboxBattleCard : FlippableCard
{
    public const string PREFAB_NAME = "GUIInboxBattleCard";

    private const string DEFAULT_TEXT_COLOR = "color.text.default";
    private const string WIN_TEXT_COLOR = "color.text.green";
    private const string LOSE_TEXT_COLOR = "color.text.red";

    /// <summary>
    /// One formatter is shared by every card for the loot labels: en-US rules with a space as group
    /// separator and no decimals, so 12500 gold prints as "+12 500".
    /// </summary>
    static NumberFormatInfo nfi = new CultureInfo("en-US", false).NumberFormat;
    /// <summary>
    /// Runs once, before the first use of the class, so the separator and digit settings apply to
    /// every card.
    /// </summary>
    static GUIInboxBattleCard()
    {
        nfi.NumberGroupSeparator = " ";
        nfi.NumberDecimalDigits = 0;
    }

    public ELNERO_UILabel levelLabel;
    public ELNERO_UILabel profileNameLabel;
    public ELNERO_UILabel playerTrophiesLabel;
    public ELNERO_UILabel winLoseLabel;
    public ELNERO_UILabel trophiesEarnedLabel;
    public ELNERO_UILabel goldLabel;
    public ELNERO_UILabel ironiteLabel;
    public ELNERO_UILabel timestampLabelA;
    public ELNERO_UILabel timestampLabelB;
    public ELNERO_UIButton viewButton;
    public ELNERO_UIButton attackButton;
    public ELNERO_UIButton revengeButton;
    public ELNERO_UIButton replayButton;
    public ELNERO_UILabel starsLabel;
    public UISprite star1;
    public UISprite star2;
    public UISprite star3;
    public UIGrid enemyUnitsDeadGrid;

    /// <summary>
    /// Local positions for the replay and view buttons: the defence pair is used in revenge mode
    /// and the offense pair otherwise, as chosen at the end of SetupLabels.
    /// </summary>
    public Vector3 replayButtonDefensePos = new Vector3(0f, 73f, 0f);
    public Vector3 viewButtonDefensePos = new Vector3(0f, 12f, 0f);
    public Vector3 replayButtonOffensePos = new Vector3(0f, 50f, 0f);
    public Vector3 viewButtonOffensePos = new Vector3(0f, -15f, 0f);

    private string opposingRealmId;

    public GameData.BattleInboxMessage Message
    {
        get => message;
        set
        {
            // The order matters: SetupLabels calls Reset, which releases the previous unit cards
            // before SetUnitDeathCounts adds the new ones, so cards from an earlier message do not
            // pile up in the grid.
            message = value;
            SetupLabels(message);
            SetUnitDeathCounts(message.DeadEnemyUnitCount);
        }
    }

    private GameData.BattleInboxMessage message;

    /// <summary>
    /// Set for defence messages; it decides which of attack or revenge is shown, which button
    /// AttackRealm passes on, and whether ViewRealm uses BattleTrigger.Revenge.
    /// </summary>
    private bool isAttackButtonRevenge = false;

    private InboxDialog _inboxDialog;
    /// <summary>
    /// Looks up the InboxDialog among the parents on first read and caches it; Reset sets it to
    /// null so a reused card searches again under its new parent.
    /// </summary>
    public InboxDialog inboxDialog
    {
        get
        {
            if (_inboxDialog == null)
            {
                _inboxDialog = GetComponentInParent<InboxDialog>();
            }
            return _inboxDialog;
        }
        set => _inboxDialog = value;
    }

    private void OnReturnedToObjectPool()
    {
        // Blanks the card when it returns to the object pool, so a reused card shows nothing from
        // its previous message.
        Reset();
    }

    /// <summary>
    /// Puts the card back to a blank state. Attack and revenge button visibility and button
    /// positions are not touched here, because SetupLabels sets them on every setup.
    /// </summary>
    public void Reset()
    {
        levelLabel.text = string.Empty;
        profileNameLabel.text = string.Empty;
        playerTrophiesLabel.text = string.Empty;
        winLoseLabel.text = string.Empty;
        trophiesEarnedLabel.text = string.Empty;
        goldLabel.text = string.Empty;
        ironiteLabel.text = string.Empty;
        timestampLabelA.text = string.Empty;
        timestampLabelB.text = string.Empty;
        starsLabel.text = string.Empty;

        winLoseLabel.SetStyleColor(DEFAULT_TEXT_COLOR);
        trophiesEarnedLabel.SetStyleColor(DEFAULT_TEXT_COLOR);
        goldLabel.SetStyleColor(DEFAULT_TEXT_COLOR);
        ironiteLabel.SetStyleColor(DEFAULT_TEXT_COLOR);

        star1.gameObject.SetActive(false);
        star2.gameObject.SetActive(false);
        star3.gameObject.SetActive(false);

        inboxDialog = null;
        isAttackButtonRevenge = false;
        replayButton.isEnabled = true;

        ReturnCards();
    }

    private void ReturnCards()
    {
        // Each GUIUnitCard under the grid is reset and then released back to its pool; a missing
        // grid skips this step.
        if (enemyUnitsDeadGrid != null)
        {
            foreach (var unitCard in enemyUnitsDeadGrid.GetComponentsInChildren<GUIUnitCard>())
            {
                unitCard.Reset();
                GUIUnitCard.Release(unitCard);
            }
        }
    }

    private void SetupLabels(GameData.BattleInboxMessage source = null)
    {
        // reset
        Reset();
        opposingRealmId = source.opposingRealmId;

        if (source == null)
            source = message;

        if (source == null)
            return;

        // Red trophies for a loss: an attack that earned no stars, or a defence where the enemy
        // earned at least one.
        if ((source.IsAttackMsg() && source.stars < 1) ||
            (source.IsDefenceMsg() && source.stars > 0))
        {
            trophiesEarnedLabel.SetStyleColor(LOSE_TEXT_COLOR);
        }


        // configure bonus label if bonus trophies
        string fmt = "{0:+#;-#;#}";
        // The format has three sections, for positive, negative and zero. 25 prints "+25", -12
        // prints "-12", and 0 prints nothing. With 5 bonus trophies on an attack the main label
        // gets "+25" then "+5" wrapped in [FFD800]…[-] colour markup, while the shadow label gets
        // "+25+5" without markup.
        string fmtSmall = fmt;
        if (source.IsAttackMsg() && source.bonusTrophies > 0)
        {
            fmt = "{0:+#;-#;#}[FFD800]+{1}[-]";
            fmtSmall = "{0:+#;-#;#}+{1}";
        }

        int gold = source.loot[GameData.ResourceCurrency.GOLD];
        int ironite = source.loot[GameData.ResourceCurrency.IRONITE];

        // A defence loses the looted amounts, so they are negated and turned red when nonzero;
        // 3000 gold taken prints "-3 000". The loot format prints zero as " 0".
        if (source.IsDefenceMsg())
        {
            gold = -gold;
            ironite = -ironite;
            if (gold != 0)
                goldLabel.SetStyleColor(LOSE_TEXT_COLOR);
            if (ironite != 0)
                ironiteLabel.SetStyleColor(LOSE_TEXT_COLOR);
        }

        profileNameLabel.text = source.opposingPlayerName;
        levelLabel.text = source.opposingPlayerLevel.ToString();
        playerTrophiesLabel.text = source.opposingPlayerScore.ToString();
        starsLabel.text = source.percentDestroyed + "%";

        trophiesEarnedLabel.text = string.Format(fmt, source.trophyPointsWon, source.bonusTrophies);
        trophiesEarnedLabel.GetShadow().text = string.Format(fmtSmall, source.trophyPointsWon, source.bonusTrophies);
        goldLabel.text = string.Format(nfi, "{0:+#,#;-#,#; 0}", gold);
        ironiteLabel.text = string.Format(nfi, "{0:+#,#;-#,#; 0}", ironite);

        // Shows one star sprite per star earned, up to three; Reset has already hidden all of
        // them.
        if (source.stars >= 1)
            star1.gameObject.SetActive(true);
        if (source.stars >= 2)
            star2.gameObject.SetActive(true);
        if (source.stars >= 3)
            star3.gameObject.SetActive(true);

        // determine if this was a victory or loss
        if ((source.IsAttackMsg() && source.stars >= 1) ||
            (source.IsDefenceMsg() && source.stars <= 0))
        {
            // Victory is the inverse of the red-trophy test above: attacking with at least one
            // star, or defending with none conceded.
            winLoseLabel.text = Localization.Get("inbox.won");
            winLoseLabel.SetStyleColor(WIN_TEXT_COLOR);
        }
        else
        {
            winLoseLabel.text = Localization.Get("inbox.lost");
            winLoseLabel.SetStyleColor(LOSE_TEXT_COLOR);
        }

        // set up timestamp
        int seconds = (int)(ServerTime.ServerNow - source.battleTime).TotalSeconds;
        // Elapsed seconds since the battle on the server clock are formatted with a space
        // separator and placed into the localized "time.when" template; both timestamp labels get
        // the same text.
        string timespan = TimeUtils.TimeDurationToString(seconds, " ");
        timespan = string.Format(Localization.Get("time.when"), timespan);
        timestampLabelA.text = timespan;
        timestampLabelB.text = timespan;

        // configure attack / revenge buttons
        bool attackable = source.isAttackable && /* can attack */
                          !source.IsFakeBattlegroundsRealm(); // cannot attack bg realms

        // check if the bot that you are about to attack is
        // under protection. Dont activate the buttons
        // is it is under protection
        if (attackable && PlayerDataManager.Exists())
        {
            // DateTime.MinValue means no protection is recorded. A protection end still ahead of
            // DateTime.UtcNow disables attacking, even when the message itself says the realm is
            // attackable.
            DateTime protectionTime = PlayerDataManager.Instance.GetBotRealmProtection(
                                            source.opposingRealmId);
            if (protectionTime != DateTime.MinValue &&
                protectionTime > DateTime.UtcNow)
            {
                attackable = false;
            }
        }

        // where this was a defensive engagement...
        if (source.IsDefenceMsg())
        {
            // This flag is cleared by Reset before every setup.
            isAttackButtonRevenge = true;
        }
        
        // Revenge mode hides the attack button, enables revenge only when attackable, and moves
        // replay and view to the defence positions; attack mode does the opposite.
        if (isAttackButtonRevenge)
        {
            attackButton.gameObject.SetActive(false);
            revengeButton.gameObject.SetActive(true);
            revengeButton.isEnabled = attackable;
            replayButton.transform.localPosition = replayButtonDefensePos;
            viewButton.transform.localPosition = viewButtonDefensePos;
        }
        else
        {
            attackButton.gameObject.SetActive(true);
            revengeButton.gameObject.SetActive(false);
            attackButton.isEnabled = attackable;
            replayButton.transform.localPosition = replayButtonOffensePos;
            viewButton.transform.localPosition = viewButtonOffensePos;
        }
        
        // check if there is any cooldown left for this realm to be revenged
        if (isAttackButtonRevenge && attackable)
        {        
            DateTime battleTime = source.battleTime;
            // AttackRealm stores a revenge time for this realm id through SavePlayerRevengeStatus.
            // When the returned time is later than this battle's time, revenge stays disabled for
            // this card.
            DateTime canRevengeTime = PlayerDataManager.Instance.GetPlayerRevengeStatus(source.opposingRealmId, battleTime);

            if (canRevengeTime != DateTime.MinValue && battleTime < canRevengeTime)
            {
                revengeButton.isEnabled = false;
            }
        }

        // Replay is disabled for rage-quit battles; Reset turns it back on for the next message.
        if (source.rageQuit == 1)
        {
            replayButton.isEnabled = false;
        }
    }

    /// <summary>
    /// Adds one tiny unit card per entry, sized to a grid cell, with counter and level at half
    /// scale, not clickable, and drawn 120 depth steps higher. Reposition runs once after all cards
    /// are added, to lay out the grid.
    /// </summary>
    public void SetUnitDeathCounts
        (ELNERO_List<GameData.InboxMessage.DeadUnitCount> unitDeathCounts)
    {
        foreach (var u in unitDeathCounts)
        {
            var card = GUIUnitCard.Create(enemyUnitsDeadGrid.transform, "UnitCardPrototype");
            card.Width = (int)enemyUnitsDeadGrid.cellWidth;
            card.Height = (int)enemyUnitsDeadGrid.cellHeight;

            card.UnitCountScale = new Vector3(0.5f, 0.5f);
            card.LevelScale = new Vector3(0.5f, 0.5f);

            card.SetIcon(ResourceManager.Instance.TemplateDatabase.LookupUnit(u.templateId));
            card.IsButton = false;

            card.UnitCountPos = GUIUnitCard.UnitCountPosition.TinyCardTopRight;
            card.UnitCount = u.count;
            card.ShowUnitCounter = true;

            card.Level = u.level;
            card.LevelHeight = GUIUnitCard.LevelPosition.TinyCardLow;
            card.ShowLevel = true;

            card.IncrementDepth(120);
        }
        enemyUnitsDeadGrid.Reposition();
    }

    public void ViewReplay()
    {
        ClearNewIndicators();

        // Stores the battle id in PlayerPrefs under "last_battle_id", then fires the replay event
        // before switching scenes, so listeners can prepare the replay from the event data:
        // offense for attack messages, defence otherwise, plus the battlegrounds and PvP flags
        // taken from battleType.
        PlayerPrefs.SetString("last_battle_id", message.battleId);

        // notify the app to setup the replay environment
        ViewReplayEventArgs args = new ViewReplayEventArgs();
        args.battleId = message.battleId;
        args.opposingRealmId = message.opposingRealmId;

        if (message.IsAttackMsg())
            args.type = ViewReplayEventArgs.ReplayType.Offense;
        else
            args.type = ViewReplayEventArgs.ReplayType.Defense;

        args.bgBattle = message.battleType == (int)GameData.BattleInboxMessage.BattleMessageType.BATTLEGROUNDS;
        args.pvpBattle = message.battleType == (int)GameData.BattleInboxMessage.BattleMessageType.PVP;

        args.stars = message.stars;

        Dispatcher.FireEvent(this, args);
        
        SceneManager.Instance.TransitionToScene(GameScene.ReplayView);
    }

    public void ViewRealm()
    {
        // Attacking from the realm view is allowed only in revenge mode with the revenge button
        // enabled; attack-mode cards always pass false. A fake battlegrounds realm is opened from
        // the saved replay id instead of a realm id.
        bool attackable = isAttackButtonRevenge && revengeButton.isEnabled;
        ClearNewIndicators();
        if (message.IsFakeBattlegroundsRealm())
        {
            // this is a fake realm. We saved the id of the replay that was played on this realm
            Matchmaking.ViewNPCRealmFromReplay(message.battleId, message.opposingPlayerName,
                isAttackButtonRevenge ? BattleTrigger.Revenge : BattleTrigger.ViewRealm, this);
        }
        else
        {
            Matchmaking.ViewNPCRealm(message.opposingRealmId, message.opposingPlayerName, attackable,isAttackButtonRevenge ? 
                BattleTrigger.Revenge : BattleTrigger.ViewRealm, this);
        }
    }

    public static GUIInboxBattleCard Create()
    {
        // Takes a pooled instance by prefab name and logs an error when the prefab or its script
        // cannot be found.
        GameObject bc = ObjectManager.Instance.GetObject(PREFAB_NAME);
        if (bc == null)
        {
            Debug.LogError("Error creating GUIInboxBattleCard: Prefab not found in ObjectManager");
        }

        var inboxCard = bc.GetComponent<GUIInboxBattleCard>();
        if (inboxCard == null)
        {
            Debug.LogError("GUIInboxBattleCard script not found on prefab");
        }

        return inboxCard;
    }

    public void AttackRealm()
    {
        ClearNewIndicators();

        // A revenge first stores the current UTC time as this realm's revenge time; SetupLabels
        // reads it on later setups to keep revenge disabled. The button handed to Matchmaking is
        // the one that is visible in the current mode.
        if (isAttackButtonRevenge)
        {
            DateTime battleTime = DateTime.UtcNow;
            PlayerDataManager.Instance.SavePlayerRevengeStatus(opposingRealmId, battleTime);
            Matchmaking.AttackRealm(opposingRealmId, message.opposingPlayerName, revengeButton, this, isAttackButtonRevenge);
        }
        else
        {
            Matchmaking.AttackRealm(opposingRealmId, message.opposingPlayerName, attackButton, this, isAttackButtonRevenge);
        }
    }

    private void ClearNewIndicators()
    {
        // Clears the dialog's new-message markers and announces that messages were read; cards
        // without a parent InboxDialog skip both steps.
        if(inboxDialog != null)
        {
            inboxDialog.ClearAppropriateNewIndicators(false);
            Dispatcher.FireEvent(inboxDialog, ReadInboxMessagesEventArgs.Default);
        }
    }
}
