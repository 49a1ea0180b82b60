/*
 * This is one entry in a PvP target list. Assigning TargetData fills in the name and level labels
 * and the faction icon, then styles the attack button: red "revenge" for inbox targets, orange
 * "attack" otherwise. GetTickerText builds a localised line for the finder's ticker. Inbox wins
 * and losses show how long ago the battle was; other targets are compared by stronghold level
 * against the active realm, falling back to a key chosen by target type. AttackTarget hands the
 * realm id to Matchmaking.
 */
using System.Collections.Generic;
using GarleVel.Realm;
using GarleVel.Utils;
using UnityEngine;

public class PvPFoundTargetItem : ELNERO_MonoBehaviour
{
	public ELNERO_UILabel playerNameLabel;
	public ELNERO_UILabel playerLevelLabel;
    public UISprite factionIcon;
    public ELNERO_UIButton attackButton;
    public ELNERO_UILabel attackButtonLabel;

	private GameData.PvpTargetData targetData;

	private const string FRIEND_HIGHER_KEY = "pvp.ticker.friend.higher_fmt";
	private const string FRIEND_LOWER_KEY = "pvp.ticker.friend.lower_fmt";
	private const string INBOX_WIN_KEY = "pvp.ticker.inbox.win_fmt";
	private const string INBOX_LOSS_KEY = "pvp.ticker.inbox.loss_fmt";
	private const string LEADERBOARD_HIGHER_KEY = "pvp.ticker.leaderboard.higher_fmt";
	private const string LEADERBOARD_LOWER_KEY = "pvp.ticker.leaderboard.lower_fmt";
	private const string TARGET_STRONGHOLD_HIGHER_KEY = "pvp.ticker.stronghold.targetHigh";
	private const string TARGET_STRONGHOLD_LOWER_KEY = "pvp.ticker.stronghold.targetLow";
	private const string TARGET_STRONGHOLD_EQUAL_KEY = "pvp.ticker.stronghold.targetEqual";

    /// <summary>
    /// The NONE faction reuses the dwarf icon.
    /// </summary>
    private static Dictionary<GameData.Faction, string> factionIconMapping;
	/// <summary>
	/// Maps the six server target types to their ticker format keys. Lookups index this table
	/// directly.
	/// </summary>
	private static Dictionary<GameData.PvpTargetData.ServerPvpTargetType, string> targetTypeToKeyMapping;

    public const string BUTTON_ATTACK_STYLE = "button.orange";
    public const string BUTTON_REVENGE_STYLE = "button.red";
	public const string ATTACK_LOC_KEY = "inbox.attack";
	public const string REVENGE_LOC_KEY = "inbox.revenge";
 
    static PvPFoundTargetItem() {
        factionIconMapping = new Dictionary<GameData.Faction, string>();
        factionIconMapping[GameData.Faction.DWARVES]    = "FindAMatch_Dwarf";
        factionIconMapping[GameData.Faction.HUMANS]     = "FindAMatch_Human";
        factionIconMapping[GameData.Faction.TEGU]       = "FindAMatch_Tegu";
        factionIconMapping[GameData.Faction.NONE]       = "FindAMatch_Dwarf";

		targetTypeToKeyMapping = new Dictionary<GameData.PvpTargetData.ServerPvpTargetType, string>();
		targetTypeToKeyMapping[GameData.PvpTargetData.ServerPvpTargetType.FH] = FRIEND_HIGHER_KEY;
		targetTypeToKeyMapping[GameData.PvpTargetData.ServerPvpTargetType.FL] = FRIEND_LOWER_KEY;
		targetTypeToKeyMapping[GameData.PvpTargetData.ServerPvpTargetType.IW] = INBOX_WIN_KEY;
		targetTypeToKeyMapping[GameData.PvpTargetData.ServerPvpTargetType.IL] = INBOX_LOSS_KEY;
		targetTypeToKeyMapping[GameData.PvpTargetData.ServerPvpTargetType.LH] = LEADERBOARD_HIGHER_KEY;
		targetTypeToKeyMapping[GameData.PvpTargetData.ServerPvpTargetType.LL] = LEADERBOARD_LOWER_KEY;
    }

    /// <summary>
    /// The setter stores the value first, because SetupAttackButton reads targetData to decide the
    /// button style.
    /// </summary>
    public GameData.PvpTargetData TargetData {
        get { return targetData; }
        set
        {
            targetData = value;
			PlayerName = targetData.playerName;
			PlayerLevel = targetData.playerLevel.ToString();
			PlayerFaction = targetData.faction;
            SetupAttackButton();
        }
    }

