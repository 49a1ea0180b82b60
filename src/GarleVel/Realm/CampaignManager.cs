/*
 * Records per-quest and per-skirmish battle results in the two dictionaries passed from the realm
 * instance by Realm.initialize. Because the references are stored, every update lands directly in
 * realm data. Updates keep the best star count ever earned, overwrite the remaining gold and
 * ironite, and mark the realm dirty with low priority.
 */
using System;
using System.Collections.Generic;
using GameData;
using GarleVel.Utils;
using UnityEngine;

using CodeStage.AntiCheat.ObscuredTypes;

namespace GarleVel.Realm
{
    public class CampaignManager
    {
        Realm realm;
        IDictionary<string, QuestStatus> questData;
        IDictionary<string, SkirmishBattleStatus> skirmishData;

        public CampaignManager(Realm owner, IDictionary<string, QuestStatus> quests, IDictionary<string, SkirmishBattleStatus> skirmishes)
        {
            this.realm = owner;
            this.questData = quests;
            this.skirmishData = skirmishes;
        }

        public QuestStatus LookupQuestStatus(string questId)
        {
            // Null means the quest has never been recorded.
            QuestStatus status = null;
            questData.TryGetValue(questId, out status);
            return status;
        }
        public void ResetQuestState()
        {
            // Empties the realm instance's own quest dictionary, since it is the same object.
            questData.Clear();
        }
        public void UpdateQuestState(string questId, int starsEarned, int goldRemaining, int ironiteRemaining, bool incrementAttempts = true)
        {
            QuestStatus status = LookupQuestStatus(questId);
            if (status == null)
            {
                // A first result creates the status from the quest node template and stores it
                // under the quest id.
                status = new QuestStatus(ResourceManager.Instance.TemplateDatabase.LookupQuestNode(questId));
                questData[questId] = status;
            }

            // Stars never go down, e.g. a best of 3 followed by a 1-star run keeps 3, while
            // resources always take the latest values.
            status.StarsEarned = (starsEarned > status.StarsEarned) ? starsEarned : status.StarsEarned;
            status.GoldRemaining = goldRemaining;
            status.IroniteRemaining = ironiteRemaining;
            status.LastAttempted = DateTime.UtcNow;

            // Passing false updates the record without counting another attempt.
            if (incrementAttempts)
            {
                status.IncrementCount();
            }

            realm.MarkDirty(this);
        }

        public IList<QuestStatus> LookupAllQuestsStates() 
        {
            ELNERO_List<QuestStatus> objlist = new ELNERO_List<QuestStatus>();

            objlist.AddRange(this.questData.Values);
            return objlist;
        }

        public bool HasCompletedQuest(string questId)
        {
            QuestStatus status = LookupQuestStatus(questId);
            // A quest counts as completed only when a status exists and has at least one star.
            return (status != null && (status.StarsEarned > 0));
        }


        public SkirmishBattleStatus LookupSkirmishStatus(string skirmishId)
        {
            SkirmishBattleStatus status = null;
            skirmishData.TryGetValue(skirmishId, out status);
            return status;
        }
        public void UpdateSkirmishState(string skirmishId, int starsEarned, int goldRemaining, int ironiteRemaining, int difficulty)
        {
            SkirmishBattleStatus status = LookupSkirmishStatus(skirmishId);
            if (status == null)
            {
                // Unlike quests, a skirmish status is built without any template lookup.
                status = new SkirmishBattleStatus();
                skirmishData[skirmishId] = status;
            }

            status.StarsEarned = (starsEarned > status.StarsEarned) ? starsEarned : status.StarsEarned;
            status.GoldRemaining = goldRemaining;
            status.IroniteRemaining = ironiteRemaining;
            // Difficulty is set once: after a value other than NONE is stored, later difficulties
            // are ignored.
            status.Difficulty = (status.Difficulty != (int)SkirmishBattleDifficulty.NONE) ? status.Difficulty : difficulty;

            // MarkDirty(sender) uses low priority, so the ordinary change event fires.
            realm.MarkDirty(this);
        }
        
    }
}
