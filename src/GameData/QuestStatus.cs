/*
 * Tracks a player's progress on one quest node: stars, remaining gold and ironite, last attempt
 * time and an attempt count. Status travels as a pipe-separated string
 * "stars|gold|ironite|timestamp|count". The string constructor parses it, LoadIntoMap applies that
 * to each entry of a dictionary, and EncodeToDictionary writes the same format back, converting
 * the timestamp between local time and server milliseconds. InitializeMap seeds a new map with the
 * status of the starting node.
 */
using System;
using System.Collections.Generic;
using GarleVel.Utils;
using UnityEngine;


namespace GameData
{
    
    public class QuestStatus
    {
        private string questId;
        private int stars;
        private int goldRemaining;
        private int ironiteRemaining;
        private DateTime? lastAttempt;
        private int count;

        /// <summary>
        /// Fresh status for an untried node: remaining gold and ironite start at the node's full
        /// battle rewards, with zero stars and count; the node must carry BattleInfo.
        /// </summary>
        public QuestStatus(QuestNodeTemplate node)
        {
            questId = node.ID;
            goldRemaining = node.BattleInfo.RewardGold;
            ironiteRemaining = node.BattleInfo.RewardIronite;
        }

        public QuestStatus(string id, string statusData)
        {
            questId = id;
            // Null or empty data leaves every field at zero or null.
            if (!string.IsNullOrEmpty(statusData))
            {
                // Fields are positional, so shorter strings fill only the leading fields. E.g.
                // "3|100|50||2" gives 3 stars, 100 gold, 50 ironite, no last attempt and a count
                // of 2; int.Parse throws on a non-numeric part.
                string[] values = statusData.Split('|');
                if (values.Length > 0)
                    stars = int.Parse(values[0]);
                if (values.Length > 1)
                    goldRemaining = int.Parse(values[1]);
                if (values.Length > 2)
                    ironiteRemaining = int.Parse(values[2]);
                if (values.Length > 3)
                {
                    if (!string.IsNullOrEmpty(values[3]))
                        lastAttempt = ServerTime.ServerTimeToLocalTime(long.Parse(values[3]));
                    else
                        lastAttempt = null;
                }
                // An empty fifth part counts as one attempt, while a string with only four parts
                // leaves count at 0.
                if (values.Length > 4)
                {
                    if (!string.IsNullOrEmpty(values[4]))
                    {
                        count = int.Parse(values[4]);
                    }
                    else
                    {
                        count = 1;
                    }
                }
            }
        }

        public string QuestId
        {
            get { return questId; }
        }

        public int StarsEarned
        {
            get { return stars; }
            set { stars = value; }
        }

        public int GoldRemaining
        {
            get { return goldRemaining; }
            set { goldRemaining = value; }
        }

        public int IroniteRemaining
        {
            get { return ironiteRemaining; }
            set { ironiteRemaining = value; }
        }

        public DateTime? LastAttempted
        {
            get { return lastAttempt; }
            set { lastAttempt = value; }
        }

        public int Count
        {
            get { return count; }
        }


        public static IDictionary<string, QuestStatus> LoadIntoMap(IDictionary<string, object> data)
        {
            IDictionary<string, QuestStatus> dataMap = new Dictionary<string, QuestStatus>();
            foreach (string key in data.Keys)
            {
                // A value that is not a string becomes null through the cast and yields an empty
                // status.
                QuestStatus qs = new QuestStatus(key, data[key] as string);
                dataMap[key] = qs;
            }

            return dataMap;
        }


        /// <summary>
        /// initializes the map with whatever default values are needed
        /// </summary>
        public static IDictionary<string, QuestStatus> InitializeMap(Faction faction)
        {
            IDictionary<string, QuestStatus> dataMap = new Dictionary<string, QuestStatus>();

            // Every new map is seeded with this single starting node, whatever the faction.
            string questId = "NODE.0";
            QuestNodeTemplate ntemplate;
            switch (faction)
            {
                case Faction.DWARVES:
                case Faction.HUMANS:
                case Faction.TEGU:
                    break;

                default:
                    break;
            }

            ntemplate = ResourceManager.Instance.TemplateDatabase.LookupQuestNode(questId);
            // If the template database has no such node, the map is returned empty.
            if (ntemplate != null)
            {
                QuestStatus qs = new QuestStatus(ntemplate);
                dataMap.Add(qs.QuestId, qs);
            }

            return dataMap;
        }


        public static IDictionary<string, object> EncodeToDictionary(IDictionary<string, QuestStatus> questData)
        {
            IDictionary<string, object> dict = new Dictionary<string, object>();

            QuestStatus qs = null;
            foreach (string key in questData.Keys)
            {
                qs = questData[key];
                // A missing last attempt encodes as an empty fourth field, which the string
                // constructor reads back as null.
                string timeStamp = qs.lastAttempt != null ? ServerTime.LocalTimeToServerMsTimeString(qs.lastAttempt.Value) : string.Empty;
                
                // E.g. 3 stars, 100 gold, 50 ironite, no attempt and a count of 2 encode as
                // "3|100|50||2", the same format the parser accepts.
                dict[key] = string.Format("{0}|{1}|{2}|{3}|{4}", qs.stars, qs.goldRemaining, qs.ironiteRemaining, timeStamp, qs.count);
            }

            return dict;
        }

        /// <summary>
        /// The only way count changes after construction, since Count has no setter.
        /// </summary>
        public void IncrementCount()
        {
            count++;
        }
    }
}
