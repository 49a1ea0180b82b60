/*
 * Builds a fixed set of rules when constructed. Each rule pairs a condition on live battlegrounds
 * state (in-progress combats, a faction's finished battles, the player account, or the
 * battlegrounds instance) with a ready-made message payload. EvaluateRules loads a JSON map of
 * rule keys to server-time expiries from player prefs and drops entries that have expired. It then
 * evaluates every rule, plus one rule per unseen tutorial key, fires an event for each fulfilled
 * rule whose key is not in the map, records that key's expiry, and saves the map. A rule key is
 * name plus location, and combat rules set location to the matched tile, so one rule can fire once
 * per tile in each lifespan window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameData;
using MiniJSON;
using GarleVel.Player;
using UnityEngine;

public class BattlegroundsMessageProcessor
{
    /// <summary>
    /// A single yes/no test; MessageOperators combines these tests without knowing what each one
    /// checks.
    /// </summary>
    public interface IMessageRule
    {
        bool Evaluate();
    }

    public static class MessageOperators
    {
        /// <summary>
        /// Short-circuits, so r is never evaluated when l is false. This matters because the battle
        /// rules overwrite their location as a side effect of Evaluate.
        /// </summary>
        public static bool And(IMessageRule l, IMessageRule r)
        {
            return l.Evaluate() && r.Evaluate();
        }

        public static bool Or(IMessageRule l, IMessageRule r)
        {
            return l.Evaluate() || r.Evaluate();
        }

        /// <summary>
        /// Stops at the first rule that passes; an empty array returns false, so None of an empty
        /// array returns true.
        /// </summary>
        public static bool Any(params IMessageRule[] rules)
        {
            for (int i = 0, iMax = rules.Length; i < iMax; i++)
            {
                if (rules[i].Evaluate())
                {
                    return true;                    
                }
            }
            return false;
        }

        public static bool None(params IMessageRule[] rules)
        {
            return !Any(rules);
        }

        /// <summary>
        /// Stops at the first failing rule; an empty array returns true.
        /// </summary>
        public static bool All(params IMessageRule[] rules)
        {
            for (int i = 0, iMax = rules.Length; i < iMax; i++)
            {
                if (!rules[i].Evaluate())
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Shared state for every rule: name and location form the de-duplication key, messageData is
    /// the payload fired when the rule holds, and lifespan is how long a fired key suppresses a
    /// repeat.
    /// </summary>
    public abstract class MessageRuleBase : IMessageRule
    {
        public string name;
        public string location;
        public BattlegroundsMessageEventArgs messageData;

        public abstract bool Evaluate();
        /// <summary>
        /// Defaults to one hour, but every rule built in this class overrides it: ONE_DAY in the
        /// constructor and FOREVER for tutorial rules.
        /// </summary>
        public TimeSpan lifespan = new TimeSpan(1, 0, 0);

        protected MessageRuleBase() { }

        /// <summary>
        /// With location "player", the rule "cast_your_vote" gets the key "cast_your_voteplayer".
        /// Battle rules start with a null location, and concatenating null adds nothing, so their
        /// key is the bare name until a match sets the tile.
        /// </summary>
        public virtual string ruleKey { get { return name + location; } }
    }

    /// <summary>
    /// Passes only when every child passes; TrueForAll stops at the first failure and returns true
    /// for an empty list.
    /// </summary>
    public class MessageMultiRule : MessageRuleBase
    {
        private List<MessageRuleBase> rules = new List<MessageRuleBase>();

        public MessageMultiRule(BattlegroundsMessageEventArgs messageData, params MessageRuleBase[] newRules)
        {
            name = "MultiRule(";
            // Joins the child names with commas, so children named "a" and "b" produce
            // "MultiRule(a,b)" and the location "multi:MultiRule(a,b)".
            for (int i = 0, iMax = newRules.Length; i < iMax; i++)
            {
                name += newRules[i].name;
                if (i < iMax - 1)
                {
                    name += ",";
                }
            }
            name += ")";
            this.messageData = messageData;
            location = "multi:" + name;
            rules.AddRange(newRules);
        }

        public override bool Evaluate()
        {
            return rules.TrueForAll(r => r.Evaluate());
        }

        public void AddRule(MessageRuleBase newRule)
        {
            rules.Add(newRule);
        }
    }


    /// <summary>
    /// Passes when some in-progress combat satisfies all predicates, and records that combat's tile
    /// as the location so each contested tile has its own key.
    /// </summary>
    public class ActiveBattleRule : MessageRuleBase
    {
        private ELNERO_List<Predicate<BattlegroundsCombatData>> predicates = new ELNERO_List<Predicate<BattlegroundsCombatData>>();

        public ActiveBattleRule(string name, BattlegroundsMessageEventArgs message, params Predicate<BattlegroundsCombatData>[] newPredicates)
        {
            this.name = name;
            this.messageData = message;
            predicates.AddRange(newPredicates);
        }


        public override bool Evaluate()
        {
            BattlegroundsInstance manager = PlayerDataManager.Instance.battlegrounds;
            // Only IN_PROGRESS combats are considered; Find then takes the first that passes every
            // predicate, in the order of manager.combat.
            ELNERO_List<BattlegroundsCombatData> combats = manager.combat.FindAll(c => c.Status == BattlegroundsSlotData.SlotStatus.IN_PROGRESS);
            BattlegroundsCombatData combat = combats.Find(c => IsTrueForAll(c));
            // The location changes only on a match. A stale tile from an earlier match does no
            // harm, because a failing rule is never dispatched.
            if (combat != null)
            {
                location = combat.Tile;
            }
            
            return combat != null;
        }

        /// <summary>
        /// With no predicates this returns true, so any in-progress combat would match.
        /// </summary>
        private bool IsTrueForAll(BattlegroundsCombatData combat)
        {
            for (int i = 0, iMax = predicates.Count; i < iMax; i++)
            {
                Predicate<BattlegroundsCombatData> p = predicates[i];
                if (!p(combat))
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Searches the battle history of one faction, which is the player's faction in every rule
    /// built here, for a finished battle matching all predicates.
    /// </summary>
    public class FinishedBattleRule : MessageRuleBase
    {
        private Faction sourceFaction;
        private ELNERO_List<Predicate<BattlegroundsBattleHistory>> predicates = new ELNERO_List<Predicate<BattlegroundsBattleHistory>>();
        
        public FinishedBattleRule(string name, Faction faction, BattlegroundsMessageEventArgs message, params Predicate<BattlegroundsBattleHistory>[] newPredicates)
        {
            this.name = name;
            this.sourceFaction = faction;
            this.messageData = message;
            predicates.AddRange(newPredicates);
        }


        public override bool Evaluate()
        {
            BattlegroundsInstance manager = PlayerDataManager.Instance.battlegrounds;
            ELNERO_List<BattlegroundsBattleHistory> history = manager.factions[sourceFaction].BattleHistory;
            // The first matching history entry decides the tile, so only one battle per rule is
            // reported in each pass.
            BattlegroundsBattleHistory battle = history.Find(h => IsTrueForAll(h));
            if (battle != null)
            {
                location = battle.Tile;
            }

            return battle != null;
        }

        private bool IsTrueForAll(BattlegroundsBattleHistory combat)
        {
            for (int i = 0, iMax = predicates.Count; i < iMax; i++)
            {
                Predicate<BattlegroundsBattleHistory> p = predicates[i];
                if (!p(combat))
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Tests the current player account. Location is fixed to "player", so the key does not vary
    /// and the rule fires at most once per lifespan.
    /// </summary>
    public class PlayerRule : MessageRuleBase
    {
        private ELNERO_List<Predicate<PlayerAccount>> predicates = new ELNERO_List<Predicate<PlayerAccount>>();

        public PlayerRule(string name, BattlegroundsMessageEventArgs message, params Predicate<PlayerAccount>[] rules)
        {
            this.name = name;
            this.messageData = message;
            this.location = "player";
            // Omitting the params gives an empty array, not null, but an explicit null is
            // tolerated. With no predicates the rule always passes, which the tutorial rules rely
            // on.
            if (rules != null)
            {
                predicates.AddRange(rules);
            }
        }

        public override bool Evaluate()
        {
            PlayerAccount playerAccount = PlayerDataManager.Instance.GetAccount();

            return IsTrueForAll(playerAccount);
        }

        private bool IsTrueForAll(PlayerAccount account)
        {
            for (int i = 0, iMax = predicates.Count; i < iMax; i++)
            {
                Predicate<PlayerAccount> p = predicates[i];
                if (!p(account))
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Tests the whole battlegrounds instance under the fixed location "global", so each such rule
    /// fires at most once per lifespan.
    /// </summary>
    public class BattlegroundsRule : MessageRuleBase
    {
        private ELNERO_List<Predicate<BattlegroundsInstance>> predicates = new ELNERO_List<Predicate<BattlegroundsInstance>>();

        public BattlegroundsRule(string name, BattlegroundsMessageEventArgs message, params Predicate<BattlegroundsInstance>[] predicates)
        {
            this.name = name;
            this.messageData = message;
            location = "global";
            this.predicates.AddRange(predicates);
        }

        public override bool Evaluate()
        {
            BattlegroundsInstance battlegrounds = PlayerDataManager.Instance.battlegrounds;
            return IsTrueForAll(battlegrounds);
        }

        private bool IsTrueForAll(BattlegroundsInstance data)
        {
            for (int i = 0, iMax = predicates.Count; i < iMax; i++)
            {
                Predicate<BattlegroundsInstance> p = predicates[i];
                if (!p(data))
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Filled only by the constructor and left empty for Faction.NONE, which makes EvaluateRules
    /// return early.
    /// </summary>
    private ELNERO_List<MessageRuleBase> activeRules = new ELNERO_List<MessageRuleBase>();
    /// <summary>
    /// 10000 days, about 27 years, so a fired tutorial message stays recorded for practically the
    /// whole life of the install.
    /// </summary>
    private static readonly TimeSpan FOREVER = new TimeSpan(10000, 0, 0, 0, 0);
    private static readonly TimeSpan ONE_DAY = new TimeSpan(1, 0, 0, 0);

    public BattlegroundsMessageProcessor(Faction playerFaction)
    {
        Debug.Log("Creating Battlegrounds message rules");
		
		// Without a faction no rules are built; the early exit in EvaluateRules then also skips
		// the tutorial messages.
		if (playerFaction == Faction.NONE)
		{
			Debug.Log("No BG factions skipping.");
			return;
		}

        // message rules
        BattlegroundsMessageEventArgs message;
        MessageRuleBase rule;

        //Resource battle
        message = new BattlegroundsMessageEventArgs(playerFaction, "resource_battle", "resource_battle", DateTime.MinValue, DateTime.UtcNow + ONE_DAY);
        // Fires for a combat involving the player's faction on a LOOT tile with more than 10 hours
        // left. At 9.5 hours remaining it no longer matches.
        rule = new ActiveBattleRule("resource_battle",
            message,
            c => c.InvolvesFaction(playerFaction),
            c => c.TileInstance != null && c.TileInstance.IsSpecial(BattlegroundsSpecialTile.LOOT),
            c => c.RemainingTime.TotalHours > 10);
        rule.lifespan = ONE_DAY;
        activeRules.Add(rule);

        //Resource tile won
        message = new BattlegroundsMessageEventArgs(playerFaction, "resource_tile_won", "resource_tile_won", System.DateTime.MinValue, System.DateTime.UtcNow + ONE_DAY);
        // Looks for a LOOT-tile win in the player faction's history that ended less than 2 hours
        // ago; the rule below is the same check for a loss.
        rule = new FinishedBattleRule("resource_tile_won",
            playerFaction,
            message,
            b => b.TimeSinceEnd.TotalHours < 2,
            b => b.TileInstance != null && b.TileInstance.IsSpecial(BattlegroundsSpecialTile.LOOT),
            b => b.Result == BattlegroundsBattleHistory.CombatResult.WIN);
        rule.lifespan = ONE_DAY;
        activeRules.Add(rule);

        //Resource tile lost
        message = new BattlegroundsMessageEventArgs(playerFaction, "resource_tile_lost", "resource_tile_lost", System.DateTime.MinValue, System.DateTime.UtcNow + ONE_DAY);
        rule = new FinishedBattleRule("resource_tile_lost",
            playerFaction,
            message,
            b => b.TimeSinceEnd.TotalHours < 2,
            b => b.TileInstance != null && b.TileInstance.IsSpecial(BattlegroundsSpecialTile.LOOT),
            b => b.Result == BattlegroundsBattleHistory.CombatResult.LOSS);
        rule.lifespan = ONE_DAY;
        activeRules.Add(rule);

        //Cast your vote
        message = new BattlegroundsMessageEventArgs(playerFaction, "cast_your_vote", "cast_your_vote", System.DateTime.MinValue, System.DateTime.UtcNow + ONE_DAY);
        // Fires while the account has at least one battlegrounds vote left.
        rule = new PlayerRule("cast_your_vote",
            message,
            p => p.bgVotes > 0);
        rule.lifespan = ONE_DAY;
        activeRules.Add(rule);

        //Come Back
        message = new BattlegroundsMessageEventArgs(playerFaction, "come_back", "come_back", System.DateTime.MinValue, System.DateTime.UtcNow + ONE_DAY);
        // TotalDays is fractional, so 2.5 days since the last battle fires and exactly 2 days does
        // not.
        rule = new PlayerRule("come_back",
            message,
            p => p.TimeSinceLastBGBattle.TotalDays > 2);
        rule.lifespan = ONE_DAY;
        activeRules.Add(rule);

        //My Faction Leads (player's faction is the leader)
        message = new BattlegroundsMessageEventArgs(playerFaction, "my_faction_leads", "my_faction_leads", System.DateTime.MinValue, System.DateTime.UtcNow + ONE_DAY);
        // Fires while the player's faction ranks first.
        rule = new BattlegroundsRule("my_faction_leads",
            message,
            bg => bg.FactionRank(playerFaction) == 1);
        rule.lifespan = ONE_DAY;
        activeRules.Add(rule);

        // ------- BG Faction messages (messages sent from other factions)

		if (playerFaction != Faction.DWARVES)
        {
            message = new BattlegroundsMessageEventArgs(playerFaction, "dwarves_lead_bg", "dwarves_lead_bg", System.DateTime.MinValue, System.DateTime.UtcNow + ONE_DAY);

            rule = new BattlegroundsRule("dwarves_lead_bg",
				message,
				bg => bg.FactionRank(playerFaction) != 1 && bg.FactionRank(Faction.DWARVES) == 1);
            rule.lifespan = ONE_DAY;
            activeRules.Add(rule);
		}
		if (playerFaction != Faction.HUMANS)
        {
            message = new BattlegroundsMessageEventArgs(playerFaction, "humans_lead_bg", "humans_lead_bg", System.DateTime.MinValue, System.DateTime.UtcNow + ONE_DAY);

			rule = new BattlegroundsRule("humans_lead_bg",
						message,
						bg => bg.FactionRank(playerFaction) != 1 && bg.FactionRank(Faction.HUMANS) == 1);
			rule.lifespan = ONE_DAY;
			activeRules.Add(rule);
		}
		if (playerFaction != Faction.TEGU)
        {
            message = new BattlegroundsMessageEventArgs(playerFaction,	"tegu_lead_bg",	"tegu_lead_bg",	DateTime.MinValue,	DateTime.UtcNow + ONE_DAY);

			rule = new BattlegroundsRule("tegu_lead_bg",
						message,
						bg => bg.FactionRank(playerFaction) != 1 && bg.FactionRank(Faction.TEGU) == 1);
			rule.lifespan = ONE_DAY;
			activeRules.Add(rule);
		}

        // These arrays are parallel: index i pairs a faction with its home tile, so their order
        // must match.
        Faction[] factions = new Faction[] { Faction.DWARVES, Faction.HUMANS, Faction.TEGU };
        BattlegroundsSpecialTile[] tiles = new BattlegroundsSpecialTile[] { BattlegroundsSpecialTile.DWARF_HOME_3, BattlegroundsSpecialTile.HUMAN_HOME_3, BattlegroundsSpecialTile.TEGU_HOME_3 };
        for (int i = 0, iMax = factions.Length; i < iMax; i++)
        {
            // f and home are declared inside the loop body, so each iteration's lambdas capture
            // their own copies rather than the final values.
            Faction f = factions[i];
            BattlegroundsSpecialTile home = tiles[i];
            // The enum name lowercased becomes the message prefix, e.g. Faction.HUMANS gives
            // "humans_city_attack".
            string fname = f.ToString().ToLower();
            if (f == playerFaction)
            {
                string defended = fname + "_city_under_attack";
                message = new BattlegroundsMessageEventArgs(playerFaction, defended, defended, DateTime.MinValue, DateTime.UtcNow + ONE_DAY);
                // Own home tile under attack: a combat involving the player's faction on a home
                // tile that faction still owns.
                rule = new ActiveBattleRule(defended,
                    message,
                    c => c.InvolvesFaction(playerFaction),
                    c => c.TileInstance != null && c.TileInstance.owner == playerFaction && c.TileInstance.IsSpecial(home));
                rule.lifespan = ONE_DAY;
                activeRules.Add(rule);
            }
            else
            {
                string attacked = fname + "_city_attack";

                message = new BattlegroundsMessageEventArgs(playerFaction, attacked, attacked, DateTime.MinValue, DateTime.UtcNow + ONE_DAY);
                // Attacking another faction's home tile while that faction still owns it; once the
                // owner changes, the taken rule below covers the outcome.
                rule = new ActiveBattleRule(attacked,
                    message,
                    c => c.TileInstance != null && c.TileInstance.IsSpecial(home),
                    c => c.InvolvesFaction(playerFaction),
                    c => c.TileInstance != null && c.TileInstance.owner == f);
                rule.lifespan = ONE_DAY;
                activeRules.Add(rule);

                string taken = fname + "_city_taken";
                message = new BattlegroundsMessageEventArgs(playerFaction, taken, taken, DateTime.MinValue, DateTime.UtcNow + ONE_DAY);

                // A win as attacker on the other faction's home tile within the last 8 hours,
                // found in the player faction's history.
                rule = new FinishedBattleRule(taken,
                    playerFaction,
                    message,
                    b => b.TimeSinceEnd.TotalHours < 8,
                    b => b.IsAttacker() && b.TileInstance != null && b.TileInstance.IsSpecial(home),
                    b => b.Result == BattlegroundsBattleHistory.CombatResult.WIN);
                rule.lifespan = ONE_DAY;
                activeRules.Add(rule);
            }
        }
    }


    /// <summary>
    /// Call repeatedly. Each pass fires at most one event per rule key until its recorded expiry
    /// passes.
    /// </summary>
    public void EvaluateRules()
    {
        if (activeRules.Count == 0)
        {
            return;
        }

        // A missing pref gives null, which leaves the history empty so every fulfilled rule fires.
        string messageHistoryStr = PlayerPrefsKeys.GetStringWithDefault("bg.messages_sent", null);
        Dictionary<string, long> messageHistory = new Dictionary<string, long>();
        if (messageHistoryStr != null)
        {
            Dictionary<string, object> messageHistoryObj = MiniJSON.Json.Deserialize(messageHistoryStr) as Dictionary<string, object>;
            if (messageHistoryObj != null)
            {
                foreach (KeyValuePair<string, object> sentMessage in messageHistoryObj)
                {
                    // Each value is a server-time expiry. Entries whose local-time equivalent is
                    // already past are dropped here, which lets those rules fire again and keeps
                    // the saved map from growing.
                    long eventServerTime = Convert.ToInt64(sentMessage.Value);
                    if (ServerTime.ServerTimeToLocalTime(eventServerTime) > DateTime.UtcNow)
                    {
                        messageHistory.Add(sentMessage.Key, eventServerTime);
                    }
                }
            }
        }

        // Evaluating every rule first also updates the locations, so the ruleKey values read below
        // reflect the matched tiles.
        ELNERO_List<MessageRuleBase> fulfilled = activeRules.FindAll(r => r.Evaluate());
        // Tutorial rules have no predicates, so each one returned is fulfilled.
        ELNERO_List<MessageRuleBase> tutorialRules = CheckTutorialRules();
        fulfilled.AddRange(tutorialRules);
        for (int i = 0, iMax = fulfilled.Count; i < iMax; i++)
        {
            MessageRuleBase r = fulfilled[i];
            // Adding the key right after firing also blocks a second rule with the same key in
            // this pass, and keeps Dictionary.Add from throwing on a duplicate.
            if (!messageHistory.ContainsKey(r.ruleKey))
            {
                Dispatcher.FireEvent<BattlegroundsMessageEventArgs>(r, r.messageData);
                // Records the expiry as server milliseconds. A ONE_DAY rule fired now stays
                // suppressed for 24 hours, even if it remains true.
                messageHistory.Add(r.ruleKey, ServerTime.LocalTimeToServerMs(DateTime.UtcNow + r.lifespan));
            }
        }

        // convert back to string and save to preferences
        string serializedHistory = MiniJSON.Json.Serialize(messageHistory);
        // Saved on every call, even when nothing fired, so the expired entries dropped above are
        // also removed from storage.
        PlayerPrefs.SetString("bg.messages_sent", serializedHistory);
        PlayerPrefs.Save();
    }

    //If any of the non-seen tutorial pointer keys is available, fire off that message too
    private ELNERO_List<MessageRuleBase> CheckTutorialRules()
    {
        // Builds one always-true rule per tutorial key not yet present in player prefs.
        ELNERO_List<MessageRuleBase> list = new ELNERO_List<MessageRuleBase>();

        for (int i = 0, iMax = PlayerPrefsKeys.AllBGTutorialKeys.Length; i < iMax; i++)
        {
            string key = PlayerPrefsKeys.AllBGTutorialKeys[i];
            // This method never sets the pref key. Once a tutorial rule fires, only its FOREVER
            // expiry in the sent-message history stops it from firing again.
            if (!PlayerPrefs.HasKey(key))
            {
                // Each key needs at least three dot-separated parts, and the third becomes the
                // message name, e.g. "a.b.c" gives "c"; a shorter key throws here.
                string messageName = key.Split('.')[2];
                // Unlike the constructor's messages, these use the faction read from the account
                // at this moment and never end.
                BattlegroundsMessageEventArgs message = new BattlegroundsMessageEventArgs(PlayerDataManager.Instance.GetAccount().bgFaction, messageName, messageName, DateTime.MinValue, DateTime.MaxValue);
                PlayerRule rule = new PlayerRule(messageName, message);
                rule.lifespan = FOREVER;
                list.Add(rule);
            }
        }
        return list;
    }
}
