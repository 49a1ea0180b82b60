using System;
using UnityEngine;
using GarleVel.Realm;
using GarleVel.Utils;

/// <summary>
/// Used to control the HUD of the popup that shows up when a player attacks an NPC realm
/// </summary>
public class NPCRealmViewHUDController : ELNERO_MonoBehaviour 
{
    /// <summary>
    /// Each label may be left unassigned; every property below then ignores sets and reads back
    /// zero or empty.
    /// </summary>
    public ELNERO_UILabel npcPlayerName;			// text for player name
    public ELNERO_UILabel npcPlayerLevel;          // text for player level
    public ELNERO_UILabel npcPlayerGoldLoot;      	// text for gold loot of real
    public ELNERO_UILabel npcPlayerIroniteLoot;	// text for ironite loot
    public ELNERO_UILabel npcRealmWinTrophies;		// text for trophies to win
    public ELNERO_UILabel npcRealmLossTrophies;    // text for trophies to lose
    public ELNERO_UIButton npcRealmAttackButton;   // attack button

    /// <summary>
    /// Represents the name of the Player associated with the Realm
    /// </summary>
    public string PlayerName
    {
        set
        {
            if ( npcPlayerName != null )
                npcPlayerName.text = value;
        }
        get
        {
            if ( npcPlayerName != null )
                return npcPlayerName.text;
            return string.Empty;
        }
    }

    /// <summary>
    /// Represents the level of the Player associated with the Realm
    /// </summary>
    public int PlayerLevel
    {
        set
        {
            if ( npcPlayerLevel != null )
                npcPlayerLevel.text = value.ToString();
        }
        get
        {
            // Reads the value back by parsing the label, so text set elsewhere in a non-numeric
            // form makes int.Parse throw.
            if ( npcPlayerLevel != null )
                return int.Parse( npcPlayerLevel.text );
            return 0;
        }
    }

    /// <summary>
    /// Represents the amount amount of gold loot remaining in the Realm's mines
    /// </summary>
    public int GoldLoot
    {
        set
        {
            // Digits are grouped with spaces, so the getter strips every space before parsing.
            if ( npcPlayerGoldLoot != null )
                npcPlayerGoldLoot.text = Text.FormatInteger( value, " " );
        }
        get
        {
            if ( npcPlayerGoldLoot != null )
                return int.Parse( npcPlayerGoldLoot.text.Replace( " ", "" ) );
            return 0;
        }
    }

    /// <summary>
    /// Represents the amount amount of ironite loot remaining in the Realm's mines
    /// </summary>
    public int IroniteLoot
    {
        set
        {
            if ( npcPlayerIroniteLoot != null )
                npcPlayerIroniteLoot.text = Text.FormatInteger( value, " " );
        }
        get
        {
            if ( npcPlayerIroniteLoot != null )
                return int.Parse( npcPlayerIroniteLoot.text.Replace( " ", "" ) );
            return 0;
        }
    }

    /// <summary>
    ///  Represents the unsigned number of trophies gained if Player wins attack
    /// </summary>
    public int WinTrophies
    {
        set
        {
            if ( npcRealmWinTrophies != null )
                npcRealmWinTrophies.text = value.ToString();
        }
        get
        {
            if ( npcRealmWinTrophies != null )
                return int.Parse( npcRealmWinTrophies.text );
            return 0;
        }
    }

    /// <summary>
    ///  Represents the unsigned number of trophies lost if Player loses attack
    /// </summary>
    public int LossTrophies
    {
        set
        {
            if ( npcRealmLossTrophies != null )
                npcRealmLossTrophies.text = value.ToString();
        }
        get
        {
            if ( npcRealmLossTrophies != null )
                return int.Parse( npcRealmLossTrophies.text );
            return 0;
        }
    }

    /// <summary>
    /// Represents whether or not the Player is able to attack this Realm
    /// </summary>
    public bool CanAttack
    {
        set
        {
            if ( npcRealmAttackButton != null )
            {
                // Disabling and hiding are separate: a true value re-enables the button but never
                // reactivates a game object hidden by an earlier false.
                npcRealmAttackButton.isEnabled = value;
                
                // Also hide the button if we can't attack.
                if (!value)
                {
                    npcRealmAttackButton.gameObject.SetActive( value );
                }
            }
        }
        get
        {
            if ( npcRealmAttackButton != null )
                return npcRealmAttackButton.isEnabled;

            // With no button assigned the realm is reported as not attackable.
            return false;
        }
    }

    /// <summary>
    /// Called when cancel button is pressed
    /// </summary>
    public void TransferToHomeRealm( )
    {
        SceneManager.Instance.TransitionToHomeRealm( );
    }    
    
    /// <summary>
    /// Called when the attack button is pressed
    /// </summary>
    public void AttackNPCRealm( )
    {
        // Get target realm
        Realm realm = SceneManager.Instance.TargetBattleRealm;
        // Revenge and leaderboard are mutually exclusive here, as both compare the same trigger
        // value.
        bool isRevenge = SceneManager.Instance.BattleTrigger == BattleTrigger.Revenge;
        bool isLeaderboard = SceneManager.Instance.BattleTrigger == BattleTrigger.Leaderboard;
        
        if (isRevenge)
        {
            // The revenge time is stamped with server time, not the device clock, before the
            // attack starts.
            DateTime now = ServerTime.ServerNow;
            PlayerDataManager.Instance.SavePlayerRevengeStatus(realm.id, now);
        }
     
        // Start a matchmaking attempt to attack them. This will
        // potentially present a warning if they're unshielded
        // though the trophy loss/gain values provided here.
        Matchmaking.AttackRealm( realm.id,  realm.data.playerName, npcRealmAttackButton, this, isRevenge, isLeaderboard );
    }    
}
