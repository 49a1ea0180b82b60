/*
 * Parses the battle section of a quest node: realm, factions, difficulty, rewards and
 * per-condition dialog lines. The constructor reads the scalar fields, then the rewards submap
 * with its nested resources and reputation maps, logging warnings when the realm or a currency
 * reward is missing. After storing the owning node it builds the dialog table, which needs Node
 * already set because each QuestDialog keeps that node for its localization key. Dialog lines are
 * grouped by condition key and sorted by display order, and GetDialog returns an empty list for
 * absent conditions, so callers never receive null.
 */
using System;
using GarleVel.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace GameData
{
    public class QuestBattleInfo
    {
        private const string P_REALMID = "realmId";
        private const string P_ALLIED_FACTION = "alliedFaction";
        private const string P_ENEMY_FACTION = "enemyFaction";
        private const string P_REWARDS = "rewards";
        private const string P_XP = "xp";
        private const string P_GOLD = "GOLD";
        private const string P_IRONITE = "IRONITE";
        private const string P_CRYSTAL = "CRYSTAL";
        private const string P_SPELLS = "spells";
        private const string P_ARTIFACTS = "artifacts";
        private const string P_DIFFICULTY = "difficulty";
        private const string P_CHARACTER_ID = "characterId";
        private const string P_REPUTATION = "reputation";
        private const string P_RESOURCES = "resources";
        private const string P_DIALOG = "dialog";
        private const string P_SUPERLOOT = "isSuperLoot";

        /// <summary>
        /// One dialog line of a quest node, tied to a condition such as battle start or win; its
        /// text key is built from the node id, the condition and its own id.
        /// </summary>
        public class QuestDialog
        {
            public const string QUEST_INTRO = "questIntro";
            public const string BATTLE_START = "battleStart";
            public const string BATTLE_WIN = "battleWin";
            public const string BATTLE_LOSE = "battleLose";

            private const string P_ID = "id";
            private const string P_CHARACTER_SPRITE = "characterId";
            private const string P_DISPLAY_ORDER = "order";
            
            public QuestNodeTemplate node;
            public string condition;
            public string id;
            public string characterSpriteId;
            public int displayOrder;
                        
            public QuestDialog(QuestNodeTemplate n, string c, AttributeMap attrs)
            {
                node = n;
                condition = c;
                id = attrs.GetString(P_ID);
                // A missing sprite id becomes an empty string rather than null.
                characterSpriteId = attrs.GetString(P_CHARACTER_SPRITE, string.Empty);
                // Sort key for lines that share a condition; LoadDialogData orders each list by
                // it.
                displayOrder = attrs.GetInt(P_DISPLAY_ORDER);
            }

            #region CONDITIONS CHE
            public bool IsQuestIntro
            {
                get { return QUEST_INTRO == condition; }
            }
            public bool IsBattleStart
            {
                get { return BATTLE_START == condition; }
            }
            public bool IsBattleWin
            {
                get { return BATTLE_WIN == condition; }
            }
            public bool IsBattleLose
            {
                get { return BATTLE_LOSE == condition; }
            }
            #endregion

            public string GetLocalizedText()
            {
                string text = "TEXT_UNDEFINED";
                // E.g. node "NODE.3", condition "battleWin" and id "a" give the key
                // "quest.NODE.3.battleWin.a.text".
                string key = string.Format("quest.{0}.{1}.{2}.text", node.ID, condition, id);
                text = LanguageManager.TryAndGetLocString(key);
                return text;
            }
        }

        private string questId;
        private string questRealmId;
        private Faction alliedFaction;
        private Faction enemyFaction;
        private int difficulty;
        private string characterId;
        private int gold;
        private int ironite;
        public int crystal;
        private int xp;
        private IList<string> spells;
        private IList<string> artifacts;
        /// <summary>
        /// Holds only factions with a nonzero reputation reward, so an empty dictionary means no
        /// reputation change.
        /// </summary>
        private IDictionary<Faction, int> reputation = new Dictionary<Faction, int>();
        private bool isSuperLoot;

        private IDictionary<string, IList<QuestDialog>> dialog;

        public QuestBattleInfo(string id, AttributeMap attrs, QuestNodeTemplate template)
        {
            questId = id;
            questRealmId = attrs.GetString(P_REALMID, string.Empty);
            if (string.IsNullOrEmpty(questRealmId))
            {
                Debug.LogWarning("No realm ID supplied for battle: " + id);
            }

            alliedFaction = attrs.getEnum<Faction>(P_ALLIED_FACTION, Faction.NONE);
            enemyFaction = attrs.getEnum<Faction>(P_ENEMY_FACTION, Faction.NONE);
            difficulty = attrs.GetInt(P_DIFFICULTY, -1);
            characterId = attrs.GetString(P_CHARACTER_ID, string.Empty);
            isSuperLoot = attrs.GetBool(P_SUPERLOOT, false);

            AttributeMap rewards = attrs.GetSubMap(P_REWARDS);
            xp = rewards.GetInt(P_XP);
            // Spell and artifact lists are read from the battle map itself, not from the rewards
            // submap.
            spells = attrs.GetStringList(P_SPELLS);
            artifacts = attrs.GetStringList(P_ARTIFACTS);

            AttributeMap resources = rewards.GetSubMap(P_RESOURCES);
            // -1 marks a missing currency entry; it is logged and kept, so RewardGold,
            // RewardIronite and RewardCrystal can return -1.
            gold = resources.GetInt(P_GOLD, -1);
            if (gold == -1)
                Debug.LogWarning("Gold reward not found on quest " + id);
            ironite = resources.GetInt(P_IRONITE, -1);
            if (ironite == -1)
                Debug.LogWarning("Ironite reward not found on quest " + id);
            crystal = resources.GetInt(P_CRYSTAL, -1);
            if (crystal == -1)
                Debug.LogWarning("Crystal reward not found on quest " + id);

            AttributeMap rep = rewards.GetSubMap(P_REPUTATION);
            // Walks every Faction value and looks up its uppercased name, e.g. Faction.HUMANS
            // reads the key "HUMANS"; zero or missing values are left out of the dictionary.
            Array array = System.Enum.GetValues(typeof(Faction));
            foreach (Faction faction in array)
            {
                int rv = rep.GetInt(faction.ToString().ToUpper(), 0);
                if (rv != 0)
                {
                    reputation[faction] = rv;
                }
            }

            // Must come before LoadDialogData, which passes Node into every QuestDialog; reversing
            // the two would leave each dialog's node null and break GetLocalizedText.
            Node = template;
            LoadDialogData(attrs);
        }

        public string QuestId { get { return questId; } }
        public string QuestRealmId { get { return questRealmId; } }
        public Faction AlliedFaction { get { return alliedFaction; } }
        public Faction EnemyFaction { get { return enemyFaction; } }
        public int Difficulty { get { return difficulty; } }
        public string CharacterId { get { return characterId; } }
        public int RewardGold { get { return gold; } }
        public int RewardIronite { get { return ironite; } }
        public int RewardCrystal { get { return crystal; } }
        public int RewardXP { get { return xp; } }
        public IList<string> PossibleSpellRewards { get { return spells; } }
        public IList<string> PossibleArtifactRewards { get { return artifacts; } }
        public IDictionary<Faction, int> ReputationRewards { get { return reputation; } }
        public bool IsSuperLoot { get { return isSuperLoot; } }

        /// <summary>
        /// These condition strings match the QuestDialog constants, which are the keys that
        /// LoadDialogData stores lists under.
        /// </summary>
        public IList<QuestDialog> BattleStartDialog { get { return GetDialog("battleStart"); } }
        public IList<QuestDialog> BattleWinDialog { get { return GetDialog("battleWin"); } }
        public IList<QuestDialog> BattleLoseDialog { get { return GetDialog("battleLose"); } }
        public QuestDialog QuestIntroDialog
        {
            get
            {
                IList<QuestDialog> intro = GetDialog("questIntro");
                // Only the first intro line is exposed, which is the one with the lowest display
                // order after sorting; null means no intro exists.
                return (intro.Count > 0) ? intro[0] : null;
            }
        }

        public QuestNodeTemplate Node { get; private set; }

        private void LoadDialogData(AttributeMap attrs)
        {
            // Always assigned, even when the dialog submap is empty, so GetDialog has a non-null
            // table after construction.
            dialog = new Dictionary<string, IList<QuestDialog>>();

            AttributeMap dlg = attrs.GetSubMap(P_DIALOG);
            // Each key of the dialog submap is a condition name, and each child submap holds one
            // line's attributes under its own key.
            foreach (string key in dlg.Keys)
            {
                ELNERO_List<QuestDialog> list = new ELNERO_List<QuestDialog>();
                string condition = key;
                AttributeMap dialogs = dlg.GetSubMap(condition);
                foreach (string k in dialogs.Keys)
                {
                    QuestDialog qd = new QuestDialog(Node, condition, dialogs.GetSubMap(k));
                    list.Add(qd);
                }
                // Sorting by displayOrder makes list order independent of the order in which the
                // map yields its keys.
                list.Sort(delegate(QuestBattleInfo.QuestDialog x, QuestBattleInfo.QuestDialog y)
                {
                    return x.displayOrder.CompareTo(y.displayOrder);
                });
                dialog.Add(condition, list);
            }
        }

        public string DialogText(string type, Faction f)
        {
            if (LanguageManager.Instance.IsInitialized)
            {
                // E.g. type "intro", faction HUMANS and quest "NODE.3" give
                // "quest.dlg.intro.humans.NODE.3".
                string key = string.Format("quest.dlg.{0}.{1}.{2}", type, f.ToString().ToLower(), questId);                                
                string t = Localization.Get(key);
                // Localization.Get returning the key unchanged is treated as a missing translation
                // and becomes the placeholder.
                return key.Equals(t) ? "DIALOG_TEXT_UNDEFINED" : t;
            }

            return "DIALOG_TEXT_UNDEFINED";
        }

        private IList<QuestDialog> GetDialog(string condition)
        {
            IList<QuestDialog> result;
            if (dialog.TryGetValue(condition, out result))
            {
                return result;
            }
            else
            {
                // A fresh empty list on each call, so a caller adding to it does not change the
                // stored table.
                return new ELNERO_List<QuestDialog>();
            }
        }
    }
}
