/*
 * Tracks a player's progress on one skirmish quest: stars earned, gold and ironite left, and
 * difficulty. Progress is stored as a pipe-separated string "stars|gold|ironite|difficulty" keyed
 * by quest id. LoadIntoMap parses such a map, and EncodeToDictionary writes it back in the same
 * field order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GarleVel.Utils;

namespace GameData
{
    public class SkirmishBattleStatus
    {
        private string questId;
        private int stars;
        private int goldRemaining;
        private int ironiteRemaining;
        private int difficulty;

        public SkirmishBattleStatus() { }

        /// <summary>
        /// Starts from the node's full gold and ironite rewards; stars and difficulty stay 0.
        /// </summary>
        public SkirmishBattleStatus(SkirmishBattle battle)
        {
            this.questId = battle.node.ID;
            this.goldRemaining = battle.node.BattleInfo.RewardGold;
            this.ironiteRemaining = battle.node.BattleInfo.RewardIronite;
        }

        /// <summary>
        /// "3|120|40|2" gives 3 stars, 120 gold, 40 ironite and difficulty 2. Missing trailing
        /// fields stay 0, so "3|120" leaves ironite and difficulty at 0. A null or empty string
        /// leaves all four at 0. int.Parse throws FormatException on a non-numeric field.
        /// </summary>
        public SkirmishBattleStatus(string id, string statusData)
        {
            this.questId = id;
            if (!string.IsNullOrEmpty(statusData))
            {
                string[] data = statusData.Split('|');
                if (data.Length > 0) 
                {
                    this.stars = int.Parse(data[0]);
                }
                if (data.Length > 1) 
                {
                    this.goldRemaining = int.Parse(data[1]);
                }
                if (data.Length > 2) 
                {
                    this.ironiteRemaining = int.Parse(data[2]);
                }
                if (data.Length > 3) 
                {
                    this.difficulty = int.Parse(data[3]);
                }
            }
        }

        public string QuestId
        {
            get { return this.questId; }
        }

        public int StarsEarned
        {
            get { return this.stars; }
            set { this.stars = value; }
        }

        public int GoldRemaining
        {
            get { return this.goldRemaining; }
            set { this.goldRemaining = value; }
        }

        public int IroniteRemaining
        {
            get { return this.ironiteRemaining; }
            set { this.ironiteRemaining = value; }
        }

        public int Difficulty
        {
            get { return this.difficulty; }
            set { this.difficulty = value; }
        }

        public static IDictionary<string, SkirmishBattleStatus> LoadIntoMap(IDictionary<string, object> data)
        {
            IDictionary<string, SkirmishBattleStatus> result = new Dictionary<string, SkirmishBattleStatus>();

            foreach (string key in data.Keys)
            {
                // A value that is not a string becomes null through the cast and so yields an
                // all-zero status.
                SkirmishBattleStatus status = new SkirmishBattleStatus(key, data[key] as string);
                result[key] = status;
            }

            return result;
        }

        public static IDictionary<string, object> EncodeToDictionary(IDictionary<string, SkirmishBattleStatus> skirmishData)
        {
            IDictionary<string, object> result = new Dictionary<string, object>();

            SkirmishBattleStatus battle = null;
            foreach (string key in skirmishData.Keys)
            {
                battle = skirmishData[key];
                // All four fields are always written, so a short string that was loaded comes back
                // padded with zeros.
                result[key] = string.Format("{0}|{1}|{2}|{3}", battle.stars, battle.goldRemaining, battle.ironiteRemaining, battle.difficulty);
            }

            return result;
        }
    }
}
