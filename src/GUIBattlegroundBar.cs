/*
 * Draws a tug-of-war bar for one battleground fight. The attacker is on the left and the defender
 * on the right, each side showing its points, faction colour and leader portrait, along with a
 * win-threshold marker and an optional countdown. The combat-data overload of UpdateBars reads the
 * points, the player's faction and the win percentage and hands them to the explicit overload,
 * which splits 100 percent between the two halves. Create picks a prefab by size and calls Reset,
 * which leaves a neutral bar: 50/50, marker centred, no border or backing, portraits and timer
 * hidden, scores shown.
 */
using UnityEngine;

using GameData;
using GarleVel.Utils;

public class GUIBattlegroundBar : ELNERO_MonoBehaviour {
    private const string PORTRAIT_DWARF = "Dwarf_FactionLeader_MessageIcon";
    private const string PORTRAIT_HUMAN = "Human_FactionLeader_MessageIcon";
    private const string PORTRAIT_TEGU = "Tegu_FactionLeader_MessageIcon";
    private const string PORTRAIT_ORC = "Orc_FactionLeader_MessageIcon";

    public SplitPercentageBarDisplay leftBar;
    public SplitPercentageBarDisplay rightBar;

    public GameObject portraitContainer;
    public UISprite leftPortrait;
    public UISprite rightPortrait;

    public GameObject timerContainer;
    public ELNERO_UILabel timerCounterLabel;
    public ELNERO_UILabel timerLabel;

    public UISprite leftEndPiece;
    public UISprite rightEndPiece;
    public UISprite centerPiece;

    public GameObject border;
    public GameObject backing;

    /// <summary>
    /// Moved along x within the left bar's pixel span by SetWinMarker.
    /// </summary>
    public Transform winThresholdMarker;

    private bool showVictoryPoints;
    public bool ShowPortraits {
        get { return portraitContainer.activeSelf; }
        set { portraitContainer.SetActive(value); }
    }

    public bool ShowTimer {
        get { return timerContainer.activeSelf; }
        set { timerContainer.SetActive(value); }
    }

    /// <summary>
    /// Toggles only the two score labels; the field just remembers the last value.
    /// </summary>
    public bool ShowVictoryPoints {
        get { return showVictoryPoints; }
        set {
            showVictoryPoints = value;
            leftBar.ScoreLabel.gameObject.SetActive(value);
            rightBar.ScoreLabel.gameObject.SetActive(value);
        }
    }

    public enum BattlegroundBarSize {
        SMALL,
        LARGE
    }

    public enum BattlegroundBarStyle {
        NONE,
        BORDER,
        SEMITRANSPARENT
    }

    /// <summary>
    /// Each style toggles the border and backing objects; unknown values fall back to the border
    /// look.
    /// </summary>
    private GUIBattlegroundBar.BattlegroundBarStyle style = BattlegroundBarStyle.BORDER;
    public GUIBattlegroundBar.BattlegroundBarStyle Style {
        get { return style; }
        set {
            style = value;
            switch (value) {
                case BattlegroundBarStyle.NONE:
                    border.SetActive(false);
                    backing.SetActive(false);
                    break;
                case BattlegroundBarStyle.SEMITRANSPARENT:
                    border.SetActive(false);
                    backing.SetActive(true);
                    break;
                case BattlegroundBarStyle.BORDER:
                default:
                    border.SetActive(true);
                    backing.SetActive(false);
                    break;
            }
        }
    }
    
    public void UpdateBars(BattlegroundsCombatData combatInstance) {
        Faction attacker = combatInstance.GetAttacker();
        Faction defender = combatInstance.GetDefender();
        long attackerPoints = combatInstance.GetFactionStandingsFor(attacker).Points;
        long defenderPoints = combatInstance.GetFactionStandingsFor(defender).Points;
        Faction playerFaction = PlayerDataManager.Instance.GetAccount().bgFaction;
        // The win percentage arrives as 0 to 100 and is scaled to a fraction, so 60 becomes 0.6
        // for SetWinMarker.
        float winThreshold = combatInstance.GetFactionWinPercentage(attacker) * 0.01f;

        UpdateBars(playerFaction, attacker, attackerPoints, defender, defenderPoints, winThreshold);
    }

