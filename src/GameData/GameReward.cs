/*
 * Holds one reward entry (type, quantity, template id, level and tags) read from a dictionary
 * through short keys, falling back to UNDEFINED, 0 or an empty string when a key is absent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GarleVel.Utils;

namespace GameData
{
    public class GameReward
    {
        /// <summary>
        /// These short key strings must match the incoming data, since RewardTier and
        /// PlayerRealmReward build their reward lists through the data constructor.
        /// </summary>
        private const string TYPE = "type";
        private const string QTY = "qty";
        private const string TEMPLATE_ID = "tId";
        private const string TAGS = "tags";
        private const string LEVEL = "lvl";

        public RewardType type;
        public int qty;
        public string tid;
        public int lvl;
        public ELNERO_List<string> tags;

        public GameReward() { }

        public GameReward(IDictionary<string, object> data)
        {
            this.type = DataAccessHelper.GetEnum<RewardType>(TYPE, data, RewardType.UNDEFINED);
            this.qty = DataAccessHelper.GetInt(QTY, data, 0);
            this.tid = DataAccessHelper.GetString(TEMPLATE_ID, data, string.Empty);
            this.tags = DataAccessHelper.GetStringList(TAGS, data) as ELNERO_List<string>;
            this.lvl = DataAccessHelper.GetInt(LEVEL, data, 0);
        }
    }
}
