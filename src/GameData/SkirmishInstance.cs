/*
 * Builds a skirmish instance from server data: an optional template, a list of battles, a
 * difficulty rating, and start and end times. Each SkirmishBattle resolves its quest node by id in
 * the instance's template and may carry its own realm. Without a template, every battle's node
 * stays null. An error while building one battle is logged with its data and leaves that battle's
 * fields unset instead of stopping the rest.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using GameData;
using GarleVel.Utils;

namespace GameData
{
	public class SkirmishBattle
	{
		private const string NODE = "nodeId";
		private const string REALM = "realm";

		public QuestNodeTemplate node;
		public RealmInstance realm;

		public SkirmishBattle(SkirmishTemplate template, IDictionary<string, object> data)
		{
            try
            {
                string nodeId = DataAccessHelper.GetString(NODE, data);
                // With no template or an empty node id, the node is left null.
                if (template != null && !string.IsNullOrEmpty(nodeId))
                {
                    this.node = template.FindByNodeId(nodeId);
                }

                if (data.ContainsKey(REALM))
                {
                    this.realm = new RealmInstance(data[REALM] as IDictionary<string, object>, true);
                }
            }
            catch (Exception e)
            {
                // Logging here keeps one bad entry from aborting CreateFromArray; node or realm
                // can be null afterwards.
                Debug.LogException(e);
                Debug.LogError("Skirmish Battle Data: " + data.ToDebugString());
            }
		}

		public static IList<SkirmishBattle> CreateFromArray(SkirmishTemplate template, IList<object> data)
		{
			// The capacity is set to the element count. Each element is cast to a dictionary and
			// built in order.
			IList<SkirmishBattle> list = new ELNERO_List<SkirmishBattle> (data.Count);
			SkirmishBattle battle = null;
			for (int i = 0; i < data.Count; i++)
			{
				battle = new SkirmishBattle (template, data [i] as IDictionary<string, object>);
				list.Add (battle);
			}
			return list;
		}
	}

    public class SkirmishInstance
    {
        private const string TEMPLATE = "template";
        private const string DIFFICULTY_RATING = "difficulty";
        private const string START_TIME = "startTime";
        private const string END_TIME = "endTime";
        private const string NODES = "questNodes";

        private string id;

        private SkirmishTemplate template;
        private IList<SkirmishBattle> battles;
        private int difficultyRating;
        private long startTime;
        private long endTime;

        public SkirmishInstance(IDictionary<string, object> data)
        {
            this.id = DataAccessHelper.GetString("id", data);

            IDictionary<string, object> templateData;
            // The template key is optional. When it is absent, template stays null and is passed
            // as null to the battles.
            if (DataAccessHelper.TryGetObject<IDictionary<string, object>>(TEMPLATE, data, out templateData))
            {
                this.template = new SkirmishTemplate(templateData);
            }

            this.battles = SkirmishBattle.CreateFromArray(this.template, DataAccessHelper.GetList(NODES, data));

            // The MinValue defaults mark a missing rating or time, so callers can tell absence
            // apart from 0.
            this.difficultyRating = DataAccessHelper.GetInt(DIFFICULTY_RATING, data, int.MinValue);
            // Times are kept as raw longs, not converted to DateTime.
            this.startTime = DataAccessHelper.GetLong(START_TIME, data, long.MinValue);
            this.endTime = DataAccessHelper.GetLong(END_TIME, data, long.MinValue);
        }

        public string ID
        {
            get { return this.id; }
        }

        public SkirmishTemplate Template
        {
            get { return this.template; }
        }

        public IList<SkirmishBattle> Battles
        {
            get { return this.battles; }
        }

        public int DifficultyRating
        {
            get { return this.difficultyRating; }
        }

        public long StartTime
        {
            get { return this.startTime; }
        }

        public long EndTime
        {
            get { return this.endTime; }
        }
    }
}