    public void UpdateBars(Faction playerFaction, Faction attacker, long attackerPoints, Faction defender, long defenderPoints, float winThreshold) {
        // Returns before touching anything when either bar is missing.
        if (leftBar == null || rightBar == null) {
            return;
        }

        leftBar.ScoreLabel.text = attackerPoints.ToString();
        rightBar.ScoreLabel.text = defenderPoints.ToString();
        leftBar.SetColour(attacker.BarColourForFaction());
        rightBar.SetColour(defender.BarColourForFaction());

        centerPiece.color = attacker.BarColourForFaction();
        leftEndPiece.color = attacker.BarColourForFaction();
        rightEndPiece.color = defender.BarColourForFaction();

        // Summed into a float so the division below is fractional: 30 and 70 points give a left
        // share of 30.
        float totalStandings = attackerPoints + defenderPoints;
        if (totalStandings > 0) {
            float barLeftPercentage = ((attackerPoints / totalStandings) * 100f);

            // Due to rounding errors, we can't round the reported percentage on the server....
            // So because the left bar only moves once 1% progress has been reached, we'll floor, 
            // and for the right bar, we'll ceil, so that the player always sees his bar against the 
            // opponents if he's passed the first 1% battle point milestone

            int areaToBePowered = Mathf.RoundToInt(barLeftPercentage);
            // Tracing 33.6 percent: a player on the attacking side sees 33, one on the defending
            // side sees 34, and anyone else sees the rounded 34.
            if (playerFaction == attacker) {
                areaToBePowered = Mathf.FloorToInt(barLeftPercentage);
            } else if (playerFaction == defender) {
                areaToBePowered = Mathf.CeilToInt(barLeftPercentage);
            }
            leftBar.TweenToPercentage(areaToBePowered, 50);
            // The right bar always takes the remainder, so the two halves add up to 100.
            rightBar.TweenToPercentage(100 - areaToBePowered, 50);
        } else {
            // With no points at all, both halves sit at 50 without a tween.
            leftBar.Percentage = 50;
            rightBar.Percentage = 50;
        }

        SetWinMarker(winThreshold);
        SetPortraits(attacker, defender);
    }

    void SetWinMarker(float winThreshold) {
        // Marker positions are measured from the bar's centre, so the span starts at minus half
        // its width. For MinPixels 0, MaxPixels 400 and threshold 0.6, the marker sits at -200 +
        // 240 = 40; a threshold of 0.5 puts it at 0.
        float minPixels = (leftBar.MaxPixels - leftBar.MinPixels) / -2f;
        float marker = minPixels + (leftBar.MaxPixels - leftBar.MinPixels) * winThreshold;

        winThresholdMarker.localPosition = new Vector3(marker, 0f);
    }

    public void SetPortraits(Faction attacker, Faction defender) {
        SetPortrait(attacker, leftPortrait);
        SetPortrait(defender, rightPortrait);
    }

    private void SetPortrait(Faction faction, UISprite portrait) {
        switch (faction) {
            case Faction.DWARVES:
                portrait.spriteName = PORTRAIT_DWARF;
                break;
            case Faction.HUMANS:
                portrait.spriteName = PORTRAIT_HUMAN;
                break;
            case Faction.TEGU:
                portrait.spriteName = PORTRAIT_TEGU;
                break;
            case Faction.ORCS:
                portrait.spriteName = PORTRAIT_ORC;
                break;
            default:
                // Factions without a portrait sprite get their portrait object hidden.
                Debug.LogWarning("No sprite for " + faction);
                portrait.gameObject.SetActive(false);
                break;
        }
    }

    public void SetTimer(int remainingSeconds) {
        // Zero or negative time shows the expired text, with a fallback, and the localized "none"
        // counter; positive time only updates the counter.
        if (remainingSeconds <= 0) {
            timerLabel.text = LanguageManager.TryAndGetLocString("battlegrounds.battleDialog.expired", "Combat closed");
            timerCounterLabel.text = LanguageManager.TryAndGetLocString("time.none");
        }
        else {
            timerCounterLabel.text = GarleVel.Utils.TimeUtils.TimeDurationToString(remainingSeconds, " ");
        }
    }

    public void Reset() {
        leftBar.Percentage = 50;
        rightBar.Percentage = 50;
        SetWinMarker(0.5f);
        Style = BattlegroundBarStyle.NONE;
        ShowPortraits = false;
        ShowTimer = false;
        ShowVictoryPoints = true;
    }

    public static GUIBattlegroundBar Create(BattlegroundBarSize size = BattlegroundBarSize.LARGE) {

        string prefabName;

        // SMALL selects the small prefab; any other size gets the large one.
        switch (size) {
            case BattlegroundBarSize.SMALL:
                prefabName = "GUIBattlegroundBar_Small";
                break;
            case BattlegroundBarSize.LARGE:
            default:
                prefabName = "GUIBattlegroundBar";
                break;
        }

        GameObject prefab = Singleton<ObjectManager>.Instance.GetObject(prefabName);
        if (prefab == null) {
            Debug.LogError("Error creating " + prefabName + ": Prefab not found in ObjectManager");
        }
        GUIBattlegroundBar bar = prefab.GetComponent<GUIBattlegroundBar>();
        if (bar == null) {
            Debug.LogError("GUIBattlegroundBar script not found on prefab");
        }

        // The bar is returned in the neutral state that Reset sets up.
        bar.Reset();

        return bar;
    }
}
