/*
 * Defines the event argument types passed around when a battle starts, when it ends and when the
 * post-battle wrap-up is done. These carry the realms, quest and battleground data, results,
 * losses, loot, and the heal and taunt choices. Several values are computed on read rather than
 * stored, including the trophy loss, the speed bonus, win, and the gold and ironite loot, which
 * live inside lootGained. Cost helpers add up gold and ironite for dead units and used spells, and
 * heal cost for damaged units.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using GameData;
using GarleVel;
using GarleVel.Realm;
using GarleVel.Battle;

//contains all the data that goes into a battle event log
public class BattleEventMessagePhase {
    public static int BATTLE_ENDED = 1;         //normal state
    public static int HEAL_AND_TAUNT = 2;     //healing and sending taunt now
}

public class BattleEventArgs : EventArgs
{
    public Realm attackerRealm;
    public Realm defenderRealm;

    public string battleId;

    public QuestBattleInfo questInfo;
    /// <summary>
    /// Reads true for any quest battle or when battleId is null or empty, whatever was last set, so
    /// setting false cannot override those cases.
    /// </summary>
    public bool DontSendToServer
    {
        get { return isQuestBattle || dontSendToServer || string.IsNullOrEmpty(battleId); }
        set { dontSendToServer = value; }
    }
    private bool dontSendToServer;

    public Faction enemyFaction
    {
        get
        {
            // Returns Faction.NONE when there is no defender realm.
            return defenderRealm == null ? Faction.NONE : defenderRealm.faction;
        }
    }

    public BattlegroundsCombatData battlegroundsData;
    public bool isBattlegroundsBattle
    {
        get { return battlegroundsData != null; }
    }

    public bool isQuestBattle
    {
        get { return questInfo != null; }
    }

    public bool isPvPBattle { get { return _isPvPBattle; } set { _isPvPBattle = value; } }
    private bool _isPvPBattle = false;
}
public class StartBattleEventArgs : BattleEventArgs
{
    public RealmInstance clonedRealm;

    public bool isTargetAttack;

    /// <summary>
    /// Stays 0 unless this is a PvP battle with both realms present; otherwise both realm levels
    /// and isTargetAttack go to the scoring engine.
    /// </summary>
    public int trophyLossCount
    {
        get
        {
            int score = 0;
            if (isPvPBattle && attackerRealm != null && defenderRealm != null)
            {
                score = ScoringEngine.CalculateTrophyScore(0, (int)attackerRealm.data.level, (int)defenderRealm.data.level, isTargetAttack);
            }
            return score;
        }
    }
}

public class BattleEndedEventArgs : BattleEventArgs
{
    public int phase = BattleEventMessagePhase.BATTLE_ENDED;		//which phase of the battle is active

    public int starsWon;//can be computed from destroyed/damaged buildings/walls
	public int trophyCount;

	public bool strongholdDestroyed;
	public int bastionsDestroyed;
	public int percentDamage;
	public int numEnemyUnitsDestroyed;
	public int numEnemyBuildingsDestroyed;
	public int battleDurationSeconds;
    public ELNERO_List<Spell> usedSpells = new ELNERO_List<Spell>();
    /// <summary>
    /// Counts list entries, so each use of a spell counts separately.
    /// </summary>
    public int spellsUsed { get { return usedSpells.Count; } }
    public int xpEarned;
    public ELNERO_List<ResourceCost> lootGained = new ELNERO_List<ResourceCost>();

	public BattleTrigger trigger;
	public CurrencySpendAction currencySpend;

	public ELNERO_List<Unit> deadPlayerUnits = new ELNERO_List<Unit>();
	public ELNERO_List<Unit> damagedPlayerUnits = new ELNERO_List<Unit>();
    public ELNERO_List<Unit> totalPlayerUnits = new ELNERO_List<Unit>();
    public ELNERO_List<Unit> deadEnemyUnits = new ELNERO_List<Unit>();

    /// <summary>
    /// Any star at all counts as a win.
    /// </summary>
    public bool win { get { return starsWon > 0; } }

    public int trophyBonus
    {
        get
        {
            int bonus = 0;
            // The speed bonus is only computed for a three-star result and is 0 otherwise.
            if (starsWon == 3)
            {
                bonus = Tweakables.GetPVPTrophySpeedBonus(battleDurationSeconds, trophyCount);
            }
            return bonus;
        }
    }

    /// <summary>
    /// Gold and ironite are not stored in separate fields; both read and write through the matching
    /// entry in lootGained.
    /// </summary>
    public int goldLooted { get { return GetLoot(ResourceCurrency.GOLD); } set { SetLoot(ResourceCurrency.GOLD, value); } }
    public int ironiteLooted { get { return GetLoot(ResourceCurrency.IRONITE); } set { SetLoot(ResourceCurrency.IRONITE, value); } }

    /// <summary>
    /// Returns the cost of the first entry for the resource, or 0 when the list is null or has no
    /// such entry.
    /// </summary>
    public int GetLoot(ResourceCurrency resource)
    {
        int amount = 0;
        if (lootGained != null)
        {
            for (int itor = 0, n = lootGained.Count; itor < n; itor++) 
            {
                if (lootGained[itor].resource == resource)
                {
                    amount = lootGained[itor].cost;
                    break;
                }
            }
        }
        return amount;
    }

    /// <summary>
    /// Updates the existing entry in place, removes it when amount is zero or negative, or appends
    /// a new entry when none exists and amount is positive. Example: with GOLD 100 stored,
    /// SetLoot(GOLD, 0) removes it, and SetLoot(IRONITE, 50) then appends IRONITE 50.
    /// </summary>
    public void SetLoot(ResourceCurrency resource, int amount)
    {
        ResourceCost newCost = null;
        if (lootGained == null)
        {
            lootGained = new ELNERO_List<ResourceCost>();
        }

        for (int itor = 0, n = lootGained.Count; itor < n; itor++)
        {
            if (lootGained[itor].resource == resource)
            {
                if (amount > 0)
                {
                    newCost = lootGained[itor];
                    newCost.cost = amount;
                }
                else
                {
                    // The break right after RemoveAt keeps the loop from continuing over shifted
                    // indices with a stale count.
                    lootGained.RemoveAt(itor);
                }
                
                break;
            }
        }

        // After a removal newCost is still null but amount is not positive, so nothing is
        // re-added.
        if(newCost == null && amount > 0)
        {
            newCost = new ResourceCost(resource, amount);
            lootGained.Add(newCost);
        }
    }

    public string replay;
    public bool isReplayCompressed;

    public BuildingInstance tauntBuilding;
    public IDictionary<Faction, int> reputationChanges = new Dictionary<Faction, int>();

    /// <summary>
    /// Sums each damaged unit's own heal cost; an empty list gives 0.
    /// </summary>
    public int GetTotalHealCost()
    {
        int sum = 0;
        for (int itor = 0; itor < damagedPlayerUnits.Count; ++itor)
        {
            Unit u = damagedPlayerUnits[itor];
            sum += u.Data.CalculateHealCost();
        }
        return sum;
    }

    /// <summary>
    /// Adds gold and ironite build costs at each dead unit's level into one total; other currencies
    /// are logged and left out. Example: a unit costing 50 gold and 20 ironite adds 70.
    /// </summary>
    public int GetTotalRecruitCost()
    {
        int sum = 0;
        for (int itor = 0; itor < deadPlayerUnits.Count; itor++)
        {
            Unit u = deadPlayerUnits[itor];
            List<ResourceCost> rcs = u.Data.template.GetAttrsByLevel(u.Data.level).buildCosts;
            for (int itor2 = 0; itor2 < rcs.Count; itor2++)
            {
                if (rcs[itor2].resource == ResourceCurrency.GOLD || rcs[itor2].resource == ResourceCurrency.IRONITE)
                {
                    sum += rcs[itor2].cost;
                }
                else
                {
                    Debug.LogWarning(String.Format("Unit has odd cost of {0} {1}", rcs[itor2].cost, rcs[itor2].resource));
                }
            }
        }
        return sum;
    }

    /// <summary>
    /// Sums the build time at each dead unit's current level.
    /// </summary>
    public int GetTotalRecruitTime()
    {
        int sum = 0;
        for (int itor = 0; itor < deadPlayerUnits.Count; itor++)
        {
            Unit u = deadPlayerUnits[itor];
            sum += u.Data.template.GetAttrsByLevel(u.Data.level).buildTime;
        }
        return sum;
    }

    /// <summary>
    /// Uses the buffed build costs at each spell's level, counting every entry in usedSpells, with
    /// the same gold-plus-ironite rule as recruit cost.
    /// </summary>
    public int GetTotalSpellCost()
    {
        int sum = 0;
        for (int itor = 0; itor < usedSpells.Count; itor++)
        {
            Spell s = usedSpells[itor];
            List<ResourceCost> rcs = s.Data.template.GetAttributesAtLevel(s.Data.level).GetBuffedBuildCosts();
            for (int itor2 = 0; itor2 < rcs.Count; itor2++)
            {
                if (rcs[itor2].resource == ResourceCurrency.GOLD || rcs[itor2].resource == ResourceCurrency.IRONITE)
                {
                    sum += rcs[itor2].cost;
                }
                else
                {
                    Debug.LogWarning(String.Format("Spell has odd cost of {0} {1}", rcs[itor2].cost, rcs[itor2].resource));
                }
            }
        }
        return sum;
    }
}

public class BattleCompletionEventArgs : EventArgs
{
    public BattleEndedEventArgs battleArgs;
    public int numUnitsHealed;
    public int rerecruitUsed;
    public TauntSendDialog.TauntType tauntType;
    public string customTaunt;

    /// <summary>
    /// Holds the end-of-battle results alongside the choices made after the battle.
    /// </summary>
    public BattleCompletionEventArgs(BattleEndedEventArgs args)
    {
        battleArgs = args;
    }
}
