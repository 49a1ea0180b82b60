/*
 * Extends the shared item template with optional bonus rewards, a map region, a target faction and
 * a list of quest nodes, and finds a node by id for SkirmishBattle.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using GarleVel.Utils;

namespace GameData
{
    public class SkirmishTemplate : RealmItemTemplate
    {
        private const string BONUS_REWARDS = "bonusRewards";
        private const string REGION = "mapRegion";
        private const string TARGET = "targetFaction";
        private const string NODES = "questNodes";

        private AttributeMap bonusRewards;
        private string mapRegion;
        private Faction targetFaction;
        private IList<QuestNodeTemplate> questNodes;

        public SkirmishTemplate() { }

        public SkirmishTemplate(IDictionary<string, object> data) : base(data)
        {
            // bonusRewards stays null when the key is absent.
            if (data.ContainsKey(BONUS_REWARDS))
            {
                this.bonusRewards = new AttributeMap(data[BONUS_REWARDS] as IDictionary<string, object>);
            }
            this.mapRegion = DataAccessHelper.GetString(REGION, data);
            this.targetFaction = DataAccessHelper.GetEnum<Faction>(TARGET, data, Faction.NONE);

            // questNodes stays null when the key is absent.
            if (data.ContainsKey(NODES))
            {
                this.questNodes = QuestNodeTemplate.CreateFromArray(DataAccessHelper.GetList(NODES, data));
            }
        }

        public AttributeMap BonusRewards
        {
            get { return this.bonusRewards; }
        }

        public string MapRegion
        {
            get { return this.mapRegion; }
        }

        public Faction TargetFaction
        {
            get { return this.targetFaction; }
        }

        public IList<QuestNodeTemplate> QuestNodes
        {
            get { return this.questNodes; }
        }

        /// <summary>
        /// A linear search that returns the first node whose ID equals nodeId, or null. It needs
        /// questNodes to be loaded; without them it throws NullReferenceException, which
        /// SkirmishBattle's constructor catches and logs.
        /// </summary>
        public QuestNodeTemplate FindByNodeId(string nodeId)
        {
            for (int i = 0; i < this.questNodes.Count; i++)
            {
                if (this.questNodes[i].ID.Equals(nodeId))
                {
                    return this.questNodes[i];
                }
            }
            return null;
        }
    }
}