	public string PlayerName {
		get {
			return playerNameLabel != null ? playerNameLabel.text : string.Empty;
		} set {
			if (playerNameLabel != null) {
				playerNameLabel.text = value;
			}
		}
	}

    public string PlayerLevel {
        get {
            return playerLevelLabel != null ? playerLevelLabel.text : string.Empty;
        } set {

            if (playerLevelLabel != null) {
                playerLevelLabel.text = value;
            }
        }
    }

	/// <summary>
	/// The getter returns NONE no matter what was set. Only the setter has an effect: it swaps the
	/// icon sprite by faction.
	/// </summary>
	public GameData.Faction PlayerFaction {
		get {
            return GameData.Faction.NONE;
        }
		set {
            if (factionIcon != null) {
                factionIcon.spriteName = factionIconMapping[value];
            }
		}
	}

	/// <summary>
	/// IL and IW are the two inbox types, a loss and a win.
	/// </summary>
	private bool TargetIsFromInboxMessage() {
		return targetData.targetType == GameData.PvpTargetData.ServerPvpTargetType.IL ||
			targetData.targetType == GameData.PvpTargetData.ServerPvpTargetType.IW;
	}

	public string GetTickerText() {
		if (TargetIsFromInboxMessage()) {
			int secondsAgo = targetData.battleSecondsAgo; 
			// The format gets the player name as {0}, and the "time.when" text wrapping the
			// battle's age as {1}.
			return string.Format(Localization.Get(targetTypeToKeyMapping[targetData.targetType]), 
			                     targetData.playerName, 
			                     string.Format(Localization.Get("time.when"), TimeUtils.TimeDurationToString(secondsAgo, " ")));
		}
		if (targetData != null) {
			int mySHLevel = PlayerDataManager.Instance.GetActiveRealm().data.GetStrongholdLevel();
			// For example, with your stronghold at 5: a target at 7 reads "higher", 3 reads
			// "lower" and 5 reads "equal". A target at 0 matches none of these, because of the > 0
			// test, and falls through to the type-based key.
			if (targetData.strongholdLevel > mySHLevel) {
				return string.Format(Localization.Get(TARGET_STRONGHOLD_HIGHER_KEY), targetData.playerName);
			}
			else if (targetData.strongholdLevel < mySHLevel && targetData.strongholdLevel > 0)  {
				return string.Format(Localization.Get(TARGET_STRONGHOLD_LOWER_KEY), targetData.playerName);
			}
			else if (targetData.strongholdLevel == mySHLevel) {
				return string.Format(Localization.Get(TARGET_STRONGHOLD_EQUAL_KEY), targetData.playerName);
			}
		
			// This uses the name shown on the label rather than targetData.playerName.
			return string.Format(Localization.Get(targetTypeToKeyMapping[targetData.targetType]), PlayerName);
		}

		return string.Empty;
	}

    /// <summary>
    /// Hands this item to the nearest PvPTargetFinder among its parents. If there is none, the call
    /// does nothing.
    /// </summary>
    public void ShowTickerText() {
		var matchFinder = GetComponentInParent<PvPTargetFinder>();
		if (matchFinder != null) {
			matchFinder.SetTickerLabel(this);
		}
    }

	public void AttackTarget() {
		string realmID = targetData.realmId;
		bool isFromMessage = false;
		// No path in this method ever sets isFriends to true.
		bool isFriends = false; 

		if (TargetIsFromInboxMessage()) {
			isFromMessage = true;
		}

		// With no realm id, the click does nothing.
		if (!string.IsNullOrEmpty(realmID)) {
			Matchmaking.AttackRealm(realmID, PlayerName, attackButton, this, isFromMessage, isFriends);
		}
	}

    void SetupAttackButton() {
		bool isFromInbox = TargetIsFromInboxMessage();

        // Either widget missing skips all styling.
        if (attackButtonLabel == null || attackButton == null) {
            return;
        }

        // change button style and text if it is a revenge battle using red
        if (isFromInbox) {
            attackButton.SetStyle(BUTTON_REVENGE_STYLE);
            attackButtonLabel.text = Localization.Get(REVENGE_LOC_KEY);
        }
        else {
            attackButton.SetStyle(BUTTON_ATTACK_STYLE);
            attackButtonLabel.text = Localization.Get(ATTACK_LOC_KEY);
        }
    }
}
